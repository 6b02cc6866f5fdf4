using System;
using System.Collections.Generic;
using System.Linq;
using norteRo;
using norteRo.Metier.Autre;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Vente;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using WebServiceCore.SQL;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 006_norteRo, business objects of the "obj" group: suppliers and brands (N15), central
    /// import by tags (N19), sales-side objects (N20).
    /// </summary>
    public class Part006ObjetsTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            // As at the program's start: the catalogue of filter categories is built once the
            // user's parameters are known (the searches go through the filters).
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 10);

        // N15: a supplier saved with ForceMarque gets its automatic brand (same name, same
        // country), and the supplier row points at it (instruction added while the save is built).
        [Fact]
        public void N15_Fournisseur_CreeAvecSaMarqueAutomatique()
        {
            string nom = "four" + Unique();
            var f = new MetierFournisseur { ForceMarque = true };
            f.SetFournisseurNom(nom);
            f.SetFournisseurVille("Lyon");
            f.SetFournisseurNoPays(1949696);
            using (var ctx = Contexte())
                f.Sauvegarde(ctx);

            object noMarque = TestDb.Scalar($"SELECT no_marque FROM fournisseur WHERE nom = '{nom}'");
            Assert.NotNull(noMarque);
            Assert.Equal(nom, TestDb.Scalar($"SELECT nom FROM marque WHERE no_marque = {noMarque}"));
            Assert.Equal(1949696L, Convert.ToInt64(TestDb.Scalar($"SELECT no_pays FROM marque WHERE no_marque = {noMarque}")));
        }

        // N15: a brand saved with ForceFournisseur gets its supplier and one link joining them;
        // loaded again, it has that supplier, so an edit is saved (no code 3).
        [Fact]
        public void N15_MarqueAvecSonFournisseurAutomatique_RechargeeEtModifiee()
        {
            string nom = "marque" + Unique();
            var m = new MetierMarque { ForceFournisseur = true };
            m.SetMarqueNom(nom);
            m.SetMarqueNoPays(1949696);
            using (var ctx = Contexte())
                m.Sauvegarde(ctx, true);
            long noMarque = m.GetMarqueNoMarque();
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM lienfourmarque l JOIN fournisseur f USING (no_fournisseur) WHERE l.no_marque = {noMarque} AND f.nom = '{nom}' AND f.no_marque = {noMarque}")));

            using (var ctx = Contexte())
            {
                var m2 = MetierMarque.LoadFromMarque(ctx, noMarque.ToString(), null);
                m2.SetMarqueVille("Lyon");
                m2.Sauvegarde(ctx, false);
            }
            Assert.Equal("lyon", TestDb.Scalar($"SELECT ville FROM marque WHERE no_marque = {noMarque}"));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM lienfourmarque WHERE no_marque = {noMarque}")));
        }

        // N15 rule: a contact without name (code 10) or with a wrong e-mail (code 11) stops the
        // save of its supplier; nothing is written.
        [Fact]
        public void N15_Fournisseur_ContactSansNomRefuse()
        {
            string nom = "four" + Unique();
            var f = new MetierFournisseur();
            f.SetFournisseurNom(nom);
            f.SetFournisseurNoPays(1949696);
            var contact = f.AddContactFournisseur();
            f.SetContactFournisseurMail1(contact, "pas-un-mail");
            using (var ctx = Contexte())
            {
                var erreurs = f.ListCheckData(ctx);
                Assert.Contains(10, erreurs);
                Assert.Contains(11, erreurs);
                Assert.Throws<CheckDataException>(() => f.Sauvegarde(ctx));
            }
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM fournisseur WHERE nom = '{nom}'")));
        }

        // N15 rule: a brand, a company or a supplier (ForceMarque) without a country is refused with
        // code 2; nothing is written.
        [Fact]
        public void N15_MarqueEtSocieteSansPays_Refusees()
        {
            string nom = "marque" + Unique();
            var m = new MetierMarque();
            m.SetMarqueNom(nom);
            using (var ctx = Contexte())
            {
                Assert.Contains(2, m.ListCheckData(ctx));
                Assert.Throws<CheckDataException>(() => m.Sauvegarde(ctx, false));
                Assert.Contains(2, new MetierSociete().ListCheckData(ctx));
                var f = new MetierFournisseur { ForceMarque = true };
                f.SetFournisseurNom(nom);
                Assert.Contains(2, Assert.Throws<CheckDataException>(() => f.Sauvegarde(ctx)).Erreurs);
            }
            Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM marque WHERE nom = '{nom}'")));
        }

        // N19: suppliers and their brands from a central server are imported under tags built
        // from the server's licence and their central numbers; a second import updates the same
        // rows instead of adding new ones.
        [Fact]
        public void N19_Fournisseurs_ImportesParTagSansDoublon()
        {
            string lic = "l" + Unique();
            var etat = new ralrifen_Systeme.MetaCentral.EtatServeur { ServeurLicenceID = lic };
            etat.MetaComportement.Prefix = "c-";
            var four = new MetierFournisseur.Fournisseur { NoFournisseur = 7 * 16384, Nom = "central", NoPays = 1949696 };
            four.Marques.Add(new MetierFournisseur.Fournisseur.Marque { NoMarque = 9 * 16384, Nom = "marque centrale", NoPays = 1949696 });

            using (var ctx = Contexte())
            {
                Assert.False(MetierFournisseur.Fournisseur.Importation(ctx, new List<MetierFournisseur.Fournisseur> { four }, etat));
                four.Nom = "central bis";
                Assert.False(MetierFournisseur.Fournisseur.Importation(ctx, new List<MetierFournisseur.Fournisseur> { four }, etat));
            }

            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM fournisseur WHERE tagmeta = '{lic}:{7 * 16384}'")));
            Assert.Equal("c-central bis", TestDb.Scalar($"SELECT nom FROM fournisseur WHERE tagmeta = '{lic}:{7 * 16384}'"));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM marque WHERE tagmeta = '{lic}:{9 * 16384}'")));
            Assert.Equal(true, TestDb.Scalar($"SELECT protected FROM marque WHERE tagmeta = '{lic}:{9 * 16384}'"));
        }

        // N19: the same suppliers imported again (each central sync) keep one link per supplier
        // and brand, the links the supplier already has are not added again.
        [Fact]
        public void N19_Fournisseurs_ReimportesUnLienParMarque()
        {
            string lic = "l" + Unique();
            var etat = new ralrifen_Systeme.MetaCentral.EtatServeur { ServeurLicenceID = lic };
            var four = new MetierFournisseur.Fournisseur { NoFournisseur = 7 * 16384, Nom = "nordique", NoPays = 1949696 };
            four.Marques.Add(new MetierFournisseur.Fournisseur.Marque { NoMarque = 8 * 16384, Nom = "nordique", NoPays = 1949696 });
            four.Marques.Add(new MetierFournisseur.Fournisseur.Marque { NoMarque = 9 * 16384, Nom = "fjord", NoPays = 1949696 });

            using (var ctx = Contexte())
                for (int sync = 0; sync < 2; sync++)
                    Assert.False(MetierFournisseur.Fournisseur.Importation(ctx, new List<MetierFournisseur.Fournisseur> { four }, etat));

            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(DISTINCT l.no_marque) FROM lienfourmarque l JOIN fournisseur f USING (no_fournisseur) WHERE f.tagmeta = '{lic}:{7 * 16384}'")));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM lienfourmarque l JOIN fournisseur f USING (no_fournisseur) WHERE f.tagmeta = '{lic}:{7 * 16384}'")));
        }

        // N20: the top sales of a day replace the previous ones (the save first deletes the
        // headers already there, and their lines with them), and are read back by their date.
        [Fact]
        public void N20_TopVentes_RemplacentLesPrecedentes()
        {
            var jour = new DateTime(2026, 6, 1);
            foreach (string produit in new[] { "ancien", "nouveau" })
            {
                var top = new MetierTopVente();
                top.GetTopVenteEntDate(jour);
                top.AddTopVente(produit, "Info", "", 1);
                using (var ctx = Contexte())
                    top.Sauvegarde(ctx);
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM topventeent")));
            using (var ctx = Contexte())
            {
                var relu = MetierTopVente.LoadFromTopVente(ctx, jour);
                Assert.Equal(jour, relu.GetTopVenteEntDate());
            }
            Assert.Equal("nouveau", TestDb.Scalar("SELECT t.description FROM topvente t JOIN topventeent e USING(no_topventeent)"));
            Assert.Equal("nouveau", TestDb.Scalar("SELECT string_agg(description, '|') FROM topvente"));
        }

        // N20: a ticket service saved with its options (SMS notice) is found by the sale screen
        // through its article reference, its options read back; a deleted (quarantined) one of
        // the same article is left out.
        [Fact]
        public void N20_TicketService_TrouveParSaReference()
        {
            long critmod = 60700000000L + 16384L * new Random().Next(1, 100000);
            TestDb.Exec($"INSERT INTO ts_params (no_ts_params, libelle, no_critmod, quarantaine) VALUES (nextval('polaris_no'), 'supprimé', {critmod}, 1)");
            var ts = new MetierTicketService();
            ts.SetTicketServiceLibelle("Retouche " + Unique());
            ts.SetTicketServiceNoCritMod(critmod);
            ts.InfoService.SMS = true;
            ts.InfoService.SmsMessage = "Votre retouche est prête";
            ts.SauveXML();
            using (var ctx = Contexte())
                ts.Sauvegarde(ctx);

            var gestion = new MetierTicketService.GestionVente();
            using (var ctx = Contexte())
                gestion.Load(ctx);
            Assert.True(gestion.IsService(critmod));
            var relu = gestion.GetMetierTicketService(critmod);
            Assert.True(relu.InfoService.SMS);
            Assert.Equal("Votre retouche est prête", relu.InfoService.SmsMessage);
            Assert.False(gestion.IsService(critmod + 16384));
        }

        // N20 rule: a ticket service without label nor article is refused (codes 1 and 2).
        [Fact]
        public void N20_TicketService_SansLibelleNiArticleRefuse()
        {
            var ts = new MetierTicketService();
            using (var ctx = Contexte())
            {
                Assert.Equal(new[] { 1, 2 }, ts.ListCheckData(ctx).OrderBy(i => i).ToArray());
                Assert.Throws<CheckDataException>(() => ts.Sauvegarde(ctx));
            }
        }

        /// <summary>An article (model, colour line, size) with one barcode of type 0; gives its critmod.</summary>
        static long Article(string Code, string Modele)
        {
            long m = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            long cm = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            long lt = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            long c = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            TestDb.Exec($"INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES ({m}, '{Modele}', 'robe {Modele}', 0)");
            TestDb.Exec($"INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm}, {m}, 'rouge', 0)");
            TestDb.Exec($"INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T38', 0)");
            TestDb.Exec($"INSERT INTO code (no_code, code, type) VALUES ({c}, '{Code}', 0)");
            TestDb.Exec($"INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cm}, {lt})");
            return cm;
        }

        // N14: a barcode typed without prefix is looked up everywhere; it is found as an article
        // (its model, colour and size). The same article is found from the SGTIN-96 EPC of an
        // RFID tag carrying its GTIN.
        [Fact]
        public void N14_CodeArticle_EtEtiquetteRFID()
        {
            string ean = Ean13.CalculEan("30" + new Random().Next(100000000, 999999999).ToString() + "1");
            string modele = "M" + Unique().Substring(0, 6);
            long cm = Article(ean, modele);

            var qvt = new QueVeuxTu();
            using (var ctx = Contexte())
                qvt.Rechercher(ctx, ean);
            var art = qvt.Informations.OfType<QueVeuxTu.RetourArticle>().Single();
            Assert.Equal(cm, art.No_CritMod);
            Assert.Equal(modele.ToLower(), art.Code_Modele.ToLower());
            Assert.Equal("T38", art.LibelleTaille);

            string epc = BitConverter.ToString(Ean13.GenerateEPCRFIDCode(ean, "12345")).Replace("-", "");
            using (var ctx = Contexte())
                qvt.Rechercher(ctx, epc);
            Assert.Equal(cm, qvt.Informations.OfType<QueVeuxTu.RetourArticle>().Single().No_CritMod);
        }

        // N14: a 44-digit GS1 gift cheque is read without the base: amount and validity date from
        // its application identifiers; a cheque of an issuer not in the parameters, or with a
        // wrong key, is reported as such.
        [Fact]
        public void N14_ChequeCadeauGS1()
        {
            string emetteur = "123456", serie = "000042";
            string cle = Ean13.CalCulKey(emetteur + serie).ToString();
            string cheque = "253" + emetteur + serie + cle + "0000000001" + "17" + "271231" + "3902" + "002500";
            Assert.Equal(44, cheque.Length);

            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            ((ParamsValues)env.UserParams).Stored["ParamsChequeCadeauxCodeEmetteur"] = "999999; " + emetteur;
            RepEnvironment.Current = env;
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            var qvt = new QueVeuxTu();
            using (var ctx = new ContexteMetier(new ProgressTraitment(), env))
                qvt.Rechercher(ctx, cheque);
            var ch = qvt.Informations.OfType<QueVeuxTu.RetourChequeCadeaux>().Single();
            Assert.Equal("", ch.Erreur);
            Assert.Equal(25m, ch.Montant);
            Assert.Equal(new DateTime(2027, 12, 31), ch.DateValidite);

            string mauvaiseCle = cheque.Substring(0, 15) + ((int.Parse(cle) + 1) % 10) + cheque.Substring(16);
            using (var ctx = new ContexteMetier(new ProgressTraitment(), env))
                qvt.Rechercher(ctx, mauvaiseCle);
            Assert.Equal("La clé de contrôle du chèque cadeau est incorrecte", qvt.Informations.OfType<QueVeuxTu.RetourChequeCadeaux>().Single().Erreur);

            ((ParamsValues)env.UserParams).Stored["ParamsChequeCadeauxCodeEmetteur"] = "999999";
            using (var ctx = new ContexteMetier(new ProgressTraitment(), env))
                qvt.Rechercher(ctx, cheque);
            Assert.Equal("Le code émetteur du chèque cadeau n'est pas valide", qvt.Informations.OfType<QueVeuxTu.RetourChequeCadeaux>().Single().Erreur);
        }

        // N17: a browse definition is imported (its category found from its content, its MD5
        // kept with it); a second import of the same UID updates the same row; the browse
        // settings are then loaded by the browse they apply to, with the revision of the base.
        [Fact]
        public void N17_DefinitionDeBrowse_ImporteeEtChargee()
        {
            string u = Unique();
            var b = new RepCommon.ParameBrowseSequenceXml();
            b.ParameBrowseSequence.UID = "{ab-" + u + "}";
            b.ParameBrowseSequence.GuildBrowse = "grille-" + u;
            string xml = b.ToXml();
            using (var ctx = Contexte())
            {
                MetierDefinitions.Import(ctx, xml);
                MetierDefinitions.Import(ctx, xml);
            }
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM definitions WHERE uid = 'ab-{u}'")));
            Assert.Equal((int)MetierDefinitions.Category.Browse, Convert.ToInt32(TestDb.Scalar($"SELECT category FROM definitions WHERE uid = 'ab-{u}'")));
            Assert.Equal("grille-" + u, TestDb.Scalar($"SELECT libelle FROM definitions WHERE uid = 'ab-{u}'"));
            Assert.Equal(true, TestDb.Scalar($"SELECT md5 = md5(def) FROM definitions WHERE uid = 'ab-{u}'"));

            TestDb.Exec($"UPDATE definitions SET revision = 3 WHERE uid = 'ab-{u}'");
            using (var ctx = Contexte())
            {
                MetierDefinitions.LoadBrowseDefinition(ctx);
                Assert.Equal(3, MetierDefinitions.GetParameBrowseSequence("grille-" + u).Revision);
                Assert.Equal(xml, MetierDefinitions.LoadFromDefinitions(ctx, "{AB-" + u + "}").GetDefinitionsDef());
            }
        }

        // N15: a parcel grid (pieces per size) is saved, found again by its name (as the importer
        // of 012 finds it) with its sizes; a size added again with the same code revives the row
        // instead of adding one.
        [Fact]
        public void N15_GrilleDeColis_SauveeEtRetrouveeParSonNom()
        {
            string nom = "colis " + Unique();
            var colis = new MetierColis();
            colis.SetColisGrilleLibelle(nom);
            colis.AddColisTaille(2, 1, "S", "Small");
            colis.AddColisTaille(3, 2, "M", "Medium");
            colis.AddColisTaille(5, 2, "m ", "medium");
            using (var ctx = Contexte())
                colis.Sauvegarde(ctx);

            long no = Convert.ToInt64(TestDb.Scalar($"SELECT no_colisgrille FROM colisgrille WHERE libelle = '{nom.ToLower()}'"));
            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM colistaille WHERE no_colisgrille = {no}")));
            using (var ctx = Contexte())
            {
                var relu = MetierColis.LoadFromColisGrilleLibelle(ctx, nom.ToUpper());
                Assert.Equal(no, relu.GetColisGrilleNoColisGrille());
                Assert.Equal(new[] { 2, 3 }, relu.GetColisTaille().Select(t => t.Piece).OrderBy(p => p).ToArray());
                Assert.Equal(3, relu.GetColisTaillePiece(2, "M", "Medium"));
            }
        }

        // N15: changing the size grid empties the parcel grid; a size added again afterwards is a
        // new row with its new piece count.
        [Fact]
        public void N15_GrilleDeColis_ChangementDeGrillePuisTailleAjoutee()
        {
            string nom = "colis " + Unique();
            var colis = new MetierColis();
            colis.SetColisGrilleLibelle(nom);
            colis.AddColisTaille(2, 1, "S", "Small");
            colis.SetColisNoGrille(16384);
            colis.AddColisTaille(4, 1, "S", "Small");
            using (var ctx = Contexte())
                colis.Sauvegarde(ctx);
            Assert.Equal("4", Convert.ToString(TestDb.Scalar($"SELECT string_agg(t.piece::text, ',') FROM colistaille t JOIN colisgrille g USING (no_colisgrille) WHERE g.libelle = '{nom}'")));
        }

        // N20: a Freepry item is saved with its selling customer found from its e-mail and its
        // category from its code, both looked up just before the check; the barcode is kept
        // without its leading zeros.
        [Fact]
        public void N20_Freepry_ClientEtClassificationRetrouves()
        {
            string u = Unique();
            long mb = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            long cl = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            TestDb.Exec($"INSERT INTO membre (no_membre, nom, mail, quarantaine) VALUES ({mb}, 'vendeuse', 'v{u}@exemple.fr', 0)");
            TestDb.Exec($"INSERT INTO classification (no_classification, libelle, code, terminal) VALUES ({cl}, 'robes', 'r{u}', true)");
            string code = "2" + new Random().Next(10000000, 99999999).ToString() + "0123";

            var f = new MetierFreepry { Email = $"v{u}@exemple.fr", CodeClassification = "r" + u, Code = "00" + code, Libelle = "robe", PvTTC = 40m, MontantCh = 20m, NoMagasin = 16384 };
            using (var ctx = Contexte())
                f.Sauvegarde(ctx);

            Assert.Equal(mb, Convert.ToInt64(TestDb.Scalar($"SELECT no_membre FROM freepry WHERE code = '{code}'")));
            Assert.Equal(cl, Convert.ToInt64(TestDb.Scalar($"SELECT no_classification FROM freepry WHERE code = '{code}'")));
        }

        // N20 rule: an item whose e-mail names no customer and whose category code is unknown is
        // refused (codes 1 and 6); a wrong e-mail is reported (code 5).
        [Fact]
        public void N20_Freepry_ClientOuClassificationInconnusRefuse()
        {
            var f = new MetierFreepry { Email = "personne@exemple.fr", CodeClassification = "inconnue" + Unique(), Code = "123", PvTTC = 1m, MontantCh = 1m, NoMagasin = 16384 };
            using (var ctx = Contexte())
            {
                Assert.Throws<CheckDataException>(() => f.Sauvegarde(ctx));
                var erreurs = f.ListCheckData(ctx);
                Assert.Contains(1, erreurs);
                Assert.Contains(6, erreurs);
                f.Email = "pas un mail";
                Assert.Contains(5, f.ListCheckData(ctx));
            }
        }

        // N19: a branch of the central classification (a root and its child) is imported under
        // tags; the child hangs under the imported root, the root's code gets the server's prefix.
        [Fact]
        public void N19_Classifications_ImporteesSousLeurParent()
        {
            string lic = "l" + Unique();
            var etat = new ralrifen_Systeme.MetaCentral.EtatServeur { ServeurLicenceID = lic };
            etat.MetaComportement.Prefix = "c";
            var liste = new List<MetierClassification.Classification>
            {
                new MetierClassification.Classification { NoClassification = 5 * 16384, Libelle = "Vetements", Code = "v", Terminal = false },
                new MetierClassification.Classification { NoClassification = 6 * 16384, NoClassificationLien = 5 * 16384, Libelle = "Robes", Code = "r", Terminal = true },
            };
            using (var ctx = Contexte())
                Assert.False(MetierClassification.Classification.Importation(ctx, liste, etat));

            object racine = TestDb.Scalar($"SELECT no_classification FROM classification WHERE tagmeta = '{lic}:{5 * 16384}'");
            Assert.NotNull(racine);
            Assert.Equal("cv", TestDb.Scalar($"SELECT code FROM classification WHERE no_classification = {racine}"));
            Assert.Equal(Convert.ToInt64(racine), Convert.ToInt64(TestDb.Scalar($"SELECT no_classificationlien FROM classification WHERE tagmeta = '{lic}:{6 * 16384}'")));
        }

        // N18: the brands as a web site reads them: the site's own label replaces the brand's
        // name where the site gives one; the other brands keep theirs.
        [Fact]
        public void N18_WebConnectMarques_AvecLeLibelleDuSite()
        {
            string u = Unique();
            long a = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            long b = Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));
            long site = 3 * 16384;
            TestDb.Exec($"INSERT INTO marque (no_marque, nom, quarantaine) VALUES ({a}, 'a{u}', 0), ({b}, 'b{u}', 0)");
            TestDb.Exec($"INSERT INTO si_marque (no_si_marque, no_marque, no_si_site, libelle) VALUES (nextval('polaris_no'), {a}, {site}, 'Marque A du site')");

            PagedResult<MetierMarque.WebConnectMarque> page;
            using (var ctx = Contexte())
                page = MetierMarque.WebConnectMarque.LoadAsync(ctx, site, $"{a},{b}").Result;
            var noms = page.Items.ToDictionary(m => m.No, m => m.Nom);
            Assert.Equal("Marque A du site", noms[a]);
            Assert.Equal("b" + u, noms[b]);
        }
    }
}
