/*
 * Loads and saves Account rows keyed by user id plus the account's class name as AccountType.
 * GetByUserId reads one row into a new T. SaveOrCreate upserts the account and then inserts its
 * unsaved log entries inside a unit of work from the ServiceLocator's named factory.
 */
using System;
using System.Data.SqlClient;
using Selnotec.Common;
using Selnotec.Domain.Model.Accounts;
using Selnotec.ERP.DAL;

namespace Selnotec.Domain.Repository.Accounts
{
    /// <summary>
    /// 账户仓储: 账户类型即类名
    /// </summary>
    public class AccountRepos : IAccountRepos
    {
        /// <summary>
        /// T's class name is the AccountType, so a subclass named X reads only rows whose
        /// AccountType is X. No match returns null.
        /// </summary>
        public T GetByUserId<T>(string userId) where T : Account, new()
        {
            using (SqlDataReader dr = SqlHelper.ExecuteReader("select AccountID, UserID, Balance from Account where UserID = @UserID and AccountType = @AccountType",
                SqlHelper.Param("@UserID", userId), SqlHelper.Param("@AccountType", typeof(T).Name)))
            {
                if (!dr.Read())
                {
                    return null;
                }
                T account = new T();
                account.AccountID = (int)dr["AccountID"];
                account.UserId = (string)dr["UserID"];
                account.Balance = (decimal)dr["Balance"];
                return account;
            }
        }

        public void SaveOrCreate(Account account)
        {
            // If a unit of work is already open, this joins it and the outer unit decides commit
            // or rollback. Leaving without Complete rolls back only when this call opened the
            // unit.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // The runtime class name is used here, so it matches GetByUserId only when T is
                // the concrete class. An existing row keeps its AccountID and takes the new
                // Balance.
                account.AccountID = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into Account(UserID, AccountType, Balance) values(@UserID, @AccountType, @Balance) "
                    + "on conflict (UserID, AccountType) do update set Balance = excluded.Balance returning AccountID",
                    SqlHelper.Param("@UserID", account.UserId), SqlHelper.Param("@AccountType", account.GetType().Name), SqlHelper.Param("@Balance", account.Balance)));
                foreach (AccountLog log in account.Logs)
                {
                    // Writing back the returned id means a later save skips this entry.
                    if (log.LogID == 0)
                    {
                        log.LogID = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into AccountLog(AccountID, Amount, FormCode, Remark, DepositDirection, InputMan, ByPeople, Ip, Balance) "
                            + "values(@AccountID, @Amount, @FormCode, @Remark, @DepositDirection, @InputMan, @ByPeople, @Ip, @Balance) returning LogID",
                            SqlHelper.Param("@AccountID", account.AccountID), SqlHelper.Param("@Amount", log.Amount), SqlHelper.Param("@FormCode", log.FormCode), SqlHelper.Param("@Remark", log.Remark),
                            SqlHelper.Param("@DepositDirection", log.DepositDirection), SqlHelper.Param("@InputMan", log.InputMan), SqlHelper.Param("@ByPeople", log.ByPeople),
                            SqlHelper.Param("@Ip", log.Ip), SqlHelper.Param("@Balance", log.Balance)));
                    }
                }
                work.Complete();
            }
        }
    }
}
