/*
 * One account movement. LogID stays 0 until AccountRepos.SaveOrCreate inserts the row and stores
 * the new id, which stops a second save from writing it again.
 */
namespace Selnotec.Domain.Model.Accounts
{
    /// <summary>
    /// 账户流水
    /// </summary>
    public class AccountLog
    {
        public int LogID { get; set; }

        public decimal Amount { get; set; }

        public string FormCode { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// true 存入, false 支取
        /// </summary>
        public bool DepositDirection { get; set; }

        public string InputMan { get; set; }

        public string ByPeople { get; set; }

        public string Ip { get; set; }

        /// <summary>
        /// 变动后余额
        /// </summary>
        public decimal Balance { get; set; }
    }
}
