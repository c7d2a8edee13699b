/*
 * One entry in a work order's operation log: task ID, operator, action, comment and time.
 */
using System;

namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// 工单操作日志
    /// </summary>
    public class CSWorkLogInfo
    {
        public CSWorkLogInfo()
        {
        }

        /// <summary>
        /// Leaves OperTime at default(DateTime) until it is set.
        /// </summary>
        public CSWorkLogInfo(string taskID, string oper, string action, string comment)
        {
            TaskID = taskID;
            Operator = oper;
            Action = action;
            Comment = comment;
        }

        public string TaskID { get; set; }
        public string Operator { get; set; }
        public string Action { get; set; }
        public string Comment { get; set; }
        public DateTime OperTime { get; set; }
    }
}
