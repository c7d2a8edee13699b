/*
 * Runs a FinanceQuery method chosen by name, detaches and names its result table, optionally sets
 * a primary key and writes the table to an XML file, then logs the query. The four _curr fields
 * must be set before calling, because they are only read into the log row.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 财务查询器: 按名称调用 FinanceQuery 的查询, 并记录查询日志
    /// </summary>
    public class QueryComm
    {
        public string _currUserCode = string.Empty;
        public string _currUserName = string.Empty;
        public string _currIP = string.Empty;
        public string _currHostName = string.Empty;

        private FinanceQuery mQuery = new FinanceQuery();

        /// <summary>
        /// args[0] 为结果表标题 (title 为空时), 其余为查询方法的参数
        /// </summary>
        public void mLoadData(string title, string methodName, out DataTable dt, object[] args, string[] primaryKey, string savePath, bool outputXml)
        {
            // args must hold at least one element: args[0] is skipped as the title fallback, so
            // with methodName "GetEndStock", args {"Stock", list} calls GetEndStock(list).
            object[] parameters = new object[args.Length - 1];
            Array.Copy(args, 1, parameters, 0, parameters.Length);
            MethodInfo method = mQuery.GetType().GetMethod(methodName.Trim());
            if (method == null || method.GetParameters().Length != parameters.Length)
            {
                throw new Exception("查询不存在: " + methodName);
            }
            DataTable result = (DataTable)method.Invoke(mQuery, parameters);
            // A DataTable can belong to only one DataSet, so detaching lets the caller add dt to a
            // DataSet of its own.
            if (result.DataSet != null)
            {
                result.DataSet.Tables.Remove(result);
            }
            dt = result;
            dt.TableName = string.IsNullOrEmpty(title) ? args[0].ToString() : title;
            if (primaryKey != null && primaryKey.Length > 0)
            {
                dt.PrimaryKey = Array.ConvertAll(primaryKey, delegate(string col) { return result.Columns[col]; });
            }
            if (outputXml)
            {
                // The file is named after the table, in savePath, and carries the schema so it can
                // be read back with its column types.
                dt.WriteXml(Path.Combine(savePath, dt.TableName + ".xml"), XmlWriteMode.WriteSchema);
            }
            // The log row is written only after the query and any XML output succeed; an exception
            // above skips it.
            SqlHelper.ExecuteNonQuery("insert into FinanceQueryLog(QueryName, UserCode, UserName, IP, HostName) values(@QueryName, @UserCode, @UserName, @IP, @HostName)",
                SqlHelper.Param("@QueryName", methodName), SqlHelper.Param("@UserCode", _currUserCode), SqlHelper.Param("@UserName", _currUserName),
                SqlHelper.Param("@IP", _currIP), SqlHelper.Param("@HostName", _currHostName));
        }
    }
}
