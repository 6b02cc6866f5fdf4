using System;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// A list tied to action buttons (create, modify, clone, delete, select) placed elsewhere on
    /// the form; a button given is enabled only when its action applies to the selected line.
    /// ApresConstructionListe is raised once the list itself is built (its window created), so
    /// that the owner fills it then; filling Items later does not raise it again (a list of
    /// objects in memory, BrowseMem, raises it after each generation of its lines).
    /// </summary>
    public partial class ListeAvecBouton : BListView
    {
        public event EventBrowse ApresConstructionListe;

        public Control BClone { get; set; }
        public Control BCreer { get; set; }
        public Control BModifier { get; set; }
        public Control BSelect { get; set; }
        public Control BSupprimer { get; set; }

        /// <summary>Name of the entry form that the buttons open.</summary>
        public string TypeFormSaisie { get; set; } = "";

        public ListeAvecBouton()
        {
            SelectedIndexChanged += (s, e) => EtatBoutons();
        }

        void EtatBoutons()
        {
            bool ligne = SelectedIndex >= 0;
            if (BModifier != null) BModifier.Enabled = ligne;
            if (BClone != null) BClone.Enabled = ligne;
            if (BSupprimer != null) BSupprimer.Enabled = ligne;
            if (BSelect != null) BSelect.Enabled = ligne;
        }

        protected override void Rafraichir()
        {
            base.Rafraichir();
            EtatBoutons();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            OnApresConstructionListe();
        }

        /// <summary>Raises ApresConstructionListe with the lines shown.</summary>
        protected void OnApresConstructionListe()
        {
            ApresConstructionListe?.Invoke(this, new EventBrowseArgs(this, Items.Count));
        }
    }
}
