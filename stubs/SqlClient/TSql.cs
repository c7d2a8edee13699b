// Stand-in for SQL Server's client over PostgreSQL: TSql rewrites the T-SQL that the project's own query
// strings send and PostgreSQL can't read (datediff's unquoted day or second part) before the text goes to Npgsql.
using System;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class TSql
    {
        private static readonly Regex DateDiff = new Regex(@"\bdatediff\s*\(\s*(d|s)\s*,", RegexOptions.IgnoreCase);

        public static string Translate(string commandText)
        {
            return commandText == null || commandText.IndexOf("datediff", StringComparison.OrdinalIgnoreCase) < 0
                ? commandText
                : DateDiff.Replace(commandText, "datediff('$1',");
        }
    }
}
