namespace mellaNia.Common
{
    /// <summary>
    /// Type of the value of an import option (OptionImportion), which gives its input in the
    /// options list: text, number, date, yes/no, separator, text encoding, a button opening a
    /// settings window (Bouton, see TBouton)...
    /// </summary>
    public enum TypeParam
    {
        String,
        Entier,
        Decimal,
        Boolean,
        Date,
        Separateur,
        Encoding,
        Bouton,
        Bon,
        ChequeCad,
        NormeEDI,
        TypeMedia,
    }
}
