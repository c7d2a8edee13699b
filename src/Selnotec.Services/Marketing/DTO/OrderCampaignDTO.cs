/*
 * Links one order, by its numeric id, to a campaign it joined, with an amount and the creator.
 */
namespace Selnotec.Services.Marketing.DTO
{
    /// <summary>
    /// 订单参加的活动
    /// </summary>
    public class OrderCampaignDTO
    {
        public long OrderId { get; set; }
        public string CampaignId { get; set; }
        public decimal Amount { get; set; }
        public string CreateBy { get; set; }
    }
}
