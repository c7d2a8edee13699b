using Selnotec.ERP.Model.Order;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Frame;
using DataProvider = Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.ERP.Model.Order.AfterSales;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Model.Order.List2Menu;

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
