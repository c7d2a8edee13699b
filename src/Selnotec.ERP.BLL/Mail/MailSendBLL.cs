/*
 * Exposes mail-sending and order-task operations by forwarding every call, with its arguments
 * unchanged, to one static MailSendDAL instance that all MailSendBLL objects share. No method here
 * checks or reshapes input or output, so nulls, empty strings and paging behave however the data
 * layer handles them. Callers may create any number of instances, and they all reach the same
 * data-layer object.
 */
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.DAL.Mail;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.CS;

namespace Selnotec.ERP.BLL.Mail
{
    public class MailSendBLL
    {
        /// <summary>
        /// Static, so it is created once per type and shared by every instance; nothing else is
        /// kept here besides this reference.
        /// </summary>
        private static MailSendDAL mailSendDAL = new MailSendDAL();

        #region 邮件发送

        public void AddMailSend(int MailID, string MailFrom, string MailFromName,
            string MailTo, string Subject, string BodyText, string CustomerType,
            int TemplateID, int TaskID, string CreatePerson, string bcc, string bccBodyText)
        {
            mailSendDAL.AddMailSend(MailID, MailFrom, MailFromName, MailTo, Subject,
                BodyText, CustomerType, TemplateID, TaskID, CreatePerson, bcc, bccBodyText);
        }

        /// <summary>
        /// Returns the data layer's integer result for the new task. The product suggestion list is
        /// handed over as it is, including when it is empty.
        /// </summary>
        public int AddOrderTask(int TaskId, string CategoryID, string Title, long FormCode,
            string Problem, int Level, string ToDept, string InputMan, string UpwardType,
            string UserName, string UserTrueName, string Address, string Phone,
            string CurrentExecutor, string OffTime, string Advice, string SalesType,
            string Sex, string Email, int orderType, List<CsWorkProductSuggest> productSuggests)
        {
            return mailSendDAL.AddOrderTask(TaskId, CategoryID, Title, FormCode,
            Problem, Level, ToDept, InputMan, UpwardType,
            UserName, UserTrueName, Address, Phone, CurrentExecutor,
            OffTime, Advice, SalesType, Sex, Email, orderType, productSuggests);
        }

        /// <summary>
        /// Delete, permanent delete and restore each take the acting user's code and name alongside
        /// the record ID, and forward all three.
        /// </summary>
        public void DeleteMailSend(int MailSendID, string UserCode, string UserName)
        {
            mailSendDAL.DeleteMailSend(MailSendID, UserCode, UserName);
        }

        public void ForeverDeleteMailSend(int MailSendID, string UserCode, string UserName)
        {
            mailSendDAL.ForeverDeleteMailSend(MailSendID, UserCode, UserName);
        }

        public void RestoreMailSendReceive(int MailSendID, string UserCode, string UserName)
        {
            mailSendDAL.RestoreMailSendReceive(MailSendID, UserCode, UserName);
        }

        /// <summary>
        /// Paging comes from the PagingInfo object the caller supplies. This query and the
        /// deleted-list query return the data layer's whole DataSet without choosing a table.
        /// </summary>
        public DataSet GetMailSend(string MailFrom, PagingInfo mPage)
        {
            return mailSendDAL.GetMailSend(MailFrom, mPage);
        }

        public DataSet GetMailSendDeleteList(string MailFrom, PagingInfo mPage)
        {
            return mailSendDAL.GetMailSendDeleteList(MailFrom, mPage);
        }

        public string GetBodyText(int MailSendID)
        {
            return mailSendDAL.GetBodyText(MailSendID);
        }

        public string GetMailID(int MailSendID)
        {
            return mailSendDAL.GetMailID(MailSendID);
        }

        public DataSet SearchOrderForm(string FormCode)
        {
            return mailSendDAL.SearchOrderForm(FormCode);
        }

        /// <summary>
        /// The date bounds travel as strings and are not parsed here. Two separate creator filters
        /// go along with them.
        /// </summary>
        public DataTable MailSendSearch(string MailFrom, string MailTo, string MailStatus, string Subject
            , string BeginDate, string EndDate, string CreatePerson, string CreatePerson1, PagingInfo mPage)
        {
            return mailSendDAL.MailSendSearch(MailFrom, MailTo, MailStatus, Subject, BeginDate, EndDate, CreatePerson, CreatePerson1, mPage);
        }

        public DataTable GetMailStatus()
        {
            return mailSendDAL.GetMailStatus();
        }

        public DataTable GetMailReplyInfo(int MailID)
        {
            return mailSendDAL.GetMailReplyInfo(MailID);
        }

        public int GetTaskID(int MailID)
        {
            return mailSendDAL.GetTaskID(MailID);
        }

        #endregion
    }
}
