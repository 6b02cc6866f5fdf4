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
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
                        messages.Add(f.Text + "|" + string.Join("|", f.Controls.Cast<Control>().Select(x => x.Text)));
                        f.Close();
                    }
            };
            t.Start();
            var entree = new PluginVentes().Entries.OfType<PluginVentes.CaissePluginEntry>().Single();
            Form fenetre = null;
            try
            {
                fenetre = entree.Open(null);
                Assert.True(fenetre is StandardVentesNF525, string.Join(" / ", messages) + " forms: " + string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)) + " mag " + RepEnvironment.Current?.NoMagasin);
                var w = (IVentesNF525)fenetre;
                Part002Tests.WaitFor(() => fenetre.Visible, v => v);
                Assert.True(fenetre.Visible);
                Assert.NotNull(w.ControlRecherche);
                Assert.NotNull(w.ListDetvte);
            }
            finally
            {
                t.Stop();
                if (fenetre != null && !fenetre.IsDisposed) fenetre.Dispose();
            }
        }
    }
}
