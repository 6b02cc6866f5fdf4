/*
 * Builds a SELECT statement from lists of select and order-by expressions plus free-text FROM,
 * WHERE, HAVING and filter clauses. Each expression is classed as aggregate, constant or neither
 * when it is added. The select, order-by and group-by texts are cached on first read and cleared
 * by Invalidate, which every list change calls. Query assembles the clauses on each read, and
 * GROUP BY is derived from the field classes whenever a select expression is an aggregate.
 */
using System.Text.RegularExpressions;
using LoadResources;
using TemplateObjet.API;

namespace RepGestionSQL
{
    public class SQLSelectQuery : SQLQuery
    {	

        public static string[] Aggregates = new[] {
			"avg", "min", "max", "count", "array_accum", "bit_and", "bit_or", "bool_and", "bool_or", "every", "stddev", "sum", "variance",
			"dcount"
		};



		/// <summary>
		/// Filled once from Aggregates in the static constructor; later changes to the public array
		/// are not seen here.
		/// </summary>
		private static System.Collections.Concurrent.ConcurrentDictionary<string, bool> _CacheAggregates
			= new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
		static SQLSelectQuery()
		{
			foreach(var agg in Aggregates)
				_CacheAggregates.TryAdd(agg, true);
		}





        /// <summary>
        /// Holds one expression's text and its classification, computed once in the constructor.
        /// </summary>
        private struct field
        {
            public string FieldName;

            public field(string FieldName)
            {
                this.FieldName = FieldName;

				IsAggregate = false;
				IsConstant = false;

				// Lowercased, then leading newlines, spaces and parentheses are stripped in that
				// order, twice, so "(select ..." or "( sum(" can be recognised.
				var trimLow = FieldName.ToLower()
					.TrimStart('\n').TrimStart(' ').TrimStart('(')
					.TrimStart('\n').TrimStart(' ').TrimStart('(');


				// Eviter les strings qui pourraient générer des faux positifs
				var reString = new Regex("'([^']*)'", RegexOptions.Compiled);
				// Escaped quotes are removed first, then every quoted literal, so a word followed
				// by "(" inside a string is not taken for a function call.
				trimLow = reString.Replace(trimLow.Replace("\\'", ""), "");

				// Subqueries skip the function scan. An expression with a call is an aggregate as
				// soon as one called name is in the aggregate set, and neither aggregate nor
				// constant if none is; "coalesce(sum(t.x),0)" is an aggregate, "upper(t.name)" is
				// neither.
				if (!trimLow.StartsWith("select ") && trimLow.Contains("("))
				{
					var reFunc = new Regex("(?<funcname>[a-z0-9]+)\\(", RegexOptions.Compiled);
					bool found = false;
					foreach (var f1 in reFunc.Matches(trimLow))
					{
						found = true;
						var func = ((Match) f1).Groups["funcname"].Value;
						if (_CacheAggregates.ContainsKey(func))
						{
							IsAggregate = true;
							return;
						}
					}

					if(found)
						return;
				}


				// Consiedèrer une constante si pas de références à des objets ???
				if (!trimLow.Contains("."))
				{
					// Without a dot the text counts as constant: "null", "42", "'abc'" (empty
					// after literal removal), an unqualified name like "total", or a subquery such
					// as "(select count(*) from t)".
					IsConstant = true;
				}
            }

			public readonly bool IsAggregate;
			public readonly bool IsConstant;

        }
        private string _SelectClause;
        public string _OrderByClause;
        private string _GroupByClause;
		public object Tag;

        private readonly System.Collections.Generic.List<field> _SelectFields = new System.Collections.Generic.List<field>();
        private readonly System.Collections.Generic.List<field> _OrderFields = new System.Collections.Generic.List<field>();

		/// <summary>
		/// Each separator ends with a line break and only its ", " is removed, so "a" and "b" give
		/// newline, "a, ", newline, "b", newline; an empty list gives just a newline.
		/// </summary>
		public string SelectClause
		{
			get
			{
				if (_SelectClause == null)
				{
					var buff = new System.Text.StringBuilder();
					foreach (field f in _SelectFields)
					{
						buff.AppendLine(", ");
						buff.Append(f.FieldName);
					}
					if (buff.Length > 0)
						buff.Remove(0, 2);
					buff.AppendLine();
					_SelectClause = buff.ToString();
				}
				return _SelectClause.ToString();
			}
		}

		public override string Query
		{
			get
			{

				var buff = new System.Text.StringBuilder();
				buff.Append("SELECT ");
				buff.Append(SelectClause);
				buff.Append(" FROM ");
				buff.Append(FromClause);
				var whre = new System.Text.StringBuilder();
				// Each non-empty condition is wrapped in parentheses and joined with AND, e.g. "
				// WHERE (a=1) AND (b=2)"; the WHERE keyword is left out when all three are empty.
				if (WhereClause != "")
				{
					if (whre.Length > 0)
						whre.Append(" AND ");
					whre.Append("(");
					whre.Append(WhereClause);
					whre.Append(")");
				}
				if (SecondWhereClause != "")
				{
					if (whre.Length > 0)
						whre.Append(" AND ");
					whre.Append("(");
					whre.Append(SecondWhereClause);
					whre.Append(")");
				}
				if (FiltersClause != "")
				{
					if (whre.Length > 0)
						whre.Append(" AND ");
					whre.Append("(");
					whre.Append(FiltersClause);
					whre.Append(")");
				}
				if (whre.Length > 0)
				{
					buff.Append(" WHERE ");
					buff.Append(whre);
					buff.AppendLine();
				}
				if (GroupByClause != "")
				{
					buff.Append(" GROUP BY ");
					buff.Append(GroupByClause);
				}
				if (HavingClause != "")
				{
					buff.Append(" HAVING ");
					buff.Append(HavingClause);
				}
				if (OrderByClause != "")
				{
					buff.Append(" ORDER BY ");
					buff.Append(OrderByClause);

				}

				return buff.ToString();

			}
		}



		public string FromClause = "";
        public string HavingClause = "";
        /// <summary>
        /// Cached comma-separated list of the order expressions; a value assigned directly to the
        /// public _OrderByClause is returned instead until the next Invalidate.
        /// </summary>
        public string OrderByClause
        {
            get
            {
                if (_OrderByClause == null)
                {
                    var buff = new System.Text.StringBuilder();
                    foreach (field f in _OrderFields)
                    {
                        buff.Append(", ");
                        buff.Append(f.FieldName);
                    }
                    if (buff.Length > 0) buff.Remove(0, 2);
                    _OrderByClause = buff.ToString();
                }
                return _OrderByClause.ToString();
            }
        }

        /// <summary>
        /// Empty unless some select expression is an aggregate. It then lists the select
        /// expressions that are neither aggregate nor constant, followed by order expressions whose
        /// trimmed lowercase text is not already present; select "t.a", "sum(t.b)" with order
        /// "t.c", "T.a " gives "t.a, t.c".
        /// </summary>
        public string GroupByClause
        {
            get
            {
                if (_GroupByClause == null)
                {
                    _GroupByClause = "";
                    bool foundAggregate = false;

                    
                    foreach (field f in _SelectFields)
                        if (f.IsAggregate)
                        {
                            foundAggregate = true;
                            break;
                        }

                    if (foundAggregate)
                    {
                        var buff = new System.Text.StringBuilder();

                        var Dejas = new System.Collections.Generic.Dictionary<string, field>();
                        foreach (field f in _SelectFields)
                        {
                            var lower = f.FieldName.Trim().ToLower(); // 'select ...' case

                            if (!Dejas.ContainsKey(lower))
                                Dejas.Add(lower, f);

                            if(!f.IsAggregate && !f.IsConstant)
                            {
	                            buff.Append(", ");
	                            buff.Append(f.FieldName);
                            }
                        }

                        foreach (field f in _OrderFields)
                        {
                            var lower = f.FieldName.Trim().ToLower(); // 'select ...' case
                            if (!Dejas.ContainsKey(lower))
                            {
                                Dejas.Add(lower, f);
                                if (!f.IsAggregate && !f.IsConstant)
                                {
                                    buff.Append(", ");
                                    buff.Append(f.FieldName);
                                }
                            }
                        }

                        if (foundAggregate && buff.Length > 0)
                            _GroupByClause = buff.Remove(0, 2).ToString();

                    }
                }
                return _GroupByClause;
            }
        }

        public SQLSelectQuery(int UID)
            : base(UID, TypeQuery.Query, "")
        {
        }


        /// <summary>
        /// Copies the clauses and order expressions and keeps only aggregate select expressions;
        /// with preservePlacing each other expression becomes "null" so column positions match the
        /// source. Returns null when the source has no select expression. If the copy keeps an
        /// aggregate, its GROUP BY lists the copied order expressions.
        /// </summary>
        public SQLSelectQuery MakeTotalizationQuery(bool preservePlacing = false)
        {
            var rc = new SQLSelectQuery(this.UID);
            rc.HavingClause = HavingClause;
            rc._OrderFields.AddRange(new System.Collections.Generic.List<field>(_OrderFields.ToArray()));
            rc.SecondWhereClause = SecondWhereClause;
            rc.FromClause = FromClause;
            rc.WhereClause = WhereClause;
            rc.Type = Type;
            rc.Tag = Tag;
            rc.FiltersClause = FiltersClause;
            foreach (var f in _SelectFields)
            {
                if (f.IsAggregate)
                {
                    rc.AddSelectField(f.FieldName);
                }
                else if (preservePlacing)
                {
                    rc.AddSelectField("null"); // null as FieldName
                }

            }
            if (_SelectFields.Count > 0)
                return rc;
            return null;
        }


        public void AddSelectField(params string[] Fields)
        {
            foreach (var f in Fields)
                _SelectFields.Add(new field(f));
            Invalidate();
        }
        public void AddOrderByField(params string[] Fields)
        {
            foreach (var f in Fields)
                _OrderFields.Add(new field(f));
            Invalidate();

        }
        public int FieldCounts
        {
            get
            {
                return _SelectFields.Count;
            }
        }
        /// <summary>
        /// An out-of-range index changes nothing, but the caches are still cleared.
        /// </summary>
        public void ReplaceSelectField(int index, string ReplaceWith)
        {
            if (index < _SelectFields.Count && index >= 0)
            {
                _SelectFields[index] = new field(ReplaceWith);
            }
            Invalidate();
        }
        /// <summary>
        /// Returns a new array of the expression texts, so callers cannot alter the list through
        /// it.
        /// </summary>
        public string[] GetSelectFieldsCopy()
        {
            var rc = new string[_SelectFields.Count];
            for (int i = 0; i < rc.Length; i++)
                rc[i] = _SelectFields[i].FieldName;
            return rc;
        }
        public string SecondWhereClause = "";
        public string WhereClause = "";
        public string FiltersClause = "";

        /// <summary>
        /// Must follow any change to the field lists, since the three clause properties otherwise
        /// keep returning their cached text.
        /// </summary>
        public void Invalidate()
        {
            _SelectClause = null;
            _OrderByClause = null;
            _GroupByClause = null;
        }
    }
}
