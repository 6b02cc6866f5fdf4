/*
 * Reads a column of the current row by its name and turns it into the type asked for. Every typed
 * reader goes through GetValue, which looks the column up by name and maps DBNull to null. The
 * plain forms then give the type's default for null and the GetOpt forms give null. A non-null
 * value goes through Convert with the invariant culture, or through ToBool, ToDate or ToStr for
 * booleans, dates and text. Nothing is cached, so each call looks the name up again and reads
 * whatever row the reader is on after the caller's last Read.
 */
using System;
using System.Data;
using System.Globalization;

namespace TemplateObjet.API
{
    /// <summary>
    /// Reading a result column by its name: reader.GetInt64("no_client"). A NULL gives the type's
    /// empty value ("" / 0 / false / DateTime.MinValue); the GetOpt... forms give null instead.
    /// Numbers are converted to the size asked for.
    /// </summary>
    public static partial class ExtDataReader
    {
        /// <summary>The value of the column named, null for NULL.</summary>
        public static object GetValue(this IDataReader reader, string name)
        {
            // The name is resolved to an ordinal on every call, so a name the result does not hold
            // makes GetOrdinal fail instead of giving null.
            object v = reader.GetValue(reader.GetOrdinal(name));
            // Turning DBNull into null here means each typed reader only tests for null.
            return v is DBNull ? null : v;
        }

        static bool ToBool(object v)
        {
            if (v is bool b) return b;
            // For text columns only "1", "t" and "true" (any case) are true; any other string,
            // such as "0", "yes" or "", is false without reaching Convert.
            if (v is string s) return s == "1" || s.Equals("t", StringComparison.OrdinalIgnoreCase) || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            // Other values go to Convert.ToBoolean, so a numeric column gives true for any
            // non-zero value: 2 gives true, 0 gives false.
            return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        static DateTime ToDate(object v)
        {
            if (v is DateTime d) return d;
            // A DateTimeOffset is moved to the machine's local time, so 12:00 +00:00 read where
            // the local offset is +01:00 gives 13:00.
            if (v is DateTimeOffset o) return o.LocalDateTime;
            // Strings are parsed with the invariant culture, which reads "01/02/2024" as 2
            // January, unlike FormatDate.GetDate's day-first reading.
            return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        static string ToStr(object v)
        {
            if (v is string s) return s;
            // Numbers become text in the invariant culture, so a decimal 1.5 gives "1.5" whatever
            // the program's culture is.
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        public static string GetString(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            // NULL gives "" here, so an empty text and a NULL look the same; GetOptString keeps
            // them apart.
            return v == null ? "" : ToStr(v);
        }
        public static string GetOptString(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? null : ToStr(v);
        }
        public static short GetInt16(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            // Convert throws OverflowException when the stored value does not fit, e.g. 40000 into
            // a short, instead of wrapping.
            return v == null ? default(short) : Convert.ToInt16(v, CultureInfo.InvariantCulture);
        }
        public static short? GetOptInt16(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (short?)null : Convert.ToInt16(v, CultureInfo.InvariantCulture);
        }
        public static int GetInt32(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            // A fractional value is rounded to the nearest whole number with ties to even: 2.5
            // gives 2 and 3.5 gives 4.
            return v == null ? default(int) : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }
        public static int? GetOptInt32(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (int?)null : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }
        public static long GetInt64(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? default(long) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }
        public static long? GetOptInt64(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (long?)null : Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }
        public static ushort GetUInt16(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            // An unsigned read of a negative value such as -1 throws OverflowException instead of
            // giving 65535.
            return v == null ? default(ushort) : Convert.ToUInt16(v, CultureInfo.InvariantCulture);
        }
        public static ushort? GetOptUInt16(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (ushort?)null : Convert.ToUInt16(v, CultureInfo.InvariantCulture);
        }
        public static uint GetUInt32(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? default(uint) : Convert.ToUInt32(v, CultureInfo.InvariantCulture);
        }
        public static uint? GetOptUInt32(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (uint?)null : Convert.ToUInt32(v, CultureInfo.InvariantCulture);
        }
        public static ulong GetUInt64(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? default(ulong) : Convert.ToUInt64(v, CultureInfo.InvariantCulture);
        }
        public static ulong? GetOptUInt64(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (ulong?)null : Convert.ToUInt64(v, CultureInfo.InvariantCulture);
        }
        public static byte GetByte(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? default(byte) : Convert.ToByte(v, CultureInfo.InvariantCulture);
        }
        public static byte? GetOptByte(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (byte?)null : Convert.ToByte(v, CultureInfo.InvariantCulture);
        }
        public static decimal GetDecimal(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? default(decimal) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }
        public static decimal? GetOptDecimal(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (decimal?)null : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }
        public static double GetDouble(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? default(double) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }
        public static double? GetOptDouble(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (double?)null : Convert.ToDouble(v, CultureInfo.InvariantCulture);
        }
        public static bool GetBoolean(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            // NULL reads as false, the same as a stored false; GetOptBoolean tells the two apart.
            return v == null ? default(bool) : ToBool(v);
        }
        public static bool? GetOptBoolean(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (bool?)null : ToBool(v);
        }
        public static DateTime GetDateTime(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            // NULL gives DateTime.MinValue, so callers test for that value rather than for null.
            return v == null ? DateTime.MinValue : ToDate(v);
        }
        public static DateTime? GetOptDateTime(this IDataReader reader, string name)
        {
            object v = GetValue(reader, name);
            return v == null ? (DateTime?)null : ToDate(v);
        }
    }
}
