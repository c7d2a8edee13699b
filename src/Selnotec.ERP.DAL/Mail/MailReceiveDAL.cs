/*
 * Handles received mail in MailReceive: storing incoming and manually entered mail, the paged
 * inbox, deleted and allocated lists, state changes, and per-handler statistics. Paged queries go
 * through Page, which runs SqlHelper.Paging over the Fields column list and writes record and page
 * counts back into the caller's PagingInfo. State changes go through Change, which appends a
 * MailLog insert to the change SQL in one command with shared parameters. Withdrawing an
 * allocation sets MailStatus 0, allocating sets 1, and the statistics count status 2 as replied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Mail;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 收件箱
    /// </summary>
    public class MailReceiveDAL
    {
        /// <summary>
        /// BodyText is left out, so list and detail queries don't load mail bodies; GetBodyText
        /// reads a body on its own.
        /// </summary>
        private const string Fields = "MailID, MailTo, MailFrom, Subject, SendDate, MailStatus, MailType, CreatePerson, HandledPerson, AllocatePerson, AllocatePersonName, AllocateTime, IsDelete";

        /// <summary>
        /// 同一 MessageID 的邮件只收一次, 返回插入条数; MailID 为 0 时取新编号
        /// </summary>
        public int AddMailReceive(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson, string MessageID)
        {
            // insert … select … where not exists makes a repeated MessageID insert nothing and
            // return 0 instead of failing. A null MessageID never matches the check, so such mails
            // are always inserted. MailID 0 takes the next sequence value, MailType is 0, and the
            // status text is cast to integer.
            return SqlHelper.ExecuteNonQuery("insert into MailReceive(MailID, MailTo, MailFrom, Subject, SendDate, BodyText, MailStatus, MailType, CreatePerson, MessageID) " +
                "select coalesce(nullif(@MailID, 0), nextval('mailreceive_mailid_seq')), @MailTo, @MailFrom, @Subject, cast(@SendDate as timestamp), @BodyText, cast(@MailStatus as integer), 0, @CreatePerson, @MessageID " +
                "where not exists(select 1 from MailReceive where MessageID = @MessageID)",
                Params(MailID, MailTo, MaiFrom, Subject, SendDate, BodyText, MailStatus, CreatePerson, MessageID));
        }

        /// <summary>
        /// 手工录入的邮件(类型 1), 返回邮件编号
        /// </summary>
        public int AddMailReceive1(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson, string MessageID)
        {
            // Unlike AddMailReceive, there is no MessageID check, and the assigned MailID is
            // returned.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into MailReceive(MailID, MailTo, MailFrom, Subject, SendDate, BodyText, MailStatus, MailType, CreatePerson, MessageID) " +
                "values(coalesce(nullif(@MailID, 0), nextval('mailreceive_mailid_seq')), @MailTo, @MailFrom, @Subject, cast(@SendDate as timestamp), @BodyText, cast(@MailStatus as integer), 1, @CreatePerson, @MessageID) returning MailID",
                Params(MailID, MailTo, MaiFrom, Subject, SendDate, BodyText, MailStatus, CreatePerson, MessageID)));
        }

        public MailReceive GetMailReceiveModel(int MailID)
        {
            DataTable dt = SqlHelper.ExecuteDataTable("select * from MailReceive where MailID = @MailID", SqlHelper.Param("@MailID", MailID));
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = dt.Rows[0];
            // MailID and MailStatus are cast to int and IsDelete to bool without DBNull checks.
            // Only SendDate has a fallback, DateTime.MinValue.
            return new MailReceive
            {
                MailID = (int)row["MailID"], MailTo = row["MailTo"].ToString(), MailFrom = row["MailFrom"].ToString(), Subject = row["Subject"].ToString(),
                SendDate = row["SendDate"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["SendDate"], BodyText = row["BodyText"].ToString(),
                MailStatus = (int)row["MailStatus"], CreatePerson = row["CreatePerson"].ToString(), MessageID = row["MessageID"].ToString(),
                AllocatePerson = row["AllocatePerson"].ToString(), IsDelete = (bool)row["IsDelete"]
            };
        }

        public DataTable GetMessageID()
        {
            // Lists every stored non-null MessageID, the same key AddMailReceive deduplicates on.
            return SqlHelper.ExecuteDataTable("select MessageID from MailReceive where MessageID is not null");
        }

        public DataSet GetMailReceive(string MailTo, PagingInfo mPage)
        {
            // The inbox leaves out soft-deleted rows; GetMailDeleteList returns only those rows.
            return Page("MailTo = @MailTo and not IsDelete", mPage, SqlHelper.Param("@MailTo", MailTo));
        }

        public DataSet GetMailDeleteList(string MailTo, PagingInfo mPage)
        {
            return Page("MailTo = @MailTo and IsDelete", mPage, SqlHelper.Param("@MailTo", MailTo));
        }

        public DataSet GetMailAllocateList(string AllocatePerson, PagingInfo mPage)
        {
            return Page("AllocatePerson = @AllocatePerson and not IsDelete", mPage, SqlHelper.Param("@AllocatePerson", AllocatePerson));
        }

        public string GetBodyText(int MailID)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select BodyText from MailReceive where MailID = @MailID", SqlHelper.Param("@MailID", MailID)));
        }

        public void DeleteMailReceive(int MailID, string UserCode, string UserName)
        {
            // A soft delete: the row stays, and RestoreMailReceive clears the flag.
            Change("update MailReceive set IsDelete = true where MailID = @MailID", "作废", MailID, UserCode, UserName);
        }

        public void ForeverDeleteMailReceive(int MailID, string UserCode, string UserName)
        {
            // Attachments are deleted before the mail in the same command. The MailLog row that
            // Change inserts afterwards still carries the removed MailID.
            Change("delete from MailReceiveAttach where MailID = @MailID; delete from MailReceive where MailID = @MailID", "彻底删除", MailID, UserCode, UserName);
        }

        public void RestoreMailReceive(int MailID, string UserCode, string UserName)
        {
            Change("update MailReceive set IsDelete = false where MailID = @MailID", "恢复", MailID, UserCode, UserName);
        }

        public void AllocateMailReceive(int MailID, string UserCode, string UserName, string AllocatePerson, string AllocatePersonName)
        {
            // Sets status 1 and records the acting user as HandledPerson. The log action is the
            // fixed allocation text followed by the allocatee's name.
            SqlHelper.ExecuteNonQuery("update MailReceive set MailStatus = 1, AllocatePerson = @AllocatePerson, AllocatePersonName = @AllocatePersonName, AllocateTime = localtimestamp, HandledPerson = @UserCode, HandledTime = localtimestamp where MailID = @MailID; " +
                "insert into MailLog(MailID, Action, UserCode, UserName) values(@MailID, '分配给' || @AllocatePersonName, @UserCode, @UserName)",
                SqlHelper.Param("@MailID", MailID), SqlHelper.Param("@UserCode", UserCode), SqlHelper.Param("@UserName", UserName),
                SqlHelper.Param("@AllocatePerson", AllocatePerson), SqlHelper.Param("@AllocatePersonName", AllocatePersonName));
        }

        public void BackMailReceive(int MailID, string UserCode, string UserName)
        {
            // Clears the allocation fields but keeps HandledPerson and HandledTime.
            Change("update MailReceive set MailStatus = 0, AllocatePerson = null, AllocatePersonName = null, AllocateTime = null where MailID = @MailID", "撤回分配", MailID, UserCode, UserName);
        }

        /// <summary>
        /// 条件为空时不作限制
        /// </summary>
        public DataTable MailReceiveSearch(string MailTo, string MailFrom, string MailStatus, string Subject, string BeginDate, string EndDate, string HandledPerson, int mailType, PagingInfo mPage)
        {
            // A condition is added only for a non-empty argument. MailFrom and Subject are
            // substring matches. EndDate covers its whole day: one day is added and the test is <,
            // so mails up to just before the following midnight are included. HandledPerson
            // matches either the handler or the allocatee.
            string where = "MailType = @MailType and not IsDelete" +
                (string.IsNullOrEmpty(MailTo) ? "" : " and MailTo = @MailTo") +
                (string.IsNullOrEmpty(MailFrom) ? "" : " and MailFrom like '%' || @MailFrom || '%'") +
                (string.IsNullOrEmpty(MailStatus) ? "" : " and MailStatus = cast(@MailStatus as integer)") +
                (string.IsNullOrEmpty(Subject) ? "" : " and Subject like '%' || @Subject || '%'") +
                (string.IsNullOrEmpty(BeginDate) ? "" : " and SendDate >= cast(@BeginDate as timestamp)") +
                (string.IsNullOrEmpty(EndDate) ? "" : " and SendDate < cast(@EndDate as timestamp) + interval '1 day'") +
                (string.IsNullOrEmpty(HandledPerson) ? "" : " and (HandledPerson = @HandledPerson or AllocatePerson = @HandledPerson)");
            // Every parameter is passed no matter which conditions were added, so the where text
            // can use any subset of them.
            return Page(where, mPage, SqlHelper.Param("@MailType", mailType), SqlHelper.Param("@MailTo", MailTo), SqlHelper.Param("@MailFrom", MailFrom),
                SqlHelper.Param("@MailStatus", MailStatus), SqlHelper.Param("@Subject", Subject), SqlHelper.Param("@BeginDate", BeginDate),
                SqlHelper.Param("@EndDate", EndDate), SqlHelper.Param("@HandledPerson", HandledPerson)).Tables[0];
        }

        public DataTable GetMailStatus()
        {
            return SqlHelper.ExecuteDataTable("select Code, CodeName from StatusCode where CodeType = 'MailStatus' order by Code");
        }

        /// <summary>
        /// 按处理人统计时段内的邮件数: 分配数, 已回复数
        /// </summary>
        public DataTable MailStatByTime(DateTime begin, DateTime end, string HandlePerson, string CreatePerson, string MailFrom)
        {
            // Mails are counted by AllocateTime in a half-open range and grouped per allocatee;
            // ReplyCount counts status 2. Empty filters (nulls are sent as '') are ignored. The
            // left join keeps allocatees with no CSEmployee row, giving them a null name.
            return SqlHelper.ExecuteDataTable("select m.AllocatePerson, e.Name as AllocatePersonName, count(*) as MailCount, count(*) filter (where m.MailStatus = 2) as ReplyCount " +
                "from MailReceive m left join CSEmployee e on e.EmployeeNo = m.AllocatePerson " +
                "where m.AllocateTime >= @Begin and m.AllocateTime < @End and (@HandlePerson = '' or m.AllocatePerson = @HandlePerson) " +
                "and (@CreatePerson = '' or m.CreatePerson = @CreatePerson) and (@MailFrom = '' or m.MailFrom like '%' || @MailFrom || '%') " +
                "group by m.AllocatePerson, e.Name order by m.AllocatePerson",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@HandlePerson", HandlePerson ?? ""),
                SqlHelper.Param("@CreatePerson", CreatePerson ?? ""), SqlHelper.Param("@MailFrom", MailFrom ?? ""));
        }

        /// <summary>
        /// 时段内分配给两人之一的邮件明细
        /// </summary>
        public DataTable MailStatDetailByTime(DateTime begin, DateTime end, string HandledPerson, string HandledPerson1, string MailFrom)
        {
            // Both handler arguments go into one IN list. A null argument becomes '', which
            // matches only an AllocatePerson of ''.
            return SqlHelper.ExecuteDataTable("select " + Fields + " from MailReceive where AllocateTime >= @Begin and AllocateTime < @End " +
                "and AllocatePerson in (@HandledPerson, @HandledPerson1) and (@MailFrom = '' or MailFrom like '%' || @MailFrom || '%') order by MailID",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@HandledPerson", HandledPerson ?? ""),
                SqlHelper.Param("@HandledPerson1", HandledPerson1 ?? ""), SqlHelper.Param("@MailFrom", MailFrom ?? ""));
        }

        public string MailDeliverCount(DateTime begin, DateTime end, string deliverto)
        {
            // Uses the same half-open AllocateTime range as MailStatByTime and returns the count
            // as text.
            return Convert.ToString(SqlHelper.ExecuteScalar("select count(*) from MailReceive where AllocatePerson = @DeliverTo and AllocateTime >= @Begin and AllocateTime < @End",
                SqlHelper.Param("@DeliverTo", deliverto), SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end)));
        }

        public DataTable GetMailDept()
        {
            return SqlHelper.ExecuteDataTable("select DeptNo, DeptName from CSDept where IsMailDept order by DeptNo");
        }

        public DataTable GetMailEmployee(string DeptNo)
        {
            return SqlHelper.ExecuteDataTable("select EmployeeNo, Name from CSEmployee where DeptNo = @DeptNo and OnJob order by EmployeeNo", SqlHelper.Param("@DeptNo", DeptNo));
        }

        private static DataSet Page(string where, PagingInfo mPage, params SqlParameter[] parms)
        {
            int records, pages;
            // mPage is changed in place: Records and Pages are written back for the caller. Rows
            // come newest MailID first.
            DataSet ds = SqlHelper.Paging(Fields, "MailReceive", where, "order by MailID desc", mPage.PageSize, mPage.PageNo, out records, out pages, parms);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        private static void Change(string sql, string action, int MailID, string UserCode, string UserName)
        {
            // The log insert runs right after sql in the same command with the same four
            // parameters. sql may therefore reference only @MailID, @Action, @UserCode and
            // @UserName.
            SqlHelper.ExecuteNonQuery(sql + "; insert into MailLog(MailID, Action, UserCode, UserName) values(@MailID, @Action, @UserCode, @UserName)",
                SqlHelper.Param("@MailID", MailID), SqlHelper.Param("@Action", action), SqlHelper.Param("@UserCode", UserCode), SqlHelper.Param("@UserName", UserName));
        }

        private static SqlParameter[] Params(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson, string MessageID)
        {
            // MaiFrom is bound to the @MailFrom parameter.
            return new SqlParameter[] { SqlHelper.Param("@MailID", MailID), SqlHelper.Param("@MailTo", MailTo), SqlHelper.Param("@MailFrom", MaiFrom),
                SqlHelper.Param("@Subject", Subject), SqlHelper.Param("@SendDate", SendDate), SqlHelper.Param("@BodyText", BodyText),
                SqlHelper.Param("@MailStatus", MailStatus), SqlHelper.Param("@CreatePerson", CreatePerson), SqlHelper.Param("@MessageID", MessageID) };
        }
    }
}
