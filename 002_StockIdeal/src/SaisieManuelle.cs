using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DesignProgress;
using LoadResources;
using RepGestionBase;

namespace StockIdeal
{
    /// <summary>
    /// "Saisie manuelle" of the ideal stocks (article.qsm): the models are chosen on the left
    /// (AvListeRecherCriteres), the grid of the chosen model (stores x sizes, BrowseStockIdeal) is
    /// edited on the right; "Enregistrer" saves the levels of the model shown and, when several
    /// models are ticked, applies the same levels (by size order) to each of them. Opened from
    /// the menu, or on a model from a model selection (PluginSelectModele: the constructor that
    /// takes the critmod number).
    /// </summary>
    public class SaisieManuelle : AvForm.VForm
    {
        public readonly SelectionUniversel.AvListeRecherCriteres ListeModeles = new SelectionUniversel.AvListeRecherCriteres();
        public readonly BrowseStockIdeal Grille = new BrowseStockIdeal();
        readonly Button _Enregistrer = new Button { Text = "Enregistrer", AutoSize = true };
        readonly Button _Fermer = new Button { Text = "Fermer", AutoSize = true };
        string _NoCritModDemande = "";

        public SaisieManuelle()
        {
            Text = LoadPack.Translate("Saisie manuelle des stocks idéaux");
            ClientSize = new Size(1000, 600);
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            ListeModeles.Dock = DockStyle.Fill;
            ListeModeles.MultiSelect = true;
            Grille.Dock = DockStyle.Fill;
            Grille.AvListeRecherCriteres = ListeModeles;
            split.Panel1.Controls.Add(ListeModeles);
            split.Panel2.Controls.Add(Grille);
            var bas = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            bas.Controls.AddRange(new Control[] { _Fermer, _Enregistrer });
            Controls.Add(split);
            Controls.Add(bas);
            // The model list keeps its width once the split has the window's size.
            split.SplitterDistance = 280;
            ListeModeles.EvNewSelectModele += (s, e) => ChargerModele(ListeModeles.Choix);
            _Enregistrer.Click += (s, e) => Enregistrer();
            _Fermer.Click += (s, e) => Close();
            Load += (s, e) =>
            {
                if (_NoCritModDemande != "") ListeModeles.Rechercher(_NoCritModDemande);
            };
        }

        /// <summary>Opened on a chosen model (model action "Saisie manuelle des stocks idéaux").</summary>
        public SaisieManuelle(string No_CritMod) : this()
        {
            _NoCritModDemande = No_CritMod ?? "";
        }

        /// <summary>Same as the constructor on a model, for a form already open.</summary>
        public void SelectModele(string No_CritMod)
        {
            _NoCritModDemande = No_CritMod ?? "";
            ListeModeles.Rechercher(_NoCritModDemande);
        }

        void ChargerModele(string No_CritMod)
        {
            if (Grille.HasBeenAModification &&
                MessageBox.Show(LoadPack.Translate("Les modifications en cours seront perdues. Continuer ?"), Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            Grille.HasBeenAModification = false;
            if (No_CritMod != "") Grille.LoadBrowseStockIdeal(this, No_CritMod);
            else Grille.ResetBrowse();
        }

        /// <summary>
        /// Saves the levels of the model shown, then applies them to the other ticked models
        /// (BrowseStockIdeal.Enregistrer), in one treatment.
        /// </summary>
        public void Enregistrer()
        {
            var references = Grille.SauveRef();
            List<string> groupe = ListeModeles.Coches;
            if (!groupe.Contains(ListeModeles.Choix)) groupe = new List<string> { ListeModeles.Choix };
            var t = new Traitment(LoadPack.Translate("Enregistrement des stocks idéaux"));
            t.TraitmentProc += (Traitment Source, TemplateObjet.ProgressStats Stats) =>
            {
                using (var ctx = new ContexteMetier(Source))
                    Grille.Enregistrer(ctx, references, groupe);
            };
            t.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                if (Error == null)
                {
                    Grille.HasBeenAModification = false;
                    ChargerModele(ListeModeles.Choix);
                }
            };
            t.BeginExecute(this);
        }
    }
}
