/*
 * Read-only queries over the product dictionary: every property entry, the entries that apply to
 * one product code, and the list of categories with their root names.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    /// 字典表
    /// </summary>
    public class Dict
    {
        public DataSet GetAllDict()
        {
            return SqlHelper.ExecuteDataSet("select RootCode, CategoryCode, ParaNo, PropCode, PropName from DictProp order by RootCode, CategoryCode, ParaNo, PropCode");
        }

        /// <summary>
        /// 产品所属根分类和类别下的属性字典
        /// </summary>
        public DataSet GetProductDict(string productCode)
        {
            // The product code's first character is its root and its second is its category
            // (substr is 1-based). Example: "AB123" matches RootCode "A" and CategoryCode "B".
            return SqlHelper.ExecuteDataSet("select RootCode, CategoryCode, ParaNo, PropCode, PropName from DictProp where RootCode = substr(@ProductCode, 1, 1) " +
                "and CategoryCode = substr(@ProductCode, 2, 1) order by ParaNo, PropCode", SqlHelper.Param("@ProductCode", productCode));
        }

        public DataSet GetProductCategory()
        {
            // Inner join: categories whose root has no DictProduct row are left out.
            return SqlHelper.ExecuteDataSet("select c.RootCode, p.ProductName as RootName, c.CategoryCode, c.CategoryName from DictCategory c " +
                "join DictProduct p on p.ProductCode = c.RootCode order by c.RootCode, c.CategoryCode");
        }
    }
}
