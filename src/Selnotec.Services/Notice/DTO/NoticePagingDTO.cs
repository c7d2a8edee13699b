/*
 * Returns one page of notices with the paging figures: page number and size, total records and
 * page count.
 */
using System.Collections.Generic;

namespace Selnotec.Services.Notice.DTO
{
    /// <summary>
    /// 通知单分页结果
    /// </summary>
    public class NoticePagingDTO
    {
        public int PageNo { get; set; }

        public int PageSize { get; set; }

        public int Records { get; set; }

        public int Pages { get; set; }

        public IList<NoticeDTO> NoticeList { get; set; }
    }
}
