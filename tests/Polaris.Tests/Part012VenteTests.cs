using System;
using System.IO;
using System.Linq;
using mellaNia.Common;
using mellaNia.TacheCron;
using NetworkLayer.Utilitaires;
using Polaris.Taches;
using PlugIns;
using RepCommon;
using RepGestionBase;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 012_mellaNia: the sales-history kind (IVente) of the task "Importations" (M1), run by
    /// its label (the plug-in registered as the loader would with the licence option
    /// TB_REFERENCER, which is not granted here). The file's records are typed by their first
    /// column: e (sales day: store code, date, till), d (ticket: number, customer code, name),
    /// l (line: barcode, quantity, unit price, total, purchase price) and r (payment: kind, amount).
    /// </summary>
    public class Part012VenteTests
    {
        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        static RepEnvironment Programme()
        {
            if (PluginTaches.FindCronTache("Importations") == null)
                PluginManager.Register(new mellaNia.PlugInfos());
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
            RepEnvironment.Current = env;
            // The filter catalogue the program builds at start (QueVeuxTu filters its searches).
            Filters.FilterComponent.ReconstructBuildinCategories(env.UserParams);
            return env;
        }

        /// <summary>
        /// A store (its code), a cashier (the default seller of the task), a default sub-family,
        /// cash and card payments, an article (tax group at 20 %) with its barcode valued 30, a
        /// customer whose card has a code, and the supplier's reference that reads the sales files.
        /// </summary>
        class Donnees
        {
            public long No_Magasin, No_Vendeur, No_Sous_Famille, No_Carte, No_Referencier;
            public int Code_Magasin;
            public string Ean, Especes, Carte, CodeClient, Dossier;

            public Donnees(Action<InfoImportation> Options = null)
            {
                string u = Guid.NewGuid().ToString("N").Substring(0, 6);
                No_Magasin = No(); No_Vendeur = No(); No_Sous_Famille = No(); No_Carte = No(); No_Referencier = No();
                // A code of its own (8000 up: the other tests keep below; a store created takes the highest code + 1, at most 10000), free, from its key.
                Code_Magasin = TestDb.CodeMagasinLibre(No_Magasin, 8000, 8699);
                long m = No(), lt = No(), c = No(), gt = No(), tx = No(), cr = No(), mb = No(), cc = No(), f = No();
                Ean = Ean13.CalculEan("32" + new Random().Next(100000000, 999999999).ToString() + "1");
                Especes = "e" + u; Carte = "c" + u; CodeClient = "9" + new Random().Next(10000000, 99999999);
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({No_Magasin}, {Code_Magasin}, 'Boutique {u}');
INSERT INTO rev_entite (no_rev_entite, nom, no_magasin) VALUES (nextval('polaris_no'), 'Boutique {u}', {No_Magasin});
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({No_Vendeur}, 7, 'Morel', 'Jean');
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES
  (nextval('polaris_no'), '{Especes}', 'Espèces', 'Espèces', {(int)ComportementReglement.Defaut}),
  (nextval('polaris_no'), '{Carte}', 'Carte bancaire', 'CB', {(int)ComportementReglement.Carte});
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO sous_famille (no_sous_famille, libelle, code_rfs, no_groupe_taxe, quarantaine) VALUES ({No_Sous_Famille}, 'Divers {u}', 'D{u}', {gt}, 0);
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'robe', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cr}, {m}, 'rouge', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T38', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{Ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cr}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cr}, 30);
INSERT INTO membre (no_membre, nom, prenom, quarantaine) VALUES ({mb}, 'DURAND', 'Anne', 0);
INSERT INTO carte (no_carte, no_membre, date_emit, quarantaine) VALUES ({No_Carte}, {mb}, '2020-01-01', 0);
INSERT INTO code (no_code, code, type) VALUES ({cc}, '{CodeClient}', {ConditionCode.CodeCarteClient});
INSERT INTO codecarte (no_codecarte, no_carte, no_code) VALUES (nextval('polaris_no'), {No_Carte}, {cc});
INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({f}, 'Caisses {u}');");

                var options = new OptionImp();
                var vte = options[TImp.Vente];
                vte.SetChamp(ChampDImportation.EntVte, 0).SetChamp(ChampDImportation.DebVte, 0).SetChamp(ChampDImportation.DetVte, 0).SetChamp(ChampDImportation.RegVte, 0)
                    .SetChamp(ChampDImportation.Magasin, 1).SetChamp(ChampDImportation.DateVte, 2).SetChamp(ChampDImportation.Caisse, 3)
                    .SetChamp(ChampDImportation.Code_debit, 4).SetChamp(ChampDImportation.CodeClient, 5).SetChamp(ChampDImportation.NomClient, 6)
                    .SetChamp(ChampDImportation.Ean, 7).SetChamp(ChampDImportation.Qte, 8).SetChamp(ChampDImportation.PVU, 9).SetChamp(ChampDImportation.PVT, 10)
                    .SetChamp(ChampDImportation.PA, 11).SetChamp(ChampDImportation.Rg, 12).SetChamp(ChampDImportation.MontantRg, 13)
                    .SetOption(OptionImportion.TypeEntVte, "e").SetOption(OptionImportion.TypeDebVte, "d").SetOption(OptionImportion.TypeDetVte, "l").SetOption(OptionImportion.TypeRegVte, "r")
                    .SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.TypeDate, TDate.YYYY_MM_DD)
                    .SetOption(OptionImportion.MagasinPolaris, TBool.True);
                Options?.Invoke(vte);
                TestDb.Exec($"INSERT INTO param_referencier (no_param_referencier, libelle, no_fournisseur, donneexml) VALUES ({No_Referencier}, 'ventes {u}', {f}, '{options.ToXml().Replace("'", "''")}');");
                Dossier = Path.Combine(Path.GetTempPath(), "polaris-ventes-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Dossier);
            }

            public string Entete(string Date = "2026-03-02") => $"e;{Code_Magasin};{Date};1";
            public static string Ticket(int Numero, string Client = "", string Nom = "") => $"d;;;;{Numero};{Client};{Nom}";
            public static string Ligne(string Ean, int Qte, decimal Pvu, decimal Pvt, decimal Pa = 0) => FormattableString.Invariant($"l;;;;;;;{Ean};{Qte};{Pvu};{Pvt};{Pa}");
            public static string Reglement(string Type, decimal Montant) => FormattableString.Invariant($"r;;;;;;;;;;;;{Type};{Montant}");

            public ralrifen_Systeme.Utilitaire.CronTache.CronTacheRunOutArgs Importer(RepEnvironment env, string Fichier, params string[] Lignes)
            {
                File.WriteAllText(Path.Combine(Dossier, Fichier), string.Join("\n", Lignes) + "\n");
                var args = new CronArgsImportation
                {
                    No_Param_Referencier = No_Referencier.ToString(),
                    URL = new VNWURL { Protocol = "file", Path = Dossier },
                    No_Sous_Famille = No_Sous_Famille.ToString(),
                    No_Vendeur = No_Vendeur.ToString(),
                };
                args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = TImp.Vente, TypeFile = Fichier });
                GestionTaches.EnregistrerArgs(env, "Importations", args.ToXml());
                return GestionTaches.Executer(env, "Importations");
            }

            public long Tickets() => Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM ligvte AS l JOIN entvte AS e USING (no_entvte) WHERE e.no_magasin = {No_Magasin}"));
            public object Valeur(string Sql) => TestDb.Scalar(Sql.Replace("@mag", No_Magasin.ToString()));
        }

        // M1: a sales file of a store's till: the sales day is created (filled by an import, ended
        // for the till), the two tickets are written with their lines (an article by its barcode
        // with its purchase price, a line without barcode under the task's sub-family), their
        // payments and VAT, the customer of the second ticket found by the code of his card;
        // each ticket keeps its tag (date-store-till-number); the store's stock of the article and
        // the customer's card take the sales; the file is recorded (MD5).
        [Fact]
        public void M1_Importations_HistoriqueDeVentes()
        {
            var env = Programme();
            var d = new Donnees();
            var res = d.Importer(env, "ventes-1.csv",
                d.Entete(),
                Donnees.Ticket(1), Donnees.Ligne(d.Ean, 2, 30, 60, 12.5m), Donnees.Ligne("", 1, 15, 15), Donnees.Reglement(d.Especes, 50), Donnees.Reglement(d.Carte, 25),
                Donnees.Ticket(2, d.CodeClient), Donnees.Ligne(d.Ean, 1, 30, 25), Donnees.Reglement(d.Carte, 25));
            Assert.False(res.IsError, res.Message);

            Assert.Equal(1L, Convert.ToInt64(d.Valeur("SELECT count(*) FROM entvte WHERE no_magasin = @mag AND caisse = 1 AND date_vte = '2026-03-02' AND importation AND terminee AND NOT stockfixe AND majcarte")));
            Assert.Equal(2L, d.Tickets());
            long t1 = Convert.ToInt64(d.Valeur($"SELECT no_ligvte FROM ligvte WHERE tag = '2026-03-02-{d.Code_Magasin}-1-16384'"));
            long t2 = Convert.ToInt64(d.Valeur($"SELECT no_ligvte FROM ligvte WHERE tag = '2026-03-02-{d.Code_Magasin}-1-32768'"));
            Assert.Equal(75m, Convert.ToDecimal(d.Valeur($"SELECT pvtttc FROM ligvte WHERE no_ligvte = {t1}")));
            Assert.Equal("ralrifen-Referencier", d.Valeur($"SELECT nomlogiciel FROM ligvte WHERE no_ligvte = {t1}"));
            Assert.Equal("2|60.0000|12.5000|T20;1|15.0000|0.0000|T20", d.Valeur($"SELECT string_agg(qt_vte || '|' || pvt::numeric(15,4) || '|' || COALESCE(pamp, 0)::numeric(15,4) || '|' || code_tva, ';' ORDER BY no_detvte) FROM detvte WHERE no_ligvte = {t1}"));
            Assert.Equal(d.No_Sous_Famille, Convert.ToInt64(d.Valeur($"SELECT no_sous_famille FROM detvte WHERE no_ligvte = {t1} AND no_critmod IS NULL")));
            Assert.Equal($"{d.Especes}|50.0000;{d.Carte}|25.0000", d.Valeur($"SELECT string_agg(type_reg || '|' || rg::numeric(15,4), ';' ORDER BY no_modreg) FROM modreg WHERE no_ligvte = {t1}"));
            Assert.Equal(12.5m, Convert.ToDecimal(d.Valeur($"SELECT sum(tva) FROM tvavte WHERE no_ligvte = {t1}")));
            Assert.Equal(d.No_Carte, Convert.ToInt64(d.Valeur($"SELECT no_carte FROM ligvte WHERE no_ligvte = {t2}")));
            Assert.Equal("1|1|25.0000|2026-03-02", d.Valeur($"SELECT n_passage || '|' || n_article || '|' || total_vente::numeric(15,4) || '|' || date_passage::date FROM carte WHERE no_carte = {d.No_Carte}"));
            Assert.Equal(-3L, Convert.ToInt64(d.Valeur("SELECT stock FROM article WHERE no_magasin = @mag")));
            Assert.Equal((int)StatutVte.Promo, Convert.ToInt32(d.Valeur($"SELECT statut FROM detvte WHERE no_ligvte = {t2}")));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM filecontrol WHERE type = {(long)TImp.Vente} AND size = {new FileInfo(Path.Combine(d.Dossier, "ventes-1.csv")).Length}")));
        }

        // A ticket already imported (its tag is found) is not written again when another file
        // brings it; the new ticket of that file joins the same sales day.
        [Fact]
        public void M1_Vente_TicketDejaImporte_Ignore()
        {
            var env = Programme();
            var d = new Donnees();
            Assert.False(d.Importer(env, "ventes-a.csv", d.Entete(), Donnees.Ticket(1), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Especes, 30)).IsError);

            var res = d.Importer(env, "ventes-b.csv", d.Entete(),
                Donnees.Ticket(1), Donnees.Ligne(d.Ean, 3, 30, 90), Donnees.Reglement(d.Especes, 90),
                Donnees.Ticket(2), Donnees.Ligne("", 1, 10, 10), Donnees.Reglement(d.Carte, 10));
            Assert.False(res.IsError, res.Message);
            Assert.Equal(2L, d.Tickets());
            Assert.Equal(1L, Convert.ToInt64(d.Valeur("SELECT count(DISTINCT no_entvte) FROM entvte WHERE no_magasin = @mag")));
            Assert.Equal(30m, Convert.ToDecimal(d.Valeur($"SELECT pvtttc FROM ligvte WHERE tag = '2026-03-02-{d.Code_Magasin}-1-16384'")));
        }

        // A ticket whose payments do not cover its lines is refused as the till refuses it (the
        // task ends in error); the other tickets of the file are written.
        [Fact]
        public void M1_Vente_TicketNonSolde_Refuse()
        {
            var env = Programme();
            var d = new Donnees();
            var res = d.Importer(env, "ventes-ns.csv", d.Entete(),
                Donnees.Ticket(1), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Especes, 20),
                Donnees.Ticket(2), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Especes, 30));
            Assert.True(res.IsError);
            Assert.Contains("Le débit n'est pas soldé", res.Message);
            Assert.Equal(1L, d.Tickets());
            Assert.Equal(0L, Convert.ToInt64(d.Valeur($"SELECT count(*) FROM ligvte WHERE tag = '2026-03-02-{d.Code_Magasin}-1-16384'")));
        }

        // Data recovery: the tickets are written as the file records them, an unbalanced one and
        // the payments beyond the lines (no change taken off) included; the options leave the
        // stock as it is and turn the loyalty cards' update off (the customer's card is not counted).
        [Fact]
        public void M1_Vente_Recuperation_StockFixe_SansCartes()
        {
            var env = Programme();
            var d = new Donnees(o => o.SetOption(OptionImportion.Recuperation, TBool.True).SetOption(OptionImportion.StockFixe, TBool.True)
                .SetOption(OptionImportion.MajCarteDisabled, TBool.True));
            var res = d.Importer(env, "ventes-rec.csv", d.Entete(),
                Donnees.Ticket(1), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Especes, 20),
                Donnees.Ticket(2, d.CodeClient), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Especes, 50));
            Assert.False(res.IsError, res.Message);
            Assert.Equal(2L, d.Tickets());
            Assert.Equal(0L, Convert.ToInt64(d.Valeur("SELECT count(*) FROM article WHERE no_magasin = @mag")));
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar($"SELECT COALESCE(n_passage, 0) FROM carte WHERE no_carte = {d.No_Carte}")));
            Assert.Equal(20m, Convert.ToDecimal(d.Valeur($"SELECT rg FROM modreg JOIN ligvte USING (no_ligvte) WHERE tag = '2026-03-02-{d.Code_Magasin}-1-16384'")));
            Assert.Equal(50m, Convert.ToDecimal(d.Valeur($"SELECT rg FROM modreg JOIN ligvte USING (no_ligvte) WHERE tag = '2026-03-02-{d.Code_Magasin}-1-32768'")));
            Assert.Equal(1L, Convert.ToInt64(d.Valeur("SELECT count(*) FROM entvte WHERE no_magasin = @mag AND stockfixe AND NOT majcarte")));
        }

        // A customer code no card has: the customer is created (his name, the store and day of
        // the sale, the default country, a card of the default kind with that code) and the
        // ticket is his.
        [Fact]
        public void M1_Vente_ClientInconnu_Cree()
        {
            var env = Programme();
            long pays = No(), type = No();
            TestDb.Exec($"INSERT INTO pays (no_pays, pays) VALUES ({pays}, 'France'); INSERT INTO typecarte (no_typecarte, libelle) VALUES ({type}, 'Fidélité');");
            ((ParamsValues)env.UserParams).SetValue("PaysDefaut", pays.ToString());
            ((ParamsValues)env.UserParams).SetValue("ParamsCarteDefaut", type.ToString());
            var d = new Donnees();
            string code = "8" + new Random().Next(10000000, 99999999), nom = "NOUVEAU" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            var res = d.Importer(env, "ventes-cli.csv", d.Entete(), Donnees.Ticket(1, code, nom), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Carte, 30));
            Assert.False(res.IsError, res.Message);

            long membre = Convert.ToInt64(TestDb.Scalar($"SELECT no_membre FROM membre WHERE nom = '{nom}'"));
            Assert.Equal($"{d.No_Magasin}|2026-03-02|{pays}", TestDb.Scalar($"SELECT f.no_magasin || '|' || f.date_create::date || '|' || a.no_pays FROM membre AS m JOIN familleclient AS f USING (no_familleclient) LEFT JOIN adresses AS a ON (a.no_adresses = f.no_adresses) WHERE m.no_membre = {membre}"));
            long carte = Convert.ToInt64(TestDb.Scalar($"SELECT c.no_carte FROM carte AS c JOIN codecarte AS cc USING (no_carte) JOIN code AS co USING (no_code) WHERE c.no_membre = {membre} AND co.code = '{code}' AND c.no_typecarte = {type}"));
            Assert.Equal(carte, Convert.ToInt64(d.Valeur("SELECT l.no_carte FROM ligvte AS l JOIN entvte AS e USING (no_entvte) WHERE e.no_magasin = @mag")));
        }

        // A store code that is not known: the file is in error and nothing is written.
        [Fact]
        public void M1_Vente_MagasinInconnu_RienEcrit()
        {
            var env = Programme();
            var d = new Donnees();
            long jours = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM entvte")), tickets = Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM ligvte"));
            var res = d.Importer(env, "ventes-mag.csv", "e;-7;2026-03-02;1", Donnees.Ticket(1), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement(d.Especes, 30));
            Assert.True(res.IsError);
            Assert.Contains("1 en erreur", res.Message);
            Assert.Contains("Le code magasin (-7) n'est pas défini", res.Message);
            Assert.Equal(jours, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM entvte")));
            Assert.Equal(tickets, Convert.ToInt64(TestDb.Scalar("SELECT count(*) FROM ligvte")));
        }

        // A payment of a kind that does not exist stops the import of the file (in error): its
        // ticket is not written.
        [Fact]
        public void M1_Vente_ModeReglementInconnu_Erreur()
        {
            var env = Programme();
            var d = new Donnees();
            var res = d.Importer(env, "ventes-reg.csv", d.Entete(), Donnees.Ticket(1), Donnees.Ligne(d.Ean, 1, 30, 30), Donnees.Reglement("zz" + d.Especes, 30));
            Assert.True(res.IsError);
            Assert.Contains("Mode de règlement inconnu : zz" + d.Especes, res.Message);
            Assert.Equal(0L, d.Tickets());
        }
    }
}
