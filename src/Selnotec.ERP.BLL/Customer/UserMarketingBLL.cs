/*
 * Forwards user-marketing updates unchanged to UserMarketingDAL and adds no checks or conversions
 * of its own. Each instance creates its own DAL object in the field initializer and routes every
 * call through it.
 */
namespace Selnotec.ERP.BLL.Customer
{
    using System.Runtime.CompilerServices;
    using Selnotec.ERP.DAL.Customer;

    public class UserMarketingBLL
    {
        private UserMarketingDAL userMarketingDAL = new UserMarketingDAL();

        public void UpdateUserLabel(string field)
        {
            this.userMarketingDAL.UpdateUserLabel(field);
        }

        /// <summary>
        /// Takes all 23 values as strings, including the ten label slots, and passes them to the
        /// DAL in the same order. Nothing is validated here, so an empty or null argument reaches
        /// the DAL as given.
        /// </summary>
        public void UpdateUserMarketing(string UserID, string EmailValidName, string SMSValidName, string AddresseeID, string TrueName, string Province, string City, string Area, string Address, string Postalcode, string AddressValidName, string Label1, string Label2, string Label3, string Label4, string Label5, string Label6, string Label7, string Label8, string Label9, string Label10, string UnionUser, string Memo)
        {
            this.userMarketingDAL.UpdateUserMarketing(UserID, EmailValidName, SMSValidName, AddresseeID, TrueName, Province, City, Area, Address, Postalcode, AddressValidName, Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9, Label10, UnionUser, Memo);
        }

        /// <summary>
        /// Has the same 23-argument signature and order as UpdateUserMarketing but calls the DAL's
        /// separate Excel method, so any difference between the two paths lies inside the DAL.
        /// </summary>
        public void UpdateUserMarketingFromExcel(string UserID, string EmailValidName, string SMSValidName, string AddresseeID, string TrueName, string Province, string City, string Area, string Address, string Postalcode, string AddressValidName, string Label1, string Label2, string Label3, string Label4, string Label5, string Label6, string Label7, string Label8, string Label9, string Label10, string UnionUser, string Memo)
        {
            this.userMarketingDAL.UpdateUserMarketingFromExcel(UserID, EmailValidName, SMSValidName, AddresseeID, TrueName, Province, City, Area, Address, Postalcode, AddressValidName, Label1, Label2, Label3, Label4, Label5, Label6, Label7, Label8, Label9, Label10, UnionUser, Memo);
        }
    }
}
