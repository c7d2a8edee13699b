/*
 * Carries one line of a subcontract out form: a product, its count and a per-unit loss price, tied
 * to its form through OutFormId.
 */
namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 分包出货单明细
    /// </summary>
    public class SubcontractOutDetailDTO
    {
        public long Id { get; set; }

        public string OutFormId { get; set; }

        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public int Amount { get; set; }

        public decimal SingleLossPrice { get; set; }

        public string CreateBy { get; set; }
    }
}
