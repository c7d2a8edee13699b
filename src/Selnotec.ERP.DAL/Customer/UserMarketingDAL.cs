/*
 * Maintains per-user marketing data in UserMarketing, one row per UserID, including ten reusable
 * label columns. The Columns list drives everything: Params binds one parameter per column from
 * values given in that order, and Set builds the upsert's update list from every column except
 * UserID. The two save methods differ only in how blank input is treated: one overwrites the
 * stored value with it, the other keeps the stored value.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Selnotec.ERP.DAL.Customer
{
    public class UserMarketingDAL
    {
        /// <summary>
        /// Order matters here: Params maps values to these names by position, and Set skips the
        /// first entry, UserID, because it is the conflict key.
        /// </summary>
        private const string Columns = "UserID, EmailValidName, SMSValidName, AddresseeID, TrueName, Province, City, Area, Address, Postalcode, AddressValidName, "
            + "Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9, Label10, UnionUser, Memo";

        /// <summary>
        /// nullif turns an empty AddresseeID into null before the integer cast.
        /// </summary>
        private const string Values = "values(@UserID::integer, @EmailValidName, @SMSValidName, nullif(@AddresseeID, '')::integer, @TrueName, @Province, @City, @Area, @Address, @Postalcode, "
            + "@AddressValidName, @Label1, @Label2, @Label3, @Label4, @Label5, @Label6, @Label7, @Label8, @Label9, @Label10, @UnionUser, @Memo)";

        /// <summary>
        /// 清空所有用户的一个标签列(Label1 至 Label10), 以便重新使用
        /// </summary>
        public void UpdateUserLabel(string field)
        {
            // The column name is spliced into the SQL, so only Label1 through Label10 pass, in any
            // letter case. 'label10' is accepted, 'Label0' and 'Label11' are rejected, and null is
            // checked as an empty string and rejected.
            if (!Regex.IsMatch(field ?? "", "^Label([1-9]|10)$", RegexOptions.IgnoreCase))
            {
                throw new ArgumentException("标签列错误", "field");
            }
            // Only rows that hold a value are touched, so UpdateTime changes just for those rows.
            SqlHelper.ExecuteNonQuery("update UserMarketing set " + field + " = null, UpdateTime = localtimestamp where " + field + " is not null");
        }

        /// <summary>
        /// 保存用户的营销信息, 所有项以传入值为准
        /// </summary>
        public void UpdateUserMarketing(string userID, string emailValidName, string smsValidName, string addresseeID, string trueName, string province, string city, string area,
            string address, string postalcode, string addressValidName, string label1, string label2, string label3, string label4, string label5, string label6, string label7,
            string label8, string label9, string label10, string unionUser, string memo)
        {
            // Empty strings are written as they are, so a blank value replaces whatever was
            // stored.
            SqlHelper.ExecuteNonQuery("insert into UserMarketing(" + Columns + ") " + Values + " on conflict (UserID) do update set " + Set("{0} = excluded.{0}"),
                Params(false, userID, emailValidName, smsValidName, addresseeID, trueName, province, city, area, address, postalcode, addressValidName,
                    label1, label2, label3, label4, label5, label6, label7, label8, label9, label10, unionUser, memo));
        }

        /// <summary>
        /// 从导入的行保存用户的营销信息: 空白项保留原值
        /// </summary>
        public void UpdateUserMarketingFromExcel(string userID, string emailValidName, string smsValidName, string addresseeID, string trueName, string province, string city, string area,
            string address, string postalcode, string addressValidName, string label1, string label2, string label3, string label4, string label5, string label6, string label7,
            string label8, string label9, string label10, string unionUser, string memo)
        {
            // Params turns each empty string into null, and coalesce then keeps the stored value.
            // For example, a blank Memo leaves the old memo in place, where UpdateUserMarketing
            // would store an empty one. A new UserID is inserted with nulls in its blank columns.
            SqlHelper.ExecuteNonQuery("insert into UserMarketing(" + Columns + ") " + Values + " on conflict (UserID) do update set " + Set("{0} = coalesce(excluded.{0}, UserMarketing.{0})"),
                Params(true, userID, emailValidName, smsValidName, addresseeID, trueName, province, city, area, address, postalcode, addressValidName,
                    label1, label2, label3, label4, label5, label6, label7, label8, label9, label10, unionUser, memo));
        }

        private static string Set(string format)
        {
            string[] names = Columns.Split(new string[] { ", " }, StringSplitOptions.None);
            string set = "UpdateTime = localtimestamp";
            // Starting at 1 leaves UserID out. With the first format this gives 'UpdateTime =
            // localtimestamp, EmailValidName = excluded.EmailValidName, ...'.
            for (int i = 1; i < names.Length; i++)
            {
                set += ", " + string.Format(format, names[i]);
            }
            return set;
        }

        private static SqlParameter[] Params(bool blankAsNull, params string[] values)
        {
            string[] names = Columns.Split(new string[] { ", " }, StringSplitOptions.None);
            SqlParameter[] parms = new SqlParameter[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // values must hold one entry per column, 23 in all, in Columns order; with
                // blankAsNull set, "" becomes null.
                parms[i] = SqlHelper.Param("@" + names[i], blankAsNull && values[i] == "" ? null : values[i]);
            }
            return parms;
        }
    }
}
