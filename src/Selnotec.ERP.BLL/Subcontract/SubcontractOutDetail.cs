/*
 * Passes saves, lookups and settlement price updates for subcontract out-form details straight to
 * one DAL SubcontractOutDetail instance, with no checks or conversion.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.BLL.Subcontract
{
    public class SubcontractOutDetail
    {
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractOutDetail dal = new Selnotec.ERP.DAL.Subcontract.SubcontractOutDetail();

        /// <summary>
        /// 保存子订货单据
        /// </summary>
        /// <param name="subcontractOutDetailDTO"></param>
        /// <returns></returns>
        public long Save(SubcontractOutDetailDTO subcontractOutDetailDTO)
        {
            // Returns the DAL's long result unchanged. Nothing here validates the DTO.
            return dal.Save(subcontractOutDetailDTO);
        }

        /// <summary>
        /// 根据单据编码得到子订货单据
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public IList<SubcontractOutDetailDTO> GetByFormId(string formId)
        {
            return dal.GetByFormId(formId);
        }

        /// <summary>
        /// 根据出库单号和操作人 ，查询商品详情
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="operateBy"></param>
        /// <returns></returns>
        public IList<SubcontractOutDetailDTO> GetDetailsByFormId(string formId, string operateBy)
        {
            // Passes both the form ID and the operator to the DAL, while GetByFormId passes the
            // form ID alone.
            return dal.GetDetailsByFormId(formId, operateBy);
        }

        /// <summary>
        /// 更新结算单价
        /// </summary>
        /// <param name="outFormId"></param>
        /// <param name="productCode"></param>
        /// <param name="singleLossPrice"></param>
        public void UpdateSingleLossPrice(string outFormId, string productCode,decimal singleLossPrice)
        {
            // Passes the three values through. No range check is made on singleLossPrice.
            dal.UpdateSingleLossPrice(outFormId, productCode, singleLossPrice);
        }
    }
}
