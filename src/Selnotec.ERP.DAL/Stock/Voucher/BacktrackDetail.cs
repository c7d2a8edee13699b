/*
 * Writes and reads the detail lines of supplier return vouchers. Lines are added one at a time, or
 * in bulk from current stock, where each product's price and tax rate come from its latest audited
 * purchase. The read methods return a voucher's lines alone, lines for several vouchers, or lines
 * joined with stock positions and quantities in the voucher's warehouse.
 */
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退供单明细
    /// </summary>
    public class BacktrackDetail
    {
        public void Add(string backtrackCode, string productCode, string productName, string unit, string size, int quality, int broken, int unrepaired, decimal unitPrice, decimal taxRate)
        {
            // The caller's values are inserted as given, with no check that the voucher exists.
            SqlHelper.ExecuteNonQuery("insert into BacktrackDetail(BacktrackCode, ProductCode, ProductName, Unit, Size, Quality, Broken, Unrepaired, UnitPrice, TaxRate) " +
                "values (@Code, @ProductCode, @ProductName, @Unit, @Size, @Quality, @Broken, @Unrepaired, @UnitPrice, @TaxRate)",
                SqlHelper.Param("@Code", backtrackCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Size", size), SqlHelper.Param("@Quality", quality), SqlHelper.Param("@Broken", broken), SqlHelper.Param("@Unrepaired", unrepaired),
                SqlHelper.Param("@UnitPrice", unitPrice), SqlHelper.Param("@TaxRate", taxRate));
        }

        /// <summary>
        /// 统退: 退供单库房中由该供应商供货的商品全部库存计入明细, 单价取最近一次进价
        /// </summary>
        public void AddBacktrackSyn(string backtrackCode)
        {
            // Every product in the voucher's warehouse with any stock is considered. For example,
            // 0 good and 2 broken gives 2 > 0, so it is included. The inner lateral join then
            // drops products that never had an audited purchase from the voucher's supplier. Rows
            // that hit a conflict are skipped, so the rest of the insert still goes ahead.
            SqlHelper.ExecuteNonQuery("insert into BacktrackDetail(BacktrackCode, ProductCode, ProductName, Unit, Size, Quality, Broken, Unrepaired, UnitPrice, TaxRate) " +
                "select b.BacktrackCode, s.ProductCode, s.ProductName, s.Unit, s.Size, s.Quality, s.Broken, s.Unrepaired, pd.UnitPrice, pd.TaxRate from Backtrack b " +
                "join Storage s on s.HouseCode = b.HouseCode and s.Quality + s.Broken + s.Unrepaired > 0 " +
                "join lateral (select d.UnitPrice, d.TaxRate from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where p.SupplierID = b.SupplierID and p.Status = 2 " +
                "and d.ProductCode = s.ProductCode order by p.StoreTime desc limit 1) pd on true where b.BacktrackCode = @Code on conflict do nothing", SqlHelper.Param("@Code", backtrackCode));
        }

        public DataSet ListByBacktrackCode(string backtrackCode)
        {
            return SqlHelper.ExecuteDataSet("select * from BacktrackDetail where BacktrackCode = @Code order by ProductCode", SqlHelper.Param("@Code", backtrackCode));
        }

        public DataTable GetDeatilByBacktrackCodes(List<string> backtrackCodes)
        {
            // A null list throws when converted to an array. An empty one returns no rows.
            return SqlHelper.ExecuteDataTable("select * from BacktrackDetail where BacktrackCode = any(@Codes) order by BacktrackCode, ProductCode", SqlHelper.Param("@Codes", backtrackCodes.ToArray()));
        }

        public DataTable GetDetailWithPos(string backtrackCode)
        {
            // The left join keeps lines whose product has no storage row, with null positions and
            // quantities. Sorting by QualityPos first orders the lines by shelf position.
            return SqlHelper.ExecuteDataTable("select d.*, s.QualityPos, s.BrokenPos, s.Quality as StorageQuality, s.Broken as StorageBroken, s.Unrepaired as StorageUnrepaired from BacktrackDetail d " +
                "join Backtrack b on b.BacktrackCode = d.BacktrackCode left join Storage s on s.HouseCode = b.HouseCode and s.ProductCode = d.ProductCode where d.BacktrackCode = @Code order by s.QualityPos, d.ProductCode",
                SqlHelper.Param("@Code", backtrackCode));
        }
    }
}
