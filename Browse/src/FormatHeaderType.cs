namespace Browse
{
    /// <summary>How AutoFormat shows the cells of a column.</summary>
    public enum FormatHeaderType
    {
        /// <summary>The value as text.</summary>
        Texte = 0,
        /// <summary>A cell holding several values (object[]): the values joined by the separator given.</summary>
        ListeValeurs = 12,
    }
}
