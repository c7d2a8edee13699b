/*
 * Helpers that test ADO.NET results for emptiness and build an SQL in-list of quoted values.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.Common.Data
{
    public static class Common
    {
        public static bool DataSetIsEmpty(DataSet ds)
        {
            // Only the first table counts, so a set whose first table is empty is empty even if
            // later tables have rows.
            return ds == null || ds.Tables.Count == 0 || DataTableIsEmpty(ds.Tables[0]);
        }

        public static bool DataTableIsEmpty(DataTable dt)
        {
            return dt == null || dt.Rows.Count == 0;
        }

        /// <summary>
        /// 值数组转为 SQL in 条件: 'a','b'
        /// </summary>
        public static string ValueArrayToQueryString<T>(IEnumerable<T> values)
        {
            List<string> items = new List<string>();
            foreach (T value in values)
            {
                // Quotes are doubled, so a and O'Neil give 'a','O''Neil'. A null value gives '',
                // and no values give an empty string.
                items.Add("'" + Convert.ToString(value).Replace("'", "''") + "'");
            }
            return string.Join(",", items.ToArray());
        }
    }
}
