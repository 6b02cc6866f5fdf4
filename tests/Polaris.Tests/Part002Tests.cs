/*
 * Tests for the stock-alert screens: each test opens a form directly, as its menu entry would, on
 * rows it seeds itself, then drives the form through its private members and checks both the form
 * and the database. Champ reads a private field and Appel calls a private method by reflection.
 * WaitFor polls while pumping the message loop, so the forms' background loads can finish. Every
 * test takes the _Sync lock, calls Demarrer to connect, then seeds keys from K. Demarrer, WaitFor,
 * Champ and Appel are internal so that Part002SaisieTests can import them with using static.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Listes;
using Polaris;
using StockIdeal;
using StockIdeal.StockAlerte;
using StockIdeal.TransfertsAuto;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 002 (ideal/alert stock): the screens of the "&amp;Stock|Stock d'alerte" menu, opened
    /// as the menu opens them, on data made here (keys 2020000000000 + n * 16384).
    /// </summary>
    public class Part002Tests
    {
        /// <summary>
        /// Only the tests of this class serialize on this lock, because they share the same seeded
        /// keys. Part002SaisieTests has its own lock object, so this lock does not keep the two
        /// classes apart.
        /// </summary>
        static readonly object _Sync = new object();

        /// <summary>
        /// Keys are spaced 16384 apart above a fixed base, for example K(11) = 2020000000000 +
        /// 180224 = 2020000180224, so seeded rows of different tables never share a key.
        /// </summary>
        static long K(int n) => 2020000000000L + n * 16384L;

        /// <summary>
        /// Runs the program's start in order (settings, connection, the "admin" user, then the
        /// environment on the connection pool); every test calls it before touching a form.
        /// </summary>
        internal static void Demarrer()
        {
            Reglages r = Reglages.Load();
            Demarrage.Connecter(r);
            Demarrage.ChargerUtilisateur("admin");
            EnvironnementProgramme.Preparer(Demarrage.Pool);
        }

        /// <summary>
        /// Returns the last value read even when the condition is never met, so the caller's Assert
        /// shows what was actually seen. It reads again every 20 ms for up to ms milliseconds and
        /// pumps events in between, which lets forms that fill asynchronously progress on the test
        /// thread.
        /// </summary>
        internal static T WaitFor<T>(Func<T> get, Func<T, bool> ok, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            T v = get();
            while (!ok(v) && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
                v = get();
            }
            return v;
        }

        /// <summary>
        /// Finds only fields declared on the runtime type itself, not private fields of a base
        /// class. A wrong name gives null from GetField and then a NullReferenceException.
        /// </summary>
        internal static object Champ(object o, string nom) =>
            o.GetType().GetField(nom, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// Exceptions thrown by the called method come back wrapped in TargetInvocationException. A
        /// name with several overloads makes GetMethod throw AmbiguousMatchException.
        /// </summary>
        internal static object Appel(object o, string nom, params object[] args) =>
            o.GetType().GetMethod(nom, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);

        /// <summary>
        /// Three stores (codes 1, 2, 3), one model sold in stores 1 and 2: store 2 sold 6 of 8
        /// delivered, store 1 sold 2 of 10 delivered, store 3 holds the model and sold nothing.
        /// </summary>
        static void DonneesReappro()
        {
            // Store codes are upserted to 1, 2 and 3 and taken out of quarantine on every run,
            // since the replenishment codes checked below are built from these store codes.
            for (int m = 1; m <= 3; m++)
                TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, quarantaine) VALUES ({K(m)}, {m}, 'Mag{m}', 0) " +
                    $"ON CONFLICT (no_magasin) DO UPDATE SET code_magasin = {m}, quarantaine = 0");
            // DO NOTHING keeps the model and colour rows from an earlier run; only the rows that
            // change the figures are deleted and written again below.
            TestDb.Exec($"INSERT INTO modele (no_modele, code_modele, libelle) VALUES ({K(10)}, 'M002', 'Modèle 002') ON CONFLICT (no_modele) DO NOTHING");
            TestDb.Exec($"INSERT INTO critmod (no_critmod, no_modele) VALUES ({K(11)}, {K(10)}) ON CONFLICT (no_critmod) DO NOTHING");
            // Clearing the saved priority means that the value S2 reads back can only come from
            // its own Apply.
            TestDb.Exec($"DELETE FROM prioreappro WHERE no_critmod = {K(11)}");
            // Indexed by store number, so index 0 is unused: store 1 holds 8, store 2 holds 2 and
            // store 3 holds 5.
            int[] stock = { 0, 8, 2, 5 };
            for (int m = 1; m <= 3; m++)
                TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_magasin, stock) VALUES ({K(20 + m)}, {K(11)}, {K(m)}, {stock[m]}) " +
                    $"ON CONFLICT (no_article) DO NOTHING");
            // Sales are deleted before they are inserted so that a rerun does not add them twice.
            // Article K(21) in store 1 sells 2 and K(22) in store 2 sells 6, while store 3's
            // article sells nothing.
            TestDb.Exec($"DELETE FROM detvte WHERE no_article IN ({K(21)}, {K(22)}, {K(23)})");
            TestDb.Exec($"INSERT INTO detvte (no_detvte, no_article, qt_vte, date_vte, maj) VALUES ({K(31)}, {K(21)}, 2, now(), 2), ({K(32)}, {K(22)}, 6, now(), 2)");
            TestDb.Exec($"DELETE FROM ligmvt WHERE no_critmod = {K(11)}");
            // Deliveries: 10 to store 1 (movement header K(41)) and 8 to store 2 (K(42)).
            TestDb.Exec($"INSERT INTO entmvt (no_entmvt, no_magasin, date_ent) VALUES ({K(41)}, {K(1)}, now()), ({K(42)}, {K(2)}, now()) ON CONFLICT (no_entmvt) DO NOTHING");
            TestDb.Exec($"INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, qt_liv) VALUES ({K(43)}, {K(41)}, {K(11)}, 10), ({K(44)}, {K(42)}, {K(11)}, 8)");
        }

        // S2: "Réapprovisionnement" lists the models; its priority entry proposes the code (stores
        // ranked by sales over deliveries, only the stores that sold) and saves it in prioreappro.
        [Fact]
        public void S2_Reapprovisionnement_ProposeEtEnregistreLeCode()
        {
            lock (_Sync)
            {
                Demarrer();
                DonneesReappro();
                using (var f = new SaisieReappro())
                {
                    f.Show();
                    Application.DoEvents();
                    // Column 0 of the model list holds the model code.
                    Assert.Contains(f.ListeModeles.Items, l => (string)l.data[0].donnee == "M002");
                    SaisiePrioReapro p = f.OuvrirPriorites();
                    Application.DoEvents();
                    // Searching the form's own colour list by code selects the only colour of
                    // M002, whose key is K(11).
                    var liste = (SelectionUniversel.AvListeRecherCriteres)Champ(p, "avListeRecherCritmod1");
                    liste.Rechercher("M002");
                    Assert.Equal(K(11).ToString(), liste.Choix);
                    var proposition = (Control)Champ(p, "vLabelP");
                    // The proposal ranks the stores that sold by sales over deliveries: store 2
                    // has 6/8 = 0.75 and store 1 has 2/10 = 0.2, giving "2.1". Store 3 sold
                    // nothing and is left out.
                    Assert.Equal("2.1", WaitFor(() => proposition.Text, t => t != ""));
                    // The figures of the stores are listed (one line per store holding the model).
                    var infos = (ListeAvecBouton)Champ(p, "browseInfos");
                    // Store 3 still gets a line here because it holds an article of the model,
                    // even though it is absent from the proposal.
                    Assert.Equal(3, infos.Items.Count);
                    ((Control)Champ(p, "vTextBoxCode")).Text = "2.1.3";
                    // The click handler is called directly with a null sender; it saves the code
                    // typed into vTextBoxCode.
                    Appel(p, "vButtonApply_Click", null, EventArgs.Empty);
                    Assert.Equal("2.1.3", WaitFor(() => Convert.ToString(TestDb.Scalar($"SELECT code_reappro FROM prioreappro WHERE no_critmod = {K(11)}")), v => v == "2.1.3"));
                    p.Close();
                    Application.DoEvents();
                    // After the priority window closes, the model list shows the saved code in
                    // column 2.
                    Assert.Contains(f.ListeModeles.Items, l => (string)l.data[0].donnee == "M002" && (string)l.data[2].donnee == "2.1.3");
                }
            }
        }

        // S2 rule: a code is empty or distinct active store codes joined by dots.
        [Fact]
        public void S2_CheckCodeReappro_RefuseLesCodesInvalides()
        {
            lock (_Sync)
            {
                Demarrer();
                DonneesReappro();
                using (var p = new SaisiePrioReapro())
                {
                    // The expected results: "" is accepted, and "3.1.2" is accepted because it
                    // uses each seeded code once. "1.1" repeats a store, "1..2" and ".1" have an
                    // empty part, "1,2" uses the wrong separator, and "999" is expected to match
                    // no active store.
                    Func<string, bool> check = c => (bool)Appel(p, "CheckCodeReappro", c);
                    Assert.True(check(""));
                    Assert.True(check("3.1.2"));
                    Assert.False(check("1.1"));
                    Assert.False(check("1..2"));
                    Assert.False(check(".1"));
                    Assert.False(check("999"));
                    Assert.False(check("1,2"));
                }
            }
        }

        // S3: "Saisie dynamique" writes an alert that the stock-alert scan reads; a label is required.
        [Fact]
        public void S3_SaisieDynamique_EnregistreUneAlerte()
        {
            lock (_Sync)
            {
                Demarrer();
                // Removing leftovers first makes the count of exactly one row below meaningful.
                TestDb.Exec("DELETE FROM alerte WHERE libelle = 'Alerte S3'");
                try
                {
                using (var f = new Alertes())
                {
                    f.Show();
                    Application.DoEvents();
                    // Saving with an empty label fails and returns false.
                    Assert.False(f.Enregistrer());
                    f.vLibelle.Text = "Alerte S3";
                    f.vType.SelectedItem = norteRo.StockMini.TypeAlerte.PourcentNonVentesStock;
                    f.vCoefficient.Value = 0.25m;
                    f.vJours.Value = 30;
                    Assert.True(f.Enregistrer());
                    // The saved alert is active (quarantaine 0) and keeps the 30 days entered.
                    Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM alerte WHERE libelle = 'Alerte S3' AND quarantaine = 0 AND nb_jours = 30")));
                    Assert.Equal((long)(int)norteRo.StockMini.TypeAlerte.PourcentNonVentesStock,
                        Convert.ToInt64(TestDb.Scalar("SELECT type_alerte FROM alerte WHERE libelle = 'Alerte S3'")));
                    // The coefficient is not a column of its own; it is stored as XML in valeur
                    // and read back through ParamsAlerte.
                    string xml = Convert.ToString(TestDb.Scalar("SELECT valeur FROM alerte WHERE libelle = 'Alerte S3'"));
                    Assert.Equal(0.25m, norteRo.StockMini.ParamsAlerte.LoadFromXML(xml).Coefficient);
                    Assert.Contains(f.ListeAlertes.Items, l => (string)l.data[0].donnee == "Alerte S3");
                }
                }
                finally
                {
                    // The alert would otherwise be scanned by the stock-alert tests (N10).
                    TestDb.Exec("DELETE FROM alerte WHERE libelle = 'Alerte S3'");
                }
            }
        }

        // S4: "Journal des alertes" lists the articles in alert (alerte_article, as the scan writes it).
        [Fact]
        public void S4_JournalDesAlertes_ListeLesArticlesEnAlerte()
        {
            lock (_Sync)
            {
                Demarrer();
                DonneesReappro();
                // The alert is written directly, as the scan would write it, so this test does not
                // depend on the scan.
                TestDb.Exec($"INSERT INTO alerte (no_alerte, libelle, date, nb_jours, type_alerte, valeur, filtre, quarantaine) VALUES ({K(50)}, 'Alerte S4', current_date, 0, 0, '', '', 0) ON CONFLICT (no_alerte) DO NOTHING");
                TestDb.Exec($"DELETE FROM alerte_article WHERE no_alerte = {K(50)}");
                // Store 2's article is in alert and store 1's is not; with the form's default
                // filter, only the first should be listed.
                TestDb.Exec($"INSERT INTO alerte_article (no_alerte_article, no_alerte, no_article, enalerte, date_debut) VALUES ({K(51)}, {K(50)}, {K(22)}, true, now()), ({K(52)}, {K(50)}, {K(21)}, false, now())");
                try
                {
                using (var f = new JournalAlertes())
                {
                    f.Show();
                    Application.DoEvents();
                    var lignes = f.ListeJournal.Items.FindAll(l => (string)l.data[0].donnee == "Alerte S4");
                    Assert.Single(lignes);
                    Assert.Equal("M002", lignes[0].data[1].donnee);
                    Assert.Equal("Mag2", lignes[0].data[3].donnee);
                    // Unchecking the filter lists the article that is no longer in alert as well,
                    // which gives two lines for the alert.
                    f.vEnAlerte.Checked = false;
                    Assert.Equal(2, f.ListeJournal.Items.FindAll(l => (string)l.data[0].donnee == "Alerte S4").Count);
                }
                }
                finally
                {
                    // Rows of alerte_article go before the alerte row they point to.
                    TestDb.Exec($"DELETE FROM alerte_article WHERE no_alerte = {K(50)}");
                    TestDb.Exec($"DELETE FROM alerte WHERE no_alerte = {K(50)}");
                }
            }
        }
    }
}
