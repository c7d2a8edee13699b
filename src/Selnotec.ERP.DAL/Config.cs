/*
 * Reads and writes key-value settings in the Config table. It also finds the free-shipping
 * threshold that applied at a given order time from FreeTransferHistory, falling back to the
 * current FreeTransfer setting.
 */
using System;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 系统配置
    /// </summary>
    public class Config
    {
        public string View(string configID)
        {
            // Returns an empty string when the key is missing or its value is null.
            return Convert.ToString(SqlHelper.ExecuteScalar("select ConfigValue from Config where ConfigID = @ConfigID",
                SqlHelper.Param("@ConfigID", configID)));
        }

        public void Add(string configID, string configValue)
        {
            SqlHelper.ExecuteNonQuery("insert into Config(ConfigID, ConfigValue) values(@ConfigID, @ConfigValue)",
                SqlHelper.Param("@ConfigID", configID), SqlHelper.Param("@ConfigValue", configValue));
        }

        public void Edit(string configID, string configValue)
        {
            // If the key does not exist, nothing is updated and no error is raised; new keys go
            // through Add.
            SqlHelper.ExecuteNonQuery("update Config set ConfigValue = @ConfigValue where ConfigID = @ConfigID",
                SqlHelper.Param("@ConfigID", configID), SqlHelper.Param("@ConfigValue", configValue));
        }

        /// <summary>
        /// 下单时间适用的免运费金额: 历史区间内取当时的, 否则取当前配置
        /// </summary>
        public decimal ViewFreeTransferByOrderTime(DateTime orderTime)
        {
            // The between test includes both ends of a history interval. When no interval covers
            // the time, coalesce takes the FreeTransfer config value cast to numeric.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce((select FreeTransfer from FreeTransferHistory where @Time between BeginTime and EndTime limit 1), "
                + "(select ConfigValue::numeric from Config where ConfigID = 'FreeTransfer'))", SqlHelper.Param("@Time", orderTime)));
        }
    }
}
