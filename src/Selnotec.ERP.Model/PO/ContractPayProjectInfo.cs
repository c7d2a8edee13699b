/*
 * One planned payment on a contract: pay type id, amount due, an optional date and remarks.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同付款计划
    /// </summary>
    public class ContractPayProjectInfo
    {
        public int ID { get; set; }

        public int PayTypeId { get; set; }

        public decimal ShouldPayMoney { get; set; }

        /// <summary>
        /// Null when no date is planned.
        /// </summary>
        public DateTime? PayDate { get; set; }

        public string Remarks { get; set; }
    }
}
