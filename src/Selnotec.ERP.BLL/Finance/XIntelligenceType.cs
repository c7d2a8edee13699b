namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// 生成情报时拆分方式的类型
    /// </summary>
    public enum XIntelligenceType : int
    {
        /// <summary>
        /// 智能拆分
        /// </summary>
        AutoSplit = 0
    }
}
