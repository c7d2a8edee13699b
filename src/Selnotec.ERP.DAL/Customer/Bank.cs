/*
 * Keeps each user's prepaid balance and points in one Bank row per UserID and pairs every change
 * with a ledger row in BankIO or PointsIO. Changes use insert ... on conflict (UserID) do update,
 * so the first change for a user creates the row and later ones add to it. Reads sum the user's
 * rows and fall back to 0, so a user with no Bank row reads as zero.
 */
using System;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Customer
{
    public class Bank
    {
        public SqlDataReader View(int userID)
        {
            return SqlHelper.ExecuteReader("select UserID, UserMoney, Points from Bank where UserID = @UserID", SqlHelper.Param("@UserID", userID));
        }

        public decimal GetUserMoney(int userID)
        {
            // coalesce turns the null sum produced by a missing row into 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(UserMoney), 0) from Bank where UserID = @UserID", SqlHelper.Param("@UserID", userID)));
        }

        /// <summary>
        /// 变更预存款并记资金流水
        /// </summary>
        public void SetUserMoney(int userID, decimal money, long formCode, string paymentTypeID, decimal giftSum, string inputMan, string byPeople, string remark, string ip)
        {
            // The balance moves by the signed amount, while the ledger keeps the absolute amount
            // plus a direction flag. For example, money -50 lowers UserMoney by 50 and writes
            // MoneySum 50 with Direction false. Money 0 also records Direction false.
            SqlHelper.ExecuteNonQuery("insert into Bank(UserID, UserMoney) values(@UserID, @Money) on conflict (UserID) do update set UserMoney = Bank.UserMoney + @Money; "
                + "insert into BankIO(UserID, FormCode, MoneySum, Direction, PaymentTypeID, GiftSum, InputMan, ByPeople, Remark, IP) "
                + "values(@UserID, @FormCode, abs(@Money), @Money > 0, @PaymentTypeID, @GiftSum, @InputMan, @ByPeople, @Remark, @IP)",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@Money", money), SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@PaymentTypeID", paymentTypeID),
                SqlHelper.Param("@GiftSum", giftSum), SqlHelper.Param("@InputMan", inputMan), SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Remark", remark), SqlHelper.Param("@IP", ip));
        }

        public int GetUserPoints(int userID)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Points), 0) from Bank where UserID = @UserID", SqlHelper.Param("@UserID", userID)));
        }

        /// <summary>
        /// 变更积分并记积分流水
        /// </summary>
        public void UpdateUserPoints(int userID, int points, string relateCode, string inputMan, string remark, string ip, decimal price)
        {
            // Unlike SetUserMoney, the points ledger stores the signed value exactly as given.
            SqlHelper.ExecuteNonQuery("insert into Bank(UserID, Points) values(@UserID, @Points) on conflict (UserID) do update set Points = Bank.Points + @Points; "
                + "insert into PointsIO(UserID, Points, RelateCode, InputMan, Remark, IP, Price) values(@UserID, @Points, @RelateCode, @InputMan, @Remark, @IP, @Price)",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@Points", points), SqlHelper.Param("@RelateCode", relateCode), SqlHelper.Param("@InputMan", inputMan),
                SqlHelper.Param("@Remark", remark), SqlHelper.Param("@IP", ip), SqlHelper.Param("@Price", price));
        }

        /// <summary>
        /// 重设订单所得积分: 积分流水改为新值, 用户积分按差额调整
        /// </summary>
        public void SetPointsByFormCode(long formCode, int points, string remark)
        {
            // The Bank update must run first, because it reads the old PointsIO.Points to apply
            // only the difference before the second statement overwrites that value. With old 100
            // and new 80, the balance drops by 20 and the ledger row then shows 80. formCode is
            // bound as text to match RelateCode; if no ledger row has it, neither statement
            // changes anything.
            SqlHelper.ExecuteNonQuery("update Bank b set Points = b.Points + @Points - p.Points from PointsIO p where p.UserID = b.UserID and p.RelateCode = @FormCode; "
                + "update PointsIO set Points = @Points, Remark = @Remark where RelateCode = @FormCode",
                SqlHelper.Param("@FormCode", formCode.ToString()), SqlHelper.Param("@Points", points), SqlHelper.Param("@Remark", remark));
        }
    }
}
