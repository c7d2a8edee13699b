/*
 * A supplier's bill against a contract, with amount, remarks, recorder, record time, an int status
 * and a PayInfoId.
 */
using System;

namespace Selnotec.ERP.Model.Supplier
{
    /// <summary>
    /// 供应商账单
    /// </summary>
    public class SupplierBillInfo
    {
        public int Id { get; set; }

        public int SupplierId { get; set; }

        public string ContractCode { get; set; }

        public decimal BillSum { get; set; }

        public string Remarks { get; set; }

        public string Recorder { get; set; }

        public DateTime RecordTime { get; set; }

        public int Status { get; set; }

        public int PayInfoId { get; set; }
    }
}
