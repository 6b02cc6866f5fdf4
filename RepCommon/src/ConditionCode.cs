namespace RepCommon
{
    /// <summary>
    /// SQL conditions on the rows of the table code (barcodes): the codes that name an article
    /// (types up to 2 and from 14: EAN/GTIN and the like; the others name vouchers, cards...).
    /// </summary>
    public static class ConditionCode
    {
        public static string RetourWhereArticle(string Alias)
        {
            string a = string.IsNullOrEmpty(Alias) ? "" : Alias + ".";
            return "(" + a + "type <= 2 OR " + a + "type >= 14)";
        }
    }
}
