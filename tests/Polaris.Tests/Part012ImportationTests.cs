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

        /// <summary>
        /// A reference whose model files are "code;label;sub-family;colour;size;barcode;price;cost;collection"
        /// and price files "barcode;price;collection", with its collection E26, store, size grid (s, m),
        /// sub-family ROBES and brand; the arguments of the task over a new folder.
        /// </summary>
        static CronArgsImportation Catalogue(int n, bool PAReel = false)
        {
            var options = new OptionImp();
            options[TImp.Modele].SetChamp(ChampDImportation.Code_modele, 0).SetChamp(ChampDImportation.LibModele, 1).SetChamp(ChampDImportation.Groupe0, 2)
                .SetChamp(ChampDImportation.Niveau1, 3).SetChamp(ChampDImportation.Taille, 4).SetChamp(ChampDImportation.Gencod, 5)
                .SetChamp(ChampDImportation.PV, 6).SetChamp(ChampDImportation.PA, 7).SetChamp(ChampDImportation.Collection, 8)
                .SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.SautLigne, 1);
            options[TImp.ChangementPrix].SetChamp(ChampDImportation.Gencod, 0).SetChamp(ChampDImportation.PV, 1).SetChamp(ChampDImportation.Collection, 2)
                .SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.SautLigne, 1);
            if (PAReel)
                options[TImp.ChangementPrix].SetChamp(ChampDImportation.PA_Reel, 3);
            TestDb.Exec($@"INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({K(n)}, 'Fournisseur {n}');
INSERT INTO param_referencier (no_param_referencier, libelle, no_fournisseur, donneexml) VALUES ({K(n + 1)}, 'ref {n}', {K(n)}, '{options.ToXml().Replace("'", "''")}');
INSERT INTO collection (no_collection, libelle, date_debut, no_saison) VALUES ({K(n + 2)}, 'Ete {n}', '2026-01-01', 16384);
INSERT INTO ref_collection (no_param_referencier, code_collection, no_collection) VALUES ({K(n + 1)}, 'E26', {K(n + 2)});
INSERT INTO magasin (no_magasin, code_magasin, nom, no_monnaies, quarantaine) VALUES ({K(n + 3)}, {8700 + n}, 'Boutique {n}', 16384, 0);
INSERT INTO grille_taille (no_grille_taille, libelle, use, quarantaine) VALUES ({K(n + 4)}, 'grille {n}', 1, 0);
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre, quarantaine) VALUES ({K(n + 5)}, {K(n + 4)}, 's', 1, 0), ({K(n + 6)}, {K(n + 4)}, 'm', 2, 0);
INSERT INTO sous_famille (no_sous_famille, no_groupe_taxe, no_etiquette) VALUES ({K(n + 7)}, 16384, 16384);
INSERT INTO ref_sous_famille (no_param_referencier, code_sous_famille, no_sous_famille) VALUES ({K(n + 1)}, 'ROBES', {K(n + 7)});
INSERT INTO marque (no_marque, nom, quarantaine) VALUES ({K(n + 8)}, 'Marque {n}', 0);");
            var args = new CronArgsImportation { No_Param_Referencier = K(n + 1).ToString(), No_Marque = K(n + 8).ToString(), No_Saison = "16384", URL = new VNWURL { Protocol = "file", Path = Dossier() } };
            args.ListMagasin.Add(K(n + 3).ToString());
            return args;
        }

        static CronArgsImportation Fichier(CronArgsImportation Args, TImp Type, string Nom, string Contenu)
        {
            File.WriteAllText(Path.Combine(Args.URL.Path, Nom), Contenu);
            Args.TypeFileImport.Clear();
            Args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = Type, TypeFile = Nom });
            return Args;
        }

        static string Modeles(string Code, string Couleur, string Collection, int n) =>
            $"code;lib;rfs;coul;t;ean;pv;pa;col\n{Code};Robe;ROBES;{Couleur};s;361{n:0000}000011;59.90;20;{Collection}\n{Code};Robe;ROBES;{Couleur};m;361{n:0000}000012;59.90;20;{Collection}\n";

        // M1: a models file creates the model in the collection of its column (an existing row,
        // linked, not inserted again), its colour, the articles of the task's store and the
        // barcodes of its sizes; in a file with an unknown collection, that model is refused and
        // nothing of it written (the others are).
        [Fact]
        public void M1_Importations_ModelesDepuisUnFichier()
        {
            var env = Programme();
            var args = Catalogue(40);
            var res = Lancer(env, Fichier(args, TImp.Modele, "modeles.csv", Modeles("ROBE40", "rouge", "E26", 40)));
            Assert.False(res.IsError, res.Message);
            long modele = Convert.ToInt64(TestDb.Scalar("SELECT no_modele FROM modele WHERE code_modele = 'robe40'"));
            Assert.Equal(K(42), Convert.ToInt64(TestDb.Scalar($"SELECT no_collection FROM critmod WHERE no_modele = {modele}")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM article a JOIN critmod c USING (no_critmod) WHERE c.no_modele = {modele} AND a.no_magasin = {K(43)} AND a.pva = 59.90")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM code WHERE code LIKE '3610040%'")));

            res = Lancer(env, Fichier(args, TImp.Modele, "modeles-b.csv", Modeles("JUPE40", "bleu", "E26", 41) + "JUPE41;Jupe;ROBES;vert;s;3610041000099;30;10;X99\n"));
            Assert.Contains("1 en erreur", res.Message);
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM modele WHERE code_modele IN ('jupe40', 'jupe41')")));
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM code WHERE code = '3610041000099'")));
        }

        // M1: a prices file writes the price-change document of the store and collection (a stock
        // entry whose details carry the new price and no quantity, closed); its closing reprices
        // the other sizes of the colour in stock; both sizes of the store then sell at the new
        // price; the same file is refused the second time (MD5).
        [Fact]
        public void M1_Importations_PrixDepuisUnFichier()
        {
            var env = Programme();
            var args = Catalogue(50);
            Assert.False(Lancer(env, Fichier(args, TImp.Modele, "modeles.csv", Modeles("ROBE50", "rouge", "E26", 50))).IsError);
            TestDb.Exec("UPDATE article SET stock = 3 FROM critcode cc JOIN code c USING (no_code) WHERE c.code = '3610050000012' AND cc.no_critmod = article.no_critmod AND cc.no_libtaille = article.no_libtaille");
            var res = Lancer(env, Fichier(args, TImp.ChangementPrix, "prix.csv", "code;pv;col\n3610050000011;45;E26\n"));
            Assert.StartsWith("1 fichiers importés, 0 en erreur", res.Message);

            string prix = $"SELECT d.pv FROM detmvt d JOIN ligmvt USING (no_ligmvt) JOIN entmvt e USING (no_entmvt) JOIN article a USING (no_article) JOIN code c ON c.code = '{{0}}' JOIN critcode cc ON cc.no_code = c.no_code AND cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille WHERE e.flag_type = {{1}} AND e.maj = 2 AND e.no_collection = {K(52)}";
            Assert.Equal(45m, Convert.ToDecimal(TestDb.Scalar(string.Format(prix, "3610050000011", (int)RepCommon.TypeMvt.ReceptionMvt))));
            Assert.Equal(45m, Convert.ToDecimal(TestDb.Scalar(string.Format(prix, "3610050000012", (int)RepCommon.TypeMvt.AjustementPrix))));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM article a JOIN critcode cc USING (no_critmod, no_libtaille) JOIN code c USING (no_code) WHERE c.code LIKE '3610050%' AND a.no_magasin = {K(53)} AND a.pva = 45")));
            // The price change of the size in stock carries its stock as quantity: repriced, not moved.
            Assert.Equal(3L, Convert.ToInt64(TestDb.Scalar($"SELECT a.stock FROM article a JOIN critcode cc USING (no_critmod, no_libtaille) JOIN code c USING (no_code) WHERE c.code = '3610050000012' AND a.no_magasin = {K(53)}")));

            res = Lancer(env, args);
            Assert.Contains("1 en erreur", res.Message);
        }

        // M1: a prices file with a real purchase price column (no catalogue one) writes that price.
        [Fact]
        public void M1_Importations_PrixAvecPrixDAchatReel()
        {
            var env = Programme();
            var args = Catalogue(120, PAReel: true);
            Assert.False(Lancer(env, Fichier(args, TImp.Modele, "modeles.csv", Modeles("ROBE120", "rouge", "E26", 120))).IsError);
            var res = Lancer(env, Fichier(args, TImp.ChangementPrix, "prix.csv", "code;pv;col;pa\n3610120000011;45;E26;12\n"));
            Assert.StartsWith("1 fichiers importés, 0 en erreur", res.Message);
            Assert.Equal(12m, Convert.ToDecimal(TestDb.Scalar($"SELECT d.pa FROM detmvt d JOIN ligmvt USING (no_ligmvt) JOIN entmvt e USING (no_entmvt) WHERE e.flag_type = {(int)RepCommon.TypeMvt.ReceptionMvt} AND e.no_collection = {K(122)}")));
        }

        // M2: a models file imported into the staged list (TempListe) keeps each model with its
        // collection in tmpmodele; once queued, the daemon's worker creates it.
        [Fact]
        public void M2_Importations_ModelesEnAttenteDepuisUnFichier()
        {
            var env = Programme();
            new mellaNia.PlugInfos().ApplyParams(env.UserParams);
            var args = Catalogue(60);
            args.TempListe = true;
            var res = Lancer(env, Fichier(args, TImp.Modele, "attente.csv", Modeles("ROBE60", "rouge", "E26", 60)));
            Assert.False(res.IsError, res.Message);
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM modele WHERE code_modele = 'robe60'")));

            // Queued as the review of the staged list does (datemodele), more than a minute ago.
            Assert.Equal(1, TestDb.Exec($"UPDATE tmpmodele SET datemodele = now() - interval '2 minutes' WHERE no_collection = {K(62)}"));
            var passage = GestionTaches.PassageDemon(env).Single(r => r.Item1 == "Modèles temporaires");
            Assert.False(passage.Item2, passage.Item3);
            long modele = Convert.ToInt64(TestDb.Scalar("SELECT no_modele FROM modele WHERE lower(code_modele) = 'robe60'"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM article a JOIN critmod c USING (no_critmod) WHERE c.no_modele = {modele} AND a.no_magasin = {K(63)}")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM code WHERE code = '3610060000012'")));
        }

        // M1: a model of a supplier's code not yet given a sub-family goes to the default one and
        // keeps its code (ref_rfs_modele); imported again with a new size in a second store, that
        // link is read and the model gets the new articles.
        [Fact]
        public void M1_Importations_ModeleReimporteAvecUneNouvelleTaille()
        {
            var env = Programme();
            var args = Catalogue(100);
            TestDb.Exec($@"UPDATE ref_sous_famille SET no_sous_famille = NULL WHERE no_param_referencier = {K(101)};
INSERT INTO magasin (no_magasin, code_magasin, nom, no_monnaies, quarantaine) VALUES ({K(109)}, 8809, 'Boutique 109', 16384, 0);");
            string ligne = "ROBE100;Robe;ROBES;rouge;s;3610100000011;59.90;20;E26\n";
            Assert.Contains("sous-famille par défaut", Lancer(env, Fichier(args, TImp.Modele, "modeles.csv", "code;lib;rfs;coul;t;ean;pv;pa;col\n" + ligne)).Message);
            long modele = Convert.ToInt64(TestDb.Scalar("SELECT no_modele FROM modele WHERE code_modele = 'robe100'"));
            Assert.Equal(16384L, Convert.ToInt64(TestDb.Scalar($"SELECT no_sous_famille FROM modele WHERE no_modele = {modele}")));
            Assert.Equal("ROBES", TestDb.Scalar($"SELECT code_sous_famille FROM ref_rfs_modele JOIN ref_sous_famille USING (no_ref_sous_famille) WHERE no_modele = {modele}"));

            args.ListMagasin.Add(K(109).ToString());
            var res = Lancer(env, Fichier(args, TImp.Modele, "modeles-b.csv", "code;lib;rfs;coul;t;ean;pv;pa;col\n" + ligne + "ROBE100;Robe;ROBES;rouge;m;3610100000012;59.90;20;E26\n"));
            Assert.DoesNotContain("[Error]", res.Message);
            Assert.Equal("8800:m|8800:s|8809:m|8809:s", TestDb.Scalar($"SELECT string_agg(m.code_magasin || ':' || l.libelle, '|' ORDER BY m.code_magasin, l.libelle) FROM article a JOIN critmod c USING (no_critmod) JOIN magasin m USING (no_magasin) JOIN libtaille l USING (no_libtaille) WHERE c.no_modele = {modele}"));
        }

        /// <summary>A reference whose classification files are "level 1;level 2" and budget files "collection;brand;classification;qty;amount", with its collection "ete n" and brand "zeta n".</summary>
        static CronArgsImportation Budgets(int n)
        {
            var options = new OptionImp();
            options[TImp.RFS].SetChamp(ChampDImportation.codeniveau1, 0).SetChamp(ChampDImportation.codeniveau2, 1)
                .SetOption(OptionImportion.ImpClassification, TBool.True).SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.SautLigne, 1);
            options[TImp.Budget].SetChamp(ChampDImportation.Collection, 0).SetChamp(ChampDImportation.Code_Marque, 1).SetChamp(ChampDImportation.codeClabudget, 2)
                .SetChamp(ChampDImportation.qtebudget, 3).SetChamp(ChampDImportation.montantbudget, 4)
                .SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.SautLigne, 1);
            TestDb.Exec($@"INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({K(n)}, 'Fournisseur {n}');
INSERT INTO param_referencier (no_param_referencier, libelle, no_fournisseur, donneexml) VALUES ({K(n + 1)}, 'ref {n}', {K(n)}, '{options.ToXml().Replace("'", "''")}');
INSERT INTO collection (no_collection, libelle, date_debut, no_saison) VALUES ({K(n + 2)}, 'ete {n}', '2026-01-01', 16384);
INSERT INTO marque (no_marque, nom, quarantaine) VALUES ({K(n + 3)}, 'zeta {n}', 0);");
            return new CronArgsImportation { No_Param_Referencier = K(n + 1).ToString(), URL = new VNWURL { Protocol = "file", Path = Dossier() } };
        }

        // M1: a two-level classification file creates one root and its two children, each with its
        // reference code (the codes from the root down) and level kept by the base; a
        // classification saved with a code already taken is refused (check 10).
        [Fact]
        public void M1_Importations_ClassificationsDepuisUnFichier()
        {
            var env = Programme();
            var res = Lancer(env, Fichier(Budgets(70), TImp.RFS, "classif.csv", "n1;n2\nCL70;CL71\nCL70;CL72\n"));
            Assert.False(res.IsError, res.Message);
            Assert.Equal("cl70:0:|cl70cl71:1:cl70|cl70cl72:1:cl70", TestDb.Scalar(@"SELECT string_agg(c.t_coderef || ':' || c.t_niveau || ':' || COALESCE(p.t_coderef, ''), '|' ORDER BY c.t_coderef)
FROM classification c LEFT JOIN classification p ON p.no_classification = c.no_classificationlien WHERE c.code LIKE 'cl7_'"));

            using (var ctx = new ContexteMetier(new TemplateObjet.ProgressTraitment(), env))
            {
                var c = norteRo.Metier.BaseSetup.MetierClassification.CreateClassification(ctx, null);
                c.SetClassificationCode("CL70");
                c.SetClassificationLibelle("double");
                Assert.Contains(10, Assert.Throws<RepMetier.CheckDataException>(() => c.Sauvegarde(ctx)).Erreurs);
            }
        }

        // M1: a budgets file writes one budget per collection, brand and classification (its
        // amounts summed); a later file with other amounts for the same keys updates that row.
        [Fact]
        public void M1_Importations_BudgetsDepuisUnFichier()
        {
            var env = Programme();
            var args = Budgets(80);
            Assert.False(Lancer(env, Fichier(args, TImp.RFS, "classif.csv", "n1;n2\nCL80;CL81\n")).IsError);
            var res = Lancer(env, Fichier(args, TImp.Budget, "budgets.csv", "col;marque;classif;qte;montant\nete 80;zeta 80;CL80;10;500\nete 80;zeta 80;CL80;2;100\n"));
            Assert.False(res.IsError, res.Message);
            string budget = $"SELECT string_agg(b.qte || ':' || b.montant, '|') FROM budget b JOIN classification c USING (no_classification) WHERE c.t_coderef = 'cl80' AND b.no_marque = {K(83)}";
            Assert.Equal("12:600", TestDb.Scalar(budget));

            res = Lancer(env, Fichier(args, TImp.Budget, "budgets-b.csv", "col;marque;classif;qte;montant\nete 80;zeta 80;CL80;5;250\n"));
            Assert.False(res.IsError, res.Message);
            Assert.Equal("5:250", TestDb.Scalar(budget));
        }

        // M1: the files are imported in the order of the kinds, then by name: the budgets of a
        // classification that the same run creates are accepted.
        [Fact]
        public void M1_Importations_OrdreDesTypes()
        {
            var env = Programme();
            var args = Budgets(90);
            File.WriteAllText(Path.Combine(args.URL.Path, "classif_c.csv"), "n1;n2\nCL90;CL91\n");
            File.WriteAllText(Path.Combine(args.URL.Path, "budgets_c.csv"), "col;marque;classif;qte;montant\nete 90;zeta 90;CL90;4;80\n");
            args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = TImp.RFS, TypeFile = "classif_c.csv" });
            args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = TImp.Budget, TypeFile = "budgets_c.csv" });
            var res = Lancer(env, args);
            Assert.False(res.IsError, res.Message);
            Assert.Equal("4:80", TestDb.Scalar($"SELECT string_agg(b.qte || ':' || b.montant, '|') FROM budget b JOIN classification c USING (no_classification) WHERE c.t_coderef = 'cl90' AND b.no_marque = {K(93)}"));
        }
    }
}
