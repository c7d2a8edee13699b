/*
 * Builds report figures with SQL run through SqlHelper: a stock shortfall snapshot, web-logged
 * orders that never reached OrderForm, and express-event totals. Each express method passes an
 * aggregate expression and an event filter to Periods. Periods issues one scalar query holding
 * five subqueries, one per period start, all ending at the same end time. It returns their results
 * joined by commas. The shortfall and lost-order queries stand alone and take only a time.
 */
using System;
using System.Data;
using Selnotec.ERP.Model.SCReportModel;

namespace Selnotec.ERP.DAL.Report
{
    /// <summary>
    /// 快递公司报表、缺货报表、丢失的网站订单
    /// </summary>
    public class SCReport
    {
        public StockLackReportInfo GetStockLackReport(DateTime time)
        {
            // The need CTE totals ordered quantity per product over orders posted by @Time and not
            // yet sent. The lack CTE subtracts that product's StorageDaily stock, summed over all
            // rows for the calendar day of @Time, with a missing row counting as 0. Only products
            // with a positive remainder count: 10 ordered and 4 in stock gives Amount 6, so
            // LackProducts 1 and LackAmount 6. LackOrders counts distinct unsent orders holding
            // any such product. The outer aggregate always yields one row, so Rows[0] exists even
            // when nothing is short.
            DataRow row = SqlHelper.ExecuteDataTable("with need as (select d.ProductCode, sum(d.OrderAmount) as Amount from OrderDetail d join OrderForm o on o.FormCode = d.FormCode"
                + " where o.SendTime is null and o.PostTime <= @Time group by d.ProductCode),"
                + " lack as (select n.ProductCode, n.Amount - coalesce((select sum(s.Storage) from StorageDaily s where s.DateNo = cast(@Time as date) and s.ProductCode = n.ProductCode), 0) as Amount"
                + " from need n)"
                + " select count(*) as LackProducts, coalesce(sum(Amount), 0) as LackAmount, (select count(distinct d.FormCode) from OrderDetail d join OrderForm o on o.FormCode = d.FormCode"
                + " where o.SendTime is null and o.PostTime <= @Time and d.ProductCode in (select ProductCode from lack where Amount > 0)) as LackOrders from lack where Amount > 0",
                SqlHelper.Param("@Time", time)).Rows[0];
            StockLackReportInfo info = new StockLackReportInfo();
            info.ReportTime = time;
            info.LackProducts = Convert.ToInt32(row["LackProducts"]);
            // Convert.ToInt32 throws if the summed shortfall exceeds the int range.
            info.LackAmount = Convert.ToInt32(row["LackAmount"]);
            info.LackOrders = Convert.ToInt32(row["LackOrders"]);
            return info;
        }

        /// <summary>
        /// 网站当日记录了, 却没有进入订单表的订单
        /// </summary>
        public DataTable QueryWebLostOrders(DateTime date)
        {
            // The window is the calendar day of date, from midnight inclusive to the next midnight
            // exclusive. FormCode is compared as varchar(30) on both sides, so the match does not
            // depend on the type each table stores it as. Rows run oldest first.
            return SqlHelper.ExecuteDataTable("select w.FormCode, w.UserID, w.Price, w.PostTime from WebOrderLog w where w.PostTime >= @Date and w.PostTime < @Date + interval '1 day'"
                + " and not exists (select 1 from OrderForm o where cast(o.FormCode as varchar(30)) = cast(w.FormCode as varchar(30))) order by w.PostTime", SqlHelper.Param("@Date", date.Date));
        }

        public string GetExpressReportAnQi(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return Periods("count(*)", "EventType = 'AnQi'", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, 0);
        }

        public string GetExpressReportJuShou(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return Periods("count(*)", "EventType = 'JuShou'", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, 0);
        }

        /// <summary>
        /// 某快递公司的代收货款金额
        /// </summary>
        public string GetExpressReportKuan(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition, int expressID)
        {
            // Sums Amount for one ExpressID instead of counting rows. coalesce turns an empty
            // period into 0, which keeps that period's slot in the comma list.
            return Periods("coalesce(sum(Amount), 0)", "EventType = 'Kuan' and ExpressID = @ExpressID", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, expressID);
        }

        public string GetExpressReportTouShu(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return Periods("count(*)", "EventType = 'TouShu'", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, 0);
        }

        public string GetExpressReportZhiLiu(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return Periods("count(*)", "EventType = 'ZhiLiu'", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, 0);
        }

        public string GetExpressReportZiXun(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return Periods("count(*)", "EventType = 'ZiXun'", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, 0);
        }

        /// <summary>
        /// 全部事件 (代收货款除外)
        /// </summary>
        public string GetExpressReportZongDe(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            // Counts every event type except Kuan, across all express companies.
            return Periods("count(*)", "EventType <> 'Kuan'", dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition, 0);
        }

        /// <summary>
        /// 日、周、月、季、年至 endTime 的值, 逗号分隔; condition 为附加条件
        /// </summary>
        private static string Periods(string value, string filter, DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition, int expressID)
        {
            // The clause ends with "CreateTime >=" so each loop pass can append its own start
            // parameter. The caller's condition is wrapped in parentheses so that an or inside it
            // cannot bypass the event filter.
            string where = filter + (string.IsNullOrEmpty(condition) ? "" : " and (" + condition + ")") + " and CreateTime <= @End and CreateTime >= ";
            string[] begins = { "@Day", "@Week", "@Month", "@Quarter", "@Year" };
            // The result reads like "3,12,40,95,300" for day, week, month, quarter and year in
            // that order. concat_ws skips nulls, so a value expression that could be null would
            // shift later positions left.
            string sql = "select concat_ws(','";
            foreach (string begin in begins)
            {
                sql += ", (select " + value + " from ExpressEvent where " + where + begin + ")";
            }
            // All seven parameters are always sent. @ExpressID is referenced only by the Kuan
            // filter.
            return (string)SqlHelper.ExecuteScalar(sql + ")", SqlHelper.Param("@Day", dayBegin), SqlHelper.Param("@Week", weekBegin), SqlHelper.Param("@Month", monthBegin),
                SqlHelper.Param("@Quarter", quarterBegin), SqlHelper.Param("@Year", yearBegin), SqlHelper.Param("@End", endTime), SqlHelper.Param("@ExpressID", expressID));
        }
    }
}
