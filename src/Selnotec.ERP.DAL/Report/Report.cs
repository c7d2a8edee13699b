/*
 * Builds sales, after-sales and stock reports as SQL over orders, returns, users and the daily
 * snapshot tables StorageDaily and SalesDaily. Helpers assemble the optional filters
 * (StorageWhere, SalesWhere, ProductSalesSql), while the matching parameter builders bind every
 * parameter regardless, so the statement ignores the ones it does not reference. Paged reports
 * hand the unpaged query to SqlHelper.Paging as a derived table. They then run a second aggregate
 * query with the same where clause and parameters to get totals over all matching rows. Most
 * result columns carry Chinese aliases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Report
{
    /// <summary>
    /// 销售、售后与库存报表
    /// </summary>
    public class Report
    {
        #region 日统计指标
        /// <summary>
        /// 期间的用户、订单、发货与退换货指标 (P 个人用户, C 企业用户; Net 网站来源, Call 呼叫中心来源)
        /// </summary>
        public IDataReader GetSummary(DateTime begin, DateTime end)
        {
            // The CTE po holds the orders posted in the range with their user's type and source.
            // Every subquery returns exactly one row, so the comma cross join yields a single
            // summary row. Orders whose user is missing count in Orders but in no P/C or Net/Call
            // bucket, because the left join leaves those columns null. SentOrdersSum uses its own
            // subquery because the join to OrderDetail repeats Price once per line. The table is
            // returned as a reader over the buffered rows.
            return SqlHelper.ExecuteDataTable("with po as (select f.FormCode, f.UserID, f.Price, u.UserType, u.Source from OrderForm f left join Users u on u.UserID = f.UserID where f.PostTime between @Begin and @End)"
                + " select * from (select count(distinct UserID) as Users, count(distinct UserID) filter (where UserType = 0) as PUsers, count(distinct UserID) filter (where UserType = 1) as CUsers,"
                + " count(distinct UserID) filter (where Source = 0) as NetUsers, count(distinct UserID) filter (where Source = 1) as CallUsers,"
                + " count(*) as Orders, sum(Price) as OrdersSum, count(*) filter (where UserType = 0) as POrders, sum(Price) filter (where UserType = 0) as POrdersSum,"
                + " count(*) filter (where UserType = 1) as COrders, sum(Price) filter (where UserType = 1) as COrdersSum,"
                + " count(*) filter (where Source = 0) as FromNet, sum(Price) filter (where Source = 0) as FromNetSum,"
                + " count(*) filter (where Source = 0 and UserType = 0) as FromNetP, sum(Price) filter (where Source = 0 and UserType = 0) as FromNetPSum,"
                + " count(*) filter (where Source = 0 and UserType = 1) as FromNetC, sum(Price) filter (where Source = 0 and UserType = 1) as FromNetCSum,"
                + " count(*) filter (where Source = 1) as FromCall, sum(Price) filter (where Source = 1) as FromCallSum,"
                + " count(*) filter (where Source = 1 and UserType = 0) as FromCallP, sum(Price) filter (where Source = 1 and UserType = 0) as FromCallPSum,"
                + " count(*) filter (where Source = 1 and UserType = 1) as FromCallC, sum(Price) filter (where Source = 1 and UserType = 1) as FromCallCSum from po) a,"
                + " (select count(*) as UsersNew, count(*) filter (where UserType = 0) as PUsersNew, count(*) filter (where UserType = 1) as CUsersNew,"
                + " count(*) filter (where Source = 0) as NetUsersNew, count(*) filter (where Source = 1) as CallUsersNew from Users where RegTime between @Begin and @End) b,"
                + " (select sum(d.OrderAmount * d.CostPrice) as OrdersCost, sum(d.OrderAmount * d.SellPrice) as OrdersSell from OrderDetail d join po on po.FormCode = d.FormCode) c,"
                + " (select count(distinct f.FormCode) as SentOrders, (select sum(Price) from OrderForm where SendTime between @Begin and @End) as SentOrdersSum,"
                + " sum(d.OrderAmount * d.CostPrice) as SentOrdersCost, sum(d.OrderAmount * d.SellPrice) as SentOrdersSell"
                + " from OrderForm f left join OrderDetail d on d.FormCode = f.FormCode where f.SendTime between @Begin and @End) s,"
                + " (select count(*) filter (where ReturnsType = 0) as ReturnOrders, sum(ReturnMoney) filter (where ReturnsType = 0) as ReturnSum,"
                + " count(*) filter (where ReturnsType = 1) as ChangeOrders, sum(TotalSum) filter (where ReturnsType = 1) as ChangeSum,"
                + " count(*) filter (where ReturnsType = 2) as RejectOrders, sum(TotalSum) filter (where ReturnsType = 2) as RejectSum,"
                + " count(*) filter (where ReturnsType is null) as notypeReturn, sum(ReturnMoney) filter (where ReturnsType is null) as notypeReturnSum"
                + " from ReturnsForm where CreateTime between @Begin and @End) r,"
                + " (select count(*) as ChangeIn, sum(TotalSum) as ChangeInSum from ReturnsForm where ReturnsType = 1 and InTime between @Begin and @End) ci",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end)).CreateDataReader();
        }

        /// <summary>
        /// 一天中每小时的订单
        /// </summary>
        public DataSet GetHourlyOrders(DateTime date)
        {
            // Covers [date, date + 1 day) using only the date part. Hours with no orders are
            // absent rather than zero.
            return SqlHelper.ExecuteDataSet("select cast(extract(hour from PostTime) as integer) as 时段, count(*) as 订单数, sum(Price) as 订单金额 from OrderForm"
                + " where PostTime >= @Date and PostTime < @Date + interval '1 day' group by 1 order by 1", SqlHelper.Param("@Date", date.Date));
        }
        #endregion

        #region 商品销售
        public DataTable QueryProductSalesByPager(PagingInfo pager, string productId, int categoryId, Dictionary<int, int> properties, DateTime begin, DateTime end, IList<string> categoryIds, IList<string> brandIds)
        {
            int records, pages;
            // Wrapping the query as derived table t lets Paging sort on its aliases 销售数量 and 商品编码.
            DataTable dt = SqlHelper.Paging("*", "(" + ProductSalesSql(productId, categoryId, properties, categoryIds, brandIds) + ") t", null, "order by 销售数量 desc, 商品编码",
                pager.PageSize, pager.PageNo, out records, out pages, ProductSalesParams(productId, categoryId, begin, end)).Tables[0];
            // Paging reports the total rows and pages through out parameters, and these are copied
            // back into the caller's pager.
            pager.Records = records;
            pager.Pages = pages;
            return dt;
        }

        public DataTable QueryProductSales(string productId, int categoryId, Dictionary<int, int> properties, DateTime begin, DateTime end, IList<string> categoryIds, IList<string> brandIds)
        {
            return SqlHelper.ExecuteDataTable(ProductSalesSql(productId, categoryId, properties, categoryIds, brandIds) + " order by 销售数量 desc, 商品编码",
                ProductSalesParams(productId, categoryId, begin, end));
        }

        /// <summary>
        /// 商品销售: categoryId 为产品类 (RootCode), properties 为 编码位置 -> 属性码, categoryIds 为类别, brandIds 为品牌
        /// </summary>
        private static string ProductSalesSql(string productId, int categoryId, Dictionary<int, int> properties, IList<string> categoryIds, IList<string> brandIds)
        {
            // Groups by the order line's product code. The name falls back to the line's own
            // ProductName when no Product row matches.
            StringBuilder sql = new StringBuilder("select d.ProductCode as 商品编码, max(coalesce(p.ProductName, d.ProductName)) as 商品名称, sum(d.OrderAmount) as 销售数量, sum(d.OrderAmount * d.SellPrice) as 销售金额"
                + " from OrderDetail d join OrderForm o on o.FormCode = d.FormCode left join Product p on p.ProductCode = d.ProductCode where o.PostTime between @Begin and @End");
            // Filters are appended only when their argument is set, while ProductSalesParams
            // always binds @ProductID and @RootCode. Any filter on p also drops lines that have no
            // Product row.
            if (!string.IsNullOrEmpty(productId))
                sql.Append(" and d.ProductCode like @ProductID");
            if (categoryId > 0)
                sql.Append(" and p.RootCode = @RootCode");
            // Each entry pins one character of the product code: the key is its 1-based position
            // and the value the digit. For example, {3: 5} appends substring(d.ProductCode from 3
            // for 1) = '5'.
            if (properties != null)
                foreach (KeyValuePair<int, int> prop in properties)
                    sql.Append(" and substring(d.ProductCode from " + prop.Key + " for 1) = '" + prop.Value + "'");
            if (categoryIds != null && categoryIds.Count > 0)
                sql.Append(" and p.DirCode in (" + Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(categoryIds) + ")");
            // BrandID is cast to varchar so it compares against the string ids produced by
            // ValueArrayToQueryString.
            if (brandIds != null && brandIds.Count > 0)
                sql.Append(" and cast(p.BrandID as varchar) in (" + Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(brandIds) + ")");
            return sql.Append(" group by d.ProductCode").ToString();
        }

        private static SqlParameter[] ProductSalesParams(string productId, int categoryId, DateTime begin, DateTime end)
        {
            // A trailing % makes productId a prefix pattern; a null productId becomes just "%".
            // categoryId is bound as text for the RootCode comparison.
            return new SqlParameter[] { SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@ProductID", productId + "%"), SqlHelper.Param("@RootCode", categoryId.ToString()) };
        }
        #endregion

        /// <summary>
        /// 财务用: 某月的售后明细
        /// </summary>
        public DataSet GetAfterSaleDetail(int y, int m)
        {
            // The window is [first of month, first of next month), built in SQL from y and m. Any
            // ReturnsType other than 0, 1 or 2, including null, gets the else label.
            return SqlHelper.ExecuteDataSet("select r.ReturnsCode as 退换货单号, r.FormCode as 订单号, case r.ReturnsType when 0 then '退货' when 1 then '换货' when 2 then '拒收' else '其他' end as 类型,"
                + " r.ReturnMoney as 退款金额, r.TotalSum as 应退金额, r.CreateTime as 申请时间, r.InTime as 入库时间 from ReturnsForm r"
                + " where r.CreateTime >= make_date(@Y, @M, 1) and r.CreateTime < make_date(@Y, @M, 1) + interval '1 month' order by r.CreateTime, r.ReturnsCode",
                SqlHelper.Param("@Y", y), SqlHelper.Param("@M", m));
        }

        #region 库存日报
        /// <summary>
        /// This column list is shared by the paged daily stock query and the per-product daily
        /// stock query.
        /// </summary>
        private const string StorageFields = "DateNo, HouseCode, ProductCode, ProductName, Size, Purchase, Orders, Sent, Reject, Borrow, ReturnBack, RedeployOut, RedeployIn, Backtrack, LastStorage, Storage";

        private static string StorageWhere(string productCode, string houseCode)
        {
            // Product and warehouse conditions are added only for non-empty arguments. Product
            // code is a prefix match because StorageParams appends %.
            return "DateNo = @DateNo" + (string.IsNullOrEmpty(productCode) ? "" : " and ProductCode like @ProductCode") + (string.IsNullOrEmpty(houseCode) ? "" : " and HouseCode = @HouseCode");
        }

        private static SqlParameter[] StorageParams(DateTime dateNo, string productCode, string houseCode)
        {
            // All three parameters are always bound, and dateNo is cut to its date so it matches
            // DateNo for the whole day.
            return new SqlParameter[] { SqlHelper.Param("@DateNo", dateNo.Date), SqlHelper.Param("@ProductCode", productCode + "%"), SqlHelper.Param("@HouseCode", houseCode) };
        }

        /// <summary>
        /// 某日库存日报分页; 第二个表为合计, sumType 为品种数, sumStorage 为库存合计
        /// </summary>
        public DataSet PagingByDateNo(DateTime dateNo, string productCode, string houseCode, int pageSize, int pageNo, out int records, out int pages, out decimal sumType, out decimal sumStorage)
        {
            DataSet ds = SqlHelper.Paging(StorageFields, "StorageDaily", StorageWhere(productCode, houseCode), "order by HouseCode, ProductCode, Size",
                pageSize, pageNo, out records, out pages, StorageParams(dateNo, productCode, houseCode));
            // The totals cover every row matching the filter, not just the current page. Coalesce
            // turns empty sums into 0, and count returns 0, so the conversions below never see
            // DBNull.
            DataTable sum = SqlHelper.ExecuteDataTable("select count(distinct ProductCode) as SumType, coalesce(sum(Purchase), 0) as Purchase, coalesce(sum(Orders), 0) as Orders, coalesce(sum(Sent), 0) as Sent,"
                + " coalesce(sum(Reject), 0) as Reject, coalesce(sum(Borrow), 0) as Borrow, coalesce(sum(ReturnBack), 0) as ReturnBack, coalesce(sum(RedeployOut), 0) as RedeployOut,"
                + " coalesce(sum(RedeployIn), 0) as RedeployIn, coalesce(sum(Backtrack), 0) as Backtrack, coalesce(sum(LastStorage), 0) as LastStorage, coalesce(sum(Storage), 0) as Storage"
                + " from StorageDaily where " + StorageWhere(productCode, houseCode), StorageParams(dateNo, productCode, houseCode));
            // A DataTable can belong to only one DataSet, so the totals table is removed from the
            // set it came in before it is added to ds as Sum.
            sum.DataSet.Tables.Remove(sum);
            sum.TableName = "Sum";
            ds.Tables.Add(sum);
            // SumType counts distinct products, not rows: three sizes of one product count once.
            sumType = Convert.ToDecimal(sum.Rows[0]["SumType"]);
            sumStorage = Convert.ToDecimal(sum.Rows[0]["Storage"]);
            return ds;
        }

        /// <summary>
        /// 某日某商品各尺码的库存, sumType 为库存合计
        /// </summary>
        public DataSet GetStockByProductCode(DateTime dateNo, string productCode, string houseCode, out decimal sumType)
        {
            DataSet ds = SqlHelper.ExecuteDataSet("select " + StorageFields + " from StorageDaily where " + StorageWhere(productCode, houseCode) + " order by HouseCode, ProductCode, Size",
                StorageParams(dateNo, productCode, houseCode));
            // Here sumType is the total of the Storage column over all returned rows; for example,
            // sizes holding 4 and 6 give 10.
            sumType = 0;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                sumType += Convert.ToDecimal(row["Storage"]);
            }
            return ds;
        }

        public DataSet GetStocksExcel(DateTime dateNo, string houseCode)
        {
            // Passing null as the product code makes StorageWhere omit the product filter,
            // although @ProductCode is still bound as "%".
            return SqlHelper.ExecuteDataSet("select DateNo as 日期, HouseCode as 仓库, ProductCode as 商品编码, ProductName as 商品名称, Size as 尺码, Purchase as 采购, Orders as 订单, Sent as 发货,"
                + " Reject as 拒收, Borrow as 借出, ReturnBack as 退回, RedeployOut as 调出, RedeployIn as 调入, Backtrack as 返厂, LastStorage as 上日库存, Storage as 库存"
                + " from StorageDaily where " + StorageWhere(null, houseCode) + " order by HouseCode, ProductCode, Size", StorageParams(dateNo, null, houseCode));
        }
        #endregion

        #region KPI 销售查询
        private static string SalesWhere(string houseCode, string condition)
        {
            // Date strings are cast to date in SQL, and the range includes both ends. condition is
            // raw SQL placed in parentheses, so an "or" inside it stays within its own term.
            return "DateNo between cast(@StartDate as date) and cast(@EndDate as date)" + (string.IsNullOrEmpty(houseCode) ? "" : " and HouseCode = @HouseCode")
                + (string.IsNullOrEmpty(condition) ? "" : " and (" + condition + ")");
        }

        /// <summary>
        /// isCollect 为 1 时各仓库汇总到商品, 否则按仓库和商品
        /// </summary>
        private static string SalesSql(string houseCode, string condition, byte isCollect)
        {
            // With isCollect 1 the warehouse column is the constant '' and rows group by product
            // only, so both modes return the same column names. Any other value groups by
            // warehouse and product.
            string keys = isCollect == 1 ? "'' as 仓库, ProductCode as 商品编码" : "HouseCode as 仓库, ProductCode as 商品编码";
            return "select " + keys + ", max(ProductName) as 商品名称, sum(SaleQuantity) as 销售数量, sum(SaleSum) as 销售金额, sum(ForOrder) as 占用数量,"
                + " sum(PurchaseOnWay) as 采购在途, sum(RedeployQuantity) as 调拨数量 from SalesDaily where " + SalesWhere(houseCode, condition)
                + " group by " + (isCollect == 1 ? "ProductCode" : "HouseCode, ProductCode");
        }

        private static SqlParameter[] SalesParams(string startDate, string endDate, string houseCode)
        {
            return new SqlParameter[] { SqlHelper.Param("@StartDate", startDate), SqlHelper.Param("@EndDate", endDate), SqlHelper.Param("@HouseCode", houseCode) };
        }

        public DataSet GetSalesInfo(string startDate, string endDate, string houseCode, string condition, byte isCollect, int pageSize, int pageNo, out int records, out int pages,
            out decimal sumForOrder, out decimal sumOrderTotal, out decimal sumPurchaseOnWay, out decimal sumRedeployQuantity, out decimal sumType)
        {
            DataSet ds = SqlHelper.Paging("*", "(" + SalesSql(houseCode, condition, isCollect) + ") t", null, "order by 销售数量 desc, 仓库, 商品编码",
                pageSize, pageNo, out records, out pages, SalesParams(startDate, endDate, houseCode));
            // Totals come back in a fixed positional order: ForOrder, SaleQuantity, PurchaseOnWay,
            // RedeployQuantity, then the distinct product count. Coalesce keeps the sums non-null
            // when nothing matches.
            DataRow sum = SqlHelper.ExecuteDataTable("select coalesce(sum(ForOrder), 0), coalesce(sum(SaleQuantity), 0), coalesce(sum(PurchaseOnWay), 0), coalesce(sum(RedeployQuantity), 0),"
                + " count(distinct ProductCode) from SalesDaily where " + SalesWhere(houseCode, condition), SalesParams(startDate, endDate, houseCode)).Rows[0];
            sumForOrder = Convert.ToDecimal(sum[0]);
            // sumOrderTotal receives the SaleQuantity total, the second column above.
            sumOrderTotal = Convert.ToDecimal(sum[1]);
            sumPurchaseOnWay = Convert.ToDecimal(sum[2]);
            sumRedeployQuantity = Convert.ToDecimal(sum[3]);
            sumType = Convert.ToDecimal(sum[4]);
            return ds;
        }

        public DataSet GetSalesInfo(string condition, byte isCollect, string startDate, string endDate, string houseCode)
        {
            // Returns the unpaged report with the same sort order as the paged variant.
            return SqlHelper.ExecuteDataSet(SalesSql(houseCode, condition, isCollect) + " order by 销售数量 desc, 仓库, 商品编码", SalesParams(startDate, endDate, houseCode));
        }

        /// <summary>
        /// 明细表: hsParam 含 BeginDate, EndDate, HouseCode (可空)
        /// </summary>
        private static DataTable SaleQuery(Hashtable hsParam, string fields, string filter, string groupBy)
        {
            // A missing HouseCode key reads as null from the Hashtable, which drops the warehouse
            // filter in SalesWhere.
            string houseCode = (string)hsParam["HouseCode"];
            // BeginDate and EndDate may be any value whose string form parses as a date; they are
            // rewritten as yyyy-MM-dd for the cast in SalesWhere. With groupBy null, rows are
            // listed per day, warehouse and product. Otherwise the same expression serves as both
            // group by and order by.
            return SqlHelper.ExecuteDataTable("select " + fields + " from SalesDaily where " + SalesWhere(houseCode, filter) + (groupBy == null ? " order by DateNo, HouseCode, ProductCode" : " group by " + groupBy + " order by " + groupBy),
                SalesParams(DateTime.Parse(hsParam["BeginDate"].ToString()).ToString("yyyy-MM-dd"), DateTime.Parse(hsParam["EndDate"].ToString()).ToString("yyyy-MM-dd"), houseCode));
        }

        public object mGetSaleQuery(Hashtable hsParam)
        {
            return SaleQuery(hsParam, "DateNo as 日期, HouseCode as 仓库, ProductCode as 商品编码, ProductName as 商品名称, SaleQuantity as 销售数量, SaleSum as 销售金额", null, null);
        }

        public object mGetSaleQuery1(Hashtable hsParam)
        {
            // Queries 1 to 3 total sales by warehouse, by product and by day respectively.
            return SaleQuery(hsParam, "HouseCode as 仓库, sum(SaleQuantity) as 销售数量, sum(SaleSum) as 销售金额", null, "HouseCode");
        }

        public object mGetSaleQuery2(Hashtable hsParam)
        {
            return SaleQuery(hsParam, "ProductCode as 商品编码, sum(SaleQuantity) as 销售数量, sum(SaleSum) as 销售金额", null, "ProductCode");
        }

        public object mGetSaleQuery3(Hashtable hsParam)
        {
            return SaleQuery(hsParam, "DateNo as 日期, sum(SaleQuantity) as 销售数量, sum(SaleSum) as 销售金额", null, "DateNo");
        }

        public object mGetSaleQuery4(Hashtable hsParam)
        {
            // Queries 4 to 6 list only the daily rows where their quantity, whether in transit,
            // transferred or reserved, is non-zero.
            return SaleQuery(hsParam, "DateNo as 日期, HouseCode as 仓库, ProductCode as 商品编码, PurchaseOnWay as 采购在途", "PurchaseOnWay <> 0", null);
        }

        public object mGetSaleQuery5(Hashtable hsParam)
        {
            return SaleQuery(hsParam, "DateNo as 日期, HouseCode as 仓库, ProductCode as 商品编码, RedeployQuantity as 调拨数量", "RedeployQuantity <> 0", null);
        }

        public object mGetSaleQuery6(Hashtable hsParam)
        {
            return SaleQuery(hsParam, "DateNo as 日期, HouseCode as 仓库, ProductCode as 商品编码, ForOrder as 占用数量", "ForOrder <> 0", null);
        }
        #endregion
    }
}
