/*
 * Keeps a filter selection over database categories and turns it into SQL for a given FROM/JOIN
 * query. FilterQuery reads the table list from the query and matches each allowed ExtractCategory
 * against those tables and the schema from GetLieur, then records the usable ones. RefreshCache
 * then turns _Selection into cached WHERE, HAVING and XML text, adds the session-forced conditions
 * and a quarantine test. Dynamic filters hold nested FilterComponent instances keyed
 * "category-save-group", whose own SQL is joined by INTERSECT, UNION and EXCEPT inside IN(...)
 * subqueries. Static state built by ReconstructBuildinCategories must exist before any component
 * resolves a non-empty query. Mutators mark the cache invalid, and readers rebuild it lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using System.Xml;
using System.IO;


using RepCommon;

using LoadResources;

using Parametre;

using Filters.Extractor;


namespace Filters
{
	/// <summary>
	/// Composant de gestion des filtres d'extraction.
	/// </summary>
	public abstract class FilterComponent : System.ComponentModel.Component, System.Collections.IEnumerable

	{
        /// <summary>
        /// Nom de la colonne de quarantaine
        /// </summary>
        private const string QuarantaineField = "quarantaine";

        /// <summary>
        /// Tables d'extraction forcées par catégorie
        /// </summary>
        private Dictionary<string, string> _PrecisingTables;

        /// <summary>
        /// Paramètres utilisateur
        /// </summary>
        public TemplateObjet.ParamsControl.IParamsValues UserParams;

        /// <summary>
        /// Container created by InitializeComponent and disposed together with this component in
        /// Dispose(true).
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Obtient le lieur vers la base de données
        /// </summary>
        /// <returns></returns>
        public abstract RepGestionSQL.ISqlConnectionsPool GetLieur();

        /// <summary>
        /// Obtient le lien vers le flux distant
        /// </summary>
        /// <returns></returns>
        public abstract RepClient.RepStream GetRepLink();

        /// <summary>
        /// Registering with a non-null container makes the container's disposal dispose this
        /// component too; with null the component is standalone.
        /// </summary>
        public FilterComponent(System.ComponentModel.IContainer container)
        {
            if (container != null)
                container.Add(this);

            // Must run before anything touches `components`, since Dispose relies on it having
            // been created.
            InitializeComponent();
        }

        public FilterComponent()
            : this((System.ComponentModel.IContainer)null)
        {
        }

        /// <summary>
        /// Resolves the query at once. FilterQuery calls the abstract GetLieur, and here that
        /// happens from the base constructor, before the derived constructor body runs. A subclass
        /// used with this overload must therefore be able to return its pool from fields set by
        /// field initializers or by the base chain. In design mode FilterQuery returns immediately
        /// and nothing is resolved.
        /// </summary>
        public FilterComponent(string SqlQuery)
            : this((System.ComponentModel.IContainer)null)
        {
            FilterQuery(SqlQuery);
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed resources are released here, and only when called from Dispose rather
            // than a finalizer, as the disposing flag requires.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

		/// <summary>
		/// Construction des différents filtres vers la base de données
		/// </summary>
		private static void _CreateDataFilters()
		{
			// Locking the shared static dictionary keeps a concurrent ApplyForcedDataFilters or
			// reader from seeing a half-rebuilt table list. Clear discards every previously
			// computed forced SQL string, so after a rebuild each value is "" until
			// ApplyForcedDataFilters runs again.
			lock (DataFilters)
			{
				DataFilters.Clear();
				// Each key is a FROM fragment used verbatim after "FROM " in
				// ApplyForcedDataFilters, so a key may carry aliases and joins, as the
				// sous_famille and magasin entries do.
				DataFilters.Add("sous_famille AS sf", "");
				DataFilters.Add("magasin AS mag LEFT JOIN societe AS soc ON (mag.no_societe = soc.no_societe)", "");
				DataFilters.Add("familleclient", "");
				DataFilters.Add("fournisseur", "");
				DataFilters.Add("marque", "");
				DataFilters.Add("categorie1", "");
				DataFilters.Add("categorie2", "");
				DataFilters.Add("categorie3", "");
				DataFilters.Add("categorie4", "");
				DataFilters.Add("entvte", "");
				DataFilters.Add("vendeur", "");
				DataFilters.Add("_view_magasinc", "");
				DataFilters.Add("_view_magasind", "");
				DataFilters.Add("_view_magasinf7", "");
				DataFilters.Add("mvtmagasin", "");
				DataFilters.Add("mvtent", "");
				DataFilters.Add("ligtra", "");
				DataFilters.Add("typecarte", "");
				DataFilters.Add("task", "");
			}//DataFilters
		}

		#region deprecated
		/// <summary>
		/// Applique le filtre d'extraction forcé dans ce controle
		/// </summary>
		/// <param name="SessionForcedFilters"></param>
		/// <param name="XMLFilter"></param>
		public void ApplyForcedDataFilters(FilterComponent SessionForcedFilters, string XMLFilter)
		{
			// Keeps the forced XML so nested components created later by CreateFilterComponent
			// receive it through their constructor.
			_ForcedXMLFilter = XMLFilter;

			// Copying the keys to an array first lets the loop below assign DataFilters[i] without
			// enumerating the dictionary it is changing.
			string[] Tables = new string[DataFilters.Count];
			DataFilters.Keys.CopyTo(Tables, 0);


			// The session component must have dynamic handling on so its XML can load dynamic
			// groups and InitCalculDynamique can build their nested components.
			SessionForcedFilters.ActifDynamique = true;


			// Fills CategoriesOK of the session component so its FilterQuery calls below have
			// categories to match, since XMLFilter is assigned before any query is set.
			SessionForcedFilters.AddBuiltinCategories();


			SessionForcedFilters.XMLFilter = XMLFilter;
			// From here on this component shares the session component's selection and nested
			// components by reference. RefreshCache appends their SQL to every result, and later
			// changes to the session component are seen here too.
			CurrentSessionForcedFilters = SessionForcedFilters._Selection;
			CurrentSessionForcedFilterComponents = SessionForcedFilters._FilterComponents;

			foreach (string i in Tables)
			{
				// Re-resolving the session component against one table at a time yields the forced
				// condition that applies to that table alone. The trailing space keeps the last
				// word separate when the parser splits the text.
				SessionForcedFilters.FilterQuery("FROM " + i + " ");
				// Set after each FilterQuery so the resulting SQLFilter carries no quarantine
				// clause; forced filters stay purely category conditions.
				SessionForcedFilters.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.Yes;

				// Reading SQLFilter triggers RefreshCache on the session component because
				// FilterQuery has just invalidated it.
				DataFilters[i] = SessionForcedFilters.SQLFilter;
			}
		}
		#endregion
		#region Pour les filtres dynamique (sys_dynggp)

        /// <summary>
        /// Attribut permettant d'avoir un compteur de nom
        /// </summary>
		private int _CptNom = 0;
		/// <summary>
		/// COntient la liste de Filtre dynamique de la table sys_dynggp
		/// </summary>
		public static Filters.Dynamique.FiltreDynamique FiltreDynamique
		{
			// Stays null until ReconstructBuildinCategories has run; every dynamic method
			// dereferences it through DicDonnee.
			get { return _FiltreDynamique; }
		}




		/// <summary>
		/// Determine si l'on execute le filtrage d'interface
		/// </summary>
        private bool _ControlInterface = true;

        /// <summary>
        /// Condition set that RefreshCache ANDs onto every SQL result of this component; it is
        /// empty by default, so nothing is added until ApplyForcedDataFilters replaces it.
        /// </summary>
        public Filters.Extractor.Filters CurrentSessionForcedFilters = new Filters.Extractor.Filters();
        /// <summary>
        /// Nested components belonging to CurrentSessionForcedFilters, kept apart from
        /// _FilterComponents so Calcul resolves each set's own dynamic predicates.
        /// </summary>
        public Dictionary<string, FilterComponent> CurrentSessionForcedFilterComponents = new Dictionary<string, FilterComponent>();

        /// <summary>
        /// Set only by ApplyForcedDataFilters and copied to clones; nested and cloned components
        /// receive it as a constructor argument.
        /// </summary>
        private string _ForcedXMLFilter = "";
        /// <summary>
        /// Master switch for dynamic filters: when false, RefreshCache skips pruning,
        /// InitCalculDynamique creates nothing, the dynamic Include/Exclude overloads do nothing
        /// and CalculListe returns "0".
        /// </summary>
        private bool _ActifDynamique = true;

        public Dictionary<string, FilterComponent> FilterComponents
        {
            // Returns the live dictionary, so callers see and can change the nested components
            // RefreshCache and Calcul read.
            get { return _FilterComponents; }
        }
        #endregion

		#region Pour le cas ou les zones de filtrage ne sont pas visibles dans le contrôle

		/// <summary>
		/// Indique le filtre d'extraction forcé à appliquer
		/// </summary>
		[Browsable(false)]
		public string ForcedXMLFilter
		{
			get
			{
				// Returns whatever ApplyForcedDataFilters last stored, "" by default.
				return _ForcedXMLFilter;
			}
		}

		/// <summary>
		/// Determine si le filtrage d'interface doit être executer
		/// </summary>
		[Browsable(false)]
        [System.ComponentModel.DefaultValue(true)]
		public bool ControlInterphace
		{
			get
			{
				return _ControlInterface;
			}
			set
			{
                // Read only by AddBuiltinCategories; categories already added to CategoriesOK stay
                // even if this changes afterwards.
                _ControlInterface = value;
			}
		}

		/// <summary>
		/// Active ou non la gestion des filtres dynamique
		/// </summary>
		[CategoryAttribute("Données")]
		[BrowsableAttribute(true)]
        [System.ComponentModel.DefaultValue(true)]
		[Description("Active ou non la gestion des filtres dynamique")]
		public bool ActifDynamique
		{
			get
			{
				return _ActifDynamique;
			}
			set
			{
				// Does not invalidate the cache; the new value applies at the next RefreshCache or
				// dynamic call. CreateFilterComponent sets it to false on nested components so
				// they cannot nest further.
				_ActifDynamique = value;
			}
		}
		#endregion

        /// <summary>
        /// Liste de Noms de catégories a exclure
        /// </summary>
        protected List<string> _ExcludeId = new List<string>();
        /// <summary>
        /// Liste de Noms de catégories à Uniquement prendre en considération
        /// </summary>
        protected List<string> _IncludeId = new List<string>();

        /// <summary>
        /// Methode Permetant de Gérer les Excludes de catégories
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public List<string> ExcludeId
        {
            // FilterQuery reads this list each time it runs, so edits take effect only at the next
            // FilterQuery.
            get { return _ExcludeId; }
            // Replacing the list does not re-run FilterQuery; the categories already chosen stay
            // until then.
            set { _ExcludeId = value; }
        }

        /// <summary>
        /// Methode Permetant de Gérer les Includes de catégories
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public List<string> IncludeId
        {
            // An empty list means no include restriction: FilterQuery then keeps every category
            // that is not excluded.
            get { return _IncludeId; }
            // As with ExcludeId, replacing the list only matters at the next FilterQuery.
            set { _IncludeId = value; }
        }




        #region Création des filtres d'extraction
        // Liste des catégories possibles
        private List<ExtractCategory> PossiblesCategories = new List<ExtractCategory>();
        /// <summary>
        /// Candidate categories registered through AddPossibleExtraction; ComputePossibleCategories
        /// derives PossiblesCategories from it minus CategoriesKO. The same instance may appear
        /// more than once if categories are added repeatedly.
        /// </summary>
        private List<ExtractCategory> CategoriesOK = new List<ExtractCategory>();
        /// <summary>
        /// Category ids blocked from PossiblesCategories, always stored lower-case so comparisons
        /// with ExtractInfos.Id.ToLower() match.
        /// </summary>
        private List<string> CategoriesKO = new List<string>();
        // Qui contient aussi bien les options choisis que les catégories pour ces options
        private Dictionary<string, List<SQLExtractedCategory>> _ChoosenExtractionCategories = new Dictionary<string, List<SQLExtractedCategory>>();



        /// <summary>
        /// Nested components keyed "category-saveId-groupKey", for example "X-Y-0" for save Y of
        /// group 0 in category X. RefreshCache drops saves whose key is missing here.
        /// </summary>
        private Dictionary<string, FilterComponent> _FilterComponents = new Dictionary<string, FilterComponent>();
        /// <summary>
        /// Lower-cased table names that FilterQuery ignores, filled by FixExcludeTable.
        /// </summary>
        private Dictionary<string, bool> _ExcludeTable = new Dictionary<string, bool>();


        /// <summary>
        /// Obtient la requete marquant le filtrage en cours du contrôle
        /// </summary>
        [Category("FilterComponent")]
        public string FilteredSQLQuery
        {
            // Holds the last query passed to FilterQuery, which ComputePossibleCategories and
            // PreciseTableToUse re-run when categories change.
            get { return _SQLQuery; }
        }

        /// <summary>
        /// Empty until FilterQuery is called; an empty value makes ComputePossibleCategories and
        /// PreciseTableToUse skip re-resolving.
        /// </summary>
        private string _SQLQuery = "";




        [Browsable(false)]
        public string No_OwnedFilter
        {
            get { return _NoOwnedFilter; }
            set { _NoOwnedFilter = value; }
        }

        [Browsable(false)]
        public string Name_OwnedFilter
        {
            get { return _NameOwnedFilter; }
            set { _NameOwnedFilter = value; }
        }

        /// <summary>
        /// Both fields are internal so CopyTo can copy them directly; ResetFilter clears them.
        /// </summary>
        internal string _NoOwnedFilter = "";
        internal string _NameOwnedFilter = "";

        /// <summary>
        /// Indique si les filtres forcés de la session sont pris en compte
        /// </summary>
        public bool DoNotLoadForcedFilters = true;

        /// <summary>
        /// Regroupement manuel (GROUP BY) pour les filtres dynamiques
        /// </summary>
        private string _ManuelGroup = "";

        /// <summary>
        /// Condition HAVING manuelle pour les filtres dynamiques
        /// </summary>
        private string _ManuelHaving = "";



        /// <summary>
        /// Controls two things: FilterQuery keeps categories whose ExtractInfos.Having is true only
        /// when this is set, and RefreshCache builds SQLCacheHaving only when it is set.
        /// </summary>
        private bool _ActiveHaving = false;

        /// <summary>
        /// Indique si l'on utilise la clause HAVING dans la requete SQLV.9
        /// </summary>
        [Browsable(true)]
        [DefaultValue(false)]
        public bool ActiveHaving
        {
            get { return _ActiveHaving; }
            // Changing it neither invalidates the cache nor re-runs FilterQuery, so it should be
            // set before FilterQuery; CreateFilterComponent and CreateFromFilterComponent do so.
            set { _ActiveHaving = value; }
        }

        private bool _RestrictQuarantines = false;

        /// <summary>
        /// Indique si les données de Quarantaine sont exclues de la requete de sélection
        /// </summary>
        [Browsable(true)]
        [DefaultValue(false)]
        public bool RestrictQuarantines
        {
            get { return _RestrictQuarantines; }
            set
            {
                // The setter raises QueryFilterChanged and then SelectionChanged even when the
                // value does not change.
                _RestrictQuarantines = value;
                OnQueryFilterChanged();
            }
        }



        /// <summary>
        /// Evènement de changement de sélection
        /// </summary>
        [Category("Comportement")]
        [Description("Evènement de changement de sélection")]
        public event System.EventHandler SelectionChanged;

        /// <summary>
        /// Evènement de changement de requete
        /// </summary>
        [Category("Comportement")]
        [Description("Changement de requête de base")]
        public event System.EventHandler QueryFilterChanged;


        /// <summary>
        /// Recomputed by RefreshCache only; the FilterActive getter does not refresh, so it
        /// reflects the last rebuild.
        /// </summary>
        private bool bFilterActive = false;

        /// <summary>
        /// Obtient si un filtrage est actif ou non
        /// </summary>
        [Browsable(false)]
        public bool FilterActive
        {
            // Read the SQLFilter or XMLFilter property first if an up-to-date answer is needed.
            get { return bFilterActive; }
        }

        #region Pour la concatenation des filtres
        /// <summary>
        /// Shared validity flag for SQLCache, SQLCacheHaving, XMLCache and _ColonneQuarantaine;
        /// every mutator clears it and the property getters call RefreshCache when it is false.
        /// </summary>
        bool bIsSelectionCacheValid = false;
        private string SQLCache = "";
        private string SQLCacheHaving = "";

        /// <summary>
        /// Obtient la condition de sélection sous format SQL
        /// </summary>
        [Browsable(false)]
        public string SQLFilter
        {
            get
            {
                // Locks this before _Selection, the same order FilterQuery uses, so the two paths
                // cannot each hold one lock while waiting for the other.
                lock (this)
                {
                    lock (_Selection)
                    {
                        if (!bIsSelectionCacheValid)
                            RefreshCache();

                        return SQLCache;
                    }
                }
            }
        }

        [Browsable(false)]
        public string SQLFilterHaving
        {
            get
            {
                // Unlike SQLFilter this takes only the _Selection lock. It returns "" whenever
                // ActiveHaving is false, because RefreshCache blanks the HAVING cache then.
                lock (_Selection)
                {
                    if (!bIsSelectionCacheValid)
                        RefreshCache();

                    return SQLCacheHaving;
                }
            }
        }

        private string XMLCache = "";

        /// <summary>
        /// Aliases of query tables that have a quarantaine column, rebuilt by each FilterQuery;
        /// both quarantine condition and ColonneQuarantaine are built from it.
        /// </summary>
        private List<string> QuarantineTables = new List<string>();
        /// <summary>
        /// Obtient le nom de la ou les colonnes Quarantaine dans la requête.
        /// Si plusieurs colonnes sont renseignées, c'est le OU (|) des valeurs qui est renvoyé.
        /// </summary>
        [Browsable(false)]
        public string ColonneQuarantaine
        {
            get
            {
                lock (_Selection)
                {
                    if (!bIsSelectionCacheValid)
                        RefreshCache();
                    // Example: aliases mag and soc give "COALESCE(mag.quarantaine, 0) |
                    // COALESCE(soc.quarantaine, 0)", with no aliases it is "0".
                    return _ColonneQuarantaine;
                }
            }
        }

        /// <summary>
        /// Null until the first RefreshCache; the getter always refreshes an invalid cache before
        /// returning it.
        /// </summary>
        private string _ColonneQuarantaine;

        /// <summary>
        /// Construit la condition SQL correspondant à un ensemble de filtres
        /// </summary>
        /// <param name="SelectFilters">Filtres à traduire</param>
        /// <param name="Having">Vrai pour ne traiter que les catégories de type HAVING</param>
        /// <param name="FilterComponents">Composants de filtrage dynamiques</param>
        /// <returns></returns>
        private string ComputeSQLForFilters(Filters.Extractor.Filters SelectFilters, bool Having, Dictionary<string, FilterComponent> FilterComponents)
        {
            // Builds "(part AND part ...)" from one filter set. When no category produces SQL the
            // result is exactly "()", which callers test for (RefreshCache compares with "()" and
            // checks ForcedSQL.Length > 3).
            StringBuilder Result = new StringBuilder();

            // The filter set is locked during the whole walk; callers pass either _Selection or
            // CurrentSessionForcedFilters.
            lock (SelectFilters)
            {
                Result.Append("(");

                bool First = true;
                // Each key is a category id; only those with a chosen extraction for the current
                // query produce SQL, others are skipped silently.
                foreach (KeyValuePair<string, Filters.Extractor.Filter> kvp in SelectFilters)
                {
                    StringBuilder Part = new StringBuilder();
                    // An exception while building one category's SQL is swallowed, and that
                    // category is then left out of the result; the others still contribute.
                    try
                    {
                        string CategoryID = kvp.Key;
                        Filters.Extractor.Filter Filtre = kvp.Value;

                        if (_ChoosenExtractionCategories.ContainsKey(CategoryID))
                        {
                            // The first chosen extraction decides whether the category belongs to
                            // the WHERE pass (Having false) or the HAVING pass (Having true); each
                            // call builds only one of them.
                            if (_ChoosenExtractionCategories[CategoryID][0].Category.ExtractInfos.Having != Having)
                                continue;

                            // The separator goes into Part rather than Result, so it reaches the
                            // output only together with SQL that was actually generated.
                            if (!First)
                                Part.Append(" AND ");

                            // Dynamic filters with CalculDynamique become an IN list computed from
                            // nested components; dynamic filters without it fall through to
                            // GenerateSQL with the dynamic flag set.
                            if (Filtre.ModeDynamique && Filtre.CalculDynamique)
                            {
                                bool FirstCategory = true;
                                foreach (SQLExtractedCategory ExtractedCategory in _ChoosenExtractionCategories[CategoryID])
                                {
                                    if (!FirstCategory)
                                        Part.Append(" AND ");

                                    // CalculListe returns "0" when the category is not dynamic,
                                    // has no groups or dynamics are off, so the condition becomes
                                    // "(column IN(0))".
                                    string Liste = CalculListe(SelectFilters, CategoryID, FilterComponents);
                                    if (Liste != "")
                                    {
                                        Part.Append("(");
                                        // One IN condition is emitted per chosen extraction, so a
                                        // category spread over several tables (AllTable)
                                        // constrains each of them with the same list.
                                        Part.Append(ExtractedCategory.SQLQualifiedName);
                                        Part.Append(" IN(");
                                        Part.Append(Liste);
                                        Part.Append("))");

                                        First = false;
                                        FirstCategory = false;
                                        // Result grows only when a condition was produced; First
                                        // and FirstCategory flip at that point so the next
                                        // condition is preceded by " AND ".
                                        Result.Append(Part.ToString());
                                        Part = new StringBuilder();
                                    }
                                }
                            }
                            else
                            {
                                bool FirstCategory = true;
                                foreach (SQLExtractedCategory ExtractedCategory in _ChoosenExtractionCategories[CategoryID])
                                {
                                    if (!FirstCategory)
                                        Part.Append(" AND ");

                                    // GenerateSQL writes into Part; its true result is what lets
                                    // Part reach Result. The last argument passes true only for
                                    // dynamic filters that are not computed.
                                    if (Filtre.GenerateSQL(Part, ExtractedCategory, Filtre.ModeDynamique && !Filtre.CalculDynamique))
                                    {
                                        Result.Append(Part.ToString());
                                        First = false;
                                        FirstCategory = false;
                                        Part = new StringBuilder();
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // With nothing appended this closes the empty "()" marker described above.
                Result.Append(")");
                return Result.ToString();
            }
        }

        /// <summary>
        /// Recalcule les caches SQL et XML de la sélection
        /// </summary>
        private void RefreshCache()
        {
            // Before the SQL is built, saves in each dynamic group are synced with their nested
            // components. A save whose key exists in _FilterComponents gets its XMLFilter
            // refreshed; a save without a component is removed, and a group left empty is removed
            // too.
            if (_ActifDynamique)
            {
                foreach (KeyValuePair<string, Filters.Extractor.Filter> kvp in _Selection)
                {
                    // Removals are collected first and applied after each inner loop, because the
                    // collections cannot be changed while they are enumerated.
                    List<int> GroupsToRemove = new List<int>();
                    foreach (KeyValuePair<int, Dynamique.DynamiqueSaves> saveData in kvp.Value.DataDynamique)
                    {
                        List<string> SavesToRemove = new List<string>();
                        foreach (Dynamique.DynamiqueSave Sauv in saveData.Value.Values)
                        {
                            // Same "category-saveId-groupKey" format as CreateFilterComponent
                            // keys, e.g. category X, save Y, group 0 gives "X-Y-0".
                            string Cle = string.Format("{0}-{1}-{2}", kvp.Key, Sauv.Id, saveData.Key);
                            if (_FilterComponents.ContainsKey(Cle))
                                Sauv.XMLFilter = _FilterComponents[Cle].XMLFilter;
                            else
                                SavesToRemove.Add(Sauv.Id);
                        }

                        foreach (string Id in SavesToRemove)
                            saveData.Value.Remove(Id);

                        if (saveData.Value.Count == 0)
                            GroupsToRemove.Add(saveData.Key);
                    }

                    foreach (int Key in GroupsToRemove)
                        kvp.Value.DataDynamique.Remove(Key);
                }
            }

            // Nested components are read here through CalculListe and Calcul, each refreshing its
            // own cache as needed.
            SQLCache = ComputeSQLForFilters(_Selection, false, _FilterComponents);
            if (_ActiveHaving)
                SQLCacheHaving = ComputeSQLForFilters(_Selection, true, _FilterComponents);

            // XMLCache is taken after the dynamic pruning, so removed saves and groups do not
            // reappear in the XML.
            XMLCache = _Selection.ToXML();

            // "()" means no HAVING category produced SQL; when ActiveHaving is off the cache also
            // goes empty, even if it still holds an older value.
            if (SQLCacheHaving == "()" || !_ActiveHaving)
                SQLCacheHaving = "";

            // No WHERE condition in the selection.
            if (SQLCache == "()")
            {
                SQLCache = "";
                // The XML is cleared as well only when nothing else carries state: quarantine is
                // in the No state and there is no HAVING text. This makes FilterActive false for a
                // selection that filters nothing.
                if (_Selection.QuarantineMethod == Filters.Extractor.Filters.QuarantineState.No && SQLCacheHaving == "")
                    XMLCache = "";
            }

            //Filtres forcés de la session
            string ForcedSQL = ComputeSQLForFilters(CurrentSessionForcedFilters, false, CurrentSessionForcedFilterComponents);
            // The forced set's "()" has length 2, so only a result with real content is appended.
            if (ForcedSQL.Length > 3)
            {
                // Joins the user condition and the forced condition with AND; with no user
                // condition the forced one stands alone.
                if (SQLCache.Length > 0)
                    SQLCache += " AND ";

                SQLCache += ForcedSQL;
            }

            // Computed from the XML, so dynamic groups, HAVING text or a non-No quarantine state
            // also count as an active filter.
            bFilterActive = XMLCache != "";

            //Gérer la quarantaine
            if (bQuarantineAvailable)
            {
                // Null means QuarantineState.Yes (or any other value): no quarantine condition at
                // all, so quarantined rows stay.
                string Comparison = null;
                // No keeps rows whose OR-ed quarantine value is 0; Only keeps rows where it is
                // non-zero.
                if (IncludeQuarantineDatas == Filters.Extractor.Filters.QuarantineState.No)
                    Comparison = ") = 0";
                else if (IncludeQuarantineDatas == Filters.Extractor.Filters.QuarantineState.Only)
                    Comparison = ") <> 0";

                if (Comparison != null)
                {
                    string Condition = "";
                    // Example with aliases mag and soc and state No: the loop builds "|
                    // COALESCE(mag.quarantaine, 0) | COALESCE(soc.quarantaine, 0) ". Dropping the
                    // first "|" and prefixing "(" gives "( COALESCE(mag.quarantaine, 0) |
                    // COALESCE(soc.quarantaine, 0) ) = 0".
                    if (QuarantineTables.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string Alias in QuarantineTables)
                            sb.AppendFormat("| COALESCE({0}.{1}, 0) ", Alias, QuarantaineField);

                        // Removes only the leading "|" so the bitwise OR sits between terms and
                        // not before the first one.
                        sb.Remove(0, 1);
                        sb.Insert(0, '(');
                        sb.Append(Comparison);
                        Condition = sb.ToString();
                    }

                    if (Condition != "")
                    {
                        // Appends "AND " with no leading space; the user and forced parts end with
                        // ")" so the text still separates.
                        if (SQLCache != "")
                            SQLCache += "AND ";

                        // The trimmed condition is wrapped again and followed by a space, e.g.
                        // "... AND (( COALESCE(mag.quarantaine, 0) ) = 0) ".
                        SQLCache = SQLCache + "(" + Condition.Trim() + ") ";
                    }
                }
            }

            // Built regardless of bQuarantineAvailable and of the chosen state, so
            // ColonneQuarantaine is usable even when quarantined rows are included.
            if (QuarantineTables.Count > 0)
            {
                StringBuilder Colonnes = new StringBuilder();
                foreach (string Alias in QuarantineTables)
                    Colonnes.AppendFormat("| COALESCE({0}.{1}, 0) ", Alias, QuarantaineField);

                // Substring(2) drops the leading "| ", e.g. "| COALESCE(mag.quarantaine, 0) "
                // becomes "COALESCE(mag.quarantaine, 0)".
                _ColonneQuarantaine = Colonnes.ToString().Substring(2).Trim();
            }
            else
                _ColonneQuarantaine = "0";

            // Set last, so an exception above leaves the cache marked invalid and the next reader
            // retries.
            bIsSelectionCacheValid = true;
        }
        #endregion


        /// <summary>
        /// Obtient ou définit la sélection en format XML
        /// </summary>
        [Category("Données")]
        [Description("Obtient ou définit la sélection en format XML")]
        public string XMLFilter
        {
            // Returns "" when the selection filters nothing, because RefreshCache clears XMLCache
            // in that case.
            get
            {
                lock (_Selection)
                {
                    if (!bIsSelectionCacheValid)
                        RefreshCache();

                    return XMLCache;
                }
            }
            set
            {
                lock (_Selection)
                {
                    // The whole selection is replaced from XML; dynamic nested components are then
                    // created or updated from the saves in that XML.
                    _Selection.LoadFromXML(value);
                    InitCalculDynamique();

                    // SQLCache is blanked as well, though the cleared flag alone forces a rebuild
                    // on the next read.
                    bIsSelectionCacheValid = false;
                    SQLCache = "";
                }
                // Raised outside the lock, so handlers may read SQLFilter or XMLFilter without
                // holding _Selection.
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Rebuilds nested components from the saves in _Selection. It creates missing ones and
        /// pushes saved XML into existing ones, but only for saves whose Id exists in the static
        /// dynamic definitions. Saves with no definition get no component, and RefreshCache later
        /// drops them.
        /// </summary>
        private void InitCalculDynamique()
        {
            if (_ActifDynamique)
            {
                foreach (KeyValuePair<string, Filters.Extractor.Filter> k1 in _Selection)
                {
                    foreach (KeyValuePair<int, Dynamique.DynamiqueSaves> k2 in k1.Value.DataDynamique)
                    {
                        foreach (Dynamique.DynamiqueSave sauv in k2.Value.Values)
                        {
                            // Key format matches CreateFilterComponent, RefreshCache and
                            // CalculListe; all four must build it identically or saves lose their
                            // components.
                            string k3 = string.Format("{0}-{1}-{2}", k1.Key, sauv.Id, k2.Key);
                            if (!_FilterComponents.ContainsKey(k3))
                            {
                                if (_FiltreDynamique.DicDonnee.ContainsKey(sauv.Id))
                                    CreateFilterComponent(k3, _FiltreDynamique.DicDonnee[sauv.Id]).XMLFilter = sauv.XMLFilter;

                            }
                            else
                            {
                                if (_FiltreDynamique.DicDonnee.ContainsKey(sauv.Id))
                                    _FilterComponents[k3].XMLFilter = sauv.XMLFilter;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declanche l'évènement de changement de sélection d'option
        /// </summary>
        public void OnSelectionChanged()
        {
            // Skipped in design mode and while a Begin/EndSelectionChanged batch is open, so a
            // batch raises a single event at its end.
            if (SelectionChanged != null && !Params.DesignMode && !_MassifSelectionChanged)
                SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Batch flag; it is not a counter, so nested Begin calls are closed by the first End.
        /// </summary>
        private bool _MassifSelectionChanged = false;

        /// <summary>
        /// Démarrer une modification massif des selections
        /// </summary>
        public void BeginSelectionChanged()
        {
            // Call EndSelectionChanged (or EndSelectionChangedNonOnSelection) afterwards, or this
            // component stops raising SelectionChanged.
            _MassifSelectionChanged = true;
        }

        /// <summary>
        /// Fin de modification massif, déclenche l'évènement SelectionChanged
        /// </summary>
        public void EndSelectionChanged()
        {
            // The flag must be cleared before OnSelectionChanged, otherwise the event would still
            // be suppressed.
            _MassifSelectionChanged = false;
            OnSelectionChanged();
        }

        public void EndSelectionChangedNonOnSelection()
        {
            // Ends a batch silently; listeners are not told about the changes made during it.
            _MassifSelectionChanged = false;
        }

        /// <summary>
        /// Obtient ou définit la sélétion à bas niveau :
        /// Utiliser avec beaucoup d'attention la variable lockée dans cette classe!!!
        /// </summary>
        [Browsable(false)]
        public Filters.Extractor.Filters RAWFilter
        {
            // Returns the live object; callers that change it directly should lock it and call
            // Invalidate, because nothing here notices direct edits.
            get
            {
                return _Selection;
            }
            set
            {
                // The lock is taken on the previous selection object, not on the one being
                // assigned.
                lock (_Selection)
                {
                    // The new object is used as is and is not copied; nested dynamic components
                    // are not rebuilt for it.
                    _Selection = value;
                    bIsSelectionCacheValid = false;
                    OnSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Véritable sélection actuelle.
        /// Attention à bien locker l'objet Filters avant toute manupulation
        /// </summary>
		private Filters.Extractor.Filters _Selection = new Filters.Extractor.Filters();

        /// <summary>
        /// Updated only by the two-key indexer setter; other mutators leave it unchanged.
        /// </summary>
        private DateTime _LastModifiedSelectionCache = DateTime.Now;

        /// <summary>
        /// Indique la date de dernière modification de la sélection
        /// </summary>
        [Browsable(false)]
        public DateTime LastModifiedSelectionCache
        {
            get { return _LastModifiedSelectionCache; }
        }

        /// <summary>
        /// Réinitialise le filtre. Attention ! Si le filtre est utilisé sur un contrôle 
        ///                                         l'état du filtre est aussi synchronisé sur le contrôle.
        /// </summary>
        public void ResetFilter()
        {
            // Clearing the owned-filter name and number detaches the selection from any saved
            // filter it was loaded from.
            XMLCache = "";
            _NoOwnedFilter = "";
            _NameOwnedFilter = "";

            // Goes through the XMLFilter setter, which loads the empty XML, rebuilds dynamic
            // components and raises SelectionChanged.
            XMLFilter = "";
            bIsSelectionCacheValid = false;
            // Nested components are cleared after the reload, so any that InitCalculDynamique
            // created from the empty XML are discarded too.
            _FilterComponents.Clear();
        }

        /// <summary>
        ///  Permet de recuperer une sélection d'entvtes.
        /// </summary>
        /// <param name="DateDeb"></param>
        /// <param name="DateFin"></param>
        /// <returns></returns>
        public static FilterComponent CreateForEntvte(RepGestionSQL.ISqlConnectionsPool Lieur, TemplateObjet.ParamsControl.IParamsValues UserParams, DateTime DateDeb, DateTime DateFin, bool AllCaisse, int CaisseDeb, int CaisseFin, IEnumerable<string> Mags)
        {

            // The temporary component starts from the user's XML filter and is resolved against
            // "FROM entvte" straight away by the constructor.
            UserFilterComponent FilterComponentTmp = new UserFilterComponent(Lieur, UserParams, UserParams.XmlFilter, "FROM entvte");

            Filters.Extractor.Filter RAWFilterMag = null;

            //pour pouvoir créer un filtre pour choisir les magasins
            FilterComponentTmp.RAWFilter.ExcludeAll("Magasin");

            RAWFilterMag = FilterComponentTmp.RAWFilter["Magasin"];

            // Only the listed stores become Include; an empty Mags sequence leaves every store
            // excluded.
            foreach (string n_mag in Mags)
            {
                RAWFilterMag.Datas.AddOrUpdate(n_mag, Filters.Extractor.Filter.FilterMode.Include, (string k, Filters.Extractor.Filter.FilterMode o) => Filters.Extractor.Filter.FilterMode.Include);
            }

            // The date filter is put into the personalized mode with the given inclusive-looking
            // bounds; the cast requires "Date.Vte" to be a DateFilter.
            FilterComponentTmp.RAWFilter.ExcludeAll("Date.Vte");

            ((Filters.Extractor.DateFilter)FilterComponentTmp.RAWFilter["Date.Vte"]).Date.DatePersoDebut = DateDeb;
            ((Filters.Extractor.DateFilter)FilterComponentTmp.RAWFilter["Date.Vte"]).Date.DatePersoFin = DateFin;
            ((Filters.Extractor.DateFilter)FilterComponentTmp.RAWFilter["Date.Vte"]).Date.Mode = Filters.Extractor.FilterDateData.Personalized;

            //Si on désactive toutes les caisses
            if (!AllCaisse)
            {
                //on prépare un filtre sur les caisses
                FilterComponentTmp.RAWFilter.ExcludeAll("Caisse");

                // The variable is reused for the register filter.
                RAWFilterMag = FilterComponentTmp.RAWFilter["Caisse"];

                // Both bounds are included: CaisseDeb 3 and CaisseFin 5 include "3", "4" and "5".
                // If CaisseDeb is greater than CaisseFin nothing is included, so every register
                // stays excluded.
                for (int i = CaisseDeb; i <= CaisseFin; i++)
                {
                    RAWFilterMag.Datas.AddOrUpdate(i.ToString(), Filters.Extractor.Filter.FilterMode.Include, (string k, Filters.Extractor.Filter.FilterMode o) => Filters.Extractor.Filter.FilterMode.Include);
                }
            }

            // The caller owns the returned component; it is not added to any container.
            return FilterComponentTmp;
        }

        /// <summary>
        /// Obtient une liste des filters
        /// sous format textuel
        /// </summary>
        /// <returns></returns>
        public FilterShowData[] GetTextualFilters(TemplateObjet.ProgressTraitment ReaderTraitment, System.Globalization.CultureInfo Culture, bool ShortMode = false)
        {
    		// Refreshed outside the locks so dynamic pruning and cached SQL are current before the
    		// text is built.
    		if (!bIsSelectionCacheValid)
    			RefreshCache();

            List<FilterShowData> Data = new List<FilterShowData>();

            // Takes the static _Lecture lock first, so only one component at a time builds textual
            // filters.
            lock (_Lecture)
            {
                lock (_Selection)
                {
                    foreach (KeyValuePair<string, Filters.Extractor.Filter> k in _Selection)
                    {
                        // Only categories with an active filter that the current query can use are
                        // described.
                        if (k.Value.HaveActiveFilter() && _ChoosenExtractionCategories.ContainsKey(k.Key))
                        {


                            // The first chosen extraction carries the category and its user
                            // parameters for the title.
                            SQLExtractedCategory fcat = _ChoosenExtractionCategories[k.Key][0];

                            // Category data older than one hour is reloaded before use, e.g. data
                            // loaded 90 minutes ago gives TotalHours 1.5 and a reload.
                            if ((DateTime.Now - fcat.Category.DataValidityDate).TotalHours > 1)
                                fcat.Category.Load(ReaderTraitment, this);

                            string Reponse = k.Value.GetTextualRepresentation(Culture, fcat.Category, UserParams);
                            // Categories whose text representation is empty are left out of the
                            // list.
                            if (Reponse != "")
                            {
                                Data.Add(new FilterShowData(fcat.Category.ExtractInfos.GetLocalizedTitle(fcat.UserParams), Reponse + "."));
                            }
                        }//if active filter
                    }//foreach Filters
                }//Lock
            }//Lock

            //Gérer la quarantaine
            switch (_Selection.QuarantineMethod)
            {
                // The quarantine line is added from _Selection.QuarantineMethod, independently of
                // the category loop.
                case Filters.Extractor.Filters.QuarantineState.Yes:
                    Data.Add(new FilterShowData(
                        /*afficher quarantaine*/LoadPack.Translate(Culture, "Quarantaine désactivée"),
                        /*données en quarantaines sont visibles*/LoadPack.Translate(Culture, "les données mises en quarantaine apparaissent") + "."));
                    break;
                case Filters.Extractor.Filters.QuarantineState.No:
                    // In short mode the default No state produces no line; Yes and Only are always
                    // shown.
                    if (!ShortMode)
                    {
                        Data.Add(new FilterShowData(
                            /*afficher quarantaine*/LoadPack.Translate(Culture, "Quarantaine activée"),
                            /*données en quarantaines ne sont pas visibles*/LoadPack.Translate(Culture, "les données mises en quarantaine sont filtrées et n'apparaissent pas") + "."));
                    }
                    break;

                case Filters.Extractor.Filters.QuarantineState.Only:
                    Data.Add(new FilterShowData(
                        /*observer la quarantaine*/LoadPack.Translate(Culture, "Quarantaine visualisée"),
                        /*mettre en quarantaines seule les données visibles*/LoadPack.Translate(Culture, "seules les données mises en quarantaine apparaissent") + "."));
                    break;
            }

            // Sorted by FilterShowData's own comparison before being returned as an array.
            Data.Sort();

            return Data.ToArray();
        }

        /// <summary>
        /// Permet de savoir si un filtre peut être appliquer sur la réponse du filtre humain
        /// </summary>
        /// <param name="CategoryID"></param>
        /// <param name="NoItem"></param>
        /// <returns></returns>
        public bool IsAuthorizedByForcedFilter(string CategoryID, string NoItem)
        {
            // A forced Exclude on the item refuses it, but only when DoNotLoadForcedFilters is
            // true; in every other case the item is authorised.
            if (DoNotLoadForcedFilters &&
                CurrentSessionForcedFilters.ContainsKey(CategoryID) &&
                CurrentSessionForcedFilters[CategoryID][NoItem] == Extractor.Filter.FilterMode.Exclude
               )
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Indique que des filtres de quarantaine sont possibles
        /// </summary>
        public bool QuarantineAvailable
        {
            get
            {
                return bQuarantineAvailable;
            }
        }
        /// <summary>
        /// Set by FilterQuery when at least one query table has a quarantaine column and is not
        /// listed in ExcludeQuarantaine.
        /// </summary>
        private bool bQuarantineAvailable = false;

        /// <summary>
        /// Lower-cased table names whose quarantaine column is ignored; FilterQuery compares them
        /// with the lower-cased query table names.
        /// </summary>
        public List<string> ExcludeQuarantaine = new List<string>();

        /// <summary>
        /// Obtient ou définit si l'on veut aussi les données mise en quarantaine
        /// la sémantique est la suivante : 
        /// - IncludeQuarantineDatas == true : les données mises en quarantaine apparaîssent
        /// - IncludeQuarantineDatas == false : les données mises en quarantaine ne sont pas affichées
        /// </summary>
        [Category("Comportement")]
        [Description("Indique si l'on doit include dans la sélection les données placées en quarantaine")]
        public Filters.Extractor.Filters.QuarantineState IncludeQuarantineDatas
        {
            get
            {
                return _Selection.QuarantineMethod;
            }
            set
            {
                // The state lives in the selection object, so replacing RAWFilter also replaces
                // it.
                if (_Selection != null)
                {
                    // The cache is invalidated only for a real change, but SelectionChanged is
                    // raised on every assignment.
                    if (_Selection.QuarantineMethod != value)
                        bIsSelectionCacheValid = false;

                    _Selection.QuarantineMethod = value;

                    OnSelectionChanged();
                }
            }
        }


        /// <summary>
        /// Obtient le nombre d'extraction disponibles
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            get
            {
                // Counts categories chosen by the last FilterQuery (or RegisterAllFilters), not
                // the possible ones.
                return _ChoosenExtractionCategories.Count;
            }
        }

        /// <summary>
        /// Obtient le nombre de catégories possibles
        /// </summary>
        [Browsable(false)]
        public int PossiblesCategoriesCount
        {
            get
            {
                return PossiblesCategories.Count;
            }
        }

        [Browsable(false)]
        public string CategoriesList
        {
            get
            {
                // Example: chosen categories Magasin and Date.Vte both present in the selection
                // give ",magasin,date.vte,"; none gives ",". The commas on both ends let a search
                // for ",id," match whole ids only.
                string CategoriesListString = "";
                foreach (KeyValuePair<string, List<SQLExtractedCategory>> CatKVP in this)
                {
                    // Iterates the chosen extractions through GetEnumerator but lists only those
                    // that also have a filter in the selection.
                    if (_Selection.ContainsKey(CatKVP.Key))
                        CategoriesListString += "," + CatKVP.Key.ToLower();

                }

                return CategoriesListString + ",";
            }
        }

        [Browsable(false)]
        public string GetLibelleCategoriesList(TemplateObjet.ParamsControl.IParamsValues ParamsValues)
        {
            // Several chosen extractions of one category share a title; the set keeps each title
            // once.
            HashSet<string> LookupCategories = new HashSet<string>();
            StringBuilder CategoriesListString = new StringBuilder();
            foreach (KeyValuePair<string, List<SQLExtractedCategory>> CatKVP in this)
            {
                if (_Selection.ContainsKey(CatKVP.Key))
                {
                    foreach (SQLExtractedCategory li in CatKVP.Value)
                    {
                        // Looks at every chosen extraction's category id and keeps only those with
                        // an active filter.
                        if (RAWFilter.ContainsKey(li.Category.ExtractInfos.Id) && RAWFilter[li.Category.ExtractInfos.Id].HaveActiveFilter())
                        {
                            string LookupCategory = li.Category.ExtractInfos.GetLocalizedTitle(ParamsValues);
                            if (!LookupCategories.Contains(LookupCategory))
                            {
                                // Each title is preceded by ", ", so two active categories A and B
                                // give ", A, B"; the caller has to strip the leading separator.
                                CategoriesListString.Append(", ");
                                CategoriesListString.Append(LookupCategory);
                                LookupCategories.Add(LookupCategory);
                            }
                        }
                    }
                }
            }

            return CategoriesListString.ToString();
        }

        /// <summary>
        /// Obtient le nombre d'extraction disponibles
        /// Alias de count = depreciated
        /// </summary>
        [Browsable(false)]
        public int PossiblesCategoriesNb
        {
            get
            {
                return PossiblesCategories.Count;
            }
        }

        /// <summary>
        /// Obtient si c'est possible et inclus le filtres d'une catégorie' en fonction de l'ID
        /// </summary>
        [Browsable(false)]
        public bool this[string CategoryID, string NoItem]
        {
            get
            {
                lock (_Selection)
                {
                    // Same forced-exclusion rule as IsAuthorizedByForcedFilter, checked before the
                    // user's own selection.
                    if (DoNotLoadForcedFilters &&
                        CurrentSessionForcedFilters.ContainsKey(CategoryID) &&
                        CurrentSessionForcedFilters[CategoryID][NoItem] == Extractor.Filter.FilterMode.Exclude
                        )
                    {
                        return false;
                    }

                    // A category with a filter answers true only for an item whose mode is
                    // Include.
                    if (_Selection.ContainsKey(CategoryID))
                    {
                        if (_Selection[CategoryID][NoItem] == Extractor.Filter.FilterMode.Include)
                            return true;

                        return false;
                    }

                    // A category with no filter at all does not restrict anything, so every item
                    // counts as included.
                    return true;
                }
            }
            set
            {
                lock (_Selection)
                {
                    // Setting an item creates the category's filter on demand.
                    if (!_Selection.ContainsKey(CategoryID))
                        _Selection.CreateFilter(CategoryID);

                    if (value)
                    {
                        _Selection[CategoryID][NoItem] = Extractor.Filter.FilterMode.Include;
                    }
                    else
                    {
                        _Selection[CategoryID][NoItem] = Extractor.Filter.FilterMode.Exclude;
                    }

                    bIsSelectionCacheValid = false;
                    // The only place that updates LastModifiedSelectionCache.
                    _LastModifiedSelectionCache = DateTime.Now;

                    OnSelectionChanged();
                }

            }
        }

        /// <summary>
        /// Obtient la première SQLExtractedCategory choisie pour une catégorie
        /// </summary>
        [Browsable(false)]
        public SQLExtractedCategory this[string CategoryID]
        {
            get
            {
                // Returns the first chosen extraction; categories with AllTable may have more
                // entries, reachable through enumeration.
                if (_ChoosenExtractionCategories.ContainsKey(CategoryID))
                    return _ChoosenExtractionCategories[CategoryID][0];

                return null;
            }
        }

        /// <summary>
        /// Obtient un tableau de catégories d'extraction possible dans le contexte courant
        /// </summary>
        /// <returns>Un tableau de catégories d'extraction possible dans le contexte courant</returns>
        public ExtractCategory[] GetPossiblesCategories()
        {
            return PossiblesCategories.ToArray();
        }

        /// <summary>
        /// Permet de reconstruire l'ensemble de catégories de filtres builtin en fonction des paramètres société
        /// </summary>
        public static void ReconstructBuildinCategories(TemplateObjet.ParamsControl.IParamsValues UserParams)
        {
            // Rebuilds every static category list; the results replace _FiltreDynamique,
            // _BuiltinCategories and DataFilters at the end, so nothing static changes if an
            // exception stops it earlier.
            List<ExtractCategory> NewCategories = new List<ExtractCategory>();
            // Maps category Id to its source, for embedded resources and plugin categories only;
            // property and classification categories are not checked against it.
            Dictionary<string, string> DuplicatedChecker = new Dictionary<string, string>();
            //Contient la définition des champs des filtres dynamiques
            //Tous les assembly spécifier forment les filtre dynamique en cours
            //Rq :Par défaut TypeDynamique fait parti des types dynamique
            Filters.Dynamique.FiltreDynamique FiltreFinal = new Filters.Dynamique.FiltreDynamique();


            // Null when the assembly has no matching resources, hence the check below.
            string[] Categories = AutoDetectBuildInCategories(Assembly.GetExecutingAssembly());
            //Filtres interne
            if (Categories != null)
            {
                foreach (string CategorieName in Categories)
                {
                    ExtractCategory tmp = new ExtractCategory(Assembly.GetExecutingAssembly(), CategorieName);
                    // Two resources declaring the same Id stop the whole rebuild with an exception
                    // naming both resources.
                    if (DuplicatedChecker.ContainsKey(tmp.ExtractInfos.Id))
                        throw new Exception(LoadPack.StringFormat("La catégorie de filtre «{0}» rentre en conflit avec la catégorie «{1}» préalablement chargée !!", CategorieName, DuplicatedChecker[tmp.ExtractInfos.Id]));

                    DuplicatedChecker.Add(tmp.ExtractInfos.Id, CategorieName);
                    NewCategories.Add(tmp);
                }
            }
            #region Critère Modèle Perso et critère Propriété modèles
            //Pour les 60 possibilités de propriété
            //Création des catégories
            for (byte i = 1; i <= 60; i++)
            {
                // A setting of -1 skips that property index; otherwise CalculFiltre builds its
                // category XML.
                if (UserParams.GetInt32("ParamsModUsePropriete" + i.ToString()) != -1)
                {
                    // Property types without a template give "", and nothing is added.
                    string Filtre = CalculFiltre(UserParams, true, i);
                    if (Filtre != "")
                    {
                        //On Charge le filtre
                        ExtractCategory CategorieTmp = new ExtractCategory(TemplateObjet.SerializableXml<ExtractCategoryInfos>.LoadFromXML(Filtre));
                        NewCategories.Add(CategorieTmp);
                    }
                }
            }
            #endregion
            #region Critère Crit Perso et Critère Propriété critmod
            //Pour les 40 possibilités de propriété
            //Création des catégories
            for (byte i = 1; i <= 40; i++)
            {
                // Same scheme as above for the 40 critmod properties, with isMod false.
                if (UserParams.GetInt32("ParamsCritUsePropriete" + i.ToString()) != -1)
                {
                    string Filtre = CalculFiltre(UserParams, false, i);
                    if (Filtre != "")
                    {
                        //On Charge le filtre
                        ExtractCategory CategorieTmp = new ExtractCategory(TemplateObjet.SerializableXml<ExtractCategoryInfos>.LoadFromXML(Filtre));
                        NewCategories.Add(CategorieTmp);
                    }
                }
            }
            #endregion

            #region Filtres Classifications
            // The {0} placeholder takes the level number. The fixed first row has id 0, label
            // 'Sans Classification' and quarantine 0, and it comes before the level's rows.
            const string RFSSummary = @"
                            SELECT 0, 'Sans Classification', 0 union all
                            (SELECT no_classification,
                            classLibelle(t_coderef, libelle), quarantaine
                            FROM classification WHERE t_niveau = {0} 
                            ORDER BY t_coderef)";

            // Its ParametreClassification array is walked twice: once for the legacy parent
            // categories and once for one category per level.
            TemplateObjet.ParamsControl.PClassifications ListeClassification = TemplateObjet.ParamsControl.PClassifications.GetParametreClassification(UserParams);

            #region Création des filtres parents (premier niveau)
            // Only levels 0 and 1 get a legacy category ("Rayon" and "Famille"). The default
            // branch's continue skips Niveau++, so after level 2 every remaining iteration lands
            // in default again.
            int Niveau = 0;
            //Création des filtres parents (premier niveau)
            foreach (TemplateObjet.ParamsControl.PClassification Class in ListeClassification.ParametreClassification)
            {
                ExtractCategory RFS;
                string TitleRFS = "";
                string IdRFS = "";
                string SQL = string.Format(RFSSummary, Niveau);

                switch (Niveau)
                {
                    case 0:
                        IdRFS = "Rayon";
                        TitleRFS = "(Obsolète)Rayon";
                        break;
                    case 1:
                        TitleRFS = "(Obsolète)Famille";
                        IdRFS = "Famille";
                        break;
                    default:
                        continue;
                }



                //Premier cas si niveau max (-1)
                if (Niveau == ListeClassification.ParametreClassification.Length - 1)
                {
                    // When the current level is the last one, the category becomes "RFS" and also
                    // lists terminal nodes of other levels.
                    IdRFS = "RFS";
                    TitleRFS += " + Fin de branche";

                    // One extra 'Sans Classification' label per parent level, so the fixed first
                    // row has as many label columns as the joined rows below.
                    string Suppl = "";
                    //On covnertit les paramètres en classification complète
                    for (int i = 0; i < Niveau; i++)
                    {
                        //On Ajoute les pères supp
                        Suppl += ",'Sans Classification'";
                    }

                    StringBuilder req = new StringBuilder();
                    // Example for Niveau 1: "SELECT 0, 'Sans Classification','Sans
                    // Classification', 0 union all (SELECT c1.no_classification", then the labels
                    // of c0 and c1, then "c1.quarantaine | COALESCE(c0.quarantaine, 0) FROM
                    // classification as c1 LEFT JOIN classification as c0 ON(c0.no_classification
                    // = c1.no_classificationlien) WHERE c1.t_niveau = 1 or c1.terminal = true
                    // ORDER BY c1.t_coderef)".
                    req.AppendFormat(@"SELECT 0, 'Sans Classification'{1}, 0 union all (SELECT c{0}.no_classification", Niveau, Suppl);

                    for (int i = 0; i <= Niveau; i++)
                    {
                        req.AppendFormat(", classLibelle(c{0}.t_coderef, c{0}.libelle)", i);
                    }

                    // The row's quarantine value is its own flag OR-ed with each parent's flag, so
                    // a quarantined parent marks its children too.
                    req.AppendFormat(", c{0}.quarantaine", Niveau);

                    for (int i = 0; i < Niveau; i++)
                    {
                        req.AppendFormat(" | COALESCE(c{0}.quarantaine, 0)", i);
                    }

                    req.AppendFormat(" FROM classification as c{0}", Niveau);

                    // Joins walk from the current level down to level 0 through
                    // no_classificationlien; LEFT JOIN keeps rows whose parent is missing.
                    for (int i = Niveau - 1; i >= 0; i--)
                    {
                        req.AppendFormat(" LEFT JOIN classification as c{0} ON(c{0}.no_classification = c{1}.no_classificationlien) ", i, i + 1);
                    }

                    req.AppendFormat(" WHERE c{0}.t_niveau = {0} or c{0}.terminal = true", Niveau);

                    req.AppendFormat(" ORDER BY c{0}.t_coderef)", Niveau);

                    SQL = req.ToString();
                }

                // The fourth argument is the literal "{0}", so MappedBySubQuery keeps a {0}
                // placeholder for the item list to be substituted later. The title is not
                // XML-escaped here, unlike the per-level loop below.
                string Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>{1}</Id>
  <Coalesce>true</Coalesce>
  <RetrieveDataSqlQuery>{2}</RetrieveDataSqlQuery>
  <MappageTable>classification</MappageTable>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>*</Table>
      <Field>no_classification</Field>
      <MappedBySubQuery>SELECT unnest(getsnoclassificationsfull(ARRAY[{3}]::bigint[]))</MappedBySubQuery>
    </ExtractFieldInfos>
  </ConcernedFields>
  <ExtractTitle>{0}</ExtractTitle>
  <IconFile>paramRFS</IconFile>
  <TopLevelTitle>Toutes les [{0}]</TopLevelTitle>
  <bNeedCache>true</bNeedCache>
</ExtractCategoryInfos>", 
                        TemplateObjet.API.FormatString.StylePrenom(TitleRFS),
                        IdRFS,
                        SQL,
                        //Sans accolade pour le remplacement par concatenation
                        "{0}"
                        );

                // The category is built from the XML text by deserialising ExtractCategoryInfos.
                RFS = new ExtractCategory(TemplateObjet.SerializableXml<ExtractCategoryInfos>.LoadFromXML(Xml));

                NewCategories.Add(RFS);

                Niveau++;
            }
            #endregion

            #region Création des filtres "fils"
            // Second pass: every level produces a category with Id "classification" plus its level
            // number, titled with the level's configured name.
            Niveau = 0;
            //Création des filtres par niveau
            foreach (TemplateObjet.ParamsControl.PClassification Class in ListeClassification.ParametreClassification)
            {
                string TitleRFS = Class.Nom;
                // For the last level the Id is replaced by "RFS" below, so the list can contain
                // two "RFS" categories when the first pass also reached the last level.
                string IdRFS = "classification" + Niveau;

                ExtractCategory RFS;
                // Same query shape as RFSSummary, with the label column named libelle.
                string SQL = string.Format(@" SELECT 0 as no_classification, 'Sans Classification', 0 union all (SELECT no_classification,
                            classLibelle(t_coderef, libelle) as libelle, quarantaine
                            FROM classification WHERE t_niveau = {0} 
                            ORDER BY t_coderef)", Niveau);


                //Premier cas si niveau max (-1)
                if (Niveau == ListeClassification.ParametreClassification.Length - 1)
                {
                    IdRFS = "RFS";
                    TitleRFS += " + Fin de branche";

                    string Suppl = "";
                    //On covnertit les paramètres en classification complète
                    for (int i = 0; i < Niveau; i++)
                    {
                        //On Ajoute les pères supp
                        Suppl += ",'Sans Classification'";
                    }

                    StringBuilder req = new StringBuilder();
                    req.AppendFormat(@" SELECT 0, 'Sans Classification'{1}, 0 union all (SELECT c{0}.no_classification", Niveau, Suppl);

                    for (int i = 0; i <= Niveau; i++)
                    {
                        // This variant builds the labels with ADDSTR(code, '-', label) instead of
                        // classLibelle; otherwise the query matches the first pass.
                        req.AppendFormat(", ADDSTR(c{0}.t_coderef, '-', c{0}.libelle)", i);
                    }

                    req.AppendFormat(", c{0}.quarantaine", Niveau);

                    for (int i = 0; i < Niveau; i++)
                    {
                        req.AppendFormat(" | COALESCE(c{0}.quarantaine, 0)", i);
                    }

                    req.AppendFormat(" FROM classification as c{0}", Niveau);

                    for (int i = Niveau - 1; i >= 0; i--)
                    {
                        req.AppendFormat(" LEFT JOIN classification as c{0} ON(c{0}.no_classification = c{1}.no_classificationlien) ", i, i + 1);
                    }

                    req.AppendFormat(" WHERE c{0}.t_niveau = {0} or c{0}.terminal = true", Niveau);

                    req.AppendFormat(" ORDER BY c{0}.t_coderef)", Niveau);

                    SQL = req.ToString();
                }

                // Escaping the title keeps characters such as & or < in a level name from breaking
                // the XML before it is deserialised.
                string Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>{1}</Id>
  <Coalesce>true</Coalesce>
  <RetrieveDataSqlQuery>{2}</RetrieveDataSqlQuery>
  <MappageTable>classification</MappageTable>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>*</Table>
      <Field>no_classification</Field>
      <MappedBySubQuery>SELECT unnest(getsnoclassificationsfull(ARRAY[{3}]::bigint[]))</MappedBySubQuery>
    </ExtractFieldInfos>
  </ConcernedFields>
  <ExtractTitle>{0}</ExtractTitle>
  <IconFile>paramRFS</IconFile>
  <TopLevelTitle>Toutes les [{0}]</TopLevelTitle>
  <bNeedCache>true</bNeedCache>
</ExtractCategoryInfos>", 
                        System.Security.SecurityElement.Escape(TemplateObjet.API.FormatString.StylePrenom(TitleRFS)),
                        IdRFS,
                        SQL,
                        //Sans accolade pour le remplacement par concatenation
                        "{0}"
                        );

                RFS = new ExtractCategory(TemplateObjet.SerializableXml<ExtractCategoryInfos>.LoadFromXML(Xml));

                NewCategories.Add(RFS);

                Niveau++;
            }
            #endregion


            #region Classification pas couche(Pour Le TybToRaw)
            // A flat category across all levels, with no t_niveau condition; it has the fixed Id
            // "ClassificationFull".
            string SQLFULLL = string.Format(@"SELECT 0 as no_classification, 'Sans Classification', 0 union all (SELECT no_classification,
                            classLibelle(t_coderef, libelle) as libelle, quarantaine
                            FROM classification 
                            ORDER BY t_coderef)");


            ExtractCategory RFSS;
            string XmlL = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>{1}</Id>
  <Coalesce>true</Coalesce>
  <RetrieveDataSqlQuery>{2}</RetrieveDataSqlQuery>
  <MappageTable>classification</MappageTable>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>*</Table>
      <Field>no_classification</Field>
      <MappedBySubQuery>SELECT unnest(getsnoclassificationsfull(ARRAY[{3}]::bigint[]))</MappedBySubQuery>
    </ExtractFieldInfos>
  </ConcernedFields>
  <ExtractTitle>{0}</ExtractTitle>
  <IconFile>paramRFS</IconFile>
  <TopLevelTitle>Toutes les [{0}]</TopLevelTitle>
  <bNeedCache>true</bNeedCache>
</ExtractCategoryInfos>", 
                "Toutes classifications",
                "ClassificationFull",
                SQLFULLL,

                //Sans accolade pour le remplacement par concatenation
                "{0}"
                );

            // Added after the level categories, with the same mapping subquery template.
            RFSS = new ExtractCategory(TemplateObjet.SerializableXml<ExtractCategoryInfos>.LoadFromXML(XmlL));

            NewCategories.Add(RFSS);

            #endregion


            #endregion


            #region Type Dynamique * Categorie plug in + type dynamique
            #region Définition des categories dynamiques

            //Ajout d'un assembly pour les types dynamiques
            FiltreFinal.AddAssembly(Assembly.GetExecutingAssembly(), "TypeDynamique");


            //On rajoute les plugins
            //dans les category
            //on charges les types dynamique non chargées
            foreach (PlugIns.Plugin plugin in PlugIns.PluginManager.DefaultManager)
            {
                // Null entries of the plugin manager are skipped.
                if (plugin != null)
                {
                    try
                    {
                        // The plugin result must really be an array with elements of type
                        // ExtractCategory: a plain object[] fails the cast, and the exception is
                        // caught and logged below. A null result passes the cast and is skipped.
                        IEnumerable<ExtractCategory> AsterCat = (IEnumerable<ExtractCategory>)(object[])plugin.GetFiltersCategories();


                        if (AsterCat != null)
                        {
                            foreach (ExtractCategory CategorieLink in AsterCat)
                            {
                                // A conflicting Id throws inside the try, so the rest of that
                                // plugin is skipped with a warning. Categories it already added
                                // before the conflict stay in the list.
                                if (DuplicatedChecker.ContainsKey(CategorieLink.ExtractInfos.Id))
                                    throw new Exception(LoadPack.StringFormat("La catégorie de filtre «{0}» rentre en conflit avec la catégorie «{1}» préalablement chargée !!", CategorieLink.ExtractInfos.ExtractTitle, DuplicatedChecker[CategorieLink.ExtractInfos.Id]));

                                // Plugin categories are recorded by Id on both sides, so a later
                                // conflict message names the Id rather than a resource.
                                DuplicatedChecker.Add(CategorieLink.ExtractInfos.Id, CategorieLink.ExtractInfos.Id);
                                NewCategories.Add(CategorieLink);
                            }
                        }

                        //On résupère les filtres dynamiques
                        string FiltresDynamiquesName = plugin.GetFiltersDynamiqueCategories();
                        if (FiltresDynamiquesName != null)
                        {
                            // The names come as one comma-separated string; blank entries after
                            // trimming are ignored, e.g. "A, ,B" registers A and B.
                            foreach (string FiltreDynamiqueName in FiltresDynamiquesName.Split(','))
                            {
                                string tmp = FiltreDynamiqueName.Trim();
                                if (tmp != "")
                                {
                                    FiltreFinal.AddAssembly(plugin.Assembly, tmp);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Failures of one plugin are logged and do not stop the others or the
                        // rebuild.
                        logger.ULog.AppLog.Warning(exc, "Erreur au chargement des catégories de filtre possible pour le plugin «{0}»", plugin.ToString());
                    }
                }
            }
            #endregion

            // The static fields are assigned only here, after everything has loaded. Existing
            // components keep the categories already in their CategoriesOK until they add them
            // again.
            _FiltreDynamique = FiltreFinal;

            //Ces catogories sont créés dynamiquement
            _BuiltinCategories = NewCategories.ToArray();

            // Resets every DataFilters value to ""; forced data filters must be applied again
            // after a rebuild.
            _CreateDataFilters();
            #endregion


            
		}

        /// <summary>
        /// Effectue le calcul d'une définition de critère Xml
        /// </summary>
        /// <param name="UserParams"></param>
        /// <param name="isMod"></param>
        /// <param name="niveau"></param>
        /// <returns></returns>
        private static string CalculFiltre(TemplateObjet.ParamsControl.IParamsValues UserParams, bool isMod, int niveau)
        {
            // Example: isMod true with niveau 3 gives Id "Propriete_pm3", table modele and column
            // Propriete3; isMod false with niveau 5 gives "Propriete_pc5" on critmod.
            string PropName = (isMod ? "Propriete_pm" : "Propriete_pc" ) + niveau.ToString();
            TemplateObjet.ParamsControl.LocalComportement.TypePropriete Type = (TemplateObjet.ParamsControl.LocalComportement.TypePropriete)UserParams.GetInt32("Params" + (isMod ? "Mod" : "Crit" ) + "TypePropriete" + niveau.ToString());
            // The display name is XML-escaped because it is inserted into the ExtractTitle and
            // TopLevelTitle elements.
            string nom = System.Security.SecurityElement.Escape(UserParams.GetString("Params" + (isMod ? "Mod" : "Crit") + "NamePropriete" + niveau.ToString()));
            string Xml = "";
            // Types not listed in the switch leave Xml empty, and ReconstructBuildinCategories
            // then skips that property.
            switch (Type)
            {
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.BOOLEEN:
                    // Boolean properties are a Special category with two fixed rows, true and
                    // false, tested with the expression column = '1'; no SQL is needed to list the
                    // values.
                    Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>{0}</Id>
  <RetrieveDataSqlQuery></RetrieveDataSqlQuery>
  <Special>true</Special>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>{1}</Table>
      <Field>*</Field>
      <ExField>{1}.{2} = '1'</ExField>    
  </ExtractFieldInfos>
  </ConcernedFields>
  <ExtractTitle>{3}</ExtractTitle>
  <IconFile></IconFile>
  <TopLevelTitle>{3}</TopLevelTitle>
  <bNeedCache>false</bNeedCache>
  <CustomizedDatas>
    <ExtractDataRow>
      <DataRow>
        <string>true</string>
        <string>Vrai</string>
      </DataRow>
    </ExtractDataRow>
    <ExtractDataRow>
      <DataRow>
        <string>false</string>
        <string>Faux</string>
    </DataRow>      
    </ExtractDataRow>    
  </CustomizedDatas>
</ExtractCategoryInfos>", PropName, isMod ? "modele" : "critmod", "Propriete" + niveau.ToString(), nom);
                    break;
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.TEXT:
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.tpCommentaire:
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.NUMERIQUE:
                    // Text-like properties list the distinct values, with NULL shown as ''.
                    // Matching goes through no_critmod for every table except tmpmodele, and
                    // through the JSON in tmpmodele.modele.
                    if (isMod)
                        Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>{0}</Id>
  <RetrieveDataSqlQuery>SELECT distinct COALESCE({2}, ''), COALESCE({2}, ''), quarantaine FROM {1} ORDER BY COALESCE({2}, '')</RetrieveDataSqlQuery>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>{1}</Table>
      <Field>{2}</Field>
    </ExtractFieldInfos>
    
    <ExtractFieldInfos>
      <ExceptionsTables>
        <string>tmpmodele</string>
      </ExceptionsTables>
      <Table>*</Table>
      <Field>no_critmod</Field>
      <MappedBySubQuery>SELECT __c.no_critmod FROM critmod AS __c LEFT JOIN modele AS __m ON (__m.no_modele = __c.no_modele) WHERE COALESCE(__m.{2}, '') IN ({4})</MappedBySubQuery>
    </ExtractFieldInfos>
    <ExtractFieldInfos>    
      <Table>tmpmodele</Table>
      <Field>no_tmpmodele</Field>
      <MappedBySubQuery>SELECT __c.no_tmpmodele FROM tmpmodele AS __c WHERE ((__c.modele->'ProprieteModele')->>{5}) IN ({4})</MappedBySubQuery>
    </ExtractFieldInfos>
  </ConcernedFields>  
  <ExtractTitle>{3}</ExtractTitle>
  <IconFile>paramCategorie</IconFile>
  <TopLevelTitle>Tout</TopLevelTitle>
  <bNeedCache>true</bNeedCache>
</ExtractCategoryInfos>", PropName, isMod ? "modele" : "critmod", "Propriete" + niveau.ToString(), nom, "{0}", niveau - 1);
                    else
                        Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>{0}</Id>
  <RetrieveDataSqlQuery>SELECT distinct COALESCE({2}, ''), COALESCE({2}, ''), quarantaine FROM {1} ORDER BY COALESCE({2}, '')</RetrieveDataSqlQuery>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>{1}</Table>
      <Field>{2}</Field>
    </ExtractFieldInfos>
    <ExtractFieldInfos>
      <ExceptionsTables>
        <string>tmpmodele</string>
      </ExceptionsTables>
      <Table>*</Table>
      <Field>no_critmod</Field>
      <MappedBySubQuery>SELECT __c.no_critmod FROM critmod AS __c WHERE COALESCE(__c.{2}, '') IN ({4})</MappedBySubQuery>
    </ExtractFieldInfos>
    <ExtractFieldInfos>    
      <Table>tmpmodele</Table>
      <Field>no_tmpmodele</Field>
      <MappedBySubQuery>SELECT __c.no_tmpmodele FROM tmpmodele AS __c WHERE ((__c.modele->'ProprieteCritmod')->>{5}) IN ({4})</MappedBySubQuery>
    </ExtractFieldInfos>
  </ConcernedFields>
  <ExtractTitle>{3}</ExtractTitle>
  <IconFile>paramNiveau</IconFile>
  <TopLevelTitle>Tout</TopLevelTitle>
  <bNeedCache>true</bNeedCache>
</ExtractCategoryInfos>", PropName, isMod ? "modele" : "critmod", "Propriete" + niveau.ToString(), nom, "{0}", niveau - 1);
                    break;
                // Numeric properties are turned into numbers with to_number; prefixing '0' turns
                // an empty or NULL value into '0' instead of an error. The Id gets a "Decimal."
                // prefix, e.g. "Decimal.Propriete_pm3".
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.tpDecimaux:
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.tpEntiers:
                    Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>Decimal.{0}</Id>
  <RetrieveDataSqlQuery></RetrieveDataSqlQuery>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>{1}</Table>
      <Field>*</Field>
      <ExField>to_number('0' ||  COALESCE({1}.{2}, ''), 'S999999999D99') </ExField>
    </ExtractFieldInfos>   
  </ConcernedFields>
  <ExtractTitle>{3}</ExtractTitle>
  <IconFile>paramCalc</IconFile>
  <Having>false</Having>
  <TopLevelTitle>{3}</TopLevelTitle>
  <bNeedCache>false</bNeedCache>
</ExtractCategoryInfos>", PropName, isMod ? "modele" : "critmod", "Propriete" + niveau.ToString(), nom);
                    break;
                // Date properties use NULLIF so an empty string becomes NULL before the ::date
                // cast; the Id gets a "Date." prefix.
                case TemplateObjet.ParamsControl.LocalComportement.TypePropriete.DATE:
                    Xml = string.Format(@"<?xml version=""1.0""?>
<ExtractCategoryInfos xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Id>Date.{0}</Id>
  <RetrieveDataSqlQuery></RetrieveDataSqlQuery>
  <ConcernedFields>
    <ExtractFieldInfos>
      <Table>{1}</Table>
      <Field>*</Field>
      <ExField>NULLIF({1}.{2}, '')::date</ExField>
    </ExtractFieldInfos>   
  </ConcernedFields>
  <ExtractTitle>{3}</ExtractTitle>
  <IconFile>paramDate</IconFile>
  <TopLevelTitle>{3}</TopLevelTitle>
  <bNeedCache>false</bNeedCache>
</ExtractCategoryInfos>", PropName, isMod ? "modele" : "critmod", "Propriete" + niveau.ToString(), nom);
                    break;
            }

            return Xml;
        }


        /// <summary>
        /// Enregistre une extraction possible dans le contexte courant
        /// ATTENTION bien vérifier avont de font appel à cette methode si la liste de filtres possibles ne va pas
        /// être chargés de lui même.
        /// </summary>
        /// <param name="Categories">Catégories d'extraction à enregistrer</param>
        public void AddPossibleExtraction(IEnumerable<ExtractCategory> Categories)
        {
            // Null adds nothing but still recomputes PossiblesCategories and, with a query set,
            // re-runs FilterQuery.
            lock (this)
            {
                if (Categories != null)
                    CategoriesOK.AddRange(Categories);

                ComputePossibleCategories();
            }
        }

        /// <summary>
        /// Enregistre une extraction sans passe possible dans le contexte courant
        /// </summary>
        /// <param name="Categories_Id">Catégories d'extraction à sauter</param>
        public void AddImpossibleExtraction(IEnumerable<string> Categories_Id)
        {
            lock (this)
            {
                // Ids are stored lower-case to match the comparison in ComputePossibleCategories.
                if (Categories_Id != null)
                {
                    foreach (string Category in Categories_Id)
                        CategoriesKO.Add(Category.ToLower());
                }
                else
                    CategoriesKO.Clear();


                ComputePossibleCategories();
            }
        }

        public void RevomeImpossibleExtraction(IEnumerable<string> Categories_Id)
        {
            lock (this)
            {
                if (Categories_Id != null)
                {
                    // List.Remove drops only the first occurrence, so an id added twice stays
                    // blocked after one removal.
                    foreach (string Category in Categories_Id)
                        CategoriesKO.Remove(Category.ToLower());
                }

                ComputePossibleCategories();
            }
        }


        /// <summary>
        /// Copie les catégories d'extractions possibles d'un contrôle à un autre
        /// </summary>
        /// <param name="Filter">Filtre dont nous allons copier les extractions possibles</param>
        public void MakeSameExtractionThan(FilterComponent Filter)
        {
            lock (this)
            {
                // Replaces rather than merges: the other component's lists become this one's,
                // though the category objects themselves are shared.
                CategoriesKO.Clear();
                CategoriesOK.Clear();

                CategoriesOK.AddRange(Filter.CategoriesOK);
                CategoriesKO.AddRange(Filter.CategoriesKO);
                // Goes through the property, so QueryFilterChanged and SelectionChanged are raised
                // here.
                RestrictQuarantines = Filter._RestrictQuarantines;

                // The precise-table map is copied entry by entry, so later changes on either
                // component do not affect the other.
                if (Filter._PrecisingTables != null)
                {
                    _PrecisingTables = new Dictionary<string, string>();

                    foreach (KeyValuePair<string, string> Kvp in Filter._PrecisingTables)
                    {
                        _PrecisingTables.Add(Kvp.Key, Kvp.Value);
                    }
                }
                else
                    _PrecisingTables = null;

                // Recomputes possibilities and, when this component already has a query, resolves
                // it again with the copied settings.
                ComputePossibleCategories();

            }
        }


        private void ComputePossibleCategories()
        {
            lock (this)
            {
                // PossiblesCategories is always rebuilt from scratch: CategoriesOK minus ids in
                // CategoriesKO, compared lower-case.
                PossiblesCategories.Clear();

                foreach (ExtractCategory category in CategoriesOK)
                {
                    if (!CategoriesKO.Contains(category.ExtractInfos.Id.ToLower()))
                    {
                        PossiblesCategories.Add(category);
                    }
                }

                // Re-resolving keeps the chosen categories consistent with the new possibilities;
                // FilterQuery also raises QueryFilterChanged.
                if (_SQLQuery != "")
                    FilterQuery(_SQLQuery);
            }
        }
        #endregion


        /// <summary>
        /// Methode permettant d'obtenir les categories builtin directement depuis un assembly manager
        /// </summary>
        /// <param name="Assembly"></param>
        /// <returns></returns>
        public static string[] AutoDetectBuildInCategories(Assembly Assembly)
        {
            List<string> Ids = new List<string>();
            foreach (string ressourceName in Assembly.GetManifestResourceNames())
            {
                // A resource name qualifies when ".Categories." appears after its first character
                // and ".xml" appears anywhere after index 0, e.g.
                // "Filters.Categories.Magasin.xml".
                if (ressourceName.IndexOf(".Categories.") > 0 && ressourceName.IndexOf(".xml") > 0)
                {
                    Ids.Add(ressourceName);
                }
            }

            // Null rather than an empty array when nothing matches; callers must check for null.
            if (Ids.Count > 0)
                return Ids.ToArray();
            else
                return null;
        }

        #region Gestion des requetes de filtre
        /// <summary>
        /// Obtient si une table (avec son alias) est prise en compte dans le filtre
        /// </summary>
        /// <param name="IdExtraction">alias de la table au format SQL</param>
        /// <returns></returns>
        public bool Contains(string IdExtraction)
        {
            // The key is a category Id as stored by FilterQuery, not a table alias.
            return _ChoosenExtractionCategories.ContainsKey(IdExtraction);
        }

        /// <summary>
        /// Fonction permetant de récupérer les tables à partir d'une requete et de leurs alias
        /// </summary>
        /// <param name="SqlQuery"></param>
        /// <returns></returns>
        public static Filters.Extractor.TableFromQuery[] ExtractTablesFromQuery(string SqlQuery)
        {

            // Indexed by table name so a table that appears twice is recorded once, with the alias
            // of its first occurrence.
            Dictionary<string, Filters.Extractor.TableFromQuery> TablesIndex = new Dictionary<string, Filters.Extractor.TableFromQuery>();
            List<Filters.Extractor.TableFromQuery> Tables = new List<Filters.Extractor.TableFromQuery>();


            // Everything inside parentheses is dropped, so ON conditions, subqueries and function
            // arguments never reach the word scan.
            int Parenthesis = 0;

            //On bloque les from dans les parentheses
            StringBuilder tmp = new StringBuilder(SqlQuery.Length);

            // Lower-casing lets the keyword tests below use plain lower-case comparisons; returned
            // names and aliases are lower-case too.
            string LowSql = SqlQuery.ToLower();

            for (int i = 0; i < LowSql.Length; i++)
            {
                char chr = LowSql[i];
                if (chr == '(')
                    Parenthesis++;
                else if (chr == ')')
                    Parenthesis--;
                else if (Parenthesis == 0)
                    tmp.Append(chr);

            }

            //On remplace les virgules
            string Sentence = tmp.Replace(",", " , ").ToString();
            // Spaces around commas make the comma a separate word, so "a,b" yields "a", ",", "b".
            tmp = null;

            //On sépare les champs

            bool TableStart = false;
            // NextTable means the next meaningful word is a table name; SkipNextWord ignores words
            // after ON or USING until the next join keyword or comma.
            bool NextTable = false;

            //On commencera à prendreles enregistrement de table à partir du FROM et on les achoppe qu'à la prochaine commande
            bool SkipNextWord = false;
            Filters.Extractor.TableFromQuery CurrentTable = null;

            // Only spaces and line breaks separate words; tabs are not split on.
            foreach (string Field in Sentence.Split(new char[] { ' ', '\n', '\r' }))
            {
                // Consecutive separators give empty strings, which are ignored.
                if (Field != "")
                {
                    // Si j'ai encore pas trouvé FROM, je continuie le parcour
                    if (TableStart)
                    {
                        // Si je tombe sur le premier mot de la clause suivante FROM est terminé
                        if (Field == "where" || Field == "order" || Field == "group" || Field == "limit" || Field == "having")
                        {
                            // The FROM clause ends at the first of these keywords, and any later
                            // FROM is not read. Example: "SELECT * FROM magasin AS mag LEFT JOIN
                            // societe soc ON (x) WHERE y" becomes "... from magasin as mag left
                            // join societe soc on  where y" and yields magasin/mag and
                            // societe/soc.
                            break;
                        }
                        else
                        {
                            switch (Field)
                            {
                                //On ignore ce champs
                                case "as":
                                    // "as" is optional, so "magasin as mag" and "magasin mag" give
                                    // the same alias.
                                    break;

                                //On active la prise de nom de tables
                                case "full":
                                case "left":
                                case "join":
                                case "right":
                                case "inner":
                                case "outer":
                                case ",":
                                    // Any of these words, or a comma, announces a new table and
                                    // ends ON/USING skipping.
                                    NextTable = true;
                                    SkipNextWord = false;
                                    break;

                                //On devient insensible aux prochain mots
                                case "on":
                                case "using":
                                    // After ON the remaining words up to the next join keyword
                                    // belong to the condition; its parenthesised part is already
                                    // gone.
                                    SkipNextWord = true;
                                    break;


                                default:
                                    if (!SkipNextWord)
                                    {
                                        if (NextTable)
                                        {
                                            // Reset so that the alias of a table already seen does
                                            // not overwrite the alias of the previous table.
                                            CurrentTable = null;

                                            if (!TablesIndex.ContainsKey(Field))
                                            {
                                                // The word is passed as both first arguments and the
                                                // index is the count so far, so the first table gets
                                                // 0 and the next 1.
                                                CurrentTable = new Filters.Extractor.TableFromQuery(Field, Field, TablesIndex.Count);
                                                TablesIndex.Add(Field, CurrentTable);
                                                Tables.Add(CurrentTable);
                                            }

                                            NextTable = false;

                                        }//on ne peut pas capter autre chose que des noms de tables
                                        else if (CurrentTable != null)//pour gérer les commentaires sur la même case (attention à l'espace de fin)
                                        {
                                            // The first word after a table name is taken as its
                                            // alias; a later word before the next join keyword
                                            // would replace it.
                                            CurrentTable.Alias = Field;
                                        }
                                    }
                                    break;
                            }//switch
                        }//if!=where
                    }//TableStart
                    else if (Field == "from")
                    {
                        // Words before FROM, such as the select list, are never read.
                        TableStart = true;
                        NextTable = true;
                    }
                }//!=""

            }//Foreach

            return Tables.ToArray();
        }
        /// <summary>
        /// Permet d'ajouter manuelement les categories builtin mais seulement si l'on autorise le parametrise pour limiter
        /// </summary>
        public void AddBuiltinCategories()
        {
            List<ExtractCategory> possibleCategory = new List<ExtractCategory>();
            foreach (Filters.Extractor.ExtractCategory cat in _BuiltinCategories)
            {
                #region supprime les restrictes des parametres
                //Vérification métier par rapport à l'utilisateur (not With ASP Server)
                if (UserParams != null && _ControlInterface)
                {
                    // Restrictions apply only when user parameters exist and ControlInterphace is
                    // true; otherwise every built-in category is offered.
                    TemplateObjet.ParamsControl.LocalComportement tmp = UserParams.LocalComportement;
                    if (tmp != null)
                    {
                        // A listed category is dropped when the matching LocalComportement setting
                        // is -1, e.g. Id "Decimal.pva" with UTarificationA equal to -1.
                        if ((cat.ExtractInfos.Id == "Categorie1" && tmp.UCategorie1 == -1 ||
                            cat.ExtractInfos.Id == "Categorie2" && tmp.UCategorie2 == -1 ||
                            cat.ExtractInfos.Id == "Categorie3" && tmp.UCategorie3 == -1 ||
                            cat.ExtractInfos.Id == "Categorie4" && tmp.UCategorie4 == -1 ||
                            cat.ExtractInfos.Id == "Niveau1" && tmp.UNiveau1 == -1 ||
                            cat.ExtractInfos.Id == "Niveau2" && tmp.UNiveau2 == -1 ||
                            cat.ExtractInfos.Id == "Niveau3" && tmp.UNiveau3 == -1 ||
                            cat.ExtractInfos.Id == "Niveau4" && tmp.UNiveau4 == -1 ||
                            cat.ExtractInfos.Id == "Decimal.pva" && tmp.UTarificationA == -1 ||
                            cat.ExtractInfos.Id == "Decimal.pvb" && tmp.UTarificationB == -1 ||
                            cat.ExtractInfos.Id == "Decimal.pvc" && tmp.UTarificationC == -1 ||
                            cat.ExtractInfos.Id == "Decimal.pvd" && tmp.UTarificationD == -1 ||
                            cat.ExtractInfos.Id == "Decimal.pve" && tmp.UTarificationE == -1 ||
                            cat.ExtractInfos.Id == "Decimal.pvf" && tmp.UTarificationF == -1))
                        {
                            // Skipped categories are never added, so clearing the restriction
                            // later needs another AddBuiltinCategories call.
                            continue;
                        }
                    }
                }
                #endregion


                //Ici les objets des categories sont partagés on ne crée pas des clones !
                possibleCategory.Add(cat);
            }

            //on ajoute les catégories a la liste actuelle des catégories possibles
            AddPossibleExtraction(possibleCategory);
        }
        /// <summary>
        /// Précise la requete (FROM/JOIN) à placer derrière les filtres SQL construit.
        /// </summary>
        /// <param name="SqlQuery"></param>
        public void FilterQuery(string SqlQuery)
        {
    		// In design mode nothing is resolved and no event is raised; the query is not even
    		// stored.
    		if (Params.DesignMode)
    			return;

            // Lock order is this then _Selection, the same order as SQLFilter.
            lock (this)
            lock (_Selection)
            {
                _SQLQuery = SqlQuery;

                // The chosen categories are rebuilt from nothing; an empty query leaves them empty
                // and still raises the events below.
                bIsSelectionCacheValid = false;

                //On efface les catégories choisit
                _ChoosenExtractionCategories.Clear();

                //On cherche les table dans la requete
                if (SqlQuery != "")
                {
                    // The first resolution falls back to the built-in categories.
                    // _BuiltinCategories must already be built by ReconstructBuildinCategories,
                    // since AddBuiltinCategories enumerates it.
                    if (CategoriesOK.Count <= 0)
                        AddBuiltinCategories();

                    Filters.Extractor.TableFromQuery[] ListeTable = ExtractTablesFromQuery(SqlQuery);



                    // Maps each query table name to its alias; tables listed in _ExcludeTable are
                    // left out, so no category can bind to them.
                    Dictionary<string, string> LookupDistinct = new Dictionary<string, string>();
                    //Puis on cherche la catégorie qui convient
                    bQuarantineAvailable = false;
                    //On rebuild la reference des quarantaines
                    QuarantineTables.Clear();


                    // The pool's BaseSchema decides which tables and columns exist; a table
                    // missing from the schema is kept here but gives no quarantine and matches no
                    // "*" field.
                    RepGestionSQL.ISqlConnectionsPool Lieur = GetLieur();


                    foreach (Filters.Extractor.TableFromQuery Table in ListeTable)
                    {

                        if (!_ExcludeTable.ContainsKey(Table.Table))
                        {
                            // Looked up by table name, not alias, because the schema knows table
                            // names.
                            RepCommon.InfoTable InfoTable = Lieur.BaseSchema.ReturnObject(Table.Table);
                            if (InfoTable != null)
                            {
                                // The alias is recorded because the quarantine condition in
                                // RefreshCache refers to tables by alias.
                                if (InfoTable.Champs.ReturnObject(QuarantaineField) != null && ExcludeQuarantaine.Contains(Table.Table.ToLower()) == false)
                                {
                                    bQuarantineAvailable = true;
                                    QuarantineTables.Add(Table.Alias);
                                }
                            }

                            LookupDistinct.Add(Table.Table, Table.Alias);
                        }//If Exclude
                    }



                    if (PossiblesCategories.Count > 0)
                    {
                        //On convertis les excludes et includes en hashCode
                        Dictionary<string, int> ExcludeIdHashcode = new Dictionary<string, int>();

                        // Duplicates in the lists are ignored; the dictionaries act as sets.
                        foreach (string ExcludeRef in _ExcludeId)
                        {
                            if (!ExcludeIdHashcode.ContainsKey(ExcludeRef))
                                ExcludeIdHashcode.Add(ExcludeRef, 0);
                        }

                        Dictionary<string, int> IncludeIdHastCode = new Dictionary<string, int>();

                        foreach (string IncludeRef in _IncludeId)
                        {
                            if (!IncludeIdHastCode.ContainsKey(IncludeRef))
                                IncludeIdHastCode.Add(IncludeRef, 0);
                        }

                        //on filtre par :
                        foreach (ExtractCategory category in PossiblesCategories)
                        {
                            //pour chaques category renseignées pour cette extraction
                            //on teste chaque champs déclaré comme pouvant faire référence
                            //à une alias déclaré dans la requête

                            if (!ExcludeIdHashcode.ContainsKey(category.ExtractInfos.Id))
                            {

                                // HAVING categories are considered only when ActiveHaving is on;
                                // others always are.
                                if (!category.ExtractInfos.Having || _ActiveHaving)
                                {

                                    // An empty include list accepts every category; a non-empty
                                    // one keeps only the listed ids.
                                    if (IncludeIdHastCode.Count == 0 || IncludeIdHastCode.ContainsKey(category.ExtractInfos.Id))
                                    {
                                        // By default all fields declared by the category are
                                        // candidates; a precise-table entry replaces this list
                                        // below.
                                        Filters.Extractor.ExtractFieldInfos[] ChampsPossibles = category.ExtractInfos.ConcernedFields;

                                        //mise en place d'un filter explicite sur la table
                                        if (_PrecisingTables != null)
                                        {
                                            // PreciseTableToUse stores keys lower-case, so the id
                                            // is lower-cased to match.
                                            string TblFilter = category.ExtractInfos.Id.ToLower();

                                            if (_PrecisingTables.ContainsKey(TblFilter))
                                            {
                                                string ActiveExpTbl = _PrecisingTables[TblFilter].ToLower();

                                                List<Filters.Extractor.ExtractFieldInfos> Lst = new List<Filters.Extractor.ExtractFieldInfos>();

                                                // Keeps the fields that point at the requested
                                                // table: wildcard fields retargeted to it, comma
                                                // lists whose first entry is it, and fields naming
                                                // it directly.
                                                foreach (Filters.Extractor.ExtractFieldInfos Fti in category.ExtractInfos.ConcernedFields)
                                                {
                                                    //Si le filtre utilise pour selectionner
                                                    //correspond a ce alias ! on prend je casouhaité je peux passer sur le champs implicte du filtre
                                                    // cela à pour effet de changer l'alias souhaitant sotcker un attribut de la requete

                                                    string[] Response = Fti.Table.Split(',');
                                                    if (Fti.Table == "*")
                                                    {
                                                        // A wildcard field is copied through its XML before
                                                        // being retargeted. Categories are shared between
                                                        // components, so editing Fti itself would change
                                                        // every user of the category.
                                                        Filters.Extractor.ExtractFieldInfos ChampsTmp = TemplateObjet.SerializableXml<Filters.Extractor.ExtractFieldInfos>.LoadFromXML(Fti.ToXml());
                                                        ChampsTmp.Table = ActiveExpTbl;

                                                        Lst.Add(ChampsTmp);
                                                    }
                                                    else if (Response.Length > 1 && Response[0] == ActiveExpTbl)
                                                    {
                                                        Lst.Add(Fti);
                                                    }//this is my table
                                                    else if (Fti.Table == ActiveExpTbl)
                                                    { //this is my alias
                                                        Lst.Add(Fti);
                                                    }
                                                }
                                                //récupère 
                                                ChampsPossibles = Lst.ToArray();

                                            }//if keycontains
                                        }//_precisingTable
                                        // Each field is tried in order, and for a category without
                                        // AllTable the first match wins.
                                        foreach (Filters.Extractor.ExtractFieldInfos Field in ChampsPossibles)
                                        {
                                            string[] Response = Field.Table.Split(',');
                                            //on utilise les etoiles pour spécifier que toute les tables actuelles (en fonction des IDs)
                                            //sont concernées
                                            if (Field.Table == "*")
                                            {
                                                // A wildcard field may bind to any query table that
                                                // has its column, in the order tables appeared in
                                                // the query.
                                                foreach (KeyValuePair<string, string> Kvp in LookupDistinct)
                                                {
                                                    // The key is the table name; it is what
                                                    // SQLExtractedCategory receives as the table to use.
                                                    string Alias = Kvp.Key;

                                                    // Tables listed in ExceptionsTables are never bound
                                                    // by this field, e.g. tmpmodele in property
                                                    // categories.
                                                    if (Field.ExceptionsTables != null)
                                                    {
                                                        bool SauterTable = false;

                                                        foreach (string ExceptionTable in Field.ExceptionsTables)
                                                        {
                                                            if (ExceptionTable == Alias)
                                                            {
                                                                SauterTable = true;
                                                                break;
                                                            }
                                                        }

                                                        if (SauterTable)
                                                            continue;
                                                    }

                                                    RepCommon.InfoTable infoTable = Lieur.BaseSchema.ReturnObject(Alias);

                                                    // A table binds only if the schema shows it has the
                                                    // field's column.
                                                    if (infoTable != null && infoTable.Champs.ReturnPos(Field.Field) >= 0)
                                                    {
                                                        Filters.Extractor.SQLExtractedCategory NewCat = new Filters.Extractor.SQLExtractedCategory(UserParams, category, LookupDistinct, Alias, Field);
                                                        // The first binding creates the entry; later
                                                        // bindings are kept only for AllTable categories,
                                                        // one per table.
                                                        if (!_ChoosenExtractionCategories.ContainsKey(category.ExtractInfos.Id))
                                                        {
                                                            _ChoosenExtractionCategories.Add(
                                                                category.ExtractInfos.Id,
                                                                new List<Filters.Extractor.SQLExtractedCategory>());
                                                            //on enregistre la premiere config
                                                            _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(NewCat);
                                                        }
                                                        else if (category.ExtractInfos.AllTable)
                                                            _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(NewCat);

                                                        // Without AllTable, this break leaves the table loop
                                                        // after the first bound table; the continue below
                                                        // then moves to the next field, which may add
                                                        // nothing more.
                                                        if (!category.ExtractInfos.AllTable)
                                                            break;
                                                    }


                                                }//foreach DictionnaryInt
                                                continue;
                                            }//FieldTableNull
                                            else if (Response.Length > 1)
                                            {
                                                // A comma list such as "a,b" needs every listed
                                                // table in the query. Each present table counts when
                                                // the schema knows it and the field is "*", and the
                                                // binding happens when the count reaches the list
                                                // length.
                                                int match = 0;
                                                List<string> ArrTable = new List<string>();
                                                ArrTable.AddRange(Response);


                                                foreach (KeyValuePair<string, string> Kvp in LookupDistinct)
                                                {
                                                    string Alias = Kvp.Key;

                                                    // Compares the table name key against the listed
                                                    // names; aliases are not considered here.
                                                    if (ArrTable.Contains(Kvp.Key))
                                                    {//on a trouvé la première table

                                                        if (Field.ExceptionsTables != null)
                                                        {
                                                            bool SauterTable = false;

                                                            foreach (string ExceptionTable in Field.ExceptionsTables)
                                                            {
                                                                if (ExceptionTable == Alias)
                                                                {
                                                                    SauterTable = true;
                                                                    break;
                                                                }
                                                            }

                                                            if (SauterTable)
                                                                continue;
                                                        }


                                                        if (Lieur.BaseSchema.ReturnObject(Alias) != null && Field.Field == "*")
                                                        {
                                                            match++;

                                                            // Example: "a,b" with both tables present binds when
                                                            // the second matching table is reached, using that
                                                            // table.
                                                            if (Response.Length == match)
                                                            {
                                                                Filters.Extractor.SQLExtractedCategory NewCat = new Filters.Extractor.SQLExtractedCategory(UserParams, category, LookupDistinct, Alias, Field);
                                                                if (!_ChoosenExtractionCategories.ContainsKey(category.ExtractInfos.Id))
                                                                {
                                                                    _ChoosenExtractionCategories.Add(
                                                                        category.ExtractInfos.Id,
                                                                        new List<Filters.Extractor.SQLExtractedCategory>());
                                                                    //on enregistre la premiere config
                                                                    _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(NewCat);
                                                                }
                                                                else if (category.ExtractInfos.AllTable)
                                                                    _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(NewCat);



                                                                if (!category.ExtractInfos.AllTable)
                                                                    break;
                                                            }
                                                        }
                                                    }


                                                }//foreach DictionnaryInt
                                                // Moves to the next field whether or not the list
                                                // bound.
                                                continue;

                                            }//length>1
                                            //on Teste si les champs sont trouves dans lss alias de table
                                            else if (LookupDistinct.ContainsKey(Field.Table))
                                            {
                                                // A field that names a query table directly binds to
                                                // it, e.g. Table "magasin" when the query contains
                                                // magasin.
                                                Filters.Extractor.SQLExtractedCategory NewCat = new Filters.Extractor.SQLExtractedCategory(UserParams, category, LookupDistinct, Field.Table, Field);
                                                //on a trouvé une correspondance
                                                // On vérifie si il ny en a pas déjà une deans la liste
                                                //si vous souhaiter avoir les comparisons sous
                                                // Filtre1--(magasin) (date vte)-----
                                                // Filtre2--(magasin) (date vte)-----
                                                // Il faut utiliser le champs ALLTABLE dans la categorie
                                                //sinon cela aura pour effect de tout aggrrége sous sous la même clé 
                                                //Filtre (magasin ET date vte)-----
                                                if (!_ChoosenExtractionCategories.ContainsKey(category.ExtractInfos.Id))
                                                {
                                                    _ChoosenExtractionCategories.Add(
                                                        category.ExtractInfos.Id,
                                                        new List<Filters.Extractor.SQLExtractedCategory>());
                                                    //on enregistre la premiere config
                                                    _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(NewCat);
                                                }
                                                else if (category.ExtractInfos.AllTable)
                                                    _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(NewCat);


                                                // Without AllTable this break leaves the field loop,
                                                // so the first field that names a present table
                                                // decides the binding.
                                                if (!category.ExtractInfos.AllTable)
                                                    break;
                                            }
                                        }//champsPossible
                                    }
                                }//if exclude
                            }//if ectract is not exclude
                        }//if have extract possible
                    }//have extractspossible

                }//if have sqlQuery
             
            }//lock(selection)

            // Raised after both locks are released; handlers receive QueryFilterChanged and then
            // SelectionChanged.
            OnQueryFilterChanged();
        }

        /// <summary>
        /// Déclanche l'evenement de changement de requete de filtrage et de selection
        /// </summary>
        protected virtual void OnQueryFilterChanged()
        {
            // Listeners are told of the new query before OnSelectionChanged, which still honours
            // design mode and batch mode.
            if (QueryFilterChanged != null)
                QueryFilterChanged(this, EventArgs.Empty);

            OnSelectionChanged();
        }

        /// <summary>
        /// Prochaine inclusion des filtres
        /// </summary>
        public void RegisterAllFilters()
        {
            // Adds the built-in categories again to CategoriesOK on each call, then registers
            // every possible category without any query.
            AddBuiltinCategories();
            //Puis on cherche la catégorie qui convient
            foreach (ExtractCategory category in PossiblesCategories)
            {
                //pour chaques category renseignées pour cette extraction
                //on teste chaque champs déclaré comme pouvant faire référence
                //à une alias déclaré dans la requête



                if (!_ChoosenExtractionCategories.ContainsKey(category.ExtractInfos.Id))
                {
                    // Entries have no table lookup, an empty table and empty field info. AllTable
                    // categories get one more entry on every call.
                    _ChoosenExtractionCategories.Add(
                        category.ExtractInfos.Id,
                        new List<Filters.Extractor.SQLExtractedCategory>());
                    //on enregistre la premiere config
                    _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(new Filters.Extractor.SQLExtractedCategory(UserParams, category, null, "", new Filters.Extractor.ExtractFieldInfos()));
                }
                else if (category.ExtractInfos.AllTable)
                    _ChoosenExtractionCategories[category.ExtractInfos.Id].Add(new Filters.Extractor.SQLExtractedCategory(UserParams, category, null, "", new Filters.Extractor.ExtractFieldInfos()));

            }//for
        }

        /// <summary>
        /// Obtient une catégorie dans la liste des catégorie disponibles pour ce filtre
        /// </summary>
        /// <param name="Category_Id"></param>
        /// <returns></returns>
        public ExtractCategory GetCategoryById(string Category_Id)
        {
            lock (this)
            {
                // Comparison ignores case, and only categories currently possible are searched.
                string categoryId = Category_Id.ToLower();
                foreach (ExtractCategory category in PossiblesCategories)
                {
                    if (category.ExtractInfos.Id.ToLower() == categoryId)
                        return category;
                }
            }

            return null;
        }

        /// <summary>
        /// Permet d'obliger l'utilisation d'une table en particulière dans la contexte de l'extraction.
        /// Attention, cependant, la table doit obligatoirement être présente implicitement dans la requête
        /// sinon cela ne foncitonnera pas. (cette methode est surtout à utiliser dans le cas de champs double)
        /// </summary>
        /// <param name="Category_Id"></param>
        /// <param name="Table"></param>
        public void PreciseTableToUse(string Category_Id, string Table)
        {
            // Makes sure categories exist before the mapping is used, as FilterQuery does.
            if (CategoriesOK.Count <= 0)
                AddBuiltinCategories();

            // Stored lower-case because FilterQuery looks it up with the lower-cased category id.
            string categoryId = Category_Id.ToLower();
            if (_PrecisingTables == null)
                _PrecisingTables = new Dictionary<string, string>();

            if (_PrecisingTables.ContainsKey(categoryId))
                _PrecisingTables[categoryId] = Table;
            else
                _PrecisingTables.Add(categoryId, Table);

            // The new mapping applies at once when a query is set; otherwise it waits for the
            // first FilterQuery.
            if (_SQLQuery != "")
                FilterQuery(_SQLQuery);
        }

        /// <summary>
        /// Vide l'ensemble des tables d'extractions forcées
        /// </summary>
        public void ResetPreciseTableToUse()
        {
            // FilterQuery is not re-run here, so chosen categories keep their old table until the
            // next FilterQuery.
            if (_PrecisingTables != null)
            {
                _PrecisingTables.Clear();
                _PrecisingTables = null;
            }
        }

        #region Chargement des options de sélections
        /// <summary>
        /// Chargement des listes d'extractions, A eviter !!! !!! car ne traite pas les erreur : utiliser plutot la la methode SQLExtractedCategory.Load en passant passant vos propre thread !
        /// </summary>
        /// <param name="TraitmentReader">Suivi du traitement</param>
        public void LoadAllDatas(TemplateObjet.ProgressTraitment TraitmentReader)
        {
            lock (this)
            {
                // Loads each chosen category once through its first extraction, with no error
                // handling of its own.
                foreach (KeyValuePair<string, List<SQLExtractedCategory>> fcategories in _ChoosenExtractionCategories)
                {
                    fcategories.Value[0].Category.Load(TraitmentReader, this);
                }
            }
        }
        #endregion


        /// <summary>
        /// Invalidation du cache
        /// </summary>
		public void Invalidate()
		{
			// Nested components are invalidated too, so the next SQLFilter read rebuilds the whole
			// tree.
			bIsSelectionCacheValid = false;
			foreach (FilterComponent F in _FilterComponents.Values)
			{
				F.Invalidate();
			}
		}

        /// <summary>
        /// Exclu tout les extractions d'un type donné
        /// </summary>
        /// <param name="CategoryID">Id du filtre</param>
        public void ExcludeAll(string CategoryID)
        {
            // Batch mode keeps SelectionChanged from firing in between; the finally block ends it
            // and raises one event even if an exception occurs.
            BeginSelectionChanged();
            try
            {
                if (!_Selection.ContainsKey(CategoryID))
                    _Selection.CreateFilter(CategoryID);

                // ExcludeAll acts on the whole category filter, replacing its individual item
                // choices as the Filter class defines.
                _Selection[CategoryID].ExcludeAll();
                bIsSelectionCacheValid = false;
            }
            finally
            {
                EndSelectionChanged();
            }
        }

		/// <summary>
		/// Supprime le filtre de la liste
		/// </summary>
		/// <param name="CategoryID">Id du filtre</param>
		public void Remove(string CategoryID)
		{
			// Removing a filter raises no SelectionChanged; only the cache is invalidated.
			if (_Selection.ContainsKey(CategoryID))
			{
				_Selection.Remove(CategoryID);
				bIsSelectionCacheValid = false;
			}
		}

        /// <summary>
        /// Inclus tout les extractions d'un type donné
        /// </summary>
        /// <param name="CategoryID">Id du filtre</param>
        public void IncludeAll(string CategoryID)
        {
            // Same batch pattern as ExcludeAll: one event at the end, raised even on failure.
            BeginSelectionChanged();
            try
            {
                if (!_Selection.ContainsKey(CategoryID))
                    _Selection.CreateFilter(CategoryID);

                _Selection[CategoryID].IncludeAll();

                bIsSelectionCacheValid = false;
            }
            finally
            {
                EndSelectionChanged();
            }
        }

        /// <summary>
        /// Inclus un extraction dans les filtres
        /// </summary>
        /// <param name="CategoryID">Id du filtre</param>
        /// <param name="No_Item">Clé de l'item à insérer</param>
        public void Include(string CategoryID, string No_Item)
        {
            // The filter is created on demand and this write takes no lock, unlike the indexer
            // setter.
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            _Selection[CategoryID][No_Item] = Filters.Extractor.Filter.FilterMode.Include;

            bIsSelectionCacheValid = false;

            OnSelectionChanged();
        }

        /// <summary>
        /// Fixe les champs date personnalisé directement en raw
        /// </summary>
        /// <param name="CategoryID">Id du filtre</param>
        /// <param name="DateDeb"></param>
        /// <param name="DateFin"></param>
        public void Include(string CategoryID, DateTime DateDeb, DateTime DateFin)
        {
            ((Filters.Extractor.DateFilter)RAWFilter[CategoryID]).Date.DatePersoDebut = DateDeb;
            ((Filters.Extractor.DateFilter)RAWFilter[CategoryID]).Date.DatePersoFin = DateFin;
            ((Filters.Extractor.DateFilter)RAWFilter[CategoryID]).Date.Mode = Extractor.FilterDateData.Personalized;

            // The three assignments go through RAWFilter[CategoryID] and cast to DateFilter; a
            // category that is not a date filter throws InvalidCastException before this point.
            bIsSelectionCacheValid = false;

            OnSelectionChanged();
        }


        /// <summary>
        /// Include dans un filtre
        /// </summary>
        /// <param name="GroupDynamiqueID">Id du Groupe de dynamique</param>
        /// <param name="FiltreDynamiqueID">Id du filtre dynamique dans ce groupe</param>
        /// <param name="CategoryID">Id du filtre</param>
        /// <param name="No_Item">Clé de l'item à insérer</param>
        public void Include(string GroupDynamiqueID, string FiltreDynamiqueID, string CategoryID, string No_Item)
        {
            // Edits always go to group 0 of the dynamic category. The group is created with a name
            // from the counter, e.g. "filtre 1", then "filtre 2" on later creations in this
            // component.
            if (_ActifDynamique)
            {
                // Both flags must be true for ComputeSQLForFilters to take the CalculListe path
                // for this category.
                SetModeDynamique(GroupDynamiqueID, true);
                SetCalculDynamique(GroupDynamiqueID, true);

                // The category exists at this point because SetModeDynamique creates it if
                // missing.
                Filters.Extractor.Filter Filtre = _Selection[GroupDynamiqueID];
                if (Filtre.DataDynamique.Count == 0)
                {
                    Dynamique.DynamiqueSaves group = new Dynamique.DynamiqueSaves(LoadPack.StringFormat("filtre {0}", ++this._CptNom), 0);
                    Filtre.DataDynamique.Add(0, group);
                }
                if (!Filtre.DataDynamique[0].ContainsKey(FiltreDynamiqueID))
                {
                    Dynamique.DynamiqueSave sauv = new Dynamique.DynamiqueSave(FiltreDynamiqueID, "");
                    Filtre.DataDynamique[0].Add(FiltreDynamiqueID, sauv);
                }
                string Cle = string.Format("{0}-{1}-{2}", GroupDynamiqueID, FiltreDynamiqueID, 0);
                // The nested component is created only if the definition exists in
                // _FiltreDynamique. If neither component nor definition exists, the lookup on the
                // next line throws KeyNotFoundException.
                if (!_FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(FiltreDynamiqueID))
                    CreateFilterComponent(Cle, _FiltreDynamique.DicDonnee[FiltreDynamiqueID]);

                _FilterComponents[Cle].Include(CategoryID, No_Item);
                // SaveMode of the nested category is set to Include after the item change.
                _FilterComponents[Cle]._Selection[CategoryID].SaveMode = Filters.Extractor.Filter.FilterMode.Include;

                // The nested component's XML is copied back into the save, so XMLFilter and
                // RefreshCache serialise the change.
                Filtre.DataDynamique[0][FiltreDynamiqueID].XMLFilter = _FilterComponents[Cle].XMLFilter;
            }
        }

        /// <summary>
        /// Si la selection d'un filtre nécéssaire dans la tache mère n'est pas faite, on la copie dans la tache fille.
        /// mais il ne faut pas prendre en compte ce changement pour le manger de requete.
        /// </summary>
        /// <param name="newFilterComponent">Nouvelle tache fille</param>
        public void CopyTo(FilterComponent newFilterComponent)
        {
            // Copies state into an existing component without raising this component's events. The
            // target's own setters may still raise events for it.
            lock (_Selection)
            {
                //info filter
                {
                    // Field-level copy avoids the property setters' side effects, except
                    // RestrictQuarantines, which MakeSameExtractionThan sets through its property.
                    newFilterComponent._ActifDynamique = this._ActifDynamique;
                    newFilterComponent._ActiveHaving = this._ActiveHaving;
                    newFilterComponent._ColonneQuarantaine = this._ColonneQuarantaine;
                    newFilterComponent._ForcedXMLFilter = this._ForcedXMLFilter;
                    newFilterComponent._ControlInterface = this._ControlInterface;
                    newFilterComponent._NameOwnedFilter = this._NameOwnedFilter;
                    newFilterComponent._NoOwnedFilter = this._NoOwnedFilter;
                    newFilterComponent._RestrictQuarantines = this._RestrictQuarantines;
                    // The query is copied before MakeSameExtractionThan, whose recomputation
                    // re-runs FilterQuery on the target with this query.
                    newFilterComponent._SQLQuery = this._SQLQuery;
                    newFilterComponent.bFilterActive = this.bFilterActive;
                    newFilterComponent.bQuarantineAvailable = this.bQuarantineAvailable;
                    newFilterComponent.DoNotLoadForcedFilters = this.DoNotLoadForcedFilters;
                    
                    // Also copies CategoriesOK, CategoriesKO and the precise-table map, so the
                    // target resolves categories as this one does.
                    newFilterComponent.MakeSameExtractionThan(this);
                }


                //copy filtre
                newFilterComponent._Selection = new Extractor.Filters();

                // The quarantine state is copied before the filters, onto a new selection object,
                // so the target does not share _Selection with this component.
                newFilterComponent._Selection.QuarantineMethod = this._Selection.QuarantineMethod;
                if (this._Selection != null)
                {
                    foreach (KeyValuePair<string, Filters.Extractor.Filter> Filter in this._Selection)
                    {
                        // Each filter is cloned through XML, so later edits on one component do
                        // not reach the other.
                        newFilterComponent._Selection.Add(Filter.Key, this.CloneFilter(Filter.Key));
                    }
                }
                // Forces the target to rebuild its caches from the copied selection on the next
                // read.
                newFilterComponent.bIsSelectionCacheValid = false;


                //filtre dynamique (si present dans dans le filter, crée les componenet pour la tache fille
                newFilterComponent.InitCalculDynamique();
            }
        }

        public Filters.Extractor.Filter CloneFilter(string categoryID)
        {
            // The filter obtained for the id is the one serialised; its clone is a separate
            // object.
            Filters.Extractor.Filter filter = this._Selection.GetOrCreateFilter(categoryID);

            // Round-trips through XML written to memory: the filter writes itself, the stream is
            // rewound and read into an XmlDocument, and a new filter of the same category loads
            // it.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (XmlWriter wri = XmlWriter.Create(ms))
                {
                    filter.ToXML(categoryID, wri);
                    // Flushing before rewinding ensures every buffered byte is in the stream when
                    // XmlDocument reads it.
                    wri.Flush();
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ms);

                    Extractor.Filter f = Extractor.Filter.CreateFilter(categoryID);
                    // Index 1 skips the XML declaration that XmlWriter.Create writes by default,
                    // leaving the filter's root element.
                    f.LoadFromXML(doc.ChildNodes[1]);
                    return f;
                }
            }
        }

        /// <summary>
        /// Exclu un filtre dans les filtres
        /// </summary>
        /// <param name="GroupDynamiqueID">Id du Groupe de dynamique</param>
        /// <param name="FiltreDynamiqueID">Id du filtre dynamique dans ce groupe</param>
        /// <param name="CategoryID">Id du filtre</param>
        /// <param name="No_Item">Clé de l'item à exclure</param>
        public void Exclude(string GroupDynamiqueID, string FiltreDynamiqueID, string CategoryID, string No_Item)
        {
            // Same group-0 setup as the dynamic Include overload; only the forwarded call differs.
            if (_ActifDynamique)
            {
                SetModeDynamique(GroupDynamiqueID, true);
                SetCalculDynamique(GroupDynamiqueID, true);

                Filters.Extractor.Filter Filtre = _Selection[GroupDynamiqueID];
                if (Filtre.DataDynamique.Count == 0)
                {
                    Dynamique.DynamiqueSaves group = new Dynamique.DynamiqueSaves(LoadPack.StringFormat("filtre {0}", ++this._CptNom), 0);
                    Filtre.DataDynamique.Add(0, group);
                }
                if (!Filtre.DataDynamique[0].ContainsKey(FiltreDynamiqueID))
                {
                    Dynamique.DynamiqueSave sauv = new Dynamique.DynamiqueSave(FiltreDynamiqueID, "");
                    Filtre.DataDynamique[0].Add(FiltreDynamiqueID, sauv);
                }
                string Cle = string.Format("{0}-{1}-{2}", GroupDynamiqueID, FiltreDynamiqueID, 0);
                if (!_FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(FiltreDynamiqueID))
                    CreateFilterComponent(Cle, _FiltreDynamique.DicDonnee[FiltreDynamiqueID]);

                _FilterComponents[Cle].Exclude(CategoryID, No_Item);
                // SaveMode of the nested category is set to Include here too.
                _FilterComponents[Cle]._Selection[CategoryID].SaveMode = Filters.Extractor.Filter.FilterMode.Include;

                Filtre.DataDynamique[0][FiltreDynamiqueID].XMLFilter = _FilterComponents[Cle].XMLFilter;
            }
        }
        /// <summary>
        /// Exclu tous les filtres
        /// </summary>
        /// <param name="GroupDynamiqueID">Id du Groupe de dynamique</param>
        /// <param name="FiltreDynamiqueID">Id du filtre dynamique dans ce groupe</param>
        /// <param name="CategoryID">Id du filtre</param>
        public void ExcludeAll(string GroupDynamiqueID, string FiltreDynamiqueID, string CategoryID)
        {
            // Same setup again; the nested component gets ExcludeAll, which runs in its own batch
            // mode.
            if (_ActifDynamique)
            {
                SetModeDynamique(GroupDynamiqueID, true);
                SetCalculDynamique(GroupDynamiqueID, true);

                Filters.Extractor.Filter Filtre = _Selection[GroupDynamiqueID];
                if (Filtre.DataDynamique.Count == 0)
                {
                    Dynamique.DynamiqueSaves group = new Dynamique.DynamiqueSaves(LoadPack.StringFormat("filtre {0}", ++this._CptNom), 0);
                    Filtre.DataDynamique.Add(0, group);
                }
                if (!Filtre.DataDynamique[0].ContainsKey(FiltreDynamiqueID))
                {
                    Dynamique.DynamiqueSave sauv = new Dynamique.DynamiqueSave(FiltreDynamiqueID, "");
                    Filtre.DataDynamique[0].Add(FiltreDynamiqueID, sauv);
                }
                string Cle = string.Format("{0}-{1}-{2}", GroupDynamiqueID, FiltreDynamiqueID, 0);
                if (!_FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(FiltreDynamiqueID))
                    CreateFilterComponent(Cle, _FiltreDynamique.DicDonnee[FiltreDynamiqueID]);

                _FilterComponents[Cle].ExcludeAll(CategoryID);
                // The nested filter exists here because the nested ExcludeAll created it.
                _FilterComponents[Cle]._Selection[CategoryID].SaveMode = Filters.Extractor.Filter.FilterMode.Include;

                Filtre.DataDynamique[0][FiltreDynamiqueID].XMLFilter = _FilterComponents[Cle].XMLFilter;
            }
        }

        /// <summary>
        /// Exclu un extraction des filtres
        /// </summary>
        /// <param name="CategoryID">Id du filtre</param>
        /// <param name="No_Item">Clé de l'item à exclure</param>
        public void Exclude(string CategoryID, string No_Item)
        {
            // Same shape as Include: creates the filter on demand, sets the item to Exclude,
            // invalidates and raises SelectionChanged.
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            _Selection[CategoryID][No_Item] = Filters.Extractor.Filter.FilterMode.Exclude;
            bIsSelectionCacheValid = false;

            OnSelectionChanged();
        }

        /// <summary>
        /// Override de sélection
        /// </summary>
        /// <param name="CategoryID"></param>
        /// <param name="ListNo"></param>
        public void ForceSelectListe(string CategoryID, List<string> ListNo)
        {
            // The filter is created outside the lock, while the list replacement below is done
            // under it.
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            lock (_Selection)
            {
                // Replaces the item list: earlier Include or Exclude choices are dropped, and only
                // ListNo items remain, all as Include.
                _Selection[CategoryID].Datas.Clear();

                foreach (string s in ListNo)
                {
                    // AddOrUpdate makes a duplicate entry in ListNo harmless, since it ends as
                    // Include either way.
                    _Selection[CategoryID].Datas.AddOrUpdate(s, Filters.Extractor.Filter.FilterMode.Include, (string k, Filters.Extractor.Filter.FilterMode o) => Filters.Extractor.Filter.FilterMode.Include);
                }

                // SaveMode Include makes the category an explicit list of the given items.
                _Selection[CategoryID].SaveMode = Filters.Extractor.Filter.FilterMode.Include;
            }
            bIsSelectionCacheValid = false;

            OnSelectionChanged();
        }

        /// <summary>
        /// Obtient le filtre d'une catégorie
        /// </summary>
        /// <param name="CategoryId">Id catégorie</param>
        /// <returns></returns>
        public Filters.Extractor.Filter GetRawFilter(string CategoryId)
        {
            // Returns null for a missing category and never creates one.
            if (_Selection.ContainsKey(CategoryId))
            {
                return _Selection[CategoryId];
            }
            return null;
        }

        /// <summary>
        /// Obtient le filtre d'une catégorie date
        /// </summary>
        /// <param name="CategoryId">Id catégorie</param>
        /// <returns></returns>
        public Extractor.DateFilter GetRawDateFilter(string CategoryId)
        {
            // Returns null when the category has no filter or when its filter is not a DateFilter.
            return GetRawDateFilter(CategoryId, false);
        }

        public Extractor.DecimalFilter GetRawDecimalFilter(string CategoryId)
        {
            return GetRawDecimalFilter(CategoryId, false);
        }

        /// <summary>
        /// Obtient le filtre d'une catégorie date
        /// </summary>
        /// <param name="CategoryId">Id catégorie</param>
        /// <param name="CreateIfNotExists">Créé le filtre si il n'existe pas, retourne null si non</param>
        /// <returns></returns>
        public Extractor.DateFilter GetRawDateFilter(string CategoryId, bool CreateIfNotExists)
        {
            Filters.Extractor.Filter filter = GetRawFilter(CategoryId);
            // With CreateIfNotExists a missing filter is created; a filter of another type still
            // gives null.
            if (filter == null & CreateIfNotExists == true)
            {
                filter = _Selection.CreateFilter(CategoryId);
            }

            // The type test also covers the null case, since null is not a DateFilter.
            if (filter is Extractor.DateFilter)
                return (Extractor.DateFilter)filter;
            return null;
        }

        public Extractor.DecimalFilter GetRawDecimalFilter(string CategoryId, bool CreateIfNotExists)
        {
            Filters.Extractor.Filter filter = GetRawFilter(CategoryId);
            // Same rule as the date version: create on demand if asked, then null for any other
            // filter type.
            if (filter == null & CreateIfNotExists == true)
            {
                filter = _Selection.CreateFilter(CategoryId);
            }

            if (filter is Extractor.DecimalFilter)
                return (Extractor.DecimalFilter)filter;
            return null;
        }

        /// <summary>
        /// Oblige un filtre dynamique à se mettre en état de quarantaine
        /// </summary>
        /// <param name="GroupDynamiqueID"></param>
        /// <param name="FiltreDynamiqueID"></param>
        /// <param name="QuarantineState"></param>
        public void SetQuarantaineForDynamicFilter(string GroupDynamiqueID, string FiltreDynamiqueID, Filters.Extractor.Filters.QuarantineState QuarantineState)
        {
            // Prepares group 0 and the nested component as the other dynamic editors do, then sets
            // the nested quarantine state.
            if (_ActifDynamique)
            {
                SetModeDynamique(GroupDynamiqueID, true);
                SetCalculDynamique(GroupDynamiqueID, true);

                Filters.Extractor.Filter Filtre = _Selection[GroupDynamiqueID];
                if (Filtre.DataDynamique.Count == 0)
                {
                    Dynamique.DynamiqueSaves group = new Dynamique.DynamiqueSaves(LoadPack.StringFormat("filtre {0}", ++this._CptNom), 0);
                    Filtre.DataDynamique.Add(0, group);
                }
                if (!Filtre.DataDynamique[0].ContainsKey(FiltreDynamiqueID))
                {
                    Dynamique.DynamiqueSave sauv = new Dynamique.DynamiqueSave(FiltreDynamiqueID, "");
                    Filtre.DataDynamique[0].Add(FiltreDynamiqueID, sauv);
                }
                string Cle = string.Format("{0}-{1}-{2}", GroupDynamiqueID, FiltreDynamiqueID, 0);
                if (!_FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(FiltreDynamiqueID))
                    CreateFilterComponent(Cle, _FiltreDynamique.DicDonnee[FiltreDynamiqueID]);

                // Overrides the No state that CreateFilterComponent gives every nested component.
                _FilterComponents[Cle].IncludeQuarantineDatas = QuarantineState;
                // Invalidates the nested cache, and through Invalidate its own nested components
                // too.
                _FilterComponents[Cle].Invalidate();
            }
        }
        #region dynamique

        /// <summary>
        /// Obtient le filtre d'une catégorie date
        /// </summary>
        /// <param name="GroupDynamiqueID">Id du Groupe de dynamique</param>
        /// <param name="FiltreDynamiqueID">Id du filtre dynamique dans ce groupe</param>
        /// <param name="CategoryID">Id catégorie</param>
        /// <param name="CreateIfNotExists">Creation de l'objet si il n'existe pas</param>
        /// <returns></returns>
        public Extractor.DateFilter GetRawDateFilter(string GroupDynamiqueID, string FiltreDynamiqueID, string CategoryID, bool CreateIfNotExists)
        {
            // Returns the nested component's date filter, preparing group 0 and the component
            // first; with dynamics off it returns null and creates nothing.
            if (_ActifDynamique)
            {
                SetModeDynamique(GroupDynamiqueID, true);
                SetCalculDynamique(GroupDynamiqueID, true);

                Filters.Extractor.Filter Filtre = _Selection[GroupDynamiqueID];
                if (Filtre.DataDynamique.Count == 0)
                {
                    Dynamique.DynamiqueSaves group = new Dynamique.DynamiqueSaves(LoadPack.StringFormat("filtre {0}", ++this._CptNom), 0);
                    Filtre.DataDynamique.Add(0, group);
                }
                if (!Filtre.DataDynamique[0].ContainsKey(FiltreDynamiqueID))
                {
                    Dynamique.DynamiqueSave sauv = new Dynamique.DynamiqueSave(FiltreDynamiqueID, "");
                    Filtre.DataDynamique[0].Add(FiltreDynamiqueID, sauv);
                }
                string Cle = string.Format("{0}-{1}-{2}", GroupDynamiqueID, FiltreDynamiqueID, 0);
                if (!_FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(FiltreDynamiqueID))
                    CreateFilterComponent(Cle, _FiltreDynamique.DicDonnee[FiltreDynamiqueID]);


                // Creation, if requested, happens inside the nested component's selection, not in
                // this one's.
                return _FilterComponents[Cle].GetRawDateFilter(CategoryID, CreateIfNotExists);
            }
            return null;

        }

        /// <summary>
        /// Obtient le filtre d'une catégorie décimale
        /// </summary>
        /// <param name="GroupDynamiqueID">Id du Groupe de dynamique</param>
        /// <param name="FiltreDynamiqueID">Id du filtre dynamique dans ce groupe</param>
        /// <param name="CategoryID">Id catégorie</param>
        /// <param name="CreateIfNotExists">Creation de l'objet si il n'existe pas</param>
        /// <returns></returns>
        public Extractor.DecimalFilter GetRawDecimalFilter(string GroupDynamiqueID, string FiltreDynamiqueID, string CategoryID, bool CreateIfNotExists)
        {
            // Decimal counterpart of the previous method, with the same setup and null result when
            // dynamics are off.
            if (_ActifDynamique)
            {
                SetModeDynamique(GroupDynamiqueID, true);
                SetCalculDynamique(GroupDynamiqueID, true);

                Filters.Extractor.Filter Filtre = _Selection[GroupDynamiqueID];
                if (Filtre.DataDynamique.Count == 0)
                {
                    Dynamique.DynamiqueSaves group = new Dynamique.DynamiqueSaves(LoadPack.StringFormat("filtre {0}", ++this._CptNom), 0);
                    Filtre.DataDynamique.Add(0, group);
                }
                if (!Filtre.DataDynamique[0].ContainsKey(FiltreDynamiqueID))
                {
                    Dynamique.DynamiqueSave sauv = new Dynamique.DynamiqueSave(FiltreDynamiqueID, "");
                    Filtre.DataDynamique[0].Add(FiltreDynamiqueID, sauv);
                }
                string Cle = string.Format("{0}-{1}-{2}", GroupDynamiqueID, FiltreDynamiqueID, 0);
                if (!_FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(FiltreDynamiqueID))
                    CreateFilterComponent(Cle, _FiltreDynamique.DicDonnee[FiltreDynamiqueID]);


                return _FilterComponents[Cle].GetRawDecimalFilter(CategoryID, CreateIfNotExists);
            }
            return null;

        }
    

        /// <summary>
        /// Obtient les objets de données d'un control
        /// </summary>
        /// <param name="CategoryID">Id catégorie</param>
        /// <returns></returns>
        public TemplateObjet.DictionaryBis<int, Filters.Dynamique.DynamiqueSaves> GetDataDynamique(string CategoryID)
        {
            // Every one of these getters creates the category's filter when it is missing, so
            // reading adds an entry to the selection.
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            return _Selection[CategoryID].DataDynamique;
        }

        /// <summary>
        /// Obtient l'etat du predicat dynamique
        /// </summary>
        /// <param name="CategoryID">Id catégorie</param>
        /// <returns>vrai ou faux</returns>
        public bool GetCalculDynamique(string CategoryID)
        {
            // Reading creates the filter if needed, without invalidating the cache or raising an
            // event.
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            return _Selection[CategoryID].CalculDynamique;
        }

        /// <summary>
        /// Obtient l'etat du mode dynamique
        /// </summary>
        /// <param name="CategoryID">Id catégorie</param>
        /// <returns>vrai ou faux</returns>
        public bool GetModeDynamique(string CategoryID)
        {
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            return _Selection[CategoryID].ModeDynamique;
        }

        /// <summary>
        /// Fixe l'etat du predicat dynamique
        /// </summary>
        /// <param name="CategoryID">Id catégorie</param>
        /// <param name="CalculDynamique">vrai ou faux</param>
        public void SetCalculDynamique(string CategoryID, bool CalculDynamique)
        {
            // Changing the flag invalidates the cache but raises no SelectionChanged.
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            _Selection[CategoryID].CalculDynamique = CalculDynamique;
            bIsSelectionCacheValid = false;
        }

        /// <summary>
        /// Fixe l'etat du mode dynamique
        /// </summary>
        /// <param name="CategoryID">Id catégorie</param>
        /// <param name="ModeDynamique">vrai ou faux</param>
        public void SetModeDynamique(string CategoryID, bool ModeDynamique)
        {
            if (!_Selection.ContainsKey(CategoryID))
                _Selection.CreateFilter(CategoryID);

            _Selection[CategoryID].ModeDynamique = ModeDynamique;
            bIsSelectionCacheValid = false;
        }

        /// <summary>
        /// Enregistre un composant de filtrage
        /// </summary>
        /// <param name="Cle">Clé d'accés</param>
        /// <param name="FilterComponent">COmposant de filtrage</param>
        internal void AddFilterComponent(string Cle, FilterComponent FilterComponent)
        {
            // A key already present is kept and the new component is ignored;
            // CreateFilterComponent checks first, so it never reaches that case.
            if (!_FilterComponents.ContainsKey(Cle))
            {
                _FilterComponents.Add(Cle, FilterComponent);
                bIsSelectionCacheValid = false;
            }
        }

        /// <summary>
        /// Obtient un composant de filtrage associé a une clé 
        /// </summary>
        /// <param name="Cle">Clé d'accés</param>
        /// <returns></returns>
        public FilterComponent GetFilterComponent(string Cle)
        {
            if (_FilterComponents.ContainsKey(Cle))
            {
                return _FilterComponents[Cle];
            }
            return null;
        }

        /// <summary>
        /// Obtient l'ensemble des presdicats dynamique
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FilterComponent> GetFilterComponentsList()
        {
            // The dictionary is created by its field initializer, so the empty array is a fallback
            // only.
            if (_FilterComponents == null)
                return new FilterComponent[0];

            // A live view; entries added or removed later are seen by callers that keep it.
            return _FilterComponents.Values;
        }

        /// <summary>
        /// Supprimer un composant de filtrage
        /// </summary>
        /// <param name="Cle">Clé d'accés</param>
        public void RemoveFilterComponent(string Cle)
        {
            // The component is only unregistered and not disposed; RefreshCache then drops saves
            // that pointed to it.
            if (_FilterComponents.ContainsKey(Cle))
            {
                _FilterComponents.Remove(Cle);
                bIsSelectionCacheValid = false;
            }
        }
        /// <summary>
        /// Crée le composant de filtrage
        /// </summary>
        /// <param name="Cle">Clé d'accés</param>
        /// <param name="ParamDynamique">Les Parametres d'extraction</param>
        /// <returns></returns>
        public FilterComponent CreateFilterComponent(string Cle, Dynamique.ParamDynamique ParamDynamique)
        {
            // Returns the existing component for the key unchanged; a new one is created and
            // configured only when the key is free.
            FilterComponent filterComponent = GetFilterComponent(Cle);
            if (filterComponent == null)
            {
                // The new component gets this component's pool, user parameters and forced XML.
                filterComponent = new UserFilterComponent(GetLieur(), UserParams, _ForcedXMLFilter);

                // Any selection change in the nested component invalidates this component's cache,
                // so the parent's SQL follows nested edits.
                filterComponent.SelectionChanged += new EventHandler(filterComponent_SelectionChanged);

                //Pas de quarantaine dans filter dynamique.
                filterComponent.IncludeQuarantineDatas = Filters.Extractor.Filters.QuarantineState.No;
                filterComponent.ActiveHaving = true;
                filterComponent.ActifDynamique = false;

                //On détermine les régles d'extraction
                //pour données spécifié dans la requete
                string TablePrecisee = ParamDynamique.PreciseTableToUse;
                if (TablePrecisee != "" && TablePrecisee != null)
                {
                    // Format is "category,table;category,table", e.g. "Magasin,mag" maps category
                    // Magasin to table mag. An entry without a comma throws
                    // IndexOutOfRangeException.
                    foreach (string Filtres in TablePrecisee.Split(';'))
                    {
                        string[] Element = Filtres.Split(',');
                        // No query is set yet, so PreciseTableToUse only records the mapping; the
                        // FilterQuery call below applies it.
                        filterComponent.PreciseTableToUse(Element[0].Trim(), Element[1].Trim());
                    }
                }


                //on ajoutes les exclues (plus polluantes)
                string Excludes = ParamDynamique.ExcludeId;
                if (Excludes != "" && Excludes != null)
                {
                    // Entries are split on ';' and trimmed; they must be set before FilterQuery,
                    // which reads them.
                    foreach (string ExcludesSeul in Excludes.Split(';'))
                        filterComponent.ExcludeId.Add(ExcludesSeul.Trim());
                }

                //puis les includes (plus restrictifs)
                string Includes = ParamDynamique.IncludeId;

                if (Includes != "" && Includes != null)
                {
                    foreach (string IncludesSeul in Includes.Split(';'))
                        filterComponent.IncludeId.Add(IncludesSeul.Trim());
                }
                //Et on découpe la requête
                filterComponent._ManuelGroup = ParamDynamique.ManuelGroup;
                filterComponent._ManuelHaving = ParamDynamique.ManuelHaving;

                // Resolves the nested component against the definition's query, using the
                // exclusions, inclusions and table mappings set above.
                filterComponent.FilterQuery(ParamDynamique.SQLQuerie);

                // Registered under the key only after configuration; AddFilterComponent also
                // invalidates this cache.
                AddFilterComponent(Cle, filterComponent);
            }
            return filterComponent;
        }

        private void filterComponent_SelectionChanged(object sender, EventArgs e)
        {
            // Only marks this cache invalid; it does not raise this component's SelectionChanged.
            bIsSelectionCacheValid = false;
        }
        #endregion

        #region Proprietes de FilterCalculator

        /// <summary>
        /// Appel la methode enregistreé avec les categories de RAWFilter
        /// </summary>
        /// <param name="CategoryID"></param>
        /// <returns></returns>
        public string CalculListe(string CategoryID)
        {
                // Public entry that computes the IN list from this component's own selection and
                // nested components.
                return CalculListe(_Selection, CategoryID, _FilterComponents);
        }
        #endregion

        /// <summary>
        /// Calcul en cascade des predicats dynamique
        /// </summary>
        /// <param name="SelectFilters"></param>
        /// <param name="CategoryID"></param>
        /// <param name="FilterComponents"></param>
        /// <returns></returns>
        private string CalculListe(Filters.Extractor.Filters SelectFilters, string CategoryID, Dictionary<string, FilterComponent> FilterComponents)
        {
            // Reading a missing category creates its filter, so the call changes SelectFilters.
            if (!SelectFilters.ContainsKey(CategoryID))
            {
                SelectFilters.CreateFilter(CategoryID);
            }

            StringBuilder requetSQL = new StringBuilder();


            // "0" is returned when dynamics do not apply, giving "IN(0)" in ComputeSQLForFilters.
            if (!SelectFilters[CategoryID].ModeDynamique || SelectFilters[CategoryID].DataDynamique.Count == 0 || !_ActifDynamique)
            {
                return "0";
            }

            string sqlRecherche = "";
            string champsRecherche = "";
            // The lookup query and column are taken from the first save, in the first group, that
            // has both a component and a definition. The outer break means only the first group is
            // searched.
            foreach (KeyValuePair<int, Dynamique.DynamiqueSaves> saveData in SelectFilters[CategoryID].DataDynamique)
            {
                foreach (Dynamique.DynamiqueSave Sauv in saveData.Value.Values)
                {
                    string Cle = string.Format("{0}-{1}-{2}", CategoryID, Sauv.Id, saveData.Key);
                    if (FilterComponents.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(Sauv.Id))
                    {
                        sqlRecherche = _FiltreDynamique.DicDonnee[Sauv.Id].SQLRecherche;
                        champsRecherche = _FiltreDynamique.DicDonnee[Sauv.Id].ChampsRecherche;
                        break;
                    }
                }
                // If that first group has no usable save, both strings stay empty and the SQL
                // starts with " WHERE ".
                break;
            }
            // Overall shape: "lookup WHERE column IN(sets)". The sets come from Calcul, joined by
            // UNION for Include groups and EXCEPT for Exclude groups.
            requetSQL.AppendFormat("{0} WHERE ", sqlRecherche);

            int CptNbInclude = 0;
            int CptNbExclude = 0;

            // Counts groups by mode; the counts decide the base of the set expression.
            foreach (KeyValuePair<int, Dynamique.DynamiqueSaves> saveData in SelectFilters[CategoryID].DataDynamique)
            {
                if (saveData.Value.FilterMode == Extractor.Filter.FilterMode.Include)
                {
                    CptNbInclude++;
                }
                else
                {
                    CptNbExclude++;
                }
            }

            requetSQL.AppendFormat("{0} IN(", champsRecherche);
            int cpt = 0;
            // Include groups are written first, so a later EXCEPT subtracts from their union.
            if (CptNbInclude > 0)
            {
                Calcul(SelectFilters, CategoryID, requetSQL, champsRecherche, Extractor.Filter.FilterMode.Include, ref cpt, sqlRecherche);
            }

            // Exclude groups alone need a base to subtract from: the whole lookup query is used,
            // and cpt is raised so the first Exclude group is preceded by EXCEPT.
            if (CptNbInclude == 0 && CptNbExclude > 0)
            {
                requetSQL.AppendFormat(sqlRecherche);
                cpt++;
            }

            // Each Exclude group then adds "EXCEPT lookup WHERE column IN(...)".
            if (CptNbExclude > 0)
            {
                Calcul(SelectFilters, CategoryID, requetSQL, champsRecherche, Extractor.Filter.FilterMode.Exclude, ref cpt, sqlRecherche);
            }

            // Closes the IN( opened above.
            requetSQL.AppendFormat(")");

            return requetSQL.ToString();
        }

        /// <summary>
        /// effectue le calcul
        /// </summary>
        /// <param name="SelectFilters"></param>
        /// <param name="CategoryID"></param>
        /// <param name="requetSQL"></param>
        /// <param name="champsRecherche"></param>
        /// <param name="FilterMode"></param>
        /// <param name="cpt"></param>
        /// <param name="sqlRecherche"></param>
        private void Calcul(Filters.Extractor.Filters SelectFilters, string CategoryID, StringBuilder requetSQL, string champsRecherche, Extractor.Filter.FilterMode FilterMode, ref int cpt, string sqlRecherche)
        {
            // The nested components are those of the filter set being computed.
            Dictionary<string, FilterComponent> Components = SelectFilters == CurrentSessionForcedFilters ? CurrentSessionForcedFilterComponents : _FilterComponents;
            // Walks the groups of one mode. An empty group adds a bare comparison on the column; a
            // non-empty group adds one set built from its saves.
            foreach (KeyValuePair<int, Dynamique.DynamiqueSaves> saveData in SelectFilters[CategoryID].DataDynamique)
            {
                if (saveData.Value.FilterMode == FilterMode)
                {
                    // A group without saves adds "column <> 0 AND " for Include or "column = 0 AND
                    // ", with no set of its own.
                    if (saveData.Value.Count == 0)
                    {
                        if (saveData.Value.FilterMode == Extractor.Filter.FilterMode.Include)
                        {
                            requetSQL.AppendFormat("{0} <> 0 AND ", champsRecherche);
                        }
                        else
                        {
                            requetSQL.AppendFormat("{0} = 0 AND ", champsRecherche);
                        }
                    }
                    else
                    {
                        StringBuilder sousRequet = new StringBuilder();
                        // Saves in one group are combined with INTERSECT, so a value must pass
                        // every nested filter of the group.
                        foreach (Dynamique.DynamiqueSave Sauv in saveData.Value.Values)
                        {
                            string Cle = string.Format("{0}-{1}-{2}", CategoryID, Sauv.Id, saveData.Key);
                            // Saves without a registered component or a definition are skipped
                            // silently.
                            if (Components.ContainsKey(Cle) && _FiltreDynamique.DicDonnee.ContainsKey(Sauv.Id))
                            {
                                Dynamique.ParamDynamique donnee = _FiltreDynamique.DicDonnee[Sauv.Id];
                                FilterComponent filterComponents = Components[Cle];
                                // Each subquery is the definition's query followed by the nested
                                // component's WHERE text, if it has any.
                                sousRequet.Append(donnee.SQLQuerie);
                                // Reading SQLFilter refreshes the nested cache, including its own
                                // forced and quarantine conditions.
                                string req = filterComponents.SQLFilter;
                                if (req != "")
                                {
                                    sousRequet.Append(" WHERE ");
                                    sousRequet.Append(req);
                                }

                                // A HAVING condition makes the subquery group by its select list,
                                // derived from the definition's query.
                                string havingReq = filterComponents.SQLFilterHaving;
                                if (havingReq != "")
                                {
                                    string toto = donnee.SQLQuerie.ToLower();
                                    toto = toto.Replace("select", "");
                                    toto = toto.Replace("distinct", "");
                                    // Example: "SELECT DISTINCT no_modele FROM modele" lower-cases
                                    // to "select distinct no_modele from modele". Removing the
                                    // keywords and cutting before "from" gives "no_modele", so the
                                    // subquery ends "GROUP BY no_modele HAVING ...".
                                    toto = toto.Substring(0, toto.IndexOf("from") - 1).Trim();

                                    sousRequet.Append(" GROUP BY ");
                                    sousRequet.Append(toto);
                                    sousRequet.Append(" HAVING ");
                                    sousRequet.Append(havingReq);
                                }
                                else
                                {
                                    // Without HAVING SQL, the manual GROUP BY and HAVING set in
                                    // CreateFilterComponent are used, each only when non-empty.
                                    if (filterComponents._ManuelGroup != "")
                                    {
                                        sousRequet.Append(" GROUP BY ");
                                        sousRequet.Append(filterComponents._ManuelGroup);
                                    }
                                    if (filterComponents._ManuelHaving != "")
                                    {
                                        sousRequet.Append(" HAVING ");
                                        sousRequet.Append(filterComponents._ManuelHaving);
                                    }
                                }

                                // A separator is added after every subquery, and the trailing one
                                // is removed after the loop.
                                sousRequet.Append(" INTERSECT ");
                            }
                        }
                        // " INTERSECT " is 11 characters; removing 9 from Length - 10 deletes the
                        // word and leaves its two spaces, e.g. "q1 INTERSECT q2 INTERSECT " ends
                        // as "q1 INTERSECT q2  ".
                        sousRequet.Remove(sousRequet.Length - 10, 9);

                        // The first set written has no operator before it; later ones get UNION
                        // for Include and EXCEPT for Exclude, according to this group's mode.
                        if (saveData.Value.FilterMode == Extractor.Filter.FilterMode.Include)
                        {
                            if (cpt != 0)
                            {
                                requetSQL.Append(" UNION ");
                            }
                        }
                        else
                        {
                            if (cpt != 0)
                            {
                                requetSQL.Append(" EXCEPT ");
                            }
                        }

                        // Each group's set is "lookup WHERE column IN(intersected subqueries)".
                        requetSQL.AppendFormat("{0} WHERE ", sqlRecherche);
                        requetSQL.AppendFormat("{0} IN(", champsRecherche);
                        requetSQL.Append(sousRequet);
                        requetSQL.Append(")");
                        // cpt is shared by reference across the Include and Exclude calls, so
                        // operators are placed correctly across both passes.
                        cpt++;
                    }
                }
            }
        }
        #region surcharge pour ensget

        /// <summary>
        /// Supprime l'ensembles des ids d'extraction correspondante
        /// </summary>
        /// <param name="CategoryID"></param>
        /// <param name="Id"></param>
        public void RemoveDataDynamique(string CategoryID, int Id)
        {
            // The category must already have a filter; the removal neither invalidates the cache
            // nor raises an event.
            if (_Selection[CategoryID].DataDynamique.ContainsKey(Id))
            {
                _Selection[CategoryID].DataDynamique.Remove(Id);
            }
        }
        #endregion
        #region dynamique (FilterComponent)
        #region XY
        #region Gestion des tables à exclure dans les listes d'extraction

        /// <summary>
        /// Fixe les tables à exclure de l'extraction de la sélection et donc de tous les objets
        /// utilisateur qui en découlent.
        /// </summary>
        /// <param name="TablesExclude">Tables à exclure</param>
        public void FixExcludeTable(params string[] TablesExclude)
        {
            // Replaces the whole exclusion set, and applies it only at the next FilterQuery.
            _ExcludeTable.Clear();
            foreach (string table in TablesExclude)
            {
                // Names are trimmed and lower-cased to match the lower-case names FilterQuery gets
                // from ExtractTablesFromQuery; a name given twice makes Add throw
                // ArgumentException.
                _ExcludeTable.Add(table.Trim().ToLower(), true);
            }
        }

        #endregion
        #endregion


        /// <summary>
        /// Indique si l'extraction peux être faite avec les deux tables de tarifications
        /// </summary>
        /// <returns></returns>
        public bool CanMultiMonnaies()
        {
            // True when the current query allows at least one of these five category ids.
            return _ChoosenExtractionCategories.ContainsKey("Magasin") ||
                _ChoosenExtractionCategories.ContainsKey("MagasinCli") ||
                _ChoosenExtractionCategories.ContainsKey("Societe") ||
                _ChoosenExtractionCategories.ContainsKey("Pays") ||
                _ChoosenExtractionCategories.ContainsKey("Monnaie");

        }

        /// <summary>
        /// Créér un clone du filterComponent
        /// </summary>
        /// <returns></returns>
        public FilterComponent CreateFromFilterComponent()
        {
            // Builds an independent component. The order matters: extraction settings first, then
            // flags, then the query, and the XML last.
            UserFilterComponent clcFilterComponent;
            clcFilterComponent = new UserFilterComponent(GetLieur(), UserParams, _ForcedXMLFilter);

            clcFilterComponent.MakeSameExtractionThan(this);
            // ActifDynamique must be set before XMLFilter, whose setter creates nested components
            // only when dynamics are on.
            clcFilterComponent.ActifDynamique = this.ActifDynamique;
            clcFilterComponent.ActiveHaving = this.ActiveHaving;
            // Resolving the query before loading the XML makes chosen categories available when
            // the first SQL is built.
            clcFilterComponent.FilterQuery(this.FilteredSQLQuery);
            // Reading this.XMLFilter refreshes this component's cache, so the clone receives the
            // current selection, including synced dynamic saves.
            clcFilterComponent.XMLFilter = this.XMLFilter;
            return clcFilterComponent;
        }
        #endregion

        #region Enumeration

        public System.Collections.IEnumerator GetEnumerator()
		{
			// Enumerates the chosen categories as KeyValuePair<string, List<SQLExtractedCategory>>
			// entries, as CategoriesList and GetLibelleCategoriesList expect.
			return _ChoosenExtractionCategories.GetEnumerator();
		}
        #endregion

        #region Variable non commenté

        /// <summary>
        /// Liste de vision des ID champs possible
        /// </summary>
        public static Dictionary<string, string> DataFilters = new Dictionary<string, string>();

        /// <summary>
        /// Contient la liste des extractions possible
        /// </summary>
        private static ExtractCategory[] _BuiltinCategories = null;

        /// <summary>
        /// Liste des filtres disponible
        /// </summary>
        private static Filters.Dynamique.FiltreDynamique _FiltreDynamique = null;

        /// <summary>
        /// Verrou utilisé en statique pour la lecture
        /// </summary>
        private static readonly object _Lecture = new object();

        #endregion
    }
    #endregion 
}
