using System;
using System.Collections.Generic;
using System.Globalization;
using RepCommon;

namespace Listes
{
    /// <summary>
    /// Lines filled by the caller through Items (between BeginUpdate and EndUpdate), each cell
    /// written after its column's FormatChamp; OrderList sorts on the sort column.
    /// </summary>
    public partial class BListView
    {
        int _UpdateLevel;

        /// <summary>The lines the caller fills; shown at EndUpdate.</summary>
        public BListViewItemCollection Items { get; } = new BListViewItemCollection();

        /// <summary>Reading of the lines on demand (off: all lines are built at once).</summary>
        public bool ActiveLecture { get; set; }

        /// <summary>Lines are read only (no edit in place).</summary>
        public bool MonoLecture { get; set; }

        /// <summary>Shows the lines in quarantine too.</summary>
        public bool Quarantaine { get; set; }

        /// <summary>Column index the list is sorted on (-1: the order of Items).</summary>
        public int ColonneTri { get; set; } = -1;

        /// <summary>Sort descending on ColonneTri.</summary>
        public bool TriDescendant { get; set; }

        /// <summary>Suspends the display while Items is filled.</summary>
        public void BeginUpdate()
        {
            _UpdateLevel++;
        }

        /// <summary>Ends a BeginUpdate: the lines of Items are shown.</summary>
        public virtual void EndUpdate()
        {
            if (_UpdateLevel > 0) _UpdateLevel--;
            if (_UpdateLevel == 0) Rafraichir();
        }

        /// <summary>Sorts Items on ColonneTri (when set) and shows them again.</summary>
        public void OrderList()
        {
            if (ColonneTri >= 0)
            {
                int col = ColonneTri;
                var tries = new List<BListViewItem>(Items);
                tries.Sort((a, b) =>
                {
                    int c = Comparer<object>.Default.Compare(Valeur(a, col), Valeur(b, col));
                    return TriDescendant ? -c : c;
                });
                Items.Clear();
                Items.AddRange(tries);
            }
            if (_UpdateLevel == 0) Rafraichir();
        }

        static object Valeur(BListViewItem l, int col)
        {
            return l.data != null && col < l.data.Length ? l.data[col].donnee as IComparable : null;
        }

        /// <summary>Text of a cell as its column shows it.</summary>
        public string TexteCellule(BListViewItem Ligne, int Colonne)
        {
            if (Ligne?.data == null || Colonne >= Ligne.data.Length) return "";
            object v = Ligne.data[Colonne].donnee;
            if (v == null) return "";
            if (Colonne < Columns.Count && Columns[Colonne].Formateur != null) return Columns[Colonne].Formateur(v);
            ColumnCasing f = Colonne < Columns.Count ? Columns[Colonne].FormatChamp : ColumnCasing.None;
            switch (f)
            {
                case ColumnCasing.Upper: return Convert.ToString(v).ToUpper();
                case ColumnCasing.Lower: return Convert.ToString(v).ToLower();
                case ColumnCasing.Decimal:
                    return v is IConvertible ? Convert.ToDecimal(v).ToString("N2", CultureInfo.CurrentCulture) : Convert.ToString(v);
                case ColumnCasing.Percent:
                    return v is IConvertible ? Convert.ToDecimal(v).ToString("P2", CultureInfo.CurrentCulture) : Convert.ToString(v);
                default: return Convert.ToString(v, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>Shows the lines of Items.</summary>
        protected virtual void Rafraichir()
        {
            _Vue.BeginUpdate();
            _Vue.Items.Clear();
            int n = 0;
            foreach (var l in Items)
            {
                var item = new System.Windows.Forms.ListViewItem(TexteCellule(l, 0));
                for (int i = 1; i < Math.Max(Columns.Count, 1); i++) item.SubItems.Add(TexteCellule(l, i));
                item.BackColor = n % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2;
                item.ForeColor = n % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2;
                item.Tag = l;
                _Vue.Items.Add(item);
                n++;
            }
            _Vue.EndUpdate();
        }
    }
}
