using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RepGestionBase;
using RepGestionSQL.AutoSql;

namespace WebServiceCore.SQL
{
    /// <summary>
    /// Runs an AutoSqlQuery one page at a time: order from PagerConfig.Sort (property names, '-'
    /// for descending; the primary key otherwise), LIMIT/OFFSET from the page, and the total
    /// count when asked.
    /// </summary>
    public static partial class PagedQuery<T> where T : IAutoSql
    {
        public static PagedResult<T> Run(ContexteMetier ctx, AutoSqlQuery<T> query, PagerConfig pager = null)
        {
            if (pager == null)
                pager = new PagerConfig();
            PagedResult<T> result = new PagedResult<T> { Page = pager.Page, Nb = pager.Nb };
            // With aggregated columns (MAX(...), Aggregate = true) the rows are grouped by the key
            // columns.
            if (query.HaveAggregat && string.IsNullOrEmpty(query.GroupBy))
                query.GroupBy = string.Join(", ", query.PrimaryKey.Where(k => k != null).Select(k => "@" + k));

            string sql = query.BuildQuery(null, OrderBy(query, pager.Sort));
            if (pager.Nb > 0)
                // One row more than the page tells whether rows follow.
                sql += " LIMIT " + (pager.Nb + 1) + " OFFSET " + ((long)pager.Page * pager.Nb);

            ctx.SQLReader(sql, r =>
            {
                if (pager.Nb <= 0 || result.Items.Count < pager.Nb)
                    result.Items.Add(query.Fetch(r.DataReader));
                else
                    result.HasMore = true;
            });

            if (pager.TI)
            {
                object total = ctx.SQLReader("SELECT count(*) FROM (" + query.BuildQuery() + ") AS paged");
                result.TotalItems = total == null || total is DBNull ? 0 : Convert.ToInt64(total);
            }
            return result;
        }

        public static Task<PagedResult<T>> RunAsync(ContexteMetier ctx, AutoSqlQuery<T> query, PagerConfig pager = null)
        {
            return Task.Run(() => Run(ctx, query, pager));
        }

        /// <summary>
        /// "+A,-B" gives "@A ASC", "@B DESC" (the macros of the query give the columns); with no
        /// sort, the order given to the query or else its primary key.
        /// </summary>
        private static IEnumerable<string> OrderBy(AutoSqlQuery<T> query, string sort)
        {
            List<string> orders = new List<string>();
            if (!string.IsNullOrWhiteSpace(sort))
            {
                foreach (string part in sort.Split(','))
                {
                    string name = part.Trim();
                    bool desc = name.StartsWith("-");
                    name = name.TrimStart('+', '-').Trim();
                    if (name == "")
                        continue;
                    if (!query.ColumnsAliasExists(name))
                        throw new ArgumentException(string.Format("Tri impossible sur {0} : propriété inconnue", name));
                    orders.Add("@" + name + (desc ? " DESC" : " ASC"));
                }
            }
            if (orders.Count > 0)
                return orders;
            if (!string.IsNullOrEmpty(query.OrderBy))
                return null;
            foreach (string key in query.PrimaryKey)
                if (key != null && !query.HaveAggregat)
                    orders.Add("@" + key);
            return orders;
        }
    }
}
