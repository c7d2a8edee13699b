/*
 * Creates payment notices and moves them through their status lifecycle. Add inserts the PayInfo
 * row and, in the same statement, attaches free purchase balance details and prepay details to it.
 * Approval moves a notice from 0 to 1, failure moves it from 0 to -1 and releases what was
 * attached, and ChargeContractFinish moves it from 1 to 2. Each status update is guarded by the
 * current status, so repeating a call or calling it out of order changes nothing. The read methods
 * share one column list and use ReadList to build the model objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.PO;

namespace Selnotec.ERP.DAL.PO
{
    /// <summary>
    /// 付款申请(通知)单 (Status: 0 待审批, 1 已审批, 2 已冲账确认, -1 处理失败; PayType: Balance 结算, Invoice 报销发票, Prepay 预付)
    /// </summary>
    public class PayNotice
    {
        /// <summary>
        /// Column list shared by every query that feeds ReadList, which reads these columns by
        /// name.
        /// </summary>
        private const string Fields = "select PayInfoId, SerialNo, SupplierID, ContractCode, PayType, ShouldMoney, Status, Recorder, RecordTime, Remarks from PayInfo ";

        /// <summary>
        /// 写入付款单, 并把采购结算明细和预付明细挂到它下面
        /// </summary>
        public void Add(PayNoticeInfo info, List<string> purchaseCode, List<string> prePayDetail)
        {
            // The insert and both updates run as one statement. Balance details are attached only
            // while their PayInfoId is null, so rows already held by another notice stay there;
            // prepay details are attached by ID without that check. Prepay IDs arrive as strings
            // and are cast to integers, so a non-numeric entry makes the whole statement fail.
            // Null lists attach nothing.
            DataRow row = SqlHelper.ExecuteDataTable(
                "with m as (insert into PayInfo(SupplierID, ContractCode, PayType, ShouldMoney, Recorder, Remarks) values(@SupplierID, @ContractCode, @PayType, @ShouldMoney, @Recorder, @Remarks) returning PayInfoId, SerialNo, RecordTime), " +
                "b as (update PurchaseBalanceDetail d set PayInfoId = m.PayInfoId from m where d.PurchaseCode = any(@PurchaseCodes) and d.PayInfoId is null returning 1), " +
                "p as (update PrePayDetail d set PayInfoId = m.PayInfoId from m where d.ID = any(cast(@PrePays as integer[])) returning 1) " +
                "select PayInfoId, SerialNo, RecordTime from m",
                SqlHelper.Param("@SupplierID", info.SupplierID), SqlHelper.Param("@ContractCode", info.ContractCode), SqlHelper.Param("@PayType", info.PayType),
                SqlHelper.Param("@ShouldMoney", info.ShouldMoney), SqlHelper.Param("@Recorder", info.Recorder), SqlHelper.Param("@Remarks", info.Remarks),
                SqlHelper.Param("@PurchaseCodes", (purchaseCode ?? new List<string>()).ToArray()), SqlHelper.Param("@PrePays", (prePayDetail ?? new List<string>()).ToArray())).Rows[0];
            // PayInfoId, SerialNo and RecordTime are not supplied by the insert, so the values the
            // database produced are copied back into info for the caller.
            info.PayInfoId = (int)row["PayInfoId"];
            info.SerialNo = (string)row["SerialNo"];
            info.RecordTime = (DateTime)row["RecordTime"];
        }

        public IList<PayNoticeInfo> GetApprovedPayInfoBySupplier(int supplierId)
        {
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where SupplierID = @SupplierID and Status = 1 order by PayInfoId", SqlHelper.Param("@SupplierID", supplierId)));
        }

        public IList<PayNoticeInfo> GetConfirmedPayInfoBySupplier(int supplierId)
        {
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where SupplierID = @SupplierID and Status = 2 order by PayInfoId", SqlHelper.Param("@SupplierID", supplierId)));
        }

        /// <summary>
        /// 尚未冲账确认的报销发票付款单
        /// </summary>
        public IList<PayNoticeInfo> GetConfirmInvoicePayInfoBySupplier(int supplierId)
        {
            // Status 0 or 1 means invoice notices that are neither confirmed nor failed.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where SupplierID = @SupplierID and PayType = 'Invoice' and Status in (0, 1) order by PayInfoId", SqlHelper.Param("@SupplierID", supplierId)));
        }

        /// <summary>
        /// status: 逗号分隔的状态码
        /// </summary>
        public IList<PayNoticeInfo> GetInvoicePayInfoBySupplierAndStatus(int supplierId, string status)
        {
            // The comma list becomes an integer array, e.g. "1,2" matches approved and confirmed
            // notices; a non-integer piece makes the cast fail.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where SupplierID = @SupplierID and PayType = 'Invoice' and Status = any(cast(string_to_array(@Status, ',') as integer[])) order by PayInfoId",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@Status", status)));
        }

        public IList<PayNoticeInfo> GetApprovedPayInfoByContract(string contractCode)
        {
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where ContractCode = @ContractCode and Status = 1 order by PayInfoId", SqlHelper.Param("@ContractCode", contractCode)));
        }

        /// <summary>
        /// 清除打印记录, 使单据可以再次打印
        /// </summary>
        public void PrintAgain(List<string> ids)
        {
            // IDs arrive as strings and are cast to integers; print log rows are matched through
            // the notices' serial numbers.
            SqlHelper.ExecuteNonQuery("delete from PayInfoPrintLog where PayInfoSerialNo in (select SerialNo from PayInfo where PayInfoId = any(cast(@Ids as integer[])))", SqlHelper.Param("@Ids", ids.ToArray()));
        }

        public DataTable GetPurchaseDetail(int noticeId)
        {
            // The left join keeps balance rows whose purchase is missing, with PurchaseTime null.
            return SqlHelper.ExecuteDataTable("select b.PurchaseCode, b.ContractCode, b.Money, p.PurchaseTime from PurchaseBalanceDetail b left join Purchase p on p.PurchaseCode = b.PurchaseCode where b.PayInfoId = @PayInfoId order by b.ID",
                SqlHelper.Param("@PayInfoId", noticeId));
        }

        public void SettleBalanceApprove(int payInfoId, string oper)
        {
            SqlHelper.ExecuteNonQuery("update PayInfo set Status = 1, Confirmer = @Oper, ConfirmTime = getdate() where PayInfoId = @PayInfoId and Status = 0",
                SqlHelper.Param("@PayInfoId", payInfoId), SqlHelper.Param("@Oper", oper));
        }

        /// <summary>
        /// 处理失败: 释放其下的结算明细和预付明细
        /// </summary>
        public void SettleBalanceDefault(int payInfoId)
        {
            // Only the status change checks for status 0; the two releases run either way.
            // Released details have PayInfoId null again, so a later Add can attach them.
            SqlHelper.ExecuteNonQuery("update PayInfo set Status = -1 where PayInfoId = @PayInfoId and Status = 0; " +
                "update PurchaseBalanceDetail set PayInfoId = null where PayInfoId = @PayInfoId; update PrePayDetail set PayInfoId = null where PayInfoId = @PayInfoId",
                SqlHelper.Param("@PayInfoId", payInfoId));
        }

        /// <summary>
        /// 报销确认: 付款单审批, 其下发票置为已付款
        /// </summary>
        public bool SettleInvoiceApprove(int payInfoId, string oper)
        {
            // Returns true only when the notice was an Invoice notice in status 0. Its invoices
            // still in status 0 become 2, and cancelled ones keep -1.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(
                "with u as (update PayInfo set Status = 1, Confirmer = @Oper, ConfirmTime = getdate() where PayInfoId = @PayInfoId and PayType = 'Invoice' and Status = 0 returning PayInfoId), " +
                "i as (update Invoice v set Status = 2 from u where v.PayInfoId = u.PayInfoId and v.Status = 0 returning 1) select count(*) from u",
                SqlHelper.Param("@PayInfoId", payInfoId), SqlHelper.Param("@Oper", oper))) > 0;
        }

        public bool SettleInvoiceDefault(int payInfoId)
        {
            // Returns true only for an Invoice notice in status 0. Detaching its invoices removes
            // them from GetInvoiceByPayInfoId, and their status is left as it was.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(
                "with u as (update PayInfo set Status = -1 where PayInfoId = @PayInfoId and PayType = 'Invoice' and Status = 0 returning PayInfoId), " +
                "i as (update Invoice v set PayInfoId = null from u where v.PayInfoId = u.PayInfoId returning 1) select count(*) from u",
                SqlHelper.Param("@PayInfoId", payInfoId))) > 0;
        }

        /// <summary>
        /// 已审批的付款单冲账完成
        /// </summary>
        public void ChargeContractFinish(int payInfoId)
        {
            // Only an approved notice (status 1) becomes confirmed (2).
            SqlHelper.ExecuteNonQuery("update PayInfo set Status = 2 where PayInfoId = @PayInfoId and Status = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        private static IList<PayNoticeInfo> ReadList(DataTable t)
        {
            List<PayNoticeInfo> list = new List<PayNoticeInfo>();
            foreach (DataRow row in t.Rows)
            {
                // ContractCode, Recorder and Remarks go through ToString, so a database null
                // becomes an empty string. The other columns are cast directly and must be
                // non-null and of exactly these types.
                list.Add(new PayNoticeInfo { PayInfoId = (int)row["PayInfoId"], SerialNo = (string)row["SerialNo"], SupplierID = (int)row["SupplierID"], ContractCode = row["ContractCode"].ToString(),
                    PayType = (string)row["PayType"], ShouldMoney = (decimal)row["ShouldMoney"], Status = (int)row["Status"], Recorder = row["Recorder"].ToString(),
                    RecordTime = (DateTime)row["RecordTime"], Remarks = row["Remarks"].ToString() });
            }
            return list;
        }
    }
}
