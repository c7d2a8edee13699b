/*
 * Lists a customer's gift cards as models and credits money back to a card, logging the credit in
 * the same statement.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Selnotec.ERP.Model.GiftCard;

namespace Selnotec.ERP.DAL.GiftCard
{
    /// <summary>
    /// 礼品卡
    /// </summary>
    public class GiftCardInfomation
    {
        /// <summary>
        /// 客户的礼品卡
        /// </summary>
        public IList<GiftCardInfoModel> GetGiftCardInfo(int userId)
        {
            List<GiftCardInfoModel> list = new List<GiftCardInfoModel>();
            // Cards come soonest-expiring first; the direct casts need every read column non-null,
            // since a NULL arrives as DBNull and throws InvalidCastException.
            using (SqlDataReader dr = SqlHelper.ExecuteReader("select CardID, UserID, CardSum, Balance, NeedSum, BeginTime, EndTime, Status from GiftCard where UserID = @UserID order by EndTime, CardID",
                SqlHelper.Param("@UserID", userId)))
            {
                while (dr.Read())
                {
                    list.Add(new GiftCardInfoModel
                    {
                        CardID = (string)dr["CardID"], UserID = (int)dr["UserID"], CardSum = (decimal)dr["CardSum"], Balance = (decimal)dr["Balance"],
                        NeedSum = (decimal)dr["NeedSum"], BeginTime = (DateTime)dr["BeginTime"], EndTime = (DateTime)dr["EndTime"], Status = (int)dr["Status"]
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// 金额退回卡中并记录卡日志 (一条语句); 卡不存在返回 false
        /// </summary>
        public bool ReturnBack(string cardId, decimal returnSum, string oper, string ip, string remark)
        {
            // No balance or status check applies here; the log row takes UserID from the card and
            // stores the positive amount without a FormCode. E.g. balance 20 with returnSum 30
            // becomes 50 and logs 30.
            return SqlHelper.ExecuteNonQuery("with c as (update GiftCard set Balance = Balance + @Sum where CardID = @CardID returning CardID, UserID) "
                + "insert into GiftCardLog(CardID, UserID, Amount, Operater, IP, Remark) select CardID, UserID, @Sum, @Operater, @IP, @Remark from c",
                SqlHelper.Param("@CardID", cardId), SqlHelper.Param("@Sum", returnSum), SqlHelper.Param("@Operater", oper), SqlHelper.Param("@IP", ip), SqlHelper.Param("@Remark", remark)) > 0;
        }
    }
}
