using System.Globalization;
using Listes;

namespace Ventes
{
    /// <summary>
    /// Editor of the discount percentage of a sale line: the cell holds { the fraction (0.20),
    /// its text }, the cashier types the percentage (20); a single value given is a percentage.
    /// Donnee is the percentage typed (or the text when it is none: the abandon code). A
    /// percentage goes from -100 to 100.
    /// </summary>
    public partial class EditBoxP100 : BControlSaisieUnite
    {
        public EditBoxP100()
        {
            ((System.Windows.Forms.TextBox)Saisie).TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        public override object Donnee
        {
            get { return LireDecimal(Texte.TrimEnd('%'), out decimal p) ? (object)p : Texte; }
            set
            {
                if (value is object[] a && a.Length > 0 && a[0] is decimal f) { Texte = (f * 100m).ToString("0.##", CultureInfo.CurrentCulture); return; }
                Texte = value is decimal p ? p.ToString("0.##", CultureInfo.CurrentCulture) : TexteDe(value);
            }
        }

        public override bool OnValidating()
        {
            if (EstAbandon) return true;
            return LireDecimal(Texte.TrimEnd('%'), out decimal p) && p >= -100m && p <= 100m;
        }
    }
}
