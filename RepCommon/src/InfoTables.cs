/*
 * Reads the database schema into tables keyed by name without case, each holding its columns.
 * GetShema runs a single query over information_schema and walks its rows, creating an InfoTable
 * the first time a table name appears and appending one DescriptionChamp per row. Because rows
 * come ordered by table then column position, each table's Champs list keeps the table's column
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace RepCommon
{
    /// <summary>
    /// Schema of the database: every table and view of the schemas in the search path with its
    /// columns, read from information_schema. Names are matched without case.
    /// </summary>
    public partial class InfoTables
    {
        readonly Dictionary<string, InfoTable> _Tables = new Dictionary<string, InfoTable>(StringComparer.OrdinalIgnoreCase);

        public InfoTables() { }

        public int Count => _Tables.Count;
        public IEnumerable<InfoTable> Tables => _Tables.Values;

        /// <summary>
        /// Assigning through the indexer replaces any table already held under the same name, case
        /// ignored, instead of throwing on a duplicate.
        /// </summary>
        public void Add(InfoTable table) => _Tables[table.Name] = table;

        /// <summary>The table named, or null.</summary>
        public InfoTable ReturnObject(string name)
        {
            if (name == null) return null;
            // The name is trimmed before lookup; when it is absent, TryGetValue leaves t null,
            // which is returned.
            _Tables.TryGetValue(name.Trim(), out InfoTable t);
            return t;
        }

        public InfoTable this[string name] => ReturnObject(name);

        /// <summary>Reads the schema through an open connection.</summary>
        public static InfoTables GetShema(DbConnection connection)
        {
            var rc = new InfoTables();
            using (DbCommand cmd = connection.CreateCommand())
            {
                // current_schemas(false) keeps the schemas of the search path, leaving out the
                // implicit ones such as pg_catalog.
                cmd.CommandText =
                    "SELECT c.table_name, c.column_name, c.data_type, c.character_maximum_length, c.numeric_precision, c.numeric_scale, c.is_nullable, c.ordinal_position, t.table_type " +
                    "FROM information_schema.columns c JOIN information_schema.tables t ON t.table_schema = c.table_schema AND t.table_name = c.table_name " +
                    "WHERE c.table_schema = ANY (current_schemas(false)) ORDER BY c.table_name, c.ordinal_position";
                using (DbDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string tname = r.GetString(0);
                        InfoTable t = rc.ReturnObject(tname);
                        if (t == null)
                        {
                            // The view flag is read only from a table's first row; table_type
                            // "VIEW" marks a view, any other value a table.
                            t = new InfoTable(tname, r.GetString(8) == "VIEW");
                            rc.Add(t);
                        }
                        // Null size, precision or scale columns pass as null so that
                        // DescriptionChamp applies its defaults; is_nullable "YES" gives true.
                        t.Champs.Add(new DescriptionChamp(
                            r.GetString(1),
                            r.GetString(2),
                            r.IsDBNull(3) ? (int?)null : Convert.ToInt32(r.GetValue(3)),
                            r.IsDBNull(4) ? (int?)null : Convert.ToInt32(r.GetValue(4)),
                            r.IsDBNull(5) ? (int?)null : Convert.ToInt32(r.GetValue(5)),
                            r.GetString(6) == "YES"));
                    }
                }
            }
            return rc;
        }
    }
}
