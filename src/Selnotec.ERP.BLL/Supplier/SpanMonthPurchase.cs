using System.Data;
using Selnotec.ERP.DAL.Supplier;

namespace Selnotec.ERP.BLL.Supplier
{
    /// <summary>
    /// 跨月采购
    /// </summary>
    public class SpanMonthPurchase
    {
        private DAL.Supplier.SpanMonthPurchase spanMonthPurchase = new DAL.Supplier.SpanMonthPurchase();

        /// <summary>
        /// 获取采购信息
        /// </summary>
        /// <param name="datetime">截取时间点 yyyy-Mm-dd hh:mm:ss</param>
        /// <returns></returns>
        public DataSet GetPurchaseInfo(string datetime)
        {
            // The cut-off time is passed on as a raw string, with no parsing or format check here.
            return spanMonthPurchase.GetPurchaseInfo(datetime);
        }

        /// <summary>
        /// 获取采购扩展详细单信息
        /// </summary>
        /// <param name="purchaseCode">采购单号</param>
        /// <returns></returns>
        public DataSet GetPurchaseDetailPlusInfo(string purchaseCode)
        {
            // The full DataSet is returned, and an empty purchase code is not rejected here.
            return spanMonthPurchase.GetPurchaseDetailPlusInfo(purchaseCode);
        }
    }
}
