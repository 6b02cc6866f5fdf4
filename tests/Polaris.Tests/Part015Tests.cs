using System;
using System.IO;
using System.Linq;
using System.Text;
using ImpressionDirect.Ticket;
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
    /// Part 015_Ventes: the till's sale as the sale screen drives it (piu_Ventes MetierJourneeVente
    /// and MetierDebit): ring up articles through QueVeuxTu, payments and change (V3), park and
    /// take up again (V4), save and print the receipt (V5). The sale screen itself
    /// (OVentesNF525/StandardVentesNF525) does not compile yet: the tests start at the day the
    /// screen opens.
    /// </summary>
    public class Part015Tests
    {
        static ContexteMetier Contexte(bool ModeEcole = false)
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env) { ModeEcoleCaisse = ModeEcole };
        }

        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        /// <summary>
        /// A store with its legal entity, a cashier, cash (the default payment) and card payments,
        /// and an article (model of a tax group at 20 %, colour line, size, barcode) valued 30.
        /// </summary>
        class Magasin
        {
            public long No_Magasin, No_Vendeur, No_Critmod;
            public string Ean, Especes, Carte;

            public Magasin()
            {
                string u = Guid.NewGuid().ToString("N").Substring(0, 6);
                No_Magasin = No(); No_Vendeur = No(); No_Critmod = No();
                long m = No(), lt = No(), c = No(), gt = No(), tx = No(), re = No();
                Ean = Ean13.CalculEan("31" + new Random().Next(100000000, 999999999).ToString() + "1");
                Especes = "e" + u; Carte = "c" + u;
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({No_Magasin}, {TestDb.CodeMagasinLibre(No_Magasin)}, 'Boutique {u}');
INSERT INTO rev_entite (no_rev_entite, nom, no_magasin) VALUES ({re}, 'Boutique {u}', {No_Magasin});
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({No_Vendeur}, 7, 'Morel', 'Jean');
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES
  (nextval('polaris_no'), '{Especes}', 'Espèces', 'Espèces', {(int)ComportementReglement.Defaut}),
  (nextval('polaris_no'), '{Carte}', 'Carte bancaire', 'CB', {(int)ComportementReglement.Carte});
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'robe', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({No_Critmod}, {m}, 'rouge', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T38', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{Ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {No_Critmod}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {No_Critmod}, 30);");
            }

            public MetierJourneeVente Journee(ContexteMetier c, DateTime? Jour = null) => MetierJourneeVente.Ouverture(c, No_Magasin, 1, Jour ?? DateTime.Today);
        }

        // V3: the day of the till opens for sales; two of the article are rung up by their
        // barcode at its valued price, paid 50 by card and 20 in cash; 10 change is due; the
        // finished debit is saved with its lines, payments (the change taken off the cash) and
        // VAT table; the store's stock of the article takes the sale.
        [Fact]
        public void V3_Vente_ArticlesReglementsRendu()
        {
            var mag = new Magasin();
            long no;
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                Assert.Equal(MetierJourneeVente.EtatVente.NonDemarre, j.IsAutoriseSaisie(c));
                var d = j.CreateDebit(c, mag.No_Vendeur);
                Assert.True(d.IsCreation());
                var l = d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 2, null);
                Assert.Equal(mag.No_Critmod, l.No_CritMod);
                Assert.Equal(60m, d.GetTotalDetail());
                d.AddReglement(j.GetReglement(mag.Carte), 50m);
                Assert.False(d.IsEquilibrer());
                d.AddReglement(j.GetReglement(mag.Especes.ToUpper()), 20m);
                Assert.Equal(-10m, d.GetRenduMonnaies());
                d.Sauvegarde(c, true);
                no = d.GetLigVteNoLigVte().Value;
                Assert.Equal(1, d.GetLigVteNDebit());
            }
            Assert.Equal("60|50.00", TestDb.Scalar($"SELECT pvtttc::int || '|' || round(pvtht, 2) FROM ligvte WHERE no_ligvte = {no} AND NOT enattente"));
            Assert.Equal("2|30|60", TestDb.Scalar($"SELECT qt_vte || '|' || pv::int || '|' || pvt::int FROM detvte WHERE no_ligvte = {no}"));
            Assert.Equal("10,50", TestDb.Scalar($"SELECT string_agg(rg::int::text, ',' ORDER BY rg) FROM modreg WHERE no_ligvte = {no}"));
            Assert.Equal("T20|10.00", TestDb.Scalar($"SELECT code_tva || '|' || round(tva, 2) FROM tvavte WHERE no_ligvte = {no}"));
            Assert.Equal("-2|2", TestDb.Scalar($"SELECT stock || '|' || qvt FROM article WHERE no_critmod = {mag.No_Critmod} AND no_magasin = {mag.No_Magasin}"));
        }

        // V4: a debit parked by its cashier is found again by that cashier (not by another); it
        // is saved parked; after a restart the day opened again lists it parked (as the list of
        // parked debits offers it), it is taken up, completed and finished in its row; the next
        // debit of the day is numbered after it.
        [Fact]
        public void V4_MiseEnAttente_Reprise()
        {
            var mag = new Magasin();
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                d.Pause();
                Assert.Null(j.GetMetierDebit(mag.No_Vendeur + 1, out int autre));
                Assert.Same(d, j.GetMetierDebit(mag.No_Vendeur, out int cpt));
                Assert.Equal(1, cpt);

                long no = d.GetLigVteNoLigVte().Value;
                Assert.Equal(true, TestDb.Scalar($"SELECT enattente FROM ligvte WHERE no_ligvte = {no}"));

                j = mag.Journee(c);
                var r = j.GetDebitsEnAttente().Single();
                j.RepriseDebit(c, r);
                Assert.True(r.IsSaisie());
                r.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, 25m);
                r.AddReglement(j.GetReglement(mag.Especes));
                Assert.True(r.IsEquilibrer());
                r.Sauvegarde(c, true);
                Assert.Equal(no, r.GetLigVteNoLigVte());
                Assert.Equal(2L, j.CreateDebit(c, mag.No_Vendeur).GetLigVteNDebit());
            }
            Assert.Equal("55|false|2", TestDb.Scalar($"SELECT l.pvtttc::int || '|' || l.enattente || '|' || (SELECT count(*) FROM detvte d WHERE d.no_ligvte = l.no_ligvte) FROM ligvte l JOIN entvte e USING (no_entvte) WHERE e.no_magasin = {mag.No_Magasin}"));
        }

        // V5: a sale paid in cash opens the drawer (the pulse goes to the receipt printer the
        // drawer is wired to), then its receipt goes to the Epson printer (a file): the line of
        // the article, the total and the cash payment. A sale paid by card alone keeps the
        // drawer shut.
        [Fact]
        public void V5_FinDeVente_Ticket()
        {
            var mag = new Magasin();
            string port = Path.Combine(Path.GetTempPath(), "polaris_v5_" + Guid.NewGuid().ToString("N") + ".prn");
            File.WriteAllBytes(port, new byte[0]);
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                d.AddReglement(j.GetReglement(mag.Especes));
                d.Sauvegarde(c, true);
                Assert.True(d.IsOpenTiroir());
                var avant = ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket;
                ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = port;
                try { ImpressionDirect.ParamIDirect.OptionIDirect.PortTiroir.OpenTiroir(c); }
                finally { ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = avant; }
                new TicketEpson { NomPort = port }.Print(c, MetierDebit.LoadFromLigVte(c, d.GetLigVteNoLigVte().Value), false);
            }
            string t = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(port));
            Assert.StartsWith("\x1Bp\x00\x19\xFA", t);
            Assert.Contains(mag.Ean, t);
            Assert.Contains("TOTAL", t);
            Assert.Contains("Esp\u008Aces", t);
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                d.AddReglement(j.GetReglement(mag.Carte));
                Assert.False(d.IsOpenTiroir());
            }
        }

        // Rules: an unknown code is refused; a debit not paid in full cannot be finished; a
        // return sells a negative quantity; a payment by percentage takes that share of the lines.
        [Fact]
        public void Regles_CodeInconnu_NonSolde_Retour()
        {
            var mag = new Magasin();
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                Assert.Throws<InvalidOperationException>(() => d.AddDetail(c, "0000000000000", QueVeuxTu.TAction.Article, 1, null));
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                d.AddReglement(j.GetReglement(mag.Especes), 10m);
                Assert.Throws<InvalidOperationException>(() => d.Sauvegarde(c, true));
                Assert.True(d.IsCreation());
                var r = d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Retour, 1, null);
                Assert.Equal(-1, r.QT_Vte);
                Assert.Equal(0m, d.GetTotalDetail());
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 2, null);
                Assert.Equal(6m, d.AddReglement(j.GetReglement(mag.Especes), null, 10m).Rg);
                Assert.Null(j.GetReglement("inconnu"));
                Assert.Throws<InvalidOperationException>(() => j.CreateDebit(c, -1));
            }
        }

        // Rules: a closed day, an ended day, a day of another date, and a school-mode till on a
        // day holding real sales each say so before any sale is entered.
        [Fact]
        public void Regles_EtatDeLaJournee()
        {
            var mag = new Magasin();
            using (var c = Contexte())
            {
                var hier = mag.Journee(c, DateTime.Today.AddDays(-1));
                Assert.Equal(MetierJourneeVente.EtatVente.EnCours, hier.IsAutoriseSaisie(c));
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                d.AddReglement(j.GetReglement(mag.Especes));
                d.Sauvegarde(c, true);
                Assert.Throws<InvalidOperationException>(() => d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null));
                using (var ecole = Contexte(true))
                    Assert.Equal(MetierJourneeVente.EtatVente.ModeVenteReelle_Et_ModeEcoleMixte, j.IsAutoriseSaisie(ecole));
                TestDb.Exec($"UPDATE entvte SET terminee = true WHERE no_entvte = {j.GetEntVteNoEntVte()}");
                Assert.Equal(MetierJourneeVente.EtatVente.TermineeNonCloturee, j.IsAutoriseSaisie(c));
                j.Terminer(c);
                Assert.Equal(MetierJourneeVente.EtatVente.Cloture, j.IsAutoriseSaisie(c));
            }
        }

        // V8: a card payment is sent to the payment terminal (the Concert stand-in, whose
        // customer card allows up to 100.00): 30.00 is accepted and locks the payment line (its
        // amount can no longer change); 150.00 is refused; the terminal saw both requests.
        [Fact]
        public void V8_PaiementCarte_TPEConcert()
        {
            var mag = new Magasin();
            string journal = Path.GetTempFileName();
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Part015Tests).Assembly.Location), "..", "..", "..", "stubs", "tpe_concert.py");
            var psi = new System.Diagnostics.ProcessStartInfo("python3", $"\"{stub}\" \"{journal}\" 10000 0") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = System.Diagnostics.Process.Start(psi))
            using (var c = Contexte())
            {
                try
                {
                    ProtConcert.OptionTPE.OptionTpe.TpePort.Port = "tcp://127.0.0.1:" + server.StandardOutput.ReadLine();
                    var j = mag.Journee(c);
                    var d = j.CreateDebit(c, mag.No_Vendeur);
                    d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                    var cb = d.AddReglement(j.GetReglement(mag.Carte));
                    ProtConcert.StatTpe? stat = null;
                    new ProtConcert.Tpe(cb.Rg, j.GetEntVteCaisse(), ProtConcert.OptionTPE.OptionTpe.CodeMonnaie, ProtConcert.OptionTPE.OptionTpe.TpePort.CreatePort(), null, (s, e) =>
                    {
                        stat = e.CodeTpe;
                        ((ProtConcert.CommunicationTpe)s).CloseFrom();
                        if (e.CodeTpe == ProtConcert.StatTpe.OK) cb.ActiveVerrouTPE();
                    }, new RepMetier.MsgLog.UMsgLogCSTRights(null, "caisse", IOLicence.CSTRights.tracetpe, "")).Run();
                    Assert.Equal(ProtConcert.StatTpe.OK, stat);
                    Assert.True(d.IsVerrouTPE());
                    Assert.Throws<InvalidOperationException>(() => cb.SetMontant(10m));

                    new ProtConcert.Tpe(150m, j.GetEntVteCaisse(), "978", ProtConcert.OptionTPE.OptionTpe.TpePort.CreatePort(), null, (s, e) => stat = e.CodeTpe, null).Run();
                    Assert.Equal(ProtConcert.StatTpe.Refuse, stat);
                }
                finally
                {
                    server.Kill();
                }
            }
            Assert.Equal(new[] { "01;00003000;978;0", "01;00015000;978;7" }, File.ReadAllLines(journal));
        }

        // V4 cancel: a debit being entered is abandoned (after the manager's authorisation the
        // screen records it): the NF525 trail gets the cancelled sale (event 2) and the abandon
        // (event 320) with the debit's number, lines and total; the debit taken up and cancelled
        // leaves the parked ones, after a restart too.
        [Fact]
        public void V4_AnnulationDebit_TraceNF525()
        {
            var mag = new Magasin();
            PisteAuditNF525.Brancher(TestDb.Pool);
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 2, null);
                d.Pause();
                Assert.Same(d, j.GetMetierDebit(mag.No_Vendeur, out int cpt));
                j.RepriseDebit(c, d);
                string info = d.InfoVente();
                Assert.Contains("Lignes 1 Total 60.00", info);
                logger.ULog.AppLog.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.AnnulationVente, info);
                logger.ULog.AppLog.NF525.Audit320_Abandonvente(info);
                Assert.Empty(j.GetDebitsEnAttente());
                Assert.Empty(mag.Journee(c).GetDebitsEnAttente());
                Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE code IN (2, 320) AND descriptif = '{info}'")));
            }
        }

        // V9: a sale of 120.00 (20.00 of VAT) carrying a tax-free payment is saved, then sent to
        // the tax-free service (stand-in: minimum 100.00, fee 15 %): it offers the refund of
        // 17.00; the "shop" mode chosen, the till refunds it (the payment's amount, as the sale
        // screen sets it) and the service confirms with the link of the form. A sale under the
        // minimum is declined.
        [Fact]
        public void V9_Detaxe_ServiceSolPay()
        {
            var mag = new Magasin();
            TestDb.Exec($"INSERT INTO reglement (no_reglement, type_reg, libelle, flag) VALUES (nextval('polaris_no'), 'd{mag.Especes}', 'Détaxe', {(int)ComportementReglement.Detaxe})");
            string journal = Path.GetTempFileName();
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Part015Tests).Assembly.Location), "..", "..", "..", "stubs", "taxfree_server.py");
            var psi = new System.Diagnostics.ProcessStartInfo("python3", $"\"{stub}\" \"{journal}\" 100.00 15 0") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = System.Diagnostics.Process.Start(psi))
            using (var c = Contexte())
            {
                try
                {
                    Environment.SetEnvironmentVariable("POLARIS_SOLPAY_URL", "http://127.0.0.1:" + server.StandardOutput.ReadLine());
                    var j = mag.Journee(c);
                    var d = j.CreateDebit(c, mag.No_Vendeur);
                    d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 4, null);
                    d.AddReglement(j.GetReglement(mag.Especes));
                    var detaxe = d.AddReglement(j.GetReglement("d" + mag.Especes), 0m);
                    d.Sauvegarde(c, true);

                    string rid = piu_ClientApi.ExternalApi.SolPayApi.AddDetaxe(c, d, out var offre);
                    var mode = offre.Conditions.Single().Modes.Single(m => m.Id == "shop");
                    Assert.Equal(17.00m, mode.RefundAmount);
                    detaxe.Rg = Math.Abs(mode.RefundAmount.Value);
                    string url = piu_ClientApi.ExternalApi.SolPayApi.FinaliseDetaxe(c, d, rid, detaxe, "1", "shop");
                    Assert.EndsWith("/form/" + rid, url);
                    Assert.Equal($"{rid};{d.GetLigVteNoLigVte()};shop;17.00", File.ReadAllLines(journal).Single());

                    var petite = j.CreateDebit(c, mag.No_Vendeur);
                    petite.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                    petite.AddReglement(j.GetReglement(mag.Especes));
                    petite.Sauvegarde(c, true);
                    Assert.Equal("", piu_ClientApi.ExternalApi.SolPayApi.AddDetaxe(c, petite, out var aucune));
                    Assert.Null(aucune);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("POLARIS_SOLPAY_URL", null);
                    server.Kill();
                }
            }
        }

        // V7: the dematerialised receipt of a saved sale is offered on the web ticket API
        // (stand-in): the first answer gives the PIN shown to the customer; the till asks again
        // until the customer's phone has fetched the receipt by its PIN. The sale's NF525
        // signature (written by the program with its hidden key, absent here) is put in the row.
        [Fact]
        public void V7_TicketDematerialise_ApiTicket()
        {
            var mag = new Magasin();
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Part015Tests).Assembly.Location), "..", "..", "..", "stubs", "webticket_server.py");
            var psi = new System.Diagnostics.ProcessStartInfo("python3", $"\"{stub}\" 0") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = System.Diagnostics.Process.Start(psi))
            using (var c = Contexte())
            {
                try
                {
                    string baseUrl = "http://127.0.0.1:" + server.StandardOutput.ReadLine();
                    var j = mag.Journee(c);
                    var d = j.CreateDebit(c, mag.No_Vendeur);
                    d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                    d.AddReglement(j.GetReglement(mag.Especes));
                    d.Sauvegarde(c, true);
                    long no = d.GetLigVteNoLigVte().Value;
                    TestDb.Exec($"UPDATE ligvte SET signature = E'v1\\t20310502\\tSIG{no}' WHERE no_ligvte = {no}");
                    string[] sig = ((string)c.SQLReader($"SELECT signature FROM ligvte WHERE no_ligvte = {no}")).Split('\t');

                    var client = new piu_ClientApi.ClientApi.Ticket.ClientTicket(baseUrl + "/api/Ticket");
                    client.SetSessionToken("S1");
                    var demande = new ApiPolaris.Ticket.Ticket.TicketInfo { noTicket = no, Signature = sig[2], Montant = d.GetLigVtePVTTTC().Value };
                    var info = client.TicketPostTicketActif(demande);
                    Assert.InRange(info.CodePin, 1000, 9999);
                    Assert.False(info.Activer);

                    using (var wc = new System.Net.WebClient())
                        Assert.Contains("30.00", wc.DownloadString(baseUrl + "/t/" + info.CodePin));
                    var suite = client.TicketPostTicketActif(demande);
                    Assert.True(suite.Activer);
                    Assert.Equal(info.CodePin, suite.CodePin);

                    demande.Signature = "AUTRE";
                    Assert.Throws<System.Net.WebException>(() => client.TicketPostTicketActif(demande));
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        // V11: a prepaid card (balance 50.00, sold, valid in the store) pays 50.00 of a sale of
        // 60.00 (the rest in cash); it cannot pay twice on one debit; once the sale is saved the
        // card is empty. Another sale recharges it with 20.00 paid in cash.
        [Fact]
        public void V11_CartePrePayee_PaiementEtRecharge()
        {
            var mag = new Magasin();
            long param = No(), carte = No(), code = No();
            string codeCarte = "9" + new Random().Next(10000000, 99999999).ToString();
            TestDb.Exec($@"
INSERT INTO reglement (no_reglement, type_reg, libelle, flag) SELECT nextval('polaris_no'), 'cp', 'Carte pré-payée', 0 WHERE NOT EXISTS (SELECT 1 FROM reglement WHERE type_reg = 'cp' AND quarantaine = 0);
INSERT INTO reglement (no_reglement, type_reg, libelle, flag) SELECT nextval('polaris_no'), 'acp', 'Achat carte pré-payée', {(int)ComportementReglement.AchatPCarte} WHERE NOT EXISTS (SELECT 1 FROM reglement WHERE type_reg = 'acp' AND quarantaine = 0);
INSERT INTO cp_param (no_cp_param, libelle) VALUES ({param}, 'Carte cadeau');
INSERT INTO cp_magasin (no_cp_magasin, no_cp_param, no_magasin) VALUES (nextval('polaris_no'), {param}, {mag.No_Magasin});
INSERT INTO code (no_code, code, type) VALUES ({code}, '{codeCarte}', {ConditionCode.CodeCarteInterne});
INSERT INTO cp_carte (no_cp_carte, no_cp_param, no_code, valeur, vendue, date_depart) VALUES ({carte}, {param}, {code}, 50, true, '2000-01-01');");
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 2, null);
                var q = new QueVeuxTu();
                q.Rechercher(c, codeCarte);
                var ci = q.Informations.OfType<QueVeuxTu.RetourCarteInterne>().Single();
                Assert.Contains(mag.No_Magasin.ToString(), ci.No_Magasins);
                Assert.Equal(50m, d.AddRegCPCarte(c, ci).Rg);
                Assert.True(d.IsCPCarteExiste(carte));
                Assert.Throws<InvalidOperationException>(() => d.AddRegCPCarte(c, ci));
                d.AddReglement(j.GetReglement(mag.Especes));
                d.Sauvegarde(c, true);
                Assert.Equal(0m, Convert.ToDecimal(TestDb.Scalar($"SELECT valeur FROM cp_carte WHERE no_cp_carte = {carte}")));

                var r = j.CreateDebit(c, mag.No_Vendeur);
                r.AddReglement(j.GetReglement(mag.Especes), 20m);
                Assert.Equal(-20m, r.AddRechargeCPCarte(c, codeCarte, null).Rg);
                Assert.True(r.IsEquilibrer());
                r.Sauvegarde(c, true);
            }
            Assert.Equal(20m, Convert.ToDecimal(TestDb.Scalar($"SELECT valeur FROM cp_carte WHERE no_cp_carte = {carte}")));
        }

        // V3 changes: the customer's card is given to the debit and taken off again; a line
        // rung up by the cashier is given to another salesperson, who becomes the debit's
        // salesperson and is saved with the line; an unknown salesperson is refused.
        [Fact]
        public void V3_ChangementClientEtVendeur()
        {
            var mag = new Magasin();
            long membre = No(), carte = No(), vendeuse = No();
            TestDb.Exec($@"
INSERT INTO membre (no_membre, nom, prenom, quarantaine) VALUES ({membre}, 'Durand', 'Marie', 0);
INSERT INTO carte (no_carte, no_membre, quarantaine) VALUES ({carte}, {membre}, 0);
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({vendeuse}, 8, 'Petit', 'Anne');");
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddCarte(c, torbeZo.MetierCarteClient.LoadFromCarte(c, carte));
                Assert.True(d.IsMembre());
                d.RemoveClient(c);
                Assert.False(d.IsCarte());
                d.AddCarte(c, torbeZo.MetierCarteClient.LoadFromCarte(c, carte));

                var l = d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                Assert.Equal(7, d.GetVendeur().Code_Vendeur);
                l.SetVendeur(c, vendeuse);
                Assert.Equal(8, d.GetVendeur().Code_Vendeur);
                Assert.Throws<InvalidOperationException>(() => l.SetVendeur(c, -1));
                d.AddReglement(j.GetReglement(mag.Especes));
                d.Sauvegarde(c, true);
                Assert.Equal($"{vendeuse}|{carte}", TestDb.Scalar($"SELECT d.no_vendeur || '|' || l.no_carte FROM detvte d JOIN ligvte l USING (no_ligvte) WHERE l.no_ligvte = {d.GetLigVteNoLigVte()}"));
            }
        }

        // V3 vouchers: a credit note (avoir) of 40.00 pays part of a sale of 60.00 in the kind of
        // payment that takes back credit notes; once the sale is saved the voucher is taken back
        // and cannot pay again; a voucher out of date or above its threshold is refused.
        [Fact]
        public void V3_Bons_AvoirRepris()
        {
            var mag = new Magasin();
            long avoir = No(), perime = No(), seuil = No();
            int flagAvoir = (int)ComportementReglement.ReglAvoirClientEmis | 1;
            TestDb.Exec($@"
INSERT INTO reglement (no_reglement, type_reg, libelle, flag) SELECT nextval('polaris_no'), 'av', 'Avoir', {flagAvoir} WHERE NOT EXISTS (SELECT 1 FROM reglement WHERE flag = {flagAvoir} AND quarantaine = 0);
INSERT INTO bon (no_bon, type_bon, montant, date_validite, quarantaine) VALUES
  ({avoir}, {(int)TemplateObjet.ParamsControl.TypeParametre.TType_Bon.BonAvoir}, 40, now() + interval '1 month', 0),
  ({perime}, {(int)TemplateObjet.ParamsControl.TypeParametre.TType_Bon.BonAvoir}, 10, '2001-01-01', 0);
INSERT INTO bon (no_bon, type_bon, montant, seuil, quarantaine) VALUES ({seuil}, {(int)TemplateObjet.ParamsControl.TypeParametre.TType_Bon.BonAvoir}, 10, 100, 0);");
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 2, null);
                Assert.Throws<InvalidOperationException>(() => d.AddBonModReg(c, perime));
                Assert.Throws<InvalidOperationException>(() => d.AddBonModReg(c, seuil));
                Assert.Equal(40m, d.AddBonModReg(c, avoir).Rg);
                Assert.Throws<InvalidOperationException>(() => d.AddBonModReg(c, avoir));
                d.AddReglement(j.GetReglement(mag.Especes));
                d.Sauvegarde(c, true);
                Assert.NotNull(TestDb.Scalar($"SELECT date_retour FROM bon WHERE no_bon = {avoir}"));
                Assert.Equal(40m, Convert.ToDecimal(TestDb.Scalar($"SELECT rg FROM modreg WHERE no_bon = {avoir}")));

                var e = j.CreateDebit(c, mag.No_Vendeur);
                e.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                Assert.Throws<InvalidOperationException>(() => e.AddBonModReg(c, avoir));
            }
        }
    }
}
