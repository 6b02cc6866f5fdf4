namespace RepGestionBase
{
    /// <summary>The reader calls made on a query result itself (the row reader it holds).</summary>
    public static class SQLReaderResultExtensions
    {
        /// <summary>Moves to the next row of the result; false at the end.</summary>
        public static bool Read(this RepGestionSQL.SQLReaderResult Result) => Result.DataReader.Read();

        /// <summary>The column of the current row as text ("" when NULL).</summary>
        public static string GetString(this RepGestionSQL.SQLReaderResult Result, int i) => Result.DataReader.GetString(i);
    }
}
