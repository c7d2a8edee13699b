/*
 * Forwards order redeploy operations to one DAL object: automatic redeploy, completion,
 * cancellation, and lookup of redeploy codes by time range. The three parameterless calls pass no
 * order or code, so the DAL decides which records they act on. The time bounds are passed on as
 * strings without being parsed here.
 */
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Logistics;
namespace Selnotec.ERP.BLL.Logistics
{
    public class OrderRedeployBLL
    {
        private readonly OrderRedeployDAL orderRedeployDAL = new OrderRedeployDAL();

        /// <summary>
        /// 自动调拨
        /// </summary>
        /// <returns></returns>
        public bool AuotoRedeploy()
        {
            return orderRedeployDAL.AuotoRedeploy();
        }

        /// <summary>
        /// 调拨完成
        /// </summary>
        public void RedeployComplete()
        {
            orderRedeployDAL.RedeployComplete();
        }
        /// <summary>
        /// 调拨取消
        /// </summary>
        public void RedeployCancelForOrder()
        {
            orderRedeployDAL.RedeployCancelForOrder();
        }

        /// <summary>
        /// 按照时间获取移库单号
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public string GetRedeployCode(string beginTime,string endTime)
        {
            return orderRedeployDAL.GetRedeployCode(beginTime, endTime);
        }

    }
}
