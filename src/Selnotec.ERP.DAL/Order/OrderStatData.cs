/*
 * Computes daily and per-window workload statistics from send forms, received mail, order logs and
 * order tasks. Three of the statistics pass a subquery to the shared Stat helper. Each of those
 * subqueries exposes Person, StartTime and DoneTime columns, and Stat counts totals, handled items
 * and items handled within a service-level number of hours, grouped by person or by team.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单、邮件、问题单的日/周统计
    /// </summary>
    public class OrderStatData
    {
        /// <summary>
        /// 每天的出库单数、已发货数和当天发货数
        /// </summary>
        public DataTable GetOrderSendStat(DateTime begin, DateTime end)
        {
            // count(SendTime) counts only rows where SendTime is not null, which gives the number
            // sent. The creation range is half-open, from begin inclusive to end exclusive.
            return SqlHelper.ExecuteDataTable("select CreateTime::date as StatDate, count(*) as SendForms, count(SendTime) as Sent, count(*) filter (where SendTime::date = CreateTime::date) as SentSameDay"
                + " from SendForm where CreateTime >= @Begin and CreateTime < @End group by CreateTime::date order by StatDate",
                SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end));
        }

        public DataTable GetMailReceiveStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            // Deleted mails are excluded; the handling time counts as the done time.
            return Stat("select HandledPerson as Person, CreateTime as StartTime, HandledTime as DoneTime from MailReceive where not IsDelete",
                end, byDayOrByWeek, personOrGroup, employeeNo, slHour);
        }

        /// <summary>
        /// 订单确认: 订单改为有效待分配时写的日志
        /// </summary>
        public DataTable GetWebOrderConfirmStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            // The start time is when the order was posted, and the done time is when the log
            // recording the change to valid-pending-assignment status was written.
            return Stat("select l.Operater as Person, o.PostTime as StartTime, l.LogTime as DoneTime from OrderLog l inner join OrderForm o on o.FormCode = l.FormCode where l.LogTxt like '%修改状态为:有效待分配%'",
                end, byDayOrByWeek, personOrGroup, employeeNo, slHour);
        }

        public DataTable GetQuestionReplyStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            return Stat("select CurrentExecutor as Person, CreateTime as StartTime, LastHandleTime as DoneTime from OrderTask",
                end, byDayOrByWeek, personOrGroup, employeeNo, slHour);
        }

        /// <summary>
        /// 管理层: 任部门经理的在职员工
        /// </summary>
        public DataTable GetAdminUsers()
        {
            // An employee who manages several departments appears once for each of them.
            return SqlHelper.ExecuteDataTable("select e.EmployeeNo, e.Name, d.DeptNo, d.DeptName from CSEmployee e inner join CSDept d on d.Manager = e.EmployeeNo where e.OnJob order by e.EmployeeNo");
        }

        /// <summary>
        /// 截止 end 的一天 (byDayOrByWeek = 0) 或一周内开始的事务, 按人 (personOrGroup = 0) 或小组统计总数、已处理数和 slHour 小时内处理数
        /// </summary>
        private static DataTable Stat(string source, DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            // With personOrGroup 0, rows are grouped by person; otherwise by team number, and
            // people with no active team are gathered under ''.
            string who = personOrGroup == 0 ? "t.Person" : "coalesce(g.GroupNo, '')";
            // Rows with a null DoneTime fail the InSL comparison and are not counted. Example:
            // with slHour 4, an item started 09:00 and done 12:30 counts, while one done 14:00
            // does not.
            return SqlHelper.ExecuteDataTable("select " + who + " as StatName, count(*) as Total, count(t.DoneTime) as Handled,"
                + " count(*) filter (where t.DoneTime <= t.StartTime + make_interval(hours => @SLHour)) as InSL"
                + " from (" + source + ") t left join CSDeptGroupEmployee g on g.EmployeeNo = t.Person and not g.IsDelete"
                + " where t.StartTime > @End - make_interval(days => @Days) and t.StartTime <= @End and (@EmployeeNo = '' or t.Person = @EmployeeNo)"
                + " group by " + who + " order by StatName",
                SqlHelper.Param("@End", end), SqlHelper.Param("@Days", byDayOrByWeek == 0 ? 1 : 7),
                SqlHelper.Param("@EmployeeNo", employeeNo ?? ""), SqlHelper.Param("@SLHour", slHour));
        }
    }
}
