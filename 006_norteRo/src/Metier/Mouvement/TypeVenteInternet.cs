namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// How an internet sale attached to a movement is delivered ("typeventeinternet" column of
    /// mvtent): shipped to the customer (sold online) or collected in the store (click and collect).
    /// A movement without an internet sale keeps the column null.
    /// </summary>
    public enum TypeVenteInternet
    {
        Vendu = 0,
        ClickCollect = 1,
    }
}
