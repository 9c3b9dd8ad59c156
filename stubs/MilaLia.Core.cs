// Stand-in for MilaLia.Core, the maker's helper library: only what PAAServices calls. Its SQL runs on
// MariaDB, which stands in for SQL Server (stubs/mariadb.sh).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MilaLia.Core.Shared.Enumerados;
using MySqlConnector;

namespace MilaLia.Core.Shared.Enumerados
{
    public enum BdItem
    {
        PAAsService
    }
}

namespace MilaLia.Core
{
    public static class SQL
    {
        public static readonly SqlParameter[] EmptyParam = new SqlParameter[0];

        // T-SQL's "if [not] exists (query) statement", which MariaDB has only inside routines.
        static readonly Regex IfExists = new Regex(@"^\s*if\s+(not\s+)?exists\s*\((.*?)\)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static string GetConnectionString(BdItem item)
        {
            return Environment.GetEnvironmentVariable(item.ToString()) ?? "Server=localhost;Database=dbo;User ID=paa;Password=paa";
        }

        public static void X(BdItem item, string sql, params SqlParameter[] parameters)
        {
            var match = IfExists.Match(sql);
            if (match.Success)
            {
                if (Q(item, match.Groups[2].Value, parameters).Rows.Count > 0 == match.Groups[1].Success)
                    return;
                sql = match.Groups[3].Value;
            }
            Run(item, sql, parameters, command => command.ExecuteNonQuery());
        }

        public static DataTable Q(BdItem item, string sql, params SqlParameter[] parameters)
        {
            var table = new DataTable();
            Run(item, sql, parameters, command => new MySqlDataAdapter(command).Fill(table));
            return table;
        }

        static void Run(BdItem item, string sql, SqlParameter[] parameters, Action<MySqlCommand> action)
        {
            using (var connection = new MySqlConnection(GetConnectionString(item)))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(parameters.Select(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray());
                action(command);
            }
        }
    }
}

namespace MilaLia.Core.Extensions
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}

namespace MilaLia.Core.Extensions.Data
{
    public static class DataTableExtensions
    {
        public static T FirstCell<T>(this DataTable table, T defaultValue)
        {
            if (table.Rows.Count == 0 || table.Rows[0][0] is DBNull)
                return defaultValue;
            return (T)Convert.ChangeType(table.Rows[0][0], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
