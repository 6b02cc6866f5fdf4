using System;
using System.Collections.Generic;
using norteRo.Metier.Mouvement;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 006_norteRo, movement documents (MetierMvt): jobs N23, N24, N26.</summary>
    public class Part006MvtTests
    {
        static ContexteMetier Contexte()
        {
            // As the program: no licence file, so the unlicensed licence (what it gates stays closed).
            var valeurs = new ParamsValues(new ParamsSet());
            // The transfers are entered as direct transfers (the default of the stock plug-in).
            valeurs.SetStored(new Dictionary<string, string> { { "OptionsPolitiqueDeSaisie", ((int)MetierMvt.PolitiqueDeSaisie.TransfertDirect).ToString() } });
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0, IOLicence = IOLicence.IOLicence.NonLicencie() };
            RepEnvironment.Current = env;
            // As the program at start: the filter categories of the plug-ins (stores are filtered).
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long NouveauNo() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static long Compte(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        /// <summary>
        /// Two stores, a collection, a model with one colour (critmod) on a grid of two sizes, and
        /// the articles of that colour in both stores (stock 10 in the first).
        /// </summary>
        sealed class Jeu
        {
            public long MagE, MagR, Collection, Modele, Critmod, T1, T2;
            public int CodeE, CodeR;

            public string Code(long Taille) => "2" + (Taille / 16384).ToString("000000000000");

            public Jeu(bool ArticlesRecepteur = true)
            {
                MagE = NouveauNo(); MagR = NouveauNo(); Collection = NouveauNo(); Modele = NouveauNo(); Critmod = NouveauNo();
                T1 = NouveauNo(); T2 = NouveauNo();
                long grille = NouveauNo();
                CodeE = TestDb.CodeMagasinLibre(MagE);
                TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville) VALUES ({MagE}, {CodeE}, 'Emetteur', 'Paris')");
                CodeR = TestDb.CodeMagasinLibre(MagR);
                TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville) VALUES ({MagR}, {CodeR}, 'Recepteur', 'Lyon')");
                TestDb.Exec($"INSERT INTO collection (no_collection, libelle, date_debut) VALUES ({Collection}, 'Hiver', now())");
                TestDb.Exec($"INSERT INTO grille_taille (no_grille_taille, libelle) VALUES ({grille}, 'Grille')");
                TestDb.Exec($"INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille, ordre) VALUES ({T1}, 'S', {grille}, 1), ({T2}, 'M', {grille}, 2)");
                TestDb.Exec($"INSERT INTO modele (no_modele, code, code_modele, libelle, no_grille_taille) VALUES ({Modele}, 'M{Modele}', 'M{Modele}', 'Pull', {grille})");
                TestDb.Exec($"INSERT INTO critmod (no_critmod, no_modele, no_collection, libelle, pva) VALUES ({Critmod}, {Modele}, {Collection}, 'Rouge', 40)");
                foreach (long mag in ArticlesRecepteur ? new[] { MagE, MagR } : new[] { MagE })
                    foreach (long t in new[] { T1, T2 })
                        TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, stock, pa, pamp, pa_hc, pva) VALUES ({NouveauNo()}, {Critmod}, {t}, {mag}, {(mag == MagE ? 10 : 0)}, 10, 10, 10, 40)");
                // The barcodes of the two sizes (type 0: article code).
                foreach (long t in new[] { T1, T2 })
                {
                    long code = NouveauNo();
                    TestDb.Exec($"INSERT INTO code (no_code, code, type) VALUES ({code}, '{Code(t)}', 0)");
                    TestDb.Exec($"INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES ({NouveauNo()}, {code}, {Critmod}, {t})");
                }
            }
        }

        /// <summary>
        /// The transfer of the replenishment (ManageReappro): one line (colour, sending store,
        /// receiving store) with 3 of size S and 2 of size M, imported as a stock emission.
        /// </summary>
        static Dictionary<string, MetierMvt> Transfert(ContexteMetier ctx, Jeu j, bool ClotureAuto, string TagCde = "", long MagR2 = 0)
        {
            var ligne = new MetierMvt.LigneTra
            {
                TagCde = TagCde,
                No_Collection = j.Collection,
                DateTra = DateTime.Now.Date,
                No_CritMod = j.Critmod,
                No_MagasinE = j.MagE,
                No_MagasinR = j.MagR,
            };
            ligne.Tailles.Add(j.T1.ToString(), new MetierMvt.LigneTra.CTailles(1) { Qte = 3, No_LibTaille = j.T1 });
            ligne.Tailles.Add(j.T2.ToString(), new MetierMvt.LigneTra.CTailles(2) { Qte = 2, No_LibTaille = j.T2 });
            var lignes = new Dictionary<string, MetierMvt.LigneTra> { { $"{j.Critmod}-{j.MagE}-{j.MagR}", ligne } };
            // A second receiving store: the same line to it, in the same document.
            if (MagR2 != 0)
            {
                var ligne2 = new MetierMvt.LigneTra { TagCde = TagCde, No_Collection = j.Collection, DateTra = ligne.DateTra, No_CritMod = j.Critmod, No_MagasinE = j.MagE, No_MagasinR = MagR2 };
                foreach (var t in ligne.Tailles) ligne2.Tailles.Add(t.Key, new MetierMvt.LigneTra.CTailles(t.Value.Ordre) { Qte = t.Value.Qte, No_LibTaille = t.Value.No_LibTaille });
                lignes.Add($"{j.Critmod}-{j.MagE}-{MagR2}", ligne2);
            }
            var mvts = new Dictionary<string, MetierMvt>();
            MetierMvt.ImportationTransfert(ctx, lignes, mvts, "Transferts pour réappro.", 1, MetierMvt.TypeUniversalMvt.EmissionTra,
                MetierMvt.PolitiqueDeSaisie.Aucune, null, null, ClotureAuto, true, null, null);
            return mvts;
        }

        // N24: transfers built from lines as the replenishment does: the line gives an emission
        // on the sending store and a reception on the receiving one, with their details.
        [Fact]
        public void N24_ImportationTransfert_DepuisLignes_EcritEmissionEtReception()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                var mvts = Transfert(ctx, j, false);

                Assert.Single(mvts);
                Assert.Equal(1L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin = {j.MagE} AND no_magasinlien = {j.MagR} AND typeent = 64 AND sens = -1"));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin = {j.MagR} AND no_magasinlien = {j.MagE} AND typeent = 128 AND sens = 1"));
                Assert.Equal(5L, Compte($"SELECT COALESCE(sum(d.qt_cde), 0) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagE} AND m.typeent = 64"));
                Assert.Equal(3L, Compte($"SELECT d.qt_cde FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagR} AND d.ordre = 1"));

                // Read through the API: the movement's label and its collection's.
                var q = new RepGestionSQL.AutoSql.AutoSqlQuery<MetierMvt.ApiRFIDMvtEnt>("_view_mouvement AS v", $"v.no_magasin = {j.MagE}");
                var lus = new List<MetierMvt.ApiRFIDMvtEnt>();
                ctx.SQLReader(q.BuildQuery(), r => lus.Add(q.Fetch(r.DataReader)));
                Assert.Equal("Transferts pour réappro.", Assert.Single(lus).Libelle);
                Assert.Equal("Hiver", lus[0].libelleCollection);
            }
        }

        // N24 (order tag that matches no order): the line is imported as a plain transfer.
        [Fact]
        public void N24_TagCommandeSansCommande_TransfertSimple()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                Assert.Single(Transfert(ctx, j, false, "sans-commande"));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin = {j.MagR} AND no_magasinlien = {j.MagE} AND typeent = 128"));
            }
        }

        // N24 (first transfer of a model to a store): the receiving store has no article of it; its
        // articles are made, take the stock received, and the reception's details point to them.
        [Fact]
        public void N24_TransfertVersMagasinSansArticle_CreeLesArticles()
        {
            var j = new Jeu(false);
            using (var ctx = Contexte())
            {
                Transfert(ctx, j, true);

                Assert.Equal("3|2", TestDb.Scalar($"SELECT string_agg(stock::text, '|' ORDER BY no_libtaille) FROM article WHERE no_magasin = {j.MagR}"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagR} AND d.no_article IS NULL"));
            }
        }

        // N24 (leftovers): a transfer (S 3, M 2) partly received (S 2) stays pending, what is left
        // counted to receive; its leftovers are then cancelled and the reception closed.
        [Fact]
        public void N24_AnnulationReliquat_ReliquatsAnnules()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                Transfert(ctx, j, false);
                long rec = Compte($"SELECT no_mvtmagasin FROM mvtmagasin WHERE no_magasin = {j.MagR} AND typeent = 128");
                // S 2 received (the reception check), the rest left pending.
                var recu = new MetierMvt.LigneTra { No_CritMod = j.Critmod, No_MagasinE = j.MagE, No_MagasinR = j.MagR, DateTra = DateTime.Now.Date };
                recu.Tailles.Add("1", new MetierMvt.LigneTra.CTailles(1) { Qte = 2, No_LibTaille = j.T1 });
                MetierMvt.ImportationTransfertAJourTransfert(ctx, new Dictionary<string, MetierMvt.LigneTra> { { $"{j.Critmod}-{j.MagE}-{j.MagR}", recu } },
                    new Dictionary<string, MetierMvt>(), "Réception", new List<long> { rec }, true, null, new Dictionary<string, MetierMvt.RefErreur>());
                Assert.Equal(1L, Compte($"SELECT maj FROM mvtmagasin WHERE no_mvtmagasin = {rec}"));
                Assert.Equal(1L, Compte($"SELECT qtrarep FROM article WHERE no_magasin = {j.MagR} AND no_libtaille = {j.T1}"));
                MetierMvt.AnnulationReliquat(ctx, new List<long> { rec });

                Assert.Equal("1|2", TestDb.Scalar($"SELECT string_agg(d.qt_a::text, '|' ORDER BY d.ordre) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin = {rec}"));
                Assert.Equal(2L, Compte($"SELECT maj FROM mvtmagasin WHERE no_mvtmagasin = {rec}"));
            }
        }

        // N23: a movement document read back from one of its store movements, validated (direct
        // transfer: the stock moves), then deleted with all its rows (as the base purge does).
        [Fact]
        public void N23_Mouvement_ChargeValideSupprime()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                Transfert(ctx, j, false);
                long emission = Compte($"SELECT no_mvtmagasin FROM mvtmagasin WHERE no_magasin = {j.MagE} AND typeent = 64");
                long ent = Compte($"SELECT no_mvtent FROM mvtmagasin WHERE no_mvtmagasin = {emission}");

                var mvt = MetierMvt.LoadFromMetierMvtMagasin(ctx, emission.ToString());
                Assert.Equal(ent, mvt.GetMvtEntNoMvtEnt());
                mvt.SetValideMvt(ctx);

                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_mvtent = {ent} AND datevalidation IS NULL"));
                // Direct transfer: both sides validated at once, the ordered quantities moved.
                Assert.Equal(2L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_mvtent = {ent} AND maj = {(int)RepCommon.OpMaj.Validee}"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_mvtent = {ent} AND d.qt_mvt <> d.qt_cde"));
                Assert.Equal("7|3", TestDb.Scalar($"SELECT string_agg(stock::text, '|' ORDER BY no_magasin = {j.MagR}) FROM article WHERE no_critmod = {j.Critmod} AND no_libtaille = {j.T1}"));

                MetierMvt.MasseDelete(ctx, ent);
                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_mvtent = {ent}"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtent WHERE no_mvtent = {ent}"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtdet AS d LEFT JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtlig IS NULL"));
            }
        }

        // N26: a transfer created by a partner through the WebConnect API (store codes and
        // barcodes), then read back by its reference with the requested quantities.
        [Fact]
        public void N26_WebConnect_TransfertCreeParApiPuisRelu()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                var demande = new MetierMvt.WebConnectTransfertCreation
                {
                    TypeTransfert = MetierMvt.WebConnectTypesTransfert.TR,
                    CodeMagasinEmetteur = j.CodeE,
                    CodeMagasinRecepteur = j.CodeR,
                    RefsExt = "WC-" + j.Critmod,
                    Libelle = "Transfert partenaire",
                };
                demande.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = j.Code(j.T1), Qte = 2 });
                demande.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = j.Code(j.T2), Qte = 1 });

                var cree = demande.Post(ctx, new RepCommon.WebConnectConfig { Prefix = "PART" });

                long emission = MetierMvt.WebConnectTransfert.RefTransfertToNoMvtMagasin(cree.Reference);
                Assert.Equal(j.MagE, Compte($"SELECT no_magasin FROM mvtmagasin WHERE no_mvtmagasin = {emission}"));
                Assert.Equal("WC-" + j.Critmod, TestDb.Scalar($"SELECT tag FROM mvtmagasin WHERE no_mvtmagasin = {emission}"));

                var relu = MetierMvt.WebConnectTransfert.Get(ctx, emission);
                Assert.Equal(cree.Reference, relu.Reference);
                Assert.Equal(2, relu.Details.Count);
                Assert.Equal(2, relu.Details.Find(d => d.Ref == j.Code(j.T1)).QteDemandee);
            }
        }

        // N23 (clone): cancelling a validated transfer (clone "Annule") flags the original store
        // movements as cancelled and writes cancelling movements with the opposite quantities.
        [Fact]
        public void N23_Annulation_ParClone_MouvementsInverses()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                Transfert(ctx, j, true);
                long ent = Compte($"SELECT no_mvtent FROM mvtmagasin WHERE no_magasin = {j.MagE} AND typeent = 64");
                long[] originaux = { Compte($"SELECT min(no_mvtmagasin) FROM mvtmagasin WHERE no_mvtent = {ent}"), Compte($"SELECT max(no_mvtmagasin) FROM mvtmagasin WHERE no_mvtent = {ent}") };

                var mvt = MetierMvt.LoadFromMetierMvtEnt(ctx, ent.ToString());
                mvt.SetCloneMvt(ctx, MetierMvt.CloneType.Annule);

                Assert.Equal(2L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_mvtmagasin IN ({originaux[0]}, {originaux[1]}) AND annulation"));
                // The movements and their cancellations balance out on each store.
                Assert.Equal(0L, Compte($"SELECT COALESCE(sum(d.qt_mvt), 0) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagE}"));
                Assert.Equal(-5L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagE} AND m.soustype = {(int)MetierMvt.TypeUniversalMvt.AnnulationETra}"));
            }
        }

        // N23 (clone) of a document holding two transfers of the same colour from one store: both
        // are cancelled, each store's movements balance out.
        [Fact]
        public void N23_Annulation_ParClone_DeuxTransfertsDuMemeBon()
        {
            var j = new Jeu();
            long mag3 = NouveauNo();
            TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville) VALUES ({mag3}, {TestDb.CodeMagasinLibre(mag3)}, 'Recepteur 2', 'Lille')");
            using (var ctx = Contexte())
            {
                Transfert(ctx, j, true, "", mag3);
                long ent = Compte($"SELECT no_mvtent FROM mvtmagasin WHERE no_magasin = {mag3}");
                Assert.Equal(4L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_mvtent = {ent}"));

                MetierMvt.LoadFromMetierMvtEnt(ctx, ent.ToString()).SetCloneMvt(ctx, MetierMvt.CloneType.Annule);

                Assert.Equal(4L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_mvtent = {ent} AND annulation"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM (SELECT m.no_magasin FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin IN ({j.MagE}, {j.MagR}, {mag3}) GROUP BY 1 HAVING sum(d.qt_mvt) <> 0) AS x"));
                Assert.Equal(-10L, Compte($"SELECT sum(d.qt_cde) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagE} AND m.soustype = {(int)MetierMvt.TypeUniversalMvt.AnnulationETra}"));
            }
        }

        // N24 (sale to another store): a supplier set on the transfer unlinks its stores; the
        // purchase coefficient then given still reaches each store movement.
        [Fact]
        public void N24_TransfertVente_FournisseurPuisCoefficient()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                var mvt = MetierMvt.CreateMvt(ctx, MetierMvt.TypeUniversalMvt.EmissionVteTra);
                mvt.AddEnteteTransfert(j.MagE, j.MagR, out var emis, out var recep);
                mvt.SetMvtEntNoFournisseur(NouveauNo());
                mvt.SetMvtEntCoefPa(2);
                mvt.SetAutoCoefficient(true);

                Assert.Equal(2m, mvt.GetMvtMagasinCoefPa(emis));
                Assert.Equal(2m, mvt.GetMvtMagasinCoefPa(recep));
            }
        }

        // N24 rule: before any model is loaded, the manual price modes and a tarification (under
        // the tarification policy) are taken.
        [Fact]
        public void N24_ModesDePrixEtTarification_SansModele()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                var mvt = MetierMvt.CreateMvt(ctx, MetierMvt.TypeUniversalMvt.EmissionTra);
                mvt.SetPcManuel(true);
                mvt.SetPvManuel(true);
                Assert.True(mvt.IsPcManuel() && mvt.IsPvManuel());

                Transfert(ctx, j, false);
                long ent = Compte($"SELECT no_mvtent FROM mvtmagasin WHERE no_magasin = {j.MagE}");
                TestDb.Exec($"UPDATE mvtent SET politiqueprixcession = {(int)MetierMvt.PolitiquePrixCession.Tarification}, tarification = {(int)RepCommon.Tarification.B} WHERE no_mvtent = {ent}");
                var lu = MetierMvt.LoadFromMetierMvtEnt(ctx, ent.ToString());
                lu.SetMvtEntTarificationEnCours(RepCommon.Tarification.C);
                Assert.Equal(RepCommon.Tarification.tarifierien, lu.GetMvtEntTarificationEnCours());
            }
        }

        // N26 rules: a transfer between a store and itself, a transfer without quantity and a
        // transfer of an unknown barcode are refused, and nothing is written.
        [Fact]
        public void N26_WebConnect_DemandesRefusees()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                var cfg = new RepCommon.WebConnectConfig { Prefix = "PART" };
                var memeMagasin = new MetierMvt.WebConnectTransfertCreation { CodeMagasinEmetteur = j.CodeE, CodeMagasinRecepteur = j.CodeE };
                memeMagasin.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = j.Code(j.T1), Qte = 1 });
                Assert.Throws<ArgumentException>(() => memeMagasin.Post(ctx, cfg));

                var sansQuantite = new MetierMvt.WebConnectTransfertCreation { CodeMagasinEmetteur = j.CodeE, CodeMagasinRecepteur = j.CodeR };
                sansQuantite.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = j.Code(j.T1), Qte = 0 });
                Assert.Throws<ArgumentException>(() => sansQuantite.Post(ctx, cfg));

                var inconnu = new MetierMvt.WebConnectTransfertCreation { CodeMagasinEmetteur = j.CodeE, CodeMagasinRecepteur = j.CodeR };
                inconnu.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = "999" + j.Code(j.T1), Qte = 1 });
                Assert.ThrowsAny<Exception>(() => inconnu.Post(ctx, cfg));

                Assert.Equal(0L, Compte($"SELECT count(*) FROM mvtmagasin WHERE no_magasin IN ({j.MagE}, {j.MagR})"));
            }
        }

        // N26 (receipt): an internal order created through the API is confirmed by the partner
        // with the quantities received: the confirmed lines come back OK and the quantities go
        // to a transfer.
        [Fact]
        public void N26_WebConnect_ConfirmationDeCommandeInterne()
        {
            var j = new Jeu();
            using (var ctx = Contexte())
            {
                var demande = new MetierMvt.WebConnectTransfertCreation
                {
                    TypeTransfert = MetierMvt.WebConnectTypesTransfert.CI,
                    CodeMagasinEmetteur = j.CodeE,
                    CodeMagasinRecepteur = j.CodeR,
                };
                demande.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = j.Code(j.T1), Qte = 4 });
                var cde = demande.Post(ctx, new RepCommon.WebConnectConfig { Prefix = "PART" });

                var confirmation = new MetierMvt.WebConnectConfirmationTransfertCreation { ReferenceTransfert = cde.Reference };
                confirmation.Details.Add(new MetierMvt.WebConnectConfirmationTransfertCreationDetail { Ref = j.Code(j.T1), Qte = 3 });
                var reponse = confirmation.Post(ctx, true);

                Assert.Single(reponse.Details);
                Assert.Equal(MetierMvt.WebConnectTransfertReceptionDetailStatus.OK, reponse.Details[0].Status);
                Assert.Equal(3, reponse.Details[0].QteConfirmee);
                Assert.Equal(3L, Compte($"SELECT COALESCE(sum(d.qt_cde), 0) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) JOIN mvtmagasin AS m USING(no_mvtmagasin) WHERE m.no_magasin = {j.MagE} AND m.typeent = 64"));

                // Two internal orders of the colour, S 1 and M 2, received together in order
                // mode: each order's size is settled on its own detail row.
                var bons = new List<long>();
                foreach (long t in new[] { j.T1, j.T2 })
                {
                    var ci = new MetierMvt.WebConnectTransfertCreation { TypeTransfert = MetierMvt.WebConnectTypesTransfert.CI, CodeMagasinEmetteur = j.CodeE, CodeMagasinRecepteur = j.CodeR };
                    ci.Details.Add(new MetierMvt.WebConnectTransfertCreationDetail { Ref = j.Code(t), Qte = t == j.T1 ? 1 : 2 });
                    bons.Add(MetierMvt.WebConnectTransfert.RefTransfertToNoMvtMagasin(ci.Post(ctx, new RepCommon.WebConnectConfig { Prefix = "PART" }).Reference));
                }
                var recu = new MetierMvt.LigneTra { No_CritMod = j.Critmod, No_MagasinE = j.MagE, No_MagasinR = j.MagR };
                recu.Tailles.Add("1", new MetierMvt.LigneTra.CTailles(1) { Qte = 1, No_LibTaille = j.T1 });
                recu.Tailles.Add("2", new MetierMvt.LigneTra.CTailles(2) { Qte = 2, No_LibTaille = j.T2 });
                MetierMvt.ImportationTransfertAJourCommande(ctx, new Dictionary<string, MetierMvt.LigneTra> { { $"{j.Critmod}-{j.MagE}-{j.MagR}", recu } },
                    new Dictionary<string, MetierMvt>(), "Réception", -1, bons, false, false, DateTime.Now.Date, new Dictionary<string, MetierMvt.RefErreur>());
                Assert.Equal("1|2", TestDb.Scalar($"SELECT string_agg(d.qt_mvtcde::text, '|' ORDER BY d.ordre) FROM mvtdet AS d JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin IN ({bons[0]}, {bons[1]})"));
            }
        }
    }
}
