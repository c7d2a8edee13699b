/*
 * Holds one customer's prepaid balance and points, and routes reads and changes to the data layer.
 * View loads UserID, UserMoney and Points from a single row for the current UserID. The
 * SetUserMoney overloads fill in defaults and all end in the eight-argument version, which checks
 * the user and the amount before writing. Point changes use separate calls that take the user ID
 * either from the instance or as an argument.
 */
using System;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Customer;

namespace Selnotec.ERP.BLL.Customer
{
    public class Bank
    {
        private int mUserID;
        private decimal mUserMoney;
        private int mPoints;
        private DAL.Customer.Bank mBankData = new DAL.Customer.Bank();
        protected PagingInfo mPage = new PagingInfo();

        public PagingInfo PageInfo
        {
            get { return this.mPage; }
            set { this.mPage = value; }
        }

        public int UserID
        {
            get
            {
                return this.mUserID;
            }
            set
            {
                this.mUserID = value;
            }
        }

        public decimal UserMoney
        {
            get
            {
                return this.mUserMoney;
            }
            set
            {
                this.mUserMoney = value;
            }
        }

        public int Points
        {
            get
            {
                return this.mPoints;
            }
            set
            {
                this.mPoints = value;
            }
        }

        public void View()
        {
            using SqlDataReader rs = mBankData.View(this.mUserID);
            // Only the first row is read; if none comes back, the fields keep their previous
            // values.
            if (rs.Read())
            {
                this.mUserID = Convert.ToInt32(rs["UserID"]);
                // Math.Round with two places rounds half to even, so 10.125 becomes 10.12 and
                // 10.135 becomes 10.14.
                this.mUserMoney = Math.Round(Convert.ToDecimal(rs["UserMoney"]), 2);
                this.mPoints = Convert.ToInt32(rs["Points"]);
            }
            rs.Close();
            rs.Dispose();
        }
        /// <summary>
        /// 得到预存款
        /// </summary>
        /// <returns></returns>
        public decimal GetUserMoney()
        {
            // Queries the data layer on every call using the current UserID, rather than returning
            // the UserMoney value that View cached.
            return this.mBankData.GetUserMoney(this.mUserID);
        }
        /// <summary>
        /// 设置预存款
        /// </summary>
        /// <param name="pMoney"></param>
        /// <param name="pByPeople"></param>
        /// <param name="pIP"></param>
        /// <param name="pRemark"></param>
        public void SetUserMoney(decimal pMoney, string pByPeople, string pIP, string pRemark)
        {
            // Delegates with an empty payment type ID. That overload in turn uses form code 0,
            // gift sum 0 and an empty input man.
            SetUserMoney(pMoney, pByPeople, pIP, pRemark, "");
        }
        /// <summary>
        /// 设置积分
        /// </summary>
        /// <param name="pPoints"></param>
        /// <param name="pByPeople"></param>
        /// <param name="pIP"></param>
        /// <param name="pRemark"></param>
        public void SetUserPoint(int pPoints, string pByPeople, string pIP, string pRemark)
        {
            // Uses the instance's UserID without the positive-ID check that UpdateUserPoints
            // makes, and passes a null related code and a price of 0.
            this.mBankData.UpdateUserPoints(this.mUserID, pPoints, null, pByPeople, pRemark, pIP, 0);
        }
        /// <summary>
        /// 设置预存款
        /// </summary>
        /// <param name="pMoney"></param>
        /// <param name="pByPeople"></param>
        /// <param name="pIP"></param>
        /// <param name="pRemark"></param>
        /// <param name="pPaymentTypeID"></param>
        public void SetUserMoney(decimal pMoney, string pByPeople, string pIP, string pRemark, string pPaymentTypeID)
        {
            SetUserMoney(pMoney, 0, pByPeople, pIP, pRemark,pPaymentTypeID, 0, "");
        }

        /// <summary>
        /// 设置预存款
        /// </summary>
        /// <param name="pMoney"></param>
        /// <param name="pFormCode"></param>
        /// <param name="pByPeople"></param>
        /// <param name="pIP"></param>
        /// <param name="pRemark"></param>
        public void SetUserMoney(decimal pMoney, long pFormCode, string pByPeople, string pIP, string pRemark)
        {
            // Same chain as above but with a form code: the payment type ID and input man are
            // empty and the gift sum is 0.
            SetUserMoney(pMoney, pFormCode, pByPeople, pIP, pRemark, "", 0, "");
        }

        /// <summary>
        /// 设置预存款
        /// </summary>
        /// <param name="pMoney"></param>
        /// <param name="pFormCode"></param>
        /// <param name="pByPeople"></param>
        /// <param name="pIP"></param>
        /// <param name="pRemark"></param>
        /// <param name="pPaymentTypeID"></param>
        public void SetUserMoney(decimal pMoney, long pFormCode, string pByPeople, string pIP, string pRemark, string pPaymentTypeID, decimal pGiftSum, string pInputMan)
        {
            // Both checks throw a plain Exception before any data call. Only zero is rejected, so
            // negative amounts pass through to the data layer.
            if (mUserID <= 0) throw new Exception("用户编号错误");
            if (pMoney == 0) throw new Exception("金额不可为0");
            mBankData.SetUserMoney(this.mUserID, pMoney, pFormCode, pPaymentTypeID, pGiftSum, pInputMan, pByPeople, pRemark, pIP);
        }

        /// <summary>
        /// 获得用户积分
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public int GetUserPoints(int userID)
        {
            // A non-positive ID returns 0 without a data call, so callers cannot tell it apart
            // from a user who has no points.
            if (userID <= 0)
                return 0;
            else
                return mBankData.GetUserPoints(userID);
        }

        /// <summary>
        /// 更新用户积分
        /// </summary>
        /// <param name="userID"></param>
        public void UpdateUserPoints(int userID, int points, string RelateCode, string inputMan, string mark, string ip, decimal price)
        {
            // A non-positive ID returns silently instead of throwing, unlike SetUserMoney.
            if (userID <= 0)
                return;
            this.mBankData.UpdateUserPoints(userID, points, RelateCode, inputMan, mark, ip, price);
        }

        /// <summary>
        /// 设置积分
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="points"></param>
        /// <param name="remark"></param>
        public void SetPointsByFormCode(long orderId, int points, string remark)
        {
            // Keyed by order ID only; the UserID on this instance plays no part.
            mBankData.SetPointsByFormCode(orderId, points, remark);
        }
    }
}
