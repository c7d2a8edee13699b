// Stand-in for SQL Server's client over PostgreSQL: SqlConnection hands on to NpgsqlConnection.
using System;
using System.Data;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;

        public SqlConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        public string ConnectionString
        {
            get { return Inner.ConnectionString; }
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(this, Inner.BeginTransaction());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
