namespace Browse
{
    /// <summary>How AutoFormat shows the cells of a column.</summary>
    public enum FormatHeaderType
    {
        /// <summary>The value as text.</summary>
        Texte = 0,
        /// <summary>A cell holding several values (object[]): the values joined by the separator given.</summary>
        ListeValeurs = 12,
        /// <summary>A code and its label ("code - label").</summary>
        Code = 1,
        /// <summary>A label (the values read, joined by a space).</summary>
        Libelle = 2,
        /// <summary>A brand name.</summary>
        Marque = 3,
        /// <summary>An amount shown in the currency format (a cell may be (amount, store)).</summary>
        Param = 4,
    }
}
