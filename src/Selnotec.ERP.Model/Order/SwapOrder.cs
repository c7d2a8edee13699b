/*
 * Extends OrderInfo with the return-or-exchange notice number, the original order and an operator.
 */
namespace Selnotec.ERP.Model.Order
{
    /// <summary>
    /// 换货出库单订单
    /// </summary>
    public class SwapOrder : OrderInfo
    {
        /// <summary>
        /// Created with the object so OperatorInfo is non-null on a new instance; the setter below
        /// can still replace it with null.
        /// </summary>
        private OperatorInfo mOperatorInfo = new OperatorInfo();

        /// <summary>
        /// 退换货通知单号
        /// </summary>
        public string NoticeId { get; set; }

        /// <summary>
        /// 原订单
        /// </summary>
        public OrderInfo OriginalOrder { get; set; }

        public OperatorInfo OperatorInfo
        {
            get { return mOperatorInfo; }
            set { mOperatorInfo = value; }
        }
    }
}
