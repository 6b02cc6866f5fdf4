using System;
using System.Collections.Generic;
using System.Linq;
using norteRo.Metier.Vente;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006_norteRo, sales-side objects (N20): vouchers (MetierBon) created through the partner
    /// API and by the sale, bank deposits (MetierRemiseBanque); stores (N15, MetierMagasin).
    /// </summary>
    public class Part006BonTests
    {
        static long K(int n) => 60800000000L + n * 16384L;

        static ContexteMetier Contexte(Action<IParamsValues> Reglages = null)
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            // As the program does at start: the NF525 trail is kept in the database.
            PisteAuditNF525.Brancher(TestDb.Pool);
            env.UserParams.SetValue("ParamsMonnaieDefaut", "16384");
            Reglages?.Invoke(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static string Code(long NoBon) => (string)TestDb.Scalar($"SELECT c.code FROM bon b JOIN code c ON (c.no_code = b.no_code) WHERE b.no_bon = {NoBon}");

        // N20: a partner creates a voucher for a customer through the WebConnect API; it is saved
        // with its own barcode (28<site>______<key>), read back by its code, and its creation is in the NF525 trail.
        [Fact]
        public void N20_Bon_CreeParApiPuisRelu()
        {
            TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, quarantaine) VALUES ({K(1)}, 'N20', 'Bon', 0)");
            var cfg = new RepCommon.WebConnectConfig { Prefix = "PART" };
            long no;
            using (var ctx = Contexte())
            {
                var demande = new MetierBon.WebConnectBonClientUpdateable
                {
                    Client = new torbeZo.MetierClient.WebConnectClientId { NoMembre = K(1) },
                    RefExt = "R-1",
                    Libelle = "Avoir N20",
                    Type = TType_Bon.BonAvoir,
                    Montant = 25.5m,
                };
                var bon = demande.CreateMetierBon(ctx, cfg);
                no = bon.GetBonNoBon().Value;

                string code = Code(no);
                Assert.Matches("^28[0-9]{11}$", code);
                Assert.Equal(code.Last() - '0', RepGestionBase.Replication.AutoCodeBarres.CleEAN(code.Substring(0, 12)));

                var relu = MetierBon.WebConnectBonClient.Load(ctx, cfg, code);
                Assert.Equal("R-1", relu.RefExt);
                Assert.Equal(25.5m, relu.Montant);
                Assert.Equal(K(1), relu.Client.NoMembre);
                Assert.True(relu.EstValide);
                Assert.True(relu.Exterieur);
            }
            // The code is computed at the insert, after the audit entry is written.
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE code = 1 AND descriptif LIKE 'Création du Bon  de type BonAvoir d''un montant de 25_50 %'")));
        }

        static MetierBon Nouveau(ContexteMetier ctx, TType_Bon Type, decimal Montant, string Libelle)
        {
            var bon = new MetierBon();
            bon.SetBonDateEmis(ctx, new DateTime(2026, 5, 4, 10, 0, 0));
            bon.SetBonTypeBon(ctx, Type);
            bon.SetBonNoMonnaies(16384);
            bon.SetBonMontant(Montant);
            bon.SetBonLibelle(Libelle);
            return bon;
        }

        // N20 rule: the validity of a new voucher is its issue date plus the days of validity of
        // its kind (credit notes: ParamsAvoirsJour; gift cheques: ParamsChequecadeauJour); 0 days:
        // no limit.
        [Fact]
        public void N20_Bon_ValiditeSelonSonType()
        {
            using (var ctx = Contexte(p => { p.SetValue("ParamsAvoirsJour", 45); p.SetValue("ParamsChequecadeauJour", 0); }))
            {
                Assert.Equal(new DateTime(2026, 6, 18, 10, 0, 0), Nouveau(ctx, TType_Bon.BonAvoir, 10m, "Avoir").GetBonDateValidite());
                Assert.Null(Nouveau(ctx, TType_Bon.BonAchat, 10m, "Chèque").GetBonDateValidite());
            }
        }

        // N20 rule: a batch of vouchers (Sauvegarde with a number) writes that many vouchers, each
        // with its own barcode, in the same transaction; the number of one of them is returned.
        [Fact]
        public void N20_Bon_LotDeBons()
        {
            string libelle = "Lot N20 " + Guid.NewGuid().ToString("N").Substring(0, 6);
            long? premier;
            using (var ctx = Contexte())
                premier = Nouveau(ctx, TType_Bon.BonAchat, 15m, libelle).Sauvegarde(ctx, 3);
            Assert.Equal(3L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM bon WHERE libelle = '{libelle}' AND montant = 15")));
            Assert.Equal(3L, Convert.ToInt64(TestDb.Scalar($"SELECT count(DISTINCT c.code) FROM bon b JOIN code c ON (c.no_code = b.no_code) WHERE b.libelle = '{libelle}'")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM bon WHERE libelle = '{libelle}' AND no_bon = {premier}")));
        }

        // N20 rule: once used (n_retour > 0) a voucher is not changed by a save (all its columns
        // read-only); the attempt is in the NF525 trail as a modification.
        [Fact]
        public void N20_Bon_UtiliseNonModifiable()
        {
            long no;
            using (var ctx = Contexte())
            {
                var bon = Nouveau(ctx, TType_Bon.BonAchat, 20m, "Utilisé N20");
                bon.Sauvegarde(ctx);
                no = bon.GetBonNoBon().Value;
            }
            TestDb.Exec($"UPDATE bon SET n_retour = 1 WHERE no_bon = {no}");
            using (var ctx = Contexte())
            {
                var bon = MetierBon.LoadFromBon(ctx, no);
                bon.SetBonMontantMemeSiEmis(99m);
                bon.SetBonQuarantaine(RepCommon.TypeQuarantaine.Utilisateur);
                bon.Sauvegarde(ctx);
            }
            Assert.Equal(20m, Convert.ToDecimal(TestDb.Scalar($"SELECT montant FROM bon WHERE no_bon = {no}")));
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar($"SELECT quarantaine FROM bon WHERE no_bon = {no}")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE descriptif LIKE 'Modification du Bon {Code(no)} %d''un montant de 20.00 vers 99.00%'")));
        }

        // N20 error path: only discount vouchers may be a percentage (code 6); a voucher without
        // label is refused (code 5): nothing is written.
        [Fact]
        public void N20_Bon_RefusSansRienEcrire()
        {
            long avant = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM bon"));
            using (var ctx = Contexte())
            {
                var pourcent = Nouveau(ctx, TType_Bon.BonAchat, 0m, "Pourcentage");
                pourcent.SetBonP100(10m);
                Assert.Equal(new[] { 6 }, Assert.Throws<CheckDataException>(() => pourcent.Sauvegarde(ctx)).Erreurs);
                var remise = Nouveau(ctx, TType_Bon.BonDecaissement, 0m, "Remise");
                remise.SetBonP100(10m);
                Assert.Empty(remise.ListCheckData(ctx));

                var sansLibelle = Nouveau(ctx, TType_Bon.BonAchat, 5m, null);
                Assert.Equal(new[] { 5 }, Assert.Throws<CheckDataException>(() => sansLibelle.Sauvegarde(ctx)).Erreurs);
            }
            Assert.Equal(avant, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM bon")));
        }

        // N20 error paths of the API: a customer outside the stores of the partner's token is
        // not found (refused); a second voucher of the same amount for the same transaction reference
        // is refused.
        [Fact]
        public void N20_BonApi_Refus()
        {
            TestDb.Exec($@"INSERT INTO familleclient (no_familleclient, no_magasin) VALUES ({K(10)}, {K(11)});
INSERT INTO membre (no_membre, nom, prenom, no_familleclient, quarantaine) VALUES ({K(12)}, 'N20', 'Api', {K(10)}, 0);");
            using (var ctx = Contexte())
            {
                MetierBon.WebConnectBonClientUpdateable Demande() => new MetierBon.WebConnectBonClientUpdateable
                {
                    Client = new torbeZo.MetierClient.WebConnectClientId { NoMembre = K(12) },
                    RefExt = "T-9",
                    Libelle = "Api N20",
                    Type = TType_Bon.BonAchat,
                    Montant = 12m,
                };
                var autreMagasin = new RepCommon.WebConnectConfig { Prefix = "PART", NoMagasinsClients = new List<long> { K(13) } };
                Assert.Throws<LoadResources.LException>(() => Demande().CreateMetierBon(ctx, autreMagasin));

                var sonMagasin = new RepCommon.WebConnectConfig { Prefix = "PART", NoMagasinsClients = new List<long> { K(11) } };
                Demande().CreateMetierBon(ctx, sonMagasin);
                Assert.Throws<LoadResources.LException>(() => Demande().CreateMetierBon(ctx, new RepCommon.WebConnectConfig { Prefix = "PART" }));
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM bon WHERE transac_guid = 'PART-T-9'")));
        }

        // N20: a bank deposit slip is saved on an account with the deposit lines chosen: each
        // line (remisebanque) is moved onto the slip in the same save; code and label are kept
        // trimmed and in lower case.
        [Fact]
        public void N20_RemiseEnBanque_LignesSurLeBordereau()
        {
            TestDb.Exec($"INSERT INTO remisebanque (no_remisebanque) VALUES ({K(20)}), ({K(21)}), ({K(22)})");
            long no;
            using (var ctx = Contexte())
            {
                var remise = new MetierRemiseBanque
                {
                    NoCompteBanque = K(23),
                    Date = new DateTime(2026, 7, 1, 17, 45, 0),
                    CodeRemise = " RB-N20 ",
                    Libelle = "Remise du Jour",
                    NoRemiseBanques = new List<string> { K(20).ToString(), K(21).ToString() },
                };
                remise.Sauvegarde(ctx);
                no = remise.NoEntRemiseBanque.Value;
                var relue = MetierRemiseBanque.LoadMetierRemiseBanque(ctx, no);
                Assert.Equal("rb-n20", relue.CodeRemise);
                Assert.Equal(new DateTime(2026, 7, 1), relue.Date);
            }
            Assert.Equal($"{K(20)},{K(21)}", TestDb.Scalar($"SELECT string_agg(no_remisebanque::text, ',' ORDER BY no_remisebanque) FROM remisebanque WHERE no_entremisebanque = {no}"));
            Assert.Null(TestDb.Scalar($"SELECT no_entremisebanque FROM remisebanque WHERE no_remisebanque = {K(22)}"));
        }

        // N20 error path: a slip without bank account nor date is refused (codes 1 and 2), no
        // line moves.
        [Fact]
        public void N20_RemiseEnBanque_SansCompteNiDateRefusee()
        {
            TestDb.Exec($"INSERT INTO remisebanque (no_remisebanque) VALUES ({K(24)})");
            using (var ctx = Contexte())
            {
                var remise = new MetierRemiseBanque { NoRemiseBanques = new List<string> { K(24).ToString() } };
                Assert.Equal(new[] { 1, 2 }, Assert.Throws<CheckDataException>(() => remise.Sauvegarde(ctx)).Erreurs);
            }
            Assert.Null(TestDb.Scalar($"SELECT no_entremisebanque FROM remisebanque WHERE no_remisebanque = {K(24)}"));
        }
    }
}
