using System.IO;

namespace CustomReports
{
    public partial class CustomReport
    {
        /// <summary>
        /// Builds the report for the keys and renders it to a file (STAND-IN: the text of the
        /// report, marked SpecimenText when Specimen; see VReport.ReportOutput). Fichier: the path
        /// to write ("": a file of the report folder, or of the temporary folder when Temporaire,
        /// for a document that is sent then deleted). Titre: the name of the file (null: the
        /// report's title). Returns the path written.
        /// </summary>
        public string BuildAndRenderToPDF(RepGestionBase.ContexteMetier ctx, ManagedReports.Elements.EMElementLibrary Library, TemplateObjet.ProgressTraitment Progress,
            string Titre, string Fichier, bool Temporaire, bool Specimen, string SpecimenText, string[] Keys)
        {
            Build(ctx, Library, Progress, Keys);
            var formater = new VReport.Formaters.CustomReportFormater(Specimen, SpecimenText);
            RenderInto(ctx, formater, Progress);
            string nom = Titre ?? (Desc.Title?.Translate(null) ?? "");
            if (nom == "") nom = "rapport";
            nom += "-" + string.Join("_", this.Keys);
            if (string.IsNullOrEmpty(Fichier) && !Temporaire)
                return formater.SaveToFile(nom);
            if (string.IsNullOrEmpty(Fichier))
                Fichier = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(Fichier, VReport.ReportOutput.Header(nom) + formater.Text, System.Text.Encoding.UTF8);
            return Fichier;
        }
    }
}
