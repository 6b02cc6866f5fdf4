using System.Globalization;
using Listes;

namespace Ventes
{
    /// <summary>
    /// Editor of an amount of a sale line (unit price, fixed discount, total): Donnee is the
    /// amount typed, or the text when it is none (the abandon code).
    /// </summary>
    public partial class EditBoxPrix : BControlSaisieUnite
    {
        public EditBoxPrix()
        {
            ((System.Windows.Forms.TextBox)Saisie).TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        public override object Donnee
        {
            get { return LireDecimal(Texte, out decimal m) ? (object)m : Texte; }
            set
            {
                string t = TexteDe(value);
                Texte = LireDecimal(t, out decimal m) ? m.ToString("N2", CultureInfo.CurrentCulture).Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "") : t;
            }
        }

        /// <summary>An amount, or the abandon code.</summary>
        public override bool OnValidating()
        {
            return EstAbandon || LireDecimal(Texte, out decimal m);
        }
    }
}
