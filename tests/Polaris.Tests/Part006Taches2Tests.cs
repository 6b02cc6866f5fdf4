using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using norteRo.Metier.Client;
using norteRo.Utilitaire;
using PlugIns;
using Polaris;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Scheduled tasks and treatments of part 006 written in session 2 (helper tac): the automatic
    /// SMS and mailing (N5), the SMS returns (N13), the mailing campaigns (N21). Each starts the
    /// way the program starts it (the task by its label, the treatment by a daemon pass).
    /// </summary>
    public class Part006Taches2Tests
    {
        static long K(int n) => 60700000000L + n * 16384L;

        static RepEnvironment Programme()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            var traitements = PluginManager.Plugins.OfType<PluginTraitementsStock>().FirstOrDefault();
            if (traitements == null)
                PluginManager.Register(traitements = new PluginTraitementsStock());
            // The tasks of stock management are offered by the stock plug-in.
            if (!PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any())
                PluginManager.Register(new norteRo.PluginGestionStock());
            traitements.ApplyParams(env.UserParams);
            return env;
        }

        static void Args(string Libelle, string Xml)
        {
            using (var ctx = new ContexteMetier(null, RepEnvironment.Current))
                ctx.SendToReplicateur(new InstInsertToUpdateMagic("crontache", new[] { "libelle" }, new[] { new Field("libelle", Libelle), new Field("args", Xml) }));
        }

        /// <summary>Two members with a consent on the channel (1 courier, 3 SMS), one born today (jj1/mm1), one not.</summary>
        static void Membres(int Base, string Nom, int Canal = 1)
        {
            DateTime j = DateTime.Today, autre = DateTime.Today.AddDays(40);
            TestDb.Exec($@"
INSERT INTO clidiffusion (no_clidiffusion, canal) VALUES ({K(Base)}, {Canal});
INSERT INTO membre (no_membre, nom, prenom, tel1, tel2, jj1, mm1, quarantaine) VALUES
 ({K(Base + 1)}, '{Nom}', 'Anne', '0611223344', '', {j.Day}, {j.Month}, 0),
 ({K(Base + 2)}, '{Nom}', 'Paul', '0611223355', '', {autre.Day}, {autre.Month}, 0);
INSERT INTO clidiffusionlien (no_clidiffusionlien, no_clidiffusion, no_membre) VALUES
 ({K(Base + 3)}, {K(Base)}, {K(Base + 1)}), ({K(Base + 4)}, {K(Base)}, {K(Base + 2)});");
        }

        static string OptionsAnniversaire(bool AutoSMS, string Sms, bool TousLesClients = true)
        {
            var o = new SMSAutoOptions { TypeFiltre = 1, AutoSMS = AutoSMS, NJourA = 0 };
            o.MailingParams = new MetierMailing.MailingParams
            {
                AllClient = TousLesClients,
                Methods = new[] { AutoSMS ? MetierMailing.TypeEnvoi.SMS : MetierMailing.TypeEnvoi.ExportCourrier },
                Bons = new MetierMailing.InfoBon(),
                SmsMessage = Sms,
            };
            return o.ToXml();
        }

        // N5: the task makes today's mailing of the members whose first event date (jj1/mm1) is
        // today and who accept the courier: one mailing row, its members in mailingmembre.
        [Fact]
        public void N5_SMSEtMailingAutomatique_MailingDuJour()
        {
            var env = Programme();
            Membres(0, "N5Anniv");
            Args("SMS et Mailing automatique", OptionsAnniversaire(false, ""));
            var sortie = new StringWriter();
            int code = LigneDeCommande.Executer(new[] { "--tache", "SMS et Mailing automatique" }, sortie, env);
            Assert.True(code == 0, sortie.ToString());
            long mailing = Convert.ToInt64(TestDb.Scalar("SELECT max(no_mailing) FROM mailing WHERE libelle LIKE 'sms et mailing automatique généré le%'"));
            var membres = TestDb.Scalar($"SELECT string_agg(m.prenom, ',') FROM mailingmembre mm JOIN membre m USING (no_membre) WHERE mm.no_mailing = {mailing} AND m.nom = 'N5Anniv'");
            Assert.Equal("Anne", membres);
            Assert.Equal(DateTime.Today, Convert.ToDateTime(TestDb.Scalar($"SELECT date_exp FROM mailing WHERE no_mailing = {mailing}")));
            Assert.False((bool)TestDb.Scalar("SELECT erreur FROM crontache WHERE libelle = 'SMS et Mailing automatique'"));
        }
    
        // N5, behind the licence: the SMS step needs the SMS account of the licence (its customer
        // code); the unlicensed program has none, so the task stops before any campaign or
        // mailing, in error, with the reason.
        [Fact]
        public void N5_SMSAutomatique_SansLicencePasDeCompteSMS()
        {
            var env = Programme();
            Membres(10, "N5Sms", 3);
            Args("SMS et Mailing automatique", OptionsAnniversaire(true, "Joyeux anniversaire #Prenom# !"));
            string donnees = Path.Combine(Path.GetTempPath(), "polaris-sms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(donnees);
            File.WriteAllText(Path.Combine(donnees, "accounts.txt"), "CLIENT;secret;1000\n");
            var stub = Part006TachesTestsStubs.Start("sms_server.py", donnees, out string url);
            Environment.SetEnvironmentVariable("POLARIS_SMS_URL", url);
            try
            {
                var sortie = new StringWriter();
                LigneDeCommande.Executer(new[] { "--tache", "SMS et Mailing automatique" }, sortie, env);
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_SMS_URL", null);
                stub.Kill();
            }
            Assert.True((bool)TestDb.Scalar("SELECT erreur FROM crontache WHERE libelle = 'SMS et Mailing automatique'"));
            Assert.Contains("pas licencié", (string)TestDb.Scalar("SELECT message FROM crontache WHERE libelle = 'SMS et Mailing automatique'"));
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM mailingmembre WHERE no_membre = {K(11)}")));
            Assert.False(Directory.Exists(Path.Combine(donnees, "campaigns")) && Directory.GetFiles(Path.Combine(donnees, "campaigns")).Any());
            Assert.Equal("CLIENT;secret;1000", File.ReadAllText(Path.Combine(donnees, "accounts.txt")).Trim());
        }

        // N5 rule: with neither all customers nor a filter, nobody is selected: the task ends in
        // error and writes no mailing.
        [Fact]
        public void N5_SansSelection_Erreur()
        {
            var env = Programme();
            Args("SMS et Mailing automatique", OptionsAnniversaire(false, "", TousLesClients: false));
            long avant = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM mailing"));
            LigneDeCommande.Executer(new[] { "--tache", "SMS et Mailing automatique" }, new StringWriter(), env);
            Assert.True((bool)TestDb.Scalar("SELECT erreur FROM crontache WHERE libelle = 'SMS et Mailing automatique'"));
            Assert.Equal(avant, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM mailing")));
        }

        // N13, behind the licence: a daemon pass with an SMS provider set asks it for the STOP
        // answers; the unlicensed program has no SMS account: the treatment is reported in error and
        // the member keeps its SMS consent.
        [Fact]
        public void N13_RetoursSMS_SansLicence()
        {
            var env = Programme();
            Membres(20, "N13Stop", 3);
            string donnees = Path.Combine(Path.GetTempPath(), "polaris-sms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(donnees);
            File.WriteAllText(Path.Combine(donnees, "accounts.txt"), "CLIENT;secret;1000\n");
            File.WriteAllText(Path.Combine(donnees, "replies.txt"), "CLIENT;+33611223344;STOP\n");
            var stub = Part006TachesTestsStubs.Start("sms_server.py", donnees, out string url);
            Environment.SetEnvironmentVariable("POLARIS_SMS_URL", url);
            var sortie = new StringWriter();
            try
            {
                LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env, new Reglages { DemonTours = 1 });
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_SMS_URL", null);
                stub.Kill();
            }
            Assert.Contains("ERREUR Retours SMS", sortie.ToString());
            Assert.Contains("pas licencié", sortie.ToString());
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM clidiffusionlien WHERE no_clidiffusion = {K(20)}")));
            Assert.Contains("+33611223344", File.ReadAllText(Path.Combine(donnees, "replies.txt")));
        }

        // N21: a mailing campaign selects its customers through 008 filters (here the customer's
        // store) among those accepting its channel; taking a filter away and saving again takes its
        // customers out of the mailing.
        [Fact]
        public void N21_CampagneMailing_SelectionParFiltres()
        {
            var env = Programme();
            Filters.Extractor.ExtractCategory.BaseCachePath = Path.Combine(Path.GetTempPath(), "polaris-filtercache-n21-{0}.xml");
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({K(30)}, 721, 'Boutique N21'), ({K(31)}, 722, 'Autre N21');
INSERT INTO clidiffusion (no_clidiffusion, canal) VALUES ({K(32)}, 2);
INSERT INTO membre (no_membre, nom, prenom, no_magasin, quarantaine) VALUES
 ({K(33)}, 'N21', 'Lea', {K(30)}, 0), ({K(34)}, 'N21', 'Max', {K(31)}, 0), ({K(35)}, 'N21', 'Sans accord', {K(30)}, 0);
INSERT INTO clidiffusionlien (no_clidiffusionlien, no_clidiffusion, no_membre) VALUES ({K(36)}, {K(32)}, {K(33)}), ({K(37)}, {K(32)}, {K(34)});");
            string filtre = $"<filters quarantine=\"No\"><MagasinCli mode=\"Include\" MD=\"False\" CD=\"False\"><i>{K(30)}</i></MagasinCli></filters>";
            string filtre2 = $"<filters quarantine=\"No\"><MagasinCli mode=\"Include\" MD=\"False\" CD=\"False\"><i>{K(31)}</i></MagasinCli></filters>";
            long no;
            using (var ctx = new ContexteMetier(new TemplateObjet.ProgressTraitment(), env))
            {
                var m = new MetierMailing();
                m.SetMailingLibelle("Soldes N21");
                m.SetMailingDateExp(DateTime.Today);
                m.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.ExportEmail };
                m.GetMailingParams().Bons = new MetierMailing.InfoBon();
                m.GetMailingParams().Filters.Add(new MetierMailing.MailingFilter(true, filtre, "Boutique N21"));
                m.GetMailingParams().Filters.Add(new MetierMailing.MailingFilter(true, filtre2, "Autre N21"));
                m.Sauvegarde(ctx, true);
                no = m.GetMailingNoMailing().Value;
                Assert.Equal("Lea,Max", TestDb.Scalar($"SELECT string_agg(prenom, ',' ORDER BY prenom) FROM mailingmembre JOIN membre USING (no_membre) WHERE no_mailing = {no}"));

                var relu = MetierMailing.LoadMailing(ctx, no);
                relu.RemoveFilters(relu.GetMailingFilters().Single(f => f.Name == "Autre N21"));
                relu.Sauvegarde(ctx, true);
            }
            Assert.Equal("Lea", TestDb.Scalar($"SELECT string_agg(prenom, ',' ORDER BY prenom) FROM mailingmembre JOIN membre USING (no_membre) WHERE no_mailing = {no}"));
            Assert.Equal("soldes n21", TestDb.Scalar($"SELECT libelle FROM mailing WHERE no_mailing = {no}"));
        }

        // N21: a campaign with vouchers: each selected customer gets a mailing voucher (kind
        // MAILING) of the amount given, valid the days given from the send date, with its own
        // barcode, linked to his row of the mailing.
        [Fact]
        public void N21_CampagneMailing_BonsGeneres()
        {
            var env = Programme();
            Filters.Extractor.ExtractCategory.BaseCachePath = Path.Combine(Path.GetTempPath(), "polaris-filtercache-n21b-{0}.xml");
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({K(40)}, 731, 'Boutique N21b');
INSERT INTO clidiffusion (no_clidiffusion, canal) VALUES ({K(41)}, 2);
INSERT INTO membre (no_membre, nom, prenom, no_magasin, quarantaine) VALUES ({K(42)}, 'N21b', 'Ana', {K(40)}, 0), ({K(43)}, 'N21b', 'Bob', {K(40)}, 0);
INSERT INTO clidiffusionlien (no_clidiffusionlien, no_clidiffusion, no_membre) VALUES ({K(44)}, {K(41)}, {K(42)}), ({K(45)}, {K(41)}, {K(43)});");
            string filtre = $"<filters quarantine=\"No\"><MagasinCli mode=\"Include\" MD=\"False\" CD=\"False\"><i>{K(40)}</i></MagasinCli></filters>";
            long no;
            using (var ctx = new ContexteMetier(new TemplateObjet.ProgressTraitment(), env))
            {
                var m = new MetierMailing();
                m.SetMailingLibelle("Bons N21");
                m.SetMailingDateExp(new DateTime(2026, 9, 1));
                m.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.ExportEmail };
                m.GetMailingParams().Bons = new MetierMailing.InfoBon { GenerationBon = true, Type = MetierMailing.TypeDeBon.Fix, Montant = 7.5m, NoMonnaies = 16384, NJour = 30, DateValid = DateTime.MinValue };
                m.GetMailingParams().Filters.Add(new MetierMailing.MailingFilter(true, filtre, "Boutique N21b"));
                m.Sauvegarde(ctx, true);
                no = m.GetMailingNoMailing().Value;
                m.CalculBons(ctx);
            }
            Assert.Equal("Ana 7.5 11 2026-10-01,Bob 7.5 11 2026-10-01", TestDb.Scalar($@"SELECT string_agg(m.prenom || ' ' || trim(trailing '0' from b.montant::text) || ' ' || b.type_bon || ' ' || to_char(b.date_validite, 'YYYY-MM-DD'), ',' ORDER BY m.prenom)
FROM mailingmembre mm JOIN membre m USING (no_membre) JOIN bon b ON (b.no_bon = mm.no_bon) WHERE mm.no_mailing = {no}"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(DISTINCT c.code) FROM mailingmembre mm JOIN bon b ON (b.no_bon = mm.no_bon) JOIN code c ON (c.no_code = b.no_code) WHERE mm.no_mailing = {no}")));
        }

        // N21 rule: the SMS count of a message (the STOP notice added): 7-bit messages take 160
        // characters in one SMS, 153 a part beyond; one character outside the GSM alphabet makes
        // it 16-bit (70, then 67 a part).
        [Fact]
        public void N21_LongueurSMS()
        {
            Assert.Equal(1, MetierMailing.PointParSMS(new string('a', 149)));
            Assert.Equal(2, MetierMailing.PointParSMS(new string('a', 150)));
            Assert.Equal(1, MetierMailing.PointParSMS(new string('a', 59)));
            Assert.Equal(1, MetierMailing.PointParSMS(new string('a', 58) + "ç"));
            Assert.Equal(2, MetierMailing.PointParSMS(new string('a', 59) + "ç"));
            Assert.Equal(new[] { 'ç' }, MetierMailing.CollectIllegalCharsFor7bits("garçon").ToArray());
        }
    }

    /// <summary>Starts a stand-in of stubs/ on a free port.</summary>
    static class Part006TachesTestsStubs
    {
        public static System.Diagnostics.Process Start(string Script, string Arg, out string Url)
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
            var psi = new System.Diagnostics.ProcessStartInfo("python3", $"\"{Path.Combine(d.FullName, "stubs", Script)}\" \"{Arg}\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            var p = System.Diagnostics.Process.Start(psi);
            Url = "http://127.0.0.1:" + p.StandardOutput.ReadLine().Trim();
            return p;
        }
    }
}
