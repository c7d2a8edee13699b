/*
 * Customer tiers in ascending int order; Normal is the default 0.
 */
namespace Selnotec.Services.Customers.DTO
{
    /// <summary>
    /// 客户等级
    /// </summary>
    public enum Level
    {
        Normal = 0,
        Silver = 1,
        Gold = 2,
        Diamond = 3
    }
}
