/*
 * Reads and settles phone-bank payment records in PhoneBankCredit, with every query scoped to one
 * channel index. Pending records (Status 0) are listed for finance, then PhoneBankUpdate settles
 * each one and logs the outcome to PhoneBankIO in the same statement.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 电话银行支付, index 为银行通道
    /// </summary>
    public class PhoneBankData
    {
        /// <summary>
        /// Shared column list for the pending-list and paging queries, so both return the same
        /// shape.
        /// </summary>
        private const string Fields = "CreditID, FormCode, CreditCard, IDCard, ExpiryDate, Type, PaymentType, Status, CreateTime, NoPayPrice, FailureReason";

        public bool PhoneBankQueryByOrder(int index, long formCode)
        {
            // True when any credit record, in any status, exists for this order on this channel.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from PhoneBankCredit where BankIndex = @BankIndex and FormCode = @FormCode",
                SqlHelper.Param("@BankIndex", index), SqlHelper.Param("@FormCode", formCode))) > 0;
        }

        /// <summary>
        /// 财务待处理的记录
        /// </summary>
        public DataSet PhoneBankQueryByFinance(int index, string type)
        {
            return SqlHelper.ExecuteDataSet("select " + Fields + " from PhoneBankCredit where BankIndex = @BankIndex and Type = @Type and Status = 0 order by CreditID",
                SqlHelper.Param("@BankIndex", index), SqlHelper.Param("@Type", type));
        }

        /// <summary>
        /// 处理待处理的记录: 无失败原因为成功(1), 否则失败(2); 同时记录导入日志
        /// </summary>
        public bool PhoneBankUpdate(int index, int creditID, string oper, string ip, string failureReason)
        {
            // The update only matches a record still at Status 0, and the insert copies one log
            // row per updated row, so settling the same CreditID twice changes nothing and returns
            // false. A null or empty failureReason gives Status 1; a reason such as "declined"
            // gives Status 2.
            return SqlHelper.ExecuteNonQuery("with c as (update PhoneBankCredit set Status = case when coalesce(@FailureReason, '') = '' then 1 else 2 end, FailureReason = @FailureReason, UpdateTime = localtimestamp"
                + " where BankIndex = @BankIndex and CreditID = @CreditID and Status = 0 returning CreditID, FormCode, Status)"
                + " insert into PhoneBankIO(BankIndex, CreditID, FormCode, Status, FailureReason, Operator, IP) select @BankIndex, CreditID, FormCode, Status, @FailureReason, @Operator, @IP from c",
                SqlHelper.Param("@BankIndex", index), SqlHelper.Param("@CreditID", creditID), SqlHelper.Param("@Operator", oper),
                SqlHelper.Param("@IP", ip), SqlHelper.Param("@FailureReason", failureReason)) > 0;
        }

        public DataSet PhoneBankIOQuery(int index, long formCode)
        {
            return SqlHelper.ExecuteDataSet("select ID, CreditID, FormCode, Status, FailureReason, Operator, IP, LogTime from PhoneBankIO where BankIndex = @BankIndex and FormCode = @FormCode order by ID",
                SqlHelper.Param("@BankIndex", index), SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet PagingByCondition(int index, string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // A null or empty condition leaves only the channel filter; otherwise it is joined
            // with " and " as raw SQL. records and pages are filled by SqlHelper.Paging.
            return SqlHelper.Paging(Fields, "PhoneBankCredit", "BankIndex = @BankIndex" + (string.IsNullOrEmpty(condition) ? "" : " and " + condition),
                "order by CreditID desc", pageSize, pageNo, out records, out pages, SqlHelper.Param("@BankIndex", index));
        }
    }
}
