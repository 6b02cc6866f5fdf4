namespace logger
{
    /// <summary>
    /// Kinds of error raised by the program itself (code of a UEG_Exception): a business rule
    /// refused a value (metierexception).
    /// </summary>
    public enum InternalException
    {
        metierexception = 1,
    }
}
