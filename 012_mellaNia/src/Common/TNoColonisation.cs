namespace mellaNia.Common
{
    /// <summary>
    /// Numbers of the default rows of the reference tables (16384 = the default row): a
    /// category, level or classification left "without" points at it.
    /// </summary>
    public enum TNoColonisation : long
    {
        SansClassification = 16384,
    }
}
