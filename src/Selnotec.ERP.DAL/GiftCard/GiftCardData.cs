/*
 * Gift card access for checkout: fetching a card row, listing the products tied to a card, and
 * spending from its balance.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.GiftCard
{
    /// <summary>
    /// 礼品卡校验与使用
    /// </summary>
    public class GiftCardData
    {
        /// <summary>
        /// The caller owns the returned reader and must dispose it.
        /// </summary>
        public SqlDataReader View(string cardId)
        {
            return SqlHelper.ExecuteReader("select CardID, CardPass, CardType, Balance, NeedSum, Status, AllowSpe, AllowExp, AllowTrans, EndTime from GiftCard where CardID = @CardID",
                SqlHelper.Param("@CardID", cardId));
        }

        public List<string> ListMustBuyProducts(string cardId)
        {
            List<string> list = new List<string>();
            // Returns an empty list when the card has no linked products.
            foreach (DataRow row in SqlHelper.ExecuteDataTable("select ProductID from GiftCardProduct where CardID = @CardID", SqlHelper.Param("@CardID", cardId)).Rows)
            {
                list.Add(row[0].ToString());
            }
            return list;
        }

        /// <summary>
        /// 扣减余额(余额足够时)并记录卡日志
        /// </summary>
        public bool Use(string cardId, int userId, long formCode, decimal amount, string oper, string ip, string remark)
        {
            // The balance is reduced only when it covers amount, and the card gets Status 1; the
            // log records the negated amount. E.g. balance 50, amount 80: no row changes, no log,
            // false; amount 30 leaves 20 and logs -30.
            return SqlHelper.ExecuteNonQuery("with c as (update GiftCard set Balance = Balance - @Amount, Status = 1 where CardID = @CardID and Balance >= @Amount returning CardID) "
                + "insert into GiftCardLog(CardID, UserID, FormCode, Amount, Operater, IP, Remark) select CardID, @UserID, @FormCode, -@Amount, @Operater, @IP, @Remark from c",
                SqlHelper.Param("@CardID", cardId), SqlHelper.Param("@Amount", amount), SqlHelper.Param("@UserID", userId), SqlHelper.Param("@FormCode", formCode),
                SqlHelper.Param("@Operater", oper), SqlHelper.Param("@IP", ip), SqlHelper.Param("@Remark", remark)) > 0;
        }
    }
}
