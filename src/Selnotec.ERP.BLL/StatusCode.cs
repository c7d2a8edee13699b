/*
 * Looks up status codes of one type, creating a new DAL object per call and returning the first
 * table.
 */
using System.Data;

namespace Selnotec.ERP.BLL
{
    public class StatusCode
    {

        /// <summary>
        /// 获取指定code的状态码
        /// </summary>
        /// <param name="codeType"></param>
        /// <returns></returns>
        public static DataTable GetStatusCode(string codeType)
        {
            Selnotec.ERP.DAL.Common dalCommon = new Selnotec.ERP.DAL.Common();
            return dalCommon.GetStatusCodeInfo(codeType).Tables[0];
        }
    }
}
