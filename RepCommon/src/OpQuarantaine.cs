namespace RepCommon
{
    /// <summary>The "quarantaine" column written by the barcode batch update: 0 for a row alive.</summary>
    public enum OpQuarantaine
    {
        OK = 0,
    }
}
