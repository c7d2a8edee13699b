/*
 * Describes a batch of gift cards to issue: a batch code, face value, card type and count, a
 * validity window, minimum purchase, target user type, department, applicant, remarks, and a flag
 * marking whether the batch is imported.
 */
using System;

namespace Selnotec.ERP.Model.Mail
{
    /// <summary>
    /// 礼品卡批次
    /// </summary>
    public class GiftCardBatch
    {
        public int BatchID { get; set; }
        public string CardBatchID { get; set; }
        public decimal CardSum { get; set; }
        public string CardType { get; set; }
        public int CardNumber { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public decimal NeedSum { get; set; }
        public string UserType { get; set; }
        public string DeptNO { get; set; }
        public string Applicant { get; set; }
        public string Remarks { get; set; }
        public string Memo { get; set; }
        public bool IsImport { get; set; }
    }
}
