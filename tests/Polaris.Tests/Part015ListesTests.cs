using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Listes;
using piu_Ventes;
using RepCommon;
using Ventes;
using Xunit;
using static Polaris.Tests.Part002Tests;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015, the lists of the sale screen: the lines of the sale (BDetailVente) edited
    /// in the list as the screen does it (its editors in ControlSaisies, the owner applying each
    /// entry in ValideEdit), and the salesperson editor reading the salespeople.
    /// </summary>
    public class Part015ListesTests
    {
        static readonly object _Sync = new object();

        static MetierDebit.DetVte Ligne(string code, int qte, decimal pv) =>
            new MetierDebit.DetVte { Code = code, Libelle = "Article " + code, QT_Vte = qte, PV = pv, PVT = pv * qte };

        /// <summary>The sale lines in a window, with the editors of the screen (1 quantity, 2 percentage, 3 amount).</summary>
        static (Form, BDetailVente) Liste(params MetierDebit.DetVte[] lignes)
        {
            var f = new Form { Width = 900, Height = 300 };
            var l = new BDetailVente { Dock = DockStyle.Fill, SaisieBox = true };
            f.Controls.Add(l);
            l.ControlSaisies.Add(new EditBoxQte());
            l.ControlSaisies.Add(new EditBoxP100());
            l.ControlSaisies.Add(new EditBoxPrix());
            f.Show();
            Application.DoEvents();
            l.Liste = new List<MetierDebit.DetVte>(lignes);
            l.GeneListeNonThread();
            return (f, l);
        }

        static void Touche(IControlSaisie editeur, Keys touche) =>
            Appel(editeur, "OnKeyDown", new KeyEventArgs(touche));

        // The quantity typed in the cell, validated by Tab: the owner (ValideEdit) sets it on the
        // line and rewrites the line; the entry goes on to the next editable cell, the unit price.
        [Fact]
        public void Quantite_ValideeParTab_AppliqueeALaLigneEtPasseAuPrix()
        {
            lock (_Sync)
            {
                var d = Ligne("A1", 1, 10m);
                var (f, l) = Liste(d);
                using (f)
                {
                    l.ValideEdit += (s, e) =>
                    {
                        var editeur = (BControlSaisieUnite)l.ControlSaisies[l.Columns[e.Colonne].TypeSaisie];
                        if (!editeur.OnValidating()) { e.Valide = false; return; }
                        var ligne = (MetierDebit.DetVte)l.GetChampDeReference(e.Ligne);
                        ligne.QT_Vte = Convert.ToInt32(((object[])editeur.Donnee)[0]);
                        ligne.PVT = ligne.PV * ligne.QT_Vte;
                        l.OnAppelLigneParLigne(l.Liste, ligne, l.Items[e.Ligne]);
                    };
                    l.EditCase(0, l.Qte.Index);
                    var qte = l.ControlSaisies[l.Qte.TypeSaisie];
                    Assert.Equal("1", ((BControlSaisieUnite)qte).Texte);
                    ((BControlSaisieUnite)qte).Texte = "3";
                    Touche(qte, Keys.Tab);
                    Assert.Equal(3, d.QT_Vte);
                    Assert.Equal(30m, l.Items[0].data[l.PVT.Index].Decimal);
                    Assert.True(l.EnSaisie);
                    Assert.True(l.ControlSaisies[l.PVU.TypeSaisie].Control.Visible);
                    Assert.False(qte.Control.Visible);
                }
            }
        }

        // A quantity that is no number is refused by its editor: the entry stays open on the
        // cell and the line keeps its quantity.
        [Fact]
        public void Quantite_PasUnNombre_LaSaisieResteOuverte()
        {
            lock (_Sync)
            {
                var d = Ligne("A2", 2, 5m);
                var (f, l) = Liste(d);
                using (f)
                {
                    l.ValideEdit += (s, e) =>
                    {
                        var editeur = (BControlSaisieUnite)l.ControlSaisies[l.Columns[e.Colonne].TypeSaisie];
                        if (!editeur.OnValidating()) e.Valide = false;
                        else d.QT_Vte = Convert.ToInt32(((object[])editeur.Donnee)[0]);
                    };
                    l.EditCase(0, l.Qte.Index);
                    var qte = (BControlSaisieUnite)l.ControlSaisies[l.Qte.TypeSaisie];
                    qte.Texte = "deux";
                    Assert.False(l.ValiderSaisie());
                    Assert.Equal(2, d.QT_Vte);
                    Assert.True(l.EnSaisie);
                    Assert.True(qte.Visible);
                }
            }
        }

        // A line the owner refuses (CanEditLine, a line of prepaid card data on the screen)
        // starts no entry.
        [Fact]
        public void LigneRefusee_AucuneSaisie()
        {
            lock (_Sync)
            {
                var (f, l) = Liste(Ligne("A3", 1, 4m));
                using (f)
                {
                    l.ValideEdit += (s, e) => { };
                    l.CanEditLine += (s, e) => e.Valide = false;
                    l.EditCase(0, l.Qte.Index);
                    Assert.False(l.EnSaisie);
                }
            }
        }

        // After an article is added the screen rebuilds the lines with the new line as
        // SelectReference and the quantity column as ColSelect: the new line is selected, its
        // quantity entry starts, and ApresConstructionListe (where the screen totals) is raised.
        [Fact]
        public void Generation_SelectionneLaReferenceEtOuvreLaColonneDemandee()
        {
            lock (_Sync)
            {
                var a = Ligne("B1", 1, 3m);
                var (f, l) = Liste(a);
                using (f)
                {
                    int construites = -1;
                    l.ApresConstructionListe += (s, e) => construites = e.NbLignes;
                    var b = Ligne("B2", 1, 7m);
                    l.Liste = new List<MetierDebit.DetVte> { a, b };
                    l.SelectReference = b;
                    l.ColSelect = l.Qte.PosIndex;
                    l.ActiveFocus = true;
                    l.GeneListeNonThread();
                    Assert.Equal(2, construites);
                    Assert.Same(b, l.ChampDeReference);
                    Assert.True(l.EnSaisie);
                    Assert.True(l.ControlSaisies[l.Qte.TypeSaisie].Control.Visible);
                    Assert.Equal(-1, l.ColSelect);
                }
            }
        }

        // The salesperson is typed by code: a salesperson holding it gives its number; a code of
        // a salesperson in quarantine is refused.
        [Fact]
        public void Vendeur_ParSonCode()
        {
            lock (_Sync)
            {
                Demarrer();
                long no = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
                int code = (int)(no % 1000000000L);
                TestDb.Exec($"INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom, quarantaine) VALUES ({no}, {code}, 'Durand', 'Léa', 0), ({no + 1}, {code + 1}, 'Ancien', 'Paul', 1)");
                var v = new EditBoxVendeur();
                v.Texte = code.ToString();
                Assert.True(v.OnValidating());
                var donnee = (object[])v.Donnee;
                Assert.Equal(no, Convert.ToInt64(donnee[3]));
                Assert.Equal("Durand", donnee[1]);
                v.Texte = (code + 1).ToString();
                Assert.False(v.OnValidating());
            }
        }

        // The sale window takes Enter as Tab (EnterTab): the search box is asked first
        // (PressTabKey: a code typed keeps the focus there), an empty box lets the focus move on.
        [Fact]
        public void EnterTab_EntreeDemandeALaZoneDeRechercheAvantDAvancer()
        {
            lock (_Sync)
            {
                using (var f = new AvForm.VForm { EnterTab = true })
                {
                    var recherche = new VegaControl.VTextBox { TabIndex = 0 };
                    var suivant = new VegaControl.VTextBox { TabIndex = 1, Top = 30 };
                    f.Controls.Add(recherche);
                    f.Controls.Add(suivant);
                    int appels = 0;
                    recherche.PressTabKey += (s, e) => { appels++; e.Cancel = recherche.Text != ""; };
                    f.Show();
                    Application.DoEvents();
                    f.ActiveControl = recherche;
                    recherche.Text = "123";
                    Assert.True((bool)Appel(f, "ProcessDialogKey", Keys.Enter));
                    Assert.Same(recherche, f.ActiveControl);
                    recherche.Text = "";
                    Assert.True((bool)Appel(f, "ProcessDialogKey", Keys.Enter));
                    Assert.Same(suivant, f.ActiveControl);
                    Assert.Equal(2, appels);
                }
            }
        }
    }
}
