namespace RepCommon
{
    /// <summary>Kind of a stock movement entered by barcodes (entmvtbar.op): goods in or out of the store.</summary>
    public enum OpMvt
    {
        AjustementPositif = 0,
        AjustementNegatif = 1,
    }
}
