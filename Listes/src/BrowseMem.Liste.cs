using System;
using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// A list showing the objects of a list in memory: setting Liste fills one line per object,
    /// each line's cells being written by the AppelLigneParLigne callback (cell i under column i,
    /// the last cell holding the object itself). A list with buttons and entry in its cells
    /// (ListeAvecBouton): GeneListeNonThread builds the lines again from Liste.
    /// </summary>
    public partial class BrowseMem<T> : ListeAvecBouton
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

        /// <summary>Rewrites every line from Liste (the line of SelectReference is selected, else the position is kept).</summary>
        public void Remplir()
        {
            AnnuleSaisie();
            int ancien = Selected;
            var lignes = new BListViewItemCollection();
            BListViewItem choisi = null;
            Construire(ref choisi, lignes);
            BeginUpdate();
            Items.Clear();
            Items.AddRange(lignes);
            EndUpdate();
            if (Items.Count > 0) Selected = choisi != null ? Items.IndexOf(choisi) : Math.Max(0, Math.Min(ancien, Items.Count - 1));
        }
    }
}
