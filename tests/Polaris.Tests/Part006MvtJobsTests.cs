using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using norteRo.Metier.Mouvement;
using norteRo.Utilitaire;
using norteRo.Utilitaire.Inventaires;
using Polaris.Taches;
using PlugIns;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006_norteRo, the movement jobs that start elsewhere than a movement document: stock
    /// counts (N22), barcode transfer batches (N25), scan sessions (N29), central export and
    /// import (N30).
    /// </summary>
    public class Part006MvtJobsTests
    {
        static long NouveauNo() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static long Compte(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        /// <summary>
        /// As the program: the loader hands PluginTraitementsStock its parameters (its tasks and
        /// treatments are offered then), the filter categories are built.
        /// </summary>
        static RepEnvironment Programme()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0, IOLicence = IOLicence.IOLicence.NonLicencie() };
            RepEnvironment.Current = env;
            var traitements = PluginManager.Plugins.OfType<PluginTraitementsStock>().FirstOrDefault();
            if (traitements == null)
                PluginManager.Register(traitements = new PluginTraitementsStock());
            // The tasks of stock management are offered by the stock plug-in.
            if (!PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any())
                PluginManager.Register(new norteRo.PluginGestionStock());
            traitements.ApplyParams(env.UserParams);
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return env;
        }

        static ContexteMetier Contexte(RepEnvironment env) => new ContexteMetier(new ProgressTraitment(), env);

        static string FiltreMagasin(long NoMagasin) =>
            $"<filters quarantine=\"No\"><Magasin mode=\"Include\" MD=\"False\" CD=\"False\"><i>{NoMagasin}</i></Magasin></filters>";

        /// <summary>
        /// One store, a model with one colour on two sizes (S, M) with their barcodes, and the
        /// articles of the store: S with stock 7 (average cost 12), M with stock 0.
        /// </summary>
        sealed class Stock
        {
            public long Mag, Collection, Modele, Critmod, T1, T2, ArtS, ArtM;
            public int CodeMag;

            public string Code(long Taille) => "3" + (Taille / 16384).ToString("000000000000");

            public Stock()
            {
                Mag = NouveauNo(); Collection = NouveauNo(); Modele = NouveauNo(); Critmod = NouveauNo();
                T1 = NouveauNo(); T2 = NouveauNo(); ArtS = NouveauNo(); ArtM = NouveauNo();
                long grille = NouveauNo();
                CodeMag = (int)(Mag / 16384 % 30000);
                TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville, t_nomsociete, no_monnaies) VALUES ({Mag}, {CodeMag}, 'Boutique', 'Nantes', 'Societe', 16384)");
                TestDb.Exec($"INSERT INTO collection (no_collection, libelle, date_debut) VALUES ({Collection}, 'Ete', now())");
                TestDb.Exec($"INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'Grille')");
                TestDb.Exec($"INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille, ordre) VALUES ({T1}, 'S', {grille}, 1), ({T2}, 'M', {grille}, 2)");
                TestDb.Exec($"INSERT INTO modele (no_modele, code, code_modele, libelle, no_grille_taille) VALUES ({Modele}, 'M{Modele}', 'M{Modele}', 'Chemise', {grille})");
                TestDb.Exec($"INSERT INTO critmod (no_critmod, no_modele, no_collection, libelle, pva) VALUES ({Critmod}, {Modele}, {Collection}, 'Bleu', 30)");
                // The availability row of each size, which the articles of that size share.
                TestDb.Exec($"INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({T1 + 1}, {Critmod}, {T1}), ({T2 + 1}, {Critmod}, {T2})");
                TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_libtaille, no_dispotaille, no_magasin, stock, pa, pamp, pa_hc, pva) VALUES ({ArtS}, {Critmod}, {T1}, {T1 + 1}, {Mag}, 7, 12, 12, 12, 30), ({ArtM}, {Critmod}, {T2}, {T2 + 1}, {Mag}, 0, 12, 12, 12, 30)");
                foreach (long t in new[] { T1, T2 })
                {
                    long code = NouveauNo();
                    TestDb.Exec($"INSERT INTO code (no_code, code, type) VALUES ({code}, '{Code(t)}', 0)");
                    TestDb.Exec($"INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES ({NouveauNo()}, {code}, {Critmod}, {t})");
                }
            }

            /// <summary>A sale of Qte of the size S today (after a count dated yesterday).</summary>
            public void Vente(int Qte)
            {
                long ent = NouveauNo(), lig = NouveauNo();
                TestDb.Exec($"INSERT INTO entvte (no_entvte, date_vte, quarantaine) VALUES ({ent}, now(), 0)");
                TestDb.Exec($"INSERT INTO ligvte (no_ligvte, no_entvte) VALUES ({lig}, {ent})");
                TestDb.Exec($"INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pamp, date_vte, maj) VALUES ({NouveauNo()}, {lig}, {ArtS}, {Qte}, 12, now(), 2)");
            }
        }

        /// <summary>
        /// The count of the store prepared by the task "Préparation d'inventaire" (its settings as
        /// its settings control stores them), dated yesterday; returns its number.
        /// </summary>
        static long Preparer(RepEnvironment env, Stock s, string Nom)
        {
            var conf = new Inventaire { Date = DateTime.Now.Date.AddDays(-1), Name = Nom, XMLFilter = FiltreMagasin(s.Mag) };
            GestionTaches.EnregistrerArgs(env, "Préparation d'inventaire", conf.ToXml());
            var sortie = new StringWriter();
            int code = Polaris.LigneDeCommande.Executer(new[] { "--tache", "Préparation d'inventaire" }, sortie, env);
            Assert.True(code == 0, sortie.ToString());
            return Compte($"SELECT max(i.no_invent) FROM invent AS i JOIN invmagasin AS im USING(no_invent) WHERE im.no_magasin = {s.Mag}");
        }

        // N22 (preparation): the scheduled task creates the count of the store filtered by its
        // settings: one invent row (prepared), the store, the colour, and per article the stock
        // at the count's date (stock now plus what was sold since) as computed and reference stock.
        [Fact]
        public void N22_PreparationInventaire_ParLaTache()
        {
            var env = Programme();
            var s = new Stock();
            s.Vente(2);

            long inv = Preparer(env, s, "Inventaire N22");

            Assert.Equal("inventaire n22", TestDb.Scalar($"SELECT libelle FROM invent WHERE no_invent = {inv}"));
            Assert.Equal((int)InventaireStates.Prepare, Convert.ToInt32(TestDb.Scalar($"SELECT state FROM invent WHERE no_invent = {inv}")));
            Assert.Equal(1L, Compte($"SELECT count(*) FROM invnewcritmod WHERE no_invent = {inv} AND no_critmod = {s.Critmod}"));
            Assert.Equal(9L, Compte($"SELECT ia.qsr FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.no_article = {s.ArtS}"));
            Assert.Equal(9L, Compte($"SELECT ia.qsb FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.no_article = {s.ArtS}"));
            // An article without stock at that date gets no line.
            Assert.Equal(0L, Compte($"SELECT count(*) FROM invnewarticle WHERE no_article = {s.ArtM}"));
            Assert.False((bool)TestDb.Scalar("SELECT erreur FROM crontache WHERE libelle = 'Préparation d''inventaire'"));
        }
            /// <summary>A scan file of the store for the count, with (barcode, quantity) codes; returns its number.</summary>
        static long FichierScan(long Inv, Stock s, params (string Code, int Qte)[] Codes)
        {
            long ent = NouveauNo();
            TestDb.Exec($"INSERT INTO entinvbar (no_entinvbar, libelle, no_invent, no_magasin, date) VALUES ({ent}, 'Rayon chemises', {Inv}, {s.Mag}, now())");
            foreach (var c in Codes)
                TestDb.Exec($"INSERT INTO invcode (no_invcode, code, no_entinvbar, qte_d) VALUES ({NouveauNo()}, '{c.Code}', {ent}, {c.Qte})");
            return ent;
        }

        static long Qsi(long Inv, long NoArticle) =>
            Compte($"SELECT COALESCE(sum(ia.qsi), 0) FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {Inv} AND ia.no_article = {NoArticle}");

        // N22 (scan update): the treatment MAJINVBAR applies a scan file to its count: each known
        // barcode adds its quantity to the counted stock of its article (a line is made for an
        // article the preparation left out), the codes keep what was applied, the file is marked
        // done; an unknown barcode is only reported.
        [Fact]
        public void N22_MiseAJourDuComptage_ParLeTraitementMAJINVBAR()
        {
            var env = Programme();
            var s = new Stock();
            long inv = Preparer(env, s, "Inventaire scan");
            long fichier = FichierScan(inv, s, (s.Code(s.T1), 5), (s.Code(s.T2), 2), ("999999", 1));

            var sortie = new StringWriter();
            int code = Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, sortie, env);

            Assert.True(code == 0, sortie.ToString());
            Assert.Contains("999999", sortie.ToString());
            Assert.Equal(5L, Qsi(inv, s.ArtS));
            Assert.Equal(2L, Qsi(inv, s.ArtM));
            Assert.Equal(5L, Compte($"SELECT qte_m FROM invcode WHERE no_entinvbar = {fichier} AND code = '{s.Code(s.T1)}'"));
            Assert.Equal(0L, Compte($"SELECT qte_m FROM invcode WHERE no_entinvbar = {fichier} AND code = '999999'"));
            Assert.Equal(2L, Compte($"SELECT maj FROM entinvbar WHERE no_entinvbar = {fichier}"));
            Assert.Equal(1L, Compte($"SELECT quarantaine FROM entinvbar WHERE no_entinvbar = {fichier}"));
        }

        // N22 rule: a second update applies only what was scanned since the first (qte_d - qte_m);
        // forced ("on"), the whole scanned quantity is applied again.
        [Fact]
        public void N22_MiseAJourDuComptage_SeulementLeNouveauSaufForce()
        {
            var env = Programme();
            var s = new Stock();
            long inv = Preparer(env, s, "Inventaire reprise");
            long fichier = FichierScan(inv, s, (s.Code(s.T1), 5));
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, new StringWriter(), env);
            TestDb.Exec($"UPDATE invcode SET qte_d = 7 WHERE no_entinvbar = {fichier}");

            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, new StringWriter(), env);
            Assert.Equal(7L, Qsi(inv, s.ArtS));
            Assert.Equal(7L, Compte($"SELECT qte_m FROM invcode WHERE no_entinvbar = {fichier}"));

            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " on" }, new StringWriter(), env);
            Assert.Equal(14L, Qsi(inv, s.ArtS));
        }

        // N22 error path: a scan file linked to no count is only reported, nothing is written.
        [Fact]
        public void N22_MiseAJourDuComptage_FichierSansInventaire()
        {
            var env = Programme();
            var s = new Stock();
            long fichier = NouveauNo();
            TestDb.Exec($"INSERT INTO entinvbar (no_entinvbar, libelle, no_magasin) VALUES ({fichier}, 'Sans inventaire', {s.Mag})");
            TestDb.Exec($"INSERT INTO invcode (no_invcode, code, no_entinvbar, qte_d) VALUES ({NouveauNo()}, '{s.Code(s.T1)}', {fichier}, 3)");

            var sortie = new StringWriter();
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, sortie, env);

            Assert.Contains(fichier.ToString(), sortie.ToString());
            Assert.Equal(0L, Compte($"SELECT qte_m FROM invcode WHERE no_entinvbar = {fichier}"));
            Assert.Equal(0L, Compte($"SELECT maj FROM entinvbar WHERE no_entinvbar = {fichier}"));
        }

        // N22 (adjustment, validation): the gaps between counted and computed stock become an
        // inventory receipt (one detail per article, the gap as quantity) linked to the count, the
        // computed stock then equals the count; validating the count closes that receipt.
        [Fact]
        public void N22_AjustementPuisValidation()
        {
            var env = Programme();
            var s = new Stock();
            long inv = Preparer(env, s, "Inventaire ajuste");
            long fichier = FichierScan(inv, s, (s.Code(s.T1), 5), (s.Code(s.T2), 2));
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, new StringWriter(), env);

            using (var ctx = Contexte(env))
            {
                var inventaire = MetierInventaire.LoadInvent(ctx, inv.ToString());
                var filtre = ctx.CreateFilter("");
                filtre.FilterQuery(MetierInventaire.QueryAjustement);
                inventaire.AjustementAutomatique(ctx, filtre);
            }

            long entmvt = Compte($"SELECT no_entmvt FROM invent WHERE no_invent = {inv}");
            Assert.Equal((int)RepCommon.TypeMvt.InventaireOuverture, Convert.ToInt32(TestDb.Scalar($"SELECT flag_type FROM entmvt WHERE no_entmvt = {entmvt}")));
            Assert.Equal(-2L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {entmvt} AND d.no_article = {s.ArtS}"));
            Assert.Equal(2L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {entmvt} AND d.no_article = {s.ArtM}"));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.qsi <> ia.qsr"));

            using (var ctx = Contexte(env))
            {
                var inventaire = MetierInventaire.LoadInvent(ctx, inv.ToString());
                inventaire.SetInventState(InventaireStates.Valide);
                inventaire.Sauvegarde(ctx);
            }
            Assert.Equal((int)InventaireStates.Valide, Convert.ToInt32(TestDb.Scalar($"SELECT state FROM invent WHERE no_invent = {inv}")));
            Assert.Equal((int)RepCommon.OpMaj.Validee, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {entmvt}")));
        }
    }
}
