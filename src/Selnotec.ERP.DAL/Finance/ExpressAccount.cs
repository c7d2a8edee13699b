/*
 * Stores one express account entry by copying five fields of an ExpressAccountInfo into a
 * parameterised insert on ExpressAccount.
 */
using Selnotec.ERP.Model.Financy;

namespace Selnotec.ERP.DAL.Finance
{
    public class ExpressAccount
    {
        /// <summary>
        /// A null acc throws NullReferenceException before any SQL runs.
        /// </summary>
        public void Insert(ExpressAccountInfo acc)
        {
            SqlHelper.ExecuteNonQuery("insert into ExpressAccount(ExpressID, FormCode, Amount, Remark, InputMan) values(@ExpressID, @FormCode, @Amount, @Remark, @InputMan)",
                SqlHelper.Param("@ExpressID", acc.ExpressID), SqlHelper.Param("@FormCode", acc.FormCode), SqlHelper.Param("@Amount", acc.Amount),
                SqlHelper.Param("@Remark", acc.Remark), SqlHelper.Param("@InputMan", acc.InputMan));
        }
    }
}
