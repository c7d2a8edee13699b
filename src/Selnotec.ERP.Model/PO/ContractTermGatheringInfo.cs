/*
 * Records one payment made under a contract term: the term, this payment and the amount already
 * paid, the pay mode and invoice type as dictionary entries, the invoice number, comments, and who
 * recorded it and when.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 付款条款汇总
    /// </summary>
    public class ContractTermGatheringInfo
    {
        public int ID { get; set; }

        public ContractTermDetailInfo Term { get; set; }

        public decimal ThisMoney { get; set; }

        public decimal AlreadyMoney { get; set; }

        public DictInfo PayMode { get; set; }

        public DictInfo InvoiceType { get; set; }

        public string InvoiceNo { get; set; }

        public string Comments { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }
    }
}
