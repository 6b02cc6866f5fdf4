using System;
using System.Collections.Generic;

namespace RepMetier
{
    /// <summary>
    /// (s2fac) The rows an object already holds, by table and key: a later read of part of the
    /// object (TClassTable.Read with this context) shares them instead of holding two copies.
    /// </summary>
    public partial class ContexteDeLecture
    {
        readonly Dictionary<string, Dictionary<string, TClassTable>> _Lignes = new Dictionary<string, Dictionary<string, TClassTable>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The context of every row held under Racine (rows with a key only).</summary>
        public static ContexteDeLecture ReBuildContexteDeLecture(TClassTable Racine)
        {
            var c = new ContexteDeLecture();
            if (Racine != null)
                foreach (var r in Racine.Arbre())
                    c.Add(r);
            return c;
        }

        public void Add(TClassTable Ligne)
        {
            object cle = Ligne[Ligne.Comportement.NomNo_Interne];
            if (cle == null) return;
            if (!_Lignes.TryGetValue(Ligne.Table, out var d))
                _Lignes[Ligne.Table] = d = new Dictionary<string, TClassTable>();
            string k = Convert.ToString(cle, System.Globalization.CultureInfo.InvariantCulture);
            if (!d.ContainsKey(k)) d[k] = Ligne;
        }

        /// <summary>The row held for that table and key (null when none).</summary>
        public TClassTable Get(string Table, object Cle)
        {
            if (Cle == null || !_Lignes.TryGetValue(Table, out var d)) return null;
            return d.TryGetValue(Convert.ToString(Cle, System.Globalization.CultureInfo.InvariantCulture), out var l) ? l : null;
        }
    }
}
