/*
 * Represents one order line: product, quantity, list price and per-item discount, suit membership,
 * points, and the promotions and sale categories that apply to it. The line points back to an
 * OrderInfo. The full constructor creates a fresh order object and sets only its Id, so that
 * object is not a loaded order and does not list this line in its Details.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单明细
    /// </summary>
    public class OrderDetailInfo
    {
        /// <summary>
        /// These owned objects start non-null, so Order, Promotions and SaleCategories can be used
        /// without null checks unless a caller assigns null.
        /// </summary>
        private OrderInfo mOrder = new OrderInfo();
        private List<PromotionInfo> mPromotions = new List<PromotionInfo>();
        private List<string> mSaleCategories = new List<string>();

        public OrderDetailInfo()
        {
        }

        public OrderDetailInfo(long formCode, string productCode, string productName, string unit, int orderAmount, decimal sellPrice, decimal discount, string size, string suitCode, int suitSerial, int points, int presentPoint)
        {
            mOrder.Id = formCode;
            ProductCode = productCode;
            ProductName = productName;
            Unit = unit;
            OrderAmount = orderAmount;
            SellPrice = sellPrice;
            Discount = discount;
            Size = size;
            SuitCode = suitCode;
            SuitSerial = suitSerial;
            Points = points;
            PresentPoint = presentPoint;
        }

        /// <summary>
        /// 所属订单
        /// </summary>
        public OrderInfo Order
        {
            get { return mOrder; }
            set { mOrder = value; }
        }

        /// <summary>
        /// 明细行号
        /// </summary>
        public int LineId { get; set; }

        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public int OrderAmount { get; set; }

        public decimal SellPrice { get; set; }

        /// <summary>
        /// 单件优惠
        /// </summary>
        public decimal Discount { get; set; }

        /// <summary>
        /// 实际销售价格
        /// </summary>
        public decimal FinalSellPrice
        {
            // Per-unit price after discount: SellPrice 100 with Discount 15 gives 85. It is not
            // multiplied by OrderAmount, and it goes below zero when the discount exceeds the
            // price.
            get { return SellPrice - Discount; }
        }

        public string Size { get; set; }

        public string SuitCode { get; set; }

        /// <summary>
        /// 套装序号
        /// </summary>
        public int SuitSerial { get; set; }

        public bool IsSuitItem
        {
            // A null or empty SuitCode and the code "0" all mean the line is not part of a suit.
            get { return !string.IsNullOrEmpty(SuitCode) && SuitCode != "0"; }
        }

        /// <summary>
        /// 消费积分
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// 赠送积分
        /// </summary>
        public int PresentPoint { get; set; }

        public int DistributeAmount { get; set; }

        /// <summary>
        /// 是否赠品
        /// </summary>
        public bool IsLargess { get; set; }

        public string SpecialOfferType { get; set; }

        /// <summary>
        /// 销售分类
        /// </summary>
        public List<string> SaleCategories
        {
            get { return mSaleCategories; }
            set { mSaleCategories = value; }
        }

        public List<PromotionInfo> Promotions
        {
            get { return mPromotions; }
            set { mPromotions = value; }
        }
    }
}
