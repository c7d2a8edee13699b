/*
 * One order log entry that ties an operator, IP, text and log type to an order; the only
 * constructor requires all of these.
 */
using System;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单日志
    /// </summary>
    public class OrderLogInfo
    {
        public OrderLogInfo(OrderInfo order, string operater, string ip, string logTxt, OrderLogType logType)
        {
            Order = order;
            Operater = operater;
            IP = ip;
            LogTxt = logTxt;
            LogType = logType;
            // Stamped with the local time at the moment the object is built.
            LogTime = DateTime.Now;
        }

        public OrderInfo Order { get; set; }

        public string Operater { get; set; }

        public string IP { get; set; }

        public string LogTxt { get; set; }

        public OrderLogType LogType { get; set; }

        public DateTime LogTime { get; set; }
    }
}
