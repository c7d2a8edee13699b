/*
 * Links a detail line in one form to a detail line in another, by form id and long detail id on
 * each side, with the amount the link covers.
 */
namespace Selnotec.Services.Logistics.Subcontract.DTO
{
    /// <summary>
    /// 单据明细之间的关联
    /// </summary>
    public class SubcontractDetailRelationDTO
    {
        public long Id { get; set; }

        public string FormId { get; set; }

        public long DetailId { get; set; }

        public string RelationFormId { get; set; }

        public long RelationDetailId { get; set; }

        public int Amount { get; set; }
    }
}
