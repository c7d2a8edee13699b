namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库单
    /// </summary>
    public class ReturnInVoucher
    {
        /// <summary>
        /// 退换货单号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 商品总额
        /// </summary>
        public decimal ProductSum { get; set; }

        /// <summary>
        /// 应付总额
        /// </summary>
        public decimal TotalSum { get; set; }
    }
}
