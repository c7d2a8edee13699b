/*
 * Record of one refund-form log entry: refund ID, operator, log text and IP.
 */
using System;

namespace Selnotec.ERP.Model.Financy
{
    /// <summary>
    /// 退款单日志
    /// </summary>
    public class RefundLog
    {
        public int RefundID { get; set; }

        public string Operater { get; set; }

        public string LogTxt { get; set; }

        public string IP { get; set; }
    }
}
