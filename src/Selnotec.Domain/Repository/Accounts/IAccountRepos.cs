using Selnotec.Domain.Model.Accounts;

namespace Selnotec.Domain.Repository.Accounts
{
    /// <summary>
    /// 账户仓储
    /// </summary>
    public interface IAccountRepos
    {
        /// <summary>
        /// 客户的某类账户, 不存在时返回 null
        /// </summary>
        T GetByUserId<T>(string userId) where T : Account, new();

        /// <summary>
        /// 保存账户余额及其新的流水, 账户不存在时创建
        /// </summary>
        void SaveOrCreate(Account account);
    }
}
