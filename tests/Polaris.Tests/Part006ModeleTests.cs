using System;
using System.Linq;
using norteRo.Metier.Mouvement;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006_norteRo: models and articles (N32), barcodes (N33), size availability (N34),
    /// temporary models and preparation tables (N38). The first tests of N34 and N38 are in
    /// Part006MouvementTests; the model and barcode tests are in Part006ModeleTests.Modele.cs.
    /// </summary>
    public partial class Part006ModeleTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 10);

        static long Long(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        static long NouveauNo() => Long("SELECT nextval('polaris_no')");

        /// <summary>A size grid with the sizes given (in order); returns its number.</summary>
        static long Grille(params string[] tailles)
        {
            long no = NouveauNo();
            TestDb.Exec($"INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({no}, 'g{no}')");
            for (int i = 0; i < tailles.Length; i++)
                TestDb.Exec($"INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({no + i + 1}, {no}, '{tailles[i]}', {i})");
            return no;
        }

        // N34 rule: loaded with Auto, a colour gets a default row ("maybe") for each size it has
        // articles of and no availability yet; a later default entry does not lower a status
        // already known, a real status replaces it.
        [Fact]
        public void N34_Auto_ParDefautPuisSansDeclassement()
        {
            long critmod = NouveauNo(), grille = Grille("36", "38");
            TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille) VALUES ({NouveauNo()}, {critmod}, 16384, {grille + 1}), ({NouveauNo()}, {critmod}, 16384, {grille + 2})");
            using (var ctx = Contexte())
            {
                var dispo = MetierDisponibilite.LoadFromCritmod(ctx, critmod, true);
                dispo.SetDisponibiliteTypeDispoVrac(dispo.AddDispo(grille + 1, MetierDisponibilite.TypeDispo.Peutetre), MetierDisponibilite.TypeDispo.Disponible);
                dispo.Sauvegarde(ctx);
            }
            Assert.Equal(2L, Long($"SELECT count(*) FROM dispotaille WHERE no_critmod = {critmod}"));
            Assert.Equal((long)MetierDisponibilite.TypeDispo.Peutetre, Long($"SELECT dispo FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {grille + 2}"));

            using (var ctx = Contexte())
            {
                var dispo = MetierDisponibilite.LoadFromCritmod(ctx, critmod, true);
                dispo.AddDispo(grille + 1, MetierDisponibilite.TypeDispo.Peutetre);
                dispo.AddDispo(grille + 2, MetierDisponibilite.TypeDispo.InDisponible);
                dispo.Sauvegarde(ctx);
            }
            Assert.Equal((long)MetierDisponibilite.TypeDispo.Disponible, Long($"SELECT dispo FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {grille + 1}"));
            Assert.Equal((long)MetierDisponibilite.TypeDispo.InDisponible, Long($"SELECT dispo FROM dispotaille WHERE no_critmod = {critmod} AND no_libtaille = {grille + 2}"));
        }
    }
}
