/*
 * Wraps the data-layer send-form object for shipping documents that come from orders, exchanges
 * and reshipments. A caller sets properties such as FormCode, OutStockCode or SendCode and then
 * calls a method, and the method passes those fields on to the data layer. The Add methods store
 * the new send code the data layer returns, and AddDetail, AddSuit, View and the status updates
 * then work against that code, so one of the Add methods (or setting SendCode) must come first.
 * The paging queries read page size and page number from the shared PagingInfo and write the
 * record and page counts back into it.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using Selnotec.ERP.DAL;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.Model.Order;
using SendFormData = Selnotec.ERP.DAL.Order.SendForm;

namespace Selnotec.ERP.BLL.Order
{
    /// <summary>
    /// An instance holds one send form's key fields and loaded values, and the instance methods act
    /// on whichever send code, form code or outstock code it holds at call time.
    /// </summary>
    public class SendForm
    {
        /// <summary>
        /// Most instance methods share this one data-access object; the detail and suit methods
        /// create a fresh SendDetail on each call instead.
        /// </summary>
        private SendFormData mSendFormData = new SendFormData();
        /// <summary>
        /// SearchByPage and GetChangeForDistribute read PageSize and PageNo from this object and
        /// write Records and Pages back. The Paging* methods pass the same object through to the
        /// data layer.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        public SendForm()
        {
        }

        #region 属性

        /// <summary>
        /// Replacing this object changes the paging state that later paged queries read from and
        /// write to.
        /// </summary>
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


        /// <summary>
        /// The key most operations act on. The Add methods and View fill it, and SendAppend,
        /// CanCostForOrder, CancelOut, Edit and ClearDetail throw when it is null or empty.
        /// </summary>
        private string mSendCode;

        /// <summary>
        /// 发货单流水号
        /// </summary>
        public string SendCode
        {
            get
            {
                return mSendCode;
            }
            set
            {
                mSendCode = value;
            }
        }

        /// <summary>
        /// Used by AddByOrderForm, ViewByOrderNo, GetAllSend, GetAllSendForReturn and
        /// GetCodeByFormCode; GetAllSend and GetAllSendForReturn reject any value of zero or below.
        /// </summary>
        private long mFormCode;

        /// <summary>
        /// 订单号
        /// </summary>
        public long FormCode
        {
            get
            {
                return mFormCode;
            }
            set
            {
                mFormCode = value;
            }
        }

        private string mNoticeCode;

        /// <summary>
        /// 换货原始单号
        /// </summary>
        public string NoticeCode
        {
            get
            {
                return mNoticeCode;
            }
            set
            {
                mNoticeCode = value;
            }
        }

        /// <summary>
        /// ViewByOrderNo sends this as its integer value (1, 2 or 3) to pick which send form of the
        /// order to load.
        /// </summary>
        private EnumSendType mSendTypeEnum;

        /// <summary>
        /// 发货的类型
        /// </summary>
        public EnumSendType SendTypeEnum
        {
            get
            {
                return mSendTypeEnum;
            }
            set
            {
                mSendTypeEnum = value;
            }
        }

        private string mMoneyType;

        /// <summary>
        /// 钱类型
        /// </summary>
        public string MoneyType
        {
            get
            {
                return mMoneyType;
            }
            set
            {
                mMoneyType = value;
            }
        }

        /// <summary>
        /// View and ViewByOrderNo round the loaded value to two decimal places.
        /// </summary>
        private decimal mPrice;

        /// <summary>
        /// 订单总额
        /// </summary>
        public decimal Price
        {
            get
            {
                return mPrice;
            }
            set
            {
                mPrice = value;
            }
        }

        /// <summary>
        /// Rounded to two places when loaded. GetChangeForDistribute compares the stored columns
        /// PayedPrice and Price in SQL, not these properties.
        /// </summary>
        private decimal mPayedPrice;

        /// <summary>
        /// 已支付金额
        /// </summary>
        public decimal PayedPrice
        {
            get
            {
                return mPayedPrice;
            }
            set
            {
                mPayedPrice = value;
            }
        }


        private decimal mExtra;

        /// <summary>
        /// 附加费用
        /// </summary>
        public decimal Extra
        {
            get
            {
                return mExtra;
            }
            set
            {
                mExtra = value;
            }
        }


        private string mAddressee;

        /// <summary>
        /// 收件人
        /// </summary>
        public string Addressee
        {
            get
            {
                return mAddressee;
            }
            set
            {
                mAddressee = value;
            }
        }

        private string mProvince;

        /// <summary>
        /// 省市
        /// </summary>
        public string Province
        {
            get
            {
                return mProvince;
            }
            set
            {
                mProvince = value;
            }
        }

        private string mCity;

        /// <summary>
        /// 城市
        /// </summary>
        public string City
        {
            get
            {
                return mCity;
            }
            set
            {
                mCity = value;
            }
        }

        private string mArea;

        /// <summary>
        /// 地区
        /// </summary>
        public string Area
        {
            get
            {
                return mArea;
            }
            set
            {
                mArea = value;
            }
        }

        private string mAddress;

        /// <summary>
        /// 地址
        /// </summary>
        public string Address
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }

        private string mPostalcode;

        /// <summary>
        /// 邮政编码
        /// </summary>
        public string Postalcode
        {
            get
            {
                return mPostalcode;
            }
            set
            {
                mPostalcode = value;
            }
        }

        private string mPhone;

        /// <summary>
        /// 收件电话
        /// </summary>
        public string Phone
        {
            get
            {
                return mPhone;
            }
            set
            {
                mPhone = value;
            }
        }

        private string mMobilePhone;

        /// <summary>
        /// 手机
        /// </summary>
        public string MobilePhone
        {
            get
            {
                return mMobilePhone;
            }
            set
            {
                mMobilePhone = value;
            }
        }


        private bool mCallBefore;

        /// <summary>
        /// 送货前是否联系
        /// </summary>
        public bool CallBefore
        {
            get
            {
                return mCallBefore;
            }
            set
            {
                mCallBefore = value;
            }
        }

        private string mReceiveTime;

        /// <summary>
        /// 收货时间要求
        /// </summary>
        public string ReceiveTime
        {
            get
            {
                return mReceiveTime;
            }
            set
            {
                mReceiveTime = value;
            }
        }


        private bool mNeedInvoice;

        /// <summary>
        /// 是否需要发票
        /// </summary>
        public bool NeedInvoice
        {
            get
            {
                return mNeedInvoice;
            }
            set
            {
                mNeedInvoice = value;
            }
        }


        private string mTransferID;

        /// <summary>
        /// 送货方式
        /// </summary>
        public string TransferID
        {
            get
            {
                return mTransferID;
            }
            set
            {
                mTransferID = value;
            }
        }

        private string mPaymentTypeID;

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentTypeID
        {
            get
            {
                return mPaymentTypeID;
            }
            set
            {
                mPaymentTypeID = value;
            }
        }

        private string mOutStockCode;

        /// <summary>
        /// 出库单号
        /// </summary>
        public string OutStockCode
        {
            get
            {
                return mOutStockCode;
            }
            set
            {
                mOutStockCode = value;
            }
        }


        /// <summary>
        /// View and GetStatus fill this value; UpdateStatus writes it back for the current send
        /// code.
        /// </summary>
        private int mStatus;

        /// <summary>
        /// 换货发货单状态
        /// </summary>
        public int Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                mStatus = value;
            }
        }

        private DateTime mCreateTime;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return mCreateTime;
            }
            set
            {
                mCreateTime = value;
            }
        }

        private string mHouseCode;

        /// <summary>
        /// 仓库编码
        /// </summary>
        public string HouseCode
        {
            get
            {
                return mHouseCode;
            }
            set
            {
                mHouseCode = value;
            }
        }

        private string mReturnsCode;

        /// <summary>
        /// 单据
        /// </summary>
        public string ReturnsCode
        {
            get
            {
                return mReturnsCode;
            }
            set
            {
                mReturnsCode = value;
            }
        }

        private string mRemark;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get
            {
                return mRemark;
            }
            set
            {
                mRemark = value;
            }
        }

        private string mTransferWay;

        /// <summary>
        /// 运送方式
        /// </summary>
        public string TransferWay
        {
            get
            {
                return mTransferWay;
            }
            set
            {
                mTransferWay = value;
            }
        }

        private string mPaymentType;

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentType
        {
            get
            {
                return mPaymentType;
            }
            set
            {
                mPaymentType = value;
            }
        }
        
        private string mUserName;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get
            {
                return mUserName;
            }
            set
            {
                mUserName = value;
            }
        }

        //发货时间
        private string mSendTime;
        /// <summary>
        /// Read-only, so only View and ViewByOrderNo set it. It holds an empty string when the
        /// column is DBNull and the database value's ToString text otherwise.
        /// </summary>
        public string SendTime
        {
            get
            {
                return mSendTime;
            }
        }

        //用户ID
        private int mUserID;
        /// <summary>
        /// Read-only and filled only by View and ViewByOrderNo; a DBNull UserID column makes
        /// Convert.ToInt32 throw there.
        /// </summary>
        public int UserID
        {
            get
            {
                return mUserID;
            }
        }

        /// <summary>
        /// View and ViewByOrderNo do not load this value, so it holds only what a caller assigns.
        /// </summary>
        private int mExpressCompanyID;

        /// <summary>
        /// 快递公司ID
        /// </summary>
        public int ExpressCompanyID
        {
            get
            {
                return mExpressCompanyID;
            }
            set
            {
                mExpressCompanyID = value;
            }
        }

        //快递公司
        private string mExpressCompanyName;
        /// <summary>
        /// Read-only and filled only by View from the CompanyName column; ViewByOrderNo leaves it
        /// unchanged.
        /// </summary>
        public string ExpressCompanyName
        {
            get
            {
                return mExpressCompanyName;
            }
        }

        //快递员
        private string mDeliverMan;
        /// <summary>
        /// UpdateDeliverMan sends this value together with the current send code.
        /// </summary>
        public string DeliverMan
        {
            get
            {
                return mDeliverMan;
            }
            set
            {
                mDeliverMan = value;
            }
        }

        private DateTime mUpdateTime; 
        //更新时间
        public DateTime UpdateTime{
            get {
                return mUpdateTime;
            }
            set {
                mUpdateTime=value;
            }
        }

        //配送状态
        private int mDistributeStatus;
        /// <summary>
        /// Holds a DeliverStatus integer that UpdateDistributeStatus sends along with
        /// DistributeRemark.
        /// </summary>
        public int DistributeStatus
        {
            get
            {
                return mDistributeStatus;
            }
            set
            {
                mDistributeStatus = value;
            }
        }

        private string mDistributeRemark;
        /// <summary>
        /// 配送状态备注
        /// </summary>
        public string DistributeRemark
        {
            get
            {
                return mDistributeRemark;
            }
            set
            {
                mDistributeRemark = value;
            }
        }
        #endregion

        #region 常量
        //发货的类型
        public enum EnumSendType { order = 1, change, additional };
        //配送状态
        public enum DeliverStatus
        {            
            /// <summary>
            /// The values run 0 through 4 in declaration order. GetForFinancy and
            /// PagingForGathering send them as plain integers.
            /// </summary>
            undistributed = 0,//未配送
            distributed,//配送中
            keep,//滞留
            success,//成功
            refuse//拒收
        };

        
        /// <summary>
        /// Only two values are defined, picking = 0 and sent = 2, so no member has the value 1.
        /// SetSentStatus writes the value 2.
        /// </summary>
        public enum SendStatus
        {
            picking = 0,
            sent = 2,//发送
        }
        /// <summary>
        /// After cancel = -1 the later members count up from it: unpay = 0, picking = 1, sent = 2.
        /// GetChangeForDistribute filters on picking, which is 1.
        /// </summary>
        public enum ChangeSendStatus
        {
            cancel = -1,
            unpay,
            picking,
            sent,//已发货
        }
        /// <summary>
        /// The values are set explicitly: cancel = -1, picking = 1 and sent = 2.
        /// </summary>
        public enum AppenSendStatus
        {
            cancel = -1,
            picking = 1,
            sent = 2,//已发货
        }
        #endregion

        /// <summary>
        /// Maps the EnumSendType integers to display names. For example, 2 returns the
        /// exchange-shipment name, and any value other than 1, 2 or 3 returns an empty string.
        /// </summary>
        public static string GetTypeName(int typeID)
        {
            switch (typeID)
            {
                case (int)EnumSendType.order:
                    return "订单发货";
                case (int)EnumSendType.change:
                    return "换货发货";
                case (int)EnumSendType.additional:
                    return "补发发货";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only keep (2), success (3) and refuse (4) get a name. Undistributed (0), distributed (1)
        /// and any other number return an empty string.
        /// </summary>
        public static string GetDeliverStatusName(int statusID)
        {
            string tmpStr = "";
            switch (statusID)
            {
                case (int)SendForm.DeliverStatus.keep:
                    tmpStr = "滞留";
                    break;
                case (int)SendForm.DeliverStatus.success:
                    tmpStr = "成功";
                    break;
                case (int)SendForm.DeliverStatus.refuse:
                    tmpStr = "拒收";
                    break;
            }
            return tmpStr;
        }
        #region 业务逻辑

        //--------------------------------------------------------------
        //订单配货发货
        //--------------------------------------------------------------
        /// <summary>
        /// 处理订单配货发货，包括生成发货单号，发货单主体，发货单明细，发货索引和插入打印队列操作
        /// </summary>
        public void AddByOrderForm()
        {
            // FormCode and OutStockCode must be set before the call. The returned send code is
            // stored so that AddDetail, AddSuit and the other calls can then act on the new form.
            this.mSendCode = mSendFormData.Add(this.mFormCode, this.mOutStockCode);
        }
        public int AddByOrderFormUnitwork()
        {           
           // The data layer's integer result is returned to the caller, and the new send code
           // comes back through the out parameter directly into mSendCode.
           return mSendFormData.AddByUnitwork(mFormCode, this.mOutStockCode,out mSendCode);
        }

        /// <summary>
        /// 处理批量配货发货，包括生成发货单号，发货单主体，发货单明细，发货索引和插入打印队列操作
        /// </summary>
        /// <param name="batchPickCode">拣货批次号</param>
        /// <param name="batchPickPosition">批次号参与拣货的序号</param>
        public void AddByOrderForm(string batchPickCode, string batchPickPosition)
        {
            // Same as the single-order overload, plus the pick batch code and the position within
            // that batch. The returned send code replaces mSendCode.
            this.mSendCode = mSendFormData.Add(this.mFormCode, this.mOutStockCode, batchPickCode, batchPickPosition);
        }


        //--------------------------------------------------------------
        //创建换货发货
        //--------------------------------------------------------------
        public void AddChangeOut(
            string noticeCode, string houseCode, decimal price, decimal paid, decimal extra,
            string transferID, string paymentTypeID, string phone, string mobile,
            string receiveTime, bool callBefore, string remark, string addressee, string address, decimal premiumPartPrice)
        {
            // The data layer creates the exchange send form and returns its code, which replaces
            // mSendCode, so AddDetail and AddSuit called afterwards attach to this form.
            this.mSendCode = mSendFormData.AddChangeOut(
                noticeCode, price, paid, extra, transferID, paymentTypeID, phone, mobile,
                receiveTime, callBefore, remark, addressee, address,premiumPartPrice);
        }

        /// <summary>
        /// 添加补发换货单
        /// </summary>
        public void AddAdditionOut
            (
            long formCode, decimal extra, string transferID, string phone,
            string mobile, string receiveTime, bool callBefore,
            string remark, string addressee, string address, string postalCode
             )
        {
            // Creates the reshipment form for the given order and stores the returned send code in
            // mSendCode, which the later detail calls use.
            this.mSendCode = mSendFormData.AddAdditionOut
                 (
                  formCode, extra, transferID, phone, mobile, receiveTime,
                  callBefore, remark, addressee, address,postalCode
                 );
        }

        /// <summary>
        /// Needs OutStockCode to be set first; a null or empty value throws before any database
        /// call.
        /// </summary>
        public void SetOutStockByOrderForm(string orderFormCode)
        {
            if (string.IsNullOrEmpty(mOutStockCode))
            {
                throw new Exception("need OutStockCode");
            }
            mSendFormData.SetOutStockByOrderForm(orderFormCode,mOutStockCode);
        }

        /// <summary>
        /// Uses a new SendDetail, not the shared send-form data object, and returns the first table
        /// of the result set.
        /// </summary>
        public DataTable GetLatestChangeOut(long formCode)
        {
            SendDetail sendDetailData = new SendDetail();
            return sendDetailData.GetLatestChangeOut(formCode).Tables[0];
        }

        /// <summary>
        /// Inserts one detail row per DataRow against the current mSendCode, so an Add method must
        /// run first. The ProductCode, ProductName, Unit, Size, OrderAmount, SellPrice, SuitCode
        /// and SuitRowNo columns must exist, the premium ID is always sent as 0, and an empty table
        /// inserts nothing.
        /// </summary>
        public void AddDetail(DataTable dtSendDetail, bool costForOrder)
        {
            foreach (DataRow dr in dtSendDetail.Rows)
            {
                AddDetail(mSendCode, dr["ProductCode"].ToString(), dr["ProductName"].ToString(),
                    dr["Unit"].ToString(), dr["Size"].ToString(), Convert.ToInt32(dr["OrderAmount"]),
                    Convert.ToDecimal(dr["SellPrice"]), 0,
                    dr["SuitCode"].ToString(), Convert.ToInt32(dr["SuitRowNo"]), costForOrder);
            }
        }

        /// <summary>
        /// Each call creates a new SendDetail and inserts one row for the given send code.
        /// </summary>
        private void AddDetail(string pSendCode, string pProductCode, string pProductName, string pUnit, string pSize,
            int pAmount, decimal pSellPrice, int pPremiumID, string pSuitCode, int pSuitRowNo, bool costForOrder)
        {
            SendDetail sendDetailData = new SendDetail();
            sendDetailData.Add(pSendCode, pProductCode, pProductName, pUnit, pSize, pAmount,
                pSellPrice, pPremiumID, pSuitCode, pSuitRowNo);
        }

        /// <summary>
        /// Inserts one suit row per DataRow under the current mSendCode. The SuitRowNo, SuitCode,
        /// SuitName, VPrice and Price columns must exist, and the numeric columns go through
        /// Convert.
        /// </summary>
        public void AddSuit(DataTable dtSendSuit)
        {
            foreach (DataRow dr in dtSendSuit.Rows)
            {
                AddSuit(mSendCode, Convert.ToInt32(dr["SuitRowNo"]), dr["SuitCode"].ToString(),
                    dr["SuitName"].ToString(), Convert.ToDecimal(dr["VPrice"]), Convert.ToDecimal(dr["Price"]));
            }
        }

        /// <summary>
        /// Creates a fresh SendDetail for each suit row inserted.
        /// </summary>
        private void AddSuit(string pSendCode, int pSuitRowNo, string pSuitCode,
            string pSuitName, decimal pVPrice, decimal pPrice)
        {
            SendDetail sendDetailData = new SendDetail();
            sendDetailData.AddSuit(pSendCode, pSuitRowNo, pSuitCode, pSuitName, pVPrice, pPrice);
        }

        /// <summary>
        /// The condition string goes to the data layer as-is; it is not escaped here.
        /// </summary>
        public DataSet ListChangeToSend(string condition)
        {
            return mSendFormData.SearchChangeToSend(condition);
        }

        /// <summary>
        /// Returns the first table of the detail listing for the current mSendCode.
        /// </summary>
        public DataTable GetStatDetail()
        {
            SendDetail sendDetailData = new SendDetail();
            return sendDetailData.ListByChangeOut(mSendCode).Tables[0];
        }

        /// <summary>
        /// Sends the current mSendCode and mOutStockCode and returns the data layer's integer
        /// result; neither value is checked here.
        /// </summary>
        public int SendChangeOut()
        {
            return mSendFormData.ChangeOutSend(mSendCode, mOutStockCode);
        }

        //--------------------------------------------------------------
        //发货单查询
        //--------------------------------------------------------------
        public DataSet Search(string condition)
        {
            // The condition text goes through unchanged and the whole DataSet is returned.
            return mSendFormData.Search(condition);
        }
        /// <summary>
        /// The data layer reports the total record and page counts through out parameters, and they
        /// are copied into mPage so the caller can read them after the call.
        /// </summary>
        public DataSet SearchByPage(string condition)
        {
            int records;
            int pages;
            DataSet ds = mSendFormData.SearchByPage(condition,
                mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        public DataTable ListByOutStockCode()
        {
            // Lists the send forms for the current mOutStockCode and returns the first table of
            // the result.
            return mSendFormData.ListByOutstockCode(mOutStockCode).Tables[0];
        }

        //--------------------------------------------------------------
        //锁定发货单(隐藏原发货单)
        //--------------------------------------------------------------
        public void SetSentStatus()
        {
            // Writes SendStatus.sent, which is 2, as the status of the current send code.
            mSendFormData.UpdateStatus(
                mSendCode,(int)SendStatus.sent);
        }

        //--------------------------------------------------------------
        //查询要支付的换货金额
        //--------------------------------------------------------------
        public DataTable GetChangeUnpay(long orderCode)
        {
            // Queries by the order code passed in, not by mFormCode, and returns the first table.
            return mSendFormData.GetChangeUnpay(orderCode).Tables[0];
        }

        //--------------------------------------------------------------
        //查看发货单详细信息
        //--------------------------------------------------------------
        public void View()
        {
            // Loads the row for mSendCode into the properties. When no row comes back, every
            // property keeps its previous value.
            SqlDataReader tmpReader = mSendFormData.View(this.mSendCode);
            if (tmpReader.Read())
            {
                this.SendCode = tmpReader["SendCode"].ToString();
                this.FormCode = Convert.ToInt64(tmpReader["FormCode"]);
                this.NoticeCode = tmpReader["NoticeCode"].ToString();
                // FormType is read as text and parsed by Enum.Parse, which accepts numeric
                // strings: "2" gives change. A number with no named member, such as "5", still
                // parses to an unnamed enum value.
                this.SendTypeEnum = (EnumSendType)Enum.Parse(typeof(EnumSendType), tmpReader["FormType"].ToString());
                this.MoneyType = tmpReader["MoneyType"].ToString();
                // Math.Round with two digits uses round-half-to-even by default, so 1.005 becomes
                // 1.00 and 1.015 becomes 1.02.
                this.Price = Math.Round(Convert.ToDecimal(tmpReader["Price"]), 2);
                this.PayedPrice = Math.Round(Convert.ToDecimal(tmpReader["PayedPrice"]), 2);
                this.Extra = Math.Round(Convert.ToDecimal(tmpReader["Extra"]), 2);
                this.Addressee = tmpReader["Addressee"].ToString();
                this.Province = tmpReader["Province"].ToString();
                this.City = tmpReader["City"].ToString();
                this.Area = tmpReader["Area"].ToString();
                this.Address = tmpReader["Address"].ToString();
                this.Postalcode = tmpReader["Postalcode"].ToString();
                this.Phone = tmpReader["Phone"].ToString();
                this.MobilePhone = tmpReader["MobilePhone"].ToString();
                // Convert.ToBoolean takes the bit column's boxed bool; a DBNull here would throw.
                this.CallBefore = Convert.ToBoolean(tmpReader["CallBefore"]);
                this.ReceiveTime = tmpReader["ReceiveTime"].ToString();
                this.NeedInvoice = Convert.ToBoolean(tmpReader["NeedInvoice"]);
                this.TransferID = tmpReader["TransferID"].ToString();
                this.PaymentTypeID = tmpReader["PaymentTypeID"].ToString();
                this.OutStockCode = tmpReader["OutStockCode"].ToString();
                this.Status = Convert.ToInt32(tmpReader["Status"]);
                this.CreateTime = Convert.ToDateTime(tmpReader["CreateTime"]);
                this.HouseCode = tmpReader["HouseCode"].ToString();
                this.ReturnsCode = tmpReader["ReturnsCode"].ToString();
                this.Remark = tmpReader["Remark"].ToString();
                this.TransferWay = tmpReader["TransferWay"].ToString();
                this.PaymentType = tmpReader["PaymentType"].ToString();
                // SendTime is the only column checked for DBNull, so it is the one nullable column
                // this method handles.
                this.mSendTime = tmpReader["SendTime"] != DBNull.Value ? tmpReader["SendTime"].ToString() : "";
                this.mUserID = Convert.ToInt32(tmpReader["UserID"]);
                this.mUserName = tmpReader["UserName"].ToString();
                this.mExpressCompanyName = tmpReader["CompanyName"].ToString();
            }
            // The reader is closed whether or not a row was found, which releases the
            // connection-bound reader before the method returns.
            tmpReader.Close();
            tmpReader.Dispose();
        }

        public void ViewByOrderNo()
        {
            // Looks up the send form by mFormCode and the integer value of mSendTypeEnum and reads
            // only the first row. Unlike View, it does not load TransferWay, PaymentType or
            // ExpressCompanyName, so those keep whatever values they had before.
            SqlDataReader tmpReader = mSendFormData.ViewByOrderNo(this.mFormCode, (int)this.mSendTypeEnum);
            if (tmpReader.Read())
            {
                this.SendCode = tmpReader["SendCode"].ToString();
                this.FormCode = Convert.ToInt64(tmpReader["FormCode"]);
                this.NoticeCode = tmpReader["NoticeCode"].ToString();
                this.SendTypeEnum = (EnumSendType)Enum.Parse(typeof(EnumSendType), tmpReader["FormType"].ToString());
                this.MoneyType = tmpReader["MoneyType"].ToString();
                this.Price = Math.Round(Convert.ToDecimal(tmpReader["Price"]), 2);
                this.PayedPrice = Math.Round(Convert.ToDecimal(tmpReader["PayedPrice"]), 2);
                this.Extra = Math.Round(Convert.ToDecimal(tmpReader["Extra"]), 2);
                this.Addressee = tmpReader["Addressee"].ToString();
                this.Province = tmpReader["Province"].ToString();
                this.City = tmpReader["City"].ToString();
                this.Area = tmpReader["Area"].ToString();
                this.Address = tmpReader["Address"].ToString();
                this.Postalcode = tmpReader["Postalcode"].ToString();
                this.Phone = tmpReader["Phone"].ToString();
                this.MobilePhone = tmpReader["MobilePhone"].ToString();
                this.CallBefore = Convert.ToBoolean(tmpReader["CallBefore"]);
                this.ReceiveTime = tmpReader["ReceiveTime"].ToString();
                this.NeedInvoice = Convert.ToBoolean(tmpReader["NeedInvoice"]);
                this.TransferID = tmpReader["TransferID"].ToString();
                this.PaymentTypeID = tmpReader["PaymentTypeID"].ToString();
                this.OutStockCode = tmpReader["OutStockCode"].ToString();
                this.Status = Convert.ToInt32(tmpReader["Status"]);
                this.CreateTime = Convert.ToDateTime(tmpReader["CreateTime"]);
                this.HouseCode = tmpReader["HouseCode"].ToString();
                this.ReturnsCode = tmpReader["ReturnsCode"].ToString();
                this.Remark = tmpReader["Remark"].ToString();
                this.mSendTime = tmpReader["SendTime"] != DBNull.Value ? tmpReader["SendTime"].ToString() : "";
                this.mUserID = Convert.ToInt32(tmpReader["UserID"]);
                this.mUserName = tmpReader["UserName"].ToString();
            }
            tmpReader.Close();
            tmpReader.Dispose();
        }

        //--------------------------------------------------------------
        //根据出库单获得发货单号
        //--------------------------------------------------------------
        public static string GetSendCode(string outCode, long formCode)
        {
            // Static, so it needs no instance state. It creates its own data object and looks up
            // the send code by outstock code and order code.
            SendFormData sendFormData = new SendFormData();
            return sendFormData.GetSendCode(outCode, formCode);
        }

        /// <summary>
        /// [追加发货]
        /// </summary>
        public int SendAppend()
        {
            // Both the send code and the outstock code must be non-empty; either one missing
            // throws before the database is touched.
            if (string.IsNullOrEmpty(this.mSendCode))
            {
                throw (new Exception("SenCode can't be null"));
            }
            if (string.IsNullOrEmpty(this.mOutStockCode))
            {
                throw (new Exception("OutStockCode can't be null"));
            }
            return mSendFormData.SendAppend(this.mSendCode, this.mOutStockCode);
        }

        /// <summary>
        /// [检查是否可修改]
        /// </summary>
        public bool CanCostForOrder()
        {
            // Throws when no send code is set, otherwise returns the data layer's yes/no answer
            // for that send code.
            if (string.IsNullOrEmpty(this.mSendCode))
            {
                throw (new Exception("SenCode can't be null"));
            }
            return mSendFormData.CanCostForOrder(this.mSendCode);
        }

        /// <summary>
        /// [作废发货]
        /// [import]
        /// </summary>
        public void CancelOut(string remark)
        {
            // Needs a send code; the remark goes to the data layer together with it.
            if (string.IsNullOrEmpty(this.mSendCode))
            {
                throw (new Exception("SenCode can't be null"));
            }
            mSendFormData.CancelOut(this.mSendCode, remark);
        }

        /// <summary>
        /// 获取订单的所有发货单记录
        /// [import]
        /// </summary>
        public DataSet GetAllSend()
        {
            // The default FormCode of 0 fails this check, so FormCode must be set to a positive
            // value before the call.
            if (this.mFormCode <= 0)
            {
                throw (new Exception("FormCode must above zero"));
            }
            return mSendFormData.GetAllSend(this.mFormCode);
        }

        /// <summary>
        /// 获取订单的所有发货单记录
        /// [import]
        /// </summary>
        public DataSet GetAllSendForReturn()
        {
            // Same positive FormCode rule as GetAllSend, but it calls the data layer's
            // return-oriented query.
            if (this.mFormCode <= 0)
            {
                throw (new Exception("FormCode must above zero"));
            }
            return mSendFormData.GetAllSendForReturn(this.mFormCode);
        }

        /// <summary>
        /// 修改换货发货单
        /// </summary>
        public void Edit(decimal price, decimal paid, decimal extra, string transferID, string paymentTypeID,
            string phone, string mobile, string receiveTime, bool callBefore, string remark, string addressee, string address,
            string postalCode, decimal premiumPartPrice)
        {
            // Rejects an empty send code, then sends every field passed in to update the current
            // send form.
            if (string.IsNullOrEmpty(mSendCode))
            {
                throw new Exception("空的发货单号");
            }
            mSendFormData.Edit(this.mSendCode, price, paid, extra, transferID, paymentTypeID, phone, mobile,
                receiveTime, callBefore, remark, addressee, address, postalCode, premiumPartPrice);
        }

        /// <summary>
        /// Clears the detail rows stored for the current send code through a new SendDetail; an
        /// empty send code throws.
        /// </summary>
        public void ClearDetail()
        {
            if (string.IsNullOrEmpty(mSendCode))
            {
                throw new Exception("空的发货单号");
            }
            SendDetail sendDetailData = new SendDetail();
            sendDetailData.Clear(this.mSendCode);
        }

        public void PayForChange(string paymentID, string bank, decimal sum,
            string cardNo, string inputMan, string ip)
        {
            // Passes the current mSendCode unchecked together with the payment details.
            mSendFormData.PayForChange(this.mSendCode, paymentID, bank, sum,
                cardNo, inputMan, ip);
        }

        public bool GetBackForChange(decimal sum, string remark, string inputMan, string ip)
        {
            // Returns the data layer's boolean result for the refund-style entry on the current
            // send code.
            return mSendFormData.GetBackForChange(this.mSendCode, sum, remark, inputMan, ip);
        }

        public DataTable ListDetailByCondition
            (string productCode, bool checkTime, DateTime beginTime, DateTime endTime,
             string houseCode
            )
        {
            SendDetail sendDetailData = new SendDetail();
            DataSet ds = sendDetailData.ListDetailByCondition
                (
                    productCode, checkTime, beginTime, endTime, houseCode
                );
            // Returns null instead of an empty table when Common.DataSetIsEmpty reports the
            // DataSet as empty, so callers must check for null.
            return Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        public DataTable StatDetailBySendCodeArray(ArrayList arrSendCode)
        {
            SendDetail sendDetailData = new SendDetail();
            // Takes the send codes as an ArrayList and uses the same null-on-empty rule as
            // ListDetailByCondition.
            DataSet ds = sendDetailData.StatDetailBySendCodeArray(arrSendCode);
            return Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        public void UpdateStatus()
        {
            // Writes whatever mStatus holds, so set Status, or call GetStatus or View, before
            // this.
            mSendFormData.UpdateStatus(this.mSendCode, this.mStatus);
        }

        public DataTable GetOrdersInfoBySendCodeArray(ArrayList sendCodeList)
        {
            // Returns null when the DataSet is empty, otherwise the first table.
            DataSet ds = mSendFormData.GetOrdersInfoBySendCodeArray(sendCodeList);
            return Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }


        #region 配送时间
        public void GetStatus()
        {
            // Reads through the SendCode property and overwrites mStatus with the stored value.
            this.mStatus = mSendFormData.GetStatus(this.SendCode);
        }
        public int UpdateDistributeStatus(string oper, string ip,string log)
        {
            // Sends the current send code, DistributeStatus, DistributeRemark, the operator, the
            // IP and the log text, and returns the data layer's integer result.
            return mSendFormData.UpdateDistributeStatus(this.SendCode, this.mDistributeStatus,
                this.mDistributeRemark, oper, ip, log);
        }

        public DataTable GetForFinancy(DateTime beginTime, DateTime endTime,
            int stationID, DeliverStatus deliverStatus)
        {
            // The DeliverStatus enum is passed as its integer, for example success as 3.
            return mSendFormData.GetForFinancy(beginTime, endTime, stationID,
                (int)deliverStatus).Tables[0];
        }

        public DataTable GetDeliverReport
            (
            DateTime timeBegin, DateTime timeEnd, int stationID, SendForm.EnumSendType sendType
            )
        {
            // The send type is converted to its integer (1, 2 or 3) before the report query runs.
            return mSendFormData.GetDeliverReport
                (
                    timeBegin, timeEnd, stationID, (int)sendType
                ).Tables[0];
        }

        public void UpdateDeliverMan()
        {
            // Assigns DeliverMan to the current send code.
            mSendFormData.UpdateDeliverMan(this.mSendCode, this.mDeliverMan);
        }
        public void CancelDeliverMan()
        {
            // Sends only the current send code to the data layer.
            mSendFormData.CancelDeliverMan(this.mSendCode);
        }

        public DataTable GetGathered(DateTime beginTime, DateTime endTime, int stationID)
        {
            // Returns the first table for the time range and station.
            return mSendFormData.GetGathered(beginTime, endTime, stationID).Tables[0];
        }

        public DataTable GetDeliverManInfo(string orderNoList)
        {
            // The order numbers go through as one string.
            return mSendFormData.GetDeliverManInfo(orderNoList).Tables[0];
        }
        #endregion

        #region 换货配送相关
        /// <summary>
        /// Builds a SQL WHERE clause for exchange send forms that are being picked, then pages
        /// through the View_SendForm view using mPage. The paymentFlag, distributed and location
        /// arguments each add more filters.
        /// </summary>
        public DataTable GetChangeForDistribute
            (string houseID, string area, string city, string province, DateTime beginTime, DateTime endTime, int paymentFlag, bool distributed)
        {
            // FormType=2 is EnumSendType.change. Because DATEDIFF in seconds measures from
            // UpdateTime to the given time, the two tests keep rows where UpdateTime lies between
            // the begin time and the end time, both ends included.
            string condition = " WHERE FormType=2 "
                + " and  Status={0} AND HouseCode='{1}' "
                + " AND Datediff(s,UpdateTime,'{2}')<=0 and Datediff(s,UpdateTime,'{3}')>=0";
            // The status is ChangeSendStatus.picking, which is 1. The house code is escaped, and
            // the DateTime values are formatted by string.Format's default ToString under the
            // current culture.
            condition = string.Format(condition,
                (int)SendForm.ChangeSendStatus.picking, EscapeSql(houseID), beginTime, endTime);
            // Flag 0 keeps rows matching any of three tests: PaymentTypeID '01', TransferID '04',
            // or PayedPrice at least Price. Flag 1 keeps only the first two tests, and any other
            // flag keeps only the paid test.
            if (paymentFlag == 0)//非货到付款，或者已经付款的货到付款
            {
                condition += " AND ( PaymentTypeID='01' " +
                    " or TransferID='04' " +
                    " or  PayedPrice>=Price) ";
            }
            else if (paymentFlag == 1)//货到付款
            {
                condition += " AND ( PaymentTypeID='01' " +
                    " or TransferID='04' " +
                    " ) ";
            }
            else//已经付款的
            {
                condition += " AND   PayedPrice>=Price ";
            }

            // An express company ID of 0 means none is assigned, so distributed = true keeps only
            // rows that already have a company.
            if (distributed)
            {
                condition += " and ExpressCompanyID>0 ";
            }
            else
            {
                condition += " and ExpressCompanyID=0";
            }

            // Only the most specific location is used: area when it is longer than one character,
            // otherwise city, otherwise province. For example, area "A" with city "Shanghai"
            // filters by city.
            if (area.Length > 1)
            {
                condition += " AND Area='" + EscapeSql(area) + "'";
            }
            else if (city.Length > 1)
            {
                condition += " AND City='" + EscapeSql(city) + "'";
            }
            else if (province.Length > 1)
            {
                condition += " AND Province='" + EscapeSql(province) + "'";
            }
            int records;
            int pages;
            // Pages the selected columns of View_SendForm ordered by CreateTime, using mPage's
            // size and number, then copies the totals back into mPage.
            DataSet ds = DAL.Common.PagingByCondition
                ("SendCode,FormCode,Address,PaymentType,TransferWay,CreateTime,ExpressCompanyID,CompanyName", "View_SendForm",
                "order by CreateTime ",
                condition, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Returns null when the DataSet holds no tables.
            return ds.Tables.Count>0?ds.Tables[0]:null;
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside its SQL string literal; "O'Neil"
            // becomes "O''Neil". Null returns null.
            return value == null ? null : value.Replace("'", "''");
        }

        public void UpdateExpressCompany(ArrayList sendCodeList, int expressCompanyID)
        {
            // Assigns one express company to every send code in the list in a single data-layer
            // call.
            mSendFormData.UpdateExpressCompany(sendCodeList, expressCompanyID);
        }

        public DataTable PagingForAllocate(
            DateTime beginTime, DateTime endTime, int expressCompanyID)
        {
            // The shared mPage object is passed through to the data layer along with the filters.
            return mSendFormData.PagingForAllocate(beginTime, endTime,
                expressCompanyID, mPage);
        }

        public DataTable PagingAllocated(DateTime beginTime, DateTime endTime,
            int expressCompanyID, string deliverMan)
        {
            // Filters by express company and deliverer, and passes the shared mPage object
            // through.
            return mSendFormData.PagingAllocated(beginTime, endTime,
                expressCompanyID, deliverMan, mPage);
        }

        public DataTable PagingForGathering(DateTime beginTime, DateTime endTime,
            int expressCompanyID, DeliverStatus distributeStatus,string deliverMan)
        {
            // The DeliverStatus filter is sent as its integer together with mPage.
            return mSendFormData.PagingForGathering(beginTime, endTime,
                expressCompanyID, (int)distributeStatus,deliverMan, mPage);
        }

        public DataTable PagingExpireOrders(DateTime beginTime, DateTime endTime,
            int stationID)
        {
            // Pages by time range and station with the shared mPage object.
            return mSendFormData.PagingExpireOrders(beginTime, endTime,
                stationID,mPage);
        }
        #endregion

        #region 促销
        public int GetCountByFormCode(string condition)
        {
            // The condition string is passed through unchanged, and the method returns the data
            // layer's count.
            return mSendFormData.GetCountByFormCode(condition);
        }

        public DataSet GetCodeByFormCode()
        {
            // Queries by the instance's mFormCode, not by a parameter.
            return mSendFormData.GetCodeByFormCode(mFormCode);
        }
   
        #endregion
        #endregion
    }
}
