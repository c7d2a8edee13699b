/*
 * Holds one self-assembled suit record in memory and moves it to and from the data layer. Callers
 * set the properties, then Add or Edit validates the pricing and code and writes the header. The
 * rows in SelfDetail are written separately with AddDetail and removed with ClearDetail. View and
 * ViewRelation do the reverse, filling every field and replacing SelfDetail from a two-table
 * result, while the remaining methods are lookups passed to the same data object.
 */
using System;
using System.Data;
using Selnotec.ERP.Model.Product;
using Selnotec.ERP.DAL.Product;

using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Product
{
    public class SelfSuit
    {
        #region 变量

        /// <summary>
        /// Data-access object used by every method; each SelfSuit instance has its own.
        /// </summary>
        private SelfSuitData mSelfSuitData = new SelfSuitData();

        #endregion

        #region 属性

        private string mSelfCode;

        public string SelfCode
        {
            get { return mSelfCode; }
            set { mSelfCode = value; }
        }

        private string mSelfName;

        public string SelfName
        {
            get { return mSelfName; }
            set { mSelfName = value; }
        }

        private int mAmount;

        public int Amount
        {
            get { return mAmount; }
            set { mAmount = value; }
        }

        private decimal mDiscount;

        public decimal Discount
        {
            get { return mDiscount; }
            set { mDiscount = value; }
        }

        private DateTime mBeginTime;

        public DateTime BeginTime
        {
            get { return mBeginTime; }
            set { mBeginTime = value; }
        }

        private DateTime mEndTime;

        public DateTime EndTime
        {
            get { return mEndTime; }
            set { mEndTime = value; }
        }

        private bool mIsTrue;

        public bool IsTrue
        {
            get { return mIsTrue; }
            set { mIsTrue = value; }
        }

        /// <summary>
        /// Has no setter; it changes only when View or ViewRelation loads a record.
        /// </summary>
        private DateTime mCreateTime;

        public DateTime CreateTime
        {
            get { return mCreateTime; }
        }

        /// <summary>
        /// Each read of SelfDetailFrame builds a new empty table, so every instance starts with its
        /// own detail table holding the expected columns.
        /// </summary>
        private DataTable mSelfDetail = SelfDetailFrame;

        public DataTable SelfDetail
        {
            get { return mSelfDetail; }
            set { mSelfDetail = value; }
        }

        /// <summary>
        /// Column layout that AddDetail reads from; ClassName is part of the layout but AddDetail
        /// does not send it to the data layer.
        /// </summary>
        public static DataTable SelfDetailFrame
        {
            get
            {
                DataTable dataTable = new DataTable();
                dataTable.Columns.Add("SelfCode", typeof(string));
                dataTable.Columns.Add("ProductCode", typeof(string));
                dataTable.Columns.Add("ProductName", typeof(string));
                dataTable.Columns.Add("MustNum", typeof(int));
                dataTable.Columns.Add("OrderBy", typeof(int));
                dataTable.Columns.Add("ClassName", typeof(string));
                dataTable.Columns.Add("ProductList", typeof(string));
                dataTable.Columns.Add("ClassType", typeof(string));
                return dataTable;
            }
        }

        private decimal mVPrice = 0;

        public decimal VPirce
        {
            get { return mVPrice; }
            set { mVPrice = value; }
        }

        private decimal mPrice = 0;

        public decimal Price
        {
            get { return mPrice; }
            set { mPrice = value; }
        }

        private decimal mQuotaPrice = 0;

        public decimal QuotaPrice
        {
            get { return mQuotaPrice; }
            set { mQuotaPrice = value; }
        }

        public enum PriceTypeEnum
        {
            Discount = 0,
            QuotaPrice = 1
        }

        /// <summary>
        /// Derived from the two price fields rather than stored: a positive Discount wins,
        /// otherwise a positive QuotaPrice gives QuotaPrice, and when neither is positive the
        /// default Discount is returned. Example: Discount 0 with QuotaPrice 99 gives QuotaPrice.
        /// </summary>
        public PriceTypeEnum PriceType
        {
            get
            {
                PriceTypeEnum priceType = PriceTypeEnum.Discount;

                if (mDiscount > 0)
                {
                    priceType = PriceTypeEnum.Discount;
                }
                else if (mQuotaPrice > 0)
                {
                    priceType = PriceTypeEnum.QuotaPrice;
                }

                return priceType;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Validates first, so nothing is written when the pricing or code check fails; returns the
        /// integer the data layer gives back. Detail rows are not written here.
        /// </summary>
        public int Add()
        {
            CheckInput();
            return mSelfSuitData.Add(mSelfCode, mSelfName, mAmount, mDiscount, mBeginTime, mEndTime, mIsTrue, mQuotaPrice);
        }

        /// <summary>
        /// Exactly one of Discount and QuotaPrice must be set: 0 and 0 fails, 0.8 and 50 fails, 0.8
        /// and 0 passes. The code must also be non-empty.
        /// </summary>
        private void CheckInput()
        {
            if (mDiscount == 0 && mQuotaPrice == 0)
            {
                throw new Exception("折扣和固定价格不能同时为0");
            }

            if (mDiscount > 0 && mQuotaPrice > 0)
            {
                throw new Exception("折扣和固定价格不能同时存在");
            }

            if (string.IsNullOrEmpty(mSelfCode))
            {
                throw new Exception("编码不能为空");
            }
        }

        /// <summary>
        /// Only the code is checked; the other fields play no part in the delete.
        /// </summary>
        public void Delete()
        {
            if (string.IsNullOrEmpty(mSelfCode))
            {
                throw new Exception("编码不能为空");
            }

            mSelfSuitData.Delete(mSelfCode);
        }

        /// <summary>
        /// Same validation as Add, then updates the header by code; SelfDetail is not written.
        /// </summary>
        public void Edit()
        {
            CheckInput();
            mSelfSuitData.Edit(mSelfCode, mSelfName, mAmount, mDiscount, mBeginTime, mEndTime, mIsTrue, mQuotaPrice);
        }

        /// <summary>
        /// Requires SelfCode; when the result is empty or does not hold exactly two tables, every
        /// field is left as it was and no error is raised.
        /// </summary>
        public void View()
        {
            if (string.IsNullOrEmpty(mSelfCode))
            {
                throw new Exception("编码不能为空");
            }

            DataSet dataSet = mSelfSuitData.View(mSelfCode);

            if (!Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
            {
                if (dataSet.Tables.Count == 2)
                {
                    // Only the first header row is read.
                    DataRow dataRow = dataSet.Tables[0].Rows[0];

                    mSelfCode = dataRow["SelfCode"].ToString();
                    mSelfName = dataRow["SelfName"].ToString();
                    mAmount = Convert.ToInt32(dataRow["Amount"]);
                    // Discount keeps four decimals and QuotaPrice two, so 0.123456 becomes 0.1235
                    // and 99.999 becomes 100.00.
                    mDiscount = Math.Round(Convert.ToDecimal(dataRow["Discount"]), 4);
                    // A null BeginTime or EndTime is loaded as DateTime.MaxValue, and a null
                    // CreateTime as DateTime.MinValue.
                    mBeginTime = dataRow["BeginTime"] != DBNull.Value ? Convert.ToDateTime(dataRow["BeginTime"]) : DateTime.MaxValue;
                    mEndTime = dataRow["EndTime"] != DBNull.Value ? Convert.ToDateTime(dataRow["EndTime"]) : DateTime.MaxValue;
                    mIsTrue = Convert.ToBoolean(dataRow["IsTrue"]);
                    mCreateTime = dataRow["CreateTime"] != DBNull.Value ? Convert.ToDateTime(dataRow["CreateTime"]) : DateTime.MinValue;
                    mQuotaPrice = Math.Round(Convert.ToDecimal(dataRow["QuotaPrice"]), 2);

                    // The loaded table replaces the detail table, so its columns come from the
                    // query rather than from SelfDetailFrame.
                    mSelfDetail = dataSet.Tables[1];
                }
            }
        }

        /// <summary>
        /// Loads the same fields as View through the data layer's ViewRelation query; the same
        /// empty-result and two-table rules apply.
        /// </summary>
        public void ViewRelation()
        {
            if (string.IsNullOrEmpty(mSelfCode))
            {
                throw new Exception("编码不能为空");
            }

            DataSet dataSet = mSelfSuitData.ViewRelation(mSelfCode);

            if (!Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
            {
                if (dataSet.Tables.Count == 2)
                {
                    DataRow dataRow = dataSet.Tables[0].Rows[0];

                    mSelfCode = dataRow["SelfCode"].ToString();
                    mSelfName = dataRow["SelfName"].ToString();
                    mAmount = Convert.ToInt32(dataRow["Amount"]);
                    mDiscount = Math.Round(Convert.ToDecimal(dataRow["Discount"]), 4);
                    mBeginTime = dataRow["BeginTime"] != DBNull.Value ? Convert.ToDateTime(dataRow["BeginTime"]) : DateTime.MaxValue;
                    mEndTime = dataRow["EndTime"] != DBNull.Value ? Convert.ToDateTime(dataRow["EndTime"]) : DateTime.MaxValue;
                    mIsTrue = Convert.ToBoolean(dataRow["IsTrue"]);
                    mCreateTime = dataRow["CreateTime"] != DBNull.Value ? Convert.ToDateTime(dataRow["CreateTime"]) : DateTime.MinValue;
                    mQuotaPrice = Math.Round(Convert.ToDecimal(dataRow["QuotaPrice"]), 2);

                    mSelfDetail = dataSet.Tables[1];
                }
            }
        }

        /// <summary>
        /// Returns the first table of the result, or null when the data set is empty, so callers
        /// must check for null.
        /// </summary>
        public DataTable ListAll()
        {
            DataSet dataSet = mSelfSuitData.ListAll();

            if (!Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
            {
                return dataSet.Tables[0];
            }

            return null;
        }

        /// <summary>
        /// Same null-on-empty rule as ListAll, using the data layer's ListValid.
        /// </summary>
        public DataTable ListValid()
        {
            DataSet dataSet = mSelfSuitData.ListValid();

            if (!Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
            {
                return dataSet.Tables[0];
            }

            return null;
        }

        /// <summary>
        /// Makes one data-layer call per row of SelfDetail under the current SelfCode, and needs a
        /// code and at least one row. Each row must hold MustNum and OrderBy values convertible to
        /// int.
        /// </summary>
        public void AddDetail()
        {
            if (string.IsNullOrEmpty(mSelfCode))
            {
                throw new Exception("编码不能为空");
            }

            if (mSelfDetail.Rows.Count <= 0)
            {
                throw new Exception("明细不能为空");
            }

            foreach (DataRow dataRow in mSelfDetail.Rows)
            {
                mSelfSuitData.AddDetail(mSelfCode, dataRow["ProductCode"].ToString(), dataRow["ProductName"].ToString(),
                    Convert.ToInt32(dataRow["MustNum"]), Convert.ToInt32(dataRow["OrderBy"]), dataRow["ProductList"].ToString(),
                    dataRow["ClassType"].ToString());
            }
        }

        /// <summary>
        /// 删除子商品集
        /// </summary>
        public void ClearDetail()
        {
            if (string.IsNullOrEmpty(mSelfCode))
            {
                throw new Exception("编码不能为空");
            }

            mSelfSuitData.ClearDetail(mSelfCode);
        }

        public bool IsUsedCode(string code)
        {
            return mSelfSuitData.IsUsedCode(code);
        }

        public bool IsUsedName(string name)
        {
            return mSelfSuitData.IsUsedName(name);
        }

        /// <summary>
        /// True only for an eight-character code starting with uppercase "Z": "Z1234567" passes,
        /// while "Z123" and "A1234567" fail.
        /// </summary>
        public bool IsValidCode(string code)
        {
            if (code.Length == 8 && code.Substring(0, 1) == "Z")
            {
                return true;
            }

            return false;
        }

        #region 获取专区上可列的单品
        /// <summary>
        /// 获取专区上可列的单品
        /// </summary>
        /// <param name="suitType">1精确 2模糊 searchTerms</param>
        /// <returns></returns>
        public DataTable GetWebProduct(string suitType)
        {
            return mSelfSuitData.GetWebProduct(suitType).Tables[0];
        }
        #endregion

        #region 组合商品集能够列选的单品
        /// <summary>
        /// 组合商品集能够列选的单品
        /// </summary>
        /// <param name="suitType"></param>
        /// <returns></returns>
        public DataTable GetRelationProduct(string suitType)
        {
            // Uses the current SelfCode, so set it before calling.
            return mSelfSuitData.GetRelationProduct(mSelfCode, suitType).Tables[0];
        }
        #endregion

        #endregion
    }
}
