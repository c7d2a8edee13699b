using System;
using System.Data;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Order
{
    /// <summary>
    /// 订单统计信息
    /// </summary>
    public class OrderStat
    {  
        /// <summary>
        /// 订单答复时间统计
        /// </summary>
        private readonly OrderStatData _statData = new OrderStatData();
        
        /// <summary>
        /// 获取订单出库评价日统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DataTable GetOrderSendStat(DateTime begin, DateTime end)
        {
            // Thin wrapper over OrderStatData, which is used by every report in this class. The
            // begin and end values are passed unchanged, with no check that begin precedes end.
            return _statData.GetOrderSendStat(begin,end);
        }

        /// <summary>
        /// 取得邮件接收信函统计报表
        /// </summary>
        /// <param name="end"></param>
        /// <param name="byDayOrByWeek"></param>
        /// <param name="personOrGroup"></param>
        /// <param name="employeeNo"></param>
        /// <param name="slHour"></param>
        /// <returns></returns>
        public DataTable GetMailReceiveStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            // The daily or weekly report types take only the end of the period. byDayOrByWeek,
            // personOrGroup, employeeNo and slHour are passed straight to the DAL, so their
            // allowed values are fixed there.
            return _statData.GetMailReceiveStat(end, byDayOrByWeek, personOrGroup, employeeNo, slHour);
        }

        /// <summary>
        /// 获取订单确认处理数量统计
        /// </summary>
        /// <param name="end"></param>
        /// <param name="byDayOrByWeek"></param>
        /// <param name="personOrGroup"></param>
        /// <param name="employeeNo"></param>
        /// <param name="slHour"></param> 
        /// <returns></returns>
        public DataTable GetWebOrderConfirmStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            // Same argument order and meaning as GetMailReceiveStat. Keep the methods in step if
            // one of them changes.
            return _statData.GetWebOrderConfirmStat(end, byDayOrByWeek, personOrGroup, employeeNo, slHour);
        }

        /// <summary>
        /// 获取问题订单回复统计报表
        /// </summary>
        /// <param name="end"></param>
        /// <param name="byDayOrByWeek"></param>
        /// <param name="personOrGroup"></param>
        /// <param name="employeeNo"></param>
        /// <param name="slHour"></param> 
        /// <returns></returns>
        public DataTable GetQuestionReplyStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            // Same argument list as the two reports above. Only the DAL query differs.
            return _statData.GetQuestionReplyStat(end, byDayOrByWeek, personOrGroup, employeeNo, slHour);
        }

        /// <summary>
        /// 获取所有管理层员工账号
        /// </summary>
        /// <returns></returns>
        public DataTable GetAdminUsers()
        {
            // Returns the DAL table directly, with no null or empty-table handling.
            return _statData.GetAdminUsers();
        }
    }
}
