using System.Globalization;
using Listes;

namespace Ventes
{
    /// <summary>
    /// Editor of the amount of a payment: the cell holds { amount typed (in the payment's
    /// currency), amount in the store's currency }; Donnee is { the amount typed (the text when
    /// it is none: the abandon code), the amount the cell held }.
    /// </summary>
    public partial class EditBoxReg : BControlSaisieUnite
    {
        object _Rg;

        public EditBoxReg()
        {
            ((System.Windows.Forms.TextBox)Saisie).TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        public override object Donnee
        {
            get { return new object[] { LireDecimal(Texte, out decimal m) ? (object)m : Texte, _Rg }; }
            set
            {
                object v = value is object[] a ? (a.Length > 0 ? a[0] : null) : value;
                _Rg = value is object[] b && b.Length > 1 ? b[1] : v;
                string t = TexteDe(v);
                Texte = LireDecimal(t, out decimal m) ? m.ToString("0.00", CultureInfo.CurrentCulture) : t;
            }
        }

        /// <summary>An amount, or the abandon code.</summary>
        public override bool OnValidating()
        {
            return EstAbandon || LireDecimal(Texte, out decimal m);
        }
    }
}
