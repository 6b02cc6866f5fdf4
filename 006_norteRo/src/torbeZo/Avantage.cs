namespace torbeZo
{
    /// <summary>How a loyalty card's gift amount is reckoned (OptionFidelite.Avantage).</summary>
    public enum Avantage
    {
        /// <summary>The gift amount is the one kept on the card (carte.montant_cadeaux).</summary>
        AMontant = 0,
        /// <summary>A percentage of the cumulated sales plus the current sale.</summary>
        APoucentage = 1,
        /// <summary>A percentage of the current sale only.</summary>
        APoucentageFrequence = 2,
    }
}
