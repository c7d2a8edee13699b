/*
 * Describes a work ticket raised for an exceptional order, with its timestamps, assignee,
 * counters, level, status and an exception type from the nested enum. It only holds data; nothing
 * here validates or links the fields.
 */
using System;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 异常订单工单
    /// </summary>
    public class OrderTaskInfo
    {
        /// <summary>
        /// 异常类型
        /// </summary>
        public enum ExceptionalOrderType
        {
            StockDiff = 1,
            ExpressTimeOut = 2,
            AddressError = 3,
            PayError = 4
        }

        public string ID { get; set; }
        public string Advice { get; set; }
        public int BackCount { get; set; }
        public string CategoryID { get; set; }
        public int ContactWay { get; set; }
        public DateTime CreateTime { get; set; }
        public string CurrentExecutor { get; set; }
        public DateTime DistributeTime { get; set; }
        public int ExeCount { get; set; }
        public long FormCode { get; set; }
        public string Creator { get; set; }
        public DateTime UpdateTime { get; set; }
        public int Level { get; set; }
        public DateTime OffTime { get; set; }
        public string Problem { get; set; }
        public string Status { get; set; }
        public string Title { get; set; }
        public string ToDept { get; set; }
        /// <summary>
        /// A new instance holds 0 here, and 0 matches no named member because the values start at
        /// 1.
        /// </summary>
        public ExceptionalOrderType TypeID { get; set; }
    }
}
