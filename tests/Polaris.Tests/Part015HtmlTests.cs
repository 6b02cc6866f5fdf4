using System;
using System.Linq;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;
using PlugIns;
using RepClient;
using RepCommon;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Ventes.Statistiques;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 015_Ventes: the sales analysis AnalyseRFS (V10) opened from its menu entry, and the
    /// customer panel of the sale screen (V6, HtmlFormat: its HTML is checked as text).
    /// </summary>
    public class Part015HtmlTests : IDisposable
    {
        public static long K(int n) => 15_000_000_000L + n * 16384L;

        static readonly object Verrou = new object();
        static bool _Ventes;

        public void Dispose()
        {
            foreach (var f in Application.OpenForms.OfType<Form>().ToList()) f.Dispose();
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.r_Default);
            SGBDM.Replicateur.CurrentService.BaseNUR = 0;
            for (int i = 0; i < 3; i++) { GC.Collect(); GC.WaitForPendingFinalizers(); }
        }

        static void Pomper()
        {
            for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>
        /// Sales of 10 May 2031 in store K(50), till 1: receipt 1 (card A) a long dress 100 by
        /// seller 7 and a short dress 50 by seller 8; receipt 2 (card B) a long dress 50 by seller 7;
        /// a cancelled receipt and a sale of another day are left out.
        /// </summary>
        static void Ventes()
        {
            lock (Verrou)
            {
                RepEnvironment.Current = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
                Parametre.CurrentUser.Init(new ParamsValues(new ParamsSet()), "test015");
                if (_Ventes) return;
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin) VALUES ({K(50)}) ON CONFLICT DO NOTHING;
INSERT INTO classification (no_classification, code, libelle, no_classificationlien) VALUES
 ({K(1)}, 'r1', 'Femme', NULL), ({K(2)}, 'f1', 'Robes', {K(1)}),
 ({K(3)}, 'sf1', 'Robes longues', {K(2)}), ({K(4)}, 'sf2', 'Robes courtes', {K(2)});
INSERT INTO marque (no_marque, libelle) VALUES ({K(5)}, 'ETOILE');
INSERT INTO modele (no_modele, no_marque, no_classification) VALUES ({K(6)}, {K(5)}, {K(3)}), ({K(7)}, {K(5)}, {K(4)});
INSERT INTO critmod (no_critmod, no_modele) VALUES ({K(6)}, {K(6)}), ({K(7)}, {K(7)});
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({K(8)}, 7, 'MARTIN', 'luc'), ({K(9)}, 8, 'DURAND', 'eve');
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte) VALUES ({K(10)}, {K(50)}, 1, '2031-05-10'), ({K(11)}, {K(50)}, 1, '2031-05-20');
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, annulation) VALUES ({K(12)}, {K(10)}, 1, false), ({K(13)}, {K(10)}, 2, false),
 ({K(14)}, {K(10)}, 3, true), ({K(15)}, {K(11)}, 4, false);
INSERT INTO detvte (no_detvte, no_ligvte, no_critmod, no_vendeur, pvtttc, pvt, pvtht) VALUES
 ({K(16)}, {K(12)}, {K(6)}, {K(8)}, 100, 120, 83.33), ({K(17)}, {K(12)}, {K(7)}, {K(9)}, 50, 50, 41.67),
 ({K(18)}, {K(13)}, {K(6)}, {K(8)}, 50, 50, 41.67), ({K(19)}, {K(14)}, {K(6)}, {K(8)}, 999, 999, 999),
 ({K(20)}, {K(15)}, {K(6)}, {K(8)}, 777, 777, 777);");
                _Ventes = true;
            }
        }

        /// <summary>
        /// Opens the analysis from the main window's menu item "Ventes|Analyse des ventes..." (the
        /// user holding Droits and the till menu right) and reads 10 May 2031, store K(50).
        /// </summary>
        static AnalyseRFS OuvrirAnalyse(CSTRights Droits)
        {
            SGBDM.Replicateur.CurrentRights = new IORights(Droits | CSTRights.Menu_MagasinEncaissement);
            AnalyseRFS f;
            using (var w = new Polaris.MainWindow(new PluginStatistiques().Entries.ToArray(), SGBDM.Replicateur.CurrentRights))
            {
                w.Show();
                w.FindItem("&Ventes|&Analyse des ventes...").PerformClick();
                Pomper();
                f = Application.OpenForms.OfType<AnalyseRFS>().Single();
                f.Owner = null;
            }
            var bloc = (BlockDePassage)f.Controls.Find("blockDePassage1", true)[0];
            bloc.ParameCaisse = new ParameCaisse { DateDeb = new DateTime(2031, 5, 10), DateFin = new DateTime(2031, 5, 10), CaisseDeb = 0, CaisseFin = 99, NoMagasin = K(50) };
            ((Button)bloc.Controls.Find("vLire", true)[0]).PerformClick();
            Pomper();
            return f;
        }

        static Browse.Browse Liste(Form f, string Nom) => (Browse.Browse)f.Controls.Find(Nom, true)[0];

        static object Cellule(Browse.Browse b, int Ligne, int Col)
        {
            object v = b.Items[Ligne].data[Col].donnee;
            return v is object[] a ? a[0] : v;
        }

        // V10: the menu entry opens the analysis; the department tab sums the day's valid sales
        // (cancelled receipt and other day left out), its totals give the average receipt and
        // the customers; the sub-family tab splits them with their shares.
        [Fact]
        public void V10_AnalyseRFS_DuMenu_ParRayonEtSousFamille()
        {
            Ventes();
            var f = OuvrirAnalyse(CSTRights.Visu_Tous_Points_de_vente | CSTRights.Visu_Toutes_Les_Cabines);
            try
            {
                var r = Liste(f, "browseR");
                Assert.Equal("Rayon|CA TTC", string.Join("|", r.Controls.OfType<ListView>().Single().Columns.Cast<ColumnHeader>().Take(2).Select(c => c.Text)));
                Assert.Single(r.Items);
                Assert.Equal("r1 - Femme", r.TexteCellule(r.Items[0], 0));
                Assert.Equal(200m, Convert.ToDecimal(Cellule(r, 0, 1)));
                Assert.Equal(2L, Convert.ToInt64(Cellule(r, 0, 6)));
                Assert.Equal(100m, Convert.ToDecimal(((object[])r.donneeTotal.data[8].donnee)[0]));
                Assert.Equal(2L, Convert.ToInt64(r.donneeTotal.data[9].donnee));
                Assert.Equal(1m, Convert.ToDecimal(r.donneeTotal.data[11].donnee));

                var tabs = (TabControl)f.Controls.Find("vTabControl1", true)[0];
                tabs.SelectedTab = (TabPage)f.Controls.Find("vSousfamille", true)[0];
                Pomper();
                var sf = Liste(f, "browseSF");
                var lignes = Enumerable.Range(0, sf.Items.Count).ToDictionary(i => sf.TexteCellule(sf.Items[i], 0), i => i);
                Assert.Equal(new[] { "r1f1sf1 - Robes longues", "r1f1sf2 - Robes courtes" }, lignes.Keys.OrderBy(k => k).ToArray());
                int l1 = lignes["r1f1sf1 - Robes longues"];
                Assert.Equal(150m, Convert.ToDecimal(Cellule(sf, l1, 1)));
                Assert.Equal(0.75m, Convert.ToDecimal(Cellule(sf, l1, 2)));
                Assert.Equal(2L, Convert.ToInt64(Cellule(sf, l1, 6)));
            }
            finally { f.Close(); }
        }

        // The salesperson tab groups by the seller of each line.
        [Fact]
        public void V10_AnalyseRFS_ParVendeur()
        {
            Ventes();
            var f = OuvrirAnalyse(CSTRights.Visu_Tous_Points_de_vente | CSTRights.Visu_Toutes_Les_Cabines);
            try
            {
                var tabs = (TabControl)f.Controls.Find("vTabControl1", true)[0];
                tabs.SelectedTab = (TabPage)f.Controls.Find("vVendeur", true)[0];
                Pomper();
                var v = Liste(f, "browseV");
                var ca = Enumerable.Range(0, v.Items.Count).ToDictionary(i => v.TexteCellule(v.Items[i], 0), i => Convert.ToDecimal(Cellule(v, i, 1)));
                Assert.Equal(150m, ca["7 - Luc Martin"]);
                Assert.Equal(50m, ca["8 - Eve Durand"]);
            }
            finally { f.Close(); }
        }

        // Without the till menu right the menu has no analysis item. Without
        // Visu_Tous_Points_de_vente the user sees only the store of his profile and his own till:
        // a profile of another store sees nothing.
        [Fact]
        public void V10_AnalyseRFS_SansDroitTousPointsDeVente_SeulementSonMagasin()
        {
            Ventes();
            TestDb.Exec($"INSERT INTO profil (no_profil, no_magasin) VALUES ({K(30)}, {K(31)}) ON CONFLICT DO NOTHING");
            var avant = SGBDM.Replicateur.CurrentUser;
            SGBDM.Replicateur.CurrentUser = new RepUser { NoProfil = K(30), Login = "t015" };
            SGBDM.Replicateur.CurrentToken.CodeCaisse = 1;
            using (var w = new Polaris.MainWindow(new PluginStatistiques().Entries.ToArray(), new IORights(CSTRights.Visu_Toutes_Les_Cabines)))
                Assert.Null(w.FindItem("&Ventes|&Analyse des ventes..."));
            try
            {
                var f = OuvrirAnalyse(CSTRights.Visu_Toutes_Les_Cabines);
                try { Assert.Empty(Liste(f, "browseR").Items); }
                finally { f.Close(); }
            }
            finally { SGBDM.Replicateur.CurrentUser = avant; }
        }

        // Without Visu_Toutes_Les_Cabines only the sales days of this site (key & 16383 = NUR).
        [Fact]
        public void V10_AnalyseRFS_SansDroitToutesLesCabines_SeulementCeSite()
        {
            Ventes();
            SGBDM.Replicateur.CurrentService.BaseNUR = 5;
            var f = OuvrirAnalyse(CSTRights.Visu_Tous_Points_de_vente);
            try { Assert.Empty(Liste(f, "browseR").Items); }
            finally { f.Close(); }
        }

        // The period read from the menu's window (its dates typed, the store left as the
        // entry gives it): the administrator (Visu_Tous_Points_de_vente) counts the sales of both
        // stores; a user without the right, of a profile of the station's store, only that store's.
        [Fact]
        public void V10_AnalyseRFS_TousLesMagasinsSelonLeDroit()
        {
            Ventes();
            long station = RepEnvironment.Current.NoMagasin;
            TestDb.Exec($@"
INSERT INTO magasin (no_magasin) VALUES ({station}), ({K(70)}) ON CONFLICT DO NOTHING;
INSERT INTO profil (no_profil, no_magasin) VALUES ({K(71)}, {station});
INSERT INTO classification (no_classification, code, libelle, no_classificationlien) VALUES
 ({K(72)}, 'r2', 'Homme', NULL), ({K(73)}, 'f2', 'Vestes', {K(72)}), ({K(74)}, 'sf3', 'Blousons', {K(73)});
INSERT INTO modele (no_modele, no_classification) VALUES ({K(75)}, {K(74)});
INSERT INTO critmod (no_critmod, no_modele) VALUES ({K(75)}, {K(75)});
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte) VALUES ({K(76)}, {station}, 1, '2033-03-14'), ({K(77)}, {station}, 1, '2033-03-15'), ({K(78)}, {K(70)}, 1, '2033-03-15');
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, annulation) VALUES ({K(79)}, {K(76)}, 1, false), ({K(80)}, {K(77)}, 2, false), ({K(81)}, {K(78)}, 3, false);
INSERT INTO detvte (no_detvte, no_ligvte, no_critmod, no_vendeur, pvtttc, pvt, pvtht) VALUES
 ({K(82)}, {K(79)}, {K(6)}, {K(8)}, 120, 120, 100), ({K(83)}, {K(80)}, {K(7)}, {K(8)}, 79.70, 79.70, 66.42),
 ({K(84)}, {K(80)}, {K(75)}, {K(9)}, 70, 70, 58.33), ({K(85)}, {K(81)}, {K(6)}, {K(9)}, 134.80, 134.80, 112.33);");
            string Lire(CSTRights Droits)
            {
                SGBDM.Replicateur.CurrentRights = new IORights(Droits | CSTRights.Menu_MagasinEncaissement);
                using (var w = new Polaris.MainWindow(new PluginStatistiques().Entries.ToArray(), SGBDM.Replicateur.CurrentRights))
                {
                    w.Show();
                    w.FindItem("&Ventes|&Analyse des ventes...").PerformClick();
                    Pomper();
                }
                var f = Application.OpenForms.OfType<AnalyseRFS>().Single();
                try
                {
                    ((DateTimePicker)f.Controls.Find("vDateDu", true)[0]).Value = new DateTime(2033, 3, 14);
                    ((DateTimePicker)f.Controls.Find("vDateAu", true)[0]).Value = new DateTime(2033, 3, 15);
                    ((Button)f.Controls.Find("vLire", true)[0]).PerformClick();
                    Pomper();
                    var r = Liste(f, "browseR");
                    return string.Join(" ", Enumerable.Range(0, r.Items.Count).Select(i => r.TexteCellule(r.Items[i], 0) + "=" + Convert.ToDecimal(Cellule(r, i, 1)).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).OrderBy(s => s));
                }
                finally { f.Close(); f.Dispose(); }
            }
            var avant = SGBDM.Replicateur.CurrentUser;
            try
            {
                Assert.Equal("r1 - Femme=334.50 r2 - Homme=70.00", Lire(CSTRights.Visu_Tous_Points_de_vente | CSTRights.Visu_Toutes_Les_Cabines));
                SGBDM.Replicateur.CurrentUser = new RepUser { NoProfil = K(71), Login = "t049" };
                SGBDM.Replicateur.CurrentToken.CodeCaisse = 1;
                Assert.Equal("r1 - Femme=199.70 r2 - Homme=70.00", Lire(CSTRights.Visu_Toutes_Les_Cabines));
            }
            finally { SGBDM.Replicateur.CurrentUser = avant; }
        }

        // ---- V6: the customer panel of the sale screen (HtmlFormat) ----

        static bool _Client;

        /// <summary>
        /// A member (Mme Dupont, born 17 June 1980, family K(44) at 12 rue des Lilas) with a loyalty
        /// gift card K(46) ("Carte Or": 10 % of the cumulated sales as gifts, 120 points) and an
        /// older card of another kind still valid, a credit note past its date, a reloadable
        /// prepaid card, a receipt of 10 June paid partly by a cheque deferred to July; the sale
        /// is rung up on 15 June 2031 in store K(50).
        /// </summary>
        static void Client()
        {
            lock (Verrou)
            {
                RepEnvironment.Current = new RepEnvironment(TestDb.Pool, new ParamsValues(new ParamsSet())) { NUR = 0 };
                var p = new ParamsValues(new ParamsSet());
                p.SetStored(new System.Collections.Generic.Dictionary<string, string>
                {
                    ["alertecaisseoptin"] = "1",
                    ["AutorisationRGPDAdresse"] = "1",
                    ["AutorisationRGPDCPVille"] = "1",
                    ["AutorisationRGPDEmail"] = "1",
                    ["AutorisationRGPDMemo"] = "1",
                });
                Parametre.CurrentUser.Init(p, "test015");
                if (_Client) return;
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin) VALUES ({K(50)}, 12) ON CONFLICT DO NOTHING;
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte) VALUES ({K(40)}, {K(50)}, 1, '2031-06-15'), ({K(55)}, {K(50)}, 1, '2031-06-10');
INSERT INTO typecarte (no_typecarte, libelle, actioncarte, optionfidelite) VALUES
 ({K(41)}, 'Carte Or', 3, '{{""Cadeau"":true,""Avantage"":1,""ListPourcentage"":[10]}}'), ({K(42)}, 'Carte Argent', 1, NULL);
INSERT INTO typecarte (no_typecarte, libelle, actioncarte, magasins) VALUES ({K(60)}, 'Carte Nord', 1, '{K(61)}');
INSERT INTO adresses (no_adresses, adresse1, code_postal, ville) VALUES ({K(43)}, '12 rue des Lilas', '75011', 'paris');
INSERT INTO familleclient (no_familleclient, no_adresses, date_create) VALUES ({K(44)}, {K(43)}, '2020-01-02');
INSERT INTO membre (no_membre, ident, nom, prenom, mail, tel1, tel2, jj1, mm1, aa1, no_familleclient, memo, sexe) VALUES
 ({K(45)}, 'mme', 'DUPONT', 'Marie', 'marie@exemple.fr', '0611223344', '', 17, 6, 1980, {K(44)}, 'ligne1' || chr(10) || 'ligne2 <b>', 2);
INSERT INTO carte (no_carte, no_membre, no_typecarte, date_emit, date_validite, vente, total_vente, n_article, total_article, n_passage, total_passage, montant_cadeaux, n_point) VALUES
 ({K(46)}, {K(45)}, {K(41)}, '2030-01-01', '2031-12-31', 200, 1200, 3, 20, 2, 10, 15, 120),
 ({K(47)}, {K(45)}, {K(42)}, '2029-01-01', NULL, 0, 0, 0, 0, 0, 0, 0, 0),
 ({K(62)}, NULL, {K(60)}, '2029-01-01', '2031-01-31', 0, 0, 0, 0, 0, 0, 0, 0);
INSERT INTO code (no_code, code) VALUES ({K(48)}, '2900000001234'), ({K(51)}, '2910000000011');
INSERT INTO codecarte (no_codecarte, no_carte, no_code) VALUES ({K(48)}, {K(46)}, {K(48)});
INSERT INTO bon (no_bon, no_membre, type_bon, montant, libelle, no_code, date_validite) VALUES ({K(49)}, {K(45)}, 8, 25, 'Avoir retour', {K(51)}, '2031-06-01');
INSERT INTO cp_param (no_cp_param, libelle, rechargeable, valeurmax, maxvalue) VALUES ({K(52)}, 'CPP', true, true, 100);
INSERT INTO cp_carte (no_cp_carte, no_membre, code, valeur, date_depart, no_cp_param, vendue) VALUES ({K(53)}, {K(45)}, '2920000000028', 20, '2031-01-01', {K(52)}, true);
INSERT INTO ligvte (no_ligvte, no_entvte, no_carte) VALUES ({K(54)}, {K(55)}, {K(46)});
INSERT INTO modreg (no_modreg, no_ligvte, rg, date_dif) VALUES ({K(56)}, {K(54)}, 80, '2031-07-01');
INSERT INTO typecartecadeau (no_typecartecadeau, no_typecarte, point, montant, cheque) VALUES ({K(57)}, {K(41)}, 100, 10, false), ({K(58)}, {K(41)}, 500, 50, true);");
                _Client = true;
            }
        }

        static readonly System.Reflection.Assembly Ventes015 = typeof(PluginStatistiques).Assembly;

        /// <summary>Calls a panel class of HtmlFormat (internal to the sale screen) as InformationHtml does.</summary>
        static object Html(string Classe, string Methode, params object[] Args)
        {
            var t = Ventes015.GetType("Ventes.HtmlFormat." + Classe, true);
            object o = Activator.CreateInstance(t, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null,
                t.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)[0].GetParameters().Length == 1 ? new object[] { true } : new object[0], null);
            var m = t.GetMethods().First(x => x.Name == Methode && x.GetParameters().Length == Args.Length);
            return m.Invoke(o, Args);
        }

        static string Texte(object Body) => string.Concat((System.Collections.Generic.List<string>)Body);

        /// <summary>The debit rung up on 15 June for the card given, as the sale screen sets it.</summary>
        static piu_Ventes.MetierDebit Debit(long? Carte)
        {
            using (var c = new ContexteFrontEnd())
            {
                var debit = piu_Ventes.MetierDebit.NouveauDebit(piu_Ventes.MetierJourneeVente.LoadFromEntVte(c, K(40)));
                debit.SetCarte(c, Carte);
                return debit;
            }
        }

        /// <summary>The panel page of the debit, composed as OVentesNF525.InformationHtml composes it.</summary>
        static string Panneau(piu_Ventes.MetierDebit Debit)
        {
            var page = new TemplateObjet.API.MiniHtmlWriter { Titre = "Information" };
            Html("HTMLAlerte", "AddCSS", page.CSS);
            page.Body.AddRange((System.Collections.Generic.List<string>)Html("HTMLAlerte", "Generation", Debit));
            Html("HTMLBons", "AddCSS", page.CSS);
            page.Body.AddRange((System.Collections.Generic.List<string>)Html("HTMLBons", "Generation", Debit));
            if (Debit.IsMembre())
                page.Body.AddRange((System.Collections.Generic.List<string>)Html("HTMLClient", "Generation", Debit.MetierCarteClient));
            if (Debit.IsCarte())
            {
                Html("HTMLCarte", "AddCSS", page.CSS);
                Html("HTMLClient", "AddCSS", page.CSS);
                page.Body.AddRange((System.Collections.Generic.List<string>)Html("HTMLCarte", "Generation", Debit));
            }
            Html("HTMLReglement", "AddCSS", page.CSS);
            page.Body.AddRange((System.Collections.Generic.List<string>)Html("HTMLReglement", "Generation", Debit));
            return page.GenerationHtml();
        }

        // V6: with the member's card on the sale, the panel shows his alerts (other card still
        // active, lists off, birthday in 2 days, loyalty gift on with its link, the gift he can
        // afford, the deferred cheque), his vouchers and prepaid card with their links, his recent
        // receipt, his identity and address, and the card with its counters and gift amount.
        // Mono's WebBrowser does not render the page here: the panel is checked as the HTML text.
        [Fact]
        public void V6_PanneauClient_CarteDuMembre()
        {
            Client();
            var debit = Debit(K(46));
            string html = Panneau(debit);
            Assert.Contains("<style>", html);
            Assert.Contains("toujours une carte active d'un type différent", html);
            Assert.Contains("Les listes de diffusion d'e-mail ou de SMS sont désactivées", html);
            Assert.Contains("<a href=\"#date0\" id=\"dateeventsemaine\">Anniversaire dans 2 jour(s)</a>", html);
            Assert.Contains("La fidélisation est activée", html);
            Assert.Contains("<a href=\"rfdesactive:\"", html);
            Assert.Contains("de remise immédiate", html);
            Assert.DoesNotContain("Créer un bon de remise", html);
            Assert.Contains("Un chèque différé est en cours pour un montant de", html);
            Assert.Matches("<th rowspan=\"[0-9]+\" id =\"tha_titre\">", html);
            Assert.Contains("<a href=\"code:2910000000011\" id=\"codebarre\">2910 0000 0001 1</a>", html);
            Assert.Contains("<td class=\"bdatevalidered\">", html);
            Assert.Contains("<a href=\"rpp:2920000000028\"", html);
            Assert.Contains($"<a href=\"ticket:{K(54)}\"", html);
            Assert.Contains("12 rue des Lilas<br>", html);
            Assert.Contains("ligne1<br>ligne2 &lt;b&gt;", html);
            Assert.Contains("2900 0000 0123 4", html);
            Assert.Contains("Carte Or", html);
            Assert.Contains("Carte active", html);
            Assert.Contains(string.Format(debit.MetierJourneeVente.GetNumberFormatInfo(), "{0:c}", 20m), html);
        }

        // A sale without customer nor payment has no alert, voucher nor card: the panel is empty.
        [Fact]
        public void V6_SansClient_PanneauVide()
        {
            Client();
            var debit = Debit(null);
            Assert.Empty((System.Collections.Generic.List<string>)Html("HTMLAlerte", "Generation", debit));
            Assert.Empty((System.Collections.Generic.List<string>)Html("HTMLBons", "Generation", debit));
            Assert.DoesNotContain("<table>", Panneau(debit));
        }

        // The loyalty gift turned off (rfdesactive) is offered again (rfactive) with its amount.
        [Fact]
        public void V6_FidelisationDesactivee_LienPourLaReactiver()
        {
            Client();
            var debit = Debit(K(46));
            debit.RFDesactive();
            string html = Texte(Html("HTMLAlerte", "Generation", debit));
            Assert.Contains("La fidélisation est désactivée", html);
            Assert.Contains("<a href=\"rfactive:\"", html);
            Assert.DoesNotContain("La fidélisation est activée", html);
        }

        // A card past its date and of a kind kept for another store is marked in red on the card
        // panel; the card of no member gives no member panel.
        [Fact]
        public void V6_CartePerimeeEtAutreMagasin()
        {
            Client();
            var debit = Debit(K(62));
            Assert.False(debit.IsMembre());
            string carte = Texte(Html("HTMLCarte", "Generation", debit));
            Assert.Contains("<td id=\"perime\" colspan=\"3\"><blink>Périmé</blink>", carte);
            Assert.Contains("<td id=\"invalide\" colspan=\"3\"><blink>Invalide dans ce magasin</blink>", carte);
        }
    }
}
