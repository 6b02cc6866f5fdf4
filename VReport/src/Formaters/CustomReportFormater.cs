using System.Collections.Generic;
using System.Text;

namespace VReport.Formaters
{
    /// <summary>
    /// Collects the pages that reports render into it (CustomReport.RenderInto), marked with the
    /// specimen text when the documents are not real ones (training/isolated mode). Stand-in of
    /// the engine's page formatter: the pages are plain text (see ReportOutput).
    /// </summary>
    public partial class CustomReportFormater
    {
        public readonly bool Specimen;
        public readonly string SpecimenText;
        public readonly List<string> Pages = new List<string>();

        public CustomReportFormater(bool Specimen, string SpecimenText)
        {
            this.Specimen = Specimen;
            this.SpecimenText = SpecimenText ?? "";
        }

        /// <summary>Adds a rendered page, with the specimen mark on its first line when asked.</summary>
        public void AddPage(string Text)
        {
            Pages.Add(Specimen ? "*** " + SpecimenText + " ***\n" + Text : Text);
        }

        /// <summary>Every page, separated by a form feed.</summary>
        public string Text => string.Join("\f\n", Pages);

        /// <summary>Writes the pages to a file of the report folder; returns its path.</summary>
        public string SaveToFile(string Name)
        {
            var sb = new StringBuilder(ReportOutput.Header(Name));
            sb.Append(Text);
            return ReportOutput.Write(Name, sb.ToString());
        }
    }
}
