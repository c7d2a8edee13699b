/*
 * Gives read-only access to a promotion's id and name.
 */
namespace Selnotec.Services.Promotions.DTO
{
    /// <summary>
    /// 促销
    /// </summary>
    public interface IPromotionDTO
    {
        string Id { get; }

        string Name { get; }
    }
}
