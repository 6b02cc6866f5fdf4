/*
 * Contracts for mappers that build or fill IAutoSql objects from prefixed reader columns, plus a
 * post-fill hook.
 */
using System.Data;
namespace RepGestionSQL.AutoSql
{
    public interface AutoSqlIMapper<T> where T : IAutoSql
    {
        T Map(IDataReader reader, string prefix);
        void Map(T obj, IDataReader reader, string prefix);
    }
    public interface IAutoSqlFillExt {
        void PostFill();
    }
}
