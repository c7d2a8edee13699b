using System.Data;
using System.Collections.Generic;
using Selnotec.ERP.DAL.Supplier;
using Selnotec.ERP.Model.Supplier;

namespace Selnotec.ERP.BLL.Supplier
{
    /// <summary>
    /// 厂商
    /// </summary>
    public class FactoryBll
    {
        /// <summary>
        /// Every method below forwards its arguments to FactoryDal unchanged and returns its result
        /// as is. There is no validation at this layer. Each FactoryBll creates its own FactoryDal.
        /// </summary>
        private FactoryDal factoryDal = new FactoryDal();
        #region 厂商管理
        /// <summary>
        /// 新增厂商
        /// </summary>
        /// <param name="factoryId">厂商Id</param>
        /// <param name="factoryName">厂商名称</param>
        /// <param name="backAddress">返品地址</param>
        /// <param name="linkMan">联系人</param>
        /// <param name="phone">电话</param>
        /// <returns></returns>
        public bool AddFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // The bool comes straight from FactoryDal. No check for an existing factoryId is made
            // here.
            return factoryDal.AddFactory(factoryId, factoryName, backAddress, linkMan, phone);
        }

        /// <summary>
        /// 更新厂商信息，不包括代理品牌
        /// </summary>
        /// <param name="factoryId">厂商Id</param>
        /// <param name="factoryName">厂商名称</param>
        /// <param name="backAddress">返品地址</param>
        /// <param name="linkMan">联系人</param>
        /// <param name="phone">电话</param>
        public void UpdateFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            factoryDal.UpdateFactory(factoryId, factoryName, backAddress, linkMan, phone);
        }

        /// <summary>
        /// 删除厂商
        /// </summary>
        /// <param name="factoryId">厂商Id</param>
        public void DeleteFactory(string factoryId)
        {
            factoryDal.DeleteFactory(factoryId);
        }

        /// <summary>
        /// 获取厂商实体
        /// </summary>
        /// <param name="factoryId">厂商Id</param>
        /// <returns></returns>
        public Factory GetFactoryModel(string factoryId)
        {
            return factoryDal.GetFactoryModel(factoryId);
        }

        /// <summary>
        /// 搜索，只搜索厂商主信息，不包括代理品牌
        /// </summary>
        /// <param name="factoryId">厂商Id</param>
        /// <param name="factoryName">厂商名称</param>
        /// <param name="backAddress">返品地址</param>
        /// <param name="linkMan">联系人</param>
        /// <param name="phone">电话</param>
        /// <returns></returns>
        public DataSet SearchFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // This takes the same filters as SearchFactoryList. The only difference is the return
            // shape: a DataSet here, a typed list there.
            return factoryDal.SearchFactory(factoryId, factoryName, backAddress, linkMan, phone);
        }

        /// <summary>
        /// 搜索厂商列表
        /// </summary>
        /// <param name="factoryId"></param>
        /// <param name="factoryName"></param>
        /// <param name="backAddress"></param>
        /// <param name="linkMan"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public IList<Factory> SearchFactoryList(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            return factoryDal.SearchFactoryList(factoryId, factoryName, backAddress, linkMan, phone);
        }

        /// <summary>
        /// 根据供应商Id获取工厂DataSet
        /// </summary>
        /// <param name="supplierId">供应商Id</param>
        /// <returns></returns>
        public DataSet GetFactoryBySupplierId(int supplierId)
        {
            // This has the same key as GetFactoryListBySupplierId, returned as a DataSet instead
            // of a list of Factory.
            return factoryDal.GetFactoryBySupplierId(supplierId);
        }

        /// <summary>
        /// 根据供应商Id获取工厂列表
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<Factory> GetFactoryListBySupplierId(int supplierId)
        {
            return factoryDal.GetFactoryListBySupplierId(supplierId);
        }

        /// <summary>
        /// 判断供应商与工厂是否存在
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        /// <returns></returns>
        public int SupplierFactoryIsExist(int supplierId, string factoryId)
        {
            // The int is returned unconverted. Its meaning, and how a caller should test it, is
            // defined by FactoryDal.
            return factoryDal.SupplierFactoryIsExist(supplierId, factoryId);
        }

        /// <summary>
        /// 添加供应商与工厂关系
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        public void AddSupplierFactory(int supplierId, string factoryId)
        {
            factoryDal.AddSupplierFactory(supplierId, factoryId);
        }

        /// <summary>
        /// 更新供应商与工厂关系表（更改状态）
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        public void DeleteSupplierFactory(int supplierId, string factoryId)
        {
            // This and DeleteSupplierFactoryRelation take the same key pair. How the two differ is
            // decided entirely in FactoryDal.
            factoryDal.DeleteSupplierFactory(supplierId, factoryId);
        }

        /// <summary>
        /// 彻底删除供应商与工厂关系表
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        public void DeleteSupplierFactoryRelation(int supplierId, string factoryId)
        {
            factoryDal.DeleteSupplierFactoryRelation(supplierId, factoryId);
        }

        /// <summary>
        /// 判断供应商与工厂关系表中状态，存在状态返回-1，不存在返回-2
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        /// <returns></returns>
        public int GetSupplierFactoryStatus(int supplierId, string factoryId)
        {
            // The -1 and -2 codes are produced by FactoryDal. This method neither checks nor maps
            // them.
            return factoryDal.GetSupplierFactoryStatus(supplierId, factoryId);
        }

        /// <summary>
        /// 更新供应商与工厂关系表状态
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        public void UpdateSupplierFactory(int supplierId, string factoryId)
        {
            // No status argument is passed, so FactoryDal decides what the status becomes.
            factoryDal.UpdateSupplierFactory(supplierId,factoryId);
        }


        /// <summary>
        /// 获取指定供应商所维护的工厂列表
        /// </summary>
        /// <param name="supplierId">供应商Id</param>
        /// <returns></returns>
        public IList<Factory> GetValidateFactory(int supplierId)
        {
            // GetValidateFactory, GetValidateFactoryDataSet and GetValidateFactoryDataSetEx all
            // take only supplierId. They differ in return type and in the DAL query each one
            // calls.
            return factoryDal.GetValidateFactory(supplierId);
        }

        /// <summary>
        /// 得到指定供应商所维护的工厂Dataset，字段包括FactoryID,FactoryName
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public DataSet GetValidateFactoryDataSet(int supplierId)
        {
            return factoryDal.GetValidateFactoryDataSet(supplierId);
        }

        /// <summary>
        /// 得到指定供应商所维护的工厂Dataset（SC投放）
        /// </summary>
        /// <returns></returns>
        public DataSet GetValidateFactoryDataSetEx(int supplierId)
        {
            return factoryDal.GetValidateFactoryDataSetEx(supplierId);
        }
        #endregion
    }
}
