/*
 * Carries a sellable product for order entry: id, code, name, size and sell price.
 */
namespace Selnotec.Services.Order
{
    /// <summary>
    /// 下单用的商品
    /// </summary>
    public class GoodsForOrderDTO
    {
        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public decimal SellPrice { get; set; }
    }
}
