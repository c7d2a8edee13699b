/*
 * Call-center statistics for a date range, read from a static DAL object. The by-category report
 * rewrites its name column in place before returning it.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Report;

namespace Selnotec.ERP.BLL.Report
{
    public class CallCenter
    {
        private static DAL.Report.CallCenter dal = new Selnotec.ERP.DAL.Report.CallCenter();
        /// <summary>
        /// 分品种统计
        /// </summary>
        public DataTable StatByProductCategory(DateTime begin, DateTime end)
        {
            DataTable dt = dal.StatByProductCategory(begin, end);
            foreach (DataRow row in dt.Rows)
            {
                // Column 1 of each row is replaced by the result of
                // Product.Clothes.GetProductNameWithoutColor applied to its text. The rows are
                // changed in place in the table that is returned.
                row[1] = Product.Clothes.GetProductNameWithoutColor(row[1].ToString());
            }
            return dt;
        }
        /// <summary>
        /// 分快递公司统计
        /// </summary>
        public DataTable StatByExpress(DateTime begin, DateTime end)
        {
            return dal.StatByExpress(begin, end);
        }
    }
}
