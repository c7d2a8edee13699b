using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委外入库计划查询条件: Status 为 -1 时不限, 时间为 MinValue 时不限
    /// </summary>
    public class SubcontractInStorePlanQueryCriteria
    {
        public string SupplierId { get; set; }

        public string HouseCode { get; set; }

        public int Status { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
