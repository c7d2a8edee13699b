/*
 * Holds two separate queries: Add appends a row to PhoneClearLog, and List reads the Transfer
 * table of delivery ways with their prices.
 */
namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 清空电话后的变更记录
    /// </summary>
    public class TransferData
    {
        public bool Add(string formCode, string changeType, decimal refundPrice)
        {
            // True when the insert reports at least one affected row.
            return SqlHelper.ExecuteNonQuery("insert into PhoneClearLog(FormCode, ChangeType, RefundPrice) values(@FormCode, @ChangeType, @RefundPrice)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ChangeType", changeType), SqlHelper.Param("@RefundPrice", refundPrice)) > 0;
        }

        /// <summary>
        /// 配送方式
        /// </summary>
        public System.Data.DataSet List()
        {
            return SqlHelper.ExecuteDataSet("select TransferID, TransferWay, TransferPrice from Transfer order by TransferID");
        }
    }
}
