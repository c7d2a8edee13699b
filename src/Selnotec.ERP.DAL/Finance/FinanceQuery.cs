/*
 * Finance lookups that each return a DataTable, mostly with Chinese column captions, for
 * warehouses, suppliers, departments, brands and month-end stock. QueryComm finds these methods by
 * name through reflection and checks their parameter count, so each method's name and signature
 * form its contract. Adding an overload under an existing name would make that lookup throw
 * AmbiguousMatchException.
 */
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 财务查询: 每个查询返回一个 DataTable, 由 QueryComm / ReflectCallDAL 按名称调用
    /// </summary>
    public class FinanceQuery
    {
        public DataTable GetHouse()
        {
            return SqlHelper.ExecuteDataTable("select HouseCode as 仓库编码, HouseName as 仓库名称 from Storehouse order by HouseCode");
        }

        public DataTable GetSupplier()
        {
            // The supplier ID is cast to varchar, so this column holds text rather than numbers;
            // GetBusinessBrand does the same for BrandID.
            return SqlHelper.ExecuteDataTable("select cast(SupplierID as varchar(20)) as 供应商编号, SupplierName as 供应商名称 from Supplier order by SupplierID");
        }

        public DataTable GetDept()
        {
            return SqlHelper.ExecuteDataTable("select DeptNo, DeptName from Dept order by DeptNo");
        }

        public DataTable GetBusinessBrand()
        {
            return SqlHelper.ExecuteDataTable("select cast(BrandID as varchar(20)) as 品牌编码, Name as 品牌名称 from Brand order by BrandID");
        }

        /// <summary>
        /// 期末结存 (月份 @monthno, 仓库 @housecode 与产品 @productcode 可用 % 通配), 供倒分成本
        /// </summary>
        public DataTable GetEndStock(SortedList<string, object> param)
        {
            // All three keys must exist in param or the SortedList indexer throws
            // KeyNotFoundException. A null house or product value becomes '%' and matches
            // everything, while "A%" matches codes starting with A. The date, unit cost and cost
            // amount columns come back as null, null and 0.
            return SqlHelper.ExecuteDataTable("select HouseCode as 仓库编码, ProductCode as 产品编码, CountTime as 时间, Quantity as 待分数量,"
                + " cast(null as timestamp) as 相关日期, cast(null as numeric) as 成本单价, cast(0 as numeric) as 成本金额"
                + " from FinanceStockBalance where MonthNo = @monthno and HouseCode like coalesce(@housecode, '%') and ProductCode like coalesce(@productcode, '%')"
                + " order by HouseCode, ProductCode",
                SqlHelper.Param("@monthno", param["@monthno"]), SqlHelper.Param("@housecode", param["@housecode"]), SqlHelper.Param("@productcode", param["@productcode"]));
        }

        public DataTable GetEndStockByHouse(string monthNo, string houseCode)
        {
            // Unlike GetEndStock, month and house must match exactly; no wildcards apply.
            return SqlHelper.ExecuteDataTable("select ProductCode as 产品编码, Quantity as 数量 from FinanceStockBalance where MonthNo = @MonthNo and HouseCode = @HouseCode order by ProductCode",
                SqlHelper.Param("@MonthNo", monthNo), SqlHelper.Param("@HouseCode", houseCode));
        }
    }
}
