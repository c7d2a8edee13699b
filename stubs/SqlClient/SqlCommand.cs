// Stand-in for SQL Server's client over PostgreSQL: SqlCommand hands on to NpgsqlCommand.
using System;
using System.Data;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        internal readonly NpgsqlCommand Inner;
        private readonly SqlParameterCollection mParameters;

        public SqlCommand(string commandText, SqlConnection connection)
            : this(commandText, connection, null)
        {
        }

        public SqlCommand(string commandText, SqlConnection connection, SqlTransaction transaction)
        {
            Inner = new NpgsqlCommand(TSql.Translate(commandText), connection.Inner, transaction == null ? null : transaction.Inner);
            mParameters = new SqlParameterCollection(Inner.Parameters);
        }

        public SqlParameterCollection Parameters
        {
            get { return mParameters; }
        }

        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            // Turns a short result into byte, throwing above 255; the real SqlCommand returns a
            // smallint as short.
            return SqlDataReader.ToSqlServerValue(Inner.ExecuteScalar());
        }

        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SqlDataReader(Inner.ExecuteReader(behavior));
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
