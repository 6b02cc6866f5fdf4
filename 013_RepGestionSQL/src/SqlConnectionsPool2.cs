/*
 * Defines the pool's per-connection record and a read-only snapshot of it, plus the probe delay
 * used by the connection checks. Each SqlConnection pairs a provider connection with the semaphore
 * slot it holds, so InUse is true exactly while _LockObj is set. On every open the pool calls
 * SauveOptimisation to read three PostgreSQL planner settings from the new session.
 * SetOptimisation changes them for that session, and RestaureOptimisation writes the saved values
 * back.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using logger;
using LoadResources;
using NetworkLayer.Utilitaires;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{
    public partial class SqlConnectionsPool2 : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Seconds a connection may go without a probe. _AssureConnectionIsOk sends SELECT 99 only
        /// when LastChecked is older than this: 6 seconds after the last check triggers it, exactly
        /// 5 does not.
        /// </summary>
        private const int _TimeBeforeChecking = 5; // en seconde

        /// <summary>
        /// Copies the three fields at construction, so ConnectionsInfo callers see a fixed picture
        /// that does not follow later changes.
        /// </summary>
        public class SqlConnectionInfo
        {
            public readonly bool InUse;
            public readonly int Id;
            public readonly string Initiator;

            internal SqlConnectionInfo(SqlConnection sql)
            {
                InUse = sql.InUse;
                Id = sql.Id;
                Initiator = sql.Initiator;
            }
        }

        /// <summary>
        /// Id and DbConnection are fixed at creation. The pool sets _LockObj while a caller holds
        /// the connection and clears it on Delock or Close.
        /// </summary>
        internal class SqlConnection
        {
            public readonly int Id;
            public readonly DbConnection DbConnection;
            public SemaphoreSlim _LockObj;
            public bool InUse => _LockObj != null;
            public DateTime ConnectionDate = new DateTime(2000, 1, 1);
            /// <summary>
            /// LastChecked starts far in the past, so the first check always finds the delay
            /// exceeded; ConnectionDate is set on each open.
            /// </summary>
            public DateTime LastChecked = new DateTime(2000, 1, 1);
            public string Initiator = "";

            //----------------- Optimisation
            private int geqo_threshold = 12;
            /// <summary>
            /// These starting values are replaced by SauveOptimisation each time the connection
            /// opens, and RestaureOptimisation writes back whatever was saved last.
            /// </summary>
            private int join_collapse_limit = 8;
            private int from_collapse_limit = 8;
            //-----------------


            public SqlConnection(int Id, System.Data.Common.DbConnection DbConnection)
            {
                this.Id = Id;
                this.DbConnection = DbConnection;
            }

            public override string ToString()
            {
                return String.Format("Connexion SQL : {0}, InUse = {1}", DbConnection.ConnectionString, InUse);
            }

            //-----------------------------------------
            // Sauvegarde d'optimisation que nous allons perdre lorsque nous ouvrons ce type d'ordre.
            internal void SauveOptimisation(ProgressTraitment tt)
            {
                // SHOW returns each setting as text, which Convert.ToInt32 parses. A non-integer
                // reply throws, and _AssureConnectionIsOk then closes the connection and rethrows.
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = "SHOW geqo_threshold;";
                    geqo_threshold = Convert.ToInt32(cmd.ExecuteScalar());
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = "SHOW join_collapse_limit;";
                    join_collapse_limit = Convert.ToInt32(cmd.ExecuteScalar());
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = "SHOW from_collapse_limit;";
                    from_collapse_limit = Convert.ToInt32(cmd.ExecuteScalar());
                }

            }
            /// <summary>
            /// Same three reads, each awaited and cancellable through tt.CancellationToken.
            /// </summary>
            internal async Task SauveOptimisationAsync(ProgressTraitment tt)
            {
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = "SHOW geqo_threshold;";
                    var o = await cmd.ExecuteScalarAsync(tt.CancellationToken).ConfigureAwait(false);
                    geqo_threshold = Convert.ToInt32(o);
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = "SHOW join_collapse_limit;";
                    var o = await cmd.ExecuteScalarAsync(tt.CancellationToken).ConfigureAwait(false);
                    join_collapse_limit = Convert.ToInt32(o);
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = "SHOW from_collapse_limit;";
                    var o = await cmd.ExecuteScalarAsync(tt.CancellationToken).ConfigureAwait(false);
                    from_collapse_limit = Convert.ToInt32(o);
                }
            }
        
            /// <summary>
            /// Applies to this session only. The integers are formatted straight into the SET text,
            /// so 20 gives "SET geqo_threshold = 20".
            /// </summary>
            public void SetOptimisation(ProgressTraitment tt, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET geqo_threshold = {0}", geqo_threshold);
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET join_collapse_limit = {0}", join_collapse_limit);
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET from_collapse_limit = {0}", from_collapse_limit);
                    cmd.ExecuteNonQuery();
                }
            }
            public async Task SetOptimisationAsync(ProgressTraitment tt, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {

                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET geqo_threshold = {0}", geqo_threshold);
                    await cmd.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET join_collapse_limit = {0}", join_collapse_limit);
                    await cmd.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET from_collapse_limit = {0}", from_collapse_limit);
                    await cmd.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                }
            }
        
            /// <summary>
            /// Undoes SetOptimisation by resending the values read at the last open; if the
            /// connection was reopened since, those are the new session's values.
            /// </summary>
            public void RestaureOptimisation(ProgressTraitment tt)
            {
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET geqo_threshold = {0}", geqo_threshold);
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET join_collapse_limit = {0}", join_collapse_limit);
                    cmd.ExecuteNonQuery();
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET from_collapse_limit = {0}", from_collapse_limit);
                    cmd.ExecuteNonQuery();
                }
            }
            /// <summary>
            /// Async twin of RestaureOptimisation, with each SET cancellable through
            /// tt.CancellationToken.
            /// </summary>
            public async Task RestaureOptimisationAsync(ProgressTraitment tt)
            {
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET geqo_threshold = {0}", geqo_threshold);
                    await cmd.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET join_collapse_limit = {0}", join_collapse_limit);
                    await cmd.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                }
                using (var cmd = DbConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SET from_collapse_limit = {0}", from_collapse_limit);
                    await cmd.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
