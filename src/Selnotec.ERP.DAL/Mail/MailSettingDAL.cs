/*
 * Stores and lists the mailbox settings used for mail: POP3 and SMTP servers, login, password,
 * sender address and name, and a mail count.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 邮箱设置
    /// </summary>
    public class MailSettingDAL
    {
        public void AddMailSetting(string Pop3Server, string SmtpServer, string UserCode, string Password, string MailFrom, string MailFromName, string MailCount)
        {
            // MailCount arrives as text and is cast to integer in SQL, so a non-numeric string
            // makes the insert fail.
            SqlHelper.ExecuteNonQuery("insert into MailSetting(Pop3Server, SmtpServer, UserCode, Password, MailFrom, MailFromName, MailCount) " +
                "values(@Pop3Server, @SmtpServer, @UserCode, @Password, @MailFrom, @MailFromName, cast(@MailCount as integer))",
                SqlHelper.Param("@Pop3Server", Pop3Server), SqlHelper.Param("@SmtpServer", SmtpServer), SqlHelper.Param("@UserCode", UserCode), SqlHelper.Param("@Password", Password),
                SqlHelper.Param("@MailFrom", MailFrom), SqlHelper.Param("@MailFromName", MailFromName), SqlHelper.Param("@MailCount", MailCount));
        }

        public DataTable GetMailSetting()
        {
            // Returns every setting ordered by SettingID, with the password column included.
            return SqlHelper.ExecuteDataTable("select SettingID, Pop3Server, SmtpServer, UserCode, Password, MailFrom, MailFromName, MailCount from MailSetting order by SettingID");
        }
    }
}
