namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// 单据状态
    /// </summary>
    public enum EnumStatus
    {
        /// <summary>
        /// 作废
        /// </summary>
        Cancel = -1,
        /// <summary>
        /// 录入
        /// </summary>
        Input = 0,
        /// <summary>
        /// 完成
        /// </summary>
        Done = 1
    }
}
