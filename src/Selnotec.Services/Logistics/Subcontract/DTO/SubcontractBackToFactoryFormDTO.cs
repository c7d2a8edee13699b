/*
 * Header of a subcontract return-to-factory form: supplier, warehouse, the related out form id, an
 * int status, a remark, and who created it and last operated on it, with times that default to
 * DateTime.MinValue.
 */
using System;

namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 分包退货单
    /// </summary>
    public class SubcontractBackToFactoryFormDTO
    {
        public string Id { get; set; }

        public string SupplierId { get; set; }

        public string HouseCode { get; set; }

        public string OutFormId { get; set; }

        public int Status { get; set; }

        public string Remark { get; set; }

        public string CreateBy { get; set; }

        public DateTime CreateTime { get; set; }

        public string OperateBy { get; set; }

        public DateTime OperateTime { get; set; }
    }
}
