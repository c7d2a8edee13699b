/*
 * Shares one PostgreSQL database among the tests of the db collection. The constructor connects to
 * the server's postgres database using the DBConn.ConnString settings and creates a uniquely named
 * database. It then runs every SQL script in the nearest db folder above the test output directory
 * and puts the new connection string in ERP_CONNSTRING. xUnit builds the fixture once for the
 * collection and calls Dispose after its last test.
 */
using System;
using System.IO;
using Npgsql;
using Selnotec.ERP.DAL;
using Xunit;

namespace Selnotec.ERP.Tests
{
    /// <summary>
    /// Creates a fresh database from db/*.sql for the run, points ERP_CONNSTRING at it, drops it after.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        /// <summary>
        /// Connection string to the postgres database, kept so Dispose can drop the test database
        /// while not connected to it.
        /// </summary>
        private readonly string mAdmin;
        /// <summary>
        /// Twelve lowercase hex digits keep the name a valid unquoted identifier, distinct for each
        /// run.
        /// </summary>
        private readonly string mName = "erp_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public DatabaseFixture()
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(DBConn.ConnString) { Database = "postgres" };
            mAdmin = builder.ConnectionString;
            Exec(mAdmin, "create database " + mName);
            builder.Database = mName;
            string dir = AppContext.BaseDirectory;
            // If no ancestor has a db folder, GetDirectoryName returns null at the root and
            // Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "db")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            string[] files = Directory.GetFiles(Path.Combine(dir, "db"), "*.sql");
            // Ordinal order runs the scripts by file name, so 01_schema.sql runs before
            // 02_data.sql.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                Exec(builder.ConnectionString, File.ReadAllText(file));
            }
            Environment.SetEnvironmentVariable("ERP_CONNSTRING", builder.ConnectionString);
        }

        /// <summary>
        /// A code no other test uses: the prefix and hex digits.
        /// </summary>
        public static string Unique(string prefix, int length = 8)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, length);
        }

        public static object Scalar(string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(DBConn.ConnString))
            {
                conn.Open();
                return new NpgsqlCommand(sql, conn).ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Closing pooled idle connections keeps them from blocking the drop; with (force) ends
            // any sessions that remain.
            NpgsqlConnection.ClearAllPools();
            Exec(mAdmin, "drop database if exists " + mName + " with (force)");
        }

        private static void Exec(string connString, string sql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connString))
            {
                conn.Open();
                new NpgsqlCommand(sql, conn).ExecuteNonQuery();
            }
        }
    }

    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
