namespace logger
{
    /// <summary>
    /// Events of the NF525 trail that the program defines itself ("fonctions éditeur"), recorded by
    /// AuditNF525.AuditFonctionEditeur: changes of vouchers (gift cheques...), cancelled sales,
    /// F_170 (event 170: a store's country changed). The value is the event number recorded.
    /// </summary>
    public enum FonctionEditeurAuditNF525
    {
        chequecadeau = 1,
        AnnulationVente = 2,
        F_170 = 170,
    }
}
