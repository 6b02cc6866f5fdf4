namespace RepMetier
{
    /// <summary>
    /// Marque des objets typés d'un objet métier (lignes, détails, vues de saisie) : les classes
    /// qui la portent (MetierSolde.Periode, InfoMagasin, MetierMvt.MvtTaille...) n'ont pas de
    /// membre commun, certaines n'enveloppent aucune ligne (h7). MetierData garde ClassTable.
    /// </summary>
    public partial interface IMetierData
    {
    }
}
