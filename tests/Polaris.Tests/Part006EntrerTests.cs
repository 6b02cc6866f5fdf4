using System;
using System.Collections.Generic;
using System.Linq;
using norteRo.Metier.Mouvement;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006_norteRo: supplier orders and receptions (N27, MetierEntrer), reception against
    /// orders (N28, MetierRecCde), price valuation (N37, ValorisationKilometre). Each starts from
    /// the public calls other code makes (the replenishment task, the imports, the scan batches).
    /// </summary>
    public class Part006EntrerTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long Long(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        static long NouveauNo() => Long("SELECT nextval('polaris_no')");

        /// <summary>
        /// A model of a size grid (two sizes) with one colour and its articles in the store (the
        /// default one), a supplier and a collection; returns (critmod, first size, supplier, collection).
        /// </summary>
        internal static (long critmod, long taille, long fournisseur, long collection) Donnees(long Magasin = 16384)
        {
            long grille = NouveauNo(), modele = NouveauNo(), critmod = NouveauNo(), four = NouveauNo(), col = NouveauNo();
            TestDb.Exec($@"
INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'g{grille}');
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({grille + 1}, {grille}, 'S', 0), ({grille + 2}, {grille}, 'M', 1);
INSERT INTO modele (no_modele, code_modele, libelle, no_grille_taille) VALUES ({modele}, 'e{modele}', 'Modele {modele}', {grille});
INSERT INTO critmod (no_critmod, no_modele) VALUES ({critmod}, {modele});
INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({critmod + 1}, {critmod}, {grille + 1}), ({critmod + 2}, {critmod}, {grille + 2});
INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, no_dispotaille, pa, pva) VALUES ({NouveauNo()}, {critmod}, {Magasin}, {grille + 1}, {critmod + 1}, 10, 25), ({NouveauNo()}, {critmod}, {Magasin}, {grille + 2}, {critmod + 2}, 10, 25);
INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({four}, 'Fournisseur {four}');
INSERT INTO collection (no_collection, libelle) VALUES ({col}, 'Collection {col}');");
            return (critmod, grille + 1, four, col);
        }

        internal static long Commande(ContexteMetier ctx, (long critmod, long taille, long fournisseur, long collection) d, int qte, long Magasin = 16384)
        {
            var cde = MetierEntrer.CreateCommand(ctx);
            cde.AddEntete(Magasin);
            cde.SetAllNoFournisseur(d.fournisseur);
            cde.SetAllNoCollection(d.collection);
            cde.SetAllDateEnt(DateTime.Today);
            cde.SetAllLibelle("Commande essai");
            cde.SetAllFlagType(TypeCde.Saison);
            var ligne = cde.AddLigne(ctx, null, d.critmod)[0];
            var det = ligne.AddDetail(ctx, No_LibTaille: d.taille);
            det.Qte = qte;
            det.PA = 10m;
            det.PCF = 10m;
            cde.Sauvegarde(ctx, true);
            return cde.GetNoEntetes()[0];
        }

        /// <summary>
        /// The order closed, then qte of its first size received through MetierRecCde (as the
        /// barcode batches do), saved and closed; returns the reception.
        /// </summary>
        static long ReceptionCloturee(ContexteMetier ctx, (long critmod, long taille, long fournisseur, long collection) d, long cde, int qte)
        {
            MetierEntrer.LoadCommand(ctx, cde).Cloture(ctx, true);
            var rec = new MetierRecCde();
            rec.AddEntCde(ctx, cde);
            rec.SetAllDateEnt(DateTime.Today);
            rec.Add(d.critmod, d.taille, qte, 16384);
            rec.Sauvegarde(ctx);
            rec.Cloture(ctx);
            return rec.GetNoEntetes()[0];
        }

        // N27: a supplier order of one store is created with a line and a size (as the
        // replenishment task builds them), saved, then closed: header, line and detail are in the
        // base and the order is validated.
        [Fact]
        public void N27_CommandeFournisseur_CreeeLigneTailleCloturee()
        {
            var d = Donnees();
            long no;
            using (var ctx = Contexte())
            {
                no = Commande(ctx, d, 4);
                var relue = MetierEntrer.LoadCommand(ctx, no);
                relue.Cloture(ctx, true);
            }
            Assert.Equal(0L, no % 16384);
            Assert.Equal(d.fournisseur, Long($"SELECT no_fournisseur FROM entcde WHERE no_entcde = {no}"));
            Assert.Equal(4L, Long($"SELECT sum(d.qt_cde) FROM detcde d JOIN ligcde l USING(no_ligcde) WHERE l.no_entcde = {no}"));
            Assert.Equal(2L, Long($"SELECT maj FROM entcde WHERE no_entcde = {no}"));
        }
            // N28: a reception against the order: 3 of the 4 ordered units are received through
        // MetierRecCde (as the barcode batches do), saved and closed: the reception carries the
        // order's line, its detail the quantity received; the order detail counts the 3 delivered
        // and the article the 1 still on order (what the restock reads).
        [Fact]
        public void N28_ReceptionSurCommande_QuantiteRecueEtLienCommande()
        {
            var d = Donnees();
            long cde;
            using (var ctx = Contexte())
            {
                cde = Commande(ctx, d, 4);
                ReceptionCloturee(ctx, d, cde, 3);
            }
            long mvt = Long($"SELECT no_entmvt FROM entmvt WHERE no_entcde = {cde}");
            Assert.Equal(3L, Long($"SELECT sum(d.qt_liv) FROM detmvt d JOIN ligmvt l USING(no_ligmvt) WHERE l.no_entmvt = {mvt}"));
            Assert.Equal(1L, Long($"SELECT count(*) FROM ligmvt l JOIN ligcde c USING(no_ligcde) WHERE l.no_entmvt = {mvt} AND c.no_entcde = {cde}"));
            Assert.Equal(2L, Long($"SELECT maj FROM entmvt WHERE no_entmvt = {mvt}"));
            Assert.Equal(3L, Long($"SELECT d.qt_liv FROM detcde d JOIN ligcde l USING(no_ligcde) WHERE l.no_entcde = {cde}"));
            Assert.Equal(1L, Long($"SELECT cde FROM article WHERE no_critmod = {d.critmod} AND no_libtaille = {d.taille}"));
        }

        // N28 rule: an order received beyond its quantity (6 of 4) has nothing left on order and
        // leaves the 4 of the other open order on order (what the restock reads).
        [Fact]
        public void N28_ReceptionAuDelaDeLaCommande_LesAutresRestentEnCommande()
        {
            var d = Donnees();
            using (var ctx = Contexte())
            {
                MetierEntrer.LoadCommand(ctx, Commande(ctx, d, 4)).Cloture(ctx, true);
                ReceptionCloturee(ctx, d, Commande(ctx, d, 4), 6);
            }
            Assert.Equal(4L, Long($"SELECT cde FROM article WHERE no_critmod = {d.critmod} AND no_libtaille = {d.taille}"));
        }

        // N27 rule: a cancelled order not yet received is kept, flagged cancelled, and so are
        // its lines, whose ordered quantities go back to 0.
        [Fact]
        public void N27_AnnulationDeCommande_MarqueeAnnulee()
        {
            var d = Donnees();
            long no;
            using (var ctx = Contexte())
            {
                no = Commande(ctx, d, 2);
                MetierEntrer.Annulation(ctx, "cde", no);
            }
            Assert.True((bool)TestDb.Scalar($"SELECT annulation FROM entcde WHERE no_entcde = {no}"));
            Assert.True((bool)TestDb.Scalar($"SELECT bool_and(annulation) FROM ligcde WHERE no_entcde = {no}"));
            Assert.Equal(0L, Long($"SELECT sum(d.qt_cde) FROM detcde d JOIN ligcde l USING(no_ligcde) WHERE l.no_entcde = {no}"));
        }

        // N27 rule: a reception of several stores (as the central stock correction builds it,
        // one header added per store) keeps a header per store, with its lines and its stock.
        [Fact]
        public void N27_ReceptionDeDeuxMagasins_UnEnteteParMagasin()
        {
            var d = Donnees();
            long nice = NouveauNo();
            TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville) VALUES ({nice}, {TestDb.CodeMagasinLibre(nice)}, 'Nice {nice}', 'Nice')");
            List<long> entetes;
            using (var ctx = Contexte())
            {
                var rec = MetierEntrer.CreateReception(ctx);
                rec.SetAllNoFournisseur(d.fournisseur);
                rec.SetAllNoCollection(d.collection);
                rec.SetAllDateEnt(DateTime.Today);
                rec.AddEntete(16384);
                Assert.NotNull(rec.AddEntete(nice));
                rec.AddLigne(ctx, null, d.critmod);
                rec.GetAddLignes(ctx, d.critmod, 16384)[0].AddDetail(ctx, No_LibTaille: d.taille).Qte = 2;
                rec.GetAddLignes(ctx, d.critmod, nice)[0].AddDetail(ctx, No_LibTaille: d.taille + 1).Qte = 1;
                rec.Sauvegarde(ctx, true);
                rec.Cloture(ctx, true);
                entetes = rec.GetNoEntetes();
            }
            Assert.Equal(2, entetes.Count);
            Assert.Equal(1L, Long($"SELECT count(DISTINCT entmulti) FROM entmvt WHERE no_entmvt IN ({string.Join(",", entetes)})"));
            Assert.Equal(2L, Long($"SELECT stock FROM article WHERE no_critmod = {d.critmod} AND no_magasin = 16384 AND no_libtaille = {d.taille}"));
            Assert.Equal(1L, Long($"SELECT stock FROM article WHERE no_critmod = {d.critmod} AND no_magasin = {nice} AND no_libtaille = {d.taille + 1}"));
        }

        // N27 rule: a validated reception of an order is cancelled by a cancelling reception
        // (negative copy): the order is outstanding again and the stock goes back.
        [Fact]
        public void N27_AnnulationDeReceptionValidee_ParUnBonInverse()
        {
            var d = Donnees();
            long cde, mvt;
            using (var ctx = Contexte())
            {
                cde = Commande(ctx, d, 4);
                mvt = ReceptionCloturee(ctx, d, cde, 3);
                MetierEntrer.Annulation(ctx, "mvt", mvt);
            }
            Assert.Equal(1L, Long($"SELECT count(*) FROM entmvt WHERE no_entcde = {cde} AND no_entmvt <> {mvt} AND annulation AND maj = 2"));
            Assert.Equal(0L, Long($"SELECT d.qt_liv FROM detcde d JOIN ligcde l USING(no_ligcde) WHERE l.no_entcde = {cde}"));
            Assert.Equal(4L, Long($"SELECT cde FROM article WHERE no_critmod = {d.critmod} AND no_libtaille = {d.taille}"));
            Assert.Equal(0L, Long($"SELECT stock FROM article WHERE no_critmod = {d.critmod} AND no_libtaille = {d.taille}"));
        }

        // N28 rule: one reception gathers orders of one supplier only; orders of two suppliers
        // are refused before anything is written.
        [Fact]
        public void N28_ReceptionDeCommandesDeDeuxFournisseurs_Refusee()
        {
            var d1 = Donnees();
            var d2 = Donnees();
            using (var ctx = Contexte())
            {
                long c1 = Commande(ctx, d1, 1), c2 = Commande(ctx, d2, 1);
                Assert.Throws<logger.UEG_Exception>(() => MetierEntrer.CreateReception(ctx, new List<long> { c1, c2 }));
                Assert.Equal(0L, Long($"SELECT count(*) FROM entmvt WHERE no_entcde IN ({c1}, {c2})"));
            }
        }
    }
}
