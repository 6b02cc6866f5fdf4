/*
 * Runs the four Jaldadex tasks by their labels against the test database, with a test plug-in that
 * registers the four task entries. Vente seeds a store with one sold article under keys built by
 * K. Lancer stores a task's arguments, sets that label's last successful run to three days ago and
 * executes the task. Each test then reads the CSV written to a temporary folder or queries the
 * ranking tables. Programme builds the environment, with the datevteeram parameter when one is
 * given, and the last test calls PremierJour directly to check how the first exported day is
 * picked.
 */
using System;
using System.IO;
using System.Linq;
using IOLicence;
using NetworkLayer.Utilitaires;
using Polaris.Taches;
using PlugIns;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using velleMex;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 011_velleMex: the tasks of the "jaldadex" plug-in (V2), each run by its label as
    /// --tache runs it.
    /// </summary>
    public class Part011Tests
    {
        /// <summary>
        /// Keys are 16384 apart from a fixed base, so K(21) = 110000000000 + 21 × 16384 =
        /// 110000344064. Vente uses offsets s*20+1 to s*20+10 and the ranking tests use 900, 901
        /// and 910, so rows from different tests in this file never share a key.
        /// </summary>
        static long K(int n) => 110000000000L + n * 16384L;

        /// <summary>
        /// The four entries of PlugInfosJaldadex.GetEntries (same labels, task classes and panels)
        /// while PlugIns.cs waits for TacheBrilatix (its file also holds the Brilatix plug-in).
        /// </summary>
        public class PluginJaldadexEssai : Plugin
        {
            protected override string GetName() => "essai-ralrifen-Jaldadex";

            /// <summary>
            /// All four entries share the menu path "Import - Export/Jaldadex" and the same rights;
            /// the Comarch and AKOLADE entries name the same arguments type.
            /// </summary>
            protected override PluginEntry[] GetEntries() => new PluginEntry[]
            {
                new PluginCronTache("Exportation format Jaldadex", typeof(TacheJaldadex), "Jaldadex.ArgsJaldadex, Jaldadex", "Import - Export/Jaldadex", CSTRights.IOLICENCE1 | CSTRights.CALCUL | CSTRights.MAJIMPBASE | CSTRights.INTERVENTION),
                new PluginCronTache("Importation Top des ventes", typeof(TacheJaldadexTopVente), "Jaldadex.ArgsJaldadexTopVente, Jaldadex", "Import - Export/Jaldadex", CSTRights.IOLICENCE1 | CSTRights.CALCUL | CSTRights.MAJIMPBASE | CSTRights.INTERVENTION),
                new PluginCronTache("Jaldadex Comarch", typeof(TacheComarch), "Jaldadex.ArgsComarch, Jaldadex", "Import - Export/Jaldadex", CSTRights.IOLICENCE1 | CSTRights.CALCUL | CSTRights.MAJIMPBASE | CSTRights.INTERVENTION),
                new PluginCronTache("Exportation Jaldadex AKOLADE", typeof(TacheJaldadexAKOLADE), "Jaldadex.ArgsComarch, Jaldadex", "Import - Export/Jaldadex", CSTRights.IOLICENCE1 | CSTRights.CALCUL | CSTRights.MAJIMPBASE | CSTRights.INTERVENTION),
            };
        }

        static RepEnvironment Programme(string DateVteEram = null)
        {
            // The plug-in is registered only when the first label is unknown, so repeated calls
            // register it once.
            if (PluginTaches.FindCronTache("Exportation format Jaldadex") == null)
                PluginManager.Register(new PluginJaldadexEssai());
            var valeurs = new ParamsValues(new ParamsSet());
            // When no value is passed, datevteeram stays unset, and PremierJour's last case relies
            // on that to fall back to yesterday.
            if (DateVteEram != null) valeurs.Stored["datevteeram"] = DateVteEram;
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0 };
            RepEnvironment.Current = env;
            return env;
        }

        static string Dossier()
        {
            string d = Path.Combine(Path.GetTempPath(), "polaris-jaldadex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Store s with one article (barcode, model, stock 7) sold once (2 x 30.00) on the day given.</summary>
        static void Vente(int s, DateTime jour)
        {
            // For store s the store code is 700+s and the barcode is "37000000" followed by s on
            // five digits (s = 1 gives 3700000000001). The article's stock column is 9, and the
            // one sale detail has quantity 2 and total 60, on till 1 with debit number 4242.
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom, quarantaine) VALUES ({K(s * 20 + 1)}, {700 + s}, 'Boutique {s}', 0);
INSERT INTO modele (no_modele, code_modele, libelle) VALUES ({K(s * 20 + 2)}, 'MOD{s}', 'Modèle {s}');
INSERT INTO critmod (no_critmod, no_modele, quarantaine) VALUES ({K(s * 20 + 3)}, {K(s * 20 + 2)}, 0);
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, stock) VALUES ({K(s * 20 + 4)}, {K(s * 20 + 3)}, {K(s * 20 + 1)}, {K(s * 20 + 9)}, 9);
INSERT INTO code (no_code, code, type, quarantaine) VALUES ({K(s * 20 + 5)}, '37000000{s:00000}', 0, 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille, quarantaine) VALUES ({K(s * 20 + 6)}, {K(s * 20 + 5)}, {K(s * 20 + 3)}, {K(s * 20 + 9)}, 0);
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte, quarantaine) VALUES ({K(s * 20 + 7)}, {K(s * 20 + 1)}, 1, '{jour:yyyy-MM-dd}', 0);
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, quarantaine) VALUES ({K(s * 20 + 8)}, {K(s * 20 + 7)}, 4242, 0);
INSERT INTO detvte (no_detvte, no_ligvte, no_article, code, qt_vte, pvt, quarantaine) VALUES ({K(s * 20 + 10)}, {K(s * 20 + 8)}, {K(s * 20 + 4)}, '37000000{s:00000}', 2, 60, 0);");
        }

        static CronTache.CronTacheRunOutArgs Lancer(RepEnvironment env, string Libelle, string Args)
        {
            // The arguments are stored first, then the label's crontache row is given a last
            // successful run three days back, so every test starts from the same known date.
            GestionTaches.EnregistrerArgs(env, Libelle, Args);
            // The last error-free run, three days ago.
            TestDb.Exec($"UPDATE crontache SET derniere_execution_ok = '{DateTime.Today.AddDays(-3):yyyy-MM-dd}' WHERE libelle = '{Libelle}'");
            return GestionTaches.Executer(env, Libelle);
        }

        // V2: "Exportation format Jaldadex" writes the sale lines since the date of the parameter
        // datevteeram into the folder chosen; a store not chosen is not exported.
        [Fact]
        public void V2_ExportationFormatJaldadex_VersUnDossier()
        {
            Vente(1, DateTime.Today.AddDays(-2));
            // Both stores sell two days ago, inside the window that opens three days ago, so only
            // the store list can keep store 2 out of the file.
            Vente(2, DateTime.Today.AddDays(-2));
            var env = Programme(DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"));
            string dir = Dossier();
            var args = new CronArgsJaldadex { URL = new VNWURL { Protocol = "file", Path = dir } };
            // Stores are chosen by their no_magasin key written as text, here K(21).
            args.ListMagasin.Add(K(1 * 20 + 1).ToString());
            var res = Lancer(env, "Exportation format Jaldadex", args.ToXml());
            Assert.False(res.IsError, res.Message);
            string fichier = Path.Combine(dir, "Jaldadex-Ventes-" + DateTime.Today.ToString("yyyyMMdd") + ".csv");
            string[] lignes = File.ReadAllLines(fichier);
            // The fields are store code, sale day, till, debit number, barcode, model, quantity
            // and total with two decimals.
            Assert.Equal(new[] { $"701;{DateTime.Today.AddDays(-2):yyyy-MM-dd};1;4242;3700000000001;MOD1;2;60.00" }, lignes);
        }

        // V2: "Importation Top des ventes" makes the newest ranking file of the folder the only
        // ranking (the former is deleted); a header line is skipped.
        [Fact]
        public void V2_ImportationTopDesVentes_RemplaceLeClassement()
        {
            var env = Programme();
            // Seeds a previous ranking under key K(900) with one line; the import must replace it.
            TestDb.Exec($"INSERT INTO topventeent (no_topventeent, date, libelle, quarantaine) VALUES ({K(900)}, now(), 'ancien', 0); INSERT INTO topvente (no_topvente, no_topventeent, position, description) VALUES ({K(901)}, {K(900)}, 1, 'ancien');");
            string dir = Dossier();
            // A header line and two ranking lines in mixed case.
            File.WriteAllText(Path.Combine(dir, "top-semaine.csv"), "position;description;info1;info2\n1;Robe Lin;MOD1;Rouge\n2;Jean Slim;MOD2;Bleu\n");
            // The mask "top*.csv" matches the file, Libelle names the new ranking, and
            // DeleteServeur removes the file once it is imported.
            var args = new CronArgsJaldadexTopVente { URL = new VNWURL { Protocol = "file", Path = dir }, NomFichier = "top*.csv", Libelle = "Semaine", DeleteServeur = true };
            var res = Lancer(env, "Importation Top des ventes", args.ToXml());
            Assert.False(res.IsError, res.Message);
            // The old ranking's header row no longer exists.
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM topventeent WHERE no_topventeent = {K(900)}")));
            // Description, info1 and info2 are stored in lower case: "Robe Lin" becomes "robe
            // lin".
            Assert.Equal("robe lin|mod1|rouge", TestDb.Scalar("SELECT description || '|' || info1 || '|' || info2 FROM topvente t JOIN topventeent e USING (no_topventeent) WHERE e.libelle = 'Semaine' AND t.position = 1"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM topvente t JOIN topventeent e USING (no_topventeent) WHERE e.libelle = 'Semaine'")));
            Assert.False(File.Exists(Path.Combine(dir, "top-semaine.csv")));
        }

        // A ranking line whose position is not a number stops the import: the former ranking stays.
        [Fact]
        public void V2_ImportationTopDesVentes_LigneInvalide_RienNestRemplace()
        {
            var env = Programme();
            TestDb.Exec($"INSERT INTO topventeent (no_topventeent, date, libelle, quarantaine) VALUES ({K(910)}, now(), 'garde', 0);");
            string dir = Dossier();
            // No header here; the second line's position is the word "deux", not a number.
            File.WriteAllText(Path.Combine(dir, "top.csv"), "1;Robe;a;b\ndeux;Jean;c;d\n");
            // DeleteServeur is not set in these arguments.
            var res = Lancer(env, "Importation Top des ventes", new CronArgsJaldadexTopVente { URL = new VNWURL { Protocol = "file", Path = dir }, NomFichier = "top.csv" }.ToXml());
            Assert.True(res.IsError);
            // The ranking header K(910) is still there after the failed run.
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM topventeent WHERE no_topventeent = {K(910)}")));
            Assert.True(File.Exists(Path.Combine(dir, "top.csv")));
        }

        // V2: "Jaldadex Comarch" writes the stock of each barcode of the chosen stores (9 less the
        // sale of 2).
        [Fact]
        public void V2_JaldadexComarch_StocksParCodeBarre()
        {
            // No datevteeram is set; the sale is from yesterday.
            Vente(3, DateTime.Today.AddDays(-1));
            var env = Programme();
            string dir = Dossier();
            var args = new CronArgsJaldadex { URL = new VNWURL { Protocol = "file", Path = dir } };
            args.ListMagasin.Add(K(3 * 20 + 1).ToString());
            var res = Lancer(env, "Jaldadex Comarch", args.ToXml());
            Assert.False(res.IsError, res.Message);
            // 7 is the stock column's 9 less the 2 sold; the fields are store code, barcode, model
            // and stock.
            Assert.Equal(new[] { "703;3700000000003;MOD3;7" }, File.ReadAllLines(Path.Combine(dir, "Comarch-Stock-" + DateTime.Today.ToString("yyyyMMdd") + ".csv")));
        }

        // V2: "Exportation Jaldadex AKOLADE" sums the sales by store, day and barcode.
        [Fact]
        public void V2_ExportationAkolade_VentesParJourEtCode()
        {
            Vente(4, DateTime.Today.AddDays(-1));
            // datevteeram is yesterday, the day of the sale.
            var env = Programme(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            string dir = Dossier();
            var args = new CronArgsJaldadex { URL = new VNWURL { Protocol = "file", Path = dir } };
            args.ListMagasin.Add(K(4 * 20 + 1).ToString());
            var res = Lancer(env, "Exportation Jaldadex AKOLADE", args.ToXml());
            Assert.False(res.IsError, res.Message);
            // Unlike the Jaldadex sales export, the day is written as yyyyMMdd; quantity and total
            // are summed per store, day and barcode, from a single sale here.
            Assert.Equal(new[] { $"704;{DateTime.Today.AddDays(-1):yyyyMMdd};3700000000004;2;60.00" }, File.ReadAllLines(Path.Combine(dir, "AKOLADE-Ventes-" + DateTime.Today.ToString("yyyyMMdd") + ".csv")));
        }

        // The first day exported: the day of the last run without error, or datevteeram when it
        // is later; yesterday when neither is known.
        [Fact]
        public void V2_PremierJour_DernierPassageOuDateVteEram()
        {
            // The parameter datevteeram is set for the first three checks.
            var env = Programme("2026-11-20");
            using (var ctx = new ContexteMetier(new TemplateObjet.ProgressTraitment(), env))
            {
                // With no known last run (MinValue), the parameter's day is returned.
                Assert.Equal(new DateTime(2026, 11, 20), TacheJaldadex.PremierJour(ctx, DateTime.MinValue));
                // A last run later than the parameter wins, and its time of day is dropped.
                Assert.Equal(new DateTime(2026, 11, 25), TacheJaldadex.PremierJour(ctx, new DateTime(2026, 11, 25, 10, 0, 0)));
                // A last run earlier than the parameter gives way to the parameter's day.
                Assert.Equal(new DateTime(2026, 11, 20), TacheJaldadex.PremierJour(ctx, new DateTime(2026, 11, 2)));
            }
            // Without the parameter and without a last run, the first day is yesterday.
            var sans = Programme();
            using (var ctx = new ContexteMetier(new TemplateObjet.ProgressTraitment(), sans))
                Assert.Equal(DateTime.Today.AddDays(-1), TacheJaldadex.PremierJour(ctx, DateTime.MinValue));
        }
    }
}
