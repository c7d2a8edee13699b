/*
 * Keeps the lines of a scrap order in ScrapDetail, an editing copy in ScrapDetailModify, and the
 * stock moves for scrapping. UpdateModifyByDetail copies the real lines into ScrapDetailModify,
 * DeleteDetailModify and InsertDetailModify change that copy, and InsertScrapDetailBatch writes it
 * back and recomputes Scrap.QualitySum. Shipping out uses the shared OutStockSql, which lowers
 * Storage.Broken and raises ScrapDetail.OutAmount together, while ScrapReject adds to
 * Storage.BrokenOnWay.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Defective
{
    /// <summary>
    /// 报废单明细与报废变更单明细
    /// </summary>
    public class ScrapDetailData
    {
        /// <summary>
        /// {0} is the amount expression and {1} an extra filter. d keeps lines where OutAmount plus
        /// the amount stays within Quality, st lowers Broken at the scrap's house only where Broken
        /// covers the amount, and the last update raises OutAmount only for products st changed, so
        /// stock and line move together. Example: Quality 10, OutAmount 4, amount 5 gives 9 &lt;=
        /// 10, but with Broken 3 st skips the product and the result is false.
        /// </summary>
        private const string OutStockSql = "with d as (select sd.ScrapNo, sd.ProductCode, s.HouseCode, {0} as Amount from ScrapDetail sd join Scrap s on s.ScrapNo = sd.ScrapNo where sd.ScrapNo = @ScrapNo and sd.OutAmount + {0} <= sd.Quality{1}), " +
            "st as (update Storage t set Broken = t.Broken - d.Amount from d where t.HouseCode = d.HouseCode and t.ProductCode = d.ProductCode and t.Broken >= d.Amount returning t.ProductCode) " +
            "update ScrapDetail sd set OutAmount = sd.OutAmount + d.Amount, OutIP = @IP from d where sd.ScrapNo = d.ScrapNo and sd.ProductCode = d.ProductCode and d.ProductCode in (select ProductCode from st)";

        public DataSet GetDetailbyScrapID(string scrapId)
        {
            return SqlHelper.ExecuteDataSet("select * from ScrapDetail where ScrapNo = @ScrapNo order by ProductCode", SqlHelper.Param("@ScrapNo", scrapId));
        }

        public bool InsertScrapDetail(string scrapNo, string productCode, string productName, int quality, string unit, string size, string updateBy)
        {
            return Insert("ScrapDetail", scrapNo, productCode, productName, quality, unit, size, updateBy);
        }

        /// <summary>
        /// 以变更单明细替换报废单明细, 并重算报废总数
        /// </summary>
        public bool InsertScrapDetailBatch(string scrapNo, string updateBy)
        {
            // Old lines are deleted before the copy so no product appears twice, and QualitySum is
            // recomputed after the insert; coalesce gives 0 when the copy is empty. Each copied
            // line is stamped with the caller's updateBy.
            return SqlHelper.ExecuteNonQuery("delete from ScrapDetail where ScrapNo = @ScrapNo; " +
                "insert into ScrapDetail(ScrapNo, ProductCode, ProductName, Quality, Unit, Size, UpdateBy) select ScrapNo, ProductCode, ProductName, Quality, Unit, Size, @UpdateBy from ScrapDetailModify where ScrapNo = @ScrapNo; " +
                "update Scrap set QualitySum = (select coalesce(sum(Quality), 0) from ScrapDetail where ScrapNo = @ScrapNo), UpdateBy = @UpdateBy, UpdateTime = clock_timestamp() where ScrapNo = @ScrapNo",
                SqlHelper.Param("@ScrapNo", scrapNo), SqlHelper.Param("@UpdateBy", updateBy)) > 0;
        }

        public bool ClearScrapDetail(string scrapNo)
        {
            // Returns false when the scrap had no lines.
            return SqlHelper.ExecuteNonQuery("delete from ScrapDetail where ScrapNo = @ScrapNo", SqlHelper.Param("@ScrapNo", scrapNo)) > 0;
        }

        /// <summary>
        /// 报废出库: 扣减报废单库房的残品库存, 不足或超出报废数则不出
        /// </summary>
        public bool OutStock(string scrapNo, string productCode, int amount, string ip)
        {
            // The amount can be below the remaining quantity, so one line can go out over several
            // calls.
            return SqlHelper.ExecuteNonQuery(string.Format(OutStockSql, "@Amount", " and sd.ProductCode = @ProductCode"), SqlHelper.Param("@ScrapNo", scrapNo),
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Amount", amount), SqlHelper.Param("@IP", ip)) > 0;
        }

        public bool OutStockBatch(string scrapNo, string ip)
        {
            // Each line's full Quality is the amount, so only lines with OutAmount not above 0
            // qualify; lines short of stock are skipped while others go out, and true means at
            // least one went out.
            return SqlHelper.ExecuteNonQuery(string.Format(OutStockSql, "sd.Quality", ""), SqlHelper.Param("@ScrapNo", scrapNo), SqlHelper.Param("@IP", ip)) > 0;
        }

        /// <summary>
        /// 报废驳回: 商品计入报废单库房的残品在途
        /// </summary>
        public bool ScrapReject(string scrapNo, string productCode, int amount)
        {
            // Only an existing Storage row for the scrap's house and product changes; with none,
            // nothing is inserted and the result is false.
            return SqlHelper.ExecuteNonQuery("update Storage t set BrokenOnWay = t.BrokenOnWay + @Amount from Scrap s where s.ScrapNo = @ScrapNo and t.HouseCode = s.HouseCode and t.ProductCode = @ProductCode",
                SqlHelper.Param("@ScrapNo", scrapNo), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Amount", amount)) > 0;
        }

        public bool ScrapDetailModify(string scrapNo, string productCode, int quality)
        {
            // Changes only the line; QualitySum is not recomputed here.
            return SqlHelper.ExecuteNonQuery("update ScrapDetail set Quality = @Quality, UpdateTime = localtimestamp where ScrapNo = @ScrapNo and ProductCode = @ProductCode",
                SqlHelper.Param("@ScrapNo", scrapNo), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Quality", quality)) > 0;
        }

        public bool UpdateModifyByDetail(string scrapID)
        {
            // Reverse of InsertScrapDetailBatch: the copy is rebuilt from the real lines and keeps
            // their UpdateBy.
            return SqlHelper.ExecuteNonQuery("delete from ScrapDetailModify where ScrapNo = @ScrapNo; " +
                "insert into ScrapDetailModify(ScrapNo, ProductCode, ProductName, Quality, Unit, Size, UpdateBy) select ScrapNo, ProductCode, ProductName, Quality, Unit, Size, UpdateBy from ScrapDetail where ScrapNo = @ScrapNo",
                SqlHelper.Param("@ScrapNo", scrapID)) > 0;
        }

        public bool DeleteDetailModify(string scrapID, string productCode)
        {
            return SqlHelper.ExecuteNonQuery("delete from ScrapDetailModify where ScrapNo = @ScrapNo and ProductCode = @ProductCode",
                SqlHelper.Param("@ScrapNo", scrapID), SqlHelper.Param("@ProductCode", productCode)) > 0;
        }

        public bool InsertDetailModify(string scrapNo, string productCode, string productName, int quality, string unit, string size, string updateBy)
        {
            return Insert("ScrapDetailModify", scrapNo, productCode, productName, quality, unit, size, updateBy);
        }

        private static bool Insert(string table, string scrapNo, string productCode, string productName, int quality, string unit, string size, string updateBy)
        {
            // table is concatenated into the SQL and only ever receives one of the two fixed names
            // passed above.
            return SqlHelper.ExecuteNonQuery("insert into " + table + "(ScrapNo, ProductCode, ProductName, Quality, Unit, Size, UpdateBy) values (@ScrapNo, @ProductCode, @ProductName, @Quality, @Unit, @Size, @UpdateBy)",
                SqlHelper.Param("@ScrapNo", scrapNo), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Quality", quality),
                SqlHelper.Param("@Unit", unit), SqlHelper.Param("@Size", size), SqlHelper.Param("@UpdateBy", updateBy)) > 0;
        }
    }
}
