/*
 * Describes a return or exchange inbound document. Its type is a nested enum with a byte view of
 * the same value, and a static lookup turns the type into a display label. Product and payable
 * totals, freight, refund and the other charges are independent decimals.
 */
using System;

namespace Selnotec.ERP.Model.Stock.Voucher
{
    /// <summary>
    /// 退换货入库单
    /// </summary>
    public class ReturnInVoucher
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public enum ReturnInVoucherType
        {
            RETURN_IN = 0,
            CHANGE_IN = 1,
            REJECT_IN = 2,
            RETURN_CHANGE_IN = 3,
            /// <summary>
            /// RChange has no case of its own in GetVoucherTypeName, so it gets the default label.
            /// </summary>
            RChange = 4
        }

        /// <summary>
        /// Maps each named type to its label. Any other value, including RChange or an out-of-range
        /// number cast to the enum, returns the default label, so the method never throws.
        /// </summary>
        public static string GetVoucherTypeName(ReturnInVoucherType type)
        {
            switch (type)
            {
                case ReturnInVoucherType.RETURN_IN:
                    return "退货";
                case ReturnInVoucherType.CHANGE_IN:
                    return "换货";
                case ReturnInVoucherType.REJECT_IN:
                    return "拒收";
                case ReturnInVoucherType.RETURN_CHANGE_IN:
                    return "退换货";
                default:
                    return "退换批次";
            }
        }

        /// <summary>
        /// 退换货单号
        /// </summary>
        public string Code { get; set; }

        public ReturnInVoucherType VoucherType { get; set; }

        /// <summary>
        /// Casts in both directions with no range check. For example, assigning 7 stores an unnamed
        /// enum value, and GetVoucherTypeName then reports it with the default label.
        /// </summary>
        public byte VoucherTypeValue
        {
            get { return (byte)VoucherType; }
            set { VoucherType = (ReturnInVoucherType)value; }
        }

        /// <summary>
        /// 商品总额
        /// </summary>
        public decimal ProductSum { get; set; }

        /// <summary>
        /// 应付总额
        /// </summary>
        public decimal TotalSum { get; set; }

        public string NoticeCode { get; set; }

        public long OrderCode { get; set; }

        public string HouseCode { get; set; }

        public DateTime InputTime { get; set; }

        public string Remark { get; set; }

        public string Inputer { get; set; }

        public string InputerName { get; set; }

        public decimal Freight { get; set; }

        public decimal ReturnMoney { get; set; }

        public int StateCode { get; set; }

        public int ExpressCompanyID { get; set; }

        public string ExpressCompanyName { get; set; }

        public string ReasonID { get; set; }

        public decimal CiXiu { get; set; }

        public decimal ZhiBan { get; set; }

        public decimal PackageSum { get; set; }
    }
}
