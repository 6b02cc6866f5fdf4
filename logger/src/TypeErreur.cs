namespace logger
{
    /// <summary>
    /// Kinds of error a business object raises (UEG_Exception): DonneeInvalide, a value refused by
    /// a setter (the value and the accepted range are the arguments). The text of the id is the
    /// maker's: the id is shown.
    /// </summary>
    public enum TypeErreur
    {
        DonneeInvalide = 16777733,
    }
}
