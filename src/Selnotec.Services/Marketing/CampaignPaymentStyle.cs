/*
 * Lists how a campaign order is paid, with fixed values zero to two.
 */
namespace Selnotec.Services.Marketing
{
    /// <summary>
    /// 活动订单的付款方式
    /// </summary>
    public enum CampaignPaymentStyle
    {
        Normal = 0,
        Free = 1,
        Points = 2
    }
}
