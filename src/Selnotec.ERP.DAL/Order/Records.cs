/*
 * Stores call recordings made by customer service and links them to an order and to that order's
 * user. Add returns the new record id, Edit attaches the order afterwards, and recordings are
 * listed by order or by user, newest first.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单通话录音
    /// </summary>
    public class Records
    {
        public int Add(string csNo, string direction, string phoneNumber, string recordPath)
        {
            // RETURNING sends back the generated RecordID, which Add returns as an int.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into Records(CsNo, Direction, PhoneNumber, RecordPath) values(@CsNo, @Direction, @PhoneNumber, @RecordPath) returning RecordID",
                SqlHelper.Param("@CsNo", csNo), SqlHelper.Param("@Direction", direction), SqlHelper.Param("@PhoneNumber", phoneNumber), SqlHelper.Param("@RecordPath", recordPath)));
        }

        /// <summary>
        /// 录音关联到订单及其用户
        /// </summary>
        public void Edit(int recordID, long formCode)
        {
            // When no order with that code exists, the subquery yields null and coalesce keeps the
            // existing UserID; FormCode is set either way.
            SqlHelper.ExecuteNonQuery("update Records set FormCode = @FormCode, UserID = coalesce((select UserID from OrderForm where FormCode = @FormCode), UserID) where RecordID = @RecordID",
                SqlHelper.Param("@RecordID", recordID), SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet List(long formCode)
        {
            // RecordID breaks ties between recordings with the same RecordTime.
            return SqlHelper.ExecuteDataSet("select * from Records where FormCode = @FormCode order by RecordTime desc, RecordID desc", SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet List(int userID)
        {
            return SqlHelper.ExecuteDataSet("select * from Records where UserID = @UserID order by RecordTime desc, RecordID desc", SqlHelper.Param("@UserID", userID));
        }
    }
}
