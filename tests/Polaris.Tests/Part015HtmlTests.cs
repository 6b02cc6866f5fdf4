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
INSERT INTO classification (no_classification, t_niveau, t_coderef, libelle, no_classificationlien) VALUES
 ({K(1)}, 1, 'R1', 'Femme', NULL), ({K(2)}, 2, 'F1', 'Robes', {K(1)}),
 ({K(3)}, 3, 'SF1', 'Robes longues', {K(2)}), ({K(4)}, 3, 'SF2', 'Robes courtes', {K(2)});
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

        /// <summary>Opens the analysis from its menu entry and reads 10 May 2031, store K(50).</summary>
        static AnalyseRFS OuvrirAnalyse()
        {
            var entree = new PluginStatistiques().Entries.OfType<VFormPluginEntry>().Single(e => e.Label.EndsWith("&Analyse des ventes..."));
            var f = (AnalyseRFS)entree.Open(null);
            Pomper();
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
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.Visu_Tous_Points_de_vente | CSTRights.Visu_Toutes_Les_Cabines);
            var f = OuvrirAnalyse();
            try
            {
                var r = Liste(f, "browseR");
                Assert.Single(r.Items);
                Assert.Equal("R1 - Femme", r.TexteCellule(r.Items[0], 0));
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
                Assert.Equal(new[] { "SF1 - Robes longues", "SF2 - Robes courtes" }, lignes.Keys.OrderBy(k => k).ToArray());
                int l1 = lignes["SF1 - Robes longues"];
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
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.Visu_Tous_Points_de_vente | CSTRights.Visu_Toutes_Les_Cabines);
            var f = OuvrirAnalyse();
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

        // Without Visu_Tous_Points_de_vente the user sees only the store of his profile and his
        // own till: a profile of another store sees nothing.
        [Fact]
        public void V10_AnalyseRFS_SansDroitTousPointsDeVente_SeulementSonMagasin()
        {
            Ventes();
            TestDb.Exec($"INSERT INTO profil (no_profil, no_magasin) VALUES ({K(30)}, {K(31)}) ON CONFLICT DO NOTHING");
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.Visu_Toutes_Les_Cabines);
            var avant = SGBDM.Replicateur.CurrentUser;
            SGBDM.Replicateur.CurrentUser = new RepUser { NoProfil = K(30), Login = "t015" };
            SGBDM.Replicateur.CurrentToken.CodeCaisse = 1;
            try
            {
                var f = OuvrirAnalyse();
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
            SGBDM.Replicateur.CurrentRights = new IORights(CSTRights.Visu_Tous_Points_de_vente);
            SGBDM.Replicateur.CurrentService.BaseNUR = 5;
            var f = OuvrirAnalyse();
            try { Assert.Empty(Liste(f, "browseR").Items); }
            finally { f.Close(); }
        }
    }
}
