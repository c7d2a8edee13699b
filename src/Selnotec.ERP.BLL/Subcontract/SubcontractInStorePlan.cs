using System.Collections.Generic;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;


namespace Selnotec.ERP.BLL.Subcontract
{
    /// <summary>
    /// 委外采购入库计划逻辑处理类
    /// </summary>
    public class SubcontractInStorePlan
    {
        /// <summary>
        /// The field is readonly, so the DAL object is fixed when the instance is created. Every
        /// method below forwards to it with no checks, so a null DTO or an empty id reaches the DAL
        /// as is.
        /// </summary>
        private readonly DAL.Subcontract.SubcontractInStorePlan dal = new DAL.Subcontract.SubcontractInStorePlan();

        /// <summary>
        /// 创建委外入库计划
        /// </summary>
        /// <param name="inStorePlanDTO"></param>
        public string Create(SubcontractInStorePlanDTO inStorePlanDTO)
        {
            // This returns whatever string the DAL's Create returns.
            return dal.Create(inStorePlanDTO);
        }

        /// <summary>
        ///根据委外采购入库计划Id得到入库计划
        /// </summary>
        /// <param name="id">委外采购入库计划Id</param>
        /// <returns></returns>
        public SubcontractInStorePlanDTO GetById(string id)
        {
            return dal.GetById(id);
        }

        /// <summary>
        /// 根据指定条件获取委外采购入库单
        /// </summary>
        /// <param name="queryCriteria">查询条件</param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDTO> Query(SubcontractInStorePlanQueryCriteria queryCriteria)
        {
            return dal.Query(queryCriteria);
        }

        /// <summary>
        /// 根据产品Id查询
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDTO> GetByProductId(string productId, string houseId)
        {
            return dal.GetByProductId(productId, houseId);
        }


        /// <summary>
        ///根据产品条码得到委外采购入库计划
        /// </summary>
        /// <param name="productBarId"></param>
        /// <param name="houseId"></param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDTO> GetByProductBarId(string productBarId, string houseId)
        {
            return dal.GetByProductBarId(productBarId, houseId);
        }



        /// <summary>
        /// 排程
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Confirm(string id, string operateBy)
        {
            // operateBy is passed with the id. This class records nothing itself.
            dal.Confirm(id, operateBy);
        }


        /// <summary>
        /// 委外计划入库修正
        /// </summary>
        /// <param name="inStorePlan"></param>
        public void Modify(SubcontractInStorePlanDTO inStorePlan)
        {
            dal.Modify(inStorePlan);
        }




    }
}
