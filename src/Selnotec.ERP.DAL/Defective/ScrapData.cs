/*
 * Creates, reads and updates scrap order headers in Scrap, and searches them joined with
 * ScrapDetail. A header starts with Status 0 and a number from VoucherSerialNumber_Get, later
 * field changes go through SaveScrap, and both searches share ScrapFrom so callers pass the same
 * condition text to either.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Defective
{
    /// <summary>
    /// 报废单
    /// </summary>
    public class ScrapData
    {
        /// <summary>
        /// where 1=1 lets callers append conditions that each start with and; the left join keeps
        /// scraps that have no lines.
        /// </summary>
        private const string ScrapFrom = " from Scrap s left join ScrapDetail sd on sd.ScrapNo = s.ScrapNo where 1=1 ";

        public string GetSerialNumber(string noType, string houseCode, int numberLength)
        {
            // A null database result becomes an empty string through Convert.ToString.
            return Convert.ToString(SqlHelper.ExecuteScalar("select VoucherSerialNumber_Get(@Prefix, @HouseCode, @Length)",
                SqlHelper.Param("@Prefix", noType), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Length", numberLength)));
        }

        public bool MakeScrapFormHead(string scrapNo, string houseCode, int qualitySum, string makeBy, string remarkMake, string updateBy)
        {
            // MakeTime and UpdateTime both take localtimestamp, the transaction start time, so
            // they are equal on a new row.
            return SqlHelper.ExecuteNonQuery("insert into Scrap(ScrapNo, HouseCode, Status, QualitySum, MakeBy, MakeTime, RemarkMake, UpdateBy, UpdateTime) " +
                "values (@ScrapNo, @HouseCode, 0, @QualitySum, @MakeBy, localtimestamp, @RemarkMake, @UpdateBy, localtimestamp)",
                SqlHelper.Param("@ScrapNo", scrapNo), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@QualitySum", qualitySum),
                SqlHelper.Param("@MakeBy", makeBy), SqlHelper.Param("@RemarkMake", remarkMake), SqlHelper.Param("@UpdateBy", updateBy)) > 0;
        }

        public SqlDataReader View(string scrapNo)
        {
            return SqlHelper.ExecuteReader("select * from Scrap where ScrapNo = @ScrapNo", SqlHelper.Param("@ScrapNo", scrapNo));
        }

        /// <summary>
        /// strSql 为 BLL 拼好的 ",列=值" 串
        /// </summary>
        public void SaveScrap(string strSql, string scrapNo)
        {
            // strSql sits between the UpdateTime assignment and where, so it must be empty or
            // begin with a comma; clock_timestamp gives the actual time of the call.
            SqlHelper.ExecuteNonQuery("update Scrap set UpdateTime = clock_timestamp()" + strSql + " where ScrapNo = @ScrapNo", SqlHelper.Param("@ScrapNo", scrapNo));
        }

        public DataSet GetScrapByConditions(string strSql)
        {
            // distinct is needed because the detail join repeats a scrap number once per line.
            return SqlHelper.ExecuteDataSet("select distinct s.ScrapNo" + ScrapFrom + strSql + " order by s.ScrapNo");
        }

        public DataSet GetScrapDetailForExcelOutput(string strSql)
        {
            // One row per line, ordered by scrap and product; a scrap without lines still gives
            // one row with empty detail columns.
            return SqlHelper.ExecuteDataSet("select s.ScrapNo as 报废单号, s.HouseCode as 仓库, s.Status::varchar as 报废单状态, sd.ProductCode as 商品编号, sd.ProductName as 商品名称, " +
                "sd.Unit as 单位, sd.Size as 尺码, sd.Quality as 数量, s.MakeBy as 制单人, s.MakeTime as 制单时间" + ScrapFrom + strSql + " order by s.ScrapNo, sd.ProductCode");
        }
    }
}
