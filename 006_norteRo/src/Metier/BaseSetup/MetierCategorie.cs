/*
 * Wraps one row of one of four category tables, categorie1 to categorie4, picked by the number
 * given to the constructor. The constructor checks that number before NewMetier, and NewClass
 * binds _Categorie to the matching table. The static loaders fill it by key or by label, the
 * getters and setters read and write its columns, and ListCheckData reports invalid values as
 * codes. AutoLibelle separately builds a label from a date string. The nested IAutoSql classes
 * describe result shapes whose LoadAsync methods hand a FROM clause and the typeCat macro to
 * WebConnectItem for paged loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using logger;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionSQL.AutoSql;
using RepMetier;
using WebServiceCore.SQL;
using static RepMetier.CMetier;

namespace norteRo.Metier.BaseSetup
{
    public class MetierCategorie : CMetier
    {
        /// <summary>
        /// Set by NewClass; every getter, setter and check indexes it by column name, so none of
        /// them can run before the table has been built.
        /// </summary>
        private TClassTable _Categorie;
        /// <summary>
        /// Always 1 to 4 once the constructor returns. It selects both the table name categorieN
        /// and the key column no_categorieN.
        /// </summary>
        private byte _NumeroCategorie;

        public MetierCategorie(byte NumeroCategorie)
            : this(null, NumeroCategorie)
        {
        }

        /// <summary>
        /// TransactionClient, RepPriorities and _NumeroCategorie are all assigned before NewMetier,
        /// and NewClass reads _NumeroCategorie to pick its table.
        /// </summary>
        public MetierCategorie(List<PluginMetier> PluginMetiers, byte NumeroCategorie)
            : base(PluginMetiers, false)
        {
            TransactionClient = false;
            RepPriorities = Constantes.RepPriorities.NO_OPERATION_OUT_OF_TRANSACTION;
            _NumeroCategorie = NumeroCategorie;

            // Rejects any number outside 1..4 before anything is built; 0 or 5 throws
            // UEG_Exception.
            if (_NumeroCategorie < 1 || _NumeroCategorie > 4)
                throw new UEG_Exception(16777378, LoadPack.Translate("La categorie doit être comprise entre 1 et 4"));

            NewMetier();
        }

        /// <summary>
        /// Creates the only table of this object, categorieN through Ref_Categorie, and keeps it in
        /// _Categorie for the accessors.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Categorie = new TClassTable(Parent, new Ref_Categorie(_NumeroCategorie), ContexteCMetier);

            return new TClassTable[] { _Categorie };
        }

        #region Property

        /// <summary>
        /// A null column stays null, but a non-string value would make the cast throw.
        /// </summary>
        public string GetCategorieLibelle()
        {
            return (string)_Categorie["libelle"];
        }

        /// <summary>
        /// Returned as object because the column may be null; the setters let only a boxed long or
        /// null through.
        /// </summary>
        public object GetCategorieNoGroupeTaxe()
        {
            return _Categorie["no_groupe_taxe"];
        }

        public object GetCategorieNoSaison()
        {
            return _Categorie["no_saison"];
        }

        public object GetCategorieNoEtiquette()
        {
            return _Categorie["no_etiquette"];
        }

        public object GetCategorieNoGrammePrix()
        {
            return _Categorie["no_gamme_prix"];
        }

        public object GetCategorieNoGrilleTaille()
        {
            return _Categorie["no_grille_taille"];
        }

        /// <summary>
        /// The column name comes from the table number, so 3 reads no_categorie3. Unboxing a null
        /// value to long throws.
        /// </summary>
        public long GetCategorieNoCategorie()
        {
            return (long)_Categorie["no_categorie" + _NumeroCategorie.ToString()];
        }

        /// <summary>
        /// Stored trimmed and lower-cased, so "  Robes " becomes "robes"; LoadFromCategorieLabel
        /// normalises its search text the same way. A null Libelle throws.
        /// </summary>
        public void SetCategorieLibelle(string Libelle)
        {
            _Categorie["libelle"] = Libelle.Trim().ToLower();
        }

        /// <summary>
        /// Only a boxed long or null is accepted, so a boxed int 5 is rejected even though its
        /// value would fit. This keeps the (long) casts in ListCheckData from failing.
        /// </summary>
        public void SetCategorieNoGroupeTaxe(object No_Groupe_Taxe)
        {
            if (No_Groupe_Taxe != null)
            {
                if (!(No_Groupe_Taxe is long))
                    throw new UEG_Exception(16777378, LoadPack.Translate("La valeur de No_Groupe_Taxe ne peut être qu'un long ou null"));
            }
            _Categorie["no_groupe_taxe"] = No_Groupe_Taxe;
        }

        /// <summary>
        /// Same long-or-null rule as the tax group setter.
        /// </summary>
        public void SetCategorieNoSaison(object No_Saison)
        {
            if (No_Saison != null)
            {
                if (!(No_Saison is long))
                    throw new UEG_Exception(16777378, LoadPack.Translate("La valeur de No_Saison ne peut être qu'un long ou null"));
            }
            _Categorie["no_saison"] = No_Saison;
        }

        public void SetCategorieNoEtiquette(object No_Etiquette)
        {
            if (No_Etiquette != null)
            {
                if (!(No_Etiquette is long))
                    throw new UEG_Exception(16777378, LoadPack.Translate("La valeur de No_Etiquette ne peut être qu'un long ou null"));
            }
            _Categorie["no_etiquette"] = No_Etiquette;
        }

        public void SetCategorieNoGrammePrix(object No_Gramme_Prix)
        {
            if (No_Gramme_Prix != null)
            {
                if (!(No_Gramme_Prix is long))
                    throw new UEG_Exception(16777378, LoadPack.Translate("La valeur de No_Gramme_Prix ne peut être qu'un long ou null"));
            }
            _Categorie["no_gramme_prix"] = No_Gramme_Prix;
        }

        /// <summary>
        /// Same long-or-null rule as the tax group setter.
        /// </summary>
        public void SetCategorieNoGrilleTaille(object No_Grille_Taille)
        {
            if (No_Grille_Taille != null)
            {
                if (!(No_Grille_Taille is long))
                    throw new UEG_Exception(16777378, LoadPack.Translate("La valeur de no_saison ne peut être qu'un long ou null"));
            }
            _Categorie["no_grille_taille"] = No_Grille_Taille;
        }

        /// <summary>
        /// The Is methods test only for null, so a value of 0 counts as set here although
        /// ListCheckData flags it.
        /// </summary>
        public bool IsGroupeTaxe()
        {
            return _Categorie["no_groupe_taxe"] != null;
        }

        public bool IsSaison()
        {
            return _Categorie["no_saison"] != null;
        }

        public bool IsEtiquette()
        {
            return _Categorie["no_etiquette"] != null;
        }

        public bool IsGrammePrix()
        {
            return _Categorie["no_gramme_prix"] != null;
        }

        public bool IsGrilleTaille()
        {
            return _Categorie["no_grille_taille"] != null;
        }

        #endregion Property

        /// <summary>
        /// Loads by key. A text that does not parse as a long becomes the SQL literal NULL, and "=
        /// NULL" matches no row. For example, table 2 with "12" filters on categorie2.no_categorie2
        /// = 12.
        /// </summary>
        public static MetierCategorie LoadFromCategorie(ContexteMetier Contexte, byte NumeroCategorie, string No_Categorie, List<PluginMetier> PluginMetiers)
        {
            MetierCategorie Metier = new MetierCategorie(PluginMetiers, NumeroCategorie);

            long noCategorie;
            // Rewriting the parsed number puts only its digits into the filter text.
            string filtreNoCategorie = long.TryParse(No_Categorie, out noCategorie) ? noCategorie.ToString() : "NULL";

            Metier.Load(Contexte, new ChampWhere("categorie" + NumeroCategorie.ToString(), "categorie" + NumeroCategorie.ToString() + ".no_categorie"
                + NumeroCategorie.ToString() + " = " + filtreNoCategorie));

            return Metier;
        }

        /// <summary>
        /// Loads with no plugins. The label is trimmed, lower-cased and has its single quotes
        /// doubled for the SQL literal, so "L'Été " searches for 'l''été'.
        /// </summary>
        public static MetierCategorie LoadFromCategorieLabel(ContexteMetier Contexte, byte NumeroCategorie, string label)
        {
            MetierCategorie Metier = new MetierCategorie(null, NumeroCategorie);

            Metier.Load(Contexte, new ChampWhere("categorie" + NumeroCategorie.ToString(), "categorie" + NumeroCategorie + ".libelle = '" + label.Trim().ToLower().Replace("'", "''") + "'"));

            return Metier;

        }
        /// <summary>
        /// Returns every failing code rather than stopping at the first. Code 1 is a null or empty
        /// label; codes 2 to 6 are a reference column set to 0, while null is accepted for those
        /// columns.
        /// </summary>
        [ErreurAttribut("1 : Le libellé de la categorie est vide\r\n                         2 : Grille de tailles non défini \r\n                         3 : Type d'étiquette non défini\r\n                         4 : Saison non défini\r\n                         5 : Groupe de TVA non défini\r\n                         6 : Gamme de prix non défini")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> Listint = new List<int>();

            if ("" == GetCategorieLibelle() || null == GetCategorieLibelle())
                Listint.Add(1);

            if (null != GetCategorieNoGrilleTaille() && (long)GetCategorieNoGrilleTaille() == 0)
                Listint.Add(2);

            if (null != GetCategorieNoEtiquette() && (long)GetCategorieNoEtiquette() == 0)
                Listint.Add(3);

            if (null != GetCategorieNoSaison() && (long)GetCategorieNoSaison() == 0)
                Listint.Add(4);

            if (null != GetCategorieNoGroupeTaxe() && (long)GetCategorieNoGroupeTaxe() == 0)
                Listint.Add(5);

            if (null != GetCategorieNoGrammePrix() && (long)GetCategorieNoGrammePrix() == 0)
                Listint.Add(6);

            return Listint;
        }

        /// <summary>
        /// Binds to the table categorieN and, as each one is constructed, forces its quarantaine
        /// column to READ_ONLY.
        /// </summary>
        private class Ref_Categorie :TRefTable
        {
            public Ref_Categorie(byte NumeroCategorie)
                : base("categorie" + NumeroCategorie.ToString())
            {
                base.EvConstruction += delegate(object sender, TRefTable.EventArgsConstruction e)
                {
                    e.Parent.Comportement.Force(TypeRW.READ_ONLY, "quarantaine");
                };
            }
        }

        /// <summary>
        /// Returns "" for a null or empty ChaineDate, and a cached label when Cache already has
        /// that key; the cache is only read here. AnalyseDate and datedebut are parallel
        /// ';'-separated lists, and a count mismatch returns null. The first pattern that matches
        /// decides the result, and when none matches the result is "".
        /// </summary>
        public static string AutoLibelle(ContexteMetier ContexteMetier, string datedebut, string ChaineDate,string AnalyseDate, Dictionary<string, string> Cache = null)
        {
            if (ChaineDate == null || ChaineDate == "")
                return "";

            if (Cache != null)
            {
                if (Cache.ContainsKey(ChaineDate))
                    return Cache[ChaineDate];

            }

            string[] Split = AnalyseDate.Split(';');
            string[] SplitDebut = datedebut.Split(';');

            if (Split.Length != SplitDebut.Length)
                return null;

            string Retour = "";
            int cpt = 0;
            foreach (string Analysedate in Split)
            {
                // Each regex is compiled anew on every call. A pattern needs a named group annee,
                // or annee stays 1900.
                System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(Analysedate);
                if (pattern.IsMatch(ChaineDate))
                {
                    int annee = 1900;
                    System.Text.RegularExpressions.MatchCollection matches = pattern.Matches(ChaineDate);
                    // With several matches, the last non-empty annee wins.
                    foreach (System.Text.RegularExpressions.Match match in matches)
                    {
                        var data = match.Groups;

                        if (data["annee"].Value != "")
                            annee = Convert.ToInt32(data["annee"].Value);
                    }

                    // The datedebut entry is read by position: characters 0-1 are the day, 2-3 the
                    // month, 4 the years to subtract and 5 the years to add.
                    DateTime dt = new DateTime(annee - Convert.ToInt32(SplitDebut[cpt].Substring(4, 1)), Convert.ToInt32(SplitDebut[cpt].Substring(2, 2)), Convert.ToInt32(SplitDebut[cpt].Substring(0, 2)));


                    // The result is annee plus the add digit, followed by the lower-cased rest of
                    // the entry from position 6. For example, annee 50 with the entry "010901ETE"
                    // (day 01, month 09, subtract 0, add 1) gives "51ete".
                    Retour = (annee + Convert.ToInt32(SplitDebut[cpt].Substring(5, 1))).ToString() + SplitDebut[cpt].Substring(6, SplitDebut[cpt].Length - 6).ToLower();
                    break;
                }
                // Only non-matching patterns advance cpt, which keeps it aligned with the
                // datedebut entry for the same position.
                cpt++;
            }

            return Retour;
        }

        /// <summary>
        /// Columns are written with the [_arg1] placeholder instead of the typeCat macro, and no
        /// LoadAsync is defined for this class here.
        /// </summary>
        [Description("Categorie de produits")]
        public class ApiRFIDProductCategorie : IAutoSql
        {
            [AutoSqlAttribute("{categorie[_arg1]}.no_categorie[_arg1]", "Numéro interne (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{categorie[_arg1]}.libelle", "Nom")]
            public string Nom;
        }

        [Description("Categorie de produits")]
        public class ApiRFIDCategorie : IAutoSql
        {
            [AutoSqlAttribute("{categorie@@typeCat}.no_categorie@@typeCat", "Numéro interne (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{categorie@@typeCat}.libelle", "Nom")]
            public string Nom;
            [AutoSqlAttribute("{categorie@@typeCat}.t_lastmodif", "Date de la dernière modification de cette catégorie")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{categorie@@typeCat}.quarantaine", "Vrai si la catégorie ne doit plus être utilisée")]
            public bool Quarantaine;
            [AutoSqlAttribute("{categorie@@typeCat}.libelle", "Code original sous polaris")]
            public string CodeOriginal;
            
            /// <summary>
            /// Queries categorieN under the alias cN; for example, noCategorie 2 reads
            /// categorie2.no_categorie2. filtreNoCategorie is a comma list of numbers handed to
            /// WebConnectItem.
            /// </summary>
            public static Task<PagedResult<ApiRFIDCategorie>> LoadAsync(ContexteMetier ctx, int noCategorie, string filtreNoCategorie, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<ApiRFIDCategorie>(ctx, $"categorie{noCategorie} c{noCategorie}", filtreNoCategorie, depuisDerniereModification, pager, queryCallback: query =>
                {
                    query.SetCustomMacro("typeCat", noCategorie.ToString());
                });
            }

        }

        [Description("Categorie de produits")]
        public class WebConnectProductCategorie : IAutoSql
        {
            [AutoSqlAttribute("{categorie[_arg1]}.no_categorie[_arg1]", "Numéro interne (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("COALESCE(NULLIF({si_categorie[_arg1]}.libelle, ''), {categorie[_arg1]}.libelle)", "Nom")]
            public string Nom;
        }


        /// <summary>
        /// Joins the base category with its per-site row. Nom takes the site label unless it is
        /// null or empty, and DerniereModification is the later of the two timestamps, so a
        /// site-only change counts as a modification.
        /// </summary>
        [Description("Categorie de produits")]
        public class WebConnectCategorie : IAutoSql
        {
            [AutoSqlAttribute("{categorie@@typeCat}.no_categorie@@typeCat", "Numéro interne (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("COALESCE(NULLIF({si_categorie@@typeCat}.libelle, ''), {categorie@@typeCat}.libelle)", "Nom")]
            public string Nom;
            [AutoSqlAttribute("@@photo({si_categorie@@typeCat}.no_sequencephoto)", "Identifiant de la photo principale")]
            public long? MainPhoto;
            [AutoSqlAttribute("GREATEST({categorie@@typeCat}.t_lastmodif, {si_categorie@@typeCat}.t_lastmodif)", "Date de la dernière modification de cette catégorie")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{categorie@@typeCat}.quarantaine", "Vrai si la catégorie ne doit plus être utilisée")]
            public bool Quarantaine;
            [AutoSqlAttribute("{categorie@@typeCat}.libelle", "Code original sous polaris")]
            public string CodeOriginal;

            /// <summary>
            /// The LEFT JOIN keeps categories that have no site row, whose si_ columns then read as
            /// null. A null noSite joins on site 0.
            /// </summary>
            public static Task<PagedResult<WebConnectCategorie>> LoadAsync(ContexteMetier ctx, int noCategorie, long? noSite, string filtreNoCategorie, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectCategorie>(ctx, $"categorie{noCategorie} c LEFT JOIN si_categorie{noCategorie} s ON (s.no_categorie{noCategorie} = c.no_categorie{noCategorie} AND s.no_si_site = {noSite ?? 0})", filtreNoCategorie, depuisDerniereModification, pager, queryCallback: query =>
                {
                    query.SetCustomMacro("typeCat", noCategorie.ToString());
                });
            }
        }

        /// <summary>
        /// Adds the site description and the list of photos to the WebConnectCategorie fields.
        /// </summary>
        [Description("Categorie de produits avec informations étendues")]
        public class WebConnectCategorieComplete : WebConnectCategorie
        {
            [AutoSqlAttribute("{si_categorie@@typeCat}.description", "Description de la catégorie")]
            public string Description;
            [AutoSqlAttribute("@@photos({si_categorie@@typeCat}.no_sequencephoto)", "Identifiant des photos associées")]
            public long[] Photos;

            /// <summary>
            /// The new modifier hides the base LoadAsync so that callers get the complete type; the
            /// FROM clause is identical.
            /// </summary>
            public new static Task<PagedResult<WebConnectCategorieComplete>> LoadAsync(ContexteMetier ctx, int noCategorie, long? noSite, string filtreNoCategorie, DateTime? depuisDerniereModification = null, PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectCategorieComplete>(ctx, $"categorie{noCategorie} c LEFT JOIN si_categorie{noCategorie} s ON (s.no_categorie{noCategorie} = c.no_categorie{noCategorie} AND s.no_si_site = {noSite ?? 0})", filtreNoCategorie, depuisDerniereModification, pager, queryCallback: query =>
                {
                    query.SetCustomMacro("typeCat", noCategorie.ToString());
                });
            }
        }
    }
}
