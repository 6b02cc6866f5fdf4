namespace fr.obrora.divers
{
    /// <summary>
    /// Kinds of store movement (mvtmagasin.typeent), the values of MetierMvt.TypeRealMvt that the
    /// invoicing of transfers tests.
    /// </summary>
    public enum EFlagTypeEntreeMvt
    {
        /// <summary>Goods leaving the store: a transfer to another store (TypeRealMvt.EmissionStock)</summary>
        Sortie = 64,
    }
}
