namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单批次头: Status 0 活动, 1 待仓库确认, 2 作废, 3 已发货
    /// </summary>
    public class OrderBatchHead
    {
        public string BatchNo { get; set; }

        public string HouseCode { get; set; }

        /// <summary>
        /// 转仓批次
        /// </summary>
        public bool IsRedeploy { get; set; }

        /// <summary>
        /// 放入批次的订单 (0 为只建批次)
        /// </summary>
        public long FormCode { get; set; }

        public int Status { get; set; }

        public string Oper { get; set; }

        public string Remark { get; set; }
    }
}
