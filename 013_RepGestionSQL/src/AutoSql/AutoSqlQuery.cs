/*
 * Builds SQL SELECT text for IAutoSql types and maps result rows back into objects. The static
 * constructor, run once per T, gathers column expressions from members marked with
 * AutoSqlAttribute, flattening nested IAutoSql members under "Name__" prefixes. It then expands
 * @tags between those expressions, picks the key columns and looks up the registered mapper. Each
 * instance parses table aliases from its FROM text and precomputes the select list. BuildQuery
 * assembles the clauses and passes the whole text through ResolveQuery, which expands @tags,
 * macros and {table} alias placeholders. Fetch and Fill read rows through the shared mapper with
 * the instance prefix, then call the optional extra-column callback.
 */
using RepGestionSQL.AutoSql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;


namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Static members are per closed type: every AutoSqlQuery&lt;T&gt; with the same T shares the
    /// attribute map, key and mapper, while aliases, prefix, custom macros and clause texts belong
    /// to one instance.
    /// </summary>
    public class AutoSqlQuery<T> where T : IAutoSql
    {
        private static AutoSqlIMapper<T> _Mapper;
        private static string[] _PrimaryKey;
        /// <summary>
        /// Maps a flattened member path, such as City or Addr__City for a member City inside an
        /// IAutoSql member Addr, to its attribute; the attribute's Field holds the SQL expression
        /// selected for that path.
        /// </summary>
        private static Dictionary<string, AutoSqlAttribute> _Attributes;
        private static bool _HaveAggregate = false;
        private Dictionary<string, string> _CustomMacro;
        public string[] PrimaryKey { get { return _PrimaryKey; } }
        public bool HaveAggregat { get { return _HaveAggregate; } }

        static AutoSqlQuery()
        {
            // Get attributes
            _Attributes = new Dictionary<string, AutoSqlAttribute>();
            FillAttributesFromType(_Attributes, null, typeof(T), "");
            if (_Attributes.Count == 0)
            {
                throw new Exception(string.Format("Objet {0} non compatible avec AutoSqlQuery : aucune propriété mappée", typeof(T).FullName));
            }

            // Resolve fields
            bool modif = true;
            // Full passes repeat until no Field changes, so a field written as @Other still gets
            // Other's final expression when Other held tags itself on the first pass; custom macro
            // tags stay for ResolveQuery.
            while (modif)
            {
                modif = false;
                foreach (KeyValuePair<string, AutoSqlAttribute> attr in _Attributes)
                {
                    string oldField = attr.Value.Field;
                    attr.Value.Field = ReplaceTags(attr.Value.Field);
                    modif = modif || (attr.Value.Field != oldField);
                }
            }

            // Get key
            List<string> key = new List<string>();
            string keyAlt = null;
            foreach (KeyValuePair<string, AutoSqlAttribute> attr in _Attributes)
            {
                // Only top-level members can be key parts: a path like Addr__Id contains the
                // nesting separator and is skipped even when marked PK.
                if (attr.Value.PK && !attr.Key.Contains("__"))
                {
                    key.Add(attr.Key);
                }
                else if (keyAlt == null)
                {
                    // keyAlt ends as the first enumerated entry not taken as a key part.
                    keyAlt = attr.Key;
                }
                if (attr.Value.Aggregate)
                {
                    _HaveAggregate = true;
                }
            }
            // The map is non-empty here, so whenever no key part was found every entry went to the
            // else branch and keyAlt is set; that single entry becomes the key.
            if (key.Count == 0)
            {
                key.Add(keyAlt);
            }
            _PrimaryKey = key.ToArray();

            // Get global mapper
            _Mapper = MapperCollection.GetMapper(typeof(T)) as AutoSqlIMapper<T>;
            // An object of another type than AutoSqlIMapper<T> also yields null through the as
            // cast and throws here.
            if (_Mapper == null)
            {
                throw new Exception(string.Format("Mapper pour les objets de type {0} non trouvé !", typeof(T).FullName));
            }
        }

        /// <summary>
        /// Lets a containing member pass text to its children: with parent Arg1 "a2", a child Field
        /// "[_arg1].nom" becomes "a2.nom". At root level, or when the parent has no Arg1, the
        /// attribute is returned unchanged.
        /// </summary>
        private static AutoSqlAttribute ReplaceArgs(AutoSqlAttribute parentAttr, AutoSqlAttribute attribute)
        {
            if (parentAttr != null && attribute != null && parentAttr.Arg1 != null)
            {
                attribute.Field = attribute.Field.Replace("[_arg1]", parentAttr.Arg1);
            }
            return attribute;
        }

        /// <summary>
        /// Example: GetPrefix("Client__", "Addr") gives "Client__Addr__", so a member City two
        /// levels down is keyed Client__Addr__City.
        /// </summary>
        private static string GetPrefix(string originalPrefix, string propName)
        {
            return originalPrefix + propName + "__";
        }

        private static void FillAttributesFromType(Dictionary<string, AutoSqlAttribute> attributes, AutoSqlAttribute parentAttr, Type type, string prefix)
        {
            foreach (PropertyInfo field in type.GetProperties())
            {
                AutoSqlAttribute attr = (AutoSqlAttribute)field.GetCustomAttribute(typeof(AutoSqlAttribute));
                if (attr != null)
                {
                    // A member whose type implements IAutoSql is not a column itself; its marked
                    // members are added under the extended prefix, with its own attribute as
                    // parent for ReplaceArgs.
                    if (field.PropertyType.GetInterfaces().Contains(typeof(IAutoSql)))
                    {
                        FillAttributesFromType(attributes, attr, field.PropertyType, GetPrefix(prefix, field.Name));
                    }
                    else
                    {
                        _Attributes[prefix + field.Name] = ReplaceArgs(parentAttr, attr);
                    }
                }
            }


            // Public fields are treated like public properties and are scanned after them.
            foreach (FieldInfo field in type.GetFields())
            {
                AutoSqlAttribute attr = (AutoSqlAttribute)field.GetCustomAttribute(typeof(AutoSqlAttribute));
                if (attr != null)
                {
                    if (field.FieldType.GetInterfaces().Contains(typeof(IAutoSql)))
                    {
                        FillAttributesFromType(attributes, attr, field.FieldType, GetPrefix(prefix, field.Name));
                    }
                    else
                    {
                        _Attributes[prefix + field.Name] = ReplaceArgs(parentAttr, attr);
                    }
                }
            }
        }

        /// <summary>
        /// Empty or null text gives "". customMacros is only passed from ResolveQuery; the static
        /// constructor resolves fields against attributes alone.
        /// </summary>
        private static string ReplaceTags(string sqlTxt, Dictionary<string, string> customMacros = null)
        {
            if (sqlTxt == null || sqlTxt.Length == 0)
            {
                return "";
            }

            Dictionary<string, AutoSqlAttribute> attrs = _Attributes;
            // Group 1 is the optional alphanumeric name and group 2 an optional parenthesised
            // argument list without a closing parenthesis; a doubled @@ is consumed the same way.
            // IgnoreCase affects only matching, and attribute and custom macro lookups stay
            // case-sensitive.
            Regex stringRegex = new Regex(@"@@?([a-z0-9]+)?(\([^\)]+\)){0,1}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            int modifs = 1;
            // Passes repeat while the previous one replaced something, so expanded text containing
            // further tags is expanded too.
            while (modifs > 0)
            {
                modifs = 0;
                sqlTxt = stringRegex.Replace(sqlTxt, m =>
                {
                    Group fieldName = m.Groups[1];
                    Group args = m.Groups[2];
                    // A tag with arguments is only a macro call: when TryGet finds nothing, the
                    // whole match is kept, even if its name is an attribute key.
                    if (args.Success)
                    {
                        String macro = AutoSqlQueryMacros.TryGet(fieldName.Value);
                        if (macro != null)
                        {
                            modifs++;
                            // Example: "@m(x,y)" with macro text "f({0},{1})" gives "f(x,y)".
                            // Arguments are not trimmed, so "(x, y)" passes " y" as the second
                            // one.
                            string[] sArgs = args.Value.Substring(1, args.Value.Length - 2).Split(',');
                            return string.Format(macro, sArgs);
                        }
                    }
                    else
                    {
                        // Attribute keys take precedence over a custom macro of the same name.
                        if (attrs.ContainsKey(fieldName.Value))
                        {
                            modifs++;
                            return attrs[fieldName.Value].Field;
                        }
                        if (customMacros != null && customMacros.ContainsKey(fieldName.Value))
                        {
                            modifs++;
                            return customMacros[fieldName.Value];
                        }
                    }
                    return m.Value;
                });
            }

            return sqlTxt;
        }

        /// <summary>
        /// Lowercased table name to alias, read from the FROM text. ResolveQuery turns "{table}"
        /// into that alias.
        /// </summary>
        private Dictionary<string, string> _Aliases = new Dictionary<string, string>();
        public string Distinct { get; private set; }
        public string Select { get; set; }
        public string From { get; set; }
        public string Where { get; set; }
        public string Having { get; set; }
        public string GroupBy { get; set; }
        public string OrderBy { get; set; }
        /// <summary>
        /// Extra select text appended after the mapped columns. The mapper does not read it;
        /// AddFuncColonne receives the reader after mapping.
        /// </summary>
        public string AddColonne { get; set; }
        public delegate void AddColonneDelegate(T obj, IDataReader reader);
        public AddColonneDelegate AddFuncColonne { get; set; }
        /// <summary>
        /// Prepended to every column alias in the select list and passed to the mapper, so both
        /// sides use the same column names.
        /// </summary>
        private readonly string _Prefix;

        public AutoSqlQuery(string from, string where = null, string orderBy = null, string groupBy = null, string prefix = "", string distinct = null, string addColonne = null, AddColonneDelegate addFuncColonne = null)
        {
            // Example: "Client c LEFT JOIN Addr a ON (a.id = c.id)" becomes "client c ,addr a on
            // (a.id = c.id)" after the join rewrite. Removing the condition leaves "client c ,addr
            // a ", giving aliases client→c and addr→a.
            string ffrom = from.ToLower().Replace(" as ", " ");
            ffrom = new Regex(@"(left|right|inner|outer|)[ ]*(join)[ ]*").Replace(ffrom, ",");
            // Only parenthesised join conditions are removed; an ON clause without parentheses
            // leaves extra words, so that item gets no alias.
            ffrom = new Regex(@"(using|on)[ ]*\(.*?\)").Replace(ffrom, "");
            foreach (string item in ffrom.ToLower().Split(','))
            {
                string fdef = item.Trim();
                if (fdef != "")
                {
                    string[] parts = fdef.Split(' ');
                    // Only items reduced to exactly a table and an alias become entries; a bare
                    // table name is ignored.
                    if (parts.Length == 2)
                    {
                        _Aliases[parts[0].Trim()] = parts[1].Trim();
                    }
                }
            }
            _Prefix = prefix;
            Distinct = distinct;
            // GetSelect calls ResolveQuery, so the aliases, _Prefix and Distinct must already be
            // set. Custom macros added later are missing from Select, but BuildQuery resolves the
            // whole text again.
            Select = GetSelect();
            // From is kept as written; only the alias parsing used a lowercased copy.
            From = from;
            Where = where;
            OrderBy = orderBy;
            GroupBy = groupBy;
            AddColonne = addColonne;
            AddFuncColonne = addFuncColonne;
        }
        /// <summary>
        /// Expects an unprefixed member path such as Addr__City, not the prefixed column alias.
        /// </summary>
        public bool ColumnsAliasExists(string alias)
        {
            return _Attributes.ContainsKey(alias);
        }
        public void SetCustomMacro(string name, string value)
        {
            if (_CustomMacro == null)
            {
                _CustomMacro = new Dictionary<string, string>();
            }
            _CustomMacro[name] = value;
        }

        /// <summary>
        /// Example: Field "c.nom", key "Nom" and prefix "x_" give "c.nom AS x_Nom", with entries
        /// separated by ", " and the trailing separator removed.
        /// </summary>
        private void BuildSelect(StringBuilder selectFields)
        {
            foreach (KeyValuePair<string, AutoSqlAttribute> attr in _Attributes)
            {
                selectFields.Append(attr.Value.Field);
                selectFields.Append(" AS ");
                selectFields.Append(_Prefix);
                selectFields.Append(attr.Key);
                selectFields.Append(", ");
            }
            if (_Attributes.Count > 0)
            {
                selectFields.Remove(selectFields.Length - 2, 2);
            }
        }
        public string GetSelect()
        {
            StringBuilder sb = new StringBuilder();
            // Null adds nothing, an empty string adds plain DISTINCT, and any other value becomes
            // the expression list of DISTINCT ON.
            if (Distinct != null)
            {
                if (Distinct == "")
                {
                    sb.Append("DISTINCT ");
                }
                else
                {
                    sb.Append("DISTINCT ON (");
                    sb.Append(Distinct);
                    sb.Append(") ");
                }
            }
            BuildSelect(sb);
            return ResolveQuery(sb.ToString());
        }
        /// <summary>
        /// Tags are expanded before aliases, so "{table}" placeholders brought in by expanded
        /// fields or macros are also replaced.
        /// </summary>
        public string ResolveQuery(string query)
        {
            StringBuilder newQuery = new StringBuilder(ReplaceTags(query, _CustomMacro));
            foreach (KeyValuePair<string, string> alias in _Aliases)
            {
                newQuery.Replace("{" + alias.Key + "}", alias.Value);
            }
            return newQuery.ToString();
        }
        /// <summary>
        /// A non-null replacement list replaces the matching property outright. Its non-blank items
        /// are parenthesised and joined with AND, while order items are joined with ", "
        /// unparenthesised. For example, ["a=1", "b=2 OR c=3"] gives "WHERE (a=1) AND (b=2 OR
        /// c=3)". A list of only blank items drops the clause even when the property is set. The
        /// final ResolveQuery also expands tags and aliases in FROM, WHERE and the other clauses.
        /// </summary>
        public string BuildQuery(IEnumerable<string> replaceWhere = null, IEnumerable<string> replaceOrderBy = null, IEnumerable<string> replaceHaving = null)
        {
            StringBuilder builder = new StringBuilder();

            // SELECT
            builder.Append("SELECT ");
            builder.Append(Select);
            if (AddColonne != null)
            {
                builder.Append(", ");
                builder.Append(AddColonne);
            }

            // FROM
            builder.Append(" FROM ");
            builder.Append(From);

            // WHERE
            List<string> wheres = new List<string>();
            if (replaceWhere != null)
            {
                foreach (string item in replaceWhere)
                {
                    if (item != null && item.Trim() != "")
                    {
                        wheres.Add("(" + item + ")");
                    }
                }
            }
            else if (Where != null && Where != "")
            {
                wheres.Add(Where);
            }
            string where = string.Join(" AND ", wheres);
            if (where != "")
            {
                builder.Append(" WHERE ");
                builder.Append(where);
            }

            // GROUP BY
            if (GroupBy != null && GroupBy != "")
            {
                builder.Append(" GROUP BY ");
                builder.Append(GroupBy);
            }

            // Having
            List<string> havings = new List<string>();
            if (replaceHaving != null)
            {
                foreach (string item in replaceHaving)
                {
                    if (item != null && item.Trim() != "")
                    {
                        havings.Add("(" + item + ")");
                    }
                }
            }
            else if (Having != null && Having != "")
            {
                havings.Add(Having);
            }
            string having = string.Join(" AND ", havings);
            if (having != "")
            {
                builder.Append(" HAVING ");
                builder.Append(having);
            }

            // ORDER BY
            List<string> orders = new List<string>();
            if (replaceOrderBy != null)
            {
                foreach (string item in replaceOrderBy)
                {
                    if (item != null && item.Trim() != "")
                    {
                        orders.Add(item);
                    }
                }
            }
            else if (OrderBy != null && OrderBy != "")
            {
                orders.Add(OrderBy);
            }
            string orderby = string.Join(", ", orders);
            if (orderby != "")
            {
                builder.Append(" ORDER BY ");
                builder.Append(orderby);
            }

            // Finalize
            return ResolveQuery(builder.ToString());
        }
        /// <summary>
        /// Builds a new object from the current row using the shared mapper and this instance's
        /// prefix.
        /// </summary>
        public T Fetch(IDataReader dbReader)
        {
            T obj = _Mapper.Map(dbReader, _Prefix);
            if (AddFuncColonne != null)
            {
                // Runs after mapping, so the callback sees the mapped object and can add or
                // overwrite values from extra columns.
                AddFuncColonne(obj, dbReader);
            }
            return obj;
        }
        /// <summary>
        /// Same as Fetch, but writes the current row into an existing object.
        /// </summary>
        public void Fill(T obj, IDataReader dbReader)
        {
            _Mapper.Map(obj, dbReader, _Prefix);
            if (AddFuncColonne != null)
            {
                AddFuncColonne(obj, dbReader);
            }
        }
    }
}
