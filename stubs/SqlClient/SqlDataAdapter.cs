// Stand-in for SQL Server's client over PostgreSQL: SqlDataAdapter fills a DataSet from the
// stand-in's reader, so that a smallint column comes back as byte there too.
using System;
using System.Data;

namespace System.Data.SqlClient
{
    public sealed class SqlDataAdapter
    {
        private readonly SqlCommand mCommand;

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            mCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            int rows = 0;
            using (SqlDataReader reader = mCommand.ExecuteReader(CommandBehavior.Default))
            {
                do
                {
                    DataTable table = dataSet.Tables.Add(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        // A repeated name gets its ordinal appended, so a second Id at index 2
                        // becomes Id2; the real SqlDataAdapter names repeats Id1, Id2.
                        table.Columns.Add(table.Columns.Contains(name) ? name + i : name, reader.GetFieldType(i));
                    }
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = reader.GetValue(i);
                        }
                        table.Rows.Add(values);
                        rows++;
                    }
                    table.AcceptChanges();
                }
                while (reader.NextResult());
            }
            return rows;
        }
    }
}
