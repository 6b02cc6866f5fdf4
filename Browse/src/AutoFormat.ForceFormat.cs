using System;
using System.Globalization;
using System.Linq;
using Listes;

namespace Browse
{
    public static partial class AutoFormat
    {
        /// <summary>
        /// Gives the column the format Type; Alias names the table the column reads (the store
        /// "mag" for an amount): Code writes "code - label", Libelle and Marque the values read
        /// joined by a space, Param an amount (the first value of a cell of several) as currency.
        /// </summary>
        public static void ForceFormat(BColumnHeader Colonne, FormatHeaderType Type, string Alias)
        {
            if (Colonne == null) return;
            switch (Type)
            {
                case FormatHeaderType.Code:
                    Colonne.Formateur = v => v is object[] a
                        ? string.Join(" - ", a.Where(x => x != null && Convert.ToString(x, CultureInfo.CurrentCulture).Trim() != "").Select(x => Convert.ToString(x, CultureInfo.CurrentCulture).Trim()))
                        : Convert.ToString(v, CultureInfo.CurrentCulture);
                    break;
                case FormatHeaderType.Libelle:
                case FormatHeaderType.Marque:
                    ForceFormat(Colonne, FormatHeaderType.ListeValeurs, new[] { " " });
                    break;
                case FormatHeaderType.Param:
                    Colonne.Formateur = v =>
                    {
                        object m = v is object[] a ? (a.Length > 0 ? a[0] : null) : v;
                        return m == null ? "" : Convert.ToDecimal(m).ToString("C", CultureInfo.CurrentCulture);
                    };
                    break;
                default:
                    ForceFormat(Colonne, Type, new string[] { });
                    break;
            }
        }
    }
}
