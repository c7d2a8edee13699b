/*
 * Reads payment records joined to their supplier's name, and prepayment detail rows joined to the
 * supplier on their contract. It also stamps an invoice's verification status and verifier. Both
 * readers accept an optional SQL predicate, which Where turns into a where clause.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Supplier
{
    /// <summary>
    /// 付款核对
    /// </summary>
    public class PayVerify
    {
        /// <summary>
        /// The inner join drops payment rows whose SupplierID has no Supplier row. The condition
        /// can refer to the aliases p and s.
        /// </summary>
        public DataSet GetPayInfo(string condition)
        {
            return SqlHelper.ExecuteDataSet("select p.*, s.SupplierName from PayInfo p join Supplier s on s.SupplierID = p.SupplierID" + Where(condition) + " order by p.PayInfoId");
        }

        /// <summary>
        /// The inner join on contract code drops detail rows with no matching contract. The
        /// condition can refer to d and c.
        /// </summary>
        public DataSet GetPrePay(string condition)
        {
            return SqlHelper.ExecuteDataSet("select d.*, c.SupplierID from PrePayDetail d join Contract c on c.Code = d.ContractCode" + Where(condition) + " order by d.ID");
        }

        public void UpdateInvoiceStatus(string type, string code)
        {
            // Passes null as the operator to the three-argument overload.
            UpdateInvoiceStatus(type, code, null);
        }

        public void UpdateInvoiceStatus(string type, string code, string operatorStr)
        {
            // Updates every Invoice row with that number. When nothing matches, the affected-row
            // count is discarded, so the caller gets no signal.
            SqlHelper.ExecuteNonQuery("update Invoice set VerifyStatus = @Type, Verifier = @Oper where InvoiceNo = @Code",
                SqlHelper.Param("@Type", type), SqlHelper.Param("@Code", code), SqlHelper.Param("@Oper", operatorStr));
        }

        private static string Where(string condition)
        {
            // Null or "" yields no clause. For example, "p.SupplierID = 5" becomes " where
            // p.SupplierID = 5".
            return string.IsNullOrEmpty(condition) ? "" : " where " + condition;
        }
    }
}
