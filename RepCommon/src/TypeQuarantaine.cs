namespace RepCommon
{
    /// <summary>
    /// State of a row in its "quarantaine" column (0: the row is alive; any other value: the row
    /// is set aside, kept for history and purged later). The callers name the same states in
    /// several ways, hence the aliases.
    /// </summary>
    public enum TypeQuarantaine
    {
        /// <summary>Row alive (quarantaine = 0).</summary>
        Aucune = 0,
        Aucune_quarantaine = 0,
        Non_Quarantaine = 0,
        Non = 0,
        Actif = 0,
        IsVivant = 0,
        QUARANTAINE_NORMALE = 0,
        /// <summary>Row put in quarantine by a user (quarantaine = 1).</summary>
        Utilisateur = 1,
        Quarantaine = 1,
        IsQuarantaine = 1,
        QUARANTAINE_BLOQUANTE = 1,
        /// <summary>Row deleted (kept until the purge).</summary>
        Supprimee = 2,
        /// <summary>Row set aside by a transfer to another company.</summary>
        Cession = 3,
        /// <summary>Row of a source that is no longer a source.</summary>
        SourcePasSource = 4,
    }
}
