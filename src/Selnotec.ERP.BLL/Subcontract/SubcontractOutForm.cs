using System.Collections.Generic;
using Selnotec.ERP.DAL.Subcontract;


using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.BLL.Subcontract
{
    /// <summary>
    /// 分包出货单
    /// </summary>
    public class SubcontractOutForm
    {
        #region 变量
        /// <summary>
        /// The field name dataAccress is used as it stands, and is used the same way in both
        /// classes of this file.
        /// </summary>
        readonly Selnotec.ERP.DAL.Subcontract.SubcontractOutForm dataAccress = new Selnotec.ERP.DAL.Subcontract.SubcontractOutForm();
        #endregion

        #region 方法
        /// <summary>
        /// 保存分包出货单
        /// </summary>
        /// <param name="subcontractOutFormDTO"></param>
        /// <returns></returns>
        public string Save(SubcontractOutFormDTO subcontractOutFormDTO)
        {
            return dataAccress.Save(subcontractOutFormDTO);
        }

        /// <summary>
        /// 查询分包出货单
        /// </summary>
        /// <param name="queryCriteria"></param>
        /// <returns></returns>
        public IList<SubcontractOutFormDTO> Query(SubcontractOutFormQueryCriteria queryCriteria)
        {
            return dataAccress.Query(queryCriteria);
        }

        /// <summary>
        /// 根据Id获取分包出货单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SubcontractOutFormDTO GetById(string id)
        {
            return dataAccress.GetById(id);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Delete(string id, string operateBy)
        {
            dataAccress.Delete(id, operateBy);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Auditing(string id, string operateBy)
        {
            dataAccress.Auditing(id, operateBy);
        }

        /// <summary>
        /// 驳回
        /// </summary>
        /// <param name="id"></param>
        public void Reject(string id, string operateBy, string rejectReason)
        {
            // Unlike SubcontractBackToFactoryForm.Reject, this one also passes rejectReason down.
            dataAccress.Reject(id, operateBy, rejectReason);
        }

        /// <summary>
        /// 出库
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void OutStore(string id, string operateBy)
        {
            dataAccress.OutStore(id, operateBy);
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Close(string id, string operateBy)
        {
            dataAccress.Close(id, operateBy);
        }

        /// <summary>
        /// 根据出货单号和出货明细类型获取出库数
        /// </summary>
        /// <param name="outFormId"></param>
        /// <param name="outProductId"></param>
        /// <returns></returns>
        public int GetOutFromAmountByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            // Takes the same key pair as the in-store amount lookup in SubcontractInStoreForm.
            return dataAccress.GetOutFromAmountByOutFormIdAndOutProductId(outFormId, outProductId);
        }

        /// <summary>
        /// 根据出货单获取入库数
        /// </summary>
        /// <param name="outFormId"></param>
        /// <returns></returns>
        public int GetInStoreFromCountByOutFormId(string outFormId)
        { 
            return dataAccress.GetInStoreFromCountByOutFormId(outFormId);
        }

        #endregion
    }

    /// <summary>
    /// 分包退货单
    /// </summary>
    public class SubcontractBackToFactoryForm
    {
        #region 变量
        /// <summary>
        /// Has its own data-layer instance, separate from SubcontractOutForm's.
        /// </summary>
        readonly Selnotec.ERP.DAL.Subcontract.SubcontractBackToFactoryForm dataAccress = new Selnotec.ERP.DAL.Subcontract.SubcontractBackToFactoryForm();
        #endregion

        #region 方法

        /// <summary>
        /// 根据Id获取分包退货单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SubcontractBackToFactoryFormDTO GetById(string id)
        {
            return dataAccress.GetById(id);
        }

        /// <summary>
        /// 根据状态查询分包退货单
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public IList<SubcontractBackToFactoryFormDTO> GetByStatus(int status)
        {
            // status is passed as a raw int with no mapping in this layer.
            return dataAccress.GetByStatus(status);
        }

        /// <summary>
        /// 查询分包退货单
        /// </summary>
        /// <param name="queryCriteria"></param>
        /// <returns></returns>
        public IList<SubcontractBackToFactoryFormDTO> Query(SubcontractBackToFactoryQueryCriteria queryCriteria)
        {
            return dataAccress.Query(queryCriteria);
        }

        /// <summary>
        /// 创建分包退货单
        /// </summary>
        /// <param name="subcontractBackToFactoryFormDTO"></param>
        /// <returns></returns>
        public string Create(SubcontractBackToFactoryFormDTO subcontractBackToFactoryFormDTO)
        {
            return dataAccress.Create(subcontractBackToFactoryFormDTO);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Auditing(string id, string operateBy)
        {
            dataAccress.Auditing(id, operateBy);
        }

        /// <summary>
        /// 驳回
        /// </summary>
        /// <param name="id"></param>
        public void Reject(string id, string operateBy)
        {
            // Takes no reason argument, only id and operator.
            dataAccress.Reject(id, operateBy);
        }

        /// <summary>
        /// 出库
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void OutStore(string id, string operateBy)
        {
            dataAccress.OutStore(id, operateBy);
        }

        /// <summary>
        /// 获取指定Supplier和指定仓库的库存信息
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public IList<SubcontractStorageDTO> GetStorageOfSupplier(string supplierId, string houseCode)
        {
            // Both supplierId and houseCode are forwarded unchanged to select the stock rows.
            return dataAccress.GetStorageOfSupplier(supplierId, houseCode);
        }
        #endregion
    }
}
