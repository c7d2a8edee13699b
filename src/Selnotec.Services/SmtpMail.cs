/*
 * Sends plain-text mail through System.Net.Mail. SendSystemMail takes server and sender from
 * configuration and sends without credentials, while SendMail takes all from the caller; both
 * reach Send, which builds the message, and Client, which picks the route. If MailPickupDirectory
 * is set, each message is written to that folder and server, port and credentials are ignored.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Selnotec.Services
{
    /// <summary>
    /// 经 System.Net.Mail 发送邮件: 配置了 MailPickupDirectory 时投递到该目录, 否则发往 MailSmtpServer
    /// </summary>
    public class SmtpMail : IMail
    {
        private static Selnotec.ERP.DAL.Config mConfigData = new Selnotec.ERP.DAL.Config();

        public void SendSystemMail(string subject, string body, string mailTo)
        {
            Send(mConfigData.View("MailSmtpServer"), null, null, mailTo, mConfigData.View("SystemMailFrom"), subject, body);
        }

        public void SendMail(string server, string account, string password, string mailTo, string mailFrom, string subject, string body)
        {
            Send(server, account, password, mailTo, mailFrom, subject, body);
        }

        private static void Send(string server, string account, string password, string mailTo, string mailFrom, string subject, string body)
        {
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(mailFrom);
                // Recipients may be split by commas or semicolons; empty pieces are dropped and
                // each is trimmed, so "a, ;b" gives two. A null mailTo throws here.
                foreach (string to in mailTo.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(to.Trim());
                }
                message.Subject = subject;
                message.SubjectEncoding = Encoding.UTF8;
                message.Body = body;
                message.BodyEncoding = Encoding.UTF8;
                using (SmtpClient client = Client(server, account, password))
                {
                    client.Send(message);
                }
            }
        }

        private static SmtpClient Client(string server, string account, string password)
        {
            SmtpClient client = new SmtpClient();
            string pickup = mConfigData.View("MailPickupDirectory");
            if (!string.IsNullOrEmpty(pickup))
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = pickup;
                return client;
            }
            client.Host = server;
            int port;
            // The port is set only when MailSmtpPort parses as an integer; otherwise SmtpClient
            // keeps its default.
            if (int.TryParse(mConfigData.View("MailSmtpPort"), out port))
            {
                client.Port = port;
            }
            // SendSystemMail passes a null account, so it never sets credentials.
            if (!string.IsNullOrEmpty(account))
            {
                client.Credentials = new NetworkCredential(account, password);
            }
            return client;
        }
    }
}
