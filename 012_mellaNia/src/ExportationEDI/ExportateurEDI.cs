using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using RepGestionBase;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// An EDIFACT export: one interchange file per store (UNA, UNB ... UNZ) holding one message
    /// (UNH ... UNT) whose body the variant writes. The files go in the task's working folder; the
    /// stores come from the arguments (none: every store not in quarantine). A store with nothing
    /// to report gives no file.
    /// </summary>
    public abstract class ExportateurEDI
    {
        protected readonly ParamExportEdi _Param;

        /// <summary>Date of the last run without error (DateTime.MinValue: never).</summary>
        protected readonly DateTime _DerniereExecution;

        /// <summary>One segment a line.</summary>
        public bool RetourAlaLigne = true;

        protected ExportateurEDI(ParamExportEdi Param, DateTime DerniereExecution)
        {
            _Param = Param;
            _DerniereExecution = DerniereExecution;
        }

        protected CronArgsExportEDI Args => _Param.CronArgsExportEDI;

        /// <summary>Message type (INVRPT, SLSRPT, RECADV).</summary>
        protected abstract string TypeMessage { get; }

        /// <summary>Directory version of the message.</summary>
        protected virtual string Version => "D:96A:UN";

        /// <summary>Association code of the message (UNH, S009 0057).</summary>
        protected virtual string Association => "EAN008";

        /// <summary>Prefix of the files.</summary>
        protected virtual string Prefixe => TypeMessage;

        /// <summary>A store to report on.</summary>
        public class Magasin
        {
            public long No;
            public string Code = "";
            public string Nom = "";
        }

        /// <summary>
        /// Writes one file per store with data; adds its path and name to the two lists (same order).
        /// </summary>
        public virtual void Export(ContexteReplicateur ctx, List<string> masterFilePath, List<string> filenames)
        {
            string dossier = Path.Combine(Path.GetTempPath(), "export-edi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            foreach (Magasin m in Magasins(ctx))
            {
                ctx.ProgressTraitment.CancelCheck();
                string reference = DateTime.Now.ToString("yyMMddHHmmss") + (m.No % 1000).ToString("000");
                var w = new EdiWriter();
                w.Segment("UNB", new[] { "UNOC", "3" }, Args.ID_Emetteur, Args.ID_Destinataire, new[] { DateTime.Now.ToString("yyMMdd"), DateTime.Now.ToString("HHmm") }, reference);
                int debut = w.Count;
                w.Segment("UNH", reference, (TypeMessage + ":" + Version + ":" + Association).Split(':'));
                if (!Corps(ctx, w, m)) continue;
                w.Segment("UNT", (w.Count - debut + 1).ToString(CultureInfo.InvariantCulture), reference);
                w.Segment("UNZ", "1", reference);
                string nom = Prefixe + "_" + m.Code + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".edi";
                string chemin = Path.Combine(dossier, nom);
                File.WriteAllText(chemin, w.Texte(RetourAlaLigne), Encoding.ASCII);
                masterFilePath.Add(chemin);
                filenames.Add(nom);
                ctx.Logs.Info(LoadPack.StringFormat("{0} du magasin {1} : fichier {2}", TypeMessage, m.Code, nom));
            }
        }

        /// <summary>Writes the body of the store's message (after UNH); false: nothing to report.</summary>
        protected abstract bool Corps(ContexteReplicateur ctx, EdiWriter w, Magasin m);

        protected List<Magasin> Magasins(ContexteMetier ctx)
        {
            var res = new List<Magasin>();
            ctx.SQLReader("SELECT no_magasin, code_magasin, COALESCE(nom, '') FROM magasin WHERE quarantaine = 0 AND (cardinality({0}::bigint[]) = 0 OR no_magasin = ANY({0}::bigint[])) ORDER BY code_magasin, no_magasin", data =>
            {
                while (data.DataReader.Read())
                    res.Add(new Magasin { No = data.DataReader.GetInt64(0), Code = Convert.ToString(data.DataReader.GetValue(1), CultureInfo.InvariantCulture), Nom = data.DataReader.GetString(2) });
            }, Nombres(Args.ListMagasin));
            return res;
        }

        protected static long[] Nombres(List<string> Liste)
        {
            return (Liste ?? new List<string>()).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => Convert.ToInt64(s.Trim())).ToArray();
        }

        /// <summary>Condition on the model m: its supplier and brand among those chosen ({a} {b}: the two lists).</summary>
        protected const string FiltreModele = "(cardinality({0}::bigint[]) = 0 OR mo.no_fournisseur = ANY({0}::bigint[])) AND (cardinality({1}::bigint[]) = 0 OR mo.no_marque = ANY({1}::bigint[]))";

        /// <summary>The header segments of every message: document, date, sender, receiver and store.</summary>
        protected void Entete(EdiWriter w, string CodeDocument, string Numero, string QualifiantDate, DateTime Date, Magasin m)
        {
            w.Segment("BGM", CodeDocument, Numero, "9");
            w.Segment("DTM", new[] { QualifiantDate, Date.ToString("yyyyMMdd"), "102" });
            if (Args.ID_Destinataire != "") w.Segment("NAD", "SU", new[] { Args.ID_Destinataire, "", "9" });
            if (Args.ID_Emetteur != "") w.Segment("NAD", "BY", new[] { Args.ID_Emetteur, "", "9" });
            w.Segment("LOC", "162", new[] { m.Code, "", "92" });
        }

        protected static string Quantite(long q) => q.ToString(CultureInfo.InvariantCulture);

        protected static string Montant(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
