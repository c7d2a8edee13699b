/*
 * Maintains categories, which are keyed by CategoryCode together with RootCode. Add reports a
 * duplicate as false instead of throwing, Edit renames, and Delete also removes the category's
 * property titles.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    public class DictCategory
    {
        /// <summary>
        /// 编码已存在时返回 false
        /// </summary>
        public bool Add(string categoryCode, string rootCode, string categoryName)
        {
            // A key conflict skips the insert, so 0 affected rows maps to false.
            return SqlHelper.ExecuteNonQuery("insert into DictCategory(CategoryCode, RootCode, CategoryName) values(@CategoryCode, @RootCode, @CategoryName) on conflict do nothing",
                SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryName", categoryName)) > 0;
        }

        public void Edit(string categoryCode, string rootCode, string categoryName)
        {
            // Both codes only identify the row; only the name can change here.
            SqlHelper.ExecuteNonQuery("update DictCategory set CategoryName = @CategoryName where CategoryCode = @CategoryCode and RootCode = @RootCode",
                SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryName", categoryName));
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select CategoryCode, RootCode, CategoryName from DictCategory order by RootCode, CategoryCode");
        }

        /// <summary>
        /// Despite the method name, the filter is on the root code that is passed in.
        /// </summary>
        public DataSet ListByProductCode(string rootCode)
        {
            return SqlHelper.ExecuteDataSet("select CategoryCode, RootCode, CategoryName from DictCategory where RootCode = @RootCode order by CategoryCode", SqlHelper.Param("@RootCode", rootCode));
        }

        /// <summary>
        /// 删除类别及其属性标题
        /// </summary>
        public bool Delete(string categoryCode, string rootCode)
        {
            // Titles are deleted before the category, both in one command and with the same two
            // parameters.
            return SqlHelper.ExecuteNonQuery("delete from DictPropTitle where CategoryCode = @CategoryCode and RootCode = @RootCode; " +
                "delete from DictCategory where CategoryCode = @CategoryCode and RootCode = @RootCode",
                SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@RootCode", rootCode)) > 0;
        }
    }
}
