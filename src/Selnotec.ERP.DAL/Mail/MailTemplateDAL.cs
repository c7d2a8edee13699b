/*
 * Manages mail templates and their optional category. Add and update store category 0 as null. All
 * reads share Select, which left-joins MailTemplateType, so a template without a category still
 * appears with a null CategoryName.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 邮件模板
    /// </summary>
    public class MailTemplateDAL
    {
        /// <summary>
        /// The trailing space lets callers append a where or order clause straight after the join.
        /// </summary>
        private const string Select = "select t.TemplateID, t.TemplateName, t.TemplateContent, t.CategoryID, c.CategoryName from MailTemplate t left join MailTemplateType c on c.CategoryID = t.CategoryID ";

        /// <summary>
        /// 类别为 0 时不归类
        /// </summary>
        public void MailTemplateAdd(string TemplateName, string TemplateContent, int CateGoryID)
        {
            // Because 0 is stored as null, such a template never matches GetMailTemplate1(0): the
            // comparison null = 0 is not true.
            SqlHelper.ExecuteNonQuery("insert into MailTemplate(TemplateName, TemplateContent, CategoryID) values(@TemplateName, @TemplateContent, nullif(@CategoryID, 0))",
                SqlHelper.Param("@TemplateName", TemplateName), SqlHelper.Param("@TemplateContent", TemplateContent), SqlHelper.Param("@CategoryID", CateGoryID));
        }

        public void MailTemplateUpdate(int TemplateID, string TemplateName, string TemplateContent, int CategoryID)
        {
            // Updates all three fields at once. Passing 0 for CategoryID removes the template from
            // its category.
            SqlHelper.ExecuteNonQuery("update MailTemplate set TemplateName = @TemplateName, TemplateContent = @TemplateContent, CategoryID = nullif(@CategoryID, 0) where TemplateID = @TemplateID",
                SqlHelper.Param("@TemplateID", TemplateID), SqlHelper.Param("@TemplateName", TemplateName), SqlHelper.Param("@TemplateContent", TemplateContent), SqlHelper.Param("@CategoryID", CategoryID));
        }

        public void MailTemplateDelete(int TemplateID)
        {
            // Deletes by ID. An unknown ID changes nothing.
            SqlHelper.ExecuteNonQuery("delete from MailTemplate where TemplateID = @TemplateID", SqlHelper.Param("@TemplateID", TemplateID));
        }

        public DataSet GetMailTemplate()
        {
            return SqlHelper.ExecuteDataSet(Select + "order by t.TemplateID");
        }

        public DataSet SearchMailTemplateByNameOrContent(string templateNameContent)
        {
            // The same @Text is tested against name and content. An empty string gives '%%', which
            // matches every template whose name or content is not null.
            return SqlHelper.ExecuteDataSet(Select + "where t.TemplateName like '%' || @Text || '%' or t.TemplateContent like '%' || @Text || '%' order by t.TemplateID",
                SqlHelper.Param("@Text", templateNameContent));
        }

        public DataSet GetMailTemplate1(int categoryId)
        {
            // Returns the templates of one category. Uncategorized templates are stored with a
            // null CategoryID, so they are never returned here.
            return SqlHelper.ExecuteDataSet(Select + "where t.CategoryID = @CategoryID order by t.TemplateID", SqlHelper.Param("@CategoryID", categoryId));
        }

        public DataSet SearchMailTemplate(int TemplateID)
        {
            // Returns the template with this ID and its category name, or an empty table if there
            // is none.
            return SqlHelper.ExecuteDataSet(Select + "where t.TemplateID = @TemplateID", SqlHelper.Param("@TemplateID", TemplateID));
        }
    }
}
