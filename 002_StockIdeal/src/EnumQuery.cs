namespace StockIdeal
{
    /// <summary>Identifiers (SQLQuery.UID) of the queries ManageStockI reads in one go.</summary>
    public enum EnumQuery
    {
        r_Magasin = 1,
        r_Articles = 2,
    }
}
