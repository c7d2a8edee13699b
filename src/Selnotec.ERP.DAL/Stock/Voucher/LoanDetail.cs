/*
 * Reads and writes the lines of a loan voucher in the LoanDetail table, with one SQL statement per
 * method through SqlHelper. Outgoing lines are written only when the storage row for the form's
 * house holds enough ForOrder and Broken quantity. Incoming lines go through a database function.
 * An outgoing line's ReturnBroken is recomputed from the return forms that point to it. The
 * methods keep no state of their own and need no call order.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 领借用还单明细
    /// </summary>
    public class LoanDetail
    {
        /// <summary>
        /// 库房可用量和破损量够时加入(同一商品则改数量), 返回 1; 不够返回 0
        /// </summary>
        public int AddOut(string formCode, string productCode, string productName, string unit, int amount, int broken, string size, string remark, decimal price, out int curForOrder, out int curBroken)
        {
            // The aggregate in s has no group by, so s yields exactly one row even when the form
            // or its storage row is missing, with both values coalesced to 0; that is why Rows[0]
            // is always there. The insert runs only if the new Amount and Broken both fit within
            // ForOrder and Broken. On a duplicate product only Amount and Broken are replaced.
            // Example: with ForOrder 5 and Broken 1, asking for amount 6 inserts nothing and
            // returns Result 0 with 5 and 1.
            DataRow row = SqlHelper.ExecuteDataTable("with s as (select coalesce(max(st.ForOrder), 0) ForOrder, coalesce(max(st.Broken), 0) Broken from LoanForm f " +
                "left join Storage st on st.HouseCode = f.HouseCode and st.ProductCode = @ProductCode where f.FormCode = @FormCode), " +
                "i as (insert into LoanDetail(FormCode, ProductCode, ProductName, Unit, Amount, Broken, Size, Remark, Price) " +
                "select @FormCode, @ProductCode, coalesce(@ProductName, ''), coalesce(@Unit, ''), @Amount, @Broken, coalesce(@Size, ''), coalesce(@Remark, ''), @Price from s " +
                "where s.ForOrder >= @Amount and s.Broken >= @Broken on conflict (FormCode, ProductCode) do update set Amount = excluded.Amount, Broken = excluded.Broken returning 1) " +
                "select (select count(*) from i) Result, ForOrder, Broken from s",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@Broken", broken), SqlHelper.Param("@Size", size), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Price", price)).Rows[0];
            // The stock figures are set whether or not the line was written, so a caller can
            // report what is available.
            curForOrder = Convert.ToInt32(row["ForOrder"]);
            curBroken = Convert.ToInt32(row["Broken"]);
            return Convert.ToInt32(row["Result"]);
        }

        /// <summary>
        /// 借出单的破损量 = 其还单中该商品的破损合计
        /// </summary>
        public void UpdateLoanDetailReturnBroken(string formCode, string productCode)
        {
            // Counts only the return forms whose RelFormCode is this form and whose Status is not
            // -1. Example: return lines with broken 1 and 2, plus one with broken 4 on a status -1
            // form, give ReturnBroken 3; with no return lines it is 0.
            SqlHelper.ExecuteNonQuery("update LoanDetail set ReturnBroken = (select coalesce(sum(d.Broken), 0) from LoanDetail d join LoanForm f on f.FormCode = d.FormCode " +
                "where f.RelFormCode = @FormCode and f.Status <> -1 and d.ProductCode = @ProductCode) where FormCode = @FormCode and ProductCode = @ProductCode",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode));
        }

        public void AddIn(string formCode, string productCode, string productName, string unit, int amount, int broken, string size, string remark, decimal price)
        {
            // Whatever the function returns is discarded.
            SqlHelper.ExecuteNonQuery("select LoanDetail_AddIn(@FormCode, @ProductCode, @ProductName, @Unit, @Amount, @Broken, @Size, @Remark, @Price)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@Broken", broken), SqlHelper.Param("@Size", size), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Price", price));
        }

        public void DelOutDetail(string formCode, string productCode)
        {
            // Nothing is deleted unless the form's Status is 0 or 1; the affected row count is not
            // returned, so the caller is not told.
            SqlHelper.ExecuteNonQuery("delete from LoanDetail where FormCode = @FormCode and ProductCode = @ProductCode and exists (select 1 from LoanForm where FormCode = @FormCode and Status in (0, 1))",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ProductCode", productCode));
        }

        public DataSet ListByFormCode(string formCode)
        {
            return SqlHelper.ExecuteDataSet("select FormCode, ProductCode, ProductName, Unit, Amount, Broken, Size, Remark, Price, ReturnAmount, ReturnBroken from LoanDetail where FormCode = @FormCode order by ProductCode",
                SqlHelper.Param("@FormCode", formCode));
        }
    }
}
