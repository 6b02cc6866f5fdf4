using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace norteRo.StockMini
{
    /// <summary>
    /// Replenishment priority of models (mode VentesSurLivr: "proportion des ventes de l'article
    /// par magasin puis par marque"). For each model the stores are ranked by their sales index
    /// (quantity sold since the sales date over quantity delivered since the moves date; with
    /// nothing delivered, sold over stock + sold), then by their share of the brand's sales, then
    /// by store order. The code of a model is the ranked store codes joined by dots ("3.1.2"), the
    /// form saved per model in prioreappro.code_reappro and read back by ManageReappro.
    /// </summary>
    public class CalculPrioReapro
    {
        /// <summary>Figures of the last calculation: critmod -> store code -> figures.</summary>
        public Dictionary<string, Dictionary<string, InfoPerfMag>> InfosCritmod { get; private set; } =
            new Dictionary<string, Dictionary<string, InfoPerfMag>>();

        /// <summary>Sales per store of each brand already read for the current dates: brand -> store number -> quantity.</summary>
        readonly Dictionary<string, Dictionary<string, int>> _BrandsStats = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>Forgets the brand figures (to call when the reference dates change).</summary>
        public void ClearBrandsStats()
        {
            lock (_BrandsStats) _BrandsStats.Clear();
        }

        static long[] ListeNos(IEnumerable<string> Nos)
        {
            var l = new List<long>();
            foreach (string n in Nos)
                if (long.TryParse(n, out long v)) l.Add(v);
            return l.Distinct().ToArray();
        }

        /// <summary>Reads Sql, whose values @p0, @p1... are given in Valeurs, row by row.</summary>
        static void Lire(ISqlConnectionsPool Pool, ProgressTraitment Source, string Sql, Action<DataVega> Ligne, params object[] Valeurs)
        {
            DbConnection cnx = Pool.GetConnection(Source);
            try
            {
                using (DbCommand cmd = cnx.CreateCommand())
                {
                    cmd.CommandText = Sql;
                    for (int i = 0; i < Valeurs.Length; i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = "p" + i;
                        p.Value = Valeurs[i];
                        cmd.Parameters.Add(p);
                    }
                    using (var r = new DataVega(cmd.ExecuteReader()))
                        while (r.Read())
                        {
                            Source?.CancelCheck();
                            Ligne(r);
                        }
                }
            }
            finally
            {
                Pool.Delock(cnx);
            }
        }

        static int Entier(DataVega r, int i) => r.IsDBNull(i) ? 0 : Convert.ToInt32(r.GetValue(i));
        static decimal Nombre(DataVega r, int i) => r.IsDBNull(i) ? 0m : Convert.ToDecimal(r.GetValue(i));
        static string Texte(DataVega r, int i) => r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i));

        /// <summary>
        /// Computes the priority code of each model of No_Critmods (critmod -> code) from the sales
        /// since DateVte and the deliveries since DateMvt, and keeps the figures in InfosCritmod.
        /// With SeulementMagVendeurs only the stores that sold the model over the period enter its
        /// code; otherwise every active store holding the model does.
        /// </summary>
        public Dictionary<string, string> Calcul(ISqlConnectionsPool Pool, ProgressTraitment Source, List<string> No_Critmods,
            IParamsValues Params, DateTime DateVte, DateTime DateMvt, bool SeulementMagVendeurs)
        {
            var codes = new Dictionary<string, string>();
            var infos = new Dictionary<string, Dictionary<string, InfoPerfMag>>();
            long[] nos = ListeNos(No_Critmods ?? new List<string>());
            if (nos.Length == 0)
            {
                InfosCritmod = infos;
                return codes;
            }

            // Active stores.
            var magasins = new Dictionary<string, Magasin>();
            Lire(Pool, Source, "SELECT no_magasin, code_magasin, COALESCE(nom, ''), COALESCE(ordermagasin, 0), COALESCE(ville, '') FROM magasin WHERE quarantaine = 0",
                r => magasins[Texte(r, 0)] = new Magasin(Texte(r, 0), Entier(r, 3), Texte(r, 1), Texte(r, 2), "", Texte(r, 4)));

            // Stock, orders and prices of the model per store, with its brand.
            var marques = new Dictionary<string, string>();
            Lire(Pool, Source, "SELECT a.no_critmod, a.no_magasin, SUM(GREATEST(COALESCE(a.stock, 0), 0)), SUM(COALESCE(a.cde, 0)), AVG(a.pa), AVG(a.pva), MAX(m.no_marque) " +
                "FROM article AS a LEFT JOIN critmod AS c ON (a.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON (c.no_modele = m.no_modele) " +
                "WHERE a.no_critmod = ANY(@p0) GROUP BY a.no_critmod, a.no_magasin", r =>
            {
                string crit = Texte(r, 0), mag = Texte(r, 1);
                if (!magasins.ContainsKey(mag)) return;
                var info = Info(infos, crit, magasins[mag]);
                info.Stock = Entier(r, 2);
                info.Commandes = Entier(r, 3);
                info.PA = Nombre(r, 4);
                info.PV = Nombre(r, 5);
                string marque = Texte(r, 6);
                if (marque != "") marques[crit] = marque;
            }, nos);

            // Validated sales (maj = 2) since the sales date.
            Lire(Pool, Source, "SELECT a.no_critmod, a.no_magasin, SUM(dv.qt_vte) FROM detvte AS dv JOIN article AS a ON (a.no_article = dv.no_article) " +
                "WHERE a.no_critmod = ANY(@p0) AND dv.maj = 2 AND dv.date_vte >= @p1 GROUP BY a.no_critmod, a.no_magasin", r =>
            {
                string mag = Texte(r, 1);
                if (magasins.ContainsKey(mag)) Info(infos, Texte(r, 0), magasins[mag]).Ventes = Entier(r, 2);
            }, nos, DateVte.Date);

            // Quantities delivered into each store since the moves date (moves not cancelled).
            Lire(Pool, Source, "SELECT l.no_critmod, e.no_magasin, SUM(l.qt_liv) FROM ligmvt AS l JOIN entmvt AS e ON (e.no_entmvt = l.no_entmvt) " +
                "WHERE l.no_critmod = ANY(@p0) AND l.qt_liv > 0 AND COALESCE(e.annulation, false) = false AND COALESCE(l.annulation, false) = false " +
                "AND e.date_ent >= @p1 GROUP BY l.no_critmod, e.no_magasin", r =>
            {
                string mag = Texte(r, 1);
                if (magasins.ContainsKey(mag)) Info(infos, Texte(r, 0), magasins[mag]).Livres = Entier(r, 2);
            }, nos, DateMvt.Date);

            // Sales of the brands per store, read once per brand for these dates.
            List<string> manquantes;
            lock (_BrandsStats) manquantes = marques.Values.Distinct().Where(m => !_BrandsStats.ContainsKey(m)).ToList();
            if (manquantes.Count > 0)
            {
                var lues = manquantes.ToDictionary(m => m, m => new Dictionary<string, int>());
                Lire(Pool, Source, "SELECT m.no_marque, a.no_magasin, SUM(dv.qt_vte) FROM detvte AS dv JOIN article AS a ON (a.no_article = dv.no_article) " +
                    "JOIN critmod AS c ON (a.no_critmod = c.no_critmod) JOIN modele AS m ON (c.no_modele = m.no_modele) " +
                    "WHERE m.no_marque = ANY(@p0) AND dv.maj = 2 AND dv.date_vte >= @p1 " +
                    "GROUP BY m.no_marque, a.no_magasin", r => lues[Texte(r, 0)][Texte(r, 1)] = Entier(r, 2), ListeNos(manquantes), DateVte.Date);
                lock (_BrandsStats)
                    foreach (var kv in lues) _BrandsStats[kv.Key] = kv.Value;
            }

            foreach (var crit in infos)
            {
                Dictionary<string, int> ventesMarque = null;
                if (marques.TryGetValue(crit.Key, out string marque))
                    lock (_BrandsStats) _BrandsStats.TryGetValue(marque, out ventesMarque);
                int totalMarque = ventesMarque?.Values.Sum() ?? 0;

                foreach (InfoPerfMag info in crit.Value.Values)
                {
                    int baseVte = info.Livres > 0 ? info.Livres : info.Stock + info.Ventes;
                    info.IndVte = baseVte > 0 ? (decimal)info.Ventes / baseVte : 0m;
                    int vm = 0;
                    if (ventesMarque != null) ventesMarque.TryGetValue(info.Magasin.No_Magasin, out vm);
                    info.PourcentMarque = totalMarque > 0 ? 100m * vm / totalMarque : 0m;
                }

                var classes = crit.Value.Values
                    .Where(i => !SeulementMagVendeurs || i.Ventes > 0)
                    .OrderByDescending(i => i.IndVte)
                    .ThenByDescending(i => i.PourcentMarque)
                    .ThenBy(i => i.Magasin.OrderMagasin)
                    .ThenBy(i => i.Magasin.Code_Magasin);
                codes[crit.Key] = string.Join(".", classes.Select(i => i.Magasin.Code_Magasin));
            }
            // Models with no article in any active store get an empty code.
            foreach (long n in nos)
                if (!codes.ContainsKey(n.ToString())) codes[n.ToString()] = "";

            InfosCritmod = infos;
            return codes;
        }

        static InfoPerfMag Info(Dictionary<string, Dictionary<string, InfoPerfMag>> Infos, string Crit, Magasin Mag)
        {
            if (!Infos.TryGetValue(Crit, out var parMag))
                Infos[Crit] = parMag = new Dictionary<string, InfoPerfMag>();
            if (!parMag.TryGetValue(Mag.Code_Magasin, out var info))
                parMag[Mag.Code_Magasin] = info = new InfoPerfMag(Mag);
            return info;
        }

        /// <summary>The priority codes saved for these models (prioreappro): critmod -> code.</summary>
        public Dictionary<string, string> GetCodesReappro(ISqlConnectionsPool Pool, ProgressTraitment Source, List<string> No_Critmods, IParamsValues Params)
        {
            var codes = new Dictionary<string, string>();
            long[] nos = ListeNos(No_Critmods ?? new List<string>());
            if (nos.Length == 0) return codes;
            Lire(Pool, Source, "SELECT no_critmod, COALESCE(code_reappro, '') FROM prioreappro WHERE no_critmod = ANY(@p0)",
                r => codes[Texte(r, 0)] = Texte(r, 1), nos);
            return codes;
        }
    }
}
