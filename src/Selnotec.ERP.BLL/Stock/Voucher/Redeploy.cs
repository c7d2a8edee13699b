/*
 * Business-layer wrapper for a stock transfer voucher: it keeps one voucher's header as instance
 * state and forwards it to two data-access objects, one for the header table and one for its
 * detail rows. The usual order is to obtain a voucher code first, either from one of the Add
 * methods (which store the generated code) or by setting RedeployCode. Then View loads the header
 * fields and GetDetail or GetDetailWithStockPos loads the detail table. The detail-based methods,
 * the approval methods and Delete all act on that stored code. Static helpers turn status and type
 * enum values into Chinese display names, and two export methods build printable tables that end
 * with a totals row.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// Most members either copy their arguments or fields straight into one DAL call, or read
    /// fields that View or the Add methods filled in before.
    /// </summary>
    public class Redeploy
    {
        #region 属性区域

        /// <summary>
        /// Passed by GetSerialNumber as the length argument of the DAL serial-number call.
        /// </summary>
        private const int NUMBER_LENGTH = 4;

        /// <summary>
        /// Header data-access object; every header insert, query, status change and edit goes
        /// through this single instance.
        /// </summary>
        private DAL.Stock.Voucher.Redeploy mRedeployData
            = new DAL.Stock.Voucher.Redeploy();

        /// <summary>
        /// Detail data-access object used by AddItem, GetDetail and GetDetailWithStockPos.
        /// </summary>
        private DAL.Stock.Voucher.RedeployDetail mRedeployDetailData
            = new DAL.Stock.Voucher.RedeployDetail();

        /// <summary>
        /// Key of the current voucher. The Add methods set it from the DAL result, and View resets
        /// it to an empty string when no row is found, so an empty value after View means "not
        /// found".
        /// </summary>
        private string mRedeployCode;
        public string RedeployCode
        {
            get { return mRedeployCode; }
            set { mRedeployCode = value; }
        }

        #region mRedeployType
        /// <summary>
        /// Raw integer type value, filled by View from the RedeployType column and turned into text
        /// only through TypeName.
        /// </summary>
        private Int32 mRedeployType;
        public Int32 RedeployType
        {
            get { return mRedeployType; }
            set { mRedeployType = value; }
        }

        public string TypeName
        {
            get
            {
                // Int32.GetHashCode returns the integer itself, so a stored 3 becomes the string
                // "3" and is parsed back as Type 3. Enum.Parse accepts a number with no named
                // member, and such a value falls through to GetReasonName, which then returns an
                // empty string.
                return GetTypeName(mRedeployType.GetHashCode().ToString());
            }
        }
        #endregion

        #region mRedeployTime
        private DateTime mRedeployTime;
        /// <summary>
        /// Gets or sets the redeploy time.
        /// </summary>
        /// <value>The redeploy time.</value>
        public DateTime RedeployTime
        {
            get { return mRedeployTime; }
            set { mRedeployTime = value; }
        }
        #endregion

        #region mFromWhere
        private string mFromWhere;
        public string FromWhere
        {
            get { return mFromWhere; }
            set { mFromWhere = value; }
        }
        #endregion

        #region mToWhere
        private string mToWhere;
        public string ToWhere
        {
            get { return mToWhere; }
            set { mToWhere = value; }
        }
        #endregion

        #region mRemark
        private string mRemark;
        public string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }
        #endregion

        #region mStatus
        /// <summary>
        /// New instances start in the Make status, so AddOut and AddOutByIunitWork write Make
        /// unless the caller sets Status first.
        /// </summary>
        private DAL.Stock.Voucher.Redeploy.RedeployStatus mStatus
            = DAL.Stock.Voucher.Redeploy.RedeployStatus.Make;

        public DAL.Stock.Voucher.Redeploy.RedeployStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }

        public string StatusName
        {
            get
            {
                // Delegates to the static mapper, which gives an empty string for any status it
                // does not list.
                return GetStatusName(mStatus);
            }
        }
        #endregion

        #region mMaker
        private string mMaker;
        public string Maker
        {
            get { return mMaker; }
            set { mMaker = value; }
        }
        #endregion

        #region mManager
        private string mManager;
        public string Manager
        {
            get { return mManager; }
            set { mManager = value; }
        }
        #endregion

        #region mHouseAdmin
        private string mHouseAdmin;
        public string HouseAdmin
        {
            get { return mHouseAdmin; }
            set { mHouseAdmin = value; }
        }
        #endregion

        #region mByPeople
        private string mByPeople;
        public string ByPeople
        {
            get { return mByPeople; }
            set { mByPeople = value; }
        }
        #endregion

        #region mMakeTime
        private DateTime mMakeTime;
        public DateTime MakeTime
        {
            get { return mMakeTime; }
            set { mMakeTime = value; }
        }
        #endregion

        #region mPassTime
        private DateTime mPassTime;
        public DateTime PassTime
        {
            get { return mPassTime; }
            set { mPassTime = value; }
        }
        #endregion

        #region mConfirmTime
        private DateTime mConfirmTime;
        public DateTime ConfirmTime
        {
            get { return mConfirmTime; }
            set { mConfirmTime = value; }
        }
        #endregion

        #region mDetail
        /// <summary>
        /// Set by GetDetail or GetDetailWithStockPos and read by ExportRedeploy. It stays null
        /// until one of them has run.
        /// </summary>
        private DataTable mDetail;
        public DataTable Detail
        {
            get { return mDetail; }
            set { mDetail = value; }
        }
        #endregion

        /// <summary>
        /// 分页信息
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        public PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }

        /// <summary>
        /// Read only by Edit, which sends it to the DAL as the district argument.
        /// </summary>
        private string districtCode;
        /// <summary>
        /// 物理仓
        /// </summary>
        public string DistrictCode
        {
            get { return districtCode; }
            set { districtCode = value; }
        }

        private string sendMan;
        /// <summary>
        /// 发货人
        /// </summary>
        public string SendMan
        {
            get { return sendMan; }
            set { sendMan = value; }
        }

        private DateTime sendTime;
        /// <summary>
        /// 发货时间
        /// </summary>
        public DateTime SendTime
        {
            get { return sendTime; }
            set { sendTime = value; }
        }

        /// <summary>
        /// Written only by View from the ReceiveMan column; the property around it is private.
        /// </summary>
        private string receiveMan;
        /// <summary>
        /// 收货人
        /// </summary>
        private string ReceiveMan
        {
            get { return receiveMan; }
            set { receiveMan = value; }
        }

        private DateTime receiveTime;
        /// <summary>
        /// 收货时间
        /// </summary>
        public DateTime ReceiveTime
        {
            get { return receiveTime; }
            set { receiveTime = value; }
        }

        private string expressNote;
        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNote
        {
            get { return expressNote; }
            set { expressNote = value; }
        }

        #endregion

        #region 枚举

        /// <summary>
        /// 得到状态名
        /// </summary>
        public static string GetStatusName(Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus pStatus)
        {
            // Starts empty, so a status value not listed in the switch yields "" rather than an
            // exception.
            string _statusName = "";
            switch (pStatus)
            {
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus.Delete:
                    _statusName = "取消";
                    break;
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus.Make:
                    _statusName = "未确定";
                    break;
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus.Pass:
                    _statusName = "已审核";
                    break;
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus.Execute:
                    _statusName = "已出库";
                    break;
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus.RedeployIn:
                    _statusName = "已入库";
                    break;
                case DAL.Stock.Voucher.Redeploy.RedeployStatus.Confirm:
                    _statusName = "已收货";
                    break;
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus.Send:
                    _statusName = "调拨在途";
                    break;
            }
            return _statusName;
        }
        /// <summary>
        /// 取得调拨状态名称
        /// </summary>
        /// <param name="statusID">调拨状态代号</param>
        public static string GetStatusName(String statusID)
        {
            // Enum.Parse accepts either a member name or a numeric string such as "2". A null
            // argument raises ArgumentNullException, and text that is neither a name nor a number
            // raises ArgumentException.
            Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus _status
                = (Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployStatus)
                    Enum.Parse(typeof(DAL.Stock.Voucher.Redeploy.RedeployStatus), statusID);

            return GetStatusName(_status);
        }

        public static string GetTypeName(Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type enumType)
        {
            // The three cases here give the same text as GetReasonName. Every other type value is
            // resolved by that method.
            string _typeName = "";
            switch (enumType)
            {
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type.Active:
                    {
                        _typeName = "主动调拨";
                        break;
                    }
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type.Batch:
                    {
                        _typeName = "进货分发";
                        break;
                    }
                case Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type.Order:
                    {
                        _typeName = "订单需求";
                        break;
                    }
                default:
                    // GetReasonName is an instance method, so this static path creates a throwaway
                    // Redeploy to call it. Types GetReasonName does not list still come back as
                    // "".
                    _typeName = new Redeploy().GetReasonName(enumType);
                    break;
            }
            return _typeName;
        }

        public static string GetTypeName(string typeID)
        {
            Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type type
                = (Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type)Enum.Parse(typeof(Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type), typeID);

            return GetTypeName(type);
        }

        #endregion

        #region 添加相关

        /// <summary>
        /// 按不是进货单进行添加情况下，添加调拨单
        /// 作用，产生调出单后，插入到ut_redeploy表，并生成单号
        /// </summary>
        public void AddOut()
        {
            // Both source and target house must be non-empty before a header row is inserted.
            // Otherwise nothing is written and the code stays unchanged.
            if (string.IsNullOrEmpty(mFromWhere) || string.IsNullOrEmpty(mToWhere))
                throw new Exception("HouseCode cannot be null");

            // The DAL returns the generated voucher code, which becomes the key for the later
            // AddItem, View and approval calls. The status goes as its GetHashCode integer.
            this.mRedeployCode = mRedeployData.Add(mRedeployTime, mFromWhere, mToWhere,
                mRemark, mMaker, mByPeople, mStatus.GetHashCode());
        }

        /// <summary>
        /// 按不是进货单进行添加情况下，添加调拨单
        /// 作用，产生调出单后，插入到ut_redeploy表，并生成单号
        /// </summary>
        public void AddOutByIunitWork()
        {
            // Sends the same fields as AddOut but through the DAL's AddByIunitWork call, and does
            // not check the house fields first.
            this.mRedeployCode = mRedeployData.AddByIunitWork(mRedeployTime, mFromWhere, mToWhere,
                mRemark, mMaker, mByPeople, mStatus.GetHashCode());
        }

        /// <summary>
        /// 按是进货单进行添加情况下，添加调拨单
        /// 作用，产生调出单后，插入到ut_redeploy表，并生成单号
        /// </summary>
        public void AddByPurchase(string purchaseCode, string pToWhere, decimal percentage, string pMaker)
        {
            if (string.IsNullOrEmpty(pToWhere))
                throw new Exception("Target house code can't be null");

            // Works from the purchase code, target house, percentage and maker given as arguments
            // rather than from the instance fields. Only the returned code is kept on the
            // instance.
            this.mRedeployCode = mRedeployData.Add(purchaseCode, pToWhere, percentage, pMaker);
        }

        /// <summary>
        /// 入库
        /// </summary>
        public void AddIn()
        {
            // Only the target house field is checked here. The DAL call itself receives the
            // voucher code, house admin, handler and remark.
            if (string.IsNullOrEmpty(mToWhere))
                throw new Exception("Target HouseCode cannot be null");

            mRedeployData.RedeployIn(mRedeployCode, mHouseAdmin, mByPeople, mRemark);
        }

        /// <summary>
        /// 添加单个商品到库存
        /// </summary>
        public void AddItem(RedeployDetail detail)
        {
            int defShip;
            int defArrive;
            // Every detail row is written under mRedeployCode, so an Add method must have run or
            // the code must have been set before items are added. The two out values are received
            // into locals.
            mRedeployDetailData.Add(
                mRedeployCode
                , detail.ProductCode
                , detail.ProductName
                , detail.Unit
                , detail.Size
                , detail.Quality
                , detail.Broken
                , out defShip
                , out defArrive
                );
        }

        #endregion

        #region CRUD

        /// <summary>
        /// 按调拨单号取消
        /// </summary>
        public void Delete()
        {
            // No guard on the code here, unlike View or StorageAgree; whatever mRedeployCode holds
            // is passed to the DAL.
            mRedeployData.Delete(mRedeployCode);
        }

        /// <summary>
        /// 查看指定调拨单的信息
        /// </summary>
        public void View()
        {
            // With no code the method returns at once and leaves all fields as they were.
            if (string.IsNullOrEmpty(mRedeployCode))
                return;

            // The using block disposes the reader once the fields are copied. Only the first row
            // is read.
            using (SqlDataReader dr = mRedeployData.View(mRedeployCode))
            {
                if (dr.Read())
                {
                    this.RedeployCode = dr["RedeployCode"].ToString();
                    // A null RedeployTime becomes DateTime.MaxValue, while the other nullable
                    // times below fall back to DateTime.MinValue.
                    this.RedeployTime = dr["RedeployTime"] != DBNull.Value ? Convert.ToDateTime(dr["RedeployTime"]) : DateTime.MaxValue;
                    this.FromWhere = dr["FromWhere"].ToString();
                    this.ToWhere = dr["ToWhere"].ToString();
                    this.Remark = dr["Remark"].ToString();
                    // The Status column is read as text and parsed with Enum.Parse, so both a
                    // numeric value and a member name are accepted.
                    this.Status = (DAL.Stock.Voucher.Redeploy.RedeployStatus)Enum.Parse(typeof(DAL.Stock.Voucher.Redeploy.RedeployStatus), dr["Status"].ToString());
                    this.Maker = dr["Maker"].ToString();
                    this.Manager = dr["Manager"].ToString();
                    this.HouseAdmin = dr["HouseAdmin"].ToString();
                    this.ByPeople = dr["ByPeople"].ToString();
                    this.MakeTime = dr["MakeTime"] != DBNull.Value ? Convert.ToDateTime(dr["MakeTime"]) : DateTime.MinValue;
                    this.PassTime = dr["PassTime"] != DBNull.Value ? Convert.ToDateTime(dr["PassTime"]) : DateTime.MinValue;
                    this.ConfirmTime = dr["ConfirmTime"] != DBNull.Value ? Convert.ToDateTime(dr["ConfirmTime"]) : DateTime.MinValue;
                    // Convert.ToInt32 is applied without a DBNull check, unlike the time columns.
                    this.mRedeployType = Convert.ToInt32(dr["RedeployType"]);
                    this.sendTime = dr["SendTime"] != DBNull.Value ? Convert.ToDateTime(dr["SendTime"]) : DateTime.MinValue;
                    this.sendMan = dr["SendMan"].ToString();
                    this.receiveMan = dr["ReceiveMan"].ToString();
                    this.receiveTime = dr["ReceiveTime"] != DBNull.Value ? Convert.ToDateTime(dr["ReceiveTime"]) : DateTime.MinValue;
                    this.expressNote = dr["ExpressNote"].ToString();
                }
                else
                {
                    // Clearing the code marks "voucher not found" for callers that check
                    // RedeployCode after View.
                    mRedeployCode = string.Empty;
                }
            }
        }

        /// <summary>
        /// 取得与调拨单相关的详细信息
        /// </summary>
        public void GetDetail()
        {
            if (string.IsNullOrEmpty(mRedeployCode))
                return;

            // Only the first table of the returned set is kept. If the set has no tables, mDetail
            // keeps its previous value.
            DataSet dataSetDetailList = mRedeployDetailData.ListByRedeployCode(mRedeployCode);
            if (dataSetDetailList.Tables.Count > 0)
                mDetail = dataSetDetailList.Tables[0];
        }


        /// <summary>
        /// 取得与调拨单相关的详细信息(连表ut_stroage取正残品数量)
        /// </summary>
        public DataTable GetDetailWithStorage()
        {
            // Uses a separate detail object that carries only the current code, and returns its
            // table directly instead of storing it in Detail.
            RedeployDetail detail = new RedeployDetail() { RedeployCode = mRedeployCode };
            return detail.ListByRedeployCodeWithStorage();
        }

        /// <summary>
        /// 取得调拨详情(要包括其对应的原始锁定库存的货位)
        /// </summary>
        public void GetDetailWithStockPos(bool isOutStock)
        {
            // Replaces Detail with whatever the DAL returns; isOutStock is forwarded unchanged to
            // choose the lookup.
            this.mDetail = mRedeployDetailData.GetDetailWithStockPos(this.mRedeployCode, isOutStock);
        }

        /// <summary>
        /// 根据条件列出仓库调拨单批次(相关全部)
        /// </summary>
        public DataSet ListByConditionAll(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFlag)
        {
            // Straight pass-through of the search filters; ListByCondition below takes the same
            // arguments but calls the DAL's other listing query.
            return mRedeployData.ListByConditionAll(id, sourceHouse, targetHouse, timeFlag, beginTime, endTime, productCode, typeID, ioFlag);
        }

        /// <summary>
        /// 根据条件列出仓库调拨单批次
        /// </summary>
        public DataSet ListByCondition(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFlag)
        {
            return mRedeployData.ListByCondition(id, sourceHouse, targetHouse, timeFlag, beginTime, endTime, productCode, typeID, ioFlag);
        }

        /// <summary>
        /// 经理审核通过
        /// </summary>
        public void ManagerAgree()
        {
            // Returns silently when there is no code, whereas StorageAgree throws in the same
            // case.
            if (string.IsNullOrEmpty(mRedeployCode))
                return;

            mRedeployData.ManagerAgree(mRedeployCode, mManager);
        }

        /// <summary>
        /// 仓库管理员同意
        /// </summary>
        public bool StorageAgree()
        {
            if (string.IsNullOrEmpty(mRedeployCode))
                throw new Exception("RedeployCode can't be null");

            // The boolean result comes straight from the DAL and is the only sign of success.
            return mRedeployData.StorageAgree(mRedeployCode, mHouseAdmin);
        }

        /// <summary>
        /// 经理指定状态的调拨单
        /// </summary>
        public DataTable ListByStatus()
        {
            // Indexes Tables[0] directly, so a result set without tables raises
            // IndexOutOfRangeException. The same holds for GetMoveOut and GetMoveIn below.
            return mRedeployData.ListByStatus(mStatus.GetHashCode()).Tables[0];
        }

        /// <summary>
        /// 获取调出记录
        /// </summary>
        /// <returns>调出记录集</returns>
        public DataTable GetMoveOut(DateTime beginTime, DateTime endTime, string myHouse)
        {
            return mRedeployData.GetMoveOut(beginTime, endTime, myHouse).Tables[0];
        }

        /// <summary>
        /// 获取调出记录   根据ID
        /// </summary>
        /// <returns>调出记录集</returns>
        public DataTable GetMoveOut(string myHouse)
        {
            return mRedeployData.GetMoveOut(myHouse).Tables[0];
        }
        /// <summary>
        /// 查询须调入的调拨单
        /// </summary>
        public DataTable GetMoveIn(DateTime beginTime, DateTime endTime, string myHouse)
        {
            return mRedeployData.GetMoveIn(beginTime, endTime, myHouse).Tables[0];
        }

        /// <summary>
        /// 更新调拨单打印计数
        /// </summary>
        /// <param name="redeployNo">调拨单号</param>
        /// <param name="districtCode">仓库编号</param>
        public bool UpdateRedeployPrintCount(string redeployNo, string districtCode, DAL.Stock.Voucher.Redeploy.Type type)
        {
            // The type is passed through as an enum, not as an integer code.
            return mRedeployData.UpdateReployPrintCount(redeployNo, districtCode, type);
        }

        /// <summary>
        /// 调拨发货并更新快递单号
        /// </summary>
        public bool RedeploySendUpdateExpressNote(string redeployNo, string expressNote, string sendMan)
        {
            // Sends the Send status code followed by the Execute status code, plus the express
            // note and sender. RedeployReceive uses the same argument order with Confirm followed
            // by Send.
            return mRedeployData.UpdateMoveStatusAndExpressNote(redeployNo, DAL.Stock.Voucher.Redeploy.RedeployStatus.Send.GetHashCode(), DAL.Stock.Voucher.Redeploy.RedeployStatus.Execute.GetHashCode(), expressNote, sendMan);
        }

        /// <summary>
        /// 调拨收货
        /// </summary>
        public bool RedeployReceive(string redeployNo, string receiveMan)
        {
            // Sends the Confirm status code followed by the Send status code, plus the receiver
            // name. The boolean comes straight from the DAL.
            return mRedeployData.UpdateMoveStatus(redeployNo, DAL.Stock.Voucher.Redeploy.RedeployStatus.Confirm.GetHashCode(),
                DAL.Stock.Voucher.Redeploy.RedeployStatus.Send.GetHashCode(), receiveMan);
        }


        /// <summary>
        /// 查询已调入的调拨单
        /// </summary>
        public DataTable GetMoveIn(string myHouse)
        {
            return mRedeployData.GetMoveIn(myHouse).Tables[0];
        }

        #endregion

        #region 2008-08-07 新的组库预发分捡
        #region 查询状态为备货单位同意出库的表头信息
        /// <summary>
        /// 查询状态为备货单位同意出库的表头信息
        /// </summary>
        /// <returns>调拨单表头信息</returns>
        public DataTable QueryRedeployHeadInfo(DAL.Stock.Voucher.Redeploy.RedeployQueryMode mode, string redeployNo, string productCode, string districtCode, DAL.Stock.Voucher.Redeploy.Type type, DAL.Stock.Voucher.Redeploy.RedeployStatus status)
        {
            // Like ListByStatus, this reads Tables[0] without checking the table count.
            return mRedeployData.QueryRedeployHeadInfo(mode, redeployNo, productCode, districtCode, type, status).Tables[0];
        }

        /// <summary>
        /// 查询状态为备货单位同意出库的表头信息（自动出库查询）
        /// </summary>
        /// <returns>调拨单表头信息</returns>
        public DataTable QueryRedeployHeadInfoAutoQuery(DAL.Stock.Voucher.Redeploy.RedeployQueryMode mode, string redeployNo, string productCode, string districtCode, DAL.Stock.Voucher.Redeploy.Type type)
        {
            DataSet ds = mRedeployData.QueryRedeployHeadInfoAutoQuery(mode, redeployNo, productCode, districtCode, type);
            // Unlike QueryRedeployHeadInfo, this returns null when the set has no tables, and
            // RedeployAutoExport relies on that null check.
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }
        #endregion

        #region 调拨发货出库中的调拨详情数量修改相关，查询无法调拨下去的原因
        /// <summary>
        /// 调拨发货出库中的调拨详情数量修改的处理
        /// </summary>
        /// <returns>是否处理成功</returns>
        public bool RedeployQualityModify(DAL.Stock.Voucher.Redeploy.Type mode, string redeployCode, string productCode, int quality, string locationNo, string locationNoNew, string oper, out int result)
        {
            // The result code from the DAL is handed back through the out parameter together with
            // the boolean.
            return mRedeployData.RedeployQualityModify(mode, redeployCode, productCode, quality, locationNo, locationNoNew, oper, out result);
        }
        #endregion
        #region 校验调拨详情中的实际调出数量是否大于应调出数量
        /// <summary>
        /// 校验调拨详情中的实际调出数量是否大于应调出数量
        /// </summary>
        /// <returns>首个超出的商品编码和货位号，无则为null</returns>
        public string ValidateRedeployDetail(DataTable dtRedeployDetail)
        {
            // Rows are scanned in order and the first row whose Quality exceeds QualityBig ends
            // the scan. For example, Quality 5 against QualityBig 3 returns
            // "productCode,locationNo" for that row. If no row exceeds, or the table is empty, the
            // result is null.
            for (int i = 0; i < dtRedeployDetail.Rows.Count; i++)
            {
                // int.Parse raises FormatException when a cell is DBNull (its ToString is empty)
                // or not an integer.
                int quality = int.Parse(dtRedeployDetail.Rows[i]["Quality"].ToString());
                int qualityBig = int.Parse(dtRedeployDetail.Rows[i]["QualityBig"].ToString());
                string productCode = dtRedeployDetail.Rows[i]["ProductCode"].ToString();
                string locationNo = dtRedeployDetail.Rows[i]["LocationNo"].ToString();
                if (quality > qualityBig)
                {
                    return productCode + "," + locationNo;
                }
            }
            return null;
        }
        #endregion

        #region 备货单位出库
        /// <summary>
        /// 备货单位出库
        /// </summary>
        /// <returns>是否出库成功</returns>
        public bool RedeployStorage(string redeployCode, string houseAdmin)
        {
            // Takes the voucher code and admin as arguments instead of the instance fields.
            return mRedeployData.RedeployStorage(redeployCode, houseAdmin);
        }
        #endregion

        #region 判定发货仓
        /// <summary>
        /// Only the PalletHand and IunitHand type values are handled, and for both, districtId 1, 2
        /// and 3 map to the fixed codes below. For instance, type PalletHand with districtId 2
        /// gives "0201". Any other type or district id returns an empty string.
        /// </summary>
        public string JudgeHouseCode(int type, int districtId)
        {
            string _resultHouseCode = string.Empty;
            if (type == (int)DAL.Stock.Voucher.Redeploy.Type.PalletHand)//整库向零库
            {
                switch (districtId)
                {
                    case 1:
                        _resultHouseCode = "0101";
                        break;
                    case 2:
                        _resultHouseCode = "0201";
                        break;
                    case 3:
                        _resultHouseCode = "0301";
                        break;
                }
            }
            else if (type == (int)DAL.Stock.Voucher.Redeploy.Type.IunitHand)//零库向整库
            {
                switch (districtId)
                {
                    case 1:
                        _resultHouseCode = "0101";
                        break;
                    case 2:
                        _resultHouseCode = "0201";
                        break;
                    case 3:
                        _resultHouseCode = "0301";
                        break;
                }
            }
            return _resultHouseCode;
        }
        #endregion

        #region 生成串号
        /// <summary>
        /// 生成串号
        /// </summary>
        /// <param name="prefix">前缀</param>
        /// <param name="houseCode">仓库编号</param>
        /// <returns>返回生成的串号</returns>
        public string GetSerialNumber(string prefix, string houseCode)
        {
            // The prefix and house code go to the DAL unchanged, with the fixed length as the
            // third argument.
            return mRedeployData.GetSerialNumber(prefix, houseCode, NUMBER_LENGTH);
        }
        #endregion

        #endregion

        #region 调拨原因名称

        /// <summary>
        /// 调拨原因名称
        /// </summary>
        public string GetReasonName(DAL.Stock.Voucher.Redeploy.Type type)
        {
            // Covers six type values. Any other value returns an empty string, which GetTypeName
            // passes on unchanged.
            string reason = "";
            switch (type)
            {
                case DAL.Stock.Voucher.Redeploy.Type.Active:
                    reason = "主动调拨";
                    break;
                case DAL.Stock.Voucher.Redeploy.Type.Batch:
                    reason = "进货分发";
                    break;
                case DAL.Stock.Voucher.Redeploy.Type.Order:
                    reason = "订单需求";
                    break;
                case DAL.Stock.Voucher.Redeploy.Type.Pallet:
                    reason = "整库向零库自动调拨";
                    break;
                case DAL.Stock.Voucher.Redeploy.Type.PalletHand:
                    reason = "整库向零库手动调拨";
                    break;
                case DAL.Stock.Voucher.Redeploy.Type.IunitHand:
                    reason = "零库向整库手动调拨";
                    break;
            }
            return reason;
        }
        #endregion

        #region 编辑调拨单

        /// <summary>
        /// 编辑调拨单
        /// </summary>
        public bool Edit(DAL.Stock.Voucher.Redeploy.RedeployEditMode mode, int type)
        {
            // The voucher code, district, source house, maker, admin and remark are all read from
            // the instance properties, so View or the setters must fill them in before Edit is
            // called.
            return mRedeployData.Edit(
                mode, this.RedeployCode, type, this.DistrictCode, this.FromWhere, this.Maker, this.HouseAdmin, this.Remark);
        }

        #endregion

        #region 零库向整库的处理

        /// <summary>
        /// 逐个提交(零->整)
        /// </summary>
        public bool InsertOneBigToSmall(int index, string productCode, int quality, string staff, int ifDelete, out int iReturn)
        {
            // Both single-item submit methods add the current RedeployCode to the caller's
            // arguments. The DAL's result code comes back through iReturn.
            return mRedeployData.InsertOneBigToSmall(
                index, this.RedeployCode, productCode, quality, staff, ifDelete, out iReturn
                );
        }

        /// <summary>
        /// 逐个提交(整->零)
        /// </summary>
        public bool InsertOneSmallToBig(int index, string productCode, int quality, string staff, string locationNo, int ifDelete, out int iReturn)
        {
            // Same as the method above, with an extra location number passed before ifDelete.
            return mRedeployData.InsertOneSmallToBig(
                index, this.RedeployCode, productCode, quality, staff, locationNo, ifDelete, out iReturn
                );
        }

        /// <summary>
        /// 检索记录
        /// </summary>
        public DataSet QueryByCondition(int index, string condition)
        {
            // The condition string goes to the DAL unchanged, as it does for RedeployDiffQuery
            // below.
            return mRedeployData.QueryByCondition(index, condition);
        }

        /// <summary>
        /// 取消调拨单详情
        /// </summary>
        public bool RedeployDetailDelete(int index, string redeployCode, string deleteReason, string cancelBy)
        {
            return mRedeployData.RedeployDetailDelete(index, redeployCode, deleteReason, cancelBy);
        }

        /// <summary>
        /// 零->整中的自动调拨
        /// </summary>
        public DataTable RedeployAutoExport(Redeploy rdpl, bool needPos, bool fromHouse, string strTitle, DAL.Stock.Voucher.Redeploy.Type redeployType, string districtCode)
        {
            // Chooses the query mode from the transfer type. IunitHand uses the mode named without
            // C location, and every other type uses MoveStockDetail.
            DAL.Stock.Voucher.Redeploy.RedeployQueryMode queryMode;

            if (redeployType == Selnotec.ERP.DAL.Stock.Voucher.Redeploy.Type.IunitHand)
            {
                // These writes change FromWhere and ToWhere on the instance passed in as rdpl, not
                // on this instance.
                rdpl.FromWhere = "零库";
                rdpl.ToWhere = "整理";
                queryMode = Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployQueryMode.MoveStockDetailNoCLocation;
            }
            else
            {
                rdpl.FromWhere = "整库";
                rdpl.ToWhere = "零库";
                queryMode = Selnotec.ERP.DAL.Stock.Voucher.Redeploy.RedeployQueryMode.MoveStockDetail;
            }

            //新增一个列信息的类型，方便打印处理
            DataTable dt = new DataTable();
            dt.Columns.Add("序号", typeof(string));
            dt.Columns.Add("调出货位", typeof(string));
            dt.Columns.Add("商品编码", typeof(string));
            dt.Columns.Add("商品名称", typeof(string));
            dt.Columns.Add("尺码", typeof(string));
            dt.Columns.Add("正品数量", typeof(int));
            dt.Columns.Add("调入货位", typeof(string));
            //增加调拨单详情
            DataTable tableDetail = rdpl.QueryRedeployHeadInfoAutoQuery(queryMode, rdpl.RedeployCode, "", districtCode, redeployType);

            int sumQty = 0;
            if (tableDetail != null)
            {
                // Rows are numbered from 1 while their quantities are summed. Two rows of 3 and 5
                // produce rows "1" and "2" followed by a total of 8.
                for (int i = 0; i < tableDetail.Rows.Count; i++)
                {
                    int detailQty = Convert.ToInt32(tableDetail.Rows[i]["Quality"]);
                    sumQty = sumQty + detailQty;
                    string locationNo = tableDetail.Rows[i]["LocationNo"].ToString();
                    string qualityPosSmall = tableDetail.Rows[i]["QualityPosSmall"].ToString();
                    string productCode = tableDetail.Rows[i]["ProductCode"].ToString();
                    string productName = tableDetail.Rows[i]["ProductName"].ToString();
                    string size = tableDetail.Rows[i]["Size"].ToString();
                    dt.Rows.Add(i + 1, locationNo, productCode, productName, size, detailQty, qualityPosSmall);
                }
            }
            // The totals row is always appended, so a null or empty lookup still returns one row
            // with a total of 0.
            dt.Rows.Add("合计", "", "", "", "", sumQty, "");
            return dt;
        }

        /// <summary>
        /// 零->整中的手动调拨
        /// </summary>
        public DataTable ExportRedeploy(Redeploy rdpl, string strTitle)
        {
            // Returns null when the passed object has no code. Its Detail table must already be
            // loaded, because a null Detail raises NullReferenceException at the loop.
            if (string.IsNullOrEmpty(rdpl.RedeployCode))
                return null;
            //新增一个列信息的类型，方便打印处理
            DataTable dt = new DataTable();
            dt.Columns.Add("序号", typeof(string));
            dt.Columns.Add("货位号", typeof(string));
            dt.Columns.Add("商品编码", typeof(string));
            dt.Columns.Add("商品名称", typeof(string));
            dt.Columns.Add("尺码", typeof(string));
            dt.Columns.Add("正品数量", typeof(int));
            dt.Columns.Add("残品数量", typeof(int));
            //增加调拨单详情
            DataTable tableDetail = rdpl.Detail;
            int quaSum = 0;
            int broSum = 0;
            // Good and damaged quantities are summed separately. Convert.ToInt32 raises an
            // exception on a DBNull Quality or Broken cell.
            for (int i = 0; i < tableDetail.Rows.Count; i++)
            {
                int _quality = Convert.ToInt32(tableDetail.Rows[i]["Quality"]);
                int _broken = Convert.ToInt32(tableDetail.Rows[i]["Broken"]);
                quaSum += _quality;
                broSum += _broken;
                dt.Rows.Add(i + 1, tableDetail.Rows[i]["QualityPos"], tableDetail.Rows[i]["ProductCode"], tableDetail.Rows[i]["ProductName"], tableDetail.Rows[i]["Size"], _quality, _broken);
            }
            // Final row carries both sums. An empty Detail gives a single totals row of 0 and 0.
            dt.Rows.Add("合计", "", "", "", "", quaSum, broSum);
            return dt;
        }

        /// <summary>
        /// 得到数据库连接(b3快速分拣使用)
        /// </summary>
        public SqlConnection GetConnection()
        {
            // Returns the connection the DAL gives back; its lifetime is left to the caller.
            return mRedeployData.GetConnection();
        }

        /// <summary>
        /// 检查是否在调拨单中存在
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <param name="houseCode">仓库编号</param>
        public bool QueryDepeloyByProductAndCity(string productCode, string houseCode)
        {
            // The boolean comes straight from the DAL query on product and house code.
            return this.mRedeployData.QueryDepeloyByProductAndCity(productCode, houseCode);
        }

        /// <summary>
        /// 整理员收上架
        /// </summary>
        public void RedeployDownConfirm(string redeployCode, string byMan)
        {
            // Takes the voucher code and person as arguments rather than the instance fields.
            // RedeployUpQuantityModify below does the same.
            this.mRedeployData.RedeployDownConfirm(redeployCode, byMan);
        }

        /// <summary>
        /// 整理员增加上架数量
        /// </summary>
        public void RedeployUpQuantityModify(string redeployCode, string productCode, int upQuantity, string locationNo)
        {
            this.mRedeployData.RedeployUpQuantityModify(redeployCode, productCode, upQuantity, locationNo);
        }

        /// <summary>
        /// 调拨差异查询
        /// </summary>
        public DataSet RedeployDiffQuery(string condition)
        {
            return this.mRedeployData.RedeployDiffQuery(condition);
        }

        /// <summary>
        /// 获取调拨单调拨状态
        /// </summary>
        public string GetStatus(string redeployCode)
        {
            // Returns the DAL's status text as-is. Its value can be passed to
            // GetStatusName(string) when it is a name or a number.
            return this.mRedeployData.GetStatus(redeployCode);
        }
        #endregion

        #region 导出调拨单详情
        /// <summary>
        /// 导出调拨单详情
        /// </summary>
        /// <param name="redeployCodeList">调拨单号列表</param>
        /// <returns>调拨单详情</returns>
        public DataSet ExportRedeployDetail(string redeployCodeList)
        {
            // The code list is passed to the DAL as a single string.
            return mRedeployData.ExportRedeployDetail(redeployCodeList);
        }
        #endregion
    }

}
