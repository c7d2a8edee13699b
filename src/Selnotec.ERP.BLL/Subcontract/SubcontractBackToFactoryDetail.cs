using System.Collections.Generic;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.BLL.Subcontract
{
    public class SubcontractBackToFactoryDetail
    {
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractBackToFactoryDetail dal = new Selnotec.ERP.DAL.Subcontract.SubcontractBackToFactoryDetail();

        public long Create(SubcontractBackToFactoryDetailDTO subcontractBackToFactoryFormDTO)
        {
            return dal.Create(subcontractBackToFactoryFormDTO);
        }

        public IList<SubcontractBackToFactoryDetailDTO> GetBybackToFactoryFormId(string formId)
        {
            return dal.GetBybackToFactoryFormId(formId);
        }
    }
}
