/*
 * One product line in a pre-processed return or exchange: suit code and row, cancel reason id,
 * size and ordered amount.
 */
namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// 预处理的退回或换出商品
    /// </summary>
    public class PretreatmentProductInfoDTO
    {
        public string ProductId { get; set; }

        public string SuitCode { get; set; }

        public int SuitRowNo { get; set; }

        public string CancelReasonID { get; set; }

        public string Size { get; set; }

        public int OrderAmount { get; set; }
    }
}
