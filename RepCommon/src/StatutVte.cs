namespace RepCommon
{
    /// <summary>
    /// Price status of a sale line: normal price, promotion, sales period (Solde; Soldes is the
    /// name the sales-history import gives it), discount, or given away.
    /// </summary>
    public enum StatutVte
    {
        Normal = 0,
        Promo = 1,
        Solde = 2,
        Soldes = Solde,
        Remise = 3,
        Offert = 4,
    }
}
