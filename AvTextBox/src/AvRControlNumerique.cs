using System;
using System.Globalization;
using System.Windows.Forms;
using Listes;

namespace AvTextBox
{
    /// <summary>
    /// Whole-number editor of a list cell (ListeAvecBouton.ControlSaisies): a text box that takes
    /// digits (and a leading minus); Donnee is the text typed.
    /// </summary>
    public partial class AvRControlNumerique : TextBox, IControlSaisie
    {
        public AvRControlNumerique()
        {
            Visible = false;
            TextAlign = HorizontalAlignment.Right;
            BorderStyle = BorderStyle.FixedSingle;
            KeyPress += (s, e) =>
            {
                if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar)) return;
                if (e.KeyChar == '-' && SelectionStart == 0 && !Text.Contains("-")) return;
                e.Handled = true;
            };
        }

        public object Donnee
        {
            get => Text;
            set => Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public Control Control => this;
    }
}
