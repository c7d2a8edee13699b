/*
 * A payment request for a supplier, naming the contract, pay type, amount due, an int status, and
 * who recorded it and when. The same PayInfoId field also appears on InvoiceInfo,
 * PurchaseBalanceDetailInfo, PrePayDetailInfo and SupplierBillInfo.
 */
using System;

namespace Selnotec.ERP.Model.PO
{
    /// <summary>
    /// 付款申请(通知)单
    /// </summary>
    public class PayNoticeInfo
    {
        public int PayInfoId { get; set; }

        public string SerialNo { get; set; }

        public int SupplierID { get; set; }

        public string ContractCode { get; set; }

        public string PayType { get; set; }

        public decimal ShouldMoney { get; set; }

        public int Status { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public string Remarks { get; set; }
    }
}
