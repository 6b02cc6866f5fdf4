namespace VReport.Formaters
{
    public partial class CustomReportFormater : IPrintableFormater
    {
    }
}
