/*
 * Carries what cancelling a purchase as a whole batch needs: the purchase id, who did it and why.
 */
namespace Selnotec.Services.Manufacture.Purchase.DTO
{
    /// <summary>
    /// 取消进货大货 (整批返厂) 的信息
    /// </summary>
    public class PurchaseBatchDTO
    {
        public string PurchaseId { get; set; }

        public string Operator { get; set; }

        public string Reason { get; set; }
    }
}
