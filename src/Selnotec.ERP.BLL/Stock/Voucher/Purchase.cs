/*
 * Handles one purchase (inbound goods) voucher through its lifecycle: creation, approval, arrival
 * confirmation, storing into the warehouse, cancellation, red reversal, payment and later
 * adjustments. Instance state is either loaded by View from the data layer or set by callers. Most
 * operations then act on mPurchaseCode and a few other fields, so View or the PurchaseCode
 * property must be set first. All database work goes through two static data-layer objects, one
 * for voucher headers and one for detail lines, shared by every instance. Some steps also update
 * the linked contract through Contract, and several queries build SQL condition fragments from
 * their arguments before handing them on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.PO;
using Selnotec.ERP.DAL;
using Selnotec.ERP.BLL.PO;
using System.Data.SqlClient;
using Selnotec.Services.Manufacture.Purchase;
using Selnotec.Services.Manufacture.Purchase.DTO;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 进货单
    /// </summary>
    public class Purchase
    {
        /// <summary>
        /// These fields are static, so every Purchase instance shares these two data-layer objects.
        /// The second one serves the detail-line calls such as GetDetail and UpdatePurchaseDetail.
        /// </summary>
        private static Selnotec.ERP.DAL.Purchase mPurchaseData = new Selnotec.ERP.DAL.Purchase();
        private static Selnotec.ERP.DAL.PurchaseDetail mDetailData = new Selnotec.ERP.DAL.PurchaseDetail();


        public Purchase()
        { }

        #region - utils -

        /// <summary>
        /// 状态枚举
        /// </summary>
        public enum PayFlag
        {
            unpay = 0,    //未付款
            approved = 1      //已付款
        }

        /// <summary>
        /// 状态枚举
        /// </summary>
        public enum PurchaseStatus
        {
			/// <summary>
			/// The integer values are the status codes stored for a voucher. Status and StatusEnum
			/// convert between them, and queries such as SearchConfirmed pass pass or arrived to
			/// the data layer as numbers.
			/// </summary>
			[Description("整批返厂")]
            BatchBacktrack = 17,  // 整批返厂
            [Description("转仓到货确认")]
            ReceiveConfirm = 16, // 转仓到货确认
            [Description("转仓发运确认")]
            TransferConfirm = 15,    // 转仓发运确认 
            [Description("仓库接收确认")]
            HouseConfirm = 14,    // 仓库接收确认
            [Description("质检完成确认")]
            QcEndConfirm = 13,   // 质检完成确认
            [Description("质检开始确认")]
            QcStartConfirm = 12, // 质检开始确认
            arrived = 11,  // 到货确认
            redPrice = -3,  // 单价红冲
            red = -2,    // 红冲
            cancel = -1,    // 取消
            orginal = 0,    // 待审批
            pass = 1,    // 审批通过（待发送仓库到货）
            checkin = 2,    // 已入库
        }
        /// <summary>
        /// 入库单 商品类型
        /// </summary>
        public enum PurchaseProductType
        {
            [Description("成品")]
            MainProducts = 0,
            [Description("低值易耗品")]
            LowPriced = 1,
            [Description("辅料")]
            Material = 2,
            [Description("样衣")]
            Sample = 3,
        }
        #endregion

        #region - fields -

        /// <summary>
        /// 单据编号
        /// </summary>
        private string mPurchaseCode;
        /// <summary>
        /// 仓库编号
        /// </summary>
        private string mHouseCode;
        /// <summary>
        /// 制单时间
        /// </summary>
        private DateTime mCreateTime;
        /// <summary>
        /// 供应商编号
        /// </summary>
        private int mSupplierID;
        /// <summary>
        /// 供应商名称
        /// </summary>
        private string mSupplierName;
        /// <summary>
        /// 备注
        /// </summary>
        private string mRemark;
        /// <summary>
        /// 制单人
        /// </summary>
        private string mMaker;
        /// <summary>
        /// 到货时间
        /// </summary>
        private DateTime mArriveTime;
        /// <summary>
        /// 审批人
        /// </summary>
        private string mManager;
        /// <summary>
        /// 审批时间
        /// </summary>
        private DateTime mPassTime;
        /// <summary>
        /// 仓管员
        /// </summary>
        private string mHouseAdmin;
        /// <summary>
        /// 入库时间
        /// </summary>
        private DateTime mStoreTime;
        /// <summary>
        /// 状态编号
        /// </summary>
        private int mStatus;
        /// <summary>
        /// 状态字符串（枚举）
        /// </summary>
        private PurchaseStatus statusEnum;

        /// <summary>
        /// 厂商编号
        /// </summary>
        private string mFactoryId;

        /// <summary>
        /// 合同代码
        /// </summary>
        private string contractCode;

        /// <summary>
        /// 明细表
        /// </summary>
        private DataTable mDetail;

        /// <summary>
        /// Filled only by the View methods from the OriginalPurchaseCode column; Add does not send
        /// it.
        /// </summary>
        private string originalPurchaseCode;

        /// <summary>
        /// Read from PayState in View. RequestPay and Pay change payment through the data layer and
        /// do not update this field.
        /// </summary>
        private int payState;

        /// <summary>
        /// View sets DateTime.MinValue here when the PayTime column is null.
        /// </summary>
        private DateTime payTime;

        /// <summary>
        /// Sent by Add. View turns a null column into 0.
        /// </summary>
        private int targetSupplierID;

        /// <summary>
        /// Marks the last delivery for a contract. When true, InStore and InStoreSample finish the
        /// contract named by contractCode after a successful store, and MultiInStroeSure finishes
        /// it unconditionally.
        /// </summary>
        private bool isLast;
        /// <summary>
        /// 合同日期
        /// </summary>
        private DateTime contractDate;

        /// <summary>
        /// Sent by Add and read by View(). View(ref bool) leaves it unchanged.
        /// </summary>
        private bool isBackRepair;

        /// <summary>
        /// Box count. View only overwrites it when the column is non-null and non-blank, so a
        /// reused instance can keep an earlier value.
        /// </summary>
        private int boxs;

        /// <summary>
        /// Like boxs, View only assigns it when the ReceivingHouse column is not null.
        /// </summary>
        private string receivingHouseCode;

        /// <summary>
        /// Passed to the data layer by Add through the OrderState property. No View method reads it
        /// back.
        /// </summary>
        private int orderState;
        public int OrderState
        {
            get { return orderState; }
            set { orderState = value; }
        }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string PurchaseCode
        {
            get { return mPurchaseCode; }
            set { mPurchaseCode = value; }
        }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string HouseCode
        {
            get { return mHouseCode; }
            set { mHouseCode = value; }
        }
        /// <summary>
        /// 制单时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return mCreateTime; }
            set { mCreateTime = value; }
        }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public int SupplierID
        {
            get { return mSupplierID; }
            set { mSupplierID = value; }
        }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName
        {
            get { return mSupplierName; }
            set { mSupplierName = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }
        /// <summary>
        /// 制单人
        /// </summary>
        public string Maker
        {
            get { return mMaker; }
            set { mMaker = value; }
        }
        /// <summary>
        /// 到货时间
        /// </summary>
        public DateTime ArriveTime
        {
            get { return mArriveTime; }
            // Drops the time of day, so an arrival set at 15:30 is stored as midnight of that day.
            // DateTime.MinValue passes through unchanged.
            set { mArriveTime = value.Date; }
        }
        /// <summary>
        /// 审批人
        /// </summary>
        public string Manager
        {
            get { return mManager; }
            set { mManager = value; }
        }
        /// <summary>
        /// 审批时间
        /// </summary>
        public DateTime PassTime
        {
            get { return mPassTime; }
            set { mPassTime = value; }
        }
        /// <summary>
        /// 仓管员
        /// </summary>
        public string HouseAdmin
        {
            get { return mHouseAdmin; }
            set { mHouseAdmin = value; }
        }
        /// <summary>
        /// 入库时间
        /// </summary>
        public DateTime StoreTime
        {
            get { return mStoreTime; }
            set { mStoreTime = value; }
        }
        /// <summary>
        /// 状态编号
        /// </summary>
        public int Status
        {
            get { return mStatus; }
            set
            {
                mStatus = value;
                // Enum.Parse on a numeric string accepts any int, so a code with no named member,
                // such as 99, still yields (PurchaseStatus)99 instead of throwing. Setting both
                // fields here keeps Status and StatusEnum in step whichever one was written.
                statusEnum = (PurchaseStatus)Enum.Parse(typeof(PurchaseStatus), value.ToString());
            }
        }
        /// <summary>
        /// 状态（枚举）
        /// </summary>
        public PurchaseStatus StatusEnum
        {
            get { return statusEnum; }
            set
            {
                statusEnum = value;
                // GetHashCode of an int-backed enum is its numeric value, so setting QcEndConfirm
                // makes mStatus 13.
                mStatus = value.GetHashCode();
            }
        }
        /// <summary>
        /// 仓库是否确认入库
        /// </summary>
        public string IsStatusInStockForHouse
        {
            get
            {
                // Only status 2 (checkin) counts as confirmed. Every other code, including the
                // later stages 12 to 17, yields the not-confirmed text.
                return mStatus == (int)PurchaseStatus.checkin ? "已确认入库" : "未确认入库";
            }
        }

        /// <summary>
        /// 厂商编号
        /// </summary>
        public string FactoryId
        {
            get { return mFactoryId; }
            set { mFactoryId = value; }
        }

        /// <summary>
        /// 合同代码
        /// </summary>
        public string ContractCode
        {
            get { return contractCode; }
            set { contractCode = value; }
        }

        /// <summary>
        /// 明细表
        /// </summary>
        public DataTable DetailTable
        {
            // Stays null until GetDetail runs, whether directly, through View(true) or through
            // GetRedeployDetailByPurchaseDetail.
            get { return mDetail; }
        }

        public string OriginalPurchaseCode
        {
            get { return originalPurchaseCode; }
            set { originalPurchaseCode = value; }
        }

        public int PayState
        {
            get { return payState; }
            set { payState = value; }
        }

        public DateTime PayTime
        {
            get { return payTime; }
            set { payTime = value; }
        }

        public int TargetSupplierID
        {
            get { return targetSupplierID; }
            set { targetSupplierID = value; }
        }

        /// <summary>
        /// 是否最后一次送货
        /// </summary>
        public bool IsLast
        {
            get { return isLast; }
            set { isLast = value; }
        }


        /// <summary>
        /// 合同日期
        /// </summary>
        public DateTime ContractDate
        {
            get { return contractDate; }
            set { contractDate = value; }
        }


        /// <summary>
        /// 是否退返修订单
        /// </summary>
        public bool IsBackRepair
        {
            get { return isBackRepair; }
            set { isBackRepair = value; }
        }

        /// <summary>
        /// 退返修
        /// </summary>
        public int Boxs
        {
            get { return boxs; }
            set { boxs = value; }
        }

        /// <summary>
        /// 接收仓位
        /// </summary>
        public string ReceivingHouseCode
        {
            get { return receivingHouseCode; }
            set { receivingHouseCode = value; }
        }
        #endregion


        /// <summary>
        /// 根据编号取得状态描述
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public static string GetStatusDescription(int no)
        {
            // Starts from the unknown text, which is returned for any code without a case,
            // including 12 to 17 from PurchaseStatus.
            string desc = "未知";
            switch (no)
            {
                case 0:
                    desc = "待审批";
                    break;
                case 1:
                    desc = "已审批";
                    break;
                case 2:
                    desc = "已入库";
                    break;
                case 11:
                    desc = "到货确认";
                    break;
				case -1:
                    desc = "取消";
                    break;
                case -2:
                    desc = "红冲";
                    break;
                case -3:
                    desc = "单价红冲";
                    break;
            }
            return desc;
        }

        /// <summary>
        /// 新建
        /// </summary>
        public void Add()
        {
            // The returned code becomes this instance's mPurchaseCode, so later calls on the same
            // object, such as Pass or Cancel, address the new voucher.
            mPurchaseCode = mPurchaseData.Add(mHouseCode, mSupplierID, mSupplierName, mMaker, mRemark, mMaker, mArriveTime, contractCode, targetSupplierID, isLast, mStatus, mFactoryId, contractDate, isBackRepair, receivingHouseCode,boxs,OrderState);

            //将当前采购单对应的合同执行状态改为已执行(已执行的合同不显示在仓库合同执行状态页面上)
            if (!string.IsNullOrEmpty(contractCode) && contractCode != "0")
            {
                // Reached only when contractCode is non-empty and not the literal "0", which the
                // condition treats as no linked contract.
                Contract cnt = new Contract();
                cnt.TransferExecuteStatus(contractCode, Selnotec.ERP.Model.PO.ContractExecuteStatus.Executed);
            }
           
        }
        /// <summary>
        /// 修改
        /// </summary>
        public void Edit()
        {
            // Only remark, arrival date, receiving house and box count are sent here. Other header
            // fields keep their stored values.
            mPurchaseData.Edit(mPurchaseCode, mRemark, mArriveTime,receivingHouseCode,boxs);
        }
        /// <summary>
        /// 根据状态列表进货单
        /// </summary>
        /// <param name="statusId">状态编号，详见enum PurchaseStatus</param>
        /// <param name="employeeNo">请求人工号</param>
        /// <param name="houses">仓库权限代码</param>
        /// <returns></returns>
        public DataTable GetByStatus(int statusId, string employeeNo, List<string> houses)
        {
            return mPurchaseData.ListByStatus(statusId, employeeNo, houses);
        }
        /// <summary>
        /// 根据状态列表进货单
        /// </summary>
        /// <param name="statusId">状态编号，详见enum PurchaseStatus</param>
        /// <param name="employeeNo">请求人工号</param>
        /// <param name="houses">仓库权限代码</param>
        /// <returns></returns>
        /// 根据供应商状态列表进货单 
        public DataTable GetByStatusBySupplier(int statusId, string employeeNo, List<string> houses, int supplierID)
        {
            return mPurchaseData.ListByStatusBySupplier(statusId, employeeNo, houses, supplierID);
        }

        /// <summary>
        /// 取消进货单
        /// </summary>
        /// <param name="oper">操作人</param>
        public void Cancel(string oper)
        {
            mPurchaseData.Cancel(mPurchaseCode, oper);
        }

        /// <summary>
        /// 取消进货大货
        /// </summary>
        /// <param name="dto">取消信息</param>
        public bool CancelPurchaseBatch(PurchaseBatchDTO dto)
        {
            // Writes this voucher's code into the caller's DTO before the call, so the DTO's
            // PurchaseId is overwritten and stays changed afterwards.
            dto.PurchaseId = mPurchaseCode;
            return mPurchaseData.CancelPurchaseBatch(dto);
        }

        /// <summary>
        /// 审批进货单
        /// </summary>
        public void Pass()
        {
            // Sends the current code and mManager as the approver, so both must be set first.
            mPurchaseData.Pass(mPurchaseCode, mManager);
        }

        /// <summary>
        /// 到货确认
        /// </summary>
        public void ConfirmArriving(string purchaseCode, string oper, string comment)
        {
            // Unlike most methods here, it takes the voucher code as an argument and ignores
            // mPurchaseCode.
            mPurchaseData.ConfirmArriving(purchaseCode, oper, comment);
        }



        /// <summary>
        /// 取得某仓库的已审批未到货进货单
        /// </summary>
        /// <returns></returns>
        public DataTable GetPassedOfStorehouse()
        {
            // An unset house code fails here with a message before any query runs. Only the first
            // table of the result is returned.
            if (string.IsNullOrEmpty(mHouseCode))
            {
                throw new Exception("库房编号不能为空");
            }
            return mPurchaseData.GetPassedOfStoreHouse(mHouseCode).Tables[0];
        }

        /// <summary>
        /// 入库
        /// </summary>
        public bool InStore()
        {
            // The contract is finished only when storing succeeded and isLast is true. isLast
            // comes from the IsLast property or from a prior View call.
            bool result = mPurchaseData.InStore(mPurchaseCode, mHouseAdmin);

            //如果是最后一次送货则将合同修改为已执行
            if (result && isLast)
            {
                Contract cnt = new Contract();
                cnt.Finish(contractCode);
            }
            return result;
        }

        /// <summary>
        /// 入库并自动转仓
        /// </summary>
        /// <param name="houseAdmin"></param>
        public bool MoveToSmallHouse(string houseAdmin)
        {
            // Passes the houseAdmin argument rather than mHouseAdmin. Unlike InStore, it never
            // finishes the contract.
            return mPurchaseData.InStoreAndAutoRedeploy(mPurchaseCode, houseAdmin);
        }

        /// <summary>
        /// 查看进货单
        /// </summary>
        public void View()
        {
            // The using block disposes the reader whether or not a row is found.
            using (SqlDataReader sdr = mPurchaseData.View(mPurchaseCode))
            {
                if (sdr.Read())
                {
                    this.PurchaseCode = sdr["PurchaseCode"].ToString();
                    this.HouseCode = sdr["HouseCode"].ToString();
                    this.CreateTime = Convert.ToDateTime(sdr["CreateTime"]);
                    this.SupplierID = Convert.ToInt32(sdr["SupplierID"]);
                    this.SupplierName = sdr["SupplierName"].ToString();
                    this.Remark = sdr["Remark"].ToString();
                    this.Maker = sdr["Maker"].ToString();
                    this.Manager = sdr["Manager"].ToString();
                    // Nullable date columns fall back to DateTime.MinValue, which callers can test
                    // for as not yet set.
                    this.PassTime = sdr["PassTime"] != DBNull.Value ? Convert.ToDateTime(sdr["PassTime"]) : DateTime.MinValue;
                    this.HouseAdmin = sdr["HouseAdmin"].ToString();
                    this.StoreTime = sdr["StoreTime"] != DBNull.Value ? Convert.ToDateTime(sdr["StoreTime"]) : DateTime.MinValue;
                    // Going through the Status property also sets statusEnum. ArriveTime below
                    // goes through its property too and loses its time part.
                    this.Status = Convert.ToInt32(sdr["Status"]);
                    this.ArriveTime = sdr["ArriveTime"] != DBNull.Value ? Convert.ToDateTime(sdr["ArriveTime"]) : DateTime.MinValue;
                    // The contract code is read from the HeTong column.
                    this.contractCode = sdr["HeTong"].ToString();
                    this.OriginalPurchaseCode = sdr["OriginalPurchaseCode"].ToString();
                    this.payState = (int)sdr["PayState"];
                    this.PayTime = sdr["PayTime"] != DBNull.Value ? Convert.ToDateTime(sdr["PayTime"]) : DateTime.MinValue;
                    // A null target supplier becomes 0. The direct cast requires the column to
                    // hold an int.
                    this.TargetSupplierID = sdr["TargetSupplierID"] != DBNull.Value ? (int)sdr["TargetSupplierID"] : 0;
                    this.isLast = Convert.ToBoolean(sdr["IsLast"]);
                    this.contractDate = sdr["ContractDate"] != DBNull.Value ? Convert.ToDateTime(sdr["ContractDate"]) : DateTime.MinValue;
                    this.isBackRepair = Convert.ToBoolean(sdr["IsBackRepair"]);

                    // Unlike the fields above, this field and boxs are assigned only when present,
                    // so a null column leaves the previous value in place.
                    if (sdr["ReceivingHouse"] != DBNull.Value)
                    {
                        this.receivingHouseCode = sdr["ReceivingHouse"].ToString();
                    }

                    // Boxs is also skipped when its text is empty, so Convert.ToInt32 never
                    // receives a blank value.
                    if (sdr["Boxs"] != DBNull.Value && !String.IsNullOrEmpty(sdr["Boxs"].ToString()))
                    {
                        this.boxs = Convert.ToInt32(sdr["Boxs"]);
                    }
                }
                else
                {
                    // When no row is found, clearing the code lets callers detect a missing
                    // voucher by an empty PurchaseCode. Every other field keeps its previous
                    // value.
                    this.mPurchaseCode = string.Empty;
                }
            }
        }
        /// <summary>
        /// 查看进货单
        /// </summary>
        /// <param name="viewDetail">查看明细</param>
        public void View(bool viewDetail)
        {
            // The header is loaded first so GetDetail uses the code as loaded. If no row was
            // found, mPurchaseCode is already empty by then.
            this.View();
            if (viewDetail)
            {
                this.GetDetail();
            }
        }

        /// <summary>
        /// 获取明细
        /// </summary>
        public void GetDetail()
        {
            // Replaces any earlier detail table with the first table for the current code.
            mDetail = mDetailData.ListByPurchaseCode(mPurchaseCode).Tables[0];
        }
        /// <summary>
        /// 供应商结算页面获取明细（需求中将明细分组）
        /// </summary>
        /// <returns></returns>
        public DataTable GetBalanceDetail()
        {
            return mPurchaseData.GetBalanceDetail(mPurchaseCode);
        }
        public DataTable ListStorageByPurchaseCode(string purchaseCode)
        {
            return mDetailData.ListStorageByPurchaseCode(purchaseCode).Tables[0];
        }
        /// <summary>
        /// 取得进货单明细(带其他库存(在质检库位和残次库位上)数据)
        /// </summary>
        /// <param name="purchaseCode">进货单编号</param>
        /// <returns>进货单明细(带其他库存(在质检库位和残次库位上)数据)</returns>
        public DataTable GetDetailWithPos(string purchaseCode)
        {
            return mDetailData.ListByPurchaseCodeWithPos(purchaseCode);
        }

        /// <summary>
        /// 单款商品状态
        /// </summary>
        /// <param name="clothesCode">商品编号</param>
        /// <param name="amount">采购数量</param>
        /// <param name="arriveTime">厂商送货时间</param>
        /// <returns>是否在系统中存在该单款商品</returns>
        public bool CheckProduct(string clothesCode, out int amount, out string arriveTime)
        {
            return mPurchaseData.CheckProduct(clothesCode, out amount, out arriveTime);
        }
        /// <summary>
        /// 查询已审核的进货单，用来确认入库
        /// </summary>
        /// <param name="arrHouse">允许查看的库房</param>
        /// <returns></returns>
        public DataTable SearchConfirmed(List<string> arrHouse, int supplierId)
        {
            // Status pass (1) selects approved vouchers waiting for arrival. The supplier filter
            // is passed through as given.
            return mPurchaseData.SearchToCheckIn(arrHouse, PurchaseStatus.pass.GetHashCode(), supplierId);
        }
        /// <summary>
        /// 查询已到货的进货单，需要进行质检
        /// </summary>
        /// <param name="arrHouse">允许查看的库房</param>
        /// <returns></returns>
        public DataTable SearchToCheckIn(List<string> arrHouse)
        {
            // Same query as SearchConfirmed, but with status arrived (11) and supplier 0.
            return mPurchaseData.SearchToCheckIn(arrHouse, PurchaseStatus.arrived.GetHashCode(), 0);
        }
        /// <summary>
        /// 查询质检情况，供查询质检明细报表使用
        /// </summary>
        /// <param name="arrHouse">允许查看的库房</param>
        /// <param name="productCode">商品编号</param>
        /// <param name="startTime">入库时间（起）</param>
        /// <param name="endTime">入库时间（止）</param>
        /// <param name="isByTime">是否按时间查询</param>
        /// <returns></returns>
        public DataTable SearchToCheckIn(string arrHouse, string productCode, DateTime startTime, DateTime endTime, bool isByTime)
        {
            // Starting with where 1=1 lets each optional filter below be appended as an and clause
            // without tracking which one comes first. With no filters the condition matches every
            // row.
            string condition = "where 1=1";
            if (!string.IsNullOrEmpty(arrHouse))
            {
                // Single quotes are doubled so that a quote in the value stays inside the SQL
                // string literal.
                condition += " and p.housecode='" + arrHouse.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(productCode))
            {
                condition += " and pd.productCode='" + productCode.Replace("'", "''") + "'";
            }
            if (isByTime)
            {
                // The dates are written in DateTime's default string form. SQL between includes
                // both ends.
                condition += " and pd.createTime between '" + startTime + "' and '" +
                    endTime + "'";
            }
            return mPurchaseData.SearchPurchaseCheckDetail(condition).Tables[0];
        }
        /// <summary>
        /// 统计多个进货单的数量
        /// </summary>
        /// <param name="purchases">进货单列表</param>
        /// <param name="sumQuality">统计结果：正品总数，无结果则返回-1</param>
        /// <param name="sumBroken">统计结果：次品总数，无结果则返回-1</param>
        public void sumQualityAndBrokenByPurchases(List<string> purchases, out int sumQuality, out int sumBroken)
        {
            // Both totals default to -1 when there is no result row. When a row exists,
            // int.TryParse sets its target to 0 on failure. So a null sum, whose text is empty,
            // yields 0 rather than -1, while the text 12 yields 12.
            sumBroken = -1;
            sumQuality = -1;
            DataTable dt = mPurchaseData.sumQualityAndBrokenByPurchases(purchases);
            if (dt != null && dt.Rows.Count > 0)
            {
                int.TryParse(dt.Rows[0]["sumQuality"].ToString(), out sumQuality);
                int.TryParse(dt.Rows[0]["sumBroken"].ToString(), out sumBroken);
            }
        }
        /// <summary>
        /// 查看进货单储位信息
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <returns></returns>
        public DataTable SearchPurchasePlus(string purchaseCode)
        {
            // An empty code gives an empty condition, so no voucher filter is applied.
            string condition = "";
            if (!string.IsNullOrEmpty(purchaseCode))
                condition = " and pu.PurchaseCode='" + purchaseCode.Replace("'", "''") + "'";
            return mPurchaseData.SearchPurchasePlus(condition).Tables[0];
        }
        /// <summary>
        /// 查看进货单储位信息
        /// </summary>
        /// <param name="arrHouse"></param>
        /// <param name="productCode"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="isByTime"></param>
        /// <returns></returns>
        public DataTable SearchPurchasePlus(string arrHouse, string productCode, DateTime startTime, DateTime endTime, bool isByTime)
        {
            // Unlike SearchToCheckIn, these fragments begin with and and carry no where of their
            // own. With no filters the condition stays empty.
            string condition = "";
            if (!string.IsNullOrEmpty(arrHouse))
            {
                condition += " and pu.housecode='" + arrHouse.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(productCode))
            {
                condition += " and plus.productCode='" + productCode.Replace("'", "''") + "'";
            }
            if (isByTime)
            {
                condition += " and plus.createTime between '" + startTime + "' and '" +
                    endTime + "'";
            }
            return mPurchaseData.SearchPurchasePlus(condition).Tables[0];
        }

        /// <summary>
        /// 查询多个入库单详细储位信息
        /// </summary>
        /// <param name="purchaseCodes"></param>
        /// <returns></returns>
        public DataTable SearchPurchasePlus(List<string> purchaseCodes)
        {
            // ValueArrayToQueryString turns the codes into the IN list, and the fragment starts
            // with and like the other overloads.
            string condition = string.Format("and plus.purchaseCode in({0})",
                                      Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(purchaseCodes));
            return mPurchaseData.SearchPurchasePlus(condition).Tables[0];
        }
        /// <summary>
        /// 查询进货关联退件
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable SearchPurchase(string condition)
        {
            return mPurchaseData.SearchPurchase(condition).Tables[0];
        }

        public DataTable Search(string condition, out int goods, out decimal sum)
        {
            // Both totals stay 0 when the second table is empty. Otherwise the first cell of its
            // first row is the goods count and the second is the sum; the unboxing casts need int
            // and decimal columns.
            goods = 0;
            sum = 0;
            DataSet ds = mPurchaseData.Search(condition);
            if (!Selnotec.ERP.Common.Data.Common.DataTableIsEmpty(ds.Tables[1]))
            {
                goods = (int)ds.Tables[1].Rows[0][0];
                sum = (decimal)ds.Tables[1].Rows[0][1];
            }
            // Only the first table, which holds the voucher rows, is returned.
            return ds.Tables[0];
        }
        /// <summary>
        /// 查询多个入库单的详细
        /// </summary>
        /// <param name="pPurchaseCodes"></param>
        /// <returns></returns>
        public DataTable GetDetailListByPurchaseCodes(List<string> pPurchaseCodes)
        {
            return mDetailData.ListByPurchaseCodes(pPurchaseCodes);
        }
        /// <summary>
        /// 获取进货退件明细，分组查询
        /// </summary>
        /// <param name="pPurchaseCodes"></param>
        /// <param name="pBacktrackCodes"></param>
        /// <returns></returns>
        public DataTable GetDetailPurchaseAndBackTrack(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            return mPurchaseData.SearchDetailPurchaseAndBackTrack(pPurchaseCodes, pBacktrackCodes);
        }
        /// <summary>
        /// 获取进货退件信息
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="contractCodes"></param>
        /// <returns></returns>
        public DataTable SearchPurchaseAndBackTrack(int supplierId, List<string> contractCodes)
        {
            return mPurchaseData.SearchPurchaseAndBackTrack(supplierId, contractCodes);
        }
        public DataTable GroupPurchaseDetailAndBackTrackDetailBySerial(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            return mPurchaseData.GroupPurchaseDetailAndBackTrackDetailBySerial(pPurchaseCodes, pBacktrackCodes);
        }

        public DataTable GroupPurchaseDetailAndBackTrackDetailByColor(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            return mPurchaseData.GroupPurchaseDetailAndBackTrackDetailByColor(pPurchaseCodes, pBacktrackCodes);
        }

        /// <summary>
        /// 产生新建转仓单方法
        /// </summary>
        /// <param name="stockRedeploy"></param>
        /// <returns></returns>
        public Selnotec.ERP.Model.StockRedeploy GetRedeployDetailByPurchaseDetail(Selnotec.ERP.Model.StockRedeploy stockRedeploy)
        {
            // Loads the detail lines on first use for the current mPurchaseCode. A table loaded
            // earlier is reused as it is.
            if (mDetail == null)
            {
                this.GetDetail();
            }

            decimal percentage = stockRedeploy.Percentage;
            foreach (DataRow dr in mDetail.Rows)
            {
                // The int cast truncates the scaled quantity toward zero. Quality 7 at percentage
                // 0.5 gives 3.5 and then 3; Quality 1 gives 0.
                int quality = (Int32)(Convert.ToDecimal(dr["Quality"]) * percentage);
                // Lines whose share comes to zero are left out of the redeploy voucher.
                if (quality > 0)
                {
                    Selnotec.ERP.Model.RedeployDetail redeployDetail = new Selnotec.ERP.Model.RedeployDetail();
                    redeployDetail.ProductCode = dr["ProductCode"].ToString();
                    redeployDetail.ProductName = dr["ProductName"].ToString();
                    redeployDetail.Unit = dr["Unit"].ToString();
                    redeployDetail.Size = dr["Size"].ToString();
                    redeployDetail.Quality = quality;
                    stockRedeploy.AddItem(redeployDetail);
                }
            }

            // Returns the same object it was given, now holding the added items.
            return stockRedeploy;
        }
        /// <summary>
        /// 取得带库存数据的进货单明细
        /// </summary>
        /// <returns></returns>
        public DataTable GetDetailWith3Stock()
        {
            // Uses the current mPurchaseCode rather than a parameter.
            return mDetailData.ListByPurchaseIDWith3Stock(mPurchaseCode);
        }


        /// <summary>
        /// 根据条件筛选报表
        /// </summary>
        /// <param name="condition">入库时间 进货单编号 商品条码</param>
        /// <returns></returns>

        public DataTable ExportDetail(string condition)
        {
            return mPurchaseData.ExportDetail(condition);
        }

        /// <summary>
        /// 进货报表统计
        /// </summary>
        /// <param name="condition">入库时间 进货单编号 商品条码</param>
        /// <param name="productCode">商品编号</param>
        /// <param name="dtBegin">开始时间</param>
        /// <param name="dtEnd">结束时间</param>
        /// <returns>进货报表统计数据</returns>
        public DataTable ExportDetailPerMonth(string condition, string productCode, DateTime dtBegin, DateTime dtEnd)
        {
            DataSet ds = mPurchaseData.ExportDetailPerMonth(condition, productCode, dtBegin, dtEnd);
            // An empty data set yields null instead of an empty table, so callers must check for
            // null.
            if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }
            else return ds.Tables[0];
        }

        /// <summary>
        /// 供应商未到货明细表
        /// </summary>
        /// <param name="status">进货单状态</param>
        /// <returns></returns>
        public DataTable ExportNonDeliveryDetail(int status)
        {
            return mPurchaseData.ExportNonDeliveryDetail(status);
        }

        /// <summary>
        /// 根据条件筛选报表
        /// </summary>
        /// <param name="condition">入库时间 进货单编号 商品条码</param>
        /// <returns></returns>
        /// 
        public DataTable ExportSum(string condition)
        {
            return mPurchaseData.ExportSum(condition);
        }
        /// <summary>
        /// 供应商分页信息
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        /// <summary>
        /// 供应商分页对象
        /// </summary>
        public PagingInfo PageInfo
        {
            get { return this.mPage; }
            set { this.mPage = value; }
        }
        /// <summary>
        ///供应商 对应供应商的质检明细
        /// </summary>
        public DataTable PagingFinishClothes(string condition)
        {
            int recordCount;
            int pageCount;
            // PageSize and PageNo must be set on PageInfo first. The totals returned through the
            // out parameters are copied back into it for the caller's paging.
            DataSet ds = mPurchaseData.PagingFinishClothes(condition, mPage.PageSize, mPage.PageNo, out recordCount, out pageCount);
            mPage.Records = recordCount;
            mPage.Pages = pageCount;
            // Returns null when the data layer returns no tables.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }


        /// <summary>
        /// 统计供应商的质检信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns></returns>
        public DataTable StatFinishClothes(string condition)
        {
            return mPurchaseData.StatFinishClothes(condition).Tables[0];
        }
        public DataTable ListFinishClothes(string condition)
        {
            return mPurchaseData.ListFinishClothes(condition).Tables[0];
        }

        /// <summary>
        /// 红冲入库
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public int HongChongInStore(string reason)
        {
            // Sends the loaded code, house and maker, and returns the data layer's int result
            // unchanged.
            return mPurchaseData.HongChongInStore(mPurchaseCode, mHouseCode, mMaker, reason);
        }

        /// <summary>
        /// 供应商-提出付款申请
        /// </summary>
        /// <param name="purchaseCode">进货单编号</param>
        public void RequestPay(List<string> purchaseCode)
        {
            mPurchaseData.RequestPay(purchaseCode);
        }

        /// <summary>
        /// 财务-对进货单进行付款操作
        /// </summary>
        /// <param name="purchaseCode">进货单编号</param>
        /// <param name="staffID">财务员工号</param>
        public void Pay(List<string> purchaseCode, string staffID)
        {
            mPurchaseData.Pay(purchaseCode, staffID);
        }

        /// <summary>
        /// 更新进货单明细
        /// </summary>
        public void UpdateDetailTable(DataTable dt)
        {
            // Passes the table to the detail data layer as it is, without a voucher code.
            mDetailData.UpdateDataTable(dt);
        }

        /// <summary>
        /// 更新进货单明细（根据编辑后的表格）
        /// </summary>
        /// <param name="dt"></param>
        public void UpdatePurchaseDetail(DataTable dt)
        {
            // The edited table is tied to the current voucher through mPurchaseCode, unlike
            // UpdateDetailTable, which passes only the table.
            mDetailData.UpdatePurchaseDetail(mPurchaseCode, dt);
        }

        /// <summary>
        /// 根据合同号取进货单列表
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public DataTable ListByContract(string contractCode)
        {
            return mPurchaseData.ListByContract(contractCode);
        }

        /// <summary>
        /// 根据合同号取进货单列表
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public DataTable SumByContract(string contractCode, out decimal totalSum, out bool lastIn)
        {
            return mPurchaseData.SumByContract(contractCode, out totalSum, out lastIn);

        }

        /// <summary>
        /// 合同的完成情况
        /// </summary>
        /// <param name="contractcode"></param>
        /// <returns></returns>
        public decimal GetQualitySumRate(string contractCode)
        {
            return mPurchaseData.GetQualitySumRate(contractCode);
        }

        /// <summary>
        /// 最后录入
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public bool LastInputed(string contractCode)
        {
            return mPurchaseData.LastInputed(contractCode);
        }

        /// <summary>
        /// 插入相应的调整记录，并修改进货单明细表及进货单表中，合法性检查
        /// </summary>
        /// <param name="type">1：进货数量，2：入库数量，3：进价，4：重量</param>
        /// <param name="newVal">新值</param>
        public bool AdjustDetail(int ifFirst, string purchaseCode, int type, decimal oldVal, decimal newVal, string productCode, string oper)
        {
            return mPurchaseData.AdjustDetail(ifFirst, purchaseCode, type, oldVal, newVal, productCode, oper);
        }

        /// <summary>
        /// 修改前进行判断，提示“进货数量变化会引起批次价变化，商品是不是当初作业的同一批货？避免该进货单的某款商品需要分批次结算”
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public bool JudgeDetail(string purchaseCode, string productCode, int boxType)
        {
            return mPurchaseData.JudgeDetail(purchaseCode, productCode, boxType);
        }

        /// <summary>
        /// 调整进调整单的一些限制，如果更新的具体返回值参考存储过程
        /// </summary>
        /// <param name="purchaseCode"></param>
        public void IsBillCanBeAdjust(string purchaseCode)
        {
            // -1 means the voucher is not yet confirmed as stored and -2 means it is already
            // settled. Any other result returns quietly, which means the voucher may be adjusted.
            int result = mPurchaseData.IsBillCanBeAdjust(purchaseCode);

            if (result == -1)
                throw new Exception("该单还没有确认入库！");

            if (result == -2)
                throw new Exception("该单已经结算过了！");
        }

        /// <summary>
        /// 可修改进货单的储位数(DCS2的上架任务处使用)
        /// </summary>
        /// <param name="purchaseCode">进货单编号</param>
        /// <returns>可修改进货单的储位数</returns>
        public DataSet GetPurchaseStoreInfosByCode(string purchaseCode)
        {
            return mPurchaseData.GetPurchaseStoreInfosByCode(purchaseCode);
        }

        /// <summary>
        /// 多品上架
        /// </summary>
        /// <param name="oper">员工</param>
        /// <param name="purchaseCode">进货单编号</param>
        /// <param name="productCode">商品编号</param>
        /// <param name="housecode">仓库</param>
        /// <param name="locationNo">货位</param>
        /// <param name="amount">数量</param>
        /// <param name="isquality">是否正品</param>
        /// <returns>成功或失败数量</returns>
        public int MultiInStroe(string purchaseCode, string productCode, string housecode, string locationNo, int amount, bool isquality, string oper)
        {
            // Returns the data layer's count unchanged. The list overload below reports only
            // success as a bool.
            return mPurchaseData.MultiInStroe(purchaseCode, productCode, housecode, locationNo, amount, isquality, oper);
        }

        /// <summary>
        /// 多品上架
        /// </summary>
        /// <param name="lstDetails">进货单明细集合</param>
        /// <param name="houseCode">库房编码</param>
        /// <param name="oper">扫描人</param>
        /// <returns>是否操作成功</returns>
        public bool MultiInStroe(IList<PurchaseDetailInfo> lstDetails, string houseCode, string oper)
        {
            return mPurchaseData.MultiInStroe(lstDetails, houseCode, oper);
        }

        /// <summary>
        /// 加载多品上架的完成数据
        /// </summary>
        public void MultiInStroeSure()
        {
            // Unlike InStore, the contract is finished whenever IsLast is true, because this data
            // call returns no result to check.
            mPurchaseData.MultiInStoreSure(mPurchaseCode, mHouseAdmin);

            if (this.IsLast)
            {
                Contract cnt = new Contract();
                cnt.Finish(contractCode);
            }
        }

        /// <summary>
        /// 多品报表查询
        /// </summary>
        /// <param name="purchaseCode">进货单编码</param>
        /// <returns>多品上架报表</returns>
        public DataTable ListByPurchaseCodeForMulti(string purchaseCode)
        {
            return mDetailData.ListByPurchaseCodeForMulti(purchaseCode);
        }

        /// <summary>
        /// 多上报表查询
        /// </summary>
        /// <param name="purchaseCode">进货单编号</param>
        /// <param name="startDate">进货单开始时间</param>
        /// <param name="endDate">进货单结束时间</param>
        /// <returns>多品上架报表</returns>
        public DataTable ListByPurchaseCodeForMulti(string purchaseCode, DateTime startDate, DateTime endDate)
        {
            return mDetailData.ListByPurchaseCodeForMulti(purchaseCode, startDate, endDate);
        }

        /// <summary>
        /// 更新进货单的合同编号
        /// </summary>
        /// <param name="purchaseCode">进货单编号</param>
        /// <param name="newContractCode">合同编码</param>
        public void UpdateContractCode(string purchaseCode, string newContractCode)
        {
            // The results -1 to -3 are turned into exceptions with the matching reason. Any other
            // value is treated as success.
            int result = mPurchaseData.UpdateContractCode(purchaseCode, newContractCode);

            switch (result)
            {
                case -1:
                    throw new Exception("进货单已结算，不能再修改合同号");
                case -2:
                    throw new Exception("合同号不正确，或者不属于该供应商");
                case -3:
                    throw new Exception("合同已结算完成，不能再使用");
            }
        }


        /// <summary>
        /// 记录进货单日志
        /// </summary>
        /// <param name="purchaseLog"></param>
        public void WriteLog(PurchaseLog purchaseLog)
        {
            mPurchaseData.WriteLog(purchaseLog);
        }

        /// <summary>
        /// 查询完整业务流程日志
        /// </summary>
        /// <param name="purchaseCode">进货单号</param>
        /// <param name="operationType">操作类型</param>
        /// <param name="employeeName">操作人</param>
        public bool IsOperatedBy(string purchaseCode, string operationType, string employeeName)
        {
            return mPurchaseData.IsOperatedBy(purchaseCode, operationType, employeeName);
        }

        /// <summary>
        /// 检查商品是否完入库过
        /// </summary>
        /// <param name="productId">商品编号（或者商品SKU）</param>
        /// <param name="isSKU">是否是SKU</param>
        /// <returns></returns>
        public bool IsEverStored(string productId, bool isSKU)
        {
            return mPurchaseData.IsEverStored(productId, isSKU);
        }

        #region - Admin-OP -

        /// <summary>
        /// 根据状态列表进货单
        /// </summary>
        /// <returns></returns>
        public DataTable GetByStatusAndHouse(int statusId, string employeeNo, string houseCode)
        {
            return mPurchaseData.ListByStatusAndHouse(statusId, employeeNo, houseCode);
        }

        /// <summary>
        /// 样品入库
        /// </summary>
        public bool InStoreSample()
        {
            // Follows the same contract-finishing rule as InStore: only after a successful store
            // and when isLast is true.
            bool result = mPurchaseData.InStoreSample(mPurchaseCode, mHouseAdmin);
            //如果是最后一次送货则将合同修改为已执行
            if (result && isLast)
            {
                Contract cnt = new Contract();
                cnt.Finish(contractCode);
            }
            return result;
        }

        /// <summary>
        /// 入库单View
        /// </summary>
        /// <param name="bDataNull">检查sdr是否为空</param>
        public void View(ref bool bDataNull)
        {
            // Loads the same way as View() but reads fewer columns: contract date, back-repair
            // flag, receiving house and boxes are left unchanged.
            using (SqlDataReader sdr = mPurchaseData.View(mPurchaseCode))
            {
                if (sdr.Read())
                {
                    this.PurchaseCode = sdr["PurchaseCode"].ToString();
                    this.HouseCode = sdr["HouseCode"].ToString();
                    this.CreateTime = Convert.ToDateTime(sdr["CreateTime"]);
                    this.SupplierID = Convert.ToInt32(sdr["SupplierID"]);
                    this.SupplierName = sdr["SupplierName"].ToString();
                    this.Remark = sdr["Remark"].ToString();
                    this.Maker = sdr["Maker"].ToString();
                    this.Manager = sdr["Manager"].ToString();
                    this.PassTime = sdr["PassTime"] != DBNull.Value ? Convert.ToDateTime(sdr["PassTime"]) : DateTime.MinValue;
                    this.HouseAdmin = sdr["HouseAdmin"].ToString();
                    this.StoreTime = sdr["StoreTime"] != DBNull.Value ? Convert.ToDateTime(sdr["StoreTime"]) : DateTime.MinValue;
                    this.Status = Convert.ToInt32(sdr["Status"]);
                    this.ArriveTime = sdr["ArriveTime"] != DBNull.Value ? Convert.ToDateTime(sdr["ArriveTime"]) : DateTime.MinValue;
                    this.contractCode = sdr["HeTong"].ToString();
                    this.OriginalPurchaseCode = sdr["OriginalPurchaseCode"].ToString();
                    this.payState = (int)sdr["PayState"];
                    this.PayTime = sdr["PayTime"] != DBNull.Value ? Convert.ToDateTime(sdr["PayTime"]) : DateTime.MinValue;
                    this.TargetSupplierID = sdr["TargetSupplierID"] != DBNull.Value ? (int)sdr["TargetSupplierID"] : 0;
                    this.isLast = Convert.ToBoolean(sdr["IsLast"]);
                }
                else
                {
                    this.mPurchaseCode = string.Empty;
                    // bDataNull is set to false only when no row is found and is never set to
                    // true. The caller must therefore initialise it to true and read false as a
                    // missing voucher.
                    bDataNull = false;
                }
            }
        }

        #endregion

        #region 样品入库

        /// <summary>
        /// 查询已审核的样衣入库单
        /// </summary>
        /// <param name="arrHouse">允许查看的库房</param>
        /// <returns></returns>
        public DataTable SearchSampleToCheckIn(List<string> arrHouse)
        {
            // Uses the same pass status as SearchConfirmed, with supplier 0.
            return mPurchaseData.SearchToCheckIn(arrHouse, PurchaseStatus.pass.GetHashCode(), 0);
        }

        /// <summary>
        /// 样本导出
        /// </summary>
        /// <param name="status">进货单状态</param>
        /// <param name="houseCode">仓库代码</param>
        /// <returns></returns>
        public DataTable ExportNonDeliverySampleDetail(int status, string houseCode)
        {
            return mPurchaseData.ExportNonDeliveryDetailSample(status, houseCode);
        }

        #endregion

        /// <summary>
        /// 获取进货计划信息
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <param name="productCodeList"></param>
        /// <returns></returns>
        /// 
        public DataTable GetPurchasePlus(string purchaseCode, string productCodeList)
        {
            return mPurchaseData.GetPurchasePlus(purchaseCode, productCodeList);
        }

        /// <summary>
        /// 获取进货计划信息
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <returns></returns>
        public DataTable GetPurchasePlus(string purchaseCode)
        {
            return mPurchaseData.GetPurchasePlus(purchaseCode);
        }
        /// <summary>
        /// 获取进货明细数量
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        /// 
        public int GetPurchaseDetailAmount(string purchaseCode, string productCode)
        {
            return mPurchaseData.GetPurchaseDetailAmount(purchaseCode, productCode);
        }

        /// <summary>
        /// 获取进货明细数量
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <returns></returns>
        public int GetPurchaseDetailAmount(string purchaseCode)
        {
            return mPurchaseData.GetPurchaseDetailAmount(purchaseCode);
        }

        /// <summary>
        /// 按款统计收货及超收情况
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public DataTable SumByProduct(string contractCode)
        {
            // Calls the overload with in-transit goods excluded and keeps only its first table.
            return SumByProduct(contractCode, false).Tables[0];
        }

        /// <summary>
        /// 按款统计收货及超收情况并返回统计结果
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="containOnRoad"></param>
        /// <returns></returns>
        public DataSet SumByProduct(string contractCode, bool containOnRoad)
        {
            return mPurchaseData.SumByProduct(contractCode, containOnRoad);
        }

        /// <summary>
        /// 超出合同原因
        /// </summary>
        /// <param name="index"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public DataTable PurchaseExceedReason(int index, string productCode)
        {
            // Uses the loaded contractCode and mPurchaseCode, so View must have run first. An
            // empty data set gives null.
            DataSet ds = mPurchaseData.PurchaseExceedReason(index, contractCode, mPurchaseCode, productCode);
            if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds))
            {
                return null;
            }
            else return ds.Tables[0];
        }
    }
}
