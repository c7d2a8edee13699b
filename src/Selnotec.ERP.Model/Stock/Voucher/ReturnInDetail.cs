/*
 * One returned item on a return-in document: suit code and row number, reason id, size and amount.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库单明细
    /// </summary>
    public class ReturnInDetail
    {
        public string ProductCode { get; set; }

        public string SuitCode { get; set; }

        public int SuitRowNO { get; set; }

        public string ReasonID { get; set; }

        public string Size { get; set; }

        public int Amount { get; set; }
    }
}
