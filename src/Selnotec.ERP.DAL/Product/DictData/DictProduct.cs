/*
 * Maintains the product-class code table. Classes with a one-character code are the top level, and
 * ListProductType narrows that level to classes that already have categories in DictCategory.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    /// 产品类编码
    /// </summary>
    public class DictProduct
    {
        public void Add(string productCode, string productName)
        {
            // Unlike the category and property inserts, there is no conflict clause here.
            SqlHelper.ExecuteNonQuery("insert into DictProduct(ProductCode, ProductName) values(@ProductCode, @ProductName)",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName));
        }

        public void Edit(string productCode, string productName)
        {
            // Only the name changes; the code is the key.
            SqlHelper.ExecuteNonQuery("update DictProduct set ProductName = @ProductName where ProductCode = @ProductCode",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName));
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select ProductCode, ProductName from DictProduct order by ProductCode");
        }

        /// <summary>
        /// 一级 (一位编码的) 产品类
        /// </summary>
        public DataSet ListMajor()
        {
            // Top-level classes are recognised purely by a code length of one.
            return SqlHelper.ExecuteDataSet("select ProductCode, ProductName from DictProduct where length(ProductCode) = 1 order by ProductCode");
        }

        /// <summary>
        /// 已定义类别的一级产品类
        /// </summary>
        public DataSet ListProductType()
        {
            // Exists keeps only top-level classes that are used as a root by at least one
            // category.
            return SqlHelper.ExecuteDataSet("select p.ProductCode, p.ProductName from DictProduct p where length(p.ProductCode) = 1 " +
                "and exists(select 1 from DictCategory c where c.RootCode = p.ProductCode) order by p.ProductCode");
        }
    }
}
