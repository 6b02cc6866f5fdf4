namespace RepMetier
{
    /// <summary>
    /// Constant values given as defaults of the columns (SetLecture): decimal zero and one typed as
    /// the numeric columns read them.
    /// </summary>
    public static class CstSql
    {
        public static readonly decimal cstCdecimal_0 = 0m;
        public static readonly decimal cstCdecimal_1 = 1m;
    }
}
