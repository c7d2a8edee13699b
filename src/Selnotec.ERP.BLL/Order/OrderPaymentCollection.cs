using System.Collections.Generic;
using System.Collections;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Order
{
    /// <summary>
    /// 支付集合
    /// </summary>
    public class OrderPaymentCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// 索引器
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public OrderPayment this[int index]
        {
            // Add and the setter accept only OrderPayment, so this cast holds for items stored
            // through them.
            get { return (OrderPayment)(this.List[index]); }
            set { this.List[index] = value; }

        }

        /// <summary>
        /// 添加支付对象
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Add(OrderPayment value)
        {
            // Returns the zero-based index at which the payment was stored.
            return this.List.Add(value);
        }

        /// <summary>
        /// 删除支付对象
        /// </summary>
        /// <param name="value"></param>
        public void Remove(OrderPayment value)
        {
            // Removes the first item equal to value. CollectionBase throws ArgumentException when
            // no such item is present.
            this.List.Remove(value);
        }
    }
}
