/*
 * Wraps a driver's IDataReader so that query results read leniently. Structural calls (Read,
 * NextResult, Close, schema, names, ordinals) pass straight through to the wrapped reader. Each
 * typed getter goes through Val, which turns DBNull into null. The getter then returns its type's
 * empty value for null, or converts the value with the invariant culture, so the caller needn't
 * match the column's SQL type exactly.
 */
using System;
using System.Data;
using System.Globalization;

namespace RepCommon
{
    /// <summary>
    /// Reader of query results handed to the code. It wraps the driver's reader and reads values
    /// leniently: a NULL gives the type's empty value ("" / 0 / false / DateTime.MinValue) and a
    /// number is converted to the size asked for (an int column read as Int64, a bigint read as
    /// Decimal...), as the code reads columns without looking at their exact SQL type.
    /// </summary>
    public partial class DataVega : IDataReader
    {
        /// <summary>
        /// The only state; Close and Dispose act on this reader directly, so disposing the wrapper
        /// disposes the driver's reader.
        /// </summary>
        readonly IDataReader _Reader;

        public DataVega(IDataReader reader)
        {
            // A null reader is refused here, so no other member checks _Reader for null.
            _Reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        /// <summary>The driver's reader</summary>
        public IDataReader BaseReader => _Reader;

        /// <summary>
        /// The indexers, like GetValue, give the raw driver value, DBNull included, unlike the
        /// typed getters.
        /// </summary>
        public object this[int i] => _Reader[i];
        public object this[string name] => _Reader[name];
        public int Depth => _Reader.Depth;
        public bool IsClosed => _Reader.IsClosed;
        public int RecordsAffected => _Reader.RecordsAffected;
        public int FieldCount => _Reader.FieldCount;

        public void Close() => _Reader.Close();
        public void Dispose() => _Reader.Dispose();
        public DataTable GetSchemaTable() => _Reader.GetSchemaTable();
        public bool NextResult() => _Reader.NextResult();
        public bool Read() => _Reader.Read();

        public string GetDataTypeName(int i) => _Reader.GetDataTypeName(i);
        public Type GetFieldType(int i) => _Reader.GetFieldType(i);
        public string GetName(int i) => _Reader.GetName(i);
        public int GetOrdinal(string name) => _Reader.GetOrdinal(name);
        public bool IsDBNull(int i) => _Reader.IsDBNull(i);
        public int GetValues(object[] values) => _Reader.GetValues(values);
        public IDataReader GetData(int i) => _Reader.GetData(i);

        /// <summary>The value, DBNull for NULL (as the driver gives it).</summary>
        public object GetValue(int i) => _Reader.GetValue(i);

        /// <summary>
        /// The single place where NULL is mapped; the getters test for null, never for DBNull.
        /// </summary>
        object Val(int i)
        {
            object v = _Reader.GetValue(i);
            return v is DBNull ? null : v;
        }

        public bool GetBoolean(int i)
        {
            object v = Val(i);
            if (v == null) return false;
            if (v is bool b) return b;
            // Only "1", "t" and "true" (any case) read as true; every other string, such as "0",
            // "f" or "yes", gives false without any conversion.
            if (v is string s) return s == "1" || s.Equals("t", StringComparison.OrdinalIgnoreCase) || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            // Other values go to Convert.ToBoolean, so a numeric 0 is false and any non-zero
            // number is true.
            return Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }
        public byte GetByte(int i) { object v = Val(i); return v == null ? (byte)0 : Convert.ToByte(v, CultureInfo.InvariantCulture); }
        /// <summary>
        /// GetBytes and GetChars pass through unchanged, with no NULL mapping.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _Reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        /// <summary>
        /// A text value gives its first character, and "" gives '\0'.
        /// </summary>
        public char GetChar(int i) { object v = Val(i); if (v == null) return '\0'; if (v is string s) return s.Length > 0 ? s[0] : '\0'; return Convert.ToChar(v, CultureInfo.InvariantCulture); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _Reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public DateTime GetDateTime(int i)
        {
            object v = Val(i);
            if (v == null) return DateTime.MinValue;
            if (v is DateTime d) return d;
            // A DateTimeOffset is brought to the machine's local time, so its offset is lost.
            if (v is DateTimeOffset o) return o.LocalDateTime;
            if (v is string s) return StringSQL.FromSQLDateTime(s);
            return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The invariant culture lets a text "1.5" read as 1.5 whatever the machine's culture.
        /// </summary>
        public decimal GetDecimal(int i) { object v = Val(i); return v == null ? 0m : Convert.ToDecimal(v, CultureInfo.InvariantCulture); }
        public double GetDouble(int i) { object v = Val(i); return v == null ? 0d : Convert.ToDouble(v, CultureInfo.InvariantCulture); }
        public float GetFloat(int i) { object v = Val(i); return v == null ? 0f : Convert.ToSingle(v, CultureInfo.InvariantCulture); }
        /// <summary>
        /// A text GUID that is badly formed makes Guid.Parse throw a FormatException.
        /// </summary>
        public Guid GetGuid(int i) { object v = Val(i); return v == null ? Guid.Empty : (v is Guid g ? g : Guid.Parse(Convert.ToString(v))); }
        public short GetInt16(int i) { object v = Val(i); return v == null ? (short)0 : Convert.ToInt16(v, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Convert.ToInt32 rounds fractions to the nearest even number (2.5 gives 2) and throws an
        /// OverflowException outside the int range, e.g. for a bigint holding 3000000000.
        /// </summary>
        public int GetInt32(int i) { object v = Val(i); return v == null ? 0 : Convert.ToInt32(v, CultureInfo.InvariantCulture); }
        public long GetInt64(int i) { object v = Val(i); return v == null ? 0L : Convert.ToInt64(v, CultureInfo.InvariantCulture); }
        /// <summary>
        /// The unsigned getters throw an OverflowException for a negative value.
        /// </summary>
        public ushort GetUInt16(int i) { object v = Val(i); return v == null ? (ushort)0 : Convert.ToUInt16(v, CultureInfo.InvariantCulture); }
        public uint GetUInt32(int i) { object v = Val(i); return v == null ? 0u : Convert.ToUInt32(v, CultureInfo.InvariantCulture); }
        public ulong GetUInt64(int i) { object v = Val(i); return v == null ? 0UL : Convert.ToUInt64(v, CultureInfo.InvariantCulture); }

        /// <summary>The text of the value ("" for NULL; numbers and dates in invariant form).</summary>
        public string GetString(int i)
        {
            object v = Val(i);
            if (v == null) return "";
            if (v is string s) return s;
            // Dates are written with StringSQL.FormatSQLDateTime rather than the culture's format,
            // so the text doesn't change with the machine's settings.
            if (v is DateTime d) return StringSQL.FormatSQLDateTime(d);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
