namespace RepCommon
{
    /// <summary>
    /// Type of a supplier order (column flag_type of entcde, t_flag_type of the details).
    /// Ranges: up to 255 the season orders and the orders linked to another one (annex,
    /// temporary, cancellation, balance), 256..511 the restocking orders, 512..767 the partial
    /// orders, from 768 the manufacturing orders (OF), which cannot be cancelled. A cancelled
    /// order takes the top value of its range.
    /// </summary>
    public enum TypeCde
    {
        Saison = 0,
        Commande = 1,
        SF = 2,
        Annexe = 16,
        Temporaire = 17,
        Annulation = 18,
        Solde = 19,
        CdeAnnuleePartiel = 255,

        Reassort = 256,
        CdeReappro = 257,
        CdeAnnuleeFournisseur = 511,

        Partiel = 512,
        CdeAnnulee = 767,

        CdeOFCreationOuModif = 768,
        CdeOFPhaseContenance = 769,
        CdeOFPhasePurification = 770,
    }
}
