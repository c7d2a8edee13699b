/*
 * Holds one order log entry as settable properties and passes it to the order-log data layer. Add
 * writes the form code, operator, IP and text. ListByFormCode reads entries back for the current
 * FormCode. The OrderInfo overload of Add ignores these properties and hands the whole order over
 * instead. Each instance creates and owns its own data-layer object.
 */
using System;
using System.Data;

namespace Selnotec.ERP.BLL.Order
{
    public class OrderLog
    {
        private DAL.Order.OrderLog mOrderLogData = new Selnotec.ERP.DAL.Order.OrderLog();

        private int mLogID;
        /// <summary>
        /// 日志ID
        /// </summary>
        public int LogID
        {
            get { return mLogID; }
            set { mLogID = value; }
        }

        private long mFormCode;
        /// <summary>
        /// 订单号
        /// </summary>
        public long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }

        /// <summary>
        /// Falls back to a fixed default operator name when the caller never sets Operater.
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
        /// 操作IP
        /// </summary>
        public string IP
        {
            get { return mIP; }
            set { mIP = value; }
        }

        private string mLogTxt;
        /// <summary>
        /// 操作描述
        /// </summary>
        public string LogTxt
        {
            get { return mLogTxt; }
            set { mLogTxt = value; }
        }

        /// <summary>
        /// Set when the object is constructed; Add sends neither this nor LogID to the data layer.
        /// </summary>
        private DateTime mLogTime = DateTime.Now;
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime LogTime
        {
            get { return mLogTime; }
            set { mLogTime = value; }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create entries.
        /// </summary>
        internal OrderLog() { }

        /// <summary>
        /// 添加一条订单日志记录
        /// </summary>
        internal void Add()
        {
            mOrderLogData.Add(mFormCode, mOperater, mIP, mLogTxt);
        }
        /// <summary>
        /// 向数据库中插入单条订单日志信息
        /// </summary>
        /// <param name="order"></param>
        internal void Add(Selnotec.ERP.Model.Order.OrderInfo order) {
            mOrderLogData.Add(order);
        }

        /// <summary>
        /// 获取一个订单的日志记录
        /// </summary>
        /// <returns></returns>
        internal DataSet ListByFormCode()
        {
            // FormCode must be set before calling; with its default of 0 the query runs for form
            // code 0.
            return mOrderLogData.ListByFormCode(mFormCode);
        }

       
    }
}
