/*
 * Passes an express account entry straight to one static data-layer object that every instance
 * shares, which inserts it.
 */
using Selnotec.ERP.Model.Financy;

namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// 快递账目
    /// </summary>
    public class ExpressAccount
    {
        private static Selnotec.ERP.DAL.Finance.ExpressAccount dal = new Selnotec.ERP.DAL.Finance.ExpressAccount();

        public void Insert(ExpressAccountInfo acc)
        {
            dal.Insert(acc);
        }
    }
}
