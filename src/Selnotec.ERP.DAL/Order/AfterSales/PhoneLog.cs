/*
 * Stores call records in PhoneLog and reads them back through the vPhoneLog view. Add writes a new
 * record. Edit, EditResult and Cancel each update one record by LogID, stamp UpdateTime and append
 * a timestamped entry naming byPeople to UpdateLog, so that column accumulates a history of
 * changes. EditResult sets Status to 1 and Cancel sets it to -1, while Edit leaves Status as it
 * is. Lists and paging return records newest first by LogID.
 */
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 来电记录
    /// </summary>
    public class PhoneLog
    {
        public void Add(int typeID, long formCode, int userID, string userName, string trueName, string phone, string mobile, string address, string postalcode, string logText, string byDept, string byPeople, string result, string mediaCode, int salesType)
        {
            // The values list fills InputMan from byPeople as well as ByPeople, so the handler is
            // also recorded as the one who entered the call. The other parameters map one to one
            // onto their columns.
            SqlHelper.ExecuteNonQuery("insert into PhoneLog(TypeID, FormCode, UserID, UserName, TrueName, Phone, Mobile, Address, Postalcode, LogText, InputMan, ByDept, ByPeople, Result, MediaCode, SalesType) " +
                "values(@TypeID, @FormCode, @UserID, @UserName, @TrueName, @Phone, @Mobile, @Address, @Postalcode, @LogText, @ByPeople, @ByDept, @ByPeople, @Result, @MediaCode, @SalesType)",
                SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@UserID", userID),
                SqlHelper.Param("@UserName", userName), SqlHelper.Param("@TrueName", trueName), SqlHelper.Param("@Phone", phone),
                SqlHelper.Param("@Mobile", mobile), SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode),
                SqlHelper.Param("@LogText", logText), SqlHelper.Param("@ByDept", byDept), SqlHelper.Param("@ByPeople", byPeople),
                SqlHelper.Param("@Result", result), SqlHelper.Param("@MediaCode", mediaCode), SqlHelper.Param("@SalesType", salesType));
        }

        public void Edit(long logID, string phone, string mobile, string address, string postalcode, string logText, string byDept, string byPeople, string result, int typeID, string mediaCode, int salesType)
        {
            // Appends the time, the byPeople name and an edit marker ending in ';' to UpdateLog
            // instead of replacing it. A null byPeople contributes an empty name through coalesce.
            SqlHelper.ExecuteNonQuery("update PhoneLog set Phone = @Phone, Mobile = @Mobile, Address = @Address, Postalcode = @Postalcode, LogText = @LogText, " +
                "ByDept = @ByDept, ByPeople = @ByPeople, Result = @Result, TypeID = @TypeID, MediaCode = @MediaCode, SalesType = @SalesType, UpdateTime = getdate(), " +
                "UpdateLog = UpdateLog || to_char(getdate(), 'YYYY-MM-DD HH24:MI') || ' ' || coalesce(@ByPeople, '') || ' 修改;' where LogID = @LogID",
                SqlHelper.Param("@LogID", logID), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@Mobile", mobile),
                SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode), SqlHelper.Param("@LogText", logText),
                SqlHelper.Param("@ByDept", byDept), SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Result", result),
                SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@MediaCode", mediaCode), SqlHelper.Param("@SalesType", salesType));
        }

        /// <summary>
        /// 回复结果, 记录为已处理
        /// </summary>
        public void EditResult(long logID, string byDept, string byPeople, string result)
        {
            // Unlike Edit, only the handler fields and Result change here. The UpdateLog entry
            // carries a reply marker.
            SqlHelper.ExecuteNonQuery("update PhoneLog set ByDept = @ByDept, ByPeople = @ByPeople, Result = @Result, Status = 1, UpdateTime = getdate(), " +
                "UpdateLog = UpdateLog || to_char(getdate(), 'YYYY-MM-DD HH24:MI') || ' ' || coalesce(@ByPeople, '') || ' 回复;' where LogID = @LogID",
                SqlHelper.Param("@LogID", logID), SqlHelper.Param("@ByDept", byDept), SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Result", result));
        }

        public void Cancel(long logID, string byDept, string byPeople)
        {
            // Result is left unchanged. The UpdateLog entry carries a cancel marker, and the
            // handler fields are overwritten with whoever cancelled.
            SqlHelper.ExecuteNonQuery("update PhoneLog set ByDept = @ByDept, ByPeople = @ByPeople, Status = -1, UpdateTime = getdate(), " +
                "UpdateLog = UpdateLog || to_char(getdate(), 'YYYY-MM-DD HH24:MI') || ' ' || coalesce(@ByPeople, '') || ' 取消;' where LogID = @LogID",
                SqlHelper.Param("@LogID", logID), SqlHelper.Param("@ByDept", byDept), SqlHelper.Param("@ByPeople", byPeople));
        }

        public SqlDataReader View(long logID)
        {
            // The caller owns the returned reader and should dispose it after reading the single
            // row.
            return SqlHelper.ExecuteReader("select * from vPhoneLog where LogID = @LogID", SqlHelper.Param("@LogID", logID));
        }

        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // condition is handed to SqlHelper.Paging as the filter, and records and pages are
            // filled by it with the totals for that filter.
            return SqlHelper.Paging("*", "vPhoneLog", condition, "order by LogID desc", pageSize, pageNo, out records, out pages);
        }

        public DataSet ListByCondition(string condition)
        {
            // condition is a raw SQL predicate placed after where; a null or empty condition
            // returns every record in the view.
            return SqlHelper.ExecuteDataSet("select * from vPhoneLog" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by LogID desc");
        }
    }
}
