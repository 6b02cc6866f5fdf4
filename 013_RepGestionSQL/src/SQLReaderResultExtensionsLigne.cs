namespace RepGestionBase
{
    /// <summary>Row checks made on a query result.</summary>
    public static class SQLReaderResultExtensionsLigne
    {
        /// <summary>The current row (the reader is placed on it): true when its column given is not NULL.</summary>
        public static bool HasLine(this RepGestionSQL.SQLReaderResult Result, int Colonne)
        {
            return !Result.DataReader.IsDBNull(Colonne);
        }
    }
}
