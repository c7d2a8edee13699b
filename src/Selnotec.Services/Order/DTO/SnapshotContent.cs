/*
 * Holds what a snapshot captures of an order: whether generic promotions apply, the buyer,
 * freight, order total, item lines, promotions and custom suits; SnapshotService serializes it to
 * XML as part of SnapshotDTO.
 */
using System.Collections.Generic;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.Services.Promotions.DTO;

namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// 快照内容
    /// </summary>
    public class SnapshotContent
    {
        /// <summary>
        /// 是否参加通用促销
        /// </summary>
        public bool ApplyGenericPromotion { get; set; }

        public CustomerDTO Buyer { get; set; }

        public decimal Freight { get; set; }

        public decimal OrderSum { get; set; }

        public List<OrderItem> Items { get; set; }

        public List<PromotionItem> Promotions { get; set; }

        public List<CustomSuitDTO> Suits { get; set; }
    }
}
