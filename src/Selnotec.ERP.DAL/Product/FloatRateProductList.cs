/*
 * Returns the product codes in one bill whose margin, (Product.Price - ProductCost.CostPrice) /
 * Price, lies in an inclusive range, limited to codes with a given prefix.
 */
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.DAL.Product
{
    public class FloatRateProductList
    {
        /// <summary>
        /// 单据中毛利率 (售价 - 成本) / 售价 落在 [lowRate, hightRate] 的产品; productCode 为编码前缀, 空为全部
        /// </summary>
        public List<string> GetProductIdListByCostRateRange(string billCode, string productCode, decimal lowRate, decimal hightRate)
        {
            List<string> list = new List<string>();
            // Rows with Price 0 or less are filtered out. A null productCode is bound as '', so
            // the pattern becomes '%' and matches every code. distinct returns a product once even
            // if it has several cost rows. Example: Price 100 and CostPrice 70 give 0.30, which is
            // kept for the range 0.2 to 0.3 because between includes both ends.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select distinct c.ProductCode from ProductCost c join Product p on p.ProductCode = c.ProductCode " +
                "where c.BillCode = @BillCode and c.ProductCode like @ProductCode || '%' and p.Price > 0 and (p.Price - c.CostPrice) / p.Price between @LowRate and @HightRate order by c.ProductCode",
                SqlHelper.Param("@BillCode", billCode), SqlHelper.Param("@ProductCode", productCode ?? ""), SqlHelper.Param("@LowRate", lowRate), SqlHelper.Param("@HightRate", hightRate)).Rows)
            {
                list.Add((string)row["ProductCode"]);
            }
            return list;
        }
    }
}
