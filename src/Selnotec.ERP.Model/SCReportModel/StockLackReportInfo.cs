using System;

namespace Selnotec.ERP.Model.SCReportModel
{
    /// <summary>
    /// 缺货报表: 未发订单的需求超过当日库存的商品
    /// </summary>
    public class StockLackReportInfo
    {
        public DateTime ReportTime { get; set; }

        /// <summary>
        /// 缺货商品数
        /// </summary>
        public int LackProducts { get; set; }

        /// <summary>
        /// 缺货数量
        /// </summary>
        public int LackAmount { get; set; }

        /// <summary>
        /// 涉及的订单数
        /// </summary>
        public int LackOrders { get; set; }
    }
}
