using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Polaris;
using RepGestionBase;
using TemplateObjet.API;
using VegaControl;
using Ventes;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes, job V3: the sale screen opened from the menu entry "Ventes|Caisse"
    /// (PluginVentes -> OVentesNF525.PluginRun -> StandardVentesNF525), on the program started as
    /// Program.Main starts it: the window opens on today's day of the station's till.
    /// </summary>
    [Collection("Part001")]
    public class Part015CaisseTests
    {
        static void Demarrer()
        {
            Reglages r = Reglages.Load();
            Demarrage.Connecter(r);
            Demarrage.ChargerUtilisateur("admin");
            Demarrage.ChargerPlugins(r, delegate (string nom) { });
            EnvironnementProgramme.Preparer(Demarrage.Pool);
        }

        static long No() => Convert.ToInt64(TestDb.Scalar("SELECT nextval('polaris_no')"));

        /// <summary>Types a text into a box of the screen and presses Tab there, as the cashier does.</summary>
        static void Tape(Form f, Control c, string texte)
        {
            f.ActiveControl = c;
            c.Text = texte;
            if (!(bool)Part002Tests.Appel(c, "ProcessDialogKey", Keys.Tab))
                Part002Tests.Appel(f, "ProcessDialogKey", Keys.Tab);
            Part002Tests.WaitFor(() => f.UseWaitCursor, b => !b);
            Application.DoEvents();
        }

        // V3/V5 from the menu entry, keys into the screen: the first debit of the day starts;
        // two articles, a quantity code (*3), a voucher and a card payment by code (*gc..:35)
        // are entered; a wrong code and an FT of an unbalanced debit are refused; paid in cash
        // with change, FT saves the sale (lines, payments, VAT, voucher taken back) and the
        // receipt with the drawer pulse goes to the printer port.
        [Fact]
        public void V3_V5_Caisse_VenteAuClavierJusquauTicket()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6);
            long gt = No(), tx = No(), m = No(), cm1 = No(), cm2 = No(), lt = No(), c1 = No(), c2 = No(), cb = No(), bon = No();
            int vendeur = new Random().Next(1000, 9000);
            string ean1 = Ean13.CalculEan("33" + new Random().Next(100000000, 999999999).ToString() + "1"), ean2 = Ean13.CalculEan(ean1.Substring(0, 11) + "2"), eanBon = Ean13.CalculEan(ean1.Substring(0, 11) + "3");
            int flagAvoir = (int)RepCommon.ComportementReglement.ReglAvoirClientEmis | 1;
            TestDb.Exec($@"
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES (nextval('polaris_no'), {vendeur}, 'Morel', 'Jean');
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES (nextval('polaris_no'), 'e{u}', 'Espèces', 'Espèces', {(int)RepCommon.ComportementReglement.Defaut}),
  (nextval('polaris_no'), 'c{u}', 'Carte', 'CB', {(int)RepCommon.ComportementReglement.Carte});
INSERT INTO reglement (no_reglement, type_reg, libelle, flag) SELECT nextval('polaris_no'), 'av', 'Avoir', {flagAvoir} WHERE NOT EXISTS (SELECT 1 FROM reglement WHERE flag = {flagAvoir} AND quarantaine = 0);
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'jupe', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm1}, {m}, 'bleu', 0), ({cm2}, {m}, 'rouge', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T40', 0);
INSERT INTO code (no_code, code, type) VALUES ({c1}, '{ean1}', 0), ({c2}, '{ean2}', 0), ({cb}, '{eanBon}', {(int)RepCommon.TTypeDeCode.CodeBonClient});
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c1}, {cm1}, {lt}), (nextval('polaris_no'), {c2}, {cm2}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cm1}, 30), (nextval('polaris_no'), {cm2}, 25);
INSERT INTO bon (no_bon, type_bon, montant, date_validite, pluscher, seuil, no_code, no_monnaies, quarantaine) VALUES ({bon}, {(int)TemplateObjet.ParamsControl.TypeParametre.TType_Bon.BonAvoir}, 10, now() + interval '1 month', false, 0, {cb}, 16384, 0);");
            long magasin = RepEnvironment.Current.NoMagasin;
            long attendu = Convert.ToInt64(TestDb.Scalar($"SELECT COALESCE(max(n_debit), 0) + 1 FROM ligvte WHERE no_entvte IN (SELECT no_entvte FROM entvte WHERE no_magasin = {magasin} AND date_vte::date = current_date)"));
            string port = System.IO.Path.GetTempFileName();
            var avant = ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket;
            ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = port;
            var messages = new List<string>();
            try
            {
                Caisse(messages, fenetre =>
                {
                    var w = (IVentesNF525)fenetre;
                    Assert.Equal(attendu, w.ValeurNDebit);
                    Tape(fenetre, w.ControlNDebit, attendu.ToString());
                    Tape(fenetre, w.ControlCaissier, vendeur.ToString());
                    Assert.True(w.ControlRecherche.Focused); // the Tab that started the debit leaves the focus in the box
                    foreach (string code in new[] { ean1, "*3", ean2, eanBon })
                    {
                        Tape(fenetre, w.ControlRecherche, code);
                        Assert.True(w.ControlRecherche.Focused, code); // the next code goes into the box too
                    }
                    Tape(fenetre, w.ControlRecherche, $"*gc{u}:35");
                    Assert.Equal(2, w.ListReglement.Items.Count);
                    Tape(fenetre, w.ControlRecherche, "ZZZ999");
                    Assert.Equal(System.Drawing.Color.MistyRose, w.ControlRecherche.BackColor);
                    Tape(fenetre, w.ControlRecherche, "FT");
                    Part002Tests.WaitFor(() => messages.Count, n => n > 0);
                    Assert.Contains("Le débit n'est pas soldé", string.Join(" / ", messages));
                    Tape(fenetre, w.ControlRecherche, $"*ge{u}:80");
                    Tape(fenetre, w.ControlRecherche, "FT");
                    Assert.Equal(attendu + 1, Part002Tests.WaitFor(() => w.ValeurNDebit, n => n == attendu + 1));
                    // The next debit recalls the cashier by his name, selected: his code typed replaces it.
                    Tape(fenetre, w.ControlNDebit, (attendu + 1).ToString());
                    Assert.Equal("Morel Jean", Part002Tests.WaitFor(() => w.ControlCaissier.SelectedText, t => t != ""));
                    w.ControlCaissier.SelectedText = vendeur.ToString();
                    Tape(fenetre, w.ControlCaissier, w.ControlCaissier.Text);
                    Assert.True(w.ControlRecherche.Enabled);
                });
            }
            finally
            {
                ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = avant;
            }
            long no = Convert.ToInt64(TestDb.Scalar($"SELECT no_ligvte FROM ligvte l JOIN modreg r USING (no_ligvte) WHERE r.type_reg = 'c{u}'"));
            Assert.Equal("115|false|1", TestDb.Scalar($"SELECT pvtttc::int || '|' || enattente || '|' || ticket FROM ligvte WHERE no_ligvte = {no}"));
            Assert.Equal("1x25,3x90", TestDb.Scalar($"SELECT string_agg(qt_vte || 'x' || pvt::int, ',' ORDER BY pvt) FROM detvte WHERE no_ligvte = {no}"));
            Assert.Equal($"10,35,70|{bon}", TestDb.Scalar($"SELECT string_agg(rg::int::text, ',' ORDER BY rg) || '|' || max(no_bon) FROM modreg WHERE no_ligvte = {no}"));
            Assert.Equal("1.20|19.17", TestDb.Scalar($"SELECT round(taxe1, 2) || '|' || round(tva, 2) FROM tvavte WHERE no_ligvte = {no}"));
            Assert.NotNull(TestDb.Scalar($"SELECT date_retour FROM bon WHERE no_bon = {bon}"));
            string ticket = System.Text.Encoding.GetEncoding(28591).GetString(System.IO.File.ReadAllBytes(port));
            Assert.StartsWith("\x1Bp", ticket);
            Assert.Contains("3 x " + ean1, ticket);
            Assert.Contains("115,00", ticket);
            Assert.Contains(" 20,00 ", ticket);
        }

        // An unknown cashier code then Tab leaves the focus in the cashier box, so the
        // right code typed next, then Tab, starts the debit.
        [Fact]
        public void V3_CaissierInconnu_LaCaseGardeLeFocus()
        {
            Demarrer();
            int vendeur = new Random().Next(1000, 9000);
            TestDb.Exec($"INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES (nextval('polaris_no'), {vendeur}, 'Caissier')");
            Caisse(new List<string>(), fenetre =>
            {
                var w = (IVentesNF525)fenetre;
                Tape(fenetre, w.ControlNDebit, w.ValeurNDebit.ToString());
                Tape(fenetre, w.ControlCaissier, "99");
                Assert.True(w.ControlCaissier.Focused);
                Tape(fenetre, w.ControlCaissier, vendeur.ToString());
                Assert.True(w.ControlRecherche.Focused);
            });
        }

        // A line discounted by *%10 on the screen is saved with its discount (detvte, tvavte)
        // and the receipt, printed from the sale read back, shows it.
        [Fact]
        public void V3_RemiseLigne_EnregistreeEtImprimee()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6), ean = Article(u), port = System.IO.Path.GetTempFileName();
            var avant = ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket;
            ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = port;
            try
            {
                Caisse(new List<string>(), fenetre =>
                {
                    var w = (IVentesNF525)fenetre;
                    Vente(fenetre);
                    foreach (string code in new[] { ean, "*%10", $"*ge{u}:27" })
                        Tape(fenetre, w.ControlRecherche, code);
                    long debit = w.ValeurNDebit;
                    Tape(fenetre, w.ControlRecherche, "FT");
                    Part002Tests.WaitFor(() => w.ValeurNDebit, n => n != debit);
                });
            }
            finally
            {
                ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = avant;
            }
            long no = Convert.ToInt64(TestDb.Scalar($"SELECT no_ligvte FROM modreg WHERE type_reg = 'e{u}'"));
            Assert.Equal("3.00|2.50|3.00|2.50", TestDb.Scalar($"SELECT d.remiseartttc::numeric(9,2) || '|' || d.remiseartht::numeric(9,2) || '|' || t.remiseartttc::numeric(9,2) || '|' || t.remiseartht::numeric(9,2) FROM detvte d JOIN tvavte t USING (no_ligvte) WHERE no_ligvte = {no}"));
            string ticket = System.Text.Encoding.GetEncoding(28591).GetString(System.IO.File.ReadAllBytes(port));
            Assert.Contains("Solde -3,00", ticket);
            Assert.Contains("Rem TTC : 3,00", ticket);
        }

        // After two articles, *3 and a discount act on the line just rung up (the
        // second); the total row of the lines shows the net total; a payment of a given amount
        // takes cents, typed with a comma or a dot.
        [Fact]
        public void V3_CodesSurLaDerniereLigne_TotalNet_ReglementAvecCentimes()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6), ean1 = Article(u), ean2 = Article(u.Substring(1) + "x");
            Caisse(new List<string>(), fenetre =>
            {
                var w = (IVentesNF525)fenetre;
                Vente(fenetre);
                foreach (string code in new[] { ean1, ean2, "*3", "*%10", $"*ge{u}:24,63", $"*ge{u}:24.63" })
                    Tape(fenetre, w.ControlRecherche, code);
                var l = w.ListDetvte;
                Assert.Equal("1x30,3x81", string.Join(",", l.Liste.Select(d => d.QT_Vte + "x" + d.PVT.ToString("0"))));
                Assert.Equal(111m, l.donneeTotal.data[l.PVT.Index].Decimal);
                Assert.Equal(new[] { 24.63m, 24.63m }, w.ListReglement.Liste.Select(r => r.Rg));
            });
        }

        // An error raised by a key of the screen (FT on an article that two
        // ticket services claim) is shown as the program's other errors and the screen goes on
        // with its debit (the errors seen where Program.Main's handler gets them); Mono's message
        // loop hands the key to the box (PreProcessMessage) outside its error handler.
        [Fact]
        public void V3_ErreurSurUneTouche_MontreeLaVenteGardee()
        {
            Demarrer();
            long m = No(), cm = No(), lt = No(), c = No();
            string ean = Ean13.CalculEan("34" + new Random().Next(100000000, 999999999).ToString() + "1");
            TestDb.Exec($@"
INSERT INTO modele (no_modele, code_modele, libelle, quarantaine) VALUES ({m}, 'M{m}', 'retouche', 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm}, {m}, 'ourlet', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'TU', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cm}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cm}, 12);
INSERT INTO ts_params (no_ts_params, libelle, no_critmod) VALUES (nextval('polaris_no'), 'ourlet', {cm}), (nextval('polaris_no'), 'ourlet bis', {cm});");
            var messages = new List<string>();
            System.Threading.ThreadExceptionEventHandler vu = (s, e) => messages.Add(e.Exception.Message);
            Application.ThreadException += vu;
            try
            {
                Caisse(messages, fenetre =>
                {
                    var o = Vente(fenetre);
                    var w = (IVentesNF525)fenetre;
                    Tape(fenetre, w.ControlRecherche, ean);
                    w.ControlRecherche.Text = "FT";
                    var tab = Message.Create(w.ControlRecherche.Handle, 0x100, (IntPtr)Keys.Tab, IntPtr.Zero);
                    Assert.True(w.ControlRecherche.PreProcessMessage(ref tab));
                    Assert.Contains(messages, t => t.Contains(cm.ToString()));
                    Assert.Single(((piu_Ventes.MetierDebit)Part002Tests.Champ(o, "_MetierDebit")).GetDetVtes());
                });
            }
            finally
            {
                Application.ThreadException -= vu;
                TestDb.Exec($"UPDATE ts_params SET quarantaine = 1 WHERE no_critmod = {cm}");
            }
        }

        // V5 from the screen, a receipt printer that does not answer: FT saves the sale, the drawer's
        // pulse fails without stopping the receipt, whose failure is shown once and written to the
        // NF525 trail (event 150), and the next debit is offered.
        [Fact]
        public void V5_ImprimanteEnPanne_Audit150_DebitSuivant()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6), ean = Article(u);
            var avant = ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket;
            ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = "tcp://127.0.0.1:18169";
            var messages = new List<string>();
            try
            {
                Caisse(messages, fenetre =>
                {
                    var w = (IVentesNF525)fenetre;
                    Vente(fenetre);
                    long debit = w.ValeurNDebit;
                    foreach (string code in new[] { ean, $"*ge{u}:30", "FT" })
                        Tape(fenetre, w.ControlRecherche, code);
                    Assert.Equal(debit + 1, Part002Tests.WaitFor(() => w.ValeurNDebit, n => n == debit + 1));
                });
            }
            finally
            {
                ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = avant;
            }
            long no = Convert.ToInt64(TestDb.Scalar($"SELECT no_ligvte FROM modreg WHERE type_reg = 'e{u}'"));
            Assert.Single(messages);
            Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM audit_nf525 WHERE code = 150 AND descriptif LIKE '%{RepGestionBase.Signature.FormatNF525DocumentNoInterne(no)}%'")));
        }

        // V11 from the screen: an unsold prepaid card of a kind that gives the holder
        // (donnerutilisateur) scanned opens its information dialog; its first and last day, OK'd,
        // stay on the card, which FT sells. "Carte attribuée au client" unticked on a
        // debit with a customer, the card sold has no holder.
        [Fact]
        public void V11_CartePrePayeeDonnerUtilisateur_DialogueEtInfosGardees()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6), ean = Article(u), codeCarte = "9" + new Random().Next(10000000, 99999999), codeClient = "8" + codeCarte.Substring(1);
            long param = No(), carte = No(), code = No(), membre = No(), carteClient = No(), cc = No();
            TestDb.Exec($@"
INSERT INTO cp_param (no_cp_param, libelle, donnerutilisateur, no_critmod) SELECT {param}, 'Carte cadeau', true, cc.no_critmod FROM critcode cc JOIN code c USING (no_code) WHERE c.code = '{ean}';
INSERT INTO code (no_code, code, type) VALUES ({code}, '{codeCarte}', {RepCommon.ConditionCode.CodeCarteInterne}), ({cc}, '{codeClient}', {RepCommon.ConditionCode.CodeCarteClient});
INSERT INTO cp_carte (no_cp_carte, no_cp_param, no_code, valeur, vendue, date_depart) VALUES ({carte}, {param}, {code}, 30, false, '2000-01-01');
INSERT INTO membre (no_membre, nom, prenom, quarantaine) VALUES ({membre}, 'DURAND', 'Anne', 0);
INSERT INTO carte (no_carte, no_membre, date_emit, quarantaine) VALUES ({carteClient}, {membre}, '2020-01-01', 0);
INSERT INTO codecarte (no_codecarte, no_carte, no_code) VALUES (nextval('polaris_no'), {carteClient}, {cc});");
            var messages = new List<string>();
            Caisse(messages, fenetre =>
            {
                var w = (IVentesNF525)fenetre;
                var o = Vente(fenetre);
                Tape(fenetre, w.ControlRecherche, codeClient);
                Assert.True(Part002Tests.WaitFor(() => ((piu_Ventes.MetierDebit)Part002Tests.Champ(o, "_MetierDebit")).IsMembre(), v => v));
                Tape(fenetre, w.ControlRecherche, codeCarte);
                var info = Part002Tests.WaitFor(() => Application.OpenForms.OfType<Ventes.GestionVente.AddInfoCarteNF525>().FirstOrDefault(), f => f != null, 3000);
                Assert.True(info != null, string.Join(" / ", messages));
                ((CheckBox)Part002Tests.Champ(info, "vClient")).Checked = false;
                ((CheckBox)Part002Tests.Champ(info, "vAvecFin")).Checked = true;
                ((DateTimePicker)Part002Tests.Champ(info, "vFin")).Value = DateTime.Today.AddYears(1);
                ((Button)info.AcceptButton).PerformClick();
                long debit = w.ValeurNDebit;
                foreach (string s in new[] { $"*ge{u}:30", "FT" })
                    Tape(fenetre, w.ControlRecherche, s);
                Part002Tests.WaitFor(() => w.ValeurNDebit, n => n == debit + 1);
            });
            Assert.Equal($"true|30|{DateTime.Today:yyyy-MM-dd}|{DateTime.Today.AddYears(1):yyyy-MM-dd}|",
                TestDb.Scalar($"SELECT vendue::text || '|' || valeur::int || '|' || date_depart::date || '|' || date_validite::date || '|' || COALESCE(no_membre::text, '') FROM cp_carte WHERE no_cp_carte = {carte}"));
        }

        // V6: a member with two live cards; the code of one read at the till opens "Choix
        // de la carte client", whose column "Carte" shows each card's code (newest card first).
        [Fact]
        public void V6_ChoixDeLaCarteClient_CodesDesCartes()
        {
            Demarrer();
            string c1 = "81" + new Random().Next(10000000, 99999999), c2 = "82" + c1.Substring(2);
            long membre = No(), k1 = No(), k2 = No(), n1 = No(), n2 = No();
            TestDb.Exec($@"
INSERT INTO membre (no_membre, nom, prenom, quarantaine) VALUES ({membre}, 'DURAND', 'Anne', 0);
INSERT INTO carte (no_carte, no_membre, date_emit, quarantaine) VALUES ({k1}, {membre}, '2020-01-01', 0), ({k2}, {membre}, '2021-01-01', 0);
INSERT INTO code (no_code, code, type) VALUES ({n1}, '{c1}', {RepCommon.ConditionCode.CodeCarteClient}), ({n2}, '{c2}', {RepCommon.ConditionCode.CodeCarteClient});
INSERT INTO codecarte (no_codecarte, no_carte, no_code) VALUES (nextval('polaris_no'), {k1}, {n1}), (nextval('polaris_no'), {k2}, {n2});");
            Caisse(new List<string>(), fenetre =>
            {
                Vente(fenetre);
                Tape(fenetre, ((IVentesNF525)fenetre).ControlRecherche, c1);
                var choix = Part002Tests.WaitFor(() => Application.OpenForms.OfType<Ventes.GestionVente.AmbiguiteCarteNF525>().FirstOrDefault(), f => f != null, 3000);
                Assert.Equal(new[] { c2, c1 }, ((ListView)Part002Tests.Champ(choix, "vListe")).Items.Cast<ListViewItem>().Select(i => i.Text));
            });
        }

        /// <summary>
        /// Opens the sale screen from its menu entry and runs Corps on it; message boxes are
        /// closed (their texts kept in Messages).
        /// </summary>
        static void Caisse(List<string> Messages, Action<Form> Corps)
        {
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
                        Messages.Add(Convert.ToString(Part002Tests.Champ(f, "msgbox_text")));
                        f.Close();
                    }
            };
            t.Start();
            var entree = new PluginVentes().Entries.OfType<PluginVentes.CaissePluginEntry>().Single();
            Form fenetre = null;
            try
            {
                fenetre = entree.Open(null);
                Part002Tests.WaitFor(() => fenetre?.Visible ?? false, v => v);
                Corps(fenetre);
            }
            finally
            {
                t.Stop();
                if (fenetre != null && !fenetre.IsDisposed) fenetre.Dispose();
            }
        }

        /// <summary>A key of the sale screen, as the window hands it to the screen (ProcessCmdKey).</summary>
        static void Touche(Form Fenetre, Keys Touche) =>
            Fenetre.GetType().GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Fenetre, new object[] { new Message(), Touche });

        /// <summary>The client panel the key opened (its window shown), or fails.</summary>
        static Clients.ClientsModif PanneauClient() =>
            (Clients.ClientsModif)Part002Tests.WaitFor(() => Application.OpenForms.OfType<TemplateRecord.RecordMetier.RecordWindow>().FirstOrDefault(f => f.Visible), f => f != null)?.GetContain()
            ?? throw new Xunit.Sdk.XunitException("pas de fiche client");

        static void Saisir(Control Panneau, string Nom, string Texte) => Panneau.Controls.Find(Nom, true).Single().Text = Texte;

        // Client panel: F3 on a sale without a member creates a client (family, address, card of
        // the default type; "Mme" gives the sex, the first name a capital, the family his name) that
        // becomes the sale's client; F4 on it opens him and saves a change.
        [Fact]
        public void V3_F3NouveauClient_F4Modification()
        {
            Demarrer();
            string nom = "CLI" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
            Caisse(new List<string>(), fenetre =>
            {
                var o = Vente(fenetre);
                Touche(fenetre, Keys.F3);
                var p = PanneauClient();
                Saisir(p, "vTextBoxIdent", "Mme");
                Saisir(p, "vTextBoxNom", nom);
                Saisir(p, "vTextBoxPrenom", "léa");
                Saisir(p, "vTextBoxAdresse1", "3 rue des Lilas");
                Saisir(p, "vTextBoxCodePostal", "59000");
                Saisir(p, "vTextBoxVille", "Lille");
                Saisir(p, "vTextBoxEMail", "lea@exemple.fr");
                p.Valider();
                Assert.True(p.GetIfRecordValidated());
                long no = Convert.ToInt64(p.GetActiveReference());
                Assert.Equal($"Léa|Lille|59000|16384|2|{nom} Léa", TestDb.Scalar($"SELECT m.prenom || '|' || a.ville || '|' || a.code_postal || '|' || c.no_typecarte || '|' || m.sexe || '|' || f.libelle FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) JOIN carte c ON (c.no_membre = m.no_membre) WHERE m.nom = '{nom}'"));
                Assert.True(Part002Tests.WaitFor(() => ((piu_Ventes.MetierDebit)Part002Tests.Champ(o, "_MetierDebit")).IsMembre(), v => v));

                Touche(fenetre, Keys.F4);
                p = PanneauClient();
                Assert.Equal(no.ToString(), p.GetActiveReference());
                Assert.Equal("Lille", p.Controls.Find("vTextBoxVille", true).Single().Text);
                Assert.Contains(nom + " Léa", ((ListBox)p.Controls.Find("vListeMembres", true).Single()).Items.Cast<string>());
                Saisir(p, "vTextBoxVille", "Roubaix");
                p.Valider();
                Assert.Equal("Roubaix", TestDb.Scalar($"SELECT a.ville FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) WHERE m.no_membre = {no}"));
            });
        }

        // V8 from the screen: the terminal switched on in the parameters (TpeActif, TpePort: the
        // Concert stand-in, ceiling 100.00); a card payment's amount typed in the payment list and
        // validated by Tab is sent to it: 35.00 accepted (the line is locked), 150.00 refused (the
        // line is taken off, the debit is not paid by it).
        [Fact]
        public void V8_PaiementCarte_DepuisLEcran_TPE()
        {
            Demarrer();
            string journal = System.IO.Path.GetTempFileName();
            TestDb.Exec($@"INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) SELECT nextval('polaris_no'), 'cb', 'Carte bancaire', 'CB', {(int)RepCommon.ComportementReglement.Carte} WHERE NOT EXISTS (SELECT 1 FROM reglement WHERE type_reg = 'cb' AND quarantaine = 0);");
            using (var serveur = StandIn("tpe_concert.py", $"\"{journal}\" 10000 0"))
                try
                {
                    Polaris.Parametres.GestionParametres.Enregistrer(RepEnvironment.Current, new Dictionary<string, object> { { "TpeActif", true }, { "TpePort", "tcp://127.0.0.1:" + serveur.StandardOutput.ReadLine() } });
                    Caisse(new List<string>(), fenetre =>
                    {
                        var o = Vente(fenetre);
                        var w = (IVentesNF525)fenetre;
                        int n = 0;
                        foreach (string montant in new[] { "35", "150" })
                        {
                            Tape(fenetre, w.ControlRecherche, $"*gcb:{montant}");
                            var l = w.ListReglement;
                            l.EditCase(n, l.Montant.Index);
                            var editeur = (Listes.BControlSaisieUnite)l.ControlSaisies[l.Montant.TypeSaisie];
                            editeur.Texte = montant;
                            Part002Tests.Appel(editeur, "OnKeyDown", new KeyEventArgs(Keys.Tab));
                            n++;
                            Part002Tests.WaitFor(() => System.IO.File.ReadAllLines(journal).Length, c => c == n);
                        }
                        Assert.Equal(new[] { ";00003500;978;0", ";00015000;978;7" }, System.IO.File.ReadAllLines(journal).Select(x => x.Substring(x.IndexOf(';'))));
                        Assert.Equal(1, Part002Tests.WaitFor(() => w.ListReglement.Items.Count, c => c == 1)); // the refused payment is taken off
                        Assert.True(((piu_Ventes.MetierDebit)Part002Tests.Champ(o, "_MetierDebit")).IsVerrouTPE());
                    });
                }
                finally
                {
                    serveur.Kill();
                    Polaris.Parametres.GestionParametres.Enregistrer(RepEnvironment.Current, new Dictionary<string, object> { { "TpeActif", false }, { "TpePort", "" } });
                }
        }

        // Between sales: "R. en banque" (Ctrl+F12) opens the bank deposit and "Fin de j."
        // (F12) the day's totals; accepted, the day is closed under entvte.cloture, the flag the
        // accounting export reads.
        [Fact]
        public void V3_EntreLesVentes_RemiseEnBanque_FinDeJournee()
        {
            Demarrer();
            int caisse = Convert.ToInt32(TestDb.Scalar("SELECT COALESCE(max(caisse), 0) + 1 FROM entvte"));
            LienSGBDM.SGBDM.Replicateur.CurrentToken.CodeCaisse = caisse;
            TestDb.Exec($"INSERT INTO comptebanque (libelle, no_magasin) VALUES ('Banque', {RepEnvironment.Current.NoMagasin})");
            var fenetres = new List<string>();
            var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (var f in Application.OpenForms.OfType<AvForm.VForm>().Where(f => f.Modal).ToList())
                {
                    fenetres.Add(f.Text);
                    ((Button)(f.Text.StartsWith("Fin") ? f.AcceptButton : f.CancelButton)).PerformClick();
                }
            };
            var messages = new List<string>();
            t.Start();
            try
            {
                Caisse(messages, fenetre => { Touche(fenetre, Keys.F12 | Keys.Control); Touche(fenetre, Keys.F12); Assert.True(fenetre.IsDisposed); });
            }
            finally
            {
                t.Stop();
            }
            Assert.Equal(new[] { "Remise en banque", "Fin de journée" }, fenetres.Select(f => f.Substring(0, f.IndexOf(" - "))));
            Assert.Contains("La journée est terminée.", messages);
            Assert.Equal(true, TestDb.Scalar($"SELECT cloture FROM entvte WHERE caisse = {caisse} AND date_vte::date = current_date"));
        }

        /// <summary>A stand-in of stubs/ started with these arguments (its port is its first line out).</summary>
        static System.Diagnostics.Process StandIn(string Script, string Arguments)
        {
            string stub = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Part015CaisseTests).Assembly.Location), "..", "..", "..", "stubs", Script);
            return System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3", $"\"{stub}\" {Arguments}") { UseShellExecute = false, RedirectStandardOutput = true });
        }

        /// <summary>Starts a sale on the screen for a new cashier, as choosing him in the window does.</summary>
        static OVentesNF525 Vente(Form Fenetre)
        {
            long vendeur = No();
            TestDb.Exec($"INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES ({vendeur}, 9, 'Caissier')");
            var o = (OVentesNF525)Part002Tests.Champ(Fenetre, "_OVentes");
            o.DebutDeLaVente(vendeur);
            Part002Tests.WaitFor(() => Part002Tests.Champ(o, "_PhaseDeVente"), v => (PhaseDeVente)v == PhaseDeVente.Vente);
            return o;
        }

        // V9 from the screen: a sale of 120.00 (20.00 of VAT) with a tax-free payment typed
        // (payment kind Détaxe): the service (stand-in: minimum 100.00, fee 15 %) offers its
        // refunds, the cashier chooses "shop" (17.00 refunded at the till), the rest is paid in
        // cash and FT saves the sale, whose save finalises the refund with the service.
        [Fact]
        public void V9_Detaxe_DepuisLEcran_Finalisee()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6), journal = System.IO.Path.GetTempFileName();
            string ean = Article(u);
            TestDb.Exec($@"INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES (nextval('polaris_no'), 'd{u}', 'Détaxe', 'Détaxe', {(int)RepCommon.ComportementReglement.Detaxe});");
            using (var serveur = StandIn("taxfree_server.py", $"\"{journal}\" 100.00 15 0"))
                try
                {
                    Environment.SetEnvironmentVariable("POLARIS_SOLPAY_URL", "http://127.0.0.1:" + serveur.StandardOutput.ReadLine());
                    var messages = new List<string>();
                    Caisse(messages, fenetre =>
                    {
                        var w = (IVentesNF525)fenetre;
                        Vente(fenetre);
                        foreach (string code in new[] { ean, "*4", $"*gd{u}:0" })
                            Tape(fenetre, w.ControlRecherche, code);
                        var choix = Part002Tests.WaitFor(() => Application.OpenForms.OfType<Ventes.GestionVente.ChoixDetaxeNF525>().FirstOrDefault(), f => f != null);
                        Assert.True(choix != null, string.Join(" / ", messages));
                        var liste = choix.Controls.OfType<ListView>().Single();
                        Assert.Equal(2, liste.Items.Count);
                        liste.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "Remboursement en magasin").Selected = true;
                        choix.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                        Part002Tests.WaitFor(() => choix.IsDisposed || !choix.Visible, v => v);
                        Tape(fenetre, w.ControlRecherche, $"*ge{u}:103");
                        long avant = w.ValeurNDebit;
                        Tape(fenetre, w.ControlRecherche, "FT");
                        Part002Tests.WaitFor(() => w.ValeurNDebit, n => n != avant);
                        Part002Tests.WaitFor(() => System.IO.File.ReadAllLines(journal).Length, n => n > 0);
                    });
                }
                finally
                {
                    Environment.SetEnvironmentVariable("POLARIS_SOLPAY_URL", null);
                    serveur.Kill();
                }
            long no = Convert.ToInt64(TestDb.Scalar($"SELECT no_ligvte FROM modreg WHERE type_reg = 'd{u}'"));
            Assert.Equal("17.00", TestDb.Scalar($"SELECT rg::numeric(10,2)::text FROM modreg WHERE type_reg = 'd{u}'"));
            Assert.EndsWith($";{no};shop;17.00", System.IO.File.ReadAllLines(journal).Single());
        }

        /// <summary>An article at 30.00 (VAT 20 %) and the cash payment e{u}; gives its EAN.</summary>
        static string Article(string u)
        {
            long gt = No(), tx = No(), m = No(), cm = No(), lt = No(), c = No();
            string ean = Ean13.CalculEan("34" + new Random().Next(100000000, 999999999).ToString() + "1");
            TestDb.Exec($@"
INSERT INTO reglement (no_reglement, type_reg, libelle, libellecourt, flag) VALUES (nextval('polaris_no'), 'e{u}', 'Espèces', 'Espèces', {(int)RepCommon.ComportementReglement.Defaut});
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES ({gt});
INSERT INTO taxe (no_taxe, libelle, no_groupe_taxe, ordre) VALUES ({tx}, 'T20', {gt}, 1);
INSERT INTO tauxtaxe (no_tauxtaxe, no_taxe, taux, date_debut) VALUES (nextval('polaris_no'), {tx}, 20, '2000-01-01');
INSERT INTO modele (no_modele, code_modele, libelle, no_groupe_taxe, quarantaine) VALUES ({m}, 'M{u}', 'manteau', {gt}, 0);
INSERT INTO critmod (no_critmod, no_modele, libelle, quarantaine) VALUES ({cm}, {m}, 'noir', 0);
INSERT INTO libtaille (no_libtaille, libelle, quarantaine) VALUES ({lt}, 'T40', 0);
INSERT INTO code (no_code, code, type) VALUES ({c}, '{ean}', 0);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES (nextval('polaris_no'), {c}, {cm}, {lt});
INSERT INTO valorisation (no_valorisation, no_critmod, pvttc) VALUES (nextval('polaris_no'), {cm}, 30);");
            return ean;
        }

        // Receipts by e-mail switched on, an address typed in the receipt dialog: "Par e-mail" sends
        // the receipt through the mail server and prints none, "Ticket papier" prints it and sends nothing.
        [Fact]
        public void V7_TicketParMailOuPapier_DepuisLEcran()
        {
            string u = Guid.NewGuid().ToString("N").Substring(0, 6), port = System.IO.Path.GetTempFileName();
            string boite = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "polaris-smtp-" + u)).FullName;
            var avant = ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket;
            using (var serveur = StandIn("smtp_server.py", $"\"{boite}\" 0"))
                try
                {
                    Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", "127.0.0.1");
                    Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", serveur.StandardOutput.ReadLine());
                    Demarrer();
                    string ean = Article(u);
                    Polaris.Parametres.GestionParametres.Enregistrer(RepEnvironment.Current, new Dictionary<string, object> { { "OptionsTicketMailActif", true } });
                    ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = port;
                    Caisse(new List<string>(), fenetre =>
                    {
                        var w = (IVentesNF525)fenetre;
                        foreach (string choix in new[] { "Mail", "Papier" })
                        {
                            Vente(fenetre);
                            long debit = w.ValeurNDebit;
                            foreach (string code in new[] { ean, $"*ge{u}:30", "FT" })
                                Tape(fenetre, w.ControlRecherche, code);
                            var dialogue = Part002Tests.WaitFor(() => Application.OpenForms.OfType<Ventes.GestionVente.AppelImpression>().FirstOrDefault(), f => f != null);
                            dialogue.Email = "client@exemple.fr";
                            dialogue.Controls.Find(choix, true).Cast<Button>().Single().PerformClick();
                            Part002Tests.WaitFor(() => w.ValeurNDebit, n => n == debit + 1);
                            Assert.Single(System.IO.Directory.GetFiles(boite));
                            Assert.Equal(choix == "Papier", System.IO.File.ReadAllText(port).Contains("TOTAL"));
                        }
                    });
                }
                finally
                {
                    ImpressionDirect.ParamIDirect.OptionIDirect.PortTicket = avant;
                    Environment.SetEnvironmentVariable("POLARIS_SMTP_HOST", null);
                    Environment.SetEnvironmentVariable("POLARIS_SMTP_PORT", null);
                    Polaris.Parametres.GestionParametres.Enregistrer(RepEnvironment.Current, new Dictionary<string, object> { { "OptionsTicketMailActif", false } });
                    serveur.Kill();
                }
        }

        // V7 from the screen: receipts by e-mail switched on (OptionsTicketMailActif), FT opens
        // the receipt dialog and "Dématérialisé" starts the wait for the PIN the web API (setting
        // WebServiceURL: the stand-in) gives the sale. The sale has no NF525 signature (the key
        // is not in the repository): the wait stops there, before the API is asked.
        [Fact]
        public void V7_TicketDematerialise_DepuisLEcran()
        {
            string u = Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var serveur = StandIn("webticket_server.py", "0"))
                try
                {
                    Environment.SetEnvironmentVariable("POLARIS_WEBSERVICE_URL", "http://127.0.0.1:" + serveur.StandardOutput.ReadLine());
                    Demarrer();
                    string ean = Article(u);
                    Polaris.Parametres.GestionParametres.Enregistrer(RepEnvironment.Current, new Dictionary<string, object> { { "OptionsTicketMailActif", true } });
                    int erreurs = logger.ULog.AppLog.Entries.Count;
                    Caisse(new List<string>(), fenetre =>
                    {
                        var w = (IVentesNF525)fenetre;
                        Vente(fenetre);
                        Tape(fenetre, w.ControlRecherche, ean);
                        Tape(fenetre, w.ControlRecherche, $"*ge{u}:30");
                        Tape(fenetre, w.ControlRecherche, "FT");
                        var dialogue = Part002Tests.WaitFor(() => Application.OpenForms.OfType<Ventes.GestionVente.AppelImpression>().FirstOrDefault(), f => f != null);
                        dialogue.Controls.Find("Dematerialise", true).Cast<Button>().Single().PerformClick();
                        var fin = Part002Tests.WaitFor(() => logger.ULog.AppLog.Entries.Skip(erreurs).FirstOrDefault(e => e.Message.Contains("SGBDM.ActionTraitement")), e => e != null);
                        Assert.Contains("AttenteTicketClient", fin.Exception.StackTrace);
                    });
                }
                finally
                {
                    Environment.SetEnvironmentVariable("POLARIS_WEBSERVICE_URL", null);
                    Polaris.Parametres.GestionParametres.Enregistrer(RepEnvironment.Current, new Dictionary<string, object> { { "OptionsTicketMailActif", false } });
                    serveur.Kill();
                }
        }

        // A touch key "*#c:N~" recalls the parked debit N (_DebitEnAttenteVendeur: its
        // entries per seller; the one leading seller's debit replaces the current one). An unknown
        // number leaves the current debit and the parked one as they were; debit 1 taken up leaves
        // the parked debits, then is paid and saved. A debit of the same number parked by
        // another seller on a past day is neither counted nor recalled (the lines keep their seller).
        [Fact]
        public void V3_ToucheRappelDebitEnAttente_ReprendLeDebit()
        {
            Demarrer();
            string u = Guid.NewGuid().ToString("N").Substring(0, 6);
            string ean = Article(u);
            var messages = new List<string>();
            long lig = 0;
            Caisse(messages, fenetre =>
            {
                var w = (IVentesNF525)fenetre;
                var o = Vente(fenetre);
                long n1 = w.ValeurNDebit;
                foreach (string code in new[] { ean, ean, ean })
                    Tape(fenetre, w.ControlRecherche, code);
                Touche(fenetre, Keys.F9);
                lig = Convert.ToInt64(TestDb.Scalar($"SELECT no_ligvte FROM ligvte WHERE n_debit = {n1} AND enattente ORDER BY no_ligvte DESC LIMIT 1"));
                long petit = No(), hier = No(), autre = No();
                TestDb.Exec($@"INSERT INTO vendeur (no_vendeur, code_vendeur, nom) VALUES ({petit}, 8, 'Petit');
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte) VALUES ({hier}, {RepEnvironment.Current.NoMagasin}, 1, current_date - 1);
INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, no_caissier, enattente) VALUES ({autre}, {hier}, {n1}, {petit}, true);
INSERT INTO detvte (no_ligvte, no_vendeur, qt_vte, pvt) SELECT {autre}, {petit}, 1, 30 FROM generate_series(1, 4);");
                var jour = (piu_Ventes.MetierJourneeVente)Part002Tests.Champ(o, "_MetierJourneeVente");
                Vente(fenetre);
                Tape(fenetre, w.ControlRecherche, ean);
                Tape(fenetre, w.ControlRecherche, "*#c:99999");
                Tape(fenetre, w.ControlRecherche, ean);
                Assert.Equal(2, w.ListDetvte.Items.Count);
                Assert.Contains(jour.GetDebitsEnAttente(), d => d.GetLigVteNoLigVte() == lig);
                Tape(fenetre, w.ControlRecherche, $"*#c:{n1}");
                Assert.Equal(3, w.ListDetvte.Items.Count);
                Assert.DoesNotContain(jour.GetDebitsEnAttente(), d => d.GetLigVteNoLigVte() == lig);
                Tape(fenetre, w.ControlRecherche, $"*ge{u}:90");
                Tape(fenetre, w.ControlRecherche, "FT");
                Part002Tests.WaitFor(() => TestDb.Scalar($"SELECT enattente FROM ligvte WHERE no_ligvte = {lig}"), e => false.Equals(e));
            });
            Assert.Equal("90|false|0|3", TestDb.Scalar($"SELECT pvtttc::int || '|' || enattente || '|' || quarantaine || '|' || (SELECT count(*) FROM detvte d WHERE d.no_ligvte = l.no_ligvte AND d.no_vendeur = l.no_caissier) FROM ligvte l WHERE no_ligvte = {lig}"));
        }
    }
}
