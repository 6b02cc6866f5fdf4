using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using ImpressionDirect;
using ImpressionDirect.Eltron;
using logger;
using norteRo.Metier.Mouvement;
using piu_Ventes.Metier.Documents;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 009, I2: price labels on the Eltron/Zebra printer (EPL "type N" layouts, ZPL "octo+ N"
    /// layouts with an RFID tag whose serial comes from serialrfid). The printer is a file.
    /// </summary>
    public class Part009EltronTests
    {
        static long K(int n) => 9100000000L + n * 16384L;

        /// <summary>The program started (connection, user, parameters, filter catalogue), as a label print finds it.</summary>
        static ContexteMetier Contexte()
        {
            lock (_Sync)
                Part002Tests.Demarrer();
            return new ContexteMetier(new ProgressTraitment(), RepEnvironment.Current);
        }

        static string NouveauPort()
        {
            string p = Path.Combine(Path.GetTempPath(), "polaris_eltron_" + Guid.NewGuid().ToString("N") + ".prn");
            File.WriteAllBytes(p, new byte[0]);
            return p;
        }

        static string Lu(string port) => Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(port));

        static readonly object _Sync = new object();
        static bool _Fait;

        /// <summary>
        /// Two models of a store: a pullover whose labels are the EPL layout "type 6" (an EAN code)
        /// and a jacket whose labels are the ZPL layout "octo+ 1" (its GTIN, code of type 14, gives
        /// the RFID). A supplier reception moved 2 pullovers and 3 jackets (lines K(19), K(21));
        /// a sale (sales tables) sold one pullover (line K(31)).
        /// </summary>
        static void Donnees()
        {
            lock (_Sync)
            {
                if (_Fait) return;
                TestDb.Exec($@"
INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({K(0)}, 931, 'Eltron Lille');
INSERT INTO etiquette (no_etiquette, libelle) VALUES ({K(1)}, 'Type 6'), ({K(2)}, 'octo+ 1');
INSERT INTO libtaille (no_libtaille, libelle, ordre) VALUES ({K(3)}, 'm', 1);
INSERT INTO classification (no_classification, libelle, libellecourt, no_classificationlien) VALUES
 ({K(40)}, 'Homme', 'HOM', NULL), ({K(41)}, 'Hiver', 'HIV', {K(40)}), ({K(42)}, 'Mode', 'MOD', {K(41)}),
 ({K(43)}, 'Secteur nord', 'NORD', {K(42)}), ({K(44)}, 'Permanent', 'PERM', {K(43)}), ({K(4)}, 'Pulls', 'PUL', {K(44)});
INSERT INTO marque (no_marque, nom, libelle) VALUES ({K(5)}, 'Nordique', 'Nordique');
INSERT INTO collection (no_collection, libelle) VALUES ({K(6)}, 'Hiver 2031');
INSERT INTO modele (no_modele, code_modele, code, libelle, no_etiquette, no_marque, no_classification, coderef) VALUES
 ({K(7)}, 'elt1', 'ELT1', 'pull laine', {K(1)}, {K(5)}, {K(4)}, 12), ({K(8)}, 'elt2', 'ELT2', 'veste', {K(2)}, {K(5)}, {K(4)}, 13);
INSERT INTO critmod (no_critmod, no_modele, libelle, no_collection, coderef) VALUES ({K(9)}, {K(7)}, 'rouge', {K(6)}, 1), ({K(10)}, {K(8)}, 'bleu', {K(6)}, 2);
INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, no_dispotaille, pva, pa) VALUES
 ({K(11)}, {K(9)}, {K(3)}, {K(0)}, {K(13)}, 49.90, 20), ({K(12)}, {K(10)}, {K(3)}, {K(0)}, {K(14)}, 120, 50);
INSERT INTO code (no_code, code, type) VALUES ({K(15)}, '3012345000017', 1), ({K(16)}, '3012345000024', 1), ({K(17)}, '03012345000024', 14);
INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille, no_dispotaille) VALUES
 ({K(15)}, {K(15)}, {K(9)}, {K(3)}, {K(13)}), ({K(16)}, {K(16)}, {K(10)}, {K(3)}, {K(14)}), ({K(17)}, {K(17)}, {K(10)}, {K(3)}, {K(14)});
INSERT INTO mvtent (no_mvtent, no_magasin) VALUES ({K(18)}, {K(0)});
INSERT INTO mvtmagasin (no_mvtmagasin, no_mvtent, no_magasin, typeent, sens, code_ent) VALUES ({K(18)}, {K(18)}, {K(0)}, 1, 1, 7);
INSERT INTO mvtlig (no_mvtlig, no_mvtmagasin, no_critmod, code_ligne) VALUES ({K(19)}, {K(18)}, {K(9)}, 1), ({K(21)}, {K(18)}, {K(10)}, 2);
INSERT INTO mvtdet (no_mvtdet, no_mvtlig, no_article, qt_mvt, pvttc, paht) VALUES ({K(20)}, {K(19)}, {K(11)}, 2, 49.90, 20), ({K(22)}, {K(21)}, {K(12)}, 3, 120, 50);
INSERT INTO entmvt (no_entmvt, no_magasin, code_ent) VALUES ({K(30)}, {K(0)}, 8);
INSERT INTO ligmvt (no_ligmvt, no_entmvt, no_critmod, code_ligne) VALUES ({K(31)}, {K(30)}, {K(9)}, 1);
INSERT INTO detmvt (no_detmvt, no_ligmvt, no_article, qt_liv, pv, pa) VALUES ({K(32)}, {K(31)}, {K(11)}, 1, 39.90, 20);");
                _Fait = true;
            }
        }

        /// <summary>Prints on a new file, in the culture of a French store (prices in euros).</summary>
        static string Imprimer(ContexteMetier ctx, OptionBons options)
        {
            string port = NouveauPort();
            IEditPort pilote = new EltronBon { NomPort = port };
            CultureInfo avant = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try { pilote.Print(ctx, options); }
            finally { Thread.CurrentThread.CurrentCulture = avant; }
            return Lu(port);
        }

        /// <summary>
        /// I2: the labels of the lines of a reception: the EPL label of the pullover (2 copies,
        /// price, EAN code), then one ZPL job per jacket (3), each with its own RFID serial, written
        /// in the tag and in serialrfid.
        /// </summary>
        [Fact]
        public void I2_EltronBon_Print_LignesDeMouvement_EtiquettesEtRFID()
        {
            Donnees();
            ParamIDirect.OptionIDirect.EltronDelay = 1;
            ParamIDirect.OptionIDirect.EltronDelayo1 = 1;
            long avant = Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM serialrfid WHERE gtin = '03012345000024'"));
            string sortie;
            using (var ctx = Contexte())
                sortie = Imprimer(ctx, new OptionBons
                {
                    TypeMvt = MetierMvt.TypeRealMvt.ReceptionFournisseur,
                    Ligne = new List<string> { K(19).ToString(), K(21).ToString() },
                });

            // EPL: euro setup once, model, price with the euro of the printer (0xD5), EAN, 2 copies.
            Assert.StartsWith("N\nD15\noRE\n", sortie);
            Assert.Contains("\"ELT1\"", sortie);
            Assert.Contains("\"  49,90\u00d5\"\n", sortie);
            Assert.Contains("E30,2,1,80,B,\"3012345000017\"", sortie);
            Assert.Contains("P2\n", sortie);
            // ZPL: three jobs, GTIN barcode, a distinct EPC each in the QR code and in the tag.
            var epc = Regex.Matches(sortie, @"\^RFW,H\^FD([0-9A-F]{24})\^FS").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(3, epc.Count);
            Assert.Equal(3, epc.Distinct().Count());
            foreach (string e in epc)
                Assert.Contains("^FDLA," + e + "^FS", sortie);
            Assert.Contains("^FD03012345000024^FS", sortie);
            // Classification read from the end of the model's chain: sector, type/season, class.
            Assert.Contains("^FDNORD^FS", sortie);
            Assert.Contains("^FDPERM/HIVER 2031^FS", sortie);
            Assert.Equal(avant + 3, Convert.ToInt64(TestDb.Scalar($"SELECT count(*) FROM serialrfid WHERE gtin = '03012345000024' AND no_dispotaille = {K(14)}")));
        }

        /// <summary>
        /// I2 from the program: the treatment ETIQUETTES (--maj) of the till's plug-in prints the
        /// labels of the reception document on the label port set on the parameters screen.
        /// </summary>
        [Fact]
        public void I2_MAJEtiquettes_DocumentSurLePortDEtiquettes()
        {
            Donnees();
            string port = NouveauPort();
            Contexte().Dispose();
            if (!PlugIns.PluginManager.Plugins.OfType<quaveZa.PlugInfos>().Any()) PlugIns.PluginManager.Register(new quaveZa.PlugInfos());
            if (!PlugIns.PluginManager.Plugins.OfType<norteRo.PluginGestionStock>().Any()) PlugIns.PluginManager.Register(new norteRo.PluginGestionStock());
            if (!PlugIns.PluginManager.Plugins.OfType<Ventes.PluginVentes>().Any()) PlugIns.PluginManager.Register(new Ventes.PluginVentes());
            var env = RepEnvironment.Current;
            Polaris.Parametres.GestionParametres.Initialiser(env, K(0), "poste-009");
            Polaris.Parametres.GestionParametres.Enregistrer(env, new Dictionary<string, object> { { "PortEltron", port }, { "EltronBonActif", false } });
            ParamIDirect.OptionIDirect.EltronDelay = ParamIDirect.OptionIDirect.EltronDelayo1 = 1;
            var sortie = new StringWriter();
            Assert.True(0 == Polaris.LigneDeCommande.Executer(new[] { "--maj", "ETIQUETTES", K(18).ToString() }, sortie, env), sortie.ToString());
            string epl = Lu(port);
            Assert.Contains("\"ELT1\"", epl);
            Assert.Contains("P2\n", epl);
            Assert.Equal(3, Regex.Matches(epl, @"\^RFW,H").Count);
        }

        /// <summary>
        /// I2 from a saved filter: no lines given, LoadData reads the lines that the user's filter
        /// keeps (here the model of the jacket); the labels read are then printed as they are.
        /// </summary>
        [Fact]
        public void I2_EltronBon_LoadData_FiltreEnregistre()
        {
            Donnees();
            using (var ctx = Contexte())
            {
                var options = new OptionBons
                {
                    TypeMvt = MetierMvt.TypeRealMvt.ReceptionFournisseur,
                    XmlFilter = $"<filters quarantine=\"No\"><Modele mode=\"Include\"><i>{K(8)}</i></Modele></filters>",
                };
                List<InfoEtiquetteEltron> etiquettes = EltronBon.LoadData(ctx.ProgressTraitment, options);
                var lue = Assert.Single(etiquettes);
                Assert.Equal("ELT2", lue.Code_Modele);
                Assert.Equal(3, lue.Qte);
                Assert.Equal("octo+ 1", lue.etiquette);

                lue.etiquette = "type 1";
                options.EtiquetteDataLoaded = etiquettes;
                string sortie = Imprimer(ctx, options);
                Assert.Equal("P3", sortie.Split('\n').Single(l => l.StartsWith("P")));
            }
        }

        /// <summary>
        /// Lines of a sale (sales tables) print the quantity delivered at the sale price; the
        /// layout can be forced for every label.
        /// </summary>
        [Fact]
        public void I2_EltronBon_Vente_PrixDeVenteEtEtiquetteForcee()
        {
            Donnees();
            using (var ctx = Contexte())
            {
                var l = EltronBon.LoadData(ctx.ProgressTraitment, new OptionBons
                {
                    TypeMvt = MetierMvt.TypeRealMvt.Vente,
                    Ligne = new List<string> { K(31).ToString() },
                    PrintToEtqNo = K(2).ToString(),
                });
                var e = Assert.Single(l);
                Assert.Equal(39.90m, e.Pv);
                Assert.Equal(1, e.Qte);
                Assert.Equal("octo+ 1", e.etiquette);
            }
        }

        /// <summary>No lines and no labels read: nothing to print, an error; the file stays empty.</summary>
        [Fact]
        public void I2_EltronBon_SansDonnees_Erreur()
        {
            string port = NouveauPort();
            using (var ctx = Contexte())
                Assert.Throws<UEG_Exception>(() => new EltronBon { NomPort = port }.Print(ctx, new OptionBons()));
            Assert.Equal(0, new FileInfo(port).Length);
        }

        /// <summary>Each call of CalculRFID takes a new serial of the GTIN: two tags never share an EPC.</summary>
        [Fact]
        public void I2_CalculRFID_SerieSuivante()
        {
            using (var ctx = Contexte())
            {
                var pilote = new EltronBon();
                string a = pilote.CalculRFID(ctx, "03012345000031", K(50));
                string b = pilote.CalculRFID(ctx, "03012345000031", K(50));
                Assert.Equal(24, a.Length);
                Assert.StartsWith("30", a);
                Assert.NotEqual(a, b);
                // Same GTIN part (company prefix, item), serial part differs.
                Assert.Equal(a.Substring(0, 14), b.Substring(0, 14));
            }
        }
    }
}
