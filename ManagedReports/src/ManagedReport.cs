using System;
using System.Collections.Generic;
using System.Text;
using ManagedReports.Elements;
using ManagedReports.Params;

namespace ManagedReports
{
    /// <summary>
    /// An analysis report: its edition settings (Parametres) and the bricks they read. STAND-IN of
    /// the analysis engine (see VReport.ReportOutput): LoadReport runs the SQL bricks of the
    /// edition and keeps their rows; Render writes them as text to a file.
    /// </summary>
    public class ManagedReport
    {
        readonly RepGestionBase.ContexteMetier Contexte;
        public EMElementLibrary Library { get; private set; }
        public EMEdition Parametres;

        /// <summary>Rows read by LoadReport, per brick title: column names then rows.</summary>
        public readonly List<KeyValuePair<string, KeyValuePair<List<string>, List<object[]>>>> Resultats =
            new List<KeyValuePair<string, KeyValuePair<List<string>, List<object[]>>>>();

        public ManagedReport(RepGestionBase.ContexteMetier ctx, EMElementLibrary library)
        {
            Contexte = ctx;
            Library = library;
        }

        /// <summary>
        /// Runs the SQL bricks the edition names (the library is read from the database when none
        /// was given). A brick missing from the library stops the load.
        /// </summary>
        public void LoadReport(TemplateObjet.ProgressTraitment Progress)
        {
            if (Parametres == null)
                throw new InvalidOperationException(LoadResources.LoadPack.Translate("Aucune définition d'analyse chargée"));
            if (Library == null)
                Library = EMElementLibrary.CreateFromBdd(Contexte, false);
            Resultats.Clear();
            foreach (string uid in Parametres.Elements)
            {
                EMElement e = Library.Get(uid);
                if (e == null)
                    throw new Exception(LoadResources.LoadPack.StringFormat("Brique introuvable : {0}", uid));
                if (e is EMSQLElement sql && !string.IsNullOrWhiteSpace(sql.Sql))
                {
                    var cols = new List<string>();
                    var rows = new List<object[]>();
                    Contexte.SQLReader(sql.Sql, r =>
                    {
                        if (cols.Count == 0)
                            for (int i = 0; i < r.DataReader.FieldCount; i++) cols.Add(r.DataReader.GetName(i));
                        var v = new object[r.DataReader.FieldCount];
                        r.DataReader.GetValues(v);
                        rows.Add(v);
                    });
                    Resultats.Add(new KeyValuePair<string, KeyValuePair<List<string>, List<object[]>>>(e.Title?.Translate(null) ?? uid,
                        new KeyValuePair<List<string>, List<object[]>>(cols, rows)));
                }
            }
        }

        /// <summary>Writes the rows read by LoadReport to a file of the report folder; returns its path.</summary>
        public string Render()
        {
            string title = Parametres?.Title?.Translate(null) ?? "";
            var sb = new StringBuilder(VReport.ReportOutput.Header(title));
            foreach (var r in Resultats)
            {
                sb.AppendLine("## " + r.Key);
                VReport.ReportOutput.AppendRows(sb, r.Value.Key, r.Value.Value);
            }
            return VReport.ReportOutput.Write(title == "" ? "analyse" : title, sb.ToString());
        }
    }
}
