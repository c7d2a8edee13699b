using System;
using Selnotec.ERP.Model.Order;
using System.Data;

namespace Selnotec.ERP.BLL.CS
{
    /// <summary>
    /// 异常订单工单
    /// </summary>
    public class ExceptionalOrderTask : CSWork
    {
        /// <summary>
        /// 插入异常订单工单
        /// </summary>
        /// <param name="formcode">订单号</param>
        /// <param name="type">异常类型</param>
        /// <param name="problem">备注信息</param>
        /// <returns>返回新增的工单号</returns>
        public string Insert(long formcode, Model.Order.OrderTaskInfo.ExceptionalOrderType type, string problem)
        {
            // The enum's GetHashCode supplies its numeric code. The new task number is returned as
            // a string.
            return dalTask.ExceptionalOrderInsert(formcode, type.GetHashCode(), problem);
        }

        /// <summary>
        /// 插入缺货工单
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="problem"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        public void InsertStockDiff(long formCode, string problem, string oper, string ip)
        {
            dalTask.StockDiffInsert(formCode, problem, oper, ip);
        }

        /// <summary>
        /// 判断某订单是否已经建立缺货工单
        /// </summary>
        /// <param name="formCode">订单编号</param>
        /// <returns>true：已经有；false：没有</returns>
        public bool IsStockDiff(long formCode)
        {
            return dalTask.IsStockDiff(formCode);
        }


        /// <summary>
        /// 关闭物流超时的工单
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="oper"></param>
        /// <param name="operName"></param>
        /// <param name="ip"></param>
        public void CloseExpressTimeOut(long taskID, string oper, string operName, string ip, bool isUpdateOrderStatus)
        {
            dalTask.CloseExpressTimeOut(taskID, oper, operName, ip, isUpdateOrderStatus);
        }

        /// <summary>
        /// 判断是否工单是否有效
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns>true：有效；false：无效（不存在 or 已关闭）</returns>
        public bool IsValidDiffByTaskID(long taskID)
        {
            return dalTask.IsValidDiffByTaskID(taskID);
        }

        /// <summary>
        /// 判断是否工单是否有效
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns>true:有效；false：无效（不存在 or 已关闭）</returns>
        public bool IsValidDiffByFormCode(long formCode)
        {
            return dalTask.IsValidDiffByFormCode(formCode);
        }

        /// <summary>
        /// 关闭缺货工单
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="oper"></param>
        /// <param name="operName"></param>
        /// <param name="ip"></param>
        /// <param name="remark"></param>
        public void CloseStockDiff(long taskID, string oper, string operName, string ip, string remark)
        {
            dalTask.CloseStockDiff(taskID, oper, operName, ip, remark);
        }

        /// <summary>
        /// 完结工单
        /// </summary>
        /// <param name="formcode">订单号</param>
        /// <param name="type">异常类型</param>
        /// <param name="oper">操作人id</param>
        /// <param name="ip">IP</param>
        /// <returns></returns>
        public bool End(long formcode, Model.Order.OrderTaskInfo.ExceptionalOrderType type, string oper, string ip)
        {
            // The type is passed by its numeric code, in the same way as Insert.
            return dalTask.ExceptionalOrderEnd(formcode, type.GetHashCode(), oper, ip);
        }

        /// <summary>
        /// 查询异常工单列表
        /// </summary>
        /// <param name="fileds"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable ListExceptional(string fileds, string condition)
        {
            // Only the first table of the returned DataSet is kept; any further tables are
            // dropped.
            return dalTask.ListExceptional(fileds, condition).Tables[0];
        }

        /// <summary>
        /// 查询异常工单变更记录
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable ListExceptionalChanges(string condition)
        {
            // Only the first table is returned.
            return dalTask.ListExceptionalChanges(condition).Tables[0];
        }

        /// <summary>
        /// 催促工单，使工单计数加1
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="oper"></param>
        /// <param name="comment"></param>
        public void IncCounter(long taskID, string oper, string comment)
        {
            dalTask.IncCounter(taskID, oper, comment);
        }

        /// <summary>
        /// 分配执行人
        /// </summary>
        /// <param name="id"></param>
        /// <param name="executor"></param>
        /// <param name="oper"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public override bool SetExecutor(string id, string executor, string oper, string comment)
        {
            // This four-argument override passes no department and sends no distribute mail,
            // unlike CSWork's five-argument SetExecutor.
            return dalTask.UpdateExecutor(long.Parse(id), oper, executor, comment);
        }

        /// <summary>
        /// 获取工单model
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public Model.Order.OrderTaskInfo GetModel(long taskID)
        {
            // The result stays null when no row matches, whereas CSWork.GetModel clears id
            // instead.
            OrderTaskInfo model = null;
            using (IDataReader rd = dalTask.GetModel(taskID))
            {
                if (rd.Read())
                {
                    model = new OrderTaskInfo();
                    model.ID = taskID.ToString();
                    model.Advice = rd["Advice"].ToString();
                    // BackCount and ExeCount must be non-null ints, or the cast throws.
                    model.BackCount = (int)rd["BackCount"];
                    model.CategoryID = rd["CategoryID"].ToString();
                    model.ContactWay = (int)rd["ContactWay"];
                    model.CreateTime = Convert.ToDateTime(rd["CreateTime"]);
                    model.CurrentExecutor = rd["CurrentExecutor"].ToString();
                    model.DistributeTime = rd["DistributeTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(rd["DistributeTime"]);
                    model.ExeCount = (int)rd["ExeCount"];
                    model.FormCode = (long)rd["FormCode"];
                    model.Creator = rd["InputMan"].ToString();
                    model.UpdateTime = rd["LastHandleTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(rd["LastHandleTime"]);
                    model.Level = (int)rd["Level"];
                    // A null OffTime maps to DateTime.MaxValue, as in CSWork.GetModel.
                    model.OffTime = rd["OffTime"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(rd["OffTime"]);
                    model.Problem = rd["Problem"].ToString();
                    model.Status = rd["TaskStatus"].ToString();
                    model.Title = rd["Title"].ToString();
                    model.ToDept = rd["ToDept"].ToString();
                    // TypeId is parsed from its string form. A null column gives an empty string,
                    // and Enum.Parse throws on that.
                    model.TypeID = (OrderTaskInfo.ExceptionalOrderType)Enum.Parse(typeof(OrderTaskInfo.ExceptionalOrderType), rd["TypeId"].ToString());
                }
            }
            return model;
        }

        /// <summary>
        /// 缺货发货处理工单时长
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public DataSet StatByTime(DateTime begin, DateTime end, string dept)
        {
            return dalTask.StatByTime(begin, end, dept);
        }

        /// <summary>
        /// 缺货发货处理工单时长统计详细数据
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public DataSet StatPeopleByTime(DateTime begin, DateTime end, string dept)
        {
            return dalTask.StatPeopleByTime(begin, end, dept);
        }



    }
}
