/*
 * Holds one after-sales notice (a return, exchange or reissue against an order form) and acts as
 * the business-layer front for its data-access classes. A caller fills the properties and calls
 * Add, which saves the header and then the detail rows in mAllDetailTable. Alternatively it sets
 * NoticeCode and calls View or GetDetail to load a stored notice. Most other methods pass the
 * current field values (code, status, form code, deliver man) to the data layer and return the
 * DataTable or ArrayList it yields. Paging queries read page size and number from PageInfo and
 * write the record and page counts back into it, so the same PagingInfo carries both the request
 * and the result.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.ERP.Common.Data;
namespace Selnotec.ERP.BLL.Order.AfterSales
{
    public class Notice
    {
        /// <summary>
        /// Each Notice builds its own data-access objects, so instances share no connection or
        /// reader state through these fields.
        /// </summary>
        Selnotec.ERP.DAL.Order.AfterSales.Notice mNoticeData = new Selnotec.ERP.DAL.Order.AfterSales.Notice();
        /// <summary>
        /// Detail helper used by Add to store rows and by GetDetail to load them; GetDetail sets
        /// its NoticeCode before each query.
        /// </summary>
        NoticeDetail mNoticeDetail = new NoticeDetail();

        /// <summary>
        /// Paging state shared by every paging method: PageSize and PageNo are read before the
        /// call, and PagingByCondition writes Records and Pages back into this object afterwards.
        /// </summary>
        protected Selnotec.ERP.Common.Data.PagingInfo mPage = new Selnotec.ERP.Common.Data.PagingInfo();

        /// <summary>
        /// 分页对象
        /// </summary>
        public Selnotec.ERP.Common.Data.PagingInfo PageInfo
        {
            get { return mPage; }
            // Replacing the PagingInfo here means later paging calls read and update the new
            // object, not the one a caller held before.
            set { mPage = value; }
        }

        #region
        /// <summary>
        /// 通知单号前缀
        /// </summary>
        private const string NoticeNoPre="TZ";
        /// <summary>
        /// 通知单号长度
        /// </summary>
        private const int NoticeNoLength=4;
        #endregion

        #region 通知类别 
        /// <summary>
        /// 通知类别
        /// </summary>
        public enum EnumNoticeType {
            /// <summary>
            /// 退货
            /// </summary>
            returns=1,
            /// <summary>
            /// 换货
            /// </summary>
            change=2,
            /// <summary>
            /// 补发
            /// </summary>
            additional=3}
        #endregion

        #region	订单退换货通知单状态
        /// <summary>
        /// 订单退换货通知单状态
        /// </summary>
        public enum EnumNoticeStatus {
            /// <summary>
            /// -1无效
            /// </summary>
            Nullity=-1,
            /// <summary>
            /// 退货录入
            /// </summary>
            ReturnInput=11,
            /// <summary>
            /// 退货打印
            /// </summary>
            ReturnPrint=12,
            /// <summary>
            /// 退货入库
            /// </summary>
            ReturnIn=13,
            /// <summary>
            /// 退换货完成
            /// </summary>
            ReturnBackMoney=14,
            /// <summary>
            /// 换货录入
            /// </summary>
            ChangeInput=21,
            /// <summary>
            /// 换货打印
            /// </summary>
            ChangePrint=22,
            /// <summary>
            /// 换货入库
            /// </summary>
            ChangeIn=23,
            /// <summary>
            /// 换货等待出库
            /// </summary>
            ChangeWaitSend=24,
            /// <summary>
            /// 换货出库
            /// </summary>
            ChangeOut=25,
            /// <summary>
            /// 补发录入
            /// </summary>
            AdditionInput=31,
            /// <summary>
            /// 补发审核
            /// </summary>
            AdditionCheck=32,			
			/// <summary>
            /// 补发等待物流出库
            /// </summary>
			AdditionWaitSend=33,
            /// <summary>
            /// 补发出库
            /// </summary>
            AdditionOut = 34
        }
        #endregion

        /// <summary>
        /// 换出商品
        /// </summary>
        public const int CHANGE_OUT = 2;

        #region Const
        /// <summary>
        /// 派件状态
        /// </summary>
      
        public enum DeliverStatus
        {
            /// <summary>
            /// Delivery states as plain ints; 0 is also the default of mDistributeStatus below.
            /// </summary>
            undistributed = 0,//undistributed 未派件
            distributed = 1,//distributed 已派件
            keep = 2,//keep 留仓件
            success = 3,//success 成功签收
        }
                
        /// <summary>
        /// 方向
        /// </summary>
        public enum DetailDirtection
        {
            /// <summary>
            /// Direction of an item: 0 for goods collected back from the customer, 1 for goods sent
            /// out.
            /// </summary>
            GetBack = 0,
            Send = 1
        }
        #endregion

        #region Properties
        /// <summary>
        /// Backing fields for the properties below; Add sends most of them to the data layer as
        /// they stand and View refills them from one stored row.
        /// </summary>
        private string mNoticeCode;
        /// <summary>
        /// Passed to Add as a byte; its values 1 to 3 fit that range.
        /// </summary>
        private EnumNoticeType mNoticeTypeEnum;
        private long mFormCode;
        private int mUserID;
        private string mUserName;
        private string mTrueName;
        private string mHouseCode;
        private decimal mAdditionalPrice;
        /// <summary>
        /// Default currency and country used by Add unless the caller or View overwrites them.
        /// </summary>
        private string mMoneyType = "CNY";
        private string mCountryID = "086";
        private string mProvince;
        private string mCity;
        private string mArea;
        private string mAddressee;
        private string mPhone;
        private string mMobilePhone;
        private string mAddress;
        private string mPostalcode;
        private string mTransferID;
        private string mTransferWay;
        private string mPaymentTypeID;
        private string mPaymentType;
        /// <summary>
        /// Stored and reloaded through Convert.ToBoolean, so the column must hold a value
        /// convertible to bool.
        /// </summary>
        private bool mCallBefore;
        private string mReceiveTime;
        private string mRemark;
        private decimal mPaid;
        private decimal mTotalSum;
        private string mMaker;
        /// <summary>
        /// These dates stay DateTime.MinValue when View or ViewRowToObj finds a DBNull in the
        /// matching column.
        /// </summary>
        private DateTime mCreateTime;
        private DateTime mInTime;
        private DateTime mOutTime;
        /// <summary>
        /// Sent as its numeric value by Add, UpdateStatus and Print, and parsed back from the
        /// Status column by View.
        /// </summary>
        private EnumNoticeStatus mNoticeStatusEnum;
        private string mStatusName;
        private string mReasonID;
        private string mReason;
        /// <summary>
        /// Set by ViewRowToObj (0 when the column is DBNull) and passed to the data layer by Print.
        /// </summary>
        private int mExpressCompanyID;
        private string mExpressCompanyName;

        /// <summary>
        /// 通知单编号
        /// </summary>
        public string NoticeCode
        {
            get { return mNoticeCode; }
            set { mNoticeCode = value; }
        }
        /// <summary>
        /// 通知单类型
        /// </summary>
        public EnumNoticeType NoticeTypeEnum
        {
            get { return mNoticeTypeEnum; }
            set { mNoticeTypeEnum = value; }
        }
        /// <summary>
        /// 表单号
        /// </summary>
        public long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }
        /// <summary>
        /// 操作人ID
        /// </summary>
        public int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }
        /// <summary>
        /// 操作人姓名
        /// </summary>
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }

        /// <summary>
        /// 操作人姓名
        /// </summary>
        public string TrueName
        {
            get { return mTrueName; }
            set { mTrueName = value; }
        }

        /// <summary>
        /// 发货仓库编号（对应于订单表中的仓库编号）
        /// </summary>
        public string HouseCode
        {
            get { return mHouseCode; }
            set { mHouseCode = value; }
        }
        /// <summary>
        /// 运费币种
        /// </summary>
        public string MoneyType
        {
            get { return mMoneyType; }
            set { mMoneyType = value; }
        }
        /// <summary>
        /// 客户所添加的运费
        /// </summary>
        public decimal AdditionalPrice
        {
            get { return mAdditionalPrice; }
            set { mAdditionalPrice = value; }
        }
        /// <summary>
        /// 国家
        /// </summary>
        public string CountryID
        {
            get { return mCountryID; }
            set { mCountryID = value; }
        }

        /// <summary>
        /// 省地区编号
        /// </summary>
        public string Province
        {
            get { return mProvince; }
            set { mProvince = value; }
        }
        /// <summary>
        /// 市地区编号
        /// </summary>
        public string City
        {
            get { return mCity; }
            set { mCity = value; }
        }
        /// <summary>
        /// 县地区编号
        /// </summary>
        public string  Area
        {
            get { return mArea; }
            set { mArea = value; }
        }
        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string Addressee
        {
            get { return mAddressee; }
            set { mAddressee = value; }
        }
        /// <summary>
        /// 收货人电话
        /// </summary>
        public string Phone
        {
            get { return mPhone; }
            set { mPhone = value; }
        }
        /// <summary>
        /// 收货人移动电话
        /// </summary>
        public string MobilePhone
        {
            get { return mMobilePhone; }
            set { mMobilePhone = value; }
        }
        /// <summary>
        /// 地址　
        /// </summary>
        public string Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }
        /// <summary>
        /// 邮编
        /// </summary>
        public string Postalcode
        {
            get { return mPostalcode; }
            set { mPostalcode = value; }
        }
        /// <summary>
        /// 物流公司ID
        /// </summary>
        public string TransferID
        {
            get { return mTransferID; }
            set { mTransferID = value; }
        }
        /// <summary>
        /// 物流公司名称
        /// </summary>
        public string TransferWay
        {
            get { return mTransferWay; }
            set { mTransferWay = value; }
        }
        /// <summary>
        /// 付款方式ID
        /// </summary>
        public string PaymentTypeID
        {
            get { return mPaymentTypeID; }
            set { mPaymentTypeID = value; }
        }
        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string PaymentType
        {
            get { return mPaymentType; }
            set { mPaymentType = value; }
        }
        /// <summary>
        /// 送货前及时联系加价
        /// </summary>
        public bool CallBefore
        {
            get { return mCallBefore; }
            set { mCallBefore = value; }
        }
        /// <summary>
        /// 送货时段
        /// </summary>
        public string ReceiveTime
        {
            get { return mReceiveTime; }
            set { mReceiveTime = value; }
        }
        /// <summary>
        /// 客户备注
        /// </summary>
        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }
        /// <summary>
        /// 已付款金额
        /// </summary>
        public decimal Paid
        {
            get { return mPaid; }
            set { mPaid = value; }
        }
        /// <summary>
        /// 总价
        /// </summary>
        public decimal TotalSum
        {
            get { return mTotalSum; }
            set { mTotalSum = value; }
        }
        /// <summary>
        /// 制单人ID
        /// </summary>
        public string Maker
        {
            get { return mMaker; }
            set { mMaker = value; }
        }
        /// <summary>
        /// 制单日期
        /// </summary>
        public DateTime CreateTime
        {
            get { return mCreateTime; }
            set { mCreateTime = value; }
        }
        /// <summary>
        /// 入库时间
        /// </summary>
        public DateTime InTime
        {
            get { return mInTime; }
            set { mInTime = value; }
        }
        /// <summary>
        /// 出库时间
        /// </summary>
        public DateTime OutTime
        {
            get { return mOutTime; }
            set { mOutTime = value; }
        }
        /// <summary>
        /// 通知单状态,具体查看枚举变量EnumNoticeStatus的定义
        /// </summary>
        public EnumNoticeStatus NoticeStatusEnum
        {
            get { return mNoticeStatusEnum; }
            set { mNoticeStatusEnum = value; }
        }
        /// <summary>
        /// 通知单状态对应的描述文字
        /// </summary>
        public string StatusName
        {
            get { return mStatusName; }
            set { mStatusName=value; }
        }

        /// <summary>
        /// 退换原因ID
        /// </summary>
        public string ReasonID
        {
            get { return mReasonID; }
            set { mReasonID = value; }
        }
        /// <summary>
        /// 退换原因
        /// </summary>
        public string Reason
        {
            get { return mReason; }
            set { mReason = value; }
        }

        /// <summary>
        /// 物流公司ID
        /// </summary>
        public int ExpressCompanyID
        {
            get { return mExpressCompanyID; }
            set { mExpressCompanyID = value; }
        }

        /// <summary>
        /// 物流公司名称
        /// </summary>
        public string ExpressCompanyName
        {
            get { return mExpressCompanyName; }
            set { mExpressCompanyName = value; }
        }

        /// <summary>
        /// 用来保存退货通知单
        /// </summary>
        public System.Data.DataTable AllDetailTable
        {
            // A replacement table must still contain SellPrice, Amount and TotalPrice columns,
            // because GetDetail writes TotalPrice for every merged row and would throw without
            // that column.
            get { return mAllDetailTable; }
            set { mAllDetailTable = value; }
        }
        /// <summary>
        /// 退款方式
        /// </summary>
        public EnumRefundType RefundType
        {
            get { return mRefundType; }
            set { mRefundType = value; }
        }
        /// <summary>
        /// 取件方式
        /// </summary>
        public EnumGetType GetPickType
        {
            get { return mGetType; }
            set { mGetType = value; }
        }

        /// <summary>
        /// 最后一次修改时间
        /// </summary>
        public DateTime UpdateTime
        {
            get { return mUpdateTime; }
            set { mUpdateTime = value;}
        }
        /// <summary>
        /// 派件员
        /// </summary>
        public string DeliverMan
        {
            get { return mDeliverMan; }
            set { mDeliverMan = value;}
        }

        /// <summary>
        /// 派件状态
        /// </summary>
        public int DistributeStatus
        {
            // Kept as an int rather than DeliverStatus, so any integer can be stored; 0 to 3 are
            // the named states.
            get { return mDistributeStatus; }
            set { mDistributeStatus = value; }
        }
        /// <summary>
        /// 派件备注
        /// </summary>
        public string DistributeRemark 
        {
            get { return mDistributeRemark; }
            set { mDistributeRemark =value; }
        }
        /// <summary>
        /// 新生成表单编号
        /// </summary>
        public long NewFormCode
        {
            get { return mNewFormCode; }
            set { mNewFormCode = value; }
        }

        /// <summary>
        /// DetailTableFrame builds a new table on every get, so each Notice starts with its own
        /// empty detail table holding the frame's columns.
        /// </summary>
        private System.Data.DataTable mAllDetailTable=DetailTableFrame;
        /// <summary>
        /// 通知单明细frame
        /// </summary>
        #region 制单明细frame
        public static System.Data.DataTable DetailTableFrame
        {
            get
            {
                // Thirteen typed columns; TotalPrice is not filled from the database but computed
                // by GetDetail as SellPrice times Amount.
                DataTable dt = new DataTable(){ Columns ={
				 { "ProductCode",typeof(string)},
                { "ProductName",typeof(string)},
                { "Unit",typeof(string)},
                { "Amount",typeof(int)},
                { "SellPrice",typeof(decimal)},
                { "Size",typeof(string)},
                { "SuitCode",typeof(string)},
                { "SuitRowNo",typeof(int)},
                { "Direction",typeof(int)}, 
                { "Remark",typeof(string)},
                {"TotalPrice",typeof(decimal)},
                { "ReasonID",typeof(string)},
                { "Reason" ,typeof(string)}}};
				// A new, empty table is returned on each access, so callers can add rows without
				// touching other instances.
				return dt;
            }
        }
        #endregion
        /// <summary>
        /// 套装通知单明细frame
        /// </summary>
        #region 套装明细frame
        public static System.Data.DataTable SuitTableFrame
        {
            get
            {
                // Seven-column layout for suit-level rows; like DetailTableFrame it is rebuilt on
                // every access.
                DataTable dt = new DataTable()
            {
				Columns={
                { "SuitCode", typeof(string)},
                { "SuitRowNo", typeof(int)},
                { "SuitName", typeof(string)},
                { "VPrice", typeof(Decimal)},
                { "Price", typeof(Decimal)},
                { "Direction", typeof(int)},
                { "Remark", typeof(string)}}};
				return dt;
				
            }
        }
        #endregion
        /// <summary>
        /// Defaults sent by Add as ints when the caller sets nothing else; View and ViewRowToObj
        /// overwrite them from the stored row.
        /// </summary>
        private  EnumRefundType mRefundType = EnumRefundType.Postoffice;
        private  EnumGetType mGetType = EnumGetType.Door;
        /// <summary>
        /// 取件方式
        /// </summary>
        public enum EnumGetType
        {
            /// <summary>
            /// 上门
            /// </summary>
            Door = 1,
            /// <summary>
            /// 用户快递
            /// </summary>
            UserExpress = 2,
            /// <summary>
            /// 用户邮政
            /// </summary>
            UserPost = 3
        }
        /// <summary>
        /// Exposed through UpdateTime; no method in this class sets it.
        /// </summary>
        private  DateTime mUpdateTime;
        /// <summary>
        /// UpdateDeliverMan requires this to be non-empty before calling the data layer.
        /// </summary>
        private string mDeliverMan=null;
        private int mDistributeStatus= 0;
        private string mDistributeRemark=null;

        /// <summary>
        /// Filled by View and ViewRowToObj (0 when the column is DBNull) and used as the key in
        /// GetByNewFormCode.
        /// </summary>
        private long mNewFormCode;//新表单号
        
        #endregion

        #region Method
        /// <summary>
        /// 添加退换货提示单
        /// </summary>
        /// <returns></returns>
        public bool Add()
        {
            // Checked before any write, so a notice with no detail rows never reaches the data
            // layer; it throws a plain Exception rather than returning false.
            if (mAllDetailTable.Rows.Count == 0) throw new Exception("No Details");
            bool b = false;
            try
            {
                // The header is stored first and the data layer returns the notice code it
                // assigned, which is kept in mNoticeCode so the detail rows can be linked to it.
                // GetHashCode on an int-backed enum yields its numeric value, e.g. ReturnInput
                // sends 11.
                mNoticeCode = mNoticeData.Add((byte)NoticeTypeEnum.GetHashCode(), mFormCode, mUserID, mHouseCode, mMoneyType, mCountryID, mProvince, mCity, mArea, mAddressee, mPhone, mMobilePhone, mAddress, mPostalcode, mTransferID, mPaymentTypeID, mCallBefore, mReceiveTime, mRemark, mTotalSum, mAdditionalPrice, mMaker, mReasonID, mReason, mNoticeStatusEnum.GetHashCode(), (int)mRefundType, (int)mGetType);
            }
            catch
            {
                // Any exception from the header insert is swallowed and Add reports false; the
                // detail rows are then not written.
                return b;
            }
            // Add returns true only when both the header insert succeeded and the detail helper
            // reports success for all rows of mAllDetailTable under the new code.
            if (mNoticeDetail.Add(mNoticeCode, mAllDetailTable))
            {
                b = true;
            }
            return b;
        }
        /// <summary>
        /// 获取退换货通知单明细
        /// </summary>
        public void  GetDetail()
        {
            // A notice code is required to scope the detail query; an empty or null code throws.
            if (string.IsNullOrEmpty(mNoticeCode)) throw new Exception("NoticeCode must apply");
            mNoticeDetail.NoticeCode = mNoticeCode;
            DataSet ds = mNoticeDetail.ListByNoticeCode();
            // Existing rows are cleared first so repeated calls do not accumulate details; if the
            // query does not return exactly one table, the detail table is left empty.
            mAllDetailTable.Rows.Clear();
            if (ds.Tables.Count == 1)
            {
                // MissingSchemaAction.Ignore keeps the frame's column set: query columns not in
                // DetailTableFrame are dropped instead of being added.
                mAllDetailTable.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
                foreach (DataRow dr in mAllDetailTable.Rows)
                {
                    // Line total per row, e.g. SellPrice 59.90 and Amount 3 give TotalPrice
                    // 179.70; a DBNull in either column would make the conversion throw.
                    dr["TotalPrice"] = Convert.ToDecimal(dr["SellPrice"]) * Convert.ToInt32(dr["Amount"]);
                }
            }
        }
        /// <summary>
        /// 获取单个对象信息
        /// </summary>
        #region View
        public void View()
        {
            // An empty code makes View return without touching any field, so the object keeps
            // whatever values it had.
            if (string.IsNullOrEmpty(mNoticeCode))
            { return; }
            else
            {
                using SqlDataReader sdr = mNoticeData.View(mNoticeCode);
                // Only the first row is read; if the reader has no row, every property keeps its
                // earlier value.
                if (sdr.Read())
                {
                    NoticeCode = sdr["NoticeCode"].ToString();
                    // The column holds the numeric type, so Enum.Parse on a string such as "2"
                    // gives EnumNoticeType.change.
                    NoticeTypeEnum = (EnumNoticeType)System.Enum.Parse(typeof(EnumNoticeType), sdr["NoticeType"].ToString());
                    FormCode = Convert.ToInt64(sdr["FormCode"]);
                    UserID = Convert.ToInt32(sdr["UserID"]);
                    mUserName = sdr["UserName"].ToString();
                    mTrueName = sdr["TrueName"].ToString();
                    HouseCode = sdr["HouseCode"].ToString();
                    MoneyType = sdr["MoneyType"].ToString();
                    CountryID = sdr["CountryID"].ToString();
                    Province = sdr["Province"].ToString();
                    City = sdr["City"].ToString();
                    Area = sdr["Area"].ToString ();
                    Addressee = sdr["Addressee"].ToString();
                    Phone = sdr["Phone"].ToString();
                    MobilePhone = sdr["MobilePhone"].ToString();
                    Address = sdr["Address"].ToString();
                    Postalcode = sdr["Postalcode"].ToString();
                    TransferID = sdr["TransferID"].ToString();
                    PaymentTypeID = sdr["PaymentTypeID"].ToString();
                    CallBefore = Convert.ToBoolean(sdr["CallBefore"]);
                    ReceiveTime = sdr["ReceiveTime"].ToString();
                    Remark = sdr["Remark"].ToString();
                    // Math.Round with two decimals uses banker's rounding by default, so 12.345
                    // becomes 12.34 and 12.355 becomes 12.36.
                    Paid = Math.Round(Convert.ToDecimal(sdr["Paid"]), 2);
                    TotalSum = Math.Round(Convert.ToDecimal(sdr["TotalSum"]), 2);
                    AdditionalPrice = Math.Round(Convert.ToDecimal(sdr["AdditionalPrice"]), 2);
                    Maker = sdr["Maker"].ToString();
                    CreateTime = Convert.ToDateTime(sdr["CreateTime"]);
                    // A DBNull stock-in or stock-out time is stored as DateTime.MinValue, which
                    // callers can test for to see that the step has not happened.
                    mInTime = sdr["InTime"] != DBNull.Value ? Convert.ToDateTime(sdr["InTime"]) : DateTime.MinValue;
                    mOutTime = sdr["OutTime"] != DBNull.Value ? Convert.ToDateTime(sdr["OutTime"]) : DateTime.MinValue;
                    // The numeric Status value is parsed into EnumNoticeStatus, e.g. "13" becomes
                    // ReturnIn.
                    NoticeStatusEnum = (EnumNoticeStatus)System.Enum.Parse(typeof(EnumNoticeStatus), sdr["Status"].ToString());
                    mStatusName = sdr["StatusName"].ToString();
                    Reason = sdr["Reason"].ToString();
                    ReasonID = sdr["ReasonID"].ToString();
                    mRefundType = (EnumRefundType)System.Enum.Parse(typeof(EnumRefundType), sdr["RefundType"].ToString());
                    mGetType = (EnumGetType)System.Enum.Parse(typeof(EnumGetType), sdr["GetType"].ToString());
                    // Only the company name is read here; ExpressCompanyID keeps its earlier
                    // value, while ViewRowToObj loads both.
                    mExpressCompanyName = sdr["CompanyName"] != DBNull.Value ? sdr["CompanyName"].ToString() : "";
                    mNewFormCode = sdr["NewFormCode"] != DBNull.Value ? Convert.ToInt64(sdr["NewFormCode"]) : 0;
                }
                // The reader is closed and disposed here, and the using declaration disposes it
                // again when the block ends.
                sdr.Close();
                sdr.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 根据查询条件分页查找通知单
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable PagingByCondition(string condition)
        {
            int recordCount, pageCount;
            // Page size and number come from mPage, and the total record and page counts come back
            // through the out parameters.
            DataSet ds = mNoticeData.PagingByCondition(condition,  mPage.PageSize, mPage.PageNo, out recordCount, out pageCount);
            // The counts are written into the shared PagingInfo so the caller can build page
            // navigation from PageInfo after the call.
            mPage.Records = recordCount;
            mPage.Pages = pageCount;
            // Returns null rather than an empty table when the shared helper reports the DataSet
            // as empty, so callers must check for null.
            return !Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? ds.Tables [0]: null;
        }
        /// <summary>
        /// 更新通知单状态
        /// </summary>
        public void UpdateStatus()
        {
            // Writes the in-memory status, sent as its number, for the current code; the caller
            // sets NoticeStatusEnum before calling.
            mNoticeData.UpdateStatus(mNoticeCode, mNoticeStatusEnum.GetHashCode());
        }
        /// <summary>
        /// 打印运费清单
        /// </summary>
        public void Print()
        {
            // Sends the current code, express company id and status number to the data layer's
            // print routine; the status should be set to the intended post-print value first.
            mNoticeData.Print(mNoticeCode,mExpressCompanyID, 0, mNoticeStatusEnum.GetHashCode());
        }
      
        /// <summary>
        ///修改换货通知单的显示信息（换货转退货时）
        ///</summary>
        public void Modify()
        {
            // An empty code makes Modify a silent no-op, unlike the methods below that throw.
            if (string.IsNullOrEmpty(mNoticeCode))
            {
                return;
            }
            // Only contact details, pick-up and refund modes, delivery time, call-before flag,
            // remark, extra fee and transfer id are sent; address and totals are not changed here.
            mNoticeData.Modify (mNoticeCode,(Int32)NoticeTypeEnum, mPhone, mMobilePhone, (int)GetPickType,(int)RefundType , mReceiveTime, mCallBefore, mRemark, mAdditionalPrice, mTransferID);
        }

        #region 订单取消操作(退换货,补发)
        #region ListPrintedByFormCode
        /// <summary>
        /// 根据表单号列出未作废的通知单
        /// </summary>
        /// <returns></returns>
        public DataTable ListPrintedByFormCode()
        {
            // A zero form code is rejected because no notice is listed for it.
            if (mFormCode == 0)
            {
                throw new Exception("FormCode cannot be zero");
            }
            // Returns the first table of the result directly; if the data layer returned no table,
            // indexing Tables[0] throws.
            return mNoticeData.ListPrintedByFormCode(mFormCode).Tables [0];
        }
        #endregion
        #endregion

        /// <summary>
        /// Maps the same numbers as EnumNoticeType (1 return, 2 exchange, 3 reissue) to display
        /// names; any other id yields an empty string.
        /// </summary>
        public static string GetTypeNameByID(int id)
        {
            string typeName = "";
            switch (id)
            {
                case 1: typeName = "退货"; break;
                case 2: typeName = "换货"; break;
                case 3: typeName = "补发"; break;
                default: break;
            }
            return typeName;
        }
        /// <summary>
        /// Builds a new Notice from a list row with the same column rules as View, plus
        /// ExpressCompanyID (0 when DBNull). The new object gets its own data-access helpers and
        /// empty detail table, and the private company name field can be set here because the
        /// initializer runs inside the class.
        /// </summary>
        public static Notice ViewRowToObj(DataRow dr)
        {
            return new Notice()
            {
                TrueName = dr["TrueName"].ToString(),
                NoticeCode = dr["NoticeCode"].ToString(),
                NoticeTypeEnum = (EnumNoticeType)System.Enum.Parse(typeof(EnumNoticeType), dr["NoticeType"].ToString()),
                UserID = Convert.ToInt32(dr["UserID"]),
                FormCode = Convert.ToInt64(dr["FormCode"]),
                HouseCode = dr["HouseCode"].ToString(),
                MoneyType = dr["MoneyType"].ToString(),
                CountryID = dr["CountryID"].ToString(),
                Province = dr["Province"].ToString(),
                City = dr["City"].ToString(),
                Addressee = dr["Addressee"].ToString(),
                Area = dr["Area"].ToString (),
                MobilePhone = dr["MobilePhone"].ToString(),
                Phone = dr["Phone"].ToString(),
                Address = dr["Address"].ToString(),
                Postalcode = dr["Postalcode"].ToString(),
                TransferID = dr["TransferID"].ToString(),
                PaymentTypeID = dr["PaymentTypeID"].ToString(),
                CallBefore = Convert.ToBoolean(dr["CallBefore"]),
                ReceiveTime = dr["ReceiveTime"].ToString(),
                Remark = dr["Remark"].ToString(),
                Paid = Math.Round(Convert.ToDecimal(dr["Paid"]), 2),
                TotalSum = Math.Round(Convert.ToDecimal(dr["TotalSum"]), 2),
                AdditionalPrice = Math.Round(Convert.ToDecimal(dr["AdditionalPrice"]), 2),
                Maker = dr["Maker"].ToString(),
                CreateTime = Convert.ToDateTime(dr["CreateTime"]),
                InTime = dr["InTime"] != DBNull.Value ? Convert.ToDateTime(dr["InTime"]) : DateTime.MinValue,
                OutTime = dr["OutTime"] != DBNull.Value ? Convert.ToDateTime(dr["OutTime"]) : DateTime.MinValue,
                NoticeStatusEnum = (EnumNoticeStatus)System.Enum.Parse(typeof(EnumNoticeStatus), dr["Status"].ToString()),
                Reason = dr["Reason"].ToString(),
                ExpressCompanyID = dr["ExpressCompanyID"] != DBNull.Value ? Convert.ToInt32(dr["ExpressCompanyID"]) : 0,
                mExpressCompanyName = dr["CompanyName"] != DBNull.Value ? dr["CompanyName"].ToString() : "",
                ReasonID = dr["ReasonID"].ToString(),
                UserName = dr["UserName"].ToString(),
                StatusName = dr["StatusName"].ToString(),
                RefundType = (EnumRefundType)System.Enum.Parse(typeof(EnumRefundType), dr["RefundType"].ToString()),
                GetPickType = (EnumGetType)System.Enum.Parse(typeof(EnumGetType), dr["GetType"].ToString()),
                NewFormCode = dr["NewFormCode"] != DBNull.Value ? Convert.ToInt64(dr["NewFormCode"]) : 0
            };
        }
        /// <summary>
        /// 获取退货通知单可退换货商品
        /// </summary>
        /// <returns></returns>
        public DataTable GetReturnsDetail()
        {
            // A new data-access detail object is created for this one query; the shared
            // mNoticeDetail field is not used or changed.
            Selnotec.ERP.DAL.Order.AfterSales.NoticeDetail noticeDetail = new Selnotec.ERP.DAL.Order.AfterSales.NoticeDetail();
            // Lists the goods of the current notice that can still be returned or exchanged; the
            // first table is returned directly.
            return noticeDetail.GetReturns(this.mNoticeCode).Tables[0];
        }
        /// <summary>
        /// 根据表单号获取相关的退换货信息
        /// </summary>
        /// <returns></returns>		
        public ArrayList GetByFormCode()
        {
            // Filters by the current form code and the current NoticeTypeEnum number, so both must
            // be set before calling.
            SqlDataReader sdr = mNoticeData.GetByFormCode(mFormCode,this.NoticeTypeEnum.GetHashCode());
            ArrayList arrNotice = new ArrayList();
            while (sdr.Read()){
                // Only the first column of each row is collected, giving one plain object per
                // matching notice.
                arrNotice.Add(sdr[0]);
            }
            // The reader is closed only after the loop finishes; the list holds copies of the
            // values, not the reader.
            sdr.Close();
            sdr.Dispose();
            return arrNotice;
        }


        /// <summary>
        /// 将换货通知单详细修改成退货通知单(换出=>换入,首先更新通知单信息,再更新明细表)
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        public int ModifyChangeToReturn(string oper, string ip)
        {
            // The conversion of an exchange notice to a return needs an existing notice code and
            // throws without one.
            if (string.IsNullOrEmpty(mNoticeCode))
            {
                throw new Exception("NoticeCode cann't be null");
            }
            // The operator and client ip are passed through to the data layer, and its integer
            // result is returned unchanged.
            return mNoticeData.ModifyChangeToReturn(mNoticeCode, oper, ip);
        }

        /// <summary>
        /// 设置物流公司
        /// </summary>
        /// <param name="arrNoticeCode"></param>
        /// <param name="expressCompanyID"></param>
        public void UpdateExpressCompany(ArrayList arrNoticeCode, int expressCompanyID)
        {
            // Builds a quoted, comma-separated list for the data layer. For codes N1 and O'K the
            // result is 'N1','O''K', with each single quote doubled inside a value.
            string noticeCodes = "";
            foreach (object noticeNo in arrNoticeCode)
            {
                noticeCodes += string.Format("'{0}',", Convert.ToString(noticeNo).Replace("'", "''"));
            }
            // An empty list gives an empty string, and the method returns without calling the data
            // layer.
            if (noticeCodes.Length == 0)
            {
                return;
            }
            // Removes the trailing comma left by the loop; every item added one.
            noticeCodes = noticeCodes.TrimEnd(new char[] { ',' });
            mNoticeData.UpdateExpressCompany(noticeCodes, expressCompanyID);
        }
        #region 逆向物流派件

        /// <summary>
        /// 分页获取通知单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="timeEnable"></param>
        /// <param name="isDistributed"></param>
        /// <param name="curStation"></param>
        /// <returns></returns>
        public DataTable PagingForDistribute(long  orderNo, string houseCode, DateTime beginTime, DateTime endTime, bool timeEnable,bool isDistributed, int curStation)
        {
            // The data layer takes curStation before isDistributed, so the argument order here
            // differs from this method's own signature.
            return mNoticeData.PagingForDistribute(orderNo,houseCode,  beginTime,endTime, timeEnable, curStation, isDistributed, mPage);
        }


        /// <summary>
        /// 获取待分派的通知单
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable PagingForAllocate(DateTime beginTime, DateTime endTime,int stationID)
        {
            // Lists notices in the time range and station that are waiting for a deliver man,
            // paged through the shared PagingInfo.
            return mNoticeData.PagingForAllocate(beginTime, endTime,stationID, mPage);
        }
        /// <summary>
        /// 获取已加配的通知单
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="deliverMan"></param>
        /// <returns></returns>
        public DataTable PagingAllocated(DateTime beginTime, DateTime endTime, int stationID,string deliverMan)
        {
            // Lists notices already given to the named deliver man within the time range and
            // station, paged through mPage.
            return mNoticeData.PagingAllocated(beginTime,endTime, stationID,deliverMan, mPage);
        }
        /// <summary>
        /// 更新通知单派件员
        /// </summary>
        public void UpdateDeliverMan()
        {
            // Both the notice code and the deliver man must be set; either one empty throws before
            // anything is written.
            if (string.IsNullOrEmpty(mNoticeCode))
            {
                throw new Exception("Notice Code can't be null");
            }
            if (string.IsNullOrEmpty(mDeliverMan))
            {
                throw new Exception("DeliverMan can't be null");
            }
            mNoticeData.UpdateDeliverMan(mNoticeCode, mDeliverMan);
        }
        /// <summary>
        /// 取消通知单派件员
        /// </summary>
        public void CancelDeliverMan()
        {
            // Only the notice code is checked; the deliver man field is not needed to clear the
            // assignment.
            if (string.IsNullOrEmpty(mNoticeCode))
            {
                throw new Exception("Notice Code can't be null");
            }
            mNoticeData.CancelDeliverMan(mNoticeCode);
        }


        #endregion



        #region 调用打印包裹单
        /// <summary>
        /// 打印包裹单分页查询
        /// </summary>
        /// <param name="houseNo">订单号</param>
        /// <param name="noticeCode">通知单号</param>
        /// <param name="formCode">表单号</param>
        /// <param name="stationID">站点ID</param>
        /// <param name="beginTime">打印开始时间</param>
        /// <param name="endTime">打印截止时间</param>
        /// <param name="validTime">用表单时间进行查询</param>
        /// <returns></returns>
        public DataTable PagingForPrint(string houseNo, string noticeCode,long formCode, int stationID, DateTime beginTime, DateTime endTime, bool validTime)
        {
            // The validTime flag chooses whether the time range is applied, and the paging counts
            // are handled by the data layer through mPage.
            DataSet ds= mNoticeData.PagingForPrint(houseNo,noticeCode, formCode, stationID, beginTime, endTime,validTime, mPage);
            // As in PagingByCondition, an empty result comes back as null rather than an empty
            // table.
            return !Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? ds.Tables[0]: null;
        }
        #endregion

        #region 根据新表单号关联通知单
        /// <summary>
        /// 根据新表单号关联通知单
        /// </summary>
        /// <returns></returns>
        public DataTable GetByNewFormCode(int index)
        {
            // Uses mNewFormCode, which is loaded by View or ViewRowToObj, so one of them or the
            // NewFormCode setter must run first; index is passed through unchanged.
            DataSet ds = mNoticeData.GetByNewFormCode(index,this.mNewFormCode);
            return !Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? ds.Tables [0]: null;
        }
        #endregion

        /// <summary>
        /// 根据提示单号获取物流公司ID
        /// </summary>
        /// <param name="noticeNo"></param>
        /// <returns></returns>
        public int GetExpressCompanyIdByNoticeNo(string noticeNo)
        {
            // Uses the code given as an argument, not mNoticeCode, so it works without loading
            // this notice.
            return mNoticeData.GetExpressCompanyIdByNoticeNo(noticeNo);
        }
        #endregion
    }
}
