using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase.Replication;

namespace RepMetier
{
    // Computed columns seen by the callers, rows made existing or new by hand, linked
    // rows replaced, key links to another row.
    public partial class TClassTable
    {
        /// <summary>
        /// The row is the existing row of number No (nothing is inserted for it): its key is No,
        /// the values it holds are taken as read (not written), and the row that links to it
        /// (its parent) takes No in its column of this key.
        /// </summary>
        public void SetNotCreation(long No)
        {
            string cle = _Comportement.NomNo_Interne;
            _Valeurs[cle] = No;
            _Lues.Clear();
            foreach (var kv in _Valeurs) _Lues[kv.Key] = kv.Value;
            MagicNumber = new MagicNumber(No);
            IsCreation = false;
            IsDeleted = false;
            if (_Parent != null && _ParentList == null && _Parent._Liees.Contains(this))
                _Parent[cle] = No;
        }

        /// <summary>
        /// The row is a new row to insert with the values it holds (a new key is allotted when it
        /// is written, and the parent's column of this key takes it).
        /// </summary>
        public void SetCreation()
        {
            string cle = _Comportement.NomNo_Interne;
            _Valeurs.Remove(cle);
            _Lues.Clear();
            MagicNumber = new MagicNumber();
            IsCreation = true;
            IsDeleted = false;
            _Remplie = true;
            if (_Parent != null && _ParentList == null && _Parent._Liees.Contains(this))
                _Parent[cle] = null;
        }

        /// <summary>
        /// Cancels the deletion of the row of this magic number (a row of a list, or this row).
        /// </summary>
        public void Restore(MagicNumber Magic)
        {
            if (this is TClassTables liste) { liste.RestoreLigne(Magic); return; }
            if (MagicNumber == Magic || (Magic != null && Magic.IsAlloue && MagicNumber.Valeur == Magic.Valeur)) Restore();
        }

        /// <summary>
        /// The linked row of table Nom is replaced by Ligne, written with this row (inserted when
        /// new, its changes written otherwise; this row takes its key). A new Ligne given the key
        /// of a row of the base is that row: linked, not inserted again.
        /// </summary>
        public void SetTableWrite(string Nom, TClassTable Ligne)
        {
            RemplaceLiee(Nom, Ligne);
        }

        /// <summary>
        /// The linked row of table Nom is replaced by Ligne, a row read elsewhere: this row takes
        /// its key; Ligne itself is written only if it is changed.
        /// </summary>
        public void SetTableRead(string Nom, TClassTable Ligne)
        {
            RemplaceLiee(Nom, Ligne);
        }

        void RemplaceLiee(string Nom, TClassTable Ligne)
        {
            if (Ligne == null) throw new ArgumentNullException(nameof(Ligne));
            int i = _Liees.FindIndex(l => l.Alias == Nom || l.Table == Nom);
            Ligne._Parent = this;
            Ligne._ParentList = null;
            if (Ligne._ContexteCMetier == null) Ligne._ContexteCMetier = _ContexteCMetier;
            if (i >= 0) _Liees[i] = Ligne;
            else _Liees.Add(Ligne);
            string cle = Ligne._Comportement.NomNo_Interne;
            object no = Ligne[cle];
            if (Ligne.IsCreation && no != null) Ligne.SetNotCreation(Convert.ToInt64(no));
            if (!Ligne.IsCreation && no != null) this[cle] = no;
            else if (Ligne.IsCreation && no == null) this[cle] = null;
        }

        /// <summary>
        /// The column Champ (a key column) takes the key of the row Source, known or allotted when
        /// Source is written.
        /// </summary>
        public void SetPointeurMemoire(TClassTable Source, MagicField Champ)
        {
            SetPointeurMemoire(Source, Champ.Name);
        }
    }

    public partial class TClassTables
    {
        /// <summary>Puts back in the list a row of it deleted before the save.</summary>
        internal void RestoreLigne(MagicNumber Magic)
        {
            var l = _Supprimees.FirstOrDefault(x => x.MagicNumber == Magic || (Magic != null && Magic.IsAlloue && x.MagicNumber.Valeur == Magic.Valeur))
                ?? _Lignes.FirstOrDefault(x => x.MagicNumber == Magic);
            if (l == null) return;
            _Supprimees.Remove(l);
            if (!_Lignes.Contains(l)) _Lignes.Add(l);
            l.Restore();
        }
    }
}
