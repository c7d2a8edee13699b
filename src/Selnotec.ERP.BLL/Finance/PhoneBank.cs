/*
 * Business-layer wrapper over PhoneBankData. Each query or update method passes its arguments
 * unchanged to the DAL method of the same name and returns its result; where the DAL returns a
 * DataSet, some methods keep only its first table. The properties hold one record (card, ID
 * number, expiry, bank, account type, status, unpaid amount), but none of the methods here read
 * them. PagingByCondition is the only method that uses instance state: it reads the page size and
 * page number from PageInfo and writes the totals back into it.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Finance;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// 呼叫中心
    /// </summary>
    public class PhoneBank
    {
        /// <summary>
        /// Each PhoneBank instance creates its own DAL object.
        /// </summary>
        PhoneBankData dalPhoneBankData = new PhoneBankData();
        /// <summary>
        /// Paging state shared between the caller and PagingByCondition. Replacing it through
        /// PageInfo changes which object the next call reads and updates.
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        #region   属性
        /// <summary>
        /// 获取/设置分页信息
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

        private int mCreditID;

        /// <summary>
        /// 编号
        /// </summary>
        public int CreditID
        {
            get
            {
                return mCreditID;
            }
            set
            {
                mCreditID = value;
            }
        }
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

        private string mCreditCard;

        /// <summary>
        /// 银行卡号
        /// </summary>
        public string CreditCard
        {
            get
            {
                return mCreditCard;
            }
            set
            {
                mCreditCard = value;
            }
        }

        private string mIDCard;

        /// <summary>
        /// 身份证号
        /// </summary>
        public string IDCard
        {
            get
            {
                return mIDCard;
            }
            set
            {
                mIDCard = value;
            }
        }

        private string mExpiryDate;

        /// <summary>
        /// 有效期
        /// </summary>
        public string ExpiryDate
        {
            get
            {
                return mExpiryDate;
            }
            set
            {
                mExpiryDate = value;
            }
        }

        private string mType;

        /// <summary>
        /// 银行
        /// </summary>
        public string Type
        {
            get
            {
                return mType;
            }
            set
            {
                mType = value;
            }
        }

        private string mPaymentType;

        /// <summary>
        /// 账户类型（00:表示借记卡；01:表示贷记卡）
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

        private int mStatus;

        /// <summary>
        /// 状态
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
        private decimal mNoPayPrice;

        /// <summary>
        /// 未付款
        /// </summary>
        public decimal NoPayPrice
        {
            get
            {
                return mNoPayPrice;
            }
            set
            {
                mNoPayPrice = value;
            }
        }
        #endregion

        /// <summary>
        /// index and formCode are passed through unchanged, and the DAL's bool result is returned
        /// as is.
        /// </summary>
        public bool PhoneBankQueryByOrder(int index, long formCode)
        {
            return dalPhoneBankData.PhoneBankQueryByOrder(index, formCode);
        }

        public DataTable PhoneBankQueryByFinance(int index, string type)
        {
            // Keeps only the first table. Tables[0] throws IndexOutOfRangeException if the
            // returned DataSet has no tables, and any further tables are dropped.
            return dalPhoneBankData.PhoneBankQueryByFinance(index, type).Tables[0];
        }

        public bool PhoneBankUpdate(int index, int creditID, string oper, string ip, string failureReason)
        {
            return dalPhoneBankData.PhoneBankUpdate(index, creditID, oper, ip, failureReason);
        }
        
        /// <summary>
        /// 银行账批导入日志
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable PhoneBankIOQuery(int index, long formCode)
        {
            // Same first-table rule as PhoneBankQueryByFinance.
            return dalPhoneBankData.PhoneBankIOQuery( index, formCode).Tables[0];
        }

        public DataSet PagingByCondition(int iIndex, string condition)
        {
            int records, pages;
            // Set PageInfo.PageSize and PageNo before calling. The DAL gets both values along with
            // iIndex and the condition text, and it reports the total record and page counts
            // through out parameters.
            DataSet res = dalPhoneBankData.PagingByCondition(iIndex, condition, mPage.PageSize, mPage.PageNo, out records, out pages);
            // The totals are copied back only after the DAL call returns, so callers read Records
            // and Pages from PageInfo after this method. If the DAL throws, the previous totals
            // stay in place.
            mPage.Records = records;
            mPage.Pages = pages;
            return res;
        }
    }
}
