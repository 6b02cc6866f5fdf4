/*
 * Hands out pooled database connections, limits how many are out at once with a semaphore, checks
 * or reopens each one before use, and takes them back. GetConnection and GetConnectionAsync wait
 * on the current semaphore and take a queued idle connection or create one. They then probe or
 * reopen it through _AssureConnectionIsOk, which on the first successful open also detects the
 * server version and loads the schema. Callers hand a connection back with Delock, which queues it
 * as idle and releases the semaphore slot it took, or drop it with Close. _ConnectionsList,
 * _ConnectionsAvailable and _ConnectionsMap change only under lock(_ConnectionsList), and each
 * in-use connection carries the semaphore it must release.
 */
using logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LoadResources;
using NetworkLayer.Utilitaires;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{

    public partial class SqlConnectionsPool2 : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Set by DetectSGBDMVersion on the first open that finds it null, and nothing here resets
        /// it. Connected therefore turns true after the first successful open even when the server
        /// is not PostgreSQL, in which case the version is 1.0.
        /// </summary>
        public Version VersionSGBDM { get; private set; }

        /// <summary>
        /// Indique si la version du serveur SGBD a été détectée
        /// </summary>
        public bool Connected { get { return VersionSGBDM != null; } }

        /// <summary>
        /// Guards only _NbQueries; the connection collections use _ConnectionsList itself as their
        /// lock.
        /// </summary>
        private readonly object _StatSyncObj = new object();

        /// <summary>
        /// Idle connections in the order they were returned; each one is also in _ConnectionsList
        /// and _ConnectionsMap.
        /// </summary>
        private Queue<SqlConnection> _ConnectionsAvailable = new Queue<SqlConnection>();
        /// <summary>
        /// Every connection the pool owns, idle or in use; its Count feeds NbActiveConnections and
        /// the Id of each new connection.
        /// </summary>
        private List<SqlConnection> _ConnectionsList = new List<SqlConnection>();
        /// <summary>
        /// Maps the provider connection given to callers back to its pool entry, so Delock, Close
        /// and the optimisation methods can find it from a DbConnection.
        /// </summary>
        private Dictionary<DbConnection, SqlConnection> _ConnectionsMap = new Dictionary<DbConnection, SqlConnection>();

        public long NbQueries { get { return _NbQueries; } }
        long _NbQueries = 0;

        /// <summary>
        /// Increments under its own lock because ++ on a long is not atomic across threads.
        /// </summary>
        public void CountQuery()
        {
            lock (_StatSyncObj)
                _NbQueries++;
        }

        /// <summary>
        /// Builds a snapshot under the pool lock; the returned list does not follow later takes or
        /// returns.
        /// </summary>
        public List<SqlConnectionInfo> ConnectionsInfo 
        { 
            get 
            { 
                lock(_ConnectionsList)
                    return (from c in this._ConnectionsList select new SqlConnectionInfo(c)).ToList(); 
            } 
        }

        public InfoTables BaseSchema { get; private set; }
        public StringSQL.BaseType TypeBase => StringSQL.GetConnectionType(_dbUrl);
        /// <summary>
        /// Statut de la connexion vis à vis de la demande d'arrêter le service
        /// </summary>
        public PoolerState State => _State;

        /// <summary>Le nombre maxi de connexion____</summary>
        public int MaxConcurrentConnect => _MaxConcurrentConnect;
        /// <summary>Le nombre de connexion actuellement ouverte____</summary>
        public int NbActiveConnections
        {
            get
            {
                lock (_ConnectionsList)
                    return _ConnectionsList.Count;
            }
        }
        /// <summary>
        /// In-use count is total minus idle: 3 pooled connections with 1 queued idle give 2.
        /// </summary>
        public int NbUsedConnections
        {
            get
            {
                lock (_ConnectionsList)
                    return _ConnectionsList.Count - _ConnectionsAvailable.Count;
            }
        }

        private PoolerState _State = PoolerState.Initing;

        private int _MaxConcurrentConnect = 1;
        /// <summary>
        /// Replaces the semaphore rather than resizing it, and passing the current value returns at
        /// once. The new semaphore starts with all maxConn slots free. Connections already handed
        /// out keep a reference to the semaphore they took, and release that one.
        /// </summary>
        public void SetMaximumConcurrentConnection(int maxConn)
        {
            if (maxConn == MaxConcurrentConnect)
                return;
            _MaxConcurrentConnect = maxConn;
            _PoolMaxConcurrentAccess = new SemaphoreSlim(maxConn);
        }

        private VNWURL _dbUrl = new VNWURL();

        /// <summary>
        /// A null value on either side becomes a new VNWURL, so _dbUrl is never null when
        /// GetConnection checks its Host.
        /// </summary>
        public VNWURL DbURL
        {
            get => _dbUrl?.Clone() ?? new VNWURL();
            set => _dbUrl = value?.Clone() ?? new VNWURL();
        }

        private readonly object _BaseSchemaSyncObject = new object();

        /// <summary>
        /// Limits how many connections can be out at once; starts with one slot to match
        /// _MaxConcurrentConnect.
        /// </summary>
        private SemaphoreSlim _PoolMaxConcurrentAccess = new SemaphoreSlim(1);


        public SqlConnectionsPool2()
        {

        }

        /// <summary>
        /// Obtain the version of the SGBMD connected if not already detected
        /// </summary>
        /// <param name="tt"></param>
        /// <param name="SqlConnection"></param>
        private void DetectSGBDMVersion(ProgressTraitment tt, DbConnection SqlConnection)
        {
            // Version du PostGreSQL
            Version gotVersion = null;
            try
            {
                if (StringSQL.GetConnectionType(_dbUrl) == StringSQL.BaseType.PostGreSQL)
                {
                    string[] l = SqlConnection.ServerVersion.Split(new char[] { ' ', '.', ',', ';' });
                    if (l.Length > 3)
                        gotVersion = new Version(Convert.ToInt32(l[0]), Convert.ToInt32(l[1]), Convert.ToInt32(l[2]), Convert.ToInt32(l[3]));
                    else if (l.Length > 2)
                        gotVersion = new Version(Convert.ToInt32(l[0]), Convert.ToInt32(l[1]), Convert.ToInt32(l[2]), 0);
                    else if (l.Length > 1)
                        gotVersion = new Version(Convert.ToInt32(l[0]), Convert.ToInt32(l[1]), 0, 0);
                }
            }
            catch (Exception ex)
            {
                // l'exception ne représente pas un soucis, on aura une version par defaut
                tt.Logs.Warning(ex, "Impossible de rétribuer la version du serveur SQL !");
            }
            // Falls back to 1.0 for other servers, a single-token string or a parse failure. After
            // this call VersionSGBDM is never null, so the first-open branch in
            // _AssureConnectionIsOk does not run again.
            VersionSGBDM = gotVersion ?? new Version(1, 0);
        }

        /// <summary>
        /// Ensure the connection is viable
        /// First check is time limit reached if 5 sec
        /// Second check if connection still open if not, open it
        /// </summary>
        /// <param name="tt"></param>
        /// <param name="conn"></param>
        private void _AssureConnectionIsOk(ProgressTraitment tt, SqlConnection conn)
        {
            // An open connection is probed only when more than _TimeBeforeChecking seconds have
            // passed since LastChecked; one checked 3 seconds ago is used without a round trip.
            TimeSpan delai = DateTime.UtcNow - conn.LastChecked;
            if (delai.TotalSeconds > _TimeBeforeChecking)
                if (conn.DbConnection.State == System.Data.ConnectionState.Open)
                {
                    // On vérifie qu'elle est tjs en ligne
                    try
                    {
                        // A failed or unexpected probe is swallowed and the connection closed,
                        // which sends it into the reopen branch below instead of failing the
                        // caller.
                        using (tt.Doing("Vérification connecteur"))
                            using (var cmd = conn.DbConnection.CreateCommand())
                            {
                                cmd.CommandText = "SELECT 99";
                                if (Convert.ToInt16(cmd.ExecuteScalar()) == 99)
                                    conn.LastChecked = DateTime.UtcNow;
                                else
                                    throw new Exception("Erreur sur la connexion");
                            }
                    }
                    catch
                    {
                        conn.DbConnection.Close();
                    }
                }
            if (conn.DbConnection.State != System.Data.ConnectionState.Open)
            {
                // On ouvre la conn
                using (tt.Doing("Ouverture connexion sur «{0}»", _dbUrl.ToSecureString()))
                {
                    // Close comes first because DbConnection.Open throws on a connection that is
                    // not closed, including a broken one.
                    conn.DbConnection.Close();
                    conn.DbConnection.Open();
                    try
                    {
                        // Sauvegarde les paramètre d'optimisation pour ne pas les avoirs perdu
                        conn.SauveOptimisation(tt);
                        // LastChecked is not updated here, so a freshly opened connection is
                        // probed again the next time it is handed out after the delay.
                        conn.ConnectionDate = DateTime.UtcNow;
                        // Only the first open after construction enters this branch. It clears the
                        // lost-connection and conversion-error flags, fixes the version, and tries
                        // to load the schema. Schema failures are ignored so the connection can
                        // still be used.
                        if (VersionSGBDM == null)
                        {
                            _State &= ~PoolerState.LostConnetion;
                            _State &= ~PoolerState.ConversionError;
                            DetectSGBDMVersion(tt, conn.DbConnection);
                            try
                            {
                                ReloadSchema(tt, conn.DbConnection);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                        // erreur type parametre incorect sur un serveur postgres on ferme notre connection
                        conn.DbConnection.Close();
                        // Any failure after Open, such as the SHOW queries in SauveOptimisation
                        // failing, closes the connection before rethrowing so it is not left open.
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Async twin of _AssureConnectionIsOk with the same probe, reopen and first-open steps.
        /// The probe, the open and the saved-settings queries observe tt.CancellationToken; version
        /// detection stays synchronous.
        /// </summary>
        private async Task _AssureConnectionIsOkAsync(ProgressTraitment tt, SqlConnection conn)
        {
            TimeSpan delai = DateTime.UtcNow - conn.LastChecked;
            if (delai.TotalSeconds > _TimeBeforeChecking)
                if (conn.DbConnection.State == System.Data.ConnectionState.Open)
                {
                    // On vérifie qu'elle est tjs en ligne
                    try
                    {
                        using (tt.Doing("Vérification connecteur"))
                            using (var cmd = conn.DbConnection.CreateCommand())
                            {
                                cmd.CommandText = "SELECT 99";

                                if (Convert.ToInt16(await cmd.ExecuteScalarAsync(tt.CancellationToken).ConfigureAwait(false)) == 99)
                                    conn.LastChecked = DateTime.UtcNow;
                                else
                                    throw new Exception("Erreur sur la connexion");
                            }
                    }
                    catch
                    {
                        conn.DbConnection.Close();
                    }
                }
            if (conn.DbConnection.State != System.Data.ConnectionState.Open)
            {
                // On ouvre la conn
                using (tt.Doing("Ouverture connexion sur «{0}»", _dbUrl.ToSecureString()))
                {
                    conn.DbConnection.Close();
                    await conn.DbConnection.OpenAsync(tt.CancellationToken).ConfigureAwait(false);
                    try
                    {
                        // Sauvegarde les paramètre d'optimisation pour ne pas les avoirs perdu
                        await conn.SauveOptimisationAsync(tt).ConfigureAwait(false); ;
                        conn.ConnectionDate = DateTime.UtcNow;
                        if (VersionSGBDM == null)
                        {
                            _State &= ~PoolerState.LostConnetion;
                            _State &= ~PoolerState.ConversionError;
                            DetectSGBDMVersion(tt, conn.DbConnection);
                            try
                            {
                                await ReloadSchemaAsync(tt, conn.DbConnection).ConfigureAwait(false);
                            }
                            catch
                            {
                                // pas important si pas pue recupérer le schema on fera avec ultérieurement
                            }
                        }
                    }
                    catch
                    {
                        // erreur type parametre incorect sur un serveur postgres on ferme notre connection
                        conn.DbConnection.Close();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the oldest idle connection, or, when none is queued, creates one and registers it
        /// in the list and the map. Either way it is marked in use by storing the semaphore the
        /// caller holds, all under the pool lock. A new Id is the list count plus one, so the first
        /// connection gets 1.
        /// </summary>
        private SqlConnection _FindAvailableConnection(SemaphoreSlim lockObj)
        {
            SqlConnection connection = null;
            lock (_ConnectionsList)
            {
                if (_ConnectionsAvailable.Count > 0)
                {
                    connection = _ConnectionsAvailable.Dequeue();
                    connection._LockObj = lockObj;
                }
                else
                {
                    // Création nouvelle connexion disponnible
                    connection = new SqlConnection(_ConnectionsList.Count + 1, StringSQL.CreateConnection(_dbUrl));
                    connection._LockObj = lockObj;
                    _ConnectionsList.Add(connection);
                    _ConnectionsMap.Add(connection.DbConnection, connection);
                }
            }
            return connection;
        }

        /// <summary>
        /// Connect/Open pool (if we run it in several thread - we cna have to wait/sleep if previous thread not terminate his job)
        /// </summary>
        public virtual DbConnection GetConnection(ProgressTraitment tt, int timeOut = -1)
        {
            // An empty host fails before any slot is taken, and this error is not wrapped by the
            // catch below.
            if (_dbUrl.Host == "")
                throw new UEG_Exception(33554570);

            // Ajoute une tache automatique si nécessaire
            bool autoTraitment = false;
            // Without a caller-supplied ProgressTraitment a temporary one is created and disposed
            // in the finally block.
            if (tt == null)
            {
                tt = new ProgressTraitment(LString.From("Interrogation base"), null, null);
                autoTraitment = true;
            }
            // Every failure below, the wait timeout included, is rethrown wrapped in UEG_Exception
            // with code 16777251 and host[:port]. A timeOut of -1 becomes 300000 ms (5 minutes),
            // so the call never waits without limit.
            try
            {
                // On fonce sur la base
                if (timeOut == -1)
                    timeOut = 5 * 60 * 1000; // 5 minutes
                DateTime limiteTime = DateTime.UtcNow.AddMilliseconds(timeOut);

                using (tt.Doing("Attente de connexion SQL"))
                {
                    // The semaphore is read once, so the slot taken here is the one released on
                    // failure or later by Delock through _LockObj, even if
                    // SetMaximumConcurrentConnection swaps the field meanwhile.
                    var lockObj = _PoolMaxConcurrentAccess;
                    // Running out of time throws before anything is taken, so no slot is released.
                    if (!lockObj.Wait(timeOut))
                        throw new TimeoutException("Délai d'attente de connexion SQL dépassé");
                    try
                    {
                        // Recherche connexion disponnible
                        var connection = _FindAvailableConnection(lockObj);
                        try
                        {
                            // In debug mode the caller's stack trace is stored, so ConnectionsInfo
                            // can show who holds each connection; Delock clears it.
                            if (ULog.AppLog.DebugMode)
                                connection.Initiator = System.Environment.StackTrace;

                            // Ouvre la conn et assure sa viabilité pour un querry
                            _AssureConnectionIsOk(tt, connection);

                            // The slot stays taken after returning, and the caller frees it by
                            // handing the connection to Delock or Close.
                            return connection.DbConnection;
                        }
                        catch
                        {
                            // Clearing _LockObj first makes the Delock inside Close do nothing.
                            // The slot is then released exactly once, by the outer catch, and the
                            // failed connection leaves the pool instead of being queued as idle.
                            connection._LockObj = null;
                            Close(connection);
                            throw;
                        }
                    }
                    catch
                    {
                        lockObj.Release();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Host "db" with port 5432 gives "db:5432"; a port of 0 or less leaves just "db".
                string host = _dbUrl.Host;
                if (_dbUrl.Port > 0)
                    host += ":" + _dbUrl.Port.ToString();
                throw new UEG_Exception(ex, 16777251, host);
            }
            finally
            {
                if (autoTraitment)
                    tt.Dispose();
            }
        }
        
        /// <summary>
        /// Connect/Open pool (if we run it in several thread - we cna have to wait/sleep if previous thread not terminate his job)
        /// </summary>
        public virtual async Task<DbConnection> GetConnectionAsync(ProgressTraitment tt, int timeOut = -1)
        {
            if (_dbUrl.Host == "")
                throw new UEG_Exception(33554570);

            // Ajoute une tache automatique si nécessaire
            bool autoTraitment = false;
            if (tt == null)
            {
                tt = new ProgressTraitment(LString.From("Interrogation base"), null, null);
                autoTraitment = true;
            }
            try
            {
                // On fonce sur la base
                if (timeOut == -1)
                    timeOut = 5 * 60 * 1000; // 5 minutes
                DateTime limiteTime = DateTime.UtcNow.AddMilliseconds(timeOut);

                using (tt.Doing("Attente de connexion SQL"))
                {
                    // Same steps as GetConnection, with the probe and open awaited; every failure,
                    // cancellation included, leaves through the wrapping catch below.
                    var lockObj = _PoolMaxConcurrentAccess;
                    // As in the sync path, a timeout or cancellation throws before anything is
                    // taken.
                    if (!await lockObj.WaitAsync(timeOut, tt.CancellationToken).ConfigureAwait(false))
                        throw new TimeoutException("Délai d'attente de connexion SQL dépassé");
                    try
                    {
                        // Recherche connexion disponnible
                        var sqlConn = _FindAvailableConnection(lockObj);
                        try
                        {
                            if (ULog.AppLog.DebugMode)
                                sqlConn.Initiator = System.Environment.StackTrace;

                            // Ouvre la conn et assure sa viabilité pour un querry
                            await _AssureConnectionIsOkAsync(tt, sqlConn).ConfigureAwait(false);
                            return sqlConn.DbConnection;
                        }
                        catch
                        {
                            // As in the sync path, nulling _LockObj keeps Close from releasing, so
                            // only the outer catch releases the slot.
                            sqlConn._LockObj = null;
                            Close(sqlConn);
                            throw;
                        }
                    }
                    catch
                    {
                        lockObj.Release();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                string host = _dbUrl.Host;
                if (_dbUrl.Port > 0)
                    host += ":" + _dbUrl.Port.ToString();
                throw new UEG_Exception(ex, 16777251, host);
            }
            finally
            {
                if (autoTraitment)
                    tt.Dispose();
            }
        }
  
        /// <summary>
        /// Decides whether a connection can be reused after ex. The result is false when its state
        /// is Broken or Closed. It is also false when ex or any exception down its InnerException
        /// chain is a CancelException or a UEG_Exception with code 16777251, the code GetConnection
        /// wraps its failures with. For example, an Open connection and a TimeoutException wrapped
        /// by GetConnection give false.
        /// </summary>
        public bool GetBaseIntegrity(Exception ex, DbConnection sqlConn)
        {
            // Test de la nature d'erreur pour savoir si la connection est endomagée
            Exception exT = ex;
            bool goodIntegrity = (sqlConn.State & ConnectionState.Broken) != ConnectionState.Broken && sqlConn.State != ConnectionState.Closed;
            if (goodIntegrity)
                while (exT != null)
                {
                    if (exT is UEG_Exception && ((UEG_Exception)exT).UError.IdErr == 16777251)
                    {
                        goodIntegrity = false;
                        break;
                    }
                    else if (exT is CancelException)
                    {
                        goodIntegrity = false;
                        break;
                    }
                    exT = exT.InnerException;
                }
            return goodIntegrity;
        }


        /// <summary>
        /// Close a specific DbConnection
        /// </summary>
        /// <param name="SqlConnection"></param>
        public virtual void Close(DbConnection SqlConnection)
        {
            // Connections the pool does not know are ignored.
            lock (_ConnectionsList)
                if (_ConnectionsMap.ContainsKey(SqlConnection))
                    Close(_ConnectionsMap[SqlConnection]);
        }

        /// <summary>
        /// Removes a connection from the pool for good and closes it, swallowing any error. Delock
        /// runs first, so a connection still holding a slot releases it and is queued, and the
        /// queue is then rebuilt without it. Monitor locks are reentrant, so the nested lock inside
        /// Delock does not block.
        /// </summary>
        private void Close(SqlConnection connection)
        {
            try
            {
                lock (_ConnectionsList)
                {
                    Delock(connection.DbConnection);
                    _ConnectionsList.Remove(connection);
                    _ConnectionsMap.Remove(connection.DbConnection);

                    if (!connection.InUse)
                    {
                        // Suppression de la référence dans les dispo
                        int count = _ConnectionsAvailable.Count();
                        // Rotates the queue once: each of the count entries is dequeued and
                        // re-enqueued unless it is this connection, so the others keep their
                        // order. Queue A,B,C with B removed leaves A,C.
                        while (count-- > 0)
                        {
                            var gotConnection = _ConnectionsAvailable.Dequeue();
                            if (gotConnection != connection)
                                _ConnectionsAvailable.Enqueue(gotConnection);
                        }
                    }
                    connection._LockObj = null;
                }
                // The provider close runs after the collections are updated, so no other thread
                // can take this connection from the queue while it closes.
                connection.DbConnection.Close();
            }
            catch
            { }
        }

        /// <summary>
        /// Reload the schema of the database
        /// </summary>
        /// <param name="tt"></param>
        /// <param name="timeout"></param>
        public void ReloadSchema(ProgressTraitment tt, int timeout = -1)
        {
            // Takes a pooled slot for the load and returns it in finally. If this is the first
            // open, GetConnection may already have loaded the schema once before this reload.
            var sqlConn = GetConnection(tt, timeout);
            try
            {
                ReloadSchema(tt, sqlConn);
            }
            finally
            {
                Delock(sqlConn);
            }
        }

        public void ReloadSchema(ProgressTraitment tt, DbConnection sqlConn)
        {
            // BaseSchema is replaced only when GetShema returns; an exception leaves the previous
            // schema in place.
            using (tt.Doing("Chargement du schéma de la base"))
                BaseSchema = InfoTables.GetShema(sqlConn);
        }

        public async Task ReloadSchemaAsync(ProgressTraitment tt, DbConnection sqlConn)
        {
            using (tt.Doing("Chargement du schéma de la base"))
            {
                // The schema loader is synchronous, so it runs on the thread pool and the awaiting
                // caller is not blocked.
                var schema = await Task.Run(() => InfoTables.GetShema(sqlConn)).ConfigureAwait(false);
                BaseSchema = schema;
            }
        }

        /// <summary>
        /// Reinit le lock connection in pool sothe it cvan be used by othe thread
        /// </summary>
        /// <param name="connection"></param>
        public void Delock(DbConnection connection)
        {
            if (connection == null)
                return;
            
            SemaphoreSlim toRelease = null;
            lock (_ConnectionsList)
            {
                // Only a known connection that still holds a slot is queued and released. A second
                // Delock on the same connection, or one on a closed connection, does nothing.
                if (_ConnectionsMap.ContainsKey(connection))
                {
                    var sqlcnn = _ConnectionsMap[connection];
                    if (sqlcnn != null && sqlcnn._LockObj != null)
                    {
                        toRelease = sqlcnn._LockObj;
                        sqlcnn.Initiator = "";
                        sqlcnn._LockObj = null;
                        // Queued at the back, so idle connections are reused in the order they
                        // were returned.
                        _ConnectionsAvailable.Enqueue(sqlcnn);
                    }
                }
            }
            // Pour des raisons de dead lock potenciel il est impératif qu'il soit fait en dehors du lock précédent
            if(toRelease != null)
                toRelease.Release();
        }
        /// <summary>
        /// Completes synchronously; Delock itself does no I/O.
        /// </summary>
        public Task DelockAsync(DbConnection connection)
        {
            Delock(connection); 
            return Task.CompletedTask;
        }

        /// <summary>
        /// Close all connections
        /// I don't see any exemple where this code isn't to be called in sync mode
        /// </summary>
        public void CloseConnections(ProgressTraitment closeTraitment)
        {
            try
            {
                // Closes and forgets every connection, idle or in use, and clears BaseSchema even
                // when the pool was empty. VersionSGBDM is kept, so the next opened connection
                // does not reload the schema, and BaseSchema stays null until ReloadSchema is
                // called.
                lock (_ConnectionsList)
                {
                    if (_ConnectionsList.Count > 0)
                    {
                        closeTraitment.Logs.Debug("Fermeture des liens SQL !");
                        foreach (var sqlConn in _ConnectionsList)
                            try
                            { sqlConn.DbConnection.Close(); }
                            catch
                            { }
                        _ConnectionsAvailable.Clear();
                        _ConnectionsMap.Clear();
                        _ConnectionsList.Clear();
                    }
                }
                // plus de schema valable 
                BaseSchema = null;
            }
            catch { }
        }

        public bool IsSGBDMOverloaded(DbException e)
        {
            // Matches lowercased substrings of the message: "Deadlock detected" or "Connection
            // Timeout Expired" both return true.
            string sErrMsg = e.Message.ToLower();
            if (sErrMsg.Contains("timeout") ||          // peut veouloire aussi dire que la connexion au serveur ne marche plus 
                sErrMsg.Contains("deadlock") ||
                sErrMsg.Contains("could not read block") ||
                sErrMsg.Contains("canceling statement due") ||
                sErrMsg.Contains("permission denied") ||
                sErrMsg.Contains("invalid block"))
                return true;
            return false;
        }
        public bool IsSGBDMOverloaded(Exception e)
        {
            // Only the DbException returned by UEG_Exception.ContainsDbError is checked; a null or
            // non-DbException result gives false.
            var firstExcp = UEG_Exception.ContainsDbError(e) as DbException;
            // On va inspecter toutes les erreurs
            return firstExcp != null && IsSGBDMOverloaded(firstExcp);
        }

        /// <summary>
        /// UpdatingSGBDM is one bit of _State, set or cleared without touching the other flags.
        /// </summary>
        public void SignalSGBDMLockForUpdate(bool Block)
        {
            if (Block)
                _State |= PoolerState.UpdatingSGBDM;
            else
                _State &= ~PoolerState.UpdatingSGBDM;
        }

        /// <summary>
        /// The flag stays set until the first-open branch of _AssureConnectionIsOk clears it, which
        /// runs only while VersionSGBDM is null.
        /// </summary>
        public void SignalConversionError()
        {
            _State |= PoolerState.ConversionError;
        }

        /// <summary>
        /// Looks up the pool entry under the lock but runs the SET commands outside it, so other
        /// threads are not blocked during the round trips. An unknown connection is ignored.
        /// </summary>
        public void SetOptimisation(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            SqlConnection connection = null;
            lock (_ConnectionsList)
            {
                if (_ConnectionsMap.ContainsKey(SqlConnection))
                    connection = _ConnectionsMap[SqlConnection];
            }
            if (connection != null)
                connection.SetOptimisation(tt, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }
        /// <summary>
        /// Writes back the values SauveOptimisation saved when the connection was last opened; an
        /// unknown connection is ignored.
        /// </summary>
        public void RestaureOptimisation(ProgressTraitment tt, DbConnection SqlConnection)
        {
            SqlConnection connection = null;
            lock (_ConnectionsList)
            {
                if (_ConnectionsMap.ContainsKey(SqlConnection))
                    connection = _ConnectionsMap[SqlConnection];
            }
            if (connection != null)
                connection.RestaureOptimisation(tt);
        }

        /// <summary>
        /// Async twin of SetOptimisation with the same lookup rule.
        /// </summary>
        public async Task SetOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            SqlConnection connection = null;
            lock (_ConnectionsList)
            {
                if (_ConnectionsMap.ContainsKey(SqlConnection))
                    connection = _ConnectionsMap[SqlConnection];
            }
            if (connection != null)
                await connection.SetOptimisationAsync(tt, geqo_threshold, join_collapse_limit, from_collapse_limit).ConfigureAwait(false);
        }
        public async Task RestaureOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection)
        {
            SqlConnection connection = null;
            lock (_ConnectionsList)
            {
                if (_ConnectionsMap.ContainsKey(SqlConnection))
                    connection = _ConnectionsMap[SqlConnection];
            }
            if (connection != null)
                await connection.RestaureOptimisationAsync(tt).ConfigureAwait(false);
        }

}
    
}
