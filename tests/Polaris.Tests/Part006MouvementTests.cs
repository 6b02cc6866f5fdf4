using System;
using norteRo.Metier.Mouvement;
using norteRo.Metier.Mouvement.Entrer;
using norteRo.Metier.Mouvement.TablePrepare;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 006_norteRo, folder Metier/Mouvement (jobs N23-N38).</summary>
    public class Part006MouvementTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long NouveauNo() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static long Compte(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        // N34: size availability of a colour (critmod): one dispotaille row per size, written,
        // read back, then updated without a second row for the same size.
        [Fact]
        public void N34_DisponibiliteParTaille_EcriteEtRelue()
        {
            long critmod = NouveauNo(), t1 = NouveauNo(), t2 = NouveauNo();
            using (var ctx = Contexte())
            {
                var dispo = MetierDisponibilite.LoadFromCritmod(ctx, critmod);
                dispo.AddDispo(t1, MetierDisponibilite.TypeDispo.Disponible, stockfourn: 12);
                dispo.AddDispo(t2, MetierDisponibilite.TypeDispo.InDisponible);
                dispo.Sauvegarde(ctx);

                Assert.Equal(2L, Compte($"SELECT count(*) FROM dispotaille WHERE no_critmod = {critmod}"));
                Assert.Equal(12L, Compte($"SELECT stockfourn FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {t1}"));

                var relu = MetierDisponibilite.LoadFromCritmod(ctx, critmod);
                relu.AddDispo(t1, MetierDisponibilite.TypeDispo.PeuDisponible, stockfourn: 3);
                relu.Sauvegarde(ctx);
                Assert.Equal(2L, Compte($"SELECT count(*) FROM dispotaille WHERE no_critmod = {critmod}"));
                Assert.Equal((long)MetierDisponibilite.TypeDispo.PeuDisponible, Compte($"SELECT dispo FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {t1}"));
            }
        }

        // N37: price valuation of a profile for a colour: the valuation and its link to a
        // reception line are written; the link is taken off again on a later save.
        [Fact]
        public void N37_Valorisation_EcriteAvecSonLienPuisLienRetire()
        {
            long profil = NouveauNo(), critmod = NouveauNo(), ligmvt = NouveauNo();
            using (var ctx = Contexte())
            {
                var val = MetierValorisation.LoadValorisation(ctx, profil, critmod, null);
                Assert.Null(val.NoValorisation);
                val.Pa = 12.5m;
                val.PVTTC = 29.9m;
                val.AddLigMvt(ligmvt);
                val.Sauvegarde(ctx);

                object no = TestDb.Scalar($"SELECT no_valorisation FROM valorisation WHERE no_profil = {profil} AND no_critmod = {critmod}");
                Assert.NotNull(no);
                Assert.Equal(0, Convert.ToInt64(no) % 16384);
                Assert.Equal(12.5m, Convert.ToDecimal(TestDb.Scalar($"SELECT pa FROM valorisation WHERE no_valorisation = {no}")));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM valorisationlien WHERE no_valorisation = {no} AND no_ligmvt = {ligmvt}"));

                var relue = MetierValorisation.LoadValorisation(ctx, profil, critmod, null);
                Assert.Equal(Convert.ToInt64(no), relue.NoValorisation);
                Assert.Equal(29.9m, relue.PVTTC);
                relue.RemoveLigMvt(ligmvt);
                relue.Sauvegarde(ctx);
                Assert.Equal(0L, Compte($"SELECT count(*) FROM valorisationlien WHERE no_valorisation = {no}"));
            }
        }

        // N38: a temporary model row is loaded, given its colour and saved: the save stamps its
        // modification time, not its insertion time (the row already exists).
        [Fact]
        public void N38_ModeleTemporaire_ChargeModifieSauve()
        {
            long no = NouveauNo(), critmod = NouveauNo();
            TestDb.Exec($"INSERT INTO tmpmodele (no_tmpmodele, groupinsert) VALUES ({no}, 'import')");
            using (var ctx = Contexte())
            {
                var tmp = MetierTmpModele.LoadFromTmpModele(ctx, no);
                Assert.Equal(no, tmp.NoTmpModele);
                Assert.Equal("import", tmp.GroupInsert);
                tmp.NoCritMod = critmod;
                tmp.Sauvegarde(ctx);
                Assert.Equal(critmod, Compte($"SELECT no_critmod FROM tmpmodele WHERE no_tmpmodele = {no}"));
                Assert.NotNull(TestDb.Scalar($"SELECT datemodification FROM tmpmodele WHERE no_tmpmodele = {no}"));
                Assert.Null(TestDb.Scalar($"SELECT dateinsert FROM tmpmodele WHERE no_tmpmodele = {no}"));
            }
        }

        // N38: a preparation table of colours is saved from the program's environment with its
        // colours, under the user's profile (audit user read from the session's profile cache),
        // and tagged from the date.
        [Fact]
        public void N38_TablePreparation_SauveeAvecSesCouleursEtSonTag()
        {
            long fournisseur = NouveauNo(), c1 = NouveauNo(), c2 = NouveauNo();
            Part002Tests.Demarrer();
            using (var ctx = new ContexteMetier(new ProgressTraitment(), RepEnvironment.Current))
            {
                string tag = new MetierTablePrepare().Sauvegarde(ctx, "prep_h7", 3, "Transporteur A", fournisseur, new[] { c1, c2 });
                Assert.Matches(@"^[A-Z]{3}-\d{4}-\d{2}$", tag);
                object no = TestDb.Scalar($"SELECT no_tableprepare FROM tableprepare WHERE no_fournisseur = {fournisseur}");
                Assert.NotNull(no);
                Assert.Equal(tag, TestDb.Scalar($"SELECT tag FROM tableprepare WHERE no_tableprepare = {no}"));
                Assert.Equal(3L, Compte($"SELECT nbcolis FROM tableprepare WHERE no_tableprepare = {no}"));
                Assert.Equal(16384L, Compte($"SELECT no_rev_profil FROM tableprepare WHERE no_tableprepare = {no}"));
                Assert.Equal(2L, Compte($"SELECT count(*) FROM tablepreparecritmod WHERE no_tableprepare = {no} AND no_critmod IN ({c1}, {c2})"));
            }
        }

        // N38 rule: without colours nothing is saved and no tag is given.
        [Fact]
        public void N38_TablePreparation_SansCouleur_RienNestSauve()
        {
            long fournisseur = NouveauNo();
            using (var ctx = Contexte())
                Assert.Null(new MetierTablePrepare().Sauvegarde(ctx, "prep_h7", 1, "", fournisseur, new long[0]));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM tableprepare WHERE no_fournisseur = {fournisseur}"));
        }
    }
}
