namespace logger
{
    /// <summary>
    /// Program error ids whose text is given by the caller as the first argument.
    /// </summary>
    public enum ProgErreur
    {
        /// <summary>Other error: the text is the argument (same id as the free error ERR_LIBRE)</summary>
        AUTRE_ID = 150995031,
    }
}
