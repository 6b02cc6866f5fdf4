/*
 * Tests for the Jaldadex plug-in. The scheduled-task settings panels are built from a
 * PluginCronTache entry, which names the panel's type as a string. Each panel is given serialized
 * arguments and must serialize them back unchanged. The "Top photos" form is checked against sales
 * rows seeded under the key range K: models are ranked by quantity sold in a period and shown with
 * their photo. The only state shared between tests is the database and RepEnvironment.Current,
 * which each Top photos test sets itself.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System;
using Jaldadex;
using NetworkLayer.Utilitaires;
using PlugIns;
using RepGestionBase.Utilitaire.TacheCron;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using TemplateObjet;
using Xunit;
using velleMex;

namespace Polaris.Tests
{
    /// <summary>Part 003_Jaldadex: the settings panel of the "Brilatix" task (J2).</summary>
    public class Part003Tests
    {
        // J2: the tasks screen loads the panel by the string of the "Brilatix" entry, gives it the
        // saved arguments and keeps what it gives back.
        [Fact]
        public void J2_ArgsBrilatix_LoadedByItsString_KeepsTheArguments()
        {
            // The third argument is an assembly-qualified type name, which CreateConfControl
            // resolves to create the panel; the fourth is the task's category.
            var entree = new PluginCronTache("Brilatix", typeof(object), "Jaldadex.ArgsBrilatix, Jaldadex", "Import - Export/Conversion");
            ICronConfControl panneau = entree.CreateConfControl();
            Assert.NotNull(panneau);
            // Checking the full type name confirms that the string resolved to the Brilatix panel
            // and not to some default control.
            Assert.Equal("Jaldadex.ArgsBrilatix", panneau.GetType().FullName);

            var args = new CronArgsBrilatix
            {
                URL = new VNWURL("ftp", "127.0.0.1", 2121, "polaris", "secret", "ventes"),
                CheminFichier = "/tmp/brilatix-out",
                NonReTelechargement = true,
                DeleteServeur = true,
                Archive = false,
            };
            // The round trip goes XML into the panel, then the panel back to XML, then parsed, so
            // every field asserted below has passed through the panel's controls.
            panneau.LoadFromString(args.ToXml());
            CronArgsBrilatix relu = CronArgsBrilatix.LoadFromXML(panneau.SaveToString());

            Assert.Equal("127.0.0.1", relu.URL.Host);
            Assert.Equal(2121, relu.URL.Port);
            Assert.Equal("/tmp/brilatix-out", relu.CheminFichier);
            Assert.True(relu.NonReTelechargement);
            Assert.True(relu.DeleteServeur);
            Assert.False(relu.Archive);

            // Switched back to a folder, the task's source is that folder (no FTP host left).
            var envoi = (CronDesigner.LocalControls.SendWorkControl)((Control)panneau).Controls.Find("sendWorkControl1", true)[0];
            envoi.SelectedMethod = SendWorkMethods.File;
            envoi.FilePath = "/tmp/brilatix-src";
            relu = CronArgsBrilatix.LoadFromXML(panneau.SaveToString());
            // With a file source, the protocol is "file", the host is empty and the path is the
            // folder, so the joined string is "file||/tmp/brilatix-src".
            Assert.Equal("file||/tmp/brilatix-src", relu.URL.Protocol + "|" + relu.URL.Host + "|" + relu.URL.Path);
        }

        // Empty saved arguments (a new task) give the default options, which save back.
        [Fact]
        public void J2_ArgsBrilatix_EmptyArguments_GiveDefaults()
        {
            // Without a category argument; only the type string matters for creating the panel.
            ICronConfControl panneau = new PluginCronTache("Brilatix", typeof(object), "Jaldadex.ArgsBrilatix, Jaldadex").CreateConfControl();
            // An empty string stands for a new task: the panel falls back to its defaults (no
            // local path, no server delete, archive on).
            panneau.LoadFromString("");
            CronArgsBrilatix relu = CronArgsBrilatix.LoadFromXML(panneau.SaveToString());
            Assert.Equal("", relu.CheminFichier);
            Assert.False(relu.DeleteServeur);
            Assert.True(relu.Archive);
        }
    }

    /// <summary>Part 003_Jaldadex: the settings panels of the Jaldadex tasks (V2), loaded by their strings.</summary>
    public class Part003PanneauxJaldadexTests
    {
        // The tasks screen loads each panel by the string of its entry; what it saves is what it
        // was given (destination, stores, ranking file).
        [Fact]
        public void V2_PanneauxJaldadex_ChargesParLeurChaine_GardentLesArguments()
        {
            ICronConfControl export = new PluginCronTache("Exportation format Jaldadex", typeof(object), "Jaldadex.ArgsJaldadex, Jaldadex").CreateConfControl();
            var a = new CronArgsJaldadex { URL = new VNWURL { Protocol = "file", Path = "/tmp/jaldadex" } };
            a.ListMagasin.Add("16384");
            a.ListMagasin.Add("32768");
            export.LoadFromString(a.ToXml());
            CronArgsJaldadex ra = CronArgsJaldadex.LoadFromXML(export.SaveToString());
            Assert.Equal("/tmp/jaldadex", ra.URL.Path);
            // Both stores come back, in the order they were added.
            Assert.Equal(new[] { "16384", "32768" }, ra.ListMagasin.ToArray());

            // The Comarch panel reads and writes the same CronArgsJaldadex format as the export
            // panel.
            ICronConfControl comarch = new PluginCronTache("Jaldadex Comarch", typeof(object), "Jaldadex.ArgsComarch, Jaldadex").CreateConfControl();
            comarch.LoadFromString(new CronArgsJaldadex { URL = new VNWURL("ftp", "127.0.0.1", 2121, "polaris", "secret", "stocks") }.ToXml());
            CronArgsJaldadex rc = CronArgsJaldadex.LoadFromXML(comarch.SaveToString());
            Assert.Equal("127.0.0.1", rc.URL.Host);
            Assert.Equal(2121, rc.URL.Port);

            ICronConfControl top = new PluginCronTache("Importation Top des ventes", typeof(object), "Jaldadex.ArgsJaldadexTopVente, Jaldadex").CreateConfControl();
            top.LoadFromString(new CronArgsJaldadexTopVente { URL = new VNWURL { Protocol = "file", Path = "/tmp/top" }, NomFichier = "top*.csv", Libelle = "Semaine", DeleteServeur = true }.ToXml());
            CronArgsJaldadexTopVente rt = CronArgsJaldadexTopVente.LoadFromXML(top.SaveToString());
            Assert.Equal("/tmp/top", rt.URL.Path);
            Assert.Equal("top*.csv", rt.NomFichier);
            Assert.Equal("Semaine", rt.Libelle);
            Assert.True(rt.DeleteServeur);
        }
    }

    /// <summary>Part 003_Jaldadex: "Top photos" (J1).</summary>
    public class Part003TopPhotosTests
    {
        /// <summary>
        /// Base of this test's keys; rows use K+1 to K+4 and the cleanup covers K to K+99.
        /// </summary>
        const long K = 7_300_000_000L; // keys of this test's rows

        static void Donnees()
        {
            // Deletes sales lines before their headers and articles before their colours and
            // models, so a rerun starts from no rows of this range.
            TestDb.Exec($"DELETE FROM detvte WHERE no_detvte BETWEEN {K} AND {K + 99}; DELETE FROM ligvte WHERE no_ligvte BETWEEN {K} AND {K + 99}; DELETE FROM entvte WHERE no_entvte BETWEEN {K} AND {K + 99};" +
                $"DELETE FROM article WHERE no_article BETWEEN {K} AND {K + 99}; DELETE FROM critmod WHERE no_critmod BETWEEN {K} AND {K + 99}; DELETE FROM modele WHERE no_modele BETWEEN {K} AND {K + 99};" +
                $"DELETE FROM listesequencephoto WHERE no_sequencephoto BETWEEN {K} AND {K + 99}; DELETE FROM photo WHERE no_photo BETWEEN {K} AND {K + 99};");
            // Three models: A sells 5, B sells 9 (with a photo), C sells 2 but out of the period.
            TestDb.Exec($"INSERT INTO modele (no_modele, code_modele, libelle) VALUES ({K + 1}, 'TPA', 'Robe A'), ({K + 2}, 'TPB', 'Veste B'), ({K + 3}, 'TPC', 'Jupe C');" +
                $"INSERT INTO critmod (no_critmod, no_modele, no_sequencephoto) VALUES ({K + 1}, {K + 1}, NULL), ({K + 2}, {K + 2}, {K + 2}), ({K + 3}, {K + 3}, NULL);" +
                $"INSERT INTO article (no_article, no_critmod) VALUES ({K + 1}, {K + 1}), ({K + 2}, {K + 2}), ({K + 3}, {K + 3});" +
                $"INSERT INTO entvte (no_entvte, date_vte) VALUES ({K + 1}, '2031-03-10'), ({K + 2}, '2031-03-12'), ({K + 3}, '2031-04-01');" +
                $"INSERT INTO ligvte (no_ligvte, no_entvte) VALUES ({K + 1}, {K + 1}), ({K + 2}, {K + 2}), ({K + 3}, {K + 3});" +
                $"INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pvt) VALUES ({K + 1}, {K + 1}, {K + 1}, 3, 60), ({K + 2}, {K + 2}, {K + 1}, 2, 40)," +
                $" ({K + 3}, {K + 1}, {K + 2}, 9, 450), ({K + 4}, {K + 3}, {K + 3}, 2, 30);" +
                $"INSERT INTO listesequencephoto (no_sequencephoto, no_photo, index) VALUES ({K + 2}, {K + 2}, 0);");
            // An 8×8 red PNG built in memory becomes model B's photo, reached through critmod K+2
            // → sequence K+2 → photo K+2.
            byte[] png;
            using (var b = new Bitmap(8, 8))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(b)) g.Clear(Color.Red);
                b.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            // The PNG bytes go into the image column as base64 through decode(); md5 is only
            // filled in.
            TestDb.Exec($"INSERT INTO photo (no_photo, md5, size, image) VALUES ({K + 2}, 'x', {png.Length}, decode('{Convert.ToBase64String(png)}', 'base64'))");
        }

        // J1: the menu entry of the "jaldadex" plug-in opens "Top photos", which lists the models
        // of the period by quantity sold, with the model's photo (blank when it has none).
        [Fact]
        public void J1_TopPhotos_FromTheMenuEntry_ListsTheBestSellers()
        {
            // Top photos reads the database through RepEnvironment.Current, so it is set before
            // the form is opened.
            RepEnvironment.Current = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            Donnees();
            var plugin = new PluginParametrage();
            Assert.Equal("jaldadex", plugin.SpecificsNeed);
            var entree = plugin.Entries.OfType<VFormPluginEntry>().Single(e => e.Label.EndsWith("&Top photos"));
            // Opening the menu entry with no parent returns the form itself, so its properties can
            // be set before calculating.
            var f = (EditionsPhotoTop)entree.Open(null);
            try
            {
                f.Du = new DateTime(2031, 3, 1);
                f.Au = new DateTime(2031, 3, 31);
                f.Calculer();
                // Sale K+4 belongs to a header dated outside the period, so C drops out. B (9
                // units) comes before A (3 + 2 = 5 units).
                Assert.Equal(new[] { "TPB", "TPA" }, f.Lignes.Select(l => l.Code_Modele).ToArray());
                Assert.Equal(9m, f.Lignes[0].Quantite);
                // A's revenue is 60 + 40 = 100, so pvt is summed as a line total and not
                // multiplied by the quantity.
                Assert.Equal(100m, f.Lignes[1].ChiffreAffaires);
                // Pixel (40, 40) lies outside the 8×8 source, so Photo is a larger picture made
                // from it. It is red for B and plain white for A, which has no photo.
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)f.Lignes[0].Photo).GetPixel(40, 40).ToArgb());
                Assert.Equal(Color.White.ToArgb(), ((Bitmap)f.Lignes[1].Photo).GetPixel(40, 40).ToArgb());
                var liste = (ListView)f.Controls.Find("vListeTop", true)[0];
                // Each line reads "rank. code label (quantity)".
                Assert.Equal("1. TPB Veste B (9)", liste.Items[0].Text);
                Assert.Equal(2, liste.Items.Count);
            }
            finally { f.Close(); }
        }

        // A period that ends before it starts is refused with a message; the window stays open.
        [Fact]
        public void J1_TopPhotos_PeriodReversed_Refused()
        {
            RepEnvironment.Current = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            using (var f = new EditionsPhotoTop { Du = new DateTime(2031, 3, 31), Au = new DateTime(2031, 3, 1) })
            {
                f.Show();
                // TestDb.Messages records the messages shown during the click; exactly one is
                // expected for a reversed period.
                var messages = TestDb.Messages(() => ((Button)f.Controls.Find("vCalculer", true)[0]).PerformClick());
                Assert.Equal(new[] { "Top photos|OK" }, messages);
                // The refused calculation leaves no lines and does not close the window.
                Assert.Empty(f.Lignes);
                Assert.True(f.Visible);
            }
        }
    }
}
