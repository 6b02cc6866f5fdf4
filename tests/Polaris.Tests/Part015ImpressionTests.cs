using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GestionVte.Tactile;
using ImpressionDirect;
using piu_Ventes;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes, the devices of the sale screen: touch keypads read from
    /// clavierstactile, the customer display, the cheque printer, the free documents and the
    /// receipt of a closed sale (printers and display are files, stand-ins of their ports).
    /// </summary>
    public class Part015ImpressionTests
    {
        static ContexteMetier Contexte()
        {
            var env = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet()));
            return new ContexteMetier(new ProgressTraitment(), env);
        }

        static long K(int n) => 9450000000L + n * 16384L;

        static string NouveauPort()
        {
            string p = Path.Combine(Path.GetTempPath(), "polaris_s4per_" + Guid.NewGuid().ToString("N") + ".prn");
            File.WriteAllBytes(p, new byte[0]);
            return p;
        }

        /// <summary>What the port received (read sharing the file with a writer: the display writes from its own thread).</summary>
        static string Lu(string port)
        {
            using (var f = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var m = new MemoryStream())
            {
                f.CopyTo(m);
                return Encoding.GetEncoding(28591).GetString(m.ToArray());
            }
        }

        /// <summary>
        /// A keypad saved in clavierstactile is read back by its label as the screen's command
        /// "v" does, and the control lays its keys out on the grid: a key two cells wide makes
        /// the keypad three cells wide.
        /// </summary>
        [Fact]
        public void Clavier_Tactile_Lu_Par_Libelle_Et_Construit()
        {
            string libelle = "Clavier " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var xml = new ToucheTactilesXML { Taille = 50 };
            xml.Touches.Add(new ToucheTactiles.Touche { Libelle = "Croquettes|chat", Texte = "3760001~", Ligne = 0, Colonne = 0, Largeur = 2 });
            xml.Touches.Add(new ToucheTactiles.Touche { Libelle = "Total", Texte = "{F5}", Ligne = 1, Colonne = 2 });
            TestDb.Exec($"DELETE FROM clavierstactile WHERE no_clavierstactile = {K(1)}");
            TestDb.Exec($"INSERT INTO clavierstactile (no_clavierstactile, libelle, donnees) VALUES ({K(1)}, '{libelle}', '{xml.ToXml().Replace("'", "''")}')");

            ToucheTactilesXML lu = null;
            using (var ctx = Contexte())
                ctx.SQLReader(string.Format("SELECT donnees FROM clavierstactile WHERE libelle = '{0}'", libelle.Replace("'", "''")),
                    data => { lu = SerializableXml<ToucheTactilesXML>.LoadFromXML(data.DataReader.GetString(0)); });

            Assert.NotNull(lu);
            using (var f = new Form())
            {
                var clavier = new ControleTactile();
                f.Controls.Add(clavier);
                clavier.Build(lu.GetToucheTactiles(), lu.Taille, true);
                Assert.Equal(new System.Drawing.Size(150, 100), clavier.Size);
                Assert.Equal(2, clavier.Controls.Count);
                Assert.Equal("Croquettes\nchat", clavier.Controls[0].Text);
                Assert.Equal(new System.Drawing.Rectangle(100, 50, 50, 50), clavier.Controls[1].Bounds);
            }
            Assert.Equal("Croquettes chat 2kg", ToucheTactiles.RepSpeFormat("Croquettes|chat\r\n 2kg"));
        }

        /// <summary>
        /// A touch key types its text into the entry that has the focus (the sale's code box),
        /// the key itself never taking the focus: "12~" types 12 then Enter.
        /// </summary>
        [Fact]
        public void Touche_Tactile_Tape_Dans_La_Saisie()
        {
            using (var f = new Form())
            {
                var saisie = new TextBox { Location = new System.Drawing.Point(0, 0) };
                int entrees = 0;
                saisie.KeyDown += (s2, e2) => { if (e2.KeyCode == Keys.Enter) entrees++; };
                var clavier = new ControleTactile { Location = new System.Drawing.Point(0, 40) };
                f.Controls.Add(saisie);
                f.Controls.Add(clavier);
                clavier.Build(new ToucheTactiles(new[] { new ToucheTactiles.Touche { Libelle = "12", Texte = "12~" } }), 40, false);
                f.Show();
                f.Activate();
                saisie.Focus();
                Application.DoEvents();
                // A touch is a click on the key (OnClick: PerformClick leaves out unselectable buttons).
                typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(clavier.Controls[0], new object[] { EventArgs.Empty });
                for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(10); }
                Assert.Equal("12", saisie.Text);
                Assert.Equal(1, entrees);
                Assert.True(saisie.Focused);
            }
        }

        /// <summary>
        /// What the screen queues for the customer display (a line, then the total) reaches its
        /// port as two 20-character lines each, after the clear command (the euro sign in the
        /// display's code page).
        /// </summary>
        [Fact]
        public void Afficheur_Client_Montre_Ligne_Et_Total()
        {
            string port = NouveauPort();
            Port.TOptionPort ancien = ParamIDirect.OptionIDirect.PortAfficheur;
            ParamIDirect.OptionIDirect.PortAfficheur = port;
            try
            {
                var afficheur = ImpressionDirect.Afficheur.GestionAfficheur.AfficheurEnCours;
                afficheur.ModeVente = true;
                afficheur.QueueVente.Enqueue(new Port.Afficheur.DonneeVente { Text = "Croquettes chat", Qte = 2, Prix = 12.5m, PrixTotal = 25m, Symbole = "€" });
                afficheur.QueueVente.Enqueue(new Port.Afficheur.DonneeVente { Total = true, Text = "Total du debit", PrixTotal = 25m, RestTotal = 25m, Symbole = "EUR" });
                var sw = Stopwatch.StartNew();
                while (!Lu(port).Contains("Total du debit") && sw.ElapsedMilliseconds < 10000)
                    Thread.Sleep(50);
                string t = Lu(port);
                Assert.Contains("\x0C" + "Croquettes chat     " + " 2 x 12,50 = 25,00 \u00D5", t);
                Assert.Contains("\x0C" + "Total du debit      " + "           25,00 EUR", t);
                Assert.Equal(0, afficheur.QueueVente.Count);
            }
            finally
            {
                ParamIDirect.OptionIDirect.PortAfficheur = ancien;
            }
        }

        /// <summary>
        /// A cheque goes to the slip station of the cheque printer with its amount in figures and
        /// in French words, its payee, place and date; without a port nothing can be printed.
        /// </summary>
        [Fact]
        public void Cheque_Imprime_Montant_En_Lettres()
        {
            string port = NouveauPort();
            var option = new OptionCheque { Date = new DateTime(2031, 5, 2), Montant = 171.80m, OrdreCheque = "Aviaria", Ville = "Lille" };
            ImpressionCheque.ImprimerCheque(port, option);
            string t = Lu(port);
            Assert.Contains("\x1B\x63\x30\x04", t);
            Assert.Contains("**171,80**", t);
            Assert.Contains("cent soixante et onze euros et quatre-vingts centimes", t);
            Assert.Contains("Aviaria", t);
            Assert.Contains("Lille, le 02/05/2031", t);
            Assert.EndsWith("\x0C", t);
            Assert.Equal("quatre-vingt-dix-neuf euros", ImpressionCheque.MontantEnLettres(99m));
            Assert.ThrowsAny<InvalidOperationException>(() => ImpressionCheque.ImprimerCheque("", option));
        }

        /// <summary>
        /// A free document (the deferred-payment voucher) prints its tagged lines: centred, then
        /// bold from &lt;BOLD&gt; through the line closing it, then normal again; two copies are
        /// two cut tickets.
        /// </summary>
        [Fact]
        public void Document_Libre_Balises_Et_Copies()
        {
            var imp = new Ventes.Impression();
            imp.AjoutLigne("<CENTRE>BON DE PRESTATION");
            imp.AjoutLigne("<BOLD>Montant: 12,00");
            imp.AjoutLigne("payable</BOLD>");
            imp.AjoutLigne("Client : ____");
            string port = NouveauPort();
            imp.Imprimer(port, 2);
            string t = Lu(port);
            Assert.Contains("\x1B\x61\x01\x1B\x21\x00" + "BON DE PRESTATION\n", t);
            Assert.Contains("\x1B\x21\x08" + "Montant: 12,00\n", t);
            Assert.Contains("\x1B\x21\x08" + "payable\n", t);
            Assert.Contains("\x1B\x61\x00\x1B\x21\x00" + "Client : ____\n", t);
            Assert.Equal(2, t.Split(new[] { "\x1D\x56\x42\x00" }, StringSplitOptions.None).Length - 1);
            Assert.Equal("    BON DE PRESTATION", imp.GetTexte(25).Split('\n')[0].TrimEnd('\r'));
        }

        /// <summary>
        /// The receipt of a saved sale goes to the ticket port (PrintTicket, as PrintTicket of the
        /// screen calls it), and its text, without the printer's commands, is what is mailed.
        /// </summary>
        [Fact]
        public void Ticket_Vente_Imprime_Et_Texte()
        {
            long no = Vente(10);
            string port = NouveauPort();
            using (var ctx = Contexte())
            {
                var debit = MetierDebit.LoadFromLigVte(ctx, no);
                new PortImprimante(port).PrintTicket(ctx, debit, false, "Demande automatique", "", false);
                string texte = PortImprimante.TexteTicket(ctx, debit, false);
                Assert.Contains("BOUTIQUE S4PER", texte);
                Assert.Contains("TOTAL", texte);
                Assert.DoesNotContain("\x1B", texte);
            }
            string t = Lu(port);
            Assert.Contains("TOTAL", t);
            Assert.EndsWith("\x1D\x56\x42\x00", t);
        }

        /// <summary>
        /// The picture of a voucher's web address (the deferred-payment voucher of the sale's
        /// end) is printed only for the specific edition activated on the station (user parameter
        /// FRTS) and a receipt printer: its name, the QR code, no cut so that the voucher follows.
        /// </summary>
        [Fact]
        public void Image_Bon_Edition_Specifique()
        {
            string port = NouveauPort();
            PortImprimante ancien = ParamIDirect.OptionIDirect.PortTicket;
            try
            {
                var p = new ParamsValues(new ParamsSet());
                RepEnvironment.Current = new RepEnvironment(TestDb.Pool, p);
                using (var c = new LienSGBDM.ContexteFrontEnd(new ProgressTraitment()))
                {
                    Assert.Null(c.GetFRTSActived());
                    p.SetStored(new System.Collections.Generic.Dictionary<string, string> { ["FRTS"] = "Aviaria" });
                    LienSGBDM.FRTSActived frts = c.GetFRTSActived();
                    Assert.Equal("Aviaria", frts.Nom);

                    ParamIDirect.OptionIDirect.PortTicket = "";
                    Assert.Null(ImpressionDirect.Entier.GestionImpressionEntier.InitGestionImpressionEntier());
                    ParamIDirect.OptionIDirect.PortTicket = port;
                    double numimage = 0;
                    ImpressionDirect.Entier.GestionImpressionEntier.InitGestionImpressionEntier().AddPictureEcon(frts, ref numimage, "https://example.org/bon/42", false);
                    Assert.Equal(1, numimage);
                }
                string t = Lu(port);
                Assert.Contains("Aviaria\n", t);
                Assert.Contains("\x1D\x28\x6B\x1D\x00\x31\x50\x30https://example.org/bon/42", t);
                Assert.DoesNotContain("\x1D\x56\x42\x00", t);
            }
            finally
            {
                ParamIDirect.OptionIDirect.PortTicket = ancien;
            }
        }

        /// <summary>
        /// A receipt printer that does not answer (a network port nobody listens on): the print
        /// fails and the failure is in the NF525 trail as event 150.
        /// </summary>
        [Fact]
        public void Ticket_ImprimanteEnPanne_Audit150()
        {
            long no = Vente(30);
            RepGestionBase.PisteAuditNF525.Brancher(TestDb.Pool);
            using (var ctx = Contexte())
                Assert.ThrowsAny<Exception>(() => new PortImprimante("tcp://127.0.0.1:18169").PrintTicket(ctx, MetierDebit.LoadFromLigVte(ctx, no), false, "", "", false));
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE code = 150 AND descriptif LIKE '%{RepGestionBase.Signature.FormatNF525DocumentNoInterne(no)}%127.0.0.1:18169%'")));
        }

        /// <summary>A sale of these tests (keys n0+...): store, day at till 3, cashier, one line paid in cash.</summary>
        static long Vente(int n0)
        {
            for (int i = 0; i < 12; i++)
                foreach (string t in new[] { "societe", "pays", "magasin", "monnaies", "rev_entite", "entvte", "vendeur", "reglement", "ligvte", "detvte", "modreg", "tvavte" })
                    TestDb.Exec($"DELETE FROM {t} WHERE no_{t} = {K(n0 + i)}");
            TestDb.Exec($@"
INSERT INTO societe (no_societe, nom, siret, code_naf) VALUES ({K(n0)}, 'Aviaria SA', '12345678900012', '4776Z');
INSERT INTO pays (no_pays, pays, libelle) VALUES ({K(n0 + 1)}, 'France', 'France');
INSERT INTO monnaies (no_monnaies, nom, symbole) VALUES ({K(n0 + 2)}, 'Euro', '€');
INSERT INTO magasin (no_magasin, code_magasin, nom, adresse1, code_postal, ville, tel1, no_societe, no_pays, no_monnaies)
  VALUES ({K(n0 + 3)}, 945, 'Boutique S4per', '2 rue Faidherbe', '59000', 'Lille', '0320000001', {K(n0)}, {K(n0 + 1)}, {K(n0 + 2)});
INSERT INTO rev_entite (no_rev_entite, nom, adresse1, adresse2, adresse3, code_postal, ville, tel1, fax, mail1, pays, raisonsociale, siret, code_naf, tva_intra, no_societe, no_magasin)
  VALUES ({K(n0 + 4)}, 'Boutique S4per', '2 rue Faidherbe', '', '', '59000', 'Lille', '0320000001', '', '', 'France', 'Aviaria SA', '12345678900012', '4776Z', 'FR00123456780', {K(n0)}, {K(n0 + 3)});
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte) VALUES ({K(n0 + 5)}, {K(n0 + 3)}, 3, '2031-05-02');
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({K(n0 + 6)}, 14, 'Roux', 'Anne');
INSERT INTO reglement (no_reglement, libelle, libellecourt, flag) VALUES ({K(n0 + 7)}, 'Espèces', 'Espèces', 0);
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, ticket, heure, no_caissier, no_rev_entite, pvtht, pvtttc, libelle, signature)
  VALUES ({K(n0 + 10)}, {K(n0 + 5)}, 12, 1, '2031-05-02 11:00', {K(n0 + 6)}, {K(n0 + 4)}, 20.83, 25, '', E'v1\t20310502\tABCDEFGHIJKLMNOPQRSTUV');
INSERT INTO detvte (no_detvte, no_ligvte, code, qt_vte, pv, pvt, code_tva, statut, remiseartttc)
  VALUES ({K(n0 + 11)}, {K(n0 + 10)}, 'CROQ', 2, 12.5, 25, '1', 0, 0);
INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg, no_monnaies) VALUES ({K(n0 + 8)}, {K(n0 + 10)}, {K(n0 + 7)}, 25, {K(n0 + 2)});
INSERT INTO tvavte (no_tvavte, no_ligvte, code_tva, taxe1, tva, pvtht, pvtttc) VALUES ({K(n0 + 9)}, {K(n0 + 10)}, '1', 1.2, 4.17, 20.83, 25);");
            return K(n0 + 10);
        }
    }
}
