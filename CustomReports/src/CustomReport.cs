using System;
using System.Collections.Generic;
using System.Text;
using CustomReports.Description;

namespace CustomReports
{
    /// <summary>
    /// A document report (invoices...) built from its description for some keys. STAND-IN of the
    /// report engine (see VReport.ReportOutput): Build runs the description's queries for the keys
    /// and keeps the rows; RenderInto / RenderToFile write them as plain text.
    /// </summary>
    public partial class CustomReport
    {
        public readonly CustomReportDesc Desc;
        public string[] Keys { get; private set; } = new string[0];

        /// <summary>Rows read by Build, per query: name, column names, rows.</summary>
        public readonly List<Tuple<string, List<string>, List<object[]>>> Resultats = new List<Tuple<string, List<string>, List<object[]>>>();

        public CustomReport(CustomReportDesc Desc)
        {
            this.Desc = Desc ?? throw new ArgumentNullException(nameof(Desc));
        }

        /// <summary>
        /// Name of the user parameter that holds the report (definitions number or UID) chosen for
        /// a kind of document (e.g. "facture_detail_1").
        /// </summary>
        public static string GetParamName(string Name)
        {
            return "CustomReport_" + (Name ?? "").ToLowerInvariant();
        }

        /// <summary>
        /// The description stored in the definitions table under that number or UID (category
        /// Rapport, not quarantined); null when none. A stored text that cannot be read raises an
        /// error when ThrowIfUnreadable, else gives null.
        /// </summary>
        public static CustomReportDesc GetConfigurationFor(RepGestionBase.ContexteMetier ctx, string NoOrUid, bool ThrowIfUnreadable)
        {
            if (string.IsNullOrWhiteSpace(NoOrUid))
                return null;
            var defs = ctx.SqlList<string>("SELECT def FROM definitions WHERE (no_definitions::text = {0} OR uid = {0}) AND category = 8 AND quarantaine = 0 ORDER BY revision DESC LIMIT 1", NoOrUid.Trim());
            if (defs.Count == 0 || string.IsNullOrEmpty(defs[0]))
                return null;
            try { return CustomReportDesc.LoadFromXMLWithError(defs[0]); }
            catch
            {
                if (ThrowIfUnreadable) throw;
                return null;
            }
        }

        /// <summary>
        /// Runs every query of the description for the keys and keeps the rows (the element
        /// library serves the analysis bricks, which these plain queries do not use).
        /// </summary>
        public void Build(RepGestionBase.ContexteMetier ctx, ManagedReports.Elements.EMElementLibrary Library, TemplateObjet.ProgressTraitment Progress, string[] Keys)
        {
            this.Keys = Keys ?? new string[0];
            Resultats.Clear();
            foreach (var q in Desc.Requetes)
            {
                var cols = new List<string>();
                var rows = new List<object[]>();
                ctx.SQLReader(q.Sql, r =>
                {
                    for (int i = 0; i < r.DataReader.FieldCount; i++) cols.Add(r.DataReader.GetName(i));
                    while (r.DataReader.Read())
                    {
                        var v = new object[r.DataReader.FieldCount];
                        r.DataReader.GetValues(v);
                        rows.Add(v);
                    }
                }, new object[] { this.Keys });
                Resultats.Add(Tuple.Create(q.Nom, cols, rows));
            }
        }

        /// <summary>The report as text: title, keys, then each query's rows.</summary>
        public string GetText()
        {
            string title = Desc.Title?.Translate(null) ?? "";
            var sb = new StringBuilder(VReport.ReportOutput.Header(title));
            sb.AppendLine("Clés : " + string.Join(", ", Keys));
            foreach (var r in Resultats)
            {
                sb.AppendLine("## " + r.Item1);
                VReport.ReportOutput.AppendRows(sb, r.Item2, r.Item3);
            }
            return sb.ToString();
        }

        /// <summary>Adds the built report as a page of the formatter.</summary>
        public void RenderInto(RepGestionBase.ContexteMetier ctx, VReport.Formaters.CustomReportFormater Formater, TemplateObjet.ProgressTraitment Progress)
        {
            Formater.AddPage(GetText());
        }

        /// <summary>Writes the built report to a file of the report folder; returns its path.</summary>
        public string RenderToFile()
        {
            string title = Desc.Title?.Translate(null) ?? "";
            return VReport.ReportOutput.Write((title == "" ? "rapport" : title) + "-" + string.Join("_", Keys), GetText());
        }
    }
}
