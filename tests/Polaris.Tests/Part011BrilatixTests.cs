/*
 * Runs the Brilatix conversion task end to end, by its label, against temporary folders. Each test
 * puts DT42 sale and DT43 payment files into a source folder, either as plain files or inside a
 * zip, and registers arguments that point at that folder through a file URL. It then executes the
 * task and reads the dated sales CSV from the output folder to check its E, D, A and R lines.
 * Last, it lists the archive left under the environment's zone path and checks which source files
 * were deleted.
 */
using System;
using System.IO;
using System.Linq;
using NetworkLayer.Utilitaires;
using Polaris.Taches;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using velleMex;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 011_velleMex: the task "Brilatix" (V1) run by its label.
    /// </summary>
    public class Part011BrilatixTests
    {
        static RepEnvironment Programme(string Zone)
        {
            // The plug-in is registered only when the label is unknown, so calling this from
            // several tests in one process registers it once.
            if (PluginTaches.FindCronTache("Brilatix") == null)
                PluginManager.Register(new velleMex.PlugInfos());
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            // Archive looks for the ArchiveConversion-* folder under this zone, so each test
            // passes its own zone to keep its archive apart.
            env.Daemon.Config.ZonePath = Zone;
            RepEnvironment.Current = env;
            return env;
        }

        static string Dossier(string Nom)
        {
            // The GUID in "N" format is 32 hex digits with no dashes, so each call gets a fresh
            // folder and tests never see each other's files.
            string d = Path.Combine(Path.GetTempPath(), "polaris-brilatix-" + Nom + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>A DT42 sale line (19 columns: date 3, store 5, link 8, unit and total price 11 and 12, code 13, quantity 15).</summary>
        static string Dt42(string Lien, string Code, int Qte, string Pvu, string Pvt)
        {
            // Columns left unset stay empty, so the joined line always has 19 fields and 18
            // separators; column 17 is set to "ext" too.
            var c = Enumerable.Repeat("", 19).ToArray();
            c[3] = "2026-12-10"; c[5] = "M12"; c[8] = Lien; c[11] = Pvu; c[12] = Pvt; c[13] = Code; c[15] = Qte.ToString(); c[17] = "ext";
            return string.Join("|", c);
        }

        // V1: the DT42/DT43 files of the folder become the sales file Brilatix-Vente-<day>.csv
        // (E day/store/till, D sale, A lines, R payments), the sources are archived and deleted
        // under the names they were found with (mixed case).
        [Fact]
        public void V1_Brilatix_DepuisUnDossier()
        {
            string source = Dossier("src"), sortie = Dossier("out"), zone = Dossier("zone");
            // The second sale line has negative unit and total prices, a return of one unit.
            File.WriteAllLines(Path.Combine(source, "DT42_0001.Txt"), new[] { Dt42("T1", "3700000000011", 2, "30", "60"), Dt42("T2", "3700000000012", 1, "-15", "-15") });
            // The third field of each DT43 line repeats a DT42 link (T1, T2), and the test expects
            // each payment under that sale; the sixth and seventh fields give the payment code and
            // amount.
            File.WriteAllLines(Path.Combine(source, "Dt43_0001.txt"), new[] { "x|y|T1|z|w|CB|60", "x|y|T2|z|w|ES|-15" });
            // A file that is neither DT42 nor DT43 must survive the run, as checked at the end.
            File.WriteAllText(Path.Combine(source, "autre.txt"), "garde");
            var env = Programme(zone);
            var args = new CronArgsBrilatix { URL = new VNWURL { Protocol = "file", Path = source }, CheminFichier = sortie, DeleteServeur = true };
            GestionTaches.EnregistrerArgs(env, "Brilatix", args.ToXml());
            var res = GestionTaches.Executer(env, "Brilatix");
            Assert.False(res.IsError, res.Message);

            // The name uses the day of the run, not the sale day inside the data.
            string[] csv = File.ReadAllLines(Path.Combine(sortie, $"Brilatix-Vente-{DateTime.Now:yyyy-MM-dd}.csv"));
            // The store code comes out lower-cased (M12 becomes m12), as do the link and payment
            // code in the lines below.
            Assert.Equal("E|2026-12-10|m12|1", csv[0]);
            Assert.StartsWith("D|t1|", csv[1]);
            Assert.StartsWith("A|3700000000011||", csv[2]);
            // Prices get two decimals: for quantity 2, unit "30" becomes 30.00 and total "60"
            // becomes 60.00.
            Assert.Contains("|2|30.00|60.00|", csv[2]);
            Assert.StartsWith("R|cb|60.00|", csv[3]);
            Assert.StartsWith("D|t2|", csv[4]);
            // For the return the sign moves onto the quantity: quantity 1 with -15 and -15 becomes
            // -1, unit 15.00 and total -15.00.
            Assert.Contains("|-1|15.00|-15.00|", csv[5]);
            // Ordinal order puts "DT42…" before "Dt43…" because 'T' sorts before 't'; the archive
            // keeps the case each name was found with.
            Assert.Equal(new[] { "DT42_0001.Txt", "Dt43_0001.txt" }, Archive(zone));
            Assert.Empty(Directory.GetFiles(source, "?t4*"));
            Assert.True(File.Exists(Path.Combine(source, "autre.txt")));
        }

        static string[] Archive(string Zone)
        {
            // Takes the first ArchiveConversion-* folder of the zone, and Single throws unless it
            // holds exactly one Archive-*.zip; sorting the entry names makes the comparison
            // independent of the order they were written in.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Directory.GetFiles(Directory.GetDirectories(Zone, "ArchiveConversion-*")[0], "Archive-*.zip").Single()))
                return zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // M5: a source archive (dt42_*.zip) is unpacked in the work folder (Extracteur.DecompressionLocal)
        // and its DT42/DT43 files converted like the plain ones; the archive is archived, then deleted at the source.
        [Fact]
        public void M5_Brilatix_ArchiveDecompressee()
        {
            string source = Dossier("zip"), sortie = Dossier("zout"), zone = Dossier("zzone");
            using (var fs = File.Create(Path.Combine(source, "DT42_0002.Zip")))
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fs))
            {
                // The entry names are lower case while the zip itself is named in mixed case; each
                // entry holds one line ending in "\n", encoded as UTF-8.
                foreach (var f in new[] { Tuple.Create("dt42_0002.txt", Dt42("Z1", "3700000000029", 3, "10", "30")), Tuple.Create("dt43_0002.txt", "x|y|Z1|z|w|ES|30") })
                {
                    zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(f.Item1));
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(f.Item2 + "\n");
                    zip.Write(b, 0, b.Length);
                    zip.CloseEntry();
                }
            }
            var env = Programme(zone);
            var args = new CronArgsBrilatix { URL = new VNWURL { Protocol = "file", Path = source }, CheminFichier = sortie, DeleteServeur = true };
            GestionTaches.EnregistrerArgs(env, "Brilatix", args.ToXml());
            var res = GestionTaches.Executer(env, "Brilatix");
            Assert.False(res.IsError, res.Message);

            string[] csv = File.ReadAllLines(Path.Combine(sortie, $"Brilatix-Vente-{DateTime.Now:yyyy-MM-dd}.csv"));
            Assert.StartsWith("D|z1|", csv[1]);
            Assert.Contains("|3|10.00|30.00|", csv[2]);
            Assert.StartsWith("R|es|30.00|", csv[3]);
            // Only the source zip is archived, not the files extracted from it.
            Assert.Equal(new[] { "DT42_0002.Zip" }, Archive(zone));
            // With DeleteServeur set, the zip is gone from the source once it has been archived.
            Assert.False(File.Exists(Path.Combine(source, "DT42_0002.Zip")));
        }
    }
}
