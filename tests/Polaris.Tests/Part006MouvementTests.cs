using System;
using System.Linq;
using norteRo.Metier.Mouvement;
using norteRo.Metier.Mouvement.Entrer;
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

        // N34: size availability of a colour (critmod): one dispotaille row per size, written,
        // read back, then updated without a second row for the same size.
        [Fact]
        public void N34_DisponibiliteParTaille_EcriteEtRelue()
        {
            long critmod = NouveauNo(), t1 = NouveauNo(), t2 = NouveauNo();
            var ctx = Contexte();
            var dispo = MetierDisponibilite.LoadFromCritmod(ctx, critmod);
            dispo.AddDispo(t1, MetierDisponibilite.TypeDispo.Disponible, stockfourn: 12);
            dispo.AddDispo(t2, MetierDisponibilite.TypeDispo.InDisponible);
            dispo.Sauvegarde(ctx);

            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM dispotaille WHERE no_critmod = {critmod}")));
            Assert.Equal(12, Convert.ToInt32(TestDb.Scalar($"SELECT stockfourn FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {t1}")));

            var relu = MetierDisponibilite.LoadFromCritmod(Contexte(), critmod);
            relu.AddDispo(t1, MetierDisponibilite.TypeDispo.PeuDisponible, stockfourn: 3);
            relu.Sauvegarde(Contexte());
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM dispotaille WHERE no_critmod = {critmod}")));
            Assert.Equal((int)MetierDisponibilite.TypeDispo.PeuDisponible, Convert.ToInt32(TestDb.Scalar($"SELECT dispo FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {t1}")));
        }
    }
}
