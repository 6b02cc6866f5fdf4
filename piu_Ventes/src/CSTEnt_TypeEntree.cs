namespace piu_Ventes
{
    /// <summary>
    /// Kind of a customer's entry kept by the store (column si_entcdecli.ent_typeentree): a plain
    /// order, or a reservation (the articles kept aside in a parked debit, no_ligvte).
    /// </summary>
    public enum CSTEnt_TypeEntree
    {
        EntreeCommande = 0,
        EntreeReservation = 1,
    }
}
