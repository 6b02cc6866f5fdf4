/*
 * Runs the "Importation de photos" task end to end against the test database. Programme registers
 * the plug-in and installs a fresh environment as the current one. Each test seeds models and
 * colours, writes small images into a fresh temporary folder, and runs the task through Lancer. It
 * then checks the photo sequences, the photo rows and the files left in the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using IOLicence;
using mellaNia.TacheCron;
using NetworkLayer.Utilitaires;
using Polaris.Taches;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 012_mellaNia: the tasks of the "Referencier" plug-in run by their labels as --tache runs them.
    /// </summary>
    public class Part012Tests
    {
        /// <summary>
        /// Keys for the seeded rows, spaced 16384 apart from a fixed base; for example K(2) =
        /// 120000000000 + 32768 = 120000032768.
        /// </summary>
        static long K(int n) => 120000000000L + n * 16384L;

        static RepEnvironment Programme()
        {
            // Registers the plug-in only when no task carries this label yet, so that repeated
            // calls across tests do not register it twice.
            if (PluginTaches.FindCronTache("Importation de photos") == null)
                PluginManager.Register(new mellaNia.PlugInfos());
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            // Sets the static current environment, which is shared by every test that calls
            // Programme; the last call wins.
            RepEnvironment.Current = env;
            return env;
        }

        static string Dossier()
        {
            // The GUID in "N" form gives each call a new folder, so one test never sees another's
            // images.
            string d = Path.Combine(Path.GetTempPath(), "polaris-photos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        static void Image(string Fichier, Color Couleur, ImageFormat Format)
        {
            using (var b = new Bitmap(4, 4))
            {
                // The inner using disposes the Graphics before the bitmap is saved; the image is a
                // 4×4 square of one colour.
                using (var g = Graphics.FromImage(b)) g.Clear(Couleur);
                b.Save(Fichier, Format);
            }
        }

        static void Lancer(RepEnvironment env, string Libelle, string Args, out ralrifen_Systeme.Utilitaire.CronTache.CronTacheRunOutArgs Res)
        {
            // Records the arguments under the label before running the task by that same label.
            GestionTaches.EnregistrerArgs(env, Libelle, Args);
            Res = GestionTaches.Executer(env, Libelle);
        }

        // M4: the images of the folder go to the models their names name, in the order of their
        // numbers, on every colour of the model; the files imported are deleted, a name without
        // model is reported and its file stays.
        [Fact]
        public void M4_ImportationDePhotos_ParDossier()
        {
            var env = Programme();
            // One model with two colours, so the check at 75 can show that both colours receive
            // the same photo sequence.
            TestDb.Exec($@"
INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES ({K(1)}, 'ROBE12', 'Robe', 0);
INSERT INTO critmod (no_critmod, no_modele, quarantaine) VALUES ({K(2)}, {K(1)}, 0), ({K(3)}, {K(1)}, 0);");
            string dir = Dossier();
            Image(Path.Combine(dir, "robe12_2.png"), Color.Red, ImageFormat.Png);
            Image(Path.Combine(dir, "ROBE12.jpg"), Color.Blue, ImageFormat.Jpeg);
            // The bare name and the "_2" name differ only in case from the model code; INCONNU
            // matches no model.
            Image(Path.Combine(dir, "INCONNU.jpg"), Color.Green, ImageFormat.Jpeg);
            var args = new CronArgsPhotoParDossier { URL = new VNWURL { Protocol = "file", Path = dir }, DeleteServeur = true };
            Lancer(env, "Importation de photos", args.ToXml(), out var res);

            // The run still reports an error because one name has no model; the message carries
            // the counts.
            Assert.True(res.IsError);
            Assert.Contains("2 photos importées pour 1 modèles, 1 noms sans modèle", res.Message);
            long seq = Convert.ToInt64(TestDb.Scalar($"SELECT no_sequencephoto FROM critmod WHERE no_critmod = {K(2)}"));
            Assert.Equal(seq, Convert.ToInt64(TestDb.Scalar($"SELECT no_sequencephoto FROM critmod WHERE no_critmod = {K(3)}")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM listesequencephoto WHERE no_sequencephoto = {seq}")));
            // The first photo by index must be the JPEG: 0xFF 0xD8 is the JPEG start-of-image
            // marker. So the unnumbered ROBE12.jpg comes before robe12_2.png.
            byte[] premiere = (byte[])TestDb.Scalar($"SELECT p.image FROM listesequencephoto l JOIN photo p USING (no_photo) WHERE l.no_sequencephoto = {seq} ORDER BY l.index LIMIT 1");
            Assert.Equal(0xFF, premiere[0]);
            Assert.Equal(0xD8, premiere[1]);
            Assert.False(File.Exists(Path.Combine(dir, "ROBE12.jpg")));
            Assert.False(File.Exists(Path.Combine(dir, "robe12_2.png")));
            Assert.True(File.Exists(Path.Combine(dir, "INCONNU.jpg")));
        }

        // Added photos come after the model's former ones; an image already stored is not stored twice.
        [Fact]
        public void M4_ImportationDePhotos_AjoutApresLesAnciennes()
        {
            var env = Programme();
            TestDb.Exec($@"
INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES ({K(10)}, 'JEAN7', 'Jean', 0);
INSERT INTO critmod (no_critmod, no_modele, quarantaine) VALUES ({K(11)}, {K(10)}, 0);");
            string dir = Dossier();
            Image(Path.Combine(dir, "JEAN7.png"), Color.Black, ImageFormat.Png);
            Lancer(env, "Importation de photos", new CronArgsPhotoParDossier { URL = new VNWURL { Protocol = "file", Path = dir } }.ToXml(), out var res1);
            Assert.False(res1.IsError, res1.Message);
            // Baseline photo count after the first run, used at 105 to check that the second run
            // adds exactly one photo row.
            long photos = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM photo"));

            Image(Path.Combine(dir, "JEAN7_1.png"), Color.White, ImageFormat.Png);
            // DeleteServeur is not set here, so the test removes the first file itself. Only
            // JEAN7_1.png is then imported, with Ajout appending it after the existing photo.
            File.Delete(Path.Combine(dir, "JEAN7.png"));
            Lancer(env, "Importation de photos", new CronArgsPhotoParDossier { URL = new VNWURL { Protocol = "file", Path = dir }, Ajout = true }.ToXml(), out var res2);
            Assert.False(res2.IsError, res2.Message);
            long seq = Convert.ToInt64(TestDb.Scalar($"SELECT no_sequencephoto FROM critmod WHERE no_critmod = {K(11)}"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM listesequencephoto WHERE no_sequencephoto = {seq}")));
            Assert.Equal(photos + 1, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM photo")));
        }
    }
}
