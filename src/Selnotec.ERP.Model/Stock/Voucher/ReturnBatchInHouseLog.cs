/*
 * Logs how a quantity of one product from a return batch was handled in the warehouse; HandleType
 * is free text, not an enum.
 */
namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换批次的库内处理日志
    /// </summary>
    public class ReturnBatchInHouseLog
    {
        public string BatchNo { get; set; }

        public string ProductCode { get; set; }

        public int Amount { get; set; }

        /// <summary>
        /// 处理方式
        /// </summary>
        public string HandleType { get; set; }

        public string Remark { get; set; }
    }
}
