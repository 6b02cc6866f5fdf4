namespace RepCommon
{
    /// <summary>
    /// Kind (code.type) of the codes found by the barcode look-ups that do not match the code as
    /// read: a partial barcode (read without its last character) and a code decoded by calcodage
    /// both match "other" codes (type 2) of the articles.
    /// </summary>
    public enum TCodeBarre
    {
        Partiel = 2,
        PrologBase = 2,
    }
}
