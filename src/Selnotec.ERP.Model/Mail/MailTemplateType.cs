/*
 * Holds an email template category: ID, name, description and parent ID.
 */
namespace Selnotec.ERP.Model.Mail
{
    /// <summary>
    /// 邮件模板类别
    /// </summary>
    public class MailTemplateType
    {
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string Desp { get; set; }
        public int ParentID { get; set; }
    }
}
