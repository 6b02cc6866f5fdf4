namespace RepCommon
{
    /// <summary>
    /// SQL conditions on the kind (type) of a row of the code table, by what the code stands for.
    /// Article codes are the barcodes (0 main EAN/GTIN, 1 internal, 2 other) and the codes from 14
    /// up (vouchers and codes that carry an amount, TTypeDeCode); customer cards, salespeople and
    /// internal (prepaid) cards have their own kinds (ConditionCode.CodeCarteClient...).
    /// </summary>
    public static partial class ConditionCode
    {
        public const int CodeCarteClient = 7;
        public const int CodeVendeur = 8;
        public const int CodeCarteInterne = 9;

        public static string RetourWhereArticle(string Alias) => string.Format("({0}.type <= 2 OR {0}.type >= 14)", Alias);

        public static string RetourWhereBon(string Alias) => string.Format("{0}.type IN ({1}, {2})", Alias, (int)TTypeDeCode.CodeBonClient, (int)TTypeDeCode.CodeBonsVente);

        public static string RetourWhereClient(string Alias) => string.Format("{0}.type = {1}", Alias, CodeCarteClient);

        public static string RetourWhereVendeur(string Alias) => string.Format("{0}.type = {1}", Alias, CodeVendeur);

        public static string RetourWhereCarteInterne(string Alias) => string.Format("{0}.type = {1}", Alias, CodeCarteInterne);
    }
}
