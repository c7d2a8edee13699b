/*
 * One line of a purchase document: product and clothes codes, name, unit price, quantity, and a
 * purchase time that is null when not set.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 进货单明细
    /// </summary>
    public class PurchaseDetailInfo
    {
        public string PurchaseCode { get; set; }

        public string ProductCode { get; set; }

        public string ClothesCode { get; set; }

        public string ProductName { get; set; }

        public decimal UnitPrice { get; set; }

        public int Amount { get; set; }

        public DateTime? PurchaseTime { get; set; }
    }
}
