/*
 * Settable id and name of a promotion, as kept in order snapshots.
 */
namespace Selnotec.Services.Promotions.DTO
{
    /// <summary>
    /// 促销
    /// </summary>
    public class PromotionItem
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
