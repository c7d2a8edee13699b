/*
 * Stores the heading for each property slot (ParaNo) within a root and category. Add inserts, Edit
 * renames, and the list methods read all titles or one category's titles in ParaNo order.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    /// 属性标题
    /// </summary>
    public class DictPropTitle
    {
        public void Add(string rootCode, string categoryCode, int paraNo, string propName)
        {
            // There is no conflict clause, so adding an existing slot is left to the table's
            // constraints.
            SqlHelper.ExecuteNonQuery("insert into DictPropTitle(RootCode, CategoryCode, ParaNo, PropName) values(@RootCode, @CategoryCode, @ParaNo, @PropName)",
                SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@ParaNo", paraNo), SqlHelper.Param("@PropName", propName));
        }

        public void Edit(string rootCode, string categoryCode, int paraNo, string propName)
        {
            // Root, category and ParaNo identify the title; only its name changes.
            SqlHelper.ExecuteNonQuery("update DictPropTitle set PropName = @PropName where RootCode = @RootCode and CategoryCode = @CategoryCode and ParaNo = @ParaNo",
                SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@ParaNo", paraNo), SqlHelper.Param("@PropName", propName));
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select RootCode, CategoryCode, ParaNo, PropName from DictPropTitle order by RootCode, CategoryCode, ParaNo");
        }

        public DataSet ListByCate(string rootCode, string categoryCode)
        {
            // Ordered by ParaNo, so titles come out in slot order for the category.
            return SqlHelper.ExecuteDataSet("select RootCode, CategoryCode, ParaNo, PropName from DictPropTitle where RootCode = @RootCode and CategoryCode = @CategoryCode order by ParaNo",
                SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryCode", categoryCode));
        }
    }
}
