namespace logger
{
    /// <summary>Ids of program errors whose text is given by the caller.</summary>
    public enum ProgErreur
    {
        /// <summary>Autre erreur : le texte est l'argument (same id as UEG_Exception.RepErreur.ERR_LIBRE)</summary>
        AUTRE_ID = UEG_Exception.RepErreur.ERR_LIBRE
    }
}
