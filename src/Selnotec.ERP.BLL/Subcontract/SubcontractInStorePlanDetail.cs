/*
 * Passes subcontract in-store plan detail operations straight to the data layer. These are:
 * creating a detail from a DTO; looking details up by out form and product, by plan, or by plan
 * and product; and removing a plan's details by plan id. No checks or transformations happen in
 * this class.
 */
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using System.Collections;
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.Subcontract
{
    public class SubcontractInStorePlanDetail
    {
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractInStorePlanDetail dal = new Selnotec.ERP.DAL.Subcontract.SubcontractInStorePlanDetail();

        public long Create(SubcontractInStorePlanDetailDTO inStorePlanDetailDTO)
        {
            // Returns whatever long the data layer's Create produces for the given DTO.
            return dal.Create(inStorePlanDetailDTO);
        }
        /// <summary>
        /// 根据外发出库单ID查询信息
        /// </summary>
        /// <param name="outFormId"></param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDetailDTO> GetByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            return dal.GetByOutFormIdAndOutProductId(outFormId, outProductId);
        }
        /// <summary>
        /// 通过外发入库计划ID查询信息
        /// </summary>
        /// <param name="inStorePlanId"></param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDetailDTO> GetByInStorePlanId(string inStorePlanId)
        {
            return dal.GetByInStorePlanId(inStorePlanId);
        }

        public SubcontractInStorePlanDetailDTO GetByPlanIdAndProductId(string planId, string productId)
        {
            return dal.GetByPlanIdAndProductId(planId, productId);
        }

        public void RemoveByInStorePlanId(string planId)
        {
            dal.RemoveByInStorePlanId(planId);
        }
    }
}
