/*
 * Wraps a details-mode WinForms ListView (_Vue) that shows rows of BListViewItem cells under the
 * BColumnHeader columns. ColonnesChangees rebuilds the view's columns from Columns, and SetLignes
 * replaces the kept rows and rebuilds the view's items with alternating colours. Selection is read
 * and written through the view's selected indices, and the view's own selection event is re-raised
 * as SelectedIndexChanged with this control as sender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// The program's list: rows of texts (BListViewItem) under declared columns (BColumnHeader),
    /// alternate row colours, one selected row. Shown through a details ListView.
    /// </summary>
    public partial class BListView : UserControl
    {
        public delegate void PSelectedIndexChanged(object sender, EventArgs e);

        public event PSelectedIndexChanged SelectedIndexChanged;

        protected readonly ListView _Vue = new ListView();
        readonly List<BListViewItem> _Lignes = new List<BListViewItem>();

        public BListView()
        {
            Columns = new ListColumnHeader(this);
            _Vue.View = View.Details;
            _Vue.FullRowSelect = true;
            _Vue.MultiSelect = false;
            _Vue.HideSelection = false;
            _Vue.Dock = DockStyle.Fill;
            // Re-raised with this control as sender, so handlers see the BListView rather than the
            // inner view.
            _Vue.SelectedIndexChanged += (s, e) => SelectedIndexChanged?.Invoke(this, e);
            Controls.Add(_Vue);
        }

        public ListColumnHeader Columns { get; }

        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; } = SystemColors.GrayText;
        public Color ColorFondTotal { get; set; } = SystemColors.Window;
        public Color ColorGrille { get; set; } = Color.LightGray;
        public Color ColorPreSelectFond { get; set; }
        public Color ColorSelectContour { get; set; } = SystemColors.Highlight;
        public Color ColorSelectFond { get; set; }
        public Color ColorTotal { get; set; } = SystemColors.WindowText;
        public bool Metro { get; set; }
        public int SelectNiveauTree { get; set; }
        public int TailleHeader { get; set; }
        public int TailleSupHeader { get; set; }
        public int Tailleligne { get; set; }
        public BColumnHeader TreeColumn { get; set; }

        /// <summary>The rows shown, in order.</summary>
        public IReadOnlyList<BListViewItem> Lignes => _Lignes;

        /// <summary>Index of the selected row, -1 when none.</summary>
        public int SelectedIndex
        {
            get { return _Vue.SelectedIndices.Count > 0 ? _Vue.SelectedIndices[0] : -1; }
            set
            {
                _Vue.SelectedIndices.Clear();
                // An index outside the items, such as -1, only clears the selection.
                if (value >= 0 && value < _Vue.Items.Count) _Vue.Items[value].Selected = true;
            }
        }

        internal void ColonnesChangees()
        {
            _Vue.Columns.Clear();
            // A NonVisible column is still added, with width 0, so each column of the view keeps
            // the same index as in Columns and as the cells in a line's data.
            foreach (var c in Columns) _Vue.Columns.Add(c.Text, c.NonVisible ? 0 : c.Width);
        }

        /// <summary>Replaces the rows by these ones (texts by column).</summary>
        public void SetLignes(IEnumerable<BListViewItem> Lignes)
        {
            _Lignes.Clear();
            _Lignes.AddRange(Lignes);
            _Vue.BeginUpdate();
            _Vue.Items.Clear();
            int n = 0;
            foreach (var l in _Lignes)
            {
                // Cells are written as raw text here, without the column's Formateur or
                // FormatChamp.
                var item = new ListViewItem(l.data.Length > 0 ? Convert.ToString(l.data[0].donnee) : "");
                // With 3 columns, data holds 4 cells, so i takes 1 and 2 only; the extra cell past
                // the columns, data[3], is never shown.
                for (int i = 1; i < Math.Max(Columns.Count, 1) && i < l.data.Length; i++) item.SubItems.Add(Convert.ToString(l.data[i].donnee));
                // Rows 0, 2, 4… take the ligne1 colours and odd rows take ligne2.
                item.BackColor = n % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2;
                item.ForeColor = n % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2;
                // The Tag links each shown row back to its BListViewItem.
                item.Tag = l;
                _Vue.Items.Add(item);
                n++;
            }
            _Vue.EndUpdate();
        }
    }
}
