/*
 * Records one business log entry for a purchase form: its code, the operation type, the employee's
 * name and a free remark.
 */
namespace Selnotec.Services.Manufacture.Purchase
{
    /// <summary>
    /// 进货单业务日志
    /// </summary>
    public class PurchaseLog
    {
        public string PurchaseCode { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        public string OperationType { get; set; }

        public string EmployeeName { get; set; }

        public string Remark { get; set; }
    }
}
