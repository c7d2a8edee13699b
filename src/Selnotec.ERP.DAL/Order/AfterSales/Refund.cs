/*
 * Reads and writes refund slips in the Refund table and the vRefund view, including adds, edits,
 * status changes, filtered paging and exports, and lookups against returns forms and pre-refunds.
 * New rows go through the shared Columns, Values and Params lists into Insert.
 * CreateRefundByPreRefundId uses the same Columns list to copy rows from PreRefund. Every write
 * that also logs calls Finance.RefundLog().Add with the refund's ID, inside a unit of work from
 * ServiceLocator that is completed only after both steps succeed. AddWithoutUnitWork and
 * UpdateStatusWithoutUnitWork leave that to the caller. Status 0 is entered, 1 is processed and -1
 * is cancelled, as StatusWhere and FinanceEdit map them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Common;
using Selnotec.Domain.Repository;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退款单
    /// </summary>
    public class Refund
    {
        /// <summary>
        /// These 21 column names line up one for one with Values. They are also reused to copy rows
        /// from PreRefund, so PreRefund must carry columns with these same names.
        /// </summary>
        internal const string Columns = "FormCode, NoticeCode, RefundType, RefundTime, Refunder, RefundAddr, PostalCode, InputMan, InputManName, GatherSum, Remark, Phone, Mobile, Poundage, UserID, UserName, Type, BankName, OpenAccountBank, AccountNumber, ReturnsCode";
        /// <summary>
        /// Each placeholder here must match a name produced by Params, because Insert binds the
        /// values by parameter name.
        /// </summary>
        private const string Values = "@FormCode, @NoticeCode, @RefundType, @RefundTime, @Refunder, @RefundAddr, @PostalCode, @InputMan, @InputManName, @GatherSum, @Remark, @Phone, @Mobile, @Poundage, @UserID, @UserName, @Type, @BankName, @OpenAccountBank, @AccountNumber, @ReturnsCode";

        /// <summary>
        /// Inserts a refund with no returns code and no log row, and returns the new RefundID from
        /// Insert.
        /// </summary>
        public int Add(long formCode, string noticeCode, int refundType, DateTime refundTime, string refunder, string refundAddr, string postalCode, string inputMan, string inputManName, decimal gatherSum, string remark, string phone, string mobile, decimal poundage, int userID, string userName, int type, string bankName, string openAccountBank, string accountNumber)
        {
            return Insert("Refund", Params(formCode, noticeCode, refundType, refundTime, refunder, refundAddr, postalCode, inputMan, inputManName, gatherSum, remark, phone, mobile, poundage, userID, userName, type, bankName, openAccountBank, accountNumber, null));
        }

        /// <summary>
        /// 新增退款单及其日志, 在一个工作单元内
        /// </summary>
        public int Add(long formCode, string noticeCode, int refundType, DateTime refundTime, string refunder, string refundAddr, string postalCode, string inputMan, string inputManName, decimal gatherSum, string remark, string phone, string mobile, decimal poundage, int userID, string userName, int type, string bankName, string openAccountBank, string accountNumber, string returnsCode, Model.Financy.RefundLog modelRefundLog)
        {
            // Complete is reached only after both the insert and the log succeed; an exception
            // skips it and the using block disposes the unfinished work.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // Goes through AddWithoutUnitWork so that both add paths write exactly the same
                // refund and log rows.
                int id = AddWithoutUnitWork(formCode, noticeCode, refundType, refundTime, refunder, refundAddr, postalCode, inputMan, inputManName, gatherSum, remark, phone, mobile, poundage, userID, userName, type, bankName, openAccountBank, accountNumber, returnsCode, modelRefundLog);
                work.Complete();
                return id;
            }
        }

        /// <summary>
        /// 新增退款单及其日志, 由调用方的工作单元保证一致
        /// </summary>
        public int AddWithoutUnitWork(long formCode, string noticeCode, int refundType, DateTime refundTime, string refunder, string refundAddr, string postalCode, string inputMan, string inputManName, decimal gatherSum, string remark, string phone, string mobile, decimal poundage, int userID, string userName, int type, string bankName, string openAccountBank, string accountNumber, string returnsCode, Model.Financy.RefundLog modelRefundLog)
        {
            // The refund is inserted first because the log row needs the RefundID that this insert
            // returns.
            int id = Insert("Refund", Params(formCode, noticeCode, refundType, refundTime, refunder, refundAddr, postalCode, inputMan, inputManName, gatherSum, remark, phone, mobile, poundage, userID, userName, type, bankName, openAccountBank, accountNumber, returnsCode));
            // Changes the caller's log model in place, so the model must not be null.
            modelRefundLog.RefundID = id;
            new Finance.RefundLog().Add(modelRefundLog);
            return id;
        }

        /// <summary>
        /// Runs the same statement as UpdateStatus and opens no unit of work of its own.
        /// </summary>
        public void UpdateStatusWithoutUnitWork(int refundID, int status)
        {
            UpdateStatus(refundID, status);
        }

        /// <summary>
        /// 改变状态; 完成或取消时记完成时间
        /// </summary>
        public void UpdateStatus(int refundID, int status)
        {
            // The same @Status is used twice. Status 0 clears FinishTime, and any other value (1
            // or -1) stamps the current time. For example, status 1 sets FinishTime to now, and a
            // later status 0 sets it back to null.
            SqlHelper.ExecuteNonQuery("update Refund set Status = @Status, FinishTime = case when @Status = 0 then null else localtimestamp end where RefundID = @RefundID",
                SqlHelper.Param("@RefundID", refundID), SqlHelper.Param("@Status", status));
        }

        /// <summary>
        /// Both deletes go in one batch, and the log rows are removed first so that no RefundLog
        /// row is left pointing at the deleted refund.
        /// </summary>
        public void Delete(int refundID)
        {
            SqlHelper.ExecuteNonQuery("delete from RefundLog where RefundID = @RefundID; delete from Refund where RefundID = @RefundID", SqlHelper.Param("@RefundID", refundID));
        }

        /// <summary>
        /// 财务修改退款单, 并记日志
        /// </summary>
        public void Edit(int refundID, int refundType, DateTime refundTime, string refunder, string refundAddr, string postalCode, string inputMan, string inputManName, decimal gatherSum, string remark, string phone, string mobile, decimal poundage, int userID, string userName, string abnormityAnswer, int type, string bankName, string openAccountBank, string accountNumber, Model.Financy.RefundLog modelRefundLog)
        {
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // Placeholders 0 and null fill the form code, notice code and returns code. The
                // UPDATE text never names @FormCode, @NoticeCode or @ReturnsCode, so those columns
                // keep their stored values.
                SqlParameter[] parms = Params(0, null, refundType, refundTime, refunder, refundAddr, postalCode, inputMan, inputManName, gatherSum, remark, phone, mobile, poundage, userID, userName, type, bankName, openAccountBank, accountNumber, null);
                // Params yields 21 parameters. The array grows to 23 so the last two slots can
                // hold @RefundID and @AbnormityAnswer, which Params does not produce.
                Array.Resize(ref parms, parms.Length + 2);
                parms[parms.Length - 2] = SqlHelper.Param("@RefundID", refundID);
                parms[parms.Length - 1] = SqlHelper.Param("@AbnormityAnswer", abnormityAnswer);
                SqlHelper.ExecuteNonQuery("update Refund set RefundType = @RefundType, RefundTime = @RefundTime, Refunder = @Refunder, RefundAddr = @RefundAddr, PostalCode = @PostalCode, InputMan = @InputMan, InputManName = @InputManName, "
                    + "GatherSum = @GatherSum, Remark = @Remark, Phone = @Phone, Mobile = @Mobile, Poundage = @Poundage, UserID = @UserID, UserName = @UserName, AbnormityAnswer = @AbnormityAnswer, "
                    + "Type = @Type, BankName = @BankName, OpenAccountBank = @OpenAccountBank, AccountNumber = @AccountNumber where RefundID = @RefundID", parms);
                // The log is written after the update and inside the same unit of work, so the
                // edit and its log are completed together.
                modelRefundLog.RefundID = refundID;
                new Finance.RefundLog().Add(modelRefundLog);
                work.Complete();
            }
        }

        /// <summary>
        /// Returns an open reader over the view, which the caller owns and must dispose.
        /// </summary>
        public SqlDataReader View(int refundID)
        {
            return SqlHelper.ExecuteReader("select * from vRefund where RefundID = @RefundID", SqlHelper.Param("@RefundID", refundID));
        }

        /// <summary>
        /// condition is passed as raw SQL filter text to SqlHelper.Paging, with the newest refunds
        /// first; records and pages come back from Paging.
        /// </summary>
        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging("*", "vRefund", condition, "order by RefundID desc", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 按状态 (iIndex: 1 录入, 2 已处理, 3 已取消, 其它为全部) 和条件分页, 并合计退款金额
        /// </summary>
        public DataSet PagingByCondition(int iIndex, string condition, int pageSize, int pageNo, out int records, out int pages, out decimal totalGatherSum)
        {
            // For example, iIndex 1 with condition "UserID = 5" gives "Status = 0 and (UserID =
            // 5)".
            string where = StatusWhere(iIndex, condition);
            // The total covers the whole filtered set, not just the current page. coalesce makes
            // it 0 when no row matches.
            totalGatherSum = Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(GatherSum), 0) from vRefund" + (where.Length > 0 ? " where " + where : "")));
            // The same where text feeds both the total and the page, so they describe the same
            // rows.
            return SqlHelper.Paging("*", "vRefund", where, "order by RefundID desc", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// condition is raw SQL text appended after "where". Rows come out in ascending RefundID
        /// order, unlike the descending paging.
        /// </summary>
        public SqlDataReader GetReaderByCondition(string condition)
        {
            return SqlHelper.ExecuteReader("select * from vRefund" + Where(condition) + " order by RefundID");
        }

        public SqlDataReader GetReaderByCondition(int iIndex, string condition)
        {
            // Applies the same status mapping as the paging overload, with the rows in ascending
            // order.
            return SqlHelper.ExecuteReader("select * from vRefund" + Where(StatusWhere(iIndex, condition)) + " order by RefundID");
        }

        /// <summary>
        /// 导出退款客户信息
        /// </summary>
        public SqlDataReader ExportUser(string condition)
        {
            // Codedesc from the view is renamed RefundTypeName in the exported columns.
            return SqlHelper.ExecuteReader("select RefundID, FormCode, UserID, UserName, Refunder, Phone, Mobile, RefundAddr, PostalCode, Codedesc as RefundTypeName, BankName, OpenAccountBank, AccountNumber, GatherSum, StatusName from vRefund"
                + Where(condition) + " order by RefundID");
        }

        /// <summary>
        /// 导出退款单日志
        /// </summary>
        public SqlDataReader ExportUserLog(string condition)
        {
            // The inner join drops refunds that have no log rows. Each refund repeats once per log
            // row, ordered by refund and then by LogID.
            return SqlHelper.ExecuteReader("select r.RefundID, r.FormCode, r.UserName, r.GatherSum, l.Operater, l.LogTxt, l.IP, l.LogTime from (select * from vRefund" + Where(condition)
                + ") r inner join RefundLog l on l.RefundID = r.RefundID order by r.RefundID, l.LogID");
        }

        /// <summary>
        /// 退换货单各明细的退货原因
        /// </summary>
        public DataTable GetReturnsDetailReason(string returnsCode)
        {
            // Both reason IDs are compared as text. The left join keeps detail lines whose reason
            // is not found, with a null Reason.
            return SqlHelper.ExecuteDataTable("select d.ProductCode, rr.Reason from ReturnsDetail d left join ReturnReason rr on cast(rr.ReasonID as varchar) = cast(d.ReasonID as varchar) where d.ReturnsCode = @ReturnsCode order by d.ProductCode",
                SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        /// <summary>
        /// 有退换货单的退款, 附退货运费, 供物流到付差价审批
        /// </summary>
        public DataTable GetReaderTransferForExcelByCondition(string condition)
        {
            // The inner join keeps only refunds whose ReturnsCode matches a ReturnsForm row, so
            // refunds without a returns code drop out.
            return SqlHelper.ExecuteDataTable("select r.RefundID, r.FormCode, r.ReturnsCode, r.UserName, r.GatherSum, f.TransferPrice, r.CreateTime, r.StatusName from (select * from vRefund"
                + Where(condition) + ") r inner join ReturnsForm f on f.ReturnsCode = r.ReturnsCode order by r.RefundID");
        }

        /// <summary>
        /// 财务处理退款: iIndex 1 取消退款, 2 完成核款; 并记日志
        /// </summary>
        public void FinanceEdit(int iIndex, int refundID, string abnormityDesc, string remarkFinance, decimal money, decimal handlingCharge, string refundBank, Model.Financy.RefundLog modelRefundLog, int userID)
        {
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // iIndex 1 sets Status -1 and keeps the old CheckMoney, HandlingCharge and
                // RefundBank. Any other value sets Status 1 and writes those three. FinishTime,
                // AbnormityDesc, RemarkFinance and FinanceUserID are written in both cases. For
                // example, iIndex 2 with money 100 gives Status 1 and CheckMoney 100.
                SqlHelper.ExecuteNonQuery("update Refund set Status = case when @Index = 1 then -1 else 1 end, AbnormityDesc = @AbnormityDesc, RemarkFinance = @RemarkFinance, "
                    + "CheckMoney = case when @Index = 1 then CheckMoney else @CheckMoney end, HandlingCharge = case when @Index = 1 then HandlingCharge else @HandlingCharge end, "
                    + "RefundBank = case when @Index = 1 then RefundBank else @RefundBank end, FinanceUserID = @FinanceUserID, FinishTime = localtimestamp where RefundID = @RefundID",
                    SqlHelper.Param("@Index", iIndex), SqlHelper.Param("@RefundID", refundID), SqlHelper.Param("@AbnormityDesc", abnormityDesc), SqlHelper.Param("@RemarkFinance", remarkFinance),
                    SqlHelper.Param("@CheckMoney", money), SqlHelper.Param("@HandlingCharge", handlingCharge), SqlHelper.Param("@RefundBank", refundBank), SqlHelper.Param("@FinanceUserID", userID));
                // The log is written after the update, in the same unit of work.
                modelRefundLog.RefundID = refundID;
                new Finance.RefundLog().Add(modelRefundLog);
                work.Complete();
            }
        }

        /// <summary>
        /// 退换货单生成退款单所需的信息
        /// </summary>
        public SqlDataReader GetRefundInfoByReturnCode(string returnsCode)
        {
            // NewFormCode falls back to FormCode when it is null. The inner join yields no row for
            // a returns form without a matching order, while the left join keeps the row with a
            // null RefundTypeName when the type is unknown.
            return SqlHelper.ExecuteReader("select coalesce(f.NewFormCode, f.FormCode) as NewFormCode, f.NoticeCode, f.RefundType, t.Codedesc as RefundTypeName, o.Address, o.Postalcode, "
                + "f.ReturnMoney as ReturnsMoney, o.Phone, o.MobilePhone, o.UserID from ReturnsForm f inner join OrderForm o on o.FormCode = f.FormCode "
                + "left join RefundType t on t.RefundTypeID = f.RefundType where f.ReturnsCode = @ReturnsCode", SqlHelper.Param("@ReturnsCode", returnsCode));
        }

        /// <summary>
        /// 退换货单的运费是否未录入
        /// </summary>
        public bool IsFreightInput(string returnsCode)
        {
            // Returns true when a matching returns form has a null TransferPrice. It returns false
            // both when the price is set and when no form matches.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnsForm where ReturnsCode = @ReturnsCode and TransferPrice is null", SqlHelper.Param("@ReturnsCode", returnsCode))) > 0;
        }

        /// <summary>
        /// 订单最近的退款单, 没有时为 0
        /// </summary>
        public int GetRefundId(long formCode)
        {
            // Takes the highest RefundID for the order. coalesce turns "no refunds" into 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(max(RefundID), 0) from Refund where FormCode = @FormCode", SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 退换货单的退货运费
        /// </summary>
        public decimal FreightMoney(string returnsCode)
        {
            // Adds up TransferPrice over the matching forms, and gives 0 when none match or all
            // prices are null.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(TransferPrice), 0) from ReturnsForm where ReturnsCode = @ReturnsCode", SqlHelper.Param("@ReturnsCode", returnsCode)));
        }

        public bool IsExistRefund(string returnsCode)
        {
            // Cancelled refunds (-1) are ignored; entered and processed refunds both count.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Refund where ReturnsCode = @ReturnsCode and Status <> -1", SqlHelper.Param("@ReturnsCode", returnsCode))) > 0;
        }

        /// <summary>
        /// 修改退换货单未处理退款单的金额并给它记日志, 返回其退款单ID
        /// </summary>
        public int UpdateRefund(string returnsCode, decimal backMoney, string inputMan, string inputManName, Model.Financy.RefundLog modelRefundLog)
        {
            // One statement updates only the entered (status 0) refunds for the returns code. It
            // then inserts one log row per updated refund, using the model's Operater, LogTxt and
            // IP, and returns the updated RefundID.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with r as (update Refund set GatherSum = @GatherSum, InputMan = @InputMan, InputManName = @InputManName where ReturnsCode = @ReturnsCode and Status = 0 returning RefundID) "
                + "insert into RefundLog(RefundID, Operater, LogTxt, IP) select RefundID, @Operater, @LogTxt, @IP from r returning RefundID",
                SqlHelper.Param("@ReturnsCode", returnsCode), SqlHelper.Param("@GatherSum", backMoney), SqlHelper.Param("@InputMan", inputMan), SqlHelper.Param("@InputManName", inputManName),
                SqlHelper.Param("@Operater", modelRefundLog.Operater), SqlHelper.Param("@LogTxt", modelRefundLog.LogTxt), SqlHelper.Param("@IP", modelRefundLog.IP)));
        }

        /// <summary>
        /// 退换货单在订单上的有效退款金额
        /// </summary>
        public decimal GetRefundMoney(string returnsCode, long formId)
        {
            // Sums GatherSum over non-cancelled refunds that match both the returns code and the
            // order, or 0 when none match.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(GatherSum), 0) from Refund where ReturnsCode = @ReturnsCode and FormCode = @FormCode and Status <> -1",
                SqlHelper.Param("@ReturnsCode", returnsCode), SqlHelper.Param("@FormCode", formId)));
        }

        /// <summary>
        /// 与该退换货单同属一张通知单的所有退换货单在订单上的有效退款金额
        /// </summary>
        public decimal GetRefundMoneyByUnit(string returnsCode, long formId)
        {
            // The subquery finds the NoticeCode of the given returns form, and the sum spans every
            // returns form with that notice code on this order. For example, forms A and B share a
            // notice, with refunds of 30 and 20, giving 50. An unknown returns code matches
            // nothing and gives 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(r.GatherSum), 0) from Refund r inner join ReturnsForm f on f.ReturnsCode = r.ReturnsCode "
                + "where f.NoticeCode = (select NoticeCode from ReturnsForm where ReturnsCode = @ReturnsCode) and r.FormCode = @FormCode and r.Status <> -1",
                SqlHelper.Param("@ReturnsCode", returnsCode), SqlHelper.Param("@FormCode", formId)));
        }

        /// <summary>
        /// 由下传退款单生成退款单, 下传退款单置为已处理 (一条语句)
        /// </summary>
        public void CreateRefundByPreRefundId(string preRefundId)
        {
            // Both statements filter on Status = 0. The insert runs first, while the pre-refund is
            // still unprocessed, and a pre-refund already at 1 is neither copied again nor
            // changed. The ID text is cast to integer in SQL, so text that is not numeric raises a
            // database error.
            SqlHelper.ExecuteNonQuery("insert into Refund(" + Columns + ") select " + Columns + " from PreRefund where RefundID = cast(@ID as integer) and Status = 0; "
                + "update PreRefund set Status = 1, FinishTime = localtimestamp where RefundID = cast(@ID as integer) and Status = 0", SqlHelper.Param("@ID", preRefundId));
        }

        /// <summary>
        /// The table name is concatenated into the text. The statement returns the generated
        /// RefundID, which Convert turns into an int.
        /// </summary>
        internal static int Insert(string table, SqlParameter[] parms)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into " + table + "(" + Columns + ") values(" + Values + ") returning RefundID", parms));
        }

        /// <summary>
        /// The parameter names must match the placeholders in Values. The order follows Columns for
        /// readability.
        /// </summary>
        internal static SqlParameter[] Params(long formCode, string noticeCode, int refundType, DateTime refundTime, string refunder, string refundAddr, string postalCode, string inputMan, string inputManName, decimal gatherSum, string remark, string phone, string mobile, decimal poundage, int userID, string userName, int type, string bankName, string openAccountBank, string accountNumber, string returnsCode)
        {
            return new SqlParameter[] { SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@NoticeCode", noticeCode), SqlHelper.Param("@RefundType", refundType), SqlHelper.Param("@RefundTime", refundTime),
                SqlHelper.Param("@Refunder", refunder), SqlHelper.Param("@RefundAddr", refundAddr), SqlHelper.Param("@PostalCode", postalCode), SqlHelper.Param("@InputMan", inputMan),
                SqlHelper.Param("@InputManName", inputManName), SqlHelper.Param("@GatherSum", gatherSum), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Phone", phone),
                SqlHelper.Param("@Mobile", mobile), SqlHelper.Param("@Poundage", poundage), SqlHelper.Param("@UserID", userID), SqlHelper.Param("@UserName", userName), SqlHelper.Param("@Type", type),
                SqlHelper.Param("@BankName", bankName), SqlHelper.Param("@OpenAccountBank", openAccountBank), SqlHelper.Param("@AccountNumber", accountNumber), SqlHelper.Param("@ReturnsCode", returnsCode) };
        }

        /// <summary>
        /// Null or empty gives an empty string; otherwise "Status = 1" becomes " where Status = 1".
        /// </summary>
        internal static string Where(string condition)
        {
            return string.IsNullOrEmpty(condition) ? "" : " where " + condition;
        }

        /// <summary>
        /// Returns a filter without the "where" keyword. Examples: (2, "") gives "Status = 1"; (4,
        /// "a or b") gives "a or b"; (3, "a or b") gives "Status = -1 and (a or b)". The
        /// parentheses keep an OR in condition from escaping the status filter.
        /// </summary>
        private static string StatusWhere(int iIndex, string condition)
        {
            string status = iIndex == 1 ? "Status = 0" : iIndex == 2 ? "Status = 1" : iIndex == 3 ? "Status = -1" : "";
            if (string.IsNullOrEmpty(condition))
            {
                return status;
            }
            return status.Length == 0 ? condition : status + " and (" + condition + ")";
        }
    }
}
