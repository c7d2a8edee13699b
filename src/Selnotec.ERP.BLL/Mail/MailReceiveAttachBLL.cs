/*
 * Passes three mail-attachment operations straight to one data-access object with no checks:
 * insert a record, list by mail id, and delete by file id. The object is static, so every instance
 * shares it. The insert returns whatever string the data layer produces.
 */
using System.Data;
using Selnotec.ERP.Model;
using Selnotec.ERP.Common;
using Selnotec.ERP.DAL.Mail;
namespace Selnotec.ERP.BLL.Mail
{
    public class MailReceiveAttachBLL
    {
        static MailReceiveAttachDAL mailReceiveAttachDAL = new MailReceiveAttachDAL();
        public string AddMailReceiveAttachmentInsert(int FileID, int MailID, string FileSavedName, string FileName, string FileDirectory, string FileExt, string UserCode)
        {
            return mailReceiveAttachDAL.AddMailReceiveAttachmentInsert(FileID, MailID, FileSavedName, FileName, FileDirectory, FileExt, UserCode);
        }
        public DataTable GetMailAttachmentList(string MailID)
        {
            return mailReceiveAttachDAL.GetMailAttachmentList(MailID);
        }
        public void DeleteMailAttachmentList(int FileID)
        {
            mailReceiveAttachDAL.DeleteMailAttachmentList(FileID);
        }
    }
}
