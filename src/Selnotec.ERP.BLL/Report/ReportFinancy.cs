/*
 * Fetches after-sale detail for one year and month through a data-layer object shared by all
 * instances.
 */
using Selnotec.ERP.DAL.Report;
using System.Data;
namespace Selnotec.ERP.BLL.Report
{
    public class ReportFinancy
    {
        private static Selnotec.ERP.DAL.Report.Report mData = new Selnotec.ERP.DAL.Report.Report();

        public DataSet GetAfterSaleDetail(int y, int m)
        {
            return mData.GetAfterSaleDetail(y, m);
        }
    }
}
