namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单批次行: Status 0 待处理, 1 已领用, 2 已发货
    /// </summary>
    public class OrderBatchDetail
    {
        public string BatchNo { get; set; }

        public long FormCode { get; set; }

        public int Status { get; set; }

        public string Oper { get; set; }
    }
}
