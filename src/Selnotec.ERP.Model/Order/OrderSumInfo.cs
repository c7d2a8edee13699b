namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单金额
    /// </summary>
    public class OrderSumInfo
    {
        /// <summary>
        /// 运费
        /// </summary>
        public decimal Freight { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal GoodsSum { get; set; }

        /// <summary>
        /// 订单优惠
        /// </summary>
        public decimal DiscountSum { get; set; }

        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal PaidSum { get; set; }
    }
}
