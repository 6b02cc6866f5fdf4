/*
 * Fills the prices of a new article from an existing article of the same criterion, or else from
 * the criterion's own sale prices. The article query, if it returns a row, fills all nine values
 * and that row's currency parity. Otherwise the critmod query fills only the sale prices. A third
 * query reads the target currency's parity. The values are then rescaled and rounded into the
 * public fields, and Trouve is set only when an article was found.
 */
using System;

namespace RepGestionBase.Replication
{
    public partial class InstArticle
    {
        /// <summary>
        /// Prices to give a new article (a size of a criterion in a store): those of an article of
        /// the same criterion already in the base (same size first when the prices depend on the
        /// size (AvecPm), the same store first), converted to the store's currency; failing that the
        /// sale prices of the criterion. Rounded to Taille decimals.
        /// </summary>
        public partial class GuessPrice
        {
            public decimal PCF, PA, PVA, PVB, PVC, PVD, PVE, PVF, Pamp;

            public bool Trouve { get; private set; }

            public bool FindPrice(ContexteMetier Contexte, bool AvecPm, string NoCritmod, string NoMagasin, string NoLibTaille, string NoMonnaies, string MonnaieDefaut, int Taille)
            {
                long critmod = Convert.ToInt64(NoCritmod);
                long magasin = Convert.ToInt64(NoMagasin);
                long libtaille = string.IsNullOrEmpty(NoLibTaille) ? 0 : Convert.ToInt64(NoLibTaille);
                // NoMonnaies is used when it parses, else MonnaieDefaut; 0 skips the target
                // currency lookup, so pariteCible stays 1.
                long monnaie = long.TryParse(NoMonnaies, out long m) ? m : (long.TryParse(MonnaieDefaut, out long d) ? d : 0);
                decimal[] v = null;
                decimal pariteSource = 1m;
                // A zero or missing parity counts as 1, so the division by pariteSource never
                // divides by zero; with AvecPm false the size filter accepts any size but still
                // ranks the same size ahead.
                Contexte.SQLReader("SELECT COALESCE(a.pa_hc, 0), COALESCE(a.pa, 0), COALESCE(a.pva, 0), COALESCE(a.pvb, 0), COALESCE(a.pvc, 0), COALESCE(a.pvd, 0), COALESCE(a.pve, 0), COALESCE(a.pvf, 0), COALESCE(a.pamp, 0), COALESCE(NULLIF(mo.parite, 0), 1) " +
                    "FROM article AS a LEFT JOIN magasin AS ma ON (ma.no_magasin = a.no_magasin) LEFT JOIN monnaies AS mo ON (mo.no_monnaies = ma.no_monnaies) " +
                    "WHERE a.no_critmod = {0} AND COALESCE(a.quarantaine, 0) = 0 AND ({1} = false OR a.no_libtaille = {2}) " +
                    "ORDER BY (a.no_magasin = {3}) DESC, (a.no_libtaille = {2}) DESC, a.no_article LIMIT 1", r =>
                {
                    if (!r.DataReader.Read()) return;
                    v = new decimal[9];
                    for (int i = 0; i < 9; i++) v[i] = r.DataReader.GetDecimal(i);
                    pariteSource = r.DataReader.GetDecimal(9);
                }, critmod, AvecPm, libtaille, magasin);
                if (v == null)
                {
                    Contexte.SQLReader("SELECT COALESCE(pva, 0), COALESCE(pvb, 0), COALESCE(pvc, 0), COALESCE(pvd, 0), COALESCE(pve, 0), COALESCE(pvf, 0) FROM critmod WHERE no_critmod = {0}", r =>
                    {
                        if (!r.DataReader.Read()) return;
                        v = new decimal[9];
                        // Critmod prices land in slots 2 to 7 (PVA to PVF); PCF, PA and Pamp stay
                        // 0.
                        for (int i = 0; i < 6; i++) v[2 + i] = r.DataReader.GetDecimal(i);
                    }, critmod);
                    if (v == null) return false;
                }
                else Trouve = true;
                decimal pariteCible = 1m;
                if (monnaie != 0)
                    Contexte.SQLReader("SELECT COALESCE(NULLIF(parite, 0), 1) FROM monnaies WHERE no_monnaies = {0}", r =>
                    {
                        if (r.DataReader.Read()) pariteCible = r.DataReader.GetDecimal(0);
                    }, monnaie);
                // Example: source parity 2, target parity 3 give coef 1.5, so a PVA of 10.01
                // becomes 15.015, rounded to 15.02 with Taille 2; prices taken from the critmod
                // are not converted.
                decimal coef = Trouve ? pariteCible / pariteSource : 1m;
                Func<decimal, decimal> c = x => Math.Round(x * coef, Math.Max(0, Taille), MidpointRounding.AwayFromZero);
                PCF = c(v[0]); PA = c(v[1]); PVA = c(v[2]); PVB = c(v[3]); PVC = c(v[4]); PVD = c(v[5]); PVE = c(v[6]); PVF = c(v[7]); Pamp = c(v[8]);
                // False when the critmod fallback was used, even though the price fields were set.
                return Trouve;
            }
        }
    }
}
