/*
 * Stores call recordings and links them to orders. Add registers a recording's CsNo, direction,
 * phone number and path and keeps the ID it gets back. Edit then attaches that ID to FormCode, and
 * the List overloads read recordings back by order or by user. Edit does nothing unless Add, or
 * the caller, has first put a positive value in RecordID.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Selnotec.ERP.BLL.Order
{
    public class Records
    {
        private DAL.Order.Records mRecordsData = new Selnotec.ERP.DAL.Order.Records();

        private int mRecordID;
        /// <summary>
        /// 录音ID
        /// </summary>
        public int RecordID
        {
            get { return mRecordID; }
            set { mRecordID = value; }
        }

        private int mUserID;
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }

        private string mCsNo;
        /// <summary>
        /// 坐席编号
        /// </summary>
        public string CsNo
        {
            get { return mCsNo; }
            set { mCsNo = value; }
        }

        private string mDirection;
        /// <summary>
        /// 进/出
        /// </summary>
        public string Direction
        {
            get { return mDirection; }
            set { mDirection = value; }
        }

        private string mPhoneNumber;
        /// <summary>
        /// 电话号码
        /// </summary>
        public string PhoneNumber
        {
            get { return mPhoneNumber; }
            set { mPhoneNumber = value; }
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

        private string mRecordPath;
        /// <summary>
        /// 录音路径
        /// </summary>
        public string RecordPath
        {
            get { return mRecordPath; }
            set { mRecordPath = value; }
        }

        /// <summary>
        /// Fixed at construction and read-only; neither Add nor Edit passes it on.
        /// </summary>
        private DateTime mRecordTime = DateTime.Now;
        /// <summary>
        /// 录音时间
        /// </summary>
        public DateTime RecordTime
        {
            get { return mRecordTime; }
        }

        /// <summary>
        /// 添加一条录音信息
        /// </summary>
        public void Add()
        {
            // With no path nothing is stored and RecordID becomes 0, which makes a later Edit
            // return early.
            if (string.IsNullOrEmpty(mRecordPath))
            {
                mRecordID = 0;
                return;
            }
            // UserID and FormCode are not sent here; Edit depends on the ID the data layer
            // returns.
            mRecordID = mRecordsData.Add(mCsNo, mDirection, mPhoneNumber, mRecordPath);
        }

        /// <summary>
        /// 修改录音信息
        /// </summary>
        public void Edit()
        {
            // Zero or negative IDs, including the 0 left by an Add without a path, skip the
            // update.
            if (mRecordID <= 0) { return; }
            mRecordsData.Edit(mRecordID, mFormCode);
        }

        /// <summary>
        /// 获得订单的录音记录
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <returns></returns>
        public DataSet List(long formCode)
        {
            // The overloads differ only by long versus int: List(5) with an int argument binds to
            // the user overload, so pass 5L to query by order.
            return mRecordsData.List(formCode);
        }

        /// <summary>
        /// 获得用户的录音记录
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public DataSet List(int userID)
        {
            return mRecordsData.List(userID);
        }
    }
}
