/*
 * Collects an order ID, change type and refund amount through properties, then Add hands all three
 * to the order data layer's TransferData.Add and returns its result.
 */
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL
{
    /// <summary>
    /// 清空电话后更新原因、更新类型逻辑
    /// </summary>
    public class Transfer
    {
        private string mTransferID;
        private string mTransferWay;
        private decimal mTransferPrice;

        /// <summary>
        /// 订单号
        /// </summary>
        public string TransferID
        {
            set { mTransferID = value; }
            get { return mTransferID; }
        }
        /// <summary>
        /// 变更类型
        /// </summary>
        public string TransferWay
        {
            set { mTransferWay = value; }
            get { return mTransferWay; }
        }
        /// <summary>
        /// 退款金额
        /// </summary>
        public decimal TransferPrice
        {
            set { mTransferPrice = value; }
            get { return mTransferPrice; }
        }

        private Selnotec.ERP.DAL.Order.TransferData mTrans = new Selnotec.ERP.DAL.Order.TransferData();
        public bool Add()
        {
            // Reads the fields at call time, so set every property first; unset values go through
            // as null strings and a zero amount.
            return mTrans.Add(mTransferID,mTransferWay,mTransferPrice) ;
        }
    }
}
