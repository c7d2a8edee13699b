/*
 * Reads ERP_CONNSTRING from the environment on every access to ConnString, so changes to the
 * variable take effect on the next read, and falls back to DefaultConnString when it is unset or
 * empty. ReadOnlyConnString returns that same value.
 */
using System;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 数据库连接字符串: 取环境变量 ERP_CONNSTRING, 未设置时为 db/setup 在本机启动的库
    /// </summary>
    public static class DBConn
    {
        public const string DefaultConnString = "Host=localhost;Port=5432;Username=postgres;Database=selnotec_erp";

        public static string ConnString
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("ERP_CONNSTRING");
                return string.IsNullOrEmpty(value) ? DefaultConnString : value;
            }
        }

        public static string ReadOnlyConnString
        {
            get { return ConnString; }
        }
    }
}
