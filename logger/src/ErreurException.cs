namespace logger
{
    /// <summary>
    /// Kinds of errors raised by the business objects; Metier carries its text as argument (the
    /// free-text error).
    /// </summary>
    public enum ErreurException
    {
        Metier = (int)UEG_Exception.RepErreur.ERR_LIBRE,
    }
}
