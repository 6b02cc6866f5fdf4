namespace RepCommon
{
    /// <summary>Kind of a receipt entered by barcodes (entrecbar.op): a delivery, or goods returned by a customer.</summary>
    public enum OpRec
    {
        Livraison = 0,
        RetourClient = 1,
    }
}
