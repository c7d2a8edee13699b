/*
 * One payment term on a contract, with the amount due, the amount already paid, an optional pay
 * date and an approval flag.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同付款条款
    /// </summary>
    public class ContractTermDetailInfo
    {
        public int ID { get; set; }

        public string ContractCode { get; set; }

        public int TermId { get; set; }

        public string TermName { get; set; }

        public decimal ShouldMoney { get; set; }

        public decimal AlreadyMoney { get; set; }

        public DateTime? PayDate { get; set; }

        /// <summary>
        /// This is an int and is not typed as EnumRatifyFlag.
        /// </summary>
        public int RatifyFlag { get; set; }
    }
}
