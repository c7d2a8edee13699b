/*
 * Subcontract detail relations are saved and read by forwarding each call to a readonly
 * per-instance DAL object, with DTOs passed in and returned unchanged.
 */
using System;
using System.Collections.Generic;
using Selnotec.Services.Logistics.Subcontract.DTO;
using Selnotec.ERP.DAL.Subcontract;

namespace Selnotec.ERP.BLL.Subcontract
{
    public class SubcontractDetailRelation
    {
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractDetailRelation dal = new Selnotec.ERP.DAL.Subcontract.SubcontractDetailRelation();

        public Int64 Save(Selnotec.Services.Logistics.Subcontract.DTO.SubcontractDetailRelationDTO subcontractDetailRelationDTO)
        {
            // Returns the Int64 value produced by the DAL's save.
            return dal.Save(subcontractDetailRelationDTO);
        }
        /// <summary>
        /// 根据formid查询关联的表单信息
        /// </summary>
        /// <param name="formId">订单号</param>
        /// <returns></returns>
        public IList<Selnotec.Services.Logistics.Subcontract.DTO.SubcontractDetailRelationDTO> GetByFormId(string formId)
        {
            // Returns the DAL's list for formId without filtering or copying.
            return dal.GetByFormId(formId);
        }
    }
}
