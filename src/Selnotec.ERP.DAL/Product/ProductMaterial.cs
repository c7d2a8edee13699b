/*
 * Stores the material list of a product, keyed by a code prefix. Clear deletes every row for a
 * prefix, Insert adds one material row, and ListByProduct reads the rows back as
 * ProductMaterialInfo objects in ID order. Insert keeps earlier rows, so to replace a list, call
 * Clear before inserting the new rows.
 */
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.Product;

namespace Selnotec.ERP.DAL.Product
{
    public class ProductMaterial
    {
        public void Insert(ProductMaterialInfo info)
        {
            SqlHelper.ExecuteNonQuery("insert into ProductMaterial(CodePrefix, MaterialCode, MaterialName, Amount) values(@CodePrefix, @MaterialCode, @MaterialName, @Amount)",
                SqlHelper.Param("@CodePrefix", info.CodePrefix), SqlHelper.Param("@MaterialCode", info.MaterialCode),
                SqlHelper.Param("@MaterialName", info.MaterialName), SqlHelper.Param("@Amount", info.Amount));
        }

        public void Clear(string codePrefix)
        {
            SqlHelper.ExecuteNonQuery("delete from ProductMaterial where CodePrefix = @CodePrefix", SqlHelper.Param("@CodePrefix", codePrefix));
        }

        public List<ProductMaterialInfo> ListByProduct(string codePrefix)
        {
            List<ProductMaterialInfo> list = new List<ProductMaterialInfo>();
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select CodePrefix, MaterialCode, MaterialName, Amount from ProductMaterial where CodePrefix = @CodePrefix order by ID",
                SqlHelper.Param("@CodePrefix", codePrefix)).Rows)
            {
                // MaterialName goes through ToString, so a database null becomes an empty string.
                // CodePrefix, MaterialCode and Amount are cast directly and need non-null values.
                list.Add(new ProductMaterialInfo { CodePrefix = (string)row["CodePrefix"], MaterialCode = (string)row["MaterialCode"], MaterialName = row["MaterialName"].ToString(), Amount = (int)row["Amount"] });
            }
            return list;
        }
    }
}
