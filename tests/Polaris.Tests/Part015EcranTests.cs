using System;
using System.Collections.Generic;
using System.Linq;
using norteRo;
using piu_Ventes;
using RepCommon;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes: the engine rules the sale screen (OVentesNF525) calls besides the ring-up:
    /// a line's price and discounts typed in its cells, sale by sub-family, prepaid
    /// cards sold, a debit found by its number or copied, the receipt counters, the customer's
    /// cards sorted for the store, gift cheques of an outside issuer. The screen does not
    /// compile yet: the tests start at the day it opens, as Part015Tests.
    /// </summary>
    public class Part015EcranTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        /// <summary>A store with a cashier, cash payment, a tax group at 20 % and an article valued 25.</summary>
        class Boutique
        {
            public long No_Magasin, No_Vendeur, No_Critmod, No_GroupeTaxe;
            public string Ean, Especes;

            public Boutique()
            {
                string u = Guid.NewGuid().ToString("N").Substring(0, 6);
                No_Magasin = No(); No_Vendeur = No(); No_Critmod = No(); No_GroupeTaxe = No();
                long m = No(), lt = No(), c = No(), tx = No();
                Ean = Ean13.CalculEan("32" + new Random().Next(100000000, 999999999).ToString() + "1");
                Especes = "e" + u;
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({No_Magasin}, {TestDb.CodeMagasinLibre(No_Magasin)}, 'Boutique {u}');
INSERT INTO rev_entite (no_rev_entite, nom, no_magasin) VALUES (nextval('polaris_no'), 'Boutique {u}', {No_Magasin});
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({No_Vendeur}, 8, 'Roux', 'Anne');
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES (nextval('polaris_no'), '{Especes}', 'Espèces', 'Espèces', {(int)ComportementReglement.Defaut});
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({No_GroupeTaxe});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {No_GroupeTaxe}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'jupe', {No_GroupeTaxe}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({No_Critmod}, {m}, 'bleu', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T40', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{Ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {No_Critmod}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {No_Critmod}, 25);");
            }

            public MetierJourneeVente Journee(ContexteMetier c) => MetierJourneeVente.Ouverture(c, No_Magasin, 1, DateTime.Today);
        }

        // V3 (screen cells): the unit price typed, a sale percentage, a total typed (the
        // difference becomes the line's fixed discount), then the quantity changed: the line is
        // priced again each time and saved with its price and total.
        [Fact]
        public void V3_LigneSaisie_PrixRemisesQuantite()
        {
            var b = new Boutique();
            long no;
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                var l = d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 1, null);
                Assert.Equal(25m, l.PVHS);
                l.PVUSaisie = 20m;
                l.SetSolde(10m);
                Assert.Equal(StatutVte.Solde, l.Statut);
                Assert.Equal(18m, l.PVT);
                l.PVTSaisie = 15m;
                Assert.Equal(15m, l.PVT);
                Assert.Equal(3m, l.PVRemise);
                l.QT_Vte = 2;
                Assert.Equal(33m, l.PVT);
                Assert.Equal(17.5m, l.PourcentageDeRemiseArticle);
                d.AddReglement(j.GetReglement(b.Especes));
                d.Sauvegarde(c, true);
                no = d.GetLigVteNoLigVte().Value;
            }
            Assert.Equal("2|20|33", TestDb.Scalar($"SELECT qt_vte || '|' || pv::int || '|' || pvt::int FROM detvte WHERE no_ligvte = {no}"));
            Assert.Equal("33", TestDb.Scalar($"SELECT rg::int::text FROM modreg WHERE no_ligvte = {no}"));
        }

        // A sale percentage outside 0-100 is refused and the line keeps its price.
        [Fact]
        public void V3_LigneSaisie_PourcentageHorsBornesRefuse()
        {
            var b = new Boutique();
            using (var c = Contexte())
            {
                var d = b.Journee(c).CreateDebit(c, b.No_Vendeur);
                var l = d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 1, null);
                Assert.Throws<ArgumentOutOfRangeException>(() => l.SetSolde(120m));
                Assert.Equal(25m, l.PVT);
            }
        }

        // Sale by sub-family: the line has no price until the cashier types it (the end-of-sale
        // check points at the line), takes the VAT of the sub-family's tax group and is saved
        // with its sub-family.
        [Fact]
        public void V3_VenteRFS_SousFamille()
        {
            var b = new Boutique();
            long sf = No(), no;
            TestDb.Exec($"INSERT INTO sous_famille (no_sous_famille, libelle, no_groupe_taxe) VALUES ({sf}, 'Retouches', {b.No_GroupeTaxe});");
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                var l = d.AddDetail(c, sf, 1, null, null, null, null);
                Assert.True(l.IsVteRFS);
                var erreurs = new List<RepMetier.CMetier.CheckDataEventArgs>();
                Assert.False(d.CheckData(c, (o, e) => erreurs.Add(e)));
                Assert.IsType<VueVente>(erreurs.Single().VueConcernee);
                l.PVUSaisie = 12m;
                Assert.True(d.CheckData(c, null));
                d.AddReglement(j.GetReglement(b.Especes));
                d.Sauvegarde(c, true);
                no = d.GetLigVteNoLigVte().Value;
            }
            Assert.Equal($"{sf}|12|20|2.00", TestDb.Scalar($"SELECT no_sous_famille || '|' || pvt::int || '|' || taxe1::int || '|' || round(tva, 2) FROM detvte WHERE no_ligvte = {no}"));
        }

        /// <summary>A prepaid card not sold yet (value 40) of a kind whose article is the store's article, sold in the stores given.</summary>
        static long CarteNonVendue(Boutique b, long? MagasinAutorise, out QueVeuxTu.RetourCarteInterne Carte)
        {
            long param = No(), carte = No();
            TestDb.Exec($@"
INSERT INTO cp_param (no_cp_param, libelle, no_critmod) VALUES ({param}, 'Carte cadeau', {b.No_Critmod});
INSERT INTO cp_carte (no_cp_carte, no_cp_param, code, valeur, vendue, date_depart) VALUES ({carte}, {param}, 'CP{carte}', 40, false, '2000-01-01');");
            if (MagasinAutorise != null)
                TestDb.Exec($"INSERT INTO cp_magasin (no_cp_magasin, no_cp_param, no_magasin) VALUES (nextval('polaris_no'), {param}, {MagasinAutorise});");
            Carte = new QueVeuxTu.RetourCarteInterne { No_CP_Carte = carte, No_CP_Param = param, Vendue = false };
            return carte;
        }

        // A prepaid card sold: a line of its kind's article at its value; when the sale ends the
        // card is sold with the line's total.
        [Fact]
        public void V5_CartePrePayeeVendue()
        {
            var b = new Boutique();
            long carte = CarteNonVendue(b, b.No_Magasin, out var ci);
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                var l = d.AddCPCarte(c, ci);
                Assert.Equal(1, l.IsCPCarte());
                Assert.True(l.IsDonneeCarteInterne);
                Assert.Equal(40m, l.PVT);
                l.PVUSaisie = 60m;
                d.AddReglement(j.GetReglement(b.Especes));
                d.Sauvegarde(c, true);
            }
            Assert.Equal("true|60", TestDb.Scalar($"SELECT vendue::text || '|' || valeur::int FROM cp_carte WHERE no_cp_carte = {carte}"));
        }

        // A card of a kind sold only in another store: the line says so and the end of the sale
        // is refused; nothing is saved and the card stays unsold. The card line taken
        // off, the retry saves the sale as a first save (its row with its line and payment).
        [Fact]
        public void V5_CartePrePayeeAutreMagasinRefusee()
        {
            var b = new Boutique();
            var autre = new Boutique();
            long carte = CarteNonVendue(b, autre.No_Magasin, out var ci);
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                var l = d.AddCPCarte(c, ci);
                Assert.Equal(0, l.IsCPCarte());
                var r = d.AddReglement(j.GetReglement(b.Especes));
                Assert.Throws<InvalidOperationException>(() => d.Sauvegarde(c, true));
                Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM ligvte WHERE no_entvte = {j.GetEntVteNoEntVte()}")));
                l.Remove();
                r.Remove();
                d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 1, null);
                d.AddReglement(j.GetReglement(b.Especes));
                d.Sauvegarde(c, true);
                Assert.Equal("1|25|25", TestDb.Scalar($"SELECT count(*) || '|' || sum(d.pvt)::int || '|' || (SELECT sum(rg)::int FROM modreg m WHERE m.no_ligvte = l.no_ligvte) "
                    + $"FROM ligvte l JOIN detvte d USING (no_ligvte) WHERE l.no_entvte = {j.GetEntVteNoEntVte()} GROUP BY l.no_ligvte"));
            }
            Assert.Equal(false, TestDb.Scalar($"SELECT vendue FROM cp_carte WHERE no_cp_carte = {carte}"));
        }

        // A parked debit with a card, recalled by its number, sells the card when it
        // ends; a card of a kind sold only in another store is refused.
        [Fact]
        public void V5_CartePrePayeeDebitEnAttenteRappele()
        {
            var b = new Boutique();
            foreach (long? magasin in new long?[] { b.No_Magasin, new Boutique().No_Magasin })
            {
                long carte = CarteNonVendue(b, magasin, out var ci);
                using (var c = Contexte())
                {
                    var j = b.Journee(c);
                    var d = j.CreateDebit(c, b.No_Vendeur);
                    d.AddCPCarte(c, ci);
                    d.Sauvegarde(c, false);
                    var r = MetierDebit.LoadMetierDebit(c, d.GetLigVteNDebit().ToString(), false, false);
                    r.AddReglement(j.GetReglement(b.Especes));
                    if (magasin == b.No_Magasin) r.Sauvegarde(c, true);
                    else Assert.Throws<InvalidOperationException>(() => r.Sauvegarde(c, true));
                }
                Assert.Equal(magasin == b.No_Magasin ? "true|40" : "false|40", TestDb.Scalar($"SELECT vendue::text || '|' || valeur::int FROM cp_carte WHERE no_cp_carte = {carte}"));
            }
        }

        // A parked debit read back from the base keeps its lines' totals, percentage and fixed
        // discount (a change of quantity prices them as on a fresh line) and each line's seller,
        // whoever the debit's seller becomes.
        [Fact]
        public void V5_DebitEnAttenteRappele_RemisesEtVendeur()
        {
            var b = new Boutique();
            long petit = No(), no;
            TestDb.Exec($"INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES ({petit}, 9, 'Petit')");
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                var a = d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 1, null);
                a.SetSolde(10m);
                a.PVRemise = 5m;
                var e = d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 3, 49.90m);
                e.SetSolde(10m);
                e.PVRemise = 3m;
                e.SetVendeur(c, petit);
                d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 1, null).SetVendeur(c, petit);
                d.Sauvegarde(c, false);
                var r = MetierDebit.LoadMetierDebit(c, d.GetLigVteNDebit().ToString(), false, false);
                r.SetVendeur(c, petit);
                var l = r.GetDetVtes();
                Assert.Equal(new[] { 17.50m, 131.73m, 174.23m }, new[] { l[0].PVT, l[1].PVT, r.GetTotalDetail() });
                l[0].QT_Vte = 2;
                l[1].QT_Vte = 2;
                Assert.Equal(new[] { 40m, 86.82m }, new[] { l[0].PVT, l[1].PVT });
                r.AddReglement(j.GetReglement(b.Especes));
                r.Sauvegarde(c, true);
                no = r.GetLigVteNoLigVte().Value;
            }
            Assert.Equal($"{b.No_Vendeur}|{petit}|{petit}", TestDb.Scalar($"SELECT string_agg(no_vendeur::text, '|' ORDER BY no_detvte) FROM detvte WHERE no_ligvte = {no}"));
        }

        // The debit typed by its number is taken up; a ticket copied becomes a new debit of the
        // day, numbered after the last, with the same lines; a receipt printed again at the
        // customer's request is counted.
        [Fact]
        public void V4_DebitParNumero_Copie_Duplicata()
        {
            var b = new Boutique();
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 2, null);
                d.AddReglement(j.GetReglement(b.Especes));
                d.Sauvegarde(c, true);
                long no = d.GetLigVteNoLigVte().Value;

                Assert.Equal(no, j.LoadNDebit(c, 1).GetLigVteNoLigVte());
                Assert.Null(j.LoadNDebit(c, 99));

                var copie = j.LoadCloneDebit(c, no, true, "copie");
                Assert.True(copie.IsClone);
                Assert.True(copie.IsCreation());
                Assert.Equal(2, copie.GetLigVteNDebit());
                Assert.Equal(50m, copie.GetTotalDetail());

                d.ImpressionDemandeClient(c, true);
                Assert.Equal(1, d.GetLigVteTicket());
                d.ImpressionDemandeClient(c, true);
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar($"SELECT ticket FROM ligvte WHERE no_ligvte = {no}")));
            }
        }

        // The customer's cards sorted for the store: a valid card of a kind taken everywhere, a
        // valid card of a kind taken in this store, a card out of date.
        [Fact]
        public void V3_CartesClientTriees()
        {
            var b = new Boutique();
            long membre = No(), tPartout = No(), tLocal = No(), c1 = No(), c2 = No(), c3 = No();
            TestDb.Exec($@"
INSERT INTO membre (no_membre, nom) VALUES ({membre}, 'Durand');
INSERT INTO typecarte (no_typecarte, libelle) VALUES ({tPartout}, 'Partout'), ({tLocal}, 'Locale');
INSERT INTO cartemagasin (no_cartemagasin, no_typecarte, no_magasin) VALUES (nextval('polaris_no'), {tLocal}, {b.No_Magasin});
INSERT INTO carte (no_carte, no_membre, no_typecarte, date_validite) VALUES ({c1}, {membre}, {tPartout}, NULL), ({c2}, {membre}, {tLocal}, NULL), ({c3}, {membre}, {tPartout}, '2001-01-01');");
            using (var c = Contexte())
            {
                var d = b.Journee(c).CreateDebit(c, b.No_Vendeur);
                var cartes = d.LoadFromCarteClient(c, null, membre);
                Assert.Equal(3, cartes.Count);
                d.TriDesCarte(c, cartes, out var portables, out var locales, out var fermees);
                Assert.Equal(c1, portables.Single().No_Carte);
                Assert.Equal(c2, locales.Single().No_Carte);
                Assert.Equal(c3, fermees.Single().No_Carte);
            }
        }

        // A gift cheque of an outside issuer pays at most its amount; its code is saved as the
        // payment's transaction id (by which the screen finds a cheque already taken back).
        [Fact]
        public void V3_ChequeCadeauExterieur()
        {
            var b = new Boutique();
            string code = "CK" + No();
            TestDb.Exec($"INSERT INTO reglement (no_reglement, type_reg, libelle, flag) SELECT nextval('polaris_no'), 'ck', 'Chèque cadeau', {(int)ComportementReglement.ReglChequeCadeauEmis | 1} WHERE NOT EXISTS (SELECT 1 FROM reglement WHERE flag = {(int)ComportementReglement.ReglChequeCadeauEmis | 1} AND quarantaine = 0);");
            long no;
            using (var c = Contexte())
            {
                var j = b.Journee(c);
                var d = j.CreateDebit(c, b.No_Vendeur);
                d.AddDetail(c, b.Ean, QueVeuxTu.TAction.Article, 1, null);
                Assert.Null(d.AddBonModReg(code, DateTime.Today.AddDays(-1), 10m));
                var m = d.AddBonModReg(code, DateTime.Today.AddDays(30), 10m);
                Assert.Equal(code, m.TransacId);
                Assert.Throws<InvalidOperationException>(() => d.AddBonModReg(code, null, 10m));
                d.AddReglement(j.GetReglement(b.Especes));
                d.Sauvegarde(c, true);
                no = d.GetLigVteNoLigVte().Value;
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM modreg WHERE no_ligvte = {no} AND transacid = '{code}' AND rg = 10")));
        }
    }
}
