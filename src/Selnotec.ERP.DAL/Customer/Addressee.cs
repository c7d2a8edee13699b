/*
 * Stores customers' delivery addresses in the Addressee table, one row per address tied to a
 * UserID. Add and Edit share the private Params builder, so both bind the same named parameters.
 * The two read methods append their where clause to the shared Fields select list and hand back a
 * SqlDataReader, which the caller must dispose. A separate method logs delivery-info changes to
 * DeliverInfoLog.
 */
using System;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Customer
{
    public class Addressee
    {
        /// <summary>
        /// The trailing space lets a where clause be appended directly.
        /// </summary>
        private const string Fields = "select AddresseeID, UserID, Addressee, Province, City, Area, Address, Postalcode, Phone, MobilePhone, Email, IM from Addressee ";

        /// <summary>
        /// Watch the argument order: city comes before province, and area is last. AddresseeID 0 is
        /// passed to Params only to fill its slot; the insert ignores it, and the new ID comes from
        /// the returning clause.
        /// </summary>
        public int Add(int userID, string addressee, string city, string province, string address, string postalcode, string phone, string mobilePhone, string email, string im, string area)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into Addressee(UserID, Addressee, City, Province, Address, Postalcode, Phone, MobilePhone, Email, IM, Area) "
                + "values(@UserID, @Addressee, @City, @Province, @Address, @Postalcode, @Phone, @MobilePhone, @Email, @IM, @Area) returning AddresseeID",
                Params(0, userID, addressee, city, province, address, postalcode, phone, mobilePhone, email, im, area)));
        }

        public void Delete(int addresseeID)
        {
            SqlHelper.ExecuteNonQuery("delete from Addressee where AddresseeID = @AddresseeID", SqlHelper.Param("@AddresseeID", addresseeID));
        }

        /// <summary>
        /// Overwrites every column, UserID included, so callers must pass the current values of any
        /// fields they do not mean to change.
        /// </summary>
        public void Edit(int addresseeID, int userID, string addressee, string city, string province, string address, string postalcode, string phone, string mobilePhone, string email, string im, string area)
        {
            SqlHelper.ExecuteNonQuery("update Addressee set UserID = @UserID, Addressee = @Addressee, City = @City, Province = @Province, Address = @Address, Postalcode = @Postalcode, "
                + "Phone = @Phone, MobilePhone = @MobilePhone, Email = @Email, IM = @IM, Area = @Area where AddresseeID = @AddresseeID",
                Params(addresseeID, userID, addressee, city, province, address, postalcode, phone, mobilePhone, email, im, area));
        }

        /// <summary>
        /// 记录配送信息变更, 返回记录的行数
        /// </summary>
        public int InsertDeliverInfoLog(int infoID, string infoType)
        {
            // Returns the affected-row count, which is 1 when the log row is written.
            return SqlHelper.ExecuteNonQuery("insert into DeliverInfoLog(InfoID, InfoType) values(@InfoID, @InfoType)",
                SqlHelper.Param("@InfoID", infoID), SqlHelper.Param("@InfoType", infoType));
        }

        public SqlDataReader View(int addresseeID)
        {
            return SqlHelper.ExecuteReader(Fields + "where AddresseeID = @AddresseeID", SqlHelper.Param("@AddresseeID", addresseeID));
        }

        public SqlDataReader ListByUserID(int userID)
        {
            return SqlHelper.ExecuteReader(Fields + "where UserID = @UserID order by AddresseeID", SqlHelper.Param("@UserID", userID));
        }

        private static SqlParameter[] Params(int addresseeID, int userID, string addressee, string city, string province, string address, string postalcode, string phone, string mobilePhone, string email, string im, string area)
        {
            // Builds all twelve parameters for both Add and Edit; the insert statement simply does
            // not reference @AddresseeID.
            return new SqlParameter[] { SqlHelper.Param("@AddresseeID", addresseeID), SqlHelper.Param("@UserID", userID), SqlHelper.Param("@Addressee", addressee),
                SqlHelper.Param("@City", city), SqlHelper.Param("@Province", province), SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode),
                SqlHelper.Param("@Phone", phone), SqlHelper.Param("@MobilePhone", mobilePhone), SqlHelper.Param("@Email", email), SqlHelper.Param("@IM", im), SqlHelper.Param("@Area", area) };
        }
    }
}
