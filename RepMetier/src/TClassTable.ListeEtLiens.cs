using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    // A row seen as a list (the callers cast the lists of rows to TClassTable), the
    // links of a row to another row's key, and the write of one row apart from its object.
    public partial class TClassTable
    {
        /// <summary>
        /// The rows of a list (TClassTables); a single row enumerates itself.
        /// </summary>
        public IEnumerator<TClassTable> GetEnumerator()
        {
            if (this is TClassTables l) return ((IEnumerable<TClassTable>)l).GetEnumerator();
            return ((IEnumerable<TClassTable>)new[] { this }).GetEnumerator();
        }

        /// <summary>
        /// The row of this magic number in a list (null if absent); a single row gives itself when
        /// it is the one.
        /// </summary>
        public TClassTable this[MagicNumber Magic]
        {
            get
            {
                if (this is TClassTables l) return l[Magic];
                return MagicNumber == Magic || (Magic != null && Magic.IsAlloue && MagicNumber.Valeur == Magic.Valeur) ? this : null;
            }
        }

        /// <summary>The row at this position of a list; position 0 of a single row is itself.</summary>
        public TClassTable this[int Index]
        {
            get
            {
                if (this is TClassTables l) return l[Index];
                if (Index == 0) return this;
                throw new ArgumentOutOfRangeException(nameof(Index));
            }
        }

        /// <summary>Number of rows of a list; 1 for a single row.</summary>
        public int Count => this is TClassTables l ? l.Count : 1;

        /// <summary>
        /// The row whose key (no_&lt;table&gt;) is this number (null when none).
        /// </summary>
        public TClassTable GetNo(long No)
        {
            IEnumerable<TClassTable> lignes = this is TClassTables l ? (IEnumerable<TClassTable>)l : new[] { this };
            foreach (var t in lignes)
            {
                object v = t[t._Comportement.NomNo_Interne];
                if (v != null && !(v is MagicField) && Convert.ToInt64(v) == No) return t;
                if (t.MagicNumber.IsAlloue && t.MagicNumber.ValeurLong == No) return t;
            }
            return null;
        }

        /// <summary>True when the row is to be deleted at the next save.</summary>
        public bool A_Supprimer => IsDeleted;

        /// <summary>Value of a column as held (a pending key link included).</summary>
        public object GetChampDonnee(string Colonne)
        {
            if (_Valeurs.TryGetValue(Colonne, out object v) && v != null) return v;
            // The key of a new row, not allotted yet: a link to it, resolved when the row is written.
            return IsNew(Colonne) && string.Equals(Colonne, _Comportement.NomNo_Interne, StringComparison.OrdinalIgnoreCase) ? GetMagicField(Colonne) : null;
        }

        /// <summary>Gives a column the value held by another row (a pending key link included).</summary>
        public void SetChampDonnee(string Colonne, object Valeur)
        {
            if (Valeur is MagicField mf) SetMagicField(Colonne, mf);
            else this[Colonne] = Valeur;
        }

        /// <summary>
        /// The column takes the key (ColonneSource) of the other row, known or allotted when that
        /// row is written.
        /// </summary>
        public void SetPointeurMemoire(TClassTable Source, string Colonne, string ColonneSource)
        {
            if (Source == null) return;
            SetMagicField(Colonne, Source.GetMagicField(ColonneSource));
        }

        /// <summary>
        /// The computed column at this position (AddAutoCalcul order) takes the value computed for
        /// the other row when that one is written first (a shared document number); otherwise it is
        /// computed for this row as if its group column valued ValeurGroupe.
        /// </summary>
        public void SetPointeurMemoireAutoCalcul(TClassTable Source, int Index, string ValeurGroupe)
        {
            if (Source == null || Index < 0 || Index >= _AutoCalculs.Count || Index >= Source._AutoCalculs.Count) return;
            _AutoCalculs[Index] = new AutoPointeur(Source._AutoCalculs[Index], _AutoCalculs[Index], ValeurGroupe);
        }

        /// <summary>
        /// Takes over the row read in Source: same values, same key, an existing row; its changes
        /// are written on Source's row.
        /// </summary>
        public void LienTClassTable(TClassTable Source)
        {
            if (Source == null || ReferenceEquals(Source, this)) return;
            // The two rows share one set of values: a change through either is written
            // once, through the row whose table is writable; a new row gets the key of Source's
            // parent (the price row of an article listed under a store keeps its article).
            if (Source._Parent != null && Source._ParentList == null)
            {
                string cp = Source._Parent._Comportement.NomNo_Interne;
                if (Source[cp] == null && Source._Parent[cp] != null
                    && (InfoColonnes.Dernier == null || InfoColonnes.Dernier.ExisteColonne(Source.Table, cp)))
                    Source._Valeurs[cp] = Source._Parent[cp];
            }
            _Valeurs = Source._Valeurs;
            _Lues = Source._Lues;
            MagicNumber = Source.MagicNumber;
            IsCreation = Source.IsCreation;
            IsDeleted = Source.IsDeleted;
            _Remplie = true;
            _LienSource = Source;
            Source._Partages.Add(this);
            _Partages.Add(Source);
        }

        /// <summary>
        /// The writes of this row (and of its rows) cut in blocks for the caller to send; the row
        /// takes its keys once they are sent.
        /// </summary>
        public BlockInstructions Write(ContexteDeSauvegarde Contexte)
        {
            var l = new List<Instruction>();
            Ecritures(l, true);
            return new BlockInstructions(new Instructions(l), Contexte?.TailleBloc ?? 0);
        }

        /// <summary>Read within a reading context (the rows already read by the object).</summary>
        public void Read(ContexteMetier Contexte, ContexteDeLecture Lecture, List<ChampWhere> ChampWheres)
        {
            Read(Contexte, (ChampWheres ?? new List<ChampWhere>()).ToArray());
        }

        /// <summary>
        /// Computed column that takes the value computed for another row when there is one.
        /// </summary>
        sealed class AutoPointeur : AutoCalcul
        {
            readonly AutoCalcul _Source;
            readonly AutoCalcul _Propre;
            readonly string _ValeurGroupe;

            public AutoPointeur(AutoCalcul Source, AutoCalcul Propre, string ValeurGroupe) : base(Propre.Name)
            {
                _Source = Source;
                _Propre = Propre;
                _ValeurGroupe = ValeurGroupe;
            }

            public override object Calculer(ExecutionReplication X, string Table, IList<Field> Champs)
            {
                if (_Source.Calcule != null) return Calcule = _Source.Calcule;
                if (_Propre is AutoCode ac && ac.Groupes.Length > 1 && _ValeurGroupe != null)
                {
                    var champs = Champs.Where(c => c.Name != ac.Groupes[1]).ToList();
                    champs.Add(new Field(ac.Groupes[1], _ValeurGroupe));
                    return Calcule = _Propre.Calculer(X, Table, champs);
                }
                return Calcule = _Propre.Calculer(X, Table, Champs);
            }
        }
    }

    public partial class TClassTables
    {
        /// <summary>Orders the rows of the list. The rows stay in the list while they are compared
        /// (a comparer may look a row up in it: MetierMvt's by magic number).</summary>
        public void Sort(IComparer<TClassTable> Comparer)
        {
            var triees = _Lignes.OrderBy(l => l, Comparer).ToList();
            _Lignes.Clear();
            _Lignes.AddRange(triees);
        }
    }
}

namespace RepMetier
{
    public partial class TClassTables
    {
        /// <summary>
        /// True for a list of a table whose rows are written but filled by events (TypeRW
        /// EcritureEvt, the lines of the model in progress of a movement): it is not read with its
        /// parent row, and RemoveAll empties it without deleting its rows from the base.
        /// </summary>
        public bool IsTamponEvt => _Parent != null && _RefTable.TypeRW == RepCommon.TypeRW.EcritureEvt;

        /// <summary>Forgets the rows (no deletion is written).</summary>
        internal void Oublier()
        {
            _Lignes.Clear();
            _Supprimees.Clear();
        }

        /// <summary>
        /// Adds a new row given its values (Champs, as the table's EvAddNewClassTable handlers
        /// read them).
        /// </summary>
        public TClassTable AddNewClassTable(object Champs)
        {
            var l = AddNewClassTable();
            _RefTable.RaiseAddNewClassTable(l, Champs);
            return l;
        }
    }
}

namespace RepMetier
{
    public partial class TClassTables
    {
        /// <summary>A list of rows of its own (no parent row).</summary>
        public TClassTables(TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier) : this((TClassTable)null, RefTable, ContexteCMetier) { }
    }

    public partial class TClassTable
    {
        /// <summary>The row whose key is this number given as text (null when none or not a number).</summary>
        public TClassTable GetNo(string No)
        {
            return long.TryParse(No, out long n) ? GetNo(n) : null;
        }
    }
}
