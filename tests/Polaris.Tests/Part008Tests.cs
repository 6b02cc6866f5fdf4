using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Filters;
using Filters.Extractor;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Polaris.Tests
{
    /// <summary>
    /// Data of part 008's tests: stores, sales, clients, classification, models... under keys of
    /// their own, and the user parameters the filter catalogue is built from.
    /// </summary>
    public class Part008Fixture
    {
        public static long K(int n) => 8000000000L + n * 16384L;

        public readonly ParamsValues Params;
        public readonly string CacheDir;
        public readonly DateTime Now = DateTime.Now;

        public static string D(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        public Part008Fixture()
        {
            Params = new ParamsValues(new ParamsSet());
            var v = new Dictionary<string, string>();
            for (int i = 1; i <= 60; i++) v["ParamsModUsePropriete" + i] = "-1";
            for (int i = 1; i <= 40; i++) v["ParamsCritUsePropriete" + i] = "-1";
            v["ParamsModUsePropriete1"] = "1";
            v["ParamsModTypePropriete1"] = ((int)LocalComportement.TypePropriete.BOOLEEN).ToString();
            v["ParamsModNamePropriete1"] = "Soldé";
            v["ParamsClassUseCat1"] = "1";
            v["ParamsClassUseCat2"] = "-1";
            v["ParamsClassNameCat1"] = "Saison";
            v["ParametreClassification"] = "Rayon;Famille;Sous-famille";
            Params.SetStored(v);
            Parametre.CurrentUser.Init(Params, "test008");

            CacheDir = Path.Combine(Path.GetTempPath(), "polaris-filtercache-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(CacheDir);
            ExtractCategory.BaseCachePath = Path.Combine(CacheDir, "filtercache-{0}.xml");
            FilterComponent.ReconstructBuildinCategories(Params);

            DateTime hier = Now.Date.AddDays(-1);
            TestDb.Exec($@"
INSERT INTO societe (no_societe, nom) VALUES ({K(1)}, 'Nord');
INSERT INTO magasin (no_magasin, code_magasin, nom, ville, no_societe, quarantaine) VALUES
 ({K(10)}, 801, 'Lille centre', 'Lille', {K(1)}, 0), ({K(11)}, 802, 'Arras', 'Arras', {K(1)}, 0), ({K(12)}, 803, 'Fermé', 'Douai', {K(1)}, 1);
INSERT INTO adresses (no_adresses, code_postal, ville) VALUES ({K(25)}, '59800', 'Lille'), ({K(26)}, '62000', 'Arras');
INSERT INTO familleclient (no_familleclient, no_adresses) VALUES ({K(20)}, {K(25)}), ({K(21)}, {K(26)});
INSERT INTO membre (no_membre, nom, prenom, no_familleclient, chef) VALUES
 ({K(30)}, 'Martin', 'Anne', {K(20)}, true), ({K(31)}, 'Durand', 'Paul', {K(20)}, false), ({K(32)}, 'Petit', 'Lea', {K(21)}, true);
INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({K(40)}, 81, 'Morel', 'Jean');
INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte, no_membre, no_vendeur, quarantaine) VALUES
 ({K(50)}, {K(10)}, 1, '{D(hier.AddHours(10))}', {K(30)}, {K(40)}, 0),
 ({K(51)}, {K(10)}, 2, '{D(Now.Date.AddDays(-40).AddHours(15))}', {K(31)}, {K(40)}, 0),
 ({K(52)}, {K(11)}, 1, '{D(hier.AddHours(16))}', {K(31)}, {K(40)}, 0),
 ({K(53)}, {K(10)}, 1, '{D(hier.AddHours(9))}', {K(32)}, {K(40)}, 1),
 ({K(54)}, {K(11)}, 1, '{D(Now.Date.AddHours(11))}', {K(32)}, {K(40)}, 0);
INSERT INTO classification (no_classification, code, libelle, no_classificationlien, terminal) VALUES
 ({K(60)}, 'r81', 'Homme', NULL, false), ({K(61)}, 'f81', 'Chemises', {K(60)}, false), ({K(62)}, 's81', 'Manches longues', {K(61)}, true),
 ({K(63)}, 'r82', 'Femme', NULL, false), ({K(64)}, 'f82', 'Robes', {K(63)}, false), ({K(65)}, 's82', 'Robes longues', {K(64)}, true);
INSERT INTO modele (no_modele, code_modele, libelle, no_classification, propriete1) VALUES
 ({K(70)}, 'M81', 'Chemise Oxford', {K(62)}, '1'), ({K(71)}, 'M82', 'Robe Lin', {K(65)}, '0');
INSERT INTO critmod (no_critmod, no_modele, pva) VALUES ({K(80)}, {K(70)}, 25), ({K(81)}, {K(71)}, 5);
INSERT INTO mvtmagasin (no_mvtmagasin, no_magasin, datevaleur) VALUES
 ({K(90)}, {K(10)}, '{D(Now)}'), ({K(91)}, {K(10)}, '{D(new DateTime(Now.Year, Now.Month, 1).AddDays(-1))}');
");
        }
    }

    public class Part008Tests : IClassFixture<Part008Fixture>
    {
        readonly Part008Fixture F;
        static long K(int n) => Part008Fixture.K(n);

        public Part008Tests(Part008Fixture fixture) { F = fixture; }

        UserFilterComponent Filtre(string Query, string Session = "")
        {
            return new UserFilterComponent(TestDb.Pool, F.Params, Session, Query);
        }

        /// <summary>Keys (column 1) of the rows of the query restricted by the filter, among this test's rows.</summary>
        static List<long> Rows(string Select, string Key, FilterComponent Filter, int From, int To)
        {
            string sql = Select + " WHERE " + Key + " BETWEEN " + K(From) + " AND " + K(To);
            if (Filter.SQLFilter != "")
                sql += " AND " + Filter.SQLFilter;
            var rows = new List<long>();
            var r = new SQLDirectReader(TestDb.Pool, sql + " ORDER BY 1");
            r.DatasTraitment += (rd, res) => { while (res.DataReader.Read()) rows.Add(Convert.ToInt64(res.DataReader.GetValue(0))); };
            r.Execute(new ProgressTraitment());
            return rows;
        }

        static string Sel(params long[] keys) => string.Join(",", keys);

        // F1: a saved filter (XML) turned into the WHERE (and HAVING) of a query over the sales.
        [Fact]
        public void F1_SavedFilterXml_GivesWhereOfQuery()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            f.XMLFilter = $"<filters quarantine=\"No\"><Magasin mode=\"Include\" MD=\"False\" CD=\"False\"><i>{K(10)}</i></Magasin></filters>";

            Assert.Contains("e.no_magasin ", f.SQLFilter);
            // Store A's sales, without the quarantined one.
            Assert.Equal(Sel(K(50), K(51)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59).ToArray()));

            // HAVING side: the clients with at least two sales.
            var g = new UserFilterComponent(TestDb.Pool, F.Params, "") { ActiveHaving = true };
            g.FilterQuery("SELECT e.no_membre FROM entvte AS e");
            g.XMLFilter = "<filters quarantine=\"No\"><Decimal.NbVentes imode=\"Include\" dmode=\"Superieur\" pstart=\"2\" pend=\"0\" /></filters>";
            Assert.Contains("(COUNT(DISTINCT e.no_entvte))>='2'", g.SQLFilterHaving);
            Assert.DoesNotContain("COUNT", g.SQLFilter);
            var clients = new List<long>();
            var r = new SQLDirectReader(TestDb.Pool, $"SELECT e.no_membre FROM entvte AS e WHERE e.no_entvte BETWEEN {K(50)} AND {K(59)} AND {g.SQLFilter} GROUP BY e.no_membre HAVING {g.SQLFilterHaving}");
            r.DatasTraitment += (rd, res) => { while (res.DataReader.Read()) clients.Add(Convert.ToInt64(res.DataReader.GetValue(0))); };
            r.Execute(new ProgressTraitment());
            Assert.Equal(Sel(K(31)), Sel(clients.ToArray()));
            // Excluding the count 2 keeps the clients with more sales only.
            g.Exclude("Decimal.NbVentes", "2");
            Assert.Equal(Filter.FilterMode.Exclude, g.RAWFilter["Decimal.NbVentes"]["2"]);
            Assert.Contains("(COUNT(DISTINCT e.no_entvte))>='2.01'", g.SQLFilterHaving);
        }

        // F2: the catalogue of built-in categories: data files, user parameters (property slots,
        // categories in use), classification levels.
        [Fact]
        public void F2_Catalogue_FromDataFilesParametersAndClassification()
        {
            var f = Filtre("SELECT m.no_modele FROM modele AS m");
            var ids = f.GetPossiblesCategories().Select(c => c.ExtractInfos.Id).ToList();
            foreach (string id in new[] { "Magasin", "Date.Vte", "Categorie1", "Rayon", "Famille", "RFS", "classification0", "classification1", "ClassificationFull", "Propriete_pm1" })
                Assert.Contains(id, ids);
            Assert.DoesNotContain("Categorie2", ids);          // not used by the parameters
            Assert.DoesNotContain("Propriete_pm2", ids);
            Assert.Equal("Saison", f.GetCategoryById("Categorie1").ExtractInfos.GetLocalizedTitle(F.Params));

            // The deepest level (RFS) keeps the models under the chosen rayon.
            f.ForceSelectListe("RFS", new List<string> { K(60).ToString() });
            Assert.Equal(Sel(K(70)), Sel(Rows("SELECT m.no_modele FROM modele AS m", "m.no_modele", f, 70, 79).ToArray()));
            // The model property of the parameters is a category too.
            var g = Filtre("SELECT m.no_modele FROM modele AS m");
            g.ForceSelectListe("Propriete_pm1", new List<string> { "true" });
            Assert.Contains("m.Propriete1 = '1'", g.SQLFilter);
        }

        // F3: the values of a category read from the database, kept in memory and in the disk cache.
        [Fact]
        public void F3_CategoryValues_FromDatabase_WithCache()
        {
            ExtractCategory.GeneralUseDiskCache = true;
            try
            {
                var f = Filtre("SELECT mag.no_magasin FROM magasin AS mag");
                f.LoadAllDatas(new ProgressTraitment());
                ExtractCategory magasins = f["Magasin"].Category;

                Assert.Equal("801 - Lille centre", magasins[K(10).ToString()].GetTitre(F.Params));
                Assert.Null(magasins[K(12).ToString()]);        // quarantined store
                Assert.Equal("Nord", magasins.GetBranch(magasins[K(11).ToString()].Branches[0]));
                string cache = File.ReadAllText(Path.Combine(F.CacheDir, "filtercache-Magasin.xml"));
                Assert.Contains("<Identifier>" + K(11) + "</Identifier>", cache);
                Assert.Contains("<string>Nord</string>", cache);
            }
            finally
            {
                ExtractCategory.GeneralUseDiskCache = false;
            }
        }

        // F4: filters forced on the sessions of a profile: the program reads them with the
        // parameters; the business context's filters then restrict every query, and the forced
        // list of tables gets their SQL.
        [Fact]
        public void F4_ForcedSessionFilters_RestrictEveryQuery()
        {
            TestDb.Exec($@"INSERT INTO profil (no_profil, filtre_xml) VALUES ({K(100)},
 '<filters quarantine=""No""><Magasin mode=""Exclude""><i>{K(10)}</i></Magasin></filters>')");
            var env = new RepGestionBase.RepEnvironment(TestDb.Pool, null);
            try
            {
                Polaris.Parametres.GestionParametres.Initialiser(env, K(10), "poste008", K(100).ToString(), "test008");
                var contexte = new RepGestionBase.ContexteMetier(new ProgressTraitment(), env);

                UserFilterComponent f = contexte.CreateFilter();
                f.FilterQuery("SELECT e.no_entvte FROM entvte AS e");

                Assert.Contains("NOT IN ('" + K(10) + "')", FilterComponent.DataFilters["magasin AS mag LEFT JOIN societe AS soc ON (mag.no_societe = soc.no_societe)"]);
                Assert.False(f.IsAuthorizedByForcedFilter("Magasin", K(10).ToString()));
                Assert.Equal(Sel(K(52), K(54)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59).ToArray()));
            }
            finally
            {
                // The other tests read the catalogue built on this class's parameters.
                Parametre.CurrentUser.Init(F.Params, "test008");
                FilterComponent.ReconstructBuildinCategories(F.Params);
            }
        }

        // F5: nested dynamic filters: clients who bought in store B and are in family Y (INTERSECT);
        // clients who bought in store A except those who bought in store B (EXCEPT).
        [Fact]
        public void F5_NestedDynamicFilters_UnionExceptIntersect()
        {
            var f = Filtre("SELECT m.no_membre FROM membre AS m");
            f.Include("Membre", "AchatsClient", "Magasin", K(11).ToString());
            Assert.Equal(Sel(K(31), K(32)), Sel(Rows("SELECT m.no_membre FROM membre AS m", "m.no_membre", f, 30, 39).ToArray()));

            f.Include("Membre", "FicheClient", "FamilleClient", K(21).ToString());
            Assert.Contains(" INTERSECT ", f.SQLFilter);
            Assert.Equal(Sel(K(32)), Sel(Rows("SELECT m.no_membre FROM membre AS m", "m.no_membre", f, 30, 39).ToArray()));

            var g = Filtre("SELECT m.no_membre FROM membre AS m");
            g.Include("Membre", "AchatsClient", "Magasin", K(10).ToString());
            var sauf = new Filters.Dynamique.DynamiqueSaves("sauf Arras", 1) { FilterMode = Filter.FilterMode.Exclude };
            sauf.Add("AchatsClient", new Filters.Dynamique.DynamiqueSave("AchatsClient", ""));
            g.GetDataDynamique("Membre").Add(1, sauf);
            g.CreateFilterComponent("Membre-AchatsClient-1", FilterComponent.FiltreDynamique.DicDonnee["AchatsClient"]).ForceSelectListe("Magasin", new List<string> { K(11).ToString() });
            g.Invalidate();
            Assert.Contains(" EXCEPT ", g.SQLFilter);
            Assert.Equal(Sel(K(30)), Sel(Rows("SELECT m.no_membre FROM membre AS m", "m.no_membre", g, 30, 39).ToArray()));
        }

        // F6: the text summary of the active filters.
        [Fact]
        public void F6_TextualSummary_OfActiveFilters()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            f.ForceSelectListe("Magasin", new List<string> { K(10).ToString() });
            f.GetRawDateFilter("Date.Vte", true).Date.Mode = FilterDateData.CurrentDayMinus1;

            FilterShowData[] lignes = f.GetTextualFilters(new ProgressTraitment(), CultureInfo.GetCultureInfo("fr-FR"));
            // Once the stores are loaded, the shorter list is told: only Lille, or all but the others.
            Assert.Contains(lignes, l => l.Category == "Magasin" && (l.List == "que les éléments suivants : 801 - Lille centre."
                || l.List.StartsWith("tous les éléments sauf ") && l.List.Contains("802 - Arras") && !l.List.Contains("Lille")));
            Assert.Contains(lignes, l => l.Category == "Date de vente" && l.List.Contains("«veille»"));
            Assert.Contains(lignes, l => l.Category == "Quarantaine activée");
        }

        // F7: relative dates and times: yesterday, the morning, the valuation date "start of month".
        [Fact]
        public void F7_RelativeDatesAndTimes()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            f.GetRawDateFilter("Date.Vte", true).Date.Mode = FilterDateData.CurrentDayMinus1;
            Assert.Equal(Sel(K(50), K(52)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59).ToArray()));

            f.GetRawFilter("Date.Vte").IncludeAll();
            var heure = (TimeFilter)f.RAWFilter.GetOrCreateFilter("Heure.Vte");
            heure.TimeMode = FilterTimeData.Matin;
            f.Invalidate();
            Assert.Equal(Sel(K(50), K(54)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59).ToArray()));
            // Excluding every time leaves no row, even when the filter read its range as excluded.
            heure.InterpretMode = Filter.FilterMode.Exclude;
            heure.ExcludeAll();
            f.Invalidate();
            Assert.Empty(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59));

            var g = Filtre("SELECT mm.no_mvtmagasin FROM mvtmagasin AS mm");
            var periode = (DateFilterPeriode)g.RAWFilter.GetOrCreateFilter("DateP.Valorisation");
            periode.Date.Mode = FilterDatePeriodeData.DebutMois;
            g.Invalidate();
            Assert.Equal(Sel(K(90)), Sel(Rows("SELECT mm.no_mvtmagasin FROM mvtmagasin AS mm", "mm.no_mvtmagasin", g, 90, 99).ToArray()));
        }

        // F8: a selection saved as XML and restored into another component gives the same rows.
        [Fact]
        public void F8_Selection_SavedAndRestoredAsXml()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            f.ForceSelectListe("Magasin", new List<string> { K(10).ToString(), K(11).ToString() });
            f.GetRawDateFilter("Date.Vte", true).Date.DefinirDates(F.Now.Date.AddDays(-2), F.Now.Date);
            f.Exclude("Caisse", "2");
            f.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Yes;
            string xml = f.XMLFilter;

            var g = Filtre("SELECT e.no_entvte FROM entvte AS e");
            g.XMLFilter = xml;
            Assert.Equal(xml, g.XMLFilter);
            Assert.Equal(f.SQLFilter, g.SQLFilter);
            Assert.Equal(Sel(K(50), K(52), K(53), K(54)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", g, 50, 59).ToArray()));
        }

        // Rule: a year offset on "this week" gives the same week number a year earlier, starting
        // on the first day of the week of the parameters (Monday by default).
        [Fact]
        public void DateComplexe_YearOffset_KeepsWeekNumber()
        {
            var cetteSemaine = new Filters.Data.DateComplexe { Mode = FilterDateData.CurrentWeek };
            var anDernier = new Filters.Data.DateComplexe { Mode = FilterDateData.CurrentWeek, AnneeX = -1 };
            DateTime debut = anDernier.CalculDateDebut();

            Assert.Equal(DayOfWeek.Monday, debut.DayOfWeek);
            Assert.Equal(debut.AddDays(7).AddMilliseconds(-1), anDernier.CalculDateFin());
            int n0 = cetteSemaine.SemaineNumber(cetteSemaine.CalculDateDebut()), n1 = anDernier.SemaineNumber(debut);
            Assert.True(n0 == n1 || (n0 >= 52 && n1 >= 52), n0 + " / " + n1);
            Assert.InRange((cetteSemaine.CalculDateDebut() - debut).TotalDays, 357, 371);
        }

        // Rule: quarantined rows are hidden by default, shown with Yes, alone with Only.
        [Fact]
        public void Quarantine_States()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            Assert.DoesNotContain(K(53), Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59));
            f.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Only;
            Assert.Equal(Sel(K(53)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59).ToArray()));
            Assert.True(f.FilterActive);
        }

        // Rule: once the values are loaded, the shorter list is written (NOT IN for few excluded).
        [Fact]
        public void LoadedCategory_WritesShorterList()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            f.LoadAllDatas(new ProgressTraitment());
            f.Exclude("Caisse", "2");
            Assert.Contains("e.caisse NOT IN ('2')", f.SQLFilter);
            Assert.Equal(Sel(K(50), K(52), K(54)), Sel(Rows("SELECT e.no_entvte FROM entvte AS e", "e.no_entvte", f, 50, 59).ToArray()));
        }

        // Rule: a category mapped through a sub-query (postcode of the household) selects, and
        // excludes, through that sub-query.
        [Fact]
        public void SubQueryCategory_IncludesAndExcludes()
        {
            var f = Filtre("SELECT m.no_membre FROM membre AS m");
            f.ForceSelectListe("CodesPostauxClient", new List<string> { "59800" });
            Assert.Equal(Sel(K(30), K(31)), Sel(Rows("SELECT m.no_membre FROM membre AS m", "m.no_membre", f, 30, 39).ToArray()));
            f.RAWFilter["CodesPostauxClient"].SaveMode = Filter.FilterMode.Exclude;
            f.RAWFilter["CodesPostauxClient"]["59800"] = Filter.FilterMode.Exclude;
            f.Invalidate();
            Assert.Contains(" not in (", f.SQLFilter);
            Assert.Equal(Sel(K(32)), Sel(Rows("SELECT m.no_membre FROM membre AS m", "m.no_membre", f, 30, 39).ToArray()));
        }

        // Rule: the Include/Exclude lists of categories restrict what the query offers.
        [Fact]
        public void IncludeId_RestrictsCategories()
        {
            var f = new UserFilterComponent(TestDb.Pool, F.Params, "");
            f.IncludeId.Add("Caisse");
            f.FilterQuery("SELECT e.no_entvte FROM entvte AS e");
            Assert.True(f.Contains("Caisse"));
            Assert.False(f.Contains("Magasin"));
            f.Include("Magasin", K(10).ToString());       // not offered: no condition
            Assert.DoesNotContain("no_magasin", f.SQLFilter);
        }

        // Error path: a saved filter naming one category twice is refused.
        [Fact]
        public void SavedFilter_WithRepeatedCategory_IsRefused()
        {
            var f = Filtre("SELECT e.no_entvte FROM entvte AS e");
            Assert.Throws<ArgumentException>(() => f.XMLFilter = "<filters><Caisse mode=\"Include\"><i>1</i></Caisse><Caisse mode=\"Include\"><i>2</i></Caisse></filters>");
        }

        // Error path: a dynamic filter that no definition names cannot be used.
        [Fact]
        public void DynamicFilter_WithoutDefinition_Throws()
        {
            var f = Filtre("SELECT m.no_membre FROM membre AS m");
            Assert.Throws<KeyNotFoundException>(() => f.Include("Membre", "Inconnu", "Magasin", K(10).ToString()));
        }
    }
}
