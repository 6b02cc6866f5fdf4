using System;
using System.Collections.Generic;
using System.Linq;
using norteRo.Metier.BaseSetup;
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
            env.UserParams.SetValue("MonnaieDefaut", "16384");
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

        // N20 error path: a slip without bank account, date nor label is refused (codes 1, 2 and 3), no
        // line moves.
        [Fact]
        public void N20_RemiseEnBanque_SansCompteNiDateRefusee()
        {
            TestDb.Exec($"INSERT INTO remisebanque (no_remisebanque) VALUES ({K(24)})");
            using (var ctx = Contexte())
            {
                var remise = new MetierRemiseBanque { NoRemiseBanques = new List<string> { K(24).ToString() } };
                Assert.Equal(new[] { 1, 2, 3 }, Assert.Throws<CheckDataException>(() => remise.Sauvegarde(ctx)).Erreurs);
            }
            Assert.Null(TestDb.Scalar($"SELECT no_entremisebanque FROM remisebanque WHERE no_remisebanque = {K(24)}"));
        }

        /// <summary>A company (with its SIRET), a currency and a country, the defaults of a new store.</summary>
        static Action<IParamsValues> Referentiel(int Base)
        {
            TestDb.Exec($@"INSERT INTO societe (no_societe, nom, siret) VALUES ({K(Base)}, 'Société {Base}', '11122233300012');
INSERT INTO monnaies (no_monnaies, nom, symbole) VALUES ({K(Base + 1)}, 'Euro', '€');
INSERT INTO pays (no_pays, pays, codeiso) VALUES ({K(Base + 2)}, 'France', 'fr-fr');
INSERT INTO magasin (no_magasin, code_magasin, nom, no_societe, no_monnaies, no_pays, ordermagasin) VALUES ({K(Base + 3)}, {Base + 600}, 'dépôt {Base}', {K(Base)}, {K(Base + 1)}, {K(Base + 2)}, 0);");
            return p =>
            {
                p.SetValue("PaysDefaut", K(Base + 2).ToString());
                p.SetValue("MonnaieDefaut", K(Base + 1).ToString());
                p.SetValue("SocieteDefaut", K(Base).ToString());
                p.SetValue("DepotDefaut", K(Base + 3).ToString());
            };
        }

        // N15: a store is created from the program with the next code and the stock plug-in's
        // defaults (on a new base: its default country, company, currency and depot), saved (last
        // in the display order, with its company's name and currency symbol), read back, renamed,
        // then deleted (quarantined with its parameters).
        [Fact]
        public void N15_Magasin_CreeReluModifieSupprime()
        {
            long no;
            // The program started as Program.Main starts it: the defaults are the stock plug-in's.
            Reglages r = Reglages.Load();
            Demarrage.Connecter(r);
            Demarrage.ChargerUtilisateur("admin");
            Demarrage.ChargerPlugins(r, delegate (string nom) { });
            using (var ctx = new ContexteMetier(new ProgressTraitment(), EnvironnementProgramme.Preparer(Demarrage.Pool)))
            {
                short suivant = (short)(Convert.ToInt16(TestDb.Scalar("SELECT max(code_magasin) FROM magasin")) + 1);
                var m = MetierMagasin.CreateMetierMagasin(ctx);
                Assert.Equal(suivant, m.GetMagasinCodeMagasin());
                m.SetMagasinNom(" Boutique N15 ");
                m.SetMagasinVille("Lyon");
                // Saved and read back, as the store screen shows it (flags take the base's defaults).
                m.Sauvegarde(ctx, true);
                no = Convert.ToInt64(TestDb.Scalar($"SELECT no_magasin FROM magasin WHERE code_magasin = {suivant}"));
                Assert.Equal("boutique n15|1949696|16384|€|16384|127", TestDb.Scalar($"SELECT nom || '|' || no_pays || '|' || no_societe || '|' || t_symbole || '|' || code_depot || '|' || jourouverture FROM magasin WHERE no_magasin = {no}"));
                Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM magasin WHERE no_magasin <> {no} AND ordermagasin >= (SELECT ordermagasin FROM magasin WHERE no_magasin = {no})")));

                var relu = MetierMagasin.LoadFromMagasin(ctx, no);
                Assert.Equal("lyon", relu.GetMagasinVille());
                relu.SetMagasinNom("Renommée");
                relu.Sauvegarde(ctx);
                TestDb.Exec($"INSERT INTO params_magasin (no_params_magasin, no_magasin, params_key, params_value) VALUES ({K(44)}, {no}, 'paramsavoirsjour', '12')");
                ctx.SendToReplicateur(relu.InstructionDelete(no.ToString(), RepCommon.TypeQuarantaine.Utilisateur));
            }
            Assert.Equal("renommée", TestDb.Scalar($"SELECT nom FROM magasin WHERE no_magasin = {no}"));
            Assert.NotEqual(0, Convert.ToInt32(TestDb.Scalar($"SELECT quarantaine FROM magasin WHERE no_magasin = {no}")));
            Assert.NotEqual(0, Convert.ToInt32(TestDb.Scalar($"SELECT quarantaine FROM params_magasin WHERE no_params_magasin = {K(44)}")));
        }

        // N15 rules: a store without name (1), its own depot (7), a SIRET that is not of its
        // company (8) is refused; a code outside 0-10000 is refused at once.
        [Fact]
        public void N15_Magasin_Controles()
        {
            var defauts = Referentiel(50);
            using (var ctx = Contexte(defauts))
            {
                var m = MetierMagasin.LoadFromMagasin(ctx, K(53));
                m.SetMagasinNom("");
                m.SetMagasinNoMagasinDepot(K(53));
                m.Siret = "99999999900012";
                Assert.Equal(new[] { 1, 8, 7 }, m.ListCheckData(ctx));
                m.SetMagasinNom("dépôt");
                m.SetMagasinNoMagasinDepot(null);
                m.Siret = "11122233300012";
                Assert.Empty(m.ListCheckData(ctx));

                var nouveau = MetierMagasin.CreateMetierMagasin(ctx);
                var e = Assert.Throws<logger.UEG_Exception>(() => nouveau.SetMagasinCodeMagasin(10001));
                Assert.Contains("[" + (int)logger.TypeErreur.DonneeInvalide + "]", e.Message);
            }
        }

        // N15: a store made from a copy of another one takes its parameters (those kept per store
        // in the parameter set) with a code of its own; the source keeps its own.
        [Fact]
        public void N15_Magasin_CopieAvecSesParametres()
        {
            var defauts = Referentiel(60);
            TestDb.Exec($"INSERT INTO params_magasin (no_params_magasin, no_magasin, params_key, params_value) VALUES ({K(64)}, {K(63)}, 'paramsavoirsjour', '21'), ({K(65)}, {K(63)}, 'inconnu', 'x')");
            var set = new ParamsSet();
            set.AddParam(new Param("ParamsAvoirs", "ParamsAvoirsJour", "Nombre de jours de validité", ParamType.Int, 30, ParamLocation.magasin, ""));
            set.AddParam(new Param("OptionsListes", "ADispo", "Gestion de la disponibilité", ParamType.Boolean, true, ParamLocation.poste, ""));
            long no;
            using (var ctx = Contexte(defauts))
            {
                var copie = MetierMagasin.CloneFromMagasin(ctx, K(63).ToString(), null, IOLicence.IOLicence.NonLicencie(), set);
                copie.SetMagasinNom("copie 60");
                copie.Sauvegarde(ctx);
                no = Convert.ToInt64(TestDb.Scalar("SELECT no_magasin FROM magasin WHERE nom = 'copie 60'"));
            }
            Assert.NotEqual(K(63), no);
            Assert.Equal("paramsavoirsjour=21", TestDb.Scalar($"SELECT string_agg(params_key || '=' || params_value, ',') FROM params_magasin WHERE no_magasin = {no}"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM params_magasin WHERE no_magasin = {K(63)}")));
        }

        // N20: ticket service follow-up: the save that records the return of the item tells the
        // customer (service set to e-mail) through the mail server: subject with the store and
        // the service, the service's message merged for the customer.
        [Fact]
        public void N20_SuiviService_RetourPrevientLeClient()
        {
            var defauts = Referentiel(70);
            string boite = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "polaris-smtp-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(boite);
            var smtp = Part006TachesTestsStubs.Start("smtp_server.py", boite, out string url);
            Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", new Uri(url).Port.ToString());
            try
            {
                TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, mail, quarantaine) VALUES ({K(74)}, 'N20', 'Irène', 'irene@exemple.fr', 0)");
                long noSuivi;
                using (var ctx = Contexte(defauts))
                {
                    var service = new MetierTicketService();
                    service.SetTicketServiceLibelle("Retouche");
                    service.SetTicketServiceNoCritMod(K(75));
                    service.InfoService.Suivi = true;
                    service.InfoService.Email = true;
                    service.InfoService.SmsMessage = "Bonjour #Prenom#, votre retouche est prête";
                    service.SauveXML();
                    service.Sauvegarde(ctx);

                    var suivi = new MetierSuiviService();
                    suivi.SetTSSuivieNoMembre(K(74));
                    suivi.SetTSSuivieNoMagasin(K(73));
                    suivi.SetTSSuivieNoTSParams(service.GetTicketServiceNoTSParams());
                    suivi.SetTSSuivieNoteClient("ourlet");
                    suivi.Sauvegarde(ctx);
                    noSuivi = suivi.GetTSSuivieNoTSSuivis();
                    Assert.Empty(System.IO.Directory.GetFiles(boite));

                    MetierSuiviService.ChangeEtat(ctx, noSuivi, dateretour: DateTime.Today);
                }
                var mails = System.IO.Directory.GetFiles(boite, "*.eml");
                Assert.Single(mails);
                string texte = System.IO.File.ReadAllText(mails[0]);
                Assert.Contains("irene@exemple.fr", texte);
                Assert.Contains("Irène, votre retouche est prête", DecodeMail(texte));
                Assert.Contains("[DÉPÔT 70] Intervention(RETOUCHE)", DecodeMail(texte));

                Assert.Equal(DateTime.Today, Convert.ToDateTime(TestDb.Scalar($"SELECT dateretour FROM ts_suivis WHERE no_ts_suivis = {noSuivi}")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", null);
                Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", null);
                smtp.Kill();
            }
        }

        // N20, behind the licence: a service that tells its customers by SMS needs the SMS
        // account of the licence; unlicensed, the return is still recorded, no campaign reaches the
        // provider and nothing is charged.
        [Fact]
        public void N20_SuiviService_SMSSansLicence()
        {
            var defauts = Referentiel(80);
            string donnees = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "polaris-sms-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(donnees);
            System.IO.File.WriteAllText(System.IO.Path.Combine(donnees, "accounts.txt"), "CLIENT;secret;1000\n");
            var stub = Part006TachesTestsStubs.Start("sms_server.py", donnees, out string url);
            Environment.SetEnvironmentVariable("POLARIS_SMS_URL", url);
            try
            {
                TestDb.Exec($"INSERT INTO membre (no_membre, nom, prenom, tel1, quarantaine) VALUES ({K(84)}, 'N20', 'Sms', '0611223366', 0)");
                long noSuivi;
                using (var ctx = Contexte(defauts))
                {
                    var service = new MetierTicketService();
                    service.SetTicketServiceLibelle("Réparation");
                    service.SetTicketServiceNoCritMod(K(85));
                    service.InfoService.Suivi = true;
                    service.InfoService.SMS = true;
                    service.InfoService.SmsMessage = "Votre réparation est prête";
                    service.SauveXML();
                    service.Sauvegarde(ctx);
                    var suivi = new MetierSuiviService();
                    suivi.SetTSSuivieNoMembre(K(84));
                    suivi.SetTSSuivieNoMagasin(K(83));
                    suivi.SetTSSuivieNoTSParams(service.GetTicketServiceNoTSParams());
                    suivi.Sauvegarde(ctx);
                    noSuivi = suivi.GetTSSuivieNoTSSuivis();
                    MetierSuiviService.ChangeEtat(ctx, noSuivi, dateretour: DateTime.Today);
                }
                Assert.Equal(DateTime.Today, Convert.ToDateTime(TestDb.Scalar($"SELECT dateretour FROM ts_suivis WHERE no_ts_suivis = {noSuivi}")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("POLARIS_SMS_URL", null);
                stub.Kill();
            }
            string campagnes = System.IO.Path.Combine(donnees, "campaigns");
            Assert.False(System.IO.Directory.Exists(campagnes) && System.IO.Directory.GetFiles(campagnes).Any());
            Assert.Equal("CLIENT;secret;1000", System.IO.File.ReadAllText(System.IO.Path.Combine(donnees, "accounts.txt")).Trim());
        }

        /// <summary>The message as read: headers and body decoded (RFC 2047 words, base64/quoted-printable parts).</summary>
        static string DecodeMail(string Eml)
        {
            var m = new System.Text.StringBuilder();
            foreach (System.Text.RegularExpressions.Match w in System.Text.RegularExpressions.Regex.Matches(Eml, @"=\?utf-8\?([BQ])\?([^?]*)\?=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                string v = w.Groups[2].Value;
                if (w.Groups[1].Value.ToUpper() == "B") { m.Append(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(v))); continue; }
                var octets = new List<byte>();
                for (int i = 0; i < v.Length; i++)
                    if (v[i] == '=' && i + 2 < v.Length) { octets.Add(Convert.ToByte(v.Substring(i + 1, 2), 16)); i += 2; }
                    else octets.Add((byte)(v[i] == '_' ? ' ' : v[i]));
                m.Append(System.Text.Encoding.UTF8.GetString(octets.ToArray()));
            }
            int corps = Eml.IndexOf("\r\n\r\n");
            string body = corps < 0 ? "" : Eml.Substring(corps + 4).Trim();
            try { m.Append(" ").Append(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\r\n", "")))); }
            catch (FormatException) { m.Append(" ").Append(body); }
            return m.ToString();
        }
    }
}
