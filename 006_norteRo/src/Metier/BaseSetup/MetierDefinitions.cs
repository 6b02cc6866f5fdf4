using System.Collections.Generic;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Métier MetierDefinitions (interne) (Version = 16)
    /// </summary>
    /// <remarks>
    /// Objet métier gérant le fameux mécanisme insidieux de gestion des états dynamiques dans les entrailles du RALRIFEN :) <br></br>
    /// </remarks>
    public class MetierDefinitions : RepMetier.CMetier
	{
        private RepMetier.TClassTable _Definitions;

        public static System.DateTime? DateChange { get; set; }
        /// <summary>
        /// Constructeur de La classe
        /// </summary>
        public MetierDefinitions()
        {
            TransactionClient = false;
            RepPriorities = RepCommon.Constantes.RepPriorities.NoPriority;
        }

        /// <summary>
        /// Association des champs dans les structures de classe (méthode appelée par le framework à la création d'une instance de la classe) (Version = 10)
        /// <see cref="RepMetier.CMetier.Associate"/>
        /// </summary>
        /// <param name="Parent"></param>
        /// <param name="ContexteCMetier"></param>
        /// <retour>Liste des structures associées</retour>
        protected override RepMetier.TClassTable[] NewClass(RepMetier.TClassTable Parent, RepMetier.CMetier.ContexteCMetier ContexteCMetier)
        {
            // Every getter and setter reads this table; it must be created before any field
            // access.
            _Definitions = new RepMetier.TClassTable(Parent, new Ref_Definitions(), ContexteCMetier);
            return new RepMetier.TClassTable[] { _Definitions };
        }

        /// <summary>
        /// Retourne un objet structure des données du fichier de définition actif
        /// </summary>
        /// <returns></returns>
        public FileDescriptor GetDefinitionsFileDescriptor()
        {
            // The internal number is passed as text; a missing number gives an empty string.
            return new FileDescriptor(GetDefinitionsNoDefinitions().ToString(), GetDefinitionsUID(), GetDefinitionsLibelle(), GetDefinitionsRevision(), GetDefinitionsPath(), GetDefinitionsCategory(), GetDefinitionsMD5(), GetDefinitionsSelector(), GetDefinitionsCreator(), GetDefinitionsIsProtected());
        }

        /// <summary>
        /// Retourne le No interne des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Non_interne}</returns>
        public long? GetDefinitionsNoDefinitions() { return (long?)_Definitions["no_definitions"]; }
        /// <summary>
        /// [Champ De La Table] Retourne le propriétaire des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), ProfiLibelleal}</returns>
        public string GetDefinitionsCreator()
        {
            return (string)_Definitions["no_profil"];
        }
        /// <summary>
        /// Retourne si les définitions actives sont protégées<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), IsProtected}</returns>
        public bool GetDefinitionsIsProtected()
        {
            // The protected column holds 0 or 1, see SetDefinitionsIsProtected.
            return System.Convert.ToBoolean(_Definitions["protected"]);
        }
        /// <summary>
        /// Retourne le version des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Revision}</returns>
        public int GetDefinitionsRevision()
        {
            return (int)_Definitions["revision"];
        }
        /// <summary>
        /// Retourne la catégorie des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Category}</returns>
        public Category GetDefinitionsCategory()
        {
            return (Category)_Definitions["category"];
        }
        /// <summary>
        /// Retourne l'UID des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), UID}</returns>
        public string GetDefinitionsUID()
        {
            return (string)_Definitions["uid"];
        }
        /// <summary>
        /// Retourne la lib des définitions actives<br></br><br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Def}</returns>
        public string GetDefinitionsDef() { return (string)_Definitions["def"]; }

        /// <summary>
        /// Retourne l'objet contenu dans les définitions
        /// </summary> 
        /// <returns>{object having to be casted}</returns>
        public object GetDefinitionsObjectFromDef()
        {
            // The category is detected from the XML text itself, not read from the category
            // column.
            string content = (string)_Definitions["def"];
            Category cat = GetCategoryFromContentString(content);
            object res = null;
            switch (cat)
            {
                case Category.Analyse:
                    res = ManagedReports.Params.EMEdition.LoadFromXMLWithError(content);
                    break;
                case Category.Graphique:
                    res = CustomReports.Charts.CustomChartDesc.LoadFromXMLWithError(content);
                    break;
                case Category.Rapport:
                    res = CustomReports.Description.CustomReportDesc.LoadFromXMLWithError(content);
                    break;
                case Category.Brique:
                    res = ManagedReports.Elements.EMSQLElement.FromXml(content);
                    break;
                case Category.CalculBrique:
                    res = ManagedReports.Elements.EMOperationElement.FromXml(content);
                    break;
                case Category.Browse:
                    res = RepCommon.ParameBrowseSequenceXml.LoadFromXML(content);
                    break;
                case Category.BrowseGUID:
                    res = CommonApi.Models.CategorieBrowse.LoadFromXML(content);
                    break;
                case Category.RechercheGUID:
                    res = CommonApi.Models.CategorieRecherche.LoadFromXML(content);
                    break;
                case Category.MiniFiche:
                    res = CommonApi.Models.CategorieMiniFiche.LoadFromXML(content);
                    break;
                default:
                    throw new System.NotImplementedException(LoadResources.LoadPack.Translate("Type de définition inconnu !"));
            }
            return res;
        }

        /// <summary>
        /// Retourne le titre des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Libelle}</returns>
        public string GetDefinitionsLibelle()
        {
            return (string)_Definitions["libelle"];
        }
        /// <summary>
        /// Retourne lenom du fichier sur disque des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Path}</returns>
        public string GetDefinitionsPath()
        {
            return (string)_Definitions["path"];
        }
        /// <summary>
        /// Retourne le selecteur du batch dans lequel charger le fichier des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Selector}</returns>
        public string GetDefinitionsSelector()
        {
            return (string)_Definitions["selector"];
        }
        /// <summary>
        /// Retourne le hash du contenu du fichier permettant de vérifier sa validité<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), MD5}</returns>
        public string GetDefinitionsMD5()
        {
            return (string)_Definitions["md5"];
        }
        /// <summary>
        /// Retourne si les définitions actives ne sont pas désactivée<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Enabled}</returns>
        public bool GetDefinitionsEnabled()
        {
            return System.Convert.ToBoolean(_Definitions["enabled"]);
        }
        /// <summary>
        /// Retourne si les définitions actives ne sont pas en quarantaine<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Quarantaine}</returns>
        public bool GetDefinitionsQuarantaine()
        {
            return System.Convert.ToBoolean(_Definitions["quarantaine"]);
        }

        /// <summary>
        /// [Champ De La Table] Met à jour le profil propriéataire de l'état/briques<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Profil}</returns>
        public void SetDefinitionsCreator(string profil)
        {
            // The owner is stored trimmed and lower-cased, so "Admin " becomes "admin"; a null
            // profile throws.
            _Definitions["no_profil"] = profil.Trim().ToLower();
        }

        /// <summary>
        /// [Champ De La Table] Met à jour le numéro de révision des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Revision}</returns>
        public void SetDefinitionsRevision(int revision)
        {
            _Definitions["revision"] = revision;
        }

        /// <summary>
        /// [Champ De La Table] Incrémente le numéro de révision des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Revision}</returns>
        public void IncDefinitionsRevision()
        {
            // A missing revision starts at 0; otherwise it grows by one, e.g. 3 becomes 4.
            if (_Definitions["revision"] == null)
                _Definitions["revision"] = 0;
            else
                _Definitions["revision"] = GetDefinitionsRevision() + 1;
        }

        /// <summary>
        /// [Champ De La Table] Met à jour la catégorie des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Category}</returns>
        public void SetDefinitionsCategory(Category category)
        {
            // Stored as the integer flag value, which is what the bitwise filters in ListFiles
            // compare against.
            _Definitions["category"] = (int)category;
        }
        /// <summary>
        /// [Champ De La Table] Met à jour l'UID des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), UID}</returns>
        public void SetDefinitionsUID(string uid)
        {
            // The UID is normalised with SimpleUID, the same form LoadFromDefinitions searches
            // for.
            _Definitions["uid"] = TemplateObjet.API.FormatString.SimpleUID(uid);
        }
        /// <summary>
        /// [Champ De La Table] Met à jour l'UID contenu dans les définitions actives<br></br>
        /// </summary> 
        public void SetDefinitionsContentUid(string uid)
        {
            // Each branch parses the stored XML, sets the UID on the object and re-serialises it;
            // the MD5 column is not recomputed here.
            string content = (string)_Definitions["def"];
            Category cat = GetCategoryFromContentString(content);
            switch (cat)
            {
                case Category.Analyse:
                    ManagedReports.Params.EMEdition analyse = ManagedReports.Params.EMEdition.LoadFromXMLWithError(content);
                    analyse.EditionUID = uid;
                    _Definitions["def"] = analyse.ToXml();
                    break;
                case Category.Graphique:
                    CustomReports.Charts.CustomChartDesc graph = CustomReports.Charts.CustomChartDesc.LoadFromXMLWithError(content);
                    graph.Id = uid;
                    _Definitions["def"] = graph.ToXml();
                    break;
                case Category.Rapport:
                    CustomReports.Description.CustomReportDesc customRapport = CustomReports.Description.CustomReportDesc.LoadFromXMLWithError(content);
                    customRapport.Id = uid;
                    _Definitions["def"] = customRapport.ToXml();
                    break;
                case Category.Brique:
                    ManagedReports.Elements.EMSQLElement sqlBrique = ManagedReports.Elements.EMSQLElement.FromXml(content);
                    sqlBrique.UID = uid;
                    _Definitions["def"] = sqlBrique.ExportToXml();
                    break;
                case Category.CalculBrique:
                    ManagedReports.Elements.EMOperationElement sqlCalcBrique = ManagedReports.Elements.EMOperationElement.FromXml(content);
                    sqlCalcBrique.UID = uid;
                    _Definitions["def"] = sqlCalcBrique.ExportToXml();
                    break;
                case Category.Browse:
                    RepCommon.ParameBrowseSequenceXml obj = RepCommon.ParameBrowseSequenceXml.LoadFromXML(content);
                    obj.ParameBrowseSequence.UID = uid;
                    _Definitions["def"] = obj.ToXml();
                    break;
                case Category.BrowseGUID:
                    CommonApi.Models.CategorieBrowse browseGUID = CommonApi.Models.CategorieBrowse.LoadFromXML(content);
                    browseGUID.GUID = uid;
                    _Definitions["def"] = browseGUID.ToXml();
                    break;
                case Category.RechercheGUID:
                    CommonApi.Models.CategorieRecherche searchGUID = CommonApi.Models.CategorieRecherche.LoadFromXML(content);
                    searchGUID.GUID = uid;
                    _Definitions["def"] = searchGUID.ToXml();
                    break;
                case Category.MiniFiche:
                    CommonApi.Models.CategorieMiniFiche minifiche = CommonApi.Models.CategorieMiniFiche.LoadFromXML(content);
                    minifiche.GUID = uid;
                    _Definitions["def"] = minifiche.ToXml();
                    break;
                default:
                    throw new System.NotImplementedException(LoadResources.LoadPack.Translate("Type de définition inconnu !"));
            }
        }
        /// <summary>
        /// [Champ De La Table] Met à jour le protection des définitions actives<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), IsProtected}</returns> 
        public void SetDefinitionsIsProtected(bool isProtected = true)
        {
            // Stored as 0 or 1; the getter turns it back into a bool.
            _Definitions["protected"] = System.Convert.ToInt16(isProtected);
        }
        /// <summary>
        /// [Champ De La Table] Met à jour le contenu des définitions actives<br></br>
        /// </summary> 
        public void SetDefinitionsDef(string def)
        {
            // Null becomes an empty string so the MD5 is always computed and the column never
            // holds null from here.
            if (def == null)
                def = "";
            _Definitions["def"] = def;
            // Content and MD5 are always written together, which keeps the hash in step with the
            // definition.
            _Definitions["md5"] = IOLicence.Md5Hash.HexaHash(System.Text.Encoding.UTF8.GetBytes(def));
        }
        /// <summary>
        /// [Champ De La Table] Met à jour le titre des définitions actives<br></br>
        /// </summary> 
        public void SetDefinitionsLibelle(string libelle)
        {
            // The title is stored trimmed and lower-cased; a null title throws.
            _Definitions["libelle"] = libelle.Trim().ToLower();
        }
        /// <summary>
        /// [Champ De La Table] Met à jour le chemin des définitions actives<br></br>
        /// </summary> 
        public void SetDefinitionsPath(string path)
        {
            _Definitions["path"] = path;
        }
        /// <summary>
        /// [Champ De La Table] Met à jour si les définitions actives non désactivées<br></br>
        /// </summary> 
        /// <returns>{Nul(pour erreur), Enabled}</returns> 
        public void SetDefinitionsEnabled(bool enabled)
        {
            _Definitions["enabled"] = System.Convert.ToInt16(enabled);
        }
        /// <summary>
        /// [Champ De La Table] Met à jour le selecteur des définitions actives<br></br>
        /// </summary> 
        public void SetDefinitionsSelector(string selector)
        {
            _Definitions["selector"] = selector;
        }
        /// <summary>
        /// Met à jour les propriétés de la définition à partir des informations contenues dans le descripteur de fichier
        /// </summary>
        /// <param name="fileDesc"></param>
        public void SetDefinitionsFileDescriptor(MetierDefinitions.FileDescriptor fileDesc)
        {
            // Creator, protection, MD5 and content are not taken from the descriptor; callers set
            // them separately.
            SetDefinitionsLibelle(fileDesc.Libelle);
            SetDefinitionsPath(fileDesc.Path);
            SetDefinitionsRevision(fileDesc.Revision);
            SetDefinitionsUID(fileDesc.UID);
            SetDefinitionsCategory(fileDesc.Category);
            SetDefinitionsSelector(fileDesc.Selector);
        }

        /// <summary>
        /// Import d'une définition
        /// </summary>
        public static void Import(RepGestionBase.ContexteMetier ctx, CustomReports.Description.CustomReportDesc customReport)
        {
            string xml = customReport.ToXml();
            // The existing row with the same UID is reloaded, so a re-import updates that row
            // instead of adding another.
            MetierDefinitions def = LoadFromDefinitions(ctx, customReport.Id);
            // A lookup that finds nothing is replaced by a fresh instance, so the save below
            // creates a new row.
            if (def != null && def.GetDefinitionsNoDefinitions() == null)
                def = new MetierDefinitions();
            def.SetDefinitionsFileDescriptor(ResolveFileDescription(xml));
            // Imported definitions get the "%nil%" owner marker rather than the importing profile.
            def.SetDefinitionsCreator("%nil%");
            // The content is set after the descriptor so the MD5 stored is computed from this
            // exact XML.
            def.SetDefinitionsDef(xml);
            def.Sauvegarde(ctx, false);
        }

        /// <summary>
        /// Import d'une définition
        /// </summary>
        public static void Import(RepGestionBase.ContexteMetier ctx, ManagedReports.Params.EMEdition managedReport)
        {
            // The ManageToUpdate flag is added before serialising, so it is part of the stored XML
            // and of its MD5.
            managedReport.EMOptions |= ManagedReports.Constantes.EMEditionOptions.ManageToUpdate;
            string xml = managedReport.ToXml();
            MetierDefinitions def = LoadFromDefinitions(ctx, managedReport.EditionUID);
            if (def != null && def.GetDefinitionsNoDefinitions() == null)
                def = new MetierDefinitions();
            def.SetDefinitionsFileDescriptor(ResolveFileDescription(xml));
            def.SetDefinitionsCreator("%nil%");
            def.SetDefinitionsDef(xml);
            // The protection flag is taken from the edition options, the same rule
            // ResolveFileDescription uses.
            def.SetDefinitionsIsProtected(managedReport.EMOptions.HasFlag(ManagedReports.Constantes.EMEditionOptions.Protected));
            def.Sauvegarde(ctx, false);
        }

        /// <summary>
        /// Import d'une définition
        /// </summary>
        public static void Import(RepGestionBase.ContexteMetier ctx, ManagedReports.Elements.EMElement elt)
        {
            string xml = elt.ExportToXml();
            MetierDefinitions def = new MetierDefinitions();
            // Unlike the other imports, this lookup is by exact UID only, and the same instance is
            // saved whether or not a row was found.
            def.Load(ctx, new RepMetier.ChampWhere("definitions", $"definitions.uid = '{TemplateObjet.API.FormatString.SqlEscape(elt.UID)}'"));
            def.SetDefinitionsFileDescriptor(ResolveFileDescription(xml));
            def.SetDefinitionsCreator("%nil%");
            def.SetDefinitionsDef(xml);
            // Briques are protected when they are marked Original.
            def.SetDefinitionsIsProtected(elt.Original);
            def.Sauvegarde(ctx, false);
        }

        /// <summary>
        /// Import d'une définition
        /// </summary>
        public static void Import(RepGestionBase.ContexteMetier ctx, string Xml, string ForcedUid = "")
        {
            FileDescriptor desc = ResolveFileDescription(Xml);
            MetierDefinitions def = LoadFromDefinitions(ctx, desc.UID);
            if (def != null && def.GetDefinitionsNoDefinitions() == null)
                def = new MetierDefinitions();
            def.SetDefinitionsFileDescriptor(desc);
            def.SetDefinitionsCreator("%nil%");
            def.SetDefinitionsDef(Xml);
            def.SetDefinitionsIsProtected(desc.Protected);
            // The forced UID is applied after the descriptor so it overrides the UID read from the
            // XML; the XML content itself keeps its own UID.
            if (ForcedUid != "")
                def.SetDefinitionsUID(ForcedUid);
            def.Sauvegarde(ctx, false);
        }

        /// <summary>
        /// Crée un EMEdition à partir des définitions de la référence transmise
        /// </summary>
        public static ManagedReports.ManagedReport CreateReport(RepGestionBase.ContexteMetier ctx, string noOrUid, ManagedReports.Elements.EMElementLibrary library = null)
        {
            // LoadFromDefinitions returns null for a null or empty reference, and an empty
            // instance for an unknown one.
            return LoadFromDefinitions(ctx, noOrUid).CreateReport(ctx, library);
        }

        /// <summary>
        /// Crée un instance d'EMEdition à partir de la définition.
        /// La définition peut être un EMEdition ou bien un état d'analyse.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="library"></param>
        /// <returns></returns>
        public ManagedReports.ManagedReport CreateReport(RepGestionBase.ContexteMetier ctx, ManagedReports.Elements.EMElementLibrary library = null)
        {
            // Vérification du contenu du fichier
            string def = GetDefinitionsDef();
            // An empty or missing definition yields null instead of a report.
            if (def == null || def == "")
                return null;
            ManagedReports.ManagedReport res = new ManagedReports.ManagedReport(ctx, library);
            res.Parametres = ManagedReports.Params.EMEdition.LoadFromXMLWithError(def);
            // The internal number is copied onto the parameters before LoadReport so the loaded
            // report refers to this row.
            res.Parametres.No_Interne = GetDefinitionsNoDefinitions().ToString();
            res.LoadReport(ctx.ProgressTraitment);
            return res;
        }

        /// <summary>
        /// Liste les fichiers d'un profil
        /// </summary>
        public static FileDescriptor[] ListFiles(RepGestionBase.ContexteMetier ctx, string no_profil = null, Category categories = Category.All, bool includeQuarantaine = false, string forLocation = null, string[] forSelector = null, string[] addUIDs = null)
        {
            List<FileDescriptor> files = new List<FileDescriptor>();
            System.Text.StringBuilder sqlCommand = new System.Text.StringBuilder();
            // The clauses below build WHERE (uid IN (...) OR (true AND ...)) AND quarantaine = 0.
            // UIDs listed in addUIDs therefore bypass the profile, selector, category and location
            // filters, but not the quarantine filter.
            sqlCommand.Append("SELECT d.uid, d.md5, d.libelle, d.revision, d.path, d.category, d.selector, d.no_profil, d.no_definitions, d.protected FROM definitions AS d WHERE (");
            if (addUIDs != null && addUIDs.Length > 0)
            {
                sqlCommand.Append("uid IN (");
                sqlCommand.Append(RepCommon.StringSQL.GenerationINCote(addUIDs));
                sqlCommand.Append(") OR ");
            }
            // Starting with "true" lets each optional filter below be appended as " AND ..."
            // without checking whether it is the first.
            sqlCommand.Append("(true");
            if (no_profil != null && no_profil != "")
            {
                // Rows with no owner are shared: they are listed for every profile, next to the
                // rows owned by the given profile.
                sqlCommand.AppendFormat(" AND (no_profil IS NULL OR no_profil = '{0}')", TemplateObjet.API.FormatString.SqlEscape(no_profil));
            }
            if (forSelector != null && forSelector.Length > 0)
            {
                // Analyses pass whatever their selector; every other category must have a selector
                // in the list. Together with a category filter this still requires the category
                // bits to match.
                sqlCommand.AppendFormat(" AND ((category & {0}) > 0 OR selector IN ({1}))", ((int)Category.Analyse), RepCommon.StringSQL.GenerationINCote(forSelector));
            }
            // Category.All skips the filter entirely, so any stored category is returned,
            // including values outside the All mask.
            if (categories != Category.All)
            {
                // Category is a flag set, so several categories can be asked at once. For example
                // Analyse | Rapport is 0x02 | 0x08 = 10, and a row with category 8 passes because
                // 8 & 10 = 8 > 0.
                sqlCommand.AppendFormat(" AND (category & {0}) > 0", (int)categories);
            }
            if (forLocation != null && forLocation != "")
            {
                // Without an explicit profile, the location lookup uses the current user's
                // profile, while the profile filter above stays off.
                sqlCommand.AppendFormat(" AND no_definitions IN (SELECT mrp.no_definitions FROM mini_report_profil AS mrp WHERE mrp.no_profil = '{0}' AND mrp.location = '{1}')", TemplateObjet.API.FormatString.SqlEscape(no_profil != null && no_profil != "" ? no_profil : ctx.UserParams.No_Profil), TemplateObjet.API.FormatString.SqlEscape(forLocation));
            }
            // Closes the "(true" group and the outer group opened after WHERE; the quarantine
            // clause must stay outside so it also applies to the addUIDs branch.
            sqlCommand.Append("))"); // ()() <- ferme les deux autres parenthèses
            if (!includeQuarantaine)
            {
                sqlCommand.Append(" AND quarantaine = 0");
            }
            // Reader columns follow the SELECT order: 0 uid, 1 md5, 2 libelle, 3 revision, 4 path,
            // 5 category, 6 selector, 7 no_profil, 8 no_definitions, 9 protected. Changing the
            // SELECT list means changing these indexes too.
            ctx.SQLReader(sqlCommand.ToString(), (result) => files.Add(new FileDescriptor(result.DataReader.GetString(8).ToLower(), result.DataReader.GetString(0), result.DataReader.GetString(2), result.DataReader.GetInt32(3), result.DataReader.GetString(4), (Category)result.DataReader.GetInt32(5), result.DataReader.GetString(1), result.DataReader.GetString(6), result.DataReader.GetString(7), result.DataReader.GetBoolean(9))));
            return files.ToArray();
        }

        /// <summary>
        /// Liste les fichiers en clé = UID et valeur = Descripteur de fichier
        /// </summary>
        public static Dictionary<string, FileDescriptor> ListAllFilesByUID(RepGestionBase.ContexteMetier ctx)
        {
            Dictionary<string, FileDescriptor> res = new Dictionary<string, FileDescriptor>();
            // Includes quarantined rows and every profile.
            foreach (FileDescriptor descriptor in ListFiles(ctx, null, Category.All, true))
            {
                // When several rows share a UID, the one read last wins; no revision comparison is
                // made.
                if (res.ContainsKey(descriptor.UID))
                    res[descriptor.UID] = descriptor;
                else
                    res.Add(descriptor.UID, descriptor);
            }
            return res;
        }

        /// <summary>
        /// Retourne le première catégorie de définition détectée dans le texte, sinon lève une exception
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static Category GetCategoryFromContentString(string content)
        {
            // GetValues yields members in ascending numeric order, so the first tag found in the
            // text decides the category. The order of the flag values therefore matters when one
            // content string holds several tags.
            foreach (Category def in System.Enum.GetValues(typeof(Category)))
            {
                string elt = TagCategory.Return(def);
                // Members whose tag is null or empty, such as Divers, are never detected from
                // content.
                if (elt != null && elt != "" && content.Contains(elt))
                    return def;
            }
            // Content that contains no known tag always throws; a null content throws from
            // Contains before this point.
            throw new System.NotImplementedException(LoadResources.LoadPack.Translate("Type de définition inconnu !"));
        }

        /// <summary>Retourne l'interface pour télécharger le fichier côté distant, quelque soit son type</summary>
        public TemplateObjet.Interfaces.IRemoteFileDesc GetFileRemoteDesc()
        {
            // Unlike GetDefinitionsObjectFromDef, this switch uses the stored category column
            // rather than detecting it from the XML.
            switch (GetDefinitionsCategory())
            {
                case Category.Analyse: return ManagedReports.Params.EMEdition.LoadFromXMLWithError(GetDefinitionsDef());
                case Category.Graphique: return CustomReports.Charts.CustomChartDesc.LoadFromXMLWithError(GetDefinitionsDef());
                case Category.Rapport: return CustomReports.Description.CustomReportDesc.LoadFromXMLWithError(GetDefinitionsDef());
                case Category.Brique: return ManagedReports.Elements.EMSQLElement.FromXml(GetDefinitionsDef());
                case Category.CalculBrique: return ManagedReports.Elements.EMOperationElement.FromXml(GetDefinitionsDef());
                case Category.Browse: return RepCommon.ParameBrowseSequenceXml.LoadFromXML(GetDefinitionsDef());
                case Category.BrowseGUID: return CommonApi.Models.CategorieBrowse.LoadFromXML(GetDefinitionsDef());
                case Category.RechercheGUID: return CommonApi.Models.CategorieRecherche.LoadFromXML(GetDefinitionsDef());
                case Category.MiniFiche: return CommonApi.Models.CategorieMiniFiche.LoadFromXML(GetDefinitionsDef());
                default: throw new System.NotImplementedException(LoadResources.LoadPack.Translate("Type de définition inconnu !"));
            }
        }

        /// <summary>
        /// Détermine les informations du fichier (UID, Titre, Version)
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static FileDescriptor ResolveFileDescription(string content)
        {
            // Fields that a category does not fill stay empty strings rather than null.
            string uid = "";
            string lib = "";
            string path = "";
            string md5 = "";
            string selector = "";
            bool isProtected = false;

            Category cat = GetCategoryFromContentString(content);
            switch (cat)
            {
                case Category.Analyse:
                    var analyse = ManagedReports.Params.EMEdition.LoadFromXMLWithError(content);
                    uid = analyse.EditionUID;
                    lib = analyse.Title.Translate(null);
                    path = analyse.Path.Translate(null);
                    // Protected only when the Protected bit is set in the options.
                    isProtected = (analyse.EMOptions & ManagedReports.Constantes.EMEditionOptions.Protected) == ManagedReports.Constantes.EMEditionOptions.Protected;
                    selector = analyse.Selector;
                    break;
                case Category.Graphique:
                    var graph = CustomReports.Charts.CustomChartDesc.LoadFromXMLWithError(content);
                    uid = graph.Id;
                    lib = graph.Title == null ? "" : graph.Title.Translate(null);
                    path = graph.Path == null ? "" : graph.Path.Translate(null);
                    // Charts, reports, browse settings, searches and mini-cards are always marked
                    // protected; briques follow their Original flag.
                    isProtected = true;
                    break;
                case Category.Rapport:
                    cat = Category.Rapport;
                    var customRapport = CustomReports.Description.CustomReportDesc.LoadFromXMLWithError(content);
                    uid = customRapport.Id;
                    lib = customRapport.Title == null ? "" : customRapport.Title.Translate(null);
                    path = customRapport.Path == null ? "" : customRapport.Path.Translate(null);
                    selector = customRapport.SelectorName == null ? "" : customRapport.SelectorName;
                    isProtected = true;
                    break;
                case Category.Brique:
                    cat = Category.Brique;
                    var brique = ManagedReports.Elements.EMSQLElement.FromXml(content);
                    uid = brique.UID;
                    lib = brique.Title == null ? "" : brique.Title.Translate(null);
                    path = "";
                    isProtected = brique.Original;
                    break;
                case Category.CalculBrique:
                    cat = Category.CalculBrique;
                    var briqueCalc = ManagedReports.Elements.EMOperationElement.FromXml(content);
                    uid = briqueCalc.UID;
                    lib = briqueCalc.Title == null ? "" : briqueCalc.Title.Translate(null);
                    path = "";
                    isProtected = briqueCalc.Original;
                    break;
                case Category.Browse:
                    cat = Category.Browse;
                    var browse = RepCommon.ParameBrowseSequenceXml.LoadFromXML(content);
                    uid = browse.ParameBrowseSequence.UID;
                    if(browse.ParameBrowseSequence.GuidBrowse == "")
                        browse.ParameBrowseSequence.GuidBrowse = browse.ParameBrowseSequence.GuildBrowse;
                    lib = browse.ParameBrowseSequence.GuidBrowse;
                    // Browse-type entries get a fixed path per category rather than a path from
                    // their content.
                    path = "browse";
                    isProtected = true;
                    break;
                case Category.BrowseGUID:
                    cat = Category.BrowseGUID;
                    var browseById = CommonApi.Models.CategorieBrowse.LoadFromXML(content);
                    uid = browseById.GUID;
                    lib = browseById.Libelle;
                    path = "browseGUID";
                    isProtected = true;
                    break;
                case Category.RechercheGUID:
                    cat = Category.RechercheGUID;
                    var researchById = CommonApi.Models.CategorieRecherche.LoadFromXML(content);
                    uid = researchById.GUID;
                    lib = researchById.Libelle;
                    path = "recherche";
                    isProtected = true;
                    break;
                case Category.MiniFiche:
                    cat = Category.MiniFiche;
                    var ficheById = CommonApi.Models.CategorieMiniFiche.LoadFromXML(content);
                    uid = ficheById.GUID;
                    lib = ficheById.Libelle;
                    path = "minifiche";
                    isProtected = true;
                    break;
                default:
                    throw new System.NotImplementedException(LoadResources.LoadPack.Translate("Type de définition inconnu !"));
            }
            // The MD5 covers the whole content as UTF-8, the same hash SetDefinitionsDef stores,
            // so both agree for the same text.
            md5 = IOLicence.Md5Hash.HexaHash(System.Text.Encoding.UTF8.GetBytes(content));
            // No internal number and no owner are known from content alone, and the revision
            // always starts at 0.
            return new FileDescriptor(null, uid, lib, 0, path, cat, md5, selector, null, isProtected);
        }

        /// <summary>
        /// Chargement d'une définition
        /// </summary>
        /// <param name="Contexte">Contexte métier</param>
        /// <param name="NoOrUID">Numéro ou UID de définition</param>
        /// <returns></returns>
        public static MetierDefinitions LoadFromDefinitions(RepGestionBase.ContexteMetier Contexte, string NoOrUID)
        {
            // Null or empty input returns null, but any other input always returns an instance,
            // even when no row matches. Callers tell "not found" apart by
            // GetDefinitionsNoDefinitions() being null.
            if (NoOrUID == null || NoOrUID == "")
                return null;
            // Lower-casing here only normalises what is logged and looked up; the UID comparison
            // is already case-insensitive.
            NoOrUID = NoOrUID.ToLower();
            MetierDefinitions def = new MetierDefinitions();
            // A leading brace or any hyphen marks the value as a UID; anything else is taken as
            // the internal number. A UID with neither character would be looked up as a number and
            // not found.
            if (NoOrUID.StartsWith("{") || NoOrUID.Contains("-"))
            {
                Contexte.Logs.Debug("Lecture definitions de UID : " + TemplateObjet.API.FormatString.SimpleUID(NoOrUID));
                // The UID is reduced with SimpleUID and compared with ilike, so case and
                // surrounding braces do not affect the match.
                def.Load(Contexte, new RepMetier.ChampWhere("definitions", $"definitions.uid ilike '{TemplateObjet.API.FormatString.SqlEscape(TemplateObjet.API.FormatString.SimpleUID(NoOrUID))}'"));
            }
            else
            {
                // With no value, the number is compared as a quoted literal, so "42" matches
                // no_definitions 42 and any non-numeric text simply finds no row.
                Contexte.Logs.Debug("Lecture definitions de no_definitions : " + NoOrUID);
                def.Load(Contexte, new RepMetier.ChampWhere("definitions", $"definitions.no_definitions = '{TemplateObjet.API.FormatString.SqlEscape(NoOrUID)}'"));
            }
            // Only diagnostic; the result is returned either way.
            if (def.GetDefinitionsNoDefinitions() == null)
                Contexte.Logs.Debug("Lecture definitions de no_definitions est null");
            else
                Contexte.Logs.Debug("Lecture definitions de no_definitions n'est pas null");
            return def;
        }

        /// <summary>
        /// Charge tous de paramètres de browse de type EIPreview dans un dictionnaire GUILD en clé.
        /// </summary>
        /// <param name="Contexte"></param>
        public static void LoadBrowseDefinition(RepGestionBase.ContexteMetier Contexte)
        {
            // The dictionary is cleared and refilled under the same lock used by
            // GetParameBrowseSequence, so readers never see a half-built dictionary.
            lock (DicParameBrowseSequence)
            {
                DicParameBrowseSequence.Clear();
                Contexte.SQLReader($"SELECT def, revision FROM definitions WHERE category = {(int)Category.Browse}", (RepGestionSQL.SQLReaderResult data) => 
                {
                    RepCommon.ParameBrowseSequenceXml def = null;
                    try
                    {
                        def = RepCommon.ParameBrowseSequenceXml.LoadFromXML(data.DataReader.GetString(0));
                    }
                    catch (System.Exception ex)
                    {
                        // A malformed row is logged and skipped, so one bad definition does not
                        // stop the others from loading.
                        Contexte.Logs.Warning($"Erreur de lecture des paramétres de browse :\n{data.DataReader.GetString(0)}\n{ex}\n");
                        return;
                    }
                    int revision = data.DataReader.GetInt32(1);
                    // An empty GuidBrowse falls back to GuildBrowse, the same rule applied in
                    // ResolveFileDescription, so both places key browse settings identically.
                    if (def.ParameBrowseSequence.GuidBrowse == "")
                        def.ParameBrowseSequence.GuidBrowse = def.ParameBrowseSequence.GuildBrowse;
                    if (DicParameBrowseSequence.ContainsKey(def.ParameBrowseSequence.GuidBrowse))
                    {
                        // For several rows sharing a GuidBrowse, the entry with the higher
                        // revision is kept; for example revisions 3 then 5 keep 5, and 5 then 3
                        // keep 5.
                        if (DicParameBrowseSequence[def.ParameBrowseSequence.GuidBrowse].Revision < revision)
                            DicParameBrowseSequence[def.ParameBrowseSequence.GuidBrowse] = def.ParameBrowseSequence;
                    }
                    else
                    {
                        // The revision comes from the table column, not from the XML, so later
                        // comparisons use the stored revision.
                        def.ParameBrowseSequence.Revision = revision;
                        DicParameBrowseSequence.Add(def.ParameBrowseSequence.GuidBrowse, def.ParameBrowseSequence);
                    }
                });
            }
        }

        /// <summary>
        /// Retourne un paramétre de browse suivant son GUILD
        /// Le tableau doit etre initialisé avec LoadBrowseDefinition(ctx) avant 
        /// </summary>
        /// <param name="GUILD"></param>
        /// <returns></returns>
        public static RepCommon.ParameBrowseSequence GetParameBrowseSequence(string GUILD)
        {
            // Returns null until LoadBrowseDefinition has run, or when the GUID is unknown.
            lock (DicParameBrowseSequence)
            {
                if (DicParameBrowseSequence.ContainsKey(GUILD))
                    return DicParameBrowseSequence[GUILD];
            }
            return null;
        }

        /// <summary>
        /// Suppression des définitions chargées
        /// </summary>
        public void Delete() { _Definitions.Delete(); }

        /// <summary>
        /// Contrôle de la cohérence des données des définitions
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns>Liste des codes d'erreur</returns>
        [RepMetier.ErreurAttribut("1 : Titre non défini\r\n                         2 : UID non défini\r\n                         3 : définitions non définie")]
        public override List<int> ListCheckData(RepGestionBase.ContexteMetier ContexteMetier)
        {
            List<int> errors = new List<int>();
            // Error codes match the attribute above: 1 no title, 2 no UID, 3 no content.
            if (GetDefinitionsLibelle() == "" || GetDefinitionsLibelle() == null)
                errors.Add(1);
            if (GetDefinitionsUID() == "" || GetDefinitionsUID() == null)
                errors.Add(2);
            if (GetDefinitionsDef() == "" || GetDefinitionsDef() == null)
                errors.Add(3);
            return errors;
        }

        /// <summary>
        /// Shared by every instance and thread; access it only inside a lock on this dictionary.
        /// </summary>
        private static Dictionary<string, RepCommon.ParameBrowseSequence> DicParameBrowseSequence = new Dictionary<string, RepCommon.ParameBrowseSequence>();

        /// <summary>Classe de Tag propre à un attribut de catégorie</summary>
        public class TagCategory : System.Attribute, TemplateObjet.IAttributeEnum
        {
            string _Tag = "";

            /// <summary>
            /// Constructeur de la classe
            /// </summary>
            /// <param name="Tag">Le tag</param>
            public TagCategory(string Tag) { _Tag = Tag; }
            /// <summary>
            /// Constructeur de la classe
            /// </summary>
            public TagCategory() { }

            /// <summary>
            /// Donne le tag
            /// </summary>
            public object Tag { get { return _Tag; } }

            /// <summary>
            /// Retourne la valeur de l'attribut de tag
            /// </summary>
            /// <param name="Category">Le membre de l'énumération dont il faut connaitre l'attribut</param>
            public static string Return(Category Category)
            {
                return (string)TemplateObjet.AttributeEnum<TagCategory>.Return(Category);
            }
        }

        /// <summary>Défini un fichier de définition</summary>
        public class FileDescriptor
        {

            /// <summary>
            /// Construit le descripteur de fichier
            /// </summary>
            internal FileDescriptor(string no_interne, string uid, string libelle, int revision, string path, Category category, string md5, string selector, string creator, bool isProtected)
            {
                // Profil receives the creator argument, i.e. the no_profil column.
                NoInterne = no_interne;
                UID = uid;
                Libelle = libelle;
                Revision = revision;
                Path = path;
                Category = category;
                MD5 = md5;
                Selector = selector;
                Profil = creator;
                Protected = isProtected;
            }

            public override string ToString()
            {
                // For example "ventes(abc-123)".
                return Libelle+"("+UID+")";
            }

            /// <summary>Numéro interne du fichier</summary>
            public readonly string NoInterne;
            /// <summary>UID du fichier</summary>
            public readonly string UID;
            /// <summary>Libelle du fichier</summary>
            public readonly string Libelle;
            /// <summary>Chemin du fichier</summary>
            public readonly string Path;
            /// <summary>Version du fichier</summary>
            public readonly int Revision;
            /// <summary>MD5 du fichier</summary>
            public readonly string MD5;
            /// <summary>Le type du fichier</summary>
            public readonly Category Category;
            /// <summary>Les selecteurs du fichier</summary>
            public readonly string Selector;
            /// <summary>Le profil propriétaire du fichier !</summary>
            public readonly string Profil;
            /// <summary>Indique si le fichier est locké par son profil</summary>
            public readonly bool Protected;
        }

        /// <summary>Énumération des catégories de définitions</summary>
        [System.Flags]
        public enum Category
        {
            /// <summary>Divers</summary>
            [TagCategory("")]
            Divers = 0x01,
            /// <summary>
            /// Analyse
            /// </summary>
            [TagCategory("<EMEdition ")]
            Analyse = 0x02,
            /// <summary>
            /// Graphique
            /// </summary>
            [TagCategory("<CustomChartDesc ")]
            Graphique = 0x04,
            /// <summary>
            /// Rapport
            /// </summary>
            [TagCategory("<CustomReportDesc ")]
            Rapport = 0x08,
            /// <summary>
            /// Brique
            /// </summary>
            [TagCategory("<EMSQLElement ")]
            Brique = 0x10,
            /// <summary>
            /// Brique de calcul
            /// </summary>
            [TagCategory("<EMOperationElement ")]
            CalculBrique = 0x20,
            /// <summary>
            /// Browser
            /// </summary>
            [TagCategory("<ParameBrowseSequenceXml ")]
            Browse = 0x40,
            /// <summary>
            /// Browser de type GUID
            /// </summary>
            [TagCategory("<CategorieBrowse ")]
            BrowseGUID = 0x80,
            /// <summary>
            /// Recherches de type GUID
            /// </summary>
            [TagCategory("<CategorieRecherche ")]
            RechercheGUID = 0x100,
            /// <summary>
            /// Mini-fiche
            /// </summary>
            [TagCategory("<CategorieMiniFiche ")]
            MiniFiche = 0x200,
            /// <summary>Toutes les catégories</summary>
            All = Analyse | Graphique | Rapport | Brique | Browse | BrowseGUID | RechercheGUID | MiniFiche | Divers,
        }

        /// <summary>
        /// Classe de référence de la table
        /// </summary>
        private class Ref_Definitions : RepMetier.TRefTable
        {
            /// <summary>
            /// Constructeur de la classe
            /// </summary>
            public Ref_Definitions() : base("definitions")
            {
                // Association event
                EvConstruction += delegate (object sender, EventArgsConstruction e)
                {
                    return;
                };
            }
        }
    }
}
