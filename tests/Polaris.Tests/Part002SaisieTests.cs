using System;
using System.Linq;
using System.Windows.Forms;
using Listes;
using norteRo.Metier.Mouvement;
using RepGestionBase;
using StockIdeal;
using TemplateObjet;
using Xunit;
using static Polaris.Tests.Part002Tests;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 002: manual entry of the ideal stocks (S1 "Saisie manuelle", S5 the model action
    /// "Saisie manuelle des stocks idéaux"): SaisieManuelle hosting BrowseStockIdeal, on a model
    /// made here (sizes S and M, one colour, articles in the default store).
    /// </summary>
    public class Part002SaisieTests
    {
        static readonly object _Sync = new object();

        static long Long(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        /// <summary>A model (sizes S, M; one colour; articles of both sizes in store 16384); returns its code and critmod.</summary>
        static (string Code, long Critmod, long Grille) Modele()
        {
            string code = "si" + Guid.NewGuid().ToString("N").Substring(0, 8);
            long grille = Long("SELECT nextval('polaris_no')");
            TestDb.Exec($"INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'g')");
            TestDb.Exec($"INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({grille + 1}, {grille}, 'S', 1), ({grille + 2}, {grille}, 'M', 2)");
            var env = new RepEnvironment(TestDb.Pool, new TemplateObjet.ParamsControl.ParamsValues(new TemplateObjet.ParamsControl.ParamsSet())) { NUR = 0 };
            using (var ctx = new ContexteMetier(new ProgressTraitment(), env))
            {
                var m = new MetierModele();
                m.SetModeleCode_Modele(code);
                m.SetModeleLibelle(code);
                m.SetModeleGrilleTaille(grille);
                m.GetCritMod(m.AddCritMod()).SetNiveau(1, (long?)null, "rouge " + code);
                m.GetCritMod().AddArticle(ctx, 16384, grille + 1, PA: 5m, PVTTC: 10m);
                m.GetCritMod().AddArticle(ctx, 16384, grille + 2, PA: 5m, PVTTC: 10m);
                m.Sauvegarde(ctx);
            }
            long critmod = Long($"SELECT c.no_critmod FROM critmod c JOIN modele m USING(no_modele) WHERE m.code_modele = '{code}'");
            return (code, critmod, grille);
        }

        static long Qsm(long critmod, long taille) =>
            Convert.ToInt64(TestDb.Scalar($"SELECT COALESCE(qsm, 0) FROM article WHERE no_critmod = {critmod} AND no_libtaille = {taille} AND no_magasin = 16384") ?? 0L);

        /// <summary>The model action from the main menu, on the model of this code.</summary>
        static Form Ouvrir(Polaris.MainWindow w, string code)
        {
            w.Show();
            w.FindItem("&Modèles|Saisie manuelle des stocks idéaux").PerformClick();
            var choix = Application.OpenForms.OfType<Polaris.ChoixModele>().Single();
            choix.ListeModeles.Rechercher(code);
            return choix.Ouvrir();
        }

        static int LigneMagasin(ListeAvecBouton grille) =>
            grille.Items.FindIndex(l => Convert.ToString(l.data[0].Tag) == "16384");

        // S1: "Saisie manuelle" (the form the menu opens): two models listed, none ticked; the
        // levels typed in the cells of sizes S and M (Tab goes from one to the next) are saved to
        // article.qsm of the model shown only.
        [Fact]
        public void S1_SaisieManuelle_SaisitEtEnregistreLeStockIdeal()
        {
            lock (_Sync)
            {
                Demarrer();
                var (code, critmod, grille) = Modele();
                var autre = Modele();
                using (var f = new SaisieManuelle())
                {
                    f.Show();
                    Application.DoEvents();
                    f.ListeModeles.Rechercher("si");
                    f.ListeModeles.Choix = critmod.ToString();
                    var browse = (ListeAvecBouton)Champ(f.Grille, "browseQte");
                    int ligne = WaitFor(() => LigneMagasin(browse), i => i >= 0 && Convert.ToString(browse.Items[i].data[1].Tag) == critmod.ToString());
                    int colS = browse.Columns.IndexOf(browse.Columns.Find(c => c.Text == "S"));
                    browse.EditCase(ligne, colS);
                    foreach (string valeur in new[] { "2", "5" })
                    {
                        var editeur = browse.ControlSaisies[1].Control;
                        editeur.Text = valeur;
                        Appel(editeur, "OnKeyDown", new KeyEventArgs(Keys.Tab));
                    }
                    Assert.Equal(7, Convert.ToInt32(browse.Items[ligne].data[1].donnee));
                    Assert.True(f.Grille.HasBeenAModification);
                    f.Enregistrer();
                    Assert.Equal(5L, WaitFor(() => Qsm(critmod, grille + 2), q => q == 5));
                    Assert.Equal(2L, Qsm(critmod, grille + 1));
                    Assert.Equal(0L, Qsm(autre.Critmod, autre.Grille + 1) + Qsm(autre.Critmod, autre.Grille + 2));
                }
            }
        }

        // S1 rule: a value that is not a whole number is refused: the cell and the base keep
        // their value and nothing is marked changed.
        [Fact]
        public void S1_SaisieManuelle_ValeurNonEntiereRefusee()
        {
            lock (_Sync)
            {
                Demarrer();
                var (code, critmod, grille) = Modele();
                using (var f = new SaisieManuelle())
                {
                    f.Show();
                    Application.DoEvents();
                    f.ListeModeles.Rechercher(code);
                    var browse = (ListeAvecBouton)Champ(f.Grille, "browseQte");
                    int ligne = WaitFor(() => LigneMagasin(browse), i => i >= 0);
                    int colS = browse.Columns.IndexOf(browse.Columns.Find(c => c.Text == "S"));
                    browse.EditCase(ligne, colS);
                    browse.ControlSaisies[1].Donnee = "deux";
                    Assert.False(browse.ValiderSaisie());
                    Assert.Equal(0, Convert.ToInt32(browse.Items[ligne].data[colS].donnee));
                    Assert.False(f.Grille.HasBeenAModification);
                }
                Assert.Equal(0L, Qsm(critmod, grille + 1));
            }
        }

        // S5: the model action, in the main window's "Modèles" menu, opens the entry on the
        // colour chosen in its model list; the automatic fill with a fixed quantity gives every
        // article shown that level, saved to article.qsm.
        [Fact]
        public void S5_ActionModele_RemplissageAutomatiqueEnregistre()
        {
            lock (_Sync)
            {
                Demarrer();
                var (code, critmod, grille) = Modele();
                using (var w = new Polaris.MainWindow(new PluginInfos().Entries, LienSGBDM.SGBDM.Replicateur.CurrentRights))
                using (var f = (SaisieManuelle)Ouvrir(w, code))
                {
                    Application.DoEvents();
                    Assert.Equal(critmod.ToString(), WaitFor(() => f.ListeModeles.Choix, c => c != ""));
                    var browse = (ListeAvecBouton)Champ(f.Grille, "browseQte");
                    WaitFor(() => LigneMagasin(browse), i => i >= 0);
                    ((RadioButton)Champ(f.Grille, "vRadioButtonQteFixe")).Checked = true;
                    ((NumericUpDown)Champ(f.Grille, "vNumericUpDownQteAuto")).Value = 3;
                    Appel(f.Grille, "vButtonSaisieAuto_Click", null, EventArgs.Empty);
                    Assert.Equal(6, Convert.ToInt32(browse.Items[LigneMagasin(browse)].data[1].donnee));
                    f.Enregistrer();
                    Assert.Equal(3L, WaitFor(() => Qsm(critmod, grille + 1), q => q == 3));
                    Assert.Equal(3L, Qsm(critmod, grille + 2));
                }
            }
        }
    }
}
