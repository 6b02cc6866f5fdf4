namespace RepCommon.Formats
{
    /// <summary>How the days of the week are written (parameter "TypeJdS"): Complet, the whole name.</summary>
    public enum TypeJourSemaine
    {
        Complet,
    }
}
