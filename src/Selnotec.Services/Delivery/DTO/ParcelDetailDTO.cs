/*
 * One product line of a parcel. Amount, DisposedAmount and IsDisposed are stored separately, so
 * nothing here keeps the flag in step with the counts.
 */
namespace Selnotec.Services.Delivery.DTO
{
    /// <summary>
    /// 包裹单明细
    /// </summary>
    public class ParcelDetailDTO
    {
        public string ParcelNo { get; set; }

        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string Size { get; set; }

        public string Unit { get; set; }

        public int Amount { get; set; }

        public int DisposedAmount { get; set; }

        public bool IsDisposed { get; set; }

        public decimal UnitPrice { get; set; }
    }
}
