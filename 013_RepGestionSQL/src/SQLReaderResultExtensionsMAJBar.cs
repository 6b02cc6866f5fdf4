/*
 * Reads a column of the current row by name and returns it as a nullable value. Valeur looks up
 * the column's position from its name and turns DBNull into null; each getter then converts what
 * is left with the invariant culture. A NULL column therefore gives null from every getter, never
 * 0 or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RepGestionBase
{
    /// <summary>(MAJBar) The column of the current row read by its name, null for NULL.</summary>
    public static class SQLReaderResultExtensionsMAJBar
    {
        static object Valeur(RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            object v = Result.DataReader.GetValue(Result.DataReader.GetOrdinal(Colonne));
            return v is DBNull ? null : v;
        }

        public static long? GetLong(this RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            object v = Valeur(Result, Colonne);
            // Convert.ToInt64 rounds fractional values to the nearest even number: 2.5 gives 2 and
            // 3.5 gives 4. A text value such as "42" gives 42.
            return v == null ? (long?)null : Convert.ToInt64(v, CultureInfo.InvariantCulture);
        }

        public static int? GetInteger(this RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            object v = Valeur(Result, Colonne);
            return v == null ? (int?)null : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public static float? GetFloat(this RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            object v = Valeur(Result, Colonne);
            return v == null ? (float?)null : Convert.ToSingle(v, CultureInfo.InvariantCulture);
        }

        public static bool? GetBoolean(this RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            object v = Valeur(Result, Colonne);
            // Numbers convert as nonzero is true; text must be "true" or "false", in any letter
            // case.
            return v == null ? (bool?)null : Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(this RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            object v = Valeur(Result, Colonne);
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>An array column as a list (null for NULL).</summary>
        public static List<T> GetListe<T>(this RepGestionSQL.SQLReaderResult Result, string Colonne)
        {
            var v = Valeur(Result, Colonne) as IEnumerable;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Each element is converted to T's underlying type, and a null element becomes
            // default(T). Example: {1,NULL,3} read as List<int?> gives [1,null,3], and read as
            // List<int> gives [1,0,3]. A value that is not enumerable gives null.
            return v?.Cast<object>().Select(x => x == null || x is DBNull ? default(T) : (T)Convert.ChangeType(x, type, CultureInfo.InvariantCulture)).ToList();
        }
    }
}
