namespace RepMetier
{
    /// <summary>
    /// Façon dont une table d'un objet métier est écrite à la sauvegarde.
    /// </summary>
    public enum TypeInsWrite
    {
        /// <summary>Insertion des lignes nouvelles, mise à jour des autres.</summary>
        READWRITE,
        BOTH = READWRITE,
        All = READWRITE,
        Change = READWRITE,
        /// <summary>Lignes lues jamais réécrites : une ligne ajoutée (un lien) est insérée, une
        /// ligne retirée supprimée (lienfourmarque des marques et des fournisseurs).</summary>
        Read,
        Forbidden,
        /// <summary>Insertion seulement (les lignes lues ne sont pas mises à jour).</summary>
        INSERT,
        InsertOnlyNew = INSERT,
        InsOnlyWrite = INSERT,
        /// <summary>Mise à jour seulement.</summary>
        WUpdate,
        Ult = WUpdate,
        /// <summary>Insertion changée en mise à jour quand la ligne existe.</summary>
        TYPE_INSERTTOUPDATE,
        /// <summary>L'écriture est faite par le code de la classe (ConstructionWrite).</summary>
        TYPE_MANUAL,
        /// <summary>Les lignes sont supprimées puis réécrites.</summary>
        Delete,
        /// <summary>Lue puis écrite comme READWRITE (MetierLotPlan : les magasins du plan ajoutés
        /// en mémoire prennent leur clé à la sauvegarde).</summary>
        LectureMagic,
    }
}
