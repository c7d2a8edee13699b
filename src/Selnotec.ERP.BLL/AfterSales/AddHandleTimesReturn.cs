namespace Selnotec.ERP.BLL.AfterSales
{
    /// <summary>
    /// 增加处理次数的结果
    /// </summary>
    public enum AddHandleTimesReturn
    {
        /// <summary>
        /// 可增加处理次数
        /// </summary>
        CanAddHandleTime = 0,
        /// <summary>
        /// 已增加3次
        /// </summary>
        ThreeTimes = 1,
        /// <summary>
        /// 单子被冻结
        /// </summary>
        IsFreezed = 2,
        /// <summary>
        /// 不需要延长
        /// </summary>
        NotRequiredAdd = 3,
    }
}
