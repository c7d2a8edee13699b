using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Logistics;

namespace Selnotec.ERP.BLL.Logistics
{
    /// <summary>
    /// Thin business layer for on-time delivery statistics. Every method forwards its arguments
    /// unchanged to the data layer, so any checks on ranges or codes happen there or not at all.
    /// </summary>
    public class OnTimeRateBll
    {
        /// <summary>
        /// This field is static, so one data-layer instance is shared by every OnTimeRateBll and by
        /// every thread that uses the class.
        /// </summary>
        private static OnTimeRateDal _onTimeRateDal = new OnTimeRateDal();

        /// <summary>
        /// 同步OrderFormDelay表的IsDelay字段，调用OrderFormDelayComputeBase，对OrderFormDelay表进行分析
        /// 当订单延时时，根据TransferTime, CancelTime, CloseTime, IsContractCancaled, IsSplitOrderCanceled, 计算出IsDelay的值
        /// 传入参数为table orderformdelay的记录
        /// </summary>
        /// <returns></returns>
        public void OrderFormDelayCompute()
        {
            _onTimeRateDal.OrderFormDelayCompute();
        }

        /// <summary>
        /// 配送单当天计算当前时间当天配送率
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet OnTimeRateStatDetail(string houseCode, DateTime beginTime, DateTime endTime)
        {
            return _onTimeRateDal.OnTimeRateStatDetail(houseCode, beginTime, endTime);
        }

        /// <summary>
        /// 配送单按日统计延时情况
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet OnTimeRateStatDay(DateTime beginTime, DateTime endTime)
        {
            return _onTimeRateDal.OnTimeRateStatDay(beginTime, endTime);
        }

        /// <summary>
        /// 计算当天的OnTimeDayRate、OnTimeAllDayRate
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public string ComputeOnTimeDayRate(string houseCode, DateTime date)
        {
            // The rates come back as a string rather than a number, and the data layer decides how
            // they are formatted.
            return _onTimeRateDal.ComputeOnTimeDayRate(houseCode, date);
        }

        /// <summary>
        /// 计算时间段内的OnTimeDayRate、OnTimeAllDayRate
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public string ComputeOnTimeAllDayRate(string houseCode, DateTime beginTime, DateTime endTime)
        {
            return _onTimeRateDal.ComputeOnTimeAllDayRate(houseCode, beginTime, endTime);
        }

        /// <summary>
        /// 配送单按周统计延时情况
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet OnTimeRateStatWeek(DateTime beginTime, DateTime endTime)
        {
            return _onTimeRateDal.OnTimeRateStatWeek(beginTime, endTime);
        }

        /// <summary>
        /// 计算周配送率
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="week"></param>
        /// <returns></returns>
        public string ComputeOnTimeWeekRate(string houseCode, string week)
        {
            // The week is passed on as a string and is not parsed here, so the data layer alone
            // defines its accepted format. The same applies to the month in
            // ComputeOnTimeMonthRate.
            return _onTimeRateDal.ComputeOnTimeWeekRate(houseCode, week);
        }

        /// <summary>
        /// 配送单按月统计延时情况
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet OnTimeRateStatMonth(DateTime beginTime, DateTime endTime)
        {
            return _onTimeRateDal.OnTimeRateStatMonth(beginTime, endTime);
        }

        /// <summary>
        /// 计算月配送率
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public string ComputeOnTimeMonthRate(string houseCode, string month)
        {
            return _onTimeRateDal.ComputeOnTimeMonthRate(houseCode, month);
        }

        /// <summary>
        /// 查询延时情况
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public DataSet OnTimeRateDelaySearch(string houseCode, string beginTime, string endTime, string status)
        {
            // Unlike the other queries, the time range and status arrive as strings and go through
            // unparsed. A malformed value is only noticed by the data layer.
            return _onTimeRateDal.OnTimeRateDelaySearch(houseCode, beginTime, endTime, status);
        }

        /// <summary>
        /// 获取下单的快递公司
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetExpressCompany(string houseCode, DateTime beginTime, DateTime endTime)
        {
            return _onTimeRateDal.GetExpressCompany(houseCode, beginTime, endTime);
        }

        /// <summary>
        /// 计算实际发送数
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <param name="dt">时间</param>
        /// <param name="finishTime">规定的下线之后完成单数</param>
        /// <param name="finishTime2">规定的下线之后的完成单数</param>
        /// <returns></returns>
        public int ComputeActualSendNumber(string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            // Both time-of-day cut-offs pass through untouched. This count and
            // ComputeNeedSendNumber only describe the same set of orders when they are called with
            // identical arguments.
            return _onTimeRateDal.ComputeActualSendNumber(expressCompanyId, dt, finishTime, finishTime2);
        }

        /// <summary>
        /// 计算应配送数
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <param name="dt">时间</param>
        /// <param name="finishTime">规定的下线之后完成单数</param>
        /// <param name="finishTime2">规定的下线之后的完成单数</param>
        /// <returns></returns>
        public int ComputeNeedSendNumber(string expressCompanyId, DateTime dt, TimeSpan finishTime, TimeSpan finishTime2)
        {
            return _onTimeRateDal.ComputeNeedSendNumber(expressCompanyId, dt, finishTime, finishTime2);
        }

    }
}
