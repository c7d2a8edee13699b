/*
 * Holds the rule set of one campaign, linked by CampaignId: flags for which after-sale and payment
 * actions its orders allow, which order steps must be shown, whether it is enabled or shown on the
 * web, and the point settings.
 */
using System;

namespace Selnotec.Services.Marketing.DTO
{
    /// <summary>
    /// 活动规则
    /// </summary>
    public class CampaignRoleDTO
    {
        public string Id { get; set; }
        public string CampaignId { get; set; }
        public bool CanExchange { get; set; }
        public bool CanInvoice { get; set; }
        public bool CanUseGiftCard { get; set; }
        public bool CanReject { get; set; }
        public bool CanReturn { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public bool Enable { get; set; }
        public string FinancePaymentTypeId { get; set; }
        public bool IsNeedAddresseeStep { get; set; }
        public bool IsNeedOrderDetailsStep { get; set; }
        public bool IsNeedPaymentStep { get; set; }
        public bool IsNeedReceiveTimeStep { get; set; }
        public bool IsNeedTransferStep { get; set; }
        public bool IsShowInWeb { get; set; }
        public bool IsTransferPriceFree { get; set; }
        public bool IsUnChangeblePayment { get; set; }
        /// <summary>
        /// Typed as string although the CampaignPaymentStyle enum exists; nothing in this class
        /// ties the text to that enum.
        /// </summary>
        public string PaymentStyle { get; set; }
        public string PaymentTypeId { get; set; }
        public decimal PointProportion { get; set; }
        /// <summary>
        /// Likewise a string, not CampaignProductEditStyle.
        /// </summary>
        public string ProductEditStyle { get; set; }
        public int PointsJoinNeeded { get; set; }
    }
}
