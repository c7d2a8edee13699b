/*
 * Wraps one database connection and transaction per unit of work, published through an AsyncLocal
 * as Current while it is open. Construction opens the connection and begins the transaction.
 * Complete commits, and Dispose clears Current and rolls back unless Complete ran. The nested
 * Joined class does nothing, so a unit joined to an open one neither commits nor rolls back.
 */
using System.Data.SqlClient;
using System.Threading;
using Selnotec.ERP.DAL;

namespace Selnotec.Domain.Repository
{
    /// <summary>
    /// 一个连接和一个事务, 由工作单元内的所有 DAL 调用共用
    /// </summary>
    public class AdoNetUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// AsyncLocal keeps Current separate for each async flow, so concurrent flows don't pick up
        /// each other's unit.
        /// </summary>
        private static readonly AsyncLocal<AdoNetUnitOfWork> mCurrent = new AsyncLocal<AdoNetUnitOfWork>();

        private readonly SqlConnection mConnection;
        private readonly SqlTransaction mTransaction;
        private bool mCompleted;

        public AdoNetUnitOfWork()
        {
            mConnection = new SqlConnection(DBConn.ConnString);
            mConnection.Open();
            mTransaction = mConnection.BeginTransaction();
            mCurrent.Value = this;
        }

        public static AdoNetUnitOfWork Current
        {
            get { return mCurrent.Value; }
        }

        public SqlConnection Connection
        {
            get { return mConnection; }
        }

        public SqlTransaction Transaction
        {
            get { return mTransaction; }
        }

        public void Complete()
        {
            mTransaction.Commit();
            mCompleted = true;
        }

        public void Dispose()
        {
            // Current is cleared first, so a unit requested after disposal opens a new transaction
            // instead of joining this one.
            mCurrent.Value = null;
            if (!mCompleted)
            {
                mTransaction.Rollback();
            }
            mTransaction.Dispose();
            mConnection.Dispose();
        }

        /// <summary>
        /// 加入外层工作单元: 提交与回滚由外层决定
        /// </summary>
        public class Joined : IUnitOfWork
        {
            public void Complete()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
