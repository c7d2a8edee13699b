/*
 * Writes one order-cancellation row to OrderCancel per Add call, passing each value as a named
 * parameter.
 */
using System;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单解消记录
    /// </summary>
    public class OrderCancelData
    {
        public void Add(long formCode, string operater, string ip, string reasonID, string reason, DateTime createTime)
        {
            // formCode is not checked against OrderForm, and createTime is stored as the caller
            // gives it.
            SqlHelper.ExecuteNonQuery("insert into OrderCancel(FormCode, Operater, IP, ReasonID, Reason, CreateTime) values(@FormCode, @Operater, @IP, @ReasonID, @Reason, @CreateTime)",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Operater", operater), SqlHelper.Param("@IP", ip),
                SqlHelper.Param("@ReasonID", reasonID), SqlHelper.Param("@Reason", reason), SqlHelper.Param("@CreateTime", createTime));
        }
    }
}
