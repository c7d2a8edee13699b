/*
 * Snapshot of an order handed to a courier: the order and original order codes, dispatch number,
 * carrier, acceptance and replace types, warehouse, recipient address and mobile, amount to
 * collect, freight and send time.
 */
using System;

namespace Selnotec.ERP.Model.ThirdExpress
{
    /// <summary>
    /// 交快递配送的订单
    /// </summary>
    public class OrderExpressInfo
    {
        public long FormCode { get; set; }

        /// <summary>
        /// A long like FormCode; it is 0 when not assigned.
        /// </summary>
        public long OrigFormCode { get; set; }

        public string DispatchNo { get; set; }

        public int ExpressCompanyID { get; set; }

        public string AcceptType { get; set; }

        public int ReplaceType { get; set; }

        public string HouseCode { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string Area { get; set; }

        public string Addressee { get; set; }

        public string Address { get; set; }

        public string Mobile { get; set; }

        public decimal ReceiveMoney { get; set; }

        public decimal Freight { get; set; }

        public DateTime SendTime { get; set; }
    }
}
