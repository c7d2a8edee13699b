/*
 * Wraps one account money-flow record as a set of settable fields and passes them to a data-access
 * object for saving or listing. A caller fills the properties first, then calls Add, ListByUserID
 * or ListPointsByUserID, and each of these reads the field values current at the moment of the
 * call. Each instance owns its own data-access object, and nothing here checks or converts values
 * before passing them on.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Customer;

namespace Selnotec.ERP.BLL.Customer
{
    /// <summary>
    /// 用户账户资金流水
    /// </summary>
    public class BankIO
    {
        private int mAutoID;            //自动编号
        private int mUserID;            //用户编号
        private long mFormCode;         //订单编号
        private decimal mMoneySum;      //金额
        private bool mDirection;        //方向
        private DateTime mOperTime;     //操作时间
        private string mPaymentTypeID;  //付款方式ID
        private decimal mGiftSum;       //赠送金额
        private string mInputMan;       //操作人
        private string mByPeople;       //付款人
        private string mRemark;         //备注
        private string mIP;             //IP
        private int mPoints;            //积分

        /// <summary>
        /// Every method below forwards to this per-object data-access instance rather than touching
        /// the database itself.
        /// </summary>
        private global::Selnotec.ERP.DAL.Customer.BankIO mBankIOData = new global::Selnotec.ERP.DAL.Customer.BankIO();

        public BankIO()
        {
        }

        #region 属性
        public int AutoID
        {
            get { return mAutoID; }
            set { mAutoID = value; }
        }

        public int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }

        public long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }

        public decimal MoneySum
        {
            get { return mMoneySum; }
            set { mMoneySum = value; }
        }

        public bool Direction
        {
            get { return mDirection; }
            set { mDirection = value; }
        }

        public DateTime OperTime
        {
            get { return mOperTime; }
            set { mOperTime = value; }
        }

        public string PaymentTypeID
        {
            get { return mPaymentTypeID; }
            set { mPaymentTypeID = value; }
        }

        public decimal GiftSum
        {
            get { return mGiftSum; }
            set { mGiftSum = value; }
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

        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }

        public string IP
        {
            get { return mIP; }
            set { mIP = value; }
        }

        public int Points
        {
            get { return mPoints; }
            set { mPoints = value; }
        }
        #endregion

        /// <summary>
        /// 添加资金流水
        /// </summary>
        public void Add()
        {
            // Sends ten of the fields in this order; AutoID, OperTime and Points are not part of
            // this call, so values set on them do not reach it.
            mBankIOData.Add(mUserID, mFormCode, mMoneySum, mDirection, mPaymentTypeID, mGiftSum, mInputMan, mByPeople, mRemark, mIP);
        }

        /// <summary>
        /// 指定用户的资金流水
        /// </summary>
        /// <returns></returns>
        public DataSet ListByUserID()
        {
            // Only UserID is read, so it must be set before the call; left at its default of 0,
            // the query runs for user 0.
            return mBankIOData.ListByUserID(mUserID);
        }

        /// <summary>
        /// 指定用户的积分流水
        /// </summary>
        /// <returns></returns>
        public DataSet ListPointsByUserID()
        {
            // Like ListByUserID it depends on UserID alone, but it calls the data layer's points
            // query, so the two lists come from separate queries.
            return mBankIOData.ListPointsByUserID(mUserID);
        }
    }
}
