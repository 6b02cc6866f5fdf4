namespace RepGestionSQL.AutoSql
{
    /// <summary>
    /// Marks a data class read by AutoSqlQuery&lt;T&gt;: its public fields and properties carrying
    /// [AutoSql("sql expression")] are the columns selected and filled. The class needs a public
    /// parameterless constructor (the mapper built by MapperCollection creates it).
    /// </summary>
    public interface IAutoSql
    {
    }
}
