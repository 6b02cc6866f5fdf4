using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Polaris;
using RepGestionBase;
using TemplateObjet.API;
using VegaControl;
using Ventes;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes, job V3: the sale screen opened from the menu entry "Ventes|Caisse"
    /// (PluginVentes -> OVentesNF525.PluginRun -> StandardVentesNF525), on the program started as
    /// Program.Main starts it: the window opens on today's day of the station's till.
    /// </summary>
    [Collection("Part001")]
    public class Part015CaisseTests
    {
        static void Demarrer()
        {
            Reglages r = Reglages.Load();
            Demarrage.Connecter(r);
            Demarrage.ChargerUtilisateur("admin");
            Demarrage.ChargerPlugins(r, delegate (string nom) { });
            EnvironnementProgramme.Preparer(Demarrage.Pool);
        }

        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        [Fact]
        public void V3_MenuCaisse_OuvreLEcranDeVente()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6);
            long gt = No(), tx = No(), m = No(), cm = No(), lt = No(), c = No();
            string ean = Ean13.CalculEan("33" + new Random().Next(100000000, 999999999).ToString() + "1");
            TestDb.Exec($@"
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES (nextval('polaris_no'), 'e{u}', 'Espèces', 'Espèces', {(int)RepCommon.ComportementReglement.Defaut});
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'jupe', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm}, {m}, 'bleu', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T40', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cm}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cm}, 25);");
            var messages = new List<string>();
            Caisse(messages, fenetre =>
            {
                Assert.True(fenetre is StandardVentesNF525, string.Join(" / ", messages) + " forms: " + string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)) + " mag " + RepEnvironment.Current?.NoMagasin);
                var w = (IVentesNF525)fenetre;
                Assert.True(fenetre.Visible);
                Assert.NotNull(w.ControlRecherche);
                Assert.NotNull(w.ListDetvte);
            });
        }

        /// <summary>
        /// Opens the sale screen from its menu entry and runs Corps on it; message boxes are
        /// closed (their texts kept in Messages).
        /// </summary>
        static void Caisse(List<string> Messages, Action<Form> Corps)
        {
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
                        Messages.Add(f.Text + "|" + string.Join("|", f.Controls.Cast<Control>().Select(x => x.Text)));
                        f.Close();
                    }
            };
            t.Start();
            var entree = new PluginVentes().Entries.OfType<PluginVentes.CaissePluginEntry>().Single();
            Form fenetre = null;
            try
            {
                fenetre = entree.Open(null);
                Part002Tests.WaitFor(() => fenetre?.Visible ?? false, v => v);
                Corps(fenetre);
            }
            finally
            {
                t.Stop();
                if (fenetre != null && !fenetre.IsDisposed) fenetre.Dispose();
            }
        }

        /// <summary>A key of the sale screen, as the window hands it to the screen (ProcessCmdKey).</summary>
        static void Touche(Form Fenetre, Keys Touche) =>
            Fenetre.GetType().GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Fenetre, new object[] { new Message(), Touche });

        /// <summary>The client panel the key opened (its window shown), or fails.</summary>
        static Clients.ClientsModif PanneauClient() =>
            (Clients.ClientsModif)Part002Tests.WaitFor(() => Application.OpenForms.OfType<TemplateRecord.RecordMetier.RecordWindow>().FirstOrDefault(f => f.Visible), f => f != null)?.GetContain()
            ?? throw new Xunit.Sdk.XunitException("pas de fiche client");

        static void Saisir(Control Panneau, string Nom, string Texte) => Panneau.Controls.Find(Nom, true).Single().Text = Texte;

        // Client panel: F3 on a sale without a member creates a client (family, address, card of
        // the default type) that becomes the sale's client; F4 on it opens him and saves a change.
        [Fact]
        public void V3_F3NouveauClient_F4Modification()
        {
            Demarrer();
            string nom = "CLI" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            long vendeur = No();
            TestDb.Exec($"INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES ({vendeur}, 7, 'Caissier')");
            Caisse(new List<string>(), fenetre =>
            {
                // The cashier chosen in the window starts the sale.
                var o = (OVentesNF525)Part002Tests.Champ(fenetre, "_OVentes");
                o.DebutDeLaVente(vendeur);
                Part002Tests.WaitFor(() => Part002Tests.Champ(o, "_PhaseDeVente"), v => (PhaseDeVente)v == PhaseDeVente.Vente);
                Touche(fenetre, Keys.F3);
                var p = PanneauClient();
                Saisir(p, "vTextBoxNom", nom);
                Saisir(p, "vTextBoxPrenom", "Léa");
                Saisir(p, "vTextBoxAdresse1", "3 rue des Lilas");
                Saisir(p, "vTextBoxCodePostal", "59000");
                Saisir(p, "vTextBoxVille", "Lille");
                Saisir(p, "vTextBoxEMail", "lea@exemple.fr");
                p.Valider();
                Assert.True(p.GetIfRecordValidated());
                long no = Convert.ToInt64(p.GetActiveReference());
                Assert.Equal("Léa|Lille|59000|16384", TestDb.Scalar($"SELECT m.prenom || '|' || a.ville || '|' || a.code_postal || '|' || c.no_typecarte FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) JOIN carte c ON (c.no_membre = m.no_membre) WHERE m.nom = '{nom}'"));
                Assert.True(Part002Tests.WaitFor(() => ((piu_Ventes.MetierDebit)Part002Tests.Champ(o, "_MetierDebit")).IsMembre(), v => v));

                Touche(fenetre, Keys.F4);
                p = PanneauClient();
                Assert.Equal(no.ToString(), p.GetActiveReference());
                Assert.Equal("Lille", p.Controls.Find("vTextBoxVille", true).Single().Text);
                Assert.Contains(nom + " Léa", ((ListBox)p.Controls.Find("vListeMembres", true).Single()).Items.Cast<string>());
                Saisir(p, "vTextBoxVille", "Roubaix");
                p.Valider();
                Assert.Equal("Roubaix", TestDb.Scalar($"SELECT a.ville FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) WHERE m.no_membre = {no}"));
            });
        }
    }
}
