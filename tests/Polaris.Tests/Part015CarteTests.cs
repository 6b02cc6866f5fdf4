using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LienSGBDM;
using norteRo;
using norteRo.Metier.Vente;
using piu_ClientApi.ExternalApi;
using piu_Ventes;
using piu_Ventes.CdeClient;
using RepGestionBase;
using RepMetier.Util;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using torbeZo;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes, what the sale screen reads and writes for cards, customer orders, service
    /// tickets and outside services (the screen itself does not compile yet: the tests start at
    /// the business members it calls, in the order it calls them).
    /// </summary>
    public class Part015CarteTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        // Customer orders taken at the till (ChargeCommandesClients): the orders chosen are read
        // with their customer, validity and the sizes left to deliver; an order in quarantine
        // is left out, a size taken off the order is not offered.
        [Fact]
        public void CommandesClients_ResteALivrer()
        {
            long cde = No(), morte = No(), lig = No(), membre = No(), t1 = No(), t2 = No(), t3 = No();
            TestDb.Exec($@"
INSERT INTO si_entcdecli (no_si_entcdecli, typecommande, code_cde, date_validite, no_membre) VALUES ({cde}, {(int)MetierCdeClient.TypeCdeClient.Devis}, 17, '2031-05-01', {membre});
INSERT INTO si_entcdecli (no_si_entcdecli, typecommande, code_cde, quarantaine) VALUES ({morte}, 0, 18, 1);
INSERT INTO si_ligcdecli (no_si_ligcdecli, no_si_entcdecli, no_critmod) VALUES ({lig}, {cde}, 4242);
INSERT INTO si_detcdecli (no_si_detcdecli, no_si_ligcdecli, no_libtaille, qte, qte_livree, pvttc, quarantaine) VALUES
 ({t1}, {lig}, 38, 3, 1, 12.5, 0), ({t2}, {lig}, 40, 2, 2, 12.5, 0), ({t3}, {lig}, 42, 5, 0, 12.5, 1);");
            using (var c = Contexte())
            {
                List<MetierCdeClient> ccs = MetierCdeClient.LoadFromCdeClients(new ContexteFrontEnd(c.ProgressTraitment), new List<string> { cde.ToString(), morte.ToString() });
                MetierCdeClient cc = Assert.Single(ccs);
                Assert.Equal(cde, cc.NoSiEntCdeCli);
                Assert.Equal(MetierCdeClient.TypeCdeClient.Devis, cc.TypeCommande);
                Assert.Equal(new DateTime(2031, 5, 1), cc.DateValiditeAnnulation);
                Assert.Equal(membre, cc.NoMembre);
                MetierCdeClient.SiLigCdeCli l = Assert.Single(cc.GetSiLigCdeClis());
                Assert.Equal(4242, l.NoCritmod);
                var tailles = l.GetSiDetCdeClis(false);
                Assert.Equal(new long[] { 38, 40 }, tailles.Select(t => t.NoLibTaille));
                Assert.Equal(new[] { 2, 0 }, tailles.Select(t => t.QteRestante));
                Assert.Equal(25m, tailles[0].PVTTTCRestante);
                Assert.Equal(3, l.GetSiDetCdeClis(true).Count);
            }
        }

        // A service sold at the till (FinImpressionTicket): each copy asked for creates a message
        // made by the generator "TTMessage", written with its subject, text and planned date; it
        // comes from the service, and the service records the last message made for it.
        [Fact]
        public void TicketService_MessageGenere()
        {
            long ts = No();
            TestDb.Exec($"INSERT INTO ts_params (no_ts_params, libelle, no_critmod) VALUES ({ts}, 'toilettage', 77)");
            using (var c = new ContexteFrontEnd(Contexte().ProgressTraitment))
            {
                MetierTicketService service = MetierTicketService.LoadFromTicketService(c, ts.ToString());
                ReferenceMetier refmetier = c.CreerGenerateurMetier("TTMessage");
                TTMessageMetier message = (TTMessageMetier)refmetier.GetMetierSynchro();
                message.NewValue();
                c.ForceSynchro(service.GetReferenceMetier());
                service.GetTicketServiceParams().UpdateCreationTTMessage(message.GetReference());
                c.ForceSynchro(message.GetReferenceMetier());
                message.SetTypeMessage(2621440);
                message.SetMessage("Chien à récupérer");
                message.SetSujet("MAG - TOILETTAGE");
                message.SetMessagePrioritaire(false);
                message.SetDatePrevisionnel(new DateTime(2031, 3, 4, 15, 0, 0));
                message.SetEtat(0);
                service.GetTicketServiceParams().GetMetierParams().InitGenerationMessage(message);
                message.UpdateAll();

                long no = message.GetNoTTMessage().Value;
                Assert.Equal(no, Convert.ToInt64(TestDb.Scalar($"SELECT no_ttmessage FROM ts_params WHERE no_ts_params = {ts}")));
                Assert.Equal($"2621440|Chien à récupérer|MAG - TOILETTAGE|2031-03-04 15:00:00|ts_params|{ts}",
                    TestDb.Scalar($"SELECT typemessage || '|' || message || '|' || sujet || '|' || dateprevisionnel || '|' || origine || '|' || no_origine FROM ttmessage WHERE no_ttmessage = {no}"));
            }
        }

        // The service's params are written only through a context that synchronises the service.
        [Fact]
        public void TicketService_SansSynchro_Refuse()
        {
            long ts = No();
            TestDb.Exec($"INSERT INTO ts_params (no_ts_params, libelle, no_critmod) VALUES ({ts}, 'coupe', 78)");
            using (var c = new ContexteFrontEnd(Contexte().ProgressTraitment))
            {
                MetierTicketService service = MetierTicketService.LoadFromTicketService(c, ts.ToString());
                TTMessageMetier message = (TTMessageMetier)c.CreerGenerateurMetier("TTMessage").GetMetierSynchro();
                message.NewValue();
                Assert.Throws<InvalidOperationException>(() => service.GetTicketServiceParams().UpdateCreationTTMessage(message.GetReference()));
                Assert.Null(TestDb.Scalar($"SELECT no_ttmessage FROM ts_params WHERE no_ts_params = {ts}"));
            }
        }

        // The receipt of a prepaid card (FinImpressionTicket): the card read by its number gives
        // the amount its latest sale moved on it (credited when negative), the terminal of its
        // information reference, and the name printed at the top (its holder's).
        [Fact]
        public void CartePrePayee_MontantDerniereVenteEtTerminal()
        {
            long param = No(), info = No(), carte = No(), membre = No(), v1 = No(), v2 = No();
            TestDb.Exec($@"
INSERT INTO membre (no_membre, nom, prenom) VALUES ({membre}, 'Martin', 'Léa');
INSERT INTO cp_param (no_cp_param, libelle, donnerutilisateur) VALUES ({param}, 'Carte animalerie', true);
INSERT INTO cp_carinforef (no_cp_carinforef, libelle, terminal_url) VALUES ({info}, 'borne', 'https://borne.exemple/cp');
INSERT INTO cp_carte (no_cp_carte, code, valeur, no_cp_param, no_membre, no_cp_carinforef) VALUES ({carte}, 'CP{carte}', 50, {param}, {membre}, {info});
INSERT INTO modreg (no_modreg, no_ligvte, rg, no_cp_carte) VALUES (nextval('polaris_no'), {v1}, 15, {carte}), (nextval('polaris_no'), {v2}, -20, {carte}), (nextval('polaris_no'), {v2}, 5, NULL);");
            using (var c = Contexte())
            {
                MetierCPCarte cpCarteMetier = new MetierCarteClient().GetMetierCPCarteBaseSynchro();
                cpCarteMetier.InitPk(carte);
                Assert.Equal(-20m, cpCarteMetier.GetVteMontant());
                Assert.True(cpCarteMetier.MetierCPParam.IsDonnerUtilisateur);
                Assert.Equal("https://borne.exemple/cp", new MetierCPCarInfoRefQueryDispatcher(c, cpCarteMetier.GetVteRefCPCarInfoRef().Value).TerminalUrl);
                Assert.Equal("Léa Martin", new MetierCPCarQueryDispatcher(c, carte).GetNom(new MetierDebit.CartePrepayeZ { Designation = "CARTE" }));

                long neuve = No();
                TestDb.Exec($"INSERT INTO cp_carte (no_cp_carte, code, valeur) VALUES ({neuve}, 'N{neuve}', 0)");
                cpCarteMetier.InitPk(neuve);
                Assert.Null(cpCarteMetier.GetVteMontant());
                Assert.Null(cpCarteMetier.GetVteRefCPCarInfoRef());
                Assert.Equal("CARTE", new MetierCPCarQueryDispatcher(c, neuve).GetNom(new MetierDebit.CartePrepayeZ { Designation = "CARTE" }));
            }
        }

        // An invoice is refused to a member without a full address (ValidationVente: Ticket 2).
        [Fact]
        public void CarteClient_FactureDemandeAdresse()
        {
            long adr = No(), fam = No(), m1 = No(), m2 = No(), c1 = No(), c2 = No();
            TestDb.Exec($@"
INSERT INTO adresses (no_adresses, adresse1, code_postal, ville) VALUES ({adr}, '3 rue Haute', '59000', 'Lille');
INSERT INTO familleclient (no_familleclient, no_adresses) VALUES ({fam}, {adr});
INSERT INTO membre (no_membre, nom, prenom, mail, no_familleclient) VALUES ({m1}, 'Petit', 'Paul', 'paul{m1}@exemple.fr', {fam}), ({m2}, 'Grand', 'Luc', 'luc', NULL);
INSERT INTO carte (no_carte, no_membre, quarantaine) VALUES ({c1}, {m1}, 0), ({c2}, {m2}, 0);");
            using (var c = Contexte())
            {
                MetierCarteClient avec = MetierCarteClient.LoadFromCarte(c, c1), sans = MetierCarteClient.LoadFromCarte(c, c2);
                Assert.True(avec.IsFacture());
                Assert.True(avec.IsMail);
                Assert.Equal(fam, avec.GetCarteClientFamilleClient());
                Assert.False(sans.IsFacture());
                Assert.False(sans.IsMail);
                Assert.Null(sans.GetCarteClientFamilleClient());
            }
        }

        // The return vouchers of a sale are posted to Silicon Salad (stand-in) with the account;
        // a wrong account is refused (the receipt printing logs it and goes on).
        [Fact]
        public void SiliconSalad_CodesEnvoyes()
        {
            string journal = Path.GetTempFileName();
            string stub = Path.Combine(Path.GetDirectoryName(typeof(Part015CarteTests).Assembly.Location), "..", "..", "..", "stubs", "siliconsalad_server.py");
            var psi = new System.Diagnostics.ProcessStartInfo("python3", $"\"{stub}\" \"{journal}\" caisse secret 0") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var server = System.Diagnostics.Process.Start(psi))
            {
                try
                {
                    string adresse = "http://127.0.0.1:" + server.StandardOutput.ReadLine();
                    new SiliconSaladApi(adresse, "caisse", "secret").Customers(new[] { "2900000000011", "2900000000028" });
                    Assert.Equal(new[] { "2900000000011", "2900000000028" }, File.ReadAllLines(journal));
                    Assert.Throws<System.Net.WebException>(() => new SiliconSaladApi(adresse, "caisse", "faux").Customers(new[] { "X" }));
                    Assert.Equal(2, File.ReadAllLines(journal).Length);
                }
                finally
                {
                    server.Kill();
                    File.Delete(journal);
                }
            }
        }

        // The search of the sale screen runs in the background; its end handler gets the search
        // with what was found (the article of the barcode scanned) and the percentage typed.
        [Fact]
        public void Recherche_EnTacheDeFond()
        {
            string u = Guid.NewGuid().ToString("N").Substring(0, 6);
            long m = No(), cr = No(), lt = No(), co = No();
            string ean = TemplateObjet.API.Ean13.CalculEan("32" + new Random().Next(100000000, 999999999).ToString() + "1");
            TestDb.Exec($@"
INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES ({m}, 'Q{u}', 'laisse', 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cr}, {m}, 'bleue', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'M', 0);
INSERT INTO code (no_code, code, type) VALUES ({co}, '{ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {co}, {cr}, {lt});");
            Contexte();
            var q = new QueVeuxTuTA { P100 = 10 };
            QueVeuxTuTA rendue = null;
            Exception erreur = null;
            var fin = new ManualResetEvent(false);
            q.Rechercher(null, delegate (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                rendue = (QueVeuxTuTA)Source.ContextReturnData;
                erreur = Error;
                ExceptionHandled = true;
                fin.Set();
            }, ean);
            Assert.True(fin.WaitOne(30000));
            Assert.Null(erreur);
            Assert.Same(q, rendue);
            Assert.Equal(10m, rendue.P100);
            var article = Assert.IsType<QueVeuxTu.RetourArticle>(Assert.Single(rendue.Informations));
            Assert.Equal(cr, article.No_CritMod);
            Assert.Equal(lt, article.No_LibTaille);
        }
    }
}
