using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace velleMex
{
    /// <summary>
    /// "Exportation format Jaldadex": the sale lines of the closed days since the last export,
    /// one line per sold article: store code;date;till;ticket;barcode;model code;quantity;amount
    /// incl. VAT, in Jaldadex-Ventes-yyyyMMdd.csv, sent where the arguments say. The first day
    /// exported is the day after the last run without error, or the date of the parameter
    /// "datevteeram" (Option Jaldadex) when it is later or when the task never ran.
    /// </summary>
    public class TacheJaldadex : CronTacheWithArgs<CronArgsJaldadex>
    {
        protected override void Run(ContexteReplicateur ctx, CronTache.CronTacheRunOutArgs OutArgs)
        {
            OutArgs.IsError = false;
            DateTime du = PremierJour(ctx, LastExecutionWithoutError);
            DateTime au = DateTime.Today;
            ctx.Logs.Info(LoadPack.StringFormat("Exportation Jaldadex des ventes du {0:dd/MM/yyyy} au {1:dd/MM/yyyy}", du, au.AddDays(-1)));

            string fichier = Path.Combine(Path.GetTempPath(), "Jaldadex-Ventes-" + au.ToString("yyyyMMdd") + ".csv");
            int lignes = 0;
            var sb = new StringBuilder();
            ctx.SQLReader(@"SELECT m.code_magasin, e.date_vte, e.caisse, l.n_debit, d.code, mo.code_modele, d.qt_vte, d.pvt
                FROM detvte AS d
                JOIN ligvte AS l ON (l.no_ligvte = d.no_ligvte)
                JOIN entvte AS e ON (e.no_entvte = l.no_entvte)
                JOIN magasin AS m ON (m.no_magasin = e.no_magasin)
                LEFT JOIN article AS a ON (a.no_article = d.no_article)
                LEFT JOIN critmod AS c ON (c.no_critmod = COALESCE(d.no_critmod, a.no_critmod))
                LEFT JOIN modele AS mo ON (mo.no_modele = c.no_modele)
                WHERE e.date_vte >= {0} AND e.date_vte < {1}
                  AND d.quarantaine = 0 AND l.quarantaine = 0 AND e.quarantaine = 0
                  AND (cardinality({2}::bigint[]) = 0 OR e.no_magasin = ANY({2}::bigint[]))
                ORDER BY m.code_magasin, e.date_vte, e.caisse, l.n_debit, d.no_detvte", res =>
            {
                var r = res.DataReader;
                while (r.Read())
                {
                    sb.Append(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture)).Append(';')
                      .Append(r.GetDateTime(1).ToString("yyyy-MM-dd")).Append(';')
                      .Append(r.IsDBNull(2) ? "" : Convert.ToString(r.GetValue(2), CultureInfo.InvariantCulture)).Append(';')
                      .Append(r.IsDBNull(3) ? "" : Convert.ToString(r.GetValue(3), CultureInfo.InvariantCulture)).Append(';')
                      .Append(r.IsDBNull(4) ? "" : r.GetString(4)).Append(';')
                      .Append(r.IsDBNull(5) ? "" : r.GetString(5)).Append(';')
                      .Append(r.IsDBNull(6) ? 0 : Convert.ToInt32(r.GetValue(6))).Append(';')
                      .Append((r.IsDBNull(7) ? 0m : Convert.ToDecimal(r.GetValue(7))).ToString("0.00", CultureInfo.InvariantCulture))
                      .Append("\r\n");
                    lignes++;
                }
            }, du, au, Magasins(_Configuration.ListMagasin));
            File.WriteAllText(fichier, sb.ToString(), new UTF8Encoding(false));
            try
            {
                ctx.Logs.NF525.Audit110_ExportationDonnees(LoadPack.StringFormat("Exportation Jaldadex : {0} lignes dans le fichier {1}", lignes, Path.GetFileName(fichier)));
                SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, NoProfil, "",
                    _Configuration.EmailSubject == "" ? LoadPack.Translate("Exportation Jaldadex") : _Configuration.EmailSubject,
                    LoadPack.StringFormat("Ventes du {0:dd/MM/yyyy} au {1:dd/MM/yyyy}", du, au.AddDays(-1)),
                    new[] { fichier }, new[] { Path.GetFileName(fichier) }, _Configuration.Compression, false);
            }
            finally
            {
                File.Delete(fichier);
            }
            OutArgs.Message = LoadPack.StringFormat("{0} lignes de vente exportées", lignes);
        }

        /// <summary>
        /// First day to export: the day after the last run without error, or the parameter
        /// datevteeram when it is later (or when the task never ran); yesterday when neither is set.
        /// </summary>
        public static DateTime PremierJour(ContexteMetier ctx, DateTime DerniereExecution)
        {
            DateTime? parametre = null;
            object v = ctx.UserParams?.GetValue("datevteeram");
            if (v is DateTime d) parametre = d.Date;
            else if (v != null && DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime p)) parametre = p.Date;
            DateTime? derniere = DerniereExecution > DateTime.MinValue ? DerniereExecution.Date : (DateTime?)null;
            if (derniere.HasValue && (!parametre.HasValue || derniere.Value >= parametre.Value)) return derniere.Value;
            return parametre ?? DateTime.Today.AddDays(-1);
        }

        /// <summary>The chosen stores as numbers (none: every store).</summary>
        public static long[] Magasins(List<string> Liste)
        {
            return (Liste ?? new List<string>()).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => Convert.ToInt64(s.Trim())).ToArray();
        }
    }
}
