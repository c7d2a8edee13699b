/*
 * Reads and writes supplier-to-product links, each holding a unit price and tax rate, and runs
 * related reports through SqlHelper with named parameters. Edit, Delete and the lookups address
 * one row by the pair of supplier ID and product code. Edit stamps UpdateTime, and
 * GetLatelyUnitPrice orders by that column to pick the newest price. The list methods return
 * DataSets ordered by supplier ID or product code.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 供应商供应的产品
    /// </summary>
    public class SupplierProduct
    {
        public void Add(int supplierId, string productCode, decimal unitPrice, int taxRate)
        {
            // Inserts without setting UpdateTime; within this class only Edit writes that column.
            SqlHelper.ExecuteNonQuery("insert into SupplierProduct(SupplierID, ProductCode, UnitPrice, TaxRate) values(@SupplierID, @ProductCode, @UnitPrice, @TaxRate)",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@UnitPrice", unitPrice), SqlHelper.Param("@TaxRate", taxRate));
        }

        public void Edit(int supplierId, string productCode, decimal unitPrice, int taxRate)
        {
            // Matches on supplier ID and product code; the affected row count is discarded, so the
            // caller cannot tell whether a row was changed.
            SqlHelper.ExecuteNonQuery("update SupplierProduct set UnitPrice = @UnitPrice, TaxRate = @TaxRate, UpdateTime = getdate() where SupplierID = @SupplierID and ProductCode = @ProductCode",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@UnitPrice", unitPrice), SqlHelper.Param("@TaxRate", taxRate));
        }

        public bool Delete(int supplierId, string productCode)
        {
            // True when at least one row was removed, false when the pair was not found.
            return SqlHelper.ExecuteNonQuery("delete from SupplierProduct where SupplierID = @SupplierID and ProductCode = @ProductCode",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@ProductCode", productCode)) > 0;
        }

        public DataSet ListSuppliersByProductCode(string productCode)
        {
            return SqlHelper.ExecuteDataSet("select sp.SupplierID, s.SupplierName, sp.ProductCode, sp.UnitPrice, sp.TaxRate, sp.UpdateTime from SupplierProduct sp join Supplier s on s.SupplierID = sp.SupplierID where sp.ProductCode = @ProductCode order by sp.SupplierID",
                SqlHelper.Param("@ProductCode", productCode));
        }

        /// <summary>
        /// 从该供应商进过货的产品
        /// </summary>
        public DataSet ListPurchaseProducts(int supplierId)
        {
            // Totals every purchase line for the supplier per product code: two lines for one code
            // with amounts 3 and 5 give one row with Amount 8; max(ProductName) picks a single
            // name when the lines disagree.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, max(d.ProductName) as ProductName, sum(d.Amount) as Amount from PurchaseDetail d join Purchase p on p.PurchaseCode = d.PurchaseCode where p.SupplierID = @SupplierID group by d.ProductCode order by d.ProductCode",
                SqlHelper.Param("@SupplierID", supplierId));
        }

        /// <summary>
        /// 该供应商供应的产品在仓库中的库存
        /// </summary>
        public DataSet GetStorageBySupplier(string houseCode, int supplierId)
        {
            // Storage rows are keyed by clothes code, so the join through Clothes recovers the
            // product code, and the supplier filter keeps only items whose product is linked to
            // that supplier; Quality is returned as Amount.
            return SqlHelper.ExecuteDataSet("select c.ProductCode, st.ProductCode as ClothesCode, st.Quality as Amount from Storage st join Clothes c on c.ClothesCode = st.ProductCode join SupplierProduct sp on sp.ProductCode = c.ProductCode where st.HouseCode = @HouseCode and sp.SupplierID = @SupplierID order by st.ProductCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@SupplierID", supplierId));
        }

        public decimal GetLatelyUnitPrice(string productCode)
        {
            // Takes the price from the row with the latest UpdateTime across all suppliers of the
            // product; coalesce turns an empty result into 0, so an unknown code yields 0 rather
            // than null.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select UnitPrice from SupplierProduct where ProductCode = @ProductCode order by UpdateTime desc limit 1), 0)",
                SqlHelper.Param("@ProductCode", productCode)));
        }

        public DataSet GetProductBySupplier(int supplierId)
        {
            return SqlHelper.ExecuteDataSet("select SupplierID, ProductCode, UnitPrice, TaxRate, UpdateTime from SupplierProduct where SupplierID = @SupplierID order by ProductCode",
                SqlHelper.Param("@SupplierID", supplierId));
        }

        public int GetMaxTaxRate(int supplierId)
        {
            // Highest tax rate over the supplier's products, or 0 when it has none.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(max(TaxRate), 0) from SupplierProduct where SupplierID = @SupplierID", SqlHelper.Param("@SupplierID", supplierId)));
        }
    }
}
