/*
 * Reads prepayment month reports, month detail by code and prepayment analysis by condition, each
 * returning only the first table of the DAL result.
 */
using System.Data;

namespace Selnotec.ERP.BLL.Finance
{
    public class MonthReport
    {

        private DAL.Finance.MonthReport mr = new Selnotec.ERP.DAL.Finance.MonthReport();

        public DataTable GetPrepayMonthReport()
        {
            return this.mr.GetMonthMaster().Tables[0];
        }

        public DataTable GetPrepayMonthReportDetail(string code)
        {
            return this.mr.GetMonthDetail(code).Tables[0];
        }

        public DataTable GetPrePayAnalyzeReport(string condition)
        {
            return this.mr.GetPrePayAnalyzeReport(condition).Tables[0];
        }
    }
}
