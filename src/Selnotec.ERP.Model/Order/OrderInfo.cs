using System.Collections.Generic;

namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrderInfo
    {
        private List<OrderDetailInfo> mDetails = new List<OrderDetailInfo>();

        public List<OrderDetailInfo> Details
        {
            get { return mDetails; }
            set { mDetails = value; }
        }
    }
}
