namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// 员工查询时间类型（通知单、换货出库单对应的借款单）
    /// </summary>
    public enum LoanQueryTimeType
    {
        /// <summary>
        /// 提交时间
        /// </summary>
        Submit,

        /// <summary>
        /// 确认时间
        /// </summary>
        Confirm
    }
}
