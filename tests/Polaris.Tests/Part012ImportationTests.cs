using System;
using System.IO;
using mellaNia;
using mellaNia.Common;
using mellaNia.TacheCron;
using NetworkLayer.Utilitaires;
using System.Linq;
using System.Windows.Forms;
using CronDesigner.LocalControls;
using Polaris.Taches;
using PlugIns;
using Referencier.Utilitaires;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 012_mellaNia: the task "Importations" (M1) run by its label (the plug-in registered
    /// as the loader would with the licence option TB_REFERENCER, which is not granted here).
    /// </summary>
    public class Part012ImportationTests
    {
        static long K(int n) => 120700000000L + n * 16384L;

        static RepEnvironment Programme()
        {
            if (PluginTaches.FindCronTache("Importations") == null)
                PluginManager.Register(new mellaNia.PlugInfos());
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return env;
        }

        static string Dossier()
        {
            string d = Path.Combine(Path.GetTempPath(), "polaris-import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>A supplier's reference whose brand files are "code fournisseur;code programme" after a header line.</summary>
        static void Referencier(int n)
        {
            var options = new OptionImp();
            options[TImp.Marque].SetChamp(ChampDImportation.Code_Fournisseur, 0).SetChamp(ChampDImportation.Code_Polaris, 1)
                .SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.SautLigne, 1);
            TestDb.Exec($"INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({K(n * 10 + 1)}, 'Fournisseur {n}');");
            TestDb.Exec($"INSERT INTO param_referencier (no_param_referencier, libelle, no_fournisseur, donneexml) VALUES ({K(n * 10 + 2)}, 'ref {n}', {K(n * 10 + 1)}, '{options.ToXml().Replace("'", "''")}');");
        }

        static ralrifen_Systeme.Utilitaire.CronTache.CronTacheRunOutArgs Lancer(RepEnvironment env, CronArgsImportation Args)
        {
            GestionTaches.EnregistrerArgs(env, "Importations", Args.ToXml());
            return GestionTaches.Executer(env, "Importations");
        }

        // M1: the brand file of the folder creates the brands not known (linked to the reference's
        // supplier), maps the supplier's codes to them, and is deleted; the file kept is the MD5.
        [Fact]
        public void M1_Importations_MarquesDepuisUnDossier()
        {
            var env = Programme();
            Referencier(1);
            TestDb.Exec($"INSERT INTO marque (no_marque, nom, quarantaine) VALUES ({K(15)}, 'ancienne', 0);");
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "marques.csv"), "fournisseur;programme\nM01;nouvelle\nM02;ancienne\n");
            var args = new CronArgsImportation { No_Param_Referencier = K(12).ToString(), URL = new VNWURL { Protocol = "file", Path = dir }, DeleteServeur = true };
            args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = TImp.Marque, TypeFile = "marques*.csv" });
            var res = Lancer(env, args);
            Assert.False(res.IsError, res.Message);

            long nouvelle = Convert.ToInt64(TestDb.Scalar("SELECT no_marque FROM marque WHERE nom = 'nouvelle'"));
            Assert.Equal(nouvelle, Convert.ToInt64(TestDb.Scalar($"SELECT no_marque FROM ref_marque WHERE code_marque = 'M01' AND no_param_referencier = {K(12)}")));
            Assert.Equal(K(15), Convert.ToInt64(TestDb.Scalar($"SELECT no_marque FROM ref_marque WHERE code_marque = 'M02' AND no_param_referencier = {K(12)}")));
            Assert.Equal(K(11), Convert.ToInt64(TestDb.Scalar($"SELECT no_fournisseur FROM lienfourmarque WHERE no_marque = {nouvelle}")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM filecontrol WHERE type = {(long)TImp.Marque}")));
            Assert.False(File.Exists(Path.Combine(dir, "marques.csv")));
        }

        // A file already imported (same MD5 and size) is refused: nothing is written again.
        [Fact]
        public void M1_Importations_FichierDejaImporte_Refuse()
        {
            var env = Programme();
            Referencier(2);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "marques-b.csv"), "fournisseur;programme\nB01;deuxieme\n");
            var args = new CronArgsImportation { No_Param_Referencier = K(22).ToString(), URL = new VNWURL { Protocol = "file", Path = dir } };
            args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = TImp.Marque, TypeFile = "marques-b.csv" });
            Assert.False(Lancer(env, args).IsError);
            TestDb.Exec("UPDATE marque SET nom = 'renommee' WHERE nom = 'deuxieme'");

            var res = Lancer(env, args);
            Assert.True(res.IsError);
            Assert.Contains("1 en erreur", res.Message);
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM marque WHERE nom = 'deuxieme'")));
            Assert.True(File.Exists(Path.Combine(dir, "marques-b.csv")));
        }

        /// <summary>The control of a panel whose text is Texte (Apres 1: the field after that label).</summary>
        static Control Champ(Control Panneau, string Texte, int Apres = 1)
        {
            var table = Panneau.Controls[0].Controls.Cast<Control>().ToList();
            return table[table.FindIndex(c => c.Text == Texte) + Apres];
        }

        // M1: the tasks screen opens the panels of the three tasks by the strings of PlugInfos
        // (Referencier.Utilitaires); what is typed in the panel of "Importations" is saved and
        // read by the task.
        [Fact]
        public void M1_EcranDesTaches_PanneauxDesTaches()
        {
            var env = Programme();
            Referencier(3);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "marques-c.csv"), "fournisseur;programme\nC01;panneau\n");
            using (var w = new TachesWindow(env))
            {
                w.Show();
                w.Choisir("Importation de photos");
                Assert.IsType<ArgsPhotoParDossier>(w.Controle);
                w.Choisir("Exportation EDI");
                Assert.IsType<ArgsExportationEDI>(w.Controle);
                w.Choisir("Importations");
                var p = Assert.IsType<ArgsImportations>(w.Controle);
                Champ(p, "Référencier (numéro)").Text = K(32).ToString();
                Champ(p, "Fichiers à importer (type;masque, un par ligne)").Text = "Marque;marques-c*.csv";
                ((SendWorkControl)Champ(p, "Fichiers à importer (type;masque, un par ligne)", 2)).FilePath = dir;
                ((CheckBox)Champ(p, "Supprimer les fichiers importés à la source", 0)).Checked = true;
                w.Enregistrer();
                w.ExecuterMaintenant();
                Assert.StartsWith("1 fichiers importés, 0 en erreur", w.Message);
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM ref_marque WHERE code_marque = 'C01' AND no_param_referencier = {K(32)}")));
            Assert.False(File.Exists(Path.Combine(dir, "marques-c.csv")));
        }
    }
}
