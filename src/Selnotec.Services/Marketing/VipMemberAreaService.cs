/*
 * Moves points between PointToTran rows and a user's balance in Bank, each method in one SQL
 * statement through SqlHelper: pending rows are bound to a form code and deducted, a form's bound
 * points are summed, or bound rows are cancelled and refunded.
 */
using System;
using Selnotec.ERP.DAL;

namespace Selnotec.Services.Marketing
{
    public class VipMemberAreaService : IVipMemberAreaService
    {
        public void SetPointToTranFormCodeAndDecUserPoint(int userId, long formCode)
        {
            // The user's status 0 rows become status 1 with the form code, and the CTE returns
            // their points so the same statement subtracts the sum; rows of 30 and 20 take 50 off,
            // and with no rows coalesce makes it 0.
            SqlHelper.ExecuteNonQuery("with t as (update PointToTran set FormCode = @FormCode, Status = 1 where UserID = @UserID and Status = 0 returning Points) "
                + "update Bank set Points = Points - (select coalesce(sum(Points), 0) from t) where UserID = @UserID",
                SqlHelper.Param("@UserID", userId), SqlHelper.Param("@FormCode", formCode));
        }

        public int GetPointsOfJoinPointToTran(long formCode)
        {
            // Counts only status 1 rows, so after a cancel the form gives 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Points), 0) from PointToTran where FormCode = @FormCode and Status = 1",
                SqlHelper.Param("@FormCode", formCode)));
        }

        public void CancelPointToTranAndReturnBackUserPoint(int userId, long formCode)
        {
            // Only status 1 rows are cancelled to -1 and refunded, so calling it again for the
            // same form refunds 0.
            SqlHelper.ExecuteNonQuery("with t as (update PointToTran set Status = -1 where FormCode = @FormCode and Status = 1 returning Points) "
                + "update Bank set Points = Points + (select coalesce(sum(Points), 0) from t) where UserID = @UserID",
                SqlHelper.Param("@UserID", userId), SqlHelper.Param("@FormCode", formCode));
        }
    }
}
