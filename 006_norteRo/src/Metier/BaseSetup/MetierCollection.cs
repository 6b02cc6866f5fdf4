/*
 * Wraps one row of the collection table as a business object, storing every field in the single
 * table wrapper that NewClass creates. Setters trim and lowercase the text fields, and
 * ListCheckData turns the current values into numbered error codes. Static loaders find a row by
 * number, tagmeta or tag. AutoCollection picks a collection number for a date, while
 * AutoCreateMetierCollection and AutoCreateCollection turn a date string into an existing or new
 * collection through regex patterns and an optional cache. Nested classes describe rows for the
 * AutoSql loaders and a plain record used to list and import collections, with import marking rows
 * protected and setting _Importation so the protection check passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using logger;
using RepGestionBase;
using RepGestionSQL.AutoSql;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    public class MetierCollection : CMetier
    {
        /// <summary>
        /// Every getter and setter indexes this wrapper by column name; it is assigned only in
        /// NewClass.
        /// </summary>
        TClassTable _Collection;
        /// <summary>
        /// When true, ListCheckData does not report code 4, so Importation can save collections it
        /// has just marked protected.
        /// </summary>
        protected bool _Importation = false;

        public MetierCollection(List<PluginMetier> PluginMetiers = null) : base(PluginMetiers)
        {
            TransactionClient = false;
                RepPriorities = RepCommon.Constantes.RepPriorities.PRIORITE_SYSTEME;
        }

        /// <summary>
        /// Builds the only table wrapper from the Ref_Collection definition and keeps it in
        /// _Collection for all field access.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Collection = new TClassTable(Parent, new Ref_Collection(), ContexteCMetier);
            return new TClassTable[] { _Collection };
        }

        /// <summary>
        /// Definition of the "collection" table; on construction it forces quarantaine as a written
        /// column and gives date_debut today's date (time dropped by .Date) and protected false
        /// through SetLecture.
        /// </summary>
        class Ref_Collection : TRefTable
        {
            public Ref_Collection()
                : base("collection")
            {
                EvConstruction += (sender, e) =>
                {
                    e.Parent.Comportement.Force(RepCommon.TypeRW.ECRITURE,
                        "quarantaine");
                    e.Parent.SetLecture("date_debut", DateTime.Now.Date);
                    e.Parent.SetLecture("protected", false);
                };
            }
        }

        //#############################################################################
        //#
        //#                            REQUETES
        //#
        //#############################################################################
        #region Requetes

        public string GetCollectionLibelle()
        {
            return (string)_Collection["libelle"];
        }

        public object GetCollectionDateDebut()
        {
            return _Collection["date_debut"];
        }

        /// <summary>
        /// Unboxes straight to long, so the column must hold a long; a null number throws here.
        /// </summary>
        public long GetCollectionNoCollection()
        {
            return (long)_Collection["no_collection"];
        }

        public bool GetCollectionProtected()
        {
            // A null protected value counts as false.
            if (_Collection["protected"] != null &&
                (bool)_Collection["protected"])
                return true;
            return false;
        }

        public string GetCollectionTagMeta()
        {
            return (string)_Collection["tagmeta"];
        }

        public string GetCollectionTag()
        {
            return (string)_Collection["tag"];
        }

        public long? NoSaison
        {
            get
            {
                return (long?)_Collection["no_saison"];
            }
            set
            {
                _Collection["no_saison"] = value;
            }
        }

        public DateTime? AnalyseDateDebut
        {
            get
            {
                return (DateTime?)_Collection["analysedatedebut"];
            }
            set
            {
                _Collection["analysedatedebut"] = value;
            }
        }

        public DateTime? AnalyseDateFin
        {
            get
            {
                return (DateTime?)_Collection["analysedatefin"];
            }
            set
            {
                _Collection["analysedatefin"] = value;
            }
        }

        #endregion

        //#############################################################################
        //#
        //#                            SETTINGS
        //#
        //#############################################################################
        #region Settings

        public void SetCollectionLibelle(string Libelle)
        {
            // Stores the label trimmed and lowercased, for example "  Hiver 2024 " becomes "hiver
            // 2024"; a null argument throws on Trim.
            _Collection["libelle"] = Libelle.Trim().ToLower();
        }

        public void SetCollectionDateDebut(object DateDebut)
        {
            // Only null or a boxed DateTime is accepted, and a non-null DateTime? passed in boxes
            // as DateTime; any other type, such as a string, raises UEG_Exception with the
            // translated message.
            if (DateDebut == null || DateDebut is DateTime)
            {
                _Collection["date_debut"] = DateDebut;
            }
            else
            {
                throw new UEG_Exception(0x010000A2,
                    new object[] { LoadResources.LoadPack.Translate("La valeur de date_debut ne peut être qu'un DateTime ou null") });
            }
        }

        public void SetCollectionTagMeta(string TagMeta)
        {
            // Stored lowercased and trimmed; the same normalisation is applied by
            // SetCollectionTag.
            _Collection["tagmeta"] = TagMeta.ToLower().Trim();
        }

        public void SetCollectionTag(string Tag)
        {
            _Collection["tag"] = Tag.ToLower().Trim();
        }

        public void SetCollectionProtected(bool proteger)
        {
            _Collection["protected"] = proteger;
        }

        #endregion

        //#############################################################################
        //#
        //#                            IS
        //#
        //#############################################################################
        #region Is

        public bool IsDateDebut()
        {
            // True when date_debut holds a value; a new row gets today's date from the
            // Ref_Collection construction handler.
            return _Collection["date_debut"] != null;
        }
        #endregion

        // static
        public static MetierCollection LoadFromCollection(ContexteMetier Contexte, string No_Collection, List<PluginMetier> PluginMetiers)
        {
            MetierCollection mCollection = new MetierCollection(PluginMetiers);
            // The number is escaped with AddSlash and quoted into the where clause; unlike the tag
            // loaders, the result is returned even if no row matched.
            mCollection.Load(Contexte, new ChampWhere("collection", string.Format("collection.no_collection = '{0}'", RepCommon.StringSQL.AddSlash(No_Collection)), "", ""));
            return mCollection;
        }

        //Charge la collection par rapport au tag meta, et retourne null si celle-ci n'existe pas 
        public static MetierCollection LoadFromTagMeta(ContexteMetier Contexte, string tagmeta)
        {
            MetierCollection mCollection = new MetierCollection();
            mCollection.Load(Contexte, new ChampWhere("collection", string.Format("collection.tagmeta = '{0}'", RepCommon.StringSQL.AddSlash(tagmeta)), "", ""));
            // IsCreation still true after Load means no row matched the tagmeta.
            if (mCollection.IsCreation()) { return null; }
            return mCollection;
        }

        //Charge la collection par rapport au tag, et retourne null si celle-ci n'existe pas 
        public static MetierCollection LoadFromTag(ContexteMetier Contexte, string Tag)
        {
            MetierCollection mCollection = new MetierCollection();
            mCollection.Load(Contexte, new ChampWhere("collection", string.Format("collection.tag = '{0}'", RepCommon.StringSQL.AddSlash(Tag)), "", ""));
            if (mCollection.IsCreation()) { return null; }
            return mCollection;
        }

        [ErreurAttribut(
            "1 : Le libellé de la collection est vide\r\n" +
            "                         2 : Date de début inférieur à 1900 et non null\r\n" +
            "                         3 : Date de début est null. C'est possible dans la base mais cela ne doit pas le rester\r\n" +
            "                         4 : Le collection est protégée")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            // Returns the codes documented in ErreurAttribut, and an empty list means no problem
            // was found. Codes 2 and 3 exclude each other because one needs a date and the other
            // needs none. For example, label "hiver" with date 1899-12-31 gives [2], and a null
            // label with a null date gives [1, 3].
            List<int> num = new List<int>();

            if (this.GetCollectionLibelle() == "" || this.GetCollectionLibelle() == null)
                num.Add(1);
            if (this.GetCollectionDateDebut() != null && (DateTime)this.GetCollectionDateDebut() < new DateTime(1900, 1, 1))
                num.Add(2);
            if (this.GetCollectionDateDebut() == null)
                num.Add(3);
            // Protected collections fail with code 4 unless this instance was filled by
            // Importation.
            if (this.GetCollectionProtected() && !_Importation)
                num.Add(4);

            return num;
        }


        /// <summary>
        /// Récupère la collection auto
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns>Le numéro de la collection</returns>
        public static long AutoCollection(ContexteMetier ContexteMetier)
        {
            // Uses the current time and the user's AutoCollection option to choose between the
            // date lookup and the configured default.
            return AutoCollection(ContexteMetier, DateTime.Now, ContexteMetier.UserParams.LocalComportement.AutoCollection);
        }

        /// <summary>
        /// With Option true, the query takes the latest non-quarantined collection starting on or
        /// before Date, falls back to the latest non-quarantined collection overall, and uses 16384
        /// if the query returns null. Example: with starts 2023-01-01 and 2024-03-01, Date
        /// 2024-02-10 picks the 2023 collection, while Date 2022-05-01 finds none before it and
        /// falls back to the 2024 collection. With Option false, the number comes from
        /// CollectionDefaut.
        /// </summary>
        public static long AutoCollection(ContexteMetier ContexteMetier, DateTime Date, bool Option = true)
        {
            long No_Collection = 0;
            if (Option)
            {
                DateTime date = Date;
                // on met not quarantaine, car une collecction en quarantaine ne doit pas etre utilisée
                // un article qui aurait une collection en quarantaine doit forcement avoir une autre collection dans la liste 
                // on peut prendre la premiere : La plus proche de la saison de l'article
                No_Collection = (long?)ContexteMetier.SQLReader(
                    string.Format("SELECT COALESCE((SELECT no_collection FROM collection WHERE date_debut <= '{0}' and quarantaine = 0 ORDER BY date_debut DESC LIMIT 1), (SELECT no_collection FROM collection WHERE quarantaine = 0  ORDER BY date_debut DESC LIMIT 1))",
                    RepCommon.StringSQL.FormatSQLDate(date))) ?? 16384;
            }
            else
            {
                try
                {
                    // If CollectionDefaut cannot be converted, the exception is swallowed and the
                    // method returns 0.
                    No_Collection = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.CollectionDefaut);
                }
                catch
                {
                }
            }
            return No_Collection;
        }

        /// <summary>
        /// The cache is keyed by ChaineDate, so repeated strings skip the regex work and the SQL.
        /// Only non-null numbers are ever added, so a string that produced no collection is retried
        /// on the next call. New collections are saved before their number is read and cached.
        /// </summary>
        public static long? AutoCreateCollection(ContexteMetier ContexteMetier, string datedebut, string ChaineDate, string AnalyseDate, Dictionary<string, long?> Cache = null)
        {
            if (Cache != null && Cache.ContainsKey(ChaineDate))
            {
                return Cache[ChaineDate];
            }
            else
            {
                MetierCollection mCollection = AutoCreateMetierCollection(ContexteMetier, datedebut, ChaineDate, AnalyseDate);
                if (mCollection != null)
                {
                    if (mCollection.IsCreation())
                    {
                        mCollection.Sauvegarde(ContexteMetier, true);
                    }
                    if (Cache != null)
                    {
                        Cache.Add(ChaineDate, mCollection.GetCollectionNoCollection());
                    }
                    return mCollection.GetCollectionNoCollection();
                }
            }
            return null;
        }

        //Dans cette fonction on calcul selon la chaine de date que l'on récupère dans les collections et la date de début, on essaye de trouver puis de créé la collection si elle n'existe pas pour un produit
        public static MetierCollection AutoCreateMetierCollection(ContexteMetier ContexteMetier, string datedebut, string ChaineDate, string AnalyseDate)
        {
            // datedebut and AnalyseDate are ';'-separated lists paired by index. Each AnalyseDate
            // item is a regex tried in order against ChaineDate, and the first that matches
            // decides the start date and the label. If datedebut is empty or no pattern matches,
            // the label is ChaineDate itself. An existing row with that label is loaded, otherwise
            // an unsaved new collection is returned, but only when a date was derived; if not, the
            // method returns null.
            DateTime? analyseddate = null;
            string nom = "";
            if (datedebut != "")
            {
                string[] analyse = AnalyseDate.Split(new char[] { ';' });
                string[] ddebut = datedebut.Split(new char[] { ';' });
                // Patterns and date codes must pair one to one; on a count mismatch, a warning is
                // logged and null is returned before any lookup.
                if (analyse.Length != ddebut.Length)
                {
                    ContexteMetier.Logs.Warning("Auto-Collection : les structure de dates ne se correcpond pas");
                    return null;
                }
                int i = 0;
                foreach (string an in analyse)
                {
                    Regex analyseur = new Regex(an);
                    if (analyseur.IsMatch(ChaineDate))
                    {
                        int annee = 1900;
                        // The year comes from the named group "annee", and the last match with a
                        // non-empty group wins; if no match has one, the year stays 1900.
                        foreach (Match m in analyseur.Matches(ChaineDate))
                        {
                            var group = m.Groups;
                            if (group["annee"].Value != "")
                            {
                                annee = Convert.ToInt32(group["annee"].Value);
                                // Short years are taken as 2000s, so "24" becomes 2024, while
                                // "2024" is kept as is.
                                if (annee < 1000) annee += 2000;
                            }
                        }
                        // The paired code needs at least six characters: 0-1 day, 2-3 month, 4
                        // years taken off the start year, 5 years added to the label year, and the
                        // rest a suffix. Example: ChaineDate "E24" with pattern "E(?<annee>\d+)"
                        // and code "010911Hiver" gives 2023-09-01 and label "2025hiver".
                        analyseddate = new DateTime(annee - Convert.ToInt32(ddebut[i].Substring(4, 1)), Convert.ToInt32((ddebut[i].Substring(2, 2))), Convert.ToInt32(ddebut[i].Substring(0, 2)));
                        nom = (annee + Convert.ToInt32(ddebut[i].Substring(5, 1))).ToString() + ddebut[i].Substring(6, ddebut[i].Length - 6).ToLower();
                        break;
                    }
                    i++;
                }
            }
            if (analyseddate == null)
                nom = ChaineDate;
            // The match is on the exact label, and the label text is escaped with AddSlash.
            long? res = (long?)ContexteMetier.SQLReader("SELECT no_collection FROM collection WHERE libelle = '" + RepCommon.StringSQL.AddSlash(nom) + "'");
            if (res != null)
            {
                return LoadFromCollection(ContexteMetier, res.ToString(), null);
            }
            MetierCollection mCollection = new MetierCollection();
            mCollection.SetCollectionLibelle(nom);
            if (analyseddate != null)
            {
                mCollection.SetCollectionDateDebut(analyseddate);
                // The new collection is returned unsaved; AutoCreateCollection saves it when
                // IsCreation is true.
                return mCollection;
            }
            return null;
        }

        /// <summary>
        /// AutoSql row shape that maps only the collection number (primary key) and label;
        /// ApiRFIDProductCollection below has the same mapping.
        /// </summary>
        [System.ComponentModel.Description("Collection de produits")]
        public class WebConnectProductCollection : IAutoSql
        {
            [AutoSqlAttribute("{collection}.no_collection", "Numéro d'identification de la collection (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{collection}.libelle", "Nom de la collection")]
            public string Nom;
        }
        
        [System.ComponentModel.Description("Collection de produits")]
        public class WebConnectCollection : IAutoSql
        {
            [AutoSqlAttribute("{collection}.no_collection", "Numéro d'identification de la collection (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{collection}.libelle", "Nom de la collection")]
            public string Nom;
            [AutoSqlAttribute("{collection}.date_debut", "Date de début de la collection")]
            public DateTime? DateDebut;
            [AutoSqlAttribute("{collection}.t_lastmodif", "Date de la dernière modification de cette collection")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{collection}.quarantaine", "Vrai si la collection n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;
            /// <summary>
            /// Delegates to WebConnectItem.LoadAsync with the alias "collection c", the number
            /// filter, an optional lower bound on the last modification and the pager.
            /// </summary>
            public static System.Threading.Tasks.Task<WebServiceCore.SQL.PagedResult<WebConnectCollection>> LoadAsync(ContexteMetier ctx, long? noSite,
                string filtreNoCollection, DateTime? depuisDerniereModification = default(DateTime?), WebServiceCore.SQL.PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<WebConnectCollection>(ctx, "collection c", filtreNoCollection, depuisDerniereModification, pager: pager);
            }
        }
        
        [System.ComponentModel.Description("Collection de produits")]
        public class ApiRFIDProductCollection : IAutoSql
        {
            [AutoSqlAttribute("{collection}.no_collection", "Numéro d'identification de la collection (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{collection}.libelle", "Nom de la collection")]
            public string Nom;
        }
        
        [System.ComponentModel.Description("Collection de produits")]
        public class ApiRFIDCollection : IAutoSql
        {
            [AutoSqlAttribute("{collection}.no_collection", "Numéro d'identification de la collection (unique)", PK = true)]
            public long No;
            [AutoSqlAttribute("{collection}.libelle", "Nom de la collection")]
            public string Nom;
            [AutoSqlAttribute("{collection}.date_debut", "Date de début de la collection")]
            public DateTime? DateDebut;
            [AutoSqlAttribute("{collection}.t_lastmodif", "Date de la dernière modification de cette collection")]
            public DateTime DerniereModification;
            [AutoSqlAttribute("{collection}.quarantaine", "Vrai si la collection n'est plus utilisée et sera supprimée à terme")]
            public bool Quarantaine;
            public static System.Threading.Tasks.Task<WebServiceCore.SQL.PagedResult<ApiRFIDCollection>> LoadAsync(ContexteMetier ctx,
                string filtreNoCollection, DateTime? depuisDerniereModification = default(DateTime?), WebServiceCore.SQL.PagerConfig pager = null)
            {
                return WebConnectItem.LoadAsync<ApiRFIDCollection>(ctx, "collection c", filtreNoCollection, depuisDerniereModification, pager: pager);
            }
        }

        /// <summary>
        /// Plain record filled by Load and consumed by Importation.
        /// </summary>
        [System.ComponentModel.Description("Collection des prodruits")]
        public class Collection
        {
            [System.ComponentModel.Description("Nom de la collection")]
            public string Libelle;
            [System.ComponentModel.Description("Date de début de la collection")]
            public DateTime? DateDebut;
            [System.ComponentModel.Description("Clé primaire de la collection")]
            public long? NoCollection;
            [System.ComponentModel.Description("Etat de quarantaine")]
            public bool? Quarantaine;
            [System.ComponentModel.Description("Date en UTC de la dernière modification")]
            public DateTime? LastModif;

            //liste les collections à partir de la date et de l'heure en paramètres
            public static List<Collection> Load(ContexteMetier ContexteMetier, DateTime? DateModif = null)
            {
                // Without a date, 1900-01-01 is used, so every row modified since then is listed.
                if (DateModif == null)
                    DateModif = new DateTime(1900, 1, 1);

                List<Collection> list = new List<Collection>();
                // Columns are read by position, so the select order must match the i++ reads
                // below. "quarantaine != 0" yields a boolean for GetBoolean, and date_trunc
                // compares modification times at whole-second precision.
                ContexteMetier.SQLReader($@"SELECT c.libelle, c.date_debut, c.no_collection, c.quarantaine != 0, c.t_lastmodif
FROM  collection as c
WHERE date_trunc('seconds', c.t_lastmodif) >= '{RepCommon.StringSQL.FormatSQLDateTime(DateModif.Value)}'
ORDER BY no_collection", (data) =>
                {
                    int i = 0;
                    Collection razer = new Collection();
                    razer.Libelle = data.DataReader.GetString(i++);
                    // GetDateTime on a null date_debut throws, so rows are expected to have a
                    // start date.
                    razer.DateDebut = data.DataReader.GetDateTime(i++);
                    razer.NoCollection = data.DataReader.GetInt64(i++);
                    razer.Quarantaine = data.DataReader.GetBoolean(i++);
                    razer.LastModif = data.DataReader.GetDateTime(i++);
                    list.Add(razer);
                });
                return list;
            }

            /// <summary>
            /// Each incoming collection is matched to a local one by the meta tag built from its
            /// number and the server licence ID, or created with that tag. Its label and date are
            /// then overwritten, and it is marked protected. Each save runs in its own try, so a
            /// failure is logged and the loop continues. The result is true if any save failed.
            /// </summary>
            public static bool Importation(ContexteMetier ContexteMetier, List<Collection> collections, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur)
            {
                bool erreur = false;
                ContexteMetier.Logs.Info("Importation des collections : " + collections.Count);
                foreach (Collection c in collections)
                {
                    MetierCollection mrq = MetierCollection.LoadFromTagMeta(ContexteMetier, ralrifen_Systeme.MetaCentral.GetTag(c.NoCollection, EtatServeur.ServeurLicenceID));
                    if (mrq == null)
                    {
                        mrq = new MetierCollection();
                        mrq.SetCollectionTagMeta(ralrifen_Systeme.MetaCentral.GetTag(c.NoCollection, EtatServeur.ServeurLicenceID));
                    }
                    mrq.SetCollectionLibelle(c.Libelle);
                    mrq.SetCollectionProtected(true);
                    mrq.SetCollectionDateDebut(c.DateDebut);
                    // The instance is now protected, so without this flag ListCheckData would
                    // report code 4 for it.
                    mrq._Importation = true;
                    try
                    {
                        ContexteMetier.Logs.Info("Importation de collection : " + c.NoCollection);
                        mrq.Sauvegarde(ContexteMetier, false);
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Error(ex);
                        erreur = true;
                    }
                }
                return erreur;
            }
        }

    }
}
