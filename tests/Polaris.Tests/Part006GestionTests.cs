using System;
using System.IO;
using System.Linq;
using norteRo.Utilitaire;
using Polaris;
using PlugIns;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006, the stock plug-in's tasks and treatments (N4 count preparation, N6 defective goods,
    /// N7 MAJINVBAR, N8 time-based PAMP), each started where the program starts it: the task by its
    /// label (--tache), the treatment by its name (--maj).
    /// </summary>
    public class Part006GestionTests
    {
        static long K(int n) => 60900000000L + n * 16384L;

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

        static string Tache(RepEnvironment env, string Libelle)
        {
            var sortie = new StringWriter();
            int code = LigneDeCommande.Executer(new[] { "--tache", Libelle }, sortie, env);
            Assert.True(code == 0, sortie.ToString());
            Assert.False((bool)TestDb.Scalar($"SELECT erreur FROM crontache WHERE libelle = '{Libelle.Replace("'", "''")}'"), sortie.ToString());
            return sortie.ToString();
        }

        static string D(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>A model of one colour and one size (its grid), its article in a store of its own (stock, pamp given).</summary>
        static long Article(int Base, string Code, int Stock, decimal Pamp)
        {
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom, ville, quarantaine) VALUES ({K(Base)}, {9600 + Base / 100}, 'Boutique {Code}', 'Lyon', 0);
INSERT INTO niveau1 (no_niveau1, libelle) VALUES ({K(Base + 1)}, 'Femme');
INSERT INTO niveau2 (no_niveau2, libelle) VALUES ({K(Base + 2)}, 'Robe');
INSERT INTO niveau3 (no_niveau3, libelle) VALUES ({K(Base + 3)}, 'Longue');
INSERT INTO niveau4 (no_niveau4, libelle) VALUES ({K(Base + 4)}, 'Ete');
INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({K(Base + 10)}, 'Grille {Code}');
INSERT INTO modele (no_modele, code_modele, libelle, no_grille_taille, quarantaine) VALUES ({K(Base + 5)}, '{Code}', 'Robe {Code}', {K(Base + 10)}, 0);
INSERT INTO critmod (no_critmod, no_modele, no_niveau1, no_niveau2, no_niveau3, no_niveau4, quarantaine) VALUES ({K(Base + 6)}, {K(Base + 5)}, {K(Base + 1)}, {K(Base + 2)}, {K(Base + 3)}, {K(Base + 4)}, 0);
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({K(Base + 7)}, {K(Base + 10)}, 'T38', 0);
INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({K(Base + 11)}, {K(Base + 6)}, {K(Base + 7)});
INSERT INTO collection (no_collection, libelle) VALUES ({K(Base + 8)}, 'Ete {Code}');
INSERT INTO article (no_article, no_critmod, no_libtaille, no_dispotaille, no_magasin, stock, pamp, pa, pa_hc) VALUES ({K(Base + 9)}, {K(Base + 6)}, {K(Base + 7)}, {K(Base + 11)}, {K(Base)}, {Stock}, {Pamp.ToString(System.Globalization.CultureInfo.InvariantCulture)}, 0, 0);");
            return K(Base + 9);
        }

        /// <summary>A closed supplier reception of the article (store, quantity, purchase price, date).</summary>
        static void Reception(int Base, long Article, long Magasin, int Qte, decimal Pa, DateTime Date)
        {
            string pa = Pa.ToString(System.Globalization.CultureInfo.InvariantCulture);
            TestDb.Exec($@"
INSERT INTO entmvt (no_entmvt, code_ent, no_magasin, date_ent, keytlr, maj, annulation, flag_type, quarantaine) VALUES ({K(Base)}, {K(Base) % 100000}, {Magasin}, '{D(Date)}', {Base}, 2, false, 1, 0);
INSERT INTO ligmvt (no_ligmvt, no_entmvt) VALUES ({K(Base + 1)}, {K(Base)});
INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, qt_liv, pa, pa_hc, t_flag_type, t_maj, t_datevaleur, t_lastmodif) VALUES ({K(Base + 2)}, {K(Base + 1)}, {Article}, {Qte}, {pa}, {pa}, 1, 2, '{D(Date)}', now());");
        }

        // N8: the task recalculates the average purchase price along time: a sale made between two
        // receptions is costed at the average of the stock it came out of (10.00, not the later
        // price), and the article's PAMP is the value of what is left (5 x 10 + 10 x 20) / 15.
        [Fact]
        public void N8_RecalculPampTemporel_VenteEntreDeuxReceptions()
        {
            var env = Programme();
            long article = Article(0, "N8", 15, 0m);
            long magasin = K(0);
            DateTime j = DateTime.Today.AddDays(-3);
            // The program runs for this store, whose company's financial year began a month ago
            // (lines before it are left as they are).
            env.NoMagasin = magasin;
            TestDb.Exec($@"
INSERT INTO societe (no_societe, nom, date_exercice) VALUES ({K(50)}, 'Societe N8', '{D(DateTime.Today.AddDays(-30))}');
UPDATE magasin SET no_societe = {K(50)} WHERE no_magasin = {magasin};");
            Reception(20, article, magasin, 10, 10m, j);
            Reception(30, article, magasin, 10, 20m, j.AddDays(2));
            TestDb.Exec($@"
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES ({K(40)}, {magasin}, '{D(j.AddDays(1))}', 1);
INSERT INTO ligvte (no_ligvte, no_entvte, keytlr, annulation) VALUES ({K(41)}, {K(40)}, 1, false);
INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pamp, maj, date_vte, quarantaine, t_lastmodif) VALUES ({K(42)}, {K(41)}, {article}, 5, 0, 2, '{D(j.AddDays(1))}', 0, now());");

            Tache(env, "Recalcul PAMP temporel");

            Assert.Equal(10m, Convert.ToDecimal(TestDb.Scalar($"SELECT pamp FROM detvte WHERE no_detvte = {K(42)}")));
            Assert.Equal(16.6667m, Convert.ToDecimal(TestDb.Scalar($"SELECT pamp FROM article WHERE no_article = {article}")));
            Assert.NotNull(TestDb.Scalar("SELECT date_ref FROM crondateref WHERE nom = 'PATemporel'"));
        }

        /// <summary>Only this store, as the filter of a count names it.</summary>
        static string FiltreMagasin(long Magasin) => $"<filters quarantine=\"No\"><Magasin mode=\"Include\" MD=\"False\" CD=\"False\"><i>{Magasin}</i></Magasin></filters>";

        // N4: the task prepares a count of the stores of its filter at its date: the stock then is
        // the stock now plus what was sold since (3 + 2), written on the count's article line.
        [Fact]
        public void N4_PreparationInventaire_StockALaDateDuComptage()
        {
            var env = Programme();
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            long article = Article(100, "N4", 3, 10m);
            long magasin = K(100);
            TestDb.Exec($@"
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES ({K(120)}, {magasin}, '{D(DateTime.Now)}', 1);
INSERT INTO ligvte (no_ligvte, no_entvte, keytlr, annulation) VALUES ({K(121)}, {K(120)}, 1, false);
INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pamp, maj, date_vte, quarantaine) VALUES ({K(122)}, {K(121)}, {article}, 2, 10, 2, '{D(DateTime.Now)}', 0);");
            var inv = new norteRo.Utilitaire.Inventaires.Inventaire { Name = "Comptage N4", XMLFilter = FiltreMagasin(magasin) };
            Args("Préparation d'inventaire", inv.ToXml());

            string sortie = Tache(env, "Préparation d'inventaire");

            Assert.Contains("Comptage N4", sortie);
            long invent = Convert.ToInt64(TestDb.Scalar("SELECT no_invent FROM invent WHERE libelle = 'comptage n4'"));
            long invmagasin = Convert.ToInt64(TestDb.Scalar($"SELECT no_invmagasin FROM invmagasin WHERE no_invent = {invent} AND no_magasin = {magasin}"));
            Assert.Equal(5, Convert.ToInt32(TestDb.Scalar($"SELECT qsr FROM invnewarticle WHERE no_invmagasin = {invmagasin} AND no_article = {article}")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM invnewcritmod WHERE no_invent = {invent} AND no_critmod = {K(106)}")));
        }

        /// <summary>The arguments of the task as the task reads them.</summary>
        static T Lus<T>(RepEnvironment env, string Libelle) where T : SerializableXml<T>, new()
        {
            var t = (ralrifen_Systeme.Utilitaire.CronTacheWithArgs<T>)Polaris.Taches.GestionTaches.Trouver(Libelle).CreateTache();
            t.SetArgs(Polaris.Taches.GestionTaches.LireArgs(env, Libelle));
            return t.Configuration;
        }

        // The settings panels of N4, N5, N6, N8 on the tasks screen: each saves its task's
        // arguments and the task reads them; the count preparation runs under the name entered.
        [Fact]
        public void PanneauxDeReglage_N4_N5_N6_N8()
        {
            var env = Programme();
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            Article(500, "P18", 1, 10m);
            Args("Préparation d'inventaire", new norteRo.Utilitaire.Inventaires.Inventaire { XMLFilter = FiltreMagasin(K(500)) }.ToXml());
            using (var w = new Polaris.Taches.TachesWindow(env))
            {
                w.Show();
                w.Choisir("Préparation d'inventaire");
                Assert.IsType<Inventaires.InvPreparationCtrl>(w.Controle).Nom.Text = "Comptage P18";
                w.Enregistrer();
                w.ExecuterMaintenant();
                Assert.Contains("Comptage P18", w.Message);
                w.Choisir("SMS et Mailing automatique");
                Assert.IsType<Mailing.AutoSMS>(w.Controle).NJourA.Value = 2;
                w.Enregistrer();
                w.Choisir("Recalcul PAMP temporel");
                Assert.IsType<CronDesigner.CronTabConfControls.ArgsPaTemporel>(w.Controle).FinExercice.Checked = true;
                w.Enregistrer();
                w.Choisir("Gestion des défectueux");
                Assert.IsType<CronDesigner.CronTabConfControls.ArgsGDefectueux>(w.Controle);
                w.Enregistrer();
                Assert.Equal("Réglages enregistrés", w.Message);
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM invent WHERE libelle = 'comptage p18'")));
            Assert.Equal(2, Lus<SMSAutoOptions>(env, "SMS et Mailing automatique").NJourA);
            Assert.True(Lus<ParametrePATemporel>(env, "Recalcul PAMP temporel").modifFinExercice);
            Assert.NotNull(Lus<ParametreDefectueux>(env, "Gestion des défectueux"));
        }

        // N7: MAJINVBAR merges a barcode count file into its count: the scanned quantity of a code
        // goes to the entered quantity of its article, the code is marked as applied and the file
        // is closed.
        [Fact]
        public void N7_MAJINVBAR_FusionneUnFichierDeCodesBarres()
        {
            var env = Programme();
            long article = Article(200, "N7", 6, 10m);
            long magasin = K(200), critmod = K(206), taille = K(207);
            TestDb.Exec($@"
INSERT INTO invent (no_invent, libelle, date, newformat, quarantaine) VALUES ({K(220)}, 'comptage n7', '{D(DateTime.Today)}', true, 0);
INSERT INTO invmagasin (no_invmagasin, no_invent, no_magasin, quarantaine) VALUES ({K(221)}, {K(220)}, {magasin}, 0);
INSERT INTO invnewcritmod (no_invnewcritmod, no_invent, no_critmod, quarantaine) VALUES ({K(222)}, {K(220)}, {critmod}, 0);
INSERT INTO code (no_code, code, type, quarantaine) VALUES ({K(223)}, '2000000609007', 1, 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille, quarantaine) VALUES ({K(224)}, {K(223)}, {critmod}, {taille}, 0);
INSERT INTO entinvbar (no_entinvbar, no_invent, no_magasin, libelle, maj, quarantaine) VALUES ({K(225)}, {K(220)}, {magasin}, 'terminal 1', 0, 0);
INSERT INTO invcode (no_invcode, no_entinvbar, code, qte_d, qte_m, quarantaine) VALUES ({K(226)}, {K(225)}, '2000000609007', 4, 0, 0);");

            var sortie = new StringWriter();
            Assert.Equal(0, LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", K(225) + " on" }, sortie, env));

            Assert.Equal(4, Convert.ToInt32(TestDb.Scalar($"SELECT qsi FROM invnewarticle WHERE no_invmagasin = {K(221)} AND no_article = {article}")));
            Assert.Equal(4m, Convert.ToDecimal(TestDb.Scalar($"SELECT qte_m FROM invcode WHERE no_invcode = {K(226)}")));
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entinvbar WHERE no_entinvbar = {K(225)}")));
        }

        // N6: the task books the defective returns of the brands whose one supplier asks for a
        // destruction voucher: a stock correction (flag 87) of the returned quantity in the store,
        // listed in the task's message (its HTML mail body), and the return marked as handled.
        [Fact]
        public void N6_GestionDesDefectueux_BonDeDestruction()
        {
            var env = Programme();
            // The corrections are written in the store's current collection (its setting).
            ((ParamsValues)env.UserParams).SetStored(new System.Collections.Generic.Dictionary<string, string> { { "CollectionDefaut", "16384" } });
            long article = Article(300, "N6", 2, 12m);
            long magasin = K(300);
            TestDb.Exec($@"
UPDATE modele SET no_marque = {K(320)} WHERE no_modele = {K(305)};
UPDATE article SET pva = 30, pvaht = 25, pa_hc = 12 WHERE no_article = {article};
INSERT INTO fournisseur (no_fournisseur, nom, gdefectueux, quarantaine) VALUES ({K(321)}, 'Fournisseur N6', 1, 0);
INSERT INTO lienfourmarque (no_lienfourmarque, no_fournisseur, no_marque) VALUES ({K(322)}, {K(321)}, {K(320)});
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES ({K(323)}, {magasin}, '{D(DateTime.Now)}', 1);
INSERT INTO ligvte (no_ligvte, no_entvte, keytlr, annulation) VALUES ({K(324)}, {K(323)}, 1, false);
INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pamp, maj, date_vte, quarantaine, defectueux, gdefectueux) VALUES ({K(325)}, {K(324)}, {article}, -1, 12, 2, '{D(DateTime.Now)}', 0, true, false);");

            string sortie = Tache(env, "Gestion des défectueux");

            Assert.True((bool)TestDb.Scalar($"SELECT gdefectueux FROM detvte WHERE no_detvte = {K(325)}"));
            long bon = Convert.ToInt64(TestDb.Scalar($"SELECT e.no_entmvt FROM entmvt AS e JOIN ligmvt AS l USING(no_entmvt) JOIN detmvt AS d USING(no_ligmvt) WHERE d.no_article = {article} AND e.flag_type = 87"));
            Assert.Equal(-1, Convert.ToInt32(TestDb.Scalar($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {bon}")));
            Assert.Equal(magasin, Convert.ToInt64(TestDb.Scalar($"SELECT no_magasin FROM entmvt WHERE no_entmvt = {bon}")));
            Assert.Contains("Création du bon", sortie);
        }

        // N1: the stock plug-in's pages are in the parameters screen: the general options at the
        // top of the tree, their pages in order below; the default label type can be entered only
        // once it is forced, and a value entered is kept for the station.
        [Fact]
        public void N1_PagesDuPluginDeStock_DansLEcranDesParametres()
        {
            if (!PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any())
                PluginManager.Register(new norteRo.PluginGestionStock());
            var env = new RepEnvironment(TestDb.Pool, null);
            Polaris.Parametres.GestionParametres.Initialiser(env, 16384, "poste-n1");
            using (var w = new Polaris.Parametres.ParamsWindow(env))
            {
                w.Show();
                System.Windows.Forms.Application.DoEvents();
                var generales = w.Arbre.Nodes.Find("OptionsGenerales", true).Single();
                Assert.Null(generales.Parent);
                Assert.Equal("OptionsGenerales", w.Arbre.Nodes.Find("OptionsGeneralesSaisies", true).Single().Parent.Name);
                Assert.NotEmpty(w.Arbre.Nodes.Find("OptionsGeneralesPVF", true));
                Assert.NotEmpty(w.Arbre.Nodes.Find("ParamsChequecadeau", true));

                w.AfficherCategorie("OptionsGenerales");
                Assert.Equal("ABCDEFGHIJ", w.Editeur("MotPACode").Text);
                w.Editeur("MotPACode").Text = "KLMNOPQRST";

                w.AfficherCategorie("OptionsEtiquette");
                var force = (System.Windows.Forms.CheckBox)w.Editeur("ParamForceEtiquette");
                force.Checked = false;
                Assert.False(w.Editeur("ParamEtiquetteDefault").Enabled);
                force.Checked = true;
                Assert.True(w.Editeur("ParamEtiquetteDefault").Enabled);
                w.Enregistrer();
            }
            Assert.Equal("KLMNOPQRST", TestDb.Scalar("SELECT params_value FROM params_poste WHERE poste = 'poste-n1' AND lower(params_key) = 'motpacode'"));
            Assert.Equal("KLMNOPQRST", env.UserParams.GetString("MotPACode"));
        }
    }
}
