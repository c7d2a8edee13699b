/*
 * Business-layer access to mail template categories. Each method forwards to one data-layer object
 * shared by all instances, and Add also copies the new key back onto the model.
 */
using System.Data;
using Selnotec.ERP.Model.Mail;
using Selnotec.ERP.DAL.Mail;

namespace Selnotec.ERP.BLL.Mail
{
    public class MailTemplateTypeBLL
    {
        private static MailTemplateTypeDAL mailTemplateTypeDA = new MailTemplateTypeDAL();

        /// <summary>
        /// The data layer's return value is written into CategoryID before it is returned, so the
        /// caller's object carries its new key afterwards.
        /// </summary>
        public int Add(MailTemplateType mailTemplateType)
        {
            mailTemplateType.CategoryID = mailTemplateTypeDA.Add(mailTemplateType.CategoryName, mailTemplateType.Desp, mailTemplateType.ParentID);
            return mailTemplateType.CategoryID;
        }

        public void Rename(int cateID, string name)
        {
            mailTemplateTypeDA.Rename(cateID, name);
        }

        public int Delete(int cateID)
        {
            return mailTemplateTypeDA.Delete(cateID);
        }

        public void UpdateParentID(int cateID, int parentID)
        {
            mailTemplateTypeDA.UpdateParentID(cateID, parentID);
        }

        public DataTable ListAll()
        {
            return mailTemplateTypeDA.ListAll();
        }

        public DataTable Search(string keyword)
        {
            return mailTemplateTypeDA.Search(keyword);
        }
    }
}
