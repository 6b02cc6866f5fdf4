using System;
using System.Globalization;

namespace RepGestionBase
{
    /// <summary>
    /// Names and values as the reports and the database write them: a format name (the column of
    /// a report's master table, upper case), a field of the database (PostgreSQL folds names to
    /// lower case) and a value written as an SQL literal.
    /// </summary>
    public partial class Formatage
    {
        /// <summary>The name of a format (column of a report's master table): upper case.</summary>
        public string GetFormat(string Nom)
        {
            return (Nom ?? "").Trim().ToUpperInvariant();
        }

        /// <summary>The name of a database field: lower case.</summary>
        public string GetSQLField(string Nom)
        {
            return (Nom ?? "").Trim().ToLowerInvariant();
        }

        /// <summary>
        /// A value as an SQL literal: NULL, a number with a dot, a quoted text (quotes doubled), a
        /// quoted date (yyyy-MM-dd HH:mm:ss), true/false.
        /// </summary>
        public string OutToSql(object Valeur)
        {
            if (Valeur == null || Valeur is DBNull)
                return "NULL";
            if (Valeur is bool b)
                return b ? "true" : "false";
            if (Valeur is DateTime d)
                return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (Valeur is decimal || Valeur is double || Valeur is float || Valeur is int || Valeur is long || Valeur is short || Valeur is byte || Valeur is uint || Valeur is ulong)
                return Convert.ToString(Valeur, CultureInfo.InvariantCulture);
            return "'" + Valeur.ToString().Replace("'", "''") + "'";
        }
    }
}
