/*
 * Record of a promotion applied to an order: its ID, name and discount amount.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单参与的促销活动记录
    /// </summary>
    public class OrderPromotionInfo
    {
        public string PromotionId { get; set; }

        public string PromotionName { get; set; }

        public decimal Discount { get; set; }
    }
}
