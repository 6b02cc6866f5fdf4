using System.Data.Common;
using System.Threading.Tasks;

namespace TemplateObjet
{
    /// <summary>
    /// Pool of SQL connections as the lower framework sees it: taking and giving back
    /// connections, closing them, planner settings and the exclusive maintenance lock state.
    /// The full pool (schema, base type, state) is RepGestionSQL.ISqlConnectionsPool.
    /// </summary>
    public interface ISqlConnectionsPoolPrimaire
    {
        /// <summary>Takes a connection (open, checked) for the processing; TimeOut in ms, -1 for the default wait</summary>
        DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut = -1);
        Task<DbConnection> GetConnectionAsync(ProgressTraitment ConnectTraitment, int TimeOut = -1);
        /// <summary>Gives the connection back to the pool</summary>
        void Delock(DbConnection Connection);
        Task DelockAsync(DbConnection Connection);
        /// <summary>Closes every connection of the pool</summary>
        void CloseConnections(ProgressTraitment CloseTraitment);
        /// <summary>Closes one connection and removes it from the pool</summary>
        void Close(DbConnection SqlConnection);
        /// <summary>Progress of the operation holding the database exclusively (0 when none)</summary>
        int ExclusiveLockProgress { get; }
        /// <summary>Reason of the exclusive access in force (None when none)</summary>
        SqlMaintenanceOperation ExclusiveLockReason { get; }
        void SetOptimisation(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit);
        void RestaureOptimisation(ProgressTraitment tt, DbConnection SqlConnection);
        Task SetOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit);
        Task RestaureOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection);
    }
}
