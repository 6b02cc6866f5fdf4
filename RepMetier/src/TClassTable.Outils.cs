using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase.Replication;

namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>The rows that share this row's values (LienTClassTable), and the row it took them from.</summary>
        readonly List<TClassTable> _Partages = new List<TClassTable>();
        TClassTable _LienSource;

        internal bool IsLien => _LienSource != null;

        internal static bool SameMagic(MagicNumber a, MagicNumber b)
        {
            if (a == null || b == null) return false;
            return ReferenceEquals(a, b) || (a.IsAlloue && b.IsAlloue && a.Valeur == b.Valeur);
        }

        /// <summary>True when the row exists in the database (its key is filed).</summary>
        public bool IsFilePrimaryKey => !IsCreation;

        /// <summary>The columns whose value differs from the value read.</summary>
        public HashSet<string> GetModifiedFields()
        {
            var h = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string c in Colonnes.ToList())
                if (IsCreation ? this[c] != null : !EgalValeur(this[c], GetOldValue(c)))
                    h.Add(c);
            return h;
        }

        /// <summary>The column as a decimal (0 when NULL).</summary>
        public decimal GetTableDecimal(string Colonne)
        {
            object v = this[Colonne];
            return v == null ? 0m : Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>This row and every row under it (linked rows and lists).</summary>
        internal IEnumerable<TClassTable> Arbre()
        {
            if (!(this is TClassTables)) yield return this;
            else foreach (var l in (TClassTables)this) foreach (var x in l.Arbre()) yield return x;
            foreach (var l in _Liees) foreach (var x in l.Arbre()) yield return x;
            foreach (var liste in _Listes) foreach (var x in liste.Arbre()) yield return x;
        }
    }
}
