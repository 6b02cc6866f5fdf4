using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Listes
{
    // For the sale screen's lines and payments: the object of a line, the line to
    // select after the next generation, the look of each line and a total line.
    public partial class BrowseMem<T>
    {
        /// <summary>Called after a line is written, to give it its look (Ligne.Style).</summary>
        public delegate void TControleLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne);

        /// <summary>Raised once per line after AppelLigneParLigne wrote it.</summary>
        public event TControleLigneParLigne ControleLigneParLigne;

        public BrowseMem()
        {
            ThreadStart = Construire;
        }

        /// <summary>The object to select at the next generation of the lines (then forgotten).</summary>
        public object SelectReference { get; set; }

        /// <summary>A total line is shown under the lines (donneeTotal).</summary>
        public bool LigneTotal { get; set; }

        BListViewItem _donneeTotal;

        /// <summary>The cells of the total line, written by the owner of the list.</summary>
        public BListViewItem donneeTotal
        {
            get
            {
                if (_donneeTotal == null || _donneeTotal.data.Length != Columns.Count + 1)
                    _donneeTotal = new BListViewItem(Columns.Count);
                return _donneeTotal;
            }
        }

        /// <summary>Writes the line of one object: AppelLigneParLigne, then ControleLigneParLigne.</summary>
        public virtual void OnAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne)
        {
            int nb = Ligne.data.Length - 1;
            Ligne.data[nb].donnee = DonneeDansListe;
            AppelLigneParLigne?.Invoke(Liste, DonneeDansListe, Ligne);
            ControleLigneParLigne?.Invoke(Liste, DonneeDansListe, Ligne);
        }

        /// <summary>The object of line Ligne (null when there is no such line).</summary>
        public object GetChampDeReference(int Ligne)
        {
            return Ligne >= 0 && Ligne < Items.Count ? GetChampDeReference(Items[Ligne]) : null;
        }

        /// <summary>The object of a line (its last cell).</summary>
        public object GetChampDeReference(BListViewItem Ligne)
        {
            return Ligne?.data == null || Ligne.data.Length == 0 ? null : Ligne.data[Ligne.data.Length - 1].donnee;
        }

        /// <summary>The object of the selected line (null when none).</summary>
        public object ChampDeReference => SelectValide() ? GetChampDeReference(Selected) : null;

        /// <summary>One line per object of Liste; the line of SelectReference is the one to select.</summary>
        void Construire(ref BListViewItem Selected, BListViewItemCollection Lignes)
        {
            int nb = Columns.Count;
            object reference = SelectReference;
            SelectReference = null;
            foreach (T donnee in _Liste)
            {
                var ligne = new BListViewItem(nb);
                OnAppelLigneParLigne(_Liste, donnee, ligne);
                Lignes.Add(ligne);
                if (reference != null && Equals(donnee, reference)) Selected = ligne;
            }
        }

        /// <summary>The lines are built again: ApresConstructionListe, then the total line is shown.</summary>
        protected override void OnApresGeneration()
        {
            OnApresConstructionListe();
            RafraichirTotal();
        }

        /// <summary>The lines with their look, then the total line.</summary>
        protected override void Rafraichir()
        {
            base.Rafraichir();
            foreach (ListViewItem item in _Vue.Items)
            {
                if (!(item.Tag is BListViewItem l) || l.Style == null) continue;
                item.BackColor = l.Style.BackColor;
                item.ForeColor = l.Style.ForeColor;
                if (l.Style.Font != null) item.Font = l.Style.Font;
                if (l.Style.IconPackImg != null && l.Style.ImageIndex >= 0)
                {
                    _Vue.SmallImageList = l.Style.IconPackImg;
                    item.ImageIndex = l.Style.ImageIndex;
                }
            }
            if (!LigneTotal) return;
            var total = new ListViewItem(TexteCellule(donneeTotal, 0)) { Tag = donneeTotal, BackColor = ColorFondTotal, ForeColor = ColorTotal };
            for (int i = 1; i < Math.Max(Columns.Count, 1); i++) total.SubItems.Add(TexteCellule(donneeTotal, i));
            _Vue.Items.Add(total);
        }

        /// <summary>Shows the cells of the total line as they are now.</summary>
        void RafraichirTotal()
        {
            if (!LigneTotal || _Vue.Items.Count == 0) return;
            var item = _Vue.Items[_Vue.Items.Count - 1];
            if (!ReferenceEquals(item.Tag, _donneeTotal)) return;
            for (int i = 0; i < item.SubItems.Count && i < Columns.Count; i++)
                item.SubItems[i].Text = TexteCellule(_donneeTotal, i);
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            RafraichirTotal();
        }
    }
}
