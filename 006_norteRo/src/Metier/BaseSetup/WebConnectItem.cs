/*
 * Runs paged AutoSql loads for the category result classes. LoadAsync turns an optional
 * modified-since date and a list of numbers into filter clauses joined with AND. It then lets the
 * caller adjust the built query before PagedQuery executes it with the pager.
 */
using RepGestionBase;
using RepGestionSQL.AutoSql;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WebServiceCore.SQL;

namespace norteRo.Metier.BaseSetup
{
    public static class WebConnectItem
    {
        internal delegate void OnQueryCallback<T>(AutoSqlQuery<T> query) where T : IAutoSql;

        internal static async Task<PagedResult<T>> LoadAsync<T>(ContexteMetier ctx, string fromSQL, string filtreNo, DateTime? depuisDerniereModification = null, PagerConfig pager = null, List<string> filters = null, string groupBy = null, OnQueryCallback<T> queryCallback = null) where T : IAutoSql
        {
            // A list passed in by the caller is appended to in place.
            filters = (filters ?? new List<string>());
            if (depuisDerniereModification.HasValue)
                filters.Add($"@@DerniereModification >= '{depuisDerniereModification.Value.ToString("u")}'");

            if (filtreNo != null)
                filters.Add($"@@No IN ({FiltreNumerique(filtreNo)})");

            var sqlQuery = new AutoSqlQuery<T>(fromSQL, string.Join(" AND ", filters), groupBy: groupBy);

            // The callback sees the finished query, with its filters, just before it runs.
            queryCallback?.Invoke(sqlQuery);

            return await PagedQuery<T>.RunAsync(ctx, sqlQuery, pager).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps only the parts that parse as long, so "3, x,12" gives "3,12", while "a,b" gives
        /// NULL and IN (NULL) selects no row.
        /// </summary>
        private static string FiltreNumerique(string filtreNo)
        {
            List<string> nos = new List<string>();
            foreach (string part in filtreNo.Split(','))
            {
                long no;
                if (long.TryParse(part.Trim(), out no))
                    nos.Add(no.ToString());
            }
            return nos.Count > 0 ? string.Join(",", nos) : "NULL";
        }
    }
}
