using System;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// A control that edits a cell of a ListeAvecBouton (ListeAvecBouton.ControlSaisies, chosen by
    /// the column's TypeSaisie): Donnee is the value being entered.
    /// </summary>
    public interface IControlSaisie
    {
        object Donnee { get; set; }

        Control Control { get; }

        /// <summary>The editor lost the focus (the owner of the list may end the entry).</summary>
        event EventHandler LostFocus;
    }
}
