/*
 * Loads product sizes from the libtaille table as paged results in two shapes: one keyed by the
 * upper-cased name and one keyed by the name as stored. Both loaders build an AutoSqlQuery whose
 * MAX and MIN columns combine the rows for a name. They optionally limit names through FiltreNoms,
 * add a HAVING condition when a since-date is given, and pass the query and pager to
 * PagedQuery.RunAsync.
 */
using LoadResources;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL.AutoSql;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WebServiceCore.SQL;

namespace norteRo.Metier.BaseSetup
{
    public class MetierTaille
    {
        #region Constructeur / Destructeur

        public MetierTaille()
        {
        }

        #endregion

        /// <summary>
        /// The names of a filter of quoted names ("'S','L''X'") written again as literals for IN (...);
        /// text outside the quotes is dropped, and a filter with no name matches nothing (NULL).
        /// </summary>
        private static string FiltreNoms(string filtreNomTaille)
        {
            List<string> noms = new List<string>();
            // Each match is one quoted name, and a doubled quote inside it stays part of the name.
            // For "'S','L''X'" the groups are S and L''X, which unescape to S and L'X.
            foreach (Match m in Regex.Matches(filtreNomTaille, "'((?:[^']|'')*)'"))
                noms.Add(m.Groups[1].Value.Replace("''", "'"));
            return StringSQL.GenerationINCote(noms);
        }

        #region Classes de type WebConnect

        [Description("Taille de produits")]
        public class ApiRFIDTaille : IAutoSql
        {
            /// <summary>
            /// Upper-casing the key means names that differ only in case form a single row. Their
            /// dates and flags are then merged by the aggregates below.
            /// </summary>
            [AutoSqlAttribute("UPPER({libtaille}.libelle)", "Nom", PK = true)]
            public string Nom;

            [AutoSqlAttribute("MAX({libtaille}.t_lastmodif)", "Date de la dernière modification de cette taille", Aggregate = true)]
            public DateTime DerniereModification;

            /// <summary>
            /// MIN makes the merged row true only when every row sharing the name is marked.
            /// </summary>
            [AutoSqlAttribute("MIN({libtaille}.quarantaine)", "Vrai si la taille ne doit plus être utilisée", Aggregate = true)]
            public bool Quarantaine;

            public static async Task<PagedResult<ApiRFIDTaille>> LoadAsync(ContexteMetier ctx, string filtreNomTaille, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                var query = new AutoSqlQuery<ApiRFIDTaille>(
                    from: "libtaille t",
                    where: filtreNomTaille == null ? null : $"@@Nom IN ({FiltreNoms(filtreNomTaille)})",
                    orderBy: "@@Nom"
                );

                if (depuisDerniereModification.HasValue)
                {
                    // The date is an aggregate, so it can only be tested after grouping. A name is
                    // kept when its latest change is at or after the given moment, written in the
                    // sortable universal "u" pattern.
                    query.Having = $"@@DerniereModification >= '{depuisDerniereModification.Value.ToString("u")}'";
                }

                // A null pager is passed through unchanged to RunAsync.
                return await PagedQuery<ApiRFIDTaille>.RunAsync(ctx, query, pager).ConfigureAwait(false);
            }
        }

        [Description("Taille de produits")]
        public class WebConnectTaille : IAutoSql
        {
            /// <summary>
            /// Unlike ApiRFIDTaille, the key is the name as stored, so case variants stay separate
            /// rows.
            /// </summary>
            [AutoSqlAttribute("{libtaille}.libelle", "Nom", PK = true)]
            public string Nom;

            [AutoSqlAttribute("MAX({libtaille}.t_lastmodif)", "Date de la dernière modification de cette taille", Aggregate = true)]
            public DateTime DerniereModification;

            [AutoSqlAttribute("MIN({libtaille}.quarantaine)", "Vrai si la taille ne doit plus être utilisée", Aggregate = true)]
            public bool Quarantaine;

            /// <summary>
            /// The noSite argument does not enter the query built here.
            /// </summary>
            public static async Task<PagedResult<WebConnectTaille>> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNomTaille, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                var query = new AutoSqlQuery<WebConnectTaille>(
                    from: "libtaille t",
                    where: filtreNomTaille == null ? null : $"@@Nom IN ({FiltreNoms(filtreNomTaille)})",
                    orderBy: "@@Nom"
                );

                if (depuisDerniereModification.HasValue)
                {
                    query.Having = $"@@DerniereModification >= '{depuisDerniereModification.Value.ToString("u")}'";
                }

                return await PagedQuery<WebConnectTaille>.RunAsync(ctx, query, pager).ConfigureAwait(false);
            }
        }

        #endregion
    }
}
