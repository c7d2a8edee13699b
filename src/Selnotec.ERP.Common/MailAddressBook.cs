/*
 * Reads mail account settings from configuration by name prefix, and BugMail is the only account
 * exposed. Every access to BugMail runs five lookups afresh, so nothing is cached.
 */
namespace Selnotec.ERP.Common
{
    /// <summary>
    /// 系统邮箱: 服务器、账号与收发地址取自配置 (如 BugMailServer、BugMailAccount、BugMailPassword、BugMailTo、BugMailFrom)
    /// </summary>
    public static class MailAddressBook
    {
        private static readonly Selnotec.ERP.DAL.Config mConfigData = new Selnotec.ERP.DAL.Config();

        /// <summary>
        /// 程序异常通知邮箱
        /// </summary>
        public static MailAccount BugMail
        {
            get { return Read("BugMail"); }
        }

        /// <summary>
        /// Runs one lookup per suffix and checks none of the values, so a missing setting reaches
        /// the caller as whatever View returns.
        /// </summary>
        private static MailAccount Read(string name)
        {
            MailAccount account = new MailAccount();
            account.Server = mConfigData.View(name + "Server");
            account.Account = mConfigData.View(name + "Account");
            account.Password = mConfigData.View(name + "Password");
            account.MailTo = mConfigData.View(name + "To");
            account.MailFrom = mConfigData.View(name + "From");
            return account;
        }

        public class MailAccount
        {
            public string Server { get; set; }

            public string Account { get; set; }

            public string Password { get; set; }

            public string MailTo { get; set; }

            public string MailFrom { get; set; }
        }
    }
}
