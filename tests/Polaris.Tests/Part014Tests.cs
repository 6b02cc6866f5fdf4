using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using logger;
using PlugIns;
using Polaris;
using RepGestionBase;
using SaisieCodeBarres;
using SaisieCodeBarres.Communication;
using SaisieCodeBarres.MajBar;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 014: barcode terminals. The program runs unlicensed: the download window
    /// (ReceptionDonnee, menu of the plug-in) closes on the licence option SaisieInventaire; the
    /// download itself (behind that check) is tried on the stand-ins: the serial terminal on a
    /// pseudo-terminal (stubs/serial_terminal.py, opened through stubs/ptymodem preloaded by
    /// tests/run.sh), the Opticon library (stubs/Opticon) and the licence server (stubs/licence_server.py).
    /// </summary>
    [Collection("Part001")]
    public class Part014Tests
    {
        static long K(int n) => 9140000000L + n * 16384L;
        static readonly object _Sync = new object();
        static bool _Fait;
        /// <summary>The codes of the two stores: three digits (the terminal's format), free in the base when the class starts.</summary>
        static string C1, C2;

        /// <summary>The program's start (connection, user, plug-ins, parameters); two stores (C1, C2).</summary>
        static void Demarrer()
        {
            lock (_Sync)
            {
                Reglages r = Reglages.Load();
                Demarrage.Connecter(r);
                Demarrage.ChargerUtilisateur("admin");
                Demarrage.ChargerPlugins(r, delegate (string nom) { });
                EnvironnementProgramme.Preparer(Demarrage.Pool);
                if (_Fait) return;
                string[] codes = Convert.ToString(TestDb.Scalar("SELECT string_agg(c::text, ',') FROM (SELECT c FROM generate_series(941, 999) c WHERE NOT EXISTS (SELECT 1 FROM magasin WHERE code_magasin = c) ORDER BY c LIMIT 2) x")).Split(',');
                C1 = codes[0]; C2 = codes[1];
                TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({K(1)}, {C1}, 'Terminal Lille'), ({K(2)}, {C2}, 'Terminal Arras')");
                _Fait = true;
            }
        }

        /// <summary>A context whose user parameter ParamsFiltrePort keeps every serial port but LIEN out.</summary>
        static ContexteMetier Contexte(string Lien)
        {
            var valeurs = new ParamsValues(new ParamsSet());
            valeurs.SetStored(new Dictionary<string, string>
            {
                ["ParamsFiltrePort"] = string.Join(";", SerialPort.GetPortNames().Where(p => p != Lien)),
            });
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0, IOLicence = RepEnvironment.Current.IOLicence };
            // As ReceptionDonnee runs it: in a progress window's treatment (its cancel button) with
            // its three steps (port, transfer, saving).
            var t = new DesignProgress.Traitment();
            t.Stats.ClearSteps();
            t.Stats.AddStep(new ProgressStep("Initialisation", "Recherche du port de communication", false));
            t.Stats.AddStep(new ProgressStep("Téléchargement", "Transfert de données", true));
            t.Stats.AddStep(new ProgressStep("Enregistrement", "Enregistrement des données dans la base", true));
            return new ContexteMetier(t, env);
        }

        static object NouveauComPortable() =>
            Activator.CreateInstance(typeof(ReceptionDonnee).Assembly.GetType("SaisieCodeBarres.Communication.ComPortable"), true);

        /// <summary>ComPortable.Comunication (internal): the download of the terminal of this kind.</summary>
        static void Telecharger(ContexteMetier ctx, List<string> journal, ListeSaisie.ListeSaisieType? type = null)
        {
            object com = NouveauComPortable();
            try
            {
                com.GetType().GetMethod("Comunication").Invoke(com, new object[] { ctx, TypePortableInv.OPL_97xx, null, journal, type });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                // The end of the progress window's treatment: its cancel watcher stops.
                ctx.ProgressTraitment.Cancel();
            }
        }

        /// <summary>
        /// The serial terminal stand-in holding LIGNES, on a pseudo-terminal linked to a free
        /// /dev/ttyUSB name; returns the process and the name.
        /// </summary>
        static Process Terminal(string[] Lignes, out string Lien)
        {
            string fichier = Path.GetTempFileName();
            File.WriteAllLines(fichier, Lignes);
            Lien = "/dev/ttyUSB" + new Random().Next(100, 999);
            string racine = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            var p = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(racine, "stubs", "serial_terminal.py")}\" \"{fichier}\" {Lien}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Assert.Equal("ready", p.StandardOutput.ReadLine());
            return p;
        }

        static void Arreter(Process p, string Lien)
        {
            try { if (!p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
            p.WaitForExit(5000);
            if (File.Exists(Lien)) File.Delete(Lien);
        }

        static object[] Retour(ContexteMetier ctx) => (object[])ctx.ProgressTraitment.ContextReturnData;

        /// <summary>
        /// B1: the menu entry of the plug-in opens the download window, which closes at once with
        /// the message of the missing licence option (the program is unlicensed).
        /// </summary>
        [Fact]
        public void B1_MenuEntree_ReceptionDonnee_FermeeSansLicence()
        {
            Demarrer();
            var entree = new PluginInfos().Entries.OfType<VFormPluginEntry>().Single(e => e.Label.EndsWith("&Réception des données du portable"));
            Assert.Equal(typeof(ReceptionDonnee), entree.FormType);
            var messages = new List<string>();
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
                        messages.Add(f.Text + "|" + string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text)));
                        f.Close();
                    }
            };
            t.Start();
            Form fenetre = entree.Open(null);
            try
            {
                Part002Tests.WaitFor(() => fenetre.IsDisposed || !fenetre.Visible, v => v);
                Assert.True(fenetre.IsDisposed || !fenetre.Visible);
                Assert.Contains(messages, m => m.Contains("Option indisponible"));
            }
            finally
            {
                t.Stop();
                if (!fenetre.IsDisposed) fenetre.Dispose();
            }
        }

        /// <summary>
        /// B1: a count entry downloaded from the serial terminal (block protocol): one inventory
        /// entry header of store 941 and its codes with their quantities; the window is given the
        /// kind and the header (ContextReturnData).
        /// </summary>
        [Fact]
        public void B1_Telechargement_InventaireDuTerminal()
        {
            Demarrer();
            string lien;
            var p = Terminal(new[] { "INV2", "13/12/2031", "FRS1", C1, "3012345000017q4", "3012345000024q1" }, out lien);
            try
            {
                var journal = new List<string>();
                using (var ctx = Contexte(lien))
                {
                    Telecharger(ctx, journal);
                    object[] r = Retour(ctx);
                    Assert.Equal(0, (int)r[0]);
                    long no = Convert.ToInt64(r[1]);
                    Assert.Contains("Communication établie sur le port : " + lien, journal);
                    Assert.Equal(K(1), Convert.ToInt64(TestDb.Scalar($"SELECT no_magasin FROM entinvbar WHERE no_entinvbar = {no} AND maj = 0")));
                    Assert.Equal("3012345000017=4;3012345000024=1", TestDb.Scalar($"SELECT string_agg(code || '=' || qte_d::int, ';' ORDER BY code) FROM invcode WHERE no_entinvbar = {no}"));
                }
            }
            finally { Arreter(p, lien); }
        }

        /// <summary>
        /// B1: a transfer downloaded (after its header lines, a "dSSScDDD" line names the sending and
        /// receiving stores):
        /// a transfer entry from 941 to 942 with its codes.
        /// </summary>
        [Fact]
        public void B1_Telechargement_Transfert()
        {
            Demarrer();
            string lien;
            var p = Terminal(new[] { "TRA2", "13/12/2031", "", "", "-", $"d{C1}c{C2}", "3012345000017q2" }, out lien);
            try
            {
                using (var ctx = Contexte(lien))
                {
                    Telecharger(ctx, new List<string>(), ListeSaisie.ListeSaisieType.Transfert);
                    object[] r = Retour(ctx);
                    Assert.Equal(1, (int)r[0]);
                    long no = Convert.ToInt64(r[1]);
                    Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM enttrabar WHERE no_enttrabar = {no} AND maj = 0")));
                    Assert.Equal($"3012345000017=2 {K(1)}>{K(2)}", TestDb.Scalar($"SELECT string_agg(code || '=' || qte_d::int || ' ' || no_magasinlien || '>' || no_magasin, ';') FROM tracode WHERE no_enttrabar = {no}"));
                }
            }
            finally { Arreter(p, lien); }
        }

        /// <summary>
        /// B1: a delivery (receipt entry) and a supplier return downloaded in turn: the receipt of
        /// store 942 from supplier label "FRS2" and the return (a positive stock adjustment entry,
        /// as the code writes it) of store 941, each with its codes.
        /// </summary>
        [Fact]
        public void B1_Telechargement_ReceptionEtRetour()
        {
            Demarrer();
            var attendus = new[]
            {
                Tuple.Create(new[] { "LIV1", "13/12/2031", "FRS2", C2, "-", "3012345000024q6" }, "entrecbar", "reccode", K(2), "3012345000024=6"),
                Tuple.Create(new[] { "RF1", "13/12/2031", "FRS2", C1, "-", "3012345000017q3" }, "entmvtbar", "mvtcode", K(1), "3012345000017=3"),
            };
            int type = 2;
            foreach (var a in attendus)
            {
                string lien;
                var p = Terminal(a.Item1, out lien);
                try
                {
                    using (var ctx = Contexte(lien))
                    {
                        Telecharger(ctx, new List<string>());
                        object[] r = Retour(ctx);
                        Assert.Equal(type++, (int)r[0]);
                        long no = Convert.ToInt64(r[1]);
                        Assert.Equal(a.Item4, Convert.ToInt64(TestDb.Scalar($"SELECT no_magasin FROM {a.Item2} WHERE no_{a.Item2} = {no} AND maj = 0 AND libelle = 'FRS2'")));
                        Assert.Equal(a.Item5, TestDb.Scalar($"SELECT string_agg(code || '=' || qte_d::int, ';') FROM {a.Item3} WHERE no_{a.Item2} = {no}"));
                    }
                }
                finally { Arreter(p, lien); }
            }
        }

        /// <summary>A terminal holding another kind of entry than the one asked: refused, nothing saved.</summary>
        [Fact]
        public void B1_FichierIncompatible_Refuse()
        {
            Demarrer();
            string lien;
            long avant = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM entinvbar"));
            var p = Terminal(new[] { "INV1", "13/12/2031", "FRS1", C1, "3012345000017q1" }, out lien);
            try
            {
                using (var ctx = Contexte(lien))
                {
                    var e = Assert.Throws<UEG_Exception>(() => Telecharger(ctx, new List<string>(), ListeSaisie.ListeSaisieType.Reception));
                    Assert.Contains("16777340", e.Message);
                }
            }
            finally { Arreter(p, lien); }
            Assert.Equal(avant, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM entinvbar")));
        }

        /// <summary>Every port filtered out by the user parameter: no port, an error.</summary>
        [Fact]
        public void B1_AucunPort_Erreur()
        {
            Demarrer();
            var journal = new List<string>();
            using (var ctx = Contexte(null))
            {
                var e = Assert.Throws<UEG_Exception>(() => Telecharger(ctx, journal));
                Assert.Contains("16777359", e.Message);
            }
            Assert.Contains("Aucun port série disponible", journal);
        }

        /// <summary>The codes and stocks sent to the terminal are packed two digits a byte (BCD).</summary>
        [Fact]
        public void B1_EnvoiCodes_DeuxChiffresParOctet()
        {
            var octets = new List<byte>();
            object com = NouveauComPortable();
            com.GetType().GetMethod("ComparteDecimal", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(com, new object[] { octets, "00031234567890" + "000042" });
            Assert.Equal(new byte[] { 0x00, 0x03, 0x12, 0x34, 0x56, 0x78, 0x90, 0x00, 0x00, 0x42 }, octets);
        }

        /// <summary>
        /// B2: the OPN-2001 import loads the Opticon library and tries the ports named COM&lt;n&gt;;
        /// Mono on Linux names its serial ports /dev/tty*, so the scanner (COM3 of the stand-in)
        /// is never reached: nothing is imported.
        /// </summary>
        [Fact]
        public void B2_OPN2001_PortsCOMAbsents_RienImporte()
        {
            Demarrer();
            string dossier = Path.Combine(Path.GetTempPath(), "polaris_opn_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            File.WriteAllLines(Path.Combine(dossier, "COM3.txt"), new[] { "123456", "3012345000017" });
            Environment.SetEnvironmentVariable("POLARIS_OPN2001", dossier);
            string ancien = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                using (var ctx = new LienSGBDM.ContexteFrontEnd(new ProgressTraitment()))
                {
                    string serie;
                    object r = OPNImport(ctx, ListeSaisie.ListeSaisieType.Inventaire, out serie);
                    Assert.Equal(false, r);
                }
                Assert.Equal(2, File.ReadAllLines(Path.Combine(dossier, "COM3.txt")).Length);
            }
            finally
            {
                Directory.SetCurrentDirectory(ancien);
                Environment.SetEnvironmentVariable("POLARIS_OPN2001", null);
            }
        }

        static Type OPN => typeof(ReceptionDonnee).Assembly.GetType("SaisieCodeBarres.Communication.OPN");

        static object OPNImport(LienSGBDM.ContexteFrontEnd ctx, ListeSaisie.ListeSaisieType type, out string serie)
        {
            object[] a = { ctx, (ListeSaisie.ListeSaisieType?)type, null, null, null };
            object r = OPN.GetMethod("ImportFromOPN2001", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, a);
            serie = (string)a[2];
            return r;
        }

        static object Appel(string nom, params object[] args)
        {
            try { return OPN.GetMethod(nom, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// B2/B3: the device check and the device swap go to the licence server (the stand-in,
        /// through the setting of the licence host), which refuses: an unknown device is not
        /// accepted, and no swap is made.
        /// </summary>
        [Fact]
        public void B3_ChangementAppareil_RefuseParLeServeurDeLicences()
        {
            Demarrer();
            string racine = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            var p = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(racine, "stubs", "licence_server.py")}\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string ancien;
            NetworkLayer.Utilitaires.HttpClient.Redirections.TryGetValue(NetworkLayer.Utilitaires.HttpClient.HoteLicences, out ancien);
            try
            {
                string port = p.StandardOutput.ReadLine().Trim().Split(' ', ':').Last();
                NetworkLayer.Utilitaires.HttpClient.Redirections[NetworkLayer.Utilitaires.HttpClient.HoteLicences] = "http://127.0.0.1:" + port;
                object check = Appel("_CheckDevice", new ProgressTraitment(), "OPN-2001", "123456");
                Assert.True(check is int && (int)check != 0);
                bool change;
                try { change = (bool)Appel("_ChangeDevice", new ProgressTraitment(), "OPN-2001", "111111", "123456"); }
                catch (Exception e) when (!(e is Xunit.Sdk.XunitException)) { change = false; }
                Assert.False(change);
            }
            finally
            {
                if (ancien == null) NetworkLayer.Utilitaires.HttpClient.Redirections.Remove(NetworkLayer.Utilitaires.HttpClient.HoteLicences);
                else NetworkLayer.Utilitaires.HttpClient.Redirections[NetworkLayer.Utilitaires.HttpClient.HoteLicences] = ancien;
                try { p.Kill(); } catch (InvalidOperationException) { }
                p.WaitForExit(5000);
            }
        }

        /// <summary>
        /// B4: the update after a download runs the update treatment of its kind: for a count
        /// entry linked to an open inventory of store 941, MAJINVBAR (stock plug-in) adds the
        /// counted quantity of the article to the inventory, marks the code done and the entry
        /// updated.
        /// </summary>
        [Fact]
        public void B4_MiseAJour_Inventaire_TraitementMAJINVBAR()
        {
            Demarrer();
            long no = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            TestDb.Exec($@"
INSERT INTO invent (no_invent, libelle, newformat, date, state) VALUES ({K(10)}, 'Inventaire 2031', true, '2031-12-13', 0) ON CONFLICT DO NOTHING;
INSERT INTO invmagasin (no_invmagasin, no_invent, no_magasin) VALUES ({K(11)}, {K(10)}, {K(1)}) ON CONFLICT DO NOTHING;
INSERT INTO libtaille (no_libtaille, libelle, ordre) VALUES ({K(12)}, 'U', 1) ON CONFLICT DO NOTHING;
INSERT INTO modele (no_modele, code_modele, libelle) VALUES ({K(13)}, 'INV14', 'Gilet') ON CONFLICT DO NOTHING;
INSERT INTO critmod (no_critmod, no_modele, libelle) VALUES ({K(14)}, {K(13)}, 'gris') ON CONFLICT DO NOTHING;
INSERT INTO invnewcritmod (no_invnewcritmod, no_invent, no_critmod) VALUES ({K(15)}, {K(10)}, {K(14)}) ON CONFLICT DO NOTHING;
INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin) VALUES ({K(16)}, {K(14)}, {K(12)}, {K(1)}) ON CONFLICT DO NOTHING;
INSERT INTO code (no_code, code, type) VALUES ({K(17)}, '3014000000019', 1) ON CONFLICT DO NOTHING;
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES ({K(17)}, {K(17)}, {K(14)}, {K(12)}) ON CONFLICT DO NOTHING;
INSERT INTO entinvbar (no_entinvbar, no_magasin, no_invent, libelle, maj) VALUES ({no}, {K(1)}, {K(10)}, 'FRS1', 0);
INSERT INTO invcode (no_invcode, no_entinvbar, code, qte_d, qte_m) VALUES (nextval('polaris_no'), {no}, '3014000000019', 4, 0);");
            var maj = new MAJInventaire();
            Assert.Equal($"{no} off", maj.Arguments(no.ToString(), false));
            var info = maj.Executer(new ProgressTraitment(), RepEnvironment.Current, no.ToString(), false);
            Assert.Same(info, maj.Resultat);
            Assert.Equal(4L, Convert.ToInt64(TestDb.Scalar($"SELECT sum(qsi) FROM invnewarticle WHERE no_invmagasin = {K(11)} AND no_article = {K(16)}")));
            Assert.Equal(4L, Convert.ToInt64(TestDb.Scalar($"SELECT qte_m FROM invcode WHERE no_entinvbar = {no}")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT maj FROM entinvbar WHERE no_entinvbar = {no}")));
        }

        static long Long(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        /// <summary>A new model of two sizes in store C1 (Part006EntrerTests.Donnees), CODE the barcode of its first size, whose article (ART) has STOCK.</summary>
        static (long critmod, long taille, long fournisseur, long collection) Article(string Code, int Stock, out long Art)
        {
            var d = Part006EntrerTests.Donnees(K(1));
            long no = Long("SELECT nextval('polaris_no')");
            TestDb.Exec($@"INSERT INTO code (no_code, code, type) VALUES ({no}, '{Code}', 1);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES ({no}, {no}, {d.critmod}, {d.taille});
UPDATE article SET stock = {Stock} WHERE no_critmod = {d.critmod} AND no_libtaille = {d.taille};");
            Art = Long($"SELECT no_article FROM article WHERE no_critmod = {d.critmod} AND no_libtaille = {d.taille}");
            return d;
        }

        /// <summary>Today as the terminal writes a date (a document dated later is closed as temporary).</summary>
        static string Aujourdhui => DateTime.Today.ToString("dd/MM/yyyy");

        /// <summary>The batch the serial terminal holding LIGNES gives when downloaded.</summary>
        static long Lot(params string[] Lignes)
        {
            string lien;
            var p = Terminal(Lignes, out lien);
            try
            {
                using (var ctx = Contexte(lien))
                {
                    Telecharger(ctx, new List<string>());
                    return Convert.ToInt64(Retour(ctx)[1]);
                }
            }
            finally { Arreter(p, lien); }
        }

        /// <summary>
        /// B4: a delivery downloaded (LIV) and updated (MAJRECBAR): its reception of the article,
        /// validated (closing option of receptions), and the stock 5 up.
        /// </summary>
        [Fact]
        public void B4_MiseAJour_Reception_TraitementMAJRECBAR()
        {
            Demarrer();
            long art;
            Article("3014000000200", 1, out art);
            long no = Lot("LIV1", Aujourdhui, "FRS3", C1, "-", "3014000000200q5");
            new MAJReceptionX().Executer(new ProgressTraitment(), RepEnvironment.Current, no.ToString(), false);
            Assert.Equal(5L, Long($"SELECT sum(d.qt_liv) FROM detmvt d JOIN ligmvt l USING(no_ligmvt) JOIN entmvt e USING(no_entmvt) WHERE d.no_article = {art} AND e.maj = 2 AND e.libelle = 'frs3'"));
            Assert.Equal(6L, Long($"SELECT stock FROM article WHERE no_article = {art}"));
            Assert.Equal(2L, Long($"SELECT maj FROM entrecbar WHERE no_entrecbar = {no}"));
        }

        /// <summary>
        /// B4: a delivery linked to an order of 4 (lienrecbar) and updated: the reception of the 3
        /// delivered against the order (detcde.qt_liv), the stock 3 up.
        /// </summary>
        [Fact]
        public void B4_MiseAJour_ReceptionSurCommande_TraitementMAJRECBAR()
        {
            Demarrer();
            long art, cde;
            var d = Article("3014000000309", 0, out art);
            using (var ctx = new ContexteMetier(new ProgressTraitment(), RepEnvironment.Current))
            {
                cde = Part006EntrerTests.Commande(ctx, d, 4, K(1));
                norteRo.Metier.Mouvement.MetierEntrer.LoadCommand(ctx, cde).Cloture(ctx, true);
            }
            long no = Lot("LIV1", Aujourdhui, "FRS4", C1, "-", "3014000000309q3");
            TestDb.Exec($"INSERT INTO lienrecbar (no_entcde, no_entrecbar) VALUES ({cde}, {no})");
            new MAJReceptionX().Executer(new ProgressTraitment(), RepEnvironment.Current, no.ToString(), false);
            Assert.Equal(3L, Long($"SELECT d.qt_liv FROM detcde d JOIN ligcde l USING(no_ligcde) WHERE l.no_entcde = {cde}"));
            Assert.Equal(3L, Long($"SELECT sum(d.qt_liv) FROM detmvt d JOIN ligmvt l USING(no_ligmvt) JOIN entmvt e USING(no_entmvt) WHERE e.no_entcde = {cde} AND e.maj = 2"));
            Assert.Equal(3L, Long($"SELECT stock FROM article WHERE no_article = {art}"));
        }

        /// <summary>
        /// B4: a transfer of two lines downloaded (TRA) from C1 to C2 (two articles held in both
        /// stores, sizes ordered from 1): one batch of two codes, updated (MAJTRABAR): both stocks
        /// move from C1 to C2.
        /// </summary>
        [Fact]
        public void B4_MiseAJour_TransfertDeuxLignes_TraitementMAJTRABAR()
        {
            Demarrer();
            var d1 = Article("3014000000606", 5, out _);
            var d2 = Article("3014000000705", 4, out _);
            string tailles = $"{d1.taille}, {d1.taille + 1}, {d2.taille}, {d2.taille + 1}";
            TestDb.Exec($@"UPDATE libtaille SET ordre = ordre + 1 WHERE no_libtaille IN ({tailles});
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, no_dispotaille) SELECT nextval('polaris_no'), no_critmod, {K(2)}, no_libtaille, no_dispotaille FROM article WHERE no_libtaille IN ({tailles})");
            long no = Lot("TRA2", Aujourdhui, "", "", "-", $"d{C1}c{C2}", "3014000000606q1", "3014000000705q2");
            Assert.Equal(2L, Long($"SELECT count(*) FROM tracode WHERE no_enttrabar = {no}"));
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), RepEnvironment.Current))
                PluginTaches.FindMAJTraitment("MAJTRABAR").CreateTraitment().Execute(ctx, no + " off");
            Assert.Equal("4 1 2 2", TestDb.Scalar($"SELECT string_agg(stock::text, ' ' ORDER BY no_critmod, no_magasin) FROM article WHERE no_libtaille IN ({d1.taille}, {d2.taille})"));
        }

        /// <summary>B4: a supplier return downloaded (RF) and updated (MAJMVTBAR): the stock of 5 goes down by the 2 returned.</summary>
        [Fact]
        public void B4_MiseAJour_RetourFournisseur_TraitementMAJMVTBAR()
        {
            Demarrer();
            long art;
            Article("3014000000408", 5, out art);
            long no = Lot("RF1", Aujourdhui, "FRS5", C1, "-", "3014000000408q2");
            new MAJAjustement().Executer(new ProgressTraitment(), RepEnvironment.Current, no.ToString(), false);
            Assert.Equal(3L, Long($"SELECT stock FROM article WHERE no_article = {art}"));
            Assert.Equal(2L, Long($"SELECT maj FROM entmvtbar WHERE no_entmvtbar = {no}"));
        }

        /// <summary>
        /// B4: a price change batch (entprixbar as the OPN-2001 import writes its header: date,
        /// label, no store) whose line gives the code the price 45, updated (MAJPRIXBAR): the
        /// article's sale price is 45.
        /// </summary>
        [Fact]
        public void B4_MiseAJour_ChangementDePrix_TraitementMAJPRIXBAR()
        {
            Demarrer();
            long art;
            Article("3014000000507", 2, out art);
            long no = Long("SELECT nextval('polaris_no')");
            TestDb.Exec($@"
INSERT INTO entprixbar (no_entprixbar, date, libelle, maj) VALUES ({no}, now(), 'Importation saisie par codes barres', 0);
INSERT INTO prixcode (no_prixcode, no_entprixbar, code, qte_d, pv) VALUES (nextval('polaris_no'), {no}, '3014000000507', 1, 45);");
            new MAJChangPrix().Executer(new ProgressTraitment(), RepEnvironment.Current, no.ToString(), false);
            Assert.Equal(45m, Convert.ToDecimal(TestDb.Scalar($"SELECT pva FROM article WHERE no_article = {art}")));
            Assert.Equal(2L, Long($"SELECT stock FROM article WHERE no_article = {art}"));
            // The same with the codes of the former base matched (setting ParamCodeBarresPrologBase): price 50.
            no = Long("SELECT nextval('polaris_no')");
            TestDb.Exec($@"
INSERT INTO entprixbar (no_entprixbar, date, libelle, maj) VALUES ({no}, now(), 'Importation saisie par codes barres', 0);
INSERT INTO prixcode (no_prixcode, no_entprixbar, code, qte_d, pv) VALUES (nextval('polaris_no'), {no}, '3014000000507', 1, 50);");
            var valeurs = (ParamsValues)RepEnvironment.Current.UserParams;
            valeurs.Stored["paramscodebarresprologbase"] = "1";
            try { new MAJChangPrix().Executer(new ProgressTraitment(), RepEnvironment.Current, no.ToString(), false); }
            finally { valeurs.Stored.Remove("paramscodebarresprologbase"); }
            Assert.Equal(50m, Convert.ToDecimal(TestDb.Scalar($"SELECT pva FROM article WHERE no_article = {art}")));
        }

        /// <summary>B4: the update of a batch number that does not exist is answered as MAJTRABAR answers it: nothing to update.</summary>
        [Fact]
        public void B4_MiseAJour_LotInconnu_RienAMettreAJour()
        {
            Demarrer();
            string transfert;
            using (var ctx = new ContexteReplicateur(new ProgressTraitment(), RepEnvironment.Current))
                transfert = PluginTaches.FindMAJTraitment("MAJTRABAR").CreateTraitment().Execute(ctx, K(99) + " off").ToString();
            Assert.Equal("Rien a mettre à jour", transfert);
            foreach (MiseAJourBar maj in new MiseAJourBar[] { new MAJReceptionX(), new MAJAjustement(), new MAJChangPrix() })
                Assert.Equal(transfert, maj.Executer(new ProgressTraitment(), RepEnvironment.Current, K(99).ToString(), false).ToString());
        }
    }
}
