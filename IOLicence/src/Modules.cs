namespace IOLicence
{
    /// <summary>Modules of the program that a licence can grant.</summary>
    public enum Modules
    {
        /// <summary>Saisie d'inventaire par terminal</summary>
        SaisieInventaire
    }
}
