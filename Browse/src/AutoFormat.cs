using System;
using System.Globalization;
using System.Linq;
using Listes;

namespace Browse
{
    /// <summary>Formats given to the columns of a list.</summary>
    public static partial class AutoFormat
    {
        /// <summary>
        /// Gives the column the format Type: ListeValeurs shows a cell of several values as
        /// those values (not empty) joined by Parametres[0] (a space when empty); Texte as text.
        /// </summary>
        public static void ForceFormat(BColumnHeader Colonne, FormatHeaderType Type, string[] Parametres)
        {
            if (Colonne == null) return;
            switch (Type)
            {
                case FormatHeaderType.ListeValeurs:
                    string sep = Parametres != null && Parametres.Length > 0 && !string.IsNullOrEmpty(Parametres[0]) ? Parametres[0] : " ";
                    Colonne.Formateur = v => v is object[] valeurs
                        ? string.Join(sep, valeurs.Where(x => x != null && Convert.ToString(x, CultureInfo.CurrentCulture).Trim() != "").Select(x => Convert.ToString(x, CultureInfo.CurrentCulture).Trim()))
                        : Convert.ToString(v, CultureInfo.CurrentCulture);
                    break;
                default:
                    Colonne.Formateur = null;
                    break;
            }
        }
    }
}
