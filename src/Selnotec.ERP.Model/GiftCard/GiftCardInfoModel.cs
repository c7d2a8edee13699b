/*
 * Holds one gift card: card ID, owning user, face value, balance, the minimum purchase needed to
 * use it, a validity window and a status code. Face value and balance are kept apart, so a partly
 * used card still shows its original value.
 */
using System;

namespace Selnotec.ERP.Model.GiftCard
{
    /// <summary>
    /// 礼品卡
    /// </summary>
    public class GiftCardInfoModel
    {
        public string CardID { get; set; }

        public int UserID { get; set; }

        /// <summary>
        /// 面值
        /// </summary>
        public decimal CardSum { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public decimal Balance { get; set; }

        /// <summary>
        /// 使用需达到的购物金额
        /// </summary>
        public decimal NeedSum { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public int Status { get; set; }
    }
}
