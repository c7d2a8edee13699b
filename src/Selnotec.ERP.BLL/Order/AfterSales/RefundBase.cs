/*
 * Business-layer logic for after-sales refunds and phone-log categories. All storage is handed to
 * data-access objects with matching names. RefundBase holds the refund fields shared by Refund and
 * PreRefund. Each subclass passes those fields to its own data object when adding a record, and
 * copies them back from a SqlDataReader row when loading; a load that finds no row sets refundId
 * to 0. Refund also creates cash refunds, applies finance edits, pages lists through a PagingInfo
 * that it reads and updates, and withdraws money from a customer transfer account inside one unit
 * of work. PhoneLogType is a separate record with an id, name, description, parent and expiry
 * flag, and forwards each operation to its own data object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Order.AfterSales;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common;
using Selnotec.ERP.Model;
using Selnotec.ERP.BLL.Order;
using Selnotec.ERP.Model.Financy;
using Selnotec.Domain.Repository.Accounts;
using Selnotec.Domain.Model.Accounts;
using Selnotec.Common;
using Selnotec.Services;
using Selnotec.Domain.Repository;

using Selnotec.ERP.BLL.Customer;

namespace Selnotec.ERP.BLL.Order.AfterSales
{
    /// <summary>
    /// Base for refund records. Fields are protected so subclasses can pass them straight to their
    /// data objects, while loading code sets the public properties. The status display name is
    /// derived from the status and has no setter.
    /// </summary>
    public abstract class RefundBase
    {
        #region variables
        /// <summary>
        /// Database id of the refund. Refund.View runs only when this is above 0, PreRefund.View
        /// returns early when it is 0 or below, and the load methods reset it to 0 when no row is
        /// found.
        /// </summary>
        protected int refundId;
        /// <summary>
        /// 订单编号
        /// </summary>
        protected long mFormCode;
        /// <summary>
        /// 退换单编号
        /// </summary>
        protected string mReturnsCode;

        /// <summary>
        /// 退款方式
        /// </summary>
        private EnumRefundType refundType;
        /// <summary>
        /// Display text of the refund type. It is read from the Codedesc column on load or set by
        /// creating code, and is never derived from the RefundType enum.
        /// </summary>
        private string refundTypeName;
        /// <summary>
        /// Numeric refund type stored by Add(RefundLog), AddWithoutUnitWork, Edit and
        /// PreRefund.Add. The parameterless Add stores the RefundType enum instead, so set
        /// whichever one the chosen call reads.
        /// </summary>
        protected int refundTypeId;

        /// <summary>
        /// 退款时间
        /// </summary>
        protected DateTime refundTime = DateTime.MaxValue;
        /// <summary>
        /// 款项接收方
        /// </summary>
        protected string refunder;
        /// <summary>
        /// 退款地点
        /// </summary>
        protected string refundAddr;
        /// <summary>
        /// 邮编
        /// </summary>
        protected string postalCode;

        /// <summary>
        /// Set only from the CreateTime column when a record is loaded; no add or edit call passes
        /// it.
        /// </summary>
        private DateTime createTime;

        /// <summary>
        /// Loaded from the FinishTime column, with DateTime.MinValue standing for a null column.
        /// </summary>
        private DateTime finishTime;

        /// <summary>
        /// 操作人帐号
        /// </summary>
        protected string mInputMan;
        /// <summary>
        /// 操作人
        /// </summary>
        protected string mInputManName;

        /// <summary>
        /// 退款金额
        /// </summary>
        protected decimal mGatherSum;

        /// <summary>
        /// 备注
        /// </summary>
        protected string mRemark;

        /// <summary>
        /// 原先为发送指令单的编号，后来作为退款单号
        /// </summary>
        protected string mNoticeCode;

        /// <summary>
        /// 退款单状态
        /// </summary>
        private EnumStatus mStatus;
        /// <summary>
        /// Written only by StatusShow when Status is assigned, so it stays null until the first
        /// assignment.
        /// </summary>
        private string mStatusName;

        /// <summary>
        /// 退款人地址录入：补充财务确认该退款 客户联系电话
        /// </summary>
        protected string mPhone;

        /// <summary>
        /// 退款人地址录入：补充财务确认该退款 客户手机
        /// </summary>
        protected string mMobile;

        /// <summary>
        /// 财务退款手续费
        /// </summary>
        protected decimal mPoundage;

        /// <summary>
        /// 财务退款客户编号
        /// </summary>
        protected int mUserID;

        /// <summary>
        /// 财务退款客户姓名
        /// </summary>
        protected string mUserName;
        /// <summary>
        /// Loaded from the record but not passed by any add or edit call on this instance;
        /// FinanceEdit takes its description as an argument instead.
        /// </summary>
        private string mAbnormityDesc;
        /// <summary>
        /// Loaded from the record and sent to storage by Edit.
        /// </summary>
        private string abnormityAnswer;
        /// <summary>
        /// 银行名称款项接收方银行帐户
        /// </summary>
        protected string bankName;

        /// <summary>
        /// 开户银行款项接收方银行帐户
        /// </summary>
        protected string openAccountBank;

        /// <summary>
        /// 款项接收方银行帐户
        /// </summary>
        protected string accountNumber;

        /// <summary>
        /// 是否电银行退款
        /// </summary>
        protected int type;

        /// <summary>
        /// 是否退款 手续费
        /// </summary>
        private decimal handlingCharge;

        /// <summary>
        /// 退款银行
        /// </summary>
        private string refundBank;
        /// <summary>
        /// Sum of refund amounts over the whole filtered set, written by the PagingByCondition
        /// overload that takes an index; other queries leave it unchanged.
        /// </summary>
        private decimal totalGatherSum;
        #endregion

        #region props
        public virtual int RefundID
        {
            get { return refundId; }
            set { refundId = value; }
        }
        /// <summary>
        /// 订单编号
        /// </summary>
        public virtual long FormCode
        {
            get { return mFormCode; }
            set { mFormCode = value; }
        }
        /// <summary>
        /// 退换单编号
        /// </summary>
        public virtual string ReturnsCode
        {
            get { return mReturnsCode; }
            set { mReturnsCode = value; }
        }

        /// <summary>
        /// 退款方式
        /// </summary>
        public EnumRefundType RefundType
        {
            get { return refundType; }
            set { refundType = value; }
        }

        public virtual string RefundTypeName
        {
            get { return refundTypeName; }
            set { refundTypeName = value; }
        }

        public virtual int RefundTypeID
        {
            get { return refundTypeId; }
            set { refundTypeId = value; }
        }

        /// <summary>
        /// 退款时间
        /// </summary>
        public virtual DateTime RefundTime
        {
            get { return refundTime; }
            set { refundTime = value; }
        }
        /// <summary>
        /// 款项接收方
        /// </summary>
        public virtual string Refunder
        {
            get { return refunder; }
            set { refunder = value; }
        }
        /// <summary>
        /// 退款地点
        /// </summary>
        public virtual string RefundAddr
        {
            get { return refundAddr; }
            set { refundAddr = value; }
        }
        /// <summary>
        /// 邮编
        /// </summary>
        public virtual string PostalCode
        {
            get { return postalCode; }
            set { postalCode = value; }
        }

        public virtual DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        public virtual DateTime FinishTime
        {
            get { return finishTime; }
            set { finishTime = value; }
        }

        /// <summary>
        /// 操作人帐号
        /// </summary>
        public virtual string InputMan
        {
            get { return mInputMan; }
            set { mInputMan = value; }
        }
        /// <summary>
        /// 操作人
        /// </summary>
        public virtual string InputManName
        {
            get { return mInputManName; }
            set { mInputManName = value; }
        }
        /// <summary>
        /// 退款金额
        /// </summary>
        public virtual decimal GatherSum
        {
            get { return mGatherSum; }
            set { mGatherSum = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public virtual string Remark
        {
            get { return mRemark; }
            set { mRemark = value; }
        }

        /// <summary>
        /// 原先为发送指令单的编号，后来作为退款单号
        /// </summary>
        public virtual string NoticeCode
        {
            get { return mNoticeCode; }
            set { mNoticeCode = value; }
        }

        /// <summary>
        /// The enum value is stored as given, and the setter keeps StatusName in step with it.
        /// </summary>
        public EnumStatus Status
        {
            get
            {
                return mStatus;
            }
            set
            {
                mStatus = value;
                // Every assignment refreshes the display name. Loading code must therefore go
                // through this property rather than the field, or StatusName will not match.
                StatusShow();
            }
        }

        /// <summary>
        /// Read-only; its value comes from the most recent Status assignment.
        /// </summary>
        public virtual string StatusName
        {
            get
            {
                return mStatusName;
            }
        }

        /// <summary>
        /// 退款人地址录入：补充财务确认该退款 客户联系电话
        /// </summary>
        public virtual string Phone
        {
            get { return mPhone; }
            set { mPhone = value; }
        }

        /// <summary>
        /// 退款人地址录入：补充财务确认该退款 客户手机
        /// </summary>
        public virtual string Mobile
        {
            get { return mMobile; }
            set { mMobile = value; }
        }

        /// <summary>
        /// 财务退款手续费
        /// </summary>
        public virtual decimal Poundage
        {
            get { return mPoundage; }
            set { mPoundage = value; }
        }

        /// <summary>
        /// 财务退款客户编号
        /// </summary>
        public virtual int UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }

        /// <summary>
        /// 财务退款客户姓名
        /// </summary>
        public virtual string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }
        public virtual string AbnormityDesc
        {
            get { return mAbnormityDesc; }
            set { mAbnormityDesc = value; }
        }
        public virtual string AbnormityAnswer
        {
            get { return abnormityAnswer; }
            set { abnormityAnswer = value; }
        }
        /// <summary>
        /// 银行名称款项接收方银行帐户
        /// </summary>
        public virtual string BankName
        {
            get { return bankName; }
            set { bankName = value; }
        }

        /// <summary>
        /// 开户银行款项接收方银行帐户
        /// </summary>
        public virtual string OpenAccountBank
        {
            get { return openAccountBank; }
            set { openAccountBank = value; }
        }

        /// <summary>
        /// 款项接收方银行帐户
        /// </summary>
        public virtual string AccountNumber
        {
            get { return accountNumber; }
            set { accountNumber = value; }
        }

        /// <summary>
        /// 是否电银行退款
        /// </summary>
        public virtual int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// 是否退款 手续费
        /// </summary>
        public virtual decimal HandlingCharge
        {
            get { return handlingCharge; }
            set { handlingCharge = value; }
        }

        public virtual string RefundBank
        {
            get { return refundBank; }
            set { refundBank = value; }
        }
        /// <summary>
        /// 退款金额总和
        /// </summary>
        public virtual decimal TotalGatherSum
        {
            get { return totalGatherSum; }
            set { totalGatherSum = value; }
        }
        #endregion

        #region functions
        /// <summary>
        /// Maps the current status to its Chinese display name. Only Cancel, Input and Done are
        /// handled. Any other value leaves mStatusName as it was, so an earlier name survives a
        /// change to an unlisted status.
        /// </summary>
        private void StatusShow()
        {
            switch (mStatus)
            {
                case EnumStatus.Cancel:
                    mStatusName = "已取消";
                    break;
                case EnumStatus.Input:
                    mStatusName = "录入";
                    break;
                case EnumStatus.Done:
                    mStatusName = "已处理";
                    break;
            }
        }
        #endregion
    }

    /*******************************************退款单核心内容结束**************************************/


    /*******************************************退款单列表操作开始**************************************/
    public class Refund : RefundBase
    {
        /// <summary>
        /// Refund adds list queries, finance edits and refund creation on top of the shared fields.
        /// Each instance creates its own data object.
        /// </summary>
        Selnotec.ERP.DAL.Order.AfterSales.Refund mRefundData = new Selnotec.ERP.DAL.Order.AfterSales.Refund();
        /// <summary>
        /// Paging state shared with callers. PagingByCondition reads PageSize and PageNo from it
        /// and writes Records and Pages back, so set it before the query and read it after.
        /// </summary>
        protected Selnotec.ERP.Common.Data.PagingInfo mPage = new Selnotec.ERP.Common.Data.PagingInfo();

        #region props Refund
        /// <summary>
        /// Replacing this object changes which PagingInfo the next paging call reads and updates.
        /// </summary>
        public PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }
        #endregion

        #region function

        public int Add()
        {
            // Stores a refund without a log and returns the new id, but does not keep it in
            // RefundID. It passes the RefundType enum as the type, not refundTypeId. refundTime
            // still holds the DateTime.MaxValue of a new instance unless a caller set it.
            return mRefundData.Add(mFormCode, mNoticeCode, (int)this.RefundType, refundTime, refunder, refundAddr, postalCode, mInputMan, mInputManName, mGatherSum, mRemark, mPhone, mMobile, mPoundage, mUserID, mUserName, type, bankName, openAccountBank, accountNumber);
        }

        /// <summary>
        /// 新增退款记录
        /// </summary>
        /// <param name="modelRefundLog"></param>
        /// <returns></returns>
        public int Add(RefundLog modelRefundLog)
        {
            // Stores the refund together with the log and the returns code. The returned id is
            // assigned to RefundID and also returned.
            return RefundID = mRefundData.Add(mFormCode, mNoticeCode, refundTypeId, refundTime, refunder, refundAddr, postalCode, mInputMan, mInputManName, mGatherSum, mRemark, mPhone, mMobile, mPoundage, mUserID, mUserName, type, bankName, openAccountBank, accountNumber, mReturnsCode, modelRefundLog);
        }

        public int AddWithoutUnitWork(RefundLog modelRefundLog)
        {
            // Same fields and id handling as Add(RefundLog), routed to the data object's
            // AddWithoutUnitWork call.
            return RefundID = mRefundData.AddWithoutUnitWork(mFormCode, mNoticeCode, refundTypeId, refundTime, refunder, refundAddr, postalCode, mInputMan, mInputManName, mGatherSum, mRemark, mPhone, mMobile, mPoundage, mUserID, mUserName, type, bankName, openAccountBank, accountNumber, mReturnsCode, modelRefundLog);
        }

        public void UpdateStatusWithoutUnitWork(int RefundID, int Status)
        {
            // Uses only the explicit id and status arguments, not this instance's fields.
            mRefundData.UpdateStatusWithoutUnitWork(RefundID, Status);
        }

        public void Delete()
        {
            // Deletes by refundId, so the record must be loaded or RefundID set first; on a fresh
            // instance the id is 0.
            mRefundData.Delete(this.refundId);
        }

        /*********************************************财务退款才用到的方法开始************************************************/
        public void Edit(RefundLog modelRefundLog)
        {
            // Writes the editable fields by refundId, so View or an explicit RefundID must come
            // first. FormCode, NoticeCode and ReturnsCode are not sent and cannot be changed here.
            mRefundData.Edit(refundId, refundTypeId, refundTime, refunder, refundAddr, postalCode, mInputMan, mInputManName, mGatherSum, mRemark, mPhone, mMobile, mPoundage, mUserID, mUserName, AbnormityAnswer, type, bankName, openAccountBank, accountNumber, modelRefundLog);
        }

        public void UpdateStatus()
        {
            // Writes this instance's Status, cast to its integer value, for refundId.
            mRefundData.UpdateStatus(this.refundId, (int)this.Status);
        }

        public void UpdateStatus(int RefundID, int Status)
        {
            // Overload that ignores this instance's fields entirely.
            mRefundData.UpdateStatus(RefundID, Status);
        }

        public void View()
        {
            // Loads one refund by refundId into this instance. Nothing happens when the id is not
            // positive. When the id matches no row, refundId is reset to 0, which is how a caller
            // can detect a missing record.
            if (refundId > 0)
            {
                SqlDataReader dr = mRefundData.View(this.refundId);
                if (dr.Read())
                {
                    this.RefundID = Convert.ToInt32(dr["RefundID"]);
                    this.FormCode = Convert.ToInt64(dr["FormCode"]);
                    this.NoticeCode = dr["NoticeCode"].ToString();
                    this.ReturnsCode = dr["ReturnsCode"].ToString();
                    // The type is parsed from the column's text, and Enum.Parse accepts a numeric
                    // string. The same column is read again below as RefundTypeID, so both type
                    // fields end up matching.
                    this.RefundType = (EnumRefundType)Enum.Parse(typeof(EnumRefundType), dr["RefundType"].ToString());
                    // A null RefundTime becomes DateTime.MinValue, unlike the DateTime.MaxValue a
                    // new instance starts with.
                    this.RefundTime = dr["RefundTime"] != DBNull.Value ? Convert.ToDateTime(dr["RefundTime"]) : DateTime.MinValue;
                    this.Refunder = dr["Refunder"].ToString();
                    this.RefundAddr = dr["RefundAddr"].ToString();
                    this.PostalCode = dr["PostalCode"].ToString();
                    // CreateTime is read without a null check; Convert.ToDateTime throws on a
                    // DBNull value, so this column must be filled.
                    this.CreateTime = Convert.ToDateTime(dr["CreateTime"]);
                    this.FinishTime = dr["FinishTime"] != DBNull.Value ? Convert.ToDateTime(dr["FinishTime"]) : DateTime.MinValue;
                    this.InputMan = dr["InputMan"].ToString();
                    this.InputManName = dr["InputManName"].ToString();
                    // Rounded to two places with the default banker's rounding, so 12.345 becomes
                    // 12.34 and 12.355 becomes 12.36.
                    this.GatherSum = Math.Round(Convert.ToDecimal(dr["GatherSum"]), 2);
                    this.Remark = dr["Remark"].ToString();
                    // Set through the property so that StatusName is refreshed as well.
                    this.Status = (EnumStatus)Enum.Parse(typeof(EnumStatus), dr["Status"].ToString());
                    // A null UserID becomes 0.
                    this.UserID = dr["UserID"] != DBNull.Value ? Convert.ToInt32(dr["UserID"]) : 0;
                    this.UserName = dr["UserName"].ToString();
                    this.AbnormityDesc = dr["AbnormityDesc"].ToString();
                    this.AbnormityAnswer = dr["AbnormityAnswer"].ToString();
                    this.RefundTypeID = Convert.ToInt32(dr["RefundType"]);
                    this.RefundTypeName = dr["Codedesc"].ToString();
                    this.Type = Convert.ToInt32(dr["Type"]);
                    this.BankName = dr["BankName"].ToString();
                    this.OpenAccountBank = dr["OpenAccountBank"].ToString();
                    this.AccountNumber = dr["AccountNumber"].ToString();
                    // A null HandlingCharge becomes 0 and a null RefundBank becomes an empty
                    // string, so after a successful load neither holds a leftover value from
                    // before.
                    if (!Convert.IsDBNull(dr["HandlingCharge"]))
                    {
                        this.HandlingCharge = Convert.ToDecimal(dr["HandlingCharge"]);
                    }
                    else
                    {
                        this.HandlingCharge = 0;
                    }
                    if (!Convert.IsDBNull(dr["RefundBank"]))
                    {
                        this.RefundBank = Convert.ToString(dr["RefundBank"]);
                    }
                    else
                    {
                        this.RefundBank = "";
                    }
                }
                else
                {
                    refundId = 0;
                }
                dr.Close();
                dr.Dispose();
            }
        }

        /*********************************************财务退款才用到的方法结束************************************************/

        /// <summary>
        /// 根据条件分页查询退款列表
        ///  PagingByCondition
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns>退款单列表</returns>
        public DataSet PagingByCondition(string condition)
        {
            int totalCount;
            int pageCount;
            // Returns one page. The total row count and page count come back through out
            // parameters and are copied into mPage.
            DataSet ds = mRefundData.PagingByCondition(condition, mPage.PageSize, mPage.PageNo, out totalCount, out pageCount);
            mPage.Records = totalCount;
            mPage.Pages = pageCount;
            return ds;
        }

        /// <summary>
        /// 导出---根据条件查询退款列表
        /// GetReaderByCondition
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns>退款单列表</returns>
        public SqlDataReader GetReaderByCondition(string condition)
        {
            // The caller receives an open reader and is responsible for closing it.
            return mRefundData.GetReaderByCondition(condition);
        }

        /// <summary>
        /// 根据条件分页查询退款列表
        ///  PagingByCondition
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="condition">过滤条件</param>
        /// <returns>退款单列表</returns>
        public DataSet PagingByCondition(int iIndex, string condition)
        {
            int totalCount;
            int pageCount;
            decimal totalGatherSum;
            // iIndex is passed through unchanged. Besides the page counts, this overload returns
            // the sum of refund amounts, which is stored in TotalGatherSum.
            DataSet ds = mRefundData.PagingByCondition(iIndex, condition, mPage.PageSize, mPage.PageNo, out totalCount, out pageCount, out totalGatherSum);
            mPage.Records = totalCount;
            mPage.Pages = pageCount;
            this.TotalGatherSum = totalGatherSum;
            return ds;
        }

        /// <summary>
        /// Adds a string column TransferPriceReason and fills it for each row from the
        /// return-detail reasons of that row's ReturnsCode. This costs one data query per row. The
        /// table must already have a ReturnsCode column.
        /// </summary>
        public void AddFreightReasonColumn(DataTable dt)
        {
            dt.Columns.Add(new DataColumn("TransferPriceReason", System.Type.GetType("System.String")));

            foreach (DataRow dr in dt.Rows)
            {
                string returnsCode = Convert.ToString(dr["ReturnsCode"]);
                StringBuilder priceReason = new StringBuilder();
                DataTable dtReason = mRefundData.GetReturnsDetailReason(returnsCode);
                foreach (DataRow reasonDr in dtReason.Rows)
                {
                    // Null reasons are skipped.
                    if (reasonDr["Reason"] == DBNull.Value)
                    {
                        continue;
                    }
                    string reasonText = reasonDr["Reason"].ToString();
                    // Every reason containing 尺寸 is reduced to one 尺寸大小 entry, which is added only
                    // once.
                    if ((reasonText.Contains("尺寸")) && (priceReason.ToString().Contains("尺寸大小") == false))
                    {
                        priceReason.Append("尺寸大小，");
                    }
                    // Any other reason is added only once. The duplicate test searches the text
                    // built so far, so a reason that is a substring of earlier text is also
                    // skipped. Example: 尺寸偏大, 颜色不符, 尺寸偏小, 颜色不符 yields 尺寸大小，颜色不符.
                    if (((reasonText.Contains("尺寸")) == false) && priceReason.ToString().Contains(reasonText) == false)
                    {
                        priceReason.Append(reasonText + "，");
                    }
                }
                if (priceReason.Length > 0)
                {
                    // Drops the trailing full-width comma. When no reason was added the builder
                    // stays empty.
                    priceReason.Remove(priceReason.Length - 1, 1);
                }
                dr["TransferPriceReason"] = priceReason;
            }
        }

        /// <summary>
        /// 取得退款数据，给财务提退单物流到付差价审批使用。
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable GetReaderTransferForExcelByCondition(string condition)
        {
            return mRefundData.GetReaderTransferForExcelByCondition(condition);
        }

        /// <summary>
        /// 处理（取消或完成）财务退款
        /// </summary>
        /// <param name="iIndex">1、取消退款，2、完成核款</param>
        /// <param name="pRefundID">退款单编号</param>
        /// <param name="strAbnormityDesc">特殊情况描述</param>
        /// <param name="strRemarkFinance">财务处理备注</param>
        /// <param name="dMoney">核款金额</param>
        /// <param name="handlingCharge">手续费</param>
        /// <param name="refundBank">退款银行</param>
        /// <param name="modelRefundLog">退款日志</param>
        public void FinanceEdit(int iIndex, int pRefundID, string strAbnormityDesc, string strRemarkFinance,
                                decimal dMoney, decimal handlingCharge, string refundBank, RefundLog modelRefundLog, int iUserID)
        {
            // Passes every argument straight to storage; none of this instance's fields are used.
            mRefundData.FinanceEdit(iIndex, pRefundID, strAbnormityDesc,strRemarkFinance,
                                 dMoney,handlingCharge,refundBank,modelRefundLog,iUserID);
        }

        /// <summary>
        /// GetReaderByCondition
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="condition">过滤条件</param>
        /// <returns>退款单列表</returns>
        public SqlDataReader GetReaderByCondition(int iIndex, string condition)
        {
            return mRefundData.GetReaderByCondition(iIndex, condition);
        }

        public SqlDataReader ExportUser(string condition)
        {
            return mRefundData.ExportUser(condition);
        }

        /// <summary>
        /// 导出为EXCEL日志
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public SqlDataReader ExportUserLog(string condition)
        {
            return mRefundData.ExportUserLog(condition);
        }

        /// <summary>
        /// Builds and returns a separate Refund prefilled from the returns record; this instance is
        /// not changed. When no row matches, the result keeps default values such as FormCode 0 and
        /// GatherSum 0. FormCode comes from the NewFormCode column and GatherSum from returnsmoney.
        /// </summary>
        public Refund GetRefundInfoByReturnCode(string returnsCode)
        {
            Refund newReturn = new Refund();
            using SqlDataReader odr = mRefundData.GetRefundInfoByReturnCode(returnsCode);
            if (odr.Read())
            {
                newReturn.FormCode = Convert.ToInt64(odr["NewFormCode"]);
                newReturn.NoticeCode = odr["NoticeCode"].ToString();
                newReturn.RefundTypeID = Convert.ToInt32(odr["RefundType"]);
                newReturn.RefundTypeName = odr["RefundTypeName"].ToString();
                newReturn.RefundAddr = odr["Address"].ToString();
                newReturn.PostalCode = odr["Postalcode"].ToString();
                newReturn.GatherSum = Convert.ToDecimal(odr["returnsmoney"]);
                newReturn.Phone = odr["Phone"].ToString();
                newReturn.Mobile = odr["MobilePhone"].ToString();
                // UserID is converted without the null check that View applies.
                newReturn.UserID = Convert.ToInt32(odr["UserID"]);
            }
            return newReturn;
        }

        public void CreateRefundForm(Users user, decimal backMoney, RefundLog modelRefundLog, string byPeople, string userIp, bool isReturnVirtualAccount)
        {
            // Adds the refund record or credits the virtual account, withdraws from the transfer
            // account and saves the log, all inside one unit of work from the service locator.
            // Complete at the end is reached only when none of these steps throws.
            using (IUnitOfWork uow = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                if (!isReturnVirtualAccount)
                {
                    // With isReturnVirtualAccount false, a refund record is added and RefundID
                    // receives its id.
                    RefundID = Add(modelRefundLog);
                }
                else
                {
                    // Otherwise backMoney is credited to the user's virtual account and no refund
                    // record is made. RefundID keeps whatever value the instance already held, and
                    // that value appears in the log remark below.
                    new Bank() { UserID = user.UserID }.SetUserMoney(backMoney, 0, byPeople, userIp, "从中转账户直接退虚拟账户。");
                }
                IAccountRepos accountRepos = ServiceLocator.GetService<IAccountRepos>();
                // The transfer account is looked up by the user id converted to a string.
                TransferAccount transAccount = accountRepos.GetByUserId<TransferAccount>(user.UserID.ToString());
                // A missing transfer account throws here, before Complete. By then the refund
                // record or virtual-account credit has already been issued within the unit of
                // work.
                if (transAccount != null)
                {
                    // The withdrawal happens before the log is built, so the Balance recorded
                    // below is read after it.
                    transAccount.Withdraw(backMoney);
                }
                else
                {
                    throw new Exception("账户不存在。");
                }
                AccountLog log = new AccountLog();
                log.Amount = backMoney;
                log.FormCode = this.FormCode.ToString();
                // RefundTypeName must be set by the caller beforehand; this method does not load
                // it.
                log.Remark = "退款编号：" + this.RefundID + " 退款方式:" + RefundTypeName;
                log.DepositDirection = false;
                log.InputMan = "系统";
                log.ByPeople = byPeople;
                log.Ip = userIp;
                log.Balance = transAccount.Balance;
                transAccount.Logs.Add(log);
                // The log is attached to the account's Logs and saved together with the account in
                // one SaveOrCreate call.
                accountRepos.SaveOrCreate(transAccount);
                uow.Complete();
            }
        }

        /// <summary>
        /// 生成退款单（响应切换模式）
        /// </summary>
        /// <param name="OrderCode">订单号</param>
        /// <param name="backMoney">退款金额</param>
        /// <param name="inputMan">退款操作人工号</param>
        /// <param name="inputManName">退款操作人姓名</param>
        /// <param name="operater">日志操作人</param>
        /// <param name="ip">操作IP</param>
        public void Create(long OrderCode, decimal backMoney, string inputMan, string inputManName, string operater, string ip)
        {
            // FormCode is assigned even when nothing else happens: a backMoney of 0 or less
            // creates no refund.
            FormCode = OrderCode;
            if (backMoney > 0)
            {
                Create(inputMan, inputManName, backMoney, operater, ip);
            }
        }

        /// <summary>
        /// 创建退款单
        /// </summary>
        /// <param name="inputMan">退款操作人工号</param>
        /// <param name="inputManName">退款操作人姓名</param>
        /// <param name="backMoney">退款金额</param>
        /// <param name="operater">日志操作人</param>
        /// <param name="ip">操作IP</param>
        public void Create(string inputMan, string inputManName, decimal backMoney, string operater, string ip)
        {
            // Creates a finished cash refund in two writes. Add stores the record with a creation
            // log and sets RefundID; UpdateStatus then writes Done, and it needs that id. Only
            // RefundTypeID is set, not the RefundType enum, which matches what Add(RefundLog)
            // reads.
            this.RefundTypeID = (int)EnumRefundType.Cash;//现金退款
            this.RefundTypeName = "现金退款";
            this.InputMan = inputMan;
            this.InputManName = inputManName;
            this.GatherSum = backMoney;
            this.Type = 1;//无手续费
            Selnotec.ERP.Model.Financy.RefundLog log = new Selnotec.ERP.Model.Financy.RefundLog();
            log.Operater = operater;
            log.LogTxt = "创建退款单。";
            log.IP = ip;
            // Add(RefundLog) already assigns RefundID, so this assignment only repeats it.
            this.RefundID = this.Add(log);
            this.Status = EnumStatus.Done;
            this.UpdateStatus();
        }
        /// <summary>
        /// 判断是否运费未录入
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public bool IsFreightInput(string returnsCode)
        {
            return mRefundData.IsFreightInput(returnsCode);
        }
        /// <summary>
        /// 根据订单号获取退款单ID
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public int GetRefundId(long formCode)
        {
            return mRefundData.GetRefundId(formCode);
        }

        /// <summary>
        /// 运费退单“退款金额”获取
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public decimal FreightMoney(string returnsCode)
        {
            return mRefundData.FreightMoney(returnsCode);
        }

        /// <summary>
        /// 是否已经存在退款单
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public bool IsExistRefund(string returnsCode)
        {
            return mRefundData.IsExistRefund(returnsCode);
        }

        /// <summary>
        /// 更新退款单
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <param name="backMoney"></param>
        /// <param name="inputMan"></param>
        /// <param name="inputManName"></param>
        /// <param name="operater"></param>
        /// <param name="ip"></param>
        public void UpdateRefund(string returnsCode, decimal backMoney, string inputMan, string inputManName, string operater, string ip)
        {
            Selnotec.ERP.Model.Financy.RefundLog log = new Selnotec.ERP.Model.Financy.RefundLog();
            log.Operater = operater;
            log.LogTxt = "更新退款单。";
            log.IP = ip;
            // RefundID becomes the id the data object returns for the refund of this returns code.
            // The log carries the operator and IP given here.
            this.RefundID = mRefundData.UpdateRefund(returnsCode, backMoney, inputMan, inputManName, log);
        }

        /// <summary>
        /// 获取某退款单的退款金额
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        public decimal GetRefundMoney(string returnsCode, long formId)
        {
            return mRefundData.GetRefundMoney(returnsCode, formId);
        }

        /// <summary>
        /// 根据同行单号获取退款金额
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        public decimal GetRefundMoneyByUnit(string returnsCode, long formId)
        {
            return mRefundData.GetRefundMoneyByUnit(returnsCode, formId);
        }

        /// <summary>
        /// 根据正向单号创建退款
        /// </summary>
        /// <param name="preRefundId"></param>
        public void CreateRefundByPreRefundId(string preRefundId)
        {
            mRefundData.CreateRefundByPreRefundId(preRefundId);
        }

        #endregion
    }
    /*******************************************退款单列表操作结束**************************************/




    /*******************************************下传退款单开始**************************************/
    public class PreRefund : RefundBase
    {
        /// <summary>
        /// PreRefund shares the refund fields but uses its own data object. View looks records up
        /// by a string id and GetByAplicationId by an application id.
        /// </summary>
        Selnotec.ERP.DAL.Order.AfterSales.PreRefund mRefundData = new Selnotec.ERP.DAL.Order.AfterSales.PreRefund();
        /// <summary>
        /// PreRefund keeps two independent paging states: this PagingInfo for PagingByCondition,
        /// and the four public int fields below for PagingByCondition1. Neither updates the other.
        /// </summary>
        public PagingInfo mPagePre = new PagingInfo();
        /// <summary>
        /// 页面大小
        /// </summary>
        public int prePageSize;

        /// <summary>
        /// 页序号
        /// </summary>
        public int prePageNo;

        /// <summary>
        /// 总记录数
        /// </summary>
        public int preRecords;

        /// <summary>
        /// 总页数
        /// </summary>
        public int prePages;
        public PagingInfo PageInfo
        {
            get { return mPagePre; }
            set { mPagePre = value; }
        }

        #region function

        public int Add(RefundLog modelRefundLog)
        {
            // Same field list as Refund.Add(RefundLog); the returned id is stored in RefundID.
            return RefundID = mRefundData.Add(mFormCode, mNoticeCode, refundTypeId, refundTime, refunder, refundAddr, postalCode, mInputMan, mInputManName, mGatherSum, mRemark, mPhone, mMobile, mPoundage, mUserID, mUserName, type, bankName, openAccountBank, accountNumber, mReturnsCode, modelRefundLog);
        }

        public bool IsNeedInput(string returnsCode)
        {
            return mRefundData.IsNeedInput(returnsCode);
        }

        /// <summary>
        /// 根据条件查询退款列表
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns>退款单列表</returns>
        public DataTable GetPreRefundsByCondition(string condition)
        {
            return mRefundData.GetPreRefundsByCondition(condition);
        }
        /// <summary>
        /// 根据条件分页查询退款列表
        ///  PagingByCondition
        /// </summary>
        /// <param name="condition">过滤条件</param>
        /// <returns>退款单列表</returns>
        public DataTable PagingByCondition(string condition)
        {
            int totalCount;
            int pageCount;
            // Reads page size and number from mPagePre and writes the totals back into it.
            DataTable dt = mRefundData.PagingByCondition(condition, mPagePre.PageSize, mPagePre.PageNo, out totalCount, out pageCount);
            mPagePre.Records = totalCount;
            mPagePre.Pages = pageCount;
            return dt;
        }

        public DataTable PagingByCondition1(string condition)
        {
            int totalCount;
            int pageCount;
            // Uses prePageSize and prePageNo instead of mPagePre, and writes the totals to
            // preRecords and prePages.
            DataTable dt = mRefundData.PagingByCondition(condition, prePageSize, prePageNo, out totalCount, out pageCount);
            preRecords = totalCount;
            prePages = pageCount;
            return dt;
        }

        public void UpdatePreRefundStatusCancel(string pRefundId)
        {
            mRefundData.UpdatePreRefundStatusCancel(pRefundId);
        }

        /// <summary>
        /// 根据正向订单获取退款单
        /// </summary>
        /// <param name="applicationId"></param>
        public void GetByAplicationId(string applicationId)
        {
            // A null or empty id skips the query and marks the instance as not loaded.
            if (string.IsNullOrEmpty(applicationId))
            {
                refundId = 0;
                return;
            }

            // The first matching row, if any, is copied into this instance; no row resets refundId
            // to 0.
            SqlDataReader dr = mRefundData.GetByApplicationId(applicationId);
            ConvertToInstance(dr);
        }

        /// <summary>
        /// 查看
        /// </summary>
        public void View()
        {
            // Does nothing unless refundId is positive.
            if (refundId <= 0)
                return;

            // This data object takes the id as a string.
            SqlDataReader dr = mRefundData.View(refundId.ToString());

            ConvertToInstance(dr);
        }


        /// <summary>
        /// Copies the first row of the reader into the shared fields, using the same column mapping
        /// and null handling as Refund.View. Any further rows are ignored. With no row, refundId is
        /// reset to 0. The reader is closed and disposed in both cases.
        /// </summary>
        private void ConvertToInstance(SqlDataReader dr)
        {
            if (dr.Read())
            {
                this.RefundID = Convert.ToInt32(dr["RefundID"]);
                this.FormCode = Convert.ToInt64(dr["FormCode"]);
                this.NoticeCode = dr["NoticeCode"].ToString();
                this.ReturnsCode = dr["ReturnsCode"].ToString();
                this.RefundType = (EnumRefundType)Enum.Parse(typeof(EnumRefundType), dr["RefundType"].ToString());
                this.RefundTime = dr["RefundTime"] != DBNull.Value ? Convert.ToDateTime(dr["RefundTime"]) : DateTime.MinValue;
                this.Refunder = dr["Refunder"].ToString();
                this.RefundAddr = dr["RefundAddr"].ToString();
                this.PostalCode = dr["PostalCode"].ToString();
                this.CreateTime = Convert.ToDateTime(dr["CreateTime"]);
                this.FinishTime = dr["FinishTime"] != DBNull.Value ? Convert.ToDateTime(dr["FinishTime"]) : DateTime.MinValue;
                this.InputMan = dr["InputMan"].ToString();
                this.InputManName = dr["InputManName"].ToString();
                this.GatherSum = Math.Round(Convert.ToDecimal(dr["GatherSum"]), 2);
                this.Remark = dr["Remark"].ToString();
                // Assigned through the property so that StatusName follows the loaded status.
                this.Status = (EnumStatus)Enum.Parse(typeof(EnumStatus), dr["Status"].ToString());
                this.UserID = dr["UserID"] != DBNull.Value ? Convert.ToInt32(dr["UserID"]) : 0;
                this.UserName = dr["UserName"].ToString();
                this.AbnormityDesc = dr["AbnormityDesc"].ToString();
                this.AbnormityAnswer = dr["AbnormityAnswer"].ToString();
                this.RefundTypeID = Convert.ToInt32(dr["RefundType"]);
                this.RefundTypeName = dr["Codedesc"].ToString();
                this.Type = Convert.ToInt32(dr["Type"]);
                this.BankName = dr["BankName"].ToString();
                this.OpenAccountBank = dr["OpenAccountBank"].ToString();
                this.AccountNumber = dr["AccountNumber"].ToString();
                if (!Convert.IsDBNull(dr["HandlingCharge"]))
                {
                    this.HandlingCharge = Convert.ToDecimal(dr["HandlingCharge"]);
                }
                else
                {
                    this.HandlingCharge = 0;
                }
                if (!Convert.IsDBNull(dr["RefundBank"]))
                {
                    this.RefundBank = Convert.ToString(dr["RefundBank"]);
                }
                else
                {
                    this.RefundBank = "";
                }
            }
            else
            {
                refundId = 0;
            }

            dr.Close();
            dr.Dispose();
        }

        #endregion

    }
    /*******************************************下传退款单结束**************************************/


    /*******************************************电话日志类型开始**************************************/
    public class PhoneLogType
    {
        /// <summary>
        /// PhoneLogType is a standalone record for a phone-log category, including a parent id that
        /// Move changes. Each method forwards its fields to the data object by mTypeID.
        /// </summary>
        Selnotec.ERP.DAL.Order.AfterSales.PhoneLogType mPhoneLogTypeData = new Selnotec.ERP.DAL.Order.AfterSales.PhoneLogType();

        private int mTypeID;
        private string mTypeName;
        private string mDesp;
        private int mParentID;
        private bool mIsExpire;

        public int TypeID { get { return mTypeID; } set { mTypeID = value; } }
        public string TypeName { get { return mTypeName; } set { mTypeName = value; } }
        public string Desp { get { return mDesp; } set { mDesp = value; } }
        public int ParentID { get { return mParentID; } set { mParentID = value; } }
        public bool IsExpire { get { return mIsExpire; } set { mIsExpire = value; } }

        public void Add()
        {
            // The new id returned by storage becomes TypeID.
            mTypeID = mPhoneLogTypeData.Add(mTypeName,mDesp, mParentID);
        }
        public void Edit()
        {
            // Sends only the name and expiry flag; description and parent are changed by EditDesp
            // and Move.
            mPhoneLogTypeData.Edit(mTypeID, mTypeName, mIsExpire);
        }

        public void Rename()
        {
            mPhoneLogTypeData.Rename(mTypeID,mTypeName);
        }
        public void EditDesp()
        {
            mPhoneLogTypeData.EditDesp(mTypeID, mDesp);
        }

        /// <summary>
        /// Loads by TypeID. When no row is found the fields stay unchanged, unlike the refund
        /// loaders, and IsExpire is never read here.
        /// </summary>
        public void View()
        {
            SqlDataReader dr = mPhoneLogTypeData.View(mTypeID);
            if (dr.Read())
            {
                TypeID = Convert.ToInt32(dr["TypeID"]);
                TypeName = dr["TypeName"].ToString();
                Desp = dr["Desp"].ToString();
                ParentID = Convert.ToInt32(dr["ParentID"]);
            }
            dr.Close();
            dr.Dispose();
        }
        public void GetDesp()
        {
            // Refreshes only the description; the other fields are left as they are.
            mDesp = mPhoneLogTypeData.GetDesp(mTypeID);
        }

        public bool Del()
        {
            return mPhoneLogTypeData.Del(mTypeID);
        }

        public DataTable ListAll()
        {
            return mPhoneLogTypeData.ListAll().Tables[0];
        }

        public DataTable ListValid()
        {
            return mPhoneLogTypeData.ListValid().Tables[0];
        }

        public DataTable ListAllWithHeader()
        {
            // Prepends a placeholder row for a selection list. Values are set by column position,
            // so the first three columns of ListAll's table must accept 0, the prompt text and 0
            // in that order.
            DataTable dt = ListAll();
            DataRow drHeader = dt.NewRow();
            drHeader[0] = 0;
            drHeader[1] = "请选择电话类型...";
            drHeader[2] = 0;
            dt.Rows.InsertAt(drHeader, 0);
            return dt;
        }

        public void Move()
        {
            // Writes only mParentID for this TypeID, which places the type under that parent.
            mPhoneLogTypeData.UpdateParent(mTypeID, mParentID);
        }

        public DataTable Search(string name)
        {
            return mPhoneLogTypeData.Search(name).Tables[0];
        }


    }
    /*******************************************电话日志类型结束**************************************/
}
