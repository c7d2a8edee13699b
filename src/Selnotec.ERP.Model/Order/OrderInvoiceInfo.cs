/*
 * Invoice request on an order: whether an invoice is needed, its type and its title.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单发票信息
    /// </summary>
    public class OrderInvoiceInfo
    {
        public bool NeedInvoice { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }
    }
}
