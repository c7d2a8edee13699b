/*
 * Computes sales, after-sales, customer-service, CODDelivery, stock and gift-card statistics, each
 * as one SQL statement through SqlHelper, returned as a DataSet, a DataTable, string lists or a
 * sentence. Most queries go through Query, which adds @Begin and @End to any extra parameters.
 * Orders limits rows by PostTime and, when validOnly is set, to orders that have a SendTime.
 * Sales, ReturnProducts and SendProducts build select lists from key expressions and let GroupBy
 * number those keys, so grouping and ordering are by column position. Caller condition strings are
 * spliced in, wrapped in parentheses by Condition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Report
{
    /// <summary>
    /// 销售统计; 有效订单指已发货的订单, 期间按下单时间
    /// </summary>
    public class Stat
    {
        /// <summary>
        /// The left joins keep order lines whose product or category row is missing; such lines
        /// group under null keys instead of dropping out. A category matches on both RootCode and
        /// DirCode.
        /// </summary>
        private const string SalesFrom = " from OrderDetail d join OrderForm o on o.FormCode = d.FormCode left join Product p on p.ProductCode = d.ProductCode"
            + " left join DictCategory c on c.RootCode = p.RootCode and c.CategoryCode = p.DirCode";

        /// <summary>
        /// The fragment starts with a space, so callers write "where" with no trailing space.
        /// between includes both ends of the range.
        /// </summary>
        private static string Orders(bool validOnly)
        {
            return " o.PostTime between @Begin and @End" + (validOnly ? " and o.SendTime is not null" : "");
        }

        private static DataSet Query(string sql, DateTime begin, DateTime end, params SqlParameter[] more)
        {
            List<SqlParameter> parms = new List<SqlParameter>(more);
            parms.Add(SqlHelper.Param("@Begin", begin));
            parms.Add(SqlHelper.Param("@End", end));
            return SqlHelper.ExecuteDataSet(sql, parms.ToArray());
        }

        /// <summary>
        /// A null or empty condition adds nothing. Otherwise the parentheses keep an or inside it
        /// from overriding the earlier filters.
        /// </summary>
        private static string Condition(string condition)
        {
            return string.IsNullOrEmpty(condition) ? "" : " and (" + condition + ")";
        }

        #region 订单
        /// <summary>
        /// 期间发货订单的成本, 及其单数与金额
        /// </summary>
        public decimal GetSentOrderCost(DateTime begin, DateTime end, out int orders, out decimal sum)
        {
            // All three figures select on SendTime, not PostTime, so they cover orders sent in the
            // period whatever their order date. Cost is quantity times CostPrice per line.
            // coalesce gives 0 for an empty period, and scalar subqueries always yield one row.
            DataRow row = Query("select (select count(*) from OrderForm where SendTime between @Begin and @End), (select coalesce(sum(Price), 0) from OrderForm where SendTime between @Begin and @End),"
                + " (select coalesce(sum(d.OrderAmount * d.CostPrice), 0) from OrderDetail d join OrderForm o on o.FormCode = d.FormCode where o.SendTime between @Begin and @End)", begin, end).Tables[0].Rows[0];
            orders = Convert.ToInt32(row[0]);
            sum = Convert.ToDecimal(row[1]);
            return Convert.ToDecimal(row[2]);
        }

        public List<string[]> GetSummary(DateTime begin, DateTime end)
        {
            // Returns one row of five aggregates. The filter clauses take the sent subset within
            // the same PostTime window, since Orders(false) keeps unsent orders in the base
            // totals.
            DataTable dt = Query("select count(*) as 订单数, coalesce(sum(o.Price), 0) as 订单金额, count(*) filter (where o.SendTime is not null) as 有效订单数,"
                + " coalesce(sum(o.Price) filter (where o.SendTime is not null), 0) as 有效订单金额, count(distinct o.UserID) as 下单用户数 from OrderForm o where" + Orders(false), begin, end).Tables[0];
            List<string[]> list = new List<string[]>();
            // Each column becomes a [name, value] pair, so list order follows the select list and
            // the names come from the aliases.
            foreach (DataColumn col in dt.Columns)
            {
                list.Add(new string[] { col.ColumnName, Convert.ToString(dt.Rows[0][col]) });
            }
            return list;
        }

        private static DataSet ByOrderColumn(string column, string title, bool validOnly, DateTime begin, DateTime end)
        {
            // coalesce turns a null province or city into an empty string, so those rows group
            // with blanks. "group by 1" refers to that first column. Sorting by count descending,
            // then by key, fixes the order of ties.
            return Query("select coalesce(" + column + ", '') as " + title + ", count(*) as 订单数, sum(o.Price) as 订单金额 from OrderForm o where" + Orders(validOnly)
                + " group by 1 order by 订单数 desc, 1", begin, end);
        }

        public DataSet GetAreaOrderStat(DateTime begin, DateTime end)
        {
            return ByOrderColumn("o.Province", "省份", true, begin, end);
        }

        public DataSet GetAreaAllOrderStat(DateTime begin, DateTime end)
        {
            return ByOrderColumn("o.Province", "省份", false, begin, end);
        }

        public DataSet GetCityOrderStat(DateTime begin, DateTime end)
        {
            return ByOrderColumn("o.City", "城市", true, begin, end);
        }

        public DataSet GetCityAllOrderStat(DateTime begin, DateTime end)
        {
            return ByOrderColumn("o.City", "城市", false, begin, end);
        }

        /// <summary>
        /// 按用户来源媒体
        /// </summary>
        private static DataSet ByMedia(bool validOnly, DateTime begin, DateTime end)
        {
            // The left join keeps orders whose user has no Users row; they group under a null
            // Source.
            return Query("select u.Source as 媒体, count(*) as 订单数, sum(o.Price) as 订单金额 from OrderForm o left join Users u on u.UserID = o.UserID where" + Orders(validOnly)
                + " group by u.Source order by 订单数 desc, 1", begin, end);
        }

        public DataSet GetOrderByMedia(DateTime begin, DateTime end)
        {
            return ByMedia(true, begin, end);
        }

        public DataSet GetAllOrderByMedia(DateTime begin, DateTime end)
        {
            return ByMedia(false, begin, end);
        }
        #endregion

        #region 商品
        private static DataSet Sales(string keys, string filter, bool validOnly, DateTime begin, DateTime end)
        {
            // Every key must carry " as " so GroupBy can count it, and filter must start with "
            // and ". Amount is OrderAmount times SellPrice, summed over the lines.
            return Query("select " + keys + ", sum(d.OrderAmount) as 销售数量, sum(d.OrderAmount * d.SellPrice) as 销售金额" + SalesFrom + " where" + Orders(validOnly) + filter
                + " group by " + GroupBy(keys) + " order by 销售数量 desc, 1", begin, end);
        }

        /// <summary>
        /// 按键列的位置分组: 1, 2, ...
        /// </summary>
        private static string GroupBy(string keys)
        {
            // Counts occurrences of " as ". Splitting "p.DirCode as 类别, c.CategoryName as 类别名称"
            // gives 3 pieces, so count is 2 and the result is "1, 2". Each key must therefore hold
            // exactly one lower-case " as " and no other.
            int count = keys.Split(new string[] { " as " }, StringSplitOptions.None).Length - 1;
            List<string> cols = new List<string>();
            for (int i = 1; i <= count; i++)
            {
                cols.Add(i.ToString());
            }
            return string.Join(", ", cols.ToArray());
        }

        public DataSet GetProductCategoryStat(DateTime begin, DateTime end)
        {
            return Sales("p.DirCode as 类别, c.CategoryName as 类别名称", "", true, begin, end);
        }

        public DataSet GetProductCategoryAllStat(DateTime begin, DateTime end)
        {
            return Sales("p.DirCode as 类别, c.CategoryName as 类别名称", "", false, begin, end);
        }

        public DataSet GetShirtStat(DateTime begin, DateTime end)
        {
            // The category-name filter needs the left-joined category row, so lines without one
            // drop out of the shirt and pants reports.
            return Sales("d.ProductCode as 商品编码, d.Size as 尺码", " and c.CategoryName = '衬衫'", true, begin, end);
        }

        public DataSet GetShirtStatAllOrders(DateTime begin, DateTime end)
        {
            return Sales("d.ProductCode as 商品编码, d.Size as 尺码", " and c.CategoryName = '衬衫'", false, begin, end);
        }

        public DataSet GetPantsStat(DateTime begin, DateTime end)
        {
            return Sales("d.ProductCode as 商品编码, d.Size as 尺码", " and c.CategoryName = '裤子'", true, begin, end);
        }

        public DataSet GetPantsStatAllOrders(DateTime begin, DateTime end)
        {
            return Sales("d.ProductCode as 商品编码, d.Size as 尺码", " and c.CategoryName = '裤子'", false, begin, end);
        }

        public DataSet StatValidOrderByBrand(DateTime begin, DateTime end)
        {
            // The inner join to Brand drops lines whose product is missing or has no matching
            // brand, even though SalesFrom left-joins Product.
            return Query("select b.Name as 品牌, sum(d.OrderAmount) as 销售数量, sum(d.OrderAmount * d.SellPrice) as 销售金额" + SalesFrom + " join Brand b on b.BrandID = p.BrandID where" + Orders(true)
                + " group by b.Name order by 销售数量 desc, 1", begin, end);
        }

        public DataSet StatAllOrderByBrand(DateTime begin, DateTime end)
        {
            return Query("select b.Name as 品牌, sum(d.OrderAmount) as 销售数量, sum(d.OrderAmount * d.SellPrice) as 销售金额" + SalesFrom + " join Brand b on b.BrandID = p.BrandID where" + Orders(false)
                + " group by b.Name order by 销售数量 desc, 1", begin, end);
        }

        public DataTable GetHotSales(DateTime begin, DateTime end, int rows)
        {
            // max picks one name per product code because ProductName is not grouped. @Rows caps
            // the list after it is sorted by quantity.
            return Query("select d.ProductCode as 商品编码, max(d.ProductName) as 商品名称, sum(d.OrderAmount) as 销售数量 from OrderDetail d join OrderForm o on o.FormCode = d.FormCode where" + Orders(false)
                + " group by d.ProductCode order by 销售数量 desc, 1 limit @Rows", begin, end, SqlHelper.Param("@Rows", rows)).Tables[0];
        }

        public DataTable GetValidHotSales(DateTime begin, DateTime end, int rows)
        {
            return Query("select d.ProductCode as 商品编码, max(d.ProductName) as 商品名称, sum(d.OrderAmount) as 销售数量 from OrderDetail d join OrderForm o on o.FormCode = d.FormCode where" + Orders(true)
                + " group by d.ProductCode order by 销售数量 desc, 1 limit @Rows", begin, end, SqlHelper.Param("@Rows", rows)).Tables[0];
        }

        public DataTable GetBrandHourlySalesData(DateTime date)
        {
            // The window runs from midnight to 10 ticks (one microsecond) before the next
            // midnight, so between covers the day without taking in the next midnight. Hours come
            // out as integers 0 to 23, and only hours that have sales get a row.
            return Query("select b.Name as 品牌, cast(extract(hour from o.PostTime) as integer) as 时段, sum(d.OrderAmount) as 销售数量, sum(d.OrderAmount * d.SellPrice) as 销售金额" + SalesFrom
                + " join Brand b on b.BrandID = p.BrandID where" + Orders(false) + " group by 1, 2 order by 1, 2", date.Date, date.Date.AddDays(1).AddTicks(-10)).Tables[0];
        }
        #endregion

        #region 套装
        /// <summary>
        /// 套装销售, 第二列套装名称留给调用者填写
        /// </summary>
        public DataTable StatSuitSalesData(DateTime begin, DateTime end, bool validOrderOnly)
        {
            // count(*) counts OrderSuit rows, so each suit row in an order is one set. The cast
            // gives the empty name column a string type that can hold later values.
            return Query("select s.SuitCode as 套装编号, cast('' as varchar(100)) as 套装名称, count(*) as 套数, sum(s.Price) as 套装金额 from OrderSuit s join OrderForm o on o.FormCode = s.FormCode where"
                + Orders(validOrderOnly) + " group by s.SuitCode order by 套数 desc, 1", begin, end).Tables[0];
        }

        public DataTable GetSuitStat(DateTime begin, DateTime end)
        {
            // Unlike StatSuitSalesData, the name comes from the data, and max picks one per
            // SuitCode.
            return Query("select s.SuitCode as 套装编号, max(s.SuitName) as 套装名称, count(*) as 套数, sum(s.Price) as 套装金额 from OrderSuit s join OrderForm o on o.FormCode = s.FormCode where"
                + Orders(true) + " group by s.SuitCode order by 套数 desc, 1", begin, end).Tables[0];
        }

        public DataTable GetSuitStatAllOrders(DateTime begin, DateTime end)
        {
            return Query("select s.SuitCode as 套装编号, max(s.SuitName) as 套装名称, count(*) as 套数, sum(s.Price) as 套装金额 from OrderSuit s join OrderForm o on o.FormCode = s.FormCode where"
                + Orders(false) + " group by s.SuitCode order by 套数 desc, 1", begin, end).Tables[0];
        }
        #endregion

        #region 客服
        public DataSet CSReport(DateTime begin, DateTime end)
        {
            // count(OffTime) counts only tickets with a non-null OffTime, giving the completed
            // count beside the total. A null department groups under an empty string.
            return Query("select coalesce(ToDept, '') as 部门, count(*) as 工单数, count(OffTime) as 已完成 from OrderTask where CreateTime between @Begin and @End group by 1 order by 1", begin, end);
        }

        /// <summary>
        /// groupBy 为分组的列, condition 为附加条件, dept 为空时不限部门
        /// </summary>
        public DataSet CSReport(DateTime startDate, DateTime endDate, string condition, string groupBy, string dept)
        {
            // groupBy is spliced verbatim as the first column. @Dept is always sent but is
            // referenced only when dept is non-empty.
            return Query("select " + groupBy + " as 分组, count(*) as 工单数, count(OffTime) as 已完成 from OrderTask where CreateTime between @Begin and @End"
                + (string.IsNullOrEmpty(dept) ? "" : " and ToDept = @Dept") + Condition(condition) + " group by 1 order by 1", startDate, endDate, SqlHelper.Param("@Dept", dept));
        }
        #endregion

        #region 售后
        /// <summary>
        /// 表0 退换货单, 表1 发货订单, 表2 换货发出的商品; orders 发货单数, ordersSum 发货件数, changeOut 换货发出单数
        /// </summary>
        public DataSet AfterSalesView(DateTime begin, DateTime end, out int orders, out int ordersSum, out int changeOut)
        {
            // Three statements in one batch fill Tables[0], [1] and [2] in order. The second
            // left-joins details, so a sent order with no lines still appears with Amount 0. The
            // third finds the lines of new orders made for ReturnsType 1 forms by matching
            // NewFormCode as text.
            DataSet ds = Query("select ReturnsCode, FormCode, ReturnsType, ReturnMoney, TotalSum as CanReturnMoney from ReturnsForm where CreateTime between @Begin and @End order by ReturnsCode;"
                + " select o.FormCode, o.Price, coalesce(sum(d.OrderAmount), 0) as Amount from OrderForm o left join OrderDetail d on d.FormCode = o.FormCode where o.SendTime between @Begin and @End group by o.FormCode, o.Price;"
                + " select d.FormCode, d.ProductCode, d.OrderAmount as Amount, d.SellPrice from ReturnsForm r join OrderDetail d on cast(d.FormCode as varchar(30)) = cast(r.NewFormCode as varchar(30))"
                + " where r.ReturnsType = 1 and r.CreateTime between @Begin and @End", begin, end);
            // orders is the number of sent orders and ordersSum adds their line quantities: two
            // orders with 3 and 2 items give 2 and 5.
            orders = ds.Tables[1].Rows.Count;
            ordersSum = 0;
            foreach (DataRow row in ds.Tables[1].Rows)
            {
                ordersSum += Convert.ToInt32(row["Amount"]);
            }
            // ToTable(true, "FormCode") keeps distinct FormCode values, so several lines of one
            // new order count once.
            changeOut = new DataView(ds.Tables[2]).ToTable(true, "FormCode").Rows.Count;
            return ds;
        }

        public DataSet RepetitiousChangeView(DateTime begin, DateTime end)
        {
            // "having count(*) > 1" keeps only orders with more than one ReturnsType 1 form in the
            // period.
            return Query("select FormCode as 订单号, count(*) as 换货次数, sum(TotalSum) as 换货金额 from ReturnsForm where ReturnsType = 1 and CreateTime between @Begin and @End"
                + " group by FormCode having count(*) > 1 order by 1", begin, end);
        }

        public List<string[]> GetReturnReplaceBaseStat(DateTime begin, DateTime end)
        {
            List<string[]> list = new List<string[]>();
            // Returns one row per ReturnsType present in the period, in type order. Absent types
            // get no row rather than a zero. Types beyond 0 to 2 each get their own row under the
            // same label.
            foreach (DataRow row in Query("select case ReturnsType when 0 then '退货' when 1 then '换货' when 2 then '拒收' else '其他' end, count(*), coalesce(sum(TotalSum), 0)"
                + " from ReturnsForm where CreateTime between @Begin and @End group by ReturnsType order by ReturnsType", begin, end).Tables[0].Rows)
            {
                list.Add(new string[] { Convert.ToString(row[0]), Convert.ToString(row[1]), Convert.ToString(row[2]) });
            }
            return list;
        }

        /// <summary>
        /// 退换货商品: isOld 按申请时间, 否则按入库时间
        /// </summary>
        private static DataTable ReturnProducts(string timeColumn, DateTime begin, DateTime end, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            // The keys are an optional year-month text, the product code and an optional name.
            // With both flags set GroupBy yields "1, 2, 3"; with neither it yields "1".
            string keys = (isByMonth ? "to_char(" + timeColumn + ", 'YYYY-MM') as 月份, " : "") + "d.ProductCode as 商品编码" + (isContainsSerialName ? ", d.ProductName as 款式名称" : "");
            // The filter clauses split each product's quantity by ReturnsType 0 and 1, and
            // coalesce shows 0 where there is none. Rows of other types are joined but fall into
            // neither sum.
            return Query("select " + keys + ", coalesce(sum(d.Amount) filter (where r.ReturnsType = 0), 0) as 退货数量, coalesce(sum(d.Amount) filter (where r.ReturnsType = 1), 0) as 换货数量"
                + " from ReturnsForm r join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode where " + timeColumn + " between @Begin and @End" + Condition(queryString)
                + " group by " + GroupBy(keys) + " order by " + GroupBy(keys), begin, end).Tables[0];
        }

        public DataTable GetReturnReplaceProductsStat(DateTime begin, DateTime end, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            return ReturnProducts("r.CreateTime", begin, end, queryString, isContainsSerialName, isByMonth);
        }

        public DataTable GetReturnReplaceProductsStatForNew(DateTime begin, DateTime end, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            return ReturnProducts("r.InTime", begin, end, queryString, isContainsSerialName, isByMonth);
        }

        /// <summary>
        /// 发出商品数量: buildOrderForm 为订单条件, queryString 为商品条件
        /// </summary>
        private static DataTable SendProducts(string timeColumn, DateTime begin, DateTime end, string buildOrderForm, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            string keys = (isByMonth ? "to_char(" + timeColumn + ", 'YYYY-MM') as 月份, " : "") + "d.ProductCode as 商品编码" + (isContainsSerialName ? ", d.ProductName as 款式名称" : "");
            // Only sent orders count, whichever time column selects the period. buildOrderForm and
            // queryString are each parenthesised and joined with "and".
            return Query("select " + keys + ", sum(d.OrderAmount) as 发货数量 from OrderDetail d join OrderForm o on o.FormCode = d.FormCode where o.SendTime is not null and " + timeColumn
                + " between @Begin and @End" + Condition(buildOrderForm) + Condition(queryString) + " group by " + GroupBy(keys) + " order by " + GroupBy(keys), begin, end).Tables[0];
        }

        public DataTable GetSendProductAmount(DateTime begin, DateTime end, string buildOrderForm, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            return SendProducts("o.PostTime", begin, end, buildOrderForm, queryString, isContainsSerialName, isByMonth);
        }

        public DataTable GetSendProductAmountForNew(DateTime begin, DateTime end, string buildOrderForm, string queryString, bool isContainsSerialName, bool isByMonth)
        {
            // Selects by send time rather than post time, so orders posted earlier but sent in the
            // period are included.
            return SendProducts("o.SendTime", begin, end, buildOrderForm, queryString, isContainsSerialName, isByMonth);
        }

        /// <summary>
        /// byDayOrByWeek: 0 为 end 当天, 否则为到 end 的七天; flag 为 1 时只统计 employeeNo
        /// </summary>
        public DataTable GetReturnReplaceStatForPerson(DateTime end, int byDayOrByWeek, int flag, string employeeNo)
        {
            // With byDayOrByWeek 0 the window is end's own day; any other value starts six days
            // earlier, giving seven days. The upper bound is the next midnight, exclusive. The
            // handler is Operator, or Maker when Operator is null. @Operator is always sent but is
            // used only when flag is 1.
            return Query("select coalesce(Operator, Maker) as 经办人, count(*) filter (where ReturnsType = 0) as 退货, count(*) filter (where ReturnsType = 1) as 换货, count(*) filter (where ReturnsType = 2) as 拒收,"
                + " count(*) as 合计 from ReturnsForm where CreateTime >= @Begin and CreateTime < @End" + (flag == 1 ? " and coalesce(Operator, Maker) = @Operator" : "") + " group by 1 order by 1",
                end.Date.AddDays(byDayOrByWeek == 0 ? 0 : -6), end.Date.AddDays(1), SqlHelper.Param("@Operator", employeeNo)).Tables[0];
        }

        public DataTable GetReturnReplaceStatForTotal(DateTime end, int byDayOrByWeek)
        {
            // Groups by calendar day, so days without forms have no row.
            return Query("select cast(CreateTime as date) as 日期, count(*) filter (where ReturnsType = 0) as 退货, count(*) filter (where ReturnsType = 1) as 换货, count(*) filter (where ReturnsType = 2) as 拒收,"
                + " count(*) as 合计 from ReturnsForm where CreateTime >= @Begin and CreateTime < @End group by 1 order by 1", end.Date.AddDays(byDayOrByWeek == 0 ? 0 : -6), end.Date.AddDays(1)).Tables[0];
        }

        public DataTable GetReturnReason()
        {
            return SqlHelper.ExecuteDataTable("select ReasonID, Reason, IsUse from ReturnReason order by ReasonID");
        }

        /// <summary>
        /// 可用于新增退换货原因的 (启用的) 原因
        /// </summary>
        public DataTable GetReturnReasonForAddReason()
        {
            return SqlHelper.ExecuteDataTable("select ReasonID, Reason from ReturnReason where IsUse order by ReasonID");
        }

        /// <summary>
        /// 退换货大类 (产品类) 代码和名称
        /// </summary>
        public DataTable GetCategoryCodeAndName()
        {
            return SqlHelper.ExecuteDataTable("select ProductCode as CategoryCode, ProductName as CategoryName from DictProduct order by ProductCode");
        }
        #endregion

        #region 货到付款
        /// <summary>
        /// 按城市: 订单数, 不支持, 失败, 签收, 确认回款, 退回
        /// </summary>
        private static DataSet Delivery(string payType, DateTime begin, DateTime end)
        {
            // Every count is cast to numeric, so the columns arrive as decimals. Result 0 to 4
            // fill the five status columns, and rows with any other Result count only in the
            // total.
            return Query("select City as 城市, cast(count(*) as numeric) as 订单数, cast(count(*) filter (where Result = 0) as numeric) as 不支持, cast(count(*) filter (where Result = 1) as numeric) as 失败,"
                + " cast(count(*) filter (where Result = 2) as numeric) as 签收, cast(count(*) filter (where Result = 3) as numeric) as 确认, cast(count(*) filter (where Result = 4) as numeric) as 退回"
                + " from CODDelivery where PayType = @PayType and SendTime between @Begin and @End group by City order by City", begin, end, SqlHelper.Param("@PayType", payType));
        }

        public DataSet GetDAPStat(DateTime begin, DateTime end)
        {
            return Delivery("DAP", begin, end);
        }

        public DataSet GetCODStat(DateTime begin, DateTime end)
        {
            return Delivery("COD", begin, end);
        }
        #endregion

        #region 库存
        /// <summary>
        /// 按 t1 至 t2 的日均销量预测: 现有库存可售至何日, 采购到货后可售至何日
        /// </summary>
        public string GetProductForecast(string productCode, int purchaseAmount, string purchaseTime, DateTime t1, DateTime t2)
        {
            // The first value is the units sold from T1 through T2. The second sums stock across
            // all rows on the product's latest StorageDaily date, or 0 when the product has none.
            DataRow row = SqlHelper.ExecuteDataTable("select (select coalesce(sum(SaleQuantity), 0) from SalesDaily where ProductCode = @ProductCode and DateNo between @T1 and @T2),"
                + " (select coalesce(sum(Storage), 0) from StorageDaily where ProductCode = @ProductCode and DateNo = (select max(DateNo) from StorageDaily where ProductCode = @ProductCode))",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@T1", t1.Date), SqlHelper.Param("@T2", t2.Date)).Rows[0];
            // Divides by the inclusive day count: days 1 to 10 with 50 sold give 10 days and a
            // daily figure of 5.
            decimal daily = Convert.ToDecimal(row[0]) / ((t2.Date - t1.Date).Days + 1);
            decimal stock = Convert.ToDecimal(row[1]);
            // Zero sales would divide by zero below, and negative totals stop here too.
            if (daily <= 0)
            {
                return productCode + " 期间无销售, 无法预测";
            }
            // Stock 30 at 5 a day gives a sell-out date six days after T2.
            DateTime soldOut = t2.Date.AddDays((double)(stock / daily));
            // DateTime.Parse throws FormatException on an unparseable purchaseTime.
            DateTime arrive = DateTime.Parse(purchaseTime);
            // Purchased units start selling from whichever is later, sell-out or arrival, so days
            // spent waiting for stock are not counted. 100 units at 5 a day add 20 days.
            DateTime afterPurchase = (soldOut > arrive ? soldOut : arrive).AddDays((double)(purchaseAmount / daily));
            return productCode + " 日均销量" + daily.ToString("0.##") + ", 现有库存" + stock.ToString("0") + "可售至" + soldOut.ToString("yyyy-MM-dd")
                + ", 采购" + purchaseAmount + "件到货后可售至" + afterPurchase.ToString("yyyy-MM-dd");
        }

        public DataSet GetCategoryStocksStat(DateTime time)
        {
            // Groups one day's stock rows by category, and max picks the unaggregated name. Stock
            // of products with no Product row groups under a null category.
            return SqlHelper.ExecuteDataSet("select p.DirCode as 类别, max(c.CategoryName) as 类别名称, sum(s.Storage) as 库存 from StorageDaily s left join Product p on p.ProductCode = s.ProductCode"
                + " left join DictCategory c on c.RootCode = p.RootCode and c.CategoryCode = p.DirCode where s.DateNo = @DateNo group by p.DirCode order by 1", SqlHelper.Param("@DateNo", time.Date));
        }

        /// <summary>
        /// 某日库存为负的仓库, 从同款同码有库存的仓库调入
        /// </summary>
        public DataTable GetRedeploySuggestion(DateTime date)
        {
            // The self-join pairs each negative stock row with every other warehouse holding the
            // same product and size that day. The suggestion is the smaller of the source stock
            // and the shortage: source 5 and stock -8 give 5. A short warehouse with several
            // sources gets one row per source, so the rows can add up to more than the shortage.
            return SqlHelper.ExecuteDataTable("select s.ProductCode as 商品编码, s.Size as 尺码, f.HouseCode as 调出仓库, s.HouseCode as 调入仓库, least(f.Storage, -s.Storage) as 建议数量"
                + " from StorageDaily s join StorageDaily f on f.DateNo = s.DateNo and f.ProductCode = s.ProductCode and f.Size = s.Size and f.HouseCode <> s.HouseCode and f.Storage > 0"
                + " where s.DateNo = @DateNo and s.Storage < 0 order by 1, 2, 3, 4", SqlHelper.Param("@DateNo", date.Date));
        }

        public DataTable GetAllStoreHouse()
        {
            return SqlHelper.ExecuteDataTable("select HouseCode, HouseName from Storehouse order by HouseCode");
        }

        public DataTable GetAllBrand()
        {
            return SqlHelper.ExecuteDataTable("select BrandID, Name from Brand order by BrandID");
        }
        #endregion

        /// <summary>
        /// 礼品卡批次的使用
        /// </summary>
        public DataTable GetGiftCardUsage(string batchId)
        {
            // A card counts as used once Balance is below CardSum, and the used amount is CardSum
            // minus Balance summed over the batch. An unknown batch returns no row.
            return SqlHelper.ExecuteDataTable("select BatchID as 批次, count(*) as 卡数, count(*) filter (where Balance < CardSum) as 已用卡数, sum(CardSum - Balance) as 已用金额, sum(Balance) as 余额"
                + " from GiftCard where BatchID = @BatchID group by BatchID", SqlHelper.Param("@BatchID", batchId));
        }
    }
}
