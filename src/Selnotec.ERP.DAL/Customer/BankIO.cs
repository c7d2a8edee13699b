/*
 * Writes and lists the money ledger BankIO and lists the points ledger PointsIO for a user, newest
 * first by AutoID. Add stores a ledger row exactly as given and does not touch the Bank balance. A
 * caller that also needs the balance changed must do so itself, as Bank.SetUserMoney does in one
 * batch.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Customer
{
    public class BankIO
    {
        public void Add(int userID, long formCode, decimal moneySum, bool direction, string paymentTypeID, decimal giftSum, string inputMan, string byPeople, string remark, string ip)
        {
            // MoneySum and Direction are stored as passed, with no sign handling, unlike
            // Bank.SetUserMoney, which derives both from one signed amount.
            SqlHelper.ExecuteNonQuery("insert into BankIO(UserID, FormCode, MoneySum, Direction, PaymentTypeID, GiftSum, InputMan, ByPeople, Remark, IP) "
                + "values(@UserID, @FormCode, @MoneySum, @Direction, @PaymentTypeID, @GiftSum, @InputMan, @ByPeople, @Remark, @IP)",
                SqlHelper.Param("@UserID", userID), SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@MoneySum", moneySum), SqlHelper.Param("@Direction", direction),
                SqlHelper.Param("@PaymentTypeID", paymentTypeID), SqlHelper.Param("@GiftSum", giftSum), SqlHelper.Param("@InputMan", inputMan), SqlHelper.Param("@ByPeople", byPeople),
                SqlHelper.Param("@Remark", remark), SqlHelper.Param("@IP", ip));
        }

        public DataSet ListByUserID(int userID)
        {
            return SqlHelper.ExecuteDataSet("select AutoID, UserID, FormCode, MoneySum, Direction, OperTime, PaymentTypeID, GiftSum, InputMan, ByPeople, Remark, IP "
                + "from BankIO where UserID = @UserID order by AutoID desc", SqlHelper.Param("@UserID", userID));
        }

        public DataSet ListPointsByUserID(int userID)
        {
            return SqlHelper.ExecuteDataSet("select AutoID, UserID, Points, RelateCode, InputMan, Remark, IP, Price, OperTime from PointsIO where UserID = @UserID order by AutoID desc",
                SqlHelper.Param("@UserID", userID));
        }
    }
}
