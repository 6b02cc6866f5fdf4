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
        static RepEnvironment Programme(Dictionary<string, string> Reglages = null)
        {
            var valeurs = new ParamsValues(new ParamsSet());
            if (Reglages != null)
                valeurs.SetStored(Reglages);
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0, IOLicence = IOLicence.IOLicence.NonLicencie() };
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

        static string FiltreMagasin(params long[] NoMagasins) =>
            $"<filters quarantine=\"No\"><Magasin mode=\"Include\" MD=\"False\" CD=\"False\">{string.Concat(NoMagasins.Select(m => $"<i>{m}</i>"))}</Magasin></filters>";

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
                CodeMag = TestDb.CodeMagasinLibre(Mag);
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
                    TestDb.Exec($"INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille, no_dispotaille) VALUES ({NouveauNo()}, {code}, {Critmod}, {t}, {t + 1})");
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
        /// The count of the store (and the other stores given) prepared by the task "Préparation d'inventaire" (its settings as
        /// its settings control stores them), dated yesterday; returns its number.
        /// </summary>
        static long Preparer(RepEnvironment env, Stock s, string Nom, params long[] AutresMagasins)
        {
            var conf = new Inventaire { Date = DateTime.Now.Date.AddDays(-1), Name = Nom, XMLFilter = FiltreMagasin(AutresMagasins.Prepend(s.Mag).ToArray()) };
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
            Assert.DoesNotContain("bon format", sortie.ToString());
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

        // N22 (scan update) in a store of the count that has no article of the model: the
        // articles of the scanned sizes are made in that store and hold the counted quantities,
        // the file is marked done, as in a store that holds the model.
        [Fact]
        public void N22_MiseAJourDuComptage_MagasinSansLeModele()
        {
            var env = Programme();
            var s = new Stock();
            long mag2 = Magasin("Sans le modele");
            long inv = Preparer(env, s, "Inventaire sans modele", mag2);
            long fichier = FichierScan(inv, s, (s.Code(s.T1), 3), (s.Code(s.T2), 1));
            TestDb.Exec($"UPDATE entinvbar SET no_magasin = {mag2} WHERE no_entinvbar = {fichier}");

            var sortie = new StringWriter();
            int code = Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, sortie, env);

            Assert.True(code == 0, sortie.ToString());
            Assert.Equal(3L, Qsi(inv, Compte($"SELECT no_article FROM article WHERE no_magasin = {mag2} AND no_critmod = {s.Critmod} AND no_libtaille = {s.T1}")));
            Assert.Equal(1L, Qsi(inv, Compte($"SELECT no_article FROM article WHERE no_magasin = {mag2} AND no_critmod = {s.Critmod} AND no_libtaille = {s.T2}")));
            Assert.Equal(2L, Compte($"SELECT maj FROM entinvbar WHERE no_entinvbar = {fichier}"));
        }

        // N22 error path: a scan file of a store that is not in its count gets the warning, nothing
        // of it is merged (no article made in that store, no count line).
        [Fact]
        public void N22_MiseAJourDuComptage_MagasinHorsDuComptage()
        {
            var env = Programme();
            var s = new Stock();
            long mag2 = Magasin("Hors comptage");
            long inv = Preparer(env, s, "Inventaire hors magasin");
            long fichier = FichierScan(inv, s, (s.Code(s.T1), 3));
            TestDb.Exec($"UPDATE entinvbar SET no_magasin = {mag2} WHERE no_entinvbar = {fichier}");

            var sortie = new StringWriter();
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, sortie, env);

            Assert.Contains("le magasin ne correspond pas", sortie.ToString());
            Assert.Equal(0L, Compte($"SELECT count(*) FROM article WHERE no_magasin = {mag2}"));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM invnewarticle AS ia JOIN article AS a USING(no_article) WHERE a.no_magasin = {mag2}"));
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

        /// <summary>The automatic adjustment of the count (its adjustment query).</summary>
        static void Ajuster(RepEnvironment env, long Inv)
        {
            using (var ctx = Contexte(env))
            {
                var inventaire = MetierInventaire.LoadInvent(ctx, Inv.ToString());
                var filtre = ctx.CreateFilter("");
                filtre.FilterQuery(MetierInventaire.QueryAjustement);
                inventaire.AjustementAutomatique(ctx, filtre);
            }
        }

        /// <summary>The count validated and saved.</summary>
        static void Valider(RepEnvironment env, long Inv)
        {
            using (var ctx = Contexte(env))
            {
                var inventaire = MetierInventaire.LoadInvent(ctx, Inv.ToString());
                inventaire.SetInventState(InventaireStates.Valide);
                inventaire.Sauvegarde(ctx);
            }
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

            Ajuster(env, inv);

            long entmvt = Compte($"SELECT no_entmvt FROM invent WHERE no_invent = {inv}");
            Assert.Equal((int)RepCommon.TypeMvt.InventaireOuverture, Convert.ToInt32(TestDb.Scalar($"SELECT flag_type FROM entmvt WHERE no_entmvt = {entmvt}")));
            Assert.Equal(-2L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {entmvt} AND d.no_article = {s.ArtS}"));
            Assert.Equal(2L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {entmvt} AND d.no_article = {s.ArtM}"));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.qsi <> ia.qsr"));

            Valider(env, inv);
            Assert.Equal((int)InventaireStates.Valide, Convert.ToInt32(TestDb.Scalar($"SELECT state FROM invent WHERE no_invent = {inv}")));
            Assert.Equal((int)RepCommon.OpMaj.Validee, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {entmvt}")));
        }
        // N22 (adjustment) of a count of two stores, the first without gap: the gaps of the second
        // store are details of that store's own inventory receipt, its stock counted once validated.
        [Fact]
        public void N22_Ajustement_SurLeBonDeChaqueMagasin()
        {
            var env = Programme();
            var s = new Stock();
            long mag2 = Magasin("Second magasin"), artS2 = NouveauNo(), artM2 = NouveauNo();
            TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_libtaille, no_dispotaille, no_magasin, stock, pa, pamp, pa_hc, pva) VALUES ({artS2}, {s.Critmod}, {s.T1}, {s.T1 + 1}, {mag2}, 3, 12, 12, 12, 30), ({artM2}, {s.Critmod}, {s.T2}, {s.T2 + 1}, {mag2}, 1, 12, 12, 12, 30)");
            long inv = Preparer(env, s, "Inventaire deux magasins", mag2);
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", FichierScan(inv, s, (s.Code(s.T1), 7)) + " off" }, new StringWriter(), env);
            long fichier2 = FichierScan(inv, s, (s.Code(s.T1), 5));
            TestDb.Exec($"UPDATE entinvbar SET no_magasin = {mag2} WHERE no_entinvbar = {fichier2}");
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier2 + " off" }, new StringWriter(), env);

            Ajuster(env, inv);

            string detail = "FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) JOIN entmvt AS e USING(no_entmvt) WHERE d.no_article = ";
            Assert.Equal(2L, Compte($"SELECT sum(d.qt_liv) {detail}{artS2} AND e.no_magasin = {mag2}"));
            Assert.Equal(-1L, Compte($"SELECT sum(d.qt_liv) {detail}{artM2} AND e.no_magasin = {mag2}"));
            Assert.Equal(0L, Compte($"SELECT count(*) {detail}{artS2} AND e.no_magasin <> {mag2}"));
            Valider(env, inv);
            Assert.Equal(5L, Compte($"SELECT stock FROM article WHERE no_article = {artS2}"));
        }
            /// <summary>
        /// Transfers are entered as direct transfers, the collection of barcode entries is found
        /// by date (the defaults of the stock plug-in).
        /// </summary>
        static RepEnvironment ProgrammeTransferts() => Programme(new Dictionary<string, string>
        {
            { "OptionsPolitiqueDeSaisie", ((int)MetierMvt.PolitiqueDeSaisie.TransfertDirect).ToString() },
            { "AutoCollection", "true" },
        });

        /// <summary>A second store (receiving), returns its number.</summary>
        static long Magasin(string Nom)
        {
            long mag = NouveauNo();
            TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville, t_nomsociete, no_monnaies) VALUES ({mag}, {TestDb.CodeMagasinLibre(mag)}, '{Nom}', 'Lyon', 'Societe', 16384)");
            return mag;
        }

        /// <summary>
        /// A barcode transfer batch as the handheld download writes it (ComPortable, file type 1):
        /// the header with its first code, then the other codes on the header number returned.
        /// </summary>
        static long LotTransfert(ContexteMetier ctx, Stock s, long MagR, params (string Code, int Qte)[] Codes)
        {
            var ins = new RepGestionBase.Replication.Instructions();
            ins.Add(MetierMvt.EntTraBar("Lot terminal", s.Collection.ToString(), DateTime.Now, 1.0m, MetierMvt.TypeUniversalMvt.EmissionTra, Codes[0].Code, Codes[0].Qte, s.Mag.ToString(), MagR.ToString()));
            string no = ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.Higher, RepCommon.Constantes.JobTypes.PDA_IMPORT_INVBAR).ReturnNo_Interne("enttrabar");
            ins.Clear();
            foreach (var c in Codes.Skip(1))
                ins.Add(MetierMvt.TraCode(c.Code, c.Qte, s.Mag.ToString(), MagR.ToString(), no));
            if (ins.Count > 0)
                ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.Higher, RepCommon.Constantes.JobTypes.PDA_IMPORT_INVBAR);
            return Convert.ToInt64(no);
        }

        // N25: a barcode transfer batch downloaded from a handheld terminal becomes a transfer
        // from its sending store to its receiving store (emission and reception, the scanned
        // quantities per size); its codes and the batch are marked done; an unknown barcode is
        // reported and left out.
        [Fact]
        public void N25_LotDeCodesBarres_DevientUnTransfert()
        {
            var env = ProgrammeTransferts();
            var s = new Stock();
            long magR = Magasin("Reception");
            using (var ctx = Contexte(env))
            {
                long lot = LotTransfert(ctx, s, magR, (s.Code(s.T1), 3), (s.Code(s.T2), 1), ("888888", 2));

                var mouvements = new List<long>();
                var log = MetierMvt.MiseTransfertBarre(ctx, lot.ToString(), false, mouvements);

                Assert.Contains("888888", log.ToString());
                // The store movements written come back to the caller.
                Assert.Contains(Compte($"SELECT no_mvtmagasin FROM mvtmagasin WHERE no_magasin = {s.Mag} AND no_magasinlien = {magR}"), mouvements);
                Assert.Equal(1L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin = {s.Mag} AND no_magasinlien = {magR} AND typeent = 64"));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin = {magR} AND no_magasinlien = {s.Mag} AND typeent = 128"));
                Assert.Equal(3L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {s.Mag} AND d.no_article = {s.ArtS}"));
                Assert.Equal(1L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {s.Mag} AND d.no_article = {s.ArtM}"));
                Assert.Equal(2L, Compte($"SELECT count(*) FROM tracode WHERE no_enttrabar = {lot} AND maj = 2 AND qte_m = qte_d"));
                Assert.Equal(2L, Compte($"SELECT maj FROM enttrabar WHERE no_enttrabar = {lot}"));
                Assert.Equal(1L, Compte($"SELECT quarantaine FROM enttrabar WHERE no_enttrabar = {lot}"));
            }
        }

        // MAJTRABAR, the update after a download (014, B4): run by its name, the treatment turns
        // the downloaded batch into its transfer; an unknown treatment or task name exits non-zero.
        [Fact]
        public void MAJTRABAR_LotTelecharge_DevientUnTransfert()
        {
            var env = ProgrammeTransferts();
            var s = new Stock();
            long magR = Magasin("Reception MAJTRABAR");
            long lot;
            using (var ctx = Contexte(env))
                lot = LotTransfert(ctx, s, magR, (s.Code(s.T1), 2));
            var sortie = new System.IO.StringWriter();
            Assert.True(Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJTRABAR", lot + " off" }, sortie, env) == 0, sortie.ToString());
            Assert.Equal(2L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {s.Mag} AND m.no_magasinlien = {magR} AND d.no_article = {s.ArtS}"));
            Assert.Equal(2L, Compte($"SELECT maj FROM enttrabar WHERE no_enttrabar = {lot}"));
            Assert.NotEqual(0, Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJXXXBAR", lot + " off" }, sortie, env));
            Assert.NotEqual(0, Polaris.LigneDeCommande.Executer(new[] { "--tache", "Tâche inconnue" }, sortie, env));
        }

        // N25 rule: a batch with only unknown barcodes writes no movement and leaves the batch
        // to be done.
        [Fact]
        public void N25_LotSansCodeConnu_RienNestEcrit()
        {
            var env = ProgrammeTransferts();
            var s = new Stock();
            long magR = Magasin("Reception");
            using (var ctx = Contexte(env))
            {
                long lot = LotTransfert(ctx, s, magR, ("777777", 2));

                var log = MetierMvt.MiseTransfertBarre(ctx, lot.ToString(), false, new List<long>());

                Assert.Contains("777777", log.ToString());
                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin IN ({s.Mag}, {magR})"));
                Assert.Equal(0L, Compte($"SELECT quarantaine FROM enttrabar WHERE no_enttrabar = {lot}"));
            }
        }
            /// <summary>
        /// The session the web-service host keeps for a handheld (keyed data), as the scan
        /// services receive it.
        /// </summary>
        sealed class SessionTerminal : norteRo.Metier.IWebServiceSession
        {
            readonly Dictionary<string, object> _Donnees = new Dictionary<string, object>();
            public string GetUnifiedID() => "terminal-1";
            public string NoProfil => "16384";
            public HashSet<string> GrantedApi { get; } = new HashSet<string>();
            public RepGestionSQL.ServerSide.Rights Rights => null;
            public T GetData<T>(string key, T defaultValue = default(T)) => _Donnees.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
            public T GetMandatoryData<T>(string key) => (T)_Donnees[key];
            public void SetData(string key, object data) { if (data == null) _Donnees.Remove(key); else _Donnees[key] = data; }
            public void SetData<T>(string key, T data) => SetData(key, (object)data);
            public string SessionName { get; set; }
            public void Close() { }
            public void Dispose() { }
        }

        static ContexteReplicateur ContexteApi(RepEnvironment env) => new ContexteReplicateur(new ProgressTraitment(), env);

        /// <summary>A barcode entry of the store of the given type, saved; returns its number.</summary>
        static long Saisie(ContexteMetier ctx, Stock s, norteRo.Metier.Mouvement.Barre.MetierBarre.TypeBarres Type, long? MagLien = null)
        {
            var b = new norteRo.Metier.Mouvement.Barre.MetierBarre();
            b.TypeEnt = Type;
            b.NoMagasin = s.Mag;
            if (MagLien != null) b.NoMagasinlien = MagLien;
            b.Libelle = "Saisie terminal";
            b.Sauvegarde(ctx, true);
            return b.NoBarreEnt.Value;
        }

        /// <summary>The codes read by the terminal added to the entry, as the OPN download does.</summary>
        static void Scanner(ContexteMetier ctx, long NoBarreEnt, params (string Code, int Qte)[] Codes)
        {
            var b = norteRo.Metier.Mouvement.Barre.MetierBarre.LoadFromBarreEnt(ctx, NoBarreEnt);
            foreach (var c in Codes)
                b.AddBarre(ctx, new norteRo.Metier.Mouvement.Barre.MetierBarre.BarreCode { Code = c.Code, Qte = c.Qte });
        }

        // N29 (scan session, adjustment): codes read on a terminal into an adjustment entry, then
        // the entry updated through the API: a closed stock adjustment of the store with the
        // scanned quantities; the codes keep what was posted.
        [Fact]
        public void N29_SaisieAjustement_MiseAJourParLApi()
        {
            var env = Programme();
            var s = new Stock();
            long no;
            using (var ctx = Contexte(env))
            {
                no = Saisie(ctx, s, norteRo.Metier.Mouvement.Barre.MetierBarre.TypeBarres.Ajutement);
                Scanner(ctx, no, (s.Code(s.T1), 2), (s.Code(s.T2), 1));
            }
            Assert.Equal(2L, Compte($"SELECT count(*) FROM barrecode WHERE no_barreent = {no}"));

            using (var api = ContexteApi(env))
                norteRo.Metier.Mouvement.Barre.MetierBarre.MajApi(api, new SessionTerminal(), no);

            long ent = Compte($"SELECT max(e.no_entmvt) FROM entmvt AS e JOIN ligmvt AS l USING(no_entmvt) WHERE e.no_magasin = {s.Mag}");
            Assert.Equal((int)RepCommon.TypeMvt.Ajustement, Convert.ToInt32(TestDb.Scalar($"SELECT flag_type FROM entmvt WHERE no_entmvt = {ent}")));
            Assert.Equal((int)RepCommon.OpMaj.Validee, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {ent}")));
            Assert.Equal(2L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {ent} AND d.no_article = {s.ArtS}"));
            Assert.Equal(1L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {ent} AND d.no_article = {s.ArtM}"));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM barrecode WHERE no_barreent = {no} AND qte <> qtemaj"));
        }

        // N29 rule: a control entry linked to no document is refused and leaves no transaction open.
        [Fact]
        public void N29_ControleSansBon_PasDeTransactionOuverte()
        {
            var env = Programme();
            var s = new Stock();
            long no;
            using (var ctx = Contexte(env))
            {
                no = Saisie(ctx, s, norteRo.Metier.Mouvement.Barre.MetierBarre.TypeBarres.ControlTrav);
                Scanner(ctx, no, (s.Code(s.T1), 2));
            }
            using (var api = ContexteApi(env))
            {
                norteRo.Metier.Mouvement.Barre.MetierBarre.MajApi(api, new SessionTerminal(), no);
                Assert.False(api.EnTransaction);
            }
        }

        // N29 rule: a size set by the terminal (SetBarreCode) keeps one line per size: the newest
        // line takes the quantity, the others are zeroed; a code of no size changes nothing.
        [Fact]
        public void N29_QuantiteParTaille_UneLigneParTaille()
        {
            var env = Programme();
            var s = new Stock();
            long no;
            using (var ctx = Contexte(env))
            {
                no = Saisie(ctx, s, norteRo.Metier.Mouvement.Barre.MetierBarre.TypeBarres.Ajutement);
                Scanner(ctx, no, (s.Code(s.T1), 2), (s.Code(s.T1), 3));
            }
            using (var api = ContexteApi(env))
            {
                norteRo.Metier.Mouvement.Barre.MetierBarre.SetBarreCode(api, new SessionTerminal(), no.ToString(), s.Code(s.T1), 4);
                norteRo.Metier.Mouvement.Barre.MetierBarre.SetBarreCode(api, new SessionTerminal(), no.ToString(), "0000424242", 9);
            }
            Assert.Equal(4L, Compte($"SELECT sum(qte) FROM barrecode WHERE no_barreent = {no}"));
            Assert.Equal(1L, Compte($"SELECT count(*) FROM barrecode WHERE no_barreent = {no} AND qte <> 0"));
            Assert.Equal(2L, Compte($"SELECT count(*) FROM barrecode WHERE no_barreent = {no}"));
        }

        // N29 error path: the API refuses an entry that does not exist, again when the same
        // terminal asks a second time.
        [Fact]
        public void N29_MiseAJourParLApi_SaisieInconnue()
        {
            var env = Programme();
            var session = new SessionTerminal();
            using (var api = ContexteApi(env))
            {
                var e = Assert.ThrowsAny<Exception>(() => norteRo.Metier.Mouvement.Barre.MetierBarre.MajApi(api, session, 999999L * 16384));
                Assert.Contains((999999L * 16384).ToString(), e.Message);
                Assert.ThrowsAny<Exception>(() => norteRo.Metier.Mouvement.Barre.MetierBarre.MajApi(api, session, 999999L * 16384));
            }
        }

        // N29 (scan session, shelf prices): the handheld command "chgpv" finds the store's draft
        // in-store movement of the day (as an earlier scan left it, with the colour's line) and
        // puts the scanned price on the articles of the scanned colour, the quantity being their
        // stock; closing the session closes that movement.
        [Fact]
        public void N29_ScanDePrixEnRayon_PuisCloture()
        {
            var env = Programme();
            var s = new Stock();
            long brouillon = NouveauNo();
            TestDb.Exec($"INSERT INTO entmvt (no_entmvt, code_ent, no_magasin, tag, maj, date_ent, flag_type, no_collection, entmulti, libelle, coef_pa, quarantaine, annulation) VALUES ({brouillon}, {brouillon / 16384}, {s.Mag}, 'chgpv', -1, current_date, {(int)RepCommon.TypeMvt.INVENTAIRE_EDS}, {s.Collection}, {brouillon}, 'Saisie par Rayonnage', 1, 0, false)");
            TestDb.Exec($"INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, ligmulti) VALUES ({NouveauNo()}, {brouillon}, {s.Critmod}, {brouillon})");
            var session = new SessionTerminal();
            List<long> clos;
            using (var api = ContexteApi(env))
            {
                norteRo.Metier.Mouvement.MetierEntrer.ScanCommandes(api, session, new[] { "chgpv", s.Code(s.T1), "19.90", s.Mag.ToString() });
                Assert.Equal((int)RepCommon.OpMaj.Brouillon, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {brouillon}")));
                Assert.Equal(19.90m, Convert.ToDecimal(TestDb.Scalar($"SELECT d.pv FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {brouillon} AND d.no_article = {s.ArtS}")));

                clos = norteRo.Metier.Mouvement.MetierEntrer.ScanCloture(api, session, "chgpv");
                Assert.Contains(brouillon, clos);
            }
            Assert.NotEqual((int)RepCommon.OpMaj.Brouillon, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {clos[0]}")));
        }
            /// <summary>
        /// The central data of the fixture: its brand tagged by the central server SRV, and the
        /// GTIN (type 1) barcode of each size, which the exchanges carry; returns the GTIN of size S.
        /// </summary>
        static string Central(Stock s)
        {
            long marque = NouveauNo();
            TestDb.Exec($"INSERT INTO marque (no_marque, libelle, tagmeta) VALUES ({marque}, 'Marque', 'srv:{marque}')");
            TestDb.Exec($"UPDATE modele SET no_marque = {marque} WHERE no_modele = {s.Modele}");
            foreach (long t in new[] { s.T1, s.T2 })
            {
                long code = NouveauNo();
                TestDb.Exec($"INSERT INTO code (no_code, code, type) VALUES ({code}, '5{t / 16384:000000000000}', 1)");
                TestDb.Exec($"INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille, no_dispotaille) VALUES ({NouveauNo()}, {code}, {s.Critmod}, {t}, {t + 1})");
            }
            return $"5{s.T1 / 16384:000000000000}";
        }

        static ralrifen_Systeme.MetaCentral.EtatServeur Serveur(params int[] CodesMagasins) => new ralrifen_Systeme.MetaCentral.EtatServeur
        {
            ServeurLicenceID = "SRV",
            MetaComportement = new ralrifen_Systeme.MetaCentral.MetaComportement { Magasins = CodesMagasins.Select(c => c.ToString()).ToList() },
        };

        // N30 (stock): a central stock received for a store (by GTIN and store code) that
        // differs from the local one is booked as a closed central-stock correction of the
        // difference, which moves the stock to the central one. The export is dated now (not later): a correction dated tomorrow (as Now + 1h is
        // after 23:00) is closed as temporary (maj 1) by Cloture.
        [Fact]
        public void N30_StockCentral_CorrigeLaDifference()
        {
            var env = Programme();
            var s = new Stock();
            string gtin = Central(s);
            var central = new norteRo.Metier.Mouvement.MetierEntrer.RefStocks { RefDateExecute = DateTime.Now };
            // A stock of a store code unknown here is skipped, the other one is still booked.
            central.InfStocks.Add(new norteRo.Metier.Mouvement.MetierEntrer.RefStocks.InfStock { Code = gtin, CodeMagasin = TestDb.CodeMagasinLibre(NouveauNo()), Stock = 3 });
            central.InfStocks.Add(new norteRo.Metier.Mouvement.MetierEntrer.RefStocks.InfStock { Code = gtin, CodeMagasin = s.CodeMag, Stock = 12 });
            using (var ctx = Contexte(env))
                norteRo.Metier.Mouvement.MetierEntrer.RefStocks.SetStock(ctx, Serveur(s.CodeMag).MetaComportement, central);

            long ent = Compte($"SELECT max(no_entmvt) FROM entmvt WHERE no_magasin = {s.Mag} AND flag_type = {(int)RepCommon.TypeMvt.MvtMetaCentral}");
            Assert.Equal(5L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {ent} AND d.no_article = {s.ArtS}"));
            Assert.Equal((int)RepCommon.OpMaj.Validee, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {ent}")));
            Assert.Equal(12L, Compte($"SELECT stock FROM article WHERE no_article = {s.ArtS}"));
        }

        // N30 rule: a central stock equal to the local one books nothing.
        [Fact]
        public void N30_Stock_EgalRienNestCorrige()
        {
            var env = Programme();
            var s = new Stock();
            string gtin = Central(s);
            var central = new norteRo.Metier.Mouvement.MetierEntrer.RefStocks { RefDateExecute = DateTime.Now.AddHours(1) };
            central.InfStocks.Add(new norteRo.Metier.Mouvement.MetierEntrer.RefStocks.InfStock { Code = gtin, CodeMagasin = s.CodeMag, Stock = 7 });
            using (var ctx = Contexte(env))
                norteRo.Metier.Mouvement.MetierEntrer.RefStocks.SetStock(ctx, Serveur(s.CodeMag).MetaComportement, central);
            Assert.Equal(0L, Compte($"SELECT count(*) FROM entmvt WHERE no_magasin = {s.Mag}"));
        }

        // N30 (movements): a closed reception of an exchanged store, of the central brand, is
        // exported with its GTIN lines and its tag; imported on another store (as the central
        // server sends it), it becomes a closed reception carrying that tag; sent again, it is not
        // imported twice.
        [Fact]
        public void N30_Mouvement_ExportePuisImporteUneFois()
        {
            var env = Programme();
            var s = new Stock();
            string gtin = Central(s);
            long ent = NouveauNo(), lig = NouveauNo();
            long keytlr = ent / 16384;
            TestDb.Exec($"INSERT INTO entmvt (no_entmvt, code_ent, keytlr, no_magasin, maj, date_ent, flag_type, no_collection, entmulti, libelle, tag, coef_pa, quarantaine, annulation) VALUES ({ent}, {keytlr}, {keytlr}, {s.Mag}, 2, current_date, {(int)RepCommon.TypeMvt.Reception}, {s.Collection}, {ent}, 'Arrivage', 'ARR', 1, 0, false)");
            TestDb.Exec($"INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, ligmulti) VALUES ({lig}, {ent}, {s.Critmod}, {lig})");
            TestDb.Exec($"INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, qt_liv, pa, pa_hc, pv) VALUES ({NouveauNo()}, {lig}, {s.ArtS}, 4, 12, 12, 30)");

            var etat = Serveur(s.CodeMag);
            var exportes = new List<norteRo.Metier.Mouvement.MetierEntrer.Mouvement>();
            using (var ctx = Contexte(env))
                norteRo.Metier.Mouvement.MetierEntrer.Mouvement.ExportMouvements(ctx, etat, exportes.Add);

            var mvt = exportes.Single(m => m.Keytlr == keytlr);
            Assert.Equal(gtin, mvt.Details.Single().Code);
            Assert.Equal(4, mvt.Details.Single().Qte);
            Assert.Equal(ralrifen_Systeme.MetaCentral.GetTagKeyTlr(keytlr, ""), etat.TagMouvement);

            // The central server sends it to another site, for its store, under its own tag.
            long magB = Magasin("Autre site");
            TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_libtaille, no_dispotaille, no_magasin, stock, pa, pamp, pa_hc, pva) VALUES ({NouveauNo()}, {s.Critmod}, {s.T1}, {s.T1 + 1}, {magB}, 0, 12, 12, 12, 30)");
            mvt.CodeMagasin = Convert.ToInt32(TestDb.Scalar($"SELECT code_magasin FROM magasin WHERE no_magasin = {magB}"));
            mvt.TagMeta = ralrifen_Systeme.MetaCentral.GetTagKeyTlr(keytlr, "SRV");
            for (int fois = 0; fois < 2; fois++)
            {
                // The server sends the movement once, then nothing more.
                var envoi = new Queue<norteRo.Metier.Mouvement.MetierEntrer.Mouvement>(new[] { mvt });
                using (var ctx = Contexte(env))
                    norteRo.Metier.Mouvement.MetierEntrer.Mouvement.ImportationMouvements(ctx, Serveur((int)mvt.CodeMagasin), tag => envoi.Count > 0 ? envoi.Dequeue() : null, code => null);
            }

            Assert.Equal(1L, Compte($"SELECT count(*) FROM entmvt WHERE no_magasin = {magB} AND tagmeta = '{mvt.TagMeta}'"));
            long importe = Compte($"SELECT no_entmvt FROM entmvt WHERE no_magasin = {magB}");
            Assert.Equal((int)RepCommon.OpMaj.Validee, Convert.ToInt32(TestDb.Scalar($"SELECT maj FROM entmvt WHERE no_entmvt = {importe}")));
            Assert.Equal(4L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {importe}"));
        }
            // N25/N29 (transfer entry): codes read on a terminal into a transfer entry of the store
        // towards another store, updated through the API: a transfer from the entry's store to
        // the linked store with the scanned quantities; the entry is then closed (refused again).
        [Fact]
        public void N29_SaisieTransfert_MiseAJourParLApi()
        {
            var env = ProgrammeTransferts();
            var s = new Stock();
            long magR = Magasin("Reception");
            long no;
            using (var ctx = Contexte(env))
            {
                no = Saisie(ctx, s, norteRo.Metier.Mouvement.Barre.MetierBarre.TypeBarres.Transfert, magR);
                Scanner(ctx, no, (s.Code(s.T1), 2), (s.Code(s.T2), 1));
            }

            using (var api = ContexteApi(env))
                norteRo.Metier.Mouvement.Barre.MetierBarre.MajApi(api, new SessionTerminal(), no);

            Assert.Equal(1L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin = {s.Mag} AND no_magasinlien = {magR} AND typeent = 64"));
            Assert.Equal(2L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {s.Mag} AND d.no_article = {s.ArtS}"));
            Assert.Equal(3L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {magR} AND m.typeent = 128"));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM barrecode WHERE no_barreent = {no} AND qte <> qtemaj"));
            using (var api = ContexteApi(env))
                Assert.ThrowsAny<Exception>(() => norteRo.Metier.Mouvement.Barre.MetierBarre.MajApi(api, new SessionTerminal(), no));
        }

        // N29 (scan session, zoning): the handheld command "zonecritmod" sets the shelf zone of
        // the scanned colour; an unknown barcode changes nothing.
        [Fact]
        public void N29_ScanDeZonage_DuneCouleur()
        {
            var env = Programme();
            var s = new Stock();
            using (var api = ContexteApi(env))
            {
                norteRo.Metier.Mouvement.MetierModele.ScanCommandes(api, new SessionTerminal(), new[] { "zonecritmod", "00" + s.Code(s.T2), "Allee B" });
                norteRo.Metier.Mouvement.MetierModele.ScanCommandes(api, new SessionTerminal(), new[] { "zonecritmod", "4040404040", "Allee C" });
            }
            Assert.Equal("allee b", TestDb.Scalar($"SELECT zonage FROM critmod WHERE no_critmod = {s.Critmod}"));
        }
            // N22 (direct entry): the grid of a colour shows per store and size the barcode, the
        // counted and computed stock; an adjustment entered on one size of the grid is booked on
        // the count's inventory receipt and added to the computed stock of that line.
        [Fact]
        public void N22_SaisieDirecte_GrilleEtAjustementDuneTaille()
        {
            var env = Programme();
            var s = new Stock();
            long inv = Preparer(env, s, "Inventaire grille");
            long fichier = FichierScan(inv, s, (s.Code(s.T1), 5));
            Polaris.LigneDeCommande.Executer(new[] { "--maj", "MAJINVBAR", fichier + " off" }, new StringWriter(), env);

            using (var ctx = Contexte(env))
            {
                var inventaire = MetierInventaire.LoadInvent(ctx, inv.ToString());
                var grille = inventaire.LoadCritmod(ctx, s.Critmod.ToString(), true);

                var cellule = grille.Entetes[s.Mag].Datas[1];
                Assert.Equal(s.Code(s.T1), cellule.Code_barres);
                Assert.Equal(5, cellule.QSI);
                Assert.Equal(7, cellule.QSR);
                Assert.Equal(0, cellule.QSA);

                cellule.QSA = cellule.QSI - cellule.QSR;
                inventaire.AjustementAutomatique(ctx, s.Critmod, new List<MetierInventaire.SaisieDirecteInfos> { cellule });
                Assert.Equal(cellule.QSA, cellule.QSOA);
            }
            long entmvt = Compte($"SELECT no_entmvt FROM invent WHERE no_invent = {inv}");
            Assert.Equal(-2L, Compte($"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt) WHERE l.no_entmvt = {entmvt} AND d.no_article = {s.ArtS}"));
            Assert.Equal(5L, Compte($"SELECT ia.qsr FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.no_article = {s.ArtS}"));
        }

        // N22 (markdown): a markdown given in percent is kept on the count lines of the filtered
        // articles as a fraction, bounded to 100 %.
        [Fact]
        public void N22_Decote_EnPourcentBornee()
        {
            var env = Programme();
            var s = new Stock();
            long inv = Preparer(env, s, "Inventaire decote");
            using (var ctx = Contexte(env))
            {
                var inventaire = MetierInventaire.LoadInvent(ctx, inv.ToString());
                inventaire.SaisieDecode(ctx, FiltreMagasin(s.Mag), 25);
                Assert.Equal(0.25m, Convert.ToDecimal(TestDb.Scalar($"SELECT ia.decote FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.no_article = {s.ArtS}")));
                inventaire.SaisieDecode(ctx, FiltreMagasin(s.Mag), 150);
                Assert.Equal(1m, Convert.ToDecimal(TestDb.Scalar($"SELECT ia.decote FROM invnewarticle AS ia JOIN invmagasin AS im USING(no_invmagasin) WHERE im.no_invent = {inv} AND ia.no_article = {s.ArtS}")));
            }
        }
            // N30 (models): a model asked by the central server by one of its GTINs is exported with
        // its colour, its sizes, their purchase and sale prices and their GTINs.
        [Fact]
        public void N30_Modele_ExporteParGtin()
        {
            var env = Programme();
            var s = new Stock();
            string gtin = Central(s);
            // What a model of the base carries: its classification, type, size and weight, customs code, unit.
            TestDb.Exec($"UPDATE modele SET no_classification = 16384, flag = 0, encombrement = 0, poids = 0, codedouane = '', unite = 0, tailleenvente = 1, tailleenachat = 1, quarantaine = 0 WHERE no_modele = {s.Modele}");
            List<norteRo.Metier.Mouvement.MetierModele.Modele> modeles;
            using (var ctx = Contexte(env))
                modeles = norteRo.Metier.Mouvement.MetierModele.Modele.Load(ctx, Serveur(s.CodeMag), "00" + gtin);

            var m = Assert.Single(modeles);
            Assert.Equal(s.Critmod, m.NoCritmod);
            Assert.Equal("M" + s.Modele, m.CodeModele);
            Assert.Equal(2, m.Tailles.Count);
            var taille = m.Tailles.Single(t => t.NoLibTaille == s.T1);
            Assert.Equal(30m, taille.PVA);
            Assert.Contains(gtin, taille.Gencods);
        }
    }
}
