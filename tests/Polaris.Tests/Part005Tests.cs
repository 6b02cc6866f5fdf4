/*
 * Tests the accounting export task's settings panel (ComptaOptions) as it is reached from the
 * tasks screen. Most tests first store the task's arguments under Libelle, open a TachesWindow on
 * the same environment and find controls inside the panel by type. They then edit those controls
 * and save, and after the window is disposed read the stored arguments back as a CronArgsCompta.
 * All tests share the static RepEnvironment.Current, the TestDb database and the single task row
 * keyed by Libelle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AvControl;
using AvTextBox;
using ECompta;
using PlugIns;
using Polaris.Taches;
using RepCommon;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using valsaNo;
using VegaControl;
using Xunit;

namespace Polaris.Tests
{
    public class Part005Tests
    {
        /// <summary>
        /// Key of the task in both the tasks screen (Choisir) and the stored arguments; the SQL in
        /// SansMagasin_Refuse repeats this text literally.
        /// </summary>
        const string Libelle = "Exportation comptabilité";

        static RepEnvironment Environnement()
        {
            // Registering only when no valsaNo.PlugInfos is present lets every test call this
            // without adding the plug-in twice.
            if (!PluginManager.Plugins.OfType<valsaNo.PlugInfos>().Any())
                PluginManager.Register(new valsaNo.PlugInfos());
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet()));
            // Set on each call so that code reading the static Current sees this test's
            // environment.
            RepEnvironment.Current = env;
            return env;
        }

        /// <summary>
        /// Depth-first, pre-order walk: each control is yielded before its own children.
        /// </summary>
        static IEnumerable<Control> Tous(Control c)
        {
            foreach (Control e in c.Controls)
            {
                yield return e;
                foreach (Control f in Tous(e)) yield return f;
            }
        }

        /// <summary>
        /// Returns the first match in the walk's order; First throws InvalidOperationException if
        /// the panel holds none.
        /// </summary>
        static T Un<T>(Control c) where T : Control => Tous(c).OfType<T>().First();

        /// <summary>The settings panel of the task, opened from the tasks screen.</summary>
        static ComptaOptions Ouvrir(TachesWindow w)
        {
            w.Show();
            w.Choisir(Libelle);
            // Pumps pending messages so that Controle holds the chosen task's panel before its
            // type is checked.
            Application.DoEvents();
            return Assert.IsType<ComptaOptions>(w.Controle);
        }

        static void Cocher(AvListEnum liste, JournauxCompta j, bool coche)
        {
            CheckedListBox c = Un<CheckedListBox>(liste);
            // The enum value is read from the cell at index Columns.Count. If no row matches,
            // FindIndex gives -1 and SetItemChecked then throws.
            int i = liste.Items.FindIndex(it => (JournauxCompta)it.data[liste.Columns.Count].donnee == j);
            c.SetItemChecked(i, coche);
        }

        /// <summary>
        /// Reads back what the database holds under Libelle, independent of any open window.
        /// </summary>
        static CronArgsCompta Gardes(RepEnvironment env) => CronArgsCompta.LoadFromXML(GestionTaches.LireArgs(env, Libelle));

        // E1: the tasks screen loads the task's settings into ComptaOptions (by its string
        // "ECompta.ComptaOptions, ECompta"); what is changed there is saved back.
        [Fact]
        public void E1_ComptaOptions_ChargeEtEnregistre()
        {
            Compta010.Seed(8);
            var env = Environnement();
            var args = Compta010.Args(8, JournauxCompta.VenteClient);
            args.Format = FormatCompta.EBP;
            args.URL = Compta010.Dossier("/tmp/compta-e1");
            GestionTaches.EnregistrerArgs(env, Libelle, args.ToXml());

            using (var w = new TachesWindow(env))
            {
                ComptaOptions c = Ouvrir(w);
                var journaux = Un<AvListEnum>(c);
                // Every JournauxCompta value is listed, whether checked or not.
                Assert.Equal(Enum.GetValues(typeof(JournauxCompta)).Length, journaux.Items.Count);
                Assert.Equal(CheckState.Checked, journaux.Items.Single(i => (JournauxCompta)i.data[1].donnee == JournauxCompta.VenteClient).data[0].Check);
                Assert.Equal(FormatCompta.EBP, Un<AvComboBoxEnum>(c).SelectedItem);
                Assert.Contains(Compta010.Magasin(8).ToString(), Un<AvMultiMag>(c).GetListMags());

                // The stored list is expected as VenteClient then Remise, the order asserted
                // below.
                Cocher(journaux, JournauxCompta.Remise, true);
                c.vExtension.Text = "txt";
                w.Enregistrer();
                Assert.Equal("Réglages enregistrés", w.Message);
            }

            CronArgsCompta g = Gardes(env);
            Assert.Equal(new[] { JournauxCompta.VenteClient, JournauxCompta.Remise }, g.ListJournaux.ToArray());
            Assert.Equal(new[] { Compta010.Magasin(8).ToString() }, g.ListeMagasin.ToArray());
            Assert.Equal("txt", g.Extension);
            Assert.Equal(FormatCompta.EBP, g.Format);
            // The folder from Compta010.Dossier comes back as a file URL with the same path.
            Assert.Equal("file", g.URL.Protocol);
            Assert.Equal("/tmp/compta-e1", g.URL.Path);
        }

        // The tasks screen shows the whole panel, at least at its own size: its place scrolls.
        [Fact]
        public void E1_ComptaOptions_PanneauEntier()
        {
            using (var w = new TachesWindow(Environnement()))
            {
                ComptaOptions c = Ouvrir(w);
                // The panel keeps at least 800×600; the cast throws if its parent is not a
                // ScrollableControl.
                Assert.True(c.Width >= 800 && c.Height >= 600, c.Size.ToString());
                Assert.True(Un<AvMultiMag>(c).Height > 100, Un<AvMultiMag>(c).Size.ToString());
                Assert.True(((ScrollableControl)c.Parent).VerticalScroll.Visible);
            }
        }

        // Without a journal checked the settings are refused: nothing is saved.
        [Fact]
        public void SansJournal_RienNestEnregistre()
        {
            Compta010.Seed(9);
            var env = Environnement();
            var args = Compta010.Args(9, JournauxCompta.Frais);
            GestionTaches.EnregistrerArgs(env, Libelle, args.ToXml());

            using (var w = new TachesWindow(env))
            {
                ComptaOptions c = Ouvrir(w);
                Cocher(Un<AvListEnum>(c), JournauxCompta.Frais, false);
                // An empty SaveToString is how the panel refuses settings. The saved-message check
                // and the still-stored Frais journal then show nothing was written.
                Assert.Equal("", c.SaveToString());
                w.Enregistrer();
                Assert.NotEqual("Réglages enregistrés", w.Message);
            }
            Assert.Equal(new[] { JournauxCompta.Frais }, Gardes(env).ListJournaux.ToArray());
        }

        // Without a store checked the settings are refused as well.
        [Fact]
        public void SansMagasin_Refuse()
        {
            var env = Environnement();
            GestionTaches.EnregistrerArgs(env, Libelle, Compta010.Args(10, JournauxCompta.Frais).ToXml());
            // Blanks the stored arguments so the panel opens with no store checked.
            TestDb.Exec("UPDATE crontache SET args = '' WHERE libelle = 'Exportation comptabilité'");

            using (var w = new TachesWindow(env))
            {
                ComptaOptions c = Ouvrir(w);
                Cocher(Un<AvListEnum>(c), JournauxCompta.Frais, true);
                Assert.Empty(Un<AvMultiMag>(c).GetListMags());
                Assert.Equal("", c.SaveToString());
            }
        }

        // Choosing the PGI format sets the date format to ddMMyyyy.
        [Fact]
        public void FormatPGI_DateJJMMAAAA()
        {
            Compta010.Seed(11);
            var env = Environnement();
            GestionTaches.EnregistrerArgs(env, Libelle, Compta010.Args(11, JournauxCompta.VenteClient).ToXml());

            using (var w = new TachesWindow(env))
            {
                ComptaOptions c = Ouvrir(w);
                // Only the format is changed; the ddMMyyyy date format checked below comes from
                // the save itself.
                Un<AvComboBoxEnum>(c).SelectedItem = FormatCompta.PGI;
                w.Enregistrer();
            }
            CronArgsCompta g = Gardes(env);
            Assert.Equal(FormatCompta.PGI, g.Format);
            Assert.Equal("ddMMyyyy", g.FormatDate);
        }
    }
}
