/*
 * Business object for phone call log records. The caller sets the private fields through
 * properties, then calls Add, Edit, EditResult or Cancel, and each one forwards a chosen subset of
 * those fields to a per-instance DAL PhoneLog. View works the other way: given LogID, it reads one
 * row back into every field, or resets LogID to 0 when no row exists. The paging query reads
 * PageSize and PageNo from the shared mPage and writes the total record and page counts back into
 * it. Status codes are turned into display names through EnumLogStatus.
 */
using System;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// 业务层的来电记录
    /// </summary>
    public class PhoneLog
    {
        /// <summary>
        /// Each instance owns its own DAL object, and every persistence and query method on this
        /// class goes through it.
        /// </summary>
        Selnotec.ERP.DAL.Order.AfterSales.PhoneLog mPhoneLogData = new Selnotec.ERP.DAL.Order.AfterSales.PhoneLog();
        /// <summary>
        /// PageSize and PageNo must be set here before calling PagingByCondition, which then
        /// overwrites Records and Pages with the totals for the query.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        private long mLogID;
        private int mTypeID;
        private string mTypeName;
        private long mFormCode;
        private int mUserID;
        private string mUserName;
        private string mTrueName;
        private string mPhone;
        private string mMobile;
        private string mAddress;
        private string mPostalcode;
        private string mLogText;
        private string mInputMan;
        private string mByDept;
        private string mByPeople;
        private DateTime mInputTime;
        private DateTime mUpdateTime;
        private string mResult;
        private int mStatus;
        private string mUpdateLog;
        private string mMediaCode;

        /// <summary>
        /// Holds a SalesTypeEnum value as a plain int (1 or 2); View stores 0 when the column is
        /// null, and 0 matches neither enum member.
        /// </summary>
        private int mSalesType;

        /// <summary>
        /// Numeric values are what get stored and sent to the DAL, so the 1 and 2 must stay fixed.
        /// </summary>
        public enum SalesTypeEnum
        {
            /// <summary>
            /// 售前
            /// </summary>
            beforeSales=1,
            /// <summary>
            /// 售后
            /// </summary>
            afterSales=2
        }

        #region 属性

        public PagingInfo PageInfo
        {
            get
            {
                return mPage;
            }
            set
            {
                mPage = value;
            }
        }
        public long LogID
        {
            get { return mLogID; }
            set { mLogID = value; }
        }
        public int TypeID
        {
            get { return mTypeID; }
            set { mTypeID = value; }
        }
        public string TypeName
        {
            get { return mTypeName; }
            set { mTypeName = value; }
        }
        public long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }
        public int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }
        public string TrueName
        {
            get { return mTrueName; }
            set { mTrueName = value; }
        }
        public string Phone
        {
            get { return mPhone; }
            set { mPhone = value; }
        }
        public string Mobile
        {
            get { return mMobile; }
            set { mMobile = value; }
        }
        public string Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }
        public string Postalcode
        {
            get { return mPostalcode; }
            set { mPostalcode = value; }
        }
        public string LogText
        {
            get { return mLogText; }
            set { mLogText = value; }
        }
        public string InputMan
        {
            get { return mInputMan; }
            set { mInputMan = value; }
        }
        public string ByDept
        {
            get { return mByDept; }
            set { mByDept = value; }
        }
        public string ByPeople
        {
            get { return mByPeople; }
            set { mByPeople = value; }
        }
        public DateTime InputTime
        {
            get { return mInputTime; }
            set { mInputTime = value; }
        }
        public DateTime UpdateTime
        {
            get { return mUpdateTime; }
            set { mUpdateTime = value; }
        }
        public string Result
        {
            get { return mResult; }
            set { mResult = value; }
        }
        public int Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }
        /// <summary>
        /// Recomputed on every read from mStatus through GetStatusName(int), so it follows any
        /// change to Status without being stored.
        /// </summary>
        public string StatusName
        {
            get { return GetStatusName(mStatus); }
        }

        public string UpdateLog
        {
            get
            {
                return mUpdateLog;
            }
            set
            {
                mUpdateLog = value;
            }
        }

        public string MediaCode
        {
            get
            {
                return mMediaCode;
            }
            set
            {
                mMediaCode = value;
            }
        }

        public int SalesType
        {
            get
            {
                return mSalesType;
            }
            set
            {
                mSalesType = value;
            }
        }

        #endregion

        #region 一般方法

        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            // LogID, InputMan, Status and both timestamps are not passed, so any values set on
            // those properties are ignored when adding.
            mPhoneLogData.Add(
                mTypeID
                , mFormCode
                , mUserID
                , mUserName
                , mTrueName
                , mPhone
                , mMobile
                , mAddress
                , mPostalcode
                , mLogText
                , mByDept
                , mByPeople
                , mResult
                , mMediaCode
                , mSalesType
                );
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Edit()
        {
            // The row is chosen by mLogID; FormCode, UserID, UserName and TrueName are not passed,
            // so Edit cannot change them.
            mPhoneLogData.Edit(
                mLogID
                , mPhone
                , mMobile
                , mAddress
                , mPostalcode
                , mLogText
                , mByDept
                , mByPeople
                , mResult
                , mTypeID
                , mMediaCode
                , mSalesType
                );
        }

        /// <summary>
        /// 结果回复
        /// </summary>
        public void EditResult()
        {
            // Sends only the handling department, person and result text for the row identified by
            // mLogID.
            mPhoneLogData.EditResult(
                mLogID
                , mByDept
                , mByPeople
                , mResult
                );
        }

        /// <summary>
        /// 取消
        /// </summary>
        public void Cancel()
        {
            // Only the log ID plus the department and person doing the cancel are sent; the status
            // change itself happens in the DAL.
            mPhoneLogData.Cancel(
                mLogID
                , mByDept
                , mByPeople
                );
        }

        /// <summary>
        /// 根据ID读取详细信息
        /// </summary>
        public void View()
        {
            using SqlDataReader dr = mPhoneLogData.View(mLogID);
            // When a row is found, every field is overwritten from it; when none is found, only
            // mLogID is reset to 0 and the other fields keep their previous values, so callers
            // should test LogID after View.
            if (dr.Read())
            {
                // These conversions expect non-null columns; SalesType is the only column checked
                // for DBNull below.
                TypeID = Convert.ToInt32(dr["TypeID"]);
                TypeName = dr["TypeName"].ToString();
                // FormCode is parsed from the column's string form, so the stored value must be
                // numeric text that fits in a long.
                FormCode = long.Parse(dr["FormCode"].ToString());
                UserID = Convert.ToInt32(dr["UserID"]);
                UserName = dr["UserName"].ToString();
                TrueName = dr["TrueName"].ToString();
                Phone = dr["Phone"].ToString();
                Mobile = dr["Mobile"].ToString();
                Address = dr["Address"].ToString();
                Postalcode = dr["Postalcode"].ToString();
                LogText = dr["LogText"].ToString();
                InputMan = dr["InputMan"].ToString();
                ByDept = dr["ByDept"].ToString();
                ByPeople = dr["ByPeople"].ToString();
                InputTime = Convert.ToDateTime(dr["InputTime"]);
                UpdateTime = Convert.ToDateTime(dr["UpdateTime"]);
                Result = dr["Result"].ToString();
                Status = Convert.ToInt32(dr["Status"]);
                UpdateLog = dr["UpdateLog"].ToString();
                MediaCode = dr["MediaCode"].ToString();
                // Assigns the field directly and maps a null SalesType to 0.
                mSalesType= dr["SalesType"] != DBNull.Value ? Convert.ToInt32(dr["SalesType"]) : 0;
            }
            else
            {
                // LogID 0 is the not-found signal for callers of View.
                mLogID = 0;
            }
            dr.Close();
            dr.Dispose();            
        }

        /// <summary>
        /// 按条件分页查询所有来电记录
        /// </summary>
        public System.Data.DataSet PagingByCondition(string condition)
        {
            int records;
            int pages;
            // Records and pages come back as out parameters and are copied into mPage, so the
            // caller reads totals from PageInfo after the call.
            System.Data.DataSet ds = mPhoneLogData.PagingByCondition(condition, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        /// <summary>
        /// 按条件列出所有来电记录
        /// </summary>
        public System.Data.DataTable ListByCondition(string condition)
        {
            // Only the first table of the returned DataSet is exposed.
            return mPhoneLogData.ListByCondition(condition).Tables[0];
        }

        #endregion

        #region 静态方法

        /// <summary>
        /// 得到当前状态的名字
        /// </summary>
        public static string GetStatusName(EnumLogStatus status)
        {
            // Values with no matching case, including numbers outside -1..1, fall through to the
            // default "未知".
            switch (status)
            {
                case EnumLogStatus.cancel:
                    return "删除";
                case EnumLogStatus.orginal:
                    return "未处理";
                case EnumLogStatus.dealed:
                    return "已处理";
                default:
                    return "未知";
            }
        }
        public static string GetStatusName(int statusID)
        {
            // Enum.Parse on a numeric string accepts any int even if no member is defined:
            // statusID 1 gives "1", which is dealed and returns "已处理"; statusID 5 gives
            // (EnumLogStatus)5, which reaches the default branch and returns "未知".
            EnumLogStatus status = (EnumLogStatus)Enum.Parse(typeof(EnumLogStatus), statusID.ToString());
            return GetStatusName(status);
        }

        #endregion

        #region 枚举

        /// <summary>
        /// 状态标志
        /// </summary>
        public enum EnumLogStatus
        {
            /// <summary>
            /// 已处理
            /// </summary>
            dealed = 1,
            /// <summary>
            /// 未处理
            /// </summary>
            orginal = 0,
            /// <summary>
            /// 取消
            /// </summary>
            cancel = -1
        }

        #endregion
    }
}
