/*
 * Carries one gift card payment into GiftCard.Use. Amount is the sum deducted, and the user, order
 * code, operator, IP and remark go to the data layer with it.
 */
namespace Selnotec.Card
{
    /// <summary>
    /// 礼品卡使用日志
    /// </summary>
    public class GiftCardLogInfo
    {
        public GiftCardLogInfo(int userId, long formCode, decimal amount, string operater, string ip, string remark)
        {
            UserID = userId;
            FormCode = formCode;
            Amount = amount;
            Operater = operater;
            IP = ip;
            Remark = remark;
        }

        public int UserID { get; set; }

        public long FormCode { get; set; }

        public decimal Amount { get; set; }

        public string Operater { get; set; }

        public string IP { get; set; }

        public string Remark { get; set; }
    }
}
