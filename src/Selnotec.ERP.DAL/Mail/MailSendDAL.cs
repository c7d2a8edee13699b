/*
 * Reads and writes sent mail in the MailSend table, together with the received mail it answers,
 * the MailLog change log and the work orders raised from mail. Recording a reply also marks the
 * matching MailReceive rows as handled, in the same command. Void, permanent delete and restore
 * all go through Change, which copies the row's MailID into MailLog before it runs the given
 * statement. Paged lists go through Page, which selects the shared Fields columns newest first and
 * writes the record and page counts back into the caller's PagingInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.CS;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 已发送邮件
    /// </summary>
    public class MailSendDAL
    {
        /// <summary>
        /// BodyText is not in this list. GetMailReplyInfo appends it, and GetBodyText reads it on
        /// its own.
        /// </summary>
        private const string Fields = "MailSendID, MailID, MailFrom, MailFromName, MailTo, Subject, CustomerType, TemplateID, TaskID, CreatePerson, CreateTime, MailStatus, IsDelete";

        /// <summary>
        /// 记录发送的邮件, 所回复的收件(MailID)转为已回复
        /// </summary>
        public void AddMailSend(int MailID, string MailFrom, string MailFromName, string MailTo, string Subject, string BodyText, string CustomerType,
            int TemplateID, int TaskID, string CreatePerson, string bcc, string bccBodyText)
        {
            // The insert and the update run as one command. The update sets MailStatus to 2 on
            // every MailReceive row with this MailID and stamps the sender as HandledPerson. If no
            // received mail has that MailID, the update changes nothing but the sent mail is still
            // inserted.
            SqlHelper.ExecuteNonQuery("insert into MailSend(MailID, MailFrom, MailFromName, MailTo, Subject, BodyText, CustomerType, TemplateID, TaskID, CreatePerson, Bcc, BccBodyText) " +
                "values(@MailID, @MailFrom, @MailFromName, @MailTo, @Subject, @BodyText, @CustomerType, @TemplateID, @TaskID, @CreatePerson, @Bcc, @BccBodyText); " +
                "update MailReceive set MailStatus = 2, HandledPerson = @CreatePerson, HandledTime = localtimestamp where MailID = @MailID",
                SqlHelper.Param("@MailID", MailID), SqlHelper.Param("@MailFrom", MailFrom), SqlHelper.Param("@MailFromName", MailFromName), SqlHelper.Param("@MailTo", MailTo),
                SqlHelper.Param("@Subject", Subject), SqlHelper.Param("@BodyText", BodyText), SqlHelper.Param("@CustomerType", CustomerType), SqlHelper.Param("@TemplateID", TemplateID),
                SqlHelper.Param("@TaskID", TaskID), SqlHelper.Param("@CreatePerson", CreatePerson), SqlHelper.Param("@Bcc", bcc), SqlHelper.Param("@BccBodyText", bccBodyText));
        }

        /// <summary>
        /// 由邮件建工单及其商品回报, 返回工单号; TaskId 为 0 时取新编号
        /// </summary>
        public int AddOrderTask(int TaskId, string CategoryID, string Title, long FormCode, string Problem, int Level, string ToDept, string InputMan, string UpwardType,
            string UserName, string UserTrueName, string Address, string Phone, string CurrentExecutor, string OffTime, string Advice, string SalesType,
            string Sex, string Email, int orderType, List<CsWorkProductSuggest> productSuggests)
        {
            // A null list becomes an empty one, so the six arrays below are built without null
            // checks. With no items, unnest yields no rows and no OrderTaskProductSuggest row is
            // written.
            List<CsWorkProductSuggest> items = productSuggests ?? new List<CsWorkProductSuggest>();
            // For TaskID, nullif turns 0 into null and coalesce then takes the next
            // ordertask_taskid_seq value, so TaskId 7 is stored as 7. Empty strings for
            // CategoryID, UpwardType, OffTime, SalesType and Sex become null before their casts,
            // so "" does not fail the cast. A null or empty CurrentExecutor gives a null
            // DistributeTime and TaskStatus 0; otherwise DistributeTime is now and TaskStatus is
            // 1. Step s writes one suggestion row per array position, each tagged with the TaskID
            // from t.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with t as (insert into OrderTask(TaskID, CategoryID, Title, FormCode, Problem, Level, ToDept, InputMan, UpwardType, UserName, TrueName, Address, Phone, " +
                "CurrentExecutor, DistributeTime, OffTime, Advice, SalesType, Sex, Email, OrderType, TaskStatus) values(coalesce(nullif(@TaskID, 0), nextval('ordertask_taskid_seq')), cast(nullif(@CategoryID, '') as integer), " +
                "@Title, @FormCode, @Problem, @Level, @ToDept, @InputMan, cast(nullif(@UpwardType, '') as smallint), @UserName, @TrueName, @Address, @Phone, nullif(@CurrentExecutor, ''), " +
                "case when coalesce(@CurrentExecutor, '') = '' then null else localtimestamp end, cast(nullif(@OffTime, '') as timestamp), @Advice, cast(nullif(@SalesType, '') as smallint), " +
                "cast(nullif(@Sex, '') as smallint), @Email, @OrderType, case when coalesce(@CurrentExecutor, '') = '' then 0 else 1 end) returning TaskID), " +
                "s as (insert into OrderTaskProductSuggest(TaskID, ProductCode, ProductName, SuitId, SuitName, Size, Remark) select t.TaskID, p.* from t, " +
                "unnest(@Codes::text[], @Names::text[], @SuitIds::text[], @SuitNames::text[], @Sizes::text[], @Remarks::text[]) p) select TaskID from t",
                SqlHelper.Param("@TaskID", TaskId), SqlHelper.Param("@CategoryID", CategoryID), SqlHelper.Param("@Title", Title), SqlHelper.Param("@FormCode", FormCode),
                SqlHelper.Param("@Problem", Problem), SqlHelper.Param("@Level", Level), SqlHelper.Param("@ToDept", ToDept), SqlHelper.Param("@InputMan", InputMan),
                SqlHelper.Param("@UpwardType", UpwardType), SqlHelper.Param("@UserName", UserName), SqlHelper.Param("@TrueName", UserTrueName), SqlHelper.Param("@Address", Address),
                SqlHelper.Param("@Phone", Phone), SqlHelper.Param("@CurrentExecutor", CurrentExecutor), SqlHelper.Param("@OffTime", OffTime), SqlHelper.Param("@Advice", Advice),
                SqlHelper.Param("@SalesType", SalesType), SqlHelper.Param("@Sex", Sex), SqlHelper.Param("@Email", Email), SqlHelper.Param("@OrderType", orderType),
                SqlHelper.Param("@Codes", items.ConvertAll(p => p.ProductCode).ToArray()), SqlHelper.Param("@Names", items.ConvertAll(p => p.ProductName).ToArray()),
                SqlHelper.Param("@SuitIds", items.ConvertAll(p => p.SuitId).ToArray()), SqlHelper.Param("@SuitNames", items.ConvertAll(p => p.SuitName).ToArray()),
                SqlHelper.Param("@Sizes", items.ConvertAll(p => p.Size).ToArray()), SqlHelper.Param("@Remarks", items.ConvertAll(p => p.Remark).ToArray())));
        }

        /// <summary>
        /// Sets IsDelete, so the row leaves GetMailSend and MailSendSearch and appears in
        /// GetMailSendDeleteList. Change writes the log row first.
        /// </summary>
        public void DeleteMailSend(int MailSendID, string UserCode, string UserName)
        {
            Change("update MailSend set IsDelete = true where MailSendID = @MailSendID", "作废", MailSendID, UserCode, UserName);
        }

        /// <summary>
        /// Change runs the MailLog insert before this delete. After the delete, the select that
        /// fills the log would find no row.
        /// </summary>
        public void ForeverDeleteMailSend(int MailSendID, string UserCode, string UserName)
        {
            Change("delete from MailSend where MailSendID = @MailSendID", "彻底删除", MailSendID, UserCode, UserName);
        }

        /// <summary>
        /// Clears IsDelete, so the row returns to the normal lists. This writes its own log row.
        /// </summary>
        public void RestoreMailSendReceive(int MailSendID, string UserCode, string UserName)
        {
            Change("update MailSend set IsDelete = false where MailSendID = @MailSendID", "恢复", MailSendID, UserCode, UserName);
        }

        /// <summary>
        /// Returns one page of the sender's mail that is not voided.
        /// </summary>
        public DataSet GetMailSend(string MailFrom, PagingInfo mPage)
        {
            return Page("MailFrom = @MailFrom and not IsDelete", mPage, SqlHelper.Param("@MailFrom", MailFrom));
        }

        /// <summary>
        /// Same page query as GetMailSend, but only the voided rows.
        /// </summary>
        public DataSet GetMailSendDeleteList(string MailFrom, PagingInfo mPage)
        {
            return Page("MailFrom = @MailFrom and IsDelete", mPage, SqlHelper.Param("@MailFrom", MailFrom));
        }

        public string GetBodyText(int MailSendID)
        {
            // Convert.ToString turns a null or DBNull scalar into an empty string. A missing row
            // therefore reads the same as an empty body.
            return Convert.ToString(SqlHelper.ExecuteScalar("select BodyText from MailSend where MailSendID = @MailSendID", SqlHelper.Param("@MailSendID", MailSendID)));
        }

        public string GetMailID(int MailSendID)
        {
            // MailID comes back as text. The same null-to-empty rule as GetBodyText applies.
            return Convert.ToString(SqlHelper.ExecuteScalar("select MailID from MailSend where MailSendID = @MailSendID", SqlHelper.Param("@MailSendID", MailSendID)));
        }

        /// <summary>
        /// 回信时查订单: 订单及其工单
        /// </summary>
        public DataSet SearchOrderForm(string FormCode)
        {
            // Table 0 holds the order and table 1 its work orders. FormCode is cast to text and
            // compared with the caller's string as typed. For example, "12345" matches 12345, but
            // " 12345" or "012345" does not.
            return SqlHelper.ExecuteDataSet("select FormCode, UserID, Addressee, Address, Phone, Status, TotalPrice, PostTime from OrderForm where cast(FormCode as varchar) = @FormCode; " +
                "select TaskID, Title, TaskStatus from OrderTask where cast(FormCode as varchar) = @FormCode order by TaskID", SqlHelper.Param("@FormCode", FormCode));
        }

        /// <summary>
        /// 条件为空时不作限制; 创建人为两人之一
        /// </summary>
        public DataTable MailSendSearch(string MailFrom, string MailTo, string MailStatus, string Subject, string BeginDate, string EndDate, string CreatePerson, string CreatePerson1, PagingInfo mPage)
        {
            // MailTo and Subject match as substrings. EndDate covers that whole day, because the
            // bound is the next midnight. When only one creator is given, the other is passed as
            // an empty string, so rows whose CreatePerson is empty also match.
            string where = "not IsDelete" +
                (string.IsNullOrEmpty(MailFrom) ? "" : " and MailFrom = @MailFrom") +
                (string.IsNullOrEmpty(MailTo) ? "" : " and MailTo like '%' || @MailTo || '%'") +
                (string.IsNullOrEmpty(MailStatus) ? "" : " and MailStatus = cast(@MailStatus as integer)") +
                (string.IsNullOrEmpty(Subject) ? "" : " and Subject like '%' || @Subject || '%'") +
                (string.IsNullOrEmpty(BeginDate) ? "" : " and CreateTime >= cast(@BeginDate as timestamp)") +
                (string.IsNullOrEmpty(EndDate) ? "" : " and CreateTime < cast(@EndDate as timestamp) + interval '1 day'") +
                (string.IsNullOrEmpty(CreatePerson) && string.IsNullOrEmpty(CreatePerson1) ? "" : " and CreatePerson in (@CreatePerson, @CreatePerson1)");
            // All eight parameters are always passed, including those for filters left out of the
            // where text. The two creator values are never null, so the in-list has two definite
            // values. Only the first table of the page is returned.
            return Page(where, mPage, SqlHelper.Param("@MailFrom", MailFrom), SqlHelper.Param("@MailTo", MailTo), SqlHelper.Param("@MailStatus", MailStatus),
                SqlHelper.Param("@Subject", Subject), SqlHelper.Param("@BeginDate", BeginDate), SqlHelper.Param("@EndDate", EndDate),
                SqlHelper.Param("@CreatePerson", CreatePerson ?? ""), SqlHelper.Param("@CreatePerson1", CreatePerson1 ?? "")).Tables[0];
        }

        public DataTable GetMailStatus()
        {
            // Returns the code and name pairs of type MailSendStatus, ordered by Code.
            return SqlHelper.ExecuteDataTable("select Code, CodeName from StatusCode where CodeType = 'MailSendStatus' order by Code");
        }

        /// <summary>
        /// 收件的回复
        /// </summary>
        public DataTable GetMailReplyInfo(int MailID)
        {
            // Returns every reply to one received mail, oldest first, with its full body.
            return SqlHelper.ExecuteDataTable("select " + Fields + ", BodyText from MailSend where MailID = @MailID order by MailSendID", SqlHelper.Param("@MailID", MailID));
        }

        /// <summary>
        /// 收件最近一次回复所关联的工单, 没有为 0
        /// </summary>
        public int GetTaskID(int MailID)
        {
            // Replies with TaskID 0 are skipped. For example, replies in order with TaskIDs 0, 15,
            // 0 give 15. With no match, the subquery is null and coalesce turns it into 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce((select TaskID from MailSend where MailID = @MailID and TaskID > 0 order by MailSendID desc limit 1), 0)",
                SqlHelper.Param("@MailID", MailID)));
        }

        /// <summary>
        /// Shared paging for MailSend. The helper's out counts are copied into mPage, so callers
        /// read the totals from the same PagingInfo they passed in.
        /// </summary>
        private static DataSet Page(string where, PagingInfo mPage, params SqlParameter[] parms)
        {
            int records, pages;
            DataSet ds = SqlHelper.Paging(Fields, "MailSend", where, "order by MailSendID desc", mPage.PageSize, mPage.PageNo, out records, out pages, parms);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        private static void Change(string sql, string action, int MailSendID, string UserCode, string UserName)
        {
            // The log row is selected from the MailSend row itself, so MailID is logged without
            // the caller passing it. The action statement is appended after the insert, so the log
            // sees the row before the change. An unknown MailSendID logs nothing, and the action
            // then matches no row.
            SqlHelper.ExecuteNonQuery("insert into MailLog(MailID, MailSendID, Action, UserCode, UserName) select MailID, MailSendID, @Action, @UserCode, @UserName from MailSend where MailSendID = @MailSendID; " + sql,
                SqlHelper.Param("@MailSendID", MailSendID), SqlHelper.Param("@Action", action), SqlHelper.Param("@UserCode", UserCode), SqlHelper.Param("@UserName", UserName));
        }
    }
}
