/*
 * Declares an after-sales return and exchange class that holds no state and has only a public
 * parameterless constructor.
 */
using Selnotec.ERP.Model.Order;
using System.Data.SqlClient;
using DataProvider = Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.ERP.DAL;

namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// 退换货处理
    /// </summary>
    public class ReturnReplaceLoan
    {
        public ReturnReplaceLoan()
        { }

        
    }
}
