/*
 * A supplier invoice record that can nest child invoices of the same type.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 供应商发票; SubList 为其下各张发票
    /// </summary>
    public class InvoiceInfo
    {
        public int ID { get; set; }

        public int SupplierID { get; set; }

        public string InvoiceNo { get; set; }

        public decimal ShouldMoney { get; set; }

        public decimal Money { get; set; }

        public int PayInfoId { get; set; }

        /// <summary>
        /// Null until assigned, at every level of the nesting.
        /// </summary>
        public List<InvoiceInfo> SubList { get; set; }
    }
}
