using System;
using System.Collections.Generic;

namespace RepGestionBase
{
    public partial class InfoColonnes
    {
        /// <summary>
        /// Table -> every column of its primary key, in the order read (a count line invnewarticle
        /// is keyed by its article and its store of the count, invnewcritmod by colour and count).
        /// </summary>
        readonly Dictionary<string, List<string>> _ColonnesCles = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        void AjouterColonneCle(string Table, string Colonne)
        {
            if (!_ColonnesCles.TryGetValue(Table, out var l))
                _ColonnesCles[Table] = l = new List<string>();
            l.Add(Colonne);
        }

        /// <summary>
        /// The columns of the table's primary key (null when the table has none known).
        /// </summary>
        public string[] ColonnesClePrimaire(string Table)
        {
            return Table != null && _ColonnesCles.TryGetValue(Table, out var l) ? l.ToArray() : null;
        }
    }
}
