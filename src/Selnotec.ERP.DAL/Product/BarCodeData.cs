/*
 * Builds the data printed on a barcode label for one garment unit. The code comes from the
 * ClothesBarCode database function, and the name and price come from the joined product.
 */
using System.Data.SqlClient;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// 条码
    /// </summary>
    public class BarCodeData
    {
        public BarcodeInfo GetBarcode(string clothesCode)
        {
            // The reader is disposed by the using block, so the result is copied into a
            // BarcodeInfo before it closes.
            using (SqlDataReader reader = SqlHelper.ExecuteReader("select c.ClothesCode, ClothesBarCode(c.ClothesCode) as BarCode, p.ProductName, c.Size, p.Price from Clothes c " +
                "join Product p on p.ProductCode = c.ProductCode where c.ClothesCode = @ClothesCode", SqlHelper.Param("@ClothesCode", clothesCode)))
            {
                if (!reader.Read())
                {
                    // An unknown clothes code gives null, not an exception.
                    return null;
                }
                // BarCode and Size go through ToString, so a null database value becomes an empty
                // string.
                return new BarcodeInfo { ClothesCode = (string)reader["ClothesCode"], BarCode = reader["BarCode"].ToString(), ProductName = (string)reader["ProductName"],
                    Size = reader["Size"].ToString(), Price = (decimal)reader["Price"] };
            }
        }
    }
}
