/*
 * One payment on an order: type, amount, bank, comment, time, payer and an optional gift card,
 * plus a flag that tells new payments apart from existing ones.
 */
using System;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单付款
    /// </summary>
    public class OrderPaymentInfo
    {
        /// <summary>
        /// Defaults to true, so every payment object counts as new until IsNewRow is set to false.
        /// </summary>
        private bool mIsNewRow = true;

        public OrderInfo Order { get; set; }

        public string TypeId { get; set; }

        public decimal PaySum { get; set; }

        public string Paybank { get; set; }

        public string Comment { get; set; }

        public DateTime PayTime { get; set; }

        public string ByPeople { get; set; }

        /// <summary>
        /// 使用的礼品卡, 非卡支付为 null
        /// </summary>
        public Selnotec.Card.GiftCard Card { get; set; }

        /// <summary>
        /// 是否本次新增的付款
        /// </summary>
        public bool IsNewRow
        {
            get { return mIsNewRow; }
            set { mIsNewRow = value; }
        }
    }
}
