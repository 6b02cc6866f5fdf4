namespace piu_Ventes
{
    /// <summary>Kind of a debit (ligvte.typedebit): a sale, the cancellation of a sale, or till costs.</summary>
    public enum TypeDebit
    {
        Vente = 0,
        Annulation = 1,
        FraisCaisse = 2,
    }
}
