/*
 * Holds no state of its own and serves only as a container for two AutoSql row descriptions of the
 * groupetheme table. The two classes share the same field mapping: the number as primary key, the
 * label, the last modification time and the quarantine flag. Each has a static LoadAsync that
 * hands the alias "groupetheme t", a number filter, an optional lower bound on the last
 * modification and a pager to WebConnectItem.LoadAsync, which returns a paged result of that row
 * type.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using logger;
using RepGestionBase;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using RepMetier;
using WebServiceCore.SQL;

namespace norteRo.Metier.BaseSetup
{
    public class MetierGroupeThemes
    {
        public MetierGroupeThemes()
        { }

        [Description("Groupe de thèmes de produits")]
        public class ApiRFIDGroupeThemes : IAutoSql
        {
            [AutoSqlAttribute("{groupetheme}.no_groupetheme", "Identifiant du groupe de thèmes de produit", PK = true)]
            public long No;
            [AutoSqlAttribute("{groupetheme}.libelle", "Libellé")]
            public string Nom;
            [AutoSqlAttribute("{groupetheme}.t_lastmodif", "Date de la dernière modification de ce groupe")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{groupetheme}.quarantaine", "Vrai si la marque n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;

            /// <summary>
            /// The string filter selects groups by number, and passing a null date means no lower
            /// bound on the last modification is given.
            /// </summary>
            public static Task<PagedResult<ApiRFIDGroupeThemes>> LoadAsync(ContexteMetier ctx, string filtreNoGroupeThemes,
                DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<ApiRFIDGroupeThemes>(ctx, "groupetheme t", filtreNoGroupeThemes,
                    depuisDerniereModification, pager);
            }
        }

        [Description("Groupe de thèmes de produits")]
        public class WebConnectGroupeThemes : IAutoSql
        {
            [AutoSqlAttribute("{groupetheme}.no_groupetheme", "Identifiant du groupe de thèmes de produit", PK = true)]
            public long No;
            [AutoSqlAttribute("{groupetheme}.libelle", "Libellé")]
            public string Nom;
            [AutoSqlAttribute("{groupetheme}.t_lastmodif", "Date de la dernière modification de ce groupe")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{groupetheme}.quarantaine", "Vrai si la marque n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;

            /// <summary>
            /// Same query as the RFID variant, typed for the web connector; it also accepts a site
            /// number.
            /// </summary>
            public static Task<PagedResult<WebConnectGroupeThemes>> LoadAsync(ContexteMetier ctx, long? noSite,
                string filtreNoGroupeThemes, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectGroupeThemes>(ctx, "groupetheme t", filtreNoGroupeThemes,
                    depuisDerniereModification, pager);
            }
        }
    }
}
