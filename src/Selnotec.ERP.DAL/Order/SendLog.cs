/*
 * Writes and reads the SendLog table. Add stores one log row per call, and GetBySendCode returns
 * every row for a send code, oldest LogID first.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单配送日志
    /// </summary>
    public class SendLog
    {
        /// <summary>
        /// LogID and LogTime are not supplied here, so the database fills them; GetBySendCode reads
        /// them back.
        /// </summary>
        public void Add(long formCode, string sendCode, string operater, string ip, string logTxt, int typeID)
        {
            SqlHelper.ExecuteNonQuery("insert into SendLog(FormCode, SendCode, Operater, IP, LogTxt, TypeID) values(@FormCode, @SendCode, @Operater, @IP, @LogTxt, @TypeID)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@Operater", operater),
                SqlHelper.Param("@IP", ip), SqlHelper.Param("@LogTxt", logTxt), SqlHelper.Param("@TypeID", typeID));
        }

        /// <summary>
        /// Returns one DataSet with a single table; an unknown send code gives an empty table.
        /// </summary>
        public DataSet GetBySendCode(string sendCode)
        {
            return SqlHelper.ExecuteDataSet("select LogID, FormCode, SendCode, Operater, IP, LogTxt, LogTime, TypeID from SendLog where SendCode = @SendCode order by LogID",
                SqlHelper.Param("@SendCode", sendCode));
        }
    }
}
