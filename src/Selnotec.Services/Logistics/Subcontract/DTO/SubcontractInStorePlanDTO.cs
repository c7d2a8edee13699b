/*
 * A planned outsourced receipt from a supplier into a warehouse against an out form, with an int
 * status, plan date, remark, and the creator and last operator with their times. Status is not
 * tied to any enum here.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委外入库计划
    /// </summary>
    public class SubcontractInStorePlanDTO
    {
        public string Id { get; set; }

        public string SupplierId { get; set; }

        public string HouseCode { get; set; }

        public string OutFormId { get; set; }

        public int Status { get; set; }

        public DateTime PlanDate { get; set; }

        public string Remark { get; set; }

        public string CreateBy { get; set; }

        public DateTime CreateTime { get; set; }

        public string OperateBy { get; set; }

        public DateTime OperateTime { get; set; }
    }
}
