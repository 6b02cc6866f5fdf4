using System.Collections.Generic;
using System.Linq;

namespace EditionsSpec.Etiquettes
{
    /// <summary>
    /// Sheets of labels (price labels, shelf labels, cards): the kinds of sheet and how their
    /// labels are sorted.
    /// </summary>
    public static partial class PlancheEtiquettes
    {
        /// <summary>Kind of sheet.</summary>
        public enum TypePlanche
        {
            Etiquette = 0,
            Gondole = 1,
            Carte = 2,
        }

        /// <summary>One sort key of the labels: an SQL column (table.column) or expression, descending or not.</summary>
        public class SortAttribute
        {
            public string Colonne = "";
            public bool Descendant;

            public SortAttribute() { }
            public SortAttribute(string Colonne, bool Descendant = false)
            {
                this.Colonne = Colonne ?? "";
                this.Descendant = Descendant;
            }
        }

        /// <summary>
        /// The sort keys as SQL ("modele.code_modele, libtaille.ordre DESC"); without keys, Defaut,
        /// or "1" (the first column) when none is given.
        /// </summary>
        public static string FormatSortAttributes(IEnumerable<SortAttribute> Attributs, string Defaut)
        {
            var l = (Attributs ?? Enumerable.Empty<SortAttribute>()).Where(a => a != null && a.Colonne.Trim() != "")
                .Select(a => a.Colonne.Trim() + (a.Descendant ? " DESC" : "")).ToList();
            if (l.Count == 0) return string.IsNullOrWhiteSpace(Defaut) ? "1" : Defaut;
            return string.Join(", ", l);
        }
    }
}
