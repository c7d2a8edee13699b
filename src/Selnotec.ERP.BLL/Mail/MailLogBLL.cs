/*
 * Returns a mail's detailed log through one static MailLogDAL shared by all instances.
 */
using System.Data;
using Selnotec.ERP.DAL.Mail;

namespace Selnotec.ERP.BLL.Mail
{
    public class MailLogBLL
    {
        private static MailLogDAL mailLogDAL = new MailLogDAL();

        public MailLogBLL()
        {
        }
        //详细邮件日志
        public DataSet GetMailLog(int MailID)
        {
            return mailLogDAL.GetMailLog(MailID);
        }
    }
}
