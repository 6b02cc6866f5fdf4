/*
 * Tests of the business-object framework against the test database, then of a plug-in as the
 * program loads it. CMetier objects are built from table references and are saved, reloaded,
 * cloned, checked and written in blocks inside transactions; replication instructions are sent
 * through the context and through LienSGBDM. The plug-in drives the parameters screen, the tasks
 * screen and the command line. Environnement resets RepEnvironment.Current on each call, and
 * PluginEssai.Recu is static state shared between tests. The suffix U keeps one run's rows apart
 * from those of earlier runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IOLicence;
using norteRo.Metier;
using Polaris;
using Polaris.Parametres;
using Polaris.Taches;
using PlugIns;
using ralrifen_Systeme.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// The business-object framework (RepMetier/RepGestionBase), the parameters screen and the
    /// scheduled tasks run by their label.
    /// </summary>
    public class FrameworkTests
    {
        /// <summary>
        /// Builds an environment on the test pool with an empty parameter set and makes it the
        /// current one, so each call replaces the environment that earlier code saw.
        /// </summary>
        static RepEnvironment Environnement()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            return env;
        }

        /// <summary>
        /// Each call gets a fresh environment and progress; the tests dispose the context through
        /// using.
        /// </summary>
        static ContexteMetier Contexte() => new ContexteMetier(new ProgressTraitment(), Environnement());

        /// <summary>
        /// Converts the boxed scalar so the counts compare against long literals such as 0L or 3L.
        /// </summary>
        static long Compte(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        /// <summary>
        /// A suffix that keeps each run's rows apart (the database may be kept between runs).
        /// </summary>
        static readonly string U = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A season and a task saved together: used by the transaction tests (two root tables).
        /// </summary>
        class MetierSaisonTache : CMetier
        {
            /// <summary>
            /// Reference to the saison table; when a class table is built on it, the handler calls
            /// Comportement.Force on the parent with TypeRW.ReadOnly and the label shown.
            /// </summary>
            class Ref_Saison : TRefTable
            {
                public Ref_Saison() : base("saison")
                {
                    EvConstruction += (s, e) => e.Parent.Comportement.Force(RepCommon.TypeRW.ReadOnly, "quarantaine");
                }
            }

            /// <summary>
            /// Plain reference to the task table, with no construction handler.
            /// </summary>
            class Ref_Task : TRefTable
            {
                public Ref_Task() : base("task") { }
            }

            /// <summary>
            /// Both fields are set by NewClass and read by ListCheckData and the tests.
            /// </summary>
            public TClassTable Saison, Tache;

            /// <summary>
            /// Both tables hang from the same parent, so one Sauvegarde writes a saison and a task
            /// together; the transaction tests rely on a failure on one undoing the other.
            /// </summary>
            protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier CC)
            {
                Saison = new TClassTable(Parent, new Ref_Saison(), CC);
                Tache = new TClassTable(Parent, new Ref_Task(), CC);
                return new[] { Saison, Tache };
            }

            /// <summary>
            /// Maps check code 1 to the message that Sauvegarde_CodeErreur expects to find in the
            /// CheckDataException.
            /// </summary>
            [ErreurAttribut(@"1 : Le libellé de la saison est vide")]
            public override List<int> ListCheckData(ContexteMetier C)
            {
                // An empty list lets the save go on; a saison libellé that is null or empty adds
                // code 1.
                var l = new List<int>();
                if (string.IsNullOrEmpty((string)Saison["libelle"])) l.Add(1);
                return l;
            }
        }

        /// <summary>
        /// A size grid with its sizes (parent row and child rows carrying its key).
        /// </summary>
        class MetierGrille : CMetier
        {
            /// <summary>
            /// Reference to the libtaille child rows; the construction handler calls SetLecture on
            /// the ordre column.
            /// </summary>
            class Ref_LibTaille : TRefTable
            {
                public Ref_LibTaille() : base("libtaille")
                {
                    EvConstruction += (s, e) => e.Parent.SetLecture("ordre", 0);
                }
            }

            /// <summary>
            /// Building the grid adds a collection of libtaille rows under it, which is what
            /// GetTables("libtaille") returns.
            /// </summary>
            class Ref_Grille : TRefTable
            {
                public Ref_Grille() : base("grille_taille")
                {
                    EvConstruction += (s, e) => new TClassTables(e.Parent, new Ref_LibTaille());
                }
            }

            public TClassTable Grille;

            protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier CC)
            {
                Grille = new TClassTable(Parent, new Ref_Grille(), CC);
                return new[] { Grille };
            }

            /// <summary>
            /// Exposes the protected BlockSauvegarde, which writes what the object holds so far
            /// inside the transaction opened by BeginTransation.
            /// </summary>
            public void Bloc() => BlockSauvegarde();

            /// <summary>
            /// Loads one grid by its key; the libtaille clause adds no filter of its own and sorts
            /// the children by libtaille.ordre.
            /// </summary>
            public static MetierGrille Charger(ContexteMetier C, long No)
            {
                var m = new MetierGrille();
                m.Load(C, new ChampWhere("grille_taille", "grille_taille.no_grille_taille = " + No), new ChampWhere("libtaille", "", "libtaille.ordre"));
                return m;
            }
        }

        /// <summary>
        /// The sizes are added out of order, as M=2, S=1 and L=3. Reloading must give S, M, L by
        /// ordre. Deleting M and moving L to ordre 2 must leave "S,L" in the database.
        /// </summary>
        [Fact]
        public void LignesFilles_PortentLaCleDuParent_ChargeesEtSupprimees()
        {
            using (var ctx = Contexte())
            {
                var m = new MetierGrille();
                m.Grille["libelle"] = "grille " + U;
                foreach (var (t, o) in new[] { ("M", 2), ("S", 1), ("L", 3) })
                {
                    // Each new child row takes the grid's key on save, which the count of rows by
                    // no_grille_taille below checks.
                    var l = m.Grille.GetTables("libtaille").AddNewClassTable();
                    l["libelle"] = t;
                    l["ordre"] = o;
                }
                m.Sauvegarde(ctx);
                // The key is read only after the save that gives it.
                long no = m.Grille.PrimaryKey;
                Assert.Equal(3L, Compte($"SELECT count(*) FROM libtaille WHERE no_grille_taille = {no}"));

                var lu = MetierGrille.Charger(ctx, no);
                Assert.Equal(new[] { "S", "M", "L" }, lu.Grille.GetTables("libtaille").Select(l => (string)l["libelle"]).ToArray());
                var tailles = lu.Grille.GetTables("libtaille");
                // Delete takes the row's MagicNumber, not the row itself.
                tailles.Delete(tailles.First(l => (string)l["libelle"] == "M").MagicNumber);
                tailles.First(l => (string)l["libelle"] == "L")["ordre"] = 2;
                lu.Sauvegarde(ctx);
                // string_agg sorted by ordre gives S (1) then L (2), which shows both that M was
                // deleted and that L's new ordre was written.
                Assert.Equal("S,L", TestDb.Scalar($"SELECT string_agg(libelle, ',' ORDER BY ordre) FROM libtaille WHERE no_grille_taille = {no}"));
            }
        }

        /// <summary>
        /// Each block writes its part of the transaction. RollBack must undo both blocks, and
        /// Commit must keep both blocks of the second object.
        /// </summary>
        [Fact]
        public void SauvegardeParBlocs_RollBackAnnuleTousLesBlocs()
        {
            using (var ctx = Contexte())
            {
                var m = new MetierGrille();
                m.BeginTransation(ctx, true, true);
                m.Grille["libelle"] = "blocs " + U;
                m.Bloc();
                m.Grille.GetTables("libtaille").AddNewClassTable()["libelle"] = "XL";
                m.Bloc();
                // The key already exists after the first block; it is read before RollBack so the
                // count below can check that this row is gone.
                long no = m.Grille.PrimaryKey;
                m.RollBack();
                Assert.Equal(0L, Compte($"SELECT count(*) FROM grille_taille WHERE no_grille_taille = {no}"));

                var n = new MetierGrille();
                n.BeginTransation(ctx, true, true);
                n.Grille["libelle"] = "blocs validés " + U;
                n.Bloc();
                n.Grille.GetTables("libtaille").AddNewClassTable()["libelle"] = "XL";
                n.Bloc();
                n.Commit();
                Assert.Equal(1L, Compte($"SELECT count(*) FROM libtaille WHERE no_grille_taille = {n.Grille.PrimaryKey} AND libelle = 'XL'"));
            }
        }

        /// <summary>
        /// A task saved by MetierTask must get a key that is a multiple of 16384 and traite false.
        /// It reloads with its fields, and saving it again with Traite set must keep its libellé.
        /// </summary>
        [Fact]
        public void MetierTask_SauvegardeEtRecharge()
        {
            using (var ctx = Contexte())
            {
                var t = new MetierTask { Libelle = "Poster au client", NoMagasin = 16384, Typeent = MetierTask.TypeTask.demandetrans };
                t.Sauvegarde(ctx);
                // The label carries no U, so rows from earlier runs may share it; max picks the
                // highest key among them.
                long no = Convert.ToInt64(TestDb.Scalar("SELECT max(no_task) FROM task WHERE libelle = 'Poster au client'"));
                Assert.Equal(0, no % 16384);
                Assert.Equal(false, TestDb.Scalar($"SELECT traite FROM task WHERE no_task = {no}"));

                var lu = MetierTask.LoadFromTask(ctx, no.ToString());
                Assert.Equal("Poster au client", lu.Libelle);
                Assert.Equal(MetierTask.TypeTask.demandetrans, lu.Typeent);
                Assert.Equal(16384L, lu.NoMagasin);
                Assert.False(lu.Traite);

                lu.Traite = true;
                lu.Sauvegarde(ctx);
                Assert.Equal(true, TestDb.Scalar($"SELECT traite FROM task WHERE no_task = {no}"));
                Assert.Equal("Poster au client", TestDb.Scalar($"SELECT libelle FROM task WHERE no_task = {no}"));
            }
        }

        /// <summary>
        /// Only the columns the object changed are written. A no_magasin change made by another
        /// writer between load and save survives, while urllog is written.
        /// </summary>
        [Fact]
        public void Sauvegarde_EcritSeulementLesColonnesChangees()
        {
            using (var ctx = Contexte())
            {
                var t = new MetierTask { Libelle = "Suivi", NoMagasin = 16384 };
                t.Sauvegarde(ctx);
                long no = Convert.ToInt64(TestDb.Scalar("SELECT max(no_task) FROM task WHERE libelle = 'Suivi'"));
                var lu = MetierTask.LoadFromTask(ctx, no.ToString());
                // Another writer changes the store meanwhile; the next save of lu keeps it since lu
                // did not change that column.
                TestDb.Exec($"UPDATE task SET no_magasin = 32768 WHERE no_task = {no}");
                lu.UrlLog = "journal";
                lu.Sauvegarde(ctx);
                Assert.Equal(32768L, TestDb.Scalar($"SELECT no_magasin FROM task WHERE no_task = {no}"));
                Assert.Equal("journal", TestDb.Scalar($"SELECT urllog FROM task WHERE no_task = {no}"));
            }
        }

        /// <summary>
        /// CloneNew makes the next Sauvegarde insert the same values under a new key, giving two
        /// distinct keys with the same label and store.
        /// </summary>
        [Fact]
        public void CloneNew_InsereUneCopieSousUneNouvelleCle()
        {
            using (var ctx = Contexte())
            {
                var t = new MetierTask { Libelle = "À copier " + U, NoMagasin = 16384 };
                t.Sauvegarde(ctx);
                t.CloneNew();
                t.Sauvegarde(ctx);
                Assert.Equal(2L, Compte("SELECT count(DISTINCT no_task) FROM task WHERE libelle = 'À copier " + U + "' AND no_magasin = 16384"));
            }
        }

        /// <summary>
        /// The check fails before any write: the exception carries code list {1} and the
        /// attribute's text, and the task count is unchanged although Tache had a libellé.
        /// </summary>
        [Fact]
        public void Sauvegarde_CodeErreur_RienNestEcrit()
        {
            using (var ctx = Contexte())
            {
                long avant = Compte("SELECT count(*) FROM task");
                var m = new MetierSaisonTache();
                m.Tache["libelle"] = "sans saison";
                var ex = Assert.Throws<CheckDataException>(() => m.Sauvegarde(ctx));
                Assert.Equal(new List<int> { 1 }, ex.Erreurs);
                Assert.Contains("Le libellé de la saison est vide", ex.Message);
                Assert.Equal(avant, Compte("SELECT count(*) FROM task"));
            }
        }

        /// <summary>
        /// A task typeent that is not a number makes the write fail. The saison written in the same
        /// save must be gone, Saison must still be a creation, and the context must be out of its
        /// transaction. After typeent is set to 1, the same object saves both rows once.
        /// </summary>
        [Fact]
        public void Sauvegarde_ErreurEcriture_AnnuleToutLaTransaction()
        {
            using (var ctx = Contexte())
            {
                var m = new MetierSaisonTache();
                m.Saison["libelle"] = "hiver annulé " + U;
                m.Tache["libelle"] = "tâche annulée " + U;
                m.Tache["typeent"] = "pas un nombre";
                Assert.ThrowsAny<Exception>(() => m.Sauvegarde(ctx));
                Assert.Equal(0L, Compte("SELECT count(*) FROM saison WHERE libelle = 'hiver annulé " + U + "'"));
                Assert.True(m.Saison.IsCreation);
                Assert.False(ctx.EnTransaction);

                m.Tache["typeent"] = 1;
                m.Sauvegarde(ctx);
                Assert.Equal(1L, Compte("SELECT count(*) FROM saison WHERE libelle = 'hiver annulé " + U + "'"));
                Assert.Equal(1L, Compte("SELECT count(*) FROM task WHERE libelle = 'tâche annulée " + U + "' AND typeent = 1"));
            }
        }

        /// <summary>
        /// The saison key is not known before sending. The task insert refers to it through the
        /// MagicField, and the update refers to it through its magic number. The answer's first
        /// magic value is the key, checked to be a multiple of 16384.
        /// </summary>
        [Fact]
        public void SendToReplicateur_ClesParPasDe16384EtMagicNumbers()
        {
            using (var ctx = Contexte())
            {
                var saison = new MagicField("no_saison");
                var ins = new Instructions
                {
                    new InsInsertMagic("saison", saison, new Field("libelle", "été")),
                    new InsInsertMagic("task", new Field("libelle", "liée"), new Field("no_magasin", saison)),
                    new InsUpdateMagic("saison", new[] { new Field("libelle", "été 2027") }, saison.GetMagicNumber()),
                };
                // One call sends the three instructions in order, so the update sees the inserted
                // saison and the task gets its key.
                NoReturns r = ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.Normal, RepCommon.Constantes.JobTypes.Base);
                Assert.Equal(ExecutionReplication.CodeOK, r.AnswerCode);
                long no = long.Parse(r.ListMagic[0].Valeur);
                Assert.Equal(0, no % 16384);
                Assert.Equal("été 2027", TestDb.Scalar($"SELECT libelle FROM saison WHERE no_saison = {no}"));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM task WHERE no_magasin = {no} AND libelle = 'liée'"));
            }
        }

        /// <summary>
        /// A batch with only an insert answers 250. A batch whose second instruction fails answers
        /// another code and keeps none of its rows, so only the first batch's saison matches 'rep
        /// %U'.
        /// </summary>
        [Fact]
        public void SGBDM_SendToReplicateur_Code250OuErreurSansEcriture()
        {
            Environnement();
            var ok = LienSGBDM.SGBDM.SendToReplicateur(new ProgressTraitment(), new Instructions { new InstructionInsert("saison", new Field("no_saison", ""), new Field("libelle", "rep " + U)) });
            Assert.Equal(250, ok.AnswerCode);
            var ko = LienSGBDM.SGBDM.SendToReplicateur(new ProgressTraitment(), new Instructions
            {
                new InstructionInsert("saison", new Field("libelle", "rep refusé " + U)),
                new InstSQL("UPDATE table_absente SET x = 1"),
            });
            Assert.NotEqual(250, ko.AnswerCode);
            Assert.Equal(1L, Compte("SELECT count(*) FROM saison WHERE libelle LIKE 'rep %" + U + "'"));
        }

        // ---- Parameters screen and scheduled tasks, through a plug-in as the program loads it ----

        public enum ModeTest { Aucun, Complet }

        /// <summary>
        /// Declares three entries: a cron task under the translated "Système" group, the update
        /// treatment MAJESSAI, and a cron task whose settings control is named by the type string
        /// of ReglageEssai.
        /// </summary>
        public class PluginEssai : Plugin
        {
            public static IParamsValues Recu;

            protected override string GetName() => "essai-framework";

            protected override PluginEntry[] GetEntries() => new PluginEntry[]
            {
                new PluginCronTache("Tâche d'essai du cadre", typeof(TacheEssai), "", LoadResources.LoadPack.Translate("Système"), CSTRights.ADMIN),
                new PluginMAJTraitment("MAJESSAI", typeof(MAJEssai), CSTRights.ADMIN),
                new PluginCronTache("Tâche d'essai réglée", typeof(TacheEssai), "Polaris.Tests.FrameworkTests+ReglageEssai, Polaris.Tests", CSTRights.ADMIN),
            };

            /// <summary>
            /// EssaiActif is kept per workstation and EssaiMode globally; the dependency enables
            /// EssaiMode only while EssaiActif is true, which the screen test checks.
            /// </summary>
            public override void SetParamsList(ParamsSet Params)
            {
                Params.AddCategory(new ParamCategory("System", "EssaiFramework", "Essai", ""));
                Params.AddParam(new Param("EssaiFramework", "EssaiActif", "Actif", ParamType.Boolean, false, ParamLocation.poste, "Active l'essai"));
                Params.AddParam(new Param("EssaiFramework", "EssaiMode", "Mode", ParamType.Enum, ModeTest.Aucun, ParamLocation.global, "Mode de l'essai"));
                Params.AddDependency(new ParamDependency("EssaiMode", "EssaiActif", true));
            }

            /// <summary>
            /// Keeps the values the program applies, in a static field the screen test reads after
            /// the window is closed.
            /// </summary>
            public override void ApplyParams(IParamsValues ParamsValues) => Recu = ParamsValues;
        }

        public class ArgsEssai : SerializableXml<ArgsEssai>
        {
            public string Nom = "";
        }

        /// <summary>
        /// Stores a reference date named "essai-" plus the configured Nom and sets the message that
        /// the command line prints and crontache keeps.
        /// </summary>
        public class TacheEssai : CronTacheWithArgs<ArgsEssai>
        {
            protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
            {
                CronTache.InserDateRef(ctx, "essai-" + _Configuration.Nom, new DateTime(2027, 1, 2));
                OutArgs.Message = "Référence gardée pour " + _Configuration.Nom;
            }
        }

        /// <summary>
        /// Update treatment of the test plug-in: keeps the reference date named by its first argument.
        /// </summary>
        public class MAJEssai : RepGestionBase.Utilitaire.MAJGeneric
        {
            string _Nom;

            /// <summary>
            /// Keeps the first space-separated word, so "lot" + U + " on" gives "lot" + U.
            /// </summary>
            protected override void SetParams(string Args) => _Nom = Args.Split(' ')[0];

            public override CSTRights[] NeedRights() => new[] { CSTRights.ADMIN };

            public override string GetTraitmentName() => "Essai";

            /// <summary>
            /// Stores a reference date named "maj-" plus that word and logs a line; the log info
            /// returned is what the command-line output shows.
            /// </summary>
            protected override TemplateObjet.API.ULogInfo Run()
            {
                CronTache.InserDateRef(_ContexteReplicateur, "maj-" + _Nom, new DateTime(2027, 3, 4));
                _ContexteReplicateur.Logs.Info("Date gardée pour {0}", _Nom);
                return TemplateObjet.API.SUlogInfo.GetUlogInfo(_ContexteReplicateur.Logs);
            }
        }

        /// <summary>
        /// Settings control of the test task, named by its PluginCronTache string.
        /// </summary>
        public class ReglageEssai : UserControl, RepGestionBase.Utilitaire.TacheCron.ICronConfControl
        {
            /// <summary>
            /// Public so the test can edit it; ProfilRecu keeps the profile number PostData
            /// received.
            /// </summary>
            public readonly TextBox Nom = new TextBox();
            public string ProfilRecu;

            public ReglageEssai() { Controls.Add(Nom); }

            /// <summary>
            /// LoadFromString and SaveToString carry Nom to and from the ArgsEssai XML that
            /// GestionTaches keeps for the task.
            /// </summary>
            public void LoadFromString(string XML) => Nom.Text = ArgsEssai.LoadFromXML(XML).Nom;

            public string SaveToString() => new ArgsEssai { Nom = Nom.Text }.ToXml();

            public void PostData(string NoProfil) => ProfilRecu = NoProfil;
        }

        /// <summary>
        /// The plug-in is registered after the environment is made and before Initialiser, so its
        /// parameters are part of what is initialised; the workstation name carries U to keep
        /// params_poste rows apart.
        /// </summary>
        static RepEnvironment ProgrammeAvecPluginEssai()
        {
            var env = Environnement();
            PluginManager.Register(new PluginEssai());
            GestionParametres.Initialiser(env, 16384, "poste-" + U);
            return env;
        }

        /// <summary>
        /// EssaiMode stays disabled until EssaiActif is checked. Saving writes the workstation
        /// value to params_poste and the global one to params_global under lower-case keys, and the
        /// plug-in receives both.
        /// </summary>
        [Fact]
        public void EcranParametres_GardeEtAppliqueLaValeur()
        {
            var env = ProgrammeAvecPluginEssai();
            using (var w = new ParamsWindow(env))
            {
                w.Show();
                w.AfficherCategorie("EssaiFramework");
                Assert.False(w.Editeur("EssaiMode").Enabled);
                ((CheckBox)w.Editeur("EssaiActif")).Checked = true;
                Assert.True(w.Editeur("EssaiMode").Enabled);
                ((ComboBox)w.Editeur("EssaiMode")).SelectedItem = ModeTest.Complet;
                w.Enregistrer();
            }
            // Read after the window is disposed, so these values come from the saved rows and from
            // what ApplyParams kept.
            Assert.Equal("True", TestDb.Scalar("SELECT params_value FROM params_poste WHERE poste = 'poste-" + U + "' AND params_key = 'essaiactif'"));
            Assert.Equal("Complet", TestDb.Scalar("SELECT params_value FROM params_global WHERE params_key = 'essaimode'"));
            Assert.True(PluginEssai.Recu.GetBool("EssaiActif"));
            Assert.Equal(ModeTest.Complet, PluginEssai.Recu.GetValue("EssaiMode"));
        }

        /// <summary>
        /// Arguments saved under the task's label are used when the command line runs the task by
        /// that label, with exit code 0. The message goes to the output and to crontache.
        /// </summary>
        [Fact]
        public void Tache_ParSonLibelle_CommeTache()
        {
            var env = ProgrammeAvecPluginEssai();
            GestionTaches.EnregistrerArgs(env, "Tâche d'essai du cadre", new ArgsEssai { Nom = "cadre" }.ToXml());
            var sortie = new StringWriter();
            int code = LigneDeCommande.Executer(new[] { "--tache", "Tâche d'essai du cadre" }, sortie, env);
            Assert.Equal(0, code);
            Assert.Equal("Référence gardée pour cadre", sortie.ToString().Trim());
            Assert.Equal(new DateTime(2027, 1, 2), TestDb.Scalar("SELECT date_ref FROM crondateref WHERE nom = 'essai-cadre'"));
            // The apostrophe of the label is doubled inside the SQL literal.
            Assert.Equal("Référence gardée pour cadre", TestDb.Scalar("SELECT message FROM crontache WHERE libelle = 'Tâche d''essai du cadre'"));
        }

        /// <summary>
        /// Choosing the task shows ReglageEssai loaded with "avant". Saving keeps "écran" and posts
        /// the profile, then running the task uses the saved value and shows its message.
        /// </summary>
        [Fact]
        public void EcranTaches_ReglageGardeEtExecutionMontreLeMessage()
        {
            var env = ProgrammeAvecPluginEssai();
            GestionTaches.EnregistrerArgs(env, "Tâche d'essai réglée", new ArgsEssai { Nom = "avant" }.ToXml());
            using (var w = new TachesWindow(env))
            {
                w.Show();
                w.Choisir("Tâche d'essai réglée");
                var reglage = Assert.IsType<ReglageEssai>(w.Controle);
                Assert.Equal("avant", reglage.Nom.Text);
                reglage.Nom.Text = "écran";
                w.Enregistrer();
                // The same number that ProgrammeAvecPluginEssai passes to
                // GestionParametres.Initialiser.
                Assert.Equal("16384", reglage.ProfilRecu);
                w.ExecuterMaintenant();
                Assert.Equal("Référence gardée pour écran", w.Message);
            }
            Assert.Equal("écran", ArgsEssai.LoadFromXML(GestionTaches.LireArgs(env, "Tâche d'essai réglée")).Nom);
            Assert.Equal(new DateTime(2027, 1, 2), TestDb.Scalar("SELECT date_ref FROM crondateref WHERE nom = 'essai-écran'"));
        }

        /// <summary>
        /// The update is registered as MAJESSAI and found as "majessai"; its arguments reach
        /// SetParams, and the exit code is 0.
        /// </summary>
        [Fact]
        public void MAJ_ParSonNomAvecSesArguments()
        {
            var env = ProgrammeAvecPluginEssai();
            var sortie = new StringWriter();
            Assert.Equal(0, LigneDeCommande.Executer(new[] { "--maj", "majessai", "lot" + U + " on" }, sortie, env));
            Assert.Contains("Date gardée pour lot" + U, sortie.ToString());
            Assert.Equal(new DateTime(2027, 3, 4), TestDb.Scalar("SELECT date_ref FROM crondateref WHERE nom = 'maj-lot" + U + "'"));
        }

        /// <summary>
        /// An unknown label gives exit code 2 and an output that names it.
        /// </summary>
        [Fact]
        public void Tache_Inconnue_CodeDeSortieEtMessage()
        {
            var env = ProgrammeAvecPluginEssai();
            var sortie = new StringWriter();
            Assert.Equal(2, LigneDeCommande.Executer(new[] { "--tache", "Pas de tâche" }, sortie, env));
            Assert.Contains("Pas de tâche", sortie.ToString());
        }
    }
}
