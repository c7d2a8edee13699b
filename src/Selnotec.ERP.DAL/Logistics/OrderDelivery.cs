/*
 * Chooses shipping warehouses for an order's products by available stock, which is Quality minus
 * ForOrder summed over Storage. Items turns the comma-separated product list into a CTE named p.
 * Stock is a correlated fragment that works only inside a query exposing the aliases h
 * (warehouses) and p (products). The public methods combine these with different candidate
 * warehouses and orderings. Whole-order methods return at most one warehouse row; per-product
 * methods return one row per product.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Logistics
{
    /// <summary>
    /// 订单的发货仓库: products 为逗号分隔的商品编号 (SKU), 每个需要 1 件; 可用库存 = 正品 - 订单占用
    /// </summary>
    public class OrderDelivery
    {
        /// <summary>
        /// distinct collapses repeated codes, so a product listed twice still needs only 1 unit.
        /// </summary>
        private const string Items = "with p as (select distinct unnest(string_to_array(@Products, ',')) as ProductCode, 1 as Amount), ";

        /// <summary>
        /// A warehouse with no Storage rows yields 0 rather than null, so comparisons with p.Amount
        /// stay true or false.
        /// </summary>
        private const string Stock = "coalesce((select sum(s.Quality - s.ForOrder) from Storage s where s.HouseCode = h.HouseCode and s.ProductCode = p.ProductCode), 0)";

        /// <summary>
        /// 每个商品的发货仓: 原仓有货则原仓, 否则可用库存最多的仓
        /// </summary>
        public DataSet GetDeliveryWarehouse(string originalWarehouseID, string products)
        {
            return GetDeliveryWarehouseByAddSku(originalWarehouseID, products, "", 0);
        }

        /// <summary>
        /// 区域的发货仓中 (按顺序) 第一个能发全部商品的仓; 都不能时取第一个
        /// </summary>
        public DataSet GetDeliveryWarehouseByAll(string areaId, string products)
        {
            // Sorting by the HasStock column first puts any warehouse that covers every product on
            // top. Ties fall back to the area's OrderBy, then HouseCode. An area with no
            // warehouses returns no row.
            return SqlHelper.ExecuteDataSet(Items + "h as (select HouseCode, OrderBy from AreaWarehouse where AreaID = @AreaID)"
                + " select h.HouseCode, not exists (select 1 from p where " + Stock + " < p.Amount) as HasStock from h"
                + " order by 2 desc, h.OrderBy, h.HouseCode limit 1",
                SqlHelper.Param("@AreaID", areaId), SqlHelper.Param("@Products", products));
        }

        /// <summary>
        /// 补货: 原有商品各 1 件, 加补的商品 productId 需 amount 件
        /// </summary>
        public DataSet GetDeliveryWarehouseByAddSku(string originalWarehouseID, string products, string productId, int amount)
        {
            // p removes productId from the listed codes and adds it back with amount only when
            // amount > 0. Candidates are every house in Storage plus the original one. For each
            // product, the original wins if it holds enough. Otherwise the most available stock
            // wins, then the original, then the lowest code. Example: original A has 0, B has 3
            // and C has 5, so C is chosen.
            return SqlHelper.ExecuteDataSet("with q as (select distinct unnest(string_to_array(@Products, ',')) as ProductCode), p as (select ProductCode, 1 as Amount from q where ProductCode <> @ProductID union all select @ProductID, @Amount where @Amount > 0),"
                + " h as (select distinct HouseCode from Storage union select @House)"
                + " select p.ProductCode, (select h.HouseCode from h order by (" + Stock + " >= p.Amount and h.HouseCode = @House) desc, " + Stock + " desc, h.HouseCode = @House desc, h.HouseCode limit 1) as HouseCode"
                + " from p order by p.ProductCode",
                SqlHelper.Param("@House", originalWarehouseID), SqlHelper.Param("@Products", products), SqlHelper.Param("@ProductID", productId ?? ""), SqlHelper.Param("@Amount", amount));
        }

        public DataSet GetForOrderBySKUIds(string warehouseId, string skuIds)
        {
            // Usable is computed per Storage row, not summed.
            return SqlHelper.ExecuteDataSet("select ProductCode, Quality, ForOrder, Quality - ForOrder as Usable from Storage where HouseCode = @House and ProductCode = any(string_to_array(@Skus, ',')) order by ProductCode",
                SqlHelper.Param("@House", warehouseId), SqlHelper.Param("@Skus", skuIds));
        }

        /// <summary>
        /// 拆单: 每个商品取区域发货仓中 (按顺序) 第一个有货的仓, 都没有货时为空
        /// </summary>
        public DataSet GetDeliveryWarehouseBySplit(string areaId, string products)
        {
            // A product that no area warehouse can cover keeps its row, with a null HouseCode.
            return SqlHelper.ExecuteDataSet(Items + "h as (select HouseCode, OrderBy from AreaWarehouse where AreaID = @AreaID)"
                + " select p.ProductCode, (select h.HouseCode from h where " + Stock + " >= p.Amount order by h.OrderBy, h.HouseCode limit 1) as HouseCode from p order by p.ProductCode",
                SqlHelper.Param("@AreaID", areaId), SqlHelper.Param("@Products", products));
        }

        /// <summary>
        /// 指定区域: 能发全部商品的区域仓, 原订单的仓优先; 都不能时取第一个并报无库存
        /// </summary>
        public DataSet GetFixedAreaByAll(string oldOrderId, string areaId, string products, out bool isNoStock)
        {
            // After HasStock, the warehouse of the old order comes first. coalesce makes that test
            // false when oldOrderId matches no order.
            DataSet ds = SqlHelper.ExecuteDataSet(Items + "h as (select HouseCode, OrderBy from AreaWarehouse where AreaID = @AreaID)"
                + " select h.HouseCode, not exists (select 1 from p where " + Stock + " < p.Amount) as HasStock from h"
                + " order by 2 desc, coalesce(h.HouseCode = (select HouseCode from OrderForm where FormCode::text = @OldOrder), false) desc, h.OrderBy, h.HouseCode limit 1",
                SqlHelper.Param("@OldOrder", oldOrderId ?? ""), SqlHelper.Param("@AreaID", areaId), SqlHelper.Param("@Products", products));
            // HasStock true sorts first, so a false top row means no area warehouse covers
            // everything. An area with no warehouses also counts as no stock.
            isNoStock = ds.Tables[0].Rows.Count == 0 || !(bool)ds.Tables[0].Rows[0]["HasStock"];
            return ds;
        }
    }
}
