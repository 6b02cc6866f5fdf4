using System;
using System.Collections.Generic;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// SLSRPT (sales report): the sales of the store since the day of the last run without error
    /// (yesterday when the task never ran) until today, by day and barcode, for the articles of
    /// the suppliers/brands chosen: quantity sold (153) and amount incl. VAT (203). Variants
    /// change the directory, association and which sales are reported.
    /// </summary>
    public class ExporteurSlsrpt : ExportateurEDI
    {
        public ExporteurSlsrpt(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string TypeMessage => "SLSRPT";

        protected DateTime Du => _DerniereExecution > DateTime.MinValue ? _DerniereExecution.Date : DateTime.Today.AddDays(-1);

        /// <summary>Condition on the sale day e (besides the store), its values from {3} on.</summary>
        protected virtual string FiltreJournee => "e.date_vte >= {3} AND e.date_vte < {4}";

        protected virtual object[] ValeursJournee => new object[] { Du, DateTime.Today.AddDays(1) };

        /// <summary>Sales and returns whose quantities cancel out are left out.</summary>
        protected virtual bool SansQuantiteNulle => false;

        /// <summary>Called for each sale day reported.</summary>
        protected virtual void Journee(long NoEntVte, Magasin m) { }

        protected override bool Corps(ContexteReplicateur ctx, EdiWriter w, Magasin m)
        {
            Entete(w, "73E", m.Code + DateTime.Now.ToString("yyyyMMddHHmm"), "137", DateTime.Today, m);
            w.Segment("DTM", new[] { "90", Du.ToString("yyyyMMdd"), "102" });
            w.Segment("DTM", new[] { "91", DateTime.Today.ToString("yyyyMMdd"), "102" });
            int n = 0;
            DateTime? jourCourant = null;
            var valeurs = new List<object> { Nombres(Args.ListFournisseur), Nombres(Args.ListMarque), m.No };
            valeurs.AddRange(ValeursJournee);
            var journees = new HashSet<long>();
            ctx.SQLReader(@"SELECT e.date_vte::date, d.code, SUM(d.qt_vte), SUM(d.pvt), array_agg(DISTINCT e.no_entvte)
                FROM detvte AS d
                JOIN ligvte AS l ON (l.no_ligvte = d.no_ligvte)
                JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
                LEFT JOIN article AS a ON (a.no_article = d.no_article)
                LEFT JOIN critmod AS c ON (c.no_critmod = COALESCE(d.no_critmod, a.no_critmod))
                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                WHERE e.no_magasin = {2} AND " + FiltreJournee + @"
                  AND d.quarantaine = 0 AND l.quarantaine = 0 AND e.quarantaine = 0 AND COALESCE(d.code, '') <> ''
                  AND " + FiltreModele + @"
                GROUP BY e.date_vte::date, d.code
                ORDER BY e.date_vte::date, d.code", data =>
            {
                var r = data.DataReader;
                while (r.Read())
                {
                    long qte = r.IsDBNull(2) ? 0 : Convert.ToInt64(r.GetValue(2));
                    if (SansQuantiteNulle && qte == 0) continue;
                    DateTime jour = r.GetDateTime(0);
                    if (jourCourant != jour)
                    {
                        w.Segment("LOC", "162", new[] { m.Code, "", "92" });
                        w.Segment("DTM", new[] { "356", jour.ToString("yyyyMMdd"), "102" });
                        jourCourant = jour;
                    }
                    w.Segment("LIN", (++n).ToString(CultureInfo.InvariantCulture), "", new[] { r.GetString(1), "EN" });
                    w.Segment("QTY", new[] { "153", Quantite(qte) });
                    w.Segment("MOA", new[] { "203", Montant(r.IsDBNull(3) ? 0m : Convert.ToDecimal(r.GetValue(3))) });
                    foreach (long no in (long[])r.GetValue(4)) journees.Add(no);
                }
            }, valeurs.ToArray());
            foreach (long no in journees) Journee(no, m);
            return n > 0;
        }
    }
}
