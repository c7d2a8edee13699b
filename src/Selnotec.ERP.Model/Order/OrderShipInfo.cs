/*
 * Carries an order's delivery details: recipient, province, city and area with an area id, street
 * address, contact numbers, email, delivery preferences, transfer fields and the chosen carrier.
 * Every member is an unchecked auto-property, so any string may be null or empty.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 订单收货信息
    /// </summary>
    public class OrderShipInfo
    {
        public string Addressee { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string Area { get; set; }

        public string AreaId { get; set; }

        public string Address { get; set; }

        public string Postalcode { get; set; }

        public string Phone { get; set; }

        public string MobilePhone { get; set; }

        public string Email { get; set; }

        public bool CallBefore { get; set; }

        public string ReceiveTime { get; set; }

        public string Comment { get; set; }

        public string TransferId { get; set; }

        public string TransferWay { get; set; }

        /// <summary>
        /// Holds 0 when no carrier has been set.
        /// </summary>
        public int ExpressCompanyId { get; set; }
    }
}
