using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using norteRo.Metier.Mouvement;
using norteRo.StockMini;
using norteRo.Utilitaire;
using PlugIns;
using Polaris;
using Polaris.Taches;
using System.Windows.Forms;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;
using VirtualObjects;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006_norteRo, job N2: the restock from alert levels (TacheCronReappro -> ManageReappro),
    /// run by its label as the tasks screen and --tache run it, with its arguments stored as the
    /// screen stores them; then the rules of the priorities (stores, suppliers) and quantities
    /// (safety stock, what is already ordered, franco) and its error path.
    /// </summary>
    public class Part006ReapproTests
    {
        const string Libelle = "Réapprovisionnement par stocks d'alerte";

        static long NouveauNo() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static long Long(string sql) => Convert.ToInt64(TestDb.Scalar(sql) ?? 0L);

        /// <summary>The program with the stock treatments plug-in, the current collection set.</summary>
        static RepEnvironment Programme(long Collection)
        {
            // The parameters the stock plug-in declares (the station's transfer policy: direct).
            var set = new ParamsSet();
            new norteRo.PluginGestionStock().SetParamsList(set);
            var valeurs = new ParamsValues(set);
            valeurs.SetStored(new Dictionary<string, string> { { "CollectionDefaut", Collection.ToString() } });
            // As the program: no licence file, so the unlicensed licence (what it gates stays closed).
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0, IOLicence = IOLicence.IOLicence.NonLicencie() };
            RepEnvironment.Current = env;
            // As the program at start: the filter categories of the plug-ins (the article filter).
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            // The stock plug-in offers the task (PluginGestionStock.GetEntries), as the program loads it.
            if (!PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any())
                PluginManager.Register(new norteRo.PluginGestionStock());
            var traitements = PluginManager.Plugins.OfType<PluginTraitementsStock>().FirstOrDefault();
            if (traitements == null)
                PluginManager.Register(traitements = new PluginTraitementsStock());
            traitements.ApplyParams(env.UserParams);
            return env;
        }

        /// <summary>
        /// Stores, a brand with its suppliers, a model of two sizes (S, M) in one colour, and the
        /// articles of that colour in every store: (stock, alert level) per store and size.
        /// </summary>
        sealed class Jeu
        {
            public long Collection, Marque, Critmod, S, M;
            public long[] Mags;
            public int[] Codes;
            public long[] Fourns;
            public Dictionary<(long, long), long> Articles = new Dictionary<(long, long), long>();

            public Jeu(int NbMags, int NbFourns, params (int stock, int qsm)[] StockParMagTaille)
            {
                Collection = NouveauNo(); Marque = NouveauNo(); Critmod = NouveauNo();
                long grille = NouveauNo(), modele = NouveauNo();
                S = NouveauNo(); M = NouveauNo();
                Mags = Enumerable.Range(0, NbMags).Select(i => NouveauNo()).ToArray();
                Codes = new int[NbMags];
                Fourns = Enumerable.Range(0, NbFourns).Select(i => NouveauNo()).ToArray();
                TestDb.Exec($"INSERT INTO collection (no_collection, libelle, date_debut) VALUES ({Collection}, 'Reappro {Collection}', now())");
                for (int i = 0; i < NbMags; i++)
                    TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville, ordermagasin) VALUES ({Mags[i]}, {Codes[i] = TestDb.CodeMagasinLibre(Mags[i])}, 'Magasin {i}', 'Ville', {i})");
                TestDb.Exec($"INSERT INTO marque (no_marque, nom) VALUES ({Marque}, 'Marque {Marque}')");
                foreach (long f in Fourns)
                {
                    TestDb.Exec($"INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({f}, 'Fournisseur {f}')");
                    TestDb.Exec($"INSERT INTO lienfourmarque (no_lienfourmarque, no_fournisseur, no_marque) VALUES ({NouveauNo()}, {f}, {Marque})");
                }
                TestDb.Exec($@"
INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'g{grille}');
INSERT INTO libtaille (no_libtaille, no_grille_taille, libelle, ordre) VALUES ({S}, {grille}, 'S', 1), ({M}, {grille}, 'M', 2);
INSERT INTO modele (no_modele, code_modele, libelle, no_grille_taille, no_marque) VALUES ({modele}, 'r{modele}', 'Modele {modele}', {grille}, {Marque});
INSERT INTO critmod (no_critmod, no_modele, no_collection, libelle) VALUES ({Critmod}, {modele}, {Collection}, 'Rouge');
INSERT INTO dispotaille (no_dispotaille, no_critmod, no_libtaille) VALUES ({Critmod + 1}, {Critmod}, {S}), ({Critmod + 2}, {Critmod}, {M});");
                int k = 0;
                foreach (long mag in Mags)
                    foreach (long t in new[] { S, M })
                    {
                        var (stock, qsm) = StockParMagTaille[k++];
                        long no = NouveauNo();
                        Articles[(mag, t)] = no;
                        TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_libtaille, no_dispotaille, no_magasin, stock, qsm, pa, pa_hc, pva, pvaht) " +
                                    $"VALUES ({no}, {Critmod}, {t}, {(t == S ? Critmod + 1 : Critmod + 2)}, {mag}, {stock}, {qsm}, 10, 10, 40, 33.33)");
                    }
            }

            /// <summary>A store of the game as the priorities list it.</summary>
            public Magasin Mag(int i, bool Recoit, bool Donne, int PrioR = 0, int PrioE = 0)
            {
                return new Magasin(Mags[i].ToString(), i, Codes[i].ToString(), "Magasin " + i, "", "Ville")
                { ActifR = Recoit, ActifE = Donne, PrioriteR = PrioR, PrioriteE = PrioE };
            }

            /// <summary>Quantity sent by store E to store R on the transfers written.</summary>
            public long Transfere(int E, int R, long Taille) => Long(
                $"SELECT COALESCE(sum(d.qt_cde), 0) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) " +
                $"WHERE m.no_magasin = {Mags[E]} AND m.no_magasinlien = {Mags[R]} AND m.sens = -1 AND d.no_article = {Articles[(Mags[E], Taille)]}");

            /// <summary>Quantity ordered for store R from supplier F.</summary>
            public long Commande(int R, long Fourn, long Taille) => Long(
                $"SELECT COALESCE(sum(d.qt_cde), 0) FROM detcde AS d JOIN ligcde AS l USING(no_ligcde) JOIN entcde AS e USING(no_entcde) " +
                $"WHERE e.no_magasin = {Mags[R]} AND e.no_fournisseur = {Fourn} AND d.no_article = {Articles[(Mags[R], Taille)]}");

            /// <summary>A validated supplier order of Qte of a size for store R, still to deliver.</summary>
            public void Commander(int R, long Taille, int Qte)
            {
                long e = NouveauNo(), l = NouveauNo();
                TestDb.Exec($"INSERT INTO entcde (no_entcde, no_magasin, maj) VALUES ({e}, {Mags[R]}, 2); INSERT INTO ligcde (no_ligcde, no_entcde) VALUES ({l}, {e}); " +
                            $"INSERT INTO detcde (no_detcde, no_ligcde, no_article, qt_cde) VALUES ({NouveauNo()}, {l}, {Articles[(Mags[R], Taille)]}, {Qte})");
            }

            public long Commandes() => Long($"SELECT count(*) FROM entcde AS e WHERE e.no_magasin IN ({string.Join(",", Mags)})");
        }

        /// <summary>Stores the task's arguments (as the tasks screen does), runs it by its label.</summary>
        static (int code, string sortie, bool erreur, string message) Lancer(RepEnvironment Env, ReapproArgs Args)
        {
            using (var ctx = new ContexteMetier(null, Env))
                ctx.SendToReplicateur(new InstInsertToUpdateMagic("crontache", new[] { "libelle" }, new[] { new Field("libelle", Libelle), new Field("args", Args.ToXml()) }));
            var sortie = new StringWriter();
            int code = LigneDeCommande.Executer(new[] { "--tache", Libelle }, sortie, Env);
            return (code, sortie.ToString(), (bool)TestDb.Scalar($"SELECT erreur FROM crontache WHERE libelle = '{Libelle.Replace("'", "''")}'"),
                (string)TestDb.Scalar($"SELECT message FROM crontache WHERE libelle = '{Libelle.Replace("'", "''")}'"));
        }

        static ReapproArgs Arguments(params Magasin[] Mags)
        {
            var a = new ReapproArgs { TypePriorite = (int)TypePrio.ForcedPrio, MethodeReappro = ManageReappro.MethReappro.Both };
            a.PrioritesMagasin.Magasins.AddRange(Mags);
            return a;
        }

        // N2: stores 0 and 1 receive, below their alert levels (S: 0 of 3 and 0 of 2, M: 0 of 2
        // and 0 of 1); store 2 has 5 of S over an alert level of 1 and no M. The task sends 3 S
        // to store 0 and the 1 S left over the level to store 1, and orders what no store can
        // give from the brand's supplier (1 S for store 1, the M of both). Run again, it finds
        // what the first run made incoming (transfers, orders) and sends or orders nothing more.
        [Fact]
        public void N2_Reappro_TransfertEtCommande()
        {
            var j = new Jeu(3, 1, (0, 3), (0, 2), (0, 2), (0, 1), (5, 1), (0, 0));
            var env = Programme(j.Collection);
            var args = Arguments(j.Mag(0, true, false, 1), j.Mag(1, true, false, 2), j.Mag(2, false, true));
            var r = Lancer(env, args);

            Assert.True(r.code == 0, r.sortie + r.message);
            Assert.False(r.erreur, r.message);
            Assert.Equal(3L, j.Transfere(2, 0, j.S));
            Assert.Equal(1L, j.Transfere(2, 1, j.S));
            Assert.Equal(0L, j.Transfere(2, 0, j.M));
            Assert.Equal(2L, j.Commande(0, j.Fourns[0], j.M));
            Assert.Equal(0L, j.Commande(0, j.Fourns[0], j.S));
            Assert.Equal(1L, j.Commande(1, j.Fourns[0], j.S));
            Assert.Equal(1L, j.Commande(1, j.Fourns[0], j.M));
            Assert.Equal((long)RepCommon.TypeCde.CdeReappro, Long($"SELECT flag_type FROM entcde WHERE no_magasin = {j.Mags[0]}"));
            Assert.Contains("le bon de transfert", r.message);
            Assert.Contains("le bon de commande", r.message);
            long commandes = j.Commandes();
            Assert.False(Lancer(env, args).erreur);
            Assert.Equal(3L, j.Transfere(2, 0, j.S));
            Assert.Equal(1L, j.Transfere(2, 1, j.S));
            Assert.Equal(commandes, j.Commandes());
        }

        /// <summary>The settings control of the task, opened from the tasks screen.</summary>
        static StockIdeal.Reappro Ouvrir(TachesWindow w)
        {
            w.Show();
            w.Choisir(Libelle);
            Application.DoEvents();
            return Assert.IsType<StockIdeal.Reappro>(w.Controle);
        }

        // N2 from the tasks screen: its settings control ("StockIdeal.Reappro,StockIdeal") lists
        // every store in service; store 0 is set to receive and store 1 to give, transfers only;
        // saved, then run now: the transfer is written and the screen shows it.
        [Fact]
        public void N2_EcranDesTaches_ReglageEtExecution()
        {
            var j = new Jeu(2, 1, (0, 3), (0, 0), (5, 1), (0, 0));
            var env = Programme(j.Collection);
            GestionTaches.EnregistrerArgs(env, Libelle, "");
            using (var w = new TachesWindow(env))
            {
                var c = Ouvrir(w);
                Assert.Contains(c.Magasins.Rows.Cast<DataGridViewRow>(), r => ((Magasin)r.Tag).No_Magasin == j.Mags[1].ToString());
                Assert.Contains(c.Fournisseurs.Rows.Cast<DataGridViewRow>(), r => ((Fournisseur)r.Tag).No_Fournisseur == j.Fourns[0].ToString());
                foreach (DataGridViewRow r in c.Magasins.Rows)
                {
                    string no = ((Magasin)r.Tag).No_Magasin;
                    r.Cells["Recoit"].Value = no == j.Mags[0].ToString();
                    r.Cells["Donne"].Value = no == j.Mags[1].ToString();
                }
                c.Methode.SelectedIndex = (int)ManageReappro.MethReappro.Tra;
                w.Enregistrer();
                Assert.Equal("Réglages enregistrés", w.Message);

                w.ExecuterMaintenant();
                Assert.Contains("le bon de transfert", w.Message);
            }
            Assert.Equal(3L, j.Transfere(1, 0, j.S));
            var gardes = ReapproArgs.LoadFromXML(GestionTaches.LireArgs(env, Libelle));
            Assert.Equal(ManageReappro.MethReappro.Tra, gardes.MethodeReappro);
            Assert.False(gardes.PrioritesMagasin.MagasinsR[j.Codes[1].ToString()].ActifR);
        }

        // Settings rule: with no store receiving nothing could be restocked: the settings are
        // refused and the stored ones stay.
        [Fact]
        public void N2_Reglage_SansMagasinReceveurRefuse()
        {
            var j = new Jeu(1, 1, (0, 0), (0, 0));
            var env = Programme(j.Collection);
            string avant = Arguments(j.Mag(0, true, false)).ToXml();
            GestionTaches.EnregistrerArgs(env, Libelle, avant);
            using (var w = new TachesWindow(env))
            {
                var c = Ouvrir(w);
                foreach (DataGridViewRow r in c.Magasins.Rows)
                    r.Cells["Recoit"].Value = false;
                Assert.Equal("", c.SaveToString());
                w.Enregistrer();
                Assert.NotEqual("Réglages enregistrés", w.Message);
            }
            Assert.Equal(avant, GestionTaches.LireArgs(env, Libelle));
        }

        // Store priorities: of two givers, the one that is not active as giver sends nothing; the
        // active one covers the need alone. A receiver that is not active gets nothing.
        [Fact]
        public void N2_PrioritesMagasins_DonneursEtReceveursActifs()
        {
            // store 0 needs 2 S; stores 1 and 2 have 4 S over 1; store 3 needs 2 S but is not a receiver.
            var j = new Jeu(4, 1, (0, 2), (0, 0), (4, 1), (0, 0), (4, 1), (0, 0), (0, 2), (0, 0));
            var env = Programme(j.Collection);
            var a = Arguments(j.Mag(0, true, false), j.Mag(1, false, false), j.Mag(2, false, true), j.Mag(3, false, false));
            a.MethodeReappro = ManageReappro.MethReappro.Tra;
            var r = Lancer(env, a);

            Assert.False(r.erreur, r.message);
            Assert.Equal(0L, j.Transfere(1, 0, j.S));
            Assert.Equal(2L, j.Transfere(2, 0, j.S));
            Assert.Equal(0L, j.Transfere(2, 3, j.S));
            Assert.Equal(0L, j.Commandes());
        }

        // Receiver priorities: two stores need 2 S each, the giver has only 2 to spare. With forced
        // priorities the receiver listed first (PrioriteR) is served; with the priority code saved
        // for the model (prioreappro, "store codes by priority"), the first store of the code is;
        // with computed priorities (CalculPrioReapro), the store that sells the model.
        [Fact]
        public void N2_PrioritesReceveurs_ForceesEnregistreesCalculees()
        {
            var j = new Jeu(3, 1, (0, 2), (0, 0), (0, 2), (0, 0), (3, 1), (0, 0));
            var a = Arguments(j.Mag(0, true, false, PrioR: 1), j.Mag(1, true, false, PrioR: 2), j.Mag(2, false, true));
            a.MethodeReappro = ManageReappro.MethReappro.Tra;
            Lancer(Programme(j.Collection), a);
            Assert.Equal(2L, j.Transfere(2, 0, j.S));
            Assert.Equal(0L, j.Transfere(2, 1, j.S));

            var j2 = new Jeu(3, 1, (0, 2), (0, 0), (0, 2), (0, 0), (3, 1), (0, 0));
            TestDb.Exec($"INSERT INTO prioreappro (no_prioreappro, no_critmod, code_reappro) VALUES ({NouveauNo()}, {j2.Critmod}, '{j2.Codes[1]}.{j2.Codes[0]}.{j2.Codes[2]}')");
            var a2 = Arguments(j2.Mag(0, true, false, PrioR: 1), j2.Mag(1, true, false, PrioR: 2), j2.Mag(2, false, true));
            a2.MethodeReappro = ManageReappro.MethReappro.Tra;
            a2.TypePriorite = (int)TypePrio.SavedPrio;
            Lancer(Programme(j2.Collection), a2);
            Assert.Equal(0L, j2.Transfere(2, 0, j2.S));
            Assert.Equal(2L, j2.Transfere(2, 1, j2.S));

            // Computed priorities: store 1 sold the model over the sales period, store 0 did not:
            // store 1 comes first.
            var j3 = new Jeu(3, 1, (0, 2), (0, 0), (0, 2), (0, 0), (3, 1), (0, 0));
            TestDb.Exec($"INSERT INTO detvte (no_detvte, no_article, qt_vte, maj, date_vte) VALUES ({NouveauNo()}, {j3.Articles[(j3.Mags[1], j3.S)]}, 3, 2, now())");
            var a3 = Arguments(j3.Mag(0, true, false, PrioR: 1), j3.Mag(1, true, false, PrioR: 2), j3.Mag(2, false, true));
            a3.MethodeReappro = ManageReappro.MethReappro.Tra;
            a3.TypePriorite = (int)TypePrio.AutoPrio;
            Lancer(Programme(j3.Collection), a3);
            Assert.Equal(0L, j3.Transfere(2, 0, j3.S));
            Assert.Equal(2L, j3.Transfere(2, 1, j3.S));
        }

        // Special depot: store 0's depot (magasin.code_depot: store 2, not in the priorities)
        // supplies it first, before the giving store 1; without the option store 1 does.
        [Fact]
        public void N2_DepotSpecial_LeDepotDuMagasinDabord()
        {
            foreach (bool depot in new[] { true, false })
            {
                var j = new Jeu(3, 1, (0, 2), (0, 0), (5, 1), (0, 0), (3, 0), (0, 0));
                TestDb.Exec($"UPDATE magasin SET code_depot = {j.Mags[2]} WHERE no_magasin = {j.Mags[0]}");
                var a = Arguments(j.Mag(0, true, false), j.Mag(1, false, true));
                a.MethodeReappro = ManageReappro.MethReappro.Tra;
                a.DepotSpecial = depot;
                Lancer(Programme(j.Collection), a);
                Assert.Equal(depot ? 2L : 0L, j.Transfere(2, 0, j.S));
                Assert.Equal(depot ? 0L : 2L, j.Transfere(1, 0, j.S));
            }
        }

        // Supplier priorities: a brand with two suppliers orders from the one of highest priority;
        // with the priorities the other way round, from the other one.
        [Fact]
        public void N2_PrioritesFournisseurs()
        {
            foreach (int premier in new[] { 1, 0 })
            {
                var j = new Jeu(1, 2, (0, 2), (0, 0));
                var a = Arguments(j.Mag(0, true, false));
                a.MethodeReappro = ManageReappro.MethReappro.Cde;
                a.PrioritesFournisseur.Fournisseurs.Add(new Fournisseur(j.Fourns[premier].ToString(), 0m) { Priorite = 1 });
                a.PrioritesFournisseur.Fournisseurs.Add(new Fournisseur(j.Fourns[1 - premier].ToString(), 0m) { Priorite = 2 });
                Lancer(Programme(j.Collection), a);
                Assert.Equal(2L, j.Commande(0, j.Fourns[premier], j.S));
                Assert.Equal(0L, j.Commande(0, j.Fourns[1 - premier], j.S));
            }
        }

        // Quantities: the need is the alert level plus the safety stock, less the stock and what is
        // already on order: 5 + 2 - 1 - 1 = 5 with a fixed safety stock of 2.
        [Fact]
        public void N2_Quantites_StockDeSecuriteEtDejaCommande()
        {
            var j = new Jeu(1, 1, (1, 5), (0, 0));
            j.Commander(0, j.S, 1);
            var env = Programme(j.Collection);
            var a = Arguments(j.Mag(0, true, false));
            a.MethodeReappro = ManageReappro.MethReappro.Cde;
            a.StockSecuType = ManageReappro.StockSecu.Fixe;
            a.StockSecuValue = 2;
            Lancer(env, a);
            Assert.Equal(5L, j.Commande(0, j.Fourns[0], j.S));
        }

        // Sales mode: the target stock is what was sold since the sales date (not the alert
        // level), what is on order is not deducted: 1 in stock, 3 sold this week, 2 sold before the
        // sales date: 3 are ordered.
        [Fact]
        public void N2_ModeVentes_ReassortDesVentes()
        {
            var j = new Jeu(1, 1, (1, 0), (0, 0));
            long art = j.Articles[(j.Mags[0], j.S)];
            j.Commander(0, j.S, 5);
            TestDb.Exec($"INSERT INTO detvte (no_detvte, no_article, qt_vte, maj, date_vte) VALUES " +
                        $"({NouveauNo()}, {art}, 3, 2, now()::date - 2), ({NouveauNo()}, {art}, 2, 2, now()::date - 20)");
            var a = Arguments(j.Mag(0, true, false));
            a.MethodeReappro = ManageReappro.MethReappro.Cde;
            a.Vente = true;
            a.DateVte = DateTime.Today.AddDays(-7);
            Lancer(Programme(j.Collection), a);
            Assert.Equal(3L, j.Commande(0, j.Fourns[0], j.S));
            Assert.Equal(0L, j.Commande(0, j.Fourns[0], j.M));
        }

        // Franco: with the franco kept, an order whose amount (2 x 10) stays below the supplier's
        // free-shipping amount is not placed, and the task says nothing could be restocked.
        [Fact]
        public void N2_Franco_CommandeSousLeFrancoNonPassee()
        {
            var j = new Jeu(1, 1, (0, 2), (0, 0));
            TestDb.Exec($"UPDATE fournisseur SET franco = 100 WHERE no_fournisseur = {j.Fourns[0]}");
            var env = Programme(j.Collection);
            var a = Arguments(j.Mag(0, true, false));
            a.MethodeReappro = ManageReappro.MethReappro.Cde;
            a.Franco = true;
            var r = Lancer(env, a);
            Assert.Equal(0L, j.Commandes());
            Assert.False(r.erreur, r.message);
            Assert.DoesNotContain("le bon de commande", r.message);
        }

        // Error path: an article to order whose brand has no supplier stops the task in error
        // (message id 150995054), and no order is written.
        [Fact]
        public void N2_MarqueSansFournisseur_Erreur()
        {
            var j = new Jeu(1, 0, (0, 2), (0, 0));
            var env = Programme(j.Collection);
            var a = Arguments(j.Mag(0, true, false));
            a.MethodeReappro = ManageReappro.MethReappro.Cde;
            var r = Lancer(env, a);
            Assert.True(r.erreur);
            Assert.Contains("150995054", r.message);
            Assert.Equal(0L, j.Commandes());
        }
    }
}
