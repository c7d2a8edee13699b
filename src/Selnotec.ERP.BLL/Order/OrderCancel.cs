/*
 * Gathers one order cancellation in settable properties, with defaults for operator and time. Add
 * writes it as a new record through the order data layer's OrderCancelData; nothing is read back.
 */
using System;
using Selnotec.ERP.Common.Data;
using DataProvider = Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.BLL.Order
{
    /// <summary>
    /// 管理订单解消的属性和操作
    /// </summary>
    public class OrderCancel
    {


        /// <summary>
        /// Each instance creates its own data object.
        /// </summary>
        DataProvider.OrderCancelData orderCancelData = new DataProvider.OrderCancelData();

        #region 构造函数
        public OrderCancel()
        {
        }
        #endregion

        #region 对象属性和集合对象

        /// <summary>
        /// Not sent by Add, so it only matters to callers that set it themselves.
        /// </summary>
        private int mCancelID;
        /// <summary>
        /// 订单解消编号
        /// </summary>
        public int CancelID
        {
            get { return mCancelID; }
            set { mCancelID = value; }
        }
        
        private long mFormCode;
        /// <summary>
        /// 原始订单编号
        /// </summary>
        public long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }

        /// <summary>
        /// Defaults to "系统", so a record saved without setting Operater is attributed to that name.
        /// </summary>
        private string mOperater = "系统";
        /// <summary>
        /// 操作人
        /// </summary>
        public string Operater
        {
            get { return mOperater; }
            set { mOperater = value; }
        }

        private string mIP;
        /// <summary>
        /// IP
        /// </summary>
        public string IP
        {
            get { return mIP; }
            set { mIP = value; }
        }

        private string mReasonID;
        /// <summary>
        /// 解消原因编号
        /// </summary>
        public string ReasonID
        {
            get { return mReasonID; }
            set { mReasonID = value; }
        }

        private string mReason;
        /// <summary>
        /// 解消原因
        /// </summary>
        public string Reason
        {
            get { return mReason; }
            set { mReason = value; }
        }

        /// <summary>
        /// Set when the object is constructed, not when Add runs: an object built at 10:00 and
        /// saved at 10:05 records 10:00 unless reassigned.
        /// </summary>
        private DateTime mCreateTime=DateTime.Now;
        /// <summary>
        /// 解消时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return mCreateTime; }
            set { mCreateTime = value; }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 增加一个订单解消信息
        /// </summary>
        public void Add()
        {
            // Sends the fields as they are, so any string never set goes as null.
            orderCancelData.Add(mFormCode, mOperater, mIP, mReasonID, mReason, mCreateTime);
        }
        #endregion

    }
}
