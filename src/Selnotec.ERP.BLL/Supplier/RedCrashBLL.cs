using System.Data;
using Selnotec.ERP.DAL.Supplier;

namespace Selnotec.ERP.BLL.Supplier
{
    /// <summary>
    /// Forwards to one RedCrash DAL per instance. Only GetRedCrashCode and GetPrintInfo shape the
    /// result here.
    /// </summary>
    public class RedCrashBLL
    {
        private RedCrash redCrash = new RedCrash();

        /// <summary>
        /// 根据条码获得相应发票信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataSet GetInvoiceInfo(string code)
        {
            return redCrash.GetInvoiceInfo(code);
        }

        /// <summary>
        /// 创建冲红单编号(在数据库中)
        /// </summary>
        /// <param name="noType"></param>
        /// <param name="invoiceCode"></param>
        /// <returns></returns>
        public string MakeRedCrashCode(string noType, string invoiceCode)
        {
            // Creates the code in the database rather than only computing it, so this call has a
            // side effect. GetRedCrashCode only reads.
            return redCrash.MakeRedCrashCode(noType, invoiceCode);
        }

        /// <summary>
        /// 获取冲红单编号
        /// </summary>
        /// <param name="invoiceCode"></param>
        /// <returns></returns>
        public string GetRedCrashCode(string invoiceCode)
        {
            string code = string.Empty;
            DataSet ds = redCrash.GetRedCrashCode(invoiceCode);
            // Returns an empty string when the DAL gives no table or no rows. Only the first row
            // is read.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                code = ds.Tables[0].Rows[0]["RedCrashCode"].ToString();
            }
            return code;
        }

        /// <summary>
        /// 记录冲红单(主表)
        /// </summary>
        /// <param name="redCrashCode"></param>
        /// <param name="invoiceCode"></param>
        /// <param name="modifyType"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public int RecordRedCrashMaster(string redCrashCode, string invoiceCode, string modifyType, string oper)
        {
            // The DAL's int is returned unchanged and no status mapping is done here;
            // ExamingAndApprove works the same way.
            return redCrash.RecordRedCrashMaster(redCrashCode, invoiceCode, modifyType, oper);
        }

        /// <summary>
        /// 记录冲红单(从表)
        /// </summary>
        /// <param name="redCrashCode"></param>
        /// <param name="productCode"></param>
        /// <param name="productName"></param>
        /// <param name="beforeModifyPrice"></param>
        /// <param name="beforeModifyAmount"></param>
        /// <param name="beforeModifyBrokenAmount"></param>
        /// <param name="afterModifyPrice"></param>
        /// <param name="afterModifyAmount"></param>
        /// <param name="afterModifyBrokenAmount"></param>
        /// <param name="userName"></param>
        public void RecordRedCrashDetail(string redCrashCode, string productCode, string productName, decimal beforeModifyPrice, int beforeModifyAmount,
            int beforeModifyBrokenAmount, decimal afterModifyPrice, int afterModifyAmount, int afterModifyBrokenAmount,
            string modifyType, string userName)
        {
            // Before-values precede after-values, each as price, amount, broken amount. Same-typed
            // neighbours mean a swap still compiles.
            redCrash.RecordRedCrashDetail(redCrashCode, productCode, productName, beforeModifyPrice, beforeModifyAmount,
                 beforeModifyBrokenAmount, afterModifyPrice, afterModifyAmount, afterModifyBrokenAmount, modifyType, userName);
        }

        /// <summary>
        /// 审批并修改相应发票信息
        /// </summary>
        /// <param name="redCrashCode"></param>
        /// <param name="privilege"></param>
        /// <param name="oper"></param>
        /// <returns></returns>
        public int ExamingAndApprove(string redCrashCode, string privilege, string oper)
        {
            return redCrash.ExamingAndApprove(redCrashCode, privilege, oper);
        }

        /// <summary>
        /// 添加重新入库单自动生成同步任务
        /// </summary>
        /// <param name="redCrashCode"></param>
        public void AddPurchaseSyn(string redCrashCode)
        {
            redCrash.AddPurchaseSyn(redCrashCode);
        }

        /// <summary>
        /// 获得冲红单基本信息
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet GetRedCrashInfo(string condition)
        {
            return redCrash.GetRedCrashInfo(condition);
        }

        /// <summary>
        /// 获得冲红单审核状态
        /// </summary>
        /// <param name="redCrashCode"></param>
        /// <returns></returns>
        public DataSet GetRedCrashExamingStatus(string redCrashCode)
        {
            return redCrash.GetRedCrashExamingStatus(redCrashCode);
        }

        /// <summary>
        /// 冲红后的发票
        /// </summary>
        /// <param name="invoiceCode"></param>
        /// <returns></returns>
        public DataSet GetInvoiceInfoAfterSure(string invoiceCode)
        {
            return redCrash.GetInvoiceInfoAfterSure(invoiceCode);
        }

        /// <summary>
        /// 打印冲红单信息
        /// </summary>
        /// <param name="InvoiceCode"></param>
        /// <returns></returns>
        public DataTable GetPrintInfo(string InvoiceCode)
        {
            // Takes the first table, so an empty DataSet throws.
            return redCrash.GetPrintInfo(InvoiceCode).Tables[0];
        }

        /// <summary>
        /// 物理删除冲红单
        /// </summary>
        /// <param name="redCrashCode"></param>
        public void DelRedCrash(string redCrashCode)
        {
            // This class offers no way to restore a deleted record.
            redCrash.DelRedCrash(redCrashCode);
        }
    }
}
