/*
 * Keeps a bounded pool of database connections to one URL, hands them out to callers and takes
 * them back through Delock. GetConnection waits on the pool monitor and then either takes a queued
 * idle connection, pinging it first if it is old or closed, or creates a new one while under
 * MaxConcurrentConnect. On the first open after CloseConnections it also reads the server version,
 * raises the original-connection events and loads the table schema. ObtainExclusiveAccess pushes a
 * lock context that makes other threads' GetConnection loops wait, and closes every connection
 * except the caller's, until ReleaseExclusiveAccess pops it. Three locks cooperate:
 * _PoolAccessSyncObj serialises checkout and URL changes, _ConnectionsAll guards the collections,
 * and _LOCKING_CONTEXTS guards the lock stack; an auto-reset event wakes waiters when a connection
 * is returned or a lock released.
 */
using logger;
using NetworkLayer.Utilitaires;
using RepCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TemplateObjet;

namespace RepGestionSQL
{
    public class SqlConnectionsPool : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Age in seconds past which a queued connection is pinged before reuse. It is compared
        /// with ConnectionDate, which is set only when the connection is opened, so with 5, a
        /// connection opened more than 5 seconds ago is checked on every checkout.
        /// </summary>
        private int _TimeBeforeChecking = 5;
        private long _NbQueries;
        /// <summary>
        /// Set during the original-connection sequence; it stays null unless the URL type is
        /// PostgreSQL and ServerVersion splits into at least two numeric parts.
        /// </summary>
        public System.Version VersionSGBDM { get; private set; }

        readonly private object _StatSyncObj = new object();
        /// <summary>
        /// Becomes true when the original-connection sequence finishes, or when the
        /// OriginalSqlConnection handler cancels; CloseConnections sets it back to false.
        /// </summary>
        private bool _Connected;

        /// <summary>
        /// False until CloseConnections sets it. It gates the one-time sequence in
        /// AssureConnectionIsOK, and is cleared there once a non-emergency connection completes
        /// that sequence.
        /// </summary>
        private bool _DoOriginalConnection;

        /// <summary>
        /// Bit flags. SchemaLoaded and ConversionError are cleared on each original connection;
        /// UpdatingSGBDM and ConversionError are set by the Signal methods.
        /// </summary>
        private PoolerState _State = PoolerState.Initing;

        public bool Connected => _Connected;

        public long NbQueries => _NbQueries;

        
        private RepCommon.InfoTables _BaseSchema = null;
        /// <summary>
        /// Upper bound on _ConnectionsAll.Count, checked when a new connection would be created; 0
        /// means no limit. With the default of 1, a second concurrent caller waits until the first
        /// connection is returned.
        /// </summary>
        private int _MaxConcurrentConnect = 1;
        /// <summary>
        /// Longest single wait, in ms, on _PoolChangedEvent between retries. This lets cancellation
        /// and the overall timeout be rechecked at least twice a second even if no signal arrives.
        /// </summary>
        private int _SeekCancelTimeOut = 500;
        private VNWURL _dbUrl = new VNWURL();
        
        /// <summary>
        /// Idle connections, each of which is also in _ConnectionsAll. Checkout dequeues from the
        /// front, so the connection returned longest ago is reused first.
        /// </summary>
        private Queue<SqlConnection> _ConnectionsAvailable = new Queue<SqlConnection>();
        /// <summary>
        /// Every connection the pool owns, idle or in use; its Count is the figure compared with
        /// MaxConcurrentConnect. The list also serves as the lock object for all three collections.
        /// </summary>
        private List<SqlConnection> _ConnectionsAll = new List<SqlConnection>();
        /// <summary>
        /// Maps the provider connection given to callers back to its wrapper, so that Delock, Close
        /// and the optimisation methods can find that wrapper.
        /// </summary>
        private Dictionary<DbConnection, SqlConnection> _DbConnection2SqlConnection = new Dictionary<DbConnection, SqlConnection>();
        private readonly object _BaseSchemaSyncObject = new object();
        /// <summary>
        /// Auto-reset and initially signalled, so the first wait returns at once. Each Set releases
        /// one waiter in GetConnection or ObtainExclusiveAccess; any other waiter times out after
        /// _SeekCancelTimeOut and retries.
        /// </summary>
        readonly private System.Threading.AutoResetEvent _PoolChangedEvent = new AutoResetEvent(true);
        readonly private object _PoolAccessSyncObj = new object();
        /// <summary>
        /// Top of _LOCKING_CONTEXTS, or null when no exclusive access is held; while it is set,
        /// only its LockingThread is given connections.
        /// </summary>
        private SqlAccessLockContext _LOCKING_CONTEXT = null;
        /// <summary>
        /// Nested exclusive accesses from one thread are pushed here; a release pops the top and
        /// makes the previous entry current again.
        /// </summary>
        private Stack<SqlAccessLockContext> _LOCKING_CONTEXTS = new Stack<SqlAccessLockContext>();

        /// <summary>
        /// The lock keeps increments from concurrent queries from being lost.
        /// </summary>
        public void CountQuery()
        {
            lock (_StatSyncObj)
            {
                _NbQueries++;
            }
        }
        public SqlConnectionsPool()
        {
        }

        /// <summary>
        /// Crée une connexion SQL
        /// </summary>
        public async Task<DbConnection> GetConnectionAsync(ProgressTraitment connectTraitment, int timeOut = -1)
        {
            DbConnection conn = null;
		   // Runs the blocking GetConnection on a thread-pool thread, so the monitor and event
		   // waits do not block the caller.
		   await Task.Run(() => 
			{
				conn = GetConnection(connectTraitment, timeOut);
			}).ConfigureAwait(false);
		   return conn;
        }
        public async Task DelockAsync(DbConnection connection)
        {
            // Runs Delock on a thread-pool thread.
            await Task.Run(() => Delock(connection)).ConfigureAwait(false);
        }

        /// <summary>
        /// Raised after the schema load on the first open following a reset. A handler can set
        /// EmergencyDone to mark the connection as emergency, or set CancelConnection to abort with
        /// a CancelException while the pool is still marked connected.
        /// </summary>
        public event OriginalSqlConnectionEventHandler OriginalSqlConnection;
        /// <summary>
        /// Raised before the schema load on that first open; setting CancelConnection here aborts
        /// before any schema is read.
        /// </summary>
        public event OriginalSqlConnectionEventHandler PrepareOriginalSqlConnection; 
        /// <summary>
        /// Raised every time a wrapper's provider connection is opened or reopened, after the
        /// original-connection sequence if that sequence runs.
        /// </summary>
        public event NewSqlConnectionEventHandler NewSqlConnection;


        public DbConnection GetEmergencyConnection(ProgressTraitment ConnectTraitment)
        {
            // Passes EmergencyAccepted as true, so a schema-load failure during the original
            // connection is tolerated instead of thrown; a null result is reported as
            // DbCnxFailure.
            DbConnection d = GetConnection(ConnectTraitment,-1, true);
            if (d == null)
                throw new UEG_Exception(ErrorsLibrary.DbCnxFailure);
            return d;
        }
        /// <summary>
        /// Infos sur les connexions
        /// </summary>
        public List<SqlConnectionInfo> ConnectionsInfo
        {
            get
            {
                // The snapshot is built under the collection lock, so it reflects one consistent
                // moment; each entry copies the wrapper's fields at that time.
                lock (_ConnectionsAll)
                {
                    var retour = new List<SqlConnectionInfo>();
                    foreach (var cnx in _ConnectionsAll)
                        retour.Add(new SqlConnectionInfo(cnx));
                    return retour;
                }
            }
        }
        /// <summary>
        /// Vrai lorsque la base est OK (table tables_out, type_fichiers et version_out à jour)
        /// </summary>
        public bool IsBaseOkay { get; set; }

        public StringSQL.BaseType TypeBase
        {
            // Worked out from the current URL on every read, not cached.
            get { return StringSQL.GetConnectionType(_dbUrl); } 
	    }

        public PoolerState State => _State;

        public int MaxConcurrentConnect
        {
            get
            {
                return _MaxConcurrentConnect;
            }
            set
            {
                // Lowering the value closes nothing that is already open; it only stops new
                // connections from being created until Close brings the count below the limit.
                lock (_ConnectionsAll)
                    _MaxConcurrentConnect = value;
            }
        }

        /// <summary>
        /// Nb de connexions ouvertes actives
        /// </summary>
        public int NbActiveConnections
        {
            get
            {
                lock (_ConnectionsAll)
                {
                    return _ConnectionsAll.Count;
                }
            }
        }

        /// <summary>
        /// Nb de connexions actuellement utilisées
        /// </summary>
        public int NbUsedConnections
        {
            get
            {
                lock (_ConnectionsAll)
                {
                    // The queue holds the idle connections, so the difference is those handed out
                    // and not yet returned through Delock.
                    return (_ConnectionsAll.Count - _ConnectionsAvailable.Count);
                }
            }
        }

        /// <summary>
        /// Obtient l'url actuelle de la base de données
        /// </summary>
        public VNWURL DbURL
        {
            // Returns a clone, so a caller cannot change the pool's URL in place; when no URL is
            // set, an empty one is returned.
            get { lock (_PoolAccessSyncObj) { return _dbUrl != null ? _dbUrl.Clone() : new VNWURL(); }  }
            set
            {
                lock (_PoolAccessSyncObj)
                {
                    // A change in the URL text, or a null or empty one, closes all connections and
                    // drops the schema before the new URL is stored, so no connection to the old
                    // server is reused. Setting the same URL again leaves the pool as it is.
                    if ((_dbUrl == null) || (value == null) || (_dbUrl.Host == "") || (_dbUrl.ToString() != value.ToString()))
                    {
                        using (ProgressTraitment p = new ProgressTraitment(LoadResources.LString.From("Fermeture des connexions SQL")))
                            CloseConnections(p);
                        InvalidateSchema();
                    }
                    // Null is replaced by an empty URL so that later code can read Host without
                    // checking for null.
                    if (value == null)
                        _dbUrl = new VNWURL();
                    else
                        _dbUrl = value;
                }
            }
        }
        /// <summary>
        /// Retourne le schéma de la base
        /// </summary>
        public InfoTables BaseSchema
        {
            get
            {
                // The cached schema is returned under the lock. Otherwise the lock is released
                // before ReloadSchema, because reloading has to wait for a pool connection.
                lock (_BaseSchemaSyncObject)
                {
                    if (_BaseSchema != null)
                        return _BaseSchema;
                }
                // Waits up to 10000 ms for a connection; failing to get one surfaces as an
                // exception from GetConnection.
                ReloadSchema(10000);
                lock (_BaseSchemaSyncObject)
                {
                    // Another thread can call InvalidateSchema between the two locks, so this can
                    // return null.
                    return _BaseSchema;
                }
            }
        }

        /// <summary>
        /// Ferme et libère une connexion
        /// </summary>
        /// <param name="SqlConnection"></param>
        public virtual void Close(DbConnection SqlConnection)
        {
            // Only connections created by this pool are closed; any other DbConnection is ignored.
            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
                    Close(_DbConnection2SqlConnection[SqlConnection]);
            }
        }

        /// <summary>
        /// Ferme et libère une connexion
        /// </summary>
        /// <param name="Connection"></param>
        private void Close(SqlConnection Connection)
        {
            // Delock clears the owner fields and signals waiters; the wrapper is then dropped from
            // the list and the map, and its provider connection is closed. Exceptions are
            // swallowed, so closing never fails the caller.
            lock (_ConnectionsAll)
            {
                try
                {
                    //priorise cette demande de retour de la connexion à tout le monde
                    Delock(Connection.DbConnection);
                    _ConnectionsAll.Remove(Connection);
                    _DbConnection2SqlConnection.Remove(Connection.DbConnection);
                    Connection.InUse = false;
                    Connection.DbConnection.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Cherche une connexion libre
        /// </summary>
        private SqlConnection _FindAvailableConnection(ULog logs)
        {
            lock (_ConnectionsAll)
            {
                int NbCnx;

                // Takes queued connections until one is usable. A connection that fails its ping
                // is closed, and the next one in the queue is tried.
                while (_ConnectionsAvailable.Count > 0)
                {
                    SqlConnection e = _ConnectionsAvailable.Dequeue();
                    // Example: with a limit of 5, a connection opened 12 s ago is pinged, while
                    // one opened 2 s ago and still open is handed out untested. The ping on a
                    // Closed connection throws, so that connection gets replaced.
                    if (((DateTime.UtcNow - e.ConnectionDate).TotalSeconds > _TimeBeforeChecking) || (e.DbConnection.State == System.Data.ConnectionState.Closed))
                    {
                        try
                        {
                            using (System.Data.IDbCommand Commande = e.DbConnection.CreateCommand())
                            {
                                Commande.CommandText = "SELECT 99";
                                // The ping passes only if the server returns 99. LastChecked is
                                // stamped, but ConnectionDate is not, so the same connection is
                                // pinged again at its next checkout.
                                if (Convert.ToInt16(Commande.ExecuteScalar()) == 99)
                                {
                                    e.LastChecked = DateTime.UtcNow;
                                    e.InUse = true;
                                    return e;
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Reached when the ping fails or returns another value: the wrapper is
                        // closed and removed, and the loop continues.
                        logs.Warning("La connexion SQL n°{0} a été réinitialisée, remplacement", e.Id);
                        Close(e);
                    }
                    else
                    {
                        e.InUse = true;
                        return e;
                    }
                }
                // With the queue empty, a new wrapper is created if the pool is under the limit.
                // Its Id is the current count, so with two open connections the new one gets Id 2;
                // Ids can repeat after closes.
                NbCnx = NbActiveConnections;
                if (_MaxConcurrentConnect == 0 || NbCnx < _MaxConcurrentConnect)
                {
                    // The provider connection is created but not opened; AssureConnectionIsOK
                    // opens it because its state is Closed.
                    var newone = new SqlConnection(NbCnx, StringSQL.CreateConnection(_dbUrl));
                    newone.InUse = true;
                    _ConnectionsAll.Add(newone); //crée une nouvelle
                    _DbConnection2SqlConnection.Add(newone.DbConnection, newone);
                    return newone;
                }
            }
            // Null tells GetConnection to wait on the event and retry.
            return null;
        }

        /// <summary>
        /// Assure une connexion valide pour le handle indiqué
        /// </summary>
        private void AssureConnectionIsOK(ProgressTraitment ConnectTraitment, SqlConnection Connection, bool EmergencyAccepted)
        {
            // Only a Broken or Closed connection is opened; an open connection returns without
            // raising any event.
            if ((Connection.DbConnection.State == System.Data.ConnectionState.Broken)
                || (Connection.DbConnection.State == System.Data.ConnectionState.Closed))
            {
                ConnectTraitment.Logs.Debug("Nouvelle connexion SQL sur «{0}»", _dbUrl.ToSecureString());
                try
                {
                    // Closing first resets a Broken connection so that Open can be called; errors
                    // from closing are ignored.
                    Connection.DbConnection.Close();
                }
                catch
                {
                }
                Connection.DbConnection.Open();
                // Reads the server's current planner settings into the wrapper, so that
                // RestaureOptimisation can put them back after SetOptimisation.
                Connection.SauveOptimisation(ConnectTraitment);
                // The one-time sequence runs on the first open after CloseConnections, and again
                // on later opens as long as the previous run ended with an emergency connection.
                if (_DoOriginalConnection)
                {
                    if (Connection.DbConnection != null)
                    {
                        System.Version v = null; ;
                        try
                        {
                            if (StringSQL.GetConnectionType(_dbUrl) == StringSQL.BaseType.PostgreSQL)
                            {
                                // Splits on space, dot, comma and semicolon and reads up to four
                                // leading parts as numbers; for example, "14.5" gives 14.5.0.0. A
                                // non-numeric part throws and is logged, and the version stays
                                // null.
                                string[] tmp = Connection.DbConnection.ServerVersion.Split(' ', '.', ',', ';');
                                if (tmp.Length > 3)
                                    v = new Version(Convert.ToInt32(tmp[0]), Convert.ToInt32(tmp[1]), Convert.ToInt32(tmp[2]), Convert.ToInt32(tmp[3]));
                                else if (tmp.Length > 2)
                                    v = new Version(Convert.ToInt32(tmp[0]), Convert.ToInt32(tmp[1]), Convert.ToInt32(tmp[2]), 0);
                                else if (tmp.Length > 1)
                                    v = new Version(Convert.ToInt32(tmp[0]), Convert.ToInt32(tmp[1]), 0, 0);
                            }
                        }
                        catch (Exception exv)
                        {
                            ConnectTraitment.Logs.Warning(exv, "Impossible de rétribuer la version du serveur SQL !");
                        }
                        this.VersionSGBDM = v;
                    }
                    OriginalSqlConnectionEventArgs oce = new OriginalSqlConnectionEventArgs();
                    oce.ConnectionTraitment = ConnectTraitment;
                    oce.SqlConnection = Connection.DbConnection;
                    oce.EmergencyAccepted = EmergencyAccepted;
                    if (PrepareOriginalSqlConnection != null)
                        PrepareOriginalSqlConnection.Invoke(this, oce);
                    if (oce.CancelConnection)
                        throw new CancelException(true);
                    // Il faut que l'on laisse le SGBD charger les tables si nécessaire
                    _State &= ~(PoolerState.SchemaLoaded);
                    // ConversionError is cleared too, so a flag raised by SignalConversionError
                    // lasts only until the next original connection.
                    _State &= ~(PoolerState.ConversionError);
                    try
                    {
                        // Uses the connection being opened, so no second pool connection is
                        // needed; with the default limit of one, no other connection would be
                        // free.
                        ReloadSchema(Connection.DbConnection);
                    }
                    catch
                    {
                        // When emergencies are accepted, a failed schema load is tolerated and the
                        // sequence continues, leaving the decision to the event handler.
                        if (!EmergencyAccepted)
                            throw;
                    }
                    if (OriginalSqlConnection != null)
                    {
                        OriginalSqlConnection(this, oce);
                        // The handler reports whether it made this an emergency connection; Delock
                        // closes emergency connections instead of queueing them.
                        Connection.Emergency = oce.EmergencyDone;
                        if (oce.CancelConnection)
                        {
                            _Connected = true;
                            throw new CancelException(true);
                        }
                    }
                    // Only a non-emergency connection completes the one-time sequence, so after an
                    // emergency connection the sequence runs again on the next open.
                    if(!Connection.Emergency)_DoOriginalConnection = false;
                    _Connected = true;
                }
                if (NewSqlConnection != null)
                    NewSqlConnection(ConnectTraitment, this, Connection.DbConnection);
                // Records the open time that _FindAvailableConnection compares with
                // _TimeBeforeChecking.
                Connection.ConnectionDate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Non-emergency overload; a TimeOut of -1 means the default wait.
        /// </summary>
        public DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut = -1)
        {
            return GetConnection(ConnectTraitment, TimeOut, false);
        }

        /// <summary>
        /// Retourne une connexion
        /// </summary>
        public virtual DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut, bool EmergencyAccepted)
        {
            bool b_close_progress = false;
            // When no progress is given, a temporary one is created here and disposed in the
            // finally block.
            if (ConnectTraitment == null)
            {
                ConnectTraitment = new ProgressTraitment(LoadResources.LString.From("Interrogation base"));
                b_close_progress = true;
            }
            DateTime tb1;
            int TimeOut1, TimeOut2;
            SqlConnection Connexion;
            SqlAccessLockContext le_lock_context;
            ProgressTraitment owningprogress;
            try
            {
                // -1 becomes 300000 ms, so the later remaining-time computation always has a
                // finite budget.
                if (TimeOut == -1) TimeOut = 300000;
                using (ConnectTraitment.Doing("Attente de connexion SQL"))
                {
                    tb1 = DateTime.UtcNow;
                    // Each pass checks for cancellation, enters the pool monitor within TimeOut
                    // and rejects an empty host. Unless another thread holds exclusive access, it
                    // then tries for a connection; if it gets none, it releases the monitor and
                    // waits on the event.
                    for (; ; )
                    {
                        if (ConnectTraitment != null)
                            ConnectTraitment.CancelCheck();
                        try
                        {
                            Connexion = null;
                            if (ConnectTraitment != null)
                            {
                                // Failing to get the monitor within TimeOut raises
                                // TimeoutException, which the catch below wraps as
                                // DbCnxUnavailable.
                                if (!ConnectTraitment.CancelableEnterMonitor(_PoolAccessSyncObj, TimeOut))
                                {
                                    throw new System.TimeoutException();
                                }
                            }
                            else if (!System.Threading.Monitor.TryEnter(_PoolAccessSyncObj, TimeOut))
                            {
                                throw new System.TimeoutException();
                            }
                            try
                            {
                                if (_dbUrl.Host == "")
                                    throw new UEG_Exception(ErrorsLibrary.InvalidURL);
                                lock (_LOCKING_CONTEXTS)
                                {
                                    le_lock_context = this._LOCKING_CONTEXT;
                                }
                                // The thread holding exclusive access still gets connections; any
                                // other thread skips the attempt and waits.
                                if ((le_lock_context == null) || (le_lock_context.LockingThread == Thread.CurrentThread))
                                {
                                    Connexion = _FindAvailableConnection(ConnectTraitment.Logs);
                                    if (Connexion != null)
                                    {

                                        try
                                        {
                                            // In debug mode, records who asked for the connection;
                                            // ConnectionsInfo shows this later.
                                            if (ULog.AppLog.DebugMode)
                                            {
                                                Connexion.Initiator = Environment.StackTrace;
                                            }
                                            owningprogress = ConnectTraitment;
                                            if (owningprogress != null)
                                            {
                                                Connexion.OwningTraitmentId = owningprogress.ID;
                                                if (ULog.AppLog.DebugMode)
                                                    Connexion.OwningTraitmentStackTrace = String.Join(" > ", Enumerable.Reverse(owningprogress.DumpProcessLog()).Select(p => p.ToString()));
                                            }
                                            // Opening the connection and raising the
                                            // first-connection events happen while the pool
                                            // monitor is held, so other callers wait until they
                                            // finish.
                                            AssureConnectionIsOK(ConnectTraitment, Connexion, EmergencyAccepted);                                            
                                            return Connexion.DbConnection;
                                        }
                                        catch (Exception e0)
                                        {
                                            // A connection that fails to open is removed from the
                                            // pool so it cannot be handed out half-initialised,
                                            // and the exception is then rethrown.
                                            Close(Connexion);
                                            throw e0;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                System.Threading.Monitor.Exit(_PoolAccessSyncObj);
                            }
                            // Reached only when no connection was obtained; because the event is
                            // auto-reset, either another waiter or this thread's own wait below
                            // consumes this signal.
                            _PoolChangedEvent.Set();
                        }
                        catch (Exception e)
                        {
                            // Every failure inside the attempt, including cancellation and a
                            // monitor timeout, is wrapped as DbCnxUnavailable, with the host
                            // followed by ':' and the port when one is set.
                            string h = _dbUrl.Host;
                            if (_dbUrl.Port > 0)
                                h += ":" + _dbUrl.Port.ToString();
                            throw new UEG_Exception(e, ErrorsLibrary.DbCnxUnavailable, h);
                        }
                        TimeOut2 = _SeekCancelTimeOut;
                        if (TimeOut != -1)
                        {
                            // Remaining budget: with TimeOut 10000 and 9800 ms elapsed, the wait
                            // is 200 ms; with 3000 ms elapsed, 7000 is capped to 500. The
                            // TimeoutException thrown here is outside the try, so it is not
                            // wrapped.
                            TimeOut1 = TimeOut - (int)((TimeSpan)(DateTime.UtcNow - tb1)).TotalMilliseconds;
                            if (TimeOut1 <= 0)
                                throw new System.TimeoutException();
                            else if (TimeOut1 > TimeOut2)
                                TimeOut1 = TimeOut2;
                        }
                        else
                            TimeOut1 = TimeOut2;
                        _PoolChangedEvent.WaitOne(TimeOut1, false);
                    }
                }
            }
            finally
            {
                // Only the temporary progress is disposed; a progress passed in by the caller is
                // left to the caller.
                if (b_close_progress)
                    ConnectTraitment.Dispose();
            }
        }
        /// <summary>
        /// Progress of the current exclusive lock, or 0 when none is held.
        /// </summary>
        public int ExclusiveLockProgress
        {
            get
            {
                lock (_LOCKING_CONTEXTS)
                {
                    if (this._LOCKING_CONTEXT != null)
                        return this._LOCKING_CONTEXT.LockProgress;
                    else
                        return 0;
                }
            }
        }
        /// <summary>
        /// Reason for the current exclusive lock, or None when no lock is held.
        /// </summary>
        public SqlMaintenanceOperation ExclusiveLockReason
        {
            get
            {
                lock (_LOCKING_CONTEXTS)
                {
                    if (this._LOCKING_CONTEXT != null)
                        return this._LOCKING_CONTEXT.LockReason;
                    else
                        return SqlMaintenanceOperation.None;
                }
            }
        }
        /// <summary>
        /// With -1 and no progress, the monitor is waited for without limit.
        /// </summary>
        public SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, DbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain)
        {
            return ObtainExclusiveAccess(LockTraitment, SqlConnection, Reason, Explain, -1);
        }
        public SqlAccessLockContext ObtainExclusiveAccess(ProgressTraitment LockTraitment, DbConnection SqlConnection, SqlMaintenanceOperation Reason, string Explain, int TimeOut)
        {
            SqlAccessLockContext le_lock_context,objlockcontext;
            DateTime tb1;
            int TimeOut1, TimeOut2;
            le_lock_context = new SqlAccessLockContext(Reason, Explain);
            tb1 = DateTime.UtcNow;
            for (; ; )
            {
                if (LockTraitment != null)
                {
                    if (!LockTraitment.CancelableEnterMonitor(_PoolAccessSyncObj, TimeOut))
                    {
                        throw new System.TimeoutException();
                    }
                }
                else if (TimeOut == -1)
                    System.Threading.Monitor.Enter(_PoolAccessSyncObj);
                else if (!System.Threading.Monitor.TryEnter(_PoolAccessSyncObj, TimeOut))
                {
                    throw new System.TimeoutException();
                }
                try
                {
                    lock (_LOCKING_CONTEXTS)
                    {
                        // Granted when no lock is held or when this thread already holds it, so
                        // exclusive access can nest on one thread; any other thread retries until
                        // the lock is released.
                        if ((this._LOCKING_CONTEXT == null) || (object.ReferenceEquals(_LOCKING_CONTEXT.LockingThread, System.Threading.Thread.CurrentThread)))
                        {
                            this._LOCKING_CONTEXTS.Push(le_lock_context);
                            this._LOCKING_CONTEXT = le_lock_context;
                            // ToArray copies the list because Close removes from it. Every
                            // connection except the one passed in is closed, in use or not;
                            // passing null closes them all.
                            foreach (SqlConnection cnx in _ConnectionsAll.ToArray())
                            {
                                if (cnx.DbConnection != SqlConnection)
                                    Close(cnx);
                            }
                            objlockcontext = le_lock_context;
                            break;
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(_PoolAccessSyncObj);
                }
                TimeOut2 = _SeekCancelTimeOut;
                if (TimeOut != -1)
                {
                    TimeOut1 = TimeOut - (int)((TimeSpan)(DateTime.UtcNow - tb1)).TotalMilliseconds;
                    if (TimeOut1 <= 0)
                        throw new System.TimeoutException();
                    else if (TimeOut1 > TimeOut2)
                        TimeOut1 = TimeOut2;
                }
                else
                    TimeOut1 = TimeOut2;
                _PoolChangedEvent.WaitOne(TimeOut1, false);
            }
            // The returned context must be released with ReleaseExclusiveAccess before other
            // threads can get connections again.
            return objlockcontext;
        }

        public void ReleaseExclusiveAccess(SqlAccessLockContext Context)
        {
            lock (_LOCKING_CONTEXTS)
            {
                // A release with no lock held throws.
                if (this._LOCKING_CONTEXTS.Count < 1)
                    throw new Exception(LoadResources.LoadPack.Translate("Aucun de verrouillage en cours !"));
                // Pops the top without comparing it with Context, so releases must follow the
                // reverse order of acquisition.
                _LOCKING_CONTEXTS.Pop();
                if (_LOCKING_CONTEXTS.Count > 0)
                    this._LOCKING_CONTEXT = _LOCKING_CONTEXTS.Peek();
                else
                    this._LOCKING_CONTEXT = null;
            }
            // Wakes one waiting GetConnection or ObtainExclusiveAccess so it can retry.
            _PoolChangedEvent.Set();
        }

        /// <summary>
        /// Demande préalable nécessaire avant la mise à jour / création d'une base SQL pour forcer
        /// l'état qui va bien
        /// </summary>
        public void InvalidateSchema()
        {
            lock (_BaseSchemaSyncObject)
                // Vaut mieux recharger systématiquement le schéma, car il faut toujours voir si il
                // peut être chargé
                this._BaseSchema = null;
        }
        /// <summary>
        /// Loads the schema on a connection the caller already holds, without going through the
        /// pool.
        /// </summary>
        public void ReloadSchema(DbConnection SqlConnection)
        {
            lock (_BaseSchemaSyncObject)
            {
                InvalidateSchema();
                // The cache is cleared first, so if GetShema throws, the cache stays null instead
                // of stale.
                _BaseSchema = RepCommon.InfoTables.GetShema(SqlConnection);
            }
        }
        public bool GetBaseIntegrity(Exception ex, DbConnection SqlConnection)
        {
            Exception ex_for_inner = ex;
            // Starts true only when the state is neither Broken nor Closed.
            bool has_integrity = (SqlConnection.State & System.Data.ConnectionState.Broken) != System.Data.ConnectionState.Broken &&
                SqlConnection.State != System.Data.ConnectionState.Closed;

            // Walks the InnerException chain; a DbCnxUnavailable error or a CancelException
            // anywhere in it gives false even on an open connection. A null ex leaves the result
            // to the state check alone.
            while (ex_for_inner != null)
            {
                if ((ex_for_inner is UEG_Exception ueg) && ueg.UError.IdErr == ErrorsLibrary.DbCnxUnavailable)
                {
                    has_integrity = false;
                    break;
                }
                else if(ex_for_inner is CancelException)
                {
                    has_integrity = false;
                    break;
                }
                    ex_for_inner = ex_for_inner.InnerException;
            }
            return has_integrity;
        }
        public void ReloadSchema(int Timeout)
        {
            using(ProgressTraitment p = new ProgressTraitment(LoadResources.LString.From("Rechargement du schéma de la base de données")))
            {
                ReloadSchema(p, Timeout);
            }
        }
        public void ReloadSchema(ProgressTraitment LoadTraitment, int Timeout)
        {
            // The finally returns the connection to the pool even when the schema load throws.
            DbConnection s = GetConnection(LoadTraitment, Timeout);
            try
            {
                ReloadSchema(s);
            }
            finally
            {
                Delock(s);
            }
        }
        public void Delock(DbConnection Connection)
        {
            SqlConnection s;

            if (Connection == null)return ;
            lock (_ConnectionsAll)
            {
                // Only an in-use wrapper known to the pool is returned, so a second Delock of the
                // same connection does nothing and never queues it twice.
                if (_DbConnection2SqlConnection.TryGetValue(Connection, out s) && (s != null))
                {
                    if (s.InUse)
                    {
                        s.Initiator = "";
                        s.OwningTraitmentId = 0L;
                        s.OwningTraitmentStackTrace = "";
                        s.InUse = false;
                        // Emergency connections are closed instead of being reused.
                        if (s.Emergency)
                            Close(s);
                        else
                            _ConnectionsAvailable.Enqueue(s);
                    }
                }
            }
            // Signalled even when nothing was returned, which makes a waiter retry early.
            _PoolChangedEvent.Set();
        }
        public void CloseConnections(ProgressTraitment closeTraitment)
        {
            // Holds the pool monitor so that no checkout is in progress while the collections are
            // cleared. Connections already handed out are closed too, and a later Delock on them
            // finds no map entry and does nothing.
            lock (_PoolAccessSyncObj)
            {
                try
                {
                    lock (_ConnectionsAll)
                    {
                        if (_ConnectionsAll.Count > 0)
                        {
                            closeTraitment.Logs.Debug("Fermeture des liens SQL !");

                            foreach (SqlConnection wxp2 in _ConnectionsAll)
                            {
                                try
                                {
                                    wxp2.DbConnection.Close();
                                }
                                catch
                                {
                                }
                            }
                            this._ConnectionsAvailable.Clear();
                            this._DbConnection2SqlConnection.Clear();
                            this._ConnectionsAll.Clear();
                        }
                    }
                    InvalidateSchema();
                    // Re-arms the one-time sequence and marks the pool disconnected, whether or
                    // not any connection existed.
                    this._DoOriginalConnection = true;
                    this._Connected = false;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Faire un test valide sur la connexion
        /// </summary>
        /// <param name="Connection"></param>
        public bool TestConnector(ProgressTraitment Traitment, DbConnection Connection)
        {
            bool isOk = false;
            // A random 8-byte challenge in base64 is echoed back by the server, and a match proves
            // a full round trip. Base64 contains only letters, digits, '+', '/' and '=', so the
            // literal holds no quote.
            System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            byte[] data = new byte[8];
            rng.GetBytes(data);
            string challenge = Convert.ToBase64String(data);
            try
            {
                SQLDirectReader rdr = new SQLDirectReader(Connection, string.Format("SELECT '{0}'", challenge));
                rdr.DatasTraitment += (reader, res) =>
                {
                    while (res.DataReader.Read())
                    {
                        if (res.DataReader.GetString(0) == challenge)
                        {
                            isOk = true;
                        }
                    }
                };
                // Any error leaves the result false.
                rdr.Execute(Traitment);
            }
            catch
            {
            }
            return isOk;
        }


        public bool IsSGBDMOverloaded(System.Data.Common.DbException e)
        {
            // Classifies the error by lowercase substrings of its message; for example, a message
            // containing "Deadlock detected" yields true.
            var em = e.Message.ToLower();
            if (em.Contains("timeout") ||
                em.Contains("deadlock") ||
                em.Contains("could not read block") ||
                em.Contains("canceling statement due") ||
                em.Contains("permission denied") ||
                em.Contains("invalid block"))
                return true;
            return false;
        }

        public bool IsSGBDMOverloaded(Exception e)
        {
            // Looks for a DbException within e; if none is found, the result is false.
            DbException dbe = UEG_Exception.ContainsDbError(e);
            if (dbe != null)
                return IsSGBDMOverloaded(dbe);
            return false;
        }
        /// <summary>
        /// True sets UpdatingSGBDM and false clears it; other flags are left unchanged.
        /// </summary>
        public void SignalSGBDMLockForUpdate(bool Block)
        {
            if (Block)
                _State |= PoolerState.UpdatingSGBDM;
            else
                _State &= ~PoolerState.UpdatingSGBDM;
        }

        public void SignalConversionError()
        {
            _State |= PoolerState.ConversionError;
        }

        public async Task SetOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            // The wrapper is looked up under the collection lock and the commands run outside it;
            // a connection unknown to the pool is ignored.
            await Task.Run(() => 
			{
				SqlConnection c0 = null;
				lock (_ConnectionsAll)
				{
					if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
						c0 = _DbConnection2SqlConnection[SqlConnection];
				}
				if (c0 != null)
					c0.SetOptimisation(tt, geqo_threshold, join_collapse_limit, from_collapse_limit);
			}).ConfigureAwait(false);
        }
		
        public async Task RestaureOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection)
        {
            await Task.Run(() => 
			{
				SqlConnection c0 = null;
				lock (_ConnectionsAll)
				{
					if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
						c0 = _DbConnection2SqlConnection[SqlConnection];
				}
				if (c0 != null)
					c0.RestaureOptimisation(tt);
			}).ConfigureAwait(false);
        }

        public void ForceRemiseAJour(ProgressTraitment SetTraitment, DbConnection SqlConnection, String NomFichier, decimal version)
        {
            // Upsert using PostgreSQL's ON CONFLICT: inserts a row for the name, or updates its
            // version if the row exists. Quotes in the name are doubled, and a null name becomes
            // empty.
            SQLDirectReader w = new SQLDirectReader(SqlConnection, new SQLQuery(0, TypeQuery.NonQuery, string.Format("INSERT INTO tableversion (nomtable, version) values('{0}', {1}) ON CONFLICT (nomtable) DO UPDATE SET version = {1}", (NomFichier ?? "").Replace("'", "''"), RepCommon.StringSQL.FormatSQLDecimal(version))));
            w.Execute(SetTraitment);
        }

        /// <summary>
        /// Synchronous form of SetOptimisationAsync with the same lookup and ignore rule.
        /// </summary>
        public void SetOptimisation(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            SqlConnection c0 = null;
            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
                    c0 = _DbConnection2SqlConnection[SqlConnection];
            }
            if (c0 != null)
                c0.SetOptimisation(tt, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }
        /// <summary>
        /// Writes back the settings saved when the connection was opened; a connection unknown to
        /// the pool is ignored.
        /// </summary>
        public void RestaureOptimisation(ProgressTraitment tt, DbConnection SqlConnection)
        {
            SqlConnection c0 = null;
            lock (_ConnectionsAll)
            {
                if (_DbConnection2SqlConnection.ContainsKey(SqlConnection))
                    c0 = _DbConnection2SqlConnection[SqlConnection];
            }
            if (c0 != null)
                c0.RestaureOptimisation(tt);
        }
        /// <summary>
        /// One instance is passed to both the prepare and the original events, so flags set by the
        /// first handler are visible to the second and to the pool.
        /// </summary>
        public class OriginalSqlConnectionEventArgs
        {
            public ProgressTraitment ConnectionTraitment;
            public DbConnection SqlConnection;
            public bool CancelConnection;
            public bool EmergencyAccepted;
            public bool EmergencyDone; //renseigner ici si jamais l'emergency est fait
            public OriginalSqlConnectionEventArgs(){}
        }
        [Description("Information sur une connexion SQL")]
        public class SqlConnectionInfo
        {
            /// <summary>
            /// Identifiant de la connexion
            /// </summary>
            [Description("Identifiant de la connexion")]
            public int Id { get; private set; }
            /// <summary>
            /// La connexion est actuellement utilisée
            /// </summary>
            [Description("La connexion est actuellement utilisée")]
            public bool InUse { get; private set; }
            /// <summary>
            /// Initiateur (debug only)
            /// </summary>
            [Description("Initiateur (debug only)")]
            public string Initiator { get; private set; }
            /// <summary>
            /// ID du traitement utilisant la connexion
            /// </summary>
            [Description("ID du traitement utilisant la connexion")]
            public ulong OwningId { get; private set; } = 0;
            /// <summary>
            /// Nom du traitement utilisant la connexion
            /// </summary>
            [Description("Travail du traitement utilisant la connexion")]
            public string OwningProcess { get; private set; }

            public SqlConnectionInfo() { }
            /// <summary>
            /// Copies the wrapper's fields, so the info does not follow later changes to the
            /// connection.
            /// </summary>
            internal SqlConnectionInfo(SqlConnection sql)
            {
                this.InUse = sql.InUse;
                this.Id = sql.Id;
                this.OwningId = sql.OwningTraitmentId;
                this.OwningProcess = sql.OwningTraitmentStackTrace;
                this.Initiator = sql.Initiator;
            }
        }
        /// <summary>
        /// Pool-side wrapper around one provider connection, holding its checkout state, owner
        /// details and the planner settings saved when it was opened.
        /// </summary>
        internal class SqlConnection
        {
            public readonly int Id = 0;

            public readonly DbConnection DbConnection = null;

            public bool InUse = false;

            public bool Emergency = false;

            /// <summary>
            /// The default lies far in the past, so a wrapper counts as old until
            /// AssureConnectionIsOK stamps it.
            /// </summary>
            public DateTime ConnectionDate = new DateTime(2000, 1, 1);

            public DateTime LastChecked = new DateTime(2000, 1, 1);

            public string Initiator = "";

            public ulong OwningTraitmentId = 0;

            public string OwningTraitmentStackTrace = "";

            /// <summary>
            /// Defaults replaced by SauveOptimisation when the connection is opened;
            /// RestaureOptimisation writes these values back.
            /// </summary>
            private int geqo_threshold = 12;

            private int join_collapse_limit = 8;

            private int from_collapse_limit = 8;

            public SqlConnection(int Id, DbConnection DbConnection)
            {
                this.Id = Id;
                this.DbConnection = DbConnection;
            }
            public override string ToString()
            {
                return string.Format("Connexion SQL : {0}, InUse = {1} @ {2}",
                    this.DbConnection.ConnectionString, InUse, Initiator);
            }

            /// <summary>
            /// Runs three SHOW commands in sequence; a value that does not convert to an integer
            /// throws, and the open in GetConnection then fails.
            /// </summary>
            internal void SauveOptimisation(ProgressTraitment tt)
            {
                System.Data.IDbCommand c1 = this.DbConnection.CreateCommand();
                c1.CommandText = "SHOW geqo_threshold;";
                this.geqo_threshold = Convert.ToInt32(c1.ExecuteScalar());
                c1 = this.DbConnection.CreateCommand();
                c1.CommandText = "SHOW join_collapse_limit;";
                this.join_collapse_limit = Convert.ToInt32(c1.ExecuteScalar());
                c1 = this.DbConnection.CreateCommand();
                c1.CommandText = "SHOW from_collapse_limit;";
                this.from_collapse_limit = Convert.ToInt32(c1.ExecuteScalar());
            }

            /// <summary>
            /// Sets the three session settings one command at a time; if one fails, the settings
            /// before it stay applied.
            /// </summary>
            public void SetOptimisation(ProgressTraitment tt, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {
                System.Data.Common.DbCommand c1 = this.DbConnection.CreateCommand();
                c1.CommandText = string.Format("SET geqo_threshold = {0}", geqo_threshold);
                c1.ExecuteNonQuery();
                System.Data.Common.DbCommand c2 = this.DbConnection.CreateCommand();
                c2.CommandText = string.Format("SET join_collapse_limit = {0}", join_collapse_limit);
                c2.ExecuteNonQuery();
                System.Data.Common.DbCommand c3 = this.DbConnection.CreateCommand();
                c3.CommandText = string.Format("SET from_collapse_limit = {0}", from_collapse_limit);
                c3.ExecuteNonQuery();
            }

            public void RestaureOptimisation(ProgressTraitment tt)
            {
                System.Data.Common.DbCommand c1 = this.DbConnection.CreateCommand();
                c1.CommandText = string.Format("SET geqo_threshold = {0}", this.geqo_threshold);
                c1.ExecuteNonQuery();
                System.Data.Common.DbCommand c2 = this.DbConnection.CreateCommand();
                c2.CommandText = string.Format("SET join_collapse_limit = {0}", this.join_collapse_limit);
                c2.ExecuteNonQuery();
                System.Data.Common.DbCommand c3 = this.DbConnection.CreateCommand();
                c3.CommandText = string.Format("SET from_collapse_limit = {0}", this.from_collapse_limit);
                c3.ExecuteNonQuery();
            }
            /// <summary>
            /// Same as SetOptimisation, but each command can be cancelled through the progress's
            /// token.
            /// </summary>
            public async Task SetOptimisationAsync(ProgressTraitment tt, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
            {
                System.Data.Common.DbCommand w1 = this.DbConnection.CreateCommand();
                w1.CommandText = string.Format("SET geqo_threshold = {0}", geqo_threshold);
                await w1.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                System.Data.Common.DbCommand w2 = this.DbConnection.CreateCommand();
                w2.CommandText = string.Format("SET join_collapse_limit = {0}", join_collapse_limit);
                await w2.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                System.Data.Common.DbCommand w3 = this.DbConnection.CreateCommand();
                w3.CommandText = string.Format("SET from_collapse_limit = {0}", from_collapse_limit);
                await w3.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
            }
            
            /// <summary>
            /// Same as RestaureOptimisation, but each command can be cancelled through the
            /// progress's token.
            /// </summary>
            public async Task RestaureOptimisationAsync(ProgressTraitment tt)
            {
                System.Data.Common.DbCommand w1 = this.DbConnection.CreateCommand();
                w1.CommandText = string.Format("SET geqo_threshold = {0}", this.geqo_threshold);
                await w1.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                System.Data.Common.DbCommand w2 = this.DbConnection.CreateCommand();
                w2.CommandText = string.Format("SET join_collapse_limit = {0}", this.join_collapse_limit);
                await w2.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
                System.Data.Common.DbCommand w3 = this.DbConnection.CreateCommand();
                w3.CommandText = string.Format("SET from_collapse_limit = {0}", this.from_collapse_limit);
                await w3.ExecuteNonQueryAsync(tt.CancellationToken).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Signature of NewSqlConnection, called with the progress, the pool and the provider
        /// connection just opened.
        /// </summary>
        public delegate void NewSqlConnectionEventHandler(ProgressTraitment tt, SqlConnectionsPool SqlPool, DbConnection NewConnection);
        /// <summary>
        /// Signature of both original-connection events, which share one argument object.
        /// </summary>
        public delegate void OriginalSqlConnectionEventHandler(SqlConnectionsPool SqlPool, OriginalSqlConnectionEventArgs Args);
    }
}
