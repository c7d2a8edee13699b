/*
 * Maintains the product lines of a suit in SuitProduct, keyed by SuitCode and ProductCode. The
 * methods add a line with its original and new price, change a line's amount, delete one line or
 * every line of a suit, and list a suit's lines ordered by product code.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Product
{
    public class SuitProduct
    {
        public void Add(string suitCode, string productCode, string productName, string unit, int amount, decimal orgPrice, decimal newPrice)
        {
            SqlHelper.ExecuteNonQuery("insert into SuitProduct(SuitCode, ProductCode, ProductName, Unit, Amount, OrgPrice, NewPrice) values(@SuitCode, @ProductCode, @ProductName, @Unit, @Amount, @OrgPrice, @NewPrice)",
                SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@OrgPrice", orgPrice), SqlHelper.Param("@NewPrice", newPrice));
        }

        public void Delete(string suitCode, string productCode)
        {
            // Removes only the line that matches both codes; the one-argument overload clears the
            // whole suit.
            SqlHelper.ExecuteNonQuery("delete from SuitProduct where SuitCode = @SuitCode and ProductCode = @ProductCode", SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@ProductCode", productCode));
        }

        public void Delete(string suitCode)
        {
            SqlHelper.ExecuteNonQuery("delete from SuitProduct where SuitCode = @SuitCode", SqlHelper.Param("@SuitCode", suitCode));
        }

        public DataSet ListBySuitCode(string suitCode)
        {
            return SqlHelper.ExecuteDataSet("select * from SuitProduct where SuitCode = @SuitCode order by ProductCode", SqlHelper.Param("@SuitCode", suitCode));
        }

        public void EditAmount(string suitCode, string productCode, int amount)
        {
            // Changes only Amount; the prices stay as Add stored them. A code pair with no row
            // updates nothing.
            SqlHelper.ExecuteNonQuery("update SuitProduct set Amount = @Amount where SuitCode = @SuitCode and ProductCode = @ProductCode",
                SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Amount", amount));
        }
    }
}
