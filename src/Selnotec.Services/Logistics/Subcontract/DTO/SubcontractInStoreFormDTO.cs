/*
 * Header of an outsourced inbound form, linking a plan and an out form to a warehouse, with its
 * creator and creation time.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委外入库单
    /// </summary>
    public class SubcontractInStoreFormDTO
    {
        public string Id { get; set; }

        public string InStorePlanId { get; set; }

        public string OutFormId { get; set; }

        public string HouseCode { get; set; }

        public string CreateBy { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
