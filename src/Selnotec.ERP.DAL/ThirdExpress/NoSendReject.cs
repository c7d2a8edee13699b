/*
 * Tracks orders returned before shipping through three handling stages, with status labels taken
 * from StatusCode rows of type OrderNoSendBack. Edit picks one statement by stage index: stage 0
 * creates or updates the record, and stages 1 and 2 update an existing record and stamp their own
 * time column. Query builds a where clause from the criteria that are filled in, and the stage
 * index limits which records each handler sees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    /// <summary>
    /// 未发货退回: iIndex 为经手方, 0 物流(登记退回) 1 库房(入库) 2 客服(处理)
    /// </summary>
    public class NoSendReject
    {
        /// <summary>
        /// Stage time columns in stage order, indexed by iTimeType in Query; these fixed names are
        /// the only text concatenated into the SQL.
        /// </summary>
        private static readonly string[] TimeColumns = { "BackTime", "InHouseTime", "ServiceTime" };

        public DataSet BindStatus()
        {
            return SqlHelper.ExecuteDataSet("select Code, CodeName from StatusCode where CodeType = 'OrderNoSendBack' order by Code");
        }

        public bool Edit(int iIndex, long formCode, int status, string remarkLog, string remarkHouse, string backLoger, string innHouser, string serviceMan)
        {
            // Stage 0 upserts on FormCode but leaves BackTime untouched on conflict, so
            // registering again keeps the first registration time; stages 1 and 2 match no row for
            // a form that was never registered, and Edit then returns false.
            string[] sql =
            {
                "insert into OrderNoSendBack(FormCode, Status, RemarkLog, BackLoger, BackTime) values(@FormCode, @Status, @RemarkLog, @BackLoger, localtimestamp) " +
                    "on conflict (FormCode) do update set Status = @Status, RemarkLog = @RemarkLog, BackLoger = @BackLoger",
                "update OrderNoSendBack set Status = @Status, RemarkHouse = @RemarkHouse, InnHouser = @InnHouser, InHouseTime = localtimestamp where FormCode = @FormCode",
                "update OrderNoSendBack set Status = @Status, ServiceMan = @ServiceMan, ServiceTime = localtimestamp where FormCode = @FormCode"
            };
            // iIndex must be 0, 1 or 2, or the array lookup throws; all seven parameters are
            // passed each time, and each statement uses only the ones it names.
            return SqlHelper.ExecuteNonQuery(sql[iIndex], SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Status", status), SqlHelper.Param("@RemarkLog", remarkLog),
                SqlHelper.Param("@RemarkHouse", remarkHouse), SqlHelper.Param("@BackLoger", backLoger), SqlHelper.Param("@InnHouser", innHouser), SqlHelper.Param("@ServiceMan", serviceMan)) > 0;
        }

        /// <summary>
        /// 物流看全部, 库房看已登记退回的, 客服看已入库的; 其余条件有值时才用, 时间按 iTimeType(0 退回 1 入库 2 处理)
        /// </summary>
        public DataSet Query(int iIndex, long lFormCode, int iStatus, string strRemarkLog, string strRemarkHouse, DateTime dtTimeBegin, DateTime dtTimeEnd, int iTimeType)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // The base condition always exists, so each later filter can be appended with a
            // leading and; any index other than 1 or 2 applies no stage limit.
            string where = iIndex == 2 ? "n.InHouseTime is not null" : iIndex == 1 ? "n.BackTime is not null" : "1 = 1";
            if (lFormCode > 0)
            {
                where += " and n.FormCode = @FormCode";
                parms.Add(SqlHelper.Param("@FormCode", lFormCode));
            }
            // A negative status means any status, which keeps 0 usable as a filter value.
            if (iStatus >= 0)
            {
                where += " and n.Status = @Status";
                parms.Add(SqlHelper.Param("@Status", iStatus));
            }
            if (!string.IsNullOrEmpty(strRemarkLog))
            {
                where += " and n.RemarkLog like @RemarkLog";
                // Wrapped in % on both sides for a substring match, while the text itself stays a
                // parameter value.
                parms.Add(SqlHelper.Param("@RemarkLog", "%" + strRemarkLog + "%"));
            }
            if (!string.IsNullOrEmpty(strRemarkHouse))
            {
                where += " and n.RemarkHouse like @RemarkHouse";
                parms.Add(SqlHelper.Param("@RemarkHouse", "%" + strRemarkHouse + "%"));
            }
            // DateTime.MinValue marks an unset bound, and either bound can be used alone;
            // iTimeType must be 0, 1 or 2 whenever a bound is set.
            if (dtTimeBegin > DateTime.MinValue)
            {
                where += " and n." + TimeColumns[iTimeType] + " >= @Begin";
                parms.Add(SqlHelper.Param("@Begin", dtTimeBegin));
            }
            if (dtTimeEnd > DateTime.MinValue)
            {
                where += " and n." + TimeColumns[iTimeType] + " <= @End";
                parms.Add(SqlHelper.Param("@End", dtTimeEnd));
            }
            // The left join keeps records whose status has no label, and StatusName is then null.
            return SqlHelper.ExecuteDataSet("select n.*, s.CodeName as StatusName from OrderNoSendBack n left join StatusCode s on s.CodeType = 'OrderNoSendBack' and s.Code = n.Status where " + where + " order by n.FormCode", parms.ToArray());
        }

        public DataSet IfOrderNoSendBack(long lFormCode)
        {
            return SqlHelper.ExecuteDataSet("select n.*, s.CodeName as StatusName from OrderNoSendBack n left join StatusCode s on s.CodeType = 'OrderNoSendBack' and s.Code = n.Status where n.FormCode = @FormCode",
                SqlHelper.Param("@FormCode", lFormCode));
        }
    }
}
