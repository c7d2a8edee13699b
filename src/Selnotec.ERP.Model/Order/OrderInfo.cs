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
    }
}
