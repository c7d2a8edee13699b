// Stand-in for SQL Server's client over PostgreSQL: SqlDataReader hands on to NpgsqlDataReader,
// and reads a smallint column back as byte, as SQL Server's tinyint.
using System;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : IDisposable
    {
        private readonly NpgsqlDataReader mInner;

        internal SqlDataReader(NpgsqlDataReader inner)
        {
            mInner = inner;
        }

        /// <summary>
        /// GetValue, both indexers and GetFieldType give a smallint as byte, and values over 255
        /// throw; the real SqlDataReader gives short.
        /// </summary>
        internal static object ToSqlServerValue(object value)
        {
            return value is short ? (object)Convert.ToByte(value) : value;
        }

        internal static Type ToSqlServerType(Type type)
        {
            return type == typeof(short) ? typeof(byte) : type;
        }

        public object this[int i]
        {
            get { return GetValue(i); }
        }

        public object this[string name]
        {
            get { return GetValue(mInner.GetOrdinal(name)); }
        }

        public int FieldCount
        {
            get { return mInner.FieldCount; }
        }

        public bool HasRows
        {
            get { return mInner.HasRows; }
        }

        public bool IsClosed
        {
            get { return mInner.IsClosed; }
        }

        public bool Read()
        {
            return mInner.Read();
        }

        public bool NextResult()
        {
            return mInner.NextResult();
        }

        public string GetName(int i)
        {
            return mInner.GetName(i);
        }

        public Type GetFieldType(int i)
        {
            return ToSqlServerType(mInner.GetFieldType(i));
        }

        public object GetValue(int i)
        {
            return ToSqlServerValue(mInner.GetValue(i));
        }

        public bool IsDBNull(int i)
        {
            return mInner.IsDBNull(i);
        }

        public void Close()
        {
            mInner.Close();
        }

        public void Dispose()
        {
            mInner.Dispose();
        }
    }
}
