/*
 * Stores supplier invoices and finds what is still to be invoiced or deducted. A master invoice
 * row and its sub-invoices are written in one statement, together with the purchase codes it
 * settles. Those InvoiceNotice links are what GetUnpaid checks to decide whether a purchase still
 * needs an invoice. Cancel marks invoices -1 instead of deleting them, and every reader skips -1
 * rows, so cancelling an invoice makes its purchases show as unpaid again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.PO;

namespace Selnotec.ERP.DAL.PO
{
    /// <summary>
    /// 供应商发票 (Status: 0 正常, 2 已付款, -1 作废); 子发票的 ParentID 指向主记录
    /// </summary>
    public class Invoice
    {
        /// <summary>
        /// Shared head of both GetUnpaid queries; it ends with "and " so each caller appends its
        /// own filter plus the group by. A purchase counts when it has a PurchaseTime and no
        /// InvoiceNotice link to an invoice that is not cancelled. Money sums UnitPrice * Amount
        /// over its details, e.g. details 2 × 10 and 3 × 5 give 35; the inner join drops purchases
        /// with no detail rows.
        /// </summary>
        private const string Unpaid = "select p.PurchaseCode, p.SupplierID, p.ContractCode, p.PurchaseTime, sum(d.UnitPrice * d.Amount) as Money from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode " +
            "where p.PurchaseTime is not null and not exists (select 1 from InvoiceNotice n join Invoice i on i.ID = n.InvoiceID where n.PurchaseCode = p.PurchaseCode and i.Status <> -1) and ";

        /// <summary>
        /// 主记录、各张子发票和所结算的入库通知单一起写入
        /// </summary>
        public bool Insert(InvoiceInfo info, List<string> notices, string oper)
        {
            // The master insert, the sub-invoice inserts and the notice links run as one
            // statement, so they succeed or fail together. Sub rows pair Nos and Moneys by
            // position and take ParentID from the new master ID. A PayInfoId of 0 is stored as
            // null, and distinct drops repeated purchase codes. SubList must not be null; a null
            // notices list inserts no links.
            info.ID = Convert.ToInt32(SqlHelper.ExecuteScalar(
                "with m as (insert into Invoice(SupplierID, InvoiceNo, ShouldMoney, Money, PayInfoId, Recorder) values(@SupplierID, @InvoiceNo, @ShouldMoney, @Money, nullif(@PayInfoId, 0), @Oper) returning ID), " +
                "s as (insert into Invoice(ParentID, SupplierID, InvoiceNo, Money, PayInfoId, Recorder) select m.ID, @SupplierID, x.No, x.Money, nullif(@PayInfoId, 0), @Oper from m, unnest(@Nos, @Moneys) as x(No, Money) returning 1), " +
                "n as (insert into InvoiceNotice(InvoiceID, PurchaseCode) select distinct m.ID, unnest(@Notices) from m returning 1) " +
                "select ID from m",
                SqlHelper.Param("@SupplierID", info.SupplierID), SqlHelper.Param("@InvoiceNo", info.InvoiceNo), SqlHelper.Param("@ShouldMoney", info.ShouldMoney), SqlHelper.Param("@Money", info.Money),
                SqlHelper.Param("@PayInfoId", info.PayInfoId), SqlHelper.Param("@Oper", oper),
                SqlHelper.Param("@Nos", info.SubList.ConvertAll(delegate(InvoiceInfo s) { return s.InvoiceNo; }).ToArray()),
                SqlHelper.Param("@Moneys", info.SubList.ConvertAll(delegate(InvoiceInfo s) { return s.Money; }).ToArray()),
                SqlHelper.Param("@Notices", (notices ?? new List<string>()).ToArray())));
            return info.ID > 0;
        }

        /// <summary>
        /// 供应商已入库、尚未开票的入库通知单
        /// </summary>
        public DataTable GetUnpaid(int supplierId)
        {
            return SqlHelper.ExecuteDataTable(Unpaid + "p.SupplierID = @SupplierID group by p.PurchaseCode, p.SupplierID, p.ContractCode, p.PurchaseTime order by p.PurchaseCode", SqlHelper.Param("@SupplierID", supplierId));
        }

        public DataTable GetUnpaid(string contractCode)
        {
            return SqlHelper.ExecuteDataTable(Unpaid + "p.ContractCode = @ContractCode group by p.PurchaseCode, p.SupplierID, p.ContractCode, p.PurchaseTime order by p.PurchaseCode", SqlHelper.Param("@ContractCode", contractCode));
        }

        /// <summary>
        /// Returns only master invoices (ParentID null) that are not cancelled.
        /// </summary>
        public DataTable GetInvoiceByPayInfoId(int payInfoId)
        {
            return SqlHelper.ExecuteDataTable("select ID, SupplierID, InvoiceNo, ShouldMoney, Money, Status, Recorder, RecordTime from Invoice where PayInfoId = @PayInfoId and ParentID is null and Status <> -1 order by ID",
                SqlHelper.Param("@PayInfoId", payInfoId));
        }

        /// <summary>
        /// 供应商各合同尚未扣完的扣款条款
        /// </summary>
        public DataTable GetDeductionTerms(int supplierId)
        {
            // Balance is what remains to deduct, e.g. 1000 - 300 = 700; terms already fully
            // deducted drop out.
            return SqlHelper.ExecuteDataTable("select t.ID, t.ContractCode, k.Name as TermName, t.ShouldMoney, t.AlreadyMoney, t.ShouldMoney - t.AlreadyMoney as Balance " +
                "from ContractTermDetail t join TermDict k on k.ID = t.TermId join Contract c on c.Code = t.ContractCode where c.SupplierID = @SupplierID and k.IsDeduction and t.ShouldMoney > t.AlreadyMoney order by t.ID",
                SqlHelper.Param("@SupplierID", supplierId));
        }

        /// <summary>
        /// A master ID also cancels its sub-invoices through ParentID, while a sub-invoice ID
        /// cancels only itself. Links in InvoiceNotice are kept, but GetUnpaid ignores cancelled
        /// invoices.
        /// </summary>
        public void Cancel(int[] ids)
        {
            SqlHelper.ExecuteNonQuery("update Invoice set Status = -1 where ID = any(@Ids) or ParentID = any(@Ids)", SqlHelper.Param("@Ids", ids));
        }
    }
}
