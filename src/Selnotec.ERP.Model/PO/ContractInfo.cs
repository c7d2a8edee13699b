/*
 * Aggregates a purchase contract: supplier, money totals, tax rate and freight, approval and
 * execution status, and lists of purchase plans, payment plans, terms and prepayment details, plus
 * a DataTable of promotions. The lists are null until assigned, and nothing here keeps the totals
 * consistent with them.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 采购合同
    /// </summary>
    public class ContractInfo
    {
        public string Code { get; set; }

        public int SupplierID { get; set; }

        public string SupplierName { get; set; }

        public decimal TotalMoney { get; set; }

        public decimal PrePayMoney { get; set; }

        public int BalanceMode { get; set; }

        /// <summary>
        /// Casts the stored int in both directions. A new instance has BalanceMode 0, which reads
        /// back as an unnamed enum value rather than failing.
        /// </summary>
        public ContractBalanceMode BalanceModeEnum
        {
            get { return (ContractBalanceMode)BalanceMode; }
            set { BalanceMode = (int)value; }
        }

        public decimal InTaxRate { get; set; }

        public decimal Freight { get; set; }

        public string PurchasePlanId { get; set; }

        public int RatifyStatus { get; set; }

        public int ExecuteStatus { get; set; }

        public bool IsClosed { get; set; }

        public string Recorder { get; set; }

        public DateTime CreateTime { get; set; }

        public string Remarks { get; set; }

        public IList<ContractPurchaseProjectInfo> PurchaseProject { get; set; }

        public IList<ContractPayProjectInfo> PayProject { get; set; }

        public IList<ContractTermDetailInfo> Terms { get; set; }

        public IList<PrePayDetailInfo> PrepayDetail { get; set; }

        public decimal PrepayBalance { get; set; }

        public decimal PrepaySum { get; set; }

        public DataTable Promotions { get; set; }
    }
}
