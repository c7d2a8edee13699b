/*
 * Collects the filters for a notice search: notice and order id, status, house, one or more
 * express companies and a time window.
 */
using System;

namespace Selnotec.Services.Notice.DTO
{
    /// <summary>
    /// 通知单查询条件
    /// </summary>
    public class NoticeQueryArgumentsDTO
    {
        public string NoticeId { get; set; }

        public long OrderId { get; set; }

        public int StatusId { get; set; }

        public string HouseId { get; set; }

        /// <summary>
        /// 快递公司ID, 多个以逗号分隔
        /// </summary>
        public string ExpressCompanyId { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
