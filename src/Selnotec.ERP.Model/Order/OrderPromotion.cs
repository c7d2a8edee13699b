/*
 * Wraps one PromotionInfo that an order takes part in; the wrapped object starts non-null.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单参与的促销
    /// </summary>
    public class OrderPromotion
    {
        private PromotionInfo mPromotion = new PromotionInfo();

        public PromotionInfo Promotion
        {
            get { return mPromotion; }
            set { mPromotion = value; }
        }
    }
}
