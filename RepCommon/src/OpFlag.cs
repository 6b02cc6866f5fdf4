namespace RepCommon
{
    /// <summary>
    /// The prices a value gives the article of a barcode batch (MetierEntrer.AddQte "Prix"):
    /// purchase price, sale price, catalogue purchase price; All for a quantity.
    /// </summary>
    [System.Flags]
    public enum OpFlag
    {
        PAHT = 1,
        PV = 2,
        PAHC = 4,
        All = PAHT | PV | PAHC,
    }
}
