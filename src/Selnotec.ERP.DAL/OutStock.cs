/*
 * Creates, cancels, searches and counts out-stock records, and issues batch-pick codes. Add and
 * GetBatchPickCode build their codes the same way: a prefix, the house code, a YYMMDD stamp from
 * the database clock and a six-digit value from a database sequence. Cancel only sets a flag and
 * deletes nothing, and StatOrdersAndProducts leaves flagged records out of its counts.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 出库单
    /// </summary>
    public class OutStock
    {
        /// <summary>
        /// 新建出库单, 返回出库单号: CK + 仓库 + 日期 + 流水
        /// </summary>
        public string Add(string houseCode, byte outType, int expressCompanyID, int expressStationID, string inputMan)
        {
            // The code is built inside the insert and read back through returning. For example,
            // house "A1" with sequence value 42 gives "CKA1", then the day stamp, then "000042".
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into OutStock(OutStockCode, HouseCode, OutType, ExpressCompanyID, ExpressStationID, InputMan)"
                + " values('CK' || @HouseCode || to_char(localtimestamp, 'YYMMDD') || lpad(nextval('OutStockSeq')::text, 6, '0'), @HouseCode, @OutType, @ExpressCompanyID, @ExpressStationID, @InputMan) returning OutStockCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@OutType", (short)outType), SqlHelper.Param("@ExpressCompanyID", expressCompanyID),
                SqlHelper.Param("@ExpressStationID", expressStationID), SqlHelper.Param("@InputMan", inputMan)));
        }

        public void Cancel(string outStockCode)
        {
            // The row stays in the table; only IsCancelled changes.
            SqlHelper.ExecuteNonQuery("update OutStock set IsCancelled = true where OutStockCode = @OutStockCode", SqlHelper.Param("@OutStockCode", outStockCode));
        }

        /// <summary>
        /// condition: where 之后的条件, 可为空
        /// </summary>
        public DataSet SearchOutStock(string condition)
        {
            // A null or empty condition lists every record. Any other condition is placed after
            // where as written. Rows are sorted newest DayTime first, with ties broken by code
            // descending.
            return SqlHelper.ExecuteDataSet("select * from OutStock" + (string.IsNullOrEmpty(condition) ? "" : " where " + condition) + " order by DayTime desc, OutStockCode desc");
        }

        public DataSet SearchByPage(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging("*", "OutStock", condition, "order by DayTime desc, OutStockCode desc", pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 仓库在时间段内未取消出库单上的发货单数和商品件数
        /// </summary>
        public void StatOrdersAndProducts(string houseCode, DateTime beginTime, DateTime endTime, out int orders, out int products)
        {
            // The inner join keeps only send forms attached to an out-stock. The left join still
            // counts a form with no detail rows as an order that adds zero products. The range
            // includes beginTime and excludes endTime.
            using (SqlDataReader reader = SqlHelper.ExecuteReader("select count(distinct s.SendCode) as Orders, coalesce(sum(d.Amount), 0) as Products"
                + " from OutStock o inner join SendForm s on s.OutStockCode = o.OutStockCode left join SendDetail d on d.SendCode = s.SendCode"
                + " where o.HouseCode = @HouseCode and not o.IsCancelled and o.DayTime >= @Begin and o.DayTime < @End",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime)))
            {
                // Aggregates without group by always yield exactly one row, so a single Read is
                // enough. With no matches, both counts come back as 0.
                reader.Read();
                orders = Convert.ToInt32(reader["Orders"]);
                products = Convert.ToInt32(reader["Products"]);
            }
        }

        /// <summary>
        /// 新的批量拣货单号: JH + 仓库 + 日期 + 流水
        /// </summary>
        public string GetBatchPickCode(string houseCode)
        {
            // Only reads the sequence and stores nothing. Each call still consumes a new number,
            // even if the code is never used.
            return Convert.ToString(SqlHelper.ExecuteScalar("select 'JH' || @HouseCode || to_char(localtimestamp, 'YYMMDD') || lpad(nextval('BatchPickSeq')::text, 6, '0')",
                SqlHelper.Param("@HouseCode", houseCode)));
        }
    }
}
