using System;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.SCReportModel;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Report;
using System.Data;

namespace Selnotec.ERP.BLL.Report
{
    /// <summary>
    /// Passes report requests straight through to the data layer. All instances share one static
    /// DAL object.
    /// </summary>
    public class SCReport
    {
        static Selnotec.ERP.DAL.Report.SCReport dal = new Selnotec.ERP.DAL.Report.SCReport();

        public StockLackReportInfo GetStockLackReport(DateTime time)
        {
            return dal.GetStockLackReport(time);
        }

        public DataTable QueryWebLostOrders(DateTime date)
        {
            return dal.QueryWebLostOrders(date);
        }

        /// <summary>
        /// 获取安齐应急物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public string GetExpressReportAnQi(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            // Each carrier report takes day, week, month, quarter and year start dates that all
            // share the one endTime. The condition filter is passed through unchanged, and the
            // data layer builds the returned string.
            return dal.GetExpressReportAnQi(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition);
        }

        /// <summary>
        /// 获取聚首物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public string GetExpressReportJuShou(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return dal.GetExpressReportJuShou(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition);
        }
        /// <summary>
        /// 获取跨越物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <param name="expressID">结算物流公司ID</param>
        /// <returns></returns>
        public string GetExpressReportKuan(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition, int expressID)
        {
            // Unlike the other carrier reports, this one also takes the settlement carrier's
            // expressID.
            return dal.GetExpressReportKuan(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition,expressID);
        }

        /// <summary>
        /// 获取物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public string GetExpressReportTouShu(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return dal.GetExpressReportTouShu(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition);
        }
        /// <summary>
        /// 获取物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public string GetExpressReportZhiLiu(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return dal.GetExpressReportZhiLiu(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition);
        }
        /// <summary>
        /// 获取物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public string GetExpressReportZiXun(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return dal.GetExpressReportZiXun(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition);
        }
        /// <summary>
        /// 获取纵德物流公司报表统计数据
        /// </summary>
        /// <param name="dayBegin">当天开始日期</param>
        /// <param name="weekBegin">当周开始日期</param>
        /// <param name="monthBegin">当月开始日期</param>
        /// <param name="quarterBegin">当季开始日其</param>
        /// <param name="yearBegin">当年开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="condition">过滤条件</param>
        /// <returns></returns>
        public string GetExpressReportZongDe(DateTime dayBegin, DateTime weekBegin, DateTime monthBegin, DateTime quarterBegin, DateTime yearBegin, DateTime endTime, string condition)
        {
            return dal.GetExpressReportZongDe(dayBegin, weekBegin, monthBegin, quarterBegin, yearBegin, endTime, condition);
        }
    }



}
