/*
 * Appends refund log entries and lists all entries of one refund in LogID order.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Finance
{
    public class RefundLog
    {
        /// <summary>
        /// The parameter type is fully qualified because this data class shares the name RefundLog
        /// with the model type.
        /// </summary>
        public void Add(Selnotec.ERP.Model.Financy.RefundLog log)
        {
            SqlHelper.ExecuteNonQuery("insert into RefundLog(RefundID, Operater, LogTxt, IP) values(@RefundID, @Operater, @LogTxt, @IP)",
                SqlHelper.Param("@RefundID", log.RefundID), SqlHelper.Param("@Operater", log.Operater), SqlHelper.Param("@LogTxt", log.LogTxt), SqlHelper.Param("@IP", log.IP));
        }

        public DataSet QueryByRefundID(int refundID)
        {
            return SqlHelper.ExecuteDataSet("select LogID, RefundID, Operater, LogTxt, IP, LogTime from RefundLog where RefundID = @RefundID order by LogID",
                SqlHelper.Param("@RefundID", refundID));
        }
    }
}
