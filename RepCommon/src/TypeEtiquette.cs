namespace RepCommon
{
    /// <summary>
    /// Kind of a label template (etiquette.typeetiquette, stored as its number; 0 by default).
    /// </summary>
    public enum TypeEtiquette
    {
        Standard = 0,
    }
}
