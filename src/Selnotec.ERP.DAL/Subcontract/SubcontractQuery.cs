/*
 * Builds the where clause shared by out form and in-store plan queries, adding a condition and its
 * parameter for each criterion that is set. Text criteria are set when non-empty, status when zero
 * or more, and dates when later than DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委外单据查询条件拼成 where 子句
    /// </summary>
    internal static class SubcontractQuery
    {
        public static string Where(string supplierId, string houseCode, int status, DateTime beginTime, DateTime endTime, List<SqlParameter> parms)
        {
            // Starting with 1 = 1 lets each filter begin with and. With nothing set, the clause
            // matches every row.
            string where = " where 1 = 1";
            if (!string.IsNullOrEmpty(supplierId))
            {
                where += " and SupplierId = @SupplierId";
                parms.Add(SqlHelper.Param("@SupplierId", supplierId));
            }
            if (!string.IsNullOrEmpty(houseCode))
            {
                where += " and HouseCode = @HouseCode";
                parms.Add(SqlHelper.Param("@HouseCode", houseCode));
            }
            // Any negative status disables the filter, so 0 is a real filter value.
            if (status >= 0)
            {
                where += " and Status = @Status";
                parms.Add(SqlHelper.Param("@Status", status));
            }
            // The date range is half-open: the begin time is included and the end time is not. For
            // example, begin at midnight of one day and end at midnight of the next selects only
            // that one day.
            if (beginTime > DateTime.MinValue)
            {
                where += " and CreateTime >= @BeginTime";
                parms.Add(SqlHelper.Param("@BeginTime", beginTime));
            }
            if (endTime > DateTime.MinValue)
            {
                where += " and CreateTime < @EndTime";
                parms.Add(SqlHelper.Param("@EndTime", endTime));
            }
            return where;
        }
    }
}
