namespace Selnotec.Services
{
    /// <summary>
    /// 邮件服务
    /// </summary>
    public interface IMail
    {
        /// <summary>
        /// 以系统邮箱发送邮件
        /// </summary>
        void SendSystemMail(string subject, string body, string mailTo);

        /// <summary>
        /// 经指定的服务器和账号发送邮件
        /// </summary>
        void SendMail(string server, string account, string password, string mailTo, string mailFrom, string subject, string body);
    }
}
