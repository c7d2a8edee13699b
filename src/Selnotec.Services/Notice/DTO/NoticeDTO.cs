/*
 * Carries one notice: the order and user it belongs to, when it was made and put into storage, the
 * delivery address and contacts, a reason, status as both text and id, warehouse, express company
 * and maker, plus its detail lines.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.Services.Notice.DTO
{
    /// <summary>
    /// 通知单
    /// </summary>
    public class NoticeDTO
    {
        public string NoticeId { get; set; }

        public long OrderId { get; set; }

        public int UserId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 入库时间
        /// </summary>
        public DateTime InStorageTime { get; set; }

        public string CountryId { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string Area { get; set; }

        public string Addressee { get; set; }

        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Kept as free text, not a DateTime.
        /// </summary>
        public string ReceiveTime { get; set; }

        public string ReasonId { get; set; }

        public string Reason { get; set; }

        public string Remark { get; set; }

        public bool CallBefore { get; set; }

        public string Status { get; set; }

        public int StatusId { get; set; }

        public string HouseId { get; set; }

        public int ExpressCompanyId { get; set; }

        public string ExpressCompanyName { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string Maker { get; set; }

        /// <summary>
        /// An auto-property, so it stays null until a list is assigned.
        /// </summary>
        public IList<NoticeDetailDTO> DetailList { get; set; }
    }
}
