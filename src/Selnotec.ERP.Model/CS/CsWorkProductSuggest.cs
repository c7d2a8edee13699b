/*
 * Holds one product reported on a work order, giving the product, its suit and size, and a remark;
 * CSWorkInfo keeps a list of these.
 */
namespace Selnotec.ERP.Model.CS
{
    /// <summary>
    /// 工单商品回报
    /// </summary>
    public class CsWorkProductSuggest
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string SuitId { get; set; }
        public string SuitName { get; set; }
        public string Size { get; set; }
        public string Remark { get; set; }
    }
}
