/*
 * Writes and reads the product operation log. Insert adds one row per call with the caller's
 * codes, type, recorder and description, and GetLogs returns the rows for one clothes code in
 * LogID order.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Product
{
    public class OperationLog
    {
        public void Insert(string productCode, string clothesCode, int operType, string recorder, string desp)
        {
            SqlHelper.ExecuteNonQuery("insert into ProductOperationLog(ProductCode, ClothesCode, OperType, Recorder, Desp) values(@ProductCode, @ClothesCode, @OperType, @Recorder, @Desp)",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ClothesCode", clothesCode), SqlHelper.Param("@OperType", operType),
                SqlHelper.Param("@Recorder", recorder), SqlHelper.Param("@Desp", desp));
        }

        public DataTable GetLogs(string clothesCode)
        {
            // Filters on ClothesCode only, not ProductCode. An unknown code gives an empty table.
            return SqlHelper.ExecuteDataTable("select LogID, ProductCode, ClothesCode, OperType, Recorder, LogTime, Desp from ProductOperationLog where ClothesCode = @ClothesCode order by LogID",
                SqlHelper.Param("@ClothesCode", clothesCode));
        }
    }
}
