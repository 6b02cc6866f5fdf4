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
    /// Part 006_norteRo, invoices and their reports (N31), lot plans (N35), markdown plans (N36).
    /// </summary>
    public class Part006FactureTests
    {
        static ContexteMetier Contexte(ParamsValues Params = null)
        {
            var env = new RepEnvironment(TestDb.Pool, Params ?? new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            // As at the program's start: the filter categories the store lists are filtered by.
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long NouveauNo() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static long Compte(string sql) => Convert.ToInt64(TestDb.Scalar(sql));

        // N31 rests on the NF525 signature of each document written: without the signing key
        // (the hidden resource Polaris.logs.key, not in the repository) the signature is refused
        // and the whole batch that writes the document (here a duplicate of an invoice) is
        // cancelled, so no unsigned document exists.
        [Fact]
        public void N31_DocumentNonSigne_SansCleRefuseEtAnnule()
        {
            long facture = NouveauNo();
            using (var ctx = Contexte())
            {
                var cle = new RepGestionBase.Replication.MagicField("no_duplicata");
                var ins = new RepGestionBase.Replication.Instructions();
                ins.Add(new RepGestionBase.Replication.InsInsertMagic("duplicata", cle,
                    new RepGestionBase.Replication.Field("no_facture", facture), new RepGestionBase.Replication.Field("ticket", 1),
                    new RepGestionBase.Replication.Field("motif", "Demande")));
                ins.Add(new RepGestionBase.Replication.InsSignerVente("duplicata", cle));
                Assert.Null(RepGestionBase.Signature.Cle);
                var ex = Assert.Throws<logger.UEG_Exception>(() => ctx.SendToReplicateur(ins, RepCommon.Constantes.RepPriorities.Finance));
                Assert.Equal(logger.ErrorsLibrary.SignatureNF525Impossible, (int)ex.UError.IdErr);
                Assert.Equal(0L, Compte($"SELECT count(*) FROM duplicata WHERE no_facture = {facture}"));
            }
        }

        /// <summary>A store of its own currency (so that no other store of the database shares it).</summary>
        static long Magasin(string Nom, long Monnaie)
        {
            long m = NouveauNo();
            TestDb.Exec($"INSERT INTO magasin (no_magasin, code_magasin, nom, ville, ordermagasin, no_monnaies, t_symbole, enpvht, quarantaine) " +
                        $"VALUES ({m}, {TestDb.CodeMagasinLibre(m)}, '{Nom}', 'Lyon', 1, {Monnaie}, 'E', false, 0)");
            return m;
        }

        /// <summary>A model with one colour and one article per store given, sale price PVA.</summary>
        static long[] Modele(long Modele, decimal Pva, params long[] Magasins)
        {
            long critmod = NouveauNo(), taille = NouveauNo();
            TestDb.Exec($"INSERT INTO modele (no_modele, code, libelle, unite, tailleenachat, tailleenvente) VALUES ({Modele}, 'M{Modele}', 'Robe', 0, 1, 1);" +
                        $"INSERT INTO critmod (no_critmod, no_modele, pva) VALUES ({critmod}, {Modele}, {Pva.ToString(System.Globalization.CultureInfo.InvariantCulture)});" +
                        $"INSERT INTO libtaille (no_libtaille, libelle) VALUES ({taille}, 'T38')");
            return Magasins.Select(m =>
            {
                long a = NouveauNo();
                TestDb.Exec($"INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, pva, pvaht) VALUES ({a}, {critmod}, {taille}, {m}, " +
                            $"{Pva.ToString(System.Globalization.CultureInfo.InvariantCulture)}, {(Pva / 1.2m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)})");
                return a;
            }).ToArray();
        }

        /// <summary>Only the store of that name takes part in the plan.</summary>
        static void SeulMagasin(MetierSolde Solde, string Nom)
        {
            foreach (var sm in Solde.GetMagasins())
                sm.SelectMagasin = Convert.ToString(sm.NomMagasin[2]) == Nom;
        }

        // N36: a markdown plan is created for one store with two steps (7 days apart), the model
        // is loaded and a 30 % markdown is given to its article for step 1: the header, the
        // store row (dates from the header) and the price row (rate and marked-down price) are
        // written; the other stores of the base get no row.
        [Fact]
        public void N36_PlanDeSoldes_CreeAvecSonMagasinEtSesPrix()
        {
            long monnaie = NouveauNo();
            string nom = "Soldes" + monnaie;
            long mag = Magasin(nom, monnaie);
            long modele = NouveauNo();
            long article = Modele(modele, 50m, mag)[0];
            using (var ctx = Contexte())
            {
                var solde = MetierSolde.CreateSolde(ctx);
                solde.SetSoldeEnteteLibelle("Soldes d'hiver");
                solde.SetEnteteSoldeDateDebut(new DateTime(2027, 1, 10));
                solde.SetEnteteSoldeDateFin(new DateTime(2027, 2, 10));
                solde.SetSoldeEnteteNDemarque(2);
                solde.SetSoldeEntetePeriode(1, 7);
                SeulMagasin(solde, nom);
                solde.LoadModele(ctx, modele.ToString());
                solde.SetSoldePrixPX(article, 1, 0.30m, false);
                solde.Sauvegarde(ctx);

                long entete = solde.GetSoldeEnteteNoSoldeEntete();
                Assert.NotEqual(0L, entete);
                Assert.Equal("soldes d'hiver", Convert.ToString(TestDb.Scalar($"SELECT libelle FROM soldeentete WHERE no_soldeentete = {entete}")));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM soldemagasin WHERE no_soldeentete = {entete}"));
                Assert.Equal(new DateTime(2027, 1, 10), Convert.ToDateTime(TestDb.Scalar($"SELECT date1 FROM soldemagasin WHERE no_soldeentete = {entete} AND no_magasin = {mag}")));
                Assert.Equal(new DateTime(2027, 1, 17), Convert.ToDateTime(TestDb.Scalar($"SELECT date2 FROM soldemagasin WHERE no_soldeentete = {entete} AND no_magasin = {mag}")));
                Assert.Equal(0.30m, Convert.ToDecimal(TestDb.Scalar($"SELECT p1 FROM soldeprix WHERE no_article = {article}")));
                Assert.Equal(35m, Convert.ToDecimal(TestDb.Scalar($"SELECT pvs1 FROM soldeprix WHERE no_article = {article}")));
                Assert.Equal(1L, Compte($"SELECT count(*) FROM soldeprix sp JOIN soldemagasin sm USING (no_soldemagasin) WHERE sm.no_soldeentete = {entete}"));

                // Read back: the store of the plan is the only one checked, with its price.
                var relu = MetierSolde.LoadFromSoldeEntete(ctx, entete);
                Assert.True(relu.GetMagasinCheck(mag));
                Assert.False(relu.GetMagasinCheck(16384L));
                relu.LoadModele(ctx, modele.ToString());
                var prix = relu.GetPrix(false).Single(p => p.NomMagasin.Contains(nom.Substring(1)) || p.Pvs1 == 35m);
                Assert.Equal(0.30m, prix.P1);
                Assert.Equal(35m, prix.Pvs1);
            }
        }

        // Bulk repricing of a saved plan: every article of the colours given gets the rate of
        // step 1 (and the marked-down price), all in one transaction.
        [Fact]
        public void N36_PlanDeSoldes_RemiseEnMasseParCouleur()
        {
            long monnaie = NouveauNo();
            string nom = "Masse" + monnaie;
            long mag = Magasin(nom, monnaie);
            long modele = NouveauNo();
            long[] articles = Modele(modele, 80m, mag);
            long critmod = Convert.ToInt64(TestDb.Scalar($"SELECT no_critmod FROM critmod WHERE no_modele = {modele}"));
            using (var ctx = Contexte())
            {
                var solde = MetierSolde.CreateSolde(ctx);
                solde.SetSoldeEnteteLibelle("Masse");
                solde.SetEnteteSoldeDateDebut(new DateTime(2027, 6, 1));
                solde.SetEnteteSoldeDateFin(new DateTime(2027, 6, 30));
                SeulMagasin(solde, nom);
                solde.Sauvegarde(ctx);
                long entete = solde.GetSoldeEnteteNoSoldeEntete();

                solde.Sauvegarde(ctx, new System.Collections.Generic.List<long> { critmod },
                    new System.Collections.Generic.List<MetierSolde.InfoCalcul> { new MetierSolde.InfoCalcul(true, false, 0.5m) });

                Assert.Equal(0.5m, Convert.ToDecimal(TestDb.Scalar($"SELECT sp.p1 FROM soldeprix sp JOIN soldemagasin sm USING (no_soldemagasin) WHERE sm.no_soldeentete = {entete} AND sp.no_article = {articles[0]}")));
                Assert.Equal(40m, Convert.ToDecimal(TestDb.Scalar($"SELECT sp.pvs1 FROM soldeprix sp JOIN soldemagasin sm USING (no_soldemagasin) WHERE sm.no_soldeentete = {entete} AND sp.no_article = {articles[0]}")));
            }
        }

        // A plan without a name nor a store checked is refused (codes 1 and 5), nothing written;
        // a step number out of range is refused at once.
        [Fact]
        public void N36_PlanSansNomNiMagasin_Refuse()
        {
            long monnaie = NouveauNo();
            Magasin("Refus" + monnaie, monnaie);
            Magasin("Refus2" + monnaie, monnaie);
            using (var ctx = Contexte())
            {
                long avant = Compte("SELECT count(*) FROM soldeentete");
                var solde = MetierSolde.CreateSolde(ctx);
                foreach (var sm in solde.GetMagasins()) sm.SelectMagasin = false;
                var ex = Assert.Throws<RepMetier.CheckDataException>(() => solde.Sauvegarde(ctx));
                Assert.Contains(1, ex.Erreurs);
                Assert.Contains(5, ex.Erreurs);
                Assert.Equal(avant, Compte("SELECT count(*) FROM soldeentete"));
                Assert.Throws<logger.UEG_Exception>(() => solde.SetSoldeEnteteNDemarque(MetierSolde._MaxDemarque + 1));
            }
        }

        // The purge (MetierSuppressionBASE) deletes a plan put in quarantine: its prices, store
        // rows and header go together.
        [Fact]
        public void N36_MasseDelete_SeulementEnQuarantaine()
        {
            long entete = NouveauNo(), sm = NouveauNo(), sp = NouveauNo();
            TestDb.Exec($"INSERT INTO soldeentete (no_soldeentete, libelle, quarantaine) VALUES ({entete}, 'vieux plan', 1);" +
                        $"INSERT INTO soldemagasin (no_soldemagasin, no_soldeentete, no_magasin) VALUES ({sm}, {entete}, 16384);" +
                        $"INSERT INTO soldeprix (no_soldeprix, no_soldemagasin, p1) VALUES ({sp}, {sm}, 0.5)");
            using (var ctx = Contexte())
            {
                MetierSolde.MasseDelete(ctx, entete);
                Assert.Equal(0L, Compte($"SELECT count(*) FROM soldeentete WHERE no_soldeentete = {entete}"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM soldemagasin WHERE no_soldemagasin = {sm}"));
                Assert.Equal(0L, Compte($"SELECT count(*) FROM soldeprix WHERE no_soldeprix = {sp}"));
            }
        }

        // N31 from where the program starts the automatic invoicing (a daemon pass): yesterday's
        // sale to a customer card is to be invoiced (daily period, by store); the invoice cannot be
        // signed without the signing key, so the treatment fails and no invoice of that sale is
        // left in the base, nor is the sale marked as invoiced.
        [Fact]
        public void N31_FacturationAutomatique_ParUnPassageDuDemon_RefuseeSansSignature()
        {
            var set = new ParamsSet();
            new norteRo.PluginGestionStock().SetParamsList(set);
            var valeurs = new ParamsValues(set);
            valeurs.SetStored(new System.Collections.Generic.Dictionary<string, string>
            {
                { "AutoFactDebit", "True" }, { "FactDebitInterval", MetierFacture.IntervaleFacturation.Journaliere.ToString() },
                { "FactDebitOnlyCredit", "False" }, { "FactCliMode", MetierFacture.ModeFacturationMembre.Magasin.ToString() },
            });
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0 };
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            norteRo.Utilitaire.PluginTraitementsStock.Inscrire();

            long societe = NouveauNo(), magasin = Magasin("Boutique N31", 16384), membre = NouveauNo(), carte = NouveauNo();
            long entvte = NouveauNo(), ligvte = NouveauNo();
            long article = Modele(NouveauNo(), 24m, magasin)[0];
            // The day of the sale (entvte.date_vte), as the period bounds compare it.
            string hier = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
            TestDb.Exec($@"
INSERT INTO rev_entite (no_rev_entite, nom, no_pays) VALUES ({societe + 1}, 'Societe N31', 1949696), ({magasin + 1}, 'Boutique N31', 1949696);
INSERT INTO societe (no_societe, nom, no_rev_entite) VALUES ({societe}, 'Societe N31', {societe + 1});
UPDATE magasin SET code_magasin = 9631, no_societe = {societe}, no_pays = 1949696, no_rev_entite = {magasin + 1} WHERE no_magasin = {magasin};
INSERT INTO membre (no_membre, nom, prenom, quarantaine) VALUES ({membre}, 'Martin', 'Lea', 0);
INSERT INTO carte (no_carte, no_membre) VALUES ({carte}, {membre});
INSERT INTO entvte (no_entvte, no_magasin, date_vte, caisse) VALUES ({entvte}, {magasin}, '{hier}', 1);
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, annulation, flag, keytlr) VALUES ({ligvte}, {entvte}, {carte}, false, 0, 1);
INSERT INTO detvte (no_detvte, no_ligvte, no_article, qt_vte, pvuttc, pvtttc, maj, date_vte, quarantaine) VALUES ({NouveauNo()}, {ligvte}, {article}, 1, 24, 24, 2, '{hier}', 0);");

            var sortie = new System.IO.StringWriter();
            Polaris.LigneDeCommande.Executer(new[] { "--daemon" }, sortie, env, new Reglages { DemonTours = 1 });

            Assert.Contains("ERREUR Facturation automatique : [" + logger.ErrorsLibrary.SignatureNF525Impossible + "]", sortie.ToString());
            Assert.Equal(0L, Compte($"SELECT count(*) FROM ligvtefacture WHERE no_ligvte = {ligvte}"));
            Assert.Equal(0L, Compte($"SELECT count(*) FROM facture WHERE no_membre = {membre}"));
            Assert.Equal(0L, Compte($"SELECT flag FROM ligvte WHERE no_ligvte = {ligvte}"));
        }
    }
}
