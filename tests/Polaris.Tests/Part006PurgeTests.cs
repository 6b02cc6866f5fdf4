using System;
using System.IO;
using System.Linq;
using PlugIns;
using Polaris;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using norteRo.Utilitaire;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006: the database purge (N11, MetierSuppressionBASE, a periodic treatment of the
    /// daemon), started by a daemon pass (--daemon) as the program starts it.
    /// </summary>
    public class Part006PurgeTests
    {
        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static bool Existe(string table, long no) => Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM {table} WHERE no_{table} = {no}")) > 0;

        static RepEnvironment Programme(bool tlr = true)
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0, IsTLR = tlr };
            RepEnvironment.Current = env;
            // The loader hands each plug-in its parameters: PluginTraitementsStock inscribes its
            // periodic treatments then.
            var traitements = PluginManager.Plugins.OfType<PluginTraitementsStock>().FirstOrDefault();
            if (traitements == null)
                PluginManager.Register(traitements = new PluginTraitementsStock());
            traitements.ApplyParams(env.UserParams);
            return env;
        }

        /// <summary>
        /// Store codes are unique in a real base (MetierMagasin.Magasins keys the stores by code);
        /// other tests of this scratch base reuse codes (901...): those get distinct codes first.
        /// </summary>
        static void MagasinsAUnCodeChacun()
        {
            TestDb.Exec(@"WITH d AS (SELECT no_magasin, row_number() OVER (PARTITION BY code_magasin ORDER BY no_magasin) AS r FROM magasin),
 x AS (SELECT no_magasin, row_number() OVER (ORDER BY no_magasin) AS n FROM d WHERE r > 1),
 mx AS (SELECT max(code_magasin) AS m FROM magasin)
UPDATE magasin SET code_magasin = mx.m + x.n FROM x, mx WHERE x.no_magasin = magasin.no_magasin");
        }

        static string Demon(RepEnvironment env)
        {
            var sortie = new StringWriter();
            LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env);
            return sortie.ToString();
        }

        // N11: a daemon pass purges the rows quarantined more than a month ago (an order with its
        // lines, a bare movement), leaves the recent ones, the live ones and the invoiced
        // movement; it quarantines the barcode batches older than three months (kept for a month
        // more) and deletes those quarantined earlier with their codes; the discount vouchers
        // expired for a year and never returned go.
        [Fact]
        public void N11_Purge_ParUnPassageDuDemon()
        {
            var env = Programme();
            long ech1 = No(), ech2 = No(), ech3 = No(), cde = No(), lig = No(), mvt1 = No(), mvt2 = No(), mag2 = No(),
                bar1 = No(), bar2 = No(), code2 = No(), bon1 = No(), bon2 = No();
            TestDb.Exec($@"
INSERT INTO entech (no_entech, quarantaine, t_lastmodif) VALUES ({ech1}, 1, now() - interval '40 days'),
  ({ech2}, 1, now() - interval '10 days'), ({ech3}, 0, now() - interval '400 days');
INSERT INTO entcde (no_entcde, quarantaine, t_lastmodif) VALUES ({cde}, 1, now() - interval '40 days');
INSERT INTO ligcde (no_ligcde, no_entcde, quarantaine) VALUES ({lig}, {cde}, 0);
INSERT INTO mvtent (no_mvtent, quarantaine, t_lastmodif) VALUES ({mvt1}, 1, now() - interval '40 days'), ({mvt2}, 1, now() - interval '40 days');
INSERT INTO mvtmagasin (no_mvtmagasin, no_mvtent) VALUES ({mag2}, {mvt2});
INSERT INTO mvtmagasinfacture (no_mvtmagasinfacture, no_mvtmagasin) VALUES ({No()}, {mag2});
INSERT INTO barreent (no_barreent, quarantaine, t_lastmodif) VALUES ({bar1}, 0, now() - interval '100 days'), ({bar2}, 1, now() - interval '40 days');
INSERT INTO barrecode (no_barrecode, no_barreent, code) VALUES ({code2}, {bar2}, '3760001');
INSERT INTO bon (no_bon, type_bon, date_validite, date_retour) VALUES ({bon1}, 1, now() - interval '13 months', NULL),
  ({bon2}, 1, now() - interval '13 months', now() - interval '14 months');");

            string sortie = Demon(env);
            Assert.Contains("Suppression des données inutiles", sortie);
            Assert.DoesNotContain("ERREUR Suppression des données inutiles", sortie);

            Assert.False(Existe("entech", ech1));
            Assert.True(Existe("entech", ech2));
            Assert.True(Existe("entech", ech3));
            Assert.False(Existe("entcde", cde));
            Assert.False(Existe("ligcde", lig));
            Assert.False(Existe("mvtent", mvt1));
            Assert.True(Existe("mvtent", mvt2));
            Assert.True(Existe("mvtmagasin", mag2));
            Assert.True(Existe("barreent", bar1));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT quarantaine FROM barreent WHERE no_barreent = {bar1}")));
            Assert.False(Existe("barreent", bar2));
            Assert.False(Existe("barrecode", code2));
            Assert.False(Existe("bon", bon1));
            Assert.True(Existe("bon", bon2));
        }

        // N11 rule: only the head site (TLR) purges: elsewhere the pass deletes and flags nothing.
        [Fact]
        public void N11_HorsTLR_RienNEstSupprime()
        {
            long ech = No(), bar = No();
            TestDb.Exec($@"
INSERT INTO entech (no_entech, quarantaine, t_lastmodif) VALUES ({ech}, 1, now() - interval '40 days');
INSERT INTO barreent (no_barreent, quarantaine, t_lastmodif) VALUES ({bar}, 0, now() - interval '100 days');");
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme(tlr: false)))
                MetierSuppressionBASE.Delete(ctx);
            Assert.True(Existe("entech", ech));
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT quarantaine FROM barreent WHERE no_barreent = {bar}")));
        }

        // N11 rule: while a deferred operation (flag 2) is pending, the purge is put off whole.
        [Fact]
        public void N11_OperationEnDiffere_PurgeReportee()
        {
            long ech = No(), op = No();
            TestDb.Exec($@"
INSERT INTO entech (no_entech, quarantaine, t_lastmodif) VALUES ({ech}, 1, now() - interval '40 days');
INSERT INTO operations (no_operations, flag) VALUES ({op}, 2);");
            try
            {
                using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
                    MetierSuppressionBASE.Delete(ctx);
                Assert.True(Existe("entech", ech));
            }
            finally
            {
                TestDb.Exec($"DELETE FROM operations WHERE no_operations = {op}");
            }
        }

        // N37: a price rule entered for the lines of a pending reception (a purchase price of 14
        // for the model) is queued and saved as the profile's valuation linked to the line, then
        // applied: the detail of the reception takes the price and the entry is emptied.
        [Fact]
        public void N37_ValorisationKilometre_SaisieAutoPuisApplicationDePrix()
        {
            long modele = No(), critmod = No(), entmvt = No(), ligmvt = No(), article = No(), detmvt = No(), dispo = No();
            TestDb.Exec($@"
INSERT INTO modele (no_modele, code_modele) VALUES ({modele}, 'VK{modele}');
INSERT INTO critmod (no_critmod, no_modele, pm) VALUES ({critmod}, {modele}, false);
INSERT INTO article (no_article, no_critmod, no_dispotaille, no_magasin) VALUES ({article}, {critmod}, {dispo}, 16384);
INSERT INTO entmvt (no_entmvt, maj, annulation, flag_type, date_ent) VALUES ({entmvt}, 0, false, 1, now());
INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod) VALUES ({ligmvt}, {entmvt}, {critmod});
INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, pa, pa_hc, pv, pvht) VALUES ({detmvt}, {ligmvt}, {article}, 10, 10, 25, 20.83);");
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
            {
                var vk = new norteRo.Metier.Mouvement.Entrer.ValorisationKilometre(Convert.ToInt64(ctx.UserParams.No_Profil));
                vk.AppliqueSaisieAuto(ctx, $"m.no_modele = {modele}", "", 2, 14m, 0, 0m, new System.Collections.Generic.List<long> { entmvt });
                object nov = TestDb.Scalar($"SELECT no_valorisation FROM valorisation WHERE no_profil = {ctx.UserParams.No_Profil} AND no_critmod = {critmod}");
                Assert.NotNull(nov);
                Assert.Equal(14m, Convert.ToDecimal(TestDb.Scalar($"SELECT pa FROM valorisation WHERE no_valorisation = {nov}")));
                Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM valorisationlien WHERE no_valorisation = {nov} AND no_ligmvt = {ligmvt}")));
                Assert.True(vk.CptValorisation(ctx) >= 1);

                var info = vk.ApplicationDePrix(ctx, false);
                Assert.Equal(14m, Convert.ToDecimal(TestDb.Scalar($"SELECT pa FROM detmvt WHERE no_detmvt = {detmvt}")));
                Assert.Equal(25m, Convert.ToDecimal(TestDb.Scalar($"SELECT pv FROM detmvt WHERE no_detmvt = {detmvt}")));
                Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM valorisation WHERE no_profil = {ctx.UserParams.No_Profil}")));
            }
        }

        // N37 rule: a valuation whose prices are all zero counts (and is applied) only when zero
        // purchase prices are accepted (OKPAZero).
        [Fact]
        public void N37_PrixAZero_RetenuSeulementAvecOKPAZero()
        {
            long profil = No(), critmod = No();
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
            {
                var vk = new norteRo.Metier.Mouvement.Entrer.ValorisationKilometre(profil);
                vk.AddVks(critmod, null, norteRo.Metier.Mouvement.Entrer.ValorisationKilometre.TypeP.pa, 0m);
                vk.Sauvegarde(ctx);
                Assert.False(vk.IsASauvegarde);
                Assert.Equal(0L, vk.CptValorisation(ctx));
                vk.OKPAZero = true;
                Assert.Equal(1L, vk.CptValorisation(ctx));
            }
        }

        // N35: a lot plan is created for a store with a promotion group (20 %, one unit chosen by
        // a filter), saved, read back and closed: plan, store, group and unit rows are in the
        // base, the label is kept in lower case and the closed plan is marked modified.
        [Fact]
        public void N35_PlanDeLots_PromotionSauveeRelueCloturee()
        {
            long no;
            MagasinsAUnCodeChacun();
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
            {
                var plan = norteRo.Metier.Mouvement.MetierLotPlan.CreateLotPlan(ctx);
                plan.SetLotPlanLibelle("Soldes ETE");
                plan.SetLotPlanDateDebut(new DateTime(2026, 6, 24));
                plan.SetLotPlanDateFin(new DateTime(2026, 7, 21));
                plan.SetAllMagasin(new System.Collections.Generic.List<long> { 16384 });
                var groupe = plan.AddPromoGroup();
                groupe.Libelle = "Deux achetés";
                groupe.Pourcentage = 20m;
                var unite = groupe.GetPromoUnites().Single();
                unite.Qte = 2;
                unite.FiltreXML = "<filters quarantine=\"No\" />";
                plan.Sauvegarde(ctx);
                no = plan.GetLotPlanNoLotPlan().Value;
            }
            Assert.Equal("soldes ete", TestDb.Scalar($"SELECT libelle FROM lotplan WHERE no_lotplan = {no}"));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM lotplanmagasin WHERE no_lotplan = {no} AND no_magasin = 16384")));
            object ng = TestDb.Scalar($"SELECT no_promogroup FROM promogroup WHERE no_lotplan = {no}");
            Assert.Equal(0.2m, Convert.ToDecimal(TestDb.Scalar($"SELECT pourcentage FROM promogroup WHERE no_promogroup = {ng}")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT qte FROM promounite WHERE no_promogroup = {ng}")));
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
            {
                var relu = norteRo.Metier.Mouvement.MetierLotPlan.LoadLotPlan(ctx, no);
                Assert.Equal(new System.Collections.Generic.List<long> { 16384 }, relu.GetMagasins());
                var g = relu.LoadPromoGroup(ctx, Convert.ToInt64(ng));
                Assert.Equal(20m, g.Pourcentage);
                Assert.Equal("Deux achetés", g.Libelle);
                relu.Cloture(ctx);
            }
            Assert.Equal((long)RepCommon.OpMaj.OpModif, Convert.ToInt64(TestDb.Scalar($"SELECT maj FROM lotplan WHERE no_lotplan = {no}")));
        }

        // N35: a bundle of three of a colour is made in a plan: a bundle model coded after the
        // colour's model ("...x3") with its own colour, linked to the colour's collection and
        // season (existing rows, kept as they are), is created, the bundle keeps its quantity,
        // its component and one size row a size of the grid; a quantity of one makes no bundle.
        [Fact]
        public void N35_Lot_DeTroisCreeAvecSonModele()
        {
            long grille = No(), modele = No(), critmod = No(), t1 = No(), t2 = No(), col = No(), no;
            TestDb.Exec($@"
INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'g{grille}');
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({t1}, {grille}, 'S', 0), ({t2}, {grille}, 'M', 1);
INSERT INTO modele (no_modele, code_modele, libelle, no_grille_taille) VALUES ({modele}, 'LP{modele}', 'Chaussette', {grille});
INSERT INTO saison (no_saison, libelle) VALUES ({col}, 'ete');
INSERT INTO collection (no_collection, libelle, no_saison) VALUES ({col}, 'ete {col}', {col});
INSERT INTO critmod (no_critmod, no_modele, no_collection, no_saison) VALUES ({critmod}, {modele}, {col}, {col});
INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({critmod + 1}, {critmod}, {t1}), ({critmod + 2}, {critmod}, {t2});
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, no_dispotaille, pa, pva, stock) VALUES
  ({No()}, {critmod}, 16384, {t1}, {critmod + 1}, 2, 5, 9), ({No()}, {critmod}, 16384, {t2}, {critmod + 2}, 2, 5, 6);");
            MagasinsAUnCodeChacun();
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
            {
                var plan = norteRo.Metier.Mouvement.MetierLotPlan.CreateLotPlan(ctx);
                plan.SetLotPlanLibelle("Lots");
                plan.SetAllMagasin(new System.Collections.Generic.List<long> { 16384 });
                Assert.Null(plan.LoadOrCreatCritmodToLotQte(ctx, critmod, 1));
                var lot = plan.LoadOrCreatCritmodToLotQte(ctx, critmod, 3);
                Assert.Equal(2, lot.GetLotPrix(ctx).Count);
                plan.Sauvegarde(ctx);
                no = plan.GetLotPlanNoLotPlan().Value;
            }
            object modeleLot = TestDb.Scalar($"SELECT no_modele FROM modele WHERE lower(code_modele) = 'lp{modele}x3'");
            Assert.NotNull(modeleLot);
            object nolot = TestDb.Scalar($"SELECT no_lot FROM lot WHERE no_lotplan = {no}");
            Assert.Equal(3L, Convert.ToInt64(TestDb.Scalar($"SELECT qte FROM lot WHERE no_lot = {nolot}")));
            Assert.Equal(Convert.ToInt64(modeleLot), Convert.ToInt64(TestDb.Scalar($"SELECT c.no_modele FROM lot JOIN critmod AS c USING(no_critmod) WHERE no_lot = {nolot}")));
            Assert.Equal($"{col} {col} ete {col} ete", TestDb.Scalar($@"SELECT c.no_collection || ' ' || c.no_saison || ' ' || o.libelle || ' ' || s.libelle
 FROM lot JOIN critmod AS c USING(no_critmod) JOIN collection AS o USING(no_collection) JOIN saison AS s ON s.no_saison = c.no_saison WHERE no_lot = {nolot}"));
            Assert.Equal(critmod, Convert.ToInt64(TestDb.Scalar($"SELECT no_critmod FROM lotcomposant WHERE no_lot = {nolot}")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM lottaille WHERE no_lot = {nolot}")));
        }

        // N35: two bundles of three are put in stock for the first size: the plan's reception
        // receives the bundles and takes six of the colour out of stock, and the plan keeps the
        // reception.
        [Fact]
        public void N35_Lot_StockDuModeleTransfereDansLeLot()
        {
            long grille = No(), modele = No(), critmod = No(), t1 = No(), t2 = No(), no;
            TestDb.Exec($@"
INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'g{grille}');
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({t1}, {grille}, 'S', 0), ({t2}, {grille}, 'M', 1);
INSERT INTO modele (no_modele, code_modele, libelle, no_grille_taille) VALUES ({modele}, 'LQ{modele}', 'Chaussette', {grille});
INSERT INTO critmod (no_critmod, no_modele) VALUES ({critmod}, {modele});
INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({critmod + 1}, {critmod}, {t1}), ({critmod + 2}, {critmod}, {t2});
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, no_dispotaille, pa, pva, stock) VALUES
  ({No()}, {critmod}, 16384, {t1}, {critmod + 1}, 2, 5, 9), ({No()}, {critmod}, 16384, {t2}, {critmod + 2}, 2, 5, 6);");
            MagasinsAUnCodeChacun();
            using (var ctx = new ContexteMetier(new ProgressTraitment(), Programme()))
            {
                var plan = norteRo.Metier.Mouvement.MetierLotPlan.CreateLotPlan(ctx);
                plan.SetLotPlanLibelle("Lots stock");
                plan.SetAllMagasin(new System.Collections.Generic.List<long> { 16384 });
                var lot = plan.LoadOrCreatCritmodToLotQte(ctx, critmod, 3);
                var prix = lot.GetLotPrix(ctx).Single(p => p.Taille.No_LibTaille == t1);
                prix.NewQte = 2;
                plan.Sauvegarde(ctx);
                no = plan.GetLotPlanNoLotPlan().Value;
            }
            object entmvt = TestDb.Scalar($"SELECT no_entmvt FROM lotplan WHERE no_lotplan = {no}");
            Assert.NotNull(entmvt);
            Assert.Equal(-6L, Convert.ToInt64(TestDb.Scalar($@"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt)
 WHERE l.no_entmvt = {entmvt} AND l.no_critmod = {critmod}")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($@"SELECT sum(d.qt_liv) FROM detmvt AS d JOIN ligmvt AS l USING(no_ligmvt)
 WHERE l.no_entmvt = {entmvt} AND l.no_critmod <> {critmod}")));
        }
    }
}
