using System.Data;
using System.Text.RegularExpressions;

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
        /// 分页: condition 为 " WHERE ..." 形式的条件 (可为空)
        /// </summary>
        public static DataSet PagingByCondition(string fields, string table, string orderBy, string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            return SqlHelper.Paging(fields, table, Regex.Replace(condition ?? "", @"^\s*where\s+", "", RegexOptions.IgnoreCase), orderBy, pageSize, pageNo, out records, out pages);
        }

        /// <summary>
        /// 预加载: 打开连接池, 并让服务器先解析常用查询
        /// </summary>
        public static void ActiveSpCache()
        {
            SqlHelper.ExecuteDataSet("select ConfigID, ConfigValue from Config; select CodeType, Code, CodeName from StatusCode");
        }

        /// <summary>
        /// 预加载指定的过程: 返回其中在库中存在的函数名
        /// </summary>
        public static DataTable ActiveSpCacheFor(string[] names)
        {
            return SqlHelper.ExecuteDataTable("select proname from pg_proc where lower(proname) = any(@Names)", SqlHelper.Param("@Names", System.Array.ConvertAll(names, n => n.ToLower())));
        }
    }
}
