/*
 * Builds one semicolon CSV of summed stock per store code, barcode and model code, from a single
 * grouped query, for the stores in the arguments (all of them when the list is empty). The file is
 * written to the temp folder, logged to the NF525 trail, sent through SendFiles and then deleted
 * whatever happens to the sending. The store filter comes from TacheJaldadex.Magasins, so the same
 * ListMagasin applies as in the sales exports.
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
    /// "Jaldadex Comarch": the stock of every article of the chosen stores for the Comarch system,
    /// one line per store and barcode: store code;barcode;model code;stock, in
    /// Comarch-Stock-yyyyMMdd.csv, sent where the arguments say.
    /// </summary>
    public class TacheComarch : CronTacheWithArgs<CronArgsJaldadex>
    {
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            string fichier = Path.Combine(Path.GetTempPath(), "Comarch-Stock-" + DateTime.Today.ToString("yyyyMMdd") + ".csv");
            int lignes = 0;
            var sb = new StringBuilder();
            // Sizes are matched with IS NOT DISTINCT FROM, so an article without a size (null
            // no_libtaille) still finds its barcode. Quarantined stores, barcodes and links are
            // left out. An empty store array has cardinality 0 and lets every store through.
            ctx.SQLReader(@"SELECT m.code_magasin, co.code, mo.code_modele, SUM(a.stock)
                FROM article AS a
                JOIN magasin AS m ON (m.no_magasin = a.no_magasin)
                JOIN critcode AS cc ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille IS NOT DISTINCT FROM a.no_libtaille AND cc.quarantaine = 0)
                JOIN code AS co ON (co.no_code = cc.no_code AND co.quarantaine = 0)
                JOIN critmod AS c ON (c.no_critmod = a.no_critmod)
                JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                WHERE m.quarantaine = 0
                  AND (cardinality({0}::bigint[]) = 0 OR a.no_magasin = ANY({0}::bigint[]))
                GROUP BY m.code_magasin, co.code, mo.code_modele
                ORDER BY m.code_magasin, co.code", res =>
            {
                var r = res.DataReader;
                while (r.Read())
                {
                    // A null model code becomes an empty field and a null sum becomes 0, so every
                    // line keeps four fields.
                    sb.Append(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture)).Append(';')
                      .Append(r.GetString(1)).Append(';')
                      .Append(r.IsDBNull(2) ? "" : r.GetString(2)).Append(';')
                      .Append(r.IsDBNull(3) ? 0 : Convert.ToInt64(r.GetValue(3))).Append("\r\n");
                    lignes++;
                }
            }, TacheJaldadex.Magasins(_Configuration.ListMagasin));
            // The file is written without a byte-order mark, with CRLF line ends added by the
            // loop.
            File.WriteAllText(fichier, sb.ToString(), new UTF8Encoding(false));
            try
            {
                ctx.Logs.NF525.Audit110_ExportationDonnees(LoadPack.StringFormat("Exportation Comarch : {0} lignes dans le fichier {1}", lignes, Path.GetFileName(fichier)));
                SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, NoProfil, "",
                    _Configuration.EmailSubject == "" ? LoadPack.Translate("Stocks Comarch") : _Configuration.EmailSubject,
                    LoadPack.StringFormat("Stocks au {0:dd/MM/yyyy}", DateTime.Today),
                    new[] { fichier }, new[] { Path.GetFileName(fichier) }, _Configuration.Compression, false);
            }
            finally
            {
                // The temp file is removed even when the audit or the sending throws. The
                // exception still reaches the caller, and OutArgs.Message is then left unset.
                File.Delete(fichier);
            }
            OutArgs.Message = LoadPack.StringFormat("{0} lignes de stock exportées", lignes);
        }
    }
}
