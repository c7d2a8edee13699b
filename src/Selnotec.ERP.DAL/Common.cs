/*
 * Groups shared queries: status-code lookups by type, two warm-up calls, and a paging wrapper. The
 * warm-up calls run cheap queries so connections and query plans are ready. The paging wrapper
 * adapts SQL Server–style table and condition text before handing it to SqlHelper.Paging.
 */
using System.Data;

namespace Selnotec.ERP.DAL
{
    public class Common
    {
        /// <summary>
        /// 指定类型的状态码
        /// </summary>
        public DataSet GetStatusCodeInfo(string codeType)
        {
            return SqlHelper.ExecuteDataSet("select Code, CodeName from StatusCode where CodeType = @CodeType order by Code",
                SqlHelper.Param("@CodeType", codeType));
        }

        /// <summary>
        /// 预加载: 打开连接池, 并让服务器先解析常用查询
        /// </summary>
        public static void ActiveSpCache()
        {
            // The result set is discarded; only the side effect of running the two queries
            // matters.
            SqlHelper.ExecuteDataSet("select ConfigID, ConfigValue from Config; select CodeType, Code, CodeName from StatusCode");
        }

        /// <summary>
        /// 预加载指定的过程: 返回其中在库中存在的函数名
        /// </summary>
        public static DataTable ActiveSpCacheFor(string[] names)
        {
            // Names are lowered on both sides, so the match ignores case, and the returned proname
            // keeps the stored spelling. A null array throws in ConvertAll.
            return SqlHelper.ExecuteDataTable("select proname from pg_proc where lower(proname) = any(@Names)", SqlHelper.Param("@Names", System.Array.ConvertAll(names, n => n.ToLower())));
        }

        /// <summary>
        /// 分页; condition 带 where, table 与 condition 中 T-SQL 的 (nolock) 被去掉
        /// </summary>
        public static DataSet PagingByCondition(string fields, string table, string orderBy, string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Substring(5) below strips the leading five-letter where keyword from this text, so
            // 'where Status = 1' reaches Paging as ' Status = 1'. Empty text is passed on as null.
            string where = Order.OrderForm.Where(condition).Trim();
            // A table string such as 'Orders (nolock)' becomes 'Orders' after the replace and
            // trim.
            return SqlHelper.Paging(fields, table.Replace("(nolock)", " ").Trim(), where.Length == 0 ? null : where.Substring(5), orderBy, pageSize, pageNo, out records, out pages);
        }
    }
}
