using System;
using System.Collections.Generic;
using System.Linq;
using static RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Objet métier : un arbre de lignes (NewClass) chargé par Load, contrôlé par ListCheckData
    /// (codes d'erreur documentés par [ErreurAttribut]) et sauvegardé par Sauvegarde en une
    /// transaction : en cas d'erreur tout est annulé et l'objet garde ses changements.
    /// </summary>
    public abstract partial class CMetier
    {
        /// <summary>
        /// Contexte partagé par les lignes d'un objet métier.
        /// </summary>
        public partial class ContexteCMetier
        {
            public readonly CMetier Metier;

            public ContexteCMetier(CMetier Metier)
            {
                this.Metier = Metier;
            }
        }

        /// <summary>
        /// Arguments d'un contrôle : le code d'erreur ; ForceValidation passe outre.
        /// </summary>
        public partial class CheckDataEventArgs : EventArgs
        {
            public readonly int Erreur;

            public bool ForceValidation;

            public string Message = "";

            public object Champs;

            public object VueConcernee;

            public CheckDataEventArgs(int Erreur)
            {
                this.Erreur = Erreur;
            }

            public CheckDataEventArgs(int Erreur, string Message) : this(Erreur)
            {
                this.Message = Message ?? "";
            }
        }

        protected ContexteCMetier _ContexteCMetier;
        protected TClassTable[] _ClassTables = new TClassTable[0];
        protected readonly List<PluginMetier> _PluginMetiers = new List<PluginMetier>();

        /// <summary>
        /// Vrai : la sauvegarde se fait dans une transaction du client (le contexte), sinon dans une
        /// transaction propre à l'envoi. Dans les deux cas l'écriture est faite en une transaction.
        /// </summary>
        public bool TransactionClient = true;

        public RepPriorities RepPriorities;

        public JobTypes JobTypes;

        /// <summary>
        /// Taille des blocs d'instructions envoyés par SauvegardeParBlock.
        /// </summary>
        public int TailleBlockInstructions = 0;

        public bool SegmentationMagasin;

        /// <summary>
        /// Vrai : une erreur d'instruction arrête la sauvegarde.
        /// </summary>
        public bool ErreurStop = true;

        public event EventHandler<ContexteMetierForLoadEventArgs> EvApresLoad;
        public event EventHandler<ContexteMetierEventArgs> EvAvantSauvegarde;
        public event EventHandler<ContexteMetierNoReturnsEnTransactionEventArgs> EvApresSauvegardeAvantCommit;
        public event EventHandler<ContexteMetierNoReturnsEventArgs> EvApresSauvegarde;
        public event EventHandler<MetierEventArgs> EvMiseAjourVariable;
        public event EventHandler<ContexteMetier.ContextEventCommitArgs> EvCloture;
        public event EventHandler<MetierEventArgs> EvAddNewClassTable;

        protected CMetier() : this(true) { }

        /// <summary>
        /// Construire = false : la classe dérivée appelle NewMetier() elle-même.
        /// </summary>
        protected CMetier(bool Construire)
        {
            if (Construire) NewMetier();
        }

        protected CMetier(List<PluginMetier> PluginMetiers) : this(false)
        {
            if (PluginMetiers != null) _PluginMetiers.AddRange(PluginMetiers.Where(p => p != null));
            NewMetier();
        }

        /// <summary>
        /// (Re)crée l'arbre des lignes, vide.
        /// </summary>
        protected void NewMetier()
        {
            _ContexteCMetier = new ContexteCMetier(this);
            _ClassTables = NewClass(null, _ContexteCMetier) ?? new TClassTable[0];
            foreach (var p in _PluginMetiers) p.NewClass(this, _ClassTables);
        }

        /// <summary>
        /// Les lignes racines de l'objet.
        /// </summary>
        protected abstract TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier);

        /// <summary>
        /// Codes des erreurs des données (liste vide : données valides).
        /// </summary>
        public virtual List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public TClassTable[] ClassTables { get => _ClassTables; protected set => _ClassTables = value ?? new TClassTable[0]; }

        public IReadOnlyList<PluginMetier> PluginMetiers => _PluginMetiers;

        /// <summary>
        /// Vrai si la ligne principale existe en base (chargée ou sauvegardée).
        /// </summary>
        public bool IsLoaded => _ClassTables.Length > 0 && !_ClassTables[0].IsCreation;

        #region Chargement

        /// <summary>
        /// Charge l'objet : chaque table racine nommée par une condition est lue (première ligne),
        /// puis ses lignes liées et filles.
        /// </summary>
        public virtual void Load(ContexteMetier ContexteMetier, params ChampWhere[] ChampWheres)
        {
            foreach (var t in _ClassTables)
            {
                var cw = ChampWheres?.FirstOrDefault(c => c != null && (c.Table == t.Alias || c.Table == t.Table));
                if (cw == null && _ClassTables.Length > 1) continue;
                t.Read(ContexteMetier, ChampWheres);
            }
            EvApresLoad?.Invoke(this, new ContexteMetierForLoadEventArgs(ContexteMetier, this, ChampWheres));
        }

        public void Load(ContexteMetier ContexteMetier, ChampWhere[] ChampWheres, List<ChampWhere> Autres)
        {
            Load(ContexteMetier, ChampWheres.Concat(Autres ?? new List<ChampWhere>()).ToArray());
        }

        #endregion

        #region Contrôle

        /// <summary>
        /// Codes d'erreur de l'objet et de ses plug-ins.
        /// </summary>
        public List<int> CheckData(ContexteMetier ContexteMetier)
        {
            RaiseMiseAjourVariableAvantCheck(ContexteMetier);
            var l = ListCheckData(ContexteMetier) ?? new List<int>();
            foreach (var p in _PluginMetiers) l.AddRange(p.ListCheckData(this, ContexteMetier) ?? new List<int>());
            return l;
        }

        /// <summary>
        /// Contrôle : chaque erreur est passée au gestionnaire, qui peut la forcer ; vrai si les
        /// données sont valides ou toutes les erreurs forcées.
        /// </summary>
        public bool CheckData(ContexteMetier ContexteMetier, EventHandler<CheckDataEventArgs> EvCheckData)
        {
            var erreurs = CheckData(ContexteMetier);
            if (erreurs.Count == 0) return true;
            if (EvCheckData == null) return false;
            var messages = ErreurAttribut.MessagesDe(GetType());
            bool force = true;
            foreach (int e in erreurs)
            {
                var a = new CheckDataEventArgs(e, messages.TryGetValue(e, out string m) ? m : "");
                EvCheckData(this, a);
                force &= a.ForceValidation;
            }
            return force;
        }

        /// <summary>
        /// Message d'un code d'erreur (texte de [ErreurAttribut]).
        /// </summary>
        public string GetMessageErreur(int Code)
        {
            return ErreurAttribut.MessagesDe(GetType()).TryGetValue(Code, out string m) ? m : Code.ToString();
        }

        #endregion

        #region Sauvegarde

        /// <summary>
        /// Les instructions qui écrivent les changements de l'objet.
        /// </summary>
        public virtual Instructions GetInstructions()
        {
            var l = new List<Instruction>();
            foreach (var t in _ClassTables) t.Ecritures(l, ErreurStop);
            var ins = new Instructions(l);
            foreach (var t in _ClassTables) t.RaiseConstructionInstructions(ins);
            return ins;
        }

        /// <summary>
        /// Contrôle puis écrit les changements en une transaction. Une erreur de contrôle lève
        /// CheckDataException sans rien écrire ; une erreur d'écriture annule la transaction.
        /// Reload : relit l'objet après l'écriture.
        /// </summary>
        public virtual void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            Sauvegarde(ContexteMetier, Reload, 0);
        }

        /// <summary>
        /// Sauvegarde en envoyant les instructions par blocs (TailleBlockInstructions).
        /// </summary>
        public virtual void SauvegardeParBlock(ContexteMetier ContexteMetier, bool Reload = false)
        {
            Sauvegarde(ContexteMetier, Reload, TailleBlockInstructions);
        }

        void Sauvegarde(ContexteMetier ContexteMetier, bool Reload, int TailleBloc)
        {
            // The writes are built from the columns of the base (schema read once per base).
            InfoColonnes.Get(ContexteMetier.SqlConnection, ContexteMetier.SqlTransaction);
            var erreurs = CheckData(ContexteMetier);
            if (erreurs.Count > 0) throw new CheckDataException(this, erreurs);
            EvAvantSauvegarde?.Invoke(this, new ContexteMetierEventArgs(ContexteMetier, this));
            foreach (var p in _PluginMetiers) p.AvantSauvegarde(this, ContexteMetier);

            var retours = new NoReturns();
            _ContexteSauvegarde = ContexteMetier;
            var ct = ContexteMetier.Transaction(true);
            if (EvCloture != null) ct.EvCloture += (s, e) => EvCloture?.Invoke(this, e);
            try
            {
                EvAvantSauvegardeBlock?.Invoke(this, new ContexteMetierNoReturnsEnTransactionEventArgs(ContexteMetier, this, retours));
                // The rows need the columns of the base to link their keys (a new object may be
                // saved before anything was read).
                InfoColonnes.Get(ContexteMetier.SqlConnection, ContexteMetier.SqlTransaction);
                var instructions = GetInstructions();
                var blocs = TailleBloc > 0 ? instructions.Blocs(TailleBloc) : new List<Instructions> { instructions };
                foreach (var b in blocs)
                    retours.Add(ContexteMetier.SendToReplicateur(b, RepPriorities, JobTypes));
                var args = new ContexteMetierNoReturnsEnTransactionEventArgs(ContexteMetier, this, retours) { ContextTransaction = _Transaction ?? new ContextTransaction(ContexteMetier, ct) };
                EvApresSauvegardeAvantCommit?.Invoke(this, args);
                ContexteMetier.Commit();
            }
            catch
            {
                ContexteMetier.RollBack();
                throw;
            }
            foreach (var t in _ClassTables) t.Valider();
            if (Reload) Recharger(ContexteMetier);
            EvApresSauvegarde?.Invoke(this, new ContexteMetierNoReturnsEventArgs(ContexteMetier, this, retours));
            AvanceEtape(ContexteMetier);
        }

        ContextTransaction _Transaction;

        /// <summary>
        /// Ouvre (ou rejoint) une transaction du contexte pour des sauvegardes par blocs
        /// (BlockSauvegarde) validées ensemble par Commit, ou toutes annulées par RollBack.
        /// </summary>
        public ContextTransaction BeginTransation(ContexteMetier ContexteMetier, bool Exclusive = false, bool ParBlocs = false)
        {
            var ct = ContexteMetier.Transaction(Exclusive);
            if (EvCloture != null) ct.EvCloture += (s, e) => EvCloture?.Invoke(this, e);
            return _Transaction = new ContextTransaction(ContexteMetier, ct);
        }

        /// <summary>
        /// La transaction ouverte par BeginTransation (null sinon).
        /// </summary>
        public ContextTransaction Transaction => _Transaction;

        /// <summary>
        /// Écrit les changements en cours dans la transaction ouverte par BeginTransation (sans la
        /// valider) : les lignes prennent leurs clés ; une erreur de contrôle lève CheckDataException.
        /// </summary>
        protected virtual void BlockSauvegarde()
        {
            if (_Transaction == null) throw new InvalidOperationException("BlockSauvegarde sans BeginTransation");
            Sauvegarde(_Transaction.ContexteMetier, false, TailleBlockInstructions);
        }

        /// <summary>
        /// Valide la transaction ouverte par BeginTransation.
        /// </summary>
        public virtual void Commit()
        {
            var t = _Transaction;
            _Transaction = null;
            t?.ContexteMetier.Commit();
        }

        /// <summary>
        /// Annule la transaction ouverte par BeginTransation (toutes les sauvegardes par blocs).
        /// </summary>
        public virtual void RollBack()
        {
            var t = _Transaction;
            _Transaction = null;
            t?.ContexteMetier.RollBack();
        }

        /// <summary>
        /// Relit l'objet depuis la base (clés des tables racines).
        /// </summary>
        protected virtual void Recharger(ContexteMetier ContexteMetier)
        {
            var wheres = _ClassTables.Where(t => t.MagicNumber.IsAlloue)
                .Select(t => new ChampWhere(t.Alias, t.Alias + "." + t.Comportement.NomNo_Interne + " = " + t.MagicNumber.Valeur)).ToArray();
            if (wheres.Length == 0) return;
            NewMetier();
            Load(ContexteMetier, wheres);
        }

        /// <summary>
        /// Instructions qui suppriment l'objet (lignes filles d'abord).
        /// </summary>
        public virtual Instructions InstructionDelete()
        {
            foreach (var t in _ClassTables) t.Delete();
            return GetInstructions();
        }

        /// <summary>
        /// Supprime l'objet de la base en une transaction.
        /// </summary>
        public virtual void Delete(ContexteMetier ContexteMetier)
        {
            var ins = InstructionDelete();
            ContexteMetier.SendToReplicateur(ins, RepPriorities, JobTypes);
        }

        /// <summary>
        /// Fait de l'objet une copie nouvelle (nouvelles clés) : la sauvegarde suivante insère la copie.
        /// </summary>
        public virtual void CloneNew()
        {
            foreach (var t in _ClassTables) t.CloneNew();
        }

        /// <summary>
        /// Champ magique de la clé de la ligne principale.
        /// </summary>
        public MagicField GetPrincipalMagicField(string Colonne)
        {
            return _ClassTables[0].GetMagicField(Colonne);
        }

        #endregion

        internal void RaiseMiseAJourVariable(TClassTable Ligne, string Colonne)
        {
            // Not raised again by what its own handlers write (a handler that keeps a column in
            // step with the others would call itself without end).
            if (_EnMiseAJourVariable) return;
            _EnMiseAJourVariable = true;
            try { EvMiseAjourVariable?.Invoke(this, new MetierEventArgs(this, Ligne, Colonne)); }
            finally { _EnMiseAJourVariable = false; }
        }

        bool _EnMiseAJourVariable;

        internal void RaiseAddNewClassTable(TClassTables Liste, TClassTable Ligne)
        {
            EvAddNewClassTable?.Invoke(this, new MetierEventArgs(this, Ligne, null));
        }
    }
}
