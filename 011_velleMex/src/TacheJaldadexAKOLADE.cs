/*
 * Exports the sales from the day returned by TacheJaldadex.PremierJour up to, but not including,
 * today. They are summed per store, sale day and barcode into a semicolon CSV in the temp folder.
 * The store filter, NF525 audit, sending and final deletion work as in the Comarch stock export,
 * driven by the same CronArgsJaldadex fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using LoadResources;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;

namespace velleMex
{
    /// <summary>
    /// "Exportation Jaldadex AKOLADE": the sales of the days since the last export (first day as
    /// TacheJaldadex reckons it) summed by store, day and barcode for AKOLADE:
    /// store code;yyyyMMdd;barcode;quantity;amount incl. VAT, in AKOLADE-Ventes-yyyyMMdd.csv,
    /// sent where the arguments (shared with Comarch) say.
    /// </summary>
    public class TacheJaldadexAKOLADE : CronTacheWithArgs<CronArgsJaldadex>
    {
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            // The start hangs on the last run without error and the parameter datevteeram. For
            // example, a last clean run on the 10th and datevteeram set to the 12th give the 12th.
            // When neither is set, the start is yesterday.
            DateTime du = TacheJaldadex.PremierJour(ctx, LastExecutionWithoutError);
            // The upper bound is exclusive (date_vte < today), so today's sales wait for a later
            // run. The mail body therefore names au minus one as the last day.
            DateTime au = DateTime.Today;
            string fichier = Path.Combine(Path.GetTempPath(), "AKOLADE-Ventes-" + au.ToString("yyyyMMdd") + ".csv");
            int lignes = 0;
            var sb = new StringBuilder();
            // Casting date_vte to date groups all the sales of one day whatever their time. The
            // detvte, ligvte and entvte rows must all be out of quarantine.
            ctx.SQLReader(@"SELECT m.code_magasin, e.date_vte::date, d.code, SUM(d.qt_vte), SUM(d.pvt)
                FROM detvte AS d
                JOIN ligvte AS l ON (l.no_ligvte = d.no_ligvte)
                JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
                JOIN magasin AS m ON (m.no_magasin = e.no_magasin)
                WHERE e.date_vte >= {0} AND e.date_vte < {1}
                  AND d.quarantaine = 0 AND l.quarantaine = 0 AND e.quarantaine = 0
                  AND (cardinality({2}::bigint[]) = 0 OR e.no_magasin = ANY({2}::bigint[]))
                GROUP BY m.code_magasin, e.date_vte::date, d.code
                ORDER BY m.code_magasin, e.date_vte::date, d.code", res =>
            {
                var r = res.DataReader;
                while (r.Read())
                {
                    // Dates are written yyyyMMdd, quantities as whole numbers and amounts with two
                    // decimals and a dot. A null barcode gives an empty field.
                    sb.Append(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture)).Append(';')
                      .Append(r.GetDateTime(1).ToString("yyyyMMdd")).Append(';')
                      .Append(r.IsDBNull(2) ? "" : r.GetString(2)).Append(';')
                      .Append(r.IsDBNull(3) ? 0 : Convert.ToInt64(r.GetValue(3))).Append(';')
                      .Append((r.IsDBNull(4) ? 0m : Convert.ToDecimal(r.GetValue(4))).ToString("0.00", CultureInfo.InvariantCulture))
                      .Append("\r\n");
                    lignes++;
                }
            }, du, au, TacheJaldadex.Magasins(_Configuration.ListMagasin));
            File.WriteAllText(fichier, sb.ToString(), new UTF8Encoding(false));
            try
            {
                ctx.Logs.NF525.Audit110_ExportationDonnees(LoadPack.StringFormat("Exportation AKOLADE : {0} lignes dans le fichier {1}", lignes, Path.GetFileName(fichier)));
                SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, NoProfil, "",
                    _Configuration.EmailSubject == "" ? LoadPack.Translate("Exportation AKOLADE") : _Configuration.EmailSubject,
                    LoadPack.StringFormat("Ventes du {0:dd/MM/yyyy} au {1:dd/MM/yyyy}", du, au.AddDays(-1)),
                    new[] { fichier }, new[] { Path.GetFileName(fichier) }, _Configuration.Compression, false);
            }
            finally
            {
                // The temp file is deleted even when the audit or the sending fails.
                File.Delete(fichier);
            }
            OutArgs.Message = LoadPack.StringFormat("{0} lignes de vente exportées", lignes);
        }
    }
}
