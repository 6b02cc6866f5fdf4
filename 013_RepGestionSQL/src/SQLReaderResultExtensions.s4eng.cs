namespace RepGestionBase
{
    /// <summary>(s4eng) Row checks made on a query result.</summary>
    public static class SQLReaderResultExtensionsS4eng
    {
        /// <summary>Reads the next row: true when there is one and its column given is not NULL.</summary>
        public static bool HasLine(this RepGestionSQL.SQLReaderResult Result, int Colonne)
        {
            return Result.DataReader.Read() && !Result.DataReader.IsDBNull(Colonne);
        }
    }
}
