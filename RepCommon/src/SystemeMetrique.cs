namespace RepCommon
{
    /// <summary>
    /// Unit system of a model's quantities (modele.unite): none (sold by the piece), the metric,
    /// imperial or decimal length systems, weight, volume, size, and the display modes of
    /// quantities (whole numbers, every unit, the smallest unit).
    /// </summary>
    public enum SystemeMetrique
    {
        Aucun = 0,
        Europeen,
        Metrique,
        Imperiale,
        Decimal,
        Poids,
        Volume,
        Taille,
        Entier,
        ToutUnite,
        PlusPetite,
    }
}
