/*
 * Holds the header of a subcontract out form: the supplier and house it concerns, an integer
 * status, a remark, a reject reason, and who created it and last operated on it, with both times.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 分包出货单
    /// </summary>
    public class SubcontractOutFormDTO
    {
        public string Id { get; set; }

        public string SupplierId { get; set; }

        public string HouseCode { get; set; }

        public int Status { get; set; }

        public string Remark { get; set; }

        public string RejectReason { get; set; }

        public string CreateBy { get; set; }

        public DateTime CreateTime { get; set; }

        public string OperateBy { get; set; }

        public DateTime OperateTime { get; set; }
    }
}
