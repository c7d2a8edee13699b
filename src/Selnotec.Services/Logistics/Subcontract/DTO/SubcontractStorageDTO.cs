/*
 * Holds the quantity of one product kept at a supplier's site, keyed by supplier, house code and
 * product.
 */
namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 供应商处的库存
    /// </summary>
    public class SubcontractStorageDTO
    {
        public string SupplierId { get; set; }

        public string HouseCode { get; set; }

        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public int Amount { get; set; }
    }
}
