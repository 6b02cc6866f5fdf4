namespace RepCommon.Formats
{
    /// <summary>How the lists show a model (parameter "TypeModele" of the list options): Complet, the whole designation.</summary>
    public enum TypeModele
    {
        Complet,
    }
}
