using System;
using System.IO;
using System.Text;
using ImpressionDirect;
using ImpressionDirect.SaisieBar;
using ImpressionDirect.Ticket;
using piu_Ventes;
using Port.Params;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>Part 009: direct printing drivers (the printer is a file, stand-in of the port).</summary>
    public class Part009Tests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet()));
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static string NouveauPort()
        {
            string p = Path.Combine(Path.GetTempPath(), "polaris_h12_" + Guid.NewGuid().ToString("N") + ".prn");
            File.WriteAllBytes(p, new byte[0]);
            return p;
        }

        static long K(int n) => 9000000000L + n * 16384L;

        /// <summary>
        /// One sale of this part's tests (keys n0+...): a store of its company with a legal entity
        /// for the receipt's header, a day at till 2, a cashier, two lines (a pullover sold by
        /// sub-family, a T-shirt on promotion), a cash payment, a loyalty discount and one VAT rate.
        /// </summary>
        static long Vente(int n0, int Ticket = 1, string Extra = "")
        {
            for (int i = 0; i < 20; i++)
                foreach (string t in new[] { "societe", "pays", "magasin", "monnaies", "rev_entite", "entvte", "vendeur", "reglement", "ligvte", "detvte", "modreg", "tvavte", "sous_famille", "duplicata", "si_entcdecli" })
                    TestDb.Exec($"DELETE FROM {t} WHERE no_{t} = {K(n0 + i)}");
            TestDb.Exec($@"
INSERT INTO societe (no_societe, nom, siret, code_naf) VALUES ({K(n0)}, 'Mode SA', '12345678900011', '4771Z');
INSERT INTO pays (no_pays, pays, libelle) VALUES ({K(n0 + 1)}, 'France', 'France');
INSERT INTO monnaies (no_monnaies, nom, symbole) VALUES ({K(n0 + 2)}, 'Euro', '€');
INSERT INTO magasin (no_magasin, code_magasin, nom, adresse1, code_postal, ville, tel1, no_societe, no_pays, no_monnaies)
  VALUES ({K(n0 + 3)}, 901, 'Boutique Lille', '1 rue Nationale', '59000', 'Lille', '0320000000', {K(n0)}, {K(n0 + 1)}, {K(n0 + 2)});
INSERT INTO rev_entite (no_rev_entite, nom, adresse1, adresse2, adresse3, code_postal, ville, tel1, fax, mail1, pays, raisonsociale, siret, code_naf, tva_intra, no_societe, no_magasin)
  VALUES ({K(n0 + 4)}, 'Boutique Lille', '1 rue Nationale', '', '', '59000', 'Lille', '0320000000', '', '', 'France', 'Mode SA', '12345678900011', '4771Z', 'FR00123456789', {K(n0)}, {K(n0 + 3)});
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte) VALUES ({K(n0 + 5)}, {K(n0 + 3)}, 2, '2031-05-02');
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({K(n0 + 6)}, 12, 'Morel', 'Jean');
INSERT INTO reglement (no_reglement, libelle, libellecourt, flag) VALUES ({K(n0 + 7)}, 'Espèces', 'Espèces', 0), ({K(n0 + 8)}, 'Remise fidélité', 'Remise fid.', {(int)RepCommon.ComportementReglement.Remise});
INSERT INTO sous_famille (no_sous_famille, libelle) VALUES ({K(n0 + 9)}, 'Pulls');
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, ticket, heure, no_caissier, no_rev_entite, pvtht, pvtttc, libelle, signature)
  VALUES ({K(n0 + 10)}, {K(n0 + 5)}, 37, {Ticket}, '2031-05-02 10:15', {K(n0 + 6)}, {K(n0 + 4)}, 41.67, 50, '', E'v1\t20310502\tABCDEFGHIJKLMNOPQRSTUV');
INSERT INTO detvte (no_detvte, no_ligvte, code, qt_vte, pv, pvt, code_tva, no_sous_famille, statut, remiseartttc)
  VALUES ({K(n0 + 11)}, {K(n0 + 10)}, 'PULL01', 2, 20, 40, '1', {K(n0 + 9)}, 0, 0), ({K(n0 + 12)}, {K(n0 + 10)}, 'TSH', 1, 20, 15, '1', {K(n0 + 9)}, 1, 5);
INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg, no_monnaies) VALUES ({K(n0 + 13)}, {K(n0 + 10)}, {K(n0 + 7)}, 50, {K(n0 + 2)}), ({K(n0 + 14)}, {K(n0 + 10)}, {K(n0 + 8)}, 5, {K(n0 + 2)});
INSERT INTO tvavte (no_tvavte, no_ligvte, code_tva, taxe1, tva, pvtht, pvtttc) VALUES ({K(n0 + 15)}, {K(n0 + 10)}, '1', 1.2, 8.33, 41.67, 50);
{Extra}");
            return K(n0 + 10);
        }

        static string Lu(string port) => Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(port));

        /// <summary>
        /// I1: the NF525 receipt of a saved sale goes to the Epson printer (a file): header of the
        /// sale's legal entity, ticket number, lines, discount, TOTAL, payments, VAT, NF525 key
        /// (characters 3, 7, 13, 19 of the signature), then the cut.
        /// </summary>
        [Fact]
        public void I1_TicketEpson_Print_TicketNF525()
        {
            long no = Vente(0);
            string port = NouveauPort();
            using (var ctx = Contexte())
            {
                IEditPort pilote = new TicketEpson { NomPort = port };
                pilote.Print(ctx, MetierDebit.LoadFromLigVte(ctx, no), false);
            }
            string t = Lu(port);
            Assert.Contains("BOUTIQUE LILLE", t);
            Assert.Contains("Siret : 12345678900011", t);
            Assert.Contains("TICKET" + RepGestionBase.Signature.FormatNF525DocumentTicket(no) + " VTE J20310502M901C2D0000000037", t);
            Assert.Contains("Remise fid.", t);
            Assert.Contains("TOTAL", t);
            Assert.Contains("Esp\u008Aces", t);
            Assert.Contains("Nb Articles : 3", t);
            Assert.Contains("(NF525) CGMS", t);
            Assert.DoesNotContain("Duplicata", t);
            Assert.EndsWith("\x1D\x56\x42\x00", t);
        }

        /// <summary>A receipt printed again says it is a duplicate, with the key of the last duplicate's signature and its version.</summary>
        [Fact]
        public void I1_TicketEpson_Duplicata()
        {
            long no = Vente(20, 3, $"INSERT INTO duplicata (no_duplicata, no_ligvte, ticket, signature, version) VALUES ({K(36)}, {K(30)}, 2, E'v1\\t20310503\\tZYXWVUTSRQPONMLKJIHGF', {(2L << 48) + (3L << 32)});");
            string port = NouveauPort();
            using (var ctx = Contexte())
                new TicketEpson { NomPort = port }.Print(ctx, MetierDebit.LoadFromLigVte(ctx, no), false);
            string t = Lu(port);
            Assert.Contains("Duplicata Nb : 2", t);
            Assert.Contains("XTNH V 2.3.0.0", t);
        }

        /// <summary>Without prices the receipt keeps its lines and NF525 line but prints no amount, total or VAT.</summary>
        [Fact]
        public void I1_TicketEpson_SansPrix()
        {
            long no = Vente(60);
            string port = NouveauPort();
            using (var ctx = Contexte())
                new TicketEpson { NomPort = port }.Print(ctx, MetierDebit.LoadFromLigVte(ctx, no), true);
            string t = Lu(port);
            Assert.Contains("PULL01", t);
            Assert.Contains("(NF525) CGMS", t);
            Assert.DoesNotContain("TOTAL", t);
            Assert.DoesNotContain("TVA  1", t);
        }

        /// <summary>
        /// I1 failure: a payment names a customer order that cannot be read; the print stops, the
        /// NF525 audit trail gets event 150 (printer unavailable) for the ticket, and the error
        /// reaches the caller.
        /// </summary>
        [Fact]
        public void I1_TicketEpson_Echec_AuditNF525()
        {
            long no = Vente(80, 1, $"UPDATE modreg SET no_si_entcdecli = {K(99)} WHERE no_modreg = {K(93)};");
            PisteAuditNF525.Brancher(TestDb.Pool);
            string desc = "Erreur impression ticket " + Signature.FormatNF525DocumentNoInterne(no);
            long avant = Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE code = 150 AND descriptif LIKE '{desc}%'"));
            using (var ctx = Contexte())
            {
                var d = MetierDebit.LoadFromLigVte(ctx, no);
                Assert.ThrowsAny<Exception>(() => new TicketEpson { NomPort = NouveauPort() }.Print(ctx, d, false));
            }
            Assert.Equal(avant + 1, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE code = 150 AND descriptif LIKE '{desc}%'")));
        }

        /// <summary>
        /// Lines grouped by RFS: headings in order of the label, and a subtotal before the articles
        /// returned (second edit group, under their own heading) and after them.
        /// </summary>
        [Fact]
        public void I1_TicketEpson_RegroupementRFS_SousTotal()
        {
            long no = Vente(140, 1, $@"INSERT INTO sous_famille (no_sous_famille, libelle) VALUES ({K(156)}, 'Chemises');
INSERT INTO detvte (no_detvte, no_ligvte, code, qt_vte, pv, pvt, code_tva, no_sous_famille) VALUES ({K(157)}, {K(150)}, 'CHEM', 1, 30, 30, '1', {K(156)}), ({K(158)}, {K(150)}, 'RET', -1, 10, -10, '1', {K(156)});");
            string port = NouveauPort();
            var avant = ParamIDirect.OptionIDirect.TypeRegroupement;
            ParamIDirect.OptionIDirect.TypeRegroupement = TypeRegroupementTicket.RFS;
            try
            {
                using (var ctx = Contexte())
                    new TicketEpson { NomPort = port }.Print(ctx, MetierDebit.LoadFromLigVte(ctx, no), false);
            }
            finally
            {
                ParamIDirect.OptionIDirect.TypeRegroupement = avant;
            }
            string t = Lu(port);
            int chemises = t.IndexOf("Chemises\n"), pulls = t.IndexOf("Pulls\n");
            Assert.True(chemises > 0 && pulls > chemises, t);
            int st1 = t.IndexOf("sous TOTAL"), ret = t.IndexOf("x RET");
            Assert.True(st1 > pulls && ret > st1, t);
            Assert.True(t.IndexOf("sous TOTAL", ret) > ret, t);
        }

        /// <summary>
        /// A payment on a customer order prints the order's code; a payment by prepaid card prints
        /// the balance left on the card.
        /// </summary>
        [Fact]
        public void I1_TicketEpson_CommandeEtCartePrepayee()
        {
            TestDb.Exec($"DELETE FROM cp_carte WHERE no_cp_carte = {K(177)}; INSERT INTO cp_carte (no_cp_carte, code, valeur) VALUES ({K(177)}, 'CP0001', 12.5);");
            long no = Vente(160, 1, $@"INSERT INTO si_entcdecli (no_si_entcdecli, typecommande, code_cde, no_magasin) VALUES ({K(176)}, {(int)piu_Ventes.CdeClient.MetierCdeClient.TypeCdeClient.Commande}, 42, {K(163)});
UPDATE modreg SET no_si_entcdecli = {K(176)}, no_cp_carte = {K(177)} WHERE no_modreg = {K(173)};");
            string port = NouveauPort();
            using (var ctx = Contexte())
                new TicketEpson { NomPort = port }.Print(ctx, MetierDebit.LoadFromLigVte(ctx, no), false);
            string t = Lu(port);
            Assert.Contains("Code de commande : 901-000042", t);
            Assert.Contains("[CP0001]", t);
            Assert.Contains("12,50", t);
        }

        /// <summary>A printer port that is not set is refused before anything is read or written.</summary>
        [Fact]
        public void I1_TicketEpson_PortAbsent()
        {
            long no = Vente(100);
            using (var ctx = Contexte())
            {
                var d = MetierDebit.LoadFromLigVte(ctx, no);
                Assert.Throws<logger.UEG_Exception>(() => new TicketEpson { NomPort = "/nonexistent_dir_prn/ticket.prn" }.Print(ctx, d, false));
            }
        }

        /// <summary>The header of a store (the variant used outside sales) comes from magasin, its country and company.</summary>
        [Fact]
        public void I1_DebutTicket_Magasin()
        {
            Vente(120);
            var p = new TicketEpson { NomPort = NouveauPort() };
            using (var ctx = Contexte())
                TicketEpson.DebutTicket(ctx, p, K(123).ToString());
            string t = Encoding.GetEncoding(28591).GetString(new System.Collections.Generic.List<byte>(p.Sortie).ToArray());
            Assert.StartsWith("\x1B\x40", t);
            Assert.Contains("BOUTIQUE LILLE", t);
            Assert.Contains("59000 Lille", t);
            Assert.Contains("Siret : 12345678900011 Code NAF : 4771Z", t);
        }

        /// <summary>
        /// I3: the barcode-capture summary driver takes its options and prints nothing, its
        /// _Print being empty in the first commit.
        /// </summary>
        [Fact]
        public void I3_EditSaisieBarreWeb_Print_NePrintRien()
        {
            string port = NouveauPort();
            var pilote = new EditSaisieBarreWeb { NomPort = port };
            using (var ctx = Contexte())
            {
                IEditPort edit = pilote;
                edit.Print(ctx, new OptionSaisieBarre(ctx.UserParams, "16384"));
            }
            Assert.Empty(pilote.Sortie);
            Assert.Equal(0, new FileInfo(port).Length);
        }

        /// <summary>A driver given data of another kind refuses it.</summary>
        [Fact]
        public void I3_EditSaisieBarreWeb_AutresDonnees_Refusees()
        {
            using (var ctx = Contexte())
                Assert.Throws<InvalidCastException>(() => new EditSaisieBarreWeb().Print(ctx, "16384"));
        }
    }
}
