namespace RepCommon
{
    /// <summary>
    /// Kind of a code of the code table (code.type): the article barcodes (0 primary EAN/GTIN
    /// code, 1 internal code, 2 other code; below 3), the codes typed in, the duplicates, and the
    /// voucher codes (from 14). The importer's kinds (ec...) name the same values.
    /// </summary>
    public enum TTypeDeCode
    {
        /// <summary>Primary barcode of the article (EAN/GTIN).</summary>
        Gencod = 0,
        CODEPRIM = 0,
        Barre = 0,
        ecGencod = 0,
        /// <summary>Internal code of the program.</summary>
        Polaris = 1,
        CodeArticle = 1,
        ReferencePolaris = 1,
        ecCodePolaris = 1,
        /// <summary>Other code (supplier's reference, customer's reference...).</summary>
        Autre = 2,
        ReferenceClient = 2,
        ecCodeBizarre = 2,
        /// <summary>Code typed in by hand.</summary>
        CODESAISIES = 3,
        /// <summary>Code already used by another article.</summary>
        Doublon = 4,
        ecCodeDouble = 4,
        /// <summary>Code of a size availability.</summary>
        CodeDispoTaille = 5,
        /// <summary>No code.</summary>
        Sans = 6,
        /// <summary>Voucher of a customer.</summary>
        CodeBonClient = 14,
        /// <summary>Voucher sold.</summary>
        CodeBonsVente = 15,
        /// <summary>Voucher code of kind A, B, C (B and C carry an amount).</summary>
        TypeCodeA = 16,
        TypeCodeB = 17,
        TypeCodeC = 18,
    }
}
