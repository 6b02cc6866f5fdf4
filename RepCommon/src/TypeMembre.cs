namespace RepCommon
{
    /// <summary>
    /// Order of the name and first name of a customer in the customer search (store parameter
    /// "ParamsTypeMembre"): NOM1_PRENOM, the name then the first name.
    /// </summary>
    public enum TypeMembre
    {
        NOM1_PRENOM,
    }
}
