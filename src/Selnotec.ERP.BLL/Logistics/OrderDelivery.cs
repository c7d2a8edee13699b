using System.Data;
using Selnotec.ERP.DAL.Logistics;

namespace Selnotec.ERP.BLL.Logistics
{
    /// <summary>
    /// 订单配送业务逻辑层
    /// </summary>
    public class OrderDelivery
    {
        /// <summary>
        /// Every method forwards its arguments unchanged to this DAL instance. Warehouse, area,
        /// order and product identifiers travel as strings, so their format and any list separators
        /// are fixed by the DAL query, not here.
        /// </summary>
        private readonly Selnotec.ERP.DAL.Logistics.OrderDelivery orderDeliveryDAL = new Selnotec.ERP.DAL.Logistics.OrderDelivery();

        /// <summary>
        /// 获取发货仓库信息
        /// </summary>
        /// <param name="originalWarehouseID">原始发货仓库ID</param>
        /// <param name="products">包含商品编号</param>
        /// <returns></returns>
        public DataSet GetDeliveryWarehouse(string originalWarehouseID, string products)
        {
            // products can hold more than one product code in one string.
            return orderDeliveryDAL.GetDeliveryWarehouse(originalWarehouseID, products);
        }
        /// <summary>
        /// 分配配送区域
        /// </summary>
        /// <param name="areaId">area表的自增列</param>
        /// <param name="products">商品编号</param>
        public DataSet GetDeliveryWarehouseByAll(string areaId, string products)
        {
            return orderDeliveryDAL.GetDeliveryWarehouseByAll(areaId, products);
        }

        /// <summary>
        /// 拉单补货分配区域
        /// </summary>
        /// <param name="originalWarehouseID">原始发货仓库ID</param>
        /// <param name="products">包含商品编号</param>       
        public DataSet GetDeliveryWarehouseByAddSku(string originalWarehouseID, string products, string productId, int amount)
        {
            // Alongside the existing products string, also passes the one productId being added
            // and its amount.
            return orderDeliveryDAL.GetDeliveryWarehouseByAddSku(originalWarehouseID, products, productId, amount);
        }

        /// <summary>
        /// 指定仓库和商品ID查看分配信息
        /// </summary>
        /// <param name="warehouseId"></param>
        /// <param name="skuIds"></param>
        /// <returns></returns>
        public DataSet GetForOrderBySKUIds(string warehouseId, string skuIds)
        {
            return orderDeliveryDAL.GetForOrderBySKUIds(warehouseId, skuIds);
        }

        /// <summary>
        /// 分配配送区域；用于订单拆单
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="products"></param>
        /// <returns></returns>
        public DataSet GetDeliveryWarehouseBySplit(string areaId, string products)
        {
            // Takes the same arguments as GetDeliveryWarehouseByAll but calls the split-order
            // query.
            return orderDeliveryDAL.GetDeliveryWarehouseBySplit(areaId, products);
        }

        /// <summary>
        /// 指定区域（配送）
        /// </summary>
        /// <param name="oldOrderId"></param>
        /// <param name="areaId"></param>
        /// <param name="products"></param>
        /// <param name="isNoStock"></param>
        /// <returns></returns>
        public DataSet GetFixedAreaByAll(string oldOrderId, string areaId, string products, out bool isNoStock)
        {
            // isNoStock is set only by the DAL call. This method adds no default of its own.
            return orderDeliveryDAL.GetFixedAreaByAll(oldOrderId, areaId, products, out isNoStock);
        }
    }
}
