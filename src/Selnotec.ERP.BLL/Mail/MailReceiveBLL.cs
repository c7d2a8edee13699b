/*
 * Logic layer for received mail. Every method forwards its arguments, in the same order, to the
 * MailReceiveDAL method of the same name and returns that method's result unchanged, with no
 * checks or conversion here. The methods cover adding and reading mail, paged lists, and status
 * changes (delete, permanent delete, restore, allocate, withdraw) that also carry the acting
 * user's code and name. They also cover lookups of statuses, departments and employees, and
 * statistics over a time range.
 */
using System;
using Selnotec.ERP.Model.Mail;
using Selnotec.ERP.DAL.Mail;
using System.Data;
using Selnotec.ERP.Common.Data;
namespace Selnotec.ERP.BLL.Mail
{
    /// <summary>
    /// 在线帮助模块逻辑类
    /// </summary>
    public class MailReceiveBLL
    {
        /// <summary>
        /// Created once for the type and shared by every MailReceiveBLL object, so instances keep
        /// no state of their own.
        /// </summary>
        private static MailReceiveDAL mailReceiveDA = new MailReceiveDAL();
        /// <summary>
        /// 增加新邮件
        /// </summary>
        /// <returns>影响条目数</returns>
        public int AddMailReceive(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson, string MessageID)
        {
            // All nine values, including MessageID and the SendDate string, go to the DAL as
            // given, and the DAL's count of affected rows is returned.
            return mailReceiveDA.AddMailReceive(MailID, MailTo, MaiFrom, Subject, SendDate, BodyText,MailStatus,CreatePerson,MessageID);
        }

        /// <summary>
        /// Takes the same parameters as AddMailReceive but calls the DAL's AddMailReceive1 instead.
        /// </summary>
        public int AddMailReceive1(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson, string MessageID)
        {
            return mailReceiveDA.AddMailReceive1(MailID, MailTo, MaiFrom, Subject, SendDate, BodyText, MailStatus, CreatePerson, MessageID);
        }

        /// <summary>
        /// 查看邮件
        /// </summary>
        /// <param name="MailID"></param>
        /// <returns></returns>
        public MailReceive GetMailReceiveModel(Int32 MailID)
        {
            return mailReceiveDA.GetMailReceiveModel(MailID);
        }

        /// <summary>
        ///  MessageID查询
        /// </summary>
        /// <returns></returns>
        public DataTable GetMessageID()
        {
            return mailReceiveDA.GetMessageID();
        }
        /// <summary>
        /// 邮件查询
        /// </summary>
        /// <param name="MailTo"></param>
        /// <param name="mPage"></param>
        /// <returns></returns>
        public DataSet GetMailReceive(string MailTo, PagingInfo mPage)
        {
            // The PagingInfo object is handed to the DAL as is, so any page values the DAL reads
            // or sets on it are shared with the caller. GetMailDeleteList and GetMailAllocateList
            // do the same.
            return mailReceiveDA.GetMailReceive(MailTo, mPage);
        }
         
        /// <summary>
        /// 已作废邮件查询
        /// </summary>
        /// <param name="MailTo"></param>
        /// <param name="mPage"></param>
        /// <returns></returns>
        public DataSet GetMailDeleteList(string MailTo, PagingInfo mPage)
        {
            return mailReceiveDA.GetMailDeleteList(MailTo, mPage);
        }
        
        /// <summary>
        /// 已分配邮件查询
        /// </summary>
        /// <param name="AllocatePerson"></param>
        /// <param name="mPage"></param>
        /// <returns></returns>
        public DataSet GetMailAllocateList(string AllocatePerson, PagingInfo mPage)
        {
            return mailReceiveDA.GetMailAllocateList(AllocatePerson, mPage);
        }

        /// <summary>
        /// 使用邮件内容
        /// </summary>
        /// <returns></returns>
        public string GetBodyText(int MailID)
        {
            return mailReceiveDA.GetBodyText(MailID);
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        public void DeleteMailReceive(int MailID, string UserCode, string UserName)
        {
            // Each status-changing call forwards the acting user's code and name together with
            // MailID. RestoreMailReceive, ForeverDeleteMailReceive, AllocateMailReceive and
            // BackMailReceive follow the same pattern.
            mailReceiveDA.DeleteMailReceive(MailID, UserCode, UserName);
        }

        /// <summary>
        /// 彻底删除邮件（物理删除）
        /// </summary>
        /// <param name="MailID"></param>
        /// <returns></returns>
        public void ForeverDeleteMailReceive(int MailID, string UserCode, string UserName)
        {

            mailReceiveDA.ForeverDeleteMailReceive(MailID, UserCode, UserName);


        }

        /// <summary>
        /// 恢复邮件
        /// </summary>
        /// <returns></returns>
        public void RestoreMailReceive(int MailID, string UserCode, string UserName)
        {

            mailReceiveDA.RestoreMailReceive(MailID, UserCode, UserName);

        }

        /// <summary>
        /// 分配邮件给某客服人员
        /// </summary>
        public void AllocateMailReceive(int MailID, string UserCode, string UserName, string AllocatePerson, string AllocatePersonName)
        {

            // Sends both the acting user and the person receiving the allocation, each as a code
            // and a name, in this order.
            mailReceiveDA.AllocateMailReceive(MailID, UserCode, UserName, AllocatePerson, AllocatePersonName);


        }
        /// <summary>
        /// 撤回该邮件分配
        /// </summary>
        public void BackMailReceive(int MailID, string UserCode, string UserName)
        {

            mailReceiveDA.BackMailReceive(MailID, UserCode, UserName);

        }

        public DataTable MailReceiveSearch(string MailTo, string MailFrom, string MailStatus, string Subject, string BeginDate, string EndDate, string HandledPerson, int mailType,PagingInfo mPage)
        {
            // The status and date filters arrive as strings and are passed on without being parsed
            // or checked here. mailType and the PagingInfo object are also forwarded unchanged.
            return mailReceiveDA.MailReceiveSearch(MailTo, MailFrom, MailStatus, Subject, BeginDate, EndDate, HandledPerson,mailType, mPage);
        }

        public DataTable GetMailStatus()
        {
            return mailReceiveDA.GetMailStatus();
        }

        public DataTable MailStatByTime(DateTime begin, DateTime end, string HandlePerson, string CreatePerson, string MailFrom)
        {
            return mailReceiveDA.MailStatByTime(begin, end, HandlePerson, CreatePerson, MailFrom);
        }
        public DataTable MailStatDetailByTime(DateTime begin, DateTime end, string HandledPerson, string HandledPerson1, string MailFrom)
        {
            // The two handler parameters are forwarded in the order received. Swapping them at the
            // call site swaps their roles in the DAL query.
            return mailReceiveDA.MailStatDetailByTime(begin, end, HandledPerson, HandledPerson1, MailFrom);
        }
        public string MailDeliverCount(DateTime begin, DateTime end,string deliverto)
        {
            // The count comes back as a string from the DAL, so callers must convert it if they
            // need a number.
            return mailReceiveDA.MailDeliverCount(begin, end,deliverto);
        }
        public DataTable GetMailDept()
        {
            return mailReceiveDA.GetMailDept();

        }
        public DataTable GetMailEmployee(string DeptNo)
        {
            // The department number is passed on unchanged to filter the employee list.
            return mailReceiveDA.GetMailEmployee(DeptNo);

        }
       
    }
}
