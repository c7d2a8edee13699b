/*
 * Holds the SQL for order lines: adding, deleting and repricing single lines, rewriting all lines
 * and suits of an order, and reading them back for screens, sales totals and printouts. All
 * inserts share one template whose parameter names carry a prefix. A single line uses plain names,
 * while a full rewrite gives each row its own prefix inside one batch. Filtered reports take a raw
 * condition that Where turns into a where clause, and the totals queries place it between SumSql
 * and SumGroup. Lines with SuitCode '0' are the ones outside any suit, and that is how the detail
 * tables are split.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单明细
    /// </summary>
    public class OrderDetail
    {
        private const string Insert = "insert into OrderDetail(FormCode, ProductCode, ProductName, Unit, OrderAmount, SellPrice, Size, SuitCode, SuitRowNo, Points, ProductType) values({0}FormCode, {0}ProductCode, {0}ProductName, {0}Unit, {0}OrderAmount, {0}SellPrice, {0}Size, {0}SuitCode, {0}SuitRowNo, {0}Points, {0}ProductType);";

        /// <summary>
        /// 产品 (或它的单件) 是否已被下单
        /// </summary>
        public bool ExistsProduct(string productCode)
        {
            // This is a prefix match: the given code matches itself and any longer code that
            // begins with it.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderDetail where ProductCode like @ProductCode || '%'", SqlHelper.Param("@ProductCode", productCode))) > 0;
        }

        public void Add(long formCode, string productCode, string productName, string unit, int orderAmount, decimal sellPrice, string size, string suitCode, int suitRowNo, int points, string productType)
        {
            // Uses plain "@" names because only one row is inserted.
            SqlHelper.ExecuteNonQuery(string.Format(Insert, "@"), DetailParams("@", formCode, productCode, productName, unit, orderAmount, sellPrice, size, suitCode, suitRowNo, points, productType));
        }

        public void Delete(long formCode, string productCode, string suitCode, int suitRowNo)
        {
            // A line is identified by order, product, suit code and suit row together, so the same
            // product can appear as separate lines inside different suits and outside them.
            SqlHelper.ExecuteNonQuery("delete from OrderDetail where FormCode = @FormCode and ProductCode = @ProductCode and SuitCode = @SuitCode and SuitRowNo = @SuitRowNo",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo));
        }

        public void Delete(long formCode)
        {
            SqlHelper.ExecuteNonQuery("delete from OrderDetail where FormCode = @FormCode", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 删除订单中的卡类明细
        /// </summary>
        public bool DelCard(long formCode)
        {
            // Returns true when at least one card line was removed.
            return SqlHelper.ExecuteNonQuery("delete from OrderDetail where FormCode = @FormCode and ProductType = 'Card'", SqlHelper.Param("@FormCode", formCode)) > 0;
        }

        /// <summary>
        /// 修改订单中卡类明细的数量
        /// </summary>
        public bool UpdateCardNum(long formCode, int newNum)
        {
            // Sets every card line of the order to the same amount and returns true when any line
            // changed.
            return SqlHelper.ExecuteNonQuery("update OrderDetail set OrderAmount = @OrderAmount where FormCode = @FormCode and ProductType = 'Card'",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@OrderAmount", newNum)) > 0;
        }

        public void UpdateSellPrice(long formCode, string productCode, string suitCode, int suitRowNo, decimal newPrice)
        {
            // Uses the same four-part key as Delete to reach exactly one line.
            SqlHelper.ExecuteNonQuery("update OrderDetail set SellPrice = @SellPrice where FormCode = @FormCode and ProductCode = @ProductCode and SuitCode = @SuitCode and SuitRowNo = @SuitRowNo",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo), SqlHelper.Param("@SellPrice", newPrice));
        }

        /// <summary>
        /// 清空订单的明细和套装后重新写入, 并更新订单状态 (一条语句)
        /// </summary>
        public bool ClearAndAdd(long formCode, DataTable dtDetail, DataTable dtSuit, int status)
        {
            // Both deletes come first so the inserts below rebuild the order from nothing; the
            // status update runs last in the same command text.
            StringBuilder sql = new StringBuilder("delete from OrderDetail where FormCode = @FormCode; delete from OrderSuit where FormCode = @FormCode;");
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(SqlHelper.Param("@FormCode", formCode));
            parms.Add(SqlHelper.Param("@Status", status));
            // dtDetail must not be null and must have every column read below; a null in any
            // numeric column other than Points makes Convert throw.
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                DataRow row = dtDetail.Rows[i];
                // Row i of the details uses the prefix @d{i}_ and suits use @s{i}_, so the two
                // loops never reuse a parameter name.
                string p = "@d" + i + "_";
                sql.Append(string.Format(Insert, p));
                parms.AddRange(DetailParams(p, formCode, row["ProductCode"].ToString(), row["ProductName"].ToString(), row["Unit"].ToString(), Convert.ToInt32(row["OrderAmount"]),
                    Convert.ToDecimal(row["SellPrice"]), row["Size"].ToString(), row["SuitCode"].ToString(), Convert.ToInt32(row["SuitRowNo"]),
                    row["Points"] == DBNull.Value ? 0 : Convert.ToInt32(row["Points"]), row["ProductType"].ToString()));
            }
            // A null dtSuit skips the loop, leaving the order with no suits.
            for (int i = 0; dtSuit != null && i < dtSuit.Rows.Count; i++)
            {
                DataRow row = dtSuit.Rows[i];
                string p = "@s" + i + "_";
                // Suit rows reuse the shared @FormCode rather than a per-row copy.
                sql.Append(string.Format("insert into OrderSuit(FormCode, SuitRowNo, SuitCode, SuitName, VPrice, Price) values(@FormCode, {0}SuitRowNo, {0}SuitCode, {0}SuitName, {0}VPrice, {0}Price);", p));
                parms.Add(SqlHelper.Param(p + "SuitRowNo", Convert.ToInt32(row["SuitRowNo"])));
                parms.Add(SqlHelper.Param(p + "SuitCode", row["SuitCode"].ToString()));
                parms.Add(SqlHelper.Param(p + "SuitName", row["SuitName"].ToString()));
                parms.Add(SqlHelper.Param(p + "VPrice", Convert.ToDecimal(row["VPrice"])));
                parms.Add(SqlHelper.Param(p + "Price", Convert.ToDecimal(row["Price"])));
            }
            sql.Append("update OrderForm set Status = @Status, UpdateTime = localtimestamp where FormCode = @FormCode;");
            // The result is true when the command reports any affected row.
            return SqlHelper.ExecuteNonQuery(sql.ToString(), parms.ToArray()) > 0;
        }

        /// <summary>
        /// 某地区某时段内各商品的销量
        /// </summary>
        public DataSet GetByArea(string province, string city, string area, DateTime beginTime, DateTime endTime)
        {
            // between includes both ends, so lines posted exactly at beginTime or endTime are
            // counted.
            return SqlHelper.ExecuteDataSet(SumSql + " where Province = @Province and City = @City and Area = @Area and PostTime between @BeginTime and @EndTime" + SumGroup,
                SqlHelper.Param("@Province", province), SqlHelper.Param("@City", city), SqlHelper.Param("@Area", area), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime));
        }

        public DataSet GetByProvince(string province, DateTime beginTime, DateTime endTime)
        {
            return SqlHelper.ExecuteDataSet(SumSql + " where Province = @Province and PostTime between @BeginTime and @EndTime" + SumGroup,
                SqlHelper.Param("@Province", province), SqlHelper.Param("@BeginTime", beginTime), SqlHelper.Param("@EndTime", endTime));
        }

        public DataSet GetByCondition(string condition)
        {
            // An empty condition lists every line; rows stay in entry order within each order.
            return SqlHelper.ExecuteDataSet("select * from vOrderDetail" + Where(condition) + " order by FormCode, AutoID");
        }

        public DataSet GetSumByCondition(string condition)
        {
            return SqlHelper.ExecuteDataSet(SumSql + Where(condition) + SumGroup);
        }

        public DataSet GetSumAndUnitByCondition(string condition)
        {
            // Unlike SumSql, lines are grouped with Unit and without Size, so all sizes of a
            // product merge into one row.
            return SqlHelper.ExecuteDataSet("select ProductCode, ProductName, Unit, sum(OrderAmount) as OrderAmount, sum(SellPrice * OrderAmount) as SumPrice from vOrderDetail"
                + Where(condition) + " group by ProductCode, ProductName, Unit order by ProductCode");
        }

        public int SumProductsByCondition(string condition)
        {
            // coalesce turns an empty match into 0 instead of null.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(OrderAmount), 0) from vOrderDetail" + Where(condition)));
        }

        /// <summary>
        /// 作废订单的明细
        /// </summary>
        public DataSet GetDisuseOrderDetail(string formCode)
        {
            // The code arrives as text and is cast to bigint in SQL; the inner join returns lines
            // only for orders that have a DisuseOrder row.
            return SqlHelper.ExecuteDataSet("select d.*, u.DisuseFlow, u.UserName as DisuseMan, u.DisuseTime from OrderDetail d inner join DisuseOrder u on u.FormCode = d.FormCode where d.FormCode = cast(@FormCode as bigint) order by d.AutoID",
                SqlHelper.Param("@FormCode", formCode));
        }

        public SqlDataReader ListByFormCode(long formCode)
        {
            // The reader is handed to the caller, who has to close it; Points comes back under the
            // name OrderPoints.
            return SqlHelper.ExecuteReader("select FormCode, ProductCode, ProductName, Unit, OrderAmount, SellPrice, Discount, Size, SuitCode, SuitRowNo, DistributeAmount, Points as OrderPoints, ProductType from OrderDetail where FormCode = @FormCode order by AutoID",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 订单(单据)中的所有单品及数量
        /// </summary>
        public DataSet ListEveryProducts(long formCode)
        {
            // Suit and non-suit lines of the same product and size are merged: 1 loose item plus 2
            // in a suit give one row of 3.
            return SqlHelper.ExecuteDataSet("select ProductCode, ProductName, Size, sum(OrderAmount) as OrderAmount from OrderDetail where FormCode = @FormCode group by ProductCode, ProductName, Size order by ProductCode, Size",
                SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet ListSuitProduct(long formCode, string suitCode, int suitRowNo)
        {
            return SqlHelper.ExecuteDataSet("select * from OrderDetail where FormCode = @FormCode and SuitCode = @SuitCode and SuitRowNo = @SuitRowNo order by AutoID",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo));
        }

        /// <summary>
        /// SumSql and SumGroup are used as a pair, with an optional where clause between them, and
        /// the totals are grouped by product, name and size.
        /// </summary>
        private const string SumSql = "select ProductCode, ProductName, Size, sum(OrderAmount) as OrderAmount, sum(SellPrice * OrderAmount) as SumPrice from vOrderDetail";
        private const string SumGroup = " group by ProductCode, ProductName, Size order by ProductCode, Size";

        private static string Where(string condition)
        {
            // condition is raw SQL without the where keyword; null or empty yields no clause.
            return string.IsNullOrEmpty(condition) ? "" : " where " + condition;
        }

        private static SqlParameter[] DetailParams(string prefix, long formCode, string productCode, string productName, string unit, int orderAmount, decimal sellPrice, string size, string suitCode, int suitRowNo, int points, string productType)
        {
            // Returns eleven parameters, one for each column of Insert, each named with the prefix
            // followed by the column name.
            return new SqlParameter[] { SqlHelper.Param(prefix + "FormCode", formCode), SqlHelper.Param(prefix + "ProductCode", productCode), SqlHelper.Param(prefix + "ProductName", productName),
                SqlHelper.Param(prefix + "Unit", unit), SqlHelper.Param(prefix + "OrderAmount", orderAmount), SqlHelper.Param(prefix + "SellPrice", sellPrice), SqlHelper.Param(prefix + "Size", size),
                SqlHelper.Param(prefix + "SuitCode", suitCode), SqlHelper.Param(prefix + "SuitRowNo", suitRowNo), SqlHelper.Param(prefix + "Points", points), SqlHelper.Param(prefix + "ProductType", productType) };
        }

        /// <summary>
        /// TotalPrice is the net amount: a price of 100, a discount of 20 and an amount of 2 give
        /// 160. SellPriceOriginal keeps the price before discount, and IsSpe falls back to false
        /// when no product row matches.
        /// </summary>
        private const string DetailFields = "d.ProductCode, d.ProductName, d.Unit, d.OrderAmount, d.SellPrice, d.Size, d.SuitCode, d.SuitRowNo, (d.SellPrice - d.Discount) * d.OrderAmount as TotalPrice, "
            + "coalesce(p.IsSpe, false) as IsSpe, d.Points, d.Points * d.OrderAmount as TotalPoints, d.PresentPoint, d.ProductType, d.SellPrice as SellPriceOriginal, d.Discount";

        /// <summary>
        /// 订单明细三表: 非套装明细、套装、全部明细
        /// </summary>
        public DataSet ListDataTableByFormCode(long formCode)
        {
            // Joining Clothes lets a line whose code is a Clothes code reach its product through
            // c.ProductCode, while other codes are looked up in Product directly. The tables come
            // back as loose lines, then suits, then all lines.
            return SqlHelper.ExecuteDataSet("select " + DetailFields + " from OrderDetail d left join Clothes c on c.ClothesCode = d.ProductCode left join Product p on p.ProductCode = coalesce(c.ProductCode, d.ProductCode) where d.FormCode = @FormCode and d.SuitCode = '0' order by d.AutoID; "
                + "select SuitRowNo, SuitCode, SuitName, VPrice, Price from OrderSuit where FormCode = @FormCode order by SuitRowNo; "
                + "select " + DetailFields + " from OrderDetail d left join Clothes c on c.ClothesCode = d.ProductCode left join Product p on p.ProductCode = coalesce(c.ProductCode, d.ProductCode) where d.FormCode = @FormCode order by d.AutoID",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 打印: 订单头与明细
        /// </summary>
        public DataSet PrintTableByFormCode(long formCode)
        {
            // Table 0 is the order header from vOrderForm; in table 1, SellPrice already has the
            // discount taken off.
            return SqlHelper.ExecuteDataSet("select * from vOrderForm where FormCode = @FormCode; select ProductCode, ProductName, Size, OrderAmount, SellPrice - Discount as SellPrice, (SellPrice - Discount) * OrderAmount as TotalPrice "
                + "from OrderDetail where FormCode = @FormCode order by AutoID", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 换货打印: 新订单明细与原订单明细
        /// </summary>
        public DataSet PrintExchangeTableByFormCode(long formCode)
        {
            // The second table finds the original order through the new order's OldFormCode and is
            // empty when that matches no lines.
            return SqlHelper.ExecuteDataSet("select ProductCode, ProductName, Size, OrderAmount, SellPrice - Discount as SellPrice from OrderDetail where FormCode = @FormCode order by AutoID; "
                + "select d.ProductCode, d.ProductName, d.Size, d.OrderAmount, d.SellPrice - d.Discount as SellPrice from OrderDetail d join OrderForm o on o.OldFormCode = d.FormCode where o.FormCode = @FormCode order by d.AutoID",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 库房打印: 按单品汇总的配货单
        /// </summary>
        public DataSet PrintHouseTableByFormCode(long formCode)
        {
            // Ordered and allocated amounts are summed per product and size, so each item appears
            // in one row however many lines hold it.
            return SqlHelper.ExecuteDataSet("select o.FormCode, o.HouseCode, d.ProductCode, d.ProductName, d.Size, sum(d.OrderAmount) as OrderAmount, sum(d.DistributeAmount) as DistributeAmount "
                + "from OrderDetail d join OrderForm o on o.FormCode = d.FormCode where d.FormCode = @FormCode group by o.FormCode, o.HouseCode, d.ProductCode, d.ProductName, d.Size order by d.ProductCode",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 明细及所属套装名称
        /// </summary>
        public DataSet GetDetailWithForOrder(long formCode)
        {
            // Lines outside a suit find no OrderSuit row and get a null SuitName.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, d.Size, d.OrderAmount, d.SellPrice, d.Discount, d.SuitCode, d.SuitRowNo, s.SuitName from OrderDetail d "
                + "left join OrderSuit s on s.FormCode = d.FormCode and s.SuitCode = d.SuitCode and s.SuitRowNo = d.SuitRowNo where d.FormCode = @FormCode order by d.AutoID", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 订单的退换货单应退给客户的现金
        /// </summary>
        public decimal GetReturnCash(string formCode)
        {
            // formCode must parse as a long, or long.Parse throws; an order with no return forms
            // gives 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(ReturnMoney), 0) from ReturnsForm where FormCode = @FormCode", SqlHelper.Param("@FormCode", long.Parse(formCode))));
        }

        /// <summary>
        /// 退换货打印单: 表0 订单收货信息及应退现金, 表1 退回的商品
        /// </summary>
        public DataSet PrintReturnTableByFormCode(long formCode)
        {
            // A product can appear on several order lines, so max picks one name for each returned
            // product. ReasonID is compared as text on both sides, so the columns match even if
            // their types differ.
            return SqlHelper.ExecuteDataSet("select o.FormCode, o.Addressee, o.Province, o.City, o.Address, o.Phone, o.MobilePhone, " +
                "(select coalesce(sum(ReturnMoney), 0) from ReturnsForm r where r.FormCode = o.FormCode) as ReturnMoney from OrderForm o where o.FormCode = @FormCode; " +
                "select r.ReturnsCode, d.ProductCode, (select max(ProductName) from OrderDetail od where od.FormCode = r.FormCode and od.ProductCode = d.ProductCode) as ProductName, rr.Reason " +
                "from ReturnsForm r join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode left join ReturnReason rr on cast(rr.ReasonID as varchar) = cast(d.ReasonID as varchar) " +
                "where r.FormCode = @FormCode order by r.ReturnsCode, d.ProductCode", SqlHelper.Param("@FormCode", formCode));
        }
    }
}
