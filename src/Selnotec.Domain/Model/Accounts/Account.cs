/*
 * Base for typed customer accounts. Balance holds the current amount, and Logs collects entries
 * that AccountRepos.SaveOrCreate writes along with the account.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.Domain.Model.Accounts
{
    /// <summary>
    /// 客户账户: 余额与本次变动的流水
    /// </summary>
    public abstract class Account
    {
        private IList<AccountLog> mLogs = new List<AccountLog>();

        public int AccountID { get; set; }

        public string UserId { get; set; }

        public decimal Balance { get; set; }

        /// <summary>
        /// 尚未保存的流水, 随账户一起保存
        /// </summary>
        public IList<AccountLog> Logs
        {
            get { return mLogs; }
        }

        /// <summary>
        /// 支取
        /// </summary>
        public virtual void Withdraw(decimal amount)
        {
            // Withdrawing exactly the balance is allowed and leaves 0. A larger amount throws and
            // leaves Balance unchanged.
            if (amount > Balance)
            {
                throw new InvalidOperationException("账户余额不足。");
            }
            Balance -= amount;
        }
    }
}
