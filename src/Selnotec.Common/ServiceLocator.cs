/*
 * Holds a fixed registry, filled once in the static constructor, of service instances keyed by
 * interface type and of objects keyed by name. Every caller gets the same shared instance of each
 * entry.
 */
using System;
using System.Collections.Generic;
using Selnotec.Domain.Repository;

namespace Selnotec.Common
{
    /// <summary>
    /// 服务定位: 本库自己的实现在此注册
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> mServices = new Dictionary<Type, object>();
        private static readonly Dictionary<string, object> mObjects = new Dictionary<string, object>();

        static ServiceLocator()
        {
            mObjects["adoNetUnitOfWorkFactory"] = new AdoNetUnitOfWorkFactory();
            mServices[typeof(Selnotec.Domain.Repository.Accounts.IAccountRepos)] = new Selnotec.Domain.Repository.Accounts.AccountRepos();
            mServices[typeof(Selnotec.Services.IMail)] = new Selnotec.Services.SmtpMail();
            mServices[typeof(Selnotec.Services.Order.ISnapshotService)] = new Selnotec.Services.Order.SnapshotService();
            mServices[typeof(Selnotec.Services.Marketing.IVipMemberAreaService)] = new Selnotec.Services.Marketing.VipMemberAreaService();
        }

        public static T GetService<T>()
        {
            // An unregistered type throws KeyNotFoundException. A registered entry that is not a T
            // throws InvalidCastException.
            return (T)mServices[typeof(T)];
        }

        public static T GetObject<T>(string name)
        {
            // An unknown name throws KeyNotFoundException. AccountRepos gets its unit-of-work
            // factory through this lookup.
            return (T)mObjects[name];
        }
    }
}
