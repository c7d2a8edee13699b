/*
 * One log entry for a contract, keyed by contract code, with the operator, a free-text description
 * and a time.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同操作日志
    /// </summary>
    public class ContractLogInfo
    {
        public string ContractCode { get; set; }

        public string Oper { get; set; }

        public string Description { get; set; }

        public DateTime LogTime { get; set; }
    }
}
