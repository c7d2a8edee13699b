// Stand-in for SQL Server's client over PostgreSQL: SqlParameter and its collection hand on to Npgsql's.
using System;
using System.Collections.Generic;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter
    {
        internal readonly NpgsqlParameter Inner;

        public SqlParameter(string parameterName, object value)
        {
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
        private readonly List<SqlParameter> mItems = new List<SqlParameter>();

        internal SqlParameterCollection(NpgsqlParameterCollection inner)
        {
            mInner = inner;
        }

        public int Count
        {
            get { return mItems.Count; }
        }

        public SqlParameter Add(SqlParameter parameter)
        {
            mInner.Add(parameter.Inner);
            mItems.Add(parameter);
            return parameter;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlParameter(parameterName, value));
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
