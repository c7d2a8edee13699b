/*
 * Records an exception raised on an after-sales form, keyed by ReturnsCode, with an integer type,
 * text, operator and a ReceiptExceptionStatus.
 */
using Selnotec.Services.Order.AfterSales.DTO;

namespace Selnotec.Services.Order.AfterSales.CommonDTO
{
    /// <summary>
    /// 售后单异常
    /// </summary>
    public class ReceiptExceptionInfo
    {
        public string ReturnsCode { get; set; }

        public int ExceptionType { get; set; }

        public string Content { get; set; }

        public string Operator { get; set; }

        public ReceiptExceptionStatus Status { get; set; }
    }
}
