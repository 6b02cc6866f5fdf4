namespace logger
{
    /// <summary>
    /// Ids of the system errors that the parts search for in a chain of exceptions
    /// (UEG_Exception.SearchFirstMatchingException).
    /// </summary>
    public static class UError
    {
        /// <summary>An operation refused by the licence (the licence does not hold its option).</summary>
        public const int UERR_SYS_LICENCE_VIOLATION = 33554573;
    }
}
