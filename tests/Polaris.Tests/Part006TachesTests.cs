using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using IOLicence;
using LoadResources;
using norteRo.StockMini;
using norteRo.Utilitaire;
using Polaris;
using Polaris.Taches;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Scheduled tasks and periodic treatments of part 006 (jobs N2-N13), each started the way the
    /// program starts it: the task by its label (--tache), the treatments by a daemon pass (--daemon).
    /// </summary>
    public class Part006TachesTests
    {
        static long K(int n) => 60600000000L + n * 16384L;

        static RepEnvironment Environnement()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return env;
        }

        static RepEnvironment Programme()
        {
            var env = Environnement();
            // The loader hands each plug-in its parameters: PluginTraitementsStock inscribes its
            // periodic treatments then; the stock plug-in offers the tasks.
            var traitements = PluginManager.Plugins.OfType<PluginTraitementsStock>().FirstOrDefault();
            if (traitements == null)
                PluginManager.Register(traitements = new PluginTraitementsStock());
            // The tasks of stock management are offered by the stock plug-in.
            if (!PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any())
                PluginManager.Register(new norteRo.PluginGestionStock());
            traitements.ApplyParams(env.UserParams);
            return env;
        }

        static string RepoRoot()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
            return d?.FullName;
        }

        static Process StartStub(string script, string arg, out string url)
        {
            var psi = new ProcessStartInfo("python3", $"\"{Path.Combine(RepoRoot(), "stubs", script)}\" \"{arg}\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            Process p = Process.Start(psi);
            url = "http://127.0.0.1:" + p.StandardOutput.ReadLine().Trim();
            return p;
        }

        // N3: the task geocodes the towns without coordinates through the geocoding service; a
        // town the service does not know keeps 0,0 (tried again next time).
        [Fact]
        public void N3_LocalisationDeVilles_ParLeServiceDeGeocodage()
        {
            var env = Programme();
            TestDb.Exec($@"
INSERT INTO pays (no_pays, pays, codeiso) VALUES ({K(1)}, 'France', 'FR');
INSERT INTO code_postal (no_code_postal, code_poste, ville, no_pays, lat, lng) VALUES
 ({K(2)}, '42000', 'St Etienne', {K(1)}, 0, 0),
 ({K(3)}, '29999', 'Nulle-Part', {K(1)}, 0, 0);");
            string gazetteer = Path.GetTempFileName();
            File.WriteAllText(gazetteer, "42000;Saint-Étienne;FR;45.4397;4.3872\n75001;Paris;FR;48.8606;2.3376\n");
            Process stub = StartStub("geocoding_server.py", gazetteer, out string url);
            Environment.SetEnvironmentVariable("POLARIS_GEOCODING_URL", url);
            try
            {
                var sortie = new StringWriter();
                int code = LigneDeCommande.Executer(new[] { "--tache", "Localisation de villes" }, sortie, env);
                Assert.Equal(0, code);
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_GEOCODING_URL", null);
                stub.Kill();
            }
            Assert.Equal(45.4397, Convert.ToDouble(TestDb.Scalar($"SELECT lat FROM code_postal WHERE no_code_postal = {K(2)}")), 4);
            Assert.Equal(4.3872, Convert.ToDouble(TestDb.Scalar($"SELECT lng FROM code_postal WHERE no_code_postal = {K(2)}")), 4);
            Assert.Equal(0.0, Convert.ToDouble(TestDb.Scalar($"SELECT lat FROM code_postal WHERE no_code_postal = {K(3)}")));
            Assert.False((bool)TestDb.Scalar("SELECT erreur FROM crontache WHERE libelle = 'Localisation de villes'"));
        }

        // N12: a daemon pass builds and refreshes the showroom statistics views: the stock value of
        // an article is its stock times its average cost, by store and collection (counted once
        // however many movement lines carry the article).
        [Fact]
        public void N12_VuesShowroom_ParUnPassageDuDemon()
        {
            var env = Programme();
            TestDb.Exec($@"
INSERT INTO collection (no_collection) VALUES ({K(10)});
INSERT INTO classification (no_classification, no_classificationlien) VALUES ({K(11)}, {K(11)});
INSERT INTO modele (no_modele, no_classification, no_marque) VALUES ({K(12)}, {K(11)}, {K(13)});
INSERT INTO critmod (no_critmod, no_modele, no_saison, quarantaine) VALUES ({K(14)}, {K(12)}, 16384, 0);
INSERT INTO article (no_article, no_critmod, no_magasin, stock, pamp) VALUES ({K(15)}, {K(14)}, {K(16)}, 4, 12.5);
INSERT INTO entmvt (no_entmvt, no_collection, quarantaine, annulation, maj, flag_type) VALUES ({K(17)}, {K(10)}, 0, false, 2, 1);
INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, qt_liv) VALUES ({K(18)}, {K(17)}, {K(14)}, 3), ({K(19)}, {K(17)}, {K(14)}, 0);");
            var sortie = new StringWriter();
            LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env, new Reglages { DemonTours = 1 });
            Assert.Contains("Vues matérialisées showroom", sortie.ToString());
            Assert.DoesNotContain("ERREUR Vues matérialisées showroom", sortie.ToString());
            Assert.Equal(50m, Convert.ToDecimal(TestDb.Scalar($"SELECT pastock FROM showroom_hierarchie_stock WHERE no_magasin = {K(16)} AND no_collection = {K(10)}")));
            Assert.Equal(3m, Convert.ToDecimal(TestDb.Scalar($"SELECT qt_liv FROM showroom_commande_n_liv WHERE no_marque = {K(13)} AND no_collection = {K(10)}")));
        }

        // N10: the daemon scans the stock alerts once every IntervalleVerifAlertesStock ticks: an article of the alert's stores that sold
        // more than the alert's share of its stock is recorded in alerte_article, and the alert
        // list is mailed to the profiles subscribed to the alerts.
        [Fact]
        public void N10_AlertesDeStock_ParUnPassageDuDemon()
        {
            var env = Programme();
            ((ParamsValues)env.UserParams).SetStored(new System.Collections.Generic.Dictionary<string, string> { { "IntervalleVerifAlertesStock", "3" } });
            // The filter catalogue, as the program builds it on the applied parameters.
            Filters.Extractor.ExtractCategory.BaseCachePath = Path.Combine(Path.GetTempPath(), "polaris-filtercache-n10-{0}.xml");
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            string filtre = $"<filters quarantine=\"No\"><Magasin mode=\"Include\" MD=\"False\" CD=\"False\"><i>{K(20)}</i></Magasin></filters>";
            string valeur = new ParamsAlerte { Coefficient = 0.5m, TypeAlerte = (int)TypeAlerte.PourcentVentesStock }.ToXml();
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({K(20)}, 610, 'Boutique N10');
INSERT INTO modele (no_modele, code_modele) VALUES ({K(21)}, 'M-N10');
INSERT INTO critmod (no_critmod, no_modele, quarantaine) VALUES ({K(22)}, {K(21)}, 0);
INSERT INTO libtaille (no_libtaille, libelle) VALUES ({K(23)}, 'T40');
INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, stock) VALUES ({K(24)}, {K(22)}, {K(23)}, {K(20)}, 4);
INSERT INTO detvte (no_detvte, no_article, qt_vte, maj, date_vte) VALUES ({K(25)}, {K(24)}, 6, 2, now());
INSERT INTO alerte (no_alerte, date, filtre, nb_jours, type_alerte, valeur, libelle, quarantaine)
  VALUES ({K(26)}, current_date - 1, '{filtre}', 30, 0, '{valeur.Replace("'", "''")}', 'Rupture N10', 0);
INSERT INTO profil (no_profil, mail) VALUES ({K(27)}, 'stock@boutique.test');
INSERT INTO profil_infosyst (no_profil_infosyst, no_profil, type_info) VALUES ({K(28)}, {K(27)}, 1);");
            string dir = Path.Combine(Path.GetTempPath(), "polaris-n10-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process smtp = StartStub("smtp_server.py", dir, out string url);
            Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", new Uri(url).Port.ToString());
            var sortie = new StringWriter();
            try
            {
                LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env, new Reglages { DemonTours = 2, DemonIntervalle = 0 });
                Assert.Null(TestDb.Scalar($"SELECT enalerte FROM alerte_article WHERE no_alerte = {K(26)}"));
                LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env, new Reglages { DemonTours = 1 });
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", null);
                Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", null);
                smtp.Kill();
            }
            Assert.Contains("Alertes de stock", sortie.ToString());
            Assert.DoesNotContain("ERREUR Alertes de stock", sortie.ToString());
            Assert.Equal(true, TestDb.Scalar($"SELECT enalerte FROM alerte_article WHERE no_alerte = {K(26)} AND no_article = {K(24)}"));
            string eml = File.ReadAllText(Directory.GetFiles(dir).Single());
            Assert.Contains("stock@boutique.test", eml);
            string corps = eml.Substring(eml.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4);
            if (eml.IndexOf("base64", StringComparison.OrdinalIgnoreCase) >= 0)
                corps = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(corps.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))));
            Assert.Contains("Rupture N10", corps);
            Assert.Contains("M-N10", corps);
            Assert.Contains("Boutique N10", corps);
        }

        // N9 (from the tasks screen, with its settings control): the task merges the customers that
        // share an e-mail address: one is kept, the sales of the other now point at it, it takes the
        // phones it lacked, and the other goes to quarantine. Which one is kept is not asserted: the
        // query orders by household date inside a subquery, but PostgreSQL's sort for GROUP BY mail
        // is not stable, so array_accum's order (and the direction) flips once other members exist.
        [Fact]
        public void N9_FusionDeClients_ParEmail()
        {
            var env = Programme();
            TestDb.Exec($@"
INSERT INTO familleclient (no_familleclient, date_create) VALUES ({K(33)}, '2026-11-01'), ({K(34)}, '2025-03-01');
INSERT INTO membre (no_membre, nom, prenom, mail, tel1, tel2, no_familleclient, quarantaine) VALUES
 ({K(30)}, 'Dupont', 'Marie', 'marie.dupont@exemple.fr', '', '0240112233', {K(33)}, 0),
 ({K(31)}, 'DUPONT', 'Marie', 'marie.dupont@exemple.fr', '0611223344', '', {K(34)}, 0);
INSERT INTO entvte (no_entvte, no_membre, quarantaine) VALUES ({K(32)}, {K(31)}, 0), ({K(35)}, {K(30)}, 0);");
            // From the tasks screen: its settings control (CronDesigner ArgsFusion), saved, then run.
            using (var w = new TachesWindow(env))
            {
                w.Show();
                w.Choisir("Fusion de clients(obsolète)");
                var reglage = Assert.IsType<CronDesigner.CronTabConfControls.ArgsFusion>(w.Controle);
                reglage.Email.Checked = true;
                w.Enregistrer();
                Assert.True(torbeZo.CronArgsFusion.LoadFromXML(GestionTaches.LireArgs(env, "Fusion de clients(obsolète)")).Email);
                w.ExecuterMaintenant();
                Assert.False((bool)TestDb.Scalar("SELECT erreur FROM crontache WHERE libelle = 'Fusion de clients(obsolète)'"), w.Message);
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM membre WHERE no_membre IN ({K(30)}, {K(31)}) AND quarantaine = 1")));
            long garde = Convert.ToInt64(TestDb.Scalar($"SELECT no_membre FROM membre WHERE no_membre IN ({K(30)}, {K(31)}) AND quarantaine = 0"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM entvte WHERE no_entvte IN ({K(32)}, {K(35)}) AND no_membre = {garde}")));
            Assert.Equal("0611223344 0240112233", TestDb.Scalar($"SELECT tel1 || ' ' || tel2 FROM membre WHERE no_membre = {garde}"));
        }

        // The daemon ticks: a task made active from the tasks screen, every 24 hours from the next
        // tick, runs at the first tick and not at the second; its next run is a day later.
        [Fact]
        public void Demon_TacheDue_UneFoisJusquaSaProchaineExecution()
        {
            var env = Programme();
            using (var w = new TachesWindow(env))
            {
                w.Show();
                w.Choisir("Fusion de clients(obsolète)");
                w.Actif.Checked = true;
                w.Periodicite.Value = 24;
                w.Prochaine.Checked = false;
                w.Enregistrer();
            }
            var sortie = new StringWriter();
            LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env, new Reglages { DemonTours = 2, DemonIntervalle = 0 });
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(sortie.ToString(), "Fusion de clients"));
            Assert.InRange((DateTime)TestDb.Scalar("SELECT prochaine_execution FROM crontache WHERE libelle = 'Fusion de clients(obsolète)'"), DateTime.Now.AddHours(23), DateTime.Now.AddHours(24));
        }
    }
}
