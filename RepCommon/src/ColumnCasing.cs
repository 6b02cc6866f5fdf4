namespace RepCommon
{
    /// <summary>
    /// How a column (of a list or an input) shows and checks its text: casing of words, or the
    /// kind of number/date/phone it holds. NotCheck leaves the text as typed.
    /// </summary>
    public enum ColumnCasing
    {
        None = 0,
        NotCheck,
        Upper,
        UpperCase,
        Lower,
        LowerCase,
        FirstUpper,
        StartingMajuscule,
        Capitalize,
        Pascal,
        Float,
        Decimal,
        Int,
        Integer,
        NumberOnly,
        FormatNumber,
        Money,
        Percent,
        Date,
        Tel,
        PrenomNom,
    }
}
