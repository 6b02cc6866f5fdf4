/*
 * Shows each member of an enumeration as a checkable line, keeping two lists in step: Items holds
 * the data (column 0 with its text and check state, and the cell at Columns.Count with the
 * member), while the inner CheckedListBox displays it. The Enumeration setter rebuilds Items and
 * then synchronises. Code that changes Items later refreshes the display by invalidating the
 * control. User checks and selections flow back through the inner list's events. The _Synchro flag
 * keeps those events from echoing the code's own changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Listes;
using VegaControl;

namespace AvTextBox
{
    /// <summary>
    /// List of the members of an enumeration named by its type string ("Namespace.Type,
    /// Assembly"), one line each: column 0 shows the member's description (with a check box when
    /// Columns[0].CheckBox), the cell past the columns carries the member itself. Checking a line
    /// raises EvCheckBoxChange.
    /// </summary>
    public partial class AvListEnum : UserControl
    {
        /// <summary>A column of the list.</summary>
        public partial class Colonne
        {
            public string Text = "";
            public bool CheckBox;
        }

        readonly CheckedListBox _Liste = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
        /// <summary>
        /// True while the code itself changes the inner list, so that list's event handlers ignore
        /// those changes.
        /// </summary>
        bool _Synchro;
        string _Enumeration = "";

        public List<Colonne> Columns { get; } = new List<Colonne> { new Colonne() };

        public List<BListViewItem> Items { get; } = new List<BListViewItem>();

        public event EventHandler<EventArgsCheckBox> EvCheckBoxChange;

        public AvListEnum()
        {
            Controls.Add(_Liste);
            _Liste.ItemCheck += (s, e) =>
            {
                // ItemCheck is raised before the box changes, so e.NewValue is the state about to
                // be applied. An index outside Items is ignored.
                if (_Synchro || e.Index < 0 || e.Index >= Items.Count) return;
                BListViewItem item = Items[e.Index];
                item.data[0].Check = e.NewValue;
                EvCheckBoxChange?.Invoke(this, new EventArgsCheckBox(item, 0, e.NewValue));
            };
            _Liste.SelectedIndexChanged += (s, e) =>
            {
                // A user selection replaces whatever SelectedItem was last set to.
                if (!_Synchro && _Liste.SelectedIndex >= 0) _SelectedItem = Items[_Liste.SelectedIndex].data[Columns.Count].donnee;
            };
        }

        /// <summary>Enumeration listed; setting it rebuilds the lines.</summary>
        public string Enumeration
        {
            get { return _Enumeration; }
            set
            {
                _Enumeration = value ?? "";
                Items.Clear();
                Type t = AvComboBoxEnum.TrouveEnum(_Enumeration);
                // An unknown type name leaves Items empty, and the synchronisation still runs, so
                // the display is emptied too.
                if (t != null)
                    foreach (object v in Enum.GetValues(t))
                    {
                        // Column 0 takes the member's text and the cell at Columns.Count takes the
                        // member itself; with the single default column that is cell 1.
                        var item = new BListViewItem(Columns.Count);
                        item.data[0].donnee = AvComboBoxEnum.Libelle(v);
                        item.data[Columns.Count].donnee = v;
                        Items.Add(item);
                    }
                Synchroniser();
            }
        }

        object _SelectedItem;

        /// <summary>The member of the selected line.</summary>
        public object SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                // Equals(object, object) compares boxed members by value, so a member obtained
                // elsewhere still finds its line. A value with no line is kept, and the displayed
                // selection stays as it was.
                int i = Items.FindIndex(it => Equals(it.data[Columns.Count].donnee, value));
                if (i >= 0 && i < _Liste.Items.Count) { _Synchro = true; _Liste.SelectedIndex = i; _Synchro = false; }
            }
        }

        /// <summary>Shows the lines and check states as Items hold them.</summary>
        void Synchroniser()
        {
            _Synchro = true;
            try
            {
                // The line texts are rebuilt only when the counts differ. With equal counts, the
                // shown texts stay and only the check states are copied from Items.
                if (_Liste.Items.Count != Items.Count)
                {
                    _Liste.Items.Clear();
                    foreach (BListViewItem it in Items) _Liste.Items.Add(Convert.ToString(it.data[0].donnee));
                }
                for (int i = 0; i < Items.Count; i++)
                    _Liste.SetItemCheckState(i, Items[i].data[0].Check);
            }
            finally
            {
                _Synchro = false;
            }
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            // Any invalidation of the control pushes Items to the display. The guard stops a
            // refresh raised during a synchronisation from starting another one.
            if (!_Synchro) Synchroniser();
            base.OnInvalidated(e);
        }

        // Look of the list (lines in alternate colours, grid, header...).
        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; } = SystemColors.GrayText;
        public Color ColorFondTotal { get; set; } = SystemColors.Window;
        public Color ColorGrille { get; set; } = Color.LightGray;
        public Color ColorPreSelectFond { get; set; } = SystemColors.Highlight;
        public Color ColorSelectContour { get; set; } = SystemColors.Highlight;
        public Color ColorSelectFond { get; set; } = SystemColors.Highlight;
        public Color ColorTotal { get; set; } = SystemColors.WindowText;
        public bool ColumnMove { get; set; }
        public object DoubleClic { get; set; }
        public bool FenetrePop { get; set; }
        public bool GrillVertical { get; set; }
        public bool HeaderCliquable { get; set; }
        public bool HeaderVisible { get; set; }
        public bool isRGPD { get; set; }
        public bool Metro { get; set; }
        public int TailleHeader { get; set; } = 20;
        public int Tailleligne { get; set; } = 18;
        public int TailleSupHeader { get; set; } = 20;
        public object TreeColumn { get; set; }
    }
}
