/*
 * Writes and reads the log entries kept for an order in the OrderLog table. A single entry can be
 * added from loose values, or all entries held on an order can be inserted with one statement.
 * Entries for one order are read back oldest first.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单日志
    /// </summary>
    public class OrderLog
    {
        public void Add(long formCode, string operater, string ip, string logTxt)
        {
            SqlHelper.ExecuteNonQuery("insert into OrderLog(FormCode, Operater, IP, LogTxt) values(@FormCode, @Operater, @IP, @LogTxt)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Operater", operater), SqlHelper.Param("@IP", ip), SqlHelper.Param("@LogTxt", logTxt));
        }

        /// <summary>
        /// 写入订单上的所有日志 (一条语句)
        /// </summary>
        public void Add(OrderInfo order)
        {
            // Builds one multi-row insert so every log on the order is written in a single round
            // trip; LogType and LogTime are set here, while the single-entry Add leaves them to
            // the table.
            StringBuilder sql = new StringBuilder("insert into OrderLog(FormCode, Operater, IP, LogTxt, LogType, LogTime) values");
            List<SqlParameter> parms = new List<SqlParameter>();
            // Only one FormCode parameter is bound, and each row reuses it because all rows belong
            // to the same order.
            parms.Add(SqlHelper.Param("@FormCode", order.Id));
            for (int i = 0; i < order.Logs.Count; i++)
            {
                OrderLogInfo log = order.Logs[i];
                // Each row's other parameters carry the loop index as a suffix so their names stay
                // unique. With two logs the text becomes "values (@FormCode, @Operater0, …,
                // @LogTime0), (@FormCode, @Operater1, …, @LogTime1)": the first row is preceded by
                // a space and later rows by a comma.
                sql.Append(string.Format("{0}(@FormCode, @Operater{1}, @IP{1}, @LogTxt{1}, @LogType{1}, @LogTime{1})", i == 0 ? " " : ", ", i));
                parms.Add(SqlHelper.Param("@Operater" + i, log.Operater));
                parms.Add(SqlHelper.Param("@IP" + i, log.IP));
                parms.Add(SqlHelper.Param("@LogTxt" + i, log.LogTxt));
                // The enum is stored as its integer value.
                parms.Add(SqlHelper.Param("@LogType" + i, (int)log.LogType));
                parms.Add(SqlHelper.Param("@LogTime" + i, log.LogTime));
            }
            SqlHelper.ExecuteNonQuery(sql.ToString(), parms.ToArray());
        }

        public DataSet ListByFormCode(long formCode)
        {
            // LogID breaks ties between entries that share the same LogTime, which keeps the order
            // stable.
            return SqlHelper.ExecuteDataSet("select LogID, FormCode, Operater, IP, LogTxt, LogType, LogTime from OrderLog where FormCode = @FormCode order by LogTime, LogID",
                SqlHelper.Param("@FormCode", formCode));
        }
    }
}
