namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单中的套装
    /// </summary>
    public class OrderSuitInfo
    {
        /// <summary>
        /// 套装编号
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 套装序号
        /// </summary>
        public int SuitSerial { get; set; }
    }
}
