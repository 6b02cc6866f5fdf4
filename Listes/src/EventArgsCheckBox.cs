using System;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>A check box of a list cell changed: the line, the column and the new state.</summary>
    public partial class EventArgsCheckBox : EventArgs
    {
        public readonly BListViewItem Item;
        public readonly int Colonne;
        public readonly CheckState Check;

        public EventArgsCheckBox(BListViewItem Item, int Colonne, CheckState Check)
        {
            this.Item = Item;
            this.Colonne = Colonne;
            this.Check = Check;
        }
    }
}
