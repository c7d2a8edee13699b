/*
 * Holds the page size and number together with the total record and page counts.
 */
namespace Selnotec.ERP.Common.Data
{
    /// <summary>
    /// 分页信息
    /// </summary>
    public class PagingInfo
    {
        public int PageSize { get; set; }

        public int PageNo { get; set; }

        public int Records { get; set; }

        public int Pages { get; set; }
    }
}
