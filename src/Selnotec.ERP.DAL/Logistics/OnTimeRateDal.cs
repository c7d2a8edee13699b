/*
 * Maintains and reports per-order delivery timeliness in OrderFormDelay. OrderFormDelayCompute
 * rewrites IsDelay for every row, and every other query reads that flag, so the statistics reflect
 * the state as of its last run. Grouped statistics go through Stat, which groups by warehouse and
 * a to_char period. Rates go through Rate, which returns two percentages in one string for a
 * warehouse and a WHERE fragment. The two courier counts share Count and filter on PostTime
 * windows cut at a daily finish time, not on PromiseTime.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Logistics
{
    /// <summary>
    /// 订单配送及时率: OrderFormDelay 每单一行, PromiseTime 为应发货时间
    /// </summary>
    public class OnTimeRateDal
    {
        /// <summary>
        /// 计算 IsDelay: 合同解消或拆单取消的不计延时; 已发货、已取消或已关闭的按其时间与应发货时间比较; 未完成而已过期的为延时
        /// </summary>
        public void OrderFormDelayCompute()
        {
            // The branch order matters. Cancelled contracts and split orders come first and get 0
            // even if late. Next, the first non-null of TransferTime, CancelTime and CloseTime is
            // compared, so a transfer time wins over a cancel time. Example: with PromiseTime
            // 10:00, TransferTime 11:00 gives 1 and TransferTime 09:00 gives 0. An open row past
            // PromiseTime gets 1. An open row not yet due matches no branch and becomes null,
            // which Stat and Rate count as neither delayed nor on time.
            SqlHelper.ExecuteNonQuery("update OrderFormDelay set IsDelay = case when IsContractCancaled or IsSplitOrderCanceled then 0"
                + " when coalesce(TransferTime, CancelTime, CloseTime) is not null then case when coalesce(TransferTime, CancelTime, CloseTime) > PromiseTime then 1 else 0 end"
                + " when localtimestamp > PromiseTime then 1 end");
        }

        public DataSet OnTimeRateStatDetail(string houseCode, DateTime beginTime, DateTime endTime)
        {
            // The range on PromiseTime is half-open: rows at beginTime are included, rows at
            // exactly endTime are not.
            return SqlHelper.ExecuteDataSet("select * from OrderFormDelay where HouseCode = @House and PromiseTime >= @Begin and PromiseTime < @End order by PromiseTime, FormCode",
                SqlHelper.Param("@House", houseCode), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        public DataSet OnTimeRateStatDay(DateTime beginTime, DateTime endTime)
        {
            return Stat("to_char(PromiseTime, 'YYYY-MM-DD')", beginTime, endTime);
        }

        public DataSet OnTimeRateStatWeek(DateTime beginTime, DateTime endTime)
        {
            // IYYY-IW is the ISO year and ISO week, so days around New Year can fall into the
            // neighbouring year's week. ComputeOnTimeWeekRate expects the same text form.
            return Stat("to_char(PromiseTime, 'IYYY-IW')", beginTime, endTime);
        }

        public DataSet OnTimeRateStatMonth(DateTime beginTime, DateTime endTime)
        {
            return Stat("to_char(PromiseTime, 'YYYY-MM')", beginTime, endTime);
        }

        public string ComputeOnTimeDayRate(string houseCode, DateTime date)
        {
            // Both sides are cast to date, so any time of day on that date matches. The end
            // argument is not given, and this WHERE does not reference @End.
            return Rate("PromiseTime::date = @Value::date", houseCode, date.Date);
        }

        public string ComputeOnTimeAllDayRate(string houseCode, DateTime beginTime, DateTime endTime)
        {
            return Rate("PromiseTime >= @Value and PromiseTime < @End", houseCode, beginTime, endTime);
        }

        /// <summary>
        /// week: IYYY-IW, 如 2026-50
        /// </summary>
        public string ComputeOnTimeWeekRate(string houseCode, string week)
        {
            return Rate("to_char(PromiseTime, 'IYYY-IW') = @Value", houseCode, week);
        }

        /// <summary>
        /// month: YYYY-MM
        /// </summary>
        public string ComputeOnTimeMonthRate(string houseCode, string month)
        {
            return Rate("to_char(PromiseTime, 'YYYY-MM') = @Value", houseCode, month);
        }

        /// <summary>
        /// status: 空为全部, "1" 延时, "0" 及时
        /// </summary>
        public DataSet OnTimeRateDelaySearch(string houseCode, string beginTime, string endTime, string status)
        {
            // An empty status (null is sent as empty) drops the IsDelay filter, and "1" or "0"
            // keeps only delayed or on-time rows. Rows whose IsDelay is still null appear only
            // under the empty filter.
            return SqlHelper.ExecuteDataSet("select * from OrderFormDelay where HouseCode = @House and PromiseTime >= @Begin::timestamp and PromiseTime < @End::timestamp"
                + " and (@Status = '' or IsDelay = @Status::integer) order by PromiseTime, FormCode",
                SqlHelper.Param("@House", houseCode), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime), SqlHelper.Param("@Status", status ?? ""));
        }

        public DataTable GetExpressCompany(string houseCode, DateTime beginTime, DateTime endTime)
        {
            // Filtered on PostTime rather than PromiseTime. The left join keeps IDs with no
            // ExpressCompany row, giving them a null CompanyName. max() picks one name per grouped
            // ID.
            return SqlHelper.ExecuteDataTable("select d.ExpressCompanyID, max(e.CompanyName) as CompanyName, count(*) as Orders from OrderFormDelay d left join ExpressCompany e on e.ExpressCompanyID = d.ExpressCompanyID"
                + " where d.HouseCode = @House and d.PostTime >= @Begin and d.PostTime < @End group by d.ExpressCompanyID order by d.ExpressCompanyID",
                SqlHelper.Param("@House", houseCode), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// 前一天 finishTime 之后到当天 finishTime 之前下单的, 当天 finishTime2 之前已发货的单数
        /// </summary>
        public int ComputeActualSendNumber(string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            return Count(" and TransferTime <= @Finish2", expressCompanyId, dt, finishTime, finishTime2);
        }

        /// <summary>
        /// 前一天 finishTime 之后到当天 finishTime 之前下单、当天应发货的单数 (解消、拆单取消的除外)
        /// </summary>
        public int ComputeNeedSendNumber(string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            return Count("", expressCompanyId, dt, finishTime, finishTime2);
        }

        private static int Count(string more, string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            // The window is the one day ending at dt's date plus finishTime, open at the start and
            // closed at the end. With finishTime 16:00, orders posted after 16:00 the previous
            // day, up to and including 16:00 on dt, are counted. more is appended raw. For the
            // actual count it adds TransferTime <= dt's date plus finishTime2, so untransferred
            // rows drop out.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from OrderFormDelay where ExpressCompanyID::text = @Company and PostTime > @Finish - interval '1 day' and PostTime <= @Finish"
                + " and not IsContractCancaled and not IsSplitOrderCanceled" + more,
                SqlHelper.Param("@Company", expressCompanyId), SqlHelper.Param("@Finish", dt.Date + finishTime), SqlHelper.Param("@Finish2", dt.Date + finishTime2)));
        }

        private static DataSet Stat(string period, DateTime beginTime, DateTime endTime)
        {
            // Every group has at least one row, so count(*) is never zero here. Rows with null
            // IsDelay count in Total but not in Delayed or OnTime. Example: 10 rows, 8 of them
            // with IsDelay 0, gives OnTimeRate 80.00. period is pasted into both the select list
            // and the group by, so both must be the same text.
            return SqlHelper.ExecuteDataSet("select HouseCode, " + period + " as Period, count(*) as Total, count(*) filter (where IsDelay = 1) as Delayed, count(*) filter (where IsDelay = 0) as OnTime,"
                + " round(count(*) filter (where IsDelay = 0) * 100.0 / count(*), 2) as OnTimeRate from OrderFormDelay where PromiseTime >= @Begin and PromiseTime < @End"
                + " group by HouseCode, " + period + " order by HouseCode, Period",
                SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// "OnTimeDayRate,OnTimeAllDayRate": 已有结果 (IsDelay 非空) 中的及时率, 全部应发单中的及时率, 均为百分数
        /// </summary>
        private static string Rate(string where, string houseCode, object value, object end = null)
        {
            // The first rate divides on-time rows by rows whose IsDelay is set; the second divides
            // by all matching rows. nullif plus coalesce turns a zero divisor into 0, so an empty
            // set yields "0%,0%". Example: 10 rows, 8 decided, 6 on time gives "75.00%,60.00%".
            return Convert.ToString(SqlHelper.ExecuteScalar("select coalesce(round(count(*) filter (where IsDelay = 0) * 100.0 / nullif(count(IsDelay), 0), 2), 0) || '%,'"
                + " || coalesce(round(count(*) filter (where IsDelay = 0) * 100.0 / nullif(count(*), 0), 2), 0) || '%' from OrderFormDelay where HouseCode = @House and " + where,
                SqlHelper.Param("@House", houseCode), SqlHelper.Param("@Value", value), SqlHelper.Param("@End", end)));
        }
    }
}
