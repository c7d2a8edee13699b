/*
 * Manages red-crash documents that revise the unit price, amount and broken amount on a purchase
 * invoice's detail lines. GetInvoiceInfo loads the current lines. MakeRedCrashCode inserts the
 * header and returns its generated code. That code must exist before RecordRedCrashMaster, which
 * only updates, and before RecordRedCrashDetail, which logs before and after values per product.
 * ExamingAndApprove advances the status one level at a time. At level 2 it copies the detail rows'
 * after values into PurchaseDetail, so details must be recorded before final approval. The other
 * readers list pending, approved and printable data, and DelRedCrash removes a document.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Supplier
{
    /// <summary>
    /// 冲红单: 修改进货单(发票)明细的单价和数量 (ExamingStatus: 0 未审核, 1 已审核, 2 已审批)
    /// </summary>
    public class RedCrash
    {
        /// <summary>
        /// Details are inner-joined, so a purchase with no detail lines returns nothing. The
        /// supplier is left-joined, so SupplierName is null when the supplier row is missing.
        /// </summary>
        public DataSet GetInvoiceInfo(string code)
        {
            return SqlHelper.ExecuteDataSet("select p.PurchaseCode, p.SupplierID, s.SupplierName, p.ContractCode, p.PurchaseTime, d.ProductCode, d.ProductName, d.UnitPrice, d.Amount, d.BrokenAmount " +
                "from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode left join Supplier s on s.SupplierID = p.SupplierID where p.PurchaseCode = @Code order by d.ProductCode",
                SqlHelper.Param("@Code", code));
        }

        /// <summary>
        /// 生成编号 noType + 日期 + 流水号, 并建立冲红单
        /// </summary>
        public string MakeRedCrashCode(string noType, string invoiceCode)
        {
            // The code is built in the database as noType, then the current date as eight digits,
            // then the next RedCrashNo sequence value left-padded with zeros to five characters.
            // For example, "HC" with sequence value 37 gives "HC", the date digits, then "00037".
            // The suffix comes from a sequence, not a per-day count. Returning hands back the
            // stored code in the same statement that creates the header.
            return (string)SqlHelper.ExecuteScalar("insert into RedCrash(RedCrashCode, InvoiceCode) values(@NoType || to_char(getdate(), 'YYYYMMDD') || lpad(nextval('RedCrashNo')::text, 5, '0'), @InvoiceCode) returning RedCrashCode",
                SqlHelper.Param("@NoType", noType), SqlHelper.Param("@InvoiceCode", invoiceCode));
        }

        /// <summary>
        /// 发票上尚未审批的冲红单
        /// </summary>
        public DataSet GetRedCrashCode(string invoiceCode)
        {
            // Status below 2 covers both unexamined and examined-but-unapproved documents. Rows
            // come newest first, with ties broken by code descending, so the first row is the
            // latest pending one.
            return SqlHelper.ExecuteDataSet("select RedCrashCode from RedCrash where InvoiceCode = @InvoiceCode and ExamingStatus < 2 order by CreateTime desc, RedCrashCode desc", SqlHelper.Param("@InvoiceCode", invoiceCode));
        }

        public int RecordRedCrashMaster(string redCrashCode, string invoiceCode, string modifyType, string oper)
        {
            // Both code and invoice must match. The returned count is 0 when they do not belong
            // together or the header was never created.
            return SqlHelper.ExecuteNonQuery("update RedCrash set ModifyType = @ModifyType, Oper = @Oper where RedCrashCode = @RedCrashCode and InvoiceCode = @InvoiceCode",
                SqlHelper.Param("@RedCrashCode", redCrashCode), SqlHelper.Param("@InvoiceCode", invoiceCode), SqlHelper.Param("@ModifyType", modifyType), SqlHelper.Param("@Oper", oper));
        }

        public void RecordRedCrashDetail(string redCrashCode, string productCode, string productName, decimal beforeModifyPrice, int beforeModifyAmount, int beforeModifyBrokenAmount,
            decimal afterModifyPrice, int afterModifyAmount, int afterModifyBrokenAmount, string modifyType, string userName)
        {
            // Adds one row per call with no duplicate check. The before values are whatever the
            // caller passes; they are not read from PurchaseDetail here.
            SqlHelper.ExecuteNonQuery("insert into RedCrashDetail(RedCrashCode, ProductCode, ProductName, BeforeModifyPrice, BeforeModifyAmount, BeforeModifyBrokenAmount, AfterModifyPrice, AfterModifyAmount, AfterModifyBrokenAmount, ModifyType, UserName) " +
                "values(@RedCrashCode, @ProductCode, @ProductName, @BeforePrice, @BeforeAmount, @BeforeBroken, @AfterPrice, @AfterAmount, @AfterBroken, @ModifyType, @UserName)",
                SqlHelper.Param("@RedCrashCode", redCrashCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName),
                SqlHelper.Param("@BeforePrice", beforeModifyPrice), SqlHelper.Param("@BeforeAmount", beforeModifyAmount), SqlHelper.Param("@BeforeBroken", beforeModifyBrokenAmount),
                SqlHelper.Param("@AfterPrice", afterModifyPrice), SqlHelper.Param("@AfterAmount", afterModifyAmount), SqlHelper.Param("@AfterBroken", afterModifyBrokenAmount),
                SqlHelper.Param("@ModifyType", modifyType), SqlHelper.Param("@UserName", userName));
        }

        /// <summary>
        /// privilege 为审核级别: 1 审核, 2 审批; 只能逐级进行. 审批通过时把修改后的单价数量写回发票明细. 返回处理的冲红单数
        /// </summary>
        public int ExamingAndApprove(string redCrashCode, string privilege, string oper)
        {
            // The CTE r only updates when the current status equals the requested level minus 1.
            // Level 1 therefore needs status 0 and level 2 needs status 1, so a repeated or
            // skipped step matches no row and returns 0. The CTE d runs in the same statement and
            // takes the new status from r's returning row rather than from the table, rewriting
            // invoice lines matched by product code only when that status is 2. For example,
            // privilege "2" on a status-1 document updates its lines and returns 1. A non-numeric
            // privilege makes Convert.ToInt32 throw before any SQL runs.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(
                "with r as (update RedCrash set ExamingStatus = @Level, Examiner = @Oper, ExamingTime = getdate() where RedCrashCode = @RedCrashCode and ExamingStatus = @Level - 1 returning RedCrashCode, InvoiceCode, ExamingStatus), " +
                "d as (update PurchaseDetail p set UnitPrice = x.AfterModifyPrice, Amount = x.AfterModifyAmount, BrokenAmount = x.AfterModifyBrokenAmount from RedCrashDetail x, r " +
                "where r.ExamingStatus = 2 and x.RedCrashCode = r.RedCrashCode and p.PurchaseCode = r.InvoiceCode and p.ProductCode = x.ProductCode returning 1) " +
                "select count(*) from r",
                SqlHelper.Param("@RedCrashCode", redCrashCode), SqlHelper.Param("@Level", Convert.ToInt32(privilege)), SqlHelper.Param("@Oper", oper)));
        }

        public void AddPurchaseSyn(string redCrashCode)
        {
            // Copies the document's code and invoice into PurchaseSyn without checking its status.
            // An unknown code inserts nothing.
            SqlHelper.ExecuteNonQuery("insert into PurchaseSyn(RedCrashCode, PurchaseCode) select RedCrashCode, InvoiceCode from RedCrash where RedCrashCode = @RedCrashCode", SqlHelper.Param("@RedCrashCode", redCrashCode));
        }

        public DataSet GetRedCrashInfo(string condition)
        {
            // The condition is a predicate over RedCrash columns. Null or "" lists all documents.
            return SqlHelper.ExecuteDataSet("select RedCrashCode, InvoiceCode, ModifyType, Oper, CreateTime, ExamingStatus, Examiner, ExamingTime from RedCrash" +
                (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by RedCrashCode");
        }

        public DataSet GetRedCrashExamingStatus(string redCrashCode)
        {
            return SqlHelper.ExecuteDataSet("select ExamingStatus, Examiner, ExamingTime from RedCrash where RedCrashCode = @RedCrashCode", SqlHelper.Param("@RedCrashCode", redCrashCode));
        }

        /// <summary>
        /// 发票已审批冲红的修改明细
        /// </summary>
        public DataSet GetInvoiceInfoAfterSure(string invoiceCode)
        {
            // Only approved documents (status 2) appear. Lines are grouped by red-crash code, then
            // by detail ID.
            return SqlHelper.ExecuteDataSet("select r.RedCrashCode, d.ProductCode, d.ProductName, d.BeforeModifyPrice, d.BeforeModifyAmount, d.BeforeModifyBrokenAmount, d.AfterModifyPrice, d.AfterModifyAmount, d.AfterModifyBrokenAmount " +
                "from RedCrash r join RedCrashDetail d on d.RedCrashCode = r.RedCrashCode where r.InvoiceCode = @InvoiceCode and r.ExamingStatus = 2 order by r.RedCrashCode, d.ID",
                SqlHelper.Param("@InvoiceCode", invoiceCode));
        }

        public DataSet GetPrintInfo(string invoiceCode)
        {
            // DiffMoney is after price × after amount minus before price × before amount. For
            // example, 10 × 5 changed to 9 × 5 gives 45 − 50 = −5. Broken amounts are not part of
            // it. Unlike GetInvoiceInfoAfterSure, every status is included, and the left joins
            // leave SupplierName null when the purchase or supplier is missing.
            return SqlHelper.ExecuteDataSet("select r.RedCrashCode, r.InvoiceCode, s.SupplierName, r.ModifyType, r.Oper, r.CreateTime, r.ExamingStatus, d.ProductCode, d.ProductName, " +
                "d.BeforeModifyPrice, d.BeforeModifyAmount, d.AfterModifyPrice, d.AfterModifyAmount, d.AfterModifyPrice * d.AfterModifyAmount - d.BeforeModifyPrice * d.BeforeModifyAmount as DiffMoney " +
                "from RedCrash r join RedCrashDetail d on d.RedCrashCode = r.RedCrashCode left join Purchase p on p.PurchaseCode = r.InvoiceCode left join Supplier s on s.SupplierID = p.SupplierID " +
                "where r.InvoiceCode = @InvoiceCode order by r.RedCrashCode, d.ID", SqlHelper.Param("@InvoiceCode", invoiceCode));
        }

        public void DelRedCrash(string redCrashCode)
        {
            // Details are deleted first so none are left pointing at a removed header. There is no
            // status check, and values that approval already wrote into PurchaseDetail stay as
            // they are.
            SqlHelper.ExecuteNonQuery("delete from RedCrashDetail where RedCrashCode = @RedCrashCode; delete from RedCrash where RedCrashCode = @RedCrashCode", SqlHelper.Param("@RedCrashCode", redCrashCode));
        }
    }
}
