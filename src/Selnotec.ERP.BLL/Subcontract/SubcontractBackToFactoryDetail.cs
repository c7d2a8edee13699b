/*
 * Creates and lists the detail rows of a subcontract back-to-factory form by delegating to one
 * readonly data-layer object held per instance.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.BLL.Subcontract
{
    public class SubcontractBackToFactoryDetail
    {
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractBackToFactoryDetail dal = new Selnotec.ERP.DAL.Subcontract.SubcontractBackToFactoryDetail();

        /// <summary>
        /// Returns the long identifier the data layer produces for the new row.
        /// </summary>
        public long Create(SubcontractBackToFactoryDetailDTO subcontractBackToFactoryDetailDTO)
        {
            return dal.Create(subcontractBackToFactoryDetailDTO);
        }

        public IList<SubcontractBackToFactoryDetailDTO> GetBybackToFactoryFormId(string formId)
        {
            return dal.GetBybackToFactoryFormId(formId);
        }
    }
}
