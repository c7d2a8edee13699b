/*
 * Lists how far a campaign order's goods may be changed, valued zero to two.
 */
namespace Selnotec.Services.Marketing
{
    /// <summary>
    /// 活动订单的商品编辑方式
    /// </summary>
    public enum CampaignProductEditStyle
    {
        Editable = 0,
        Fixed = 1,
        QuantityOnly = 2
    }
}
