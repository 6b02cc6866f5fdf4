using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// A list showing the objects of a list in memory: setting Liste fills one line per object,
    /// each line's cells being written by the AppelLigneParLigne callback (cell i under column i,
    /// the last cell holding the object itself).
    /// </summary>
    public partial class BrowseMem<T> : BListView
    {
        public delegate void TAppelLigneParLigne(List<T> Liste, T DonneeDansListe, BListViewItem Ligne);

        /// <summary>Called once per object of the list to write its line.</summary>
        public event TAppelLigneParLigne AppelLigneParLigne;

        private List<T> _Liste = new List<T>();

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
            List<BListViewItem> lignes = new List<BListViewItem>();
            int nb = Columns.Count;
            foreach (T donnee in _Liste)
            {
                BListViewItem ligne = new BListViewItem(nb);
                ligne.data[nb].donnee = donnee;
                AppelLigneParLigne?.Invoke(_Liste, donnee, ligne);
                lignes.Add(ligne);
            }
            SetLignes(lignes);
        }
    }
}
