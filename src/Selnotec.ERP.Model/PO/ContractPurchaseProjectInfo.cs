/*
 * One planned purchase line on a contract, with product and clothes codes, category, unit price,
 * quantity, an optional plan date and an int status code.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 合同采购计划
    /// </summary>
    public class ContractPurchaseProjectInfo
    {
        public int ID { get; set; }

        public string ProductCode { get; set; }

        public string ClothesCode { get; set; }

        public int CategoryCode { get; set; }

        public decimal UnitPrice { get; set; }

        public int Amount { get; set; }

        public DateTime? PlanDate { get; set; }

        public int PlanStatus { get; set; }
    }
}
