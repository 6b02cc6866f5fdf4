using System;
using System.Threading.Tasks;
using RepGestionSQL.AutoSql;
using RepGestionBase;
using System.ComponentModel;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Thèmes de produits
    /// </summary>
    public class MetierTheme
    {
        /// <summary>
        /// Thème, version pour ApiRFID-mobile
        /// </summary>
        [Description("Thème de produits")]
        public class ApiRFIDTheme : IAutoSql
        {
            /// <summary>
            /// Numéro d'identification du terme (unique)
            /// </summary>
            [AutoSql("{theme}.no_theme", "Numéro d'identification du terme (unique)", PK = true)]
            public long No;

            /// <summary>
            /// Identifiant du groupe de thèmes auquel ce thème appartient
            /// </summary>
            [AutoSql("{theme}.no_groupetheme", "Identifiant du groupe de thèmes auquel ce thème appartient")]
            public long GroupeNo;

            /// <summary>
            /// Thème
            /// </summary>
            [AutoSql("{theme}.libelle", "Thème")]
            public string Nom;

            /// <summary>
            /// Date de la dernière modification de ce thème
            /// </summary>
            [AutoSql("{theme}.t_lastmodif", "Date de la dernière modification de ce thème")]
            public DateTime DerniereModification;

            /// <summary>
            /// Vrai si la marque n'est plus utilisée et sera supprimée à terme
            /// </summary>
            [AutoSql("{theme}.quarantaine", "Vrai si la marque n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;

            /// <summary>
            /// Loads a page of themes for the mobile service. filtreNoTheme,
            /// depuisDerniereModification and pager are passed through unchanged to
            /// WebConnectItem.LoadAsync. A null date or pager is passed on as null, and how that
            /// call treats them decides the filtering and paging. Unlike the WebConnect versions,
            /// it takes no site number.
            /// </summary>
            public static Task<WebServiceCore.SQL.PagedResult<ApiRFIDTheme>> LoadAsync(ContexteMetier ctx, string filtreNoTheme,
                DateTime? depuisDerniereModification = null, WebServiceCore.SQL.PagerConfig pager = null)
            {
                // Only the theme table is queried here, so no site values take precedence: Nom is
                // always theme.libelle. string.Format without arguments returns the text
                // unchanged.
                return WebConnectItem.LoadAsync<ApiRFIDTheme>(
                    ctx,
                    string.Format("theme t"),
                    filtreNoTheme, depuisDerniereModification, pager);
            }
        }
        
        /// <summary>
        /// Thème, version pour WebConnect
        /// </summary>
        [Description("Thème de produits")]
        public class WebConnectTheme : IAutoSql
        {
            /// <summary>
            /// Numéro d'identification du terme (unique)
            /// </summary>
            [AutoSql("{theme}.no_theme", "Numéro d'identification du terme (unique)", PK = true)]
            public long No;

            /// <summary>
            /// Identifiant du groupe de thèmes auquel ce thème appartient
            /// </summary>
            [AutoSql("{theme}.no_groupetheme", "Identifiant du groupe de thèmes auquel ce thème appartient")]
            public long GroupeNo;

            /// <summary>
            /// Thème
            /// </summary>
            [AutoSql("COALESCE(NULLIF({si_theme}.libelle, ''), {theme}.libelle)", "Thème")]
            public string Nom;

            /// <summary>
            /// Identifiant de la photo principale
            /// </summary>
            [AutoSql("@@photo({si_theme}.no_sequencephoto)", "Identifiant de la photo principale")]
            public long? MainPhoto;

            /// <summary>
            /// Date de la dernière modification de ce thème
            /// </summary>
            [AutoSql("GREATEST({theme}.t_lastmodif, {si_theme}.t_lastmodif)", "Date de la dernière modification de ce thème")]
            public DateTime DerniereModification;

            /// <summary>
            /// Vrai si la marque n'est plus utilisée et sera supprimée à terme
            /// </summary>
            [AutoSql("{theme}.quarantaine", "Vrai si la marque n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;

            /// <summary>
            /// Charger une liste paginée à partir d'une requête SQL fournie par défaut
            /// </summary>
            public static Task<WebServiceCore.SQL.PagedResult<WebConnectTheme>> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoTheme,
                DateTime? depuisDerniereModification = null, WebServiceCore.SQL.PagerConfig pager = null)
            {
                // The site condition sits in the ON clause, not in a WHERE, so the LEFT JOIN keeps
                // every theme even when it has no si_theme row for this site. In that case the
                // si_theme columns come back null and Nom falls back to theme.libelle through
                // COALESCE/NULLIF, which also covers an empty site label. A null noSite is
                // formatted as 0, so only si_theme rows with no_si_site = 0 can match. noSite is a
                // long, so the text inserted into the query is always a number.
                return WebConnectItem.LoadAsync<WebConnectTheme>(
                    ctx,
                    string.Format("theme t LEFT JOIN si_theme s ON (s.no_theme = t.no_theme AND s.no_si_site = {0})", noSite ?? 0),
                    filtreNoTheme, depuisDerniereModification, pager);
            }
        }

        /// <summary>
        /// Thème complet, version pour WebConnect, incluant les informations étendues peu pratiques à traiter pour un scénario classique
        /// </summary>
        [Description("Thème de produits avec informations étendues")]
        public class WebConnectThemeComplete : WebConnectTheme
        {
            /// <summary>
            /// Description
            /// </summary>
            [AutoSql("{si_theme}.description", "Description")]
            public string Description;

            /// <summary>
            /// Identifiant des photos associées
            /// </summary>
            [AutoSql("@@photos({si_theme}.no_sequencephoto)", "Identifiant des photos associées")]
            public long[] Photos;

            /// <summary>
            /// Charger une liste paginée à partir d'une requête SQL fournie par défaut
            /// </summary>
            public static Task<WebServiceCore.SQL.PagedResult<WebConnectThemeComplete>> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoTheme,
                DateTime? depuisDerniereModification = null, WebServiceCore.SQL.PagerConfig pager = null)
            {
                // This join must stay identical to the one in WebConnectTheme.LoadAsync. The
                // inherited Nom, MainPhoto and DerniereModification columns read si_theme as well,
                // and Description and Photos come only from that table, so a theme without a site
                // row gets null for both.
                return WebConnectItem.LoadAsync<WebConnectThemeComplete>(
                    ctx,
                    string.Format("theme t LEFT JOIN si_theme s ON (s.no_theme = t.no_theme AND s.no_si_site = {0})", noSite ?? 0),
                    filtreNoTheme, depuisDerniereModification, pager);
            }
        }
    }
}
