/*
 * Links a settlement amount for a supplier to a contract code and a purchase code, plus a
 * PayInfoId.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 采购结算明细
    /// </summary>
    public class PurchaseBalanceDetailInfo
    {
        public int ID { get; set; }

        public int SupplierID { get; set; }

        public string ContractCode { get; set; }

        public string PurchaseCode { get; set; }

        public decimal Money { get; set; }

        public int PayInfoId { get; set; }
    }
}
