/*
 * Holds one line of a returns document (returns code, product, set code and row, name, quantity,
 * price, discount, size, reason, remark) and passes it to the DAL class of the same name. Add
 * writes all eleven fields. ListByReturnsCode and ListByReturnsCodeWithPos filter by the
 * instance's ReturnsCode, so that must be set first. The other queries take their key as an
 * argument and ignore the instance fields.
 */
using System.Data;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 退货单
    /// </summary>
    public class ReturnsDetail
    {
        /// <summary>
        /// Each instance creates its own DAL object.
        /// </summary>
        private DAL.Stock.Voucher.ReturnsDetail mReturnsDetailData = new DAL.Stock.Voucher.ReturnsDetail();

        /// <summary>
        /// Leaves every field at its default. This fits queries that only need ReturnsCode set
        /// afterwards.
        /// </summary>
        public ReturnsDetail()
        { }

        /// <summary>
        /// The parameters come in the same order that Add later sends them to the DAL, so one line
        /// item can be built and saved with a single constructor call followed by Add.
        /// </summary>
        public ReturnsDetail(string pReturnsCode, string pProductCode, string pSuitCode, int pSuitRowNo, string pProductName, int pAmount, decimal pSellPrice, decimal discount, string pSize, string pReasonID, string pRemark)
        {
            mReturnsCode = pReturnsCode;
            mProductCode = pProductCode;
            mSuitCode = pSuitCode;
            mSuitRowNo = pSuitRowNo;
            mProductName = pProductName;
            mAmount = pAmount;
            mSellPrice = pSellPrice;
            // The parameter named discount hides the field, so this. is needed. Without it the
            // assignment would set the parameter to itself and leave the field at 0.
            this.discount = discount;
            mSize = pSize;
            mReasonID = pReasonID;
            mRemark = pRemark;
        }

        #region 成员定义
        private string mReturnsCode;
        private string mProductCode;
        private string mSuitCode;
        private int mSuitRowNo;
        private string mProductName;
        private int mAmount;
        private decimal mSellPrice;
        private decimal discount;
        private string mSize;
        private string mReasonID;
        private string mRemark; 
        #endregion

        #region 属性定义

        public string ReturnsCode
        {
            get { return mReturnsCode; }
            set { mReturnsCode = value; }
        }

        public string ProductCode
        {
            get { return mProductCode; }
            set { mProductCode = value; }
        }


        public string SuitCode
        {
            get { return mSuitCode; }
            set { mSuitCode = value; }
        }

        public int SuitRowNo
        {
            get { return mSuitRowNo; }
            set { mSuitRowNo = value; }
        }

        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }

        public int Amount
        {
            get { return mAmount; }
            set { mAmount = value; }
        }

        public decimal SellPrice
        {
            get { return mSellPrice; }
            set { mSellPrice = value; }
        }

        public decimal Discount
        {
            get { return discount; }
            set { discount = value; }
        }

        public string Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public string ReasonID
        {
            get { return mReasonID; }
            set { mReasonID = value; }
        }

        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }
        #endregion
        #region 方法
        /// <summary>
        /// 增加退货明细
        /// </summary>
        public void Add()
        {
            // The argument order must match the DAL's Add. Swapping two values of the same type,
            // such as product code and set code, would still compile but store them in each
            // other's place.
            mReturnsDetailData.Add(mReturnsCode, mProductCode, mSuitCode, mSuitRowNo, mProductName, mAmount, mSellPrice, discount, mSize, mReasonID, mRemark);
        }

        /// <summary>
        /// 根据退货单编号获得明细列表
        /// </summary>
        /// <returns></returns>
        public DataSet ListByReturnsCode()
        {
            // Uses the instance's mReturnsCode, so set ReturnsCode first; on a default-constructed
            // object it is null.
            return mReturnsDetailData.ListByReturnsCode(mReturnsCode);
        }

        /// <summary>
        /// 根据退货单编号获得明细列表(扫描退货单时使用)
        /// </summary>
        /// <returns></returns>
        public DataSet ListByReturnsCodeWithPos()
        {
            // Filters by the same instance field as ListByReturnsCode but calls the DAL's WithPos
            // variant.
            return mReturnsDetailData.ListByReturnsCodeWithPos(mReturnsCode);
        }

        /// <summary>
        /// 收货单上求积分商品总和和金额总和
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public DataTable GetReturnSumPoints(string returnsCode)
        {
            // Uses the returnsCode argument, not the ReturnsCode field, so it works on any
            // instance.
            return mReturnsDetailData.GetReturnSumPoints(returnsCode);
        }

        /// <summary>
        /// 根据退货通知单编号获得明细列表
        /// </summary>
        /// <returns></returns>
        public DataSet ListByNoticeCode(string noticeCode)
        {
            return mReturnsDetailData.ListByNoticeCode(noticeCode);
        }

        /// <summary>
        /// 根据批量统计指定单据退入总数
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataSet GetSumByCondition(string condition, string houseCode)
        {
            return mReturnsDetailData.GetSumByCondition(condition, houseCode);
        }
        #endregion
    }
}
