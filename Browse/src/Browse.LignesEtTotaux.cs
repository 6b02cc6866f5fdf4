using System;
using System.Collections.Generic;
using System.Linq;
using Listes;

namespace Browse
{
    public partial class Browse
    {
        readonly List<object[]> _CustomData = new List<object[]>();

        /// <summary>Extra fields read with each line but not shown (GetCustomData), comma separated.</summary>
        public string SqlAddColSelect { get; set; } = "";

        /// <summary>GROUP BY of the query (for columns that sum): fields or output names.</summary>
        public string SqlGroupBy { get; set; } = "";

        /// <summary>Raised before the lines are read (a screen resets its computed totals there).</summary>
        public event EventHandler EventAvantGesliste;

        /// <summary>
        /// The total line: for each AutoTotal column the sum of its cells (a cell of several values
        /// sums its first value and keeps the others of the first line); null when no column
        /// totals. Other cells are left to the screen.
        /// </summary>
        public BListViewItem donneeTotal { get; private set; }

        /// <summary>Extra field Colonne (of SqlAddColSelect) of line Ligne.</summary>
        public object GetCustomData(int Ligne, int Colonne)
        {
            if (Ligne < 0 || Ligne >= _CustomData.Count || Colonne < 0 || Colonne >= _CustomData[Ligne].Length) return null;
            return _CustomData[Ligne][Colonne];
        }

        /// <summary>Reads the lines again in the window's own database action.</summary>
        public void GeneListe()
        {
            LienSGBDM.SGBDM.Action(FindForm(), c => GeneListe(c));
        }

        string ChampsSup() => (SqlAddColSelect ?? "").Trim().TrimStart(',').Trim();

        static object Valeur(object v) => v is DBNull ? null : v;

        /// <summary>Number of fields of a SQL select list (commas outside brackets and quotes).</summary>
        static int NbChamps(string Sql)
        {
            if (string.IsNullOrWhiteSpace(Sql)) return 0;
            int n = 1, prof = 0;
            bool quote = false;
            foreach (char ch in Sql)
            {
                if (ch == '\'') quote = !quote;
                else if (quote) continue;
                else if (ch == '(') prof++;
                else if (ch == ')') prof--;
                else if (ch == ',' && prof == 0) n++;
            }
            return n;
        }

        void Totaliser(List<BListViewItem> Lignes)
        {
            var colonnes = Columns.ToList();
            if (!colonnes.OfType<BrowseColumnHeader>().Any(c => c.AutoTotal)) { donneeTotal = null; return; }
            if (donneeTotal == null || donneeTotal.data.Length != colonnes.Count + 1)
                donneeTotal = new BListViewItem(colonnes.Count);
            for (int i = 0; i < colonnes.Count; i++)
            {
                if (!(colonnes[i] is BrowseColumnHeader b) || !b.AutoTotal) continue;
                decimal somme = 0m;
                object[] premier = null;
                foreach (var l in Lignes)
                {
                    object v = l.data[i].donnee;
                    if (v is object[] a)
                    {
                        if (premier == null) premier = a;
                        v = a.Length > 0 ? a[0] : null;
                    }
                    if (v != null && v is IConvertible) somme += Convert.ToDecimal(v);
                }
                if (premier != null)
                {
                    var t = (object[])premier.Clone();
                    t[0] = somme;
                    donneeTotal.data[i].donnee = t;
                }
                else if (Lignes.Count > 0 && Lignes[0].data[i].donnee is long || Lignes.Count > 0 && Lignes[0].data[i].donnee is int)
                    donneeTotal.data[i].donnee = (long)somme;
                else
                    donneeTotal.data[i].donnee = somme;
            }
        }

        /// <summary>The total line is shown under the lines.</summary>
        protected override void Rafraichir()
        {
            base.Rafraichir();
            if (donneeTotal == null) return;
            var item = new System.Windows.Forms.ListViewItem(TexteCellule(donneeTotal, 0)) { Tag = donneeTotal };
            for (int i = 1; i < Math.Max(Columns.Count, 1); i++) item.SubItems.Add(TexteCellule(donneeTotal, i));
            item.BackColor = ColorFondTotal;
            item.ForeColor = ColorTotal;
            _Vue.Items.Add(item);
        }

        /// <summary>A repaint asked after the totals were changed shows them.</summary>
        protected override void OnInvalidated(System.Windows.Forms.InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            if (donneeTotal == null || _Vue.Items.Count == 0) return;
            var item = _Vue.Items[_Vue.Items.Count - 1];
            if (!ReferenceEquals(item.Tag, donneeTotal)) return;
            for (int i = 0; i < item.SubItems.Count; i++)
            {
                string t = TexteCellule(donneeTotal, i);
                if (item.SubItems[i].Text != t) item.SubItems[i].Text = t;
            }
        }
    }
}
