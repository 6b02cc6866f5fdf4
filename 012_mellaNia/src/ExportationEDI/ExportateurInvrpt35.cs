using System;
using System.Globalization;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// INVRPT (document 35, inventory report): the stock of each barcode of the store, for the
    /// articles of the suppliers/brands chosen, dated today. Variants change the directory,
    /// association, and which articles are reported.
    /// </summary>
    public class ExportateurInvrpt35 : ExportateurEDI
    {
        public ExportateurInvrpt35(ParamExportEdi Param, DateTime DerniereExecution) : base(Param, DerniereExecution) { }

        protected override string TypeMessage => "INVRPT";

        /// <summary>Only the barcodes whose stock is above zero are reported.</summary>
        protected virtual bool SeulementEnStock => false;

        /// <summary>A stock below zero is reported as zero.</summary>
        protected virtual bool SansNegatif => false;

        protected override bool Corps(ContexteReplicateur ctx, EdiWriter w, Magasin m)
        {
            Entete(w, "35", m.Code + DateTime.Today.ToString("yyyyMMdd"), "137", DateTime.Today, m);
            w.Segment("DTM", new[] { "366", DateTime.Today.ToString("yyyyMMdd"), "102" });
            int n = 0;
            ctx.SQLReader(@"SELECT co.code, SUM(a.stock)
                FROM article AS a
                JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille IS NOT DISTINCT FROM a.no_libtaille AND cc.quarantaine = 0)
                JOIN code AS co ON (co.no_code = cc.no_code AND co.quarantaine = 0)
                JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
                JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                WHERE a.no_magasin = {2} AND " + FiltreModele + @"
                GROUP BY co.code
                HAVING NOT {3} OR SUM(a.stock) > 0
                ORDER BY co.code", data =>
            {
                while (data.DataReader.Read())
                {
                    long stock = data.DataReader.IsDBNull(1) ? 0 : Convert.ToInt64(data.DataReader.GetValue(1));
                    if (SansNegatif && stock < 0) stock = 0;
                    w.Segment("LIN", (++n).ToString(CultureInfo.InvariantCulture), "", new[] { data.DataReader.GetString(0), "EN" });
                    w.Segment("QTY", new[] { "145", Quantite(stock) });
                }
            }, Nombres(Args.ListFournisseur), Nombres(Args.ListMarque), m.No, SeulementEnStock);
            return n > 0;
        }
    }
}
