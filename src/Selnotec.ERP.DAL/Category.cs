/*
 * Reads the DictCategory code dictionary, where each category code sits under a RootCode.
 */
using System.Data;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 产品类别 (编码字典)
    /// </summary>
    public class Category
    {
        public DataSet GetCategories()
        {
            return SqlHelper.ExecuteDataSet("select c.RootCode, c.CategoryCode, c.CategoryName from DictCategory c order by c.RootCode, c.CategoryCode");
        }

        public DataSet GetCategory(string categoryCode)
        {
            // If the same code exists under several roots, each row is returned, ordered by
            // RootCode.
            return SqlHelper.ExecuteDataSet("select c.RootCode, c.CategoryCode, c.CategoryName from DictCategory c where c.CategoryCode = @CategoryCode order by c.RootCode",
                SqlHelper.Param("@CategoryCode", categoryCode));
        }
    }
}
