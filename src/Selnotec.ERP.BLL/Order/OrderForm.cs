/*
 * Holds one order in memory and connects it to the order data layer. Load methods (View,
 * ViewForCheck, ViewDistribute, GetDetailTable) fill the fields from readers and DataSets, and
 * create, modify, status and payment methods send those fields back. Nearly every instance method
 * is keyed on mFormCode and returns early or throws while it is 0 or less. The OrderInfo-based
 * paths (Create(OrderInfo,int), Modify, the second OrderDefeasanceAndReCreate) follow one
 * sequence: spread the order-level discount over the details, insert or update inside a unit of
 * work, then write logs, take payments and save a snapshot after that unit completes. The
 * data-access objects are static fields shared by all instances and replaced by every constructor,
 * and the log object mLog is reused, so log text and operator can carry over from one call to the
 * next on the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using System.Xml.Serialization;
using System.IO;

using Common.Logging;

using Selnotec.Card;
using Selnotec.ERP.BLL.Customer;
using Selnotec.ERP.BLL.GiftCard;
using Selnotec.ERP.BLL.Order.AfterSales;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL;
using Selnotec.ERP.DAL.Order;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.ERP.Model.Order;

using Selnotec.Common;
using Selnotec.Services.Order;
using OrderLog = Selnotec.ERP.BLL.Order.OrderLog;
using Selnotec.Services;
using SnapshotTimePoint = Selnotec.Services.Order.DTO.SnapshotTimePoint;
using Selnotec.Services.Marketing;
using Selnotec.Domain.Repository;

namespace Selnotec.ERP.BLL.Order {
    /// <summary>
    /// 订单业务对象
    /// </summary>
    public class OrderForm {
        /// <summary>
        /// 订单号的长度
        /// </summary>
        private const int FormNoLength = 12;

        #region 支付方式编码
        /// <summary>
        /// Payment-type codes, compared as strings against PaymentTypeID and
        /// OrderPaymentInfo.TypeId. BalanceCode sends a payment to PayByBalance in DoPay. CardCode,
        /// GiftCashCode and DmCode are the three codes IsCardPay treats as card payments when paid
        /// amounts move between orders.
        /// </summary>
        public const string CODCode = "01";
        public const string ChinaBankCode = "02";
        public const string AlipayCode = "03";
        public const string PostCode = "04";
        public const string CardCode = "05";
        public const string BalanceCode = "06";
        public const string GiveCode = "07";
        public const string GiftCashCode = "08";
        public const string QuickMoneyCode = "09";
        public const string DmCode = "10";
        public const string TenPayCode = "14";
        public const string PhoneCmbChina = "20";
        #endregion

        #region 配送方式编码
        /// <summary>
        /// Delivery-type codes, compared against TransferID. In both OrderDefeasanceAndReCreate
        /// overloads, PinyouCode makes the new order use ExpressCompany.PostOfficeID.
        /// ListUnD2DTransfer filters on the literals '01' and '04', which are the same values as
        /// D2DCode and HurryCode.
        /// </summary>
        public const string D2DCode = "01";
        public const string PinyouCode = "03";
        public const string HurryCode = "04";
        public const string PaidD2D = "05";
        #endregion

        /// <summary>
        /// 团购最低金额
        /// </summary>
        public const decimal GROUP_PURCHASE_MINPRICE = 1000;

        #region 成员
        /// <summary>
        /// Used by SaveOrderSnapshot and by the second OrderDefeasanceAndReCreate to record errors
        /// they catch and do not rethrow.
        /// </summary>
        private readonly ILog logger = LogManager.GetLogger(typeof(OrderForm));

        #region 服务对象
        /// <summary>
        /// Resolved from the service locator once per instance, when the field initializer runs.
        /// SaveOrderSnapshot uses the snapshot service; the VIP-area service keeps the
        /// points-for-freight record in step in DoAfterNewOrderCreated, Modify and the second
        /// OrderDefeasanceAndReCreate.
        /// </summary>
        private readonly ISnapshotService snapshotService = ServiceLocator.GetService<ISnapshotService>();
        private readonly IVipMemberAreaService vipMemberAreaService = ServiceLocator.GetService<IVipMemberAreaService>();
        #endregion

        #region 枚举
        /// <summary>
        /// 订单状态
        /// </summary>
        public enum StatusEnum {
            /// <summary>
            /// 等待系统处理
            /// </summary>
            WaitSys = -7,
            /// <summary>
            /// 拒收入库 值为-6
            /// </summary>
            Refuse = -6,
            /// <summary>
            /// 已作废 值为-5
            /// </summary>
            Recycle = -5,
            /// <summary>
            /// 缺库存 值为-4
            /// </summary>
            NoStock = -4,
            /// <summary>
            /// 待核 值为-2
            /// </summary>
            Wait = -2,
            /// <summary>
            /// 无效 值为-1
            /// </summary>
            Cancel = -1,
            /// <summary>
            /// 未审 值为0
            /// </summary>
            Unsure = 0,
            /// <summary>
            /// 有效 值为1
            /// </summary>
            Sure = 1,
            /// <summary>
            /// 待支付 值为10
            /// </summary>
            WaitPay = 10,
            /// <summary>
            /// 订单已有效待调拨
            /// </summary>
            WaitRedeploy = 11,
            /// <summary>
            /// 已分配  值为12
            /// </summary>
            SetExpress = 12,
            /// <summary>
            /// 已打印 值为2
            /// </summary>
            Printed = 2,
            /// <summary>
            /// 已配货 值为3
            /// </summary>
            Picked = 3,
            /// <summary>
            /// 已打包 值为4
            /// </summary>
            Packed = 4,
            /// <summary>
            ///已出库 值为5
            /// </summary>
            OutStock = 5,
            /// <summary>
            /// 配送在途 值为6
            /// </summary>
            SendOut = 6,
            /// <summary>
            /// 已入站 值为20
            /// </summary>
            EnterStation = 20,
            /// <summary>
            /// 已分配配送员 值为21
            /// </summary>
            SetDeliverMan = 21,
            /// <summary>
            /// 已送出 值为22
            /// </summary>
            OutStation = 22,
            /// <summary>
            /// 送达失败 值为23
            /// </summary>
            SendFailed = 23,
            ///<summary>
            ///拒收 值为24
            /// </summary>
            CustomerRefuse = 24,
            /// <summary>
            /// 送达成功 值为25
            /// </summary>
            SendSuccess = 25
        }

        /// <summary>
        /// 订单类型
        /// </summary>
        public enum TypeEnum {
            /// <summary>
            /// 网上单 值为2
            /// </summary>
            Net = 2,
            /// <summary>
            /// 电话单 值为1
            /// </summary>
            Phone = 1,
        }
        /// <summary>
        /// 单据类型
        /// </summary>
        public enum VoucherType {
            /// <summary>
            /// 普通订单 值为1
            /// </summary>
            common = 1,
            /// <summary>
            /// 换货订单 值为2
            /// </summary>
            change = 2,
            /// <summary>
            /// 补发订单 值为3
            /// </summary>
            resend = 3
        }
        /// <summary>
        /// 团购订单状态
        /// </summary>
        public enum GroupPurchaseState{
            /// <summary>
            /// AuditGroupPurchase stores these values through GetHashCode, which gives the
            /// underlying int. GetGroupPurchaseStateDescription names 0, 1 and -1 and returns an
            /// empty string for none (-2).
            /// </summary>
            none = -2,
            unhandle = 0,
            pass = 1,
            deny = -1
        }
        #endregion

        /// <summary>
        /// Every paging method reads PageSize and PageNo from this object and writes the total
        /// Records and Pages back into it, so callers read the totals here after the call.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        #region 字段
        /// <summary>
        /// These five data objects are static, and each constructor assigns new instances to them.
        /// All OrderForm objects therefore share the set made by the most recent constructor, and
        /// the static OnSiteExchangEnd needs at least one constructor to have run first.
        /// </summary>
        private static DAL.Order.OrderForm mOrderFormData ;//订单数据对象
        private static TransferData mTransferData;//配送方式数据对象
        private static PaymentsData mPaymentsData;//支付方式数据对象
        private static Selnotec.ERP.DAL.Order.InvoiceType mInvoiceTypeData;//发票类型数据对象
        private static OrderPromotionData orderPromotionData;//订单促销数据对象
        private static Selnotec.ERP.DAL.Config configData;//配置数据对象
        /// <summary>
        /// Receives the suit rows in Create, but only after the detail rows were stored with
        /// success.
        /// </summary>
        private OrderSuit mOrderSuit = new OrderSuit();//订单套装数据对象
        /// <summary>
        /// Detail data object whose FormCode, ProductCode, SuitCode and SuitRowNo act as
        /// parameters. GetDetail, GetDetailList and UpdateDetailSellPrice set them just before each
        /// call.
        /// </summary>
        private OrderDetail mOrderDetail;//订单明细数据对象
        /// <summary>
        /// 0 or less means no order is loaded. Create, the View methods, AddLog(long, ...) and
        /// AuditGroupPurchase set it, and DoAfterNewOrderCreated sets it through FormCode.
        /// </summary>
        private long mFormCode;//订单编号
        private int mUserID;//会员编号
        private string mUserName;//会员名称
        private string mUserTrueName;//会员真实姓名
        private int mUserType;//会员类型
        private string mUserTypeName;//会员类型
        /// <summary>
        /// Public field that DrToObj sets; a null column gives false.
        /// </summary>
        public bool mIsBlacklist = false;//会员是否黑名单 1 是 0 否
        private string mMoneyType;//帐户类型
        private decimal mPrice;//价格
        private int mPoints = 0;//积分
        private decimal mTotalPrice;//总价
        private decimal mPaidPrice = 0;//已付金额
        private string mAddressee;//收货人
        private string mProvince;//省
        private string mCity;//市
        private string mArea;//区
        private string mAddress;//地址
        private string mPostalcode;//邮政编码
        private string mPhone;//联系电话
        private string mMobilePhone;//手机
        /// <summary>
        /// Starts as "01", so a new order sent through Create without a TransferID carries that
        /// code.
        /// </summary>
        private string mTransferID = "01";//配送方式编码
        private string mTransferWay;//配送方式
        private decimal mTransferPrice;//运费
        private decimal mAdditionalPrice = 0;//附加费
        private decimal mPackageSum = 0;//包裹附加费
        private decimal mCiXiu = 0;//刺绣
        private decimal mZhiBan = 0;//制版
        private bool mCallBefore;//送货前电话联系
        private string mReceiveTime = "白天";//送货时间
        private DateTime mPostTime;//下单时间
        private DateTime mUpdateTime;//更新时间
        private DateTime mDeliverTime;//送货时间
        private DateTime mFinishTime;//完成时间
        /// <summary>
        /// Besides loading, ChangeStatus(out ...) overwrites it with the status read from the
        /// database before deciding anything.
        /// </summary>
        private StatusEnum mStatus;//订单状态
        private string mStatusName;//订单状态字符串
        /// <summary>
        /// Defaults to Phone. mFormTypeName is filled only through the FormType setter.
        /// </summary>
        private TypeEnum mFormType = TypeEnum.Phone;//订单类型
        private string mFormTypeName;//订单类型字符串
        private string mInvoiceTitle;//发票抬头
        private string mInvoiceType;//发票类型编码
        private string mComment;//备注
        private string mEmail;//Email地址
        private string mPaymentTypeID;//支付方式编码
        private string mPaymentType;//支付方式
        private bool mIsCasing = false ;//是否需要包装盒 0 不需要 1 需要
        private string mWords;//包装祝福语
        private string mCSNo;//客服编号
        private string mCSName;//客服名称
        private bool mNeedInvoice;//是否需要发票
        private string mSysInvoiceNo;//系统发票号
        private string mTaxInvoiceNo;//税务发票号
        private string mHouseCode;//库房编码
        private string mMediaCode;//媒体编码
        private string mMediaName;//媒体名称
        private int mWebSource;//网站订单来源
        private string mCountryID;//国家编码 即派送类型
        private int isMcDonald = 0;//是否pos机订单
        /// <summary>
        /// Reused for every log write on this instance. Several methods append with += and most
        /// keep Operater and IP, so text and operator set for one write can reach the next.
        /// </summary>
        private OrderLog mLog;//订单日志
        private DataTable mLogTable;//订单日志集
        private ThirdExpress.OrderThirdPartylog thirdPartylog;//订单第三方配合日志
        private DataTable thirdPartylogTable;//订单第三方配合日志集
        /// <summary>
        /// Each of these three initializers reads a static frame property that builds a new
        /// DataTable, so the tables share columns but no rows or instance.
        /// </summary>
        private DataTable mDetailDataTable = DetailTableFrame;//订单明细集
        private DataTable mAllDetailTable = DetailTableFrame;
        private DataTable mSuitTable = SuitTableFrame;
        /// <summary>
        /// Shared payment object. IsUsedCard*, Pay(out), CalculatePaid and ListValidPay first stamp
        /// mFormCode onto it, so after any of them it points at this order.
        /// </summary>
        private OrderPayment mPayment;//订单支付对象
        private bool mIsModify = false;//订单是否修改
        private int mAfterSales; //订单是否为售后订单
        private int mExpressCompanyID = 0;//配送公司编号
        private string mExpressCompanyName;//配送公司名称
        private decimal mPremiumPartPrice = 0;//保费
        private string mWebSourceUserName;//网站订单来源相应淘宝账户
        /// <summary>
        /// List form of the details. GetDetailList and DetailTableToList replace it with a new
        /// list, and the list-based create methods throw when it is empty.
        /// </summary>
        private List<OrderDetailInfo> mDetail=new List<OrderDetailInfo>();//订单明细集 
        private string mGeterMan;//接单人
        private string mPickManName;//拣货人
        private string mPackManName;//打包人
        private string mOutStockManName;//出库人
        private DateTime mPayTime;//付款时间
        private DateTime mDistributeTime;//分单时间
        private DateTime mPrintTime;//打印时间
        private DateTime mPickTime;////拣货时间
        private DateTime mPackTime;//打包时间
        private DateTime mOutStockTime;//出库时间
        private DateTime mEnterStationTime;//入站时间
        private string mDeliverMan;//送货员
        private string mDeliverManName;//送货员姓名
        private string mDeliverMobile;//送货员手机
        private DateTime mSetDeliverManTime;//分配送货员时间
        private DateTime mOutStationTime;//出站时间
        private int mDeliverTimes;//送货次数
        private DateTime mDeliverCompleteTime;//送达时间
        private bool mIsFreeze;//冻结 false 否 true 是
        private decimal mUnCashSum = 0;//未报单量
        private string mSendCode = "0";//线下派送点ID
        /// <summary>
        /// Total order points. Create passes it to the data layer; DrToObj and ViewDistribute load
        /// it.
        /// </summary>
        private int allPoints = 0;//订单总积分
        private int userLevelID;//用户类型等级
        #endregion

        #region 属性
        /// <summary>
        /// 分页信息
        /// </summary>
        public PagingInfo PageInfo {
            get { return mPage; }
            set { mPage = value; }
        }

        /// <summary>
        /// 订单编号
        /// </summary>
        public long FormCode {
            get { return mFormCode; }
            set { mFormCode = value; }
        }
        /// <summary>
        /// 会员编号
        /// </summary>
        public int UserID {
            get { return mUserID; }
            set { mUserID = value; }
        }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string UserName {
            get { return mUserName; }
            set { mUserName = value; }
        }
        /// <summary>
        /// 会员是否黑名单
        /// </summary>
        public bool IsBlacklist {
            get { return mIsBlacklist; }
        }
        /// <summary>
        /// 用户来源类型
        /// </summary>
        public UserSourceType UserSourceType {
            // Builds a new Users object from mUserID on every read and returns its SourceType;
            // nothing is cached here.
            get { return new Users { UserID = this.mUserID }.SourceType; }
        }
        /// <summary>
        /// 会员真实姓名
        /// </summary>
        public string UserTrueName {
            get { return mUserTrueName; }
            set { mUserTrueName = value; }
        }
        /// <summary>
        /// 会员类型
        /// </summary>
        public int UserType {
            get { return mUserType; }
            set { mUserType = value; }
        }
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string UserTypeName {
            get { return mUserTypeName; }
            set { mUserTypeName = value; }
        }
        /// <summary>
        /// 帐户类型
        /// </summary>
        public string MoneyType {
            get { return mMoneyType; }
            set { mMoneyType = value; }
        }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price {
            get { return mPrice; }
            set { mPrice = value; }
        }
        /// <summary>
        /// 积分
        /// </summary>
        public int Point {
            get { return this.mPoints; }
            set { this.mPoints = value; }
        }
        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal PaidPrice {
            get { return mPaidPrice; }
            set { mPaidPrice = value; }
        }
        /// <summary>
        /// 收货人
        /// </summary>
        public string Addressee {
            get { return mAddressee; }
            set { mAddressee = value; }
        }
        /// <summary>
        /// 送货省
        /// </summary>
        public string Province {
            get { return mProvince; }
            set { mProvince = value; }
        }
        /// <summary>
        /// 送货市
        /// </summary>
        public string City {
            get { return mCity; }
            set { mCity = value; }
        }
        /// <summary>
        /// 送货区
        /// </summary>
        public string Area {
            get { return mArea; }
            set { mArea = value; }
        }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address {
            get { return mAddress; }
            set { mAddress = value; }
        }
        /// <summary>
        /// 邮政编码
        /// </summary>
        public string Postalcode {
            get { return mPostalcode; }
            set { mPostalcode = value; }
        }
        /// <summary>
        /// 固话
        /// </summary>
        public string Phone {
            get { return mPhone; }
            set { mPhone = value; }
        }
        /// <summary>
        /// 手机
        /// </summary>
        public string MobilePhone {
            get { return mMobilePhone; }
            set { mMobilePhone = value; }
        }
        /// <summary>
        /// 配送方式编码
        /// </summary>
        public string TransferID {
            get { return mTransferID; }
            set { mTransferID = value; }
        }
        /// <summary>
        /// 配送方式
        /// </summary>
        public string TransferWay {
            get { return mTransferWay; }
            set { mTransferWay = value; }
        }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal TransferPrice {
            get { return mTransferPrice; }
            set { mTransferPrice = value; }
        }
        /// <summary>
        /// 附加费
        /// </summary>
        public decimal AdditionalPrice {
            get { return mAdditionalPrice; }
            set { mAdditionalPrice = value; }
        }
        /// <summary>
        /// 包装盒费用
        /// </summary>
        public decimal PackageSum {
            get { return mPackageSum; }
            set { mPackageSum = value; }
        }
        /// <summary>
        /// 刺绣费
        /// </summary>
        public decimal CiXiu {
            get { return mCiXiu; }
            set { mCiXiu = value; }
        }
        /// <summary>
        /// 制版费
        /// </summary>
        public decimal ZhiBan {
            get { return mZhiBan; }
            set { mZhiBan = value; }
        }
        /// <summary>
        /// 送货前联系
        /// </summary>
        public bool CallBefore {
            get { return mCallBefore; }
            set { mCallBefore = value; }
        }
        /// <summary>
        /// 送货时间
        /// </summary>
        public string ReceiveTime {
            get { return mReceiveTime; }
            set { mReceiveTime = value; }
        }
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime PostTime {
            get { return mPostTime; }
            set { mPostTime = value; }
        }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime {
            get { return mUpdateTime; }
            set { mUpdateTime = value; }
        }
        /// <summary>
        /// 送单时间
        /// </summary>
        public DateTime DeliverTime {
            get { return mDeliverTime; }
            set { mDeliverTime = value; }
        }
        /// <summary>
        /// 完成时间
        /// </summary>
        public DateTime FinishTime {
            get { return mFinishTime; }
            set { mFinishTime = value; }
        }
        /// <summary>
        /// 订单状态
        /// </summary>
        public StatusEnum Status {
            get { return mStatus; }
            // The setter keeps mStatusName in step through StatusShow. DrToObj writes the field
            // directly and takes the name from the StatusName column, so the two can use different
            // wording for the same status.
            set { mStatus = value; mStatusName = StatusShow(mStatus); }
        }
        /// <summary>
        /// 订单状态字符串名称，来自DB
        /// </summary>
        public string StatusName {
            get { return mStatusName; }
            set { mStatusName = value; }
        }
        /// <summary>
        /// 发票抬头
        /// </summary>
        public string InvoiceTitle {
            get { return mInvoiceTitle; }
            set { mInvoiceTitle = value; }
        }
        /// <summary>
        /// 发票类型编码
        /// </summary>
        public string InvoiceType {
            get { return mInvoiceType; }
            set { mInvoiceType = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Comment {
            get { return mComment; }
            set { mComment = value; }
        }
        /// <summary>
        /// Email地址
        /// </summary>
        public string Email {
            get { return mEmail; }
            set { mEmail = value; }
        }
        /// <summary>
        /// 支付方式编码
        /// </summary>
        public string PaymentTypeID {
            get { return mPaymentTypeID; }
            set { mPaymentTypeID = value; }
        }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PaymentType {
            get { return mPaymentType; }
            set { mPaymentType = value; }
        }
        /// <summary>
        /// 是否需要包装盒
        /// </summary>
        public bool IsCasing {
            get { return mIsCasing; }
            set { mIsCasing = value; }
        }
        /// <summary>
        /// 包装盒祝福语
        /// </summary>
        public string Words {
            get { return mWords; }
            set { mWords = value; }
        }
        /// <summary>
        /// 订单类型
        /// </summary>
        public TypeEnum FormType {
            get { return mFormType; }
            // Any value other than Net, including an undefined number cast to TypeEnum, gets the
            // phone label.
            set { 
                mFormType = value; 
                if (mFormType == TypeEnum.Net) {
                    mFormTypeName = "网上";
                } else {
                    mFormTypeName = "电话";
                }
            }
        }
        /// <summary>
        /// 订单类型字符串
        /// </summary>
        public string FormTypeName {
            get { return mFormTypeName; }
        }
        /// <summary>
        /// 客服编号
        /// </summary>
        public string CSNo {
            get { return mCSNo; }
            set { mCSNo = value; }
        }
        /// <summary>
        /// 客服名称
        /// </summary>
        public string CSName {
            get { return mCSName; }
            set { mCSName = value; }
        }
        /// <summary>
        /// 是否需要发票
        /// </summary>
        public bool NeedInvoice {
            get { return mNeedInvoice; }
            set { mNeedInvoice = value; }
        }
        /// <summary>
        /// 系统发票号
        /// </summary>
        public string SysInvoiceNo {
            get { return mSysInvoiceNo; }
            set { mSysInvoiceNo = value; }
        }
        /// <summary>
        /// 税务发票号
        /// </summary>
        public string TaxInvoiceNo {
            get { return mTaxInvoiceNo; }
            set { mTaxInvoiceNo = value; }
        }
        /// <summary>
        /// 库房编码
        /// </summary>
        public string HouseCode {
            get { return mHouseCode; }
            set { mHouseCode = value; }
        }
        /// <summary>
        /// 媒体编码
        /// </summary>
        public string MediaCode {
            get { return mMediaCode; }
            set { mMediaCode = value; }
        }
        /// <summary>
        /// 媒体名称
        /// </summary>
        public string MediaName {
            get { return this.mMediaName; }
            set { this.mMediaName = value; }
        }
        /// <summary>
        /// 网站订单来源编码
        /// </summary>
        public int WebSource {
            get { return this.mWebSource; }
            set { this.mWebSource = value; }
        }
        /// <summary>
        /// 国家编码
        /// </summary>
        public string CountryID {
            get { return mCountryID; }
            set { mCountryID = value; }
        }

        /// <summary>
        /// 是否pos机订单
        /// </summary>
        public int IsMcDonald {
            get { return isMcDonald; }
            set { isMcDonald = value; }
        }
        /// <summary>
        /// 订单明细集
        /// </summary>
        public DataTable DetailDataTable {
            get { return mDetailDataTable; }
            set { mDetailDataTable = value; }
        }
        
        /// <summary>
        /// 订单明细集(含批次)
        /// </summary>
        public DataTable AllDetailTable {
            get { return mAllDetailTable; }
            set { mAllDetailTable = value; }
        }
        /// <summary>
        /// 订单套装集
        /// </summary>
        public DataTable SuitTable {
            get { return mSuitTable; }
            set { mSuitTable = value; }
        }
        /// <summary>
        /// 应付的总价
        /// </summary>
        public decimal TotalPrice {
            // Derived on each read and never stored. Example: Price 100, TransferPrice 10,
            // AdditionalPrice 5 gives 115. PremiumPartPrice and PackageSum are not included.
            get { return mPrice + mTransferPrice + mAdditionalPrice; }
        }
        /// <summary>
        /// 订单日志
        /// </summary>
        public OrderLog Log {
            get { return mLog; }
        }
        /// <summary>
        /// 订单日志集
        /// </summary>
        public DataTable LogTable {
            get { return mLogTable; }
        }
        /// <summary>
        /// 订单第三方配合日志
        /// </summary>
        public ThirdExpress.OrderThirdPartylog ThirdPartylog {
            get { return thirdPartylog; }
        }
        /// <summary>
        /// 订单第三方配合日志集
        /// </summary>
        public DataTable ThirdPartylogTable {
            get { return thirdPartylogTable; }
        }
        /// <summary>
        /// 支付信息对象
        /// </summary>
        public OrderPayment Payment {
            get { return mPayment; }
            set { mPayment = value; }
        }
        /// <summary>
        /// 订单是否修改
        /// </summary>
        public bool IsModify {
            get { return mIsModify; }
            set { mIsModify = value; }
        }
        /// <summary>
        /// 订单是否用卡
        /// </summary>
        public decimal IsUsedCard {
            get {
                // Returns 0 when no order is loaded. Otherwise it stamps mFormCode onto the shared
                // payment object before asking it, so the object refers to this order afterwards.
                // The four properties after this one follow the same pattern, each calling the
                // matching OrderPayment method.
                if (mFormCode <= 0) return 0;
                this.mPayment.FormCode = this.mFormCode;
                return this.mPayment.IsUsedCard();
            }
        }
        /// <summary>
        /// 订单是否用卡A
        /// </summary>
        public decimal IsUsedCardA {
            get {
                if (mFormCode <= 0) return 0;
                this.mPayment.FormCode = this.mFormCode;
                return this.mPayment.IsUsedCardA();
            }
        }
        /// <summary>
        /// 订单是否用卡B
        /// </summary>
        public decimal IsUsedCardB {
            get {
                if (mFormCode <= 0) return 0;
                this.mPayment.FormCode = this.mFormCode;
                return this.mPayment.IsUsedCardB();
            }
        }
        /// <summary>
        /// 订单是否用卡B2[爱服卡]
        /// </summary>
        public decimal IsUsedCardB2 {
            get {
                if (mFormCode <= 0) return 0;
                this.mPayment.FormCode = this.mFormCode;
                return this.mPayment.IsUsedCardB2();
            }
        }
        /// <summary>
        /// 订单是否用卡C
        /// </summary>
        public decimal IsUsedCardC {
            get {
                if (mFormCode <= 0) return 0;
                this.mPayment.FormCode = this.mFormCode;
                return this.mPayment.IsUsedCardC();
            }
        }
        /// <summary>
        /// 是否客服处理过订单
        /// </summary>
        public int AfterSales {
            get { return mAfterSales; }
        }
        /// <summary>
        /// 配送公司编号
        /// </summary>
        public int ExpressCompanyID {
            get { return mExpressCompanyID; }
            set { mExpressCompanyID = value; }
        }
        /// <summary>
        /// 配送公司名称
        /// </summary>
        public string ExpressCompanyName {
            // Read-only here; only DrToObj and ViewDistribute fill it, from the CompanyName
            // column.
            get { return mExpressCompanyName; }
        }
        /// <summary>
        /// 保费
        /// </summary>
        public decimal PremiumPartPrice
        {
            get { return mPremiumPartPrice; }
            set { mPremiumPartPrice = value; }
        }
        /// <summary>
        /// 网站订单来源帐户名
        /// </summary>
        public string WebSourceUserName {
            get { return mWebSourceUserName; }
        }
        /// <summary>
        /// 订单明细列表，可更新
        /// </summary>
        public List<OrderDetailInfo> DetailList {
            // Returns the live list, not a copy, so edits by callers reach CalculateDetailDiscount
            // and the list-based create methods. GetDetailList and DetailTableToList replace the
            // list, so references taken earlier stop tracking it.
            get { return mDetail; }
        }
        /// <summary>
        /// 接单人
        /// </summary>
        public string GeterMan {
            get { return mGeterMan; }
            set { mGeterMan = value; }
        }
        /// <summary>
        /// 拣货人
        /// </summary>
        public string PickManName {
            get { return mPickManName; }
            set { mPickManName = value; }
        }
        /// <summary>
        /// 打包人
        /// </summary>
        public string PackManName {
            get { return mPackManName; }
            set { mPackManName = value; }
        }
        /// <summary>
        /// 出库人
        /// </summary>
        public string OutStockManName {
            get { return mOutStockManName; }
            set { mOutStockManName = value; }
        }
        /// <summary>
        /// 付款时间
        /// </summary>
        public DateTime PayTime {
            get { return mPayTime; }
            set { mPayTime = value; }
        }
        /// <summary>
        /// 分单时间
        /// </summary>
        public DateTime DistributeTime {
            get { return mDistributeTime; }
            set { mDistributeTime = value; }
        }
        /// <summary>
        /// 打印时间
        /// </summary>
        public DateTime PrintTime {
            get { return mPrintTime; }
            set { mPrintTime = value; }
        }
        /// <summary>
        /// 拣货时间
        /// </summary>
        public DateTime PickTime {
            get { return mPickTime; }
            set { mPickTime = value; }
        }
        /// <summary>
        /// 打包时间
        /// </summary>
        public DateTime PackTime {
            get { return mPackTime; }
            set { mPackTime = value; }
        }
        /// <summary>
        /// 出库时间
        /// </summary>
        public DateTime OutStockTime {
            get { return mOutStockTime; }
            set { mOutStockTime = value; }
        }
        /// <summary>
        /// 入站时间
        /// </summary>
        public DateTime EnterStationTime {
            get { return mEnterStationTime; }
            set { mEnterStationTime = value; }
        }
        /// <summary>
        /// 送货员
        /// </summary>
        public string DeliverMan {
            get { return mDeliverMan; }
            set { mDeliverMan = value; }
        }
        /// <summary>
        /// 送货员姓名
        /// </summary>
        public string DeliverManName {
            get { return mDeliverManName; }
        }
        /// <summary>
        /// 送货员手机
        /// </summary>
        public string DeliverMobile {
            get { return mDeliverMobile; }
        }
        /// <summary>
        /// 分配送货员时间
        /// </summary>
        public DateTime SetDeliverManTime {
            get { return mSetDeliverManTime; }
            set { mSetDeliverManTime = value; }
        }
        /// <summary>
        /// 出站时间
        /// </summary>
        public DateTime OutStationTime {
            get { return mOutStationTime; }
            set { mOutStationTime = value; }
        }
        /// <summary>
        /// 送货次数
        /// </summary>
        public int DeliverTimes {
            get { return mDeliverTimes; }
            set { mDeliverTimes = value; }
        }
        /// <summary>
        /// 送达时间
        /// </summary>
        public DateTime DeliverCompleteTime {
            get { return mDeliverCompleteTime; }
            set { mDeliverCompleteTime = value; }
        }
        /// <summary>
        /// 冻结
        /// </summary>
        public bool IsFreeze {
            // Filled by DrToObj and ViewForCheck; a null column gives false.
            get { return mIsFreeze; }
        }
        /// <summary>
        /// 未报单量
        /// </summary>
        public decimal UnCashSum {
            get { return mUnCashSum; }
        }
        /// <summary>
        /// Area identifier passed to Create, ModifyForOPS and the on-site and replacement creators;
        /// IsPos also checks it.
        /// </summary>
        private string mAreaID;

        /// <summary>
        /// 地区ID
        /// </summary>
        public string AreaID {
            get { return mAreaID; }
            set { mAreaID = value; }
        }

        /// <summary>
        /// Defaults to 1. DrToObj unboxes the OrderType column straight to byte, so that column
        /// must come back as a byte-sized value or the cast throws.
        /// </summary>
        private byte orderType = 1;

        /// <summary>
        /// 订单类型
        /// </summary>
        public byte OrderType {
            get { return orderType; }
            set { orderType = value; }
        }

        private long prevOrder;
        /// <summary>
        /// 换货订单的原订单号
        /// </summary>
        public long PrevOrder {
            get { return prevOrder; }
            set { prevOrder = value; }
        }

        private string returnsCode;
		/// <summary>
		/// 退换货单号，用于售后"换货确认"后的处理
		/// </summary>
    	public string ReturnsCode {
			get { return returnsCode; }
			set { returnsCode = value; }
		}

        /// <summary>
        /// Passed to Create, ModifyForOPS and GetSendByStatus; DrToObj loads it.
        /// </summary>
        private int mSendHouseSign;
        /// <summary>
        /// 1 副库房发货(针对华东物流部订单，订单来源到副库房发货，此时配送方式一定为下级物流部的单号)
        /// </summary>
    	public int SendHouseSign {
            get { return mSendHouseSign; }
			set { mSendHouseSign = value; }
		}

        /// <summary>
        /// Loaded by DrToObj and passed to GetSendByStatus to pick which dispatch list to read.
        /// </summary>
        private int mTransferStatus;
        /// <summary>
        /// 判断是否 需要调拨
        /// 1为 正常的本库房发货
        /// 2为 其它库房如C库 发单去B库，将货jian/bao好后直接派送（配送单号为物流部ID+订单号后9位）
        /// 3为 其它库房如C库 发单去B库，将货jian/bao好发回C库，再由C库 派送（配送单号为物流部ID+订单号后9位）
        /// </summary>
        public int TransferStatus
        {
            get { return mTransferStatus; }
            set { mTransferStatus = value; }
        }

        private decimal mWeight = 0;
        /// <summary>
        /// 记录包裹重量
        /// </summary>
        public decimal Weight
        {
            get { return mWeight; }
            set { mWeight = value; }
        }

        /// <summary>
        /// 线下派送点ID
        /// </summary>
        public string SendCode {
            // Defaults to "0" and is replaced only by DrToObj.
            get { return mSendCode; }
        }

        /// <summary>
        /// When this is non-empty, CreateOnSiteOrder and both CreateReplacementOrder overloads
        /// write it as a second log entry after the creation entry.
        /// </summary>
        private string mPriceModifiedLog;
        /// <summary>
        /// 用于暂时保存价格修改日志
        /// </summary>
        public string PriceModifiedLog {
            get { return mPriceModifiedLog; }
            set { mPriceModifiedLog = value; }
        }

        /// <summary>
        /// DrToObj loads it, with null treated as 0. The value 2 drives IsOnSite and the
        /// OnSiteBalance lookup.
        /// </summary>
        private byte replacementType;
        /// <summary>
        /// 换货方式(0-退货重发 1-货到换货 2-上门换货)
        /// </summary>
        public byte ReplacementType {
            get { return replacementType; }
            set { replacementType = value; }
        }

        /// <summary>
        /// DrToObj sets it through GetOnSiteExchange, so it stays 0 unless replacementType is 2.
        /// </summary>
        private decimal onSiteBalance = 0;
        /// <summary>
        /// 补差支付金额或商战应付金额
        /// </summary>
        public decimal OnSiteBalance {
            get { return onSiteBalance; }
            set { onSiteBalance = value; }
        }

        /// <summary>
        /// 是否上门换货
        /// </summary>
        public bool IsOnSite {
            // DrToObj uses the same test, replacementType == 2, to decide whether to fetch the
            // on-site amount.
            get { return replacementType == 2; }
        }

		private string boxNo;
		/// <summary>
		/// 分箱Id
		/// </summary>
		public string BoxNo {
            get { return boxNo; }
			set { boxNo = value; }
		}

        /// <summary>
        /// Passed to both CreateReplacementOrder overloads.
        /// </summary>
        private bool isReturnVirtualAccount = false;
        /// <summary>
        /// 是否多余金额进虚拟账户
        /// </summary>
        public bool IsReturnVirtualAccount {
            get { return isReturnVirtualAccount; }
            set { isReturnVirtualAccount = value; }
        }

        private bool mIsGroupPurchase = false;
        /// <summary>
        /// 是否团购订单
        /// </summary>
        public bool IsGroupPurchase {
            // Set by DrToObj when the GPState column holds an int. A database null gives false.
            get { return mIsGroupPurchase; }
        }

        private string groupPurchaseDesc;
        /// <summary>
        /// 团购订单标记
        /// </summary>
        public string GroupPurchaseDesc {
            get { 
                // Reading this writes the field when IsGroupPurchase is true. Example: a group
                // order with CiXiu 30 returns ",团购订单(需刺绣)". A non-group order returns whatever was
                // last assigned, with the suffix added when CiXiu is above 0.
                if(IsGroupPurchase) groupPurchaseDesc = ",团购订单"; 
                if (CiXiu > 0) return groupPurchaseDesc + "(需刺绣)";
                return groupPurchaseDesc;
            }
            set { groupPurchaseDesc = value; }
        }

        /// <summary>
        /// 是否积分兑现金活动是否可用
        /// </summary>
        public bool IsPos {
            get {
                // Any exception from the area lookup is swallowed and reported as false. AreaID is
                // passed as it stands, null included.
                try {
                    Area ar = new Area();
                    return ar.IsPos(this.mAreaID);
                } catch { return false; }

            } 
        }

        /// <summary>
        /// Create inserts these rows against the new order code; ClearAndAddDetail replaces the
        /// stored set.
        /// </summary>
        private List<OrderPromotionInfo> promotionList = new List<OrderPromotionInfo>();
        public List<OrderPromotionInfo> PromotionList {
            get { return promotionList; }
            set { promotionList = value; }
        }

        /// <summary>
        /// 用户类型等级
        /// </summary>
        public int UserLevelID {
            get { return userLevelID; }
        }

        /// <summary>
        /// 订单总积分
        /// </summary>
        public int AllPoints {
            get { return allPoints; }
            set { allPoints = value; }
        }

        /// <summary>
        /// 订单明细表结构
        /// </summary>
        public static DataTable DetailTableFrame {
            get {
                // Builds a fresh, empty table on every read. Column order matters: GetDetailTable
                // adds suit rows by position, filling the first ten columns from ProductCode to
                // IsSpe.
                DataTable dt = new DataTable();
                dt.Columns.Add("ProductCode", typeof(string));
                dt.Columns.Add("ProductName", typeof(string));
                dt.Columns.Add("Unit", typeof(string));
                dt.Columns.Add("OrderAmount", typeof(int));
                dt.Columns.Add("SellPrice", typeof(decimal));
                dt.Columns.Add("Size", typeof(string));
                dt.Columns.Add("SuitCode", typeof(string));
                dt.Columns.Add("SuitRowNo", typeof(int));
                dt.Columns.Add("TotalPrice", typeof(decimal));
                dt.Columns.Add("IsSpe", typeof(bool));
                dt.Columns.Add("Points", typeof(int));
                dt.Columns.Add("TotalPoints", typeof(int));
                dt.Columns.Add("PresentPoint", typeof(int));
                dt.Columns.Add("ProductType", typeof(string));
                dt.Columns.Add("SellPriceOriginal", typeof(decimal));
                dt.Columns.Add("ChangeReasons", typeof(string));
                dt.Columns.Add("SelfType", typeof(string));
                dt.Columns.Add("Discount", typeof(decimal));
                return dt;
            }
        }

        /// <summary>
        /// 订单套装表结构
        /// </summary>
        public static DataTable SuitTableFrame {
            get {
                // Fresh, empty table on every read. Merge in GetDetailTable keeps only these five
                // columns.
                DataTable dt = new DataTable();
                dt.Columns.Add("SuitRowNo", typeof(int));
                dt.Columns.Add("SuitCode", typeof(string));
                dt.Columns.Add("SuitName", typeof(string));
                dt.Columns.Add("VPrice", typeof(decimal));
                dt.Columns.Add("Price", typeof(decimal));
                return dt;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 构造函数
        /// </summary>
        public OrderForm() {
            // Replaces the static data objects shared by all instances and gives this instance new
            // detail, log, third-party log and payment objects.
            mOrderFormData = new DAL.Order.OrderForm();
            mTransferData = new TransferData();
            mPaymentsData = new PaymentsData();
            mInvoiceTypeData = new Selnotec.ERP.DAL.Order.InvoiceType();
            mOrderDetail = new OrderDetail();
            mLog = new OrderLog();
            thirdPartylog = new ThirdExpress.OrderThirdPartylog();
            mPayment = new OrderPayment();
            configData = new Selnotec.ERP.DAL.Config();
            orderPromotionData = new OrderPromotionData();
        }

        /// <summary>
        /// 根据订单号构造并加载订单
        /// </summary>
        /// <param name="pFormCode">订单号</param>
        public OrderForm(long pFormCode) : this() {
            // If no row exists, View sets mUserID to 0 but keeps mFormCode, so callers test UserID
            // to see whether the order was found.
            mFormCode = pFormCode;
            View();
        }

        /// <summary>
        /// 解析订单号
        /// </summary>
        /// <param name="s"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static bool TryParseOrderNumber(string s, out long orderNo) {
            // Needs a non-null string of exactly FormNoLength (12) characters. "000000000123"
            // gives 123 and true. "-00000000001" parses to -1 and is rejected. Non-numeric text
            // makes TryParse leave 0, which also gives false with orderNo reset to 0.
            orderNo = 0;
            if (s.Length != FormNoLength) {
                return false;
            }
            long.TryParse(s, out orderNo);
            if (orderNo <= 0) {
                orderNo = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取订单类型
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        static public string GetTypeName(int typeID) {
            // Uses TypeEnum's values, 1 phone and 2 net. Note the label "网站" here differs from the
            // "网上" set by the FormType setter.
            string result = string.Empty;
            switch(typeID) {
                case 1 :
                    result = "电话";
                    break;
                case 2 :
                    result = "网站";
                    break;
                default :
                    result = string.Empty;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取单据类型名称 普通订单，换货订单，补发订单
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public static string GetVoucherTypeName(byte typeID) {
            // Matches the VoucherType values 1 to 3; any other byte gives an empty string.
            switch (typeID) { 
                case 1:
                    return "普通订单";
                case 2:
                    return "换货订单";
                case 3:
                    return "补发订单";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 获取团购审核状态
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static string GetGroupPurchaseStateDescription(int state) {
            // Covers the values stored by AuditGroupPurchase; anything else, including none (-2),
            // gives an empty string.
            string result = string.Empty;
            switch (state) {
                case 0:
                    result = "未审核";
                    break;
                case 1:
                    result = "审核通过";
                    break;
                case -1:
                    result = "审核未通过";
                    break;
            }
            return result;
        }

        /// <summary>
        /// 插入一个订单
        /// </summary>
        public void Create() {
            // 0 as the old order code means the new order has no predecessor.
            Create(0);
        }

        /// <summary>
        /// 插入一个订单 作废原订单生成新订单使用
        /// </summary>
        /// <param name="oldOrder">原订单号</param>
        public void Create(long oldOrder) {
            // The check uses mAllDetailTable, the batch-level detail table, because that table is
            // what gets stored; mDetailDataTable is not consulted.
            if (this.mAllDetailTable.Rows.Count <= 0) {
                throw new Exception("订单明细列表不能为空");
            }
            // The status goes in as mStatus.GetHashCode(), which for an enum is its underlying
            // int, for example Sure gives 1. The call returns the new order code, and 0 or less
            // means nothing was created.
            this.mFormCode = mOrderFormData.Create(this.mUserID, this.mUserName, this.mUserTrueName, this.mUserType, this.mAddressee, this.mProvince, this.mCity, this.mArea, this.mAddress, this.mPostalcode, this.mPhone, this.mMobilePhone, this.mTransferID, this.mTransferPrice, this.mAdditionalPrice, this.mCallBefore, this.mReceiveTime, this.mStatus.GetHashCode(), this.mNeedInvoice, this.mInvoiceTitle, this.mInvoiceType, this.mSysInvoiceNo, this.mTaxInvoiceNo, this.mComment, this.mEmail, this.mPaymentTypeID, this.mPaymentType, this.mIsCasing, this.mWords, this.mCSNo, this.mCSName, this.mHouseCode, this.mMediaCode, this.mTransferWay, this.mIsModify, this.mExpressCompanyID, this.mPrice, this.mPremiumPartPrice, allPoints, this.mAreaID, oldOrder, this.mSendHouseSign);
            // write the log
            if (this.mFormCode > 0) {
                // Suit rows and the creation log are written only when the detail insert reports
                // success. Promotions below are inserted whenever an order code came back.
                if (this.mOrderDetail.Add(this.mFormCode, this.mAllDetailTable)) {//新增一个订单明细
                    this.mOrderSuit.Add(this.mFormCode, this.mSuitTable);
                    this.mLog.FormCode = this.mFormCode;
                    // Appends rather than assigns, so text a caller already put in Log.LogTxt
                    // stays in front of the creation message.
                    this.mLog.LogTxt += " 创建订单，状态为：" + StatusShow(this.mStatus);
                    this.mLog.Add();
                }
                orderPromotionData.Insert(mFormCode, promotionList);
            } 
        }

        /// <summary>
        /// 插入一个订单 作废原订单生成新订单使用
        /// </summary>
        /// <param name="oldOrder">原订单号</param>
        /// <param name="isMustReturnMoneyToProductCard">金额不足退款到卡时，是否强制让卡减成负数而使用该卡已有的金额</param>
        public void Create(long oldOrder, int isMustReturnMoneyToProductCard) {
            // Same flow as Create(long). Note the data-layer overload takes a different argument
            // order: allPoints comes last, after isMustReturnMoneyToProductCard.
            if (this.mAllDetailTable.Rows.Count <= 0) {
                throw new Exception("订单明细列表不能为空");
            }
            this.mFormCode = mOrderFormData.Create(this.mUserID, this.mUserName, this.mUserTrueName, this.mUserType, this.mAddressee, this.mProvince, this.mCity, this.mArea, this.mAddress, this.mPostalcode, this.mPhone, this.mMobilePhone, this.mTransferID, this.mTransferPrice, this.mAdditionalPrice, this.mCallBefore, this.mReceiveTime, this.mStatus.GetHashCode(), this.mNeedInvoice, this.mInvoiceTitle, this.mInvoiceType, this.mSysInvoiceNo, this.mTaxInvoiceNo, this.mComment, this.mEmail, this.mPaymentTypeID, this.mPaymentType, this.mIsCasing, this.mWords, this.mCSNo, this.mCSName, this.mHouseCode, this.mMediaCode, this.mTransferWay, this.mIsModify, this.mExpressCompanyID, this.mPrice, this.mPremiumPartPrice, this.mAreaID, oldOrder, this.mSendHouseSign, isMustReturnMoneyToProductCard, allPoints);
            if (this.mFormCode > 0) {
                if (this.mOrderDetail.Add(this.mFormCode, this.mAllDetailTable)) {//新增一个订单明细
                    this.mOrderSuit.Add(this.mFormCode, this.mSuitTable);
                    this.mLog.FormCode = this.mFormCode;
                    // OrderDefeasanceAndReCreate presets Log.LogTxt, Operater and IP on the new
                    // order, so this append produces one entry naming both the source order and
                    // the new status.
                    this.mLog.LogTxt += " 创建订单，状态为：" + StatusShow(this.mStatus);
                    this.mLog.Add();
                }
                orderPromotionData.Insert(mFormCode, promotionList);
            }
        }

        /// <summary>
        /// 根据原订单创建订单
        /// </summary>
        public bool CreateByOld(int iIndex, long loldOrder, string strCSNo, string strCSName, string strIp) {
            bool result = false;
            // The data layer copies the old order itself and receives 1 as its first argument.
            // Only a positive returned code counts as success.
            this.mFormCode = mOrderFormData.CreateByOld(1, loldOrder, strCSNo, strCSName, strIp);
            if (this.mFormCode > 0) {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 插入一个订单(统一事务控制版）
        /// </summary>
        public void Create(OrderInfo orderInfo, int isMustReturnMoneyToProductCard)
        {
            //获取OrderForm（订单） OrderID
            mOrderFormData.GenerateOrderId(orderInfo);
            //订单详细信息 订单快照 收货人信息 订单时间等几个表信息插入
            InsertWholeOrder(orderInfo, isMustReturnMoneyToProductCard);

            // Runs after InsertWholeOrder's unit of work has completed, so the log, payments and
            // snapshot are not part of that unit. An exception here comes after the insert has
            // finished.
            DoAfterNewOrderCreated(orderInfo);
        }

        /// <summary>
        /// 创建订单成功之后，后续处理，目前主要包括记录日志、订单支付、保存快照
        /// </summary>
        /// <param name="orderInfo"></param>
        private void DoAfterNewOrderCreated(OrderInfo orderInfo)
        {
            // An order without an id was not inserted, so nothing follows.
            if (orderInfo.Id <= 0)
            { 
                return ;
            }
            
            // From here on this instance refers to the new order.
            this.FormCode = orderInfo.Id;

            //若用户先使用了积分抵运费优惠，再改订单金额使运费不能积分抵充时需将抵充记录转到新订单上
            if (orderInfo.IsPointsEqualFreight1500)
            {
                vipMemberAreaService.SetPointToTranFormCodeAndDecUserPoint(orderInfo.UserID, orderInfo.Id);
            }

            // Payments run before the snapshot so the snapshot holds the PaidSum that DoPay
            // raised. The log runs first while order.Logs still holds the creation entries.
            DoLog(orderInfo);
            DoPay(orderInfo);
            // The two time-point flags are OR-ed into one value.
            SaveOrderSnapshot(orderInfo, SnapshotTimePoint.OrderCreated | SnapshotTimePoint.MultiCreated);
        }

        /// <summary>
        /// 订单详细信息 订单快照 收货人信息 订单时间等几个表信息插入
        /// </summary>
        /// <param name="orderInfo"></param>
        /// <param name="isMustReturnMoneyToProductCard"></param>
        private void InsertWholeOrder(OrderInfo orderInfo, int isMustReturnMoneyToProductCard)
        {
            // Spreading the discount happens before the unit of work starts, so the inserted
            // details already carry their share of the order-level discount.
            ValidateOrderInfo(orderInfo);
            CalculateDetailOddmentDiscount(orderInfo);
            // Complete is reached only when Insert returns normally; an exception leaves the using
            // block without it.
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                mOrderFormData.Insert(orderInfo, isMustReturnMoneyToProductCard);
                w.Complete();
            }
        }

        public void SaveOrderSnapshot(OrderInfo orderInfo, SnapshotTimePoint timePoint)
        {
            // The DTO is built outside the try, so a conversion failure reaches the caller. Only
            // failures of the save call fall into the file fallback.
            var snapshotDto = OrderSnapshotConverter.OrderInfoToSnapshotDTO(orderInfo, timePoint);
            try
            {
                this.snapshotService.Save(snapshotDto);
            }
            catch (Exception ex)
            {
                // On save failure the DTO is written as XML to OrderSnapshot\<ticks>.xml under the
                // application base directory, and the path is logged. The exception is not
                // rethrown. An error while serializing or writing the file inside this block still
                // propagates.
                string name = DateTime.Now.Ticks.ToString();
                string folder = string.Format(@"{0}OrderSnapshot\",AppDomain.CurrentDomain.BaseDirectory);
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                
                string file = string.Format("{0}{1}.xml", folder, name);
                this.logger.Error(string.Format("保存订单快照失败,订单快照暂存于{0}", file), ex);

                XmlSerializer ser = new XmlSerializer(typeof(Selnotec.Services.Order.DTO.SnapshotDTO));
                using (StringWriter writer = new StringWriter())
                {
                    ser.Serialize(writer, snapshotDto);
                    var data = writer.ToString();
                    File.AppendAllText(file, data);
                }
            }
        }

        /// <summary>
        /// 记录订单日志
        /// </summary>
        /// <param name="order"></param>
        /// <param name="text"></param>
        public void WriteLog(OrderInfo order, string text) {
            // Uses a new OrderLog, so mLog's text, operator and IP are left untouched.
            OrderLog info = new OrderLog() {FormCode=order.Id,LogTxt=text };
            info.Add();
        }

        /// <summary>
        /// 创建换货出库单订单
        /// </summary>
        ///<param name="order">客服录入的换货订单</param>
        ///<param name="refundToVirtualAccount">是否将差额退到虚拟账户</param>
        public void CreateSwapOrder(SwapOrder order, bool refundToVirtualAccount) {
            // Lines for the same product and suit are merged before anything is stored, so the new
            // order carries one line per product.
            MergeDetails(order);
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                mOrderFormData.CreateSwapOrder(order);
                // Round-trips order.Status through its int value and a string to get StatusEnum,
                // then names it with StatusShow.
                WriteLog(order, string.Format(" 创建订单，状态为：{0}", StatusShow(((StatusEnum)System.Enum.Parse(typeof(StatusEnum), order.Status.GetHashCode().ToString())))));
                //是否将差价退到用户虚拟账户
                if (refundToVirtualAccount)
                {
                    //价格计算放到销售出库单录入此处仅作为退款用
                    decimal payment = mOrderFormData.PayForSwapOrder(order);
                    // A refund is allowed when the order has no notice id, or when no change order
                    // exists yet for that notice.
                    bool flag = (string.IsNullOrEmpty(order.NoticeId) || !this.ExistsChangeOrder(order.NoticeId));
                    // The test subtracts DiscountSum, but the amount credited is the whole
                    // payment. Example: payment 120 and DiscountSum 20 give 100 > 0, so 120 is
                    // credited to the user's balance.
                    if (payment - order.SumInfo.DiscountSum > 0 && flag)
                    {
                        Bank bank = new Bank { UserID = order.UserID };
                        bank.SetUserMoney(payment, "系统", string.Empty, "换货差价产生退款");
                    }
                }
                else
                {
                    // Without a refund to the account, a Refund record is created on the new order
                    // for the computed payment, with the operator named as its handler.
                    decimal payment = mOrderFormData.PayForReplacementNoRefund(order);
                    AfterSales.Refund refundInfo = new AfterSales.Refund() { FormCode = order.Id };
                    refundInfo.Create(order.OperatorInfo.CsNo, order.OperatorInfo.CsName, payment, order.OperatorInfo.CsName, string.Empty);
                }
                // The cross-reference goes onto the original order's log; both log writes share
                // the unit of work with the order insert.
                WriteLog(order.OriginalOrder, string.Format("录入换货出库单，对应的新订单号为：{0}", order.Id));
                w.Complete();
            }
        }

        /// <summary>
        /// 已优惠商品合并购物明细
        /// </summary>
        /// <param name="order"></param>
        private void MergeDetails(SwapOrder order) {
            // Example: rows A×1 and A×2 with the same SuitCode. The first row finds the second,
            // the second becomes A×3, and the first is removed. When the loop reaches A×3, its
            // only match is already marked, so it stays.
            List<OrderDetailInfo> toRemove = new List<OrderDetailInfo>(); //要移除的购物明细
            foreach (OrderDetailInfo item1 in order.Details) {
                // Only the row being merged away is filtered; suit items and gifts can still be
                // targets that receive amounts.
                if (item1.IsSuitItem || item1.IsLargess) continue;
                foreach (OrderDetailInfo item2 in order.Details) {
                    // Skipping rows already marked for removal stops an amount from flowing back
                    // into a row that will be dropped.
                    if (item1 != item2 && item1.SuitCode == item2.SuitCode && item1.ProductCode == item2.ProductCode && !toRemove.Contains(item2)) {
                        toRemove.Add(item1);
                        //合并到大号件
                        item2.OrderAmount += item1.OrderAmount;
                        toRemove.Add(item1);
                        break;
                    }
                }
            }
            //删除指定的购物明细
            foreach (OrderDetailInfo item in toRemove) {
                // Removal waits until both loops are done because changing a List inside foreach
                // over it throws InvalidOperationException.
                order.Details.Remove(item);
            }
        }

        private static void ValidateOrderInfo(OrderInfo order)
        {
            if (order == null)
                throw new ArgumentNullException("order");
        }

        /// <summary>
        /// 计算明细的订单级优惠
        /// </summary>
        /// <param name="order"></param>
        public void CalculateDetailOddmentDiscount(OrderInfo order)
        {
            // Example: details 100×1 and 50×2 with no discounts, and an order DiscountSum of 30.
            // finalPriceSum is 200 and oddment is 30. The shares are 15 and 7.5 per unit, which
            // sum to 15 + 15 = 30, so no remainder is left.
            decimal finalPriceSum = 0;//计算购物明细的最终实际销售价格的和
            decimal discountSum = 0;
            foreach (OrderDetailInfo detail in order.Details)
            {
                discountSum += detail.Discount * detail.OrderAmount;
                finalPriceSum += detail.FinalSellPrice * detail.OrderAmount;

            }
            // The part of the order discount the details do not yet carry. Zero or negative means
            // nothing is spread.
            decimal oddment = order.SumInfo.DiscountSum - discountSum; //明细订单优惠没有计算进去的订单级优惠

            //如果订单优惠和明细优惠基本相等不会有余数就可不进行余数计算
            if (oddment <= 0) return;

            var minAmountIndex = -1; //数量最小的明细序号
            var minAmount = int.MaxValue; //最小数量
            var loopIndex = 0; //序号
            decimal calcedOddment = 0;
            foreach (OrderDetailInfo detail in order.Details)
            {
                // The share per unit is proportional to each detail's final price and rounded to 3
                // decimals. A finalPriceSum of 0 with a positive oddment makes this division
                // throw.
                var discount = Math.Round((detail.FinalSellPrice / finalPriceSum) * oddment, 3);
                detail.Discount += discount;
                calcedOddment += discount * detail.OrderAmount;

                if (detail.OrderAmount < minAmount)
                {
                    minAmount = detail.OrderAmount;
                    minAmountIndex = loopIndex;
                }
                loopIndex++;
            }

            //把余数最终处理完，避免订单和明细优惠折扣均分后有遗留部分给明细最小订单来填补
            decimal lastOddment = oddment - calcedOddment;
            // Rounding leftovers go to the detail with the smallest quantity, the first one on
            // ties. Example: one detail priced 3 with quantity 3 and oddment 1 gets 0.333 per
            // unit. The leftover 0.001 divided by 3 rounds to 0.000, so that small residue stays
            // unassigned.
            if (lastOddment > 0 && minAmountIndex != -1)
            {
                order.Details[minAmountIndex].Discount += Math.Round((lastOddment / order.Details[minAmountIndex].OrderAmount), 3);
            }
        }

        /// <summary>
        /// 按新价格计算明细折扣
        /// </summary>
        /// <param name="newPrice">新价格</param>
        /// <param name="orgPrice">原价格</param>
        public void CalculateDetailDiscount(decimal newPrice, decimal orgPrice) {
            // Rescales the details in mDetail so their final total equals newPrice. A zero
            // orgPrice with newPrice 0 passes the range check and then makes the division throw.
            if (newPrice < 0 || newPrice > orgPrice) {
                throw new ArgumentException("invalid new price");
            }
            if (mDetail == null || mDetail.Count == 0) {
                throw new ArgumentException("invalid details");
            }
            // Example: orgPrice 300 and newPrice 200 give a rate of 0.667. For details 100×1 and
            // 100×2, each final price is 66.7 with a discount of 33.3, and the total is 200.1.
            decimal rate = Math.Round(newPrice / orgPrice, 3);
            decimal total = 0;
            int maxIndex = -1; //数量最大的明细序号
            int maxAmount = 0;
            int minIndex = -1; //数量最小的明细序号
            int minAmount = int.MaxValue;
            int index = 0;
            foreach (OrderDetailInfo detail in mDetail) {
                decimal finalPrice = Math.Round(detail.SellPrice * rate, 3);
                detail.Discount = detail.SellPrice - finalPrice;
                total += finalPrice * detail.OrderAmount;
                if (detail.OrderAmount > maxAmount) {
                    maxAmount = detail.OrderAmount;
                    maxIndex = index;
                }
                if (detail.OrderAmount < minAmount) {
                    minAmount = detail.OrderAmount;
                    minIndex = index;
                }
                index++;
            }
            // Continuing the example: oddment is -0.1. The quantity-2 detail is the largest, so
            // perUnit is -0.05 and its discount becomes 33.35, which leaves a remain of 0.
            decimal oddment = newPrice - total;
            decimal remain = 0;
            if (oddment != 0) {
                // maxIndex uses a strict comparison, so the first detail with the largest quantity
                // takes the adjustment.
                decimal perUnit = Math.Round(oddment / mDetail[maxIndex].OrderAmount, 3);
                mDetail[maxIndex].Discount -= perUnit;
                remain = oddment - perUnit * mDetail[maxIndex].OrderAmount;
            }
            // Only a positive remainder goes on to the smallest-quantity detail; a negative one is
            // left as is.
            if (remain > 0) {
                mDetail[minIndex].Discount -= Math.Round(remain / mDetail[minIndex].OrderAmount, 3);
            }
        }

        /// <summary>
        /// 将明细表转为明细列表
        /// </summary>
        public void DetailTableToList() {
            // Rebuilds mDetail from mAllDetailTable, discarding any list callers already hold.
            mDetail = new List<OrderDetailInfo>();
            foreach (DataRow row in mAllDetailTable.Rows) {
                int points = row["Points"] == DBNull.Value ? 0 : Convert.ToInt32(row["Points"]);
                // A row with points gets the fixed suit row number 10000. Example: Points 50 gives
                // 10000, and Points 0 keeps the row's own SuitRowNO.
                int suitRowNo = points == 0 ? (int)row["SuitRowNO"] : 10000;
                int presentPoint = row["PresentPoint"] == DBNull.Value ? 0 : Convert.ToInt32(row["PresentPoint"]);
                // Every detail starts with discount 0; this conversion does not read the table's
                // Discount column.
                OrderDetailInfo detail = new OrderDetailInfo(mFormCode, row["ProductCode"].ToString(), row["ProductName"].ToString(), row["Unit"].ToString(), (int)row["OrderAmount"], (decimal)row["SellPrice"], 0, row["Size"].ToString(), row["SuitCode"].ToString(), suitRowNo, points, presentPoint);
                mDetail.Add(detail);
            }
        }

        /// <summary>
        /// 创建上门换货订单
        /// </summary>
        /// <param name="noticeCode">通知单号</param>
        public void CreateOnSiteOrder(string noticeCode) {
            // Uses the list form mDetail, so callers must fill it, for example through
            // DetailTableToList, before calling.
            if (mDetail.Count == 0) {
                throw new Exception("订单明细列表不能为空");
            }
            decimal refund;
            foreach (OrderDetailInfo detail in mDetail) {
                // Every line is set to SuitCode "0", so the new order has no suit grouping.
                detail.SuitCode = "0";
            }
            // The data layer also returns a refund amount, which this method does not use.
            mFormCode = mOrderFormData.CreateOnSiteOrder(noticeCode, mPrice, mTransferPrice, mTransferID, mTransferWay, mPaymentTypeID, mPaymentType, mPhone, mMobilePhone, mReceiveTime, mCallBefore, mComment, mAddressee, mAddress, mPostalcode, mPremiumPartPrice, mCSNo, mCSName, mHouseCode, mProvince, mCity, mArea, mAreaID, mDetail, out refund);
            if (mFormCode > 0) {
                mLog.FormCode = mFormCode;
                mLog.LogTxt = "创建订单（换货）";
                // The operator is logged as "name(number)" from the CS fields on this instance.
                mLog.Operater = string.Format("{0}({1})", mCSName, mCSNo);
                mLog.Add();
                // The same log object is reused for the price-change text, so this writes a second
                // entry against the new order.
                if (!string.IsNullOrEmpty(mPriceModifiedLog)) {
                    mLog.LogTxt = mPriceModifiedLog;
                    mLog.Add();
                }
            }
        }

        /// <summary>
        /// 创建换货订单
        /// </summary>
        /// <param name="returnsCode">退换货单号</param>
        /// <param name="cancelPoints">取消积分</param>
        public void CreateReplacementOrder(string returnsCode, int cancelPoints) {
            if (mDetail.Count == 0) {
                throw new Exception("订单明细列表不能为空");
            }
            foreach (OrderDetailInfo detail in mDetail) {
                detail.SuitCode = "0";
            }
            decimal refund;
            // This overload does not set LogTxt before the first Add, so the entry holds whatever
            // text mLog already carries.
            mFormCode = mOrderFormData.CreateReplacementOrder(returnsCode, mPrice, mTransferPrice, mTransferID, mTransferWay, mPaymentTypeID, mPaymentType, mPhone, mMobilePhone, mReceiveTime, mCallBefore, mComment, mAddressee, mAddress, mPostalcode, mPremiumPartPrice, mCSNo, mCSName, mHouseCode, mProvince, mCity, mArea, mAreaID, isReturnVirtualAccount, mDetail, Point, cancelPoints, out refund);
            if (mFormCode > 0) {
                mLog.FormCode = mFormCode;
                mLog.Operater = string.Format("{0}({1})", mCSName, mCSNo);
                mLog.Add();
                if (!string.IsNullOrEmpty(mPriceModifiedLog)) {
                    mLog.LogTxt = mPriceModifiedLog;
                    mLog.Add();
                }
            }
        }

        /// <summary>
        /// 创建换货订单
        /// </summary>
        /// <param name="returnsCode">退换货单号</param>
        /// <param name="allowRefund">是否允许退款</param>
        /// <param name="cancelPoints">取消积分</param>
        /// <returns>退款金额</returns>
        public decimal CreateReplacementOrder(string returnsCode, bool allowRefund, int cancelPoints) {
            if (mDetail.Count == 0) {
                throw new Exception("订单明细列表不能为空");
            }
            decimal refund;
            foreach (OrderDetailInfo detail in mDetail) {
                detail.SuitCode = "0";
            }
            // Same as the other overload, except the data layer is also told whether a refund is
            // allowed, and the refund it computes is returned to the caller.
            mFormCode = mOrderFormData.CreateReplacementOrder(returnsCode, mPrice, mTransferPrice, mTransferID, mTransferWay, mPaymentTypeID, mPaymentType, mPhone, mMobilePhone, mReceiveTime, mCallBefore, mComment, mAddressee, mAddress, mPostalcode, mPremiumPartPrice, mCSNo, mCSName, mHouseCode, mProvince, mCity, mArea, mAreaID, isReturnVirtualAccount, mDetail, out refund, allowRefund, Point, cancelPoints);
            if (mFormCode > 0) {
                mLog.FormCode = mFormCode;
                mLog.LogTxt = "创建订单（换货）";
                mLog.Operater = string.Format("{0}({1})", mCSName, mCSNo);
                mLog.Add();
                if (!string.IsNullOrEmpty(mPriceModifiedLog)) {
                    mLog.LogTxt = mPriceModifiedLog;
                    mLog.Add();
                }
            }
            return refund;
        }

        /// <summary>
        /// 创建换货订单
        /// </summary>
        /// <param name="noticeCode">通知单号</param>
        public void CreateChangeOrder(string noticeCode) {
            if (mDetail.Count == 0) {
                throw new Exception("订单明细列表不能为空");
            }
            decimal refund;
            foreach (OrderDetailInfo detail in mDetail) {
                detail.SuitCode = "0";
            }
            // Checked before creating, because this creation itself makes a change order for the
            // notice. The refund below is paid only when none existed before.
            bool exists = ExistsChangeOrder(noticeCode);
            mFormCode = mOrderFormData.CreateChangeOrder(noticeCode, mPrice, mTransferPrice, mTransferID, mTransferWay, mPaymentTypeID, mPaymentType, mPhone, mMobilePhone, mReceiveTime, mCallBefore, mComment, mAddressee, mAddress, mPostalcode, mPremiumPartPrice, mCSNo, mCSName, mHouseCode, mProvince, mCity, mArea, mAreaID, mDetail, out refund);
            if (mFormCode > 0) {
                // Example: refund 50 with PremiumPartPrice 10 gives 40 > 0, so the full 50 is
                // credited to the user's balance.
                if (refund - mPremiumPartPrice > 0 && !exists) {
                    Bank bank = new Bank { UserID = mUserID };
                    bank.SetUserMoney(refund, "系统", string.Empty, "换货差价产生退款");
                }
                mLog.FormCode = mFormCode;
                mLog.LogTxt = " 创建订单（换货）";
                mLog.Operater = string.Format("{0}({1})", mCSName, mCSNo);
                mLog.Add();
            }
        }

        /// <summary>
        /// 创建补发订单
        /// </summary>
        public void CreateResendOrder(long orignalOrderId, OrderInfo order, string csNO, string csName) {
            // No detail check here: the OrderInfo carries the lines. The log is written against
            // order.Id as it stands after the data call.
            mOrderFormData.CreateResendOrder(orignalOrderId, order, csNO, csName);
            mLog.FormCode = order.Id;
            mLog.LogTxt = " 创建订单（补发）";
            mLog.Operater = string.Format("{0}({1})", csName, csNO);
            mLog.Add();
        }

        /// <summary>
        /// 创建补发订单
        /// </summary>
        /// <param name="lformCode">原订单号</param>
        public void CreateResendOrder(long lformCode) {
            if (mDetail.Count == 0) {
                throw new Exception("订单明细列表不能为空");
            }
            // The original order code links the new order to its source. Note the shipping fields
            // come from this instance, not from the source order.
            mFormCode = mOrderFormData.CreateResendOrder(lformCode, mPrice, mTransferID, mTransferWay, mPhone, mMobilePhone, mReceiveTime, mCallBefore, mComment, mAddressee, mAddress, mPostalcode, mCSNo, mCSName, mHouseCode, mExpressCompanyID, mDetail);
            if (mFormCode > 0) {
                mLog.FormCode = mFormCode;
                mLog.LogTxt = " 创建订单（补发）";
                mLog.Operater = string.Format("{0}({1})", mCSName, mCSNo);
                mLog.Add();
            }
        }

        /// <summary>
        /// 加载订单信息
        /// </summary>
        public void View() {
            // The reader is closed by hand after a single row is copied; only the first row is
            // read.
            if (mFormCode <= 0) return;
            SqlDataReader dr = mOrderFormData.View(mFormCode);
            if (dr.Read()) {
                DrToObj(dr);
            } else {
                // Not found is signalled by UserID 0 while FormCode keeps the requested value;
                // View(barCode) clears both instead.
                mUserID = 0;
            }
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// 加载审核所需的订单信息
        /// </summary>
        public void ViewForCheck() {
            // Loads only the payment, address, price, freeze and status fields this check uses.
            // Not found sets mFormCode to 0.
            if (mFormCode <= 0) return;
            SqlDataReader dr = mOrderFormData.ViewForCheck(mFormCode);
            if (dr.Read()) {
                mFormCode = Convert.ToInt64(dr["FormCode"]);
                mPaymentTypeID = dr["PaymentTypeID"].ToString();
                mPaymentType = dr["PaymentType"].ToString();
                mPrice = Math.Round(Convert.ToDecimal(dr["Price"]), 2);
                mPoints = Convert.ToInt32(dr["Points"].ToString());
                mPaidPrice = Math.Round(Convert.ToDecimal(dr["PaidPrice"]), 2);
                mProvince = dr["Province"].ToString();
                mCity = dr["City"].ToString();
                mArea = dr["Area"].ToString();
                mAddress = dr["Address"].ToString();
                mAdditionalPrice = Math.Round(Convert.ToDecimal(dr["AdditionalPrice"]), 2);
                mTransferID = dr["TransferID"].ToString();
                mTransferWay = dr["TransferWay"].ToString();
                mTransferPrice = Math.Round(Convert.ToDecimal(dr["TransferPrice"]), 2);
                mPremiumPartPrice = Math.Round(Convert.ToDecimal(dr["PremiumPartPrice"]), 2);
                mIsFreeze = dr["IsFreeze"] != DBNull.Value && Convert.ToBoolean(dr["IsFreeze"]);
                // Enum.Parse on a numeric string accepts numbers that are not defined in
                // StatusEnum; StatusShow then names them "未知".
                mStatus = (StatusEnum)Enum.Parse(typeof(StatusEnum), dr["Status"].ToString());
                mUserID = Convert.ToInt32(dr["UserID"]);
            } else {
                mFormCode = 0;
            }
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// 加载宅急送所需的订单信息
        /// </summary>
        public void ViewForZJS() {
            // Loads only the price, address and contact fields used for this carrier's documents.
            // Not found sets mFormCode to 0.
            if (mFormCode <= 0) return;
            SqlDataReader dr = mOrderFormData.ViewForZJS(mFormCode);
            if (dr.Read()) {
                mFormCode = Convert.ToInt64(dr["FormCode"]);
                mPrice = Math.Round(Convert.ToDecimal(dr["Price"]), 2);
                mPaidPrice = Math.Round(Convert.ToDecimal(dr["PaidPrice"]), 2);
                mProvince = dr["Province"].ToString();
                mCity = dr["City"].ToString();
                mArea = dr["Area"].ToString();
                mAddress = dr["Address"].ToString();
                mAdditionalPrice = Math.Round(Convert.ToDecimal(dr["AdditionalPrice"]), 2);
                mTransferPrice = Math.Round(Convert.ToDecimal(dr["TransferPrice"]), 2);
                mAddressee = dr["Addressee"].ToString();
                mPhone = dr["Phone"].ToString();
                mMobilePhone = dr["MobilePhone"].ToString();
                mReceiveTime = dr["ReceiveTime"].ToString();
                mUserID = Convert.ToInt32(dr["UserID"]);
            } else {
                mFormCode = 0;
            }
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// 根据条码加载订单信息
        /// </summary>
        /// <param name="barCode"></param>
        public void View(string barCode) {
            // Looks the order up by a bar code rather than by order code. Not found clears both
            // FormCode and UserID.
            if (string.IsNullOrEmpty(barCode)) return;
            SqlDataReader dr = mOrderFormData.View(barCode);
            if (dr.Read()) {
                DrToObj(dr);
            } else {
                mFormCode = 0;
                mUserID = 0;
            }
            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// Needs every named column to be present in the reader; a missing one throws. Only columns
        /// with an explicit DBNull test tolerate nulls.
        /// </summary>
        private void DrToObj(SqlDataReader dr) {
            mFormCode = Convert.ToInt64(dr["FormCode"]);
            mUserID = Convert.ToInt32(dr["UserID"]);
            mPrice = Math.Round(Convert.ToDecimal(dr["Price"]), 2);
            mPaidPrice = Math.Round(Convert.ToDecimal(dr["PaidPrice"]), 2);
            mAddressee = dr["Addressee"].ToString();
            mProvince = dr["Province"].ToString();
            mCity = dr["City"].ToString();
            mArea = dr["Area"].ToString();
            mAreaID = dr["AreaID"].ToString();
            mAddress = dr["Address"].ToString();
            mMoneyType = dr["MoneyType"].ToString();
            mPostalcode = dr["Postalcode"].ToString();
            mPhone = dr["Phone"].ToString();
            mMobilePhone = dr["MobilePhone"].ToString();
            mAdditionalPrice = Math.Round(Convert.ToDecimal(dr["AdditionalPrice"]), 2);
            mReceiveTime = dr["ReceiveTime"].ToString();
            mPostTime = Convert.ToDateTime(dr["PostTime"]);
            // Null timestamps become DateTime.MinValue, which later code such as
            // GetFreeTransferByOrderTime treats as unset.
            mUpdateTime = dr["UpdateTime"] != DBNull.Value ? Convert.ToDateTime(dr["UpdateTime"]) : DateTime.MinValue;
            mDeliverTime = dr["DeliverTime"] != DBNull.Value ? Convert.ToDateTime(dr["DeliverTime"]) : DateTime.MinValue;
            mFinishTime = dr["FinishTime"] != DBNull.Value ? Convert.ToDateTime(dr["FinishTime"]) : DateTime.MinValue;
            mStatus = (StatusEnum)Enum.Parse(typeof(StatusEnum), dr["Status"].ToString());
            mStatusName = dr["StatusName"].ToString();
            mInvoiceTitle = dr["InvoiceTitle"].ToString();
            mInvoiceType = dr["InvoiceType"].ToString();
            mComment = dr["Comment"].ToString();
            mEmail = dr["Email"].ToString();
            mPaymentTypeID = dr["PaymentTypeID"].ToString();
            mPaymentType = dr["PaymentType"].ToString();
            mIsCasing = Convert.ToBoolean(dr["IsCasing"]);
            mWords = dr["Words"].ToString();
            mFormType = (TypeEnum)Enum.Parse(typeof(TypeEnum), dr["FormType"].ToString());
            mTransferID = dr["TransferID"].ToString();
            mTransferWay = dr["TransferWay"].ToString();
            mTransferPrice = Math.Round(Convert.ToDecimal(dr["TransferPrice"]), 2);
            mUserName = dr["UserName"].ToString();
            mUserTrueName = dr["UserTrueName"].ToString();
            mCSNo = dr["CSNo"].ToString();
            mCSName = dr["CSName"].ToString();
            mNeedInvoice = Convert.ToBoolean(dr["NeedInvoice"]);
            mSysInvoiceNo = dr["SysInvoiceNo"].ToString();
            mTaxInvoiceNo = dr["TaxInvoiceNo"].ToString();
            mHouseCode = dr["HouseCode"].ToString();
            mCallBefore = Convert.ToBoolean(dr["CallBefore"]);
            mMediaCode = dr["MediaCode"].ToString();
            mMediaName = dr["MediaSourceName"].ToString();
            mUserType = Convert.ToInt32(dr["UserType"]);
            mUserTypeName = dr["UserTypeName"].ToString();
            mCountryID = dr["CountryID"].ToString();
            mWebSource = dr["WebSource"] != DBNull.Value ? Convert.ToInt32(dr["WebSource"]) : 0;
            mIsModify = Convert.ToBoolean(dr["IsModify"]);
            mAfterSales = Convert.ToInt32(dr["AfterSales"]);
            mExpressCompanyID = dr["ExpressCompanyID"] != DBNull.Value ? Convert.ToInt32(dr["ExpressCompanyID"]) : 0;
            mExpressCompanyName = dr["CompanyName"].ToString();
            mPremiumPartPrice = Math.Round(Convert.ToDecimal(dr["PremiumPartPrice"]), 2);
            mWebSourceUserName = dr["WebSourceUserName"].ToString();
            mGeterMan = dr["GeterMan"].ToString();
            mPickManName = dr["PickManName"].ToString();
            mPackManName = dr["PackManName"].ToString();
            mPayTime = dr["PayTime"] != DBNull.Value ? Convert.ToDateTime(dr["PayTime"]) : DateTime.MinValue;
            mDistributeTime = dr["DistributeTime"] != DBNull.Value ? Convert.ToDateTime(dr["DistributeTime"]) : DateTime.MinValue;
            mPrintTime = dr["PrintTime"] != DBNull.Value ? Convert.ToDateTime(dr["PrintTime"]) : DateTime.MinValue;
            mPickTime = dr["PickTime"] != DBNull.Value ? Convert.ToDateTime(dr["PickTime"]) : DateTime.MinValue;
            mPackTime = dr["PackTime"] != DBNull.Value ? Convert.ToDateTime(dr["PackTime"]) : DateTime.MinValue;
            mEnterStationTime = dr["EnterStationTime"] != DBNull.Value ? Convert.ToDateTime(dr["EnterStationTime"]) : DateTime.MinValue;
            mDeliverMan = dr["DeliverMan"].ToString();
            mDeliverManName = dr["DeliverManName"].ToString();
            mDeliverMobile = dr["DeliverMobile"].ToString();
            mSetDeliverManTime = dr["SetDeliverManTime"] != DBNull.Value ? Convert.ToDateTime(dr["SetDeliverManTime"]) : DateTime.MinValue;
            mOutStationTime = dr["OutStationTime"] != DBNull.Value ? Convert.ToDateTime(dr["OutStationTime"]) : DateTime.MinValue;
            mDeliverTimes = dr["DeliverTimes"] != DBNull.Value ? Convert.ToInt32(dr["DeliverTimes"]) : 0;
            mDeliverCompleteTime = dr["DeliverCompleteTime"] != DBNull.Value ? Convert.ToDateTime(dr["DeliverCompleteTime"]) : DateTime.MinValue;
            mIsFreeze = dr["IsFreeze"] != DBNull.Value && Convert.ToBoolean(dr["IsFreeze"]);
            mUnCashSum = Math.Round(Convert.ToDecimal(dr["UncashSum"]), 2);
            mIsBlacklist = dr["IsBlacklist"] != DBNull.Value ? Convert.ToBoolean(dr["IsBlacklist"]) : false;
            // Direct unboxing casts: OrderType, CiXiu, ZhiBan, PackageSum and IsMcDonald must come
            // back as exactly byte, decimal or int, or the cast throws.
            orderType = (byte)dr["OrderType"];
            returnsCode = dr["ReturnsCode"].ToString();
            mCiXiu = dr["CiXiu"] == DBNull.Value ? 0 : (decimal)dr["CiXiu"];
            mZhiBan = dr["ZhiBan"] == DBNull.Value ? 0 : (decimal)dr["ZhiBan"];
            mPackageSum = (decimal)dr["PackageSum"];
            mSendHouseSign = Convert.ToInt32(dr["SendHouseSign"]);
            mTransferStatus = Convert.ToInt32(dr["TransferStatus"]);
            mWeight = dr["Weight"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["Weight"]);
            mSendCode = dr["SendCode"].ToString();
            replacementType = dr["ReplacementType"] == DBNull.Value ? (byte)0 : Convert.ToByte(dr["ReplacementType"]);
            // This makes an extra data call while loading when the replacement type is 2;
            // otherwise the value is 0.
            onSiteBalance = GetOnSiteExchange(mFormCode, replacementType == 2);
            boxNo = dr["BoxNo"].ToString();
            // Casting with "as int?" gives null for DBNull, so only a stored GPState marks a group
            // order.
            mIsGroupPurchase = (dr["GPState"] as int?).HasValue;
            // Parsed from the column's string form, so a null AllPoints, which becomes an empty
            // string, makes int.Parse throw.
            allPoints = int.Parse(dr["AllPoints"].ToString());
            userLevelID = Convert.ToInt32(dr["UserTypeLevel"]);
            isMcDonald = dr["IsMcDonald"] == DBNull.Value ? 0 : (int)dr["IsMcDonald"];
        }

        /// <summary>
        /// 上门换货补差金额
        /// </summary>
        private decimal GetOnSiteBalance(long formCode, bool isOnSite) {
            decimal result = 0;
            if (isOnSite) {
                result = mOrderFormData.GetOnSiteBalance(formCode);
            }
            return result;
        }

        /// <summary>
        /// 上门换货应付金额
        /// </summary>
        public decimal GetOnSiteExchange(long formCode, bool isOnSite) {
            // Returns 0 without a data call unless isOnSite is true; DrToObj passes
            // replacementType == 2.
            decimal result = 0;
            if (isOnSite) {
                result = mOrderFormData.GetOnSiteExchange(formCode);
            }
            return result;
        }

        /// <summary>
        /// 上门换货退款金额
        /// </summary>
        public decimal GetOnSiteReturnCash(long formCode, bool isOnSite) {
            // Same gate as GetOnSiteExchange: the data layer is asked only for on-site exchanges.
            decimal result = 0;
            if (isOnSite) {
                result = mOrderFormData.GetOnSiteReturnCash(formCode);
            }
            return result;
        }

        /// <summary>
        /// 加载订单明细
        /// </summary>
        public void GetDetail() {
            // Points the detail object at this order before rebuilding the tables.
            if (mFormCode <= 0) return;
            mOrderDetail.FormCode = mFormCode;
            GetDetailTable();
        }

        /// <summary>
        /// 获取订单明细列表
        /// </summary>
        public List<OrderDetailInfo> GetDetailList() {
            // No order-code guard: it queries with whatever mFormCode holds and replaces mDetail
            // with the result.
            mOrderDetail.FormCode = mFormCode;
            mDetail = mOrderDetail.ListByFormCode();
            return mDetail;
        }

        /// <summary>
        /// 加载订单日志
        /// </summary>
        public void GetLogTable() {
            if (mFormCode <= 0) return;
            mLog.FormCode = mFormCode;
            // Only the first table of the returned DataSet is kept.
            mLogTable = mLog.ListByFormCode().Tables[0];
        }

        /// <summary>
        /// 加载订单第三方配合日志
        /// </summary>
        public void GetOrderThirdPartyLogTable() {
            if (mFormCode <= 0) return;
            thirdPartylog.FormCode = mFormCode;
            // ThirdPartylog returns the same object whose FormCode was just set.
            thirdPartylogTable = ThirdPartylog.ListByFormCode();
        }

        /// <summary>
        /// 加载订单明细表、套装表
        /// </summary>
        public void GetDetailTable() {
            // Expects three tables from the data layer: [0] product lines, [1] suits, [2]
            // batch-level lines. Any other count leaves all three tables empty.
            if (mFormCode <= 0) return;
            DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
            DataSet ds = detailData.ListDataTableByFormCode(mFormCode);
            DuePointsColumnIsNull(ref ds);
            // Clear drops rows but keeps the frame columns, so the Merge calls below land in the
            // same schema.
            mDetailDataTable.Clear();
            mAllDetailTable.Clear();
            mSuitTable.Clear();
            if (ds.Tables.Count == 3) {
                // MissingSchemaAction.Ignore drops columns that are not in the frame, so extra
                // columns from the query are not kept.
                mDetailDataTable.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
                if (ds.Tables[1].Rows.Count > 0) {
                    foreach (DataRow suit in ds.Tables[1].Rows) {
                        // Each suit becomes one display line: unit "套", amount 1, its price as
                        // both SellPrice and TotalPrice, and IsSpe 0. The values fill the first
                        // ten frame columns by position.
                        mDetailDataTable.Rows.Add(new object[] { suit["SuitCode"], suit["SuitName"], "套", 1, suit["Price"], "", suit["SuitCode"], suit["SuitRowNo"], suit["Price"], 0 });
                    }
                }
                // The suit table and the batch-level table get only their own result tables; suit
                // rows are added to the display table alone.
                mSuitTable.Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);
                mAllDetailTable.Merge(ds.Tables[2], true, MissingSchemaAction.Ignore);
            }
            foreach (DataRow row in mDetailDataTable.Rows) {
                decimal discount = row["Discount"] == DBNull.Value ? 0 : Convert.ToDecimal(row["Discount"]);
                // Example: SellPrice 100, Discount 10, OrderAmount 2 gives TotalPrice 180. Suit
                // lines have a null Discount, so they keep Price × 1.
                row["TotalPrice"] = (Convert.ToDecimal(row["SellPrice"]) - discount) * Convert.ToInt32(row["OrderAmount"]);
                // Suit lines have no Points, so ToString gives an empty string and their
                // TotalPoints stays null.
                if (row["Points"] != null && row["Points"].ToString().Trim().Length > 0) {
                    row["TotalPoints"] = Convert.ToDecimal(row["Points"]) * Convert.ToInt32(row["OrderAmount"]);
                }
            }
            foreach (DataRow row in mAllDetailTable.Rows) {
                // Unlike the display table, Discount is converted here without a DBNull test.
                row["TotalPrice"] = (Convert.ToDecimal(row["SellPrice"]) - Convert.ToDecimal(row["Discount"])) * Convert.ToInt32(row["OrderAmount"]);
                if (row["Points"] != null && row["Points"].ToString().Trim().Length > 0) {
                    row["TotalPoints"] = Convert.ToDecimal(row["Points"]) * Convert.ToInt32(row["OrderAmount"]);
                    // Batch lines with points are tagged ProductType "1"; a zero or negative total
                    // becomes 0 with ProductType "0".
                    if (Convert.ToInt32(row["TotalPoints"]) > 0) {
                        row["ProductType"] = "1";
                    } else {
                        row["TotalPoints"] = 0;
                        row["ProductType"] = "0";
                    }
                }
            }
        }

        /// <summary>
        /// 处理积分列为空的情况
        /// </summary>
        private void DuePointsColumnIsNull(ref DataSet ds) {
            // Only tables 0 and 2 have a Points column. Nulls become 0 and other values are
            // normalised to int, so the TotalPoints sums later work on whole numbers.
            for (int i = 0; i < ds.Tables.Count; i++) {
                if (i == 0 || i == 2) {
                    for (int j = 0; j < ds.Tables[i].Rows.Count; j++) {
                        if (ds.Tables[i].Rows[j]["Points"] == DBNull.Value) {
                            ds.Tables[i].Rows[j]["Points"] = 0;
                        } else {
                            ds.Tables[i].Rows[j]["Points"] = Convert.ToInt32(ds.Tables[i].Rows[j]["Points"]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取打印数据
        /// </summary>
        public DataSet GetPrintTable() {
            // Returns an empty DataSet, not null, when no order is loaded.
            DataSet ds = new DataSet();
            if (mFormCode > 0) {
                DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
                ds = detailData.PrintTableByFormCode(mFormCode);
            }
            return ds;
        }

        /// <summary>
        /// 获取换货打印数据
        /// </summary>
        public DataSet GetPrintExchangeTable() {
            DataSet ds = new DataSet();
            if (mFormCode > 0) {
                DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
                ds = detailData.PrintExchangeTableByFormCode(mFormCode);
            }
            return ds;
        }

        /// <summary>
        /// 获取退货打印数据
        /// </summary>
        public DataSet GetPrintReturnTableByFormCode() {
            DataSet ds = new DataSet();
            if (mFormCode > 0) {
                DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
                ds = detailData.PrintReturnTableByFormCode(mFormCode);
            }
            return ds;
        }

        /// <summary>
        /// 获取退款金额
        /// </summary>
        public decimal GetReturnCash() {
            if (mFormCode > 0) {
                DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
                // The data layer takes the order code as a string here; with no order the result
                // is 0.
                return detailData.GetReturnCash(mFormCode.ToString());
            }
            return 0;
        }

        /// <summary>
        /// 获取库房打印数据
        /// </summary>
        public DataSet GetPrintHouseTable() {
            DataSet ds = new DataSet();
            if (mFormCode > 0) {
                DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
                ds = detailData.PrintHouseTableByFormCode(mFormCode);
            }
            return ds;
        }

        /// <summary>
        /// 获取退货通知打印数据
        /// </summary>
        public DataSet GetPrintBackTable() {
            // Unlike the other print getters, this returns null with no order, so callers must
            // test for null.
            if (mFormCode > 0) {
                Selnotec.ERP.DAL.Order.AfterSales.NoticeDetail noticeDetail = new Selnotec.ERP.DAL.Order.AfterSales.NoticeDetail();
                return noticeDetail.PrintTableByFormCode(mFormCode);
            }
            return null;
        }

        /// <summary>
        /// 清空并重新添加明细
        /// </summary>
        public bool ClearAndAddDetail() {
            StatusEnum status;
            string statusName;
            // The current status is read from the database; with no order code it defaults to
            // Cancel (-1). Promotions are replaced before the details.
            GetStatus(out status, out statusName);
            orderPromotionData.ClearAndInsert(mFormCode, promotionList);
            return mOrderDetail.ClearAndAdd(mFormCode, mAllDetailTable, mSuitTable, status.GetHashCode());
        }

        /// <summary>
        /// 客服修改订单信息
        /// </summary>
        public void ModifyForOPS(int isMustReturnMoneyToProductCard) {
            // Writes the header fields of this instance back; callers set them first, usually
            // after View.
            if (mFormCode <= 0) {
                throw new Exception("FormCode cannot be 0");
            }
            mOrderFormData.Modify(mFormCode, mAddressee, mProvince, mCity, mArea, mAddress, mPostalcode, mPhone, mMobilePhone, mTransferID, mTransferWay, mTransferPrice, mPackageSum, mCallBefore, mNeedInvoice, mInvoiceTitle, mInvoiceType, mSysInvoiceNo, mTaxInvoiceNo, mComment, mEmail, mIsCasing, mWords, mPaymentTypeID, mPaymentType, mHouseCode, mExpressCompanyID, mPrice, mPremiumPartPrice, mAreaID, mSendHouseSign, isMustReturnMoneyToProductCard, mPoints);
            mLog.FormCode = mFormCode;
            // Appends a marker to any text already set in mLog before writing the entry.
            mLog.LogTxt += "  (客服修改订单信息)";
            mLog.Add();
        }

        /// <summary>
        /// 修改订单
        /// </summary>
        public void Modify(OrderInfo order ,bool detailIsChanged, int isMustReturnMoneyToProductCard)
        {
            // The discount is spread before the sent-status check, so a rejected call still leaves
            // the OrderInfo details adjusted.
            ValidateOrderInfo(order);
            CalculateDetailOddmentDiscount(order);
            // Reads the stored status, so an order shipped since it was loaded is still refused.
            int currentStatus = GetStatus(order.Id);
            if (IsSentStatus(currentStatus))
            {
                throw new Exception("订单已发货，不能再修改");
            }
            // Only the data update is inside the unit of work; the points sync, logs, payments and
            // snapshot below run after it.
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                //订单详细信息修改
                //下单时间的修改
                mOrderFormData.Modify(order, detailIsChanged, isMustReturnMoneyToProductCard);
                w.Complete();
            }

            //若用户先使用了积分抵运费优惠，再改订单金额使运费不能积分抵充时需将抵充记录转到新订单上
            if (order.IsPointsEqualFreight1500
                && vipMemberAreaService.GetPointsOfJoinPointToTran(order.Id) <= 0)
            {
                // 未参加积分抵充时
                vipMemberAreaService.SetPointToTranFormCodeAndDecUserPoint(order.UserID, order.Id);
            }

            // The reverse of the previous case: the flag is now off but points are still recorded,
            // so they are cancelled and returned to the user.
            if (!order.IsPointsEqualFreight1500
                && vipMemberAreaService.GetPointsOfJoinPointToTran(order.Id) > 0)
            {
                //已经参加积分抵充
                vipMemberAreaService.CancelPointToTranAndReturnBackUserPoint(order.UserID, order.Id);
            }

            // Same order as order creation: logs, then new payments, then the snapshot that
            // records their effect.
            DoLog(order);
            DoPay(order);
            SaveOrderSnapshot(order, SnapshotTimePoint.OrderModified | SnapshotTimePoint.MultiModified);
        }

        /// <summary>
        /// Unlike the out-parameter overload, an unknown order id throws here instead of returning
        /// false.
        /// </summary>
        public int GetStatus(long orderId)
        {
            int status;
            string statusName;
            if (!mOrderFormData.GetStatus(orderId, out status, out statusName))
            {
                throw new Exception("invaid order id");
            }
            return status;
        }

        /// <summary>
        /// Returns quietly on a null order, a non-positive id or an empty log list; otherwise the
        /// whole list goes to mLog.Add.
        /// </summary>
        private void DoLog(OrderInfo order)
        {
            if (order == null)
                return;
            if (!(order.Id > 0)) //因为OrderPayment是作为修改其他内容时的附有的明细，所以必须有订单
                return;
            if (order.Logs == null)
                return;
            if (!(order.Logs.Count > 0))
                return;

            mLog.Add(order);
        }

        /// <summary>
        /// 生成修改日志
        /// </summary>
        /// <param name="order"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        public void BuildModifyLog(OrderInfo order, string oper, string ip)
        {
            // Compares the new values against this instance's fields, so the old order must be
            // loaded first, for example with View; otherwise every field looks changed. Entries
            // are appended to order.Logs, not written.
            if (order.ShipInfo.Addressee != mAddressee)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将收件人由[{0}]改为[{1}];", mAddressee, order.ShipInfo.Addressee), OrderLogType.XGSHJR));
            }
            if (order.ShipInfo.Address != mAddress)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将地址由[{0}]改为[{1}];", mAddress, order.ShipInfo.Address), OrderLogType.XGDZ));
            }
            if (order.ShipInfo.Postalcode != mPostalcode)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将邮编由[{0}]改为[{1}];", mPostalcode, order.ShipInfo.Postalcode), OrderLogType.XGYB));
            }
            if (order.PaymentType != mPaymentType)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将支付方式由[{0}]改为[{1}];", mPaymentType, order.PaymentType), OrderLogType.XGZFFS));
            }
            if (order.ShipInfo.TransferWay != mTransferWay)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将运送方式由[{0}]改为[{1}];", mTransferWay, order.ShipInfo.TransferWay), OrderLogType.XGYSFS));
            }
            if (order.HouseCode != mHouseCode)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将库房由[{0}]改为[{1}];", mHouseCode, order.HouseCode), OrderLogType.XGKF));
            }
            if (order.ShipInfo.Phone != mPhone)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将固话由[{0}]改为[{1}];", mPhone, order.ShipInfo.Phone), OrderLogType.XGLXFS));
            }
            if (order.ShipInfo.MobilePhone != mMobilePhone)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将手机由[{0}]改为[{1}];", mMobilePhone, order.ShipInfo.MobilePhone), OrderLogType.XGLXFS));
            }
            if (order.ShipInfo.Email != mEmail)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将Email由[{0}]改为[{1}];", mEmail, order.ShipInfo.Email), OrderLogType.XGLXFS));
            }
            // Fixed phone, mobile, email and call-before changes all share the XGLXFS log type.
            if (order.ShipInfo.CallBefore != mCallBefore)
            {
                string raw = mCallBefore ? "是" : "否";
                string current = order.ShipInfo.CallBefore ? "是" : "否";
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将送前联系由[{0}]改为[{1}];", raw, current), OrderLogType.XGLXFS));
            }
            if (order.InvoiceInfo.NeedInvoice != mNeedInvoice)
            {
                // The direction is taken from the old value: turning an invoice on records the new
                // type and title, and turning it off uses the fixed text.
                string msg = "将要发票改为不要发票;";
                if (!mNeedInvoice) {
                    msg = string.Format("将不要发票改为要发票,发票类型:[{0}],发票抬头:[{1}];",order.InvoiceInfo.Type,order.InvoiceInfo.Title);
                }
                order.Logs.Add(new OrderLogInfo(order, oper, ip, msg, OrderLogType.XGFP));
            }
            if (order.ShipInfo.Comment != mComment)
            {
                order.Logs.Add(new OrderLogInfo(order, oper, ip, string.Format("将备注由[{0}]改为[{1}];", mComment, order.ShipInfo.Comment), OrderLogType.XGBZ));
            }
        }

        /// <summary>
        /// Only payments still marked IsNewRow are processed. Rows with a card go to PayByCard and
        /// balance rows go to PayByBalance; any other type is skipped. The loop stops as soon as
        /// Unpaid reads 0 before a payment.
        /// </summary>
        private void DoPay(OrderInfo order)
        {
            foreach (OrderPaymentInfo payment in order.Payments)
            {
                if (order.Unpaid == 0)
                    return;
                if (!payment.IsNewRow)
                    continue;
                if (payment.Card != null)
                {
                    payment.Comment = string.Format("使用礼品卡{0}支付", payment.Card.CardID);
                    PayByCard(order, payment);
                }
                else if (payment.TypeId == OrderForm.BalanceCode)
                {
                    PayByBalance(order, payment);
                }
            }
        }

        /// <summary>
        /// 余额支付
        /// </summary>
        /// <param name="order"></param>
        /// <param name="item"></param>
        public void PayByBalance(OrderInfo order, OrderPaymentInfo item)
        {
            // Returns without recording anything when the payment is not a balance payment or the
            // user's balance is zero or negative.
            if (item.TypeId != OrderForm.BalanceCode)
                return;
            Bank bank = new Bank();
            bank.UserID = order.UserID;
            decimal total = bank.GetUserMoney();
            if (total <= 0)
                return;
            // Pays the smaller of what is owed and what is held. Example: Unpaid 80 and a balance
            // of 50 give a payment of 50.
            decimal pay = order.Unpaid < total ? order.Unpaid : total;
            item.PaySum = pay;
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                decimal diff;
                if (Pay(item, out diff))
                {
                    // A positive diff from the payment record is subtracted before the balance is
                    // charged. Example: 80 recorded with diff 5 charges 75 and adds 75 to PaidSum.
                    if (diff > 0) pay -= diff;
                    order.SumInfo.PaidSum += pay;
                    bank.SetUserMoney(-pay, order.Id, item.ByPeople, string.Empty, string.Format("使用用户余额对订单{0}进行收款", order.Id));
                }
                // Complete runs even when Pay returns false; in that case no charge is made.
                w.Complete();
            }
        }

        /// <summary>
        /// 记录支付
        /// </summary>
        /// <param name="pay"></param>
        /// <param name="diff">余额</param>
        /// <returns></returns>
        public bool Pay(OrderPaymentInfo pay, out decimal diff)
        {
            // Creates a new payment data object for each call, so nothing is shared with mPayment.
            DAL.Order.OrderPayment formpay = new DAL.Order.OrderPayment();
            return formpay.Add(pay, out diff);
        }

        /// <summary>
        /// 按当前支付对象记录付款
        /// </summary>
        /// <param name="diff">余额</param>
        /// <returns></returns>
        public bool Pay(out decimal diff) {
            // Records whatever mPayment currently holds, against this order. The second
            // OrderDefeasanceAndReCreate does not use this overload.
            mPayment.FormCode = mFormCode;
            return mPayment.Add(out diff);
        }

        /// <summary>
        /// 礼品卡支付
        /// </summary>
        /// <param name="order"></param>
        /// <param name="item"></param>
        public void PayByCard(OrderInfo order, OrderPaymentInfo item)
        {
            if (item.Card == null)
                return;
            Selnotec.Card.GiftCard card = item.Card; //脏对象
            decimal usablePay = 0;
            // usablePay comes back from validation and is used below as the cap for
            // product-restricted cards.
            Selnotec.Card.GiftCard.EnumResult result = card.Validate(card.CardID, card.CardPass, order.ConvertToProductOrPCIDDTO(), out usablePay);
            if (result != Selnotec.Card.GiftCard.EnumResult.sucess)
                return;
            // The card's minimum spend is compared with the goods total, without freight.
            if (card.NeedSum > order.SumInfo.GoodsSum)
                return;
            // A used card with zero balance and any disabled card both stop here without a
            // payment.
            if ((card.Status == Selnotec.Card.GiftCard.EnumStatus.Used && card.Balance == 0) || card.Status == Selnotec.Card.GiftCard.EnumStatus.Disabled)
                return;
            if (!card.AllowSpe && order.ContainsSpecialGoods())
                return;
            if (!card.AllowExp && order.ContainsExperienceGoods())
                return;


            // Cards that do not allow freight may pay only Unpaid minus Freight.
            decimal orderPrice = card.AllowTrans ? order.Unpaid : order.Unpaid - order.SumInfo.Freight;
            decimal pay = card.Balance > orderPrice ? orderPrice : card.Balance;  //余额>目标价格
            
            //若使用的礼品卡组包含商品
            if (card.MustBuyProductList.Count > 0 && usablePay != 0 && usablePay < pay) {
                // Example: Unpaid 200 including freight 10, balance 150, and a product-restricted
                // card with usablePay 100. The pay is first 150, is capped to 100, and freight
                // brings it to 110, which is within the balance, so 110 is paid.
                pay = usablePay;
                //礼品卡的允许使用运费，并且礼品卡的余额充足
                if (card.AllowTrans) {
                    pay += order.SumInfo.Freight;
                    pay = pay > card.Balance ? card.Balance : pay;
                }
            }
            GiftCardLogInfo log = new GiftCardLogInfo(order.UserID, order.Id, pay, item.ByPeople,"", string.Empty);
            // The card is charged first; the order-side payment is recorded only after a
            // successful use.
            Selnotec.Card.GiftCard.EnumResult useResult = card.Use(card.CardID, card.CardPass, order.SumInfo.GoodsSum, log, order.ContainsExperienceGoods(), order.ContainsSpecialGoods());
            if (useResult == Selnotec.Card.GiftCard.EnumResult.sucess)
            {
                // The payment type is replaced by the one matching the card's type before it is
                // stored.
                item.TypeId = Selnotec.Card.GiftCard.GetPayType(card.CardType);
                item.PaySum = pay;
                decimal diff;   //多余金额写入VirtualAccount
                if (Pay(item, out diff))
                {
                    order.SumInfo.PaidSum += pay;
                }
            }
        }

        /// <summary>
        ///　获取订单的所有信息
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public OrderInfo GetModel(long orderId)
        {
            // Builds the full OrderInfo from the database; this instance's fields are not touched.
            return mOrderFormData.GetModel(orderId);
        }

        /// <summary>
        /// 获取配货量不为0(只供AddDispatchForDirectFirstPay调用)
        /// </summary>
        public int GetDistributeAmount(long orderId, string clothesCode, string suitCode, int suitRowNo)
        {
            return mOrderFormData.GetDistributeAmount(orderId, clothesCode, suitCode, suitRowNo);
        }

        /// <summary>
        /// 用于修改的判定
        /// </summary>
        public bool IsUsedGiftCard(long orderId)
        {
            // Non-positive ids give false without a data call.
            if (orderId <= 0)
                return false;
            return mOrderFormData.IsUsedGiftCard(orderId);
        }

        /// <summary>
        /// 获取订单使用的卡信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="cardID"></param>
        /// <param name="needSum"></param>
        /// <param name="paymentTypeID"></param>
        /// <param name="paymentSum"></param>
        public void CheckPaidCard(long formCode, out string cardID, out decimal needSum, out string paymentTypeID, out decimal paymentSum)
        {
            // This overload takes the order code explicitly; the next one uses mFormCode. Both
            // throw when the code is 0 or less.
            if (formCode <= 0)
            {
                throw new Exception("修改订单检查使用卡满足购物金额时必须传入订单号");
            }
            mOrderFormData.CheckPaidCard(formCode, out cardID, out needSum, out paymentTypeID, out paymentSum);
        }

        /// <summary>
        /// 获取当前订单使用的卡信息
        /// </summary>
        public void CheckPaidCard(out string cardID, out decimal needSum, out string paymentTypeID, out decimal paymentSum) {
            if (mFormCode <= 0) {
                throw new Exception("修改订单检查使用卡满足购物金额时必须传入订单号");
            }
            mOrderFormData.CheckPaidCard(mFormCode, out cardID, out needSum, out paymentTypeID, out paymentSum);
        }

        /// <summary>
        ///　获取同系列下的所有商品
        /// </summary>
        /// <param name="skuId"></param>
        /// <returns></returns>
        public IList<GoodsForOrderDTO> GetGoodsInSameSerail(string skuId)
        {
            return mOrderFormData.GetGoodsInSameSerail(skuId);
        }

        /// <summary>
        ///　根据产品编号获取商品
        /// </summary>
        /// <param name="productIds"></param>
        /// <returns></returns>
        public IList<GoodsForOrderDTO> GetGoodsByProductIds(IList<string> productIds)
        {
            return mOrderFormData.GetGoodsByProductIds(productIds);
        }

        /// <summary>
        ///　根据产品编号或销售分类获取商品
        /// </summary>
        /// <param name="productIds"></param>
        /// <param name="salesCategoryIds"></param>
        /// <returns></returns>
        public IList<GoodsForOrderDTO> GetGoodsByProductIdsOrSalesCategoryIds(IList<string> productIds, IList<string> salesCategoryIds)
        {
            return mOrderFormData.GetGoodsByProductIdsOrSalesCategoryIds(productIds, salesCategoryIds);
        }

        /// <summary>
        /// 修改订单状态
        /// </summary>
        public bool ChangeStatus(StatusEnum newStatus) {
            // Passes empty operator fields and discards the message.
            string msg = string.Empty;
            return ChangeStatus(out msg, "", "", newStatus);
        }

        /// <summary>
        /// 设置订单为已发货
        /// </summary>
        public bool SetStatusToSent(string oper, string ip, out string msg) {
            // The data layer decides whether the move to sent is allowed and returns its reason in
            // msg.
            if (mFormCode <= 0) {
                throw new Exception("FormCode can't be lower than 0");
            }
            return mOrderFormData.UpdateStatusToSent(mFormCode, oper, ip, out msg);
        }

        /// <summary>
        /// 修改订单状态
        /// </summary>
        public bool ChangeStatus(out string msg, string csno, string csName, StatusEnum newStatus) {
            if (mFormCode <= 0) {
                msg = "订单号错误";
                return false;
            }
            // Overwrites mStatus and mStatusName with the stored values, so the checks below use
            // the current database state.
            if (!GetStatus(out mStatus, out mStatusName)) {
                msg = "订单号错误";
                return false;
            }
            msg = "成功";
            if (newStatus == StatusEnum.Cancel) {
                // Cancelling is refused in transit (6) and at any status from 20 upward, the same
                // set IsSentStatus covers.
                if (mStatus.GetHashCode() == (int)StatusEnum.SendOut || mStatus.GetHashCode() >= (int)StatusEnum.EnterStation) {
                    msg = "订单已送出,不能取消订单";
                    return false;
                }
            }
            bool result = false;
            int rtn = mOrderFormData.ChangeStatus(mFormCode, newStatus.GetHashCode(), csno, csName);
            StatusEnum currentStatus;
            string currentName;
            // The status is read again after the update, because success is judged by whether the
            // stored status actually changed.
            GetStatus(out currentStatus, out currentName);
            // Both a non-zero return and a changed status are needed. Example: return 1 with the
            // status unchanged gives false with "操作失败".
            if (rtn != 0 && currentStatus != mStatus) {
                mLog.FormCode = mFormCode;
                mLog.LogTxt += string.Format("修改状态为:{0}", currentName);
                mLog.Add();
                result = true;
            } else {
                msg = "操作失败";
            }
            // A data-layer return of -2 replaces the message with "-2" whatever the result was.
            if (rtn == -2) {
                msg = "-2";
            }
            return result;
        }

        public DataSet ListAllStatus() {
            return mOrderFormData.ListAllStatus();
        }

        public DataSet ListAllStatusHouse() {
            return mOrderFormData.ListAllStatusHouse();
        }

        public DataSet ListByCondition(string condition) {
            return mOrderFormData.ListByCondition(condition);
        }

        public DataSet ListTransfer() {
            return mTransferData.List();
        }

        /// <summary>
        /// 释放订单的支付信息和可定量并作废
        /// </summary>
        public bool ReleaseForOrder(string oper, string ip, string remark, int zuoFeiSource) {
            // Does nothing and returns false when no order is loaded.
            if (mFormCode <= 0) return false;
            return mOrderFormData.ReleaseForOrder(mFormCode, oper, ip, remark, zuoFeiSource);
        }

        /// <summary>
        /// 是否卡支付
        /// </summary>
        public static bool IsCardPay(string paymentTypeID) {
            // Cards are recognised only by these three codes; all other payment types count as
            // non-card.
            return paymentTypeID == CardCode || paymentTypeID == GiftCashCode || paymentTypeID == DmCode;
        }

        /// <summary>
        /// 作废原订单生成新订单并转移支付信息
        /// </summary>
        /// <param name="oper">操作员</param>
        /// <param name="ip">IP地址</param>
        /// <param name="newOF">新生成的订单</param>
        /// <param name="isMustReturnMoneyToProductCard">金额不足退款到卡时，是否强制让卡减成负数而使用该卡已有的金额</param>
        /// <param name="useCardNeedSum">新订单使用需要达到购物金额数无则0</param>
        /// <returns></returns>
        public bool OrderDefeasanceAndReCreate(string oper, string ip, OrderForm newOF, int isMustReturnMoneyToProductCard, decimal useCardNeedSum) {
            bool f = false;
            // Valid payments are read before the release, which frees them; afterwards they could
            // no longer be listed.
            DataTable dt = ListValidPay();
            // Lists the stored procedures the steps below call, so the data layer can prepare them
            // before the unit of work starts.
            Selnotec.ERP.DAL.Common.ActiveSpCacheFor(new string[] { "ProcOrderDetailReleaseForOrderEx", "ProcOrderFormInsertEx7", "ProcOrderDetailInsert_AddPoints", "ProcOrderSuitInsert", "ProcOrderLogInsertSub", "ProcGiftCardIOInsert", "ProcBankSetUserMoneyEx", "ProcOrderPaymentInsert2" });
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // Nothing else happens unless the old order is released and voided.
                if (this.ReleaseForOrder(oper, ip, "此订单在打印后(或有效后打印前更改仓库)被修改，其支付信息、可定量均被释放，并将状态改为已作废", 0)) {
                    newOF.IsModify = true;
                    // A new order using PinyouCode is assigned ExpressCompany.PostOfficeID.
                    if (newOF.TransferID == PinyouCode)
                        newOF.ExpressCompanyID = ExpressCompany.PostOfficeID;
                    newOF.Log.Operater = oper;
                    newOF.Log.LogTxt = string.Format("订单{0}因打印后(或有效后打印前更改仓库)修改而重新生成的订单", this.mFormCode);
                    newOF.Log.IP = ip;
                    // The old order code links the new order back; Create appends its status text
                    // to the log text set just above.
                    newOF.Create(this.mFormCode, isMustReturnMoneyToProductCard);
                    // mPaidPrice comes from this instance, so the old order must have been loaded,
                    // for example with View, for payments to move.
                    if (this.mPaidPrice > 0) {
                        // Compared with the new order's Price. The second overload uses the goods
                        // total instead.
                        bool giftCompliance = newOF.Price >= useCardNeedSum;
                        if (!Selnotec.ERP.Common.Data.Common.DataTableIsEmpty(dt)) {
                            foreach (DataRow dr in dt.Rows) {
                                string payTypeID = dr["PaymentTypeiD"].ToString();
                                string cardNum = dr["CardNum"].ToString();
                                decimal paymentSum = Convert.ToDecimal(dr["PaymentSum"]);
                                //卡支付，且目标订单金额不足以使用该卡则将该卡金额退回原支付的卡
                                if (!giftCompliance && IsCardPay(payTypeID) && !string.IsNullOrEmpty(cardNum)) {
                                    // The card's whole payment goes back to the card, because the
                                    // new order no longer reaches the card's minimum spend.
                                    GiftCard.GiftCardInfo gci = new Selnotec.ERP.BLL.GiftCard.GiftCardInfo();
                                    gci.ReturnBack(cardNum, paymentSum, "系统", string.Empty, "因订单修改后不满足该卡所要求的购物金额，支付取消，该卡金额回充");
                                } else {
                                    // Each kept payment is copied into the new order's shared
                                    // payment object and recorded one at a time.
                                    newOF.Payment.PaymentSum = paymentSum;
                                    newOF.Payment.PaymentTypeID = payTypeID;
                                    newOF.Payment.PaymentComment = dr["PaymentComment"].ToString();
                                    newOF.Payment.PaymentBank = dr["PaymentBank"].ToString();
                                    newOF.Payment.PaymentTime = DateTime.Now;
                                    newOF.Payment.CardNum = cardNum;
                                    newOF.Payment.ByPeople = dr["ByPeoPle"].ToString();
                                    newOF.Payment.InputMan = dr["InputMan"].ToString();
                                    decimal diff = 0;
                                    //记录付款
                                    if (newOF.Pay(out diff) && diff > 0) {//diff > 0代表支付金额大于订单总额，目标订单金额变小了
                                        // A surplus goes to the user's balance when the payment
                                        // allows it; otherwise a card payment has the surplus
                                        // returned to its card. A non-card surplus that cannot be
                                        // returned is not moved.
                                        bool canReturn = dr["CanReturn"] != DBNull.Value ? Convert.ToBoolean(dr["CanReturn"]) : false;
                                        if (canReturn) {
                                            Bank bank = new Bank { UserID = newOF.UserID };
                                            bank.SetUserMoney(diff, newOF.FormCode, oper, ip, string.Format("订单{0}已付金额转订单{1}时多余金额", this.mFormCode, newOF.FormCode));
                                        } else if (IsCardPay(payTypeID) && !string.IsNullOrEmpty(cardNum)) {
                                            //卡支付则重新回充余额
                                            GiftCard.GiftCardInfo gci = new Selnotec.ERP.BLL.GiftCard.GiftCardInfo();
                                            gci.ReturnBack(cardNum, diff, "系统", string.Empty, "因订单修改后金额变少，该卡金额回充");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Set once the release and creation have run, whatever happened to the
                    // individual payments.
                    f = true;
                }
                w.Complete();
            }
            return f;
        }

        /// <summary>
        /// 作废原订单生成新订单并转移支付信息
        /// </summary>
        /// <param name="oper">操作员</param>
        /// <param name="ip">IP地址</param>
        /// <param name="newOrder">新生成的订单</param>
        /// <param name="of">原订单</param>
        /// <param name="isMustReturnMoneyToProductCard">金额不足退款到卡时，是否强制让卡减成负数而使用该卡已有的金额</param>
        /// <param name="useCardNeedSum">新订单使用需要达到购物金额数无则0</param>
        /// <param name="remark">备注</param>
        /// <returns></returns>
        public bool OrderDefeasanceAndReCreate(string oper, string ip, OrderInfo newOrder, OrderForm of, int isMustReturnMoneyToProductCard, decimal useCardNeedSum, string remark)
        {
            bool f = false;
            // The code and user come from of, while the release, payment list and paid amount come
            // from this instance, so both should describe the same order.
            long oldFormCode = of.FormCode;
            DataTable dt = ListValidPay();
            bool enjoyVipAreaActivity;
            try
            {
                // A failed lookup is logged and treated as no points-for-freight, so the
                // re-creation still goes ahead.
                enjoyVipAreaActivity = GetOrderEnjoyVipAreaActivity(of.FormCode);
            }
            catch (Exception ex)
            {
                enjoyVipAreaActivity = false;
                logger.Error(string.Format("获取订单{0}是否参与积分免运费报错", of.FormCode), ex);
            }
            // The id is assigned before the unit of work, so newOrder.Id exists for the log entry
            // and the payment records below.
            mOrderFormData.GenerateOrderId(newOrder);

            bool rtnValue;
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // The new order is inserted only after the old one is released and voided.
                rtnValue = this.ReleaseForOrder(oper, ip, "订单在进入仓库操作环节后因客服修改而作废，其支付信息、可定量均被释放，并将状态改为已作废", 0);
                if (rtnValue)
                {
                    newOrder.IsModify = true;
                    if (newOrder.ShipInfo.TransferId == PinyouCode)
                        newOrder.ShipInfo.ExpressCompanyId = ExpressCompany.PostOfficeID;
                    // Earlier log entries on newOrder are replaced by one entry that names the
                    // voided order and the remark.
                    newOrder.Logs.Clear();
                    newOrder.Logs.Add(new OrderLogInfo(newOrder, oper, ip, string.Format("订单{0}在进入仓库操作环节后因客服修改而作废,重新生成的订单:{1}",oldFormCode,remark), OrderLogType.WLZZCZ));
                    // The same path as Create(OrderInfo,int), running inside this method's unit of
                    // work.
                    InsertWholeOrder(newOrder, isMustReturnMoneyToProductCard);
                    f = true;
                }
                w.Complete();
            }

            if(f)
            {
                // Runs only after the unit of work is done, like the plain create path.
                DoAfterNewOrderCreated(newOrder);
            }

            // Payment transfer happens outside the unit of work and only when the old order had
            // paid something.
            if (rtnValue && this.mPaidPrice > 0)
            {
                // Uses the goods total of the new order to decide whether card payments still
                // qualify.
                bool giftCompliance = newOrder.SumInfo.GoodsSum >= useCardNeedSum;
                if (!Selnotec.ERP.Common.Data.Common.DataTableIsEmpty(dt))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string payTypeID = dr["PaymentTypeiD"].ToString();
                        string cardNum = dr["CardNum"].ToString();
                        decimal paymentSum = Convert.ToDecimal(dr["PaymentSum"]);
                        //卡支付，且目标订单金额不足以使用该卡则将该卡金额退回原支付的卡
                        if (!giftCompliance && IsCardPay(payTypeID) && !string.IsNullOrEmpty(cardNum))
                        {
                            GiftCard.GiftCardInfo gci = new Selnotec.ERP.BLL.GiftCard.GiftCardInfo();
                            gci.ReturnBack(cardNum, paymentSum, "系统", string.Empty, "因订单修改后不满足该卡所要求的购物金额，支付取消，该卡金额回充");
                        }
                        else
                        {
                            OrderPaymentInfo payment = new OrderPaymentInfo();
                            payment.PaySum = paymentSum;
                            payment.TypeId = payTypeID;
                            payment.Comment = dr["PaymentComment"].ToString();
                            payment.Paybank = dr["PaymentBank"].ToString();
                            payment.PayTime = DateTime.Now;
                            // The card object carries only CardID, so OrderPaymentInfo has the
                            // card number for the record.
                            payment.Card = new Selnotec.Card.GiftCard();
                            payment.Card.CardID = cardNum;
                            payment.ByPeople = dr["ByPeoPle"].ToString();
                            // Recorded through of but owned by newOrder, so the payment lands on
                            // the new order.
                            payment.Order = newOrder;
                            decimal diff = 0;
                            //记录付款
                            if (of.Pay(payment, out diff) && diff > 0)//diff > 0代表支付金额大于订单总额，目标订单金额变小了
                            {
                                // Same surplus rule as the first overload: credit the balance when
                                // allowed, else return card money to the card.
                                bool canReturn = dr["CanReturn"] != DBNull.Value ? Convert.ToBoolean(dr["CanReturn"]) : false;
                                if (canReturn)
                                {
                                    Bank bank = new Bank { UserID = newOrder.UserID };
                                    bank.SetUserMoney(diff, newOrder.Id, oper, ip, string.Format("订单{0}已付金额转订单{1}时多余金额", oldFormCode, newOrder.Id));
                                }
                                else //若不可退并且是卡支付金额变小则退入该卡
                                {
                                    //卡支付则重新回充余额
                                    if (IsCardPay(payTypeID) && !string.IsNullOrEmpty(cardNum))
                                    {
                                        GiftCard.GiftCardInfo gci = new Selnotec.ERP.BLL.GiftCard.GiftCardInfo();
                                        gci.ReturnBack(cardNum, diff, "系统", string.Empty, "因订单修改后金额变少，该卡金额回充");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns the points-for-freight amount Config.PointequalFreightValue to the user once
            // the old order is voided.
            if (enjoyVipAreaActivity && rtnValue)
            {
                Bank bank = new Bank();
                bank.UserID = of.UserID;
                bank.UpdateUserPoints(of.UserID, Config.PointequalFreightValue, oldFormCode.ToString(), "系统", string.Format("订单{0}打印后作废，将抵运费积分退还", oldFormCode), "", 0);
            }

            if (rtnValue)
            {
                // Any points-to-freight record on the old order is cancelled and its points
                // returned.
                int needCancelPoints = vipMemberAreaService.GetPointsOfJoinPointToTran(oldFormCode);
                if (needCancelPoints > 0)
                    vipMemberAreaService.CancelPointToTranAndReturnBackUserPoint(of.UserID, oldFormCode);
            }
            return f;
        }

        /// <summary>
        /// 获取可退已付金额
        /// </summary>
        public decimal GetCanReturnPaid() {
            // Returns 0 with no order; otherwise the payment object computes the refundable paid
            // amount.
            if (mFormCode <= 0) return 0;
            return mPayment.GetCanReturnPaid(mFormCode);
        }

        /// <summary>
        /// 获取非送货上门的配送方式
        /// </summary>
        public DataTable ListUnD2DTransfer() {
            // Takes the first table of the delivery list and strips the codes '01' and '04' from
            // it.
            DataTable dt = ListTransfer().Tables[0];
            DataRow[] rows = dt.Select("TransferID='01' or TransferID='04'");
            // Select returns a separate array, so removing rows while looping over it is allowed.
            foreach (DataRow row in rows) {
                dt.Rows.Remove(row);
            }
            return dt;
        }

        public DataSet ListPayments() {
            return mPaymentsData.ListAll();
        }

        public DataTable ListPaymentsForCustomer() {
            return mPaymentsData.ListForCustomer();
        }

        public DataTable ListPaymentsForCustomerPlus(int IsPhoneCmbChina) {
            return mPaymentsData.ListForCustomerPlus(IsPhoneCmbChina);
        }

        public DataTable ListUnCODForCustomer() {
            return mPaymentsData.ListUnCODForCustomer();
        }

        public DataTable ListUnCODForCustomerPlus(int IsPhoneCmbChina) {
            return mPaymentsData.ListUnCODForCustomerPlus(IsPhoneCmbChina);
        }

        public DataTable ListInvoiceType() {
            return mInvoiceTypeData.ListAll().Tables[0];
        }

        /// <summary>
        /// 获取订单状态名称
        /// </summary>
        public static string StatusShow(StatusEnum sEnum) {
            // Maps each defined status to its label; an undefined value, such as one parsed from
            // an unknown number, gives "未知".
            string result = string.Empty;
            switch (sEnum) {
                case StatusEnum.WaitSys:
                    result = "等待系统处理";
                    break;
                case StatusEnum.Refuse:
                    result = "拒收已入库";
                    break;
                case StatusEnum.Recycle:
                    result = "已作废";
                    break;
                case StatusEnum.NoStock:
                    result = "缺库存";
                    break;
                case StatusEnum.Wait:
                    result = "待核";
                    break;
                case StatusEnum.Cancel:
                    result = "无效";
                    break;
                case StatusEnum.Unsure:
                    result = "等待客服处理";
                    break;
                case StatusEnum.Sure:
                    result = "有效待分配";
                    break;
                case StatusEnum.WaitPay:
                    result = "有效待支付";
                    break;
                case StatusEnum.WaitRedeploy:
                    result = "有效待调拨";
                    break;
                case StatusEnum.Printed:
                    result = "已打印";
                    break;
                case StatusEnum.Picked:
                    result = "正在配货";
                    break;
                case StatusEnum.Packed:
                    result = "已打包";
                    break;
                case StatusEnum.OutStock:
                    result = "已出库未配送";
                    break;
                case StatusEnum.SendOut:
                    result = "配送在途";
                    break;
                case StatusEnum.SetExpress:
                    result = "已分配";
                    break;
                case StatusEnum.EnterStation:
                    result = "已入站";
                    break;
                case StatusEnum.SetDeliverMan:
                    result = "已分配配送员";
                    break;
                case StatusEnum.OutStation:
                    result = "已送出";
                    break;
                case StatusEnum.SendFailed:
                    result = "送达失败";
                    break;
                case StatusEnum.SendSuccess:
                    result = "送达成功";
                    break;
                case StatusEnum.CustomerRefuse:
                    result = "拒收";
                    break;
                default:
                    result = "未知";
                    break;
            }
            return result;
        }

        public DataTable PagingByCondition(string pCondition) {
            int records, pages;
            // The condition string goes to the data layer as is. The totals are written back into
            // mPage.
            DataSet ds = mOrderFormData.PagingByCondition(pCondition, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            // Returns null when the data layer returns no tables.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public DataTable PagingByConditionEx(string condition) {
            int records, pages;
            DataSet ds = mOrderFormData.PagingByConditionEx(condition, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public DataTable PagingByCondition(string pCondition, string fields) {
            int records, pages;
            DataSet ds = mOrderFormData.PagingByCondition(pCondition, fields, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public DataTable PagingByCondition(string pCondition, out decimal allPrice, out decimal goodsPrice, bool isSimpleSearch) {
            int records, pages;
            DataSet ds = mOrderFormData.PagingByCondition(pCondition, mPage.PageSize, mPage.PageNo, out records, out pages, out allPrice, out goodsPrice, isSimpleSearch);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public DataTable CibShopOrdersByCondition(string pCondition, out int records, out decimal allPrice, out decimal paidPricesum, out decimal premiumPartpricesum, out decimal paymentsum, bool isSimpleSearch) {
            // Unlike the Paging* methods, this neither reads nor updates mPage; the row count
            // comes back through records.
            DataSet ds = mOrderFormData.CibShopOrdersByCondition(pCondition, out records, out allPrice, out paidPricesum, out premiumPartpricesum, out paymentsum, isSimpleSearch);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public int GetEmbroideryValidOrderCount(string condition) {
            return mOrderFormData.GetEmbroideryValidOrderCount(condition);
        }

        public decimal GetEmbroideryZhiBanSum(string condition) {
            return mOrderFormData.GetEmbroideryZhiBanSum(condition);
        }

        public DataTable EmbroideryExportByCondition(string condition) {
            // Positional columns: column 4 of each exported row is increased by the suit count of
            // the order whose code is in column 0.
            DataTable dt = mOrderFormData.EmbroideryExportByCondition(condition).Tables[0];
            foreach (DataRow row in dt.Rows) {
                row[4] = Convert.ToInt32(row[4]) + mOrderFormData.GetOrderSuitCount(row[0].ToString());
            }
            return dt;
        }

        public DataTable ExportByCondition(string condition) {
            return mOrderFormData.ExportByCondition(condition).Tables[0];
        }

        /// <summary>
        /// 查询已分配的订单
        /// </summary>
        public DataTable SearchDistributed(string province, string city, string area, DateTime beginTime, DateTime endTime, int currentExpressCompanyID) {
            // Only rows with DistributeStatus null or up to 1 and a positive status are kept.
            string condition = " where ( DistributeStatus is null or DistributeStatus<=1) and f.Status>0";
            // The dates are written into the SQL text in their default string form, so their
            // format follows the current culture.
            condition += string.Format(" and f.UpdateTime>='{0}' and f.UpdateTime<='{1}' ", beginTime, endTime);
            condition += Selnotec.ERP.BLL.Area.GetSqlForArea(area, city, province, "f");
            // Keeps orders paid with payment code '01', delivered with transfer code '04', or
            // fully paid, where paid is at least Price plus TransferPrice plus AdditionalPrice.
            condition += " AND ( f.PaymentTypeID='01'  or f.TransferID='04' or   f.PaidPrice>=(f.Price+f.TransferPrice+f.AdditionalPrice)) ";
            // A company id of 0 or less means no company filter.
            if (currentExpressCompanyID > 0) {
                condition += " and f.ExpressCompanyID=" + currentExpressCompanyID;
            }
            return mOrderFormData.SearchDistributed(condition).Tables[0];
        }

        public DataSet GetCancelledAfterPrint(DateTime beginTime, DateTime endTime) {
            return mOrderFormData.GetCancelledAfterPrint(beginTime, endTime);
        }

        public DataSet GetDisuseOrder(DateTime beginTime, DateTime endTime, int disuseType, int flowType, string condition) {
            return mOrderFormData.GetDisuseOrder(beginTime, endTime, disuseType, flowType, condition);
        }

        public DataSet GetDisuseOrderByFormCode(string formCode) {
            return mOrderFormData.GetDisuseOrderByFormCode(formCode);
        }

        public DataSet GetDisusedOrder(DateTime beginTime, DateTime endTime) {
            // Makes the same data call as GetCancelledAfterPrint.
            return mOrderFormData.GetCancelledAfterPrint(beginTime, endTime);
        }

        public DataTable GetOutstock() {
            // Filters by this instance's mStatus and mHouseCode, so set Status and HouseCode
            // first.
            return mOrderFormData.GetOutstockByStatus(mStatus.GetHashCode(), mHouseCode).Tables[0];
        }

        public DataTable GetSendByStatus(int iIndex) {
            // Also uses mSendHouseSign and mTransferStatus from this instance.
            return mOrderFormData.GetSendByStatus(iIndex, mStatus.GetHashCode(), mHouseCode, mSendHouseSign, mTransferStatus).Tables[0];
        }

        public DataTable GetByOutstock(string outCode) {
            return mOrderFormData.GetByOutStock(outCode).Tables[0];
        }

        public DataTable ListForStockByCondition(string condition, string fields) {
            return mOrderFormData.ListForStockByCondition(condition, fields).Tables[0];
        }

        public DataTable ListForRePrint(string condition, string fields) {
            return mOrderFormData.ListForRePrint(condition, fields).Tables[0];
        }

        public DataTable ListForChinaPostPrint(long formId, string outStockId, string batchNo, string houseId) {
            return mOrderFormData.ListForChinaPostPrint(formId, outStockId, batchNo, houseId);
        }

        public DataTable Search(string condition, int listSize) {
            return mOrderFormData.ListByCondition2(condition, listSize).Tables[0];
        }

        public DataTable PagingForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign) {
            return mOrderFormData.PagingForFinancy(expressCom, beginTime, endTime, statusFlag, payFlag, mPage, iSendHouseSign);
        }

        public DataTable ListForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign) {
            return mOrderFormData.ListForFinancy(expressCom, beginTime, endTime, statusFlag, payFlag, iSendHouseSign);
        }

        public void SumPriceForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign, out decimal totalSum, out decimal goodsSum, out decimal paidSum) {
            mOrderFormData.SumPriceForFinancy(expressCom, beginTime, endTime, statusFlag, payFlag, iSendHouseSign, out totalSum, out goodsSum, out paidSum);
        }

        public DataTable PagingForHouse1(string condition, int pageSize, int pageNo, out int records, out int pages) {
            return mOrderFormData.PagingForHouse1(condition, pageSize, pageNo, out records, out pages);
        }

        public DataTable PagingForHouse(int iWhichTime, int iTime, int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign) {
            return mOrderFormData.PagingForHouse(iWhichTime, iTime, expressCom, beginTime, endTime, statusFlag, payFlag, mPage, iSendHouseSign);
        }

        public DataTable ListForHouse(int iWhichTime, int iTime, string expressComList, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign) {
            return mOrderFormData.ListForHouse(iWhichTime, iTime, expressComList, beginTime, endTime, statusFlag, payFlag, iSendHouseSign);
        }

        /// <summary>
        /// 更新运费
        /// </summary>
        public void UpdateTransferPrice(decimal price) {
            // With no order nothing is written. The log appends the new price to any existing
            // text.
            if (mFormCode <= 0) return;
            mOrderFormData.UpdateTransferPrice(mFormCode, price);
            mLog.FormCode = mFormCode;
            mLog.LogTxt = mLog.LogTxt + " 更新运费" + price;
            mLog.Add();
        }

        /// <summary>
        /// 退款
        /// </summary>
        public bool Refundment(decimal price, string oper, string ip, string remark) {
            // Returns false with no order; otherwise the data layer records the refund.
            if (mFormCode <= 0) return false;
            return mOrderFormData.Refundment(mFormCode, price, oper, ip, remark);
        }

        /// <summary>
        /// 获取送货时间选项
        /// </summary>
        public static string[] GetDeliveryTime() {
            // Four fixed choices shown for the delivery time.
            return new string[] { "工作日、双休日与假日均可送货", "只双休日、假日送货（工作日不用送）", "只工作日送货（双休日、假日不用送）（注：写字楼 / 商用地址客户请选择）", "学校地址 / 地址白天没人，请尽量安排其他时间送货（注：特别安排可能超出预计送货天数）" };
        }

        /// <summary>
        /// 更新明细售价
        /// </summary>
        public void UpdateDetailSellPrice(string productCode, string suitCode, int suitRowNo, decimal newPrice) {
            // The product, suit and row number go through the shared detail object's properties
            // before UpdateSellPrice runs.
            if (mFormCode <= 0) return;
            mOrderDetail.FormCode = mFormCode;
            mOrderDetail.ProductCode = productCode;
            mOrderDetail.SuitCode = suitCode;
            mOrderDetail.SuitRowNo = suitRowNo;
            mOrderDetail.UpdateSellPrice(newPrice);
            mLog.FormCode = mFormCode;
            // No text is set here, so the log entry uses whatever mLog already holds.
            mLog.Add();
        }

        public bool DelCard() {
            // A log entry is written only when the data layer reports the card removed.
            if (mFormCode <= 0) return false;
            if (mOrderDetail.DelCard(mFormCode)) {
                mLog.FormCode = mFormCode;
                mLog.Add();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 添加订单日志
        /// </summary>
        public void AddLog() {
            // Operator and text must be set on Log first; each missing part throws before anything
            // is written.
            if (mFormCode <= 0) throw new Exception("添加日志需订单号");
            if (string.IsNullOrEmpty(mLog.Operater)) throw new Exception("请赋值操作人");
            if (string.IsNullOrEmpty(mLog.LogTxt)) throw new Exception("请赋值操作日志");
            mLog.FormCode = mFormCode;
            mLog.Add();
        }

        /// <summary>
        /// 添加入库日志
        /// </summary>
        public void AddLog(long orderCode, string operater, string ip, string voucherType, string voucherCode) {
            // Replaces this instance's order code with the given one before logging.
            mFormCode = orderCode;
            mLog.Operater = operater;
            mLog.IP = ip;
            mLog.LogTxt = string.Format("{0}入库，入库单号{1}", voucherType, voucherCode);
            AddLog();
        }

        public void PriceStat(DateTime beginTime, DateTime endTime, int comID, int stationID, out int orders, out decimal total, out decimal paid) {
            mOrderFormData.PriceStat(beginTime, endTime, comID, stationID, out orders, out total, out paid);
        }

        public DataTable GetNeedInvoice(DateTime beginTime, DateTime endTime, int type, string province, string city, string area) {
            return mOrderFormData.GetNeedInvoice(beginTime, endTime, type, province, city, area).Tables[0];
        }

        public void SetInvoiced(string oper, string ip) {
            // Only exactly 0 is rejected here.
            if (mFormCode == 0) {
                throw new Exception("FormCode must be evaluated");
            }
            mOrderFormData.SetInvoiced(mFormCode);
        }

        public DataSet GetAutoStock(DateTime beginTime, DateTime endTime) {
            return mOrderFormData.GetAutoStock(beginTime, endTime);
        }

        /// <summary>
        /// 修改媒体
        /// </summary>
        public void ChangeMedia(string IP, string operater, string remark) {
            // No order-code check; the log records the caller's remark as its text.
            mOrderFormData.ChangeMeida(mFormCode, mMediaCode);
            mLog.FormCode = mFormCode;
            mLog.IP = IP;
            mLog.Operater = operater;
            mLog.LogTxt = remark;
            mLog.Add();
        }

        public void SetStation(string oper, string ip, string stationName) {
            SetStation(oper, ip, stationName, false);
        }

        public void SetStation(string oper, string ip, string stationName, bool isMove) {
            // Both the order and a station id must be set; stationName only becomes part of the
            // log text.
            if (mFormCode == 0) throw new Exception("Formcode cannot be null");
            if (mExpressCompanyID == 0) throw new Exception("Express Station ID cannot be null");
            // The prefix records whether the order moved to another station or was assigned for
            // the first time.
            string prefix = isMove ? "转至配送站点：" : "分配配送站点：";
            mOrderFormData.SetStation(mFormCode, mExpressCompanyID, prefix + stationName, oper, ip, false);
        }

        public void SetStation(string oper, string ip, string stationName, bool isMove, bool isDelivered) {
            if (mFormCode == 0) throw new Exception("Formcode cannot be null");
            if (mExpressCompanyID == 0) throw new Exception("Express Station ID cannot be null");
            string prefix = isMove ? "转至配送站点：" : "分配配送站点：";
            mOrderFormData.SetStation(mFormCode, mExpressCompanyID, prefix + stationName, oper, ip, isDelivered);
        }

        public bool SetStationByStation(string oper, string ip) {
            if (mFormCode == 0) throw new Exception("Formcode cannot be null");
            if (mExpressCompanyID == 0) throw new Exception("Express Station ID cannot be null");
            return mOrderFormData.SetStationByStation(mFormCode, mExpressCompanyID, oper, ip);
        }

        /// <summary>
        /// 加载分配信息
        /// </summary>
        public bool ViewDistribute() {
            // Fills only the fields used for distribution; returns false with the reader disposed
            // when no row exists.
            if (mFormCode == 0) {
                throw new Exception("FormCode can't be 0");
            }
            SqlDataReader dr = mOrderFormData.ViewDistribute(mFormCode);
            if (!dr.HasRows) {
                dr.Dispose();
                return false;
            }
            if (dr.Read()) {
                mHouseCode = dr["HouseCode"].ToString();
                mAddress = dr["Address"].ToString();
                mPostTime = DateTime.Parse(dr["PostTime"].ToString());
                // Goes through the Status setter, so StatusName is recomputed by StatusShow rather
                // than read from the database.
                Status = (StatusEnum)Enum.Parse(typeof(StatusEnum), dr["Status"].ToString());
                mExpressCompanyID = int.Parse(dr["ExpressCompanyID"].ToString());
                mExpressCompanyName = dr["CompanyName"].ToString();
                mTransferWay = dr["TransferWay"].ToString();
                mPaymentType = dr["PaymentType"].ToString();
                mArea = dr["Area"].ToString();
                mPaidPrice = Convert.ToDecimal(dr["PaidPrice"]);
                mTotalPrice = Convert.ToDecimal(dr["TotalPrice"]);
                // A null DeliverTime becomes DateTime's default value.
                mDeliverTime = (dr["DeliverTime"] as DateTime?).GetValueOrDefault();
                AllPoints = Convert.ToInt32(dr["Points"]);
            }
            dr.Close();
            dr.Dispose();
            return true;
        }

        /// <summary>
        /// 获取站点的订单
        /// </summary>
        public DataSet GetDataOfStation(int stationID, string fileds, string subCondition) {
            // A station id of 0 lists all orders. Any other id covers that station and every
            // station whose NodePath contains it.
            string table = "View_OrderForm (nolock)";
            string condition = string.Empty;
            if (stationID == 0) {
                condition = " where 1=1 ";
            } else {
                // Example: id 5 matches a station with NodePath ",1,5,9," because the pattern is
                // ",5,".
                condition = string.Format(" Where ExpressCompanyID in (select ExpressCompanyID from ExpressCompany(nolock) where ExpressCompanyID={0} or NodePath like '%,{0},%') ", stationID);
            }
            condition += subCondition;
            int records, pages;
            // The order code gives the fixed sort; page size and number come from mPage, and the
            // totals go back into it.
            DataSet ds = Selnotec.ERP.DAL.Common.PagingByCondition(fileds, table, "order by FormCode", condition, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds;
        }

        public DataSet AutoCancelList() {
            return mOrderFormData.AutoCancelList();
        }

        public bool AutoCancel() {
            // Returns false or 0 with no order loaded; AutoValid below follows the same rule.
            if (mFormCode <= 0) return false;
            return mOrderFormData.AutoCancel(mFormCode);
        }

        public DataSet AutoRemindList() {
            return mOrderFormData.AutoRemindList();
        }

        public DataSet AutoValidList() {
            return mOrderFormData.AutoValidList();
        }

        public int AutoValid() {
            if (mFormCode <= 0) return 0;
            return mOrderFormData.AutoValid(mFormCode);
        }

        public DataTable ListForGatheringByCodeString(string codes) {
            return mOrderFormData.ListForGatheringByCodeString(codes).Tables[0];
        }

        public DataTable ListForGatheringByOrderNumber(string codes) {
            return mOrderFormData.ListForGatheringByOrderNumber(codes).Tables[0];
        }

        public DataSet ListForDailyAccount(int stationID, int isCOD, int isMainHouse, string deliverTime, string houseCode) {
            // Without a house code the shorter overload is used; otherwise the house code is
            // passed as well.
            if (string.IsNullOrEmpty(houseCode)) {
                return mOrderFormData.ListForDailyAccount(stationID, isCOD, isMainHouse, deliverTime);
            }
            return mOrderFormData.ListForDailyAccount(stationID, isCOD, isMainHouse, deliverTime, houseCode);
        }

        public void UpdateWaitRedeploy(string houseCode) {
            mOrderFormData.UpdateWaitRedeploy(houseCode);
        }

        public void UpdateNoStock() {
            mOrderFormData.UpdateNoStock();
        }

        public ArrayList ListWaitRedeploy(string houseCode) {
            ArrayList list = new ArrayList();
            // Collects the FormCode column values into an ArrayList without type conversion.
            SqlDataReader dr = mOrderFormData.ListWaitRedeploy(houseCode);
            while (dr.Read()) {
                list.Add(dr["FormCode"]);
            }
            dr.Close();
            dr.Dispose();
            return list;
        }

        public ArrayList ListNoStock() {
            ArrayList list = new ArrayList();
            SqlDataReader dr = mOrderFormData.ListNoStock();
            while (dr.Read()) {
                list.Add(dr["FormCode"]);
            }
            dr.Close();
            dr.Dispose();
            return list;
        }

        public DataSet ListCardExp() {
            DataSet ds = new DataSet();
            if (mFormCode > 0) {
                ds = mOrderFormData.GetCardExp(mFormCode);
            }
            return ds;
        }

        public int BuildUser() {
            int result = 0;
            if (mFormCode > 0) {
                result = mOrderFormData.BuildUser(mFormCode);
            }
            return result;
        }

        public DataSet BuildUserList() {
            return mOrderFormData.BuildUserList();
        }

        /// <summary>
        /// 获取当前订单状态
        /// </summary>
        public bool GetStatus(out StatusEnum status, out string statusName) {
            bool result = false;
            // Returns false with Cancel and an empty name when no order is loaded or the data
            // layer finds none.
            status = StatusEnum.Cancel;
            statusName = string.Empty;
            if (mFormCode > 0) {
                int statusId;
                result = mOrderFormData.GetStatus(mFormCode, out statusId, out statusName);
                // The id is parsed as text, so an undefined number still yields an enum value.
                if (result) status = (StatusEnum)Enum.Parse(typeof(StatusEnum), statusId.ToString());
            }
            return result;
        }

        public bool AddBarCode(string barCode) {
            bool result = false;
            // No data call without an order code.
            if (mFormCode > 0) {
                result = mOrderFormData.AddBarCode(barCode, mFormCode);
            }
            return result;
        }

        public void DelBarCode(string barCode) {
            mOrderFormData.DelBarCode(barCode, mFormCode);
        }

        public bool IsUsedBarCode(string barCode) {
            return mOrderFormData.IsUsedBarCode(barCode);
        }

        public bool IsUsedzjxCode(string barCode) {
            return mOrderFormData.IsUsedzjsCode(barCode);
        }

        public string GetBigestBarCode(string barCode) {
            return mOrderFormData.GetBigestBarCode(barCode);
        }

        public long GetFormCode(string barCode) {
            return mOrderFormData.GetFormCode(barCode);
        }

        public DataTable GetOrdersByCodeStringAndStatus(string codeList, StatusEnum statusEnum) {
            return mOrderFormData.GetOrdersByCodeStringAndStatus(codeList, statusEnum.GetHashCode()).Tables[0];
        }

        public DataTable GetShipmentDelivery(string condition, string operateType, DateTime startDate, DateTime endDate) {
            return mOrderFormData.GetShipmentDelivery(condition, operateType, startDate, endDate);
        }

        public DataTable GetShipmentDeliveryWuZhou(string condition, string operateType, DateTime startDate, DateTime endDate) {
            return mOrderFormData.GetShipmentDeliveryWuZhou(condition, operateType, startDate, endDate);
        }

        public DataTable GetShipmentDeliveryDaily(string condition, string operateType, DateTime startDate, DateTime endDate, int Days) {
            return mOrderFormData.GetShipmentDeliveryDaily(condition, operateType, startDate, endDate, Days);
        }

        public DataTable GetShipmentDeliveryDailyWuZhou(string condition, string operateType, DateTime startDate, DateTime endDate, int Days) {
            return mOrderFormData.GetShipmentDeliveryDailyWuZhou(condition, operateType, startDate, endDate, Days);
        }

        public DataTable ListForExpressCompany(string condition, string oper, string ip, string remark, int companyid, DateTime accountTime, int pageType) {
            return mOrderFormData.ListForExpressCompany(condition, oper, ip, remark, companyid, accountTime, pageType).Tables[0];
        }

        public DataTable ListForExpressCompanyByBatch(string batchNo, string condition, string oper, string ip, string remark, DateTime accountTime, int pageType) {
            return mOrderFormData.ListForExpressCompanyByBatch(batchNo, condition, oper, ip, remark, accountTime, pageType).Tables[0];
        }

        public DataTable ListForExpressCompanyByBatchEx(string batchNo, string pCondition, int pageType) {
            return mOrderFormData.ListForExpressCompanyByBatchEx(batchNo, pCondition, pageType).Tables[0];
        }

        public DataTable ListForExpressCompanyByBatchListEx(int expressCompanyId, string pCondition, int pageType) {
            return mOrderFormData.ListForExpressCompanyByBatchListEx(expressCompanyId, pCondition, pageType).Tables[0];
        }

        public DataTable ListForZJS(string condition, string oper, string ip, string remark) {
            return mOrderFormData.ListForZJS(condition, oper, ip, remark).Tables[0];
        }

        public DataTable ListByOutCode(string outCode, string oper, string ip, string remark) {
            return mOrderFormData.ListByOutCode(outCode, oper, ip, remark).Tables[0];
        }

        public DataTable ListByPrint(string condition, string oper, string ip, string remark) {
            return mOrderFormData.ListByPrint(condition, oper, ip, remark).Tables[0];
        }

        public DataSet StatDealOrder(string condition, string sub) {
            return mOrderFormData.StatDealOrder(condition, sub);
        }

        public DataTable GetDetailWithForOrder() {
            DAL.Order.OrderDetail detailData = new DAL.Order.OrderDetail();
            return detailData.GetDetailWithForOrder(mFormCode).Tables[0];
        }

        public DataTable GetSuitDetail() {
            DAL.Order.OrderSuitData suitData = new DAL.Order.OrderSuitData();
            return suitData.ListByFormCode(mFormCode).Tables[0];
        }

        public DataTable GetSuitDetailFromOrderDetail() {
            DAL.Order.OrderSuitData suitData = new DAL.Order.OrderSuitData();
            return suitData.ListByFormCodeFromOrderDetail(mFormCode).Tables[0];
        }

        public bool SetStatusToDistribute(string oper, string ip, string geter) {
            if (mFormCode <= 0) return false;
            return mOrderFormData.UpdateStatusToDistribute(mFormCode, oper, ip, geter);
        }

        public bool SetStatusToPack(string oper, string ip, string geter, decimal weight, string boxno) {
            if (mFormCode <= 0) return false;
            return mOrderFormData.UpdateStatusToPack(mFormCode, oper, ip, geter, weight, boxno);
        }

        public bool SetStatusToOutStock(long pFormCode, string oper, string ip, string batchNo, int batchDetailStatus, out string msg) {
            if (mFormCode <= 0) {
                throw new Exception("FormCode can't be lower than 0");
            }
            return mOrderFormData.UpdateStatusToOutStock(mFormCode, oper, ip, batchNo, batchDetailStatus, out msg);
        }

        public bool SetStatusToPrint(string oper, string ip) {
            if (mFormCode <= 0) return false;
            return mOrderFormData.UpdateStatusToPrint(mFormCode, oper, ip);
        }

        public bool SetStatusToPrintByUnitwork(string oper, string ip) {
            if (mFormCode <= 0) return false;
            return mOrderFormData.UpdateStatusToPrintByUnitwork(mFormCode, oper, ip);
        }

        public int UpdateMan(string manID, string operater, string ip, int what, out string beforeMan) {
            if (mFormCode <= 0) {
                beforeMan = "";
                return 0;
            }
            return mOrderFormData.UpdateMan(mFormCode, manID, operater, ip, what, out beforeMan);
        }

        public DataTable GetBarCode(long formCode) {
            return mOrderFormData.GetBarCode(formCode).Tables[0];
        }

        public DataTable ListForMan(string condition, string fields) {
            return mOrderFormData.ListForMan(condition, fields).Tables[0];
        }

        public bool UpdateExpressStatus(long orderID, StatusEnum status, string oper, string ip) {
            return mOrderFormData.UpdateDeliveryStatus(orderID, status.GetHashCode(), oper, ip);
        }

        public bool UpdateExpressStatus(long orderID, StatusEnum status, string acceptType, string reject, string resort, string rejectDesc, string resortDesc, string oper, string ip) {
            return mOrderFormData.UpdateDeliveryStatus(orderID, status.GetHashCode(), acceptType, reject, resort, rejectDesc, resortDesc, oper, ip);
        }

        public bool IsRightExpress(int expressID) {
            if (mFormCode <= 0) return false;
            return mOrderFormData.IsRightExpress(mFormCode, expressID);
        }

        public bool UpdateDeliverMan(long orderID, string deliverManID, string oper, string ip) {
            return mOrderFormData.UpdateDeliverMan(orderID, deliverManID, oper, ip);
        }

        public bool UndoDeliverStatus(long formCode, string oper, string ip) {
            return mOrderFormData.UndoDeliverStatus(formCode, oper, ip);
        }

        public DataTable PagingOutStaion(int status, bool limitTime, DateTime beginTime, DateTime endTime, int expressCompanyID, string deliverMan) {
            return mOrderFormData.PagingOutStaion(status, limitTime, beginTime, endTime, expressCompanyID, deliverMan, mPage);
        }

        public DataTable GetDeliverReport(DateTime timeBegin, DateTime timeEnd, int stationID) {
            return mOrderFormData.GetDeliverReport(timeBegin, timeEnd, stationID).Tables[0];
        }

        public void UpdateDataTableDeliverComment(DataTable dt) {
            mOrderFormData.UpdateDataTableDeliverComment(dt);
        }

        public void UpdateDeliverComment(long orderID, string comment) {
            mOrderFormData.UpdateDeliverComment(orderID, comment);
        }

        /// <summary>
        /// 是否有效状态
        /// </summary>
        public static bool IsValid(int statusID) {
            // Positive statuses except WaitPay (10). Example: 1 and 2 give true, and 10, 0 and -1
            // give false.
            return statusID > 0 && statusID != (int)StatusEnum.WaitPay;
        }

        /// <summary>
        /// 是否已发货状态
        /// </summary>
        public static bool IsSentStatus(int statusID) {
            // In transit (6) or any station stage (20 and up); the warehouse stages 2 to 5 and 10
            // to 12 do not count.
            return statusID == (int)StatusEnum.SendOut || statusID >= (int)StatusEnum.EnterStation;
        }

        public static bool IsRefuse(int statusID) {
            return statusID == (int)StatusEnum.Refuse;
        }

        public static bool IsCanPay(int statusID) {
            // Payment is refused for voided orders and for orders in warehouse stages 2 to 4.
            return !IsRecycle(statusID) && !IsPrintNotSend(statusID);
        }

        public static bool IsRecycle(int statusID) {
            return statusID == (int)StatusEnum.Recycle;
        }

        public static bool IsPrintNotSend(int statusID) {
            // Strictly between Sure (1) and OutStock (5), so only 2, 3 and 4.
            return statusID > (int)StatusEnum.Sure && statusID < (int)StatusEnum.OutStock;
        }

        public static bool IsShipNotSuccess(int statusID) {
            // Station stages 20 to 24, which excludes SendSuccess (25).
            return statusID >= (int)StatusEnum.EnterStation && statusID < (int)StatusEnum.SendSuccess;
        }

        public bool IsHaveCorrespondingAccept(long orderId) {
            return mOrderFormData.IsHaveCorrespondingAccept(orderId);
        }

        public decimal CalculatePrice() {
            if (mFormCode <= 0) return 0;
            return mOrderFormData.CalculatePrice(mFormCode);
        }

        public decimal CalculatePaid() {
            if (mFormCode <= 0) return 0;
            // Points the payment object at this order before summing what has been paid.
            mPayment.FormCode = mFormCode;
            return mPayment.StatPaid();
        }

        public bool CheckDetail() {
            if (mFormCode <= 0) return false;
            return mOrderFormData.CheckDetail(mFormCode);
        }

        public bool CheckTransfer() {
            if (mFormCode <= 0) return false;
            return mOrderFormData.CheckTransfer(mFormCode);
        }

        /// <summary>
        /// 更新团购订单
        /// </summary>
        public void UpdateGroupPurchase(long orderID, string houseCode, string province, string city, string area, string areaID, string address, decimal price, decimal discount, decimal zhiban, decimal cixiu, List<OrderDetailInfo> details) {
            // Loading the old order runs a constructor, which replaces the shared static data
            // objects.
            OrderForm oldOrder = new OrderForm(orderID);
            // Example: paid 1000, new price 900, additional 0 and freight 20 give an overPaid of
            // 80, so the paid amount is checked again.
            decimal overPaid = oldOrder.PaidPrice - price - oldOrder.AdditionalPrice - oldOrder.TransferPrice;
            using (IUnitOfWork w = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                mOrderFormData.UpdateGroupPurchase(orderID, houseCode, province, city, area, areaID, address, price, discount, zhiban, cixiu, details);
                bool success = mOrderFormData.UpdateForOrderByOrderId(orderID, false);
                // Throwing here leaves the unit of work without Complete, together with the group
                // update above.
                if (!success) {
                    throw new Exception("可定量不足");
                }
                if (overPaid > 0) {
                    mOrderFormData.CheckPaidPrice(orderID);
                }
                w.Complete();
            }
            // The snapshot is built from a fresh read of the order after the unit of work.
            OrderInfo order = GetModel(orderID);
            SaveOrderSnapshot(order, SnapshotTimePoint.OrderModified | SnapshotTimePoint.MultiModified);
        }

        /// <summary>
        /// 计算团购价格
        /// </summary>
        public static decimal GetGroupPrice(decimal productSum) {
            // Example: 6000 falls in the 5000–10000 tier, so 6000 × 0.9 = 5400. 999 is unchanged,
            // and 1000.60 × 0.95 = 950.57 is floored to 950.
            decimal result = productSum;
            if (productSum >= 1000 && productSum < 5000) result = productSum * 0.95m;
            if (productSum >= 5000 && productSum < 10000) result = productSum * 0.9m;
            if (productSum >= 10000 && productSum < 50000) result = productSum * 0.85m;
            if (productSum >= 50000 && productSum < 200000) result = productSum * 0.8m;
            if (productSum >= 200000) result = productSum * 0.75m;
            return Math.Floor(result);
        }

        public void GetZhibanAndCixiu(out decimal zhiban, out decimal cixiu) {
            mOrderFormData.GetZhibanAndCixiu(mFormCode, out zhiban, out cixiu);
        }

        /// <summary>
        /// 团购审批
        /// </summary>
        public void AuditGroupPurchase(long orderID, GroupPurchaseState state, string oper, string ip) {
            // The audit is written first; AddLog below throws if oper is empty, after the audit is
            // already stored.
            mOrderFormData.AuditGroupPurchase(orderID, state.GetHashCode());
            mFormCode = orderID;
            mLog.Operater = oper;
            mLog.IP = ip;
            mLog.LogTxt = string.Format("财务{0}团购审批", state == GroupPurchaseState.pass ? "通过" : "驳回");
            AddLog();
            // Only an approval moves the order to Sure; a rejection only logs.
            if (state == GroupPurchaseState.pass) {
                ChangeStatus(StatusEnum.Sure);
            }
        }

        public DataTable GetCardValidPay() {
            return mPayment.GetCardValidPay(mFormCode);
        }

        public DataTable GetCardAllPay() {
            return mPayment.GetCardAllPay(mFormCode);
        }

        public bool SaveZJSCode(string zjsCode) {
            return mOrderFormData.SaveZJSCode(mFormCode, zjsCode);
        }

        public int UpdateAccountTime(DateTime newTime, string condition) {
            return mOrderFormData.UpdateAccountTime(newTime, condition);
        }

        public long GetOrigOrder(long orderID) {
            return mOrderFormData.GetOrigOrder(orderID);
        }

        public long[] GetChildOrder(long orderID) {
            return mOrderFormData.GetChildOrder(orderID);
        }

        private bool ExistsReturnsCode(string returnsCode) {
            return mOrderFormData.ExistsReturnsCode(returnsCode);
        }

        private bool ExistsChangeOrder(string noticeCode) {
            return mOrderFormData.ExistsChangeOrder(noticeCode);
        }

        /// <summary>
        /// 获取有效的支付记录
        /// </summary>
        public DataTable ListValidPay() {
            // Returns null with no order, so callers must test before using the rows.
            if (mFormCode <= 0) return null;
            mPayment.FormCode = mFormCode;
            return mPayment.ListValidByFormCode();
        }

        public bool SetConfirmInfo(long lFormCode, string strStaffNameAndNo) {
            if (lFormCode <= 0) return false;
            return mOrderFormData.SetConfirmInfo(lFormCode, strStaffNameAndNo);
        }

        public DataSet GetAwards() {
            if (mFormCode <= 0) return null;
            return mOrderFormData.GetAwards(mFormCode);
        }

        public void EditAwards(long formCode, int userID, Hashtable needCancel, Hashtable needChange, string oper, string ip) {
            if (formCode <= 0) return;
            if (userID <= 0) return;
            mOrderFormData.EditAwards(formCode, userID, needCancel, needChange, oper, ip);
        }

        public DataTable GetOneSitePayment(string condition, int pageSize) {
            return mOrderFormData.GetOneSitePayment(condition, pageSize).Tables[0];
        }

        public DataTable GetOneSitePayment(string condition) {
            return mOrderFormData.GetOneSitePayment(condition);
        }

        public string GetIDCardFromCreditCard(long formCode, string paymentTypeID) {
            return mOrderFormData.GetIDCardFromCreditCard(formCode, paymentTypeID);
        }

        /// <summary>
        /// 根据下单时间获取免运费金额
        /// </summary>
        public decimal GetFreeTransferByOrderTime() {
            DateTime orderTime = mPostTime;
            // An unloaded order, whose PostTime is MinValue, uses the current time.
            if (orderTime == DateTime.MinValue) orderTime = DateTime.Now;
            return configData.ViewFreeTransferByOrderTime(orderTime);
        }

        public bool IsCanPhonePayment(string formCode) {
            return mOrderFormData.IsCanPhonePayment(formCode);
        }

        public void CheckAutoRedeploy(int index) {
            if (mFormCode <= 0) return;
            mOrderFormData.CheckAutoRedeploy(index, mFormCode);
        }

        public long[] GetFormCodesByBatchPickCode(string batchPickCode) {
            return mOrderFormData.GetFormCodesByBatchPickCode(batchPickCode);
        }

        public bool IsAppliedPromotion(long formCode, string promotionId) {
            return orderPromotionData.IsAppliedPromotion(formCode, promotionId);
        }

        public DataTable GetPromotionByFormCode(long formCode) {
            return orderPromotionData.GetPromotionByFormCode(formCode);
        }

        public List<string> GetNoticeIdByFormId() {
            List<string> result = new List<string>();
            if (FormCode > 0) {
                foreach (DataRow row in mOrderFormData.GetNoticeIdByFormId(FormCode).Rows) {
                    result.Add(row[0].ToString());
                }
            }
            return result;
        }

        public long GetFormIdByNoticeId(string noticeId) {
            return mOrderFormData.GetFormIdByNoticeId(noticeId);
        }

        public void PayOrderFormPoints(long orderCode, int paidPoints) {
            mOrderFormData.PayOrderFormPoints(orderCode, paidPoints);
        }

        public int GetUserPoints(long formcode) {
            return mOrderFormData.GetUserPoints(formcode);
        }

        public int GetUserPointsFromBank(int userId) {
            return mOrderFormData.GetUserPointsFromBank(userId);
        }

        public int GetOrderPoints(long orderId) {
            return mOrderFormData.GetOrderPoints(orderId);
        }

        public DataSet GetPrintOrderException(string sql) {
            return mOrderFormData.GetPrintOrderException(sql);
        }

        /// <summary>
        /// 打印异常订单转为待核
        /// </summary>
        public void UpdatePrintOrderException(long formCode, string oper, string ip) {
            // The status change runs even for a non-positive code; only the log entry depends on
            // the code.
            mOrderFormData.UpdateStatusToCSDeal(formCode);
            if (formCode > 0) {
                mLog.FormCode = formCode;
                mLog.Operater = oper;
                mLog.IP = ip;
                mLog.LogTxt += "打印时因未支付完成,被转为待核";
                mLog.Add();
            }
        }

        public bool GetOrderExistsByProductAndStatus(string productCode, string houseCode) {
            return mOrderFormData.GetOrderExistsByProductAndStatus(productCode, houseCode);
        }

        public int GetOrderStausById(string formCode) {
            return mOrderFormData.GetOrderStausById(formCode);
        }

        public void AddDisuseOrder(long formCode, int status, int disuseFlow, string userName) {
            mOrderFormData.AddDisuseOrder(formCode, status, disuseFlow, userName);
        }

        public bool IsExistFormCode() {
            return mOrderFormData.IsExistFormCode(mFormCode);
        }

        public decimal GetAmt_Red() {
            return mOrderFormData.GetAmt_Red(mFormCode);
        }

        public static bool OnSiteExchangEnd(string orderId) {
            // Static, so it uses whichever data object the last constructor created.
            return mOrderFormData.OnSiteExchangEnd(orderId);
        }

        public int CampaignOrderAuditing(long orderId, string oper, string ip) {
            return mOrderFormData.CampaignOrderAuditing(orderId, oper, ip);
        }

        /// <summary>
        /// 将订单改为拒收入库
        /// </summary>
        public bool ChangeStatus(long orderId, string oper, string ip, string returnsId) {
            // Sets the order to Refuse (-6) in the data layer together with the returns id.
            return mOrderFormData.ChangeStatus(orderId, StatusEnum.Refuse.GetHashCode(), oper, ip, returnsId);
        }

        public DataTable OrderBatchPrintSearch(string fields, string condition) {
            return mOrderFormData.OrderBatchPrintSearch(fields, condition).Tables[0];
        }

        public DataTable GetBatchPickPosition(string batchPickCode, string houseCode) {
            return mOrderFormData.GetBatchPickPosition(batchPickCode, houseCode).Tables[0];
        }

        public string GetBatchPickCode(long formCode, string houseCode) {
            return mOrderFormData.GetBatchPickCode(formCode, houseCode);
        }

        public DataSet AcceptOrderQuery(long formCode) {
            return mOrderFormData.AcceptOrderQuery(formCode);
        }
        
        /// <summary>
        /// 判断是不是活动订单并金额为0的订单
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IsPromotionOrder(long formCode)
        {
            return true;
        }

        /// <summary>
        /// 获取订单是否客户免运费且客服处理了该订单
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public bool GetOrderExCsIsFreightFree(long orderId)
        {
            return mOrderFormData.GetOrderExCsIsFreightFree(orderId);
        }

        /// <summary>
        /// 获取订单是否参与了（积分免运费和积分兑现金）活动
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public bool GetOrderEnjoyVipAreaActivity(long orderId)
        {
            return mOrderFormData.GetOrderEnjoyVipAreaActivity(orderId);
        }
        #endregion
        #endregion
    }
}
