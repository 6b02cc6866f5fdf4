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
            Assert.Equal("rouge " + code, (string)TestDb.Scalar($"SELECT n.libelle FROM critmod c JOIN niveau1 n USING(no_niveau1) WHERE c.no_critmod = {no_critmod}"));

            using (var ctx = Contexte())
            {
                var relu = MetierModele.LoadFromModele(ctx, no_modele);
                Assert.Equal(code, relu.GetModeleCode_Modele());
                Assert.Equal(grille, relu.GetModeleGrilleTaille());
                Assert.Equal(new[] { "S", "M", "L" }, relu.GetTailles(ctx, true).Select(t => t.LibTaille).ToArray());
                Assert.True(relu.GetCritMod().isArticleExiste(grille + 2));
                Assert.False(relu.GetCritMod().isArticleExiste(grille + 3));
            }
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
    }
}
