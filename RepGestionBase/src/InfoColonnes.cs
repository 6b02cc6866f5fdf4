/*
 * Reads the columns, their PostgreSQL types and the primary keys of the connection's current
 * schema from information_schema, keeps the result per data source and database in a process-wide
 * cache, and converts values to the .NET type their column expects. Get fills Tables,
 * ClesPrimaires and the key-column list with two queries on the caller's connection, then records
 * the result in the cache and in Dernier. Vider empties both, so the next Get reads the schema
 * again. Convertir and CastSql are static and take a type name, as Type returns it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace RepGestionBase
{
    /// <summary>
    /// Schéma des tables lu dans la base (colonnes, types, clé primaire), gardé par base de données.
    /// Sert à donner à chaque valeur écrite le type de sa colonne.
    /// </summary>
    public partial class InfoColonnes
    {
        /// <summary>
        /// Shared by every instance and thread, keyed by data source and database, so each database
        /// gets its own schema.
        /// </summary>
        static readonly ConcurrentDictionary<string, InfoColonnes> _Cache = new ConcurrentDictionary<string, InfoColonnes>();

        /// <summary>
        /// Dernier schéma lu : sert aux objets métier construits avant toute connexion.
        /// </summary>
        public static InfoColonnes Dernier { get; private set; }

        /// <summary>
        /// Table -> (colonne -> type PostgreSQL de information_schema).
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Table -> colonne de clé primaire.
        /// </summary>
        public readonly Dictionary<string, string> ClesPrimaires = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static InfoColonnes Get(DbConnection Connection, DbTransaction Transaction = null)
        {
            // For example, DataSource "srv" and Database "gestion" give the key "srv/gestion".
            string key = Connection.DataSource + "/" + Connection.Database;
            // A cache hit still updates Dernier, so Dernier follows the last database asked for.
            if (_Cache.TryGetValue(key, out var info)) return Dernier = info;
            info = new InfoColonnes();
            using (var cmd = Connection.CreateCommand())
            {
                // Joins the caller's transaction, if any, so the schema is read inside it.
                cmd.Transaction = Transaction;
                // Only the current schema is read, in column order. data_type yields names such as
                // "integer" or "character varying", which the switch in Convertir and CastSql
                // matches.
                cmd.CommandText = "SELECT table_name, column_name, data_type FROM information_schema.columns WHERE table_schema = current_schema() ORDER BY table_name, ordinal_position";
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        if (!info.Tables.TryGetValue(r.GetString(0), out var cols))
                            info.Tables[r.GetString(0)] = cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        // A column name read twice for one table keeps the last type read.
                        cols[r.GetString(1)] = r.GetString(2);
                    }
                cmd.CommandText = @"SELECT tc.table_name, kcu.column_name FROM information_schema.table_constraints tc
 JOIN information_schema.key_column_usage kcu ON kcu.constraint_name = tc.constraint_name AND kcu.table_schema = tc.table_schema
 WHERE tc.constraint_type = 'PRIMARY KEY' AND tc.table_schema = current_schema()";
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        // With a composite key, ClesPrimaires keeps only the last column read,
                        // while AjouterColonneCle keeps every column. The query has no ORDER BY,
                        // so which column is last is not fixed.
                        info.ClesPrimaires[r.GetString(0)] = r.GetString(1);
                        info.AjouterColonneCle(r.GetString(0), r.GetString(1));
                    }
            }
            // Cached only after both reads finish; an exception from either query leaves the cache
            // and Dernier as they were.
            _Cache[key] = info;
            return Dernier = info;
        }

        /// <summary>
        /// Oublie le schéma lu (après une modification de la base).
        /// </summary>
        public static void Vider()
        {
            _Cache.Clear();
            Dernier = null;
        }

        public bool ExisteTable(string Table) => Table != null && Tables.ContainsKey(Table);

        /// <summary>
        /// True only when both the table and the column are known, compared without regard to case.
        /// </summary>
        public bool ExisteColonne(string Table, string Colonne) => Type(Table, Colonne) != null;

        /// <summary>
        /// Type PostgreSQL de la colonne, null si inconnue.
        /// </summary>
        public string Type(string Table, string Colonne)
        {
            if (Table != null && Colonne != null && Tables.TryGetValue(Table, out var cols) && cols.TryGetValue(Colonne, out var t))
                return t;
            return null;
        }

        /// <summary>
        /// Colonne de clé primaire d'une table (par défaut no_&lt;table&gt;).
        /// </summary>
        public string ClePrimaire(string Table)
        {
            if (Table != null && ClesPrimaires.TryGetValue(Table, out var c)) return c;
            // With no known key, "article" gives "no_article", and a null table gives "no_".
            return "no_" + Table;
        }

        /// <summary>
        /// Convertit une valeur vers le type .NET de la colonne (DBNull pour null).
        /// </summary>
        public static object Convertir(object Valeur, string TypePg)
        {
            if (Valeur == null || Valeur is DBNull) return DBNull.Value;
            // The replication marker for a null field is written to the database as NULL, like
            // null and DBNull.
            if (Valeur is string s0 && s0 == Replication.Field.Nil) return DBNull.Value;
            // Enums become their number, so the numeric cases below can convert them.
            if (Valeur.GetType().IsEnum) Valeur = Convert.ToInt64(Valeur);
            if (TypePg == null) return Deviner(Valeur);
            var ci = CultureInfo.InvariantCulture;
            string s = Valeur as string;
            if (s != null)
            {
                s = s.Trim();
                // One pair of surrounding single quotes is removed, so "'12'" is read as "12". A
                // quoted empty text ("''") becomes "", which gives DBNull in every case below that
                // parses text.
                if (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'') s = s.Substring(1, s.Length - 2);
            }
            switch (TypePg)
            {
                case "bigint":
                    // A comma is taken as the decimal point. "12,7" is parsed as the decimal 12.7,
                    // and Convert.ToInt64 rounds it to 13; a tie such as 12.5 rounds to the even
                    // value, 12.
                    if (s != null) return s == "" ? (object)DBNull.Value : Convert.ToInt64(decimal.Parse(s.Replace(',', '.'), ci));
                    if (Valeur is bool b1) return b1 ? 1L : 0L;
                    return Convert.ToInt64(Valeur, ci);
                case "integer":
                    if (s != null) return s == "" ? (object)DBNull.Value : Convert.ToInt32(decimal.Parse(s.Replace(',', '.'), ci));
                    if (Valeur is bool b2) return b2 ? 1 : 0;
                    return Convert.ToInt32(Valeur, ci);
                case "smallint":
                    if (s != null) return s == "" ? (object)DBNull.Value : Convert.ToInt16(decimal.Parse(s.Replace(',', '.'), ci));
                    if (Valeur is bool b3) return (short)(b3 ? 1 : 0);
                    return Convert.ToInt16(Valeur, ci);
                case "numeric":
                    if (s != null) return s == "" ? (object)DBNull.Value : decimal.Parse(s.Replace(',', '.'), NumberStyles.Any, ci);
                    return Convert.ToDecimal(Valeur, ci);
                case "double precision":
                    if (s != null) return s == "" ? (object)DBNull.Value : double.Parse(s.Replace(',', '.'), NumberStyles.Any, ci);
                    return Convert.ToDouble(Valeur, ci);
                case "real":
                    if (s != null) return s == "" ? (object)DBNull.Value : float.Parse(s.Replace(',', '.'), NumberStyles.Any, ci);
                    return Convert.ToSingle(Valeur, ci);
                case "boolean":
                    if (s != null)
                    {
                        switch (s.ToLowerInvariant())
                        {
                            case "": return DBNull.Value;
                            // Only the listed words give true and only "" gives DBNull, so "non",
                            // "0" or "false" all give false.
                            case "t": case "true": case "1": case "on": case "yes": case "oui": return true;
                            default: return false;
                        }
                    }
                    if (Valeur is bool) return Valeur;
                    // Any other value is true when it is non-zero as a number.
                    return Convert.ToDecimal(Valeur, ci) != 0;
                case "date":
                case "timestamp without time zone":
                case "timestamp with time zone":
                    if (s != null) return s == "" ? (object)DBNull.Value : DateTime.Parse(s, ci);
                    return Convert.ToDateTime(Valeur, ci);
                case "text":
                case "character varying":
                case "character":
                    // The original string is returned, untrimmed and with any quotes, not the
                    // cleaned copy s.
                    if (Valeur is string) return s0Or(Valeur);
                    // Same text format as Formatage.OutToSql uses for dates.
                    if (Valeur is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss", ci);
                    if (Valeur is bool bb) return bb ? "true" : "false";
                    return Convert.ToString(Valeur, ci);
                case "bytea":
                    return Valeur;
                // Unlisted types such as json or uuid pass through unchanged. CastSql supplies the
                // conversion PostgreSQL applies to them.
                default:
                    return Valeur;
            }
        }

        static object s0Or(object v) => v;

        /// <summary>
        /// Type SQL à donner au paramètre quand la colonne a un type que le pilote ne déduit pas
        /// (json, uuid...) : le paramètre est passé en texte puis converti par PostgreSQL.
        /// </summary>
        public static string CastSql(string TypePg)
        {
            switch (TypePg)
            {
                case "json": case "jsonb": case "uuid": case "interval": case "inet":
                case "time without time zone": case "time with time zone":
                    // For example, "jsonb" gives "::jsonb". Any other type gives "", so no cast is
                    // added.
                    return "::" + TypePg;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Valeur d'une colonne inconnue : un texte qui est un entier est passé comme entier.
        /// </summary>
        static object Deviner(object Valeur)
        {
            // NumberStyles.Integer allows a sign and surrounding spaces, so " 42 " becomes 42L,
            // while "4.2" or a number too large for a long stays a string.
            if (Valeur is string s && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            return Valeur;
        }
    }
}
