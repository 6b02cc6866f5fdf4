using System;
using System.Linq;
using mellaNia.Importateur;
using Polaris.Taches;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 012_mellaNia: the staged models (M2), created by one pass of the daemon (--daemon)
    /// once the plug-in has inscribed its periodic treatment (the plug-in registered as the loader
    /// would with the licence option TB_REFERENCER, which is not granted here).
    /// </summary>
    public class Part012TmpModeleTests
    {
        // Numbers below 2^31: the worker reads no_tmpmodele as a 32-bit number.
        static long K(int n) => 2000000000L + n * 16384L;

        static RepEnvironment Programme()
        {
            var plugin = new mellaNia.PlugInfos();
            PluginManager.Register(plugin);
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            plugin.ApplyParams(env.UserParams);
            return env;
        }

        /// <summary>A size grid in use (sizes s and m), a store, a sub-family giving the tax group and label kind.</summary>
        static void Donnees(int n)
        {
            TestDb.Exec($@"
INSERT INTO grille_taille (no_grille_taille, libelle, use, quarantaine) VALUES ({K(n)}, 'grille {n}', 1, 0);
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre, quarantaine) VALUES ({K(n) + 1}, {K(n)}, 's', 1, 0), ({K(n) + 2}, {K(n)}, 'm', 2, 0);
INSERT INTO magasin (no_magasin, code_magasin, nom, quarantaine) VALUES ({K(n + 1)}, {900 + n}, 'Boutique {n}', 0);
INSERT INTO sous_famille (no_sous_famille, no_groupe_taxe, no_etiquette) VALUES ({K(n + 2)}, 16384, 16384);");
        }

        static IModeleNew.StructureModele Modele(int n, string Code)
        {
            var st = new IModeleNew.StructureModele { Code_Modele = Code, LibelleModele = "Robe " + Code, Pv = 59.9m, PvHT = 49.92m, PA_Reel = 20, PCF = 20, ProprieteModele = new string[0], ProprieteCritmod = new string[0] };
            st.GrilleTaille.No = K(n);
            st.Classification.No = 16384;
            st.Niveau1.LibellePolaris = "rouge";
            st.NoMagasins.Add(new IModeleNew.GroupRef { No = K(n + 1) });
            st.Tailles = new[]
            {
                new IModeleNew.structureTaille { Taille = "s", Gencod = $"37000{n:0000}0011" },
                new IModeleNew.structureTaille { Taille = "m", Gencod = $"37000{n:0000}0012" },
            };
            return st;
        }

        // M2: a model queued more than a minute ago is created by the daemon's pass (model, colour,
        // the articles of its store, the barcodes of its sizes) and leaves the queue.
        [Fact]
        public void M2_ModelesTemporaires_CreesParLeDemon()
        {
            var env = Programme();
            Donnees(1);
            string json = Modele(1, "TMP1").ToJSON().Replace("'", "''");
            TestDb.Exec($"INSERT INTO tmpmodele (no_tmpmodele, modele, datemodele, quarantaine) VALUES ({K(9)}, '{json}'::jsonb, now() - interval '2 minutes', 0);");

            var res = GestionTaches.PassageDemon(env);
            var passage = res.Single(r => r.Item1 == "Modèles temporaires");
            Assert.False(passage.Item2, passage.Item3);

            long modele = Convert.ToInt64(TestDb.Scalar("SELECT no_modele FROM modele WHERE lower(code_modele) = 'tmp1'"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM article a JOIN critmod c USING (no_critmod) WHERE c.no_modele = {modele} AND a.no_magasin = {K(2)}")));
            Assert.Equal(59.9m, Convert.ToDecimal(TestDb.Scalar($"SELECT max(a.pva) FROM article a JOIN critmod c USING (no_critmod) WHERE c.no_modele = {modele}")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM code WHERE code = '3700000010012'")));
            Assert.True(TestDb.Scalar($"SELECT datemodele FROM tmpmodele WHERE no_tmpmodele = {K(9)}") == null);
            Assert.Equal("", TestDb.Scalar($"SELECT erreur FROM tmpmodele WHERE no_tmpmodele = {K(9)}"));
        }

        // A model queued less than a minute ago stays in the queue for a later pass.
        [Fact]
        public void M2_ModelesTemporaires_TropRecent_ResteEnAttente()
        {
            var env = Programme();
            Donnees(5);
            string json = Modele(5, "TMP5").ToJSON().Replace("'", "''");
            TestDb.Exec($"INSERT INTO tmpmodele (no_tmpmodele, modele, datemodele, quarantaine) VALUES ({K(19)}, '{json}'::jsonb, now(), 0);");

            GestionTaches.PassageDemon(env);
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM modele WHERE lower(code_modele) = 'tmp5'")));
            Assert.False(TestDb.Scalar($"SELECT datemodele FROM tmpmodele WHERE no_tmpmodele = {K(19)}") == null);
        }
    }
}
