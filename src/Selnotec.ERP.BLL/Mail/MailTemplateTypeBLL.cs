using System.Data;
using Selnotec.ERP.Model.Mail;
using Selnotec.ERP.DAL.Mail;

namespace Selnotec.ERP.BLL.Mail
{
    public class MailTemplateTypeBLL
    {
        private static MailTemplateTypeDAL mailTemplateDA = new MailTemplateTypeDAL();

        public int Add(MailTemplateType mailTemplateType)
        {
            mailTemplateType.CategoryID = mailTemplateDA.Add(mailTemplateType.CategoryName, mailTemplateType.Desp, mailTemplateType.ParentID);
            return mailTemplateType.CategoryID;
        }

        public void Rename(int cateID, string name)
        {
            mailTemplateDA.Rename(cateID, name);
        }

        public int Delete(int cateID)
        {
            return mailTemplateDA.Delete(cateID);
        }

        public void UpdateParentID(int cateID, int parentID)
        {
            mailTemplateDA.UpdateParentID(cateID, parentID);
        }

        public DataTable ListAll()
        {
            return mailTemplateDA.ListAll();
        }

        public DataTable Search(string keyword)
        {
            return mailTemplateDA.Search(keyword);
        }
    }
}
