/*
 * Reads and writes the OrderTaskCategory table, which holds work-order categories as a tree. Each
 * row points at its parent through ParentID, and top-level rows use ParentID 0. Single-column
 * edits and reads go through the private Set and Get helpers, which splice a fixed column name
 * into the SQL and bind the ID and value as parameters. SearchTree walks the whole tree from the
 * roots in one recursive query. Delete refuses any category that still has children or work
 * orders.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// 工单类别
    /// </summary>
    public class OrderTaskCategory
    {
        /// <summary>
        /// Returns the new CategoryID produced by the insert's returning clause; pass ParentID 0 to
        /// create a top-level category.
        /// </summary>
        public int Add(string name, string description, int parentID)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into OrderTaskCategory(CategoryName, Description, ParentID) values(@Name, @Description, @ParentID) returning CategoryID",
                SqlHelper.Param("@Name", name), SqlHelper.Param("@Description", description), SqlHelper.Param("@ParentID", parentID)));
        }

        public void Rename(int cateID, string name)
        {
            Set("CategoryName", cateID, name);
        }

        public void UpdateDescription(int cateID, string description)
        {
            Set("Description", cateID, description);
        }

        public void UpdateTemplate(int cateID, string template)
        {
            Set("Template", cateID, template);
        }

        public void UpdateParentID(int cateID, int parentID)
        {
            Set("ParentID", cateID, parentID);
        }

        public string GetTemplate(int cateID)
        {
            return Get("Template", cateID);
        }

        public string GetDesp(int cateID)
        {
            return Get("Description", cateID);
        }

        /// <summary>
        /// Ordering by ParentID first puts the top-level rows, which have ParentID 0, ahead of
        /// every child row.
        /// </summary>
        public DataTable ListAll()
        {
            return SqlHelper.ExecuteDataTable("select CategoryID, CategoryName, Description, ParentID from OrderTaskCategory order by ParentID, CategoryID");
        }

        public DataTable Search(string keyword)
        {
            // Matches the keyword anywhere in the name. A % or _ inside the keyword acts as a
            // wildcard, and a null keyword makes the whole pattern null, so no row matches.
            return SqlHelper.ExecuteDataTable("select CategoryID, CategoryName, Description, ParentID from OrderTaskCategory where CategoryName like '%' || @Keyword || '%' order by CategoryID",
                SqlHelper.Param("@Keyword", keyword));
        }

        /// <summary>
        /// 按树的先序排列, 带层级和全路径
        /// </summary>
        public DataTable SearchTree()
        {
            // Rows are reached only by descending from ParentID 0, so a category whose parent
            // chain never reaches 0 is left out. Sorting by the ID array Path gives pre-order:
            // roots 1 and 2, with child 5 under 1, yield paths {1}, {1,5}, {2}. FullName joins the
            // names with '/', as in 'A/B'.
            return SqlHelper.ExecuteDataTable("with recursive t as (select CategoryID, CategoryName, ParentID, 1 as Depth, cast(CategoryName as text) as FullName, array[CategoryID] as Path " +
                "from OrderTaskCategory where ParentID = 0 union all select c.CategoryID, c.CategoryName, c.ParentID, t.Depth + 1, t.FullName || '/' || c.CategoryName, t.Path || c.CategoryID " +
                "from OrderTaskCategory c join t on c.ParentID = t.CategoryID) select CategoryID, CategoryName, ParentID, Depth, FullName from t order by Path");
        }

        /// <summary>
        /// 有子类别或已有工单的类别不删, 返回删除条数
        /// </summary>
        public int Delete(int cateID)
        {
            // Returns 0 when the category has a child, is used by an OrderTask row, or does not
            // exist, and 1 when the row was removed.
            return SqlHelper.ExecuteNonQuery("delete from OrderTaskCategory where CategoryID = @CategoryID and not exists(select 1 from OrderTaskCategory where ParentID = @CategoryID) " +
                "and not exists(select 1 from OrderTask where CategoryID = @CategoryID)", SqlHelper.Param("@CategoryID", cateID));
        }

        /// <summary>
        /// Only the ID and the value are bound as parameters; the column name is spliced into the
        /// text, so it must be a real column of OrderTaskCategory.
        /// </summary>
        private static void Set(string column, int cateID, object value)
        {
            SqlHelper.ExecuteNonQuery("update OrderTaskCategory set " + column + " = @Value where CategoryID = @CategoryID", SqlHelper.Param("@CategoryID", cateID), SqlHelper.Param("@Value", value));
        }

        /// <summary>
        /// Returns an empty string when no row matches or the column is null, because
        /// Convert.ToString turns both null and DBNull into "".
        /// </summary>
        private static string Get(string column, int cateID)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select " + column + " from OrderTaskCategory where CategoryID = @CategoryID", SqlHelper.Param("@CategoryID", cateID)));
        }
    }
}
