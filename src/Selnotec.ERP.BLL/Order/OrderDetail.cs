/*
 * Holds one order line (product, quantity, price, suit grouping, points) in mutable fields and
 * turns those fields into calls on the DAL OrderDetail for insert, delete, price change and
 * lookups. The write methods read the current field values, so callers set FormCode and the key
 * fields ProductCode, SuitCode and SuitRowNo before calling Add, Delete, EditAmount,
 * UpdateSellPrice or ListSuitProduct. The bulk Add walks a DataTable and reuses this same instance
 * for every row. Query methods return the DAL's first table, or rows filtered in memory from a
 * caller's detail table.
 */
namespace Selnotec.ERP.BLL.Order
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using Selnotec.ERP.Common.Data;
    using Selnotec.ERP.DAL.Order;
    using Selnotec.ERP.Model.Order;

    public class OrderDetail
    {
        private int mDistributeAmount;
        private decimal mDiscount;
        private long mFormCode;
        private int mOrderAmount;
        private Selnotec.ERP.DAL.Order.OrderDetail mOrderDetailData = new Selnotec.ERP.DAL.Order.OrderDetail();
        private string mProductCode;
        private string mProductName;
        private decimal mSellPrice;
        private string mSize;
        /// <summary>
        /// A fresh line defaults to suit code "0" and suit row 1, and "0" is one of the values
        /// GetCommonDetail treats as a line outside any suit.
        /// </summary>
        private string mSuitCode = "0";
        private int mSuitRowNo = 1;
        private string mUnit;
        private int points;
        private string productType;

        /// <summary>
        /// Refuses a line with no product code, then sends every field except Discount and
        /// DistributeAmount to the DAL insert.
        /// </summary>
        internal void Add()
        {
            if (string.IsNullOrEmpty(this.mProductCode))
            {
                throw new Exception("ProductCode cannot be null");
            }
            this.mOrderDetailData.Add(this.mFormCode, this.mProductCode, this.mProductName, this.mUnit, this.mOrderAmount, this.mSellPrice, this.mSize, this.mSuitCode, this.mSuitRowNo, this.points, this.productType);
        }

        /// <summary>
        /// Returns false for an empty table without touching FormCode. Otherwise it copies each row
        /// into this instance's fields and inserts it through Add, so after the loop the fields
        /// hold the last row's values. An exception from any row, such as a missing ProductCode or
        /// an unconvertible number, stops the loop.
        /// </summary>
        internal bool Add(long formCode, DataTable dt)
        {
            bool flag = false;
            if (dt.Rows.Count > 0)
            {
                this.mFormCode = formCode;
                foreach (DataRow row in dt.Rows)
                {
                    this.mProductCode = row["ProductCode"].ToString();
                    this.mProductName = row["ProductName"].ToString();
                    this.mUnit = row["Unit"].ToString();
                    this.mOrderAmount = Convert.ToInt32(row["OrderAmount"]);
                    this.mSellPrice = Convert.ToDecimal(row["SellPrice"]);
                    this.mSize = row["Size"].ToString();
                    if (row["SuitCode"] != null)
                    {
                        this.mSuitCode = row["SuitCode"].ToString();
                    }
                    // When SuitRowNo is DBNull the field is not reset, so it keeps 1 on a fresh
                    // instance or the value left by the preceding row.
                    if (row["SuitRowNo"] != DBNull.Value)
                    {
                        this.mSuitRowNo = Convert.ToInt32(row["SuitRowNo"]);
                    }
                    // Points, by contrast, is reset to 0 for a DBNull value.
                    if (row["Points"] != DBNull.Value)
                    {
                        this.points = Convert.ToInt32(row["Points"]);
                    }
                    else
                    {
                        this.points = 0;
                    }
                    this.productType = row["ProductType"].ToString();
                    this.Add();
                }
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Deletes the single line keyed by form code, product code, suit code and suit row number,
        /// all taken from the current fields.
        /// </summary>
        internal void Delete()
        {
            this.mOrderDetailData.Delete(this.mFormCode, this.mProductCode, this.mSuitCode, this.mSuitRowNo);
        }

        /// <summary>
        /// Removes every line of the form held in FormCode.
        /// </summary>
        internal void DeleteAll()
        {
            this.mOrderDetailData.Delete(this.mFormCode);
        }

        internal bool DelCard(long pFormCode)
        {
            return this.mOrderDetailData.DelCard(pFormCode);
        }

        /// <summary>
        /// Replaces the stored line with the current field values by deleting on the key and then
        /// inserting. Both steps use the same key fields, so changing ProductCode, SuitCode or
        /// SuitRowNo before the call makes it delete and insert under the new key.
        /// </summary>
        internal void EditAmount()
        {
            this.Delete();
            this.Add();
        }

        internal bool ClearAndAdd(long formCode, DataTable dtDetail, DataTable dtSuit, int status)
        {
            return this.mOrderDetailData.ClearAndAdd(formCode, dtDetail, dtSuit, status);
        }

        /// <summary>
        /// Filters in memory for lines outside a suit, meaning SuitCode is '0', null, empty or
        /// starts with 'D'. A line with SuitCode "S01" is left out.
        /// </summary>
        public static DataRow[] GetCommonDetail(DataTable dtDetail)
        {
            return dtDetail.Select("Suitcode='0' or suitCode is null or SuitCode='' or SuitCode like 'D%'");
        }

        public DataTable GetByArea(string province, string city, string area, DateTime beginTime, DateTime endTime)
        {
            DataSet set = this.mOrderDetailData.GetByArea(province, city, area, beginTime, endTime);
            // Returns null when the DAL set is reported empty. The other query methods below index
            // Tables[0] directly without this check.
            if (Common.DataSetIsEmpty(set))
            {
                return null;
            }
            return set.Tables[0];
        }

        public DataTable GetByCondition(string condition)
        {
            return this.mOrderDetailData.GetByCondition(condition).Tables[0];
        }

        public DataTable GetByProvince(string province, DateTime beginTime, DateTime endTime)
        {
            return this.mOrderDetailData.GetByProvince(province, beginTime, endTime).Tables[0];
        }

        public DataSet GetDisuseOrderDetail(string formCode)
        {
            return this.mOrderDetailData.GetDisuseOrderDetail(formCode);
        }

        public DataTable GetSumAndUnitByCondition(string condition)
        {
            return this.mOrderDetailData.GetSumAndUnitByCondition(condition).Tables[0];
        }

        public DataTable GetSumByCondition(string condition)
        {
            return this.mOrderDetailData.GetSumByCondition(condition).Tables[0];
        }

        public int SumProductsByCondition(string condition)
        {
            return this.mOrderDetailData.SumProductsByCondition(condition);
        }

        /// <summary>
        /// Builds a DataTable.Select filter that turns a null suit code into an empty string and
        /// doubles single quotes, so the value stays one literal. For suit code "A'1" and row 2 the
        /// filter is SuitCode='A''1' and SuitRowNo=2.
        /// </summary>
        public static DataRow[] GetSuitDetail(DataTable dtDetail, string suitcode, int suitRowNo)
        {
            return dtDetail.Select("SuitCode='" + (suitcode ?? string.Empty).Replace("'", "''") + "' and SuitRowNo=" + suitRowNo);
        }

        /// <summary>
        /// Reads the lines of the form in FormCode into OrderDetailInfo objects. The using block
        /// disposes the reader once all rows are read or an exception leaves the loop.
        /// </summary>
        internal List<OrderDetailInfo> ListByFormCode()
        {
            List<OrderDetailInfo> list = new List<OrderDetailInfo>();
            using (SqlDataReader reader = this.mOrderDetailData.ListByFormCode(this.mFormCode))
            {
                while (reader.Read())
                {
                    OrderDetailInfo item = new OrderDetailInfo();
                    item.Order.Id = Convert.ToInt64(reader["FormCode"]);
                    item.Unit = reader["Unit"].ToString();
                    item.OrderAmount = Convert.ToInt32(reader["OrderAmount"]);
                    item.SellPrice = Convert.ToDecimal(reader["SellPrice"]);
                    item.ProductCode = reader["ProductCode"].ToString();
                    item.ProductName = reader["ProductName"].ToString();
                    item.Size = reader["Size"].ToString();
                    // Only DistributeAmount tolerates DBNull, which becomes 0. A DBNull in any
                    // other numeric column makes Convert throw.
                    item.DistributeAmount = (reader["DistributeAmount"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["DistributeAmount"]);
                    item.SuitCode = reader["SuitCode"].ToString();
                    // The reader's SuitRowNo column fills SuitSerial, and its OrderPoints column
                    // fills Points.
                    item.SuitSerial = Convert.ToInt32(reader["SuitRowNo"]);
                    item.Discount = Convert.ToDecimal(reader["Discount"]);
                    item.Points = Convert.ToInt32(reader["OrderPoints"]);
                    list.Add(item);
                }
            }
            return list;
        }

        internal DataTable ListEveryProduct()
        {
            return this.mOrderDetailData.ListEveryProducts(this.mFormCode).Tables[0];
        }

        /// <summary>
        /// Looks up the suit identified by the current FormCode, SuitCode and SuitRowNo.
        /// </summary>
        internal DataSet ListSuitProduct()
        {
            return this.mOrderDetailData.ListSuitProduct(this.mFormCode, this.mSuitCode, this.mSuitRowNo);
        }

        public long FormCode
        {
            get
            {
                return this.mFormCode;
            }
            set
            {
                this.mFormCode = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return this.mProductCode;
            }
            set
            {
                this.mProductCode = value;
            }
        }

        public string ProductName
        {
            get
            {
                return this.mProductName;
            }
            set
            {
                this.mProductName = value;
            }
        }

        public string Unit
        {
            get
            {
                return this.mUnit;
            }
            set
            {
                this.mUnit = value;
            }
        }

        public int OrderAmount
        {
            get
            {
                return this.mOrderAmount;
            }
            set
            {
                this.mOrderAmount = value;
            }
        }

        public decimal SellPrice
        {
            get
            {
                return this.mSellPrice;
            }
            set
            {
                this.mSellPrice = value;
            }
        }

        public decimal Discount
        {
            get
            {
                return this.mDiscount;
            }
            set
            {
                this.mDiscount = value;
            }
        }

        public string Size
        {
            get
            {
                return this.mSize;
            }
            set
            {
                this.mSize = value;
            }
        }

        public string SuitCode
        {
            get
            {
                return this.mSuitCode;
            }
            set
            {
                this.mSuitCode = value;
            }
        }

        public int Points
        {
            get
            {
                return this.points;
            }
            set
            {
                this.points = value;
            }
        }

        public string ProductType
        {
            get
            {
                return this.productType;
            }
            set
            {
                this.productType = value;
            }
        }

        public int SuitRowNo
        {
            get
            {
                return this.mSuitRowNo;
            }
            set
            {
                this.mSuitRowNo = value;
            }
        }

        public int DistributeAmount
        {
            get
            {
                return this.mDistributeAmount;
            }
            set
            {
                this.mDistributeAmount = value;
            }
        }

        /// <summary>
        /// This method and DelCard take the form code as an argument and ignore the FormCode field.
        /// </summary>
        internal bool UpdateCardNum(long pFormCode, int newNum)
        {
            return this.mOrderDetailData.UpdateCardNum(pFormCode, newNum);
        }

        /// <summary>
        /// Changes the price of the one line keyed by the current form code, product code, suit
        /// code and suit row number. The instance's own SellPrice field is not updated.
        /// </summary>
        internal void UpdateSellPrice(decimal newPrice)
        {
            this.mOrderDetailData.UpdateSellPrice(this.mFormCode, this.mProductCode, this.mSuitCode, this.mSuitRowNo, newPrice);
        }
    }
}
