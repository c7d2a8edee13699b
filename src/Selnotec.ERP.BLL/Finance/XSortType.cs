namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// 请款单条目号排序方式
    /// </summary>
    public enum XSortType : int
    {
        /// <summary>
        /// 升序
        /// </summary>
        ASC = 0,

        /// <summary>
        /// 降序
        /// </summary>
        DESC = 1
    }
}
