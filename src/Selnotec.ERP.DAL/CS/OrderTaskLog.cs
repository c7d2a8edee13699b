/*
 * Records actions taken on work orders in OrderTaskLog and keeps a few OrderTask columns current.
 * A log insert also stamps the task's LastHandleTime, while the title and reply-count updates are
 * separate calls. Task IDs arrive as strings and are cast to bigint in SQL, except in
 * ListByTaskID, which takes a long.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.CS;

namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// 工单操作日志
    /// </summary>
    public class OrderTaskLog
    {
        public void Insert(CSWorkLogInfo log)
        {
            // Both statements run in one batch, so every logged action also moves the task's
            // LastHandleTime to the server's local time.
            SqlHelper.ExecuteNonQuery("insert into OrderTaskLog(TaskID, Operator, Action, Comment) values(cast(@TaskID as bigint), @Operator, @Action, @Comment); " +
                "update OrderTask set LastHandleTime = localtimestamp where TaskID = cast(@TaskID as bigint)",
                SqlHelper.Param("@TaskID", log.TaskID), SqlHelper.Param("@Operator", log.Operator), SqlHelper.Param("@Action", log.Action), SqlHelper.Param("@Comment", log.Comment));
        }

        public void UpdateTile(string TaskID, string Title)
        {
            SqlHelper.ExecuteNonQuery("update OrderTask set Title = @Title where TaskID = cast(@TaskID as bigint)", SqlHelper.Param("@TaskID", TaskID), SqlHelper.Param("@Title", Title));
        }

        public void UpdateReplyCount(string TaskID)
        {
            // The increment happens in the database, so concurrent calls each add one rather than
            // overwriting a value read earlier.
            SqlHelper.ExecuteNonQuery("update OrderTask set ReplyCount = ReplyCount + 1 where TaskID = cast(@TaskID as bigint)", SqlHelper.Param("@TaskID", TaskID));
        }

        public List<CSWorkLogInfo> ListByTaskID(long taskId)
        {
            List<CSWorkLogInfo> list = new List<CSWorkLogInfo>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select TaskID, Operator, OperTime, Action, Comment from OrderTaskLog where TaskID = @TaskID order by LogID",
                SqlHelper.Param("@TaskID", taskId)).Rows)
            {
                // Rows come back in LogID order; calling ToString on a null column yields an empty
                // string.
                list.Add(new CSWorkLogInfo(row["TaskID"].ToString(), row["Operator"].ToString(), row["Action"].ToString(), row["Comment"].ToString()) { OperTime = (DateTime)row["OperTime"] });
            }
            return list;
        }
    }
}
