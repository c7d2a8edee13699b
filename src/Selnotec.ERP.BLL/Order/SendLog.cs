/*
 * Holds one delivery log entry in settable properties and stores it through the DAL with Add, or
 * reads logs for a SendCode. Before calling Add, callers set FormCode, SendCode, Operater, IP,
 * LogTxt and optionally TypeEnum. LogID and LogTime are held on the object but Add does not pass
 * them.
 */
using System;
using System.Data;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Order
{
	/// <summary>
	/// 订单配送日志
	/// </summary>
	public class SendLog
	{
		private object mLogID;
		private long mFormCode;
		private string mSendCode;
		private string mOperater;
		private string mIP;
		private string mLogTxt;
		private DateTime mLogTime;
		DAL.Order.SendLog mSendLogData = new DAL.Order.SendLog();
		//分页类
		protected PagingInfo mPage = new PagingInfo();
		/// <summary>
		/// 分页
		/// </summary>
		public PagingInfo PageInfo
		{
			get{ return mPage; }
			set{ mPage = value; }
		}
		/// <summary>
		/// 配送记录编号
		/// </summary>
		public object LogID
		{
			set{ mLogID = value; }
			get{ return mLogID; }
		}
		/// <summary>
		/// 订单编号
		/// </summary>
		public long FormCode
		{
			set{ mFormCode = value; }
			get{ return mFormCode; }
		}
		/// <summary>
		/// 配送点/配送员工号
		/// </summary>
		public string SendCode
		{
			set{ mSendCode = value; }
			get{ return mSendCode; }
		}
		/// <summary>
		/// 操作员
		/// </summary>
		public string Operater
		{
			set{ mOperater = value; }
			get{ return mOperater; }
		}
		/// <summary>
		/// 操作IP地址
		/// </summary>
		public string IP
		{
			set{ mIP = value; }
			get{ return mIP; }
		}
		/// <summary>
		/// 配送日志事务信息
		/// </summary>
		public string LogTxt
		{
			set{ mLogTxt = value; }
			get{ return mLogTxt; }
		}
		/// <summary>
		/// 日志时间
		/// </summary>
		public DateTime LogTime
		{
			set{ mLogTime = value; }
			get{ return mLogTime; }
		}

        /// <summary>
        /// Stays 0 (common) unless TypeEnum is assigned. A set value persists for later Add calls
        /// on the same instance.
        /// </summary>
        int typeID = 0;
        public enum LogType
        {
            common = 0,
            distributeResult = 1,
        }
        public LogType TypeEnum
        {
            set
            {
                // For an int-backed enum, GetHashCode yields the underlying value, so
                // distributeResult stores 1 and common stores 0. The property is write-only.
                typeID = value.GetHashCode();
            }
        }

		/// <summary>
		/// 添加新的日志
		/// </summary>
		public void Add()
		{
			mSendLogData.Add(mFormCode,mSendCode,mOperater,mIP,mLogTxt,typeID);
		}
        /// <summary>
        /// 通过配送员工号查找配送详细日志信息
        /// </summary>
        /// <returns>返回包含配送详细日志的结果集</returns>
        public DataTable GetBySendCode()
        {
            //由于表中没有配送员代码字段，只好用冥思所想之方法:SendCode代表配送点代码或配送员工号
            if (String.IsNullOrEmpty(mSendCode))
            {
                // A null or empty SendCode is rejected with a plain Exception before any DAL call.
                throw new Exception("SendCode can't be null");
            }
            else
            {
                // Only the first table of the DAL's DataSet is returned.
                return mSendLogData.GetBySendCode(mSendCode).Tables[0];
            }
        }

	}

}
