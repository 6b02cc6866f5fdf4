using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using logger;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepGestionBase
{
    /// <summary>
    /// Contexte d'exécution des objets métier : une connexion à la base (prise dans le pool de
    /// l'environnement ou donnée), la transaction en cours, les paramètres de l'utilisateur, le
    /// journal. Les écritures envoyées au réplicateur (SendToReplicateur) sont appliquées à la base
    /// dans la transaction en cours, ou dans une transaction à elles.
    /// </summary>
    public partial class ContexteMetier : IDisposable, TemplateObjet.IContexteMetier
    {
        /// <summary>
        /// Arguments de la clôture d'une transaction (validée ou annulée).
        /// </summary>
        public partial class ContextEventCommitArgs : EventArgs
        {
            public readonly ContexteMetier ContexteMetier;

            /// <summary>
            /// Vrai si la transaction a été validée, faux si elle a été annulée.
            /// </summary>
            public readonly bool Commit;

            public ContextEventCommitArgs(ContexteMetier ContexteMetier, bool Commit)
            {
                this.ContexteMetier = ContexteMetier;
                this.Commit = Commit;
            }
        }

        /// <summary>
        /// La transaction en cours d'un contexte ; EvCloture est levé à sa validation.
        /// </summary>
        public partial class ContexteTransaction
        {
            public readonly ContexteMetier ContexteMetier;

            public event EventHandler<ContextEventCommitArgs> EvCloture;

            internal ContexteTransaction(ContexteMetier ContexteMetier)
            {
                this.ContexteMetier = ContexteMetier;
            }

            internal void Cloture(bool Commit)
            {
                EvCloture?.Invoke(ContexteMetier, new ContextEventCommitArgs(ContexteMetier, Commit));
            }
        }

        DbConnection _Connection;
        bool _ConnectionDuPool;
        DbTransaction _Transaction;
        int _NiveauTransaction;
        ContexteTransaction _ContexteTransaction;
        readonly Stack<ULog> _Logs = new Stack<ULog>();

        public ProgressTraitment ProgressTraitment { get; protected set; }

        public RepEnvironment RepEnvironment { get; protected set; }

        public ContexteMetier(ProgressTraitment ProgressTraitment, RepEnvironment Environment)
        {
            this.ProgressTraitment = ProgressTraitment ?? new ProgressTraitment();
            this.RepEnvironment = Environment ?? RepEnvironment.Current ?? new RepEnvironment();
        }

        /// <summary>
        /// Contexte sur une connexion donnée (qui reste à l'appelant).
        /// </summary>
        public ContexteMetier(ProgressTraitment ProgressTraitment, RepEnvironment Environment, DbConnection Connection) : this(ProgressTraitment, Environment)
        {
            _Connection = Connection;
        }

        public ContexteMetier(ProgressTraitment ProgressTraitment) : this(ProgressTraitment, RepEnvironment.Current) { }

        #region Environnement

        public ISqlConnectionsPool Pool => RepEnvironment.Pool;

        public ISqlConnectionsPoolPrimaire PoolPrimaire => RepEnvironment.Pool;

        public IParamsValues UserParams => RepEnvironment.UserParams;

        public long NUR => RepEnvironment.NUR & 0x3FFF;

        public string RepNoMagasin => RepEnvironment.NoMagasin.ToString();

        public bool IsTLR => RepEnvironment.IsTLR;

        public RepDaemon Daemon => RepEnvironment.Daemon;

        /// <summary>
        /// Vrai quand le poste travaille sans serveur (écritures locales seulement).
        /// </summary>
        public bool IsolatedMode { get; set; }

        /// <summary>
        /// Caisse en mode école (ventes d'entraînement).
        /// </summary>
        public bool ModeEcoleCaisse { get; set; }

        public IOLicence.IOLicence IOLicence => RepEnvironment.IOLicence;

        public bool IsAdmin => RepEnvironment.IsAdmin;

        /// <summary>
        /// Vrai si l'utilisateur ne voit que certains magasins (MagasinsSegmentation).
        /// </summary>
        public bool IsSegmentation => RepEnvironment.MagasinsSegmentation.Count > 0;

        public List<long> MagasinsSegmentation => RepEnvironment.MagasinsSegmentation;

        #endregion

        #region Journal

        /// <summary>
        /// Le journal du traitement en cours : celui ouvert par UseLog, sinon le journal du contexte.
        /// </summary>
        public virtual ULog Logs => _Logs.Count > 0 ? _Logs.Peek() : (_Log ?? ULog.AppLog);

        ULog _Log;

        /// <summary>
        /// Donne au contexte son propre journal (les lignes vont aussi au journal de l'application).
        /// </summary>
        public void SetLog(ULog Log)
        {
            _Log = Log;
        }

        /// <summary>
        /// Nom du journal ouvert par UseLog (le plus récent), "" sinon.
        /// </summary>
        public string LogName => _Logs.Count > 0 ? _Logs.Peek().Name : "";

        sealed class Portee : IDisposable
        {
            readonly Action _Fin;
            bool _Fait;
            public Portee(Action Fin) { _Fin = Fin; }
            public void Dispose() { if (!_Fait) { _Fait = true; _Fin(); } }
        }

        /// <summary>
        /// Ouvre un journal nommé pour le traitement (ses lignes vont aussi au journal parent),
        /// fermé au Dispose.
        /// </summary>
        public ProgressTraitment.LogSwitch UseLog(string Name, bool serveur = true, bool client = true, bool systeme = false, bool ChangeProcess = false, object Parent = null, params object[] Args)
        {
            if (Args != null && Args.Length > 0) Name = string.Format(Name ?? "", Args);
            var log = new ULog(Name) { Parent = Logs };
            _Logs.Push(log);
            return new ProgressTraitment.LogSwitch(log, () => { if (_Logs.Count > 0 && _Logs.Peek() == log) _Logs.Pop(); });
        }

        /// <summary>
        /// Ajoute un avertissement au journal du traitement.
        /// </summary>
        public void AddLogWarning(string Message)
        {
            Logs.Warning("{0}", Message);
        }

        /// <summary>
        /// Note une étape du traitement dans le journal.
        /// </summary>
        public IDisposable Doing(string Etape)
        {
            Logs.Info("{0}", Etape);
            return new Portee(() => { });
        }

        #endregion

        #region Connexion et transaction

        /// <summary>
        /// La connexion du contexte (prise dans le pool au premier besoin).
        /// </summary>
        public DbConnection SqlConnection
        {
            get
            {
                if (_Connection == null)
                {
                    if (Pool == null) throw new InvalidOperationException("Aucune connexion à la base pour ce contexte");
                    _Connection = Pool.GetConnection(ProgressTraitment);
                    _ConnectionDuPool = true;
                }
                if (_Connection.State != ConnectionState.Open) _Connection.Open();
                return _Connection;
            }
        }

        /// <summary>
        /// La transaction SQL en cours (null hors transaction).
        /// </summary>
        public DbTransaction SqlTransaction => _Transaction;

        public bool EnTransaction => _NiveauTransaction > 0;

        /// <summary>
        /// Ouvre (ou rejoint) la transaction du contexte ; chaque appel demande un Commit. Un
        /// RollBack annule toute la transaction.
        /// </summary>
        public ContexteTransaction Transaction(bool Exclusive = false)
        {
            if (_NiveauTransaction == 0)
            {
                _Transaction = SqlConnection.BeginTransaction();
                _ContexteTransaction = new ContexteTransaction(this);
            }
            _NiveauTransaction++;
            return _ContexteTransaction;
        }

        /// <summary>
        /// Valide un niveau de transaction ; le dernier valide la transaction SQL puis lève EvCloture.
        /// </summary>
        public virtual void Commit()
        {
            if (_NiveauTransaction == 0) return;
            _NiveauTransaction--;
            if (_NiveauTransaction > 0) return;
            var ct = _ContexteTransaction;
            try
            {
                _Transaction.Commit();
            }
            finally
            {
                _Transaction.Dispose();
                _Transaction = null;
                _ContexteTransaction = null;
            }
            ct?.Cloture(true);
        }

        /// <summary>
        /// Annule toute la transaction en cours (sans effet hors transaction). EvCloture n'est pas
        /// levé : ses abonnés (clôtures de bons, journaux) ne s'exécutent qu'à la validation.
        /// </summary>
        public virtual void RollBack()
        {
            if (_NiveauTransaction == 0) return;
            _NiveauTransaction = 0;
            try
            {
                _Transaction.Rollback();
            }
            catch (InvalidOperationException) { }
            finally
            {
                _Transaction.Dispose();
                _Transaction = null;
                _ContexteTransaction = null;
            }
        }

        /// <summary>
        /// Un nouveau contexte sur une autre connexion du pool (hors de la transaction de celui-ci).
        /// </summary>
        public virtual ContexteMetier GetNewConnexion()
        {
            var c = new ContexteMetier(ProgressTraitment, RepEnvironment);
            c.IsolatedMode = IsolatedMode;
            c.ModeEcoleCaisse = ModeEcoleCaisse;
            return c;
        }

        public virtual void Dispose()
        {
            if (_NiveauTransaction > 0) RollBack();
            if (_ConnectionDuPool && _Connection != null)
            {
                Pool.Delock(_Connection);
                _Connection = null;
                _ConnectionDuPool = false;
            }
        }

        #endregion

        #region Lectures

        DbCommand Commande(string Sql)
        {
            var cmd = SqlConnection.CreateCommand();
            cmd.Transaction = _Transaction;
            cmd.CommandText = Sql;
            cmd.CommandTimeout = 3 * 3600;
            return cmd;
        }

        /// <summary>
        /// Exécute une requête et passe chacune de ses lignes (le lecteur placé dessus) au traitement.
        /// </summary>
        public void SQLReader(string Query, Action<SQLReaderResult> Traitement)
        {
            using (var cmd = Commande(Query))
            using (var reader = new DataVega(cmd.ExecuteReader()))
            {
                // The callers read the current row: the treatment is called once per row.
                var res = new SQLReaderResult(new SQLQuery(0, TypeQuery.Query, Query), reader);
                while (reader.Read()) Traitement(res);
            }
        }

        /// <summary>
        /// Même lecture, les {0}, {1}... de la requête recevant les arguments en paramètres.
        /// </summary>
        public void SQLReader(string Query, Action<SQLReaderResult> Traitement, params object[] Args)
        {
            using (var cmd = Commande(""))
            {
                cmd.CommandText = FormatParametres(cmd, Query, Args);
                using (var reader = new DataVega(cmd.ExecuteReader()))
                    Traitement(new SQLReaderResult(new SQLQuery(0, TypeQuery.Query, Query), reader));
            }
        }

        /// <summary>
        /// Valeur scalaire d'une requête (null si aucune ligne ou NULL).
        /// </summary>
        public object SQLReader(string Query)
        {
            using (var cmd = Commande(Query))
            {
                object o = cmd.ExecuteScalar();
                return o is DBNull ? null : o;
            }
        }

        /// <summary>
        /// Exécute une requête sans résultat ; rend le nombre de lignes touchées.
        /// </summary>
        public int SQLExecute(string Query)
        {
            using (var cmd = Commande(Query))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// La première colonne de chaque ligne, convertie en T. Les {0}, {1}... de la requête
        /// reçoivent les arguments en paramètres.
        /// </summary>
        public List<T> SqlList<T>(string Query, params object[] Args)
        {
            var list = new List<T>();
            using (var cmd = Commande(""))
            {
                cmd.CommandText = FormatParametres(cmd, Query, Args);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        list.Add(Convertir<T>(r.GetValue(0)));
            }
            return list;
        }

        /// <summary>
        /// Dictionnaire première colonne -> deuxième colonne.
        /// </summary>
        public Dictionary<K, V> SqlMap<K, V>(string Query, params object[] Args)
        {
            var map = new Dictionary<K, V>();
            using (var cmd = Commande(""))
            {
                cmd.CommandText = FormatParametres(cmd, Query, Args);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        map[Convertir<K>(r.GetValue(0))] = Convertir<V>(r.GetValue(1));
            }
            return map;
        }

        static string FormatParametres(DbCommand Cmd, string Query, object[] Args)
        {
            if (Args == null || Args.Length == 0) return Query;
            var marques = new object[Args.Length];
            for (int i = 0; i < Args.Length; i++)
            {
                var p = Cmd.CreateParameter();
                p.ParameterName = "a" + i;
                p.Value = Args[i] ?? DBNull.Value;
                Cmd.Parameters.Add(p);
                marques[i] = "@a" + i;
            }
            return string.Format(Query, marques);
        }

        internal static T Convertir<T>(object o)
        {
            if (o == null || o is DBNull) return default(T);
            Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (t.IsInstanceOfType(o)) return (T)o;
            if (t.IsEnum) return (T)Enum.ToObject(t, Convert.ToInt64(o));
            return (T)Convert.ChangeType(o, t, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region Filtres

        /// <summary>
        /// Un composant de filtres (008) sur la base du contexte, pour les paramètres de son
        /// utilisateur ; XMLSessionFilters : filtres de départ ("" aucun, null ceux de la session de
        /// l'utilisateur).
        /// </summary>
        public Filters.UserFilterComponent CreateFilter(string XMLSessionFilters = null)
        {
            return new Filters.UserFilterComponent(this, XMLSessionFilters);
        }

        #endregion

        #region Réplication

        /// <summary>
        /// Applique les instructions à la base, dans la transaction en cours ou dans une transaction
        /// à elles ; en cas d'erreur la transaction est annulée et l'erreur remontée.
        /// </summary>
        public NoReturns SendToReplicateur(Instruction Instruction, RepPriorities Priorite = default(RepPriorities), JobTypes JobType = default(JobTypes), string[] Destinataires = null, bool Attendre = true)
        {
            if (Instruction == null) return new NoReturns();
            bool propre = _NiveauTransaction == 0;
            if (propre) Transaction();
            try
            {
                var x = new ExecutionReplication(SqlConnection, _Transaction, NUR);
                Instruction.Appliquer(x);
                if (propre) Commit();
                return x.Retour;
            }
            catch
            {
                if (propre) RollBack();
                throw;
            }
        }

        public NoReturns SendToReplicateur(Instruction Instruction, RepPriorities Priorite, JobTypes JobType, string Destinataire)
        {
            return SendToReplicateur(Instruction, Priorite, JobType, Destinataire == null ? null : new[] { Destinataire });
        }

        /// <summary>
        /// Envoi par blocs d'au plus TailleBloc instructions, tous dans une même transaction.
        /// </summary>
        public NoReturns SendToReplicateur(int TailleBloc, Instruction Instruction, RepPriorities Priorite = default(RepPriorities), JobTypes JobType = default(JobTypes), string[] Destinataires = null, bool Attendre = true)
        {
            return SendToReplicateur(Instruction, Priorite, JobType, Destinataires, Attendre);
        }

        public NoReturns SendToReplicateur(int TailleBloc, Instruction Instruction, RepPriorities Priorite, JobTypes JobType, string Destinataire)
        {
            return SendToReplicateur(Instruction, Priorite, JobType, Destinataire == null ? null : new[] { Destinataire });
        }

        #endregion
    }
}
