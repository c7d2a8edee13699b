/*
 * Forwards second-exchange price records and finance approval steps to the data-layer
 * SecondExchangeOrderPrice. Each method creates a fresh data-layer object and stores it in the
 * field before using it. As a result, no call depends on an earlier one, and the field holds only
 * the most recent object.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Order
{
    public class SecondExchangePrice
    {
        /// <summary>
        /// Starts as null and is replaced by every method call, so it carries no state from one
        /// call to the next.
        /// </summary>
        private SecondExchangeOrderPrice secondExchangeOrderPrice = null;

        /// <summary>
        /// 增加操作历史的信息
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="operationType"></param>
        /// <param name="userName"></param>
        /// <param name="remark"></param>
        public void InsertSecondExchangePrice(string orderId, string productId, decimal price, string operationType, int stateValue, string userName, string remark, int presentPoint)
        {
            secondExchangeOrderPrice = new SecondExchangeOrderPrice();
            secondExchangeOrderPrice.InsertSecondExchangePrice(orderId, productId, price, operationType, stateValue, userName, remark, presentPoint); 
        }

        public DataTable GetDetailWithForOrder(string formCode)
        {
            secondExchangeOrderPrice = new SecondExchangeOrderPrice();

            DataSet dstSecondExchangeOrder = secondExchangeOrderPrice.GetDetailWithForOrder(formCode);

            // A DataSet with no tables gives null rather than an exception, so callers must check
            // for null.
            if (dstSecondExchangeOrder.Tables.Count > 0)
            {
                return dstSecondExchangeOrder.Tables[0];
            }
            else
            {
                return null;
            }
        }

        public DataTable GetOrdersByCriteria(DateTime dateFrom, DateTime dateTo, string orderType, string orderId)
        {
            secondExchangeOrderPrice = new SecondExchangeOrderPrice();

            // The criteria go to FinanceExamineAndApproveOrderInfo; only its first table is
            // returned, with no check that one exists.
            return secondExchangeOrderPrice.FinanceExamineAndApproveOrderInfo(dateFrom, dateTo, orderType, orderId).Tables[0]; 
        }

        public DataTable FinanceExamineAndApproveOrderDetail(string formCode)
        {
            secondExchangeOrderPrice = new SecondExchangeOrderPrice();

            return secondExchangeOrderPrice.FinanceExamineAndApproveOrderDetail(formCode).Tables[0]; 
        }

        public string ExaminiAndApprove(string formCode, int result, string remark)
        {
            secondExchangeOrderPrice = new SecondExchangeOrderPrice();

            // The approval result is passed as an int, and the data layer's string is returned
            // unchanged.
            return secondExchangeOrderPrice.ExamineAndApprove(formCode, result, remark); 
        }

        /// <summary>
        /// 搭售赠品 售后单时用来改变售后单操作历史
        /// </summary>
        public void ChangeOrderOperationState(string formCode, int stateValue)
        {
            secondExchangeOrderPrice = new SecondExchangeOrderPrice();

            secondExchangeOrderPrice.ChangeOrderOperationState(formCode, stateValue); 
        }
    }
}
