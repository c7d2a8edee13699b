/*
 * Adds, lists and deletes attachment rows of received mails in MailReceiveAttach, keyed by FileID
 * and grouped by MailID. Only table rows are handled here, not files on disk.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 收到邮件的附件
    /// </summary>
    public class MailReceiveAttachDAL
    {
        /// <summary>
        /// FileID 为 0 时取新编号, 返回附件编号
        /// </summary>
        public string AddMailReceiveAttachmentInsert(int FileID, int MailID, string FileSavedName, string FileName, string FileDirectory, string FileExt, string UserCode)
        {
            // FileID 0 takes the next sequence value, and the stored FileID is returned as a
            // string.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into MailReceiveAttach(FileID, MailID, FileSavedName, FileName, FileDirectory, FileExt, UserCode) " +
                "values(coalesce(nullif(@FileID, 0), nextval('mailreceiveattach_fileid_seq')), @MailID, @FileSavedName, @FileName, @FileDirectory, @FileExt, @UserCode) returning FileID",
                SqlHelper.Param("@FileID", FileID), SqlHelper.Param("@MailID", MailID), SqlHelper.Param("@FileSavedName", FileSavedName), SqlHelper.Param("@FileName", FileName),
                SqlHelper.Param("@FileDirectory", FileDirectory), SqlHelper.Param("@FileExt", FileExt), SqlHelper.Param("@UserCode", UserCode)));
        }

        public DataTable GetMailAttachmentList(string MailID)
        {
            // MailID arrives as text and is cast by the database. Rows come back in FileID order.
            return SqlHelper.ExecuteDataTable("select FileID, MailID, FileSavedName, FileName, FileDirectory, FileExt, UserCode, CreateTime from MailReceiveAttach where MailID = cast(@MailID as integer) order by FileID",
                SqlHelper.Param("@MailID", MailID));
        }

        public void DeleteMailAttachmentList(int FileID)
        {
            // Only this attachment row is removed; the mail row is left as it is.
            SqlHelper.ExecuteNonQuery("delete from MailReceiveAttach where FileID = @FileID", SqlHelper.Param("@FileID", FileID));
        }
    }
}
