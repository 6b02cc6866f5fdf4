namespace VReport.Formaters
{
    /// <summary>A formatter holding rendered pages, that can be printed or saved (CustomReportFormater).</summary>
    public interface IPrintableFormater
    {
        /// <summary>Every page as text.</summary>
        string Text { get; }

        /// <summary>Writes the pages to a file of the report folder; returns its path.</summary>
        string SaveToFile(string Name);
    }
}
