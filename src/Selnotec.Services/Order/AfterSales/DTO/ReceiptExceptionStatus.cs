namespace Selnotec.Services.Order.AfterSales.DTO
{
    /// <summary>
    /// 售后单异常的状态
    /// </summary>
    public enum ReceiptExceptionStatus
    {
        /// <summary>
        /// 已取消
        /// </summary>
        Cancelled = -1,
        /// <summary>
        /// 待处理
        /// </summary>
        Open = 0,
        /// <summary>
        /// 已处理 (如不同意商家介入)
        /// </summary>
        Handled = 1
    }
}
