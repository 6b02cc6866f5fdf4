using System;
using System.Collections.Generic;
using System.Linq;
using norteRo.Metier.Mouvement;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Models and articles (N32) and barcodes (N33): need MetierModele in the build.</summary>
    public partial class Part006ModeleTests
    {
        /// <summary>A model of the grid with one criterion (level 1 label), not saved.</summary>
        static MetierModele NouveauModele(string code, long grille, string couleur)
        {
            var m = new MetierModele();
            m.SetModeleCode_Modele(code);
            m.SetModeleLibelle("Modele " + code);
            m.SetModeleGrilleTaille(grille);
            var magic = m.AddCritMod();
            m.GetCritMod(magic).SetNiveau(1, (long?)null, couleur);
            return m;
        }

        // N32: a model is created with a size grid, a criterion (new colour level) and the
        // articles of two sizes in the default store; saved, the rows are in the base and the
        // model reads back with its sizes.
        [Fact]
        public void N32_Modele_CreeAvecCritereEtArticles()
        {
            string code = "m" + Unique();
            long grille = Grille("S", "M", "L");
            long no_modele;
            using (var ctx = Contexte())
            {
                var m = NouveauModele(code, grille, "rouge " + code);
                var crit = m.GetCritMod();
                crit.AddArticle(ctx, 16384, grille + 1, PA: 10m, PVTTC: 25m);
                crit.AddArticle(ctx, 16384, grille + 2, PA: 10m, PVTTC: 25m);
                m.Sauvegarde(ctx);
                no_modele = Long($"SELECT no_modele FROM modele WHERE code_modele = '{code}'");
            }
            Assert.Equal(0L, no_modele % 16384);
            long no_critmod = Long($"SELECT no_critmod FROM critmod WHERE no_modele = {no_modele}");
            Assert.Equal(2L, Long($"SELECT count(*) FROM article WHERE no_critmod = {no_critmod} AND no_magasin = 16384 AND pva = 25"));
            // Each size has its availability row, shared by the articles of that size.
            Assert.Equal(2L, Long($"SELECT count(DISTINCT a.no_dispotaille) FROM article a JOIN dispotaille d USING(no_dispotaille) WHERE a.no_critmod = {no_critmod} AND d.no_critmod = {no_critmod} AND d.no_libtaille = a.no_libtaille"));
            Assert.Equal("rouge " + code, (string)TestDb.Scalar($"SELECT n.libelle FROM critmod c JOIN niveau1 n USING(no_niveau1) WHERE c.no_critmod = {no_critmod}"));

            using (var ctx = Contexte())
            {
                var relu = MetierModele.LoadFromModele(ctx, no_modele);
                Assert.Equal(code, relu.GetModeleCode_Modele());
                Assert.Equal(grille, relu.GetModeleGrilleTaille());
                Assert.Equal(new[] { "S", "M", "L" }, relu.GetTailles(ctx, true).Select(t => t.LibTaille).ToArray());
                Assert.True(relu.GetCritMod().isArticleExiste(grille + 2));
                Assert.False(relu.GetCritMod().isArticleExiste(grille + 3));
                // A sale size written and read back in metres is the size written.
                var metre = new ConvertionMetrique { UniteMettre = UniteMettre.Metre };
                relu.SetModeleTailleEnVente(1250, SystemeMetrique.Metrique, metre);
                Assert.Equal(1250, relu.GetModeleTailleEnVente(SystemeMetrique.Metrique, metre));
            }
        }

        // N32 (grid change): a model with stock (grid S, M) and a code typed for M is moved to a grid
        // X1, X2, X3: its articles and codes follow to X1, X2 with stock and prices, the model
        // reads those sizes back in use, and the next reception adds to the same article row.
        [Fact]
        public void N32_ChangementDeGrille_ArticlesSuiventPuisReceptionSurLesMemesLignes()
        {
            var d = Part006EntrerTests.Donnees();
            long modele = Long($"SELECT no_modele FROM critmod WHERE no_critmod = {d.critmod}");
            long grille = Grille("X1", "X2", "X3");
            TestDb.Exec($"INSERT INTO critcode (no_critcode, no_critmod, no_dispotaille, no_libtaille) VALUES ({NouveauNo()}, {d.critmod}, {d.critmod + 1}, {d.taille})");
            void Recoit(ContexteMetier ctx, long taille, int qte)
            {
                var rec = MetierEntrer.CreateReception(ctx);
                rec.SetAllNoFournisseur(d.fournisseur);
                rec.SetAllNoCollection(d.collection);
                rec.SetAllDateEnt(DateTime.Today);
                rec.AddEntete(16384);
                rec.AddLigne(ctx, null, d.critmod);
                rec.GetAddLignes(ctx, d.critmod, 16384)[0].AddDetail(ctx, No_LibTaille: taille).Qte = qte;
                rec.Sauvegarde(ctx, true);
                rec.Cloture(ctx, true);
            }
            using (var ctx = Contexte())
            {
                Recoit(ctx, d.taille, 3);
                var g = MetierModele.LoadFromModele(ctx, modele);
                g.GetTailles(ctx, true);
                g.AddGencod(ctx, false).AddGencod(g.GetCritMod(), g.GetTaille(d.taille + 1), "5" + Unique().GetHashCode().ToString("D9").Replace("-", "3").Substring(0, 9) + "012");
                g.Sauvegarde(ctx);
                var m = MetierModele.LoadFromModele(ctx, modele);
                m.GetTailles(ctx, grille);
                m.SetModeleGrilleTaille(grille);
                Assert.Empty(m.ListCheckData(ctx));
                m.Sauvegarde(ctx);

                Assert.Equal($"{grille + 1}:3:25|{grille + 2}:0:25", TestDb.Scalar($"SELECT string_agg(no_libtaille || ':' || stock || ':' || pva::int, '|' ORDER BY no_libtaille) FROM article WHERE no_critmod = {d.critmod}"));
                Assert.Equal(0L, Long($"SELECT count(*) FROM article a JOIN dispotaille t USING(no_dispotaille) WHERE a.no_critmod = {d.critmod} AND a.no_libtaille <> t.no_libtaille"));
                Assert.Equal($"{grille + 1}|{grille + 2}", TestDb.Scalar($"SELECT string_agg(no_libtaille::text, '|' ORDER BY no_libtaille) FROM critcode WHERE no_critmod = {d.critmod}"));
                Assert.Equal(new[] { true, true, false }, MetierModele.LoadFromModele(ctx, modele).GetTailles(ctx).Select(t => t.Existe).ToArray());

                Recoit(ctx, grille + 1, 2);
            }
            Assert.Equal($"{grille + 1}:5|{grille + 2}:0", TestDb.Scalar($"SELECT string_agg(no_libtaille || ':' || stock, '|' ORDER BY no_libtaille) FROM article WHERE no_critmod = {d.critmod}"));
        }

        // N32 rule: a model without criterion (8) or with two identical criteria (9) is refused
        // and nothing is written.
        [Fact]
        public void N32_Modele_SansCritereOuCriteresIdentiquesRefuse()
        {
            string code = "m" + Unique();
            long grille = Grille("U");
            using (var ctx = Contexte())
            {
                var vide = new MetierModele();
                vide.SetModeleCode_Modele(code);
                vide.SetModeleGrilleTaille(grille);
                Assert.Contains(8, vide.ListCheckData(ctx));
                Assert.Throws<CheckDataException>(() => vide.Sauvegarde(ctx));

                var double_ = NouveauModele(code, grille, "bleu");
                double_.GetCritMod(double_.AddCritMod()).SetNiveau(1, (long?)null, "BLEU");
                foreach (var c in double_.GetCritMods())
                    for (byte n = 2; n <= 4; n++) c.SetNiveau(n, 16384L, "");
                Assert.Equal(new[] { 9 }, double_.ListCheckData(ctx).ToArray());
                Assert.Throws<CheckDataException>(() => double_.Sauvegarde(ctx));
            }
            Assert.Equal(0L, Long($"SELECT count(*) FROM modele WHERE code_modele = '{code}'"));
        }

        // N33: the barcodes of a saved model: one typed per size of its criterion, saved with
        // the model (codes and their critcode links), read back by size.
        [Fact]
        public void N33_Gencods_SaisisEtSauvesAvecLeModele()
        {
            string code = "m" + Unique();
            long grille = Grille("S", "M");
            string ean1 = "3" + Unique().GetHashCode().ToString("D9").Replace("-", "1").Substring(0, 9) + "001";
            string ean2 = ean1.Substring(0, 12) + "2";
            long no_modele;
            using (var ctx = Contexte())
            {
                var m = NouveauModele(code, grille, "vert");
                m.GetCritMod().AddArticle(ctx, 16384, grille + 1);
                m.Sauvegarde(ctx);
                no_modele = Long($"SELECT no_modele FROM modele WHERE code_modele = '{code}'");

                var relu = MetierModele.LoadFromModele(ctx, no_modele);
                relu.GetTailles(ctx, true);
                var gencods = relu.AddGencod(ctx, false);
                gencods.AddGencod(relu.GetCritMod(), relu.GetTaille(grille + 1), "00" + ean1);
                gencods.AddGencod(relu.GetCritMod(), relu.GetTaille(grille + 2), ean2);
                relu.Sauvegarde(ctx);
            }
            long critmod = Long($"SELECT no_critmod FROM critmod WHERE no_modele = {no_modele}");
            Assert.Equal(grille + 1, Long($"SELECT cc.no_libtaille FROM code c JOIN critcode cc USING(no_code) WHERE c.code = '{ean1}' AND cc.no_critmod = {critmod} AND c.type = {(int)TTypeDeCode.CodeArticle}"));
            Assert.Equal(grille + 2, Long($"SELECT cc.no_libtaille FROM code c JOIN critcode cc USING(no_code) WHERE c.code = '{ean2}' AND cc.no_critmod = {critmod}"));

            using (var ctx = Contexte())
            {
                var m = MetierModele.LoadFromCodeBarre(ctx, ean2);
                Assert.Equal(no_modele, m.GetModeleNoModele());
            }
        }

        // N33 rule: a code already used by another model's criterion is refused by the barcodes
        // (3), the model shows it as 13 and is not saved; typed again for the same size, a code
        // moves its row instead of making a second one.
        [Fact]
        public void N33_Gencods_DoublonsEtCodeDejaUtiliseRefuses()
        {
            long grille = Grille("S", "M");
            string pris = "4" + Unique().GetHashCode().ToString("D9").Replace("-", "2").Substring(0, 9) + "77";
            using (var ctx = Contexte())
            {
                var autre = NouveauModele("m" + Unique(), grille, "noir");
                autre.Sauvegarde(ctx);
                var ga = autre.AddGencod(ctx, false);
                autre.GetTailles(ctx, true);
                ga.AddGencod(autre.GetCritMod(), autre.GetTaille(grille + 1), pris);
                autre.Sauvegarde(ctx);

                var m2 = NouveauModele("m" + Unique(), grille, "gris");
                m2.Sauvegarde(ctx);
                m2.GetTailles(ctx, true);
                var g2 = m2.AddGencod(ctx, false);
                g2.AddGencod(m2.GetCritMod(), m2.GetTaille(grille + 2), pris);
                Assert.Equal(new[] { 3 }, g2.ListCheckData(ctx).ToArray());
                Assert.Equal(new[] { 13 }, m2.ListCheckData(ctx).ToArray());
                Assert.Throws<CheckDataException>(() => m2.Sauvegarde(ctx));

                ga.AddGencod(autre.GetCritMod(), autre.GetTaille(grille + 2), "00" + pris);
                autre.Sauvegarde(ctx);
            }
            Assert.Equal(grille + 2, Long($"SELECT cc.no_libtaille FROM code c JOIN critcode cc USING(no_code) WHERE c.code = '{pris}'"));
            Assert.Equal(1L, Long($"SELECT count(*) FROM code WHERE code = '{pris}'"));
        }

        // N32: GTIN of the sizes (treatment CalculGTIN, parameter ParamGenerationGTINcode: a
        // 6-digit prefix): every size availability row of a saved model gets one code of type
        // CodeDispoTaille, prefix + 7-digit sequence + EAN check digit, numbers following each other.
        [Fact]
        public void N32_GTIN_CalculeParTaille()
        {
            string code = "m" + Unique();
            long grille = Grille("S", "M");
            var valeurs = new ParamsValues(new ParamsSet());
            valeurs.Stored["ParamGenerationGTINcode"] = "376001";
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0 };
            RepEnvironment.Current = env;
            using (var ctx = new ContexteMetier(new ProgressTraitment(), env))
            {
                var m = NouveauModele(code, grille, "ocre");
                m.GetCritMod().AddArticle(ctx, 16384, grille + 1);
                m.GetCritMod().AddArticle(ctx, 16384, grille + 2);
                m.Sauvegarde(ctx);
                MetierModele.CalculGTIN(ctx);
            }
            long critmod = Long($"SELECT c.no_critmod FROM critmod c JOIN modele m USING(no_modele) WHERE m.code_modele = '{code}'");
            var gtins = new List<string>();
            foreach (long t in new[] { grille + 1, grille + 2 })
                gtins.Add((string)TestDb.Scalar($"SELECT c.code FROM code c JOIN critcode cc USING(no_code) JOIN dispotaille d ON (d.no_dispotaille = cc.no_dispotaille) " +
                    $"WHERE d.no_critmod = {critmod} AND d.no_libtaille = {t} AND c.type = {(int)TTypeDeCode.CodeDispoTaille}"));
            foreach (string g in gtins)
            {
                Assert.Matches("^376001[0-9]{8}$", g);
                Assert.Equal(RepGestionBase.Replication.AutoCodeBarres.CleEAN(g.Substring(0, 13)), g[13] - '0');
            }
            Assert.Equal(long.Parse(gtins[0].Substring(6, 7)) + 1, long.Parse(gtins[1].Substring(6, 7)));
        }
    }
}
