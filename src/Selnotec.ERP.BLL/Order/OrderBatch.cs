/*
 * Business layer for order batches in which most methods pass straight to one data-access object
 * and return its result unchanged. Three areas add logic: GetBatchHouseCodeByOrder picks a
 * warehouse code from the order, MoveOrderToBatch turns the data layer's integer code into a
 * message and a bool, and the batch send and part receive/send methods confirm order snapshots
 * after a successful data call. Snapshot confirmation uses a mail service and a snapshot service
 * resolved once through ServiceLocator and shared by all instances.
 */
using System;
using System.Data;
using System.Text;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.BLL.Stock.Voucher;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.Order;
using System.Collections.Generic;

using Selnotec.Common;
using Selnotec.Services;
using Selnotec.Services.Order;
using Selnotec.ERP.BLL.Customer;

namespace Selnotec.ERP.BLL.Order
{
    /// <summary>
    /// 订单批次处理
    /// </summary>
    public class OrderBatch
    {
        /// <summary>
        /// 生成单据编号
        /// </summary>
        /// <returns></returns>
        public string GetSerialNumber(string strType, string strhouseCode)
        {
            // Static helper; this class adds nothing to the number it returns.
            return VoucherSerialNumber.Get(strType, strhouseCode);
        }

        /// <summary>
        /// 修改订单批次头
        /// </summary>
        /// <param name="mOrderBatchHead">订单批次头对象</param>
        /// <param name="iIndex">1：待仓库确认；2：作废</param>
        /// <returns></returns>
        public bool EditHead(int iIndex, OrderBatchHead mOrderBatchHead)
        {
            return dalOrderBatch.EditHead(iIndex, mOrderBatchHead);
        }

        /// <summary>
        /// 修改订单批次行   生成加工单，修改订单状态
        /// </summary>
        /// <param name="iIndex">1是发货时间为空，2是发货时间不为空</param>
        /// <param name="mOrderBatchDetail">订单批次行对象</param>
        /// <returns></returns>
        public bool EditDetail(int iIndex, OrderBatchDetail mOrderBatchDetail)
        {
            return dalOrderBatch.EditDetail(iIndex, mOrderBatchDetail);
        }

        /// <summary>
        /// 只修改订单批次行
        /// </summary>
        /// <param name="mOrderBatchDetail"></param>
        /// <returns></returns>
        public bool EditDetail2(int iIndex, OrderBatchDetail mOrderBatchDetail)
        {
            return dalOrderBatch.EditDetail2(iIndex, mOrderBatchDetail);
        }

        /// <summary>
        /// 指定批次状态的订单批次
        /// </summary>
        /// <param name="strBatchNo">订单批次编号为空时，按照状态查找订单批次；不为空，按照批次编号查找。</param>
        /// <param name="iStatus">订单批次状态</param>
        /// <returns></returns>
        public DataSet QueryBatchInfoByBatchNo(int iIndex, string strBatchNo, int iStatus)
        {
            return dalOrderBatch.QueryBatch(iIndex, strBatchNo, iStatus);
        }

        /// <summary>
        /// 批次明细表中订单信息和批次头表的信息
        /// </summary>
        /// <param name="strCondition"></param>
        /// <returns></returns>
        public DataTable QueryBatchInfoByCondition(int iIndex, string strCondition)
        {
            // Takes Tables[0] directly, so a result with no tables throws instead of returning
            // null.
            return dalOrderBatch.QueryBatchInfoByCondition(iIndex, strCondition).Tables[0];
        }


        /// <summary>
        /// 建仓次   2.12将批次编号修改订单表中
        /// </summary>
        /// <param name="orderBatchHead">订单批次对象</param>
        /// <returns></returns>
        public string FindOrCreateActiveBatch(OrderBatchHead orderBatchHead)
        {
            return dalOrderBatch.FindOrCreateActiveBatch(orderBatchHead);
        }


        /// <summary>
        /// 根据订单查找批次
        /// </summary>
        /// <param name="formCode">订单编号</param>
        /// <returns></returns>
        public DataSet QueryEditBatchByOrder(int index, long formCode, string oper)
        {
            return dalOrderBatch.QueryEditBatchByOrder(index, formCode, oper);
        }

        /// <summary>
        /// 指定批次号下的订单信息
        /// </summary>
        /// <param name="batchNo">批次号串</param>
        /// <returns></returns>
        public DataTable QueryBatchOrderByBatchNo(string batchNo)
        {
            return dalOrderBatch.QueryBatchOrderByBatchNo(batchNo);
        }

        /// <summary>
        /// 获取订单的批次仓库信息
        /// </summary>
        /// <param name="of">订单信息</param>
        /// <returns></returns>
        public string GetBatchHouseCodeByOrder(OrderForm of)
        {
            // Starts from the order's own HouseCode so that any SendHouseSign other than 1 or 2
            // keeps it: sign 0 with HouseCode "A" returns "A", while sign 2 returns "0301"
            // whatever HouseCode holds.
            string result = of.HouseCode;
            switch (of.SendHouseSign)
            {
                case 1://武汉仓
                    result = "0201";
                    break;
                case 2://广州仓
                    result = "0301";
                    break;
            }
            return result;
        }


        /// <summary>
        ///  订单转仓 
        /// </summary>
        /// <param name="toBatchNo">新批次</param>
        /// <param name="formCode">订单编号</param>
        /// <param name="realMove">真实转仓（只有为真时才真实转仓）isMove</param>
        /// <returns></returns>
        public bool MoveOrderToBatch(string toBatchNo, long formCode, string oper, string ip, bool realMove, out string msg)
        {
            // realMove is passed through unchanged; the data layer decides what a non-real move
            // does, and its return code drives the message below.
            int ret = this.dalOrderBatch.MoveOrderToBatch(toBatchNo, formCode, oper, ip, realMove);
            switch (ret)
            {

                case -5: msg = string.Format("订单原批次与批次{0}转仓状态不同，请核查！", toBatchNo); break;
                case -4: msg = string.Format("订单原批次与批次{0}状态不同，请核查！", toBatchNo); break;
                case -3: msg = string.Format("批次{0}不存在，请核查！", toBatchNo); break;
                case -2: msg = string.Format("订单{0}已经在批次{1}中，不需要移动！", formCode, toBatchNo); break;
                case -1: msg = string.Format("订单{0}不在批次中，不能更改！", formCode); break;
                case 1: msg = string.Format("操作成功"); break;
                // Any code not listed, such as 0, is reported as a general failure.
                default: msg = "操作失败";break;
            }
            // Only code 1 counts as success; every negative code gives false along with its
            // specific message.
            return ret == 1;
         }
        /// <summary>
        /// 根据查询条件查询批次信息
        /// </summary>
        /// <param name="strCondition">条件</param>
        /// <returns>批次信息</returns>
        public DataTable QueryBatchHeadByCondition(int iIndex, string strCondition)
        {
            return dalOrderBatch.QueryBatchHeadByCondition(iIndex, strCondition);
        }

        //确保订单发货（外网展示）
        private static IMail mail = ServiceLocator.GetService<IMail>();

        /// <summary>
        /// Static field initializers run once for the type; if ServiceLocator throws here, the
        /// error surfaces as a TypeInitializationException when these fields are first used.
        /// </summary>
        private static ISnapshotService snapService = ServiceLocator.GetService<ISnapshotService>();

        private static void ConfirmOrderSnapshot(List<String> snapOrderIds)
        {
            // A null list means there is nothing to confirm, and it is skipped silently.
            if (snapOrderIds != null)
            {
                foreach (var id in snapOrderIds)
                {
                    // Each id is confirmed separately, so a failure is reported by mail and the
                    // loop continues with the next id; confirmation failures never change the
                    // caller's result.
                    try
                    {
                        snapService.Confirm(id);
                    }
                    catch (System.Exception ex)
                    {
                        // The mail body carries the exception message, its full type name and the
                        // order id.
                        var sbmail = new System.Text.StringBuilder();
                        sbmail.AppendLine(ex.Message);
                        sbmail.AppendLine(ex.GetType().FullName);
                        sbmail.AppendFormat("订单号：{0},换货发货异常", id);
                        mail.SendMail(Selnotec.ERP.Common.MailAddressBook.BugMail.Server,
                                               Selnotec.ERP.Common.MailAddressBook.BugMail.Account,
                                               Selnotec.ERP.Common.MailAddressBook.BugMail.Password,
                                               Selnotec.ERP.Common.MailAddressBook.BugMail.MailTo,
                                               Selnotec.ERP.Common.MailAddressBook.BugMail.MailFrom,
                                               "Confirm Order Snapshot Error",
                                               sbmail.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 批次发货
        /// </summary>
        /// <param name="batchNo">批次号</param>
        /// <param name="oper">操作人</param>
        /// <param name="ip">IP</param>
        /// <param name="err">返回错误</param>
        /// <returns></returns>
        public bool BatchSent(string batchNo, string oper, string ip, out string err)
        {
            List<string> ids;
            // The data layer returns ids alongside the result, and snapshots are confirmed only
            // after the batch send reports success.
            bool retVal = dalOrderBatch.BatchSent(batchNo, oper, ip, out err, out ids);
            if (retVal) ConfirmOrderSnapshot(ids);
            return retVal;
        }

        /// <summary>
        /// 批次零售部分领用
        /// </summary>
        /// <param name="batchNo">批次号</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="oper">操作人</param>
        /// <param name="ip">IP</param>
        /// <param name="err">返回错误</param>
        /// <returns></returns>
        public bool BatchPartReceive(string batchNo, string houseCode, string oper, string ip, out string err)
        {
            List<string> ids;
            // Index 1 selects this mode of the shared data method; BatchPartSend calls the same
            // method with 2.
            bool retVal = dalOrderBatch.BatchPartReceive(1, batchNo, houseCode, oper, ip, out err, out ids);
            if (retVal) ConfirmOrderSnapshot(ids);
            return retVal;
        }

        /// <summary>
        /// 批次零售部分发货
        /// </summary>
        /// <param name="batchNo">批次号</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="oper">操作人</param>
        /// <param name="ip">IP</param>
        /// <param name="err">返回错误</param>
        /// <returns></returns>
        public bool BatchPartSend(string batchNo, string houseCode, string oper, string ip, out string err)
        {
            List<string> ids;
            // Same data method as BatchPartReceive but with index 2, followed by the same snapshot
            // confirmation on success.
            bool retVal = dalOrderBatch.BatchPartReceive(2, batchNo, houseCode, oper, ip, out err, out ids);
            if (retVal) ConfirmOrderSnapshot(ids);
            return retVal;
        }

        /// <summary>
        /// 获取批次价格
        /// </summary>
        /// <param name="batchNo"></param>
        /// <returns></returns>
        public decimal GetOrderBatchPrice(string batchNo)
        {
            return dalOrderBatch.GetOrderBatchPrice(batchNo);
        }

        /// <summary>
        /// 更新批次发送邮件次数
        /// </summary>
        /// <param name="batchNoList"></param>
        /// <returns></returns>
        public void UpdateOrderBatchSendMailCount(string batchNoList)
        {
            this.dalOrderBatch.UpdateOrderBatchSendMailCount(batchNoList);
        }

        /// <summary>
        /// Although declared last, this instance field initializer runs before the constructor, so
        /// the object exists before any method uses it.
        /// </summary>
        private Selnotec.ERP.DAL.Order.OrderBatch dalOrderBatch = new Selnotec.ERP.DAL.Order.OrderBatch();
        private Selnotec.ERP.Model.Order.OrderBatchDetail orderBatchDetail = new Selnotec.ERP.Model.Order.OrderBatchDetail();
    }
}
