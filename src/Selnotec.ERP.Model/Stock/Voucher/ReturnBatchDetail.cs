/*
 * One parcel in a return batch: batch and parcel numbers, a long FormCode, carrier id, product
 * count and remark.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换批次中的一个包裹
    /// </summary>
    public class ReturnBatchDetail
    {
        public string BatchNo { get; set; }

        public string ParcelNo { get; set; }

        public long FormCode { get; set; }

        public int ExpressCompanyID { get; set; }

        public int ProductAmount { get; set; }

        public string Remark { get; set; }
    }
}
