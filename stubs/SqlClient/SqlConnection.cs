// Stand-in for SQL Server's client over PostgreSQL: SqlConnection hands on to NpgsqlConnection.
using System;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;

        /// <summary>
        /// In this stub the string is parsed by Npgsql, not SqlClient.
        /// </summary>
        public SqlConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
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
            return new SqlTransaction(Inner.BeginTransaction());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
