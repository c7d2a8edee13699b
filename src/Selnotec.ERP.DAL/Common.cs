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
            SqlHelper.ExecuteDataSet("select ConfigID, ConfigValue from Config; select CodeType, Code, CodeName from StatusCode");
        }
    }
}
