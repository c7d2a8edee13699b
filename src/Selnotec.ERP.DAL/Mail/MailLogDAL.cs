/*
 * Reads the action log of one mail, oldest first by LogID; MailReceiveDAL's state changes write
 * these entries.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 邮件日志
    /// </summary>
    public class MailLogDAL
    {
        public DataSet GetMailLog(int MailID)
        {
            return SqlHelper.ExecuteDataSet("select LogID, MailID, MailSendID, Action, UserCode, UserName, LogTime from MailLog where MailID = @MailID order by LogID",
                SqlHelper.Param("@MailID", MailID));
        }
    }
}
