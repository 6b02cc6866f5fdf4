/*
 * Records one table in a query's FROM list with its alias and position; the name is lowercased on
 * construction and rendered as table AS alias.
 */
using System;
using System.ComponentModel.Design;
using TemplateObjet;

namespace Filters.Extractor
{
    public class TableFromQuery
    {
        public readonly string Table;
        public string Alias;
        public readonly int Order;

        internal TableFromQuery(String t, String a, int o)
        {
            this.Table = t.ToLower();
            this.Alias = a;
            this.Order = o;
        }

        public override string ToString()
        {
            return this.Table + " AS " + this.Alias;
        }
    }
}
