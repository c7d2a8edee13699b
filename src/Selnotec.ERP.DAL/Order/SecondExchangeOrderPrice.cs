/*
 * Keeps the price differences from second exchanges in SecondExchangePrice, one row per product,
 * and runs the finance approval on them. InsertSecondExchangePrice adds rows. The two read methods
 * either list an order's rows or group them per order for the approval screen. ExamineAndApprove
 * stamps a result on the pending rows. ChangeOrderOperationState rewrites State on every row of an
 * order.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 二次换货差价及其财务审批
    /// </summary>
    public class SecondExchangeOrderPrice
    {
        public void InsertSecondExchangePrice(string orderId, string productId, decimal price, string operationType, int stateValue, string userName, string remark, int presentPoint)
        {
            SqlHelper.ExecuteNonQuery("insert into SecondExchangePrice(FormCode, ProductCode, Price, OperationType, State, UserName, Remark, PresentPoint) values(@FormCode, @ProductCode, @Price, @OperationType, @State, @UserName, @Remark, @PresentPoint)",
                SqlHelper.Param("@FormCode", orderId), SqlHelper.Param("@ProductCode", productId), SqlHelper.Param("@Price", price), SqlHelper.Param("@OperationType", operationType),
                SqlHelper.Param("@State", stateValue), SqlHelper.Param("@UserName", userName), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@PresentPoint", presentPoint));
        }

        public DataSet GetDetailWithForOrder(string formCode)
        {
            return SqlHelper.ExecuteDataSet("select * from SecondExchangePrice where FormCode = @FormCode order by ID", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 待审批或已审批的订单: 时间段、操作类型、订单号 (空则不限)
        /// </summary>
        public DataSet FinanceExamineAndApproveOrderInfo(DateTime dateFrom, DateTime dateTo, string orderType, string orderId)
        {
            // Each order becomes one line. Price and PresentPoint are summed, CreateTime is the
            // earliest, and State and ExamineResult are the largest values. Because max skips
            // nulls, an order with one approved row and one pending row shows the approved result.
            // The To bound is exclusive. A null or empty type or order number is sent as an empty
            // string, which the query reads as no filter.
            return SqlHelper.ExecuteDataSet("select FormCode, sum(Price) as Price, sum(PresentPoint) as PresentPoint, min(CreateTime) as CreateTime, max(State) as State, max(ExamineResult) as ExamineResult"
                + " from SecondExchangePrice where CreateTime >= @From and CreateTime < @To and (@Type = '' or OperationType = @Type) and (@FormCode = '' or FormCode = @FormCode)"
                + " group by FormCode order by FormCode",
                SqlHelper.Param("@From", dateFrom), SqlHelper.Param("@To", dateTo), SqlHelper.Param("@Type", orderType ?? ""), SqlHelper.Param("@FormCode", orderId ?? ""));
        }

        public DataSet FinanceExamineAndApproveOrderDetail(string formCode)
        {
            return SqlHelper.ExecuteDataSet("select ProductCode, Price, PresentPoint, OperationType, UserName, Remark, ExamineResult, ExamineRemark from SecondExchangePrice where FormCode = @FormCode order by ID",
                SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 审批: 只审未审的记录, 返回结果说明
        /// </summary>
        public string ExamineAndApprove(string formCode, int result, string remark)
        {
            // Only rows whose ExamineResult is still null are updated. Earlier results are never
            // overwritten, and a repeat call for an order with nothing pending returns the second
            // message.
            int rows = SqlHelper.ExecuteNonQuery("update SecondExchangePrice set ExamineResult = @Result, ExamineRemark = @Remark, ExamineTime = localtimestamp where FormCode = @FormCode and ExamineResult is null",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Result", result), SqlHelper.Param("@Remark", remark));
            return rows > 0 ? "审批成功" : "订单没有待审批的差价";
        }

        public void ChangeOrderOperationState(string formCode, int stateValue)
        {
            // Every row of the order gets the new State, whether approved or not.
            SqlHelper.ExecuteNonQuery("update SecondExchangePrice set State = @State where FormCode = @FormCode",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@State", stateValue));
        }
    }
}
