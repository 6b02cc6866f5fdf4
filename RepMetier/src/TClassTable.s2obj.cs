using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>
        /// The rows of the table: the rows of a list (TClassTables), or this row alone.
        /// </summary>
        public IEnumerator<TClassTable> GetEnumerator()
        {
            if (this is TClassTables liste) return ((IEnumerable<TClassTable>)liste).GetEnumerator();
            return new List<TClassTable> { this }.GetEnumerator();
        }

        /// <summary>
        /// The rows still shown (not marked to delete), as a copy.
        /// </summary>
        public List<TClassTable> A_Afficher
        {
            get
            {
                var l = new List<TClassTable>();
                using (var e = GetEnumerator())
                    while (e.MoveNext()) if (!e.Current.IsDeleted) l.Add(e.Current);
                return l;
            }
        }

        /// <summary>
        /// The row of the table whose key (internal number) is No; null when none.
        /// </summary>
        public TClassTable GetNo(long No)
        {
            using (var e = GetEnumerator())
                while (e.MoveNext())
                {
                    object v = e.Current[e.Current.Comportement.NomNo_Interne];
                    if (v != null && Convert.ToInt64(v) == No) return e.Current;
                }
            return null;
        }

        /// <summary>
        /// The row of the table whose key is the number written No; null when none (or not a number).
        /// </summary>
        public TClassTable GetNo(string No)
        {
            return long.TryParse((No ?? "").Trim(), out long n) ? GetNo(n) : null;
        }

        /// <summary>
        /// The row of the table with this magic number (null when absent).
        /// </summary>
        public TClassTable this[MagicNumber Magic]
        {
            get
            {
                using (var e = GetEnumerator())
                    while (e.MoveNext())
                        if (e.Current.MagicNumber == Magic || (Magic != null && Magic.IsAlloue && e.Current.MagicNumber.IsAlloue && Equals(e.Current.MagicNumber.Valeur, Magic.Valeur)))
                            return e.Current;
                return null;
            }
        }

        /// <summary>
        /// Takes the row of this magic number out of the list; it is deleted at the save.
        /// </summary>
        public void Delete(MagicNumber Magic)
        {
            if (this is TClassTables liste) { liste.Delete(Magic); return; }
            if (this[Magic] != null) Delete();
        }

        /// <summary>
        /// True when the row has its key (read from the base, or key given).
        /// </summary>
        public bool IsPrimaryKey => this[_Comportement.NomNo_Interne] != null || MagicNumber.IsAlloue;

        /// <summary>
        /// Raised when the instructions of a save are built, with the whole list (the handler may
        /// put instructions before or after those of the rows).
        /// </summary>
        public event EventHandler<InstructionsEventArgs> EvConstructionInstructions;

        internal void RaiseConstructionInstructions(Instructions Instructions)
        {
            EvConstructionInstructions?.Invoke(this, new InstructionsEventArgs(this, Instructions));
            foreach (var l in _Liees) l.RaiseConstructionInstructions(Instructions);
            foreach (var liste in _Listes)
                foreach (var r in liste) r.RaiseConstructionInstructions(Instructions);
        }
    }
}

namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>
        /// The write instruction of the row built for the save in progress (null before).
        /// </summary>
        public RepGestionBase.Replication.Instruction Instruction => _Instruction;

        /// <summary>
        /// The field of a column as written: the number of this row or of a linked row, allotted
        /// in the same save when it is new (a magic field), else the value.
        /// </summary>
        public RepGestionBase.Replication.MagicField GetChampDonnee(string Colonne) => GetMagicField(Colonne);

        /// <summary>
        /// The column takes the field of another row (GetChampDonnee): written as that row's number.
        /// </summary>
        public void SetChampDonnee(string Colonne, RepGestionBase.Replication.MagicField Champ) => SetMagicField(Colonne, Champ);
    }
}
