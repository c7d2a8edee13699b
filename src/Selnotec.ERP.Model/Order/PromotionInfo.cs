/*
 * Holds only a promotion's id and name, both unchecked strings.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 促销活动
    /// </summary>
    public class PromotionInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
