/*
 * Describes one line of a notice: product, its place in a suit through SuitId and SuitRowNo, name,
 * unit, count, sell price, size, and a remark and reason of its own.
 */
namespace Selnotec.Services.Notice.DTO
{
    /// <summary>
    /// 通知单明细
    /// </summary>
    public class NoticeDetailDTO
    {
        public string ProductId { get; set; }

        public string SuitId { get; set; }

        public int SuitRowNo { get; set; }

        public string ProductName { get; set; }

        public string Unit { get; set; }

        public int Amount { get; set; }

        public decimal SellPrice { get; set; }

        public string Size { get; set; }

        public string Remark { get; set; }

        public string ReasonId { get; set; }

        public string Reason { get; set; }
    }
}
