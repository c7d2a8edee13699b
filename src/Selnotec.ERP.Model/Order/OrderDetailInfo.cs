namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单明细
    /// </summary>
    public class OrderDetailInfo
    {
        public int LineId { get; set; }

        public string ProductCode { get; set; }

        public int OrderAmount { get; set; }
    }
}
