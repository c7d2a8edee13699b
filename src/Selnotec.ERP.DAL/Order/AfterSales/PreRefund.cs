/*
 * Records refunds to be passed down in PreRefund and reads them through the vPreRefund view. Add
 * writes the refund row and its log row inside one unit of work obtained from the service locator.
 * Before the log row is written, it is linked to the new RefundID. A refund counts as cancelled
 * when its Status is -1: UpdatePreRefundStatusCancel sets that value, and IsNeedInput ignores such
 * rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Common;
using Selnotec.Domain.Repository;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 下传退款单
    /// </summary>
    public class PreRefund
    {
        /// <summary>
        /// 新增下传退款单及其日志, 在一个工作单元内
        /// </summary>
        public int Add(long formCode, string noticeCode, int refundType, DateTime refundTime, string refunder, string refundAddr, string postalCode, string inputMan, string inputManName, decimal gatherSum, string remark, string phone, string mobile, decimal poundage, int userID, string userName, int type, string bankName, string openAccountBank, string accountNumber, string returnsCode, Model.Financy.RefundLog modelRefundLog)
        {
            // Complete is called only after both inserts return, so an exception from either
            // leaves the unit of work disposed without completion.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                int id = Refund.Insert("PreRefund", Refund.Params(formCode, noticeCode, refundType, refundTime, refunder, refundAddr, postalCode, inputMan, inputManName, gatherSum, remark, phone, mobile, poundage, userID, userName, type, bankName, openAccountBank, accountNumber, returnsCode));
                // The log must carry the new id before it is added. A null modelRefundLog throws
                // here, after the refund row has been inserted.
                modelRefundLog.RefundID = id;
                new Finance.RefundLog().Add(modelRefundLog);
                work.Complete();
                return id;
            }
        }

        /// <summary>
        /// 退换货单是否还需录入下传退款单 (没有未取消的)
        /// </summary>
        public bool IsNeedInput(string returnsCode)
        {
            // True when there are no PreRefund rows for the returns code, or when all of them are
            // cancelled. For example, two rows that both have Status -1 give true.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from PreRefund where ReturnsCode = @ReturnsCode and Status <> -1", SqlHelper.Param("@ReturnsCode", returnsCode))) == 0;
        }

        public DataTable GetPreRefundsByCondition(string condition)
        {
            return SqlHelper.ExecuteDataTable("select * from vPreRefund" + Refund.Where(condition) + " order by RefundID");
        }

        public DataTable PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Only the first table of the paging result is returned, with the newest refunds
            // first.
            return SqlHelper.Paging("*", "vPreRefund", condition, "order by RefundID desc", pageSize, pageNo, out records, out pages).Tables[0];
        }

        public void UpdatePreRefundStatusCancel(string refundId)
        {
            // refundId travels as a string and is cast to integer in SQL, so a non-numeric value
            // fails in the database. FinishTime records when the cancellation happened.
            SqlHelper.ExecuteNonQuery("update PreRefund set Status = -1, FinishTime = localtimestamp where RefundID = cast(@RefundID as integer)", SqlHelper.Param("@RefundID", refundId));
        }

        /// <summary>
        /// 退换货申请 (退换货单号) 的最近一张下传退款单
        /// </summary>
        public SqlDataReader GetByApplicationId(string applicationId)
        {
            // applicationId is matched against ReturnsCode, and the highest RefundID is taken as
            // the latest. The caller should dispose the reader.
            return SqlHelper.ExecuteReader("select * from vPreRefund where ReturnsCode = @ReturnsCode order by RefundID desc limit 1", SqlHelper.Param("@ReturnsCode", applicationId));
        }

        public SqlDataReader View(string refundId)
        {
            // The same string-to-integer cast as the cancel method applies, so a non-numeric id
            // fails in the database rather than returning no row.
            return SqlHelper.ExecuteReader("select * from vPreRefund where RefundID = cast(@RefundID as integer)", SqlHelper.Param("@RefundID", refundId));
        }
    }
}
