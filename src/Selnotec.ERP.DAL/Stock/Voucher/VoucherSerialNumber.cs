/*
 * Returns the next voucher number from the database function VoucherSerialNumber_Get, the same
 * function StockError.Add uses inside its insert.
 */
using System;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 单据流水号: 前缀 + 库房 + yyMMdd + 当天序号
    /// </summary>
    public class VoucherSerialNumber
    {
        public string Get(string numberPrefix, string houseCode, int numberLength)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select VoucherSerialNumber_Get(@Prefix, @HouseCode, @Length)",
                SqlHelper.Param("@Prefix", numberPrefix), SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Length", numberLength)));
        }
    }
}
