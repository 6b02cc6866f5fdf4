/*
 * Builds one RECADV message per store from the delivered quantities of its orders whose flag2 is
 * still 0, summed by order and barcode. It writes an RFF/DTM pair for each order and a LIN/QTY
 * pair for each barcode of that order. Every order written is recorded in HEntCde, which is public
 * and never cleared here, so it collects the orders of every store that Corps ran for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// RECADV for ETAM (receiving advice, document 632): for each order of the store received
    /// and not advised yet (entcde.flag2 0, quantity delivered), the quantities received by
    /// barcode; the orders advised are kept in HEntCde so that the task marks them (flag2 1).
    /// </summary>
    public class ExporteurRecadvETAM : ExportateurEDI
    {
        /// <summary>A document sent, to be marked in its store.</summary>
        public class InfoReplique
        {
            public long No_Magasin;
            public long No_Ent;
        }

        /// <summary>
        /// Keyed by the entcde number, so an order written again keeps a single entry.
        /// </summary>
        public readonly Dictionary<long, InfoReplique> HEntCde = new Dictionary<long, InfoReplique>();

        public ExporteurRecadvETAM(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string TypeMessage => "RECADV";

        protected override bool Corps(ContexteReplicateur ctx, EdiWriter w, Magasin m)
        {
            // Item1 is the order number, Item2 its reference (code_ent, else the number as text),
            // Item3 its date (now() when null), Item4 the barcode and Item5 the delivered total.
            var lignes = new List<Tuple<long, string, DateTime, string, long>>();
            // HAVING drops barcodes whose delivered sum is zero or less, so an order made only of
            // such lines is never advised; the ORDER BY keeps each order's rows together.
            ctx.SQLReader(@"SELECT e.no_entcde, COALESCE(e.code_ent::text, e.no_entcde::text), COALESCE(e.date_ent, now()), co.code, SUM(d.qt_liv)
                FROM entcde AS e
                JOIN ligcde AS l ON (l.no_entcde = e.no_entcde AND l.quarantaine = 0)
                JOIN detcde AS d ON (d.no_ligcde = l.no_ligcde AND d.quarantaine = 0)
                JOIN article AS a ON (a.no_article = d.no_article)
                JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille IS NOT DISTINCT FROM a.no_libtaille AND cc.quarantaine = 0)
                JOIN code AS co ON (co.no_code = cc.no_code AND co.quarantaine = 0)
                JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
                JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                WHERE e.no_magasin = {2} AND e.quarantaine = 0 AND NOT COALESCE(e.annulation, false) AND COALESCE(e.flag2, 0) = 0
                  AND " + FiltreModele + @"
                GROUP BY e.no_entcde, e.code_ent, e.date_ent, co.code
                HAVING SUM(d.qt_liv) > 0
                ORDER BY e.no_entcde, co.code", data =>
            {
                // Convert.ToInt64 on GetValue accepts whichever numeric type the SUM column comes
                // back as.
                var r = data.DataReader;
                while (r.Read())
                    lignes.Add(Tuple.Create(r.GetInt64(0), r.GetString(1), r.GetDateTime(2), r.GetString(3), Convert.ToInt64(r.GetValue(4))));
            }, Nombres(Args.ListFournisseur), Nombres(Args.ListMarque), m.No);
            // With no row, no header is written and false is returned.
            if (lignes.Count == 0) return false;
            Entete(w, "632", m.Code + DateTime.Now.ToString("yyyyMMddHHmm"), "137", DateTime.Today, m);
            // n counts across the whole message, so two orders with 3 and 2 barcodes get LIN 1 to
            // 3, then 4 and 5.
            int n = 0;
            // GroupBy keeps the keys in the order they first appear, so orders follow the SQL
            // sort.
            foreach (var cde in lignes.GroupBy(l => l.Item1))
            {
                // The reference and date are part of the SQL GROUP BY, so they are the same on
                // every row of an order and the first row is enough.
                var premiere = cde.First();
                w.Segment("RFF", new[] { "ON", premiere.Item2 });
                w.Segment("DTM", new[] { "50", premiere.Item3.ToString("yyyyMMdd"), "102" });
                foreach (var l in cde)
                {
                    w.Segment("LIN", (++n).ToString(CultureInfo.InvariantCulture), "", new[] { l.Item4, "EN" });
                    w.Segment("QTY", new[] { "48", Quantite(l.Item5) });
                }
                // Recorded only after the order's lines are written, with its store so it can be
                // flagged there.
                HEntCde[cde.Key] = new InfoReplique { No_Magasin = m.No, No_Ent = cde.Key };
            }
            return true;
        }
    }
}
