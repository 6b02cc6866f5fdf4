/*
 * Tests the program's start path through the plug-ins and the windows built from it. Demarrer
 * replays the start sequence: settings, connection, user, plug-ins, then environment. Each test
 * then builds MainWindow or a single dialog from the loaded entries and checks menus, rights,
 * update and licence screens. Tests that read or change this process-wide static state hold the
 * _Sync lock. Those that start with another user, extra settings or changed database rows call
 * Demarrer again afterwards, so later tests find the default admin start. WaitFor pumps the
 * message loop so that label text written asynchronously can be observed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;
using PlugIns;
using Polaris;
using Polaris.Utilitaires;
using Xunit;

namespace Polaris.Tests
{
    // Plug-ins of the test assembly: the loader finds them in the program's folder too, and must
    // leave them out (specific need not declared, licence option not granted).
    public class PluginTestSpecifique : Plugin
    {
        protected override string GetName() { return "test-specifique"; }
        /// <summary>
        /// The need is lower case, while P1_BesoinSpecifiqueDeclare_ChargeLePlugin declares
        /// "TestSpecifique" and expects this plug-in to load, so the matching that test relies on
        /// ignores case.
        /// </summary>
        protected override string GetSpecificsNeed() { return "testspecifique"; }
        /// <summary>
        /// The menu path uses '|' between levels; P1 asserts that no "&amp;Test" menu exists while
        /// both test plug-ins are left out.
        /// </summary>
        protected override PluginEntry[] GetEntries() { return new PluginEntry[] { new VFormPluginEntry("", "&Test|Spécifique", "", typeof(Form)) }; }
    }

    public class PluginTestLicence : Plugin
    {
        protected override string GetName() { return "test-licence"; }
        /// <summary>
        /// TB_REFERENCER is shown as not granted in the unlicensed state (see P3), so the loader
        /// must put this plug-in in PluginManager.Ecartes rather than load it.
        /// </summary>
        protected override IOLicenceOptions[] GetLicenceNeed() { return new[] { IOLicenceOptions.TB_REFERENCER }; }
        protected override PluginEntry[] GetEntries() { return new PluginEntry[] { new VFormPluginEntry("", "&Test|Licence", "", typeof(Form)) }; }
    }

    /// <summary>
    /// xUnit runs the tests of one named collection one at a time, never in parallel with each
    /// other.
    /// </summary>
    [Collection("Part001")]
    public class Part001Tests
    {
        /// <summary>
        /// Shared lock around every test that uses Demarrage, PluginManager, the current user or
        /// the static update URL, all of which are process-wide.
        /// </summary>
        static readonly object _Sync = new object();

        /// <summary>The program's start up to the plug-ins, as Program.Main does it, for user LOGIN.</summary>
        static List<string> Demarrer(string login = "admin", string[] specifics = null)
        {
            Reglages r = Reglages.Load();
            // With no specifics given, the needs are replaced by an empty array, so any value read
            // from the stored settings is dropped; that is what keeps PluginTestSpecifique out of
            // a default start.
            r.SpecificsNeeds = specifics ?? new string[0];
            // The connection must exist before the user is looked up, as
            // P1_UtilisateurInconnu_Refuse also shows by calling Connecter first.
            Demarrage.Connecter(r);
            Demarrage.ChargerUtilisateur(login);
            List<string> loaded = new List<string>();
            // loaded.Add is the per-plug-in callback, so the list ends up holding each loaded
            // plug-in's name in load order.
            Demarrage.ChargerPlugins(r, loaded.Add);
            // Comes after loading because P1 expects the environment's user parameters to include
            // what the plug-ins applied.
            EnvironnementProgramme.Preparer(Demarrage.Pool);
            return loaded;
        }

        /// <summary>
        /// Polls get until ok accepts the value or ms milliseconds pass; on timeout it returns the
        /// last value, so the caller's assertion shows what was actually there.
        /// </summary>
        static T WaitFor<T>(Func<T> get, Func<T, bool> ok, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            T v = get();
            while (!ok(v) && sw.ElapsedMilliseconds < ms)
            {
                // Processing pending window messages lets updates posted to the UI thread reach
                // the controls; the 20 ms sleep keeps the loop from spinning, so the default 15000
                // ms allows about 750 polls.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
                v = get();
            }
            return v;
        }

        static Control Find(Control parent, string name)
        {
            // Searches all nested child controls; a missing name gives null, so a caller reading
            // .Text fails with a NullReferenceException rather than an assertion message.
            return parent.Controls.Find(name, true).FirstOrDefault();
        }

        // P1: the program's loader loads the plug-ins of the folder; the main window carries
        // their menu entries, among them AidePlugin's "&?" menu.
        [Fact]
        public void P1_Demarrage_ChargeLesPluginsEtLeMenuPrincipal()
        {
            lock (_Sync)
            {
                List<string> loaded = Demarrer();
                Assert.Contains("Aidesystem", loaded);
                // The splash window shows each plug-in's name as it loads (the last one at the end).
                using (SplashWindow splash = new SplashWindow())
                {
                    splash.Show();
                    // Loads the plug-ins a second time only to drive the splash label; each
                    // callback overwrites PluginLoaded, so the label ends on the last name
                    // reported.
                    Demarrage.ChargerPlugins(Demarrage.Reglages, delegate (string nom) { splash.PluginLoaded = nom; });
                    Assert.Equal("Chargement de l'extension : \n«" + PluginManager.Plugins.Last().Name + "»", Find(splash, "labelPlugin").Text);
                }
                Assert.DoesNotContain("test-specifique", loaded);
                Assert.DoesNotContain("test-licence", loaded);
                // Only the start of the Ecartes text is checked, so the reason appended after the
                // plug-in name may change freely.
                Assert.Contains(PluginManager.Ecartes, e => e.StartsWith("test-licence"));
                // The user's parameters are those of the environment (plug-ins' parameters applied).
                Assert.Same(RepGestionBase.RepEnvironment.Current.UserParams, Parametre.CurrentUser.Params);
                // By priority: the help plug-in (10000) comes after the others.
                Assert.Equal("Aidesystem", PluginManager.Plugins.Last(p => p.Priority <= 10000 && p.Name == "Aidesystem").Name);
                // MainWindow builds its menus from the loaded entries, keeping only those allowed
                // by the current user's rights.
                using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                {
                    w.Show();
                    Assert.NotNull(w.FindItem("&?"));
                    Assert.NotNull(w.FindItem("&?|&A propos..."));
                    Assert.NotNull(w.FindItem("&?|&Informations sur la licence..."));
                    // msra.exe does not exist here: no remote assistance entry.
                    Assert.Null(w.FindItem("&?|&Assistance à distance..."));
                    // Neither test plug-in's "&Test" menu may appear, since both were left out.
                    Assert.Null(w.FindItem("&Test"));
                    // The "&?" menu holds no leading or trailing separator.
                    ToolStripItemCollection items = w.FindItem("&?").DropDownItems;
                    Assert.IsNotType<ToolStripSeparator>(items[0]);
                    Assert.IsNotType<ToolStripSeparator>(items[items.Count - 1]);
                    w.Close();
                }
            }
        }

        // A menu entry naming a control opens it in a window titled after the item; a unique
        // entry brings its open window forward instead of opening another.
        [Fact]
        public void P1_EntreeControle_OuvreUneFenetreUnique()
        {
            using (Form main = new Form())
            {
                main.Show();
                // The last argument marks the entry as unique, which the two Open calls below rely
                // on.
                AvForm.PluginMenuEntry e = new AvForm.PluginMenuEntry("", "&Test|&Contrôle", typeof(VegaControl.VUserControl), true);
                Form f = e.Open(main);
                AvForm.VForm v = Assert.IsType<AvForm.VForm>(f);
                // The title is the last path segment with its '&' removed: "&Test|&Contrôle" gives
                // "Contrôle".
                Assert.Equal("Contrôle", v.Text);
                Assert.IsType<VegaControl.VUserControl>(v.Controls[0]);
                Assert.Same(main, v.Owner);
                // While the form is open, a second Open must return that same form instead of
                // creating another.
                Assert.Same(f, e.Open(main));
                f.Close();
                // Once closed, the form is no longer reused and a new one is opened.
                Assert.NotSame(f, e.Open(main));
            }
        }

        // A specific need declared in the settings lets its plug-in in.
        [Fact]
        public void P1_BesoinSpecifiqueDeclare_ChargeLePlugin()
        {
            lock (_Sync)
            {
                List<string> loaded = Demarrer("admin", new[] { "TestSpecifique" });
                Assert.Contains("test-specifique", loaded);
                using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                    Assert.NotNull(w.FindItem("&Test|Spécifique"));
                // Restores the default start so no later test sees the specific plug-in loaded.
                Demarrer();
            }
        }

        // Rights come from the user's profile: without Access_To_Desktop the licence entry is hidden.
        [Fact]
        public void P1_DroitsDuProfil_MasquentLesEntrees()
        {
            lock (_Sync)
            {
                // ON CONFLICT DO NOTHING makes both inserts harmless on a rerun; the rows stay in
                // the database afterwards.
                TestDb.Exec("INSERT INTO profil (no_profil, nom) VALUES (32768, 'Vendeur') ON CONFLICT DO NOTHING");
                TestDb.Exec("INSERT INTO utilisateur (no_utilisateur, login, nom, no_profil) VALUES (32768, 'vendeur', 'Vendeur', 32768) ON CONFLICT DO NOTHING");
                try
                {
                    Demarrer("vendeur");
                    // The new profile gets no rows in profil_droit here, which is why the right is
                    // expected to be missing.
                    Assert.False(SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.Access_To_Desktop));
                    using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                    {
                        // The About entry needs no desktop right, so it stays visible while the
                        // licence entry disappears.
                        Assert.NotNull(w.FindItem("&?|&A propos..."));
                        Assert.Null(w.FindItem("&?|&Informations sur la licence..."));
                    }
                }
                finally
                {
                    Demarrer();
                }
            }
        }

        /// <summary>
        /// An unknown login must make ChargerUtilisateur throw, with the login named in the
        /// message.
        /// </summary>
        [Fact]
        public void P1_UtilisateurInconnu_Refuse()
        {
            lock (_Sync)
            {
                Reglages r = Reglages.Load();
                Demarrage.Connecter(r);
                Exception e = Assert.ThrowsAny<Exception>(() => Demarrage.ChargerUtilisateur("personne"));
                Assert.Contains("personne", e.Message);
                Demarrer();
            }
        }

        static Process StartUpdateServer(string folder, out string url)
        {
            // The script is looked up three folders above the test assembly's folder, under stubs.
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Part001Tests).Assembly.Location), "..", "..", "..", "stubs", "update_server.py");
            // The script gets the folder to serve and 0 as arguments; standard output is
            // redirected so its first line can be read below.
            Process p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.GetFullPath(stub) + "\" \"" + folder + "\" 0")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the script writes its first line, which is taken as the port;
            // if the script exits first, ReadLine gives null and Trim throws.
            string port = p.StandardOutput.ReadLine();
            url = "http://127.0.0.1:" + port.Trim();
            return p;
        }

        // P2: "&?|&A propos..." opens AboutWindow; its update check asks the update server
        // (stand-in) and, the program being unlicensed, only tells to contact the reseller.
        [Fact]
        public void P2_APropos_VerifieLesMisesAJour()
        {
            lock (_Sync)
            {
                Demarrer();
                Version cur = LoadResources.LoadPack.ProductVersion;
                string folder = Path.Combine(Path.GetTempPath(), "polaris-maj-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "Polaris-" + (cur.Major + 1) + ".0.0.0.zip"), "");
                File.WriteAllText(Path.Combine(folder, "Polaris-" + (cur.Major + 1) + ".1.0.0.zip"), "");
                File.WriteAllText(Path.Combine(folder, "Polaris-0.1.zip"), "");
                string url;
                Process server = StartUpdateServer(folder, out url);
                try
                {
                    // The URL is static and outlives this test, so every update test sets its own
                    // before opening a window.
                    GestionMiseAJour.UpdateServerURL = url;
                    GestionMiseAJour.InfoMiseAJour info = new GestionMiseAJour().IsMiseAjour(new ContexteFrontEnd(new DesignProgress.Traitment()));
                    Assert.True(info.IsMajExiste);
                    Assert.Equal(new Version(cur.Major + 1, 1, 0, 0), info.NextVersion);
                    Assert.Equal(2, info.Versions.Length);

                    using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                    {
                        w.Show();
                        // Each menu item carries its PluginEntry in Tag, and Ouvrir opens the form
                        // from that entry.
                        PluginEntry entry = (PluginEntry)w.FindItem("&?|&A propos...").Tag;
                        Form about = w.Ouvrir(entry);
                        Assert.IsType<AboutWindow>(about);
                        // The update check finishes after the window is shown, so the label is
                        // polled until the reseller text arrives.
                        string text = WaitFor(() => Find(about, "vLabelMAJ").Text, t => t.Contains("contactez"));
                        Assert.Equal("Une mise à jour est disponible, contactez votre revendeur pour l'installer", text);
                        Assert.Equal("Nouveautés", Find(about, "vButtonUpdate").Text);
                        about.Close();
                    }
                }
                finally
                {
                    // Runs even when an assertion fails, so the server process and the temporary
                    // folder never outlive the test.
                    server.Kill();
                    Directory.Delete(folder, true);
                }
            }
        }

        // P2, error path: the update server does not answer.
        [Fact]
        public void P2_ServeurDeMiseAJourAbsent_Message()
        {
            lock (_Sync)
            {
                Demarrer();
                // A local port the test expects to get no answer from; the window must then show
                // the failure text instead of an offer.
                GestionMiseAJour.UpdateServerURL = "http://127.0.0.1:9";
                using (AboutWindow about = new AboutWindow())
                {
                    about.Show();
                    string text = WaitFor(() => Find(about, "vLabelMAJ").Text, t => t.StartsWith("Impossible"));
                    Assert.Equal("Impossible d'obtenir les informations de mise à jour !", text);
                }
            }
        }

        // P2: UpdateWindow stores the choice made on the update offered.
        [Fact]
        public void P2_UpdateWindow_PlanifieOuIgnore()
        {
            lock (_Sync)
            {
                Demarrer();
                using (UpdateWindow u = new UpdateWindow("9.01.0.00000", new ParamMajPolaris()))
                {
                    Assert.Contains("9.01.0.00000", u.TexteAffiche);
                    // Choice 2 stores only the version: version_wanted gets the offered version
                    // and date_wanted stays null.
                    u.Choisir(2);
                    u.Valider();
                }
                Assert.Equal("9.01.0.00000", TestDb.Scalar("SELECT version_wanted FROM param_maj_polaris WHERE no_param_maj = 16384"));
                Assert.Null(TestDb.Scalar("SELECT date_wanted FROM param_maj_polaris WHERE no_param_maj = 16384"));
                DateTime when = new DateTime(2030, 5, 4, 3, 0, 0, DateTimeKind.Local);
                using (UpdateWindow u = new UpdateWindow("9.01.0.00000", new ParamMajPolaris()))
                {
                    // Choice 1 carries a moment in local time, which must end up in date_wanted.
                    u.Choisir(1, when);
                    u.Valider();
                }
                // The stored date is read back as UTC and must equal the local moment converted to
                // UTC.
                Assert.Equal(when.ToUniversalTime(), DateTime.SpecifyKind((DateTime)TestDb.Scalar("SELECT date_wanted FROM param_maj_polaris WHERE no_param_maj = 16384"), DateTimeKind.Utc));
            }
        }

        // P2: the About window hands over to UpdateWindow (ShowOwned over the main window) and
        // closes itself (Kill) once the update window has closed and the main window is active.
        [Fact]
        public void P2_UpdateWindow_RendLaMainEtFermeAPropos()
        {
            lock (_Sync)
            {
                Demarrer();
                GestionMiseAJour.UpdateServerURL = "http://127.0.0.1:9";
                using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                {
                    w.Show();
                    AboutWindow about = new AboutWindow();
                    about.Show(w);
                    UpdateWindow u = new UpdateWindow("9.01.0.00000", new ParamMajPolaris());
                    // Owned by the window manager's main window, which is w here, as the Owner
                    // check below confirms.
                    u.ShowOwned(AvForm.WindowsManager.Manager.MainWindow);
                    // The handler is attached before Close, so it is in place when the main window
                    // becomes active again.
                    u.ApresParentReactive += delegate { about.Kill(); };
                    Assert.Same(w, u.Owner);
                    u.Close();
                    // Messages are pumped until Kill has closed and disposed the About window.
                    Assert.True(WaitFor(() => about.IsDisposed, d => d));
                }
            }
        }

        // P3: the licence information shows the unlicensed state, every option closed.
        [Fact]
        public void P3_InformationsLicence_SansLicence()
        {
            lock (_Sync)
            {
                Demarrer();
                using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                {
                    w.Show();
                    Form f = w.Ouvrir((PluginEntry)w.FindItem("&?|&Informations sur la licence...").Tag);
                    LicenceOptions l = Assert.IsType<LicenceOptions>(f);
                    Assert.StartsWith("Aucune licence valide : le programme fonctionne sans licence.", l.TexteAffiche);
                    Assert.Contains("TB_REFERENCER : Non accordée", l.TexteAffiche);
                    // Appending "\n" also catches a final "Accordée"; the capital A keeps the "Non
                    // accordée" lines from matching.
                    Assert.DoesNotContain("Accordée\n", l.TexteAffiche + "\n");
                    f.Close();
                }
            }
        }

        // P5: MasterPluginCCV's two "Showroom-CCV (Web-App)" entries open WebAppShowroomCCV;
        // each needs its own right.
        [Fact]
        public void P5_ShowroomCCV_DeuxEntrees()
        {
            lock (_Sync)
            {
                Demarrer();
                using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                {
                    w.Show();
                    Assert.NotNull(w.FindItem("&Stock|Showroom-CCV-1 (Web-App)"));
                    // The address is static and read when the window opens, so it is set before
                    // Ouvrir.
                    WebAppShowroomCCV.Adresse = "http://127.0.0.1/showroom";
                    Form f = w.Ouvrir((PluginEntry)w.FindItem("&Stock|Showroom-CCV-2 (Web-App)").Tag);
                    WebAppShowroomCCV web = Assert.IsType<WebAppShowroomCCV>(f);
                    Assert.Equal("La Web-App Showroom-CCV s'ouvre dans le navigateur : http://127.0.0.1/showroom", web.TexteAffiche);
                    f.Close();
                }
                // Removing only the second entry's right must hide that entry while the first
                // stays visible.
                TestDb.Exec("DELETE FROM profil_droit WHERE no_profil = 16384 AND droit = 'WebAppShowroomCCV2'");
                try
                {
                    // Rights are read at start, so Demarrer must run again for the deleted right
                    // to take effect.
                    Demarrer();
                    using (MainWindow w = new MainWindow(PluginManager.Entries, SGBDM.Replicateur.CurrentRights))
                    {
                        Assert.NotNull(w.FindItem("&Stock|Showroom-CCV-1 (Web-App)"));
                        Assert.Null(w.FindItem("&Stock|Showroom-CCV-2 (Web-App)"));
                    }
                }
                finally
                {
                    // Puts the right back and restarts, so later tests see both entries again.
                    TestDb.Exec("INSERT INTO profil_droit (no_profil, droit) VALUES (16384, 'WebAppShowroomCCV2') ON CONFLICT DO NOTHING");
                    Demarrer();
                }
            }
        }

        // P6: the elevation dialog shows the reason given and its restart button.
        [Fact]
        public void P6_ElevationDialog_AfficheLaRaison()
        {
            // The first argument is not checked here; the second is the reason the label must
            // show.
            using (ElevationDialog d = new ElevationDialog("--maj X", "Mise à jour de la base"))
            {
                d.Show();
                Assert.Equal("Mise à jour de la base", Find(d, "vLabelReason").Text);
                Assert.Equal("Redémarrer", Find(d, "buttonElevate").Text);
            }
        }

        // P7: without the signing key resource (not in the repository) no NF525 forwarder exists.
        [Fact]
        public void P7_AuditNF525_SansCle_Refuse()
        {
            // The constructor itself must fail with the message below when the key cannot be
            // loaded.
            Exception e = Assert.ThrowsAny<Exception>(() => new AuditNF525Forwarder(new RepClient.RepStream()));
            Assert.Equal("Impossible de charger la clé de chiffrement de transmission des journaux", e.Message);
        }

        // The program's start puts it in French whatever the machine's locale: euros and amounts
        // in French, and a date typed day first on the parameters screen is kept as that day.
        [Fact]
        public void P1_Demarrage_EnFrancais_DateDeParametre()
        {
            lock (_Sync)
            {
                // The thread's culture is saved because the program's entry point changes it.
                var avant = System.Threading.Thread.CurrentThread.CurrentCulture;
                try
                {
                    // Runs the program's real Main with these arguments; the checks below depend
                    // on the culture it sets.
                    typeof(MainWindow).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--tache", "-" } });
                    // French number formats use U+00A0 or U+202F as separators depending on the
                    // runtime, so both are turned into plain spaces before comparing.
                    Assert.Equal("1 234,50 €", 1234.5m.ToString("C").Replace('\u00a0', ' ').Replace('\u202f', ' '));
                    using (var w = new Polaris.Parametres.ParamsWindow())
                    {
                        w.Show();
                        w.AfficherCategorie("OptionsSolde");
                        // The text is typed day first; after saving and redisplaying, the same
                        // text must come back.
                        w.Editeur("ParamDateSoleDebut").Text = "11/12/2026";
                        w.Enregistrer();
                        w.AfficherCategorie("OptionsSolde");
                        Assert.Equal("11/12/2026", w.Editeur("ParamDateSoleDebut").Text);
                    }
                    // The stored DateTime must take the first field as its day and the second as
                    // its month.
                    Assert.Equal(new DateTime(2026, 12, 11), RepGestionBase.RepEnvironment.Current.UserParams.GetValue("ParamDateSoleDebut"));
                }
                finally
                {
                    // Clears the process-wide default cultures set by Main, then restores the
                    // thread's own, so later tests run under the original locale.
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = null;
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = avant;
                }
            }
        }
    }
}
