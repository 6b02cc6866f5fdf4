using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using norteRo.Metier.BaseSetup;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using WebServiceCore.SQL;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 006_norteRo: master data, VAT check, partner API reads (jobs N15, N16, N18).</summary>
    public class Part006Tests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 10);

        // N15: a collection is created, saved, read back by number, then deleted.
        [Fact]
        public void N15_Collection_CreeeRelueSupprimee()
        {
            string libelle = "col-" + Unique();
            var col = new MetierCollection();
            col.SetCollectionLibelle(libelle);
            col.SetCollectionDateDebut(new DateTime(2026, 3, 1));
            using (var ctx = Contexte())
                col.Sauvegarde(ctx);

            object no = TestDb.Scalar($"SELECT no_collection FROM collection WHERE libelle = '{libelle}'");
            Assert.NotNull(no);
            Assert.Equal(0L, Convert.ToInt64(no) % 16384);

            using (var ctx = Contexte())
            {
                var relue = MetierCollection.LoadFromCollection(ctx, Convert.ToString(no), null);
                Assert.Equal(libelle, relue.GetCollectionLibelle());
                Assert.Equal(new DateTime(2026, 3, 1), (DateTime)relue.GetCollectionDateDebut());
                relue.Delete(ctx);
            }
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM collection WHERE no_collection = {no}")));
        }

        // N15 rule: a collection without label and starting before 1900 is refused (codes 1 and
        // 2) and nothing is written.
        [Fact]
        public void N15_Collection_SansLibelleRefusee()
        {
            long avant = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM collection"));
            var col = new MetierCollection();
            col.SetCollectionDateDebut(new DateTime(1850, 1, 1));
            using (var ctx = Contexte())
            {
                Assert.Equal(new[] { 1, 2 }, col.ListCheckData(ctx).OrderBy(i => i).ToArray());
                Assert.Throws<CheckDataException>(() => col.Sauvegarde(ctx));
            }
            Assert.Equal(avant, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM collection")));
        }

        // N15 rule: a category label built from a date text (as the model import builds it): the
        // start entry is day, month, years back, years on, then the suffix.
        [Fact]
        public void N15_Categorie_LibelleAutomatique()
        {
            Assert.Equal("2024hiver", MetierCategorie.AutoLibelle(null, "280210HIVER", "Hiver 2024", @"Hiver (?<annee>[0-9]{4})"));
        }

        // N15: a company saved with its legal fields gets a legal revision (rev_entite) carrying
        // its name, and points at it.
        [Fact]
        public void N15_Societe_SauveeAvecSaRevisionLegale()
        {
            string nom = "soc " + Unique();
            var soc = new MetierSociete();
            soc.SetSocietesNom(nom);
            soc.SetSocietesNoPays(4 * 16384);
            soc.SetSocieteCodeFSoc("F" + Unique().Substring(0, 4));
            soc.SetSocietesDateExercice(new DateTime(2026, 12, 31));
            soc.SetSocietesSiret("123456789");
            soc.SetSocietesVille("Lyon");
            using (var ctx = Contexte())
                soc.Sauvegarde(ctx);

            object no = TestDb.Scalar($"SELECT no_societe FROM societe WHERE nom = '{nom}'");
            Assert.NotNull(no);
            object rev = TestDb.Scalar($"SELECT no_rev_entite FROM societe WHERE no_societe = {no}");
            Assert.NotNull(rev);
            Assert.Equal(nom, TestDb.Scalar($"SELECT raisonsociale FROM rev_entite WHERE no_rev_entite = {rev} AND no_societe = {no}"));
            Assert.Equal("lyon", TestDb.Scalar($"SELECT ville FROM rev_entite WHERE no_rev_entite = {rev}"));
        }

        // N16: VAT number check against the VIES stand-in: a registered number is valid (with
        // the registered name), an unknown one is not; a number of the wrong shape is refused
        // before any call.
        [Fact]
        public void N16_VerificationTVA_ParLeServiceVies()
        {
            string register = Path.GetTempFileName();
            File.WriteAllText(register, "FR40303265045;ACME SA;1 rue du Port 69001 Lyon\n");
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Part006Tests).Assembly.Location), "..", "..", "..", "stubs", "vies_server.py");
            var psi = new ProcessStartInfo("python3", $"\"{stub}\" \"{register}\" 0") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = Process.Start(psi))
            {
                try
                {
                    string port = server.StandardOutput.ReadLine();
                    Environment.SetEnvironmentVariable("POLARIS_VIES_URL", $"http://127.0.0.1:{port}/taxation_customs/vies/rest-api");

                    var ok = MetierSociete.Verification("FR40303265045", 1949696L);
                    Assert.True(ok.isValid);
                    Assert.Equal("ACME SA", ok.name);

                    Assert.False(MetierSociete.Verification("FR99999999999", 1949696L).isValid);
                    var forme = MetierSociete.Verification("FR12", 1949696L);
                    Assert.False(forme.isValid);
                    Assert.Null(forme.requestDate);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("POLARIS_VIES_URL", null);
                    server.Kill();
                }
            }
        }

        // N18: partner API read of sizes: LoadAsync pages the sizes by name, counting them.
        [Fact]
        public void N18_ApiRFIDTaille_LectureParPages()
        {
            string p = "T" + Unique().Substring(0, 5).ToUpper();
            foreach (string s in new[] { "A", "B", "C" })
                TestDb.Exec($"INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES (nextval('polaris_no'), '{p}{s}', 0)");

            PagedResult<MetierTaille.ApiRFIDTaille> page;
            using (var ctx = Contexte())
                page = MetierTaille.ApiRFIDTaille.LoadAsync(ctx, $"'{p}A','{p}B','{p}C'", null, new PagerConfig { Nb = 2 }).Result;
            Assert.Equal(new[] { p + "A", p + "B" }, page.Items.Select(t => t.Nom).ToArray());
            Assert.Equal(3L, page.TotalItems);
            Assert.True(page.HasMore);
        }
    }
}
