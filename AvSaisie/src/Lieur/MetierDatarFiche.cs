using System;
using System.Windows.Forms;
using Listes;
using LoadResources;

namespace AvSaisie.Lieur
{
    /// <summary>
    /// Binds a list of business objects (T, one per line) to the cards of other plug-ins: the
    /// list's menu gets an item opening the stock card (FormLierFiche) of the model of the
    /// selected line. A subclass tells the model of a line (_No_Critmod, from _Retour()).
    /// </summary>
    public class MetierDatarFiche<T>
    {
        readonly ListeAvecBouton _Liste;
        readonly MenuItem _FicheStock;

        public MetierDatarFiche(ListeAvecBouton Liste)
        {
            _Liste = Liste;
            _FicheStock = new MenuItem(LoadPack.Translate("Fiche stock du modèle"), (s, e) => OuvrirFicheStock());
            Liste.MBrowse.MenuItems.Add(_FicheStock);
            Liste.MBrowse.Popup += (s, e) =>
                _FicheStock.Enabled = FormLierFiche.FicheStock != null && _No_Critmod != "";
        }

        /// <summary>Model (no_critmod) of the selected line; empty when there is none.</summary>
        public virtual string _No_Critmod
        {
            get { return ""; }
        }

        /// <summary>
        /// The object of the selected line (the cell of the line holding a T, the last one first);
        /// the default of T when no line is selected.
        /// </summary>
        protected T _Retour()
        {
            if (!_Liste.SelectValide())
                return default(T);
            BListViewItem ligne = _Liste.Items[_Liste.Selected];
            if (ligne?.data == null)
                return default(T);
            for (int i = ligne.data.Length - 1; i >= 0; i--)
                if (ligne.data[i].donnee is T donnee)
                    return donnee;
            return default(T);
        }

        /// <summary>A record number as the cards take it: the whole number given, or empty.</summary>
        protected string _Control(string Valeur)
        {
            string v = (Valeur ?? "").Trim();
            return long.TryParse(v, out long n) && n > 0 ? n.ToString() : "";
        }

        /// <summary>Opens the stock card on the model of the selected line.</summary>
        public void OuvrirFicheStock()
        {
            string no = _No_Critmod;
            if (no == "")
                return;
            IFicheStock fiche = FormLierFiche.CreateFicheStock();
            fiche.SelectModele(no);
            fiche.Show();
        }
    }
}
