/*
 * Reads the post-office express company ID afresh on each get: the smallest ExpressCompanyID with
 * IsPostOffice set, or 0 if none exists.
 */
using System;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 配送公司
    /// </summary>
    public class ExpressCompany
    {
        /// <summary>
        /// 邮局的配送公司编号
        /// </summary>
        public static int PostOfficeID
        {
            get { return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(min(ExpressCompanyID), 0) from ExpressCompany where IsPostOffice")); }
        }
    }
}
