namespace RepCommon
{
    /// <summary>
    /// Weight unit in which a model's weight (modele.poids) is read or written
    /// (see ConvertionMetrique.NormalisationValeur). The stored integers are grams.
    /// </summary>
    public enum UnitePoid
    {
        Gramme = 0,
        Kilogramme = 1,
    }
}
