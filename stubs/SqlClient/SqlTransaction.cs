// Stand-in for SQL Server's client over PostgreSQL: SqlTransaction hands on to NpgsqlTransaction.
using System;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlTransaction : IDisposable
    {
        internal readonly NpgsqlTransaction Inner;

        internal SqlTransaction(NpgsqlTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
