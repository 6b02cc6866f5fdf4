/*
 * Runs SQL text through ADO.NET while reporting progress and honouring cancellation.
 * SQLDirectReader takes a connection in one of two ways: it is given one fixed connection, or it
 * borrows one from an ISqlConnectionsPool. It runs its queries in order and hands each result to
 * DatasTraitment handlers, closing readers and commands after each one. SqlDirectConnection lets
 * one existing connection stand where a pool is expected. Static helpers (Scalar, QuickSql, the
 * Read*DataTraitment handlers) cover one-shot reads, and the Geqo methods adjust the PostgreSQL
 * geqo_threshold setting through a shared static value guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using LoadResources;

using logger;

using RepCommon;

using TemplateObjet;

namespace RepGestionSQL {
  /// <summary>
  /// Pool facade over one connection. Both GetConnection variants return the same connection and
  /// both Delock variants do nothing, so a borrower never releases it. Schema, state, closing and
  /// optimiser settings are forwarded to the wrapped pooler.
  /// </summary>
  public class SqlDirectConnection : ISqlConnectionsPool, ISqlConnectionsPoolPrimaire {
    readonly ISqlConnectionsPool _BasePooler;
    readonly DbConnection _SqlConnection;

    public InfoTables BaseSchema => _BasePooler.BaseSchema;
    public ISqlConnectionsPool BasePooler => _BasePooler;

    public int ExclusiveLockProgress => _BasePooler.ExclusiveLockProgress;

    public SqlMaintenanceOperation ExclusiveLockReason => _BasePooler.ExclusiveLockReason;

    public StringSQL.BaseType TypeBase => _BasePooler.TypeBase;

    public SqlDirectConnection(ISqlConnectionsPool Pooler, DbConnection SqlConnection) {
      _BasePooler = Pooler;
      _SqlConnection = SqlConnection;
    }

    public DbConnection GetConnection(ProgressTraitment ConnectTraitment, int TimeOut = -1) {
      return _SqlConnection;
    }

    public Task<DbConnection> GetConnectionAsync(ProgressTraitment tt, int timeout = -1) {
      return Task.FromResult(_SqlConnection);
    }
    /// <summary>
    /// A no-op, so an SQLDirectReader built on this facade leaves the connection as it was after
    /// Execute; its lifetime stays with whoever created the facade.
    /// </summary>
    public void Delock(DbConnection Connection) { }

    public Task DelockAsync(DbConnection connection) => Task.CompletedTask;

    public void CloseConnections(ProgressTraitment closeTraitment) {
      _BasePooler.CloseConnections(closeTraitment);
    }

    public PoolerState State => _BasePooler.State;

    public bool Connected => _BasePooler.Connected;

    public void Close(DbConnection SqlConnection) => _BasePooler.Close(SqlConnection);

    public void SetOptimisation(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit) {
      this.BasePooler.SetOptimisation(tt, SqlConnection, geqo_threshold, join_collapse_limit,from_collapse_limit);
    }

    public void RestaureOptimisation(ProgressTraitment tt, DbConnection SqlConnection) {
      this.BasePooler.RestaureOptimisation(tt, SqlConnection);
    }

    public Task SetOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection, int geqo_threshold, int join_collapse_limit, int from_collapse_limit) {
      return this.BasePooler.SetOptimisationAsync(tt, SqlConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);
    }

    public Task RestaureOptimisationAsync(ProgressTraitment tt, DbConnection SqlConnection) {
      return this.BasePooler.RestaureOptimisationAsync(tt, SqlConnection);
    }

    public void CountQuery() => _BasePooler.CountQuery();
  }
  /// <summary>
  /// Exécute une requête SQL supplémentaire
  /// </summary>
  public class SQLDirectReader : ProgressTraitment, ISqlConnectionUser {
    public delegate void DataTraitmentEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);
    public delegate void DataReadyEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);
    /// <summary>
    /// Evenement UEDatasTraitment déclenché pour chaque résultat de requête
    /// </summary>
    public event DataTraitmentEventHandler DatasTraitment;
    public delegate void RawTraitementEventHandler(SQLDirectReader Reader);
    /// <summary>
    /// Evenement UERawTraitement déclenché au moment où les données brutes sont disponibles
    /// </summary>
    public event RawTraitementEventHandler RawTraitement;
    /// <summary>
    /// Evenement UEEvDatasTraitement déclenché au moment le gestionnaire doit préparer les données
    /// </summary>
    public event RawTraitementEventHandler EvDatasTraitement;

    /// <summary>
    /// Passed to BeforeSQLExecute handlers before a command runs. Setting CancelExecution skips
    /// that query without an error, and CommandTimeout replaces the command's timeout. The
    /// 10800-second default (3 * 3600) is overwritten with QueryTimeOut before handlers see it, in
    /// both TraitmentQuery and CreateCommand.
    /// </summary>
    public class BeforeSQLExecuteEventArgs {
      public readonly SQLQuery Query;
      /// <summary>
      /// Mettre à true pour annuler la requête sql
      /// </summary>
      public bool CancelExecution = false;
      /// <summary>
      /// Timeout on the command
      /// </summary>
      public int CommandTimeout = 3 * 3600;
      internal BeforeSQLExecuteEventArgs(SQLQuery query) { Query = query; }
    }
    public delegate void BeforeSQLExecuteEventHandler(SQLDirectReader Reader, BeforeSQLExecuteEventArgs Args);

    public event BeforeSQLExecuteEventHandler BeforeSQLExecute;

    /// <summary>
    /// Set only while Execute runs, which is what lets CreateCommand work from inside event
    /// handlers; _CancelableCurrentDbCommand holds the command that OnCancel should abort.
    /// </summary>
    private DbConnection _CurrentSqlConnection;
    private IDbCommand _CancelableCurrentDbCommand = null;

    /// <summary>
    /// Each constructor assigns only one of these two fields. Execute uses the direct connection
    /// when it is set, and only otherwise borrows from and releases back to _Lieur.
    /// </summary>
    private readonly ISqlConnectionsPool _Lieur = null;
    private readonly DbConnection _DirectConnection;
    private string _Title = "";
    private SQLQuery[] _Queries;
    /// <summary>
    /// Applied in seconds to every DbCommand this reader creates; it starts at 0.
    /// </summary>
    private int _QueryTimeOut = 0;

    public object[] ContextDatas => (object[])ContextData;
    public object[] ContextReturnDatas => (object[])ContextReturnData;

    public DbConnection SQLConnection => _CurrentSqlConnection;

    /// <summary>
    /// The constructors label the progress as a database query and differ only in how the query
    /// list is built: empty, one text (optionally with a title or TypeQuery), one SQLQuery, or an
    /// array used as given. Queries built from text get UID 0.
    /// </summary>
    public SQLDirectReader(DbConnection SQLLink) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Queries = new SQLQuery[0];
    }

    public SQLDirectReader(DbConnection SQLLink, string SqlQuery) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(DbConnection SQLLink, TypeQuery QueryType, string SqlQuery) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(DbConnection SQLLink, string Title, string SqlQuery) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Title = Title;
      _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(DbConnection SQLLink, string Title, TypeQuery QueryType, string SqlQuery) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Title = Title;
      _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(DbConnection SQLLink, SQLQuery Query) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(DbConnection SQLLink, string Title, SQLQuery Query) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Title = Title;
      _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(DbConnection SQLLink, string Title, SQLQuery[] Queries) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Title = Title;
      _Queries = Queries;
    }

    public SQLDirectReader(DbConnection SQLLink, SQLQuery[] Queries) : base(LString.From("Interrogation base")) {
      _DirectConnection = SQLLink;
      _Queries = Queries;
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Queries = new SQLQuery[0];
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string SqlQuery) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, TypeQuery QueryType, string SqlQuery) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, string SqlQuery) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Title = Title;
      _Queries = new SQLQuery[] { new SQLQuery(0, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, TypeQuery QueryType, string SqlQuery) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Title = Title;
      _Queries = new SQLQuery[] { new SQLQuery(0, QueryType, SqlQuery) };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, SQLQuery Query) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, SQLQuery Query) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Title = Title;
      _Queries = new SQLQuery[] { Query };
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, string Title, SQLQuery[] Queries) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Title = Title;
      _Queries = Queries;
    }

    public SQLDirectReader(ISqlConnectionsPool SQLLink, SQLQuery[] Queries) : base(LString.From("Interrogation base")) {
      _Lieur = SQLLink;
      _Queries = Queries;
    }

    /// <summary>
    /// Values above 1,200,000 (20 * 60 * 1000) are replaced by 0 rather than clamped: 1,500,000
    /// stores 0 while 600,000 is kept.
    /// </summary>
    public int QueryTimeOut {
      get { return _QueryTimeOut; }
      set { if (value > 20 * 60 * 1000) _QueryTimeOut = 0; else _QueryTimeOut = value; }
    }
    /// <summary>
    /// Fluent registration: a null handler is ignored and the reader itself is returned, so Execute
    /// can be chained on.
    /// </summary>
    public SQLDirectReader OnData(DataTraitmentEventHandler doEvent) {
      if (doEvent != null)
        DatasTraitment += doEvent;
      return this;
    }
    /// <summary>
    /// Runs one query and returns the first column of the last row read. It returns null when no
    /// row comes back or when the query ends quietly on a missing-table error. The text-only
    /// SQLQuery constructor leaves Type at the TypeQuery default, and the handler relies on
    /// DataReader being set.
    /// </summary>
    public static object Scalar(ProgressTraitment traitment, ISqlConnectionsPool sqlPool, string query) {
      object value = null;
      SQLDirectReader reader = new SQLDirectReader(sqlPool, query);
      reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult result) {
        while (result.DataReader.Read()) {
          value = result.DataReader.GetValue(0);
        }
      };
      reader.Execute(traitment);
      return value;
    }
    /// <summary>
    /// Same as the pool overload, but on a fixed connection that Execute does not release.
    /// </summary>
    public static object Scalar(ProgressTraitment traitment, DbConnection sqlConnection, string query) {
      object value = null;
      SQLDirectReader reader = new SQLDirectReader(sqlConnection, query);
      reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult result) {
        while (result.DataReader.Read()) {
          value = result.DataReader.GetValue(0);
        }
      };
      reader.Execute(traitment);
      return value;
    }
    /// <summary>
    /// Ready-made DatasTraitment handlers that store their outcome in ContextReturnData; with
    /// several queries, this one keeps only the last count.
    /// </summary>
    public static void ReadNbModifDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult) {
      Reader.ContextReturnData = ReaderResult.SqlNbRowAltered;
    }
    /// <summary>
    /// Overwrites on each row, so the stored value is the first column of the last row; nothing is
    /// stored when no rows come.
    /// </summary>
    public static void ReadScalarDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult) {
      while (ReaderResult.DataReader.Read()) {
        Reader.ContextReturnData = ReaderResult.DataReader.GetValue(0);
      }
    }
    /// <summary>
    /// Accumulates across queries. It appends to a List&lt;string&gt; already in ContextReturnData,
    /// else to one passed as the first Execute argument (which is not copied into
    /// ContextReturnData), else to a new list stored there. GetString expects a text first column.
    /// </summary>
    public static void ReadScalarListStringDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult) {
      List<string> ItemList = Reader.ContextReturnData as List<string>;
      if (ItemList == null) {
        ItemList = Reader.ContextDatas?[0] as List<string>;
      }
      if (ItemList == null) {
        ItemList = new List<string>();
        Reader.ContextReturnData = ItemList;
      }
      while (ReaderResult.DataReader.Read()) {
        ItemList.Add(ReaderResult.DataReader.GetString(0));
      }
    }
    /// <summary>
    /// Builds a fresh array for each query, so with several queries only the last query's rows
    /// remain.
    /// </summary>
    public static void ReadNoListDataTraitment(SQLDirectReader Reader, SQLReaderResult ReaderResult) {
      List<string> ItemList = new List<string>();
      while (ReaderResult.DataReader.Read()) {
        ItemList.Add(ReaderResult.DataReader.GetString(0));
      }
      Reader.ContextReturnData = ItemList.ToArray();
    }
    /// <summary>
    /// Exécute le traitement à partir des requètes SQL (Execute) et du Progressworker
    /// </summary>
    /// <param name="Traitment">le thread en cours</param>
    public void Execute(ProgressTraitment Traitment, params object[] Donnees) {
      if (Donnees.Length > 0) {
        ContextData = Donnees;
      }
      if (Traitment != null) {
        Parent = Traitment;
        Execute();
      } else {
        Execute();
      }
    }

    /// <summary>
    /// Exécute le traitement SqlBase (UESql)
    /// </summary>
    /// <remarks>
    /// Les données sont recueuillies par l'évènement DatasTraitment
    /// Le status du worker est mis à jour tout au long de l'exécution des requêtes.
    /// </remarks>
    public void Execute(params object[] Donnees) {
      if (Donnees.Length > 0) {
        ContextData = Donnees;
      }
      DbConnection CSQL = null;
      // A pool connection is borrowed with this reader as the progress source, and the finally
      // block Delocks it even when a query throws.
      if (_DirectConnection != null)
        CSQL = _DirectConnection;
      else
        CSQL = this._Lieur.GetConnection(this);
      try {
        _CurrentSqlConnection = CSQL;
        for (int i = 0; i < _Queries.Length; i++) {

          // The 3 matches the three CurrentNbMade increments TraitmentQuery makes per query:
          // before running, after executing, and after the handlers.
          Stats.ChangeToStep(Stats.CurrentStepIndex + 1, 3);
          if (EvDatasTraitement != null) {
            EvDatasTraitement(this);
          }
          TraitmentQuery(CSQL, _Queries[i], i == _Queries.Length - 1);
        }

        if (RawTraitement != null) {
          RawTraitement(this);
        }
      } finally {
        _CurrentSqlConnection = null;
        if (_DirectConnection == null)
          _Lieur.Delock(CSQL);
      }
    }

    /// <summary>
    /// Runs one query and dispatches its result. The command and any reader are disposed before
    /// this returns, so handlers must consume DataReader inside DatasTraitment.
    /// </summary>
    private void TraitmentQuery(DbConnection SqlConnection, SQLQuery Query, bool CutProgressWindow) {
      try {
        Stats.CurrentNbMade += 1d;

        DbCommand SqlCommand = SqlConnection.CreateCommand();
        try {
          SqlCommand.CommandTimeout = _QueryTimeOut;
          SQLReaderResult Result = null;
          // A handler can skip the query: the early return still runs both finally blocks, and
          // DatasTraitment is not raised for it.
          if (BeforeSQLExecute != null) {
            BeforeSQLExecuteEventArgs args = new BeforeSQLExecuteEventArgs(Query);
            args.CommandTimeout = this._QueryTimeOut;
            BeforeSQLExecute(this, args);
            if (args.CancelExecution) {
              return;
            }
            SqlCommand.CommandTimeout = args.CommandTimeout;
          }
          // Only pool-backed readers count queries.
          _Lieur?.CountQuery();

          Logs.Debug("Requête SQL : {0}", Query.Query);
          SqlCommand.CommandText = Query.Query;

          // Published so OnCancel can call Cancel on the command while one of the Execute calls
          // below is running.
          _CancelableCurrentDbCommand = SqlCommand;
          try {
            switch (Query.Type) {
              case TypeQuery.Query:
                // Rows are wrapped in DataVega, NonQuery yields the affected-row count and Scalar
                // the single value; SQLReaderResult stores each according to Query.Type.
                Result = new SQLReaderResult(Query, new DataVega(SqlCommand.ExecuteReader()));
                break;
              case TypeQuery.NonQuery:
                Result = new SQLReaderResult(Query, SqlCommand.ExecuteNonQuery());
                break;
              case TypeQuery.Scalar:
                Result = new SQLReaderResult(Query, SqlCommand.ExecuteScalar());
                break;
              default:
                throw new ArgumentException();
            }
            // Cancellation is checked after execution and again after the handlers, before the
            // reader is closed.
            CancelCheck();
            Stats.CurrentNbMade += 1;
            if (DatasTraitment != null) {
              DatasTraitment(this, Result);
            }
            Stats.CurrentNbMade += 1;
            CancelCheck();
          } finally {

            if (_CancelableCurrentDbCommand != null) {
              _CancelableCurrentDbCommand = null;
            }
            // The reader is closed here, after DatasTraitment, whether the handlers returned
            // normally or threw.
            if (Result is object && Result.DataReader is object) {
              Result.DataReader.Close();
              Result.DataReader.Dispose();
            }
          }
        } finally {
          SqlCommand.Parameters.Clear();
          SqlCommand.CommandText = "";
          SqlCommand.Dispose();
          SqlCommand = null;
        }
      } catch (CancelException) {
        throw;
      } catch (Exception e) {
        // The check comes before the error is classified, so if CancelCheck throws here the
        // failure surfaces as a cancellation rather than a SQL error.
        CancelCheck();
        DbException sqlException = UEG_Exception.ContainsDbError(e);
        if (sqlException is object) {
          // A missing-table error ends this query quietly: there is no result and no handler call,
          // and Execute still runs the next query.
          if (sqlException.GetSqlCommonError() == StringSQL.SqlCommonError.MissingTable) {
            // Non bloquant
            return;
          }
        }
        // Erreur maitrisée
        for (Exception Ptr = e; Ptr is object; Ptr = Ptr.InnerException) {
          // Any UEG_Exception in the inner chain with IdErr at or above 150994944 causes the
          // original exception to be rethrown unwrapped.
          if (Ptr is UEG_Exception) {
            if (((UEG_Exception)Ptr).UError.IdErr >= 150994944)
              throw;
          }
        }

        // When a SocketException is the direct inner exception, it gets an extra
        // RequeteSqlSocketCassé layer inside the usual RequeteSqlDysfonctionnelle wrapper. Other
        // errors get only that wrapper; both carry the query text.
        if (e.InnerException is object && e.InnerException is System.Net.Sockets.SocketException) {
          throw new UEG_Exception(new UEG_Exception(e, UEG_Error.RequeteSqlSocketCassé), UEG_Error.RequeteSqlDysfonctionnelle, Query.Query);
        }
        throw new UEG_Exception(e, UEG_Error.RequeteSqlDysfonctionnelle, Query.Query);
      }
      CancelCheck();
    }
    /// <summary>
    /// Reads the field once into a local because TraitmentQuery or CloseCommand may clear it
    /// meanwhile; any exception from Cancel is swallowed, so OnCancel does not throw from it.
    /// </summary>
    protected override void OnCancel() {
      base.OnCancel();
      IDbCommand command = _CancelableCurrentDbCommand;
      try {
        if (command is object) {
          command.Cancel();
        }
      } catch {

      }
    }
    public IDbCommand CreateCommand(string Query) {
      return CreateCommand(new SQLQuery(0, Query));

    }
    /// <summary>
    /// Works only during Execute, typically from an event handler, since _CurrentSqlConnection is
    /// null otherwise and this throws. It applies QueryTimeOut and BeforeSQLExecute as
    /// TraitmentQuery does, returns null if a handler cancels, and registers the command for
    /// OnCancel. It neither counts nor executes the query.
    /// </summary>
    public IDbCommand CreateCommand(SQLQuery Query) {
      DbConnection sqlConnection = _CurrentSqlConnection ??
          throw new Exception(LoadPack.Translate("La connexion SQL n'a pas été établie"));
      IDbCommand SqlCommand = sqlConnection.CreateCommand();
      _CancelableCurrentDbCommand = SqlCommand;
      SqlCommand.CommandTimeout = this._QueryTimeOut;
      if (BeforeSQLExecute != null) {
        BeforeSQLExecuteEventArgs args = new BeforeSQLExecuteEventArgs(Query);
        args.CommandTimeout = this._QueryTimeOut;
        BeforeSQLExecute(this, args);
        if (args.CancelExecution) {
          return null;
        }
        SqlCommand.CommandTimeout = args.CommandTimeout;
      }
      SqlCommand.CommandText = Query.Query;
      Logs.Debug("Requête SQL : {0}", Query.Query);
      return SqlCommand;
    }
    /// <summary>
    /// Only unregisters the command from OnCancel; disposing it stays with the caller.
    /// </summary>
    public void CloseCommand(IDbCommand Command) {
      _CancelableCurrentDbCommand = null;
    }

    public delegate void QuickSqlCallbackHandler(IDataReader results);

    /// <summary>
    /// Borrows a pool connection, runs the text as a reader with CommandTimeout 0, and passes the
    /// DataVega reader to the callback, which must consume it before the using block closes it. The
    /// connection is Delocked even on error. No BeforeSQLExecute is raised and errors are not
    /// wrapped.
    /// </summary>
    public static void QuickSql(ProgressTraitment queryTraitment, ISqlConnectionsPool sqlPool, string sqlQuery, QuickSqlCallbackHandler onResultsDo = null) {
      DbConnection sqlConnection = sqlPool.GetConnection(queryTraitment);
      try {
        using (DbCommand sqlCommand = sqlConnection.CreateCommand()) {
          sqlCommand.CommandTimeout = 0;
          queryTraitment.Logs.Debug("Requête SQL : {0}", sqlQuery);
          sqlCommand.CommandText = sqlQuery;
          sqlPool.CountQuery();

          using (IDataReader results = new DataVega(sqlCommand.ExecuteReader())) {
            queryTraitment.CancelCheck();
            if (onResultsDo is object)
              onResultsDo(results);
          }
        }
      } finally {
        sqlPool.Delock(sqlConnection);
      }
    }

    /// <summary>
    /// Fixed-connection variant: nothing is borrowed or released, and CountQuery is not called.
    /// </summary>
    public static void QuickSql(ProgressTraitment queryTraitment, DbConnection sqlConnection, string sqlQuery, QuickSqlCallbackHandler onResultsDo = null) {
      using (DbCommand sqlCommand = sqlConnection.CreateCommand()) {
        sqlCommand.CommandTimeout = 0;
        queryTraitment.Logs.Debug("Requête SQL : {0}", sqlQuery);
        sqlCommand.CommandText = sqlQuery;
        using (IDataReader results = new DataVega(sqlCommand.ExecuteReader())) {
          queryTraitment.CancelCheck();
          if (onResultsDo is object)
            onResultsDo(results);
        }
      }
    }

    /// <summary>
    /// Geqo_threshold caches geqo_threshold in a single static shared by every reader and
    /// connection, and 0 means it has not been read yet. _MutexGeqo serialises the three methods
    /// below.
    /// </summary>
    static readonly object _MutexGeqo = new object();
    public static int Geqo_threshold = 0;
    /// <summary>
    /// Sends SHOW only while the cache is 0, so later calls cost nothing; a reply of 0 would make
    /// it query again on the next call.
    /// </summary>
    public static void GetGeqo(ProgressTraitment Source, DbConnection Connextion) {
      lock (_MutexGeqo) {

        if (Geqo_threshold == 0) {
          SQLDirectReader geqoReader = new SQLDirectReader(Connextion, "SHOW geqo_threshold");
          geqoReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
            if (SqlDataResult.DataReader.Read()) {
              Geqo_threshold = SqlDataResult.DataReader.GetInt32(0);
            }
          };
          geqoReader.Execute(Source);
        }
      }
    }

    /// <summary>
    /// Needs GetGeqo first, since with the cache at 0 any positive Cpt passes the test. When Cpt
    /// exceeds the cache, it sets Cpt + 5: a cache of 12 and Cpt 15 send SET geqo_threshold = 20,
    /// while Cpt 12 sends nothing. The handler changes the cache only if a row comes back.
    /// </summary>
    public static void SetGeqo(ProgressTraitment Source, DbConnection Connextion, int Cpt) {
      lock (_MutexGeqo) {

        if (Cpt > Geqo_threshold) {
          SQLDirectReader geqoReader = new SQLDirectReader(Connextion, string.Format("SET geqo_threshold = {0}", Cpt + 5));
          geqoReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
            if (SqlDataResult.DataReader.Read()) {
              Geqo_threshold = SqlDataResult.DataReader.GetInt32(0);
            }
          };
          geqoReader.Execute(Source);
        }
      }
    }

    /// <summary>
    /// Uses the same Cpt-against-cache test as SetGeqo, so with the same Cpt and an unchanged cache
    /// it sets the cached value back exactly when SetGeqo raised it.
    /// </summary>
    public static void RestaureGeqo(ProgressTraitment Source, DbConnection Connextion, int Cpt) {
      lock (_MutexGeqo) {

        if (Cpt > Geqo_threshold) {
          SQLDirectReader geqoReader = new SQLDirectReader(Connextion, string.Format("SET geqo_threshold = {0}", Geqo_threshold));
          geqoReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
            if (SqlDataResult.DataReader.Read()) {
              Geqo_threshold = SqlDataResult.DataReader.GetInt32(0);
            }
          };
          geqoReader.Execute(Source);
        }
      }
    }
  }
}
