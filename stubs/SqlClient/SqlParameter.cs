// Stand-in for SQL Server's client over PostgreSQL: SqlParameter and its collection hand on to Npgsql's.
using System;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        internal readonly NpgsqlParameter Inner;

        public SqlParameter(string parameterName, object value)
        {
            // Null becomes DBNull here; the real SqlParameter keeps null, and the command then
            // fails for a missing value.
            Inner = new NpgsqlParameter(parameterName, value ?? DBNull.Value);
        }

        public string ParameterName
        {
            get { return Inner.ParameterName; }
        }

        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value ?? DBNull.Value; }
        }
    }

    public sealed class SqlParameterCollection
    {
        private readonly NpgsqlParameterCollection mInner;

        internal SqlParameterCollection(NpgsqlParameterCollection inner)
        {
            mInner = inner;
        }

        public SqlParameter Add(SqlParameter parameter)
        {
            mInner.Add(parameter.Inner);
            return parameter;
        }

        public void AddRange(SqlParameter[] parameters)
        {
            foreach (SqlParameter parameter in parameters)
            {
                Add(parameter);
            }
        }
    }
}
