using System;
using System.Collections.Generic;
using System.Linq;
using AvControl;
using IOLicence;
using LienSGBDM;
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
    /// Part 015_Ventes, what the dialogs of the sale screen write: the end of the day and
    /// the bank deposit of its payments (FinJourneeNF525), the rights asked as a list
    /// (VBVerrouNext with QDroit), the information of a prepaid card sold (AddInfoCarteNF525).
    /// </summary>
    public class Part015DialoguesTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        /// <summary>A store, its cashier, cash and card payments, an article valued 30 (barcode Ean).</summary>
        class Magasin
        {
            public long No_Magasin, No_Vendeur;
            public string Ean, Especes, Carte;

            public Magasin()
            {
                string u = Guid.NewGuid().ToString("N").Substring(0, 6);
                No_Magasin = No(); No_Vendeur = No();
                long m = No(), cm = No(), lt = No(), c = No(), gt = No(), tx = No();
                Ean = "29" + (No() % 100000000000L).ToString("D11");
                Especes = "e" + u; Carte = "c" + u;
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({No_Magasin}, {TestDb.CodeMagasinLibre(No_Magasin)}, 'Boutique {u}');
INSERT INTO rev_entite (no_rev_entite, nom, no_magasin) VALUES (nextval('polaris_no'), 'Boutique {u}', {No_Magasin});
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({No_Vendeur}, 7, 'Morel', 'Jean');
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES
  (nextval('polaris_no'), '{Especes}', 'Espèces', 'Espèces', {(int)ComportementReglement.Defaut}),
  (nextval('polaris_no'), '{Carte}', 'Carte bancaire', 'CB', {(int)ComportementReglement.Carte});
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'robe', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm}, {m}, 'rouge', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T38', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{Ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cm}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cm}, 30);");
            }

            public MetierJourneeVente Journee(ContexteMetier c) => MetierJourneeVente.Ouverture(c, No_Magasin, 1, DateTime.Today);

            /// <summary>A finished sale of two articles (60), paid 50 by card and 20 in cash (10 change).</summary>
            public void Vente(ContexteMetier c, MetierJourneeVente j)
            {
                var d = j.CreateDebit(c, No_Vendeur);
                d.AddDetail(c, Ean, QueVeuxTu.TAction.Article, 2, null);
                d.AddReglement(j.GetReglement(Carte), 50m);
                d.AddReglement(j.GetReglement(Especes), 20m);
                d.Sauvegarde(c, true);
            }
        }

        // End of day, bank deposit (Ctrl+F12): the day's totals by kind of payment (the change
        // taken off the cash); the ticked kinds are banked on a slip of the account, one line per
        // kind; banked again, nothing is left and the deposit is refused.
        [Fact]
        public void FinJournee_RemiseEnBanqueDesReglementsDuJour()
        {
            var mag = new Magasin();
            long compte = No();
            TestDb.Exec($"INSERT INTO comptebanque (no_comptebanque, libelle, no_magasin) VALUES ({compte}, 'Banque {compte}', {mag.No_Magasin})");
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                mag.Vente(c, j);
                var totaux = j.GetTotauxReglements(c);
                Assert.Equal("50|10", string.Join("|", new[] { mag.Carte, mag.Especes }.Select(t => totaux.Single(x => x.Type_Reg == t).Montant.ToString("0"))));
                long slip = j.RemiseEnBanque(c, compte, " RB1 ", "Remise du jour", totaux.Select(t => t.No_Reglement).ToList());
                Assert.Equal("60|2|rb1", TestDb.Scalar($"SELECT sum(b.montant)::int || '|' || count(*) || '|' || max(e.code_remise) FROM remisebanque AS b JOIN entremisebanque AS e USING (no_entremisebanque) WHERE e.no_entremisebanque = {slip} AND e.no_comptebanque = {compte}"));
                Assert.All(j.GetTotauxReglements(c), t => Assert.Equal(t.Montant, t.Remis));
                Assert.Throws<InvalidOperationException>(() => j.RemiseEnBanque(c, compte, "RB2", "", totaux.Select(t => t.No_Reglement).ToList()));
            }
        }

        // End of day (F12) is refused while debits are parked: one parked at this till and one
        // saved parked both count; once taken up and finished, none is left.
        [Fact]
        public void FinJournee_DebitsEnAttenteComptes()
        {
            var mag = new Magasin();
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var local = j.CreateDebit(c, mag.No_Vendeur);
                local.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                local.Pause();
                var sauve = j.CreateDebit(c, mag.No_Vendeur);
                sauve.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null);
                sauve.Sauvegarde(c, false);
                Assert.Equal(2, j.GetNombreDebitsEnAttente(c));
                j.RepriseDebit(c, local);
                local.AddReglement(j.GetReglement(mag.Especes), 30m);
                local.Sauvegarde(c, true);
                var repris = j.LoadDebit(c, sauve.GetLigVteNoLigVte().Value);
                repris.AddReglement(j.GetReglement(mag.Especes), 30m);
                repris.Sauvegarde(c, true);
                Assert.Equal(0, j.GetNombreDebitsEnAttente(c));
            }
        }

        // The end of a sale asks the rights of its debit (GetDroit, QDroit): encashing, and
        // handling defective articles for a line sold defective. The cashier holds the first
        // only and nobody unlocks the second: the refusal runs, not the grant, and the
        // supervisor was asked for the second right only.
        [Fact]
        public void FinDeVente_DroitsDuDebit_UnRefuseRefuseTout()
        {
            var mag = new Magasin();
            var demandes = new List<CSTRights>();
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.Menu_MagasinEncaissement);
            VBVerrouNext.DemandeSuperviseur = (f, d) => { demandes.Add(d); return null; };
            bool accorde = false, refuse = false;
            using (var c = Contexte())
            {
                var j = mag.Journee(c);
                var d = j.CreateDebit(c, mag.No_Vendeur);
                d.AddDetail(c, mag.Ean, QueVeuxTu.TAction.Article, 1, null).Defectueux = true;
                VBVerrouNext.Autorisation(c, d.GetDroit(), null, null, () => accorde = true, () => refuse = true);
            }
            Assert.False(accorde);
            Assert.True(refuse);
            Assert.Equal(CSTRights.GESTION_DEFECTUEUX, Assert.Single(demandes));
        }

        // The receipt e-mailed from the sale (Mailer.Mail.SendAttach, as the screen sends it: the
        // user's redirection turned off): the message reaches the customer through the mail
        // server with the receipt joined, named after its content (a PDF).
        [Fact]
        public void TicketParMail_AuClientAvecLeTicketJoint()
        {
            string boite = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "polaris-smtp-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(boite);
            var smtp = Part006TachesTestsStubs.Start("smtp_server.py", boite, out string url);
            Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", new Uri(url).Port.ToString());
            try
            {
                var p = new ParamsValues(new ParamsSet());
                p.SetStored(new Dictionary<string, string> { ["ParamsRedirectionMail"] = "essais@boutique.example" });
                var mail = new Mailer.Mail(p);
                Assert.True(mail.RedirectionMail.Activation);
                mail.RedirectionMail.Activation = false;
                mail.SendAttach("client@exemple.fr", "Votre ticket", "<p>Bonjour</p>", new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 ticket")));
                string texte = System.IO.File.ReadAllText(Assert.Single(System.IO.Directory.GetFiles(boite, "*.eml")));
                Assert.Contains("client@exemple.fr", texte);
                Assert.DoesNotContain("essais@boutique.example", texte);
                Assert.Contains("ticket.pdf", texte);
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", null);
                Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", null);
                smtp.Kill();
            }
        }

        // A prepaid card sold (AddInfoCarteNF525): its first day, last day and holder are written
        // on it; a last day before the first is refused.
        [Fact]
        public void CartePrePayee_InformationsEcrites()
        {
            long carte = No(), membre = No();
            TestDb.Exec($"INSERT INTO cp_carte (no_cp_carte, code, valeur) VALUES ({carte}, 'CP{carte}', 0)");
            using (var c = Contexte())
            {
                var cp = MetierCPCarte.LoadFromCPCarte(c, carte);
                Assert.Throws<ArgumentException>(() => cp.SetInfoCarte(new DateTime(2026, 5, 2), new DateTime(2026, 5, 1), membre));
                cp.SetInfoCarte(new DateTime(2026, 5, 2, 15, 0, 0), new DateTime(2027, 5, 1), membre);
                cp.SauvegardeInfoCarte(c);
            }
            Assert.Equal($"2026-05-02|2027-05-01|{membre}", TestDb.Scalar($"SELECT date_depart::date || '|' || date_validite::date || '|' || no_membre FROM cp_carte WHERE no_cp_carte = {carte}"));
        }
    }
}
