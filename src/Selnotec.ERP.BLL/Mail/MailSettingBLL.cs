using Selnotec.ERP.DAL.Mail;
using System.Data;

namespace Selnotec.ERP.BLL.Mail
{
    public class MailSettingBLL
    {
        /// <summary>
        /// Static, so every MailSettingBLL instance and every thread shares one data-layer object.
        /// </summary>
        private static MailSettingDAL mailSettingDAL = new MailSettingDAL();

        /// <summary>
        /// 添加邮箱设置
        /// </summary>
        /// <param name="Pop3Server">POP服务器 </param>
        /// <param name="SmtpServer">SMTP服务器</param>
        /// <param name="UserCode">用户名</param>
        /// <param name="Password">口令</param>
        /// <param name="MailFrom">邮件地址</param>
        /// <param name="MailFromName">邮件地址签名</param>
        /// <param name="MailCount">收取邮件数</param>
        public  void AddMailSetting(string Pop3Server, string SmtpServer,
            string UserCode, string Password, string MailFrom, string MailFromName, string MailCount)
        {
            // The arguments are not checked here, and MailCount stays a string. The values reach
            // the data layer exactly as given.
            mailSettingDAL.AddMailSetting(Pop3Server, SmtpServer,
            UserCode, Password, MailFrom, MailFromName, MailCount);
        }

        /// <summary>
        /// 得到该用户下的所有邮箱设置
        /// </summary>
        /// <returns></returns>
        public DataTable GetMailSetting()
        {
            return mailSettingDAL.GetMailSetting();
        }
    }
}
