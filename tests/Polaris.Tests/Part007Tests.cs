using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AvForm;
using Clients;
using IOLicence;
using LienSGBDM;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 007_Clients: member create/edit (C1), duplicate check with supervisor unlock (C2),
    /// card print after creation (C3). The member panel is opened as the sale screen opens it
    /// (F3: new MembreModif, SetBrowseContext(family), CreateRecordWindow, LoadData("")).
    /// </summary>
    public class Part007Tests : IDisposable
    {
        // The panel's own code drops its front-end contexts without Dispose (they give their
        // connection back when collected): collect them so that the pool is whole again.
        public void Dispose()
        {
            foreach (var f in Application.OpenForms.OfType<Form>().ToList()) f.Dispose();
            for (int i = 0; i < 3; i++) { GC.Collect(); GC.WaitForPendingFinalizers(); }
        }

        public static long K(int n) => 7000000000L + n * 16384L;

        static readonly object Verrou = new object();
        static bool _Pret;

        static void Preparer()
        {
            lock (Verrou)
            {
                var env = new RepEnvironment(TestDb.Pool, null);
                RepEnvironment.Current = env;
                if (!_Pret)
                {
                    TestDb.Exec($@"
INSERT INTO typecarte (no_typecarte, libelle) VALUES ({K(1)}, 'Carte or') ON CONFLICT DO NOTHING;
INSERT INTO familleclient (no_familleclient) VALUES ({K(2)}) ON CONFLICT DO NOTHING;
INSERT INTO profil (no_profil, nom) VALUES ({K(3)}, 'Superviseurs') ON CONFLICT DO NOTHING;
INSERT INTO profil_droit (no_profil, droit) VALUES ({K(3)}, 'OptionDuplicata'), ({K(3)}, 'ChgAnniversaireCli') ON CONFLICT DO NOTHING;
INSERT INTO utilisateur (no_utilisateur, login, nom, no_profil) VALUES ({K(4)}, 'chef007', 'Chef', {K(3)}) ON CONFLICT DO NOTHING;");
                    _Pret = true;
                }
            }
            var p = new ParamsValues(new ParamsSet());
            p.SetStored(new System.Collections.Generic.Dictionary<string, string>
            {
                ["ParamsCarteDefaut"] = K(1).ToString(),
                ["ParamsIdentDefaut"] = "Mr;Mme;Mlle",
                ["ParamsIdentLibre"] = "1",
                ["EvtClient1"] = "Mariage",
                ["AutorisationRGPDCritere3"] = "0",
            });
            Parametre.CurrentUser.Init(p, "test007");
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.ListCarte);
            ImpressionDirect.ParamIDirect.OptionIDirect.EltronAutoCli = false;
            AvControl.VBVerrouNext.DemandeSuperviseur = (f, d) => null;
        }

        static string U() => Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();

        static T Ctl<T>(Control Racine, string Nom) where T : Control
            => (T)Racine.Controls.Find(Nom, true).First();

        static void Evenement(MembreModif m, string Methode)
            => typeof(MembreModif).GetMethod(Methode, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, new object[] { m, EventArgs.Empty });

        static void Pomper()
        {
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>Opens the member panel for a new member of the test family, as F3 does.</summary>
        static (MembreModif, VForm) Ouvrir()
        {
            var m = new MembreModif();
            ((IBrowseRecordFormTemplate)m).SetBrowseContext(K(2).ToString());
            VForm f = m.CreateRecordWindow(null);
            f.Show();
            m.LoadData("");
            return (m, f);
        }

        static void Saisir(MembreModif m, string Ident, string Nom, string Prenom)
        {
            Ctl<ComboBox>(m, "vTextBoxIdent").Text = Ident;
            Evenement(m, "vTextBoxIdent_Leave");
            Ctl<TextBox>(m, "vTextBoxNom").Text = Nom;
            Ctl<TextBox>(m, "vTextBoxPrenom").Text = Prenom;
        }

        // C1: a member typed in the panel is written to membre with his first card; the title
        // gives the sex, the names are capitalised, the second event year goes to aa2.
        [Fact]
        public void C1_MembreModif_CreeUnMembre()
        {
            Preparer();
            string nom = "dupont" + U().ToLower();
            var (m, f) = Ouvrir();
            using (f)
            {
                Assert.True(Ctl<RadioButton>(m, "vRadioButtonInconnu").Checked);
                Saisir(m, "mme", nom, "  jean-marc de la");
                Assert.True(Ctl<RadioButton>(m, "vRadioButtonFemme").Checked);
                Assert.Equal(nom.ToUpper(), Ctl<TextBox>(m, "vTextBoxNom").Text);
                Assert.Equal("Jean-Marc De La", Ctl<TextBox>(m, "vTextBoxPrenom").Text);
                Ctl<NumericUpDown>(m, "vNumericUpDownAA2").Value = 2001;
                Assert.False(Ctl<NumericUpDown>(m, "vNumericUpDownCrit3").Enabled);
                m.Valider();
                Assert.True(m.GetIfRecordValidated());
            }
            long no = Convert.ToInt64(m.GetActiveReference());
            Assert.Equal(nom.ToUpper(), TestDb.Scalar($"SELECT nom FROM membre WHERE no_membre = {no}"));
            Assert.Equal((int)Sexe.Femme, Convert.ToInt32(TestDb.Scalar($"SELECT sexe FROM membre WHERE no_membre = {no}")));
            Assert.Equal(2001, Convert.ToInt32(TestDb.Scalar($"SELECT aa2 FROM membre WHERE no_membre = {no}")));
            Assert.Equal(K(2), Convert.ToInt64(TestDb.Scalar($"SELECT no_familleclient FROM membre WHERE no_membre = {no}")));
            Assert.Equal(K(1), Convert.ToInt64(TestDb.Scalar($"SELECT no_typecarte FROM carte WHERE no_membre = {no}")));
        }

        // A birth day typed in its box and left by Tab is saved, and the age is
        // computed from it when the month is chosen.
        [Fact]
        public void C1_JourTapePuisTab_EnregistreEtAgeCalcule()
        {
            Preparer();
            string nom = "JOUR" + U();
            var (m, f) = Ouvrir();
            using (f)
            {
                Saisir(m, "Mr", nom, "luc");
                Ctl<NumericUpDown>(m, "vNumericUpDownAA1").Value = 1990;
                var jj = Ctl<NumericUpDown>(m, "vNumericUpDownJJ1");
                f.ActiveControl = jj;
                jj.Text = "5";
                Part002Tests.Appel(f, "ProcessDialogKey", Keys.Tab);
                Ctl<AvTextBox.AvComboMonth>(m, "avComboMonthMM1").Value = 3;
                int age = DateTime.Today.Year - 1990 - (DateTime.Today < new DateTime(DateTime.Today.Year, 3, 5) ? 1 : 0);
                Assert.Equal(age, (int)Ctl<NumericUpDown>(m, "vNumericUpDownAge").Value);
                m.Valider();
            }
            Assert.Equal(5, Convert.ToInt32(TestDb.Scalar($"SELECT jj1 FROM membre WHERE nom = '{nom}'")));
        }

        // C2: a homonym opens SelectionClient with the candidate; choosing to create anyway
        // needs a supervisor holding OptionDuplicata; with him the member is written.
        [Fact]
        public void C2_Homonyme_SelectionPuisDeverrouillageSuperviseur()
        {
            Preparer();
            string nom = "HOMO" + U();
            TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, no_familleclient) VALUES ({K(10) + DateTime.Now.Ticks % 16384}, '{nom}', 'Paul', {K(2)})");
            string demande = null;
            AvControl.VBVerrouNext.DemandeSuperviseur = (fen, d) => { demande = d.ToString(); return "chef007"; };
            var (m, f) = Ouvrir();
            using (f)
            {
                Saisir(m, "Mr", nom, "paul");
                m.Valider();
                Assert.False(m.GetIfRecordValidated());
                Pomper();
                var sel = Application.OpenForms.OfType<Clients.Carte.SelectionClient>().Single();
                var liste = Ctl<Browse.Browse>(sel, "browse1");
                Assert.Equal(1, liste.Lignes.Count);
                Assert.Equal(nom, liste.Lignes[0].data[1].donnee);
                Ctl<Button>(sel, "vButtonCreer").PerformClick();
                Pomper();
            }
            Assert.Equal("OptionDuplicata", demande);
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM membre WHERE nom = '{nom}'")));
        }

        // Refused unlock: nobody unlocks, the homonym is not written.
        [Fact]
        public void C2_Homonyme_SansSuperviseur_RienNEstEcrit()
        {
            Preparer();
            string nom = "REFU" + U();
            TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, no_familleclient) VALUES ({K(20) + DateTime.Now.Ticks % 16384}, '{nom}', 'Eve', {K(2)})");
            var (m, f) = Ouvrir();
            using (f)
            {
                Saisir(m, "Mme", nom, "eve");
                m.Valider();
                Pomper();
                var sel = Application.OpenForms.OfType<Clients.Carte.SelectionClient>().Single();
                Ctl<Button>(sel, "vButtonCreer").PerformClick();
                Pomper();
                Assert.False(m.GetIfRecordValidated());
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM membre WHERE nom = '{nom}'")));
        }

        // C3: with the automatic card print set on the parameters screen (page "Imprimantes"),
        // the new member's card goes to the card printer port (here a file standing for the
        // printer): EPL text with the card's code (type 7, its number) and its barcode.
        [Fact]
        public void C3_CarteImpriméeApresCreation()
        {
            string port = ImpressionAuto();
            string nom = "CARTE" + U();
            var (m, f) = Ouvrir();
            using (f)
            {
                Saisir(m, "Mr", nom, "luc");
                m.Valider();
                Pomper();
            }
            long carte = Convert.ToInt64(TestDb.Scalar($"SELECT c.no_carte FROM carte c JOIN membre m USING (no_membre) WHERE m.nom = '{nom}'"));
            string epl = File.ReadAllText(port);
            Assert.Contains("A40,110,0,3,1,1,N,\"Mr " + nom + " Luc\"", epl);
            Assert.Contains("B40,230,0,1,3,6,100,N,\"" + carte + "\"", epl);
            Assert.Equal(carte.ToString(), TestDb.Scalar($"SELECT co.code FROM codecarte JOIN code co USING (no_code) WHERE no_carte = {carte} AND co.type = 7"));
            Assert.Contains("\"Carte or\"", epl);
            Assert.EndsWith("P1\n", epl);
        }

        // A homonym created anyway (a supervisor unlocks) has his card printed too.
        [Fact]
        public void C3_CarteImpriméeApresHomonymeForce()
        {
            string port = ImpressionAuto();
            string nom = "HOMC" + U();
            TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, no_familleclient) VALUES ({K(50) + DateTime.Now.Ticks % 16384}, '{nom}', 'Paul', {K(2)})");
            AvControl.VBVerrouNext.DemandeSuperviseur = (fen, d) => "chef007";
            var (m, f) = Ouvrir();
            using (f)
            {
                Saisir(m, "Mr", nom, "paul");
                m.Valider();
                Pomper();
                Ctl<Button>(Application.OpenForms.OfType<Clients.Carte.SelectionClient>().Single(), "vButtonCreer").PerformClick();
                Pomper();
            }
            long carte = Convert.ToInt64(TestDb.Scalar($"SELECT c.no_carte FROM carte c JOIN membre m USING (no_membre) WHERE m.nom = '{nom}'"));
            Assert.Contains("B40,230,0,1,3,6,100,N,\"" + carte + "\"", File.ReadAllText(port));
        }

        /// <summary>
        /// Sets the automatic card print on the parameters screen (page "Imprimantes"), the card
        /// printer being a new file, which is returned.
        /// </summary>
        static string ImpressionAuto()
        {
            string port = Path.GetTempFileName();
            Preparer();
            if (!PlugIns.PluginManager.Plugins.OfType<quaveZa.PlugInfos>().Any()) PlugIns.PluginManager.Register(new quaveZa.PlugInfos());
            if (!PlugIns.PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any()) PlugIns.PluginManager.Register(new norteRo.PluginGestionStock());
            var env = new RepEnvironment(TestDb.Pool, null);
            Polaris.Parametres.GestionParametres.Initialiser(env, K(5), "poste-007");
            using (var w = new Polaris.Parametres.ParamsWindow(env))
            {
                w.Show();
                w.AfficherCategorie("ParamsImprimantes");
                ((CheckBox)w.Editeur("EltronAutoCli")).Checked = true;
                w.Editeur("PortEltronCarte").Text = port;
                w.Enregistrer();
            }
            Polaris.Parametres.GestionParametres.Enregistrer(env, new System.Collections.Generic.Dictionary<string, object> { { "ParamsCarteDefaut", K(1).ToString() } });
            return port;
        }

        // A member without a name is refused: nothing is written, the window stays open.
        [Fact]
        public void C1_SansNom_Refuse()
        {
            Preparer();
            var (m, f) = Ouvrir();
            using (f)
            {
                Saisir(m, "Mr", "", "sansnom");
                m.Valider();
                Assert.False(m.GetIfRecordValidated());
                Assert.True(f.Visible);
            }
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM membre WHERE prenom = 'Sansnom'")));
        }

        // Changing an entered birthday again needs ChgAnniversaireCli: refused, nothing saved.
        [Fact]
        public void C1_ChangementAnniversaire_SansDroit_NonEnregistre()
        {
            Preparer();
            long no = K(30) + DateTime.Now.Ticks % 16384;
            TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, no_familleclient, jj1, mm1, aa1) VALUES ({no}, 'ANNIV', 'Zoe', {K(2)}, 12, 5, 1990)");
            var m = new MembreModif();
            ((IBrowseRecordFormTemplate)m).SetBrowseContext(K(2).ToString());
            using (VForm f = m.CreateRecordWindow(null))
            {
                f.Show();
                m.LoadData(no.ToString());
                Assert.Equal(12, (int)Ctl<NumericUpDown>(m, "vNumericUpDownJJ1").Value);
                Ctl<NumericUpDown>(m, "vNumericUpDownJJ1").Value = 13;
                bool averti = false;
                using (var t = new Timer { Interval = 100 })
                {
                    // The refusal warning is modal: the timer closes it from inside its loop.
                    t.Tick += (s, e) =>
                    {
                        foreach (var b in Application.OpenForms.OfType<Form>().Where(x => x.Text == "Attention").ToList()) { averti = true; b.Close(); }
                    };
                    t.Start();
                    m.Valider();
                    Pomper();
                }
                Assert.True(averti);
            }
            Assert.Equal(12, Convert.ToInt32(TestDb.Scalar($"SELECT jj1 FROM membre WHERE no_membre = {no}")));
        }
    }
}
