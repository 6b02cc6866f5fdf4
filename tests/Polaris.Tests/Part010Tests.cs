/*
 * Seeds accounting rows for one store index per test, runs the "Exportation comptabilité" task
 * through GestionTaches, and checks what that task delivers to a folder, an HTTP listener or a
 * mail folder. Compta010.Seed must run before Run, because the task reads the seeded sale,
 * journals and accounts from the shared test database. Args names the store and the journals, and
 * each test then sets its URL and options before calling Run. Every row key comes from the store
 * index, so each test uses its own index (1 to 7, or 12) and its rows never collide with another
 * test's rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NetworkLayer.Utilitaires;
using PlugIns;
using Polaris.Taches;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using valsaNo;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Accounting data of part 010's tests: one company and store per test (keys of their own),
    /// its journal codes and accounts, one closed sale of 120.00 (100.00 + 20.00 VAT) paid by card.
    /// </summary>
    public static class Compta010
    {
        /// <summary>
        /// Keys are spaced 16384 apart from a fixed base, and callers pass s * 100 + slot so that
        /// each store gets its own block of 100 keys. For example, s = 1 and slot 2 gives K(102) =
        /// 10000000000 + 102 * 16384 = 10001671168. The largest slot used is 40, so the blocks of
        /// two stores never overlap.
        /// </summary>
        public static long K(int n) => 10000000000L + n * 16384L;

        /// <summary>Store number s: its no_magasin.</summary>
        public static long Magasin(int s) => K(s * 100 + 2);
        /// <summary>
        /// Key of the sale header (entvte, slot 10). Its ligvte, detvte and modreg rows take slots
        /// 11, 12 and 13.
        /// </summary>
        public static long Vente(int s) => K(s * 100 + 10);

        /// <summary>
        /// Each flag removes or adds one piece so that a test can reach a given outcome.
        /// journalVentes = false leaves out the VTE journal, compteProduit = false leaves out the
        /// 707000 product account and its link, and complet adds cash, fees and the VTS, ESP, FRA
        /// and REM journals with their accounts.
        /// </summary>
        public static void Seed(int s, bool journalVentes = true, bool compteProduit = true, bool complet = false)
        {
            // The company, store and card payment type take slots 1, 2 and 3. Their keys are
            // reused by every insert below.
            long soc = K(s * 100 + 1), mag = Magasin(s), cb = K(s * 100 + 3);
            // Base case: one closed, not yet exported sale of 120 incl. VAT (100 excl. VAT plus 20
            // VAT), paid 120 by card. The 511200 card account is tied to the payment type through
            // no_reglement. The store, customer and VAT accounts are found through lien instead.
            TestDb.Exec($@"
INSERT INTO societe (no_societe, nom) VALUES ({soc}, 'Compta {s}');
INSERT INTO magasin (no_magasin, code_magasin, nom, no_societe) VALUES ({mag}, {900 + s}, 'Boutique {s}', {soc});
INSERT INTO reglement (no_reglement, type_reg, libelle, flag) VALUES ({cb}, 'cb', 'Carte bancaire', 0);
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte, cloture, compta, quarantaine) VALUES ({Vente(s)}, {mag}, 1, '2026-12-10', true, false, 0);
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, typevente) VALUES ({K(s * 100 + 11)}, {Vente(s)}, 1001, 0);
INSERT INTO detvte (no_detvte, no_ligvte, pvtttc, pvtht, tva, taxe1, quarantaine) VALUES ({K(s * 100 + 12)}, {K(s * 100 + 11)}, 120, 100, 20, 20, 0);
INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg, quarantaine) VALUES ({K(s * 100 + 13)}, {K(s * 100 + 11)}, {cb}, 120, 0);
INSERT INTO cpt_journal (no_cpt_journal, codejournal, type, no_magasin, caisse, quarantaine) VALUES ({K(s * 100 + 21)}, 'RGT', {(int)JournauxCompta.ReglementClient}, {mag}, -1, 0);
INSERT INTO cpt_compte (no_cpt_compte, compte, libelle, no_magasin, lien, quarantaine) VALUES
 ({K(s * 100 + 30)}, 'M{900 + s}', 'Boutique', {mag}, {CptCompte.Liens.COMPTEMAGASIN}, 0),
 ({K(s * 100 + 31)}, '411000', 'clients', {mag}, {CptCompte.Liens.COMPTECLIENT}, 0),
 ({K(s * 100 + 32)}, '445710', 'tva collectée', {mag}, {CptCompte.Liens.COMPTETVA}, 0);
INSERT INTO cpt_compte (no_cpt_compte, compte, libelle, no_magasin, no_reglement, quarantaine) VALUES ({K(s * 100 + 34)}, '511200', 'cartes', {mag}, {cb}, 0);
");
            // The card payment drops to 100 and a cash payment of 20 is added, so the first line
            // still totals 120. A second line, 1002 with typevente 1, carries 5 paid as fees,
            // which the FRA assertion of A1 looks for.
            if (complet)
                TestDb.Exec($@"
INSERT INTO reglement (no_reglement, type_reg, libelle, flag) VALUES
 ({K(s * 100 + 4)}, 'es', 'Espèces', {(int)ReglementModif.RG_PLUVIEUR}),
 ({K(s * 100 + 5)}, 'fc', 'Frais de caisse', {(int)ReglementModif.RG_FRAIS});
UPDATE reglement SET flag = {(int)ReglementUtils.Tiers} WHERE no_reglement = {cb};
UPDATE modreg SET rg = 100 WHERE no_modreg = {K(s * 100 + 13)};
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, typevente, libelle) VALUES ({K(s * 100 + 14)}, {Vente(s)}, 1002, 1, 'Frais');
INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg, quarantaine) VALUES
 ({K(s * 100 + 15)}, {K(s * 100 + 11)}, {K(s * 100 + 4)}, 20, 0),
 ({K(s * 100 + 16)}, {K(s * 100 + 14)}, {K(s * 100 + 5)}, 5, 0);
INSERT INTO cpt_journal (no_cpt_journal, codejournal, type, no_magasin, caisse, quarantaine) VALUES
 ({K(s * 100 + 22)}, 'VTS', {(int)JournauxCompta.VenteSimple}, {mag}, -1, 0),
 ({K(s * 100 + 23)}, 'ESP', {(int)JournauxCompta.Espece}, {mag}, -1, 0),
 ({K(s * 100 + 24)}, 'FRA', {(int)JournauxCompta.Frais}, {mag}, -1, 0),
 ({K(s * 100 + 25)}, 'REM', {(int)JournauxCompta.Remise}, {mag}, -1, 0);
INSERT INTO cpt_compte (no_cpt_compte, compte, libelle, no_magasin, lien, quarantaine) VALUES
 ({K(s * 100 + 35)}, '530000', 'caisse', {mag}, {CptCompte.Liens.COMPTEPLUVIEUR}, 0),
 ({K(s * 100 + 36)}, '512000', 'banque', {mag}, {CptCompte.Liens.COMPTE_REM}, 0),
 ({K(s * 100 + 37)}, '580000', 'virements internes', {mag}, {CptCompte.Liens.COMPTEREGLEMENT}, 0);");
            // The VTE journal, of type VenteClient, is the only journal most tests ask for.
            // Without it the task fails with the missing journal code message.
            if (journalVentes)
                TestDb.Exec($"INSERT INTO cpt_journal (no_cpt_journal, codejournal, type, no_magasin, caisse, quarantaine) VALUES ({K(s * 100 + 20)}, 'VTE', {(int)JournauxCompta.VenteClient}, {mag}, -1, 0)");
            // Product account 707000, linked with no sub-family. The product credit of 100 in the
            // VTE entries is posted to it.
            if (compteProduit)
                TestDb.Exec($@"
INSERT INTO cpt_compte (no_cpt_compte, compte, libelle, no_magasin, lien, sens, quarantaine) VALUES ({K(s * 100 + 33)}, '707000', 'ventes', {mag}, {CptCompte.Liens.COMPTEPRODUIT}, {(int)CompteSens.Debit}, 0);
INSERT INTO cpt_liencomptarfs (no_cpt_liencomptarfs, no_cpt_compte, no_sous_famille) VALUES ({K(s * 100 + 40)}, {K(s * 100 + 33)}, NULL);");
        }

        /// <summary>
        /// Only the store key, as a string, and the journals are filled here. Format, URL, header,
        /// dates and forcing keep their CronArgsCompta defaults unless the test sets them
        /// afterwards.
        /// </summary>
        public static CronArgsCompta Args(int s, params JournauxCompta[] journaux)
        {
            var a = new CronArgsCompta();
            a.ListeMagasin.Add(Magasin(s).ToString());
            a.ListJournaux.AddRange(journaux);
            return a;
        }

        /// <summary>
        /// Runs the task "Exportation comptabilité" as the tasks screen does: its settings saved
        /// (crontache.args), then run by its label.
        /// </summary>
        public static CronTache.CronTacheRunOutArgs Run(CronArgsCompta Args)
        {
            // PluginManager.Plugins outlives a single test, so the plugin is registered only when
            // no PlugInfos is there yet, and later runs do not register it twice.
            if (!PluginManager.Plugins.OfType<valsaNo.PlugInfos>().Any())
                PluginManager.Register(new valsaNo.PlugInfos());
            // Hooks the NF525 trail to the test pool, so the audit rows written during the run (A1
            // counts code 180) land in the database that the tests query.
            PisteAuditNF525.Brancher(TestDb.Pool);
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet()));
            // The settings are saved under the task's label first. Executer then finds the task by
            // that same label, so both strings must match.
            GestionTaches.EnregistrerArgs(env, "Exportation comptabilité", Args.ToXml());
            return GestionTaches.Executer(env, "Exportation comptabilité");
        }

        /// <summary>
        /// A GUID gives each run a fresh, empty folder. The tests' Single() calls then see only the
        /// file written by that run.
        /// </summary>
        public static string NewFolder()
        {
            string d = Path.Combine(Path.GetTempPath(), "polaris-compta-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        public static VNWURL Dossier(string d) => new VNWURL { Protocol = "file", Path = d };

        /// <summary>
        /// Reads the compta flag of the seeded sale, which the export is expected to set on success
        /// and to leave false on error.
        /// </summary>
        public static bool Comptabilisee(int s) => (bool)TestDb.Scalar($"SELECT compta FROM entvte WHERE no_entvte = {Vente(s)}");

        /// <summary>Folder of the repository (the one holding stubs/).</summary>
        public static string RepoRoot()
        {
            // Walks up from the test binaries until a folder holding stubs/ is found. It returns
            // null if no ancestor has one.
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
            return d?.FullName;
        }
    }

    public class Part010Tests
    {
        // A1: the task runs its six journals for the store (Normal format) into a folder, flags
        // the sale as exported and records each journal's transfer in the NF525 trail.
        [Fact]
        public void A1_ExportationComptabilite_VersUnDossier()
        {
            // complet seeds every journal that A1 asks for, so all six are written to one file.
            Compta010.Seed(1, complet: true);
            string dir = Compta010.NewFolder();
            var args = Compta010.Args(1, JournauxCompta.VenteClient, JournauxCompta.ReglementClient, JournauxCompta.VenteSimple,
                                      JournauxCompta.Espece, JournauxCompta.Frais, JournauxCompta.Remise);
            args.URL = Compta010.Dossier(dir);
            // The count is taken before the run, so rows left by other tests don't matter. A1 then
            // expects exactly six more, one per journal.
            long audits = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM audit_nf525 WHERE code = 180"));

            var res = Compta010.Run(args);

            Assert.False(res.IsError, res.Message);
            // Single() also checks that the run wrote exactly one file.
            string fichier = Directory.GetFiles(dir).Single();
            Assert.Matches(@"Compta-\d{8}-\d{6}\.csv$", fichier);
            string[] lignes = File.ReadAllLines(fichier);
            Assert.Equal("Journal;Date;Jour;npiece;Libellé;Compte;Crédit;Débit;Info1;Info2;Info3", lignes[0]);
            var champs = lignes.Skip(1).Select(l => l.Split(';')).ToList();
            // Sales by customer: customer debit 120, VAT credit 20, product credit 100.
            Assert.Contains(champs, c => c[0] == "VTE" && c[1] == "2026-12-10" && c[2] == "10" && c[5] == "411000" && c[6] == "0" && c[7] == "120.00");
            Assert.Contains(champs, c => c[0] == "VTE" && c[5] == "445710" && c[6] == "20.00" && c[7] == "0");
            Assert.Contains(champs, c => c[0] == "VTE" && c[5] == "707000" && c[6] == "100.00" && c[7] == "0");
            Assert.Contains(champs, c => c[0] == "VTE" && c[4].StartsWith("Magasin 901, Caisse 1, Débit 1001"));
            // Customer payments: the card account; simple sales: product, VAT and payments.
            Assert.Contains(champs, c => c[0] == "RGT" && c[5] == "511200");
            Assert.Contains(champs, c => c[0] == "VTS" && c[5] == "707000");
            Assert.Contains(champs, c => c[0] == "VTS" && c[5] == "511200");
            // Cash: the cash takings on the cash account; fees; bank deposit of the card payments.
            Assert.Contains(champs, c => c[0] == "ESP" && c[5] == "530000" && c.Skip(6).Take(2).Contains("20.00"));
            Assert.Contains(champs, c => c[0] == "FRA" && c[5] == "580000" && c.Skip(6).Take(2).Contains("5.00"));
            Assert.Contains(champs, c => c[0] == "REM" && c[5] == "511200" && c.Skip(6).Take(2).Contains("100.00"));

            Assert.True(Compta010.Comptabilisee(1));
            Assert.Equal(audits + 6, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM audit_nf525 WHERE code = 180")));
        }

        // A sale already exported is not exported again unless the export is forced on its dates.
        [Fact]
        public void VenteDejaExportee_SeulementSiForcee()
        {
            Compta010.Seed(2);
            // Marks the sale as already exported before the first run.
            TestDb.Exec($"UPDATE entvte SET compta = true WHERE no_entvte = {Compta010.Vente(2)}");
            string dir = Compta010.NewFolder();
            var args = Compta010.Args(2, JournauxCompta.VenteClient);
            args.URL = Compta010.Dossier(dir);
            // Without a header line, an empty file proves that nothing was exported. The forced
            // run then gives exactly 3 lines: customer, VAT and product.
            args.Entete = false;

            Assert.False(Compta010.Run(args).IsError);
            Assert.Empty(File.ReadAllLines(Directory.GetFiles(dir).Single()));

            string dir2 = Compta010.NewFolder();
            args.URL = Compta010.Dossier(dir2);
            // Forcing uses the date range, which here covers only the sale's day.
            args.ForceExport = true;
            args.DateDeb = new DateTime(2026, 12, 10);
            args.DateFin = new DateTime(2026, 12, 10);
            Assert.False(Compta010.Run(args).IsError);
            Assert.Equal(3, File.ReadAllLines(Directory.GetFiles(dir2).Single()).Length);
        }

        // Without a journal code for the store the task stops in error and flags nothing.
        [Fact]
        public void SansCodeJournal_ErreurEtRienNestMarque()
        {
            Compta010.Seed(3, journalVentes: false);
            var args = Compta010.Args(3, JournauxCompta.VenteClient);
            args.URL = Compta010.Dossier(Compta010.NewFolder());

            var res = Compta010.Run(args);

            Assert.True(res.IsError);
            Assert.Contains("Le code journal n'existe pas", res.Message);
            Assert.False(Compta010.Comptabilisee(3));
        }

        // Without a product account the export stops on the product line.
        [Fact]
        public void SansCompteProduit_Erreur()
        {
            Compta010.Seed(4, compteProduit: false);
            var args = Compta010.Args(4, JournauxCompta.VenteClient);
            args.URL = Compta010.Dossier(Compta010.NewFolder());

            var res = Compta010.Run(args);

            Assert.True(res.IsError);
            Assert.Contains("Erreur sur le compte produit", res.Message);
            Assert.False(Compta010.Comptabilisee(4));
        }

        // EBP format: comma layout, line counter per entry, amount with its side D/C, currency.
        [Fact]
        public void FormatEBP()
        {
            Compta010.Seed(5);
            string dir = Compta010.NewFolder();
            var args = Compta010.Args(5, JournauxCompta.VenteClient);
            args.URL = Compta010.Dossier(dir);
            args.Format = FormatCompta.EBP;
            // ddMMyy turns 2026-12-10 into 101226, as the expected lines show.
            args.FormatDate = "ddMMyy";

            Assert.False(Compta010.Run(args).IsError);
            string[] lignes = File.ReadAllLines(Directory.GetFiles(dir).Single());
            Assert.Equal("Compteur ligne,Date,Journal,Compte,,Libellé,\"\",Montant,Sens,,Monnaies", lignes[0]);
            // Store code 900 + 5 = 905 appears in the entry label.
            Assert.StartsWith("1,101226,VTE,411000,,\"Magasin 905, Caisse 1, Débit 1001", lignes[1]);
            Assert.Contains(",120.00,D,,E,", lignes[1]);
            Assert.StartsWith("2,101226,VTE,445710,", lignes[2]);
            Assert.Contains(",20.00,C,,E,", lignes[2]);
            Assert.StartsWith("3,101226,VTE,707000,", lignes[3]);
        }

        // QuadraCOMPTA format: no header, fixed-width "M" records, amounts in cents.
        [Fact]
        public void FormatQuadraCOMPTA()
        {
            Compta010.Seed(6);
            string dir = Compta010.NewFolder();
            var args = Compta010.Args(6, JournauxCompta.VenteClient);
            args.URL = Compta010.Dossier(dir);
            args.Format = FormatCompta.QuadraCOMPTA;

            Assert.False(Compta010.Run(args).IsError);
            string[] lignes = File.ReadAllLines(Directory.GetFiles(dir).Single());
            Assert.Equal(3, lignes.Length);
            // Amounts are in cents after the side letter, zero-padded to 13 digits: 120.00 gives
            // D0000000012000 and 20.00 gives C0000000002000.
            Assert.StartsWith("M411000  VT000101226 " + new string(' ', 20) + "D0000000012000", lignes[0]);
            Assert.StartsWith("M445710  VT000101226 " + new string(' ', 20) + "C0000000002000", lignes[1]);
            Assert.Contains("EURVTE", lignes[2]);
        }

        // To a web address: the file is sent by PUT under its name.
        [Fact]
        public void EnvoiVersUneAdresseWeb()
        {
            Compta010.Seed(12);
            // Binding port 0 makes the system pick a free port. The listener is then stopped so
            // that HttpListener can take that port.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using (var http = new System.Net.HttpListener())
            {
                http.Prefixes.Add($"http://127.0.0.1:{port}/depot/");
                http.Start();
                string chemin = null, methode = null, corps = null;
                // Serves exactly one request in the background. It records the method, path and
                // body, and answers 201.
                var recu = System.Threading.Tasks.Task.Run(() =>
                {
                    var c = http.GetContext();
                    methode = c.Request.HttpMethod;
                    chemin = c.Request.Url.AbsolutePath;
                    using (var r = new StreamReader(c.Request.InputStream)) corps = r.ReadToEnd();
                    c.Response.StatusCode = 201;
                    c.Response.Close();
                });
                var args = Compta010.Args(12, JournauxCompta.VenteClient);
                // The URL has no trailing slash, yet the file is expected under /depot/ followed
                // by its own name.
                args.URL = new VNWURL($"http://127.0.0.1:{port}/depot");

                var res = Compta010.Run(args);

                Assert.False(res.IsError, res.Message);
                // Waits up to 10 seconds for the request handler to finish.
                Assert.True(recu.Wait(10000));
                Assert.Equal("PUT", methode);
                Assert.Matches(@"^/depot/Compta-\d{8}-\d{6}\.csv$", chemin);
                // The fourth field, npiece, is empty in the Normal format, hence the double
                // semicolon.
                Assert.Contains("VTE;2026-12-10;10;;Magasin 912, Caisse 1, Débit 1001", corps);
                Assert.True(Compta010.Comptabilisee(12));
            }
        }

        // By e-mail: the file goes as an attachment through the mail server (SMTP stand-in).
        [Fact]
        public void EnvoiParEmail()
        {
            Compta010.Seed(7);
            string boite = Compta010.NewFolder();
            // The script gets the mailbox folder and port 0. Its first line of standard output
            // gives the port it actually listens on.
            var psi = new ProcessStartInfo("python3", $"\"{Path.Combine(Compta010.RepoRoot(), "stubs", "smtp_server.py")}\" \"{boite}\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process smtp = Process.Start(psi))
            {
                try
                {
                    // ReadLine blocks until the script has printed its port, so the run never
                    // starts before the server is listening.
                    int port = int.Parse(smtp.StandardOutput.ReadLine().Trim());
                    var args = Compta010.Args(7, JournauxCompta.VenteClient);
                    args.URL = new VNWURL { Protocol = "smtp", Host = "127.0.0.1", Port = port };
                    args.EmailAddress = "compta@example.test";
                    args.EmailSubject = "Export du jour";

                    var res = Compta010.Run(args);

                    Assert.False(res.IsError, res.Message);
                    string mail = File.ReadAllText(Directory.GetFiles(boite).Single());
                    Assert.Contains("compta@example.test", mail);
                    Assert.Contains("Export du jour", mail);
                    Assert.Matches("Compta-\\d{8}-\\d{6}\\.csv", mail);
                    Assert.True(Compta010.Comptabilisee(7));
                }
                finally
                {
                    // The server process is killed in finally, so it does not outlive the test
                    // even when an assertion fails.
                    smtp.Kill();
                }
            }
        }
    }
}
