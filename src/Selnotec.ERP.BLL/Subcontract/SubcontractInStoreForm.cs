/*
 * Passes subcontract in-store form operations to one data-layer SubcontractInStoreForm and returns
 * its results unchanged; no checks or conversions happen here.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.BLL.Subcontract
{
    public class SubcontractInStoreForm
    {
        /// <summary>
        /// One data-layer object per instance, used by every method below.
        /// </summary>
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractInStoreForm dal=new Selnotec.ERP.DAL.Subcontract.SubcontractInStoreForm();

        /// <summary>
        /// 创建外协入库单
        /// </summary>
        /// <param name="inStoreFormDTO"></param>
        /// <returns></returns>
        public string Create(SubcontractInStoreFormDTO inStoreFormDTO)
        {
            // Returns the string the data layer produces when it saves the form.
            return dal.Create(inStoreFormDTO);
        }

        /// <summary>
        /// 根据外协入库计划单Id和出库单Id获取外协入库单
        /// </summary>
        /// <param name="inStorePlanId"></param>
        /// <param name="outFormId"></param>
        /// <returns></returns>
        public IList<SubcontractInStoreFormDTO> GetByInStorePlanIdAndOutFormId(string inStorePlanId, string outFormId) {
            // Both ids are passed as given and the list comes straight from the data layer.
            return dal.GetByInStorePlanIdAndOutFormId(inStorePlanId, outFormId);
        }

        /// <summary>
        /// 根据外协入库计划单Id获取外协入库单
        /// </summary>
        /// <param name="inStorePlanId"></param>
        /// <returns></returns>
        public IList<SubcontractInStoreFormDTO> GetByInStorePlanId(string inStorePlanId)
        {
            return dal.GetByInStorePlanId(inStorePlanId);
        }

        /// <summary>
        /// 根据出库单Id和出库单中的产品Id获取已经完成的入库数量
        /// </summary>
        /// <param name="outFormId"></param>
        /// <param name="outProductId"></param>
        /// <returns>已经完成的入库数量</returns>
        public int GetInStoreAmountByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            // The completed in-store amount is the data layer's count, returned without
            // adjustment.
            return dal.GetInStoreAmountByOutFormIdAndOutProductId(outFormId, outProductId);
        }

        /// <summary>
        /// 取出所有外协物流出库单
        /// </summary>
        /// <returns></returns>
        public IList<SubcontractInStoreFormDTO> GetAllInStoreForm()
        {
            // Returns the data layer's full list of forms, with no filter applied here.
            return dal.GetAllInStoreForm();
        }
    }
}
