/*
 * Represents one order payment as settable fields and forwards an order's queries and writes to a
 * data-access object. Most methods read mFormCode, so FormCode must be set first; the account
 * payment, card total and refundable amount methods take the order code as a parameter instead.
 * ListByFormCode builds a collection of new OrderPayment objects from a data reader. Add and the
 * card checks are internal, so only the same assembly can call them.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.BLL.Order
{
    /// <summary>
    /// 订单付款类
    /// </summary>
    public class OrderPayment
    {
        private int mAutoID;            //自动编号
        private long mFormCode;          //订单编号
        private string mPaymentTypeID;  //付款方式ID
        private string mPaymentType;    //付款方式名称
        private string mPaymentBank;    //付款银行
        private string mPaymentComment; //备注
        private decimal mPaymentSum;    //付款额
        /// <summary>
        /// Taken when the object is constructed, not when Add runs, so unless PaymentTime is set,
        /// the recorded time is the object's creation time.
        /// </summary>
        private DateTime mPaymentTime = DateTime.Now;   //付款时间
        private string mCardNum;        //卡号
        private string mMoneyType = "CNY";   //货币类型
        private string mInputMan;       //操作人
        private string mByPeople;	    //付款人
        private bool mIsCancel;     //是否取消

        private global::Selnotec.ERP.DAL.Order.OrderPayment mOrderPaymentData = new global::Selnotec.ERP.DAL.Order.OrderPayment();

        public OrderPayment()
        {
        }

        #region 属性
        public int AutoID
        {
            get { return mAutoID; }
            set { mAutoID = value; }
        }

        public long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }

        public string PaymentTypeID
        {
            get { return mPaymentTypeID; }
            set { mPaymentTypeID = value; }
        }

        public string PaymentType
        {
            get { return mPaymentType; }
            set { mPaymentType = value; }
        }

        public string PaymentBank
        {
            get { return mPaymentBank; }
            set { mPaymentBank = value; }
        }

        public string PaymentComment
        {
            get { return mPaymentComment; }
            set { mPaymentComment = value; }
        }

        public decimal PaymentSum
        {
            get { return mPaymentSum; }
            set { mPaymentSum = value; }
        }

        public DateTime PaymentTime
        {
            get { return mPaymentTime; }
            set { mPaymentTime = value; }
        }

        public string CardNum
        {
            get { return mCardNum; }
            set { mCardNum = value; }
        }

        public string MoneyType
        {
            get { return mMoneyType; }
            set { mMoneyType = value; }
        }

        public string InputMan
        {
            get { return mInputMan; }
            set { mInputMan = value; }
        }

        public string ByPeople
        {
            get { return mByPeople; }
            set { mByPeople = value; }
        }

        public bool IsCancel
        {
            get { return mIsCancel; }
            set { mIsCancel = value; }
        }
        #endregion

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        internal bool Add(out decimal diff)
        {
            // The data layer receives these ten values and fills the out diff; PaymentType, AutoID
            // and IsCancel are not part of the call.
            return mOrderPaymentData.Add(mFormCode, mPaymentTypeID, mPaymentBank, mPaymentComment, mPaymentSum,
                mPaymentTime, mCardNum, mMoneyType, mInputMan, mByPeople, out diff);
        }

        /// <summary>
        /// 获取指定订单的支付信息
        /// </summary>
        /// <param name="codeString"></param>
        /// <returns></returns>
        public DataTable GetPaymentByFormCodeString(string codeString)
        {
            // Tables[0] is taken directly, so a result with no tables throws.
            return mOrderPaymentData.GetPaymentByFormCodeString(codeString).Tables[0];
        }
          
        /// <summary>
        /// 订单金额统计（已支付金额）
        /// </summary>
        /// <returns></returns>
        internal decimal StatPaid()
        {
            return mOrderPaymentData.StatPaid(mFormCode);
        }

        /// <summary>
        /// Each of these five checks passes mFormCode to the data method of the same name and
        /// returns its decimal unchanged.
        /// </summary>
        internal decimal IsUsedCard()
        {
            return mOrderPaymentData.IsUsedCard(mFormCode);
        }
        internal decimal IsUsedCardA()
        {
            return mOrderPaymentData.IsUsedCardA(mFormCode);
        }
        internal decimal IsUsedCardB()
        {
            return mOrderPaymentData.IsUsedCardB(mFormCode);
        }
        internal decimal IsUsedCardB2()
        {
            return mOrderPaymentData.IsUsedCardB2(mFormCode);
        }
        internal decimal IsUsedCardC()
        {
            return mOrderPaymentData.IsUsedCardC(mFormCode);
        }
        /// <summary>
        /// 指定订单号的支付信息，过滤已取消
        /// </summary>
        /// <returns></returns>
        internal DataTable ListValidByFormCode()
        {
            return mOrderPaymentData.ListValidByFormCode(mFormCode).Tables[0];
        }

        /// <summary>
        /// 指定订单的所有付款信息
        /// </summary>
        /// <returns></returns>
        public OrderPaymentCollection ListByFormCode()
        {
            using System.Data.SqlClient.SqlDataReader reader = mOrderPaymentData.ListByFormCode(mFormCode);
            OrderPaymentCollection lists = new OrderPaymentCollection();
            // Each row becomes a fresh object whose private fields are set directly, which is
            // allowed inside the same class; InputMan and ByPeople are not read, so they stay
            // null.
            while (reader.Read())
            {
                OrderPayment m = new OrderPayment();

                m.mAutoID = Convert.ToInt32(reader["AutoID"]);
                m.mFormCode = Convert.ToInt64(reader["FormCode"]);
                m.mPaymentTypeID = reader["PaymentTypeID"].ToString();
                m.mPaymentType = reader["PaymentType"].ToString();
                m.mPaymentBank = reader["PaymentBank"].ToString();
                m.mPaymentComment = reader["PaymentComment"].ToString();
                // Rounds to two places with Math.Round's default banker's rounding: 12.345 becomes
                // 12.34 and 12.355 becomes 12.36.
                m.mPaymentSum = Math.Round(Convert.ToDecimal(reader["PaymentSum"]), 2);
                m.mPaymentTime = Convert.ToDateTime(reader["PaymentTime"]);
                m.mCardNum = reader["CardNum"].ToString();
                m.mMoneyType = reader["MoneyType"].ToString();
                // A DBNull in any column passed to Convert throws InvalidCastException before that
                // row is added to the list.
                m.mIsCancel = Convert.ToBoolean(reader["IsCancel"]);
                lists.Add(m);
            }
            reader.Close();
            reader.Dispose();
            return lists;
        }

        /// <summary>
        /// 使用客户账户支付
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="byPeople"></param>
        /// <param name="accountBalance"></param>
        /// <param name="orderPaidSum"></param>
        /// <returns></returns>
        public int PayByUserAccount(long orderID, string byPeople, out decimal accountBalance, out decimal orderPaidSum)
        {
            // Instance fields are not used here; the order id comes from the parameter and the
            // data layer fills both outs.
            return this.mOrderPaymentData.PayByUserAccount(orderID, byPeople, out  accountBalance, out  orderPaidSum);
        }

        /// <summary>
        /// 获取订单卡支付总额（有效，排除了取消）
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        internal DataTable GetCardValidPay(long formCode)
        {
            return this.mOrderPaymentData.GetCardValidPay(formCode).Tables[0];
        }
        /// <summary>
        /// 获取订单卡支付总额（包括取消）
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        internal DataTable GetCardAllPay(long formCode)
        {
            return this.mOrderPaymentData.GetCardAllPay(formCode).Tables[0];
        }

        /// <summary>
        /// 获取订单的可退款金额
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        internal decimal GetCanReturnPaid(long formCode)
        {
            // Also parameter-based, with the amount computed entirely by the data layer.
            return this.mOrderPaymentData.GetCanReturnPaid(formCode);
        }
        
    }
}
