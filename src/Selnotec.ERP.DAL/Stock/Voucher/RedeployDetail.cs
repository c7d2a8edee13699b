/*
 * Reads and writes the product lines of a stock transfer, keyed by transfer code and product code,
 * and checks quantities against the outgoing warehouse's stock. Add leaves the whole
 * check-and-insert decision to the database function RedeployDetail_Add. UpdateQuality and
 * UpdateBroken both go through the private Update, which compares the new amount with one Storage
 * column of the outgoing warehouse and writes only if the stock covers it. Both paths pass back
 * the stock figure they compared against, so a caller can show the available amount when the
 * result is 0. The list queries join Redeploy to reach the outgoing (FromWhere) or incoming
 * (ToWhere) warehouse.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 调拨明细
    /// </summary>
    public class RedeployDetail
    {
        /// <summary>
        /// 调出库可用量够时加入(同一商品则改数量), 返回 1; 不够返回 0; 带回调出库可用正品和残品
        /// </summary>
        public int Add(string redeployCode, string productCode, string productName, string unit, string size, int quality, int broken, out int curQuality, out int curBroken)
        {
            // The availability check, the insert and the merge for a product already on the
            // transfer all happen inside RedeployDetail_Add; only the first row it returns is
            // read.
            DataRow row = SqlHelper.ExecuteDataTable("select result, curQuality, curBroken from RedeployDetail_Add(@Code, @ProductCode, @ProductName, @Unit, @Size, @Quality, @Broken)",
                SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Size", size), SqlHelper.Param("@Quality", quality), SqlHelper.Param("@Broken", broken)).Rows[0];
            // Convert.ToInt32 throws on DBNull, so a null stock figure is reported as 0 instead.
            curQuality = row["curQuality"] is DBNull ? 0 : Convert.ToInt32(row["curQuality"]);
            curBroken = row["curBroken"] is DBNull ? 0 : Convert.ToInt32(row["curBroken"]);
            // result has no null guard; the summary above gives 1 for added and 0 for not enough
            // stock.
            return Convert.ToInt32(row["result"]);
        }

        /// <summary>
        /// 在调用方打开的工作单元中添加
        /// </summary>
        public int AddByIunitWork(string redeployCode, string productCode, string productName, string unit, string size, int quality, int broken, out int curQuality, out int curBroken)
        {
            // Delegates to Add with the same arguments, so the return value and both out values
            // are exactly those of Add.
            return Add(redeployCode, productCode, productName, unit, size, quality, broken, out curQuality, out curBroken);
        }

        public void Delete(string redeployCode, string productCode)
        {
            // Removes the line for that product on that transfer; nothing is reported when no row
            // matches.
            SqlHelper.ExecuteNonQuery("delete from RedeployDetail where RedeployCode = @Code and ProductCode = @ProductCode", SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ProductCode", productCode));
        }

        public DataSet ListByRedeployCode(string redeployCode)
        {
            // Returns the position columns LocationNo, LocationNoNew and UpQuantity as well as the
            // quantities, sorted by product code.
            return SqlHelper.ExecuteDataSet("select RedeployCode, ProductCode, ProductName, Unit, Size, Quality, Broken, LocationNo, LocationNoNew, UpQuantity from RedeployDetail where RedeployCode = @Code order by ProductCode",
                SqlHelper.Param("@Code", redeployCode));
        }

        /// <summary>
        /// 调出库可用量够时改正品数, 返回 1, 否则 0
        /// </summary>
        public int UpdateQuality(string redeployCode, string productCode, int amount, out int curAmount)
        {
            // Good items are checked against the ForOrder column of the outgoing stock, not its
            // Quality column.
            return Update("Quality", "ForOrder", redeployCode, productCode, amount, out curAmount);
        }

        public int UpdateBroken(string redeployCode, string productCode, int amount, out int curAmount)
        {
            // Broken items are checked against the Broken column of the outgoing stock.
            return Update("Broken", "Broken", redeployCode, productCode, amount, out curAmount);
        }

        /// <summary>
        /// 带调出库的正残品数量
        /// </summary>
        public DataSet ListByRedeployCodeWithStorage(string redeployCode)
        {
            // The left join with coalesce turns a product that has no Storage row in the outgoing
            // warehouse into 0 and 0 instead of nulls.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, d.Unit, d.Size, d.Quality, d.Broken, coalesce(s.Quality, 0) StorageQuality, coalesce(s.Broken, 0) StorageBroken " +
                "from RedeployDetail d join Redeploy r on r.RedeployCode = d.RedeployCode left join Storage s on s.HouseCode = r.FromWhere and s.ProductCode = d.ProductCode " +
                "where d.RedeployCode = @Code order by d.ProductCode", SqlHelper.Param("@Code", redeployCode));
        }

        /// <summary>
        /// 带调出库(或调入库)的货位; QualityBig 为调出库正品数
        /// </summary>
        public DataTable GetDetailWithStockPos(string redeployCode, bool isOutStock)
        {
            // @Out picks the warehouse for the position columns: true joins FromWhere, false joins
            // ToWhere. The second Storage join o always uses FromWhere, so QualityBig stays the
            // outgoing good stock either way. Missing positions become '', so they sort before
            // lines that have a position.
            return SqlHelper.ExecuteDataTable("select d.ProductCode, d.ProductName, d.Unit, d.Size, d.Quality, d.Broken, d.LocationNo, coalesce(s.QualityPos, '') QualityPos, coalesce(s.BrokenPos, '') BrokenPos, " +
                "coalesce(o.Quality, 0) QualityBig from RedeployDetail d join Redeploy r on r.RedeployCode = d.RedeployCode " +
                "left join Storage s on s.HouseCode = case when @Out then r.FromWhere else r.ToWhere end and s.ProductCode = d.ProductCode " +
                "left join Storage o on o.HouseCode = r.FromWhere and o.ProductCode = d.ProductCode where d.RedeployCode = @Code order by QualityPos, d.ProductCode",
                SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@Out", isOutStock));
        }

        /// <summary>
        /// column and stockColumn are pasted into the SQL text, so only the fixed column names from
        /// UpdateQuality and UpdateBroken reach it; the other values go in as parameters.
        /// </summary>
        private static int Update(string column, string stockColumn, string redeployCode, string productCode, int amount, out int curAmount)
        {
            // s is an aggregate with no group by, so it yields exactly one row even when the
            // transfer or the stock row is missing, and coalesce makes that 0. u updates only when
            // Cur >= @Amount and returns 1 per row changed, and the outer select counts those
            // rows. Example: stock 5 and amount 7 give no update, Result 0, Cur 5; amount 3 gives
            // Result 1, Cur 5.
            DataRow row = SqlHelper.ExecuteDataTable("with s as (select coalesce(max(st." + stockColumn + "), 0) Cur from Redeploy r left join Storage st on st.HouseCode = r.FromWhere " +
                "and st.ProductCode = @ProductCode where r.RedeployCode = @Code), u as (update RedeployDetail set " + column + " = @Amount from s " +
                "where RedeployCode = @Code and ProductCode = @ProductCode and s.Cur >= @Amount returning 1) select (select count(*) from u) Result, Cur from s",
                SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Amount", amount)).Rows[0];
            // Cur can't be null because of the coalesce in s, so no DBNull check is needed here.
            curAmount = Convert.ToInt32(row["Cur"]);
            return Convert.ToInt32(row["Result"]);
        }
    }
}
