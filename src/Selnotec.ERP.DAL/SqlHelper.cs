/*
 * Runs parameterised SQL and returns a row count, a scalar, a DataSet, a DataTable or a reader.
 * Every method goes through Run or ExecuteReader. When AdoNetUnitOfWork.Current is set, they use
 * its connection and transaction. Otherwise they open their own connection from DBConn.ConnString.
 * Paging is built on ExecuteScalar and ExecuteDataSet, so its count query and its page query join
 * the same unit of work.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Domain.Repository;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 所有 DAL 的 SQL 执行入口: 有打开的工作单元时使用它的连接和事务
    /// </summary>
    public static class SqlHelper
    {
        public static int ExecuteNonQuery(string sql, params SqlParameter[] parms)
        {
            return Run(sql, parms, delegate(SqlCommand cmd) { return cmd.ExecuteNonQuery(); });
        }

        public static object ExecuteScalar(string sql, params SqlParameter[] parms)
        {
            return Run(sql, parms, delegate(SqlCommand cmd) { return cmd.ExecuteScalar(); });
        }

        public static DataSet ExecuteDataSet(string sql, params SqlParameter[] parms)
        {
            return Run(sql, parms, delegate(SqlCommand cmd)
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            });
        }

        public static DataTable ExecuteDataTable(string sql, params SqlParameter[] parms)
        {
            return ExecuteDataSet(sql, parms).Tables[0];
        }

        /// <summary>
        /// 返回的读取器关闭时, 工作单元之外的连接随之关闭
        /// </summary>
        public static SqlDataReader ExecuteReader(string sql, params SqlParameter[] parms)
        {
            AdoNetUnitOfWork work = AdoNetUnitOfWork.Current;
            if (work != null)
            {
                // Inside a unit of work the reader leaves the shared connection open, because the
                // work still owns that connection.
                return Command(sql, work.Connection, work.Transaction, parms).ExecuteReader(CommandBehavior.Default);
            }
            SqlConnection conn = new SqlConnection(DBConn.ConnString);
            conn.Open();
            try
            {
                // CloseConnection ties the new connection's life to the reader, so the caller must
                // close the reader to release it.
                return Command(sql, conn, null, parms).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If building or executing the command fails, no reader owns the connection, so it
                // is disposed here before the exception is rethrown.
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 分页: fields/from/where/orderBy 拼成查询, 取第 pageNo 页, 并返回总记录数和总页数
        /// </summary>
        public static DataSet Paging(string fields, string from, string where, string orderBy, int pageSize, int pageNo, out int records, out int pages, params SqlParameter[] parms)
        {
            string body = " from " + from + (string.IsNullOrEmpty(where) ? "" : " where " + where);
            records = Convert.ToInt32(ExecuteScalar("select count(*)" + body, parms));
            // This is ceiling division: 23 records with pageSize 10 give (23 + 9) / 10 = 3 pages.
            // A pageSize of 0 or less gives 0 pages.
            pages = pageSize <= 0 ? 0 : (records + pageSize - 1) / pageSize;
            // Page 3 with size 10 skips 20 rows, and a pageNo of 0 or less is clamped to offset 0.
            // The parameters are copied because the originals are still held by the count
            // command's parameter collection, and an SqlParameter can belong to only one
            // collection.
            return ExecuteDataSet("select " + fields + body + " " + orderBy + " limit " + pageSize + " offset " + Math.Max(0, (pageNo - 1) * pageSize), Copy(parms));
        }

        public static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value);
        }

        private static SqlParameter[] Copy(SqlParameter[] parms)
        {
            // Only the name and value are carried over, so any type, size or direction set on the
            // originals is lost.
            return Array.ConvertAll(parms, delegate(SqlParameter p) { return new SqlParameter(p.ParameterName, p.Value); });
        }

        private static SqlCommand Command(string sql, SqlConnection conn, SqlTransaction tran, SqlParameter[] parms)
        {
            SqlCommand cmd = new SqlCommand(sql, conn, tran);
            cmd.Parameters.AddRange(parms);
            return cmd;
        }

        private static T Run<T>(string sql, SqlParameter[] parms, Func<SqlCommand, T> action)
        {
            // The command is disposed once action returns, so action must read its whole result
            // inside; the unit of work's connection stays open.
            AdoNetUnitOfWork work = AdoNetUnitOfWork.Current;
            if (work != null)
            {
                using (SqlCommand cmd = Command(sql, work.Connection, work.Transaction, parms))
                {
                    return action(cmd);
                }
            }
            // Outside a unit of work each call opens and closes its own connection, so separate
            // calls share no transaction.
            using (SqlConnection conn = new SqlConnection(DBConn.ConnString))
            {
                conn.Open();
                using (SqlCommand cmd = Command(sql, conn, null, parms))
                {
                    return action(cmd);
                }
            }
        }
    }
}
