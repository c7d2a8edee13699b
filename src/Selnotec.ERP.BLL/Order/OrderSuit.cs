/*
 * Business wrapper for the suit lines of an order. An instance holds one line's form code, row
 * number, code, name and two prices, and passes them to the order suit data object to add a line,
 * delete one line or all lines of an order, or list lines by form code.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Order
{
    public class OrderSuit
    {
        private Selnotec.ERP.DAL.Order.OrderSuitData mOrderSuitData = new Selnotec.ERP.DAL.Order.OrderSuitData();

        #region variable
        private long mFormCode;
        private int mSuitRowNo;
        private string mSuitCode;
        private string mSuitName;
        private decimal mVPrice;
        private decimal mPrice;

        #endregion
        #region props
        public long FormCode
        {
            set { mFormCode = value; }
            get { return mFormCode; }
        }
        public int SuitRowNo
        {
            set { mSuitRowNo = value; }
            get { return mSuitRowNo; }
        }
        public string SuitCode
        {
            set { mSuitCode = value; }
            get { return mSuitCode; }
        }
        public string SuitName
        {
            set { mSuitName = value; }
            get { return mSuitName; }
        }
        public decimal VPrice
        {
            set { mVPrice = value; }
            get { return mVPrice; }
        }
        public decimal Price
        {
            set { mPrice = value; }
            get { return mPrice; }
        }
        #endregion

        #region 方法
        public void Add()
        {
            mOrderSuitData.Add(mFormCode, mSuitRowNo, mSuitCode, mSuitName, mVPrice, mPrice);
        }

        /// <summary>
        /// Adds every row under formCode by copying the row into this instance's fields and calling
        /// Add, so after the loop the fields hold the last row's values. An empty table changes
        /// nothing, not even FormCode. The SuitRowNo, SuitCode, SuitName, Vprice and Price columns
        /// must exist, and the numeric ones must not be null.
        /// </summary>
        public void Add(long formCode, DataTable dt)
        {
            if (dt.Rows.Count > 0)
            {
                mFormCode = formCode;
                foreach (DataRow dr in dt.Rows)
                {
                    mSuitRowNo = Convert.ToInt32(dr["SuitRowNo"]);
                    mSuitCode = dr["SuitCode"].ToString();
                    mSuitName = dr["SuitName"].ToString();
                    mVPrice = Convert.ToDecimal(dr["Vprice"]);
                    mPrice = Convert.ToDecimal(dr["Price"]);

                    this.Add();
                }
            }
        }
        public void Delete()
        {
            // Deletes one line, identified by form code, row number and suit code together.
            mOrderSuitData.Delete(mFormCode, mSuitRowNo, mSuitCode);
        }

        public void DelByFormCode()
        {
            // Deletes every suit line of the current FormCode.
            mOrderSuitData.Delete(mFormCode);
        }

        public DataSet ListByFormCode()
        {
            return mOrderSuitData.ListByFormCode(mFormCode);
        }

        #endregion
    }
}
