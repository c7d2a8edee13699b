using System.Data;
using Selnotec.ERP.DAL.Mail;

namespace Selnotec.ERP.BLL.Mail
{
    public class MailTemplateBLL
    {
        /// <summary>
        /// One static data-access instance is shared by every MailTemplateBLL object and by every
        /// thread that uses one.
        /// </summary>
        private static MailTemplateDAL mailTemplateDA = new MailTemplateDAL();
        /// <summary>
        /// 添加模板，邮件分类Id不为必输项
        /// </summary>
        /// <param name="TemplateName"></param>
        /// <param name="TemplateContent"></param>
        /// <param name="CateGoryID"></param>
        public void MailTemplateAdd(string TemplateName, string TemplateContent, int CateGoryID)
        {
            // The arguments are passed on with no checks here, so empty names or content reach the
            // data layer as given.
            mailTemplateDA.MailTemplateAdd(TemplateName, TemplateContent, CateGoryID);
        }
        /// <summary>
        /// 根据ID修改模板内容
        /// </summary>
        /// <param name="TemplateID"></param>
        /// <param name="TemplateName"></param>
        /// <param name="TemplateContent"></param>
        public void MailTemplateUpdate(int TemplateID, string TemplateName, string TemplateContent, int CategoryID)
        {
            mailTemplateDA.MailTemplateUpdate(TemplateID, TemplateName, TemplateContent, CategoryID);
        }
        /// <summary>
        /// 根据ID删除指定模板
        /// </summary>
        /// <param name="TemplateID"></param>
        public void MailTemplateDelete(int TemplateID)
        {
            mailTemplateDA.MailTemplateDelete(TemplateID);
        }
        /// <summary>
        /// 获取所有模板
        /// </summary>
        /// <returns></returns>
        public DataSet GetMailTemplate()
        {
            // Unlike the report classes, this returns the whole DataSet rather than its first
            // table.
            return mailTemplateDA.GetMailTemplate();
        }
        /// <summary>
        /// 根据模板名称或模板内容搜索模板
        /// </summary>
        /// <param name="templateNameContent"></param>
        /// <returns></returns>
        public DataSet SearchMailTemplateByNameOrContent(string templateNameContent)
        {
            return mailTemplateDA.SearchMailTemplateByNameOrContent(templateNameContent);
        }
        /// <summary>
        /// 根据CategoryId查询模板
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public DataSet GetMailTemplate1(int categoryId)
        {
            // This differs from GetMailTemplate only in that it filters by categoryId.
            return mailTemplateDA.GetMailTemplate1(categoryId);
        }
        /// <summary>
        /// 根据TemplateID查询
        /// </summary>
        /// <param name="TemplateID"></param>
        /// <returns></returns>
        public DataSet SearchMailTemplate(int TemplateID)
        {
            return mailTemplateDA.SearchMailTemplate(TemplateID);
        }
    }
}
