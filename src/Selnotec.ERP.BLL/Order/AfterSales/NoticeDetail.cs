/*
 * Holds one after-sales notice detail line in fields and writes, deletes, clears or lists lines
 * through a data-access object, keyed by the notice code. The single Add reads the current fields.
 * The table overload copies each DataRow into those same fields and calls the single Add for each
 * row, so afterwards the object holds the last row's values. Both add paths throw on an empty
 * notice code, and Delete identifies a line by notice code, product code, suit code and suit row
 * number.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Order.AfterSales;


namespace Selnotec.ERP.BLL.Order.AfterSales
{
    public class NoticeDetail
    {
        private string mNoticeCode;	        //退货通知编号
        private string mProductCode;	    //货品编号
        private string mSuitCode;           //组合码
        private int mSuitRowNo;             //组合内明细行
        private string mProductName;	    //货品名称
        private string mUnit;	            //单位
        private int mAmount;	            //数量
        private decimal mSellPrice;	        //单位单价
        private string mSize;	            //Size
        private int mDirection;	            //退货类型1正常品退货，2残次品退货
        private string mRemark;	            //备注
        private string mReasonID;           //退货通知原因

        private global::Selnotec.ERP.DAL.Order.AfterSales.NoticeDetail mNoticeDetailData = new global::Selnotec.ERP.DAL.Order.AfterSales.NoticeDetail();

        public NoticeDetail()
        {
        }

        public string NoticeCode 
        {
            set { mNoticeCode = value; }
            get { return mNoticeCode; }
        }

        public string ProductCode
        {
            set { mProductCode = value; }
            get { return mProductCode; }
        }

        public string SuitCode
        {
            set { mSuitCode = value; }
            get { return mSuitCode; }
        }

        public int SuitRowNo
        {
            set { mSuitRowNo = value; }
            get { return mSuitRowNo; }
        }

        public string ProductName
        {
            set { mProductName = value; }
            get { return mProductName; }
        }

        public string Unit
        {
            set { mUnit = value; }
            get { return mUnit; }
        }  
        
        public int Amount 
        {
            set { mAmount = value; }
            get { return mAmount; }
        }

        public decimal SellPrice
        {
            set { mSellPrice = value; }
            get { return mSellPrice; }
        }

        public string Size
        {
            set { mSize = value; }
            get { return mSize; }
        }

        public int Direction 
        {
            set { mDirection = value; }
            get { return mDirection; }
        }

        public string Remark 
        {
            set { mRemark = value; }
            get { return mRemark; }
        }

        public string ReasonID
        {
            set { mReasonID = value; }
            get { return mReasonID; }
        }
        

        /// <summary>
        /// 添加一行明细
        /// </summary>
        /// <returns></returns>
        public bool Add()
        {
            // Throws a plain Exception, not an ArgumentException, when the code is null or empty;
            // no other field is checked.
            if (string.IsNullOrEmpty(mNoticeCode))  throw new Exception("NoticeCode must apply");
            return mNoticeDetailData.Add(mNoticeCode, mProductCode, mSuitCode, mSuitRowNo, mProductName, mUnit, mAmount, mSellPrice, mSize, mDirection, mRemark, mReasonID);
        }

        /// <summary>
        /// 以数据表的方式添加明细
        /// </summary>
        /// <param name="noticeCode"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool Add(string noticeCode, DataTable dt)
        {
            if (string.IsNullOrEmpty(noticeCode)) throw new Exception("NoticeCode must apply");
            // Stored in the field because the single Add reads mNoticeCode; this overwrites any
            // code set earlier.
            mNoticeCode = noticeCode;
            bool ret = true;
            // Each row must have all eleven columns named below: a missing column throws
            // ArgumentException, and DBNull in SuitRowNo, Amount, SellPrice or Direction makes
            // Convert throw InvalidCastException. This method does not undo rows already added
            // before such a throw.
            foreach (DataRow dr in dt.Rows)
            {
                mProductCode = dr["ProductCode"].ToString();
                mSuitCode = dr["SuitCode"].ToString();
                mSuitRowNo = Convert.ToInt32(dr["SuitRowNo"]);
                mProductName = dr["ProductName"].ToString();
                mUnit = dr["Unit"].ToString();
                mAmount = Convert.ToInt32(dr["Amount"]);
                mSellPrice = Convert.ToDecimal(dr["SellPrice"]);
                mSize = dr["Size"].ToString();
                mDirection = Convert.ToInt32(dr["Direction"]);
                mRemark = dr["Remark"].ToString();
                mReasonID = dr["ReasonID"].ToString();
                // The non-short-circuit &= runs Add for every row even after a failure; for
                // results true, false, true it returns false with all three rows attempted, and an
                // empty table returns true.
                ret &= Add();
            }
            return ret;
        }

        /// <summary>
        /// 删除一行明细
        /// </summary>
        public void Delete()
        {
            // Only the four key fields are used; the rest of the object is ignored.
            mNoticeDetailData.Delete(mNoticeCode, mProductCode, mSuitCode, mSuitRowNo);
        }

        /// <summary>
        /// 清除退货通知下的所有明细
        /// </summary>
        public void Clear()
        {
            // Needs only NoticeCode; every detail line under that code is affected.
            mNoticeDetailData.Clear(mNoticeCode);
        }

        /// <summary>
        /// 指定通知编号下的所有退货通知明细
        /// </summary>
        /// <returns></returns>
        public DataSet ListByNoticeCode() 
        {
            return mNoticeDetailData.ListByNoticeCode(mNoticeCode);
        }
    }
}
