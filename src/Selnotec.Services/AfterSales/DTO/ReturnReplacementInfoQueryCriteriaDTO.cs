/*
 * Holds the filters for searching after-sales inbound records. Each text filter is backed by a
 * field set to the empty string, so an unset filter reads as empty rather than null. The date
 * switch, dates and status are value types and default to false, DateTime.MinValue and 0.
 */
using System;

namespace Selnotec.Services.AfterSales.DTO
{
    /// <summary>
    /// 售后入库单查询条件; 文字条件未填时为空串
    /// </summary>
    public class ReturnReplacementInfoQueryCriteriaDTO
    {
        /// <summary>
        /// Setters pass values through unchanged, so assigning null makes the property return null
        /// despite these starting values.
        /// </summary>
        private string mReturnId = "";
        private string mOrderId = "";
        private string mUserName = "";
        private string mAddressee = "";
        private string mPhone = "";
        private string mCSNo = "";
        private string mDateName = "";
        private string mPreStatus = "";
        private string mInHouseCode = "";

        public string ReturnId
        {
            get { return mReturnId; }
            set { mReturnId = value; }
        }

        public string OrderId
        {
            get { return mOrderId; }
            set { mOrderId = value; }
        }

        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }

        public string Addressee
        {
            get { return mAddressee; }
            set { mAddressee = value; }
        }

        public string Phone
        {
            get { return mPhone; }
            set { mPhone = value; }
        }

        /// <summary>
        /// 客服员工工号
        /// </summary>
        public string CSNo
        {
            get { return mCSNo; }
            set { mCSNo = value; }
        }

        /// <summary>
        /// DateFrom and DateTo keep DateTime.MinValue until they are set, whatever this flag holds.
        /// </summary>
        public bool IsDate { get; set; }

        /// <summary>
        /// 入库时间, 发货时间, 最后更新
        /// </summary>
        public string DateName
        {
            get { return mDateName; }
            set { mDateName = value; }
        }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        /// <summary>
        /// An int, while PreStatus is a string.
        /// </summary>
        public int ReturnStatus { get; set; }

        public string PreStatus
        {
            get { return mPreStatus; }
            set { mPreStatus = value; }
        }

        public string InHouseCode
        {
            get { return mInHouseCode; }
            set { mInHouseCode = value; }
        }
    }
}
