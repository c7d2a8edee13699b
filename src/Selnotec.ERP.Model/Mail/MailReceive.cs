/*
 * Holds one received email: addresses, subject, send date, body text, a status code, creator,
 * message ID, the person it is allocated to, and a delete flag.
 */
using System;

namespace Selnotec.ERP.Model.Mail
{
    /// <summary>
    /// 收到的邮件
    /// </summary>
    public class MailReceive
    {
        public int MailID { get; set; }
        public string MailTo { get; set; }
        public string MailFrom { get; set; }
        public string Subject { get; set; }
        public DateTime SendDate { get; set; }
        public string BodyText { get; set; }
        public int MailStatus { get; set; }
        public string CreatePerson { get; set; }
        public string MessageID { get; set; }
        public string AllocatePerson { get; set; }
        public bool IsDelete { get; set; }
    }
}
