using System.Collections.Generic;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// A list showing the objects of a list in memory: setting Liste fills one line per object,
    /// each line's cells being written by the AppelLigneParLigne callback (cell i under column i,
    /// the last cell holding the object itself).
    /// </summary>
    public partial class BrowseMem<T> : ListView
    {
        public delegate void TAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne);

        /// <summary>Called once per object of the list to write its line.</summary>
        public event TAppelLigneParLigne AppelLigneParLigne;

        private List<T> _Liste = new List<T>();

        public BrowseMem()
        {
            View = View.Details;
            FullRowSelect = true;
        }

        /// <summary>The objects shown; setting it refills the list.</summary>
        public List<T> Liste
        {
            get { return _Liste; }
            set
            {
                _Liste = value ?? new List<T>();
                Remplir();
            }
        }

        /// <summary>Rewrites every line from Liste.</summary>
        public void Remplir()
        {
            BeginUpdate();
            try
            {
                Items.Clear();
                int nb = Columns.Count;
                foreach (T donnee in _Liste)
                {
                    BListViewItem ligne = new BListViewItem(nb);
                    ligne.data[nb].donnee = donnee;
                    AppelLigneParLigne?.Invoke(_Liste, donnee, ligne);
                    ListViewItem item = new ListViewItem(System.Convert.ToString(ligne.data.Length > 0 ? ligne.data[0].donnee : null));
                    for (int i = 1; i < nb; i++)
                        item.SubItems.Add(System.Convert.ToString(ligne.data[i].donnee));
                    item.Tag = ligne;
                    Items.Add(item);
                }
            }
            finally
            {
                EndUpdate();
            }
        }
    }
}
