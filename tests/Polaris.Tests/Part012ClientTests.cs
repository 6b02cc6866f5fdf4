using System;
using System.Collections.Generic;
using System.IO;
using mellaNia.Common;
using mellaNia.TacheCron;
using NetworkLayer.Utilitaires;
using Polaris.Taches;
using PlugIns;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Part 012_mellaNia: the customer files of the task "Importations" (M1, importer IClient) run by
    /// the task's label (the plug-in registered as the loader would with the licence option
    /// TB_REFERENCER, which is not granted here), with the parameters the plug-ins declare.
    /// </summary>
    public class Part012ClientTests
    {
        static long K(int n) => 120900000000L + n * 16384L;

        static RepEnvironment Programme()
        {
            if (PluginTaches.FindCronTache("Importations") == null)
                PluginManager.Register(new mellaNia.PlugInfos());
            var set = new ParamsSet();
            new norteRo.PluginGestionStock().SetParamsList(set);
            new mellaNia.PlugInfos().SetParamsList(set);
            var valeurs = new ParamsValues(set);
            var env = new RepEnvironment(TestDb.Pool, valeurs) { NUR = 0 };
            RepEnvironment.Current = env;
            // The mailing lists the customer files name (courier, e-mail, SMS, phone).
            TestDb.Exec(@"INSERT INTO clidiffusion (no_clidiffusion, libelle, canal) VALUES (16384, 'Courrier', 0), (32768, 'E-mail', 1)
ON CONFLICT DO NOTHING;");
            return env;
        }

        static string Dossier()
        {
            string d = Path.Combine(Path.GetTempPath(), "polaris-clients-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>
        /// A supplier's reference whose customer files are "code;nom;prénom;mail;adresse;code
        /// postal;ville;type de carte;points;liste e-mail;groupe;chef" after a header line, and its
        /// card type (label "carte n").
        /// </summary>
        static void Referencier(int n, bool CodesLibres = false, bool MotDePasse = false)
        {
            var options = new OptionImp();
            if (MotDePasse)
                options[TImp.Client].SetChamp(ChampDImportation.MotDePasse, 12);
            options[TImp.Client].SetChamp(ChampDImportation.Gencod, 0).SetChamp(ChampDImportation.NomClient, 1)
                .SetChamp(ChampDImportation.PrenomClient, 2).SetChamp(ChampDImportation.email, 3)
                .SetChamp(ChampDImportation.Adresse1, 4).SetChamp(ChampDImportation.CodePostal, 5).SetChamp(ChampDImportation.Ville, 6)
                .SetChamp(ChampDImportation.TypeCarte, 7).SetChamp(ChampDImportation.NPoint, 8).SetChamp(ChampDImportation.ld_Email, 9)
                .SetChamp(ChampDImportation.GroupeFamilleClient, 10).SetChamp(ChampDImportation.ChefClient, 11)
                .SetOption(OptionImportion.Separateur, TSeparateur.PointVirgule).SetOption(OptionImportion.SautLigne, 1)
                .SetOption(OptionImportion.CodeBizarre, CodesLibres ? TBool.True : TBool.False);
            TestDb.Exec($@"
INSERT INTO fournisseur (no_fournisseur, nom) VALUES ({K(n * 10 + 1)}, 'Fichier clients {n}');
INSERT INTO param_referencier (no_param_referencier, libelle, no_fournisseur, donneexml) VALUES ({K(n * 10 + 2)}, 'clients {n}', {K(n * 10 + 1)}, '{options.ToXml().Replace("'", "''")}');
INSERT INTO typecarte (no_typecarte, libelle) VALUES ({K(n * 10 + 3)}, 'carte {n}');");
        }

        static ralrifen_Systeme.Utilitaire.CronTache.CronTacheRunOutArgs Lancer(RepEnvironment env, int n, string Dir, string Masque)
        {
            var args = new CronArgsImportation { No_Param_Referencier = K(n * 10 + 2).ToString(), No_Magasin = "16384", URL = new VNWURL { Protocol = "file", Path = Dir } };
            args.TypeFileImport.Add(new CronArgsImportation.ImportFile { TImp = TImp.Client, TypeFile = Masque });
            GestionTaches.EnregistrerArgs(env, "Importations", args.ToXml());
            return GestionTaches.Executer(env, "Importations");
        }

        const string Entete = "code;nom;prenom;mail;adresse;cp;ville;carte;points;email;groupe;chef\n";

        static object Valeur(string Sql) => TestDb.Scalar(Sql);

        // M1: a customer file of the folder creates each customer: the member, his client family in
        // the task's store with its address, his card of the kind named with its points and its
        // code (the leading zeros dropped), and his place on the e-mail list.
        [Fact]
        public void M1_Importations_ClientsDepuisUnDossier()
        {
            var env = Programme();
            Referencier(1);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "clients.csv"), Entete
                + "0012091;Quennec;Maelle;Maelle.Quennec@Exemple-Import.fr;1 rue des Lilas;75001;Paris;carte 1;120;oui;;\n"
                + "12092;Vauquelin;Paul;;;;;;0;non;;\n");
            var res = Lancer(env, 1, dir, "clients*.csv");
            Assert.False(res.IsError, res.Message);

            long membre = Convert.ToInt64(Valeur("SELECT no_membre FROM membre WHERE nom = 'QUENNEC' AND prenom = 'maelle'"));
            Assert.Equal("maelle.quennec@exemple-import.fr", Valeur($"SELECT mail FROM membre WHERE no_membre = {membre}"));
            Assert.Equal(true, Valeur($"SELECT chef FROM membre WHERE no_membre = {membre}"));
            Assert.Equal("1 rue des Lilas|75001|Paris|1949696|16384", Valeur($@"SELECT a.adresse1 || '|' || a.code_postal || '|' || a.ville || '|' || a.no_pays || '|' || f.no_magasin
FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) WHERE m.no_membre = {membre}"));
            Assert.Equal($"{K(13)}|120", Valeur($"SELECT no_typecarte || '|' || n_point::int FROM carte WHERE no_membre = {membre}"));
            Assert.Equal("12091", Valeur($@"SELECT co.code FROM carte c JOIN codecarte cc USING (no_carte) JOIN code co ON (co.no_code = cc.no_code)
WHERE c.no_membre = {membre} AND co.type = 7"));
            Assert.Equal(32768L, Convert.ToInt64(Valeur($"SELECT string_agg(no_clidiffusion::text, ',') FROM clidiffusionlien WHERE no_membre = {membre}")));

            // The second customer: the default card kind of the parameters (no kind named), no list.
            long martin = Convert.ToInt64(Valeur("SELECT no_membre FROM membre WHERE nom = 'VAUQUELIN' AND prenom = 'paul'"));
            Assert.Equal(16384L, Convert.ToInt64(Valeur($"SELECT no_typecarte FROM carte WHERE no_membre = {martin}")));
            Assert.Equal(0L, Convert.ToInt64(Valeur($"SELECT count(*) FROM clidiffusionlien WHERE no_membre = {martin}")));
            Assert.NotEqual(Valeur($"SELECT no_familleclient FROM membre WHERE no_membre = {membre}"), Valeur($"SELECT no_familleclient FROM membre WHERE no_membre = {martin}"));
        }
        // A customer already known by his card's code (here with leading zeros) is updated, not
        // created again: his address and his card's points change, his card keeps its one code and
        // he is not put on the list a second time.
        [Fact]
        public void M1_ImportationClients_ClientConnuParSonCode_MisAJour()
        {
            var env = Programme();
            Referencier(2);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "clients-a.csv"), Entete + "12101;Lescaut;Anne;anne.lescaut@exemple-import.fr;2 place Verte;69001;Lyon;carte 2;10;oui;;\n");
            Assert.False(Lancer(env, 2, dir, "clients-a.csv").IsError);
            long membre = Convert.ToInt64(Valeur("SELECT no_membre FROM membre WHERE nom = 'LESCAUT'"));

            File.WriteAllText(Path.Combine(dir, "clients-b.csv"), Entete + "0012101;Lescaut;Anne;anne.lescaut@exemple-import.fr;5 quai Bleu;13001;Marseille;carte 2;50;oui;;\n");
            var res = Lancer(env, 2, dir, "clients-b.csv");
            Assert.False(res.IsError, res.Message);

            Assert.Equal(1L, Convert.ToInt64(Valeur("SELECT count(*) FROM membre WHERE nom = 'LESCAUT'")));
            Assert.Equal("5 quai Bleu|Marseille", Valeur($@"SELECT a.adresse1 || '|' || a.ville FROM membre m JOIN familleclient f USING (no_familleclient)
JOIN adresses a ON (a.no_adresses = f.no_adresses) WHERE m.no_membre = {membre}"));
            Assert.Equal(50L, Convert.ToInt64(Valeur($"SELECT n_point FROM carte WHERE no_membre = {membre}")));
            Assert.Equal(1L, Convert.ToInt64(Valeur($"SELECT count(*) FROM carte c JOIN codecarte cc USING (no_carte) WHERE c.no_membre = {membre}")));
            Assert.Equal(1L, Convert.ToInt64(Valeur("SELECT count(*) FROM code WHERE code = '12101'")));
            Assert.Equal(1L, Convert.ToInt64(Valeur($"SELECT count(*) FROM clidiffusionlien WHERE no_membre = {membre}")));
        }

        // The lines of one family group make one client family: its head (chef) is written first
        // with the family; the others join it as members, each with his own card and code.
        [Fact]
        public void M1_ImportationClients_GroupeFamille_UneFamilleUnChef()
        {
            var env = Programme();
            Referencier(3);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "familles.csv"), Entete
                + "12301;Morvandiau;Luc;;;;;carte 3;5;non;F1;non\n"
                + "12302;Morvandiau;Claire;;8 rue Haute;44000;Nantes;carte 3;7;non;F1;oui\n");
            var res = Lancer(env, 3, dir, "familles.csv");
            Assert.False(res.IsError, res.Message);

            Assert.Equal(1L, Convert.ToInt64(Valeur("SELECT count(DISTINCT no_familleclient) FROM membre WHERE nom = 'MORVANDIAU'")));
            Assert.Equal("claire", Valeur("SELECT prenom FROM membre WHERE nom = 'MORVANDIAU' AND chef"));
            Assert.Equal("Nantes", Valeur("SELECT a.ville FROM membre m JOIN familleclient f USING (no_familleclient) JOIN adresses a ON (a.no_adresses = f.no_adresses) WHERE m.nom = 'MORVANDIAU' AND m.prenom = 'luc'"));
            Assert.Equal("12301|5", Valeur($@"SELECT co.code || '|' || c.n_point::int FROM membre m JOIN carte c USING (no_membre) JOIN codecarte cc USING (no_carte)
JOIN code co ON (co.no_code = cc.no_code) WHERE m.nom = 'MORVANDIAU' AND m.prenom = 'luc' AND c.no_typecarte = {K(33)}"));
        }

        // A new customer's password (an extra column) is kept as its MD5, hashed once.
        [Fact]
        public void M1_ImportationClients_MotDePasse()
        {
            var env = Programme();
            Referencier(6, MotDePasse: true);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "mdp.csv"), Entete + "12601;Ravenel;Iris;;;;;carte 6;0;non;;;secret\n");
            var res = Lancer(env, 6, dir, "mdp.csv");
            Assert.False(res.IsError, res.Message);
            Assert.Equal(IOLicence.Md5Hash.HexaHash(System.Text.Encoding.UTF8.GetBytes("secret")), Valeur("SELECT motdepasse FROM membre WHERE nom = 'RAVENEL'"));
        }

        // A customer whose data the checks refuse (an e-mail address that is not one) is not
        // written, and the run is reported in error; the other customers of the file are written.
        [Fact]
        public void M1_ImportationClients_ClientRefuseParLesControles()
        {
            var env = Programme();
            Referencier(4);
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "refus.csv"), Entete
                + "12401;Berthelin;Eve;pas-une-adresse;;;;carte 4;0;non;;\n"
                + "12402;Pettigrew;Jean;jean.pettigrew@exemple-import.fr;;;;carte 4;0;non;;\n");
            var res = Lancer(env, 4, dir, "refus.csv");
            Assert.True(res.IsError);
            Assert.Contains("L'adresse mail est invalide", res.Message);

            Assert.Equal(0L, Convert.ToInt64(Valeur("SELECT count(*) FROM membre WHERE nom = 'BERTHELIN'")));
            Assert.Equal(0L, Convert.ToInt64(Valeur("SELECT count(*) FROM code WHERE code = '12401'")));
            Assert.Equal(1L, Convert.ToInt64(Valeur("SELECT count(*) FROM membre WHERE nom = 'PETTIGREW'")));
        }
        // A card code belongs to one card: a new customer whose code is still the code of a live
        // card (of a member no longer live, so not found by it) is refused.
        [Fact]
        public void M1_ImportationClients_CodeDUneAutreCarte_Refuse()
        {
            var env = Programme();
            Referencier(5);
            TestDb.Exec($@"
INSERT INTO membre (no_membre, nom, quarantaine) VALUES ({K(54)}, 'ANCIEN', 1);
INSERT INTO carte (no_carte, no_membre, no_typecarte) VALUES ({K(55)}, {K(54)}, {K(53)});
INSERT INTO code (no_code, code, type) VALUES ({K(56)}, '12501', 7);
INSERT INTO codecarte (no_codecarte, no_carte, no_code) VALUES ({K(57)}, {K(55)}, {K(56)});");
            string dir = Dossier();
            File.WriteAllText(Path.Combine(dir, "code.csv"), Entete + "12501;Novarese;Leo;;;;;carte 5;0;non;;\n");
            var res = Lancer(env, 5, dir, "code.csv");
            Assert.True(res.IsError);
            Assert.Contains("Le code de la carte est déjà celui d'une autre carte", res.Message);
            Assert.Equal(0L, Convert.ToInt64(Valeur("SELECT count(*) FROM membre WHERE nom = 'NOVARESE'")));
        }
    }
}
