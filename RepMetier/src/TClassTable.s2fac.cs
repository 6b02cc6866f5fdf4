using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>(s2fac) The other rows that show the same database row (LienTClassTable).</summary>
        readonly List<TClassTable> _Partages = new List<TClassTable>();

        /// <summary>
        /// (s2fac) The row of that number among this row's list (a TClassTables), or this row when
        /// it is the one; null when none.
        /// </summary>
        public TClassTable this[MagicNumber Magic]
        {
            get
            {
                if (this is TClassTables l)
                    return l.FirstOrDefault(x => SameMagic(x.MagicNumber, Magic));
                return SameMagic(MagicNumber, Magic) ? this : null;
            }
        }

        internal static bool SameMagic(MagicNumber a, MagicNumber b)
        {
            if (a == null || b == null) return false;
            return ReferenceEquals(a, b) || (a.IsAlloue && b.IsAlloue && a.Valeur == b.Valeur);
        }

        /// <summary>(s2fac) True when the row is marked to be deleted by the next save.</summary>
        public bool A_Supprimer => IsDeleted;

        /// <summary>(s2fac) True when the row exists in the database (its key is filed).</summary>
        public bool IsFilePrimaryKey => !IsCreation;

        /// <summary>(s2fac) The columns whose value differs from the value read.</summary>
        public HashSet<string> GetModifiedFields()
        {
            var h = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in _Valeurs)
                if (IsCreation ? kv.Value != null : !EgalValeur(kv.Value, GetOldValue(kv.Key)))
                    h.Add(kv.Key);
            return h;
        }

        /// <summary>(s2fac) The column as a decimal (0 when NULL).</summary>
        public decimal GetTableDecimal(string Colonne)
        {
            object v = this[Colonne];
            return v == null ? 0m : Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// (s2fac) This row becomes another view of the row Source (e.g. the price row of an
        /// article also listed under a store): both share the values, the values read, the number
        /// and the state; a change through one is seen through the other, and the save writes it
        /// once, through the view whose table is writable. The key of Source's parent is copied
        /// onto the row, so a new row is inserted with both its parents' keys.
        /// </summary>
        public void LienTClassTable(TClassTable Source)
        {
            if (Source == null || ReferenceEquals(Source, this)) return;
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
            foreach (var p in Source._Partages.Concat(new[] { Source }).ToList())
            {
                if (!p._Partages.Contains(this)) p._Partages.Add(this);
                if (!_Partages.Contains(p)) _Partages.Add(p);
            }
        }

        /// <summary>
        /// (s2fac) Reads the row as Read does, then every row read that the reading context already
        /// holds (same table and key) becomes a view of the row held (LienTClassTable).
        /// </summary>
        public void Read(ContexteMetier Contexte, ContexteDeLecture ContexteDeLecture, List<ChampWhere> ChampWheres)
        {
            Read(Contexte, (ChampWheres ?? new List<ChampWhere>()).ToArray());
            if (ContexteDeLecture != null)
                foreach (var r in Arbre().ToList())
                {
                    var deja = ContexteDeLecture.Get(r.Table, r[r._Comportement.NomNo_Interne]);
                    if (deja != null && !ReferenceEquals(deja, r)) r.LienTClassTable(deja);
                }
        }

        /// <summary>(s2fac) This row and every row under it (linked rows and lists).</summary>
        internal IEnumerable<TClassTable> Arbre()
        {
            if (!(this is TClassTables)) yield return this;
            else foreach (var l in (TClassTables)this) foreach (var x in l.Arbre()) yield return x;
            foreach (var l in _Liees) foreach (var x in l.Arbre()) yield return x;
            foreach (var liste in _Listes) foreach (var x in liste.Arbre()) yield return x;
        }
    }
}
