/*
 * One received line of an outsourced inbound form. It points back to its plan, the out form and
 * the out product, and holds the product id and code, amount and creator.
 */
namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 委外入库单明细
    /// </summary>
    public class SubcontractInStoreDetailDTO
    {
        public long Id { get; set; }

        public string InStoreFormId { get; set; }

        public string InStorePlanId { get; set; }

        public string OutFormId { get; set; }

        public string OutProductId { get; set; }

        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public int Amount { get; set; }

        public string CreateBy { get; set; }
    }
}
