/*
 * Keeps a tree of template categories linked by ParentID. It supports add, rename, move, delete,
 * list and keyword search. Delete only removes a category that nothing depends on.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 邮件模板类别
    /// </summary>
    public class MailTemplateTypeDAL
    {
        public int Add(string name, string desp, int parentID)
        {
            // The returning clause hands back the new CategoryID, which is converted to int.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into MailTemplateType(CategoryName, Desp, ParentID) values(@Name, @Desp, @ParentID) returning CategoryID",
                SqlHelper.Param("@Name", name), SqlHelper.Param("@Desp", desp), SqlHelper.Param("@ParentID", parentID)));
        }

        public void Rename(int cateID, string name)
        {
            // Renames a category. Only the name changes; its parent and templates stay as they
            // are.
            SqlHelper.ExecuteNonQuery("update MailTemplateType set CategoryName = @Name where CategoryID = @CategoryID", SqlHelper.Param("@CategoryID", cateID), SqlHelper.Param("@Name", name));
        }

        /// <summary>
        /// 有子类别或模板的类别不删, 返回删除条数
        /// </summary>
        public int Delete(int cateID)
        {
            // The delete happens only when no category has this one as parent and no template uses
            // it. A blocked delete and an unknown ID both return 0.
            return SqlHelper.ExecuteNonQuery("delete from MailTemplateType where CategoryID = @CategoryID and not exists(select 1 from MailTemplateType where ParentID = @CategoryID) " +
                "and not exists(select 1 from MailTemplate where CategoryID = @CategoryID)", SqlHelper.Param("@CategoryID", cateID));
        }

        public void UpdateParentID(int cateID, int parentID)
        {
            // Moves a category under another parent by rewriting ParentID alone. Its children and
            // templates move with it.
            SqlHelper.ExecuteNonQuery("update MailTemplateType set ParentID = @ParentID where CategoryID = @CategoryID", SqlHelper.Param("@CategoryID", cateID), SqlHelper.Param("@ParentID", parentID));
        }

        public DataTable ListAll()
        {
            // Ordering by ParentID first groups the children of each parent together.
            return SqlHelper.ExecuteDataTable("select CategoryID, CategoryName, Desp, ParentID from MailTemplateType order by ParentID, CategoryID");
        }

        public DataTable Search(string keyword)
        {
            // Substring match on the name only. An empty keyword returns every category.
            return SqlHelper.ExecuteDataTable("select CategoryID, CategoryName, Desp, ParentID from MailTemplateType where CategoryName like '%' || @Keyword || '%' order by CategoryID",
                SqlHelper.Param("@Keyword", keyword));
        }
    }
}
