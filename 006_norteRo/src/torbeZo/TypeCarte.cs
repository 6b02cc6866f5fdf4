namespace torbeZo
{
    /// <summary>What a kind of customer card does (typecarte.actioncarte).</summary>
    public enum TypeCarte
    {
        /// <summary>An identification card only.</summary>
        CarteSimple = 0,
        /// <summary>A fixed discount on every sale (carte.p_rem %).</summary>
        CarteRemise = 1,
        /// <summary>Loyalty by points turned into discounts.</summary>
        CarteFideliteRemise = 2,
        /// <summary>Loyalty by cumulated sales turned into gifts (vouchers, articles).</summary>
        CarteFideliteCadeaux = 3,
        /// <summary>A gift voucher card.</summary>
        BonCadeaux = 4,
    }
}
