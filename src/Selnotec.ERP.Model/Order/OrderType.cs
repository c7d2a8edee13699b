namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单类型
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// 普通订单
        /// </summary>
        OrdinaryOrder = 0,

        /// <summary>
        /// 换货订单
        /// </summary>
        SwapOrder = 1
    }
}
