/*
 * Holds an order in memory: header fields, owned sum, shipping and invoice objects, and lists of
 * lines, suits, promotions, logs and payments, all created empty so that none start null. Unpaid
 * derives the amount still owed from SumInfo, the Contains methods scan the offer types of the
 * lines, and ConvertToProductOrPCIDDTO turns the lines into product amounts for gift card checks.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrderInfo
    {
        private OrderSumInfo mSumInfo = new OrderSumInfo();
        private List<OrderDetailInfo> mDetails = new List<OrderDetailInfo>();
        private List<OrderSuitInfo> mSuits = new List<OrderSuitInfo>();
        private List<OrderPromotion> mPromotions = new List<OrderPromotion>();
        private List<OrderLogInfo> mLogs = new List<OrderLogInfo>();

        /// <summary>
        /// 订单号
        /// </summary>
        public long Id { get; set; }

        public int UserID { get; set; }

        /// <summary>
        /// 客户等级
        /// </summary>
        public int UserLevel { get; set; }

        /// <summary>
        /// 网站来源的用户名
        /// </summary>
        public string WebSourceUserName { get; set; }

        public OrderType OrderType { get; set; }

        /// <summary>
        /// 订单总额
        /// </summary>
        public decimal TotalSum { get; set; }

        public OrderSumInfo SumInfo
        {
            get { return mSumInfo; }
            set { mSumInfo = value; }
        }

        public List<OrderDetailInfo> Details
        {
            get { return mDetails; }
            set { mDetails = value; }
        }

        public List<OrderSuitInfo> Suits
        {
            get { return mSuits; }
            set { mSuits = value; }
        }

        public List<OrderPromotion> Promotions
        {
            get { return mPromotions; }
            set { mPromotions = value; }
        }

        public List<OrderLogInfo> Logs
        {
            get { return mLogs; }
            set { mLogs = value; }
        }

        private List<OrderPaymentInfo> mPayments = new List<OrderPaymentInfo>();
        private OrderShipInfo mShipInfo = new OrderShipInfo();
        private OrderInvoiceInfo mInvoiceInfo = new OrderInvoiceInfo();

        /// <summary>
        /// 订单状态 (OrderForm.StatusEnum 的值)
        /// </summary>
        public int Status { get; set; }

        public string UserName { get; set; }

        public string PaymentTypeId { get; set; }

        public string PaymentType { get; set; }

        public string HouseCode { get; set; }

        public string CsNo { get; set; }

        public string CsName { get; set; }

        /// <summary>
        /// 是否修改生成的订单
        /// </summary>
        public bool IsModify { get; set; }

        /// <summary>
        /// 是否使用积分抵运费
        /// </summary>
        public bool IsPointsEqualFreight1500 { get; set; }

        public OrderShipInfo ShipInfo
        {
            get { return mShipInfo; }
            set { mShipInfo = value; }
        }

        public OrderInvoiceInfo InvoiceInfo
        {
            get { return mInvoiceInfo; }
            set { mInvoiceInfo = value; }
        }

        public List<OrderPaymentInfo> Payments
        {
            get { return mPayments; }
            set { mPayments = value; }
        }

        /// <summary>
        /// 未付金额
        /// </summary>
        public decimal Unpaid
        {
            get
            {
                // Goods total minus discount, plus freight, minus the amount paid: 200 - 20 + 10 -
                // 150 gives 40; with 250 paid the raw -60 is reported as 0, so overpayment never
                // shows as a negative balance.
                decimal unpaid = SumInfo.GoodsSum - SumInfo.DiscountSum + SumInfo.Freight - SumInfo.PaidSum;
                return unpaid > 0 ? unpaid : 0;
            }
        }

        /// <summary>
        /// 是否含特价商品
        /// </summary>
        public bool ContainsSpecialGoods()
        {
            // Exact, case-sensitive match on the offer type of each line; an empty Details list
            // returns false.
            return mDetails.Exists(d => d.SpecialOfferType == "Special");
        }

        /// <summary>
        /// 是否含体验商品
        /// </summary>
        public bool ContainsExperienceGoods()
        {
            // Same scan as ContainsSpecialGoods, here looking for the Experience type.
            return mDetails.Exists(d => d.SpecialOfferType == "Experience");
        }

        /// <summary>
        /// 明细转为礼品卡校验用的商品金额
        /// </summary>
        public List<ProductOrPCIDDTO> ConvertToProductOrPCIDDTO()
        {
            List<ProductOrPCIDDTO> list = new List<ProductOrPCIDDTO>();
            foreach (OrderDetailInfo detail in mDetails)
            {
                // ProductId falls back to ProductCode only when it is null, not when it is empty;
                // Sum is the discounted unit price times the quantity, for example 85 × 2 = 170.
                list.Add(new ProductOrPCIDDTO { ProductId = detail.ProductId ?? detail.ProductCode, PCIDs = detail.SaleCategories, Sum = detail.FinalSellPrice * detail.OrderAmount });
            }
            return list;
        }
    }
}
