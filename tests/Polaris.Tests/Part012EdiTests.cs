/*
 * Tests of the "Exportation EDI" cron task against the shared test database. Each test seeds one
 * store with a sold article through SQL and prepares the plug-in and environment. It saves the
 * task arguments under the label and runs the task into a fresh temporary folder. It then opens
 * the zip the task wrote and checks the EDIFACT segments and, for the sales report, the sale flag
 * in the database.
 */
using System;
using System.IO;
using IOLicence;
using mellaNia.ExportationEDI;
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
    /// Part 012_mellaNia: the task "Exportation EDI" (M3) run by its label.
    /// </summary>
    public class Part012EdiTests
    {
        /// <summary>
        /// Keys are spaced 16384 apart from a fixed base, so K(21) = 120500000000 + 21 × 16384 =
        /// 120500344064; store s uses slots s*20+1 to s*20+10, so stores 1 and 2 never share a key.
        /// </summary>
        static long K(int n) => 120500000000L + n * 16384L;

        static RepEnvironment Programme()
        {
            // Registers the plug-in only when the task label is not yet found, so several tests in
            // one process do not register it twice.
            if (PluginTaches.FindCronTache("Exportation EDI") == null)
                PluginManager.Register(new mellaNia.PlugInfos());
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            // Set as the static current environment before any task runs, so code reached through
            // the task works on this one.
            RepEnvironment.Current = env;
            return env;
        }

        static string Dossier()
        {
            // A new GUID-named folder per test keeps one run's files out of another's file-name
            // checks.
            string d = Path.Combine(Path.GetTempPath(), "polaris-edi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        static void Lancer(RepEnvironment env, string Libelle, string Args, out ralrifen_Systeme.Utilitaire.CronTache.CronTacheRunOutArgs Res)
        {
            // The arguments must be saved under the label first; Executer runs the task registered
            // under that same label.
            GestionTaches.EnregistrerArgs(env, Libelle, Args);
            Res = GestionTaches.Executer(env, Libelle);
        }

        /// <summary>The interchange held in the archive the task sends (its files go zipped).</summary>
        static string Edi(string Zip)
        {
            // Returns the text of the first entry whose name ends in ".edi".
            using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(Zip))
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry e in z)
                    if (e.Name.EndsWith(".edi"))
                        using (var r = new StreamReader(z.GetInputStream(e)))
                            return r.ReadToEnd();
            // Null when the archive holds no ".edi" entry.
            return null;
        }

        /// <summary>Store s: one article (barcode, stock 5) sold 3 times (90.00) today, its sale day not sent yet.</summary>
        static void Magasin(int s)
        {
            // The article is inserted with stock 8; the detail line sells 3 at 90, and entvte.flag
            // 0 with date now() makes it today's unsent sale day. The barcode pads s to five
            // digits, so store 1 gets 3500000000001.
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom, quarantaine) VALUES ({K(s * 20 + 1)}, {800 + s}, 'Boutique {s}', 0);
INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES ({K(s * 20 + 2)}, 'EDI{s}', 'Modèle {s}', 0);
INSERT INTO critmod (no_critmod, no_modele, quarantaine) VALUES ({K(s * 20 + 3)}, {K(s * 20 + 2)}, 0);
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, stock) VALUES ({K(s * 20 + 4)}, {K(s * 20 + 3)}, {K(s * 20 + 1)}, {K(s * 20 + 9)}, 8);
INSERT INTO code (no_code, code, type, quarantaine) VALUES ({K(s * 20 + 5)}, '35000000{s:00000}', 0, 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille, quarantaine) VALUES ({K(s * 20 + 6)}, {K(s * 20 + 5)}, {K(s * 20 + 3)}, {K(s * 20 + 9)}, 0);
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte, flag, quarantaine) VALUES ({K(s * 20 + 7)}, {K(s * 20 + 1)}, 1, now(), 0, 0);
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, quarantaine) VALUES ({K(s * 20 + 8)}, {K(s * 20 + 7)}, 1, 0);
INSERT INTO detvte (no_detvte, no_ligvte, no_article, code, qt_vte, pvt, quarantaine) VALUES ({K(s * 20 + 10)}, {K(s * 20 + 8)}, {K(s * 20 + 4)}, '35000000{s:00000}', 3, 90, 0);");
        }

        // M3: the ETAM sales report of the store is written as an EDIFACT interchange into the
        // folder chosen, and the sale day sent is marked (entvte.flag 1): a second run sends nothing.
        [Fact]
        public void M3_ExportationEDI_SlsrptEtam_VersUnDossier()
        {
            var env = Programme();
            Magasin(1);
            string dir = Dossier();
            var args = new CronArgsExportEDI { TypeExportEdit = TypeExportEdit.SlsrptETAM, URL = new VNWURL { Protocol = "file", Path = dir }, ID_Emetteur = "3010000000001", ID_Destinataire = "3020000000002" };
            // The store is chosen by its key as a string; the file name then carries its
            // code_magasin, 800 + s.
            args.ListMagasin.Add(K(1 * 20 + 1).ToString());
            Lancer(env, "Exportation EDI", args.ToXml(), out var res);
            Assert.False(res.IsError, res.Message);
            string[] fichiers = Directory.GetFiles(dir, "SLSRPT_801_*.zip");
            Assert.Single(fichiers);
            string edi = Edi(fichiers[0]);
            Assert.StartsWith("UNA:+.? '", edi);
            Assert.Contains("UNB+UNOC:3+3010000000001+3020000000002+", edi);
            Assert.Contains("UNH+", edi);
            Assert.Contains("SLSRPT:D:96A:UN:EAN008'", edi);
            Assert.Contains("LIN+1++3500000000001:EN'", edi);
            Assert.Contains("QTY+153:3'", edi);
            Assert.Contains("MOA+203:90.00'", edi);
            // Flag 1 marks the sale day as sent, which is what lets the second run find nothing.
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar($"SELECT flag FROM entvte WHERE no_entvte = {K(1 * 20 + 7)}")));

            // Removing the first zip lets the last assertion see only what the second run writes.
            foreach (string f in fichiers) File.Delete(f);
            Lancer(env, "Exportation EDI", args.ToXml(), out var res2);
            Assert.False(res2.IsError, res2.Message);
            Assert.Empty(Directory.GetFiles(dir, "*.zip"));
        }

        // The stock report of a store (8 less the sale of 3) with the segments counted in UNT (UNH
        // to UNT).
        [Fact]
        public void M3_ExportationEDI_Invrpt_StockParCodeBarre()
        {
            var env = Programme();
            Magasin(2);
            string dir = Dossier();
            var args = new CronArgsExportEDI { TypeExportEdit = TypeExportEdit.Invrpt_35, URL = new VNWURL { Protocol = "file", Path = dir } };
            args.ListMagasin.Add(K(2 * 20 + 1).ToString());
            Lancer(env, "Exportation EDI", args.ToXml(), out var res);
            Assert.False(res.IsError, res.Message);
            // Line breaks are removed and the text split on the segment terminator, leaving one
            // array item per segment.
            string[] segments = Edi(Directory.GetFiles(dir, "INVRPT_802_*.zip")[0]).Replace("\r\n", "").Split('\'');
            int unh = Array.FindIndex(segments, x => x.StartsWith("UNH+"));
            int unt = Array.FindIndex(segments, x => x.StartsWith("UNT+"));
            // UNT must count the segments from UNH to UNT inclusive: with UNH at index 1 and UNT
            // at 8, the prefix cut before the next '+' must read "UNT+8".
            Assert.Equal("UNT+" + (unt - unh + 1), segments[unt].Substring(0, segments[unt].IndexOf('+', 4)));
            // 5 is the inserted stock of 8 less the 3 sold.
            Assert.Contains("QTY+145:5", segments);
            Assert.Contains("LIN+1++3500000000002:EN", segments);
        }
    }
}
