using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using NetworkLayer.Utilitaires;

namespace RepCommon
{
    /// <summary>
    /// SQL helpers: connections from an address, literals written in SQL text, and the reading
    /// of server errors. The database is PostgreSQL (Npgsql).
    /// </summary>
    public static partial class StringSQL
    {
        /// <summary>Type de serveur SQL</summary>
        public enum BaseType
        {
            Inconnu = 0,
            PostgreSQL = 1,
            /// <summary>Same value as PostgreSQL: the code writes the name both ways.</summary>
            PostGreSQL = PostgreSQL
        }

        /// <summary>Common kinds of server errors</summary>
        public enum SqlCommonError
        {
            Unknown = 0,
            MissingTable,
            MissingColumn,
            DuplicateKey,
            ForeignKey,
            NotNull,
            Deadlock,
            Timeout,
            Syntax,
            Connection
        }

        /// <summary>
        /// Server type named by the address protocol; an empty protocol is PostgreSQL, the only
        /// server the program runs on.
        /// </summary>
        public static BaseType GetConnectionType(VNWURL url)
        {
            string p = (url?.Protocol ?? "").Trim().ToLowerInvariant();
            switch (p)
            {
                case "":
                case "pgsql":
                case "postgres":
                case "postgresql":
                    return BaseType.PostgreSQL;
                default:
                    return BaseType.Inconnu;
            }
        }

        /// <summary>Npgsql connection string for the address (host, port, database = path, user, password).</summary>
        public static string GetConnectionString(VNWURL url)
        {
            var b = new Npgsql.NpgsqlConnectionStringBuilder();
            b.Host = url.Host;
            if (url.Port > 0)
                b.Port = url.Port;
            if (!string.IsNullOrEmpty(url.Path))
                b.Database = url.Path;
            if (!string.IsNullOrEmpty(url.User))
                b.Username = url.User;
            if (!string.IsNullOrEmpty(url.Password))
                b.Password = url.Password;
            // The program keeps its own pool of open connections.
            b.Pooling = false;
            b.ApplicationName = "Polaris";
            return b.ConnectionString;
        }

        /// <summary>
        /// A new connection (not opened) to the database of the address.
        /// </summary>
        public static DbConnection CreateConnection(VNWURL url)
        {
            switch (GetConnectionType(url))
            {
                case BaseType.PostgreSQL:
                    return new Npgsql.NpgsqlConnection(GetConnectionString(url));
                default:
                    throw new NotSupportedException("Type de base de données non supporté : " + url?.Protocol);
            }
        }

        /// <summary>Kind of a server error, read from the PostgreSQL SQLSTATE.</summary>
        public static SqlCommonError GetSqlCommonError(this DbException e)
        {
            string state = (e as Npgsql.PostgresException)?.SqlState;
            if (state == null)
            {
                if (e is Npgsql.NpgsqlException ne && ne.InnerException is TimeoutException)
                    return SqlCommonError.Timeout;
                if (e is Npgsql.NpgsqlException ne2 && ne2.InnerException is System.IO.IOException)
                    return SqlCommonError.Connection;
                return SqlCommonError.Unknown;
            }
            switch (state)
            {
                case "42P01": return SqlCommonError.MissingTable;
                case "42703": return SqlCommonError.MissingColumn;
                case "23505": return SqlCommonError.DuplicateKey;
                case "23503": return SqlCommonError.ForeignKey;
                case "23502": return SqlCommonError.NotNull;
                case "40P01": return SqlCommonError.Deadlock;
                case "57014": return SqlCommonError.Timeout;
                case "42601": return SqlCommonError.Syntax;
            }
            if (state.StartsWith("08", StringComparison.Ordinal))
                return SqlCommonError.Connection;
            return SqlCommonError.Unknown;
        }

        /// <summary>Text made safe inside a SQL literal '...': quotes are doubled.</summary>
        public static string AddSlash(string text) => (text ?? "").Replace("'", "''");

        /// <summary>A decimal written in SQL (dot separator): 12.5</summary>
        public static string FormatSQLDecimal(decimal value) => value.ToString(CultureInfo.InvariantCulture);
        public static string FormatSQLDecimal(decimal? value) => value.HasValue ? FormatSQLDecimal(value.Value) : "NULL";
        public static string FormatSQLDecimal(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>Reads a decimal written with a dot separator ("" gives 0).</summary>
        public static decimal SQLToDecimal(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0m;
            return decimal.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>A date for a SQL literal, without quotes: 2024-03-01</summary>
        public static string FormatSQLDate(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        public static string FormatSQLDate(DateTime? date) => date.HasValue ? FormatSQLDate(date.Value) : "";

        /// <summary>A date and time for a SQL literal, without quotes: 2024-03-01 13:45:10.250</summary>
        public static string FormatSQLDateTime(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        public static string FormatSQLDateTime(DateTime? date) => date.HasValue ? FormatSQLDateTime(date.Value) : "";

        /// <summary>A time for a SQL literal, without quotes: 13:45:10</summary>
        public static string FormatSQLTime(DateTime time) => time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        public static string FormatSQLTime(TimeSpan time) => string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);

        /// <summary>Reads a date/time as the server writes it in text.</summary>
        public static DateTime FromSQLDateTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return DateTime.MinValue;
            string[] formats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", "yyyy-MM-dd HH:mm:sszz" };
            string t = text.Trim();
            if (DateTime.TryParseExact(t, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                return d;
            return DateTime.Parse(t, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The values joined for an IN (...) list: numbers as they are, others as quoted literals.
        /// An empty list gives NULL so that "IN (NULL)" stays valid and matches nothing.
        /// </summary>
        public static string GenerationIN(IEnumerable values)
        {
            var sb = new StringBuilder();
            if (values != null)
                foreach (object v in values)
                {
                    if (sb.Length > 0) sb.Append(',');
                    sb.Append(Literal(v));
                }
            return sb.Length == 0 ? "NULL" : sb.ToString();
        }

        /// <summary>The values joined for an IN (...) list, each as a quoted literal: 'a','b'.</summary>
        public static string GenerationINCote(IEnumerable values)
        {
            var sb = new StringBuilder();
            if (values != null)
                foreach (object v in values)
                {
                    if (sb.Length > 0) sb.Append(',');
                    sb.Append('\'').Append(AddSlash(Convert.ToString(v, CultureInfo.InvariantCulture))).Append('\'');
                }
            return sb.Length == 0 ? "NULL" : sb.ToString();
        }

        /// <summary>A value written as a SQL literal (NULL, number, quoted text or date).</summary>
        public static string Literal(object v)
        {
            switch (v)
            {
                case null: return "NULL";
                case DBNull _: return "NULL";
                case bool b: return b ? "true" : "false";
                case decimal m: return FormatSQLDecimal(m);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case DateTime dt: return "'" + FormatSQLDateTime(dt) + "'";
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
                    return Convert.ToString(v, CultureInfo.InvariantCulture);
                default: return "'" + AddSlash(Convert.ToString(v, CultureInfo.InvariantCulture)) + "'";
            }
        }

        /// <summary>
        /// A phone number as it is stored: digits only, a leading "+" kept ("06 12-34" gives "061234").
        /// </summary>
        public static string PhoneNumberToSQL(string phone)
        {
            if (phone == null) return "";
            var sb = new StringBuilder();
            string t = phone.Trim();
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                if (char.IsDigit(c) || (c == '+' && sb.Length == 0))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>An internal number (code) for a SQL literal: trimmed, upper case, quotes doubled.</summary>
        public static string FormatNoInterne(string code) => AddSlash((code ?? "").Trim().ToUpperInvariant());
    }
}
