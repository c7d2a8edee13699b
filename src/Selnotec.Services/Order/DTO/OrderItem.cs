/*
 * Describes one bought line inside an order snapshot: product and SKU, name, size, count, price
 * and discount, whether it is a gift, points earned and spent, offer type, suit membership, and
 * the categories and promotions that apply.
 */
using System.Collections.Generic;
using Selnotec.Services.Promotions.DTO;

namespace Selnotec.Services.Order.DTO
{
    /// <summary>
    /// 快照中的购物明细
    /// </summary>
    public class OrderItem
    {
        public int Id { get; set; }

        public string ProductId { get; set; }

        public string SkuId { get; set; }

        public string Name { get; set; }

        public string Size { get; set; }

        public int Amount { get; set; }

        public decimal Price { get; set; }

        public decimal Discount { get; set; }

        public bool IsPresent { get; set; }

        public int PointsEarned { get; set; }

        public int PointsSpent { get; set; }

        public string SpecialOfferType { get; set; }

        public string SuitId { get; set; }

        public int SuitSerial { get; set; }

        /// <summary>
        /// Both lists start null until assigned.
        /// </summary>
        public List<string> CategoryIds { get; set; }

        public List<PromotionItem> Promotions { get; set; }
    }
}
