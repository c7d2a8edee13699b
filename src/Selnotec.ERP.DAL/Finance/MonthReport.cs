/*
 * Reads prepaid-balance month reports: report headers newest month first, the per-user lines of
 * one report by Code, and a monthly rollup joined over both tables.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 预付款月报
    /// </summary>
    public class MonthReport
    {
        public DataSet GetMonthMaster()
        {
            return SqlHelper.ExecuteDataSet("select Code, MonthNo, BeginBalance, Income, Expense, EndBalance, CreateTime from PrepayMonthReport order by MonthNo desc");
        }

        public DataSet GetMonthDetail(string code)
        {
            return SqlHelper.ExecuteDataSet("select Code, UserID, UserName, BeginBalance, Income, Expense, EndBalance from PrepayMonthReportDetail where Code = @Code order by UserID",
                SqlHelper.Param("@Code", code));
        }

        /// <summary>
        /// 预付款分析: condition 为附加的 where 条件 (以 and 开头)
        /// </summary>
        public DataSet GetPrePayAnalyzeReport(string condition)
        {
            // condition is appended verbatim after where 1 = 1 and may use the m and d aliases,
            // e.g. " and d.UserID = 5"; an empty string rolls up every month.
            return SqlHelper.ExecuteDataSet("select m.MonthNo as 月份, count(d.UserID) as 用户数, sum(d.Income) as 充值金额, sum(d.Expense) as 使用金额, sum(d.EndBalance) as 期末余额"
                + " from PrepayMonthReport m join PrepayMonthReportDetail d on d.Code = m.Code where 1 = 1 " + condition + " group by m.MonthNo order by m.MonthNo");
        }
    }
}
