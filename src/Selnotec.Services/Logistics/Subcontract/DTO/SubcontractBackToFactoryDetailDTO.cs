/*
 * One product line of a return-to-factory form, tied to its form by BackToFactoryFormId, with a
 * long id and an amount.
 */
namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 分包退货单明细
    /// </summary>
    public class SubcontractBackToFactoryDetailDTO
    {
        public long Id { get; set; }

        public string BackToFactoryFormId { get; set; }

        public string ProductId { get; set; }

        public string ProductCode { get; set; }

        public int Amount { get; set; }
    }
}
