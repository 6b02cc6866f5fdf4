namespace logger
{
    /// <summary>
    /// Named error ids (the text of an id is not in the repository: the id is shown).
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>Filter category: the disk cache could not be read (argument: its path)</summary>
        ExtractCat_CacheLoadingError = 16777728,
        /// <summary>Filter category: the disk cache could not be written (argument: its path)</summary>
        ExtractCat_CacheSaveError = 16777729,
        /// <summary>Filter category: one key read twice from the category query</summary>
        ExtractCat_LineKeyAdd = 16777730,
        /// <summary>A write that the code does not know how to make (development error)</summary>
        UNDEFINED_SQL_ERROR = 16777731,
        /// <summary>A value given to a query is not of the kind expected</summary>
        INVALID_SQL_PARAMETER = 16777732,
    }
}
