using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using IOLicence;
using LoadResources;
using logger;
using norteRo.Metier.BaseSetup;
using norteRo.Metier.Mouvement;
using mellaNia.Common;
using mellaNia.EDI;
using mellaNia.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using static TemplateObjet.ParamsControl.LocalComportement;
using TemplateObjet.ParamsControl.TypeParametre;

namespace mellaNia.Importateur
{
    /// <summary>
    /// The importer itself. Members used below but not declared in this class (_InfoImportation,
    /// _IExtracteur, _CalculNo, the _R* query templates, the _Open* fields, _No_Collection,
    /// _Instructions) come from elsewhere in the hierarchy. Per-line parsing fills _DicListeModele
    /// and _DicGrille, and every later phase reads these two dictionaries. They are the state that
    /// links Import, Enregistrement, RechercheExistant and CreationModele.
    /// </summary>
    public class IModele : Extracteur, IModeleRef
    {
        #region STRUCTURE
        /// <summary>
        /// One size grid being collected during Import. Every line whose grid key (clegrille)
        /// matches adds its size label here, so CreationModele later chooses or completes a single
        /// database grid for all of them. no_rfs holds the sub-family number once it is resolved.
        /// Count holds the number of lines that reached this key, and groupeclassification holds
        /// the group derived in Enregistrement.
        /// </summary>
        public class StuctureGrille
        {
            /// <summary>
            /// Code sous famille RFS
            /// </summary>
            public long? no_rfs;

            /// <summary>
            /// Nb de lignes
            /// </summary>
            public int Count;

            /// <summary>
            /// Nouveau ajout d'une taille...
            /// </summary>
            /// <param name="libtaille"></param>
            public void AddTaille(string libtaille)
            {
                // Labels are trimmed and lowercased before the duplicate check, so " M" and "m"
                // count as one size. An empty label is ignored, first-seen order is kept, and a
                // null label throws on ToLower.
                libtaille = libtaille.ToLower().Trim();
                if (libtaille != "" && !Tailles.Contains(libtaille))
                    Tailles.Add(libtaille);
            }

            /// <summary>
            /// clef de la grille
            /// </summary>
            public string clegrille = "";

            /// <summary>
            /// Code Rfs Fournisseur
            /// </summary>
            public string RFS_Original = "";

            /// <summary>
            /// Groupe de classification...
            /// </summary>
            public string groupeclassification = "";

            /// <summary>
            /// Liststes des tailles ...
            /// </summary>
            public readonly List<string> Tailles = new List<string>();

            /// <summary>
            /// libelle RFS
            /// </summary>
            public string LibelleRFS = "";
        }

        /// <summary>
        /// Size-set helper: Compare scores how well a candidate list of sizes fits the sizes held
        /// in Tailles, and Add merges sizes into Tailles without duplicates.
        /// </summary>
        public class groupegrilles
        {
            /// <summary>
            /// retourne un % de compat
            /// </summary>
            /// <param name="tailles"></param>
            /// <returns></returns>
            public float Compare(List<string> tailles)
            {
                // The score is the fraction of candidate sizes already present, or 0 when the two
                // lists disagree on IsPaire. Example: Tailles {38,40,42} and candidate {40,42,44}
                // are both all-even and 2 of 3 match, giving 2/3 ≈ 0.667. An empty candidate list
                // gives 0 / 0f, which is NaN, when the parity check agrees.
                int cpt = 0;

                bool pair2 = IsPaire(tailles);
                bool pair1 = IsPaire(Tailles);
                if (pair2 != pair1) return 0;
                foreach (string t in tailles)
                    if (Tailles.Contains(t)) cpt++;

                return cpt / (float)tailles.Count;
            }

            /// <summary>
            /// True when the list looks like an even-numbered run. A one-element list never
            /// qualifies, any odd integer label rules the list out, and at most one non-integer
            /// label is tolerated. Examples: {"36","38","tu"} gives true, {"37","38"} gives false,
            /// and {"s","m"} gives false because the second non-integer pushes cptImpair to 2.
            /// </summary>
            private bool IsPaire(List<string> tailles)
            {
                int cptImpair = 0;
                if (tailles.Count == 1) return false;
                foreach (string t in tailles)
                {
                    if (FormatString.IsEntier(t))
                    {
                        // Bit 0 is 1 only for odd values, so even sizes continue the loop and the
                        // first odd one ends the check with false.
                        if ((Convert.ToInt32(t) & 1) != 1) continue;
                        return false;
                    }
                    else
                    {
                        cptImpair++;
                        if (cptImpair > 1) return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Ajout des tailles dans la grille
            /// </summary>
            /// <param name="tailles"></param>
            public void Add(List<string> tailles)
            {
                // Unlike StuctureGrille.AddTaille, labels are compared exactly as given, without
                // trimming or lowercasing, so "M" and "m" would both be kept.
                foreach (string t in tailles)
                {
                    if (!Tailles.Contains(t))
                        Tailles.Add(t);
                }
            }


            /// <summary>
            /// Numero de grille existante
            /// </summary>
            public string No_Grille_Taille = "";

            /// <summary>
            /// Liststes des tailles ...
            /// </summary>
            public List<string> Tailles = new List<string>();
        }

        /// <summary>
        /// Everything Import gathers for one model key. The No_* strings hold database numbers as
        /// text; "" or "%nil%" mean not resolved, and ForceChampsDefaut turns those into "16384"
        /// before saving. Model-level values come from the first line seen for the key, and later
        /// lines only add entries to Tailles. The Modif* flags are set by _ControleModification.
        /// </summary>
        public class StuctureModele
        {
            public long? NoPays, No_Niveau1, No_Niveau2, No_Niveau3, No_Niveau4;
            public string Code_Modele = "", LibelleModele = "", No_Sous_Famille = "", No_Ref_Sous_Famille = "", CodeDouane = "", garantielegale = "", garantiedure = "";
            public string Pays = "";
            public string No_Marque = "";
            public string No_Categorie1 = "", No_Categorie2 = "", No_Categorie3 = "", No_Categorie4 = "";
            public string No_Saison = "", No_Collection = "";
            public string No_Magasin = "";
            public string LibelleCritere = "", TagCritere = "", ZoneModele = "", ZoneCritmod = "";
            public string N1 = "", N2 = "", N3 = "", N4 = "";
            public string Sous_Famille = "";
            public string Marque = "";
            public string Categorie1 = "", Categorie2 = "", Categorie3 = "", Categorie4 = "";
            public string Saison = "", Collection = "";
            public string Magasin = "";
            /// <summary>
            /// Keyed by the line's barcode, or by the size label when no Gencod column is mapped
            /// and RechercheModele is on; see how cleunique2 is chosen in Import.
            /// </summary>
            public Dictionary<string, structureTaille> Tailles = new Dictionary<string, structureTaille>();
            public string No_Modele = "";
            public string No_CritMod = "";
            public string No_Grille_Taille = "";

            /// <summary>
            /// "%nil%" marks a criterion with no photo sequence. That is the only state in which
            /// _CalculPhoto loads photos, and _ControleModification resets the field from the
            /// database.
            /// </summary>
            public string No_SequencePhoto = "%nil%";
            public string CheminDeLaPhoto = "";
            /// <summary>
            /// Filled by _CalculPhoto with re-encoded image bytes and their MD5. CreationModele
            /// writes them as a photo sequence only when ModifPhoto is set.
            /// </summary>
            internal List<_Photo> Photos = new List<_Photo>();

            /// <summary>
            /// The packing grid name read from the file. _ControleModification turns it into
            /// No_ColisGrille, and CreationModele resolves it again by name when saving.
            /// </summary>
            public string NomGrilleColis = "";
            public string No_ColisGrille = "";
            /// <summary>
            /// Already divided by 100 when TypeDePrix is on.
            /// </summary>
            public decimal Ecotaxe;

            /// <summary>
            /// Defaults to true and is overwritten by the Vrac column or, with ForceModele off, by
            /// the stored criterion value.
            /// </summary>
            public bool Vrac = true;
            /// <summary>
            /// Index, weight and dimensions stay as raw text until CreationModele parses them; an
            /// empty string means nothing was supplied and the stored value is left alone.
            /// </summary>
            public string Indices = "";
            public string Poids = "";
            public string Longueurs = "";
            public string Largeurs = "";
            public string Hauteurs = "";

            /// <summary>
            /// ModifModele records differences on the model table and ModifCritmod differences on
            /// the criterion. Together with ModifPhoto they form the result of
            /// _ControleModification.
            /// </summary>
            public bool ModifModele;
            public bool ModifCritmod;
            public bool Pm;

            /// <summary>
            /// Set by _ControlGencod when every barcode already sits on matching articles, after an
            /// existing criterion is passed to CreationModele, or when the save transaction closes.
            /// When Graphique is set, Enregistrement removes such entries.
            /// </summary>
            public bool DejaImporter;
            public bool ModifPhoto;

            /// <summary>
            /// RFS text and label are copied onto the grid entry; clegrille names that entry in
            /// _DicGrille.
            /// </summary>
            public string RFS_Original = "";
            public string LibelleRFS = "";
            public string clegrille = "";

            /// <summary>
            /// Nullable, so an inactive column passes null to SetModeleCodeRef and CodeRef instead
            /// of 0.
            /// </summary>
            public int? MCodeRef, CCodeRef;

            /// <summary>
            /// Sized 40 and 60 in Import. Entries stay null for inactive property columns;
            /// _ControleModification fills model entries from the stored model before comparing.
            /// </summary>
            public string[] ProprieteCritmod;
            public string[] ProprieteModele;
        }

        /// <summary>
        /// One size of a model. It holds the label matched against the grid, the supplier label and
        /// up to two barcodes. It also holds prices already divided by 100 under TypeDePrix and
        /// rounded by GetPV, plus the stock and availability data that DispoModele writes.
        /// </summary>
        public class structureTaille
        {
            /// <summary>
            /// Taille is the label or code matched against grid labels; TailleFour is the supplier
            /// label, passed on to availability.
            /// </summary>
            public string Taille = "";
            public string TailleFour = "";
            public string Gencod = "";
            public string GencodBis = "";
            /// <summary>
            /// PCF is the catalogue purchase price, PA_Reel the real one, and Pv and PvHT the two
            /// sale prices. All are per size, and any difference between sizes switches the
            /// criterion to per-size prices in CreationModele.
            /// </summary>
            public decimal PCF;
            public decimal PA_Reel;
            public decimal Pv;
            public decimal PvHT;
            public int StockA;
            public int StockFourn;

            /// <summary>
            /// Indeterminee unless the TypeDispo or TypeDispoPack column is mapped; mapped values
            /// are cast straight from integers.
            /// </summary>
            public MetierDisponibilite.TypeDispo TypeDispo = MetierDisponibilite.TypeDispo.Indeterminee;
            public MetierDisponibilite.TypeDispo TypeDispoPack = MetierDisponibilite.TypeDispo.Indeterminee;

            public bool VracTaille = true;
            /// <summary>
            /// Left null unless the matching date column is mapped and non-empty.
            /// </summary>
            public DateTime? DateDispo, DateDispoPack, DateMEP;
        }

        /// <summary>
        /// A photo ready for saving. NamePhoto is the local file path given to the sequence,
        /// PhotoBytes the re-encoded image, and Md5 its hex hash, compared with photos already
        /// stored for the criterion.
        /// </summary>
        internal class _Photo
        {
            public byte[] PhotoBytes;
            public string NamePhoto = "";
            public string Md5 = "";
        }

        /// <summary>
        /// Shape of the JSON returned by the web photo lookup in _CalculPhoto. Every member is
        /// optional, so missing keys leave fields null instead of failing the read.
        /// </summary>
        [DataContract]
        public class RecherPhotoWeb
        {
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string cTime;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string ErrMsg;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string error;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string numResults;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public Result result = new Result();
        }

        /// <summary>
        /// The lookup returns photos as an object with keys "1" to "9", mapped one to one onto
        /// P1..P9, so at most nine photos are taken from one answer.
        /// </summary>
        [DataContract]
        public class Result
        {
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "1")]
            public PhotoWeb P1;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "2")]
            public PhotoWeb P2;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "3")]
            public PhotoWeb P3;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "4")]
            public PhotoWeb P4;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "5")]
            public PhotoWeb P5;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "6")]
            public PhotoWeb P6;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "7")]
            public PhotoWeb P7;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "8")]
            public PhotoWeb P8;
            [DataMember(EmitDefaultValue = false, IsRequired = false, Name = "9")]
            public PhotoWeb P9;
        }

        /// <summary>
        /// One photo entry of the lookup answer; AddPhoto reads only img_preview_zoom.
        /// </summary>
        [DataContract]
        public class PhotoWeb
        {
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string ID;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string dateCreated;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string str_mandant;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string gtin;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string cc_gtin;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache_detail;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache_list;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache_info;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_preview;
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_preview_zoom;
        }

        #endregion
        #region VARIABLE/METHODE

        /// <summary>
        /// Factory: Temp selects IModeleNew, otherwise this class, with the same arguments passed
        /// on.
        /// </summary>
        static public Extracteur CreateIModele(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, string No_Param_Referencier, string No_Collection, string No_Marque, string No_Saison, List<string> ListMagasin, bool ForcerMonnaies, string No_Monnaies, bool Temp)
        {
            if (Temp)
                return new IModeleNew(IExtracteur, UserParams, OptionImp, No_Param_Referencier, No_Collection, No_Marque, No_Saison, ListMagasin, ForcerMonnaies, No_Monnaies);
            else
                return new IModele(IExtracteur, UserParams, OptionImp, No_Param_Referencier, No_Collection, No_Marque, No_Saison, ListMagasin, ForcerMonnaies, No_Monnaies);
        }

        /// <summary>
        /// Cache of country lookups keyed by the lowercased input text. The value holds the country
        /// number and the unaccented name returned by the query; misses are not stored.
        /// </summary>
        private readonly Dictionary<string, (long pays, string pays2)> _DicPays = new Dictionary<string, (long pays, string pays2)>();

        private List<string> _ListMagasin;
        /// <summary>
        /// Counter appended to generated grid names so two grids named in the same second still
        /// differ; GetNomGrille receives it by ref and increments it.
        /// </summary>
        private int _CptNomTaille;
        /// <summary>
        /// Caches passed to AutoCreateCollection and AutoLibelle; they live as long as this
        /// instance.
        /// </summary>
        private Dictionary<string, long?> _CacheCollection = new Dictionary<string, long?>();
        private Dictionary<string, string> _CacheCategorie1 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheCategorie2 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheCategorie3 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheCategorie4 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheNiveau1 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheNiveau2 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheNiveau3 = new Dictionary<string, string>();
        private Dictionary<string, string> _CacheNiveau4 = new Dictionary<string, string>();
        /// <summary>
        /// Models keyed by the cleunique built in Import. The key starts with the model code, then
        /// holds whatever _CalculNo adds for sub-family, brand and categories, then the store and
        /// level parts.
        /// </summary>
        private readonly Dictionary<string, StuctureModele> _DicListeModele = new Dictionary<string, StuctureModele>();
        /// <summary>
        /// Size grids keyed by clegrille. CreationModele reads _DicGrille[stModele.clegrille], so
        /// every model it saves must have passed through Import on this instance.
        /// </summary>
        private readonly Dictionary<string, StuctureGrille> _DicGrille = new Dictionary<string, StuctureGrille>();
        /// <summary>
        /// Label for new grids per size group. Enregistrement fills it from the grid with the most
        /// sizes in that group, and GetNomGrille reads it.
        /// </summary>
        private readonly Dictionary<string, string> _DiclibelleGrille = new Dictionary<string, string>();
        /// <summary>
        /// Mapping instructions keyed by supplier RFS text and passed to _CalculNo for the
        /// sub-family. The AutoRFS step adds a no_sous_famille field to an entry that has none.
        /// </summary>
        private Dictionary<string, InstInsertToUpdateMagic> _DicInstruction = new Dictionary<string, InstInsertToUpdateMagic>();
        /// <summary>
        /// Per size group, the grids loaded for compatibility scoring in GestionTaille. It is
        /// cleared after an existing grid is completed and after a new grid is created, so later
        /// models reload those grids with their new sizes.
        /// </summary>
        private Dictionary<string, List<MetierGrilleTaille>> DicGroupMetierGT = new Dictionary<string, List<MetierGrilleTaille>>();
        /// <summary>
        /// Builds the WHERE clause used by the AutoRFS lookup when RechercheModele is on.
        /// </summary>
        private readonly RModele _RModele;

        private string _No_Saison = "", _No_Marque = "", _Chemindetravail = "";

        public Dictionary<string, StuctureModele> DicListeModele => _DicListeModele;
        /// <summary>
        /// These wrap Open* fields that Import passes by ref to _CalculNo.
        /// </summary>
        public bool OpenSous_Famille { get => _OpenSous_Famille; set => _OpenSous_Famille = value; }
        public bool OpenCollection { get => _OpenCollection; set => _OpenCollection = value; }
        public bool OpenMagasin { get => _OpenMagasin; set => _OpenMagasin = value; }
        public bool OpenSaison { get => _OpenSaison; set => _OpenSaison = value; }
        public bool OpenMarque { get => _OpenMarque; set => _OpenMarque = value; }
        public bool OpenCategorie1 { get => _OpenCategorie1; set => _OpenCategorie1 = value; }
        public bool OpenCategorie2 { get => _OpenCategorie2; set => _OpenCategorie2 = value; }
        public bool OpenCategorie3 { get => _OpenCategorie3; set => _OpenCategorie3 = value; }
        public bool OpenCategorie4 { get => _OpenCategorie4; set => _OpenCategorie4 = value; }
        public bool OpenNiveau1 { get => _OpenNiveau1; set => _OpenNiveau1 = value; }
        public bool OpenNiveau2 { get => _OpenNiveau2; set => _OpenNiveau2 = value; }
        public bool OpenNiveau3 { get => _OpenNiveau3; set => _OpenNiveau3 = value; }
        public bool OpenNiveau4 { get => _OpenNiveau4; set => _OpenNiveau4 = value; }
        public string No_Param_Referencier => _No_Param_Referencier;

        /// <summary>
        /// Looks up a country by name with accents removed on both sides of the comparison. The
        /// first hit for a given input is cached, while a name that matches no row returns null and
        /// is queried again on the next call.
        /// </summary>
        private (long pays, string pays2)? _Pays(ContexteMetier ContexteMetier, string pays)
        {
            if (_DicPays.ContainsKey(pays)) return _DicPays[pays];
            // Single quotes are doubled before the name is embedded in the SQL text.
            ContexteMetier.SQLReader($"SELECT DISTINCT polaris_unaccent(pays), no_pays FROM pays WHERE polaris_unaccent(pays) = polaris_unaccent('{pays.Replace("'", "''")}') ", data =>
            {
                _DicPays.Add(pays, (data.DataReader.GetInt64(1), data.DataReader.GetString(0)));
            });
            if (_DicPays.ContainsKey(pays)) return _DicPays[pays];
            return null;
        }

        /// <summary>
        /// Keeps the per-run defaults (season, brand, store list) used when the matching columns
        /// are inactive, and prepares the working folder for downloaded photos. The folder name is
        /// appended to TmpPath with no separator, so TmpPath needs to end with one.
        /// </summary>
        public IModele(IExtracteur IExtracteur, IParamsValues UserParams, OptionImp OptionImp, string No_Param_Referencier, string No_Collection, string No_Marque, string No_Saison, List<string> ListMagasin, bool ForcerMonnaies, string No_Monnaies) : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, No_Collection, ForcerMonnaies, No_Monnaies)
        {
            _No_Saison = No_Saison;
            _ListMagasin = ListMagasin;
            _No_Marque = No_Marque;
            _RModele = new RModele(this, No_Marque);

            _Chemindetravail = IExtracteur.TmpPath + "import-photo";
            if (Directory.Exists(_Chemindetravail))
            {
                DirectoryInfo dirphoto = new DirectoryInfo(_Chemindetravail);
            }
            else
                Directory.CreateDirectory(_Chemindetravail);
        }

        public override TImp TypeImport => TImp.Modele;

        /// <summary>
        /// Parses one input line into _DicListeModele and _DicGrille. A missing model code or
        /// sub-family throws. A line whose store cannot be resolved in store mode returns before
        /// anything is stored.
        /// </summary>
        protected override void Import(ProgressTraitment Source, int Cpt, string Ligne)
        {
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);

            StuctureModele stModele = new StuctureModele();
            string cleunique = "";
            string cle = null;
            // Table metadata is fetched so each raw value can be passed to ALaBonneTaille together
            // with the DescriptionChamp of the column it will end up in.
            InfoTable InfoMagasin = _IExtracteur.InfoTables.ReturnObject("ref_magasin");
            InfoTable InfoCollection = _IExtracteur.InfoTables.ReturnObject("ref_collection");
            InfoTable InfoSaison = _IExtracteur.InfoTables.ReturnObject("ref_saison");
            InfoTable InfoRef_Sous_Famille = _IExtracteur.InfoTables.ReturnObject("ref_sous_famille");
            InfoTable InfoMarque = _IExtracteur.InfoTables.ReturnObject("ref_marque");

            InfoTable InfoCategorie1 = _IExtracteur.InfoTables.ReturnObject("ref_categorie1");
            InfoTable InfoCategorie2 = _IExtracteur.InfoTables.ReturnObject("ref_categorie2");
            InfoTable InfoCategorie3 = _IExtracteur.InfoTables.ReturnObject("ref_categorie3");
            InfoTable InfoCategorie4 = _IExtracteur.InfoTables.ReturnObject("ref_categorie4");

            InfoTable InfoModele = _IExtracteur.InfoTables.ReturnObject("modele");
            InfoTable InfoCritmod = _IExtracteur.InfoTables.ReturnObject("critmod");
            InfoTable InfoNiveau1 = _IExtracteur.InfoTables.ReturnObject("niveau1");
            InfoTable InfoNiveau2 = _IExtracteur.InfoTables.ReturnObject("niveau2");
            InfoTable InfoNiveau3 = _IExtracteur.InfoTables.ReturnObject("niveau3");
            InfoTable InfoNiveau4 = _IExtracteur.InfoTables.ReturnObject("niveau4");
            InfoTable InfoTaille = _IExtracteur.InfoTables.ReturnObject("libtaille");

            DescriptionChamp InfoMagasinCode_Magasin = InfoMagasin.Champs.ReturnObject("code_magasin");
            DescriptionChamp InfoCollectionCode_Collection = InfoCollection.Champs.ReturnObject("code_collection");
            DescriptionChamp InfoSaisonCode_Saison = InfoSaison.Champs.ReturnObject("code_saison");
            DescriptionChamp InfoRef_Sous_FamilleCode_Sous_Famille = InfoRef_Sous_Famille.Champs.ReturnObject("code_sous_famille");
            DescriptionChamp InfoMarqueCode_Marque = InfoMarque.Champs.ReturnObject("code_marque");
            DescriptionChamp InfoCategorie1Code_Categorie1 = InfoCategorie1.Champs.ReturnObject("code_categorie1");
            DescriptionChamp InfoCategorie2Code_Categorie2 = InfoCategorie2.Champs.ReturnObject("code_categorie2");
            DescriptionChamp InfoCategorie3Code_Categorie3 = InfoCategorie3.Champs.ReturnObject("code_categorie3");
            DescriptionChamp InfoCategorie4Code_Categorie4 = InfoCategorie4.Champs.ReturnObject("code_categorie4");
            DescriptionChamp InfoModeleCode_Modele = InfoModele.Champs.ReturnObject("code_modele");
            DescriptionChamp InfoModelegarantielegale = InfoModele.Champs.ReturnObject("garantielegale");
            DescriptionChamp InfoModelegarantiedure = InfoModele.Champs.ReturnObject("garantiedure");

            DescriptionChamp InfoModeleZonage = InfoModele.Champs.ReturnObject("zonage");
            DescriptionChamp InfoModeleLibelle = InfoModele.Champs.ReturnObject("libelle");
            DescriptionChamp InfoModelecodeDouane = InfoModele.Champs.ReturnObject("codedouane");
            DescriptionChamp InfoCritmodLibelle = InfoCritmod.Champs.ReturnObject("libelle");
            DescriptionChamp InfoCritmodTag = InfoCritmod.Champs.ReturnObject("tag");
            DescriptionChamp InfoCritmodZonage = InfoCritmod.Champs.ReturnObject("zonage");
            DescriptionChamp InfoNiveau1Libelle = InfoNiveau1.Champs.ReturnObject("libelle");
            DescriptionChamp InfoNiveau2Libelle = InfoNiveau2.Champs.ReturnObject("libelle");
            DescriptionChamp InfoNiveau3Libelle = InfoNiveau3.Champs.ReturnObject("libelle");
            DescriptionChamp InfoNiveau4Libelle = InfoNiveau4.Champs.ReturnObject("libelle");
            DescriptionChamp InfoTailleLibelle = InfoTaille.Champs.ReturnObject("libelle");

            // The barcode is the size key. When the primary code is empty, the secondary one takes
            // its place and is cleared so it is not stored twice. Example: Gencod "" and GencodBis
            // "123" give Code_Grille "123" and gencodBis "".
            string Code_Grille = Gencod(Ligne, false);
            string gencodBis = GencodBis(Ligne);
            if (Code_Grille == "")
            {
                Code_Grille = gencodBis;
                gencodBis = "";
            }
            // The model code column is mandatory; without it every line throws. The code starts
            // cleunique, so it is the first part of every model key.
            InfoChamp IModeleCode_Modele = _InfoImportation[ChampDImportation.Code_modele];
            if (IModeleCode_Modele.Actif)
            {
                stModele.Code_Modele = ALaBonneTaille(IModeleCode_Modele.Champ, InfoModeleCode_Modele);
                cleunique += stModele.Code_Modele;
            }
            else
                throw new UEG_Exception(16777319, LoadPack.Translate("Modèles"));

            // The RFS label joins the active label columns with ";". Example: "Shoes" and "Men"
            // give "Shoes;Men", and if only the second column is active the result starts with
            // ";". getLibelleGrilleRFS later applies its regex to this text.
            string RFS = "";
            InfoChamp IModelLibelleRFS = _InfoImportation[ChampDImportation.libelleRFS];
            if (IModelLibelleRFS.Actif)
                RFS = IModelLibelleRFS.Champ;

            InfoChamp IModelLibelleRFS2 = _InfoImportation[ChampDImportation.libelleRFS2];
            if (IModelLibelleRFS2.Actif)
                RFS += ";" + IModelLibelleRFS2.Champ;

            InfoChamp IModelLibelleRFS3 = _InfoImportation[ChampDImportation.libelleRFS3];
            if (IModelLibelleRFS3.Actif)
                RFS += ";" + IModelLibelleRFS3.Champ;

            InfoChamp IModelLibelleRFS4 = _InfoImportation[ChampDImportation.libelleRFS4];
            if (IModelLibelleRFS4.Actif)
                RFS += ";" + IModelLibelleRFS4.Champ;

            stModele.LibelleRFS = RFS;

            // With RFSPolaris on, the Groupe3 column is required. Its value is replaced by
            // GroupeRFS's result, optionally by what CreateClassification returns, and is then
            // resolved with _CalculNo. With the option off, the GroupeRFS text is resolved with
            // the mapping instructions passed in and may fall back to the AutoRFS lookup.
            if (_InfoImportation[OptionImportion.RFSPolaris].TBool == TBool.True)
            {
                InfoChamp IModelGroup3 = _InfoImportation[ChampDImportation.Groupe3]; // Libelle de groupe Polaris
                if (IModelGroup3.Actif)
                {
                    int gpolaris = 0;
                    // GroupeRFS returns the RFS text, sets gpolaris through ref and receives the
                    // column size of code_sous_famille.
                    string check = GroupeRFS(ref gpolaris, InfoRef_Sous_FamilleCode_Sous_Famille.Taille);
                    IModelGroup3.Champ = check;
                    if (_InfoImportation[OptionImportion.AutoCreateRFS].TBool == TBool.True)
                    {
                        IModelGroup3.Champ = MetierClassification.CreateClassification(ContexteMetier, _InfoImportation[OptionImportion.ChaineRFS].String, _InfoImportation[OptionImportion.ChaineLibelleRFS].String, IModelGroup3.Champ, RFS, _InfoImportation[OptionImportion.ConstructionLibelleRFS].String);
                    }
                    // RFS_Original is stored trimmed and lowercased because it becomes part of the
                    // grid key and the key of the RFS cache in Enregistrement.
                    stModele.RFS_Original = IModelGroup3.Champ.Trim().ToLower();
                    stModele.No_Sous_Famille = _CalculNo(Source, IModelGroup3.Champ, _ErrSous_Famille, _RSousFamilleNormal, ref _OpenSous_Famille, ref stModele.Sous_Famille, "ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref cleunique);
                }
                else
                    throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
            }
            else
            {
                int gpolaris = 0;
                string check = GroupeRFS(ref gpolaris, InfoRef_Sous_FamilleCode_Sous_Famille.Taille);
                stModele.RFS_Original = check.Trim().ToLower();
                // An empty RFS text is accepted only when GroupeRFS left gpolaris at 0; otherwise
                // the line throws as a missing sub-family.
                if (check != "")
                {
                    stModele.No_Sous_Famille = _CalculNo(Source, check, _ErrSous_Famille, _RSousFamille, ref _OpenSous_Famille, ref stModele.Sous_Famille, "ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref cleunique, _DicInstruction);
                    // AutoRFS: when the RFS text did not resolve, a sub-family already used by
                    // matching articles is looked up. The search matches on model fields when
                    // RechercheModele is on, otherwise on the line's barcode with the configured
                    // code condition.
                    if (_InfoImportation[OptionImportion.AutoRFS].TBool == TBool.True && (stModele.No_Sous_Famille == "" || stModele.No_Sous_Famille == "%nil%"))
                    {
                        string query;
                        if (_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True)
                        {
                            string where = "";
                            query = string.Format("SELECT distinct m.no_sous_famille FROM article AS a LEFT JOIN critmod AS cm ON(cm.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele) LEFT JOIN libtaille AS lt ON(lt.no_libtaille = a.no_libtaille) LEFT JOIN niveau1 AS n1 ON(cm.no_niveau1 = n1.no_niveau1) LEFT JOIN niveau2 AS n2 ON(cm.no_niveau2 = n2.no_niveau2) LEFT JOIN niveau3 AS n3 ON(cm.no_niveau3 = n3.no_niveau3) LEFT JOIN niveau4 AS n4 ON(cm.no_niveau4 = n4.no_niveau4) WHERE {0}", _RModele.RetourWhere(Source, Cpt, Ligne, ref where, true));
                        }
                        else
                            query = string.Format("SELECT distinct m.no_sous_famille FROM code AS c LEFT JOIN critcode AS cc ON(cc.no_code = c.no_code) LEFT JOIN article AS a ON(a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille ) LEFT JOIN critmod AS cm ON(cm.no_critmod = cc.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele) WHERE c.code = '{0}' AND {1}", Code_Grille.Replace("'", "''"), ConditionCode.RetourWhereArticle("c"));

                        string no_sous_famille = "";
                        // The callback loops over all rows and keeps the last value read;
                        // CancelCheck is called on each row.
                        SQLDirectReader selectRFS = new SQLDirectReader(_IExtracteur.SqlConnection, query);
                        selectRFS.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                no_sous_famille = SqlDataResult.DataReader.GetString(0);
                            }
                        };
                        selectRFS.Execute(Source);

                        // A found number is recorded only on the mapping instruction for this RFS
                        // text, not on stModele. An instruction that already carries a different
                        // number only raises a warning and is never overwritten.
                        if (no_sous_famille != "" && no_sous_famille != "16384" && _DicInstruction.ContainsKey(check))
                        {
                            Field field = _DicInstruction[check].Fields.ReturnObject("no_sous_famille");
                            if (field != null)
                            {
                                if (field.Value?.ToString() != no_sous_famille)
                                {
                                    _IExtracteur.Warning($"AutoMappage différent pour Rfs : {check}");
                                }
                            }
                            else
                            {
                                _DicInstruction[check].Fields.Add(new Field("no_sous_famille", no_sous_famille));
                                _IExtracteur.Message($"AutoMappage Rfs : {check}");
                            }
                        }
                    }
                }
                else if (gpolaris != 0)
                    throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
            }

            // Brand comes from the column when it is mapped; otherwise the brand given to the
            // constructor is used as is.
            InfoChamp IModeleMarque = _InfoImportation[ChampDImportation.Marque];
            if (IModeleMarque.Actif)
            {
                stModele.No_Marque = _CalculNo(Source, ALaBonneTaille(IModeleMarque.Champ, InfoMarqueCode_Marque), _ErrMarque, _RMarque, ref _OpenMarque, ref stModele.Marque, "ref_marque", "code_marque", LoadPack.Translate("Le code marque ({0}) n'est pas défini"), ref cleunique);
            }
            else
                stModele.No_Marque = _No_Marque;

            // Collection: with CreationCollection on, a non-null number from AutoCreateCollection
            // is used directly and the code lookup is skipped. Collection and season pass the
            // local cle instead of cleunique, so they never add anything to the model key.
            InfoChamp IModeleCollection = _InfoImportation[ChampDImportation.Collection];
            if (IModeleCollection.Actif)
            {
                bool trc = true;
                if (_InfoImportation[OptionImportion.CreationCollection].TBool == TBool.True)
                {
                    long? crc = MetierCollection.AutoCreateCollection(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleCollection].String, IModeleCollection.Champ, _InfoImportation[OptionImportion.ConstructionCollectionDateDebut].String, _CacheCollection);
                    if (crc != null)
                    {
                        stModele.No_Collection = crc?.ToString();
                        trc = false;
                    }
                }
                if (trc)
                    stModele.No_Collection = _CalculNo(Source, ALaBonneTaille(IModeleCollection.Champ, InfoCollectionCode_Collection), _ErrCollection, _RCollection, ref _OpenCollection, ref stModele.Collection, "ref_collection", "code_collection", LoadPack.Translate("Le code collection ({0}) n'est pas défini"), ref cle);
            }
            else
                stModele.No_Collection = _No_Collection;

            InfoChamp IModeleSaison = _InfoImportation[ChampDImportation.Saison];
            if (IModeleSaison.Actif)
                stModele.No_Saison = _CalculNo(Source, ALaBonneTaille(IModeleSaison.Champ, InfoSaisonCode_Saison), _ErrSaison, _RSaison, ref _OpenSaison, ref stModele.Saison, "ref_saison", "code_saison", LoadPack.Translate("Le code saison ({0}) n'est pas défini"), ref cle);
            else
                stModele.No_Saison = _No_Saison;

            // An inactive or empty category becomes "16384" at once, with no lookup. With the
            // creation option on, the raw value is first replaced by AutoLibelle's result when
            // that is non-null. Categories 2 to 4 repeat this pattern.
            InfoChamp IModeleCategorie1 = _InfoImportation[ChampDImportation.Categorie1];
            if (IModeleCategorie1.Actif && IModeleCategorie1.Champ != "")
            {
                if (_InfoImportation[OptionImportion.CreationCategorie1].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleCategorie1].String, IModeleCategorie1.Champ, _InfoImportation[OptionImportion.Constructioncategorie1DateDebut].String, _CacheCategorie1);
                    if (str != null)
                        IModeleCategorie1.Champ = str?.ToString();
                }
                stModele.No_Categorie1 = _CalculNo(Source, ALaBonneTaille(IModeleCategorie1.Champ, InfoCategorie1Code_Categorie1), _ErrCategorie1, _RCat1, ref _OpenCategorie1, ref stModele.Categorie1, "ref_categorie1", "code_categorie1", LoadPack.Translate("Le code categorie1 ({0}) n'est pas défini"), ref cleunique);
            }
            else
                stModele.No_Categorie1 = "16384";

            InfoChamp IModeleCategorie2 = _InfoImportation[ChampDImportation.Categorie2];
            if (IModeleCategorie2.Actif && IModeleCategorie2.Champ != "")
            {
                if (_InfoImportation[OptionImportion.CreationCategorie2].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleCategorie2].String, IModeleCategorie2.Champ, _InfoImportation[OptionImportion.Constructioncategorie2DateDebut].String, _CacheCategorie2);
                    if (str != null)
                        IModeleCategorie2.Champ = str?.ToString();
                }
                stModele.No_Categorie2 = _CalculNo(Source, ALaBonneTaille(IModeleCategorie2.Champ, InfoCategorie2Code_Categorie2), _ErrCategorie2, _RCat2, ref _OpenCategorie2, ref stModele.Categorie2, "ref_categorie2", "code_categorie2", LoadPack.Translate("Le code categorie2 ({0}) n'est pas défini"), ref cleunique);
            }
            else
                stModele.No_Categorie2 = "16384";

            InfoChamp IModeleCategorie3 = _InfoImportation[ChampDImportation.Categorie3];
            if (IModeleCategorie3.Actif && IModeleCategorie3.Champ != "")
            {
                if (_InfoImportation[OptionImportion.CreationCategorie3].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleCategorie3].String, IModeleCategorie3.Champ, _InfoImportation[OptionImportion.Constructioncategorie3DateDebut].String, _CacheCategorie3);
                    if (str != null)
                        IModeleCategorie3.Champ = str?.ToString();
                }
                stModele.No_Categorie3 = _CalculNo(Source, ALaBonneTaille(IModeleCategorie3.Champ, InfoCategorie3Code_Categorie3), _ErrCategorie3, _RCat3, ref _OpenCategorie3, ref stModele.Categorie3, "ref_categorie3", "code_categorie3", LoadPack.Translate("Le code categorie3 ({0}) n'est pas défini"), ref cleunique);
            }
            else
                stModele.No_Categorie3 = "16384";

            InfoChamp IModeleCategorie4 = _InfoImportation[ChampDImportation.Categorie4];
            if (IModeleCategorie4.Actif && IModeleCategorie4.Champ != "")
            {
                if (_InfoImportation[OptionImportion.CreationCategorie4].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleCategorie4].String, IModeleCategorie4.Champ, _InfoImportation[OptionImportion.Constructioncategorie4DateDebut].String, _CacheCategorie4);
                    if (str != null)
                        IModeleCategorie4.Champ = str?.ToString();
                }
                stModele.No_Categorie4 = _CalculNo(Source, ALaBonneTaille(IModeleCategorie4.Champ, InfoCategorie4Code_Categorie4), _ErrCategorie4, _RCat4, ref _OpenCategorie4, ref stModele.Categorie4, "ref_categorie4", "code_categorie4", LoadPack.Translate("Le code categorie4 ({0}) n'est pas défini"), ref cleunique);
            }
            else
                stModele.No_Categorie4 = "16384";

            // Store: with MagasinPolaris off, the store is resolved with _CalculNo; otherwise
            // NoMagasin must return a non-empty number or the line is abandoned. The store number
            // is appended to cleunique, so the same model in two stores gives two entries.
            InfoChamp IModelMagasin = _InfoImportation[ChampDImportation.Magasin];
            if (IModelMagasin.Actif)
            {
                if (_InfoImportation[OptionImportion.MagasinPolaris].TBool == 0)
                    stModele.No_Magasin = _CalculNo(Source, ALaBonneTaille(IModelMagasin.Champ, InfoMagasinCode_Magasin), _ErrMagasin, _RMagasin, ref _OpenMagasin, ref stModele.Magasin, "ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref cleunique);
                else
                {
                    stModele.No_Magasin = NoMagasin(Source, ALaBonneTaille(IModelMagasin.Champ, InfoMagasinCode_Magasin));
                    if (stModele.No_Magasin == "")
                        return;
                }
                cleunique += "-" + stModele.No_Magasin;
            }

            InfoChamp IModeleLibelle = _InfoImportation[ChampDImportation.LibModele];
            if (IModeleLibelle.Actif)
            {
                // The same chain (split on spaces, SansChaineVide, ALaBonneTaille) is used for the
                // label, customs code, both warranty fields and the criterion label.
                stModele.LibelleModele = ALaBonneTaille(FormatString.SansChaineVide(IModeleLibelle.Champ.Split(' ')), InfoModeleLibelle);
            }

            InfoChamp IModeleCodeDouane = _InfoImportation[ChampDImportation.CodeDouane];
            if (IModeleCodeDouane.Actif)
            {
                stModele.CodeDouane = ALaBonneTaille(FormatString.SansChaineVide(IModeleCodeDouane.Champ.Split(' ')), InfoModelecodeDouane);
            }

            InfoChamp iModelegarantielegale = _InfoImportation[ChampDImportation.garantielegale];
            if (iModelegarantielegale.Actif)
            {
                stModele.garantielegale = ALaBonneTaille(FormatString.SansChaineVide(iModelegarantielegale.Champ.Split(' ')), InfoModelegarantielegale);
            }

            InfoChamp iModelegarantiedure = _InfoImportation[ChampDImportation.garantiedure];
            if (iModelegarantiedure.Actif)
            {
                stModele.garantiedure = ALaBonneTaille(FormatString.SansChaineVide(iModelegarantiedure.Champ.Split(' ')), InfoModelegarantiedure);
            }

            // The country name is lowercased before the cached lookup. An unknown name leaves
            // NoPays null and Pays empty instead of failing the line.
            InfoChamp IModelPaysOrigine = _InfoImportation[ChampDImportation.PaysOrigine];
            if (IModelPaysOrigine.Actif)
            {
                var pays = _Pays(ContexteMetier, IModelPaysOrigine.Champ.ToLower());
                if (pays == null)
                {
                    stModele.NoPays = null;
                    stModele.Pays = "";
                }
                else
                {
                    stModele.NoPays = pays.Value.pays;
                    stModele.Pays = pays.Value.pays2;
                }
            }

            InfoChamp IModelLibelleCritere = _InfoImportation[ChampDImportation.LibCrit];
            if (IModelLibelleCritere.Actif)
            {
                stModele.LibelleCritere = ALaBonneTaille(FormatString.SansChaineVide(IModelLibelleCritere.Champ.Split(' ')), InfoCritmodLibelle);
            }

            // Zoning values and the tag go through ALaBonneTaille without the space-splitting
            // step.
            InfoChamp IModelZoneModele = _InfoImportation[ChampDImportation.ZoneModele];
            if (IModelZoneModele.Actif)
            {
                stModele.ZoneModele = ALaBonneTaille(IModelZoneModele.Champ, InfoModeleZonage);
            }

            InfoChamp IModelZoneCritmod = _InfoImportation[ChampDImportation.ZoneCritmod];
            if (IModelZoneCritmod.Actif)
            {
                stModele.ZoneCritmod = ALaBonneTaille(IModelZoneCritmod.Champ, InfoCritmodZonage);
            }

            InfoChamp IModelTag = _InfoImportation[ChampDImportation.TagCritMod];
            if (IModelTag.Actif)
            {
                stModele.TagCritere = ALaBonneTaille(IModelTag.Champ, InfoCritmodTag);
            }

            // Levels: with CodeNiv1 off, the raw label is kept and appended to cleunique even when
            // empty, so two lines differing only by a level label are separate models. With it on,
            // a non-empty value is resolved as a code with _CalculNo, and an empty one leaves N1
            // unchanged. Levels 2 to 4 follow the same pattern.
            InfoChamp IModelNiveau1 = _InfoImportation[ChampDImportation.Niveau1];
            if (IModelNiveau1.Actif)
            {
                if (_InfoImportation[OptionImportion.CreationNiveau1].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleNiveau1].String, IModelNiveau1.Champ, _InfoImportation[OptionImportion.ConstructionNiveau1DateDebut].String, _CacheNiveau1);
                    if (str != null)
                        IModelNiveau1.Champ = str?.ToString();
                }
                if (_InfoImportation[OptionImportion.CodeNiv1].TBool == 0)
                {
                    stModele.N1 = ALaBonneTaille(IModelNiveau1.Champ, InfoNiveau1Libelle);
                    cleunique += "-" + stModele.N1;
                }
                else
                if (IModelNiveau1.Champ != "")
                    stModele.N1 = _CalculNo(Source, ALaBonneTaille(IModelNiveau1.Champ, InfoNiveau1Libelle), _ErrNiveau1, _RNiv1, ref _OpenNiveau1, ref stModele.N1, "ref_niveau1", "code_niveau1", LoadPack.Translate("Le code niveau1 ({0}) n'est pas défini"), ref cleunique);
            }

            InfoChamp IModelNiveau2 = _InfoImportation[ChampDImportation.Niveau2];
            if (IModelNiveau2.Actif)
            {
                if (_InfoImportation[OptionImportion.CreationNiveau2].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleNiveau2].String, IModelNiveau2.Champ, _InfoImportation[OptionImportion.ConstructionNiveau2DateDebut].String, _CacheNiveau2);
                    if (str != null)
                        IModelNiveau2.Champ = str?.ToString();
                }
                if (_InfoImportation[OptionImportion.CodeNiv2].TBool == 0)
                {
                    stModele.N2 = ALaBonneTaille(IModelNiveau2.Champ, InfoNiveau2Libelle);
                    cleunique += "-" + stModele.N2;
                }
                else
                if (IModelNiveau2.Champ != "")
                    stModele.N2 = _CalculNo(Source, ALaBonneTaille(IModelNiveau2.Champ, InfoNiveau2Libelle), _ErrNiveau2, _RNiv2, ref _OpenNiveau2, ref stModele.N2, "ref_niveau2", "code_niveau2", LoadPack.Translate("Le code niveau2 ({0}) n'est pas défini"), ref cleunique);
            }

            InfoChamp IModelNiveau3 = _InfoImportation[ChampDImportation.Niveau3];
            if (IModelNiveau3.Actif)
            {
                if (_InfoImportation[OptionImportion.CreationNiveau3].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleNiveau3].String, IModelNiveau3.Champ, _InfoImportation[OptionImportion.ConstructionNiveau3DateDebut].String, _CacheNiveau3);
                    if (str != null)
                        IModelNiveau3.Champ = str?.ToString();
                }
                if (_InfoImportation[OptionImportion.CodeNiv3].TBool == 0)
                {
                    stModele.N3 = ALaBonneTaille(IModelNiveau3.Champ, InfoNiveau3Libelle);
                    cleunique += "-" + stModele.N3;
                }
                else
                if (IModelNiveau3.Champ != "")
                    stModele.N3 = _CalculNo(Source, ALaBonneTaille(IModelNiveau3.Champ, InfoNiveau3Libelle), _ErrNiveau3, _RNiv3, ref _OpenNiveau3, ref stModele.N3, "ref_niveau3", "code_niveau3", LoadPack.Translate("Le code niveau3 ({0}) n'est pas défini"), ref cleunique);
            }

            InfoChamp IModelNiveau4 = _InfoImportation[ChampDImportation.Niveau4];
            if (IModelNiveau4.Actif)
            {
                if (_InfoImportation[OptionImportion.CreationNiveau4].TBool == TBool.True)
                {
                    string str = MetierCategorie.AutoLibelle(ContexteMetier, _InfoImportation[OptionImportion.ConstructionLibelleNiveau4].String, IModelNiveau4.Champ, _InfoImportation[OptionImportion.ConstructionNiveau4DateDebut].String, _CacheNiveau4);
                    if (str != null)
                        IModelNiveau4.Champ = str?.ToString();
                }
                if (_InfoImportation[OptionImportion.CodeNiv4].TBool == 0)
                {
                    stModele.N4 = ALaBonneTaille(IModelNiveau4.Champ, InfoNiveau4Libelle);
                    cleunique += "-" + stModele.N4;
                }
                else
                if (IModelNiveau4.Champ != "")
                    stModele.N4 = _CalculNo(Source, ALaBonneTaille(IModelNiveau4.Champ, InfoNiveau4Libelle), _ErrNiveau4, _RNiv4, ref _OpenNiveau4, ref stModele.N4, "ref_niveau4", "code_niveau4", LoadPack.Translate("Le code niveau4 ({0}) n'est pas défini"), ref cleunique);
            }

            // Packing grid name, bulk flag, index, weight and dimensions are kept as raw text;
            // CreationModele and _ControleModification convert and compare them.
            InfoChamp IModelNomGrille = _InfoImportation[ChampDImportation.NomGrille];
            if (IModelNomGrille.Actif)
            {
                stModele.NomGrilleColis = IModelNomGrille.Champ;
            }

            InfoChamp IModelVrac = _InfoImportation[ChampDImportation.Vrac];
            if (IModelVrac.Actif)
            {
                stModele.Vrac = IModelVrac.ChampBool;
            }

            InfoChamp IModelIndices = _InfoImportation[ChampDImportation.Indice];
            if (IModelIndices.Actif)
            {
                stModele.Indices = IModelIndices.Champ;
            }

            InfoChamp IModelPoids = _InfoImportation[ChampDImportation.Poids];
            if (IModelPoids.Actif)
            {
                stModele.Poids = IModelPoids.Champ;
            }

            InfoChamp IModelLargeur = _InfoImportation[ChampDImportation.Largeur];
            if (IModelLargeur.Actif)
            {
                stModele.Largeurs = IModelLargeur.Champ;
            }

            InfoChamp IModelHauteur = _InfoImportation[ChampDImportation.Hauteur];
            if (IModelHauteur.Actif)
            {
                stModele.Hauteurs = IModelHauteur.Champ;
            }

            InfoChamp IModelLongueur = _InfoImportation[ChampDImportation.Longueur];
            if (IModelLongueur.Actif)
            {
                stModele.Longueurs = IModelLongueur.Champ;
            }
            InfoChamp IModelEcotaxe = _InfoImportation[ChampDImportation.ecotaxe];
            if (IModelEcotaxe.Actif)
            {
                stModele.Ecotaxe = IModelEcotaxe.ChampNumeric;
            }
            InfoChamp IMCodeRef = _InfoImportation[ChampDImportation.MCodeRef];
            if (IMCodeRef.Actif)
            {
                stModele.MCodeRef = IMCodeRef.ChampInt;
            }
            InfoChamp ICCodeRef = _InfoImportation[ChampDImportation.CCodeRef];
            if (ICCodeRef.Actif)
            {
                stModele.CCodeRef = ICCodeRef.ChampInt;
            }

            // TypeDePrix on means amounts arrive in hundredths, so an ecotax of 250 becomes 2.50.
            // The same division is applied to the size prices further down.
            if (((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee) == TBool.True)
                stModele.Ecotaxe /= 100;

            // 40 criterion properties. Each needs a ChampDImportation member named
            // CritPropriete1..CritPropriete40, or Enum.Parse throws. The type read from user
            // parameter "ParamsCritTypePropriete{n}" chooses the conversion, and inactive columns
            // leave null in the array.
            stModele.ProprieteCritmod = new string[40];
            for (int prop = 1; prop <= 40; ++prop)
            {
                DescriptionChamp InfoProp = InfoCritmod.Champs.ReturnObject("propriete" + prop.ToString());
                InfoChamp CritProp = _InfoImportation[(ChampDImportation)Enum.Parse(typeof(ChampDImportation), "CritPropriete" + prop.ToString())];
                if (CritProp.Actif)
                {
                    const bool isModele = false;
                    TypePropriete param = (TypePropriete)ContexteMetier.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + prop.ToString());
                    string formulePropriete = ContexteMetier.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + prop.ToString());
                    switch (param)
                    {
                        // Numeric properties are normalised to invariant "n2". Example with a
                        // current culture using "," as decimal and " " as group separator: "1
                        // 234.5" loses the group separator, "." becomes ",", Convert gives 1234.5,
                        // and the stored text is "1,234.50". Non-numeric input stores "".
                        case TypePropriete.NUMERIQUE:
                            {
                                String decimalString = CritProp.ChampBrut;
                                stModele.ProprieteCritmod[prop - 1] = "";
                                if (decimalString != null && decimalString != "" && FormatString.IsNumeric(decimalString))
                                {
                                    decimalString = decimalString.Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
                                    decimalString = decimalString.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
                                    stModele.ProprieteCritmod[prop - 1] = Convert.ToDecimal(decimalString).ToString("n2", NumberFormatInfo.InvariantInfo);
                                }
                            }
                            break;
                        case TypePropriete.DATE:
                            // Dates go through DeFormatDate with the configured date layout and
                            // are kept as yyyy-MM-dd text.
                            stModele.ProprieteCritmod[prop - 1] = DeFormatDate(CritProp.ChampBrut, OptionImportion.TypeDate).ToString("yyyy-MM-dd");
                            break;
                        default:
                            stModele.ProprieteCritmod[prop - 1] = ALaBonneTaille(FormatString.SansChaineVide(CritProp.ChampBrut.Split(' ')), InfoProp);
                            break;
                    }

                }
            }

            // Same handling for the 60 model properties, using ModPropriete1..60 and the
            // "ParamsMod..." parameters.
            stModele.ProprieteModele = new string[60];
            for (int prop = 1; prop <= 60; ++prop)
            {
                DescriptionChamp InfoProp = InfoModele.Champs.ReturnObject("propriete" + prop.ToString());
                InfoChamp ModProp = _InfoImportation[(ChampDImportation)Enum.Parse(typeof(ChampDImportation), "ModPropriete" + prop.ToString())];
                if (ModProp.Actif)
                {
                    const bool isModele = true;
                    TypePropriete param = (TypePropriete)ContexteMetier.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + prop.ToString());
                    string formulePropriete = ContexteMetier.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + prop.ToString());
                    switch (param)
                    {
                        case TypePropriete.NUMERIQUE:
                            {
                                String decimalString = ModProp.ChampBrut;
                                stModele.ProprieteModele[prop - 1] = "";
                                if (decimalString != null && decimalString != "" && FormatString.IsNumeric(decimalString))
                                {
                                    decimalString = decimalString.Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
                                    decimalString = decimalString.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
                                    stModele.ProprieteModele[prop - 1] = Convert.ToDecimal(decimalString).ToString("n2", NumberFormatInfo.InvariantInfo);
                                }
                            }
                            break;
                        case TypePropriete.DATE:
                            stModele.ProprieteModele[prop - 1] = DeFormatDate(ModProp.ChampBrut, OptionImportion.TypeDate).ToString("yyyy-MM-dd");
                            break;
                        default:
                            stModele.ProprieteModele[prop - 1] = ALaBonneTaille(FormatString.SansChaineVide(ModProp.ChampBrut.Split(' ')), InfoProp);
                            break;
                    }

                }

            }

            // The raw photo column may hold several names; _CalculPhoto splits it with the
            // configured separator.
            InfoChamp IModelPhoto = _InfoImportation[ChampDImportation.Photo];
            if (IModelPhoto.Actif)
            {
                stModele.CheminDeLaPhoto = IModelPhoto.Champ;
            }

            // Only the first line for a key creates the model. Later lines switch stModele to the
            // stored entry, so their model-level values are dropped and they add only sizes and
            // prices.
            if (!_DicListeModele.ContainsKey(cleunique))
            {
                _DicListeModele.Add(cleunique, stModele);
            }
            else
                stModele = _DicListeModele[cleunique];

            /* GESTION DES GRILLES */
            string cleunique1 = stModele.Code_Modele.Replace("'", "''");
            if (_InfoImportation[OptionImportion.CrontroleMarque].TBool == 0)
                cleunique1 += "-" + stModele.Marque;
            if (_InfoImportation[OptionImportion.CrontroleCat1].TBool == 0)
                cleunique1 += "-" + stModele.Categorie1;
            if (_InfoImportation[OptionImportion.CrontroleCat2].TBool == 0)
                cleunique1 += "-" + stModele.Categorie2;
            if (_InfoImportation[OptionImportion.CrontroleCat3].TBool == 0)
                cleunique1 += "-" + stModele.Categorie3;
            if (_InfoImportation[OptionImportion.CrontroleCat4].TBool == 0)
                cleunique1 += "-" + stModele.Categorie4;
            if (_InfoImportation[OptionImportion.CrontroleRFS].TBool == 0)
                cleunique1 += "-" + stModele.RFS_Original;
            stModele.clegrille = cleunique1 = cleunique1.ToLower();

            // The first line for a grid key creates the entry with the RFS data and, when
            // _AModifier accepts the sub-family number, that number as no_rfs. Later lines only
            // raise Count.
            if (!_DicGrille.ContainsKey(cleunique1))
            {
                _DicGrille.Add(cleunique1, new StuctureGrille());
                _DicGrille[cleunique1].clegrille = cleunique1;
                _DicGrille[cleunique1].RFS_Original = stModele.RFS_Original;
                _DicGrille[cleunique1].LibelleRFS = stModele.LibelleRFS;

                _DicGrille[cleunique1].Count = 1;
                if (_AModifier(stModele.No_Sous_Famille))
                    _DicGrille[cleunique1].no_rfs = Convert.ToInt64(stModele.No_Sous_Famille);
            }
            else
                _DicGrille[cleunique1].Count++;

            /* GESTION DES TAILLES */
            string cleunique2 = Code_Grille;

            // Size label: with CodeTaille off, the label is used as text. With it on, "grid-size"
            // (when a grid column is mapped) or the size alone is resolved as a size code. A size
            // that stays empty becomes the translated "tu" label.
            Arrondi arrondi = GetArrondi();
            structureTaille sttaille = new structureTaille();
            InfoChamp ITailleLibelle = _InfoImportation[ChampDImportation.Taille];
            if (ITailleLibelle.Actif)
            {
                string cleunique3 = "";
                if (_InfoImportation[OptionImportion.CodeTaille].TBool == 0)
                    sttaille.Taille = ALaBonneTaille(ITailleLibelle.Champ, InfoTailleLibelle);
                else if (ITailleLibelle.Champ != "")
                {
                    string taille = "";
                    InfoChamp IModeleCode_Grille = _InfoImportation[ChampDImportation.Code_Grille];
                    if (IModeleCode_Grille.Actif)
                    {
                        taille = IModeleCode_Grille.Champ + "-" + ITailleLibelle.Champ;
                    }
                    else
                        taille = ITailleLibelle.Champ;
                    // cleunique3 is a throwaway key, so size codes never affect the model or grid
                    // key.
                    sttaille.Taille = _CalculNo(Source, ALaBonneTaille(taille, InfoTailleLibelle), _ErrTaille, _RTaille, ref _OpenTaille, ref sttaille.Taille, "ref_taille", "code_taille", LoadPack.Translate("Le code taille ({0}) n'est pas défini"), ref cleunique3);
                }
                if (sttaille.Taille == "" || sttaille.Taille == null)
                    sttaille.Taille = ALaBonneTaille(LoadPack.Translate("tu"), InfoTailleLibelle);
            }
            else
                sttaille.Taille = ALaBonneTaille(LoadPack.Translate("tu"), InfoTailleLibelle);

            InfoChamp ITailleLibelleFour = _InfoImportation[ChampDImportation.Libellefour];
            if (ITailleLibelleFour.Actif)
                sttaille.TailleFour = ALaBonneTaille(ITailleLibelleFour.Champ, InfoTailleLibelle);

            // Without a barcode column and with RechercheModele on, sizes are keyed by their label
            // instead of by barcode.
            if (!_InfoImportation[ChampDImportation.Gencod].Actif && _InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True)
                cleunique2 = sttaille.Taille;

            // A line with no key adds nothing to Tailles, although it has already been counted on
            // the grid.
            if (cleunique2 != "")
            {
                // A new key registers its size label in the grid and reads every price column. A
                // failing numeric conversion sets that price to 0 and logs the model code.
                if (!stModele.Tailles.ContainsKey(cleunique2))
                {
                    _DicGrille[cleunique1].AddTaille(sttaille.Taille);
                    sttaille.Gencod = Code_Grille;
                    sttaille.GencodBis = gencodBis;
                    InfoChamp IPx = _InfoImportation[ChampDImportation.PA];
                    if (IPx.Actif)
                    {
                        try
                        {
                            sttaille.PCF = IPx.ChampNumeric;
                        }
                        catch
                        {
                            sttaille.PCF = 0;
                            MessageErr(LoadPack.StringFormat("Pas de prix d'achats catalogue pour le modèle : {0}", stModele.Code_Modele));
                        }
                    }
                    // Without a real purchase price column, PA_Reel copies the catalogue price and
                    // is divided by 100 together with it.
                    IPx = _InfoImportation[ChampDImportation.PA_Reel];
                    if (IPx.Actif)
                    {
                        try
                        {
                            sttaille.PA_Reel = IPx.ChampNumeric;
                        }
                        catch
                        {
                            sttaille.PA_Reel = 0;
                            MessageErr(LoadPack.StringFormat("Pas de prix d'achats réel pour le modèle : {0}", stModele.Code_Modele));
                        }
                    }
                    else
                        sttaille.PA_Reel = sttaille.PCF;

                    IPx = _InfoImportation[ChampDImportation.PV];
                    if (IPx.Actif)
                    {
                        try
                        {
                            sttaille.Pv = IPx.ChampNumeric;
                        }
                        catch
                        {
                            sttaille.Pv = 0;
                            MessageErr(LoadPack.StringFormat("Pas de prix de ventes pour le modèle : {0}", stModele.Code_Modele));
                        }
                    }
                    IPx = _InfoImportation[ChampDImportation.PVHT];
                    if (IPx.Actif)
                    {
                        try
                        {
                            sttaille.PvHT = IPx.ChampNumeric;
                        }
                        catch
                        {
                            sttaille.PvHT = 0;
                            MessageErr(LoadPack.StringFormat("Pas de prix de ventes HT pour le modèle : {0}", stModele.Code_Modele));
                        }
                    }
                    // The hundredths division runs before GetPV, so rounding applies to the final
                    // currency amount.
                    if (((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee) == TBool.True)
                    {
                        sttaille.PCF /= 100;
                        sttaille.PA_Reel /= 100;
                        sttaille.Pv /= 100;
                        sttaille.PvHT /= 100;
                    }
                    // GetPV applies the configured Arrondi to each sale price.
                    sttaille.Pv = GetPV(sttaille.Pv, arrondi);
                    sttaille.PvHT = GetPV(sttaille.PvHT, arrondi);
                    // A missing sale price is taken from the other one. Example: Pv 0 and PvHT
                    // 12.50 give Pv = PvHT = 12.50. When both are 0 both stay 0, and
                    // CreationModele warns if it creates an article with them.
                    if (sttaille.Pv == decimal.Zero && sttaille.PvHT != decimal.Zero)
                        sttaille.Pv = sttaille.PvHT;
                    else if (sttaille.PvHT == decimal.Zero && sttaille.Pv != decimal.Zero)
                        sttaille.PvHT = sttaille.Pv;

                    // An unparsable stock alert value becomes 0 without a message.
                    IPx = _InfoImportation[ChampDImportation.StockAlert];
                    if (IPx.Actif)
                    {
                        try
                        {
                            sttaille.StockA = IPx.ChampInt;
                        }
                        catch
                        {
                            sttaille.StockA = 0;
                        }
                    }

                    InfoChamp IDispo = _InfoImportation[ChampDImportation.TypeDispo];
                    InfoChamp IStockFournisseur = _InfoImportation[ChampDImportation.StockFounisseur];
                    InfoChamp IDateDispo = _InfoImportation[ChampDImportation.DateDispo];
                    InfoChamp IDispoPack = _InfoImportation[ChampDImportation.TypeDispoPack];
                    InfoChamp IdateDispoPack = _InfoImportation[ChampDImportation.DateDispoPack];
                    InfoChamp IDateMEP = _InfoImportation[ChampDImportation.DateMEP];

                    // Bulk flag and availability types fall back to true and Indeterminee when
                    // their columns are off.
                    if (_InfoImportation[ChampDImportation.VracTaille].Actif)
                        sttaille.VracTaille = _InfoImportation[ChampDImportation.VracTaille].ChampBool;
                    else
                        sttaille.VracTaille = true;

                    if (IDispo.Actif)
                        sttaille.TypeDispo = (MetierDisponibilite.TypeDispo)IDispo.ChampInt;
                    else
                        sttaille.TypeDispo = MetierDisponibilite.TypeDispo.Indeterminee;

                    if (IDispoPack.Actif)
                        sttaille.TypeDispoPack = (MetierDisponibilite.TypeDispo)IDispoPack.ChampInt;
                    else
                        sttaille.TypeDispoPack = MetierDisponibilite.TypeDispo.Indeterminee;

                    if (IStockFournisseur.Actif)
                        sttaille.StockFourn = IStockFournisseur.ChampInt;

                    // Dates are parsed only when the column is active and the cell non-empty;
                    // otherwise the nullable stays null.
                    if (IDateDispo.Actif && IDateDispo.Champ != "")
                        sttaille.DateDispo = DeFormatDate(IDateDispo.Champ, OptionImportion.TypeDate);
                    if (IdateDispoPack.Actif && IdateDispoPack.Champ != "")
                        sttaille.DateDispoPack = DeFormatDate(IdateDispoPack.Champ, OptionImportion.TypeDate);
                    if (IDateMEP.Actif && IDateMEP.Champ != "")
                        sttaille.DateMEP = DeFormatDate(IDateMEP.Champ, OptionImportion.TypeDate);

                    // After this Add, any further line with the same key takes the DoubleLigne
                    // path below.
                    stModele.Tailles.Add(cleunique2, sttaille);
                }
                else
                    if ((TBool)_InfoImportation[OptionImportion.DoubleLigne].Donnee == TBool.True)
                {
                    sttaille = stModele.Tailles[cleunique2];
                    switch (Cpt)
                    {
                        case 0:
                            {
                                // Purchase prices from this line replace the stored size's values,
                                // divided by 100 when TypeDePrix is on.
                                InfoChamp IPx = _InfoImportation[ChampDImportation.PA];
                                if (IPx.Actif)
                                {
                                    sttaille.PCF = IPx.ChampNumeric;
                                    sttaille.PA_Reel = IPx.ChampNumeric;
                                }
                                if (((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee) == TBool.True)
                                {
                                    sttaille.PCF /= 100;
                                    sttaille.PA_Reel /= 100;
                                }
                            }
                            break;
                        case 1:
                            // The sale price is replaced and rounded with the same Arrondi as the
                            // first line.
                            InfoChamp IPx2 = _InfoImportation[ChampDImportation.PV];
                            if (IPx2.Actif)
                            {
                                sttaille.Pv = IPx2.ChampNumeric;
                            }
                            if (((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee) == TBool.True)
                            {
                                sttaille.Pv /= 100;
                            }
                            sttaille.Pv = GetPV(sttaille.Pv, arrondi);
                            break;
                    }
                }
                else
                    MessageDebug(LoadPack.StringFormat("Seconde entrée pour le gencod/taille ({0})", cleunique2));
            }
        }

        /// <summary>
        /// Second phase, run after all lines are parsed. It fills in missing sub-family numbers of
        /// grids and models and derives size groups. It then skips models whose store, collection,
        /// season, brand or categories cannot be resolved, and hands the rest to RechercheExistant,
        /// largest size count first.
        /// </summary>
        public override void Enregistrement(ProgressTraitment Source)
        {
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des modèles"), LoadPack.Translate("Ecriture dans la base"), true));
            // Progress runs from 0 to the number of parsed models and advances once per model
            // handed to RechercheExistant.
            Source.Stats.ChangeToStep(0, _DicListeModele.Values.Count);
            Source.Stats.Invalidate();

            _IExtracteur.Message(LoadPack.Translate("Vérification et importation des modèles"));

            InfoChamp IModelMagasin = _InfoImportation[ChampDImportation.Magasin];
            InfoChamp IModeleCollection = _InfoImportation[ChampDImportation.Collection];
            InfoChamp IModelSaison = _InfoImportation[ChampDImportation.Saison];
            InfoChamp IModelMarque = _InfoImportation[ChampDImportation.Marque];
            InfoChamp IModelCategorie1 = _InfoImportation[ChampDImportation.Categorie1];
            InfoChamp IModelCategorie2 = _InfoImportation[ChampDImportation.Categorie2];
            InfoChamp IModelCategorie3 = _InfoImportation[ChampDImportation.Categorie3];
            InfoChamp IModelCategorie4 = _InfoImportation[ChampDImportation.Categorie4];

            // cacherefrfs maps RFS or sub-family text to a sub-family number and is shared by the
            // grid pass and the model pass. cacherefsfamille maps text to a reference sub-family
            // number for ReadNo_Ref_Sous_Famille.
            Dictionary<string, long> cacherefrfs = new Dictionary<string, long>();
            Dictionary<string, long> cacherefsfamille = new Dictionary<string, long>();

            foreach (StuctureGrille grille in _DicGrille.Values)
            {
                // A grid whose number Import could not read gets it from the cache or from
                // _RSousFamille (only with RFSPolaris off and non-empty text). Anything unresolved
                // becomes 16384 and is cached too, so each RFS text is queried at most once in
                // this pass.
                if (grille.no_rfs == null)
                {
                    if (cacherefrfs.ContainsKey(grille.RFS_Original))
                    {
                        grille.no_rfs = cacherefrfs[grille.RFS_Original];
                    }
                    else
                    {
                        string noRfs = "";
                        // The _RSousFamille template is formatted with the escaped RFS text and
                        // _No_Param_Referencier.
                        if (_InfoImportation[OptionImportion.RFSPolaris].TBool == 0 && grille.RFS_Original != "")
                            noRfs = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RSousFamille, grille.RFS_Original.Replace("'", "''"), _No_Param_Referencier));

                        if (!_AModifier(noRfs))
                        {
                            grille.no_rfs = 16384;
                        }
                        else
                            grille.no_rfs = Convert.ToInt64(noRfs);
                        cacherefrfs.Add(grille.RFS_Original, (long)grille.no_rfs);

                    }
                }
            }

            // ON DETERMINE LE GROUPE DE TAILLE...
            if (_InfoImportation[OptionImportion.GroupeTaille].String != "" || _InfoImportation[OptionImportion.GroupPays].String != "")
            {
                List<StuctureGrille> listegrille = new List<StuctureGrille>();
                listegrille.AddRange(_DicGrille.Values);
                // The minus sign reverses CompareTo, giving descending order.
                listegrille.Sort((x, y) => -x.Tailles.Count.CompareTo(y.Tailles.Count));
                Dictionary<long, string> dicclassification = new Dictionary<long, string>();
                foreach (StuctureGrille grille in listegrille)
                {
                    // Grids still without a number fall back to 16384, so the classification
                    // lookup and the casts below have a value.
                    if (grille.no_rfs == null)
                        grille.no_rfs = 16384;

                    if (!dicclassification.ContainsKey((long)grille.no_rfs))
                    {
                        // Each classification's t_coderef is read once per distinct number and
                        // reused for later grids.
                        string coderef = (string)ContexteMetier.SQLReader(string.Format("SELECT t_coderef FROM classification where no_classification = {0}", grille.no_rfs));
                        dicclassification.Add((long)grille.no_rfs, coderef);
                    }

                    string coderef2 = dicclassification[(long)grille.no_rfs];
                    // Every grid gets a group, possibly just the prefix or "", and GestionTaille
                    // filters candidate grids by it.
                    string groupedetaille = getGroupeTaille(coderef2);
                    grille.groupeclassification = groupedetaille;
                    if (groupedetaille != "" && !_DiclibelleGrille.ContainsKey(groupedetaille))
                    {
                        _DiclibelleGrille.Add(groupedetaille, getLibelleGrilleRFS(grille.LibelleRFS));
                    }
                }
            }

            // REALISE LA SAUVEGARDE DES INFORMATIONS
            List<StuctureModele> listemodeletried = new List<StuctureModele>();
            // Validation pass: each reference still unresolved after Import is looked up again by
            // its text. A failure on store, collection, season, brand or a category logs the model
            // and excludes it. A failed sub-family only falls back to 16384, and the model is
            // still imported.
            foreach (StuctureModele stModele in _DicListeModele.Values)
            {
                Source.CancelCheck();
                bool err = false;
                if (!_AModifier(stModele.No_Sous_Famille))
                {
                    // Sub-family text is trimmed first because it is the cache key shared with the
                    // grid pass.
                    stModele.Sous_Famille = stModele.Sous_Famille.Trim();
                    if (cacherefrfs.ContainsKey(stModele.Sous_Famille))
                    {
                        stModele.No_Sous_Famille = cacherefrfs[stModele.Sous_Famille].ToString();
                        // Even a cache hit on 16384 runs ReadNo_Ref_Sous_Famille, so every such
                        // model logs the message and gets its reference number.
                        if (stModele.No_Sous_Famille == "16384")
                        {
                            ReadNo_Ref_Sous_Famille(Source, cacherefsfamille, stModele);
                        }
                    }
                    else
                    {
                        // Same lookup as in the grid pass, but using the model's Sous_Famille
                        // text; the result is cached under that text.
                        if (_InfoImportation[OptionImportion.RFSPolaris].TBool == 0 && stModele.Sous_Famille != "")
                            stModele.No_Sous_Famille = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RSousFamille, stModele.Sous_Famille.Replace("'", "''"), _No_Param_Referencier));

                        if (!_AModifier(stModele.No_Sous_Famille))
                        {
                            stModele.No_Sous_Famille = "16384";
                            ReadNo_Ref_Sous_Famille(Source, cacherefsfamille, stModele);
                        }

                        cacherefrfs.Add(stModele.Sous_Famille, Convert.ToInt64(stModele.No_Sous_Famille));
                    }

                }
                // The store is retried only when its column is active. With the column off,
                // No_Magasin stays "" and CreationModele then uses every store in _ListMagasin.
                if (!_AModifier(stModele.No_Magasin) && IModelMagasin.Actif)
                {
                    stModele.No_Magasin = NoMagasin(Source, stModele.Magasin.Replace("'", "''"));
                    if (!_AModifier(stModele.No_Magasin))
                    {
                        MessageErr(LoadPack.StringFormat("Le code magasin ({0}) n'est pas défini pour le modèle {1}", stModele.Magasin.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                // Collection, season, brand and categories are retried with their _R* templates
                // only when their column is active. Otherwise they keep the constructor default,
                // the base default, or 16384.
                if (!_AModifier(stModele.No_Collection) && IModeleCollection.Actif)
                {
                    stModele.No_Collection = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RCollection, stModele.Collection.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Collection))
                    {
                        MessageErr(LoadPack.StringFormat("Le code collection ({0}) n'est pas défini pour le modèle {1}", stModele.Collection.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                if (!_AModifier(stModele.No_Saison) && IModelSaison.Actif)
                {
                    stModele.No_Saison = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RSaison, stModele.Saison.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Saison))
                    {
                        MessageErr(LoadPack.StringFormat("Le code saison ({0}) n'est pas défini pour le modèle {1}", stModele.Saison.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                if (!_AModifier(stModele.No_Marque) && IModelMarque.Actif)
                {
                    stModele.No_Marque = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RMarque, stModele.Marque.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Marque))
                    {
                        MessageErr(LoadPack.StringFormat("Le code marque ({0}) n'est pas défini pour le modèle {1}", stModele.Marque.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                if (!_AModifier(stModele.No_Categorie1) && IModelCategorie1.Actif)
                {
                    stModele.No_Categorie1 = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RCat1, stModele.Categorie1.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Categorie1))
                    {
                        MessageErr(LoadPack.StringFormat("Le code categorie1 ({0}) n'est pas défini pour le modèle {1}", stModele.Categorie1.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                if (!_AModifier(stModele.No_Categorie2) && IModelCategorie2.Actif)
                {
                    stModele.No_Categorie2 = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RCat2, stModele.Categorie2.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Categorie2))
                    {
                        MessageErr(LoadPack.StringFormat("Le code categorie2 ({0}) n'est pas défini pour le modèle {1}", stModele.Categorie2.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                if (!_AModifier(stModele.No_Categorie3) && IModelCategorie3.Actif)
                {
                    stModele.No_Categorie3 = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RCat3, stModele.Categorie3.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Categorie3))
                    {
                        MessageErr(LoadPack.StringFormat("Le code categorie3 ({0}) n'est pas défini pour le modèle {1}", stModele.Categorie3.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }
                if (!_AModifier(stModele.No_Categorie4) && IModelCategorie4.Actif)
                {
                    stModele.No_Categorie4 = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RCat4, stModele.Categorie4.Replace("'", "''"), _No_Param_Referencier));
                    if (!_AModifier(stModele.No_Categorie4))
                    {
                        MessageErr(LoadPack.StringFormat("Le code categorie4 ({0}) n'est pas défini pour le modèle {1}", stModele.Categorie4.ToUpper(), CodageModele(stModele)));
                        err = true;
                    }
                }

                if (!err)
                    listemodeletried.Add(stModele);
            }

            // Models with the most sizes go first. GestionTaille may complete a grid for them, and
            // later models of the same group score against the completed grid once the cache is
            // reloaded.
            listemodeletried.Sort((x, y) => -x.Tailles.Count.CompareTo(y.Tailles.Count));
            foreach (StuctureModele stModele in listemodeletried)
            {
                Source.Stats.CurrentNbMade++;
                RechercheExistant(Source, stModele);
            }

            // When IExtracteur.Graphique is set, models already imported are removed, so
            // DicListeModele keeps only those still waiting.
            if (IExtracteur.Graphique)
            {
                List<string> todelete = new List<string>();
                foreach (KeyValuePair<string, StuctureModele> stModele in _DicListeModele)
                    if (stModele.Value.DejaImporter)
                        todelete.Add(stModele.Key);

                foreach (string dlt in todelete)
                    _DicListeModele.Remove(dlt);
            }

            // The control file from AddControlFile is sent once, after every model has been
            // handled.
            _IExtracteur.SendToReplicateur(Source, AddControlFile());

            IExtracteur.Message(LoadPack.Translate("Traitement des modèles en automatique terminé"));
        }

        /// <summary>
        /// Builds the size group: the GroupPays prefix, trimmed and lowercased, then "-" and the
        /// named group "groupeclassification" from the first match of the GroupeTaille regex that
        /// captures it. Example: prefix "FR", pattern "^(?&lt;groupeclassification&gt;\d{2})" and
        /// code "0412" give "fr-04". Without a usable match, only the prefix remains.
        /// </summary>
        private string getGroupeTaille(string coderef)
        {
            string groupedetaille = _InfoImportation[OptionImportion.GroupPays].String.Trim().ToLower();
            Regex regex = new Regex(_InfoImportation[OptionImportion.GroupeTaille].String);

            if (regex.IsMatch(coderef))
            {
                foreach (Match match in regex.Matches(coderef))
                {
                    Group item = match.Groups["groupeclassification"];
                    if (item.Value != "")
                    {
                        if (groupedetaille != "")
                            groupedetaille += "-";
                        groupedetaille += item.Value;
                        break;
                    }
                }
            }
            return groupedetaille;
        }

        /// <summary>
        /// Same construction for the grid label: the prefix, then the "libellegrille" group that
        /// the ConstructionLibelleGrille regex finds in the RFS label. Example: prefix "", pattern
        /// "^(?&lt;libellegrille&gt;[^;]+)" and label "Chaussures;Homme" give "Chaussures".
        /// </summary>
        private string getLibelleGrilleRFS(string libelleRFS)
        {
            string libellegrille = _InfoImportation[OptionImportion.GroupPays].String.Trim().ToLower();
            Regex regex = new Regex(_InfoImportation[OptionImportion.ConstructionLibelleGrille].String);

            if (regex.IsMatch(libelleRFS))
            {
                foreach (Match match in regex.Matches(libelleRFS))
                {
                    Group item = match.Groups["libellegrille"];
                    if (item.Value != "")
                    {
                        if (libellegrille != "")
                            libellegrille += "-";
                        libellegrille += item.Value;
                        break;
                    }
                }
            }
            return libellegrille;
        }

        /// <summary>
        /// il faut recherch un nouveau no_ref_sous_famille dans la mesure ou c'est la sous famille par défaut
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="cacherefrfs"></param>
        /// <param name="stModele"></param>
        private void ReadNo_Ref_Sous_Famille(ProgressTraitment Source, Dictionary<string, long> cacherefrfs, StuctureModele stModele)
        {
            MessageErr(LoadPack.StringFormat("Le code sous-famille ({0}) n'est pas défini pour le modèle {1}, il sera donc importé dans la sous-famille par défaut", stModele.Sous_Famille.ToUpper(), CodageModele(stModele)));

            if (cacherefrfs.ContainsKey(stModele.Sous_Famille))
            {
                stModele.No_Ref_Sous_Famille = cacherefrfs[stModele.Sous_Famille].ToString();
            }
            else
            {
                stModele.No_Ref_Sous_Famille = IExtracteur.DonneeMoiLeNoDe(Source, string.Format(_RefSousFamille, stModele.Sous_Famille.Replace("'", "''"), _No_Param_Referencier));
                if (stModele.No_Ref_Sous_Famille != "")
                    cacherefrfs.Add(stModele.Sous_Famille, Convert.ToInt64(stModele.No_Ref_Sous_Famille));
            }
        }

        /// <summary>
        /// Recherche existant ...
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="stModele"></param>
        public void RechercheExistant(ProgressTraitment Source, StuctureModele stModele, bool Force = false)
        {
            int numberModele;
            ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);
            List<string> GencodList = new List<string>();
            // Collects each size's primary barcode and non-empty secondary barcode for the code
            // lookups below.
            foreach (structureTaille tailles in stModele.Tailles.Values)
            {
                if (GencodList.IndexOf(tailles.Gencod) < 1)
                    GencodList.Add(tailles.Gencod);
                if (tailles.GencodBis != "" && GencodList.IndexOf(tailles.GencodBis) < 1)
                    GencodList.Add(tailles.GencodBis);
            }

            List<string> ListeCritMod = null;
            // The barcode search uses the code type chosen by the options: CodePolaris first, then
            // CodeBizarre, else plain barcode. CodeDoublon is not considered here, unlike in
            // _ControlGencod and CreationModele.
            if (_InfoImportation[OptionImportion.RechercheModele].TBool == 0)
            {
                TTypeDeCode typeCode = TTypeDeCode.Gencod;
                if (_InfoImportation[OptionImportion.CodePolaris].TBool == TBool.True)
                    typeCode = TTypeDeCode.Polaris;
                else if (_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True)
                    typeCode = TTypeDeCode.Autre;

                // The barcode list is quoted by GenerationINCote, and the joins reach the
                // criterion through critcode.
                ListeCritMod = ContexteMetier.SqlList<string>($"SELECT DISTINCT cc.no_critmod FROM code AS co LEFT JOIN critcode AS cc ON(cc.no_code = co.no_code) LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) WHERE co.code IN({StringSQL.GenerationINCote(GencodList)}) AND co.type = '{(int)typeCode}'");
            }
            else
                ListeCritMod = new List<string>();

            bool ModifModele = false;
            InfoChamp IModelStockA = _InfoImportation[ChampDImportation.StockAlert];
            // Exactly one criterion owns these barcodes. If nothing differs, every barcode already
            // sits on matching articles and no stock alert column is mapped, then only
            // availability is refreshed and the model is skipped.
            if (ListeCritMod.Count == 1)
            {
                ModifModele = _ControleModification(ListeCritMod[0], Source, stModele);
                if (_ControlGencod(Source, GencodList, stModele) && !ModifModele && !IModelStockA.Actif)
                {
                    if (stModele.No_CritMod != "" && stModele.No_CritMod != null)
                        DispoModele(ContexteMetier, stModele, GetGrilles(Source));
                    return;
                }
            }
            else
    if (ListeCritMod.Count > 1)
            {
                MessageErr(LoadPack.StringFormat("Critère en double sur la lecture par gencod : ({0}) ", CodageModele(stModele)));
                return;
            }
            else
            {
                // No criterion was found by barcode, so the model is searched by code. Brand,
                // categories and sub-family are added to the filter for each value that _AModifier
                // accepts and whose Crontrole option is 0.
                string TestModeleExistant = string.Format("m.code_modele = '{0}'", stModele.Code_Modele.Replace("'", "''"));
                if (_AModifier(stModele.No_Marque) && _InfoImportation[OptionImportion.CrontroleMarque].TBool == 0)
                    TestModeleExistant += string.Format(" AND m.No_Marque = '{0}'", stModele.No_Marque);

                if (_AModifier(stModele.No_Categorie1) && _InfoImportation[OptionImportion.CrontroleCat1].TBool == 0)
                    TestModeleExistant += string.Format(" AND m.no_categorie1 = '{0}'", stModele.No_Categorie1);
                if (_AModifier(stModele.No_Categorie2) && _InfoImportation[OptionImportion.CrontroleCat2].TBool == 0)
                    TestModeleExistant += string.Format(" AND m.no_categorie2 = '{0}'", stModele.No_Categorie2);
                if (_AModifier(stModele.No_Categorie3) && _InfoImportation[OptionImportion.CrontroleCat3].TBool == 0)
                    TestModeleExistant += string.Format(" AND m.no_categorie3 = '{0}'", stModele.No_Categorie3);
                if (_AModifier(stModele.No_Categorie4) && _InfoImportation[OptionImportion.CrontroleCat4].TBool == 0)
                    TestModeleExistant += string.Format(" AND m.no_categorie4 = '{0}'", stModele.No_Categorie4);

                if (_AModifier(stModele.No_Sous_Famille) && _InfoImportation[OptionImportion.CrontroleRFS].TBool == 0)
                    TestModeleExistant += string.Format(" AND m.no_sous_famille = '{0}'", stModele.No_Sous_Famille);

                numberModele = 0;
                StringBuilder ModClauses = new StringBuilder();
                for (int i = 1; i <= 60; ++i)
                    ModClauses.Append(", propriete" + i.ToString());

                // The 60 model properties follow the eight fixed columns, so property i sits at
                // index 7 + i.
                SQLDirectReader selectModele = new SQLDirectReader(_IExtracteur.SqlConnection, string.Format("SELECT m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_modele, m.libelle, m.no_grille_taille{1} FROM modele AS m WHERE {0}", TestModeleExistant, ModClauses.ToString()));
                selectModele.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    string No_Categorie1 = "", No_Categorie2 = "", No_Categorie3 = "", No_Categorie4 = "", No_Sous_Famille = "", No_Modele = "", Libelle = "", No_Grille_Taille = "";
                    string[] proprietes = new string[60];
                    while (SqlDataResult.DataReader.Read())
                    {
                        Reader.CancelCheck();
                        // Only the first row is captured. Reading stops at the second row, leaving
                        // numberModele at 2 to signal an ambiguous match.
                        if (++numberModele != 1)
                            break;
                        No_Categorie1 = SqlDataResult.DataReader.GetString(0);
                        No_Categorie2 = SqlDataResult.DataReader.GetString(1);
                        No_Categorie3 = SqlDataResult.DataReader.GetString(2);
                        No_Categorie4 = SqlDataResult.DataReader.GetString(3);
                        No_Sous_Famille = SqlDataResult.DataReader.GetString(4);
                        No_Modele = SqlDataResult.DataReader.GetString(5);
                        Libelle = SqlDataResult.DataReader.GetString(6);
                        No_Grille_Taille = SqlDataResult.DataReader.GetString(7);
                        for (int i = 1; i <= 60; ++i)
                            proprietes[i - 1] = SqlDataResult.DataReader.GetString(7 + i);
                    }
                    // Exactly one row is copied; zero rows, or two, leave stModele unchanged.
                    if (numberModele == 1)
                    {
                        // With ForceModele off, the stored model wins: its classification, label
                        // and properties replace the imported ones. The model and grid numbers are
                        // taken in both modes.
                        if (_InfoImportation[OptionImportion.ForceModele].TBool == 0)
                        {
                            stModele.No_Categorie1 = No_Categorie1;
                            stModele.No_Categorie2 = No_Categorie2;
                            stModele.No_Categorie3 = No_Categorie3;
                            stModele.No_Categorie4 = No_Categorie4;
                            stModele.No_Sous_Famille = No_Sous_Famille;
                            stModele.LibelleModele = Libelle;
                            stModele.ProprieteModele = proprietes;
                        }
                        stModele.No_Modele = No_Modele;
                        stModele.No_Grille_Taille = No_Grille_Taille;
                    }
                };
                selectModele.Execute(Source);
                if (numberModele == 1)
                {
                    int numberCritere = 0;

                    StringBuilder Query = new StringBuilder();
                    StringBuilder CloneClauses = new StringBuilder();
                    for (int i = 1; i <= 40; ++i)
                        CloneClauses.Append(", c.propriete" + i.ToString());
                    // Criterion search within the model: each level label joins the filter only
                    // when its Crontrole option is 0.
                    Query.AppendFormat("SELECT c.no_critmod, c.no_saison, c.no_collection, c.libelle, c.tag, c.zonage{1} FROM critmod AS c LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = c.no_niveau1) LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = c.no_niveau2) LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = c.no_niveau3) LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = c.no_niveau4) WHERE c.no_modele = '{0}'", stModele.No_Modele, CloneClauses.ToString());
                    if (_InfoImportation[OptionImportion.CrontroleNiv1].TBool == 0)
                        Query.AppendFormat(" AND n1.libelle = '{0}' ", stModele.N1.Replace("'", "''"));
                    if (_InfoImportation[OptionImportion.CrontroleNiv2].TBool == 0)
                        Query.AppendFormat(" AND n2.libelle = '{0}' ", stModele.N2.Replace("'", "''"));
                    if (_InfoImportation[OptionImportion.CrontroleNiv3].TBool == 0)
                        Query.AppendFormat(" AND n3.libelle = '{0}' ", stModele.N3.Replace("'", "''"));
                    if (_InfoImportation[OptionImportion.CrontroleNiv4].TBool == 0)
                        Query.AppendFormat(" AND n4.libelle = '{0}' ", stModele.N4.Replace("'", "''"));

                    SQLDirectReader selectCritere = new SQLDirectReader(_IExtracteur.SqlConnection, Query.ToString());
                    selectCritere.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader.CancelCheck();
                            ++numberCritere;
                            stModele.No_CritMod = SqlDataResult.DataReader.GetString(0);
                            // Same rule for the criterion: with ForceModele off, the stored
                            // season, collection, label, tag, zoning and properties replace the
                            // imported values.
                            if (_InfoImportation[OptionImportion.ForceModele].TBool == 0)
                            {
                                stModele.No_Saison = SqlDataResult.DataReader.GetString(1);
                                stModele.No_Collection = SqlDataResult.DataReader.GetString(2);
                                stModele.LibelleCritere = SqlDataResult.DataReader.GetString(3);
                                stModele.TagCritere = SqlDataResult.DataReader.GetString(4);
                                stModele.ZoneCritmod = SqlDataResult.DataReader.GetString(5);
                                string[] proprietes = new string[40];
                                for (int i = 1; i <= 40; ++i)
                                    proprietes[i - 1] = SqlDataResult.DataReader.GetString(5 + i);
                                stModele.ProprieteCritmod = proprietes;
                            }
                        }
                        // More than one criterion row throws from inside the reader callback.
                        if (numberCritere > 1)
                            throw new UEG_Exception(16777325);
                    };
                    selectCritere.Execute(Source);
                    if (numberCritere == 1)
                    {
                        // Single criterion: the same skip rule as the barcode path, but without
                        // refreshing availability.
                        ModifModele = _ControleModification(stModele.No_CritMod, Source, stModele);
                        if (_ControlGencod(Source, GencodList, stModele) && !ModifModele && !IModelStockA.Actif)
                            return;
                    }
                    else
                   if (numberCritere > 1)
                    {
                        MessageErr(LoadPack.StringFormat("Des modèles de type : ({0}) existent déjà mais il est impossible de déterminer le bon", CodageModele(stModele)));
                        return;
                    }
                }
                else
               if (numberModele > 1)
                {
                    MessageErr(LoadPack.StringFormat("Des modèles de type : ({0}) existent déjà mais il est impossible de déterminer le bon", CodageModele(stModele)));
                    return;
                }
            }
            // Counts the sub-family and categories that the user settings flag with 1 while this
            // model's value is not accepted by _AModifier. Any non-zero count blocks creation of a
            // new criterion below.
            int PlusieursElements = 0;
            if (ContexteMetier.UserParams.LocalComportement.USous_Famille == 1 && !_AModifier(stModele.No_Sous_Famille))
                ++PlusieursElements;
            if (ContexteMetier.UserParams.LocalComportement.UCategorie1 == 1 && !_AModifier(stModele.No_Categorie1))
                ++PlusieursElements;
            if (ContexteMetier.UserParams.LocalComportement.UCategorie2 == 1 && !_AModifier(stModele.No_Categorie2))
                ++PlusieursElements;
            if (ContexteMetier.UserParams.LocalComportement.UCategorie3 == 1 && !_AModifier(stModele.No_Categorie3))
                ++PlusieursElements;
            if (ContexteMetier.UserParams.LocalComportement.UCategorie4 == 1 && !_AModifier(stModele.No_Categorie4))
                ++PlusieursElements;

            // Photos are computed here for models that did not go through _ControleModification.
            // _CalculPhoto does nothing when photos are already loaded or a sequence exists.
            _CalculPhoto(Source, stModele);

            // A model that would land in sub-family 16384 is refused when ref_rfs_modele already
            // links it to a code different from its Sous_Famille text.
            if (stModele.No_Sous_Famille == "16384" && stModele.No_Modele != "")
            {
                string code_rfs = "";
                // Reads the sub-family code already linked to the stored model through
                // ref_rfs_modele, if any.
                IExtracteur.CreateContexteMetier(Source).SQLReader($@"SELECT code_sous_famille
FROM  ref_rfs_modele 
LEFT JOIN ref_sous_famille USING(no_ref_sous_famille)
WHERE no_modele = '{stModele.No_Modele}' and code_sous_famille is not null", data =>
{
    code_rfs = data.DataReader.GetString(0).Trim();
});
                if (code_rfs != "" && code_rfs != stModele.Sous_Famille)
                {
                    MessageErr(LoadPack.StringFormat("Le modèle {0} n'est pas dans la même sous-famille. Il ne peut être recréé", CodageModele(stModele)));
                    return;
                }
            }

            // An existing criterion is always passed to CreationModele, which writes the model
            // only when it is modified or articles are created. A new criterion is created only
            // when no flagged field is missing and either manual entry is off or Force is set.
            if (stModele.No_CritMod != "")
            {
                CreationModele(Source, stModele, ModifModele);
                stModele.DejaImporter = true;
            }
            else
        if (PlusieursElements == 0 && (_InfoImportation[OptionImportion.SaisieManuel].TBool == TBool.False | Force))
                CreationModele(Source, stModele, ModifModele);
        }


        /// <summary>
        /// Reads the stored criterion and model in one row. It either copies that row into stModele
        /// (ForceModele off) or compares it field by field to set ModifModele and ModifCritmod. It
        /// also refreshes ids, packing grid and photo state, then returns true when the model, the
        /// criterion or the photos differ.
        /// </summary>
        private bool _ControleModification(string no_critmod, ProgressTraitment Source, StuctureModele stModele)
        {
            StringBuilder ModClauses = new StringBuilder();
            for (int i = 1; i <= 60; ++i)
                ModClauses.Append(", m.propriete" + i.ToString());

            StringBuilder CloneClauses = new StringBuilder();
            for (int i = 1; i <= 40; ++i)
                CloneClauses.Append(", c.propriete" + i.ToString());

            // Column indexes: 0-2 collection, season, criterion label; 3-13 model code to level
            // labels; 14-21 grid, pm, model, criterion, photo sequence, tag, vrac, packing grid;
            // 22-25 encombrement, poids, volume, ecotax; 26-30 zonings, customs, country; 31-34
            // level numbers; 35-36 warranties; 37-96 model properties; 97-136 criterion
            // properties.
            SQLDirectReader selectModele = new SQLDirectReader(_IExtracteur.SqlConnection, string.Format("SELECT c.no_collection, c.no_saison, c.libelle, m.code_modele, m.libelle, m.no_sous_famille, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, n1.libelle, n2.libelle, n3.libelle, n4.libelle, m.no_grille_taille, c.pm, m.no_modele, c.no_critmod, c.no_sequencephoto, c.tag, c.vrac, c.no_colisgrille, m.encombrement, m.poids, m.volume, m.ecotaxeht, c.zonage, m.zonage, m.codedouane, m.no_pays, polaris_unaccent(COALESCE(p.pays, '')), n1.no_niveau1, n2.no_niveau2, n3.no_niveau3, n4.no_niveau4,garantielegale,garantiedure{1}{2}  FROM critmod AS c LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) LEFT JOIN pays as p USING(no_pays) LEFT JOIN niveau1 AS n1 ON(n1.no_niveau1 = c.no_niveau1) LEFT JOIN niveau2 AS n2 ON(n2.no_niveau2 = c.no_niveau2) LEFT JOIN niveau3 AS n3 ON(n3.no_niveau3 = c.no_niveau3) LEFT JOIN niveau4 AS n4 ON(n4.no_niveau4 = c.no_niveau4) WHERE c.no_critmod = '{0}'", no_critmod, ModClauses.ToString(), CloneClauses.ToString()));
            bool isnull = false;
            string no_colisgrille = "";
            selectModele.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    IExtracteur.CreateContexteMetier(Source);
                    while (SqlDataResult.DataReader.Read())
                    {
                        Reader.CancelCheck();
                        // With ForceModele off, the stored values replace the imported ones. No
                        // Modif flag is set in this branch, so only packing grid or photo changes
                        // can make the result true.
                        if (_InfoImportation[OptionImportion.ForceModele].TBool == 0)
                        {
                            stModele.No_Collection = SqlDataResult.DataReader.GetString(0);
                            stModele.No_Saison = SqlDataResult.DataReader.GetString(1);
                            stModele.LibelleCritere = SqlDataResult.DataReader.GetString(2);
                            stModele.TagCritere = SqlDataResult.DataReader.GetString(19);
                            stModele.Code_Modele = SqlDataResult.DataReader.GetString(3);
                            stModele.LibelleModele = SqlDataResult.DataReader.GetString(4);
                            stModele.No_Sous_Famille = SqlDataResult.DataReader.GetString(5);
                            stModele.No_Categorie1 = SqlDataResult.DataReader.GetString(6);
                            stModele.No_Categorie2 = SqlDataResult.DataReader.GetString(7);
                            stModele.No_Categorie3 = SqlDataResult.DataReader.GetString(8);
                            stModele.No_Categorie4 = SqlDataResult.DataReader.GetString(9);
                            stModele.N1 = SqlDataResult.DataReader.GetString(10);
                            stModele.N2 = SqlDataResult.DataReader.GetString(11);
                            stModele.N3 = SqlDataResult.DataReader.GetString(12);
                            stModele.N4 = SqlDataResult.DataReader.GetString(13);

                            stModele.No_Niveau1 = SqlDataResult.DataReader.GetInt64(31);
                            stModele.No_Niveau2 = SqlDataResult.DataReader.GetInt64(32);
                            stModele.No_Niveau3 = SqlDataResult.DataReader.GetInt64(33);
                            stModele.No_Niveau4 = SqlDataResult.DataReader.GetInt64(34);

                            stModele.Vrac = SqlDataResult.DataReader.GetBoolean(20);
                            stModele.Indices = SqlDataResult.DataReader.GetString(22);
                            stModele.Poids = SqlDataResult.DataReader.GetString(23);
                            // Column 24 (m.volume) is read as an int array of length, width and
                            // height. A null column clears the three dimension strings.
                            int[] tab = null;
                            if (!SqlDataResult.DataReader.IsDBNull(24))
                                tab = (int[])SqlDataResult.DataReader.GetValue(24);
                            if (tab != null)
                            {
                                stModele.Longueurs = Convert.ToString(tab[0]);
                                stModele.Largeurs = Convert.ToString(tab[1]);
                                stModele.Hauteurs = Convert.ToString(tab[2]);
                            }
                            else
                            {
                                stModele.Longueurs = "";
                                stModele.Largeurs = "";
                                stModele.Hauteurs = "";
                            }

                            if (!SqlDataResult.DataReader.IsDBNull(25))
                                stModele.Ecotaxe = SqlDataResult.DataReader.GetDecimal(25);
                            else
                                stModele.Ecotaxe = 0;

                            // A criterion that already has a photo sequence drops the imported
                            // photo path.
                            if (!SqlDataResult.DataReader.IsDBNull(18))
                                stModele.CheminDeLaPhoto = "";
                            stModele.ZoneCritmod = SqlDataResult.DataReader.GetString(26);
                            stModele.ZoneModele = SqlDataResult.DataReader.GetString(27);
                            stModele.CodeDouane = SqlDataResult.DataReader.GetString(28);
                            if (!SqlDataResult.DataReader.IsDBNull(29))
                            {
                                stModele.NoPays = SqlDataResult.DataReader.GetInt64(29);
                                stModele.Pays = SqlDataResult.DataReader.GetString(30);
                            }
                            stModele.garantielegale = SqlDataResult.DataReader.GetString(35);
                            stModele.garantiedure = SqlDataResult.DataReader.GetString(36);

                            stModele.ProprieteModele = new string[60];
                            for (int i = 1; i <= 60; ++i)
                                stModele.ProprieteModele[i - 1] = SqlDataResult.DataReader.GetString(36 + i);
                            stModele.ProprieteCritmod = new string[40];
                            for (int i = 1; i <= 40; ++i)
                                stModele.ProprieteCritmod[i - 1] = SqlDataResult.DataReader.GetString(36 + 60 + i);
                        }
                        else
                        {
                            // Compare mode: any difference between the stored and imported model
                            // fields sets ModifModele. The customs code comparison ignores case.
                            stModele.ModifModele = stModele.Code_Modele != SqlDataResult.DataReader.GetString(3);
                            stModele.ModifModele |= stModele.LibelleModele != SqlDataResult.DataReader.GetString(4);
                            stModele.ModifModele |= stModele.No_Sous_Famille != SqlDataResult.DataReader.GetString(5);
                            stModele.ModifModele |= stModele.No_Categorie1 != SqlDataResult.DataReader.GetString(6);
                            stModele.ModifModele |= stModele.No_Categorie2 != SqlDataResult.DataReader.GetString(7);
                            stModele.ModifModele |= stModele.No_Categorie3 != SqlDataResult.DataReader.GetString(8);
                            stModele.ModifModele |= stModele.No_Categorie4 != SqlDataResult.DataReader.GetString(9);
                            stModele.ModifModele |= stModele.ZoneModele != SqlDataResult.DataReader.GetString(27);
                            stModele.ModifModele |= stModele.CodeDouane.ToLower() != SqlDataResult.DataReader.GetString(28).ToLower();
                            stModele.ModifModele |= stModele.garantielegale != SqlDataResult.DataReader.GetString(35);
                            stModele.ModifModele |= stModele.garantiedure != SqlDataResult.DataReader.GetString(36);

                            int numprop;
                            for (numprop = 1; numprop <= 60; ++numprop)
                            {
                                // Properties whose column was inactive are null here; they take
                                // the stored value first, so they cannot count as a change.
                                if (stModele.ProprieteModele[numprop - 1] == null)
                                    stModele.ProprieteModele[numprop - 1] = SqlDataResult.DataReader.GetString(36 + numprop);
                                stModele.ModifModele |= stModele.ProprieteModele[numprop - 1] != SqlDataResult.DataReader.GetString(36 + numprop);
                            }
                            // The country counts only when the database holds one, so an imported
                            // country on a model stored without one is not seen as a change.
                            if (!SqlDataResult.DataReader.IsDBNull(29))
                            {
                                if (stModele.NoPays != SqlDataResult.DataReader.GetInt64(29))
                                    stModele.ModifModele = true;
                            }
                            // A null volume becomes {0,0,0}, so imported dimensions are compared
                            // with "0"; empty imported dimensions then differ and set
                            // ModifCritmod.
                            int[] tab = null;
                            if (!SqlDataResult.DataReader.IsDBNull(24))
                                tab = (int[])SqlDataResult.DataReader.GetValue(24);
                            else
                                tab = new int[3];
                            // Level numbers are copied only when the labels match. A changed label
                            // keeps its previous number (null in a new structure), and
                            // CreationModele passes both to SetNiveau.
                            if (stModele.N1 == SqlDataResult.DataReader.GetString(10))
                                stModele.No_Niveau1 = SqlDataResult.DataReader.GetInt64(31);

                            if (stModele.N2 == SqlDataResult.DataReader.GetString(11))
                                stModele.No_Niveau2 = SqlDataResult.DataReader.GetInt64(32);

                            if (stModele.N3 == SqlDataResult.DataReader.GetString(12))
                                stModele.No_Niveau3 = SqlDataResult.DataReader.GetInt64(33);

                            if (stModele.N4 == SqlDataResult.DataReader.GetString(13))
                                stModele.No_Niveau4 = SqlDataResult.DataReader.GetInt64(34);


                            stModele.ModifCritmod = stModele.LibelleCritere != SqlDataResult.DataReader.GetString(2);
                            stModele.ModifCritmod |= stModele.TagCritere != SqlDataResult.DataReader.GetString(19);
                            stModele.ModifCritmod |= stModele.No_Collection != SqlDataResult.DataReader.GetString(0);
                            stModele.ModifCritmod |= stModele.No_Saison != SqlDataResult.DataReader.GetString(1);
                            stModele.ModifCritmod |= stModele.N1 != SqlDataResult.DataReader.GetString(10);
                            stModele.ModifCritmod |= stModele.N2 != SqlDataResult.DataReader.GetString(11);
                            stModele.ModifCritmod |= stModele.N3 != SqlDataResult.DataReader.GetString(12);
                            stModele.ModifCritmod |= stModele.N4 != SqlDataResult.DataReader.GetString(13);
                            stModele.ModifCritmod |= stModele.Vrac != SqlDataResult.DataReader.GetBoolean(20);
                            stModele.ModifCritmod |= stModele.Indices != SqlDataResult.DataReader.GetString(22);
                            stModele.ModifCritmod |= stModele.Poids != SqlDataResult.DataReader.GetString(23);
                            if (tab != null)
                            {
                                stModele.ModifCritmod = stModele.ModifCritmod || stModele.Longueurs != Convert.ToString(tab[0]);
                                stModele.ModifCritmod = stModele.ModifCritmod || stModele.Largeurs != Convert.ToString(tab[1]);
                                stModele.ModifCritmod = stModele.ModifCritmod || stModele.Hauteurs != Convert.ToString(tab[2]);
                            }
                            stModele.ModifCritmod |= stModele.ZoneCritmod != SqlDataResult.DataReader.GetString(26);

                            for (numprop = 1; numprop <= 40; ++numprop)
                                stModele.ModifCritmod |= stModele.ProprieteCritmod[numprop - 1] != SqlDataResult.DataReader.GetString(36 + 60 + numprop);

                            // With the ecotax column mapped, a different stored value marks the
                            // model changed. Without it, the stored value is adopted so saving
                            // keeps it.
                            if (_InfoImportation[ChampDImportation.ecotaxe].Actif)
                            {
                                decimal ecotaxeBD = 0;
                                if (!SqlDataResult.DataReader.IsDBNull(25))
                                    ecotaxeBD = SqlDataResult.DataReader.GetDecimal(25);
                                stModele.ModifModele = stModele.ModifModele || ecotaxeBD != stModele.Ecotaxe;
                            }
                            else
                            {
                                decimal ecotaxeBD = 0;
                                if (!SqlDataResult.DataReader.IsDBNull(25))
                                    ecotaxeBD = SqlDataResult.DataReader.GetDecimal(25);
                                stModele.Ecotaxe = ecotaxeBD;
                            }
                        }
                        // These values are taken in both modes: packing grid, size grid,
                        // price-difference flag, ids and photo sequence.
                        isnull = SqlDataResult.DataReader.IsDBNull(21);
                        no_colisgrille = SqlDataResult.DataReader.GetString(21);
                        stModele.No_Grille_Taille = SqlDataResult.DataReader.GetString(14);
                        stModele.Pm = SqlDataResult.DataReader.GetBoolean(15);
                        stModele.No_Modele = SqlDataResult.DataReader.GetString(16);
                        stModele.No_CritMod = SqlDataResult.DataReader.GetString(17);
                        // A null sequence becomes "%nil%", which lets _CalculPhoto load photos for
                        // this criterion.
                        if (!SqlDataResult.DataReader.IsDBNull(18))
                            stModele.No_SequencePhoto = SqlDataResult.DataReader.GetString(18);
                        else
                            stModele.No_SequencePhoto = "%nil%";
                    }
                };
            selectModele.Execute(Source, stModele);
            // The imported packing grid name is turned into a number, or "%nil%" when it is absent
            // or unknown.
            if (stModele.NomGrilleColis != "")
            {
                // Loaded by label; a null number means the name matched no packing grid.
                MetierColis colis = MetierColis.LoadFromColisGrilleLibelle(IExtracteur.CreateContexteMetier(Source), stModele.NomGrilleColis);
                if (colis.GetColisGrilleNoColisGrille() != null)
                    stModele.No_ColisGrille = colis.GetColisGrilleNoColisGrille().ToString();
                else
                    stModele.No_ColisGrille = "%nil%";
            }
            else
                stModele.No_ColisGrille = "%nil%";
            // When nothing is stored, any resolved imported grid counts as a change; otherwise the
            // numbers are compared. stModele then keeps the stored value, or "%nil%".
            stModele.ModifCritmod = stModele.ModifCritmod || (isnull ? stModele.No_ColisGrille != "%nil%" && stModele.No_ColisGrille != "" : stModele.No_ColisGrille != no_colisgrille);

            if (!isnull)
                stModele.No_ColisGrille = no_colisgrille;
            else
                stModele.No_ColisGrille = "%nil%";

            _CalculPhoto(Source, stModele);

            return stModele.ModifModele || stModele.ModifPhoto || stModele.ModifCritmod;
        }

        /// <summary>
        /// Loads a model's photos once, and only for criteria without a photo sequence. Names come
        /// from the photo column or from the web lookup when PhotoGarant is on. Each image is
        /// fetched or read, passed through the resize and encode helpers and hashed, then compared
        /// with the stored photos. Errors are logged and the list keeps what was already added.
        /// </summary>
        private void _CalculPhoto(ProgressTraitment Source, StuctureModele stModele)
        {
            if (stModele.No_SequencePhoto == "%nil%" || stModele.No_SequencePhoto == "")
            {
                if (stModele.Photos.Count == 0)
                {
                    try
                    {
                        ContexteMetier ContexteMetier = _IExtracteur.CreateContexteMetier(Source);

                        // With no path and no web lookup there is nothing to load, and ModifPhoto
                        // is left as it is.
                        if (stModele.CheminDeLaPhoto == "" && _InfoImportation[OptionImportion.PhotoGarant].TBool == 0)
                            return;

                        // The base folder is normalised to end with "/". A blank setting gives
                        // "/", which is turned back into "" so names are used as given.
                        String CheminPhotos = _InfoImportation[OptionImportion.CheminPhotos].String.TrimEnd('\\', '/') + "/";
                        if (CheminPhotos == "/")
                            CheminPhotos = "";

                        List<string> listephoto = LecteurFile.AvSplit(stModele.CheminDeLaPhoto, (TSeparateur)_InfoImportation[OptionImportion.SeparateurPhoto].Donnee);
                        // Web lookup: for each size in turn, the URL is the photo setting plus the
                        // barcode, or plus the photo path when one is given. The JSON answer
                        // replaces the list with up to nine preview URLs. The loop stops at the
                        // first size that yields photos, or at once when a path was given.
                        if (_InfoImportation[OptionImportion.PhotoGarant].TBool == TBool.True)
                        {
                            foreach (KeyValuePair<string, structureTaille> taille in stModele.Tailles)
                            {
                                string link = _InfoImportation[OptionImportion.CheminPhotos].String.Trim();
                                if (stModele.CheminDeLaPhoto == "")
                                    link += taille.Value.Gencod;
                                else
                                    link += stModele.CheminDeLaPhoto;
                                try
                                {
                                    // The answer is read straight from the stream by the
                                    // DataContract JSON serializer into RecherPhotoWeb.
                                    WebClient client = new WebClient();
                                    using (Stream stream = client.OpenRead(link))
                                    {
                                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RecherPhotoWeb));
                                        RecherPhotoWeb results = ser.ReadObject(stream) as RecherPhotoWeb;
                                        if (results != null)
                                        {
                                            // A non-null answer discards the names split from the
                                            // photo column, even when it holds no photos.
                                            listephoto.Clear();
                                            AddPhoto(results.result.P1, listephoto);
                                            AddPhoto(results.result.P2, listephoto);
                                            AddPhoto(results.result.P3, listephoto);
                                            AddPhoto(results.result.P4, listephoto);
                                            AddPhoto(results.result.P5, listephoto);
                                            AddPhoto(results.result.P6, listephoto);
                                            AddPhoto(results.result.P7, listephoto);
                                            AddPhoto(results.result.P8, listephoto);
                                            AddPhoto(results.result.P9, listephoto);
                                        }
                                    }
                                    // A single photo whose name contains a dash is expanded into
                                    // 30 numbered names, starting at the two digits after the
                                    // first dash and wrapping round. Example: "abc-05.jpg" gives
                                    // abc-05.jpg … abc-30.jpg, then abc-01.jpg … abc-04.jpg.
                                    // Non-digits at that spot throw, and the catch below logs it.
                                    if (listephoto.Count == 1)
                                    {
                                        string chemin = listephoto[0];
                                        int index = chemin.IndexOf("-");
                                        if (index >= 0)
                                        {
                                            string debut = chemin.Substring(0, index + 1);
                                            string fin = chemin.Substring(index + 3, chemin.Length - index - 3);
                                            int debutcpt = Convert.ToInt32(chemin.Substring(index + 1, 2));
                                            listephoto.Clear();
                                            for (int i = debutcpt; i < 31; i++)
                                            {
                                                listephoto.Add(string.Format("{0}{1:d02}{2}", debut, i, fin));
                                            }
                                            for (int i = 1; i < debutcpt; i++)
                                            {
                                                listephoto.Add(string.Format("{0}{1:d02}{2}", debut, i, fin));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MessageErr("Erreur de lecture de web : " + ex.ToString());
                                }
                                if (listephoto.Count > 0 || stModele.CheminDeLaPhoto != "")
                                    break;
                            }
                        }
                        foreach (String nomFichier in listephoto)
                        {
                            System.Drawing.Image image = null;
                            string impPath = CheminPhotos + nomFichier;
                            // Only names that start with these schemes, in lower case, are treated
                            // as remote.
                            if (nomFichier.IndexOf("http://") == 0 || nomFichier.IndexOf("https://") == 0 || nomFichier.IndexOf("ftp://") == 0 || nomFichier.IndexOf("ftps://") == 0)
                            {
                                Uri uri = new Uri(nomFichier);
                                impPath = _Chemindetravail + "/" + stModele.Code_Modele + "-" + (new FileInfo(uri.LocalPath)).Name;
                                // A target path that resolves outside the working folder is
                                // skipped.
                                if (!_DansDossierTravail(impPath))
                                    continue;
                                // A cached copy is reused when it still decodes; an undecodable
                                // copy is deleted and downloaded again.
                                if (File.Exists(impPath))
                                {
                                    try
                                    {
                                        image = System.Drawing.Image.FromFile(impPath, true);
                                    }
                                    catch
                                    {
                                        image = null;
                                        File.Delete(impPath);
                                    }
                                }
                                if (image == null)
                                {
                                    // For http and https, the URL is first requested without
                                    // following redirects, and any status other than 200 skips the
                                    // name. ftp yields no HttpWebRequest and goes straight to the
                                    // download. A scheme that WebRequest.Create rejects is
                                    // skipped.
                                    HttpWebRequest req = null;
                                    try { req = WebRequest.Create(nomFichier) as HttpWebRequest; }
                                    catch { continue; }
                                    if (req != null)
                                    {
                                        req.AllowAutoRedirect = false;
                                        try
                                        {
                                            using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                                            {
                                                if (resp.StatusCode != HttpStatusCode.OK)
                                                    continue;
                                            }
                                        }
                                        catch (WebException)
                                        {
                                            continue;
                                        }
                                    }
                                    WebClient filetoget = new WebClient();
                                    try
                                    {
                                        // The download overwrites impPath; a failure or a missing
                                        // file afterwards skips the name.
                                        filetoget.DownloadFile(nomFichier, impPath);
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    if (!File.Exists(impPath))
                                        continue;
                                    else
                                    {
                                        try
                                        {
                                            image = System.Drawing.Image.FromFile(impPath);
                                        }
                                        catch
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            if (image == null)
                            {
                                if (!File.Exists(impPath))
                                    continue;
                                else
                                {
                                    try
                                    {
                                        image = System.Drawing.Image.FromFile(impPath);
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                            }

                            System.Drawing.Image source = image;
                            // The image passes through LoadPack.RetailImg with the
                            // DiaporamaInsertClientPhotoMaxSize setting and is encoded by
                            // HiResSaveImg in the format matching the file extension. Both images
                            // are disposed before hashing.
                            image = LoadPack.RetailImg(image, ContexteMetier.UserParams.LocalComportement.DiaporamaInsertClientPhotoMaxSize);

                            _Photo photo = new _Photo();
                            photo.NamePhoto = impPath;
                            photo.PhotoBytes = LoadPack.HiResSaveImg(image, ralrifen_Systeme.Utilitaire.MetierSequencePhoto.GetImageFormat(impPath));
                            image.Dispose();
                            source.Dispose();
                            // The MD5 is taken over the re-encoded bytes, so matches with stored
                            // photos depend on those settings as well as on the source image.
                            photo.Md5 = Md5Hash.HexaHash(photo.PhotoBytes);

                            stModele.Photos.Add(photo);
                        }



                        // For an existing criterion, the stored photos are compared in index order
                        // by MD5 and size. A mismatch, a count difference or no stored rows sets
                        // ModifPhoto; for example, three new photos against two matching stored
                        // ones give 2 != 3. A new criterion always sets ModifPhoto.
                        if (stModele.No_CritMod != "")
                        {
                            StringBuilder Queries = new StringBuilder();
                            Queries.Append("SELECT p.md5, p.size, lsp.index ");
                            Queries.Append("FROM sequencephoto AS sp ");
                            Queries.Append("LEFT JOIN listesequencephoto AS lsp ON(lsp.no_sequencephoto = sp.no_sequencephoto) ");
                            Queries.Append("LEFT JOIN photo AS p ON(lsp.no_photo = p.no_photo) ");
                            Queries.AppendFormat("WHERE sp.no_sequencephoto IN(SELECT no_sequencephoto FROM critmod WHERE no_critmod = '{0}') ", stModele.No_CritMod);
                            Queries.Append("ORDER BY lsp.index");

                            SQLDirectReader selectPhoto = new SQLDirectReader(_IExtracteur.SqlConnection, Queries.ToString());
                            selectPhoto.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                            {
                                // EstVide stays true when the criterion's sequence returns no
                                // rows, which counts as a change.
                                bool EstVide = true;
                                int nbLignes = 0;
                                while (SqlDataResult.DataReader.Read())
                                {
                                    Reader.CancelCheck();
                                    EstVide = false;
                                    nbLignes++;
                                    string Md5 = SqlDataResult.DataReader.GetString(0);
                                    int Size = SqlDataResult.DataReader.GetInt32(1);
                                    int index = SqlDataResult.DataReader.GetInt32(2);
                                    // A stored index beyond the end of the new list also counts as
                                    // a change.
                                    if (index >= stModele.Photos.Count)
                                    {
                                        stModele.ModifPhoto = true;
                                        break;
                                    }
                                    if (stModele.Photos[index].Md5 != Md5 || stModele.Photos[index].PhotoBytes.Length != Size)
                                    {
                                        stModele.ModifPhoto = true;
                                        break;
                                    }
                                }
                                if (EstVide || nbLignes != stModele.Photos.Count)
                                    stModele.ModifPhoto = true;
                            };
                            selectPhoto.Execute(Source);
                        }
                        else
                            stModele.ModifPhoto = true;
                    }
                    catch (Exception ex)
                    {
                        MessageErr("Erreur de lecture de photo : " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// True only when the full path begins with the working folder plus a separator, ignoring
        /// case. The added separator rejects sibling folders: with folder "C:\tmp\import-photo",
        /// "C:\tmp\import-photo2\a.jpg" fails. A path that GetFullPath rejects returns false.
        /// </summary>
        private bool _DansDossierTravail(string chemin)
        {
            try
            {
                string dossier = Path.GetFullPath(_Chemindetravail).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(chemin).StartsWith(dossier, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private void AddPhoto(PhotoWeb p1, List<string> list)
        {
            if (p1 != null)
                list.Add("http://" + p1.img_preview_zoom.Replace("\\", ""));
        }

        /// <summary>
        /// Sets and returns DejaImporter. It is true only when every listed barcode is found for
        /// this model's sizes with an article in each import store, a matching stored size label,
        /// and (unless CodeDoublon is on) this model's criterion.
        /// </summary>
        private bool _ControlGencod(ProgressTraitment Source, List<string> listegencod, StuctureModele stModele)
        {
            string Magasin = "";
            // Stores come from the model's own store or from all import stores; an empty list
            // throws before any query.
            if (stModele.No_Magasin != "")
                Magasin = stModele.No_Magasin;
            else
                Magasin = StringSQL.GenerationIN(_ListMagasin);
            if (Magasin == "")
                throw new UEG_Exception(16777326);

            TTypeDeCode typeCode = TTypeDeCode.Gencod;
            if (_InfoImportation[OptionImportion.CodePolaris].TBool == TBool.True)
                typeCode = TTypeDeCode.Polaris;
            else if (_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True)
                typeCode = TTypeDeCode.Autre;
            else if (_InfoImportation[OptionImportion.CodeDoublon].TBool == TBool.True)
                typeCode = TTypeDeCode.Doublon;

            bool doublonSupport = _InfoImportation[OptionImportion.CodeDoublon].TBool == TBool.True;
            // The article join is filtered by store, so each code row yields one row per store
            // that has the article, or a single row with a null article.
            SQLDirectReader selectCode = new SQLDirectReader(_IExtracteur.SqlConnection, $"SELECT co.code, cc.no_libtaille, lt.libelle, a.no_article, cc.no_critmod FROM code AS co LEFT JOIN critcode AS cc ON(cc.no_code = co.no_code) LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) LEFT JOIN article AS a ON(a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin IN({Magasin})) WHERE co.code IN({StringSQL.GenerationINCote(listegencod)}) AND co.type = '{(int)typeCode}'");
            selectCode.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            // Counts rows per barcode found in this model's Tailles; codes that are not keys of
            // Tailles are ignored.
            Dictionary<string, int> dictexistant = new Dictionary<string, int>();
            int nberr = 0;
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                String code = SqlDataResult.DataReader.GetString(0).Trim();
                if (stModele.Tailles.ContainsKey(code))
                {
                    if (!dictexistant.ContainsKey(code))
                        dictexistant.Add(code, 0);
                    dictexistant[code]++;
                    if (SqlDataResult.DataReader.IsDBNull(3))
                        nberr++;
                    // The stored size label must equal the imported Taille exactly, case included.
                    if (SqlDataResult.DataReader.GetString(2) != stModele.Tailles[SqlDataResult.DataReader.GetString(0).Trim()].Taille)
                        nberr++;
                    if (SqlDataResult.DataReader.GetString(4) != stModele.No_CritMod && !doublonSupport)
                        nberr++;
                }
            }
            // Each code must appear once per import store. Example: with two stores, a code that
            // has an article in only one gives a count of 1 and an error. The count is compared
            // with _ListMagasin even when the model has its own store.
            foreach (int i in dictexistant.Values)
            {
                if (i != _ListMagasin.Count)
                    nberr++;
            }

            stModele.DejaImporter = dictexistant.Count == listegencod.Count && nberr == 0;
        };
            selectCode.Execute(Source);

            if (stModele.DejaImporter)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns the size grid number for a model, completing or creating a grid when allowed, or
        /// "" when no grid fits, which makes CreationModele stop. listetaille holds the lowercased
        /// labels of every model sharing the grid key.
        /// </summary>
        private string GestionTaille(ContexteMetier contextemetier, string No_Grille_Taille, List<string> listetaille, string codeagemodele, string codagegrille, string groupedetaille, long? no_rfs, long no_marque)
        {
            if (listetaille.Count == 0)
            {
                MessageErr(LoadPack.StringFormat("Aucune taille de trouvée : {0} : {1}", codeagemodele, codagegrille));
                return "";
            }

            // A list longer than NombreMaxTaille is refused before any lookup.
            if (listetaille.Count > contextemetier.UserParams.LocalComportement.NombreMaxTaille)
            {
                MessageErr(LoadPack.StringFormat("Grille trop grande : {0} : {1}", codeagemodele, codagegrille));
                return "";
            }

            groupedetaille = groupedetaille.Trim().ToLower();

            // Existing grid: counts how many of the labels it already holds within the same group,
            // and how many usable labels it has. When every label is present, the grid is kept
            // unchanged.
            if (No_Grille_Taille != "")
            {
                long cpt = 0, maxtaille = 0;
                // cpt counts imported labels present in the grid. maxtaille counts the grid's
                // labels other than ".", "?", empty or quarantined ones, and only while the grid
                // is active and in the same group.
                contextemetier.SQLReader($"SELECT count(*), " +
                $"(SELECT count(*) FROM libtaille as lt " +
                $"LEFT JOIN grille_taille as gt USING(no_grille_taille) " +
                $"WHERE  gt.use = 1 and lt.no_grille_taille = {No_Grille_Taille} AND lt.libelle <> '.'  AND lt.libelle <> '?' AND lt.libelle <> '' AND lt.quarantaine = 0 and COALESCE(gt.groupeclassification, '') = '{groupedetaille}') " +
                $"FROM libtaille as lt1 LEFT JOIN grille_taille as gt1 USING(no_grille_taille) WHERE lt1.no_grille_taille = {No_Grille_Taille} and lt1.libelle IN({StringSQL.GenerationINCote(listetaille)}) and COALESCE(gt1.groupeclassification, '') = '{groupedetaille}'", data =>
{
    cpt = (long)data.DataReader.GetInt64(0);
    maxtaille = (long)data.DataReader.GetInt64(1);
});
                if (cpt != listetaille.Count)
                {
                    // With CreerGrille at 0, completion is allowed. A protected grid is returned
                    // as it is, a compatibility below 0.45 refuses, and otherwise the missing
                    // sizes are added and the grid cache is cleared. A full grid, or CreerGrille
                    // on, refuses the model.
                    if (_InfoImportation[OptionImportion.CreerGrille].TBool == 0)
                    {
                        if (maxtaille < contextemetier.UserParams.LocalComportement.NombreMaxTaille)
                        {
                            MetierGrilleTaille metiergrilletaille = MetierGrilleTaille.LoadFromGrilleTaille(contextemetier, No_Grille_Taille);
                            if (metiergrilletaille.GettGrilleTailleProtected())
                            {
                                MessageErr(string.Format("Grille de taille protégée : {0} : {2} :\n {1}", codeagemodele, metiergrilletaille.GetGrilleTailleLibelle(), codagegrille));
                                return No_Grille_Taille;
                            }
                            // The compatibility call receives false, an empty priority list and
                            // true as its extra arguments; a score under 0.45 stops the
                            // completion.
                            decimal ind = metiergrilletaille.IndiceCompatibilite(contextemetier, listetaille, false, new List<long>(), true);
                            if (ind < 0.45m)
                            {
                                MessageErr(string.Format("Indice de compatibilité de grille de taille trop faible sur {0} : {2} :\n {1:n2}. La grille ne sera pas complétée", codeagemodele, ind, codagegrille));
                                return "";
                            }

                            // An unnamed grid gets "Grille <time> <counter>" before it is
                            // completed.
                            if (metiergrilletaille.GetGrilleTailleLibelle() == "")
                                metiergrilletaille.SetGrilleTailleLibelle("Grille " + System.DateTime.Now.ToString() + " " + (_CptNomTaille++));

                            try
                            {
                                metiergrilletaille.CompleteGrille(contextemetier, listetaille, IExtracteur.GetLog());
                                DicGroupMetierGT.Clear();
                            }
                            catch (Exception ex)
                            {
                                MessageErr(string.Format("Erreur sur {0} : {2} :\n {1}", codeagemodele, ex.ToString(), codagegrille)); return "";
                            }
                        }
                        else
                        {
                            MessageErr(LoadPack.StringFormat("Erreur grille impossible de la compléter : {0} : {1}", codeagemodele, codagegrille));
                            return "";
                        }
                    }
                    else
                    {
                        MessageErr(LoadPack.StringFormat("Grille incomplète : {0} : {1}", codeagemodele, codagegrille));
                        return "";
                    }
                }
            }
            else
            {
                long no_gt = 0;
                long cpttaille = 0;
                // New model with a known sub-family: a grid linked to that classification that
                // holds every label in the same group is taken directly. With several such grids,
                // the last row read wins.
                if (no_rfs != null && no_rfs != 16384)
                {
                    contextemetier.SQLReader($"SELECT count(*), libtaille.no_grille_taille FROM libtaille LEFT JOIN classification USING(no_grille_taille) LEFT JOIN grille_taille as gt1 on(gt1.no_grille_taille = libtaille.no_grille_taille) WHERE gt1.use = 1 and no_classification = {no_rfs} AND libtaille.quarantaine = 0 and libtaille.libelle IN({StringSQL.GenerationINCote(listetaille)}) and COALESCE(gt1.groupeclassification, '') = '{groupedetaille}' GROUP BY libtaille.no_grille_taille", data =>
{
    no_gt = (long)data.DataReader.GetInt64(1);
    cpttaille = (long)data.DataReader.GetInt64(0);
});
                    if (cpttaille >= listetaille.Count)
                        No_Grille_Taille = no_gt.ToString();
                }

                if (No_Grille_Taille == "")
                {
                    // Grids of the group are loaded on first use and kept until DicGroupMetierGT
                    // is cleared.
                    if (!DicGroupMetierGT.ContainsKey(groupedetaille))
                    {
                        List<MetierGrilleTaille> lg = new List<MetierGrilleTaille>();
                        // Only active, non-quarantined grids of exactly this group are candidates.
                        foreach (long noGrille in contextemetier.SqlList<long>($"SELECT no_grille_taille FROM grille_taille as gt1 WHERE gt1.use = 1 and COALESCE(gt1.groupeclassification, '') = '{groupedetaille}' and gt1.quarantaine = 0"))
                            lg.Add(MetierGrilleTaille.LoadFromGrilleTaille(contextemetier, noGrille));
                        DicGroupMetierGT.Add(groupedetaille, lg);
                    }


                    // Priority list for scoring: grids most used by models of this sub-family and
                    // brand come first, then grids of the sub-family alone, each in descending use
                    // count.
                    List<long> prioritegrille = new List<long>();
                    if (no_rfs != null && no_rfs != 16384)
                    {
                        contextemetier.SQLReader($"SELECT count(*), m.no_grille_taille FROM  modele as m LEFT JOIN grille_taille as gt USING(no_grille_taille) WHERE gt.use = 1 and m.no_sous_famille = {no_rfs} and m.no_marque = {no_marque} GROUP BY m.no_grille_taille order by count(*)  desc", data =>
                        {
                            prioritegrille.Add((long)data.DataReader.GetInt64(1));
                        });
                        contextemetier.SQLReader($"SELECT count(*), m.no_grille_taille FROM  modele as m  LEFT JOIN grille_taille as gt USING(no_grille_taille) WHERE gt.use = 1 and m.no_sous_famille = {no_rfs}  GROUP BY m.no_grille_taille order by count(*)  desc", data =>
                        {
                            if (!prioritegrille.Contains((long)data.DataReader.GetInt64(1)))
                                prioritegrille.Add((long)data.DataReader.GetInt64(1));
                        });
                    }
                    // The highest compatibility index wins; on a tie, the first grid scored is
                    // kept.
                    decimal bestindice = -1000;
                    MetierGrilleTaille metiergrilletailleutil = null;
                    foreach (MetierGrilleTaille metiergrilletaille in DicGroupMetierGT[groupedetaille])
                    {
                        // The third argument is true when CreerGrille is on or the grid is
                        // protected; the fourth carries the priority list.
                        decimal ind = metiergrilletaille.IndiceCompatibilite(contextemetier, listetaille, _InfoImportation[OptionImportion.CreerGrille].TBool == TBool.True || metiergrilletaille.GettGrilleTailleProtected(), prioritegrille, false);

                        if (bestindice < ind)
                        {
                            bestindice = ind;
                            metiergrilletailleutil = metiergrilletaille;
                        }
                    }

                    // With CreerGrille at 0, a new grid is created when the best index is under
                    // 0.45 and the list has at least five sizes or the index is not positive;
                    // otherwise the best grid is completed. Example: 3 sizes scoring 0.30 complete
                    // the best grid, while 6 sizes scoring 0.30 get a new grid.
                    if (_InfoImportation[OptionImportion.CreerGrille].TBool == 0)
                    {
                        if (bestindice < 0.45m && (listetaille.Count >= 5 || bestindice <= 0))
                        {
                            // The new grid is named by GetNomGrille and tagged with the group. If
                            // completing it fails, the best existing grid stays selected.
                            MetierGrilleTaille tprinc = new MetierGrilleTaille(contextemetier.UserParams);
                            tprinc.SetGrilleTailleLibelle(GetNomGrille(contextemetier, groupedetaille, ref _CptNomTaille));
                            tprinc.SetGrilleTailleGroupeClassification(groupedetaille);
                            try
                            {
                                tprinc.CompleteGrille(contextemetier, listetaille, IExtracteur.GetLog());
                                metiergrilletailleutil = tprinc;
                                DicGroupMetierGT.Clear();
                            }
                            catch (Exception ex)
                            {
                                MessageErr(string.Format("Erreur sur {0} : {2} :\n {1}", codeagemodele, ex.ToString(), codagegrille));
                            }
                        }
                        else if (listetaille.Count <= contextemetier.UserParams.LocalComportement.NombreMaxTaille)
                        {
                            // The best grid is named first when it has no name. A completion
                            // failure is logged, and its number is still returned.
                            MetierGrilleTaille finalmetier = metiergrilletailleutil;
                            if (finalmetier.GetGrilleTailleLibelle() == "")
                                finalmetier.SetGrilleTailleLibelle(GetNomGrille(contextemetier, groupedetaille, ref _CptNomTaille));

                            try
                            {
                                finalmetier.CompleteGrille(contextemetier, listetaille, IExtracteur.GetLog());
                            }
                            catch (Exception ex)
                            {
                                MessageErr(string.Format("Erreur sur {0} : {2} :\n {1}", codeagemodele, ex.ToString(), codagegrille));
                            }

                        }
                        else
                        {
                            MessageErr(LoadPack.StringFormat("Grille trop grande : {0} : {1}", codeagemodele, codagegrille));
                            return "";
                        }

                    }
                    else
                    {
                        // With CreerGrille on, grids are not changed in this path: a low index
                        // only warns, and a non-positive index refuses.
                        if (bestindice < 0.45m)
                            MessageErr(string.Format("Indice de compatibilité de grille de taille est trop faible sur {0} : {2} :\n {1:n2}. L'utilisation de cette grille de taille est hasardeuse.", codeagemodele, bestindice, codagegrille));

                        if (bestindice <= 0)
                        {
                            MessageErr(LoadPack.StringFormat("Grille introuvable : {0} : {1}", codeagemodele, codagegrille));
                            return "";
                        }
                    }
                    // Whichever grid ended up selected supplies its number as text.
                    No_Grille_Taille = metiergrilletailleutil.GetGrilleTailleNoGrilleTaille().ToString();
                }
            }
            return No_Grille_Taille;
        }

        /// <summary>
        /// Names a new grid: "Grille" when there is no group, the label from _DiclibelleGrille when
        /// a non-empty one is known, otherwise "Groupe &lt;group&gt;". Each name is followed by the
        /// current time and the counter, which is then incremented.
        /// </summary>
        private string GetNomGrille(ContexteMetier ContexteMetier, string GroupeClassification, ref int cptNomTaille)
        {
            if (GroupeClassification == "")
                return "Grille " + System.DateTime.Now.ToString() + " " + (cptNomTaille++);

            if (_DiclibelleGrille.ContainsKey(GroupeClassification) && _DiclibelleGrille[GroupeClassification] != "")
                return _DiclibelleGrille[GroupeClassification] + " " + System.DateTime.Now.ToString() + " " + (cptNomTaille++);

            return "Groupe " + GroupeClassification + " " + System.DateTime.Now.ToString() + " " + (cptNomTaille++);
        }

        /// <summary>
        /// Loads every usable size of every active, non-quarantined grid, keyed by grid number and
        /// then by trimmed lowercased label. Rows arrive ordered by grid and ordre, and the first
        /// row for a label is kept.
        /// </summary>
        private Dictionary<string, Dictionary<string, _ITaille>> GetGrilles(ProgressTraitment Source)
        {
            Dictionary<string, Dictionary<string, _ITaille>> listGrille = new Dictionary<string, Dictionary<string, _ITaille>>();
            SQLDirectReader selectTaille = new SQLDirectReader(_IExtracteur.SqlConnection, $"SELECT lt.libelle, lt.ordre, lt.no_grille_taille, lt.no_libtaille, g.libelle \r\nFROM libtaille AS lt\r\nLEFT JOIN grille_taille AS g ON(g.no_grille_taille = lt.no_grille_taille)\r\nWHERE g.use = 1 and g.quarantaine = 0 and lt.quarantaine = 0 AND lt.libelle <> '.' AND lt.libelle <> '?'\r\nORDER BY lt.no_grille_taille, lt.ordre");
            selectTaille.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    Dictionary<string, _ITaille> dictgrille = null;
                    string no_grille = SqlDataResult.DataReader.GetString(2);
                    if (listGrille.ContainsKey(no_grille))
                        dictgrille = listGrille[no_grille];
                    else
                    {
                        dictgrille = new Dictionary<string, _ITaille>();
                        listGrille.Add(no_grille, dictgrille);
                    }
                    string libelle_taille = SqlDataResult.DataReader.GetString(0).Trim().ToLower();
                    if (!dictgrille.ContainsKey(libelle_taille))
                    {
                        _ITaille taille = new _ITaille();
                        taille.Libelle = libelle_taille;
                        taille.Ordre = SqlDataResult.DataReader.GetInt32(1);
                        taille.No_LibTaille = SqlDataResult.DataReader.GetString(3);
                        taille.LibelleGrille = SqlDataResult.DataReader.GetString(4);
                        dictgrille.Add(libelle_taille, taille);
                    }
                }
            };
            selectTaille.Execute(Source);
            return listGrille;
        }

        /// <summary>
        /// A size as stored in a grid: order, libtaille number, label and grid label.
        /// </summary>
        private class _ITaille
        {
            public int Ordre;
            public string No_LibTaille = "";
            public string Libelle = "";
            public string LibelleGrille = "";
        }

        /// <summary>
        /// Writes one model. It fills default ids, chooses the grid, resolves tax group and label,
        /// then loads or creates the model and criterion. It copies fields, barcodes and per-store
        /// articles, and finally saves, replicates and commits in one transaction. It returns
        /// without saving when no grid is found or the grid is not usable.
        /// </summary>
        public void CreationModele(ProgressTraitment Source, StuctureModele stModele, bool ModifModele)
        {
            ContexteMetier contextemetier = _IExtracteur.CreateContexteMetier(Source);
            Instructions instructions = new Instructions();

            ForceChampsDefaut(ref stModele.No_Sous_Famille);
            ForceChampsDefaut(ref stModele.No_Categorie1);
            ForceChampsDefaut(ref stModele.No_Categorie2);
            ForceChampsDefaut(ref stModele.No_Categorie3);
            ForceChampsDefaut(ref stModele.No_Categorie4);

            // The grid entry holds sizes from every line sharing the key, so the list passed to
            // GestionTaille can cover more sizes than this model has.
            HashSet<string> dejaentre = new HashSet<string>();
            List<string> listetaille = new List<string>();
            foreach (string taille in _DicGrille[stModele.clegrille].Tailles)
            {
                if (!dejaentre.Contains(taille.Trim().ToLower()))
                {
                    listetaille.Add(taille.Trim().ToLower());
                    dejaentre.Add(taille.Trim().ToLower());
                }
            }

            // No_Marque must be numeric here, since Convert.ToInt64 throws on an empty string.
            stModele.No_Grille_Taille = GestionTaille(contextemetier, stModele.No_Grille_Taille, listetaille, CodageModele(stModele), CodageGrille(stModele), _DicGrille[stModele.clegrille].groupeclassification, _DicGrille[stModele.clegrille].no_rfs, Convert.ToInt64(stModele.No_Marque));

            if (stModele.No_Grille_Taille == "")
                return;

            // Usable grid sizes are read after GestionTaille, so sizes just added to a grid are
            // included.
            Dictionary<string, Dictionary<string, _ITaille>> listGrille = GetGrilles(Source);
            if (listGrille == null)
                return;

            if (stModele.No_Sous_Famille == "")
                throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
            String No_Groupe_Impot = "";
            String No_Etiquette = "";
            // Tax group and label come from the sub-family. Missing ones fall back to the user
            // defaults, then to the value most used among sub-families. ForceEtiquette and
            // ForceTaxe then override both with the defaults.
            if (stModele.No_Sous_Famille != "16384")
            {
                SQLDirectReader sqlGroupeEtiquette = new SQLDirectReader(_IExtracteur.SqlConnection, string.Format("SELECT no_groupe_taxe, no_etiquette FROM sous_famille WHERE no_sous_famille = '{0}'", stModele.No_Sous_Famille));
                sqlGroupeEtiquette.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        Reader.CancelCheck();
                        No_Groupe_Impot = SqlDataResult.DataReader.GetString(0);
                        No_Etiquette = SqlDataResult.DataReader.GetString(1);
                    }
                };
                sqlGroupeEtiquette.Execute(Source);
            }
            // Tax group fallbacks run in order: sub-family, then TaxeDefault, then the most
            // frequent value in sous_famille.
            if (No_Groupe_Impot == "")
            {
                No_Groupe_Impot = contextemetier.UserParams.LocalComportement.TaxeDefault;
                if (No_Groupe_Impot == "")
                {
                    SQLDirectReader sqlGroupeEtiquette = new SQLDirectReader(_IExtracteur.SqlConnection, string.Format("SELECT no_groupe_taxe FROM (SELECT no_groupe_taxe,  count(*) as cpt FROM sous_famille WHERE no_groupe_taxe is not null GROUP BY no_groupe_taxe) As t ORDER BY cpt  desc LIMIT 1"));
                    sqlGroupeEtiquette.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader.CancelCheck();
                            No_Groupe_Impot = SqlDataResult.DataReader.GetString(0);
                        }
                    };
                    sqlGroupeEtiquette.Execute(Source);
                }
            }
            if (No_Etiquette == "")
            {
                No_Etiquette = contextemetier.UserParams.LocalComportement.EtiquetteDefault;
                if (No_Etiquette == "")
                {
                    SQLDirectReader sqlGroupeEtiquette = new SQLDirectReader(_IExtracteur.SqlConnection, string.Format("SELECT no_etiquette FROM (SELECT no_etiquette,  count(*) as cpt FROM sous_famille WHERE no_etiquette is not null GROUP BY no_etiquette) As t ORDER BY cpt  desc LIMIT 1"));
                    sqlGroupeEtiquette.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader.CancelCheck();
                            No_Etiquette = SqlDataResult.DataReader.GetString(0);
                        }
                    };
                    sqlGroupeEtiquette.Execute(Source);
                }

            }
            // Forced defaults replace whatever the sub-family or the fallbacks gave.
            if (contextemetier.UserParams.LocalComportement.ForceEtiquette)
            {
                No_Etiquette = contextemetier.UserParams.LocalComportement.EtiquetteDefault;
            }
            if (contextemetier.UserParams.LocalComportement.ForceTaxe)
            {
                No_Groupe_Impot = contextemetier.UserParams.LocalComportement.TaxeDefault;
            }
            Arrondi arrondi = GetArrondi();

            // With an existing criterion, that criterion is loaded. With an existing model only,
            // the model is loaded and given a new criterion. Otherwise a new model with one
            // criterion is started.
            MetierModele metiermodele = null;
            MetierModele.CritMod critmod = null;
            if (stModele.No_CritMod != "")
            {
                metiermodele = MetierModele.LoadFromCritMod(contextemetier, Convert.ToInt64(stModele.No_CritMod), null);
                critmod = metiermodele.GetCritMod(Convert.ToInt64(stModele.No_CritMod));
            }
            else
            {
                if (stModele.No_Modele != "")
                {
                    metiermodele = MetierModele.LoadFromModeleOnly(contextemetier, Convert.ToInt64(stModele.No_Modele), false, null);
                    critmod = metiermodele.GetCritMod(metiermodele.AddCritMod());
                }
                else
                {
                    metiermodele = new MetierModele();
                    critmod = metiermodele.GetCritMod(metiermodele.AddCritMod());
                }
            }

            // Classification ids must parse as numbers here; ForceChampsDefaut above has replaced
            // the empty and "%nil%" ones.
            metiermodele.SetModeleGrilleTaille(Convert.ToInt64(stModele.No_Grille_Taille));
            metiermodele.SetModeleSous_Famille(Convert.ToInt64(stModele.No_Sous_Famille));
            metiermodele.SetModeleCategorie(1, Convert.ToInt64(stModele.No_Categorie1), "");
            metiermodele.SetModeleCategorie(2, Convert.ToInt64(stModele.No_Categorie2), "");
            metiermodele.SetModeleCategorie(3, Convert.ToInt64(stModele.No_Categorie3), "");
            metiermodele.SetModeleCategorie(4, Convert.ToInt64(stModele.No_Categorie4), "");
            metiermodele.SetModeleMarque(Convert.ToInt64(stModele.No_Marque));
            metiermodele.SetModeleLibelle(stModele.LibelleModele);
            metiermodele.SetModeleCode_Modele(stModele.Code_Modele);
            metiermodele.SetModeleGroupeTaxe(Convert.ToInt64(No_Groupe_Impot));
            metiermodele.SetModeleEtiquette(Convert.ToInt64(No_Etiquette));
            metiermodele.SetModeleEcoTaxe(stModele.Ecotaxe);
            metiermodele.SetModeleCodeRef(stModele.MCodeRef);

            // An empty imported zoning keeps the stored one; only a different non-empty value is
            // written.
            if (stModele.ZoneModele != "" && metiermodele.GetModeleZonage() != stModele.ZoneModele)
            {
                metiermodele.SetModeleZonage(stModele.ZoneModele);
            }
            metiermodele.SetModeleCodeDouane(stModele.CodeDouane);
            metiermodele.garantielegale = stModele.garantielegale;
            metiermodele.garantiedure = stModele.garantiedure;
            metiermodele.SetModelePays(stModele.NoPays);

            // Indices is parsed as an integer. Weight accepts a comma or a dot and is truncated to
            // whole grams, so "1,75" gives 1.
            if (stModele.Indices != "")
                metiermodele.SetModeleEncombrement(Convert.ToInt32(stModele.Indices));
            if (stModele.Poids != "")
                metiermodele.SetModelePoids((int)Convert.ToDecimal(stModele.Poids.Replace(',', '.'), CultureInfo.InvariantCulture), UnitePoid.Gramme);
            // Dimensions are written only when all three are supplied.
            if (stModele.Longueurs != "" && stModele.Largeurs != "" && stModele.Hauteurs != "")
            {
                metiermodele.SetModeleHauteur(Convert.ToInt32(stModele.Hauteurs), UniteMettre.Centimetre);
                metiermodele.SetModeleLargeur(Convert.ToInt32(stModele.Largeurs), UniteMettre.Centimetre);
                metiermodele.SetModeleLongueur(Convert.ToInt32(stModele.Longueurs), UniteMettre.Centimetre);
            }

            // The byte loop stops at 60 model properties. Dates go through FormatDate.GetDate, and
            // DateTime.MinValue or an exception gives "". Numbers are normalised as in Import.
            // Text, comment and list types pass true as the last argument; other types pass false.
            for (byte numprop = 1; numprop <= stModele.ProprieteModele.Length; ++numprop)
            {
                if (numprop > 60)
                    break;
                const bool isModele = true;
                TypePropriete param = (TypePropriete)contextemetier.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + numprop.ToString());
                string formulePropriete = contextemetier.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + numprop.ToString());
                switch (param)
                {
                    case TypePropriete.DATE:
                        {
                            string itst2 = stModele.ProprieteModele[numprop - 1];
                            metiermodele.SetModelePropriete(numprop, "", false);
                            if (itst2 != null && itst2 != "")
                            {
                                try
                                {
                                    DateTime dt = FormatDate.GetDate(itst2);
                                    if (dt == DateTime.MinValue)
                                        metiermodele.SetModelePropriete(numprop, "", false);
                                    else
                                        metiermodele.SetModelePropriete(numprop, dt.ToString("yyyy-MM-dd"), false);
                                }
                                catch (Exception ex)
                                {
                                    MessageErr(CodageModele(stModele));
                                    MessageErr(LoadPack.StringFormat("Erreur de format de date pour la propriété {0} : {1} : {2}", numprop, itst2, ex.ToString()));
                                    metiermodele.SetModelePropriete(numprop, "", false);
                                }
                            }
                        }
                        break;
                    case TypePropriete.NUMERIQUE:
                        {
                            String doubleString = stModele.ProprieteModele[numprop - 1];
                            metiermodele.SetModelePropriete(numprop, "", false);
                            if (doubleString != null && doubleString != "" && FormatString.IsNumeric(doubleString))
                            {
                                doubleString = doubleString.Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
                                doubleString = doubleString.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
                                metiermodele.SetModelePropriete(numprop, Convert.ToDecimal(doubleString).ToString("n2", NumberFormatInfo.InvariantInfo), false);
                            }
                        }
                        break;
                    case TypePropriete.TEXT:
                    case TypePropriete.tpCommentaire:
                        metiermodele.SetModelePropriete(numprop, stModele.ProprieteModele[numprop - 1], true);
                        break;
                    case TypePropriete.LISTE:
                        metiermodele.SetModelePropriete(numprop, stModele.ProprieteModele[numprop - 1], true);
                        break;
                    default:
                        metiermodele.SetModelePropriete(numprop, stModele.ProprieteModele[numprop - 1], false);
                        break;
                }
            }

            // Conversion des prix d'achat ttc -> ht et net
            if (_InfoImportation[OptionImportion.PASurTTC].TBool == TBool.True)
            {
                // The rate is the first tax (ordre 1) of the group whose dates cover the current
                // UTC date.
                decimal taux = (decimal)contextemetier.SQLReader($"SELECT taux FROM groupe_taxe LEFT JOIN taxe USING(no_groupe_taxe) LEFT JOIN tauxtaxe USING(no_taxe) WHERE no_groupe_taxe = {No_Groupe_Impot} AND date_debut <= '{StringSQL.FormatSQLDate(DateTime.UtcNow)}' AND (date_fin IS NULL OR date_fin >= '{StringSQL.FormatSQLDate(DateTime.UtcNow)}') and ordre = 1 LIMIT 1");

                foreach (structureTaille st in stModele.Tailles.Values)
                {
                    decimal pcfht = Math.Round(st.PCF * taux / (taux + 1), 2);

                    decimal net = Math.Round((st.PCF - pcfht) * Convert.ToInt32(_InfoImportation[OptionImportion.P100Pa].Donnee) / 100, 2);

                    st.PA_Reel = net;
                    st.PCF = net;
                }
            }


            // Criterion zoning, like model zoning, is written only when it is non-empty and
            // different.
            if (stModele.ZoneCritmod != "" && critmod.Zonage != stModele.ZoneCritmod)
            {
                critmod.SetZonage(stModele.ZoneCritmod);
            }
            // Level numbers may be null for labels that did not match a stored one; SetNiveau also
            // receives the label.
            critmod.SetNiveau(1, stModele.No_Niveau1, stModele.N1);
            critmod.SetNiveau(2, stModele.No_Niveau2, stModele.N2);
            critmod.SetNiveau(3, stModele.No_Niveau3, stModele.N3);
            critmod.SetNiveau(4, stModele.No_Niveau4, stModele.N4);
            critmod.SetLibelle(stModele.LibelleCritere);
            critmod.SetTag(stModele.TagCritere);
            critmod.SetCollection(Convert.ToInt64(stModele.No_Collection), "");
            critmod.SetSaison(Convert.ToInt64(stModele.No_Saison), "");
            critmod.SetPrixDif(stModele.Pm);

            critmod.SetVrac(stModele.Vrac);
            critmod.CodeRef = stModele.CCodeRef;
            // Same conversion rules for the 40 criterion properties.
            for (byte numprop = 1; numprop <= stModele.ProprieteCritmod.Length; ++numprop)
            {
                if (numprop > 40)
                    break;
                const bool isModele = false;
                TypePropriete param = (TypePropriete)contextemetier.UserParams.GetInt32("Params" + (isModele ? "Mod" : "Crit") + "TypePropriete" + numprop.ToString());
                string formulePropriete = contextemetier.UserParams.GetString("Params" + (isModele ? "Mod" : "Crit") + "FormulePropriete" + numprop.ToString());
                switch (param)
                {
                    case TypePropriete.DATE:
                        {
                            string itst = stModele.ProprieteCritmod[numprop - 1];
                            critmod.SetPropriete(numprop, "", false);
                            if (itst != null && itst != "")
                            {
                                try
                                {
                                    DateTime dt = FormatDate.GetDate(itst);
                                    if (dt == DateTime.MinValue)
                                        critmod.SetPropriete(numprop, "", false);
                                    else
                                        critmod.SetPropriete(numprop, dt.ToString("yyyy-MM-dd"), false);
                                }
                                catch (Exception ex)
                                {
                                    MessageErr(CodageModele(stModele));
                                    MessageErr(LoadPack.StringFormat("Erreur de format de date pour la propriété {0} : {1} : {2}", numprop, itst, ex.ToString()));
                                    critmod.SetPropriete(numprop, "", false);
                                }
                            }
                        }
                        break;
                    case TypePropriete.NUMERIQUE:
                        {
                            String doubleString = stModele.ProprieteCritmod[numprop - 1];
                            critmod.SetPropriete(numprop, "", false);
                            if (doubleString != null && doubleString != "" && FormatString.IsNumeric(doubleString))
                            {
                                doubleString = doubleString.Replace(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
                                doubleString = doubleString.Replace(".", NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
                                critmod.SetPropriete(numprop, Convert.ToDecimal(doubleString).ToString("n2", NumberFormatInfo.InvariantInfo), false);
                            }
                        }
                        break;
                    case TypePropriete.TEXT:
                    case TypePropriete.tpCommentaire:
                        critmod.SetPropriete(numprop, stModele.ProprieteCritmod[numprop - 1], true);
                        break;
                    case TypePropriete.LISTE:
                        critmod.SetPropriete(numprop, stModele.ProprieteCritmod[numprop - 1], true);
                        break;
                    default:
                        critmod.SetPropriete(numprop, stModele.ProprieteCritmod[numprop - 1], false);
                        break;
                }
            }

            // The packing grid is resolved again by name; an empty name clears it.
            if (stModele.NomGrilleColis != "")
            {
                MetierColis metiercolis = MetierColis.LoadFromColisGrilleLibelle(contextemetier, stModele.NomGrilleColis);
                critmod.SetNoColisGrille(metiercolis.GetColisGrilleNoColisGrille());
            }
            else
                critmod.SetNoColisGrille(null);

            // For an existing criterion with ForceModele off, the model is marked with
            // ForceNonModification before saving.
            if (_InfoImportation[OptionImportion.ForceModele].TBool == 0 && stModele.No_CritMod != "")
                metiermodele.ForceNonModification();

            TypeMedia mediaPhoto = (TypeMedia)_InfoImportation[OptionImportion.TypeMedia].Donnee;
            // Photos are written only when ModifPhoto is set. An empty list clears the sequence;
            // otherwise a new sequence is saved and its number set on the criterion. A failure is
            // logged, and the model is still saved.
            if (stModele.ModifPhoto)
            {
                if (stModele.Photos.Count == 0)
                {
                    critmod.SetNoSequencePhoto(null);
                }
                else
                {
                    // Photos are added by local file path with the media type from TypeMedia,
                    // after SetOldNoSequencePhoto receives the previous sequence number.
                    ralrifen_Systeme.Utilitaire.MetierSequencePhoto sequencePhoto = new ralrifen_Systeme.Utilitaire.MetierSequencePhoto(contextemetier.UserParams);
                    sequencePhoto.SetOldNoSequencePhoto(stModele.No_SequencePhoto);
                    foreach (_Photo photo in stModele.Photos)
                        sequencePhoto.AddPhoto(photo.NamePhoto, mediaPhoto);

                    try
                    {
                        sequencePhoto.Sauvegarde(contextemetier, true);
                        critmod.SetNoSequencePhoto(sequencePhoto.GetSequencePhotoNoSequencePhoto());
                        _IExtracteur.Message(LoadPack.StringFormat("Importation photo de : {0}", stModele.CheminDeLaPhoto));
                    }
                    catch (Exception ex)
                    {
                        MessageErr(LoadPack.StringFormat("Erreur d'importation photo de : {0}", stModele.CheminDeLaPhoto));
                        IExtracteur.WriteException(ex);
                    }
                }
            }

            decimal pf = -1;
            decimal pv = -1;
            decimal pfht = -1;
            decimal pa_reel = -1;

            // Code type for barcodes, this time including CodeDoublon. Generated codes are off for
            // TTypeDeCode.Polaris and otherwise follow NotCodeMove.
            TTypeDeCode typeCode = TTypeDeCode.Gencod;
            if (_InfoImportation[OptionImportion.CodePolaris].TBool == TBool.True)
                typeCode = TTypeDeCode.Polaris;
            else if (_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True)
                typeCode = TTypeDeCode.Autre;
            else if (_InfoImportation[OptionImportion.CodeDoublon].TBool == TBool.True)
                typeCode = TTypeDeCode.Doublon;

            bool generatedcode = false;
            if (typeCode == TTypeDeCode.Polaris)
            { generatedcode = false; }
            else
            { generatedcode = _InfoImportation[OptionImportion.NotCodeMove].TBool == TBool.False; }

            MetierGencod metiergencod = metiermodele.AddGencod(contextemetier, true, generatedcode, typeCode);
            // A grid missing from the usable list stops this model before the save.
            if (!listGrille.ContainsKey(stModele.No_Grille_Taille))
            {
                MessageErr(LoadPack.StringFormat("La grille de taille du modèle est en quarantaine : {0}", CodageModele(stModele)));
                return;
            }

            Dictionary<string, _ITaille> dictgrille = listGrille[stModele.No_Grille_Taille];
            foreach (structureTaille structuretailles in stModele.Tailles.Values)
            {
                if (dictgrille.ContainsKey(structuretailles.Taille))
                {
                    // "_auto_" barcodes ask for a generated code, added only when the criterion
                    // has no plain barcode for this size. The pattern is DebutGencod padded to 12
                    // characters with "_" plus "<key>", so "123" gives "123" followed by nine
                    // underscores and "<key>".
                    if (structuretailles.Gencod.IndexOf("_auto_") >= 0)
                    {
                        long cptgencod = 0;
                        if (dictgrille[structuretailles.Taille].No_LibTaille != "" && stModele.No_CritMod != "")
                        {
                            // Counts plain barcodes already stored for this criterion and size; a
                            // new criterion skips the query and always generates.
                            cptgencod = Convert.ToInt64(contextemetier.SQLReader($"SELECT count(*) FROM code AS c LEFT JOIN critcode AS cc ON(cc.no_code = c.no_code) WHERE cc.no_libtaille = {dictgrille[structuretailles.Taille].No_LibTaille} and cc.no_critmod = {stModele.No_CritMod} AND c.type = {(int)TTypeDeCode.Gencod}"));
                        }
                        if (cptgencod == 0)
                        {
                            string DebutAuto = _InfoImportation[OptionImportion.DebutGencod].String;
                            DebutAuto = DebutAuto.PadRight(12, '_') + "<key>";
                            metiergencod.AddGencodAutoCalcul(critmod, metiermodele.GetTaille(Convert.ToInt64(dictgrille[structuretailles.Taille].No_LibTaille)), DebutAuto);
                            ModifModele = true;
                        }
                    }
                    else if (structuretailles.Gencod != "")
                    {
                        // A null No_Code from AddGencod marks the model as modified, so it is
                        // saved even without other changes.
                        Int64? err = metiergencod.AddGencod(critmod, metiermodele.GetTaille(Convert.ToInt64(dictgrille[structuretailles.Taille].No_LibTaille)), structuretailles.Gencod).No_Code;
                        if (err == null)
                            ModifModele = true;
                    }
                    if (structuretailles.GencodBis != "")
                    {
                        Int64? err = metiergencod.AddGencod(critmod, metiermodele.GetTaille(Convert.ToInt64(dictgrille[structuretailles.Taille].No_LibTaille)), structuretailles.GencodBis).No_Code;
                        if (err == null)
                            ModifModele = true;
                    }
                }
                // Each size's four prices are compared with the previous size, and any difference
                // switches on the price-difference flag. Example: size 38 at 50.00 then size 40 at
                // 55.00 sets Pm. For an existing criterion, the switch also marks the model
                // modified.
                if ((pf != -1))
                {
                    if ((!((pf == structuretailles.PCF) && (pv == structuretailles.Pv) && (pa_reel == structuretailles.PA_Reel) && (pfht == structuretailles.PvHT))))
                    {
                        if (stModele.No_CritMod == "")
                        {
                            stModele.Pm = true;
                            critmod.SetPrixDif(true);
                        }
                        else if (critmod.Pm == false)
                        {
                            critmod.SetPrixDif(true);
                            ModifModele = true;
                            stModele.Pm = true;
                        }
                    }
                }

                // The current size becomes the reference for the next one; pf = -1 marks the first
                // size, which is never compared.
                pf = structuretailles.PCF;
                pv = structuretailles.Pv;
                pfht = structuretailles.PvHT;
                pa_reel = structuretailles.PA_Reel;

            }

            // Articles go to the model's own store when it has one, otherwise to every import
            // store.
            List<string> listemagasin = null;
            if (stModele.No_Magasin != "")
            {
                listemagasin = new List<string>();
                listemagasin.Add(stModele.No_Magasin);
            }
            else
                listemagasin = _ListMagasin;

            bool creation = false;
            foreach (string no_magasin in listemagasin)
            {
                Dictionary<string, int> dictailleexiste = new Dictionary<string, int>();
                decimal pa = 0;
                decimal pamp = 0;
                decimal pcf = 0;
                decimal pva = 0;
                decimal pvaht = 0;
                bool test = false;
                // For an existing criterion with uniform prices, the stored prices of the first
                // article in the store replace the imported ones for every size. The stored sizes
                // and their qsm are also read, so existing articles can be recognised.
                if (stModele.No_CritMod != "")
                {
                    if (!stModele.Pm)
                    {
                        decimal r_pcf = 0;
                        decimal r_pa = 0;
                        decimal r_pv = 0;
                        decimal r_pamp = 0;
                        decimal r_pvht = 0;
                        // Only the first row returned for the criterion and store is read.
                        SQLDirectReader selectPrix = new SQLDirectReader(_IExtracteur.SqlConnection, string.Format("SELECT a.pa_hc, a.pa, a.pva, a.pamp, a.pvaht FROM article AS a WHERE a.no_critmod = '{0}' AND a.no_magasin = '{1}'", stModele.No_CritMod, no_magasin));
                        selectPrix.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            if (SqlDataResult.DataReader.Read())
                            {
                                test = true;
                                r_pcf = SqlDataResult.DataReader.GetDecimal(0);
                                r_pa = SqlDataResult.DataReader.GetDecimal(1);
                                r_pv = SqlDataResult.DataReader.GetDecimal(2);
                                r_pamp = SqlDataResult.DataReader.GetDecimal(3);
                                r_pvht = SqlDataResult.DataReader.GetDecimal(4);
                            }
                        };
                        selectPrix.Execute(Source);
                        if (test)
                        {
                            pcf = r_pcf;
                            pa = r_pa;
                            pva = r_pv;
                            pvaht = r_pvht;
                            pamp = r_pamp;
                        }
                    }
                    // Maps each stored libtaille number to its qsm for this store.
                    contextemetier.SQLReader($"SELECT DISTINCT a.no_libtaille, a.qsm FROM article AS a WHERE a.no_critmod = '{stModele.No_CritMod}' AND a.no_magasin = '{no_magasin}'", data =>
                    {
                        dictailleexiste.Add(data.DataReader.GetString(0), data.DataReader.GetInt32(1));
                    });
                }

                foreach (structureTaille structuretaille in stModele.Tailles.Values)
                {
                    if (!test)
                    {
                        pa = structuretaille.PA_Reel;
                        pcf = structuretaille.PCF;
                        pva = structuretaille.Pv;
                        pvaht = structuretaille.PvHT;
                        pamp = structuretaille.PA_Reel;
                    }
                    if (dictgrille.ContainsKey(structuretaille.Taille))
                    {
                        if (dictailleexiste.ContainsKey(dictgrille[structuretaille.Taille].No_LibTaille))
                        {
                            // An existing article only gets a queued stock alert update when its
                            // value differs. It is re-added only when the model changed and prices
                            // are uniform.
                            if (_InfoImportation[ChampDImportation.StockAlert].Actif && dictailleexiste[dictgrille[structuretaille.Taille].No_LibTaille] != structuretaille.StockA)
                            {
                                InstructionUpdateWithCondition updatestock = new InstructionUpdateWithCondition("article", new Field[] { new Field("qsm", structuretaille.StockA) }, "no_critmod = {0} AND no_libtaille = {1} AND no_magasin = {2}", new Field[] { new Field("no_critmod", stModele.No_CritMod), new Field("no_libtaille", dictgrille[structuretaille.Taille].No_LibTaille), new Field("no_magasin", no_magasin) });
                                instructions.Add(updatestock);
                            }
                            if (stModele.Pm || !ModifModele)
                                continue;
                        }
                        // Currency conversion applies only to imported prices, never to prices
                        // read back from articles. Inversermonnaies swaps source and target, and
                        // sale prices are converted only while ChangementMonnaisPA is 0.
                        if (_ForcerMonnaies && !test)
                        {
                            MetierMonnaiesParites monnaiesource = null;
                            MetierMonnaiesParites monnaiedestination = null;
                            if ((TBool)_InfoImportation[OptionImportion.Inversermonnaies].Donnee == 0)
                            {
                                monnaiesource = RetourMonnaiesMagasin(contextemetier, no_magasin);
                                monnaiedestination = _MetierMonnaiesParites;
                            }
                            else
                            {
                                monnaiedestination = RetourMonnaiesMagasin(contextemetier, no_magasin);
                                monnaiesource = _MetierMonnaiesParites;
                            }
                            // ToConvert works to TailleDecimal places, and sale prices are also
                            // rounded with the configured Arrondi.
                            pcf = monnaiesource.ToConvert(pcf, monnaiedestination, _UserParams.LocalComportement.TailleDecimal);
                            pa = monnaiesource.ToConvert(pa, monnaiedestination, _UserParams.LocalComportement.TailleDecimal);
                            if ((TBool)_InfoImportation[OptionImportion.ChangementMonnaisPA].Donnee == 0)
                            {
                                pva = arrondi.Round(monnaiesource.ToConvert(pva, monnaiedestination, _UserParams.LocalComportement.TailleDecimal), _UserParams.LocalComportement.TailleDecimal);
                                pvaht = arrondi.Round(monnaiesource.ToConvert(pvaht, monnaiedestination, _UserParams.LocalComportement.TailleDecimal), _UserParams.LocalComportement.TailleDecimal);
                            }
                            pamp = monnaiesource.ToConvert(pamp, monnaiedestination, _UserParams.LocalComportement.TailleDecimal);
                        }
                        // One article per store and size; creation records that something new must
                        // be saved.
                        TClassTable article = critmod.AddArticle(contextemetier, Convert.ToInt64(no_magasin), Convert.ToInt64(dictgrille[structuretaille.Taille].No_LibTaille), pcf, pa, pva, pvaht);
                        if (_InfoImportation[ChampDImportation.StockAlert].Actif)
                            article["qsm"] = structuretaille.StockA;
                        creation = true;
                        // A zero price pair is still created and only logged.
                        if (pva == decimal.Zero && pvaht == decimal.Zero)
                            MessageErr(LoadPack.StringFormat("La taille ({0}) pour le modèle ({1}) a un prix de vente à 0", structuretaille.Taille, CodageModele(stModele)));
                    }
                    else
                        MessageErr(LoadPack.StringFormat("La taille ({0}) n'existe pas pour le modèle ({1})", structuretaille.Taille, CodageModele(stModele)));
                }
            }

            // The close handler copies the saved ids back, marks the model imported and refreshes
            // availability; it runs when the transaction raises EvCloture.
            contextemetier.Transaction(true).EvCloture += (sender, e) =>
            {
                // The ids are read from the saved objects at the moment the handler runs.
                stModele.No_CritMod = critmod.No_CritMod.ToString();
                stModele.No_Modele = metiermodele.GetModeleNoModele().ToString();
                stModele.DejaImporter = true;
                if (stModele.No_CritMod != "" && stModele.No_CritMod != null)
                    DispoModele(contextemetier, stModele, listGrille);
            };
            try
            {
                Instructions replication = new Instructions();
                // The model is saved only when it was modified or articles were created, and it is
                // linked to its reference sub-family when one is known. Queued stock updates are
                // replicated in every case. A cancel rolls back silently; any other error is
                // logged with the model code and rolled back.
                if (ModifModele | creation)
                {
                    _IExtracteur.Message(LoadPack.StringFormat("{1} de : {0}", CodageModele(stModele), creation ? "Importation" : "Modification"));
                    metiermodele.Sauvegarde(contextemetier, true);
                    // The link row pairs No_Ref_Sous_Famille with the model's no_modele field.
                    if (metiermodele.GetPrincipalMagicField("no_modele") != null && stModele.No_Ref_Sous_Famille != "")
                    {
                        InstInsertLienMagic lienrfs = new InstInsertLienMagic("ref_rfs_modele", new Field[] { new Field("no_ref_sous_famille", stModele.No_Ref_Sous_Famille), metiermodele.GetPrincipalMagicField("no_modele") }, false);
                        replication.Add(lienrfs);
                    }
                }
                // Stock updates are appended after the link, so both go out in one replication
                // batch.
                replication.Add(instructions);
                if (replication.Count > 0)
                    contextemetier.SendToReplicateur(replication, Constantes.RepPriorities.ModeleAuto, Constantes.JobTypes.FTP);
                contextemetier.Commit();
            }
            catch (CancelException)
            {
                contextemetier.RollBack();
            }
            catch (Exception ex)
            {
                MessageErr(CodageModele(stModele));
                MessageErr(LoadPack.StringFormat("Erreur d'importation de : {0}", CodageModele(stModele)));
                IExtracteur.WriteException(ex);
                contextemetier.RollBack();
            }
        }

        /// <summary>
        /// Writes availability for each size present in the grid, using the values collected in
        /// Import, and saves it.
        /// </summary>
        private void DispoModele(ContexteMetier contextemetier, StuctureModele stModele, Dictionary<string, Dictionary<string, _ITaille>> ListGrille)
        {
            // Nothing is written when the grid list is missing or lacks the model's grid; sizes
            // not in the grid are skipped.
            if (ListGrille != null && ListGrille.ContainsKey(stModele.No_Grille_Taille))
            {
                Dictionary<string, _ITaille> dictgrille = ListGrille[stModele.No_Grille_Taille];
                MetierDisponibilite metierdispo = MetierDisponibilite.LoadFromCritmod(contextemetier, stModele.No_CritMod, true);
                foreach (structureTaille taille in stModele.Tailles.Values)
                {
                    if (dictgrille.ContainsKey(taille.Taille))
                        metierdispo.AddDispo(Convert.ToInt64(dictgrille[taille.Taille].No_LibTaille), taille.TypeDispo, taille.DateDispo, taille.StockFourn, taille.TypeDispoPack, taille.DateDispoPack, taille.DateMEP, taille.VracTaille, taille.TailleFour);
                }
                metierdispo.Sauvegarde(contextemetier, true);
            }
        }

        /// <summary>
        /// Turns "" and "%nil%" into 16384, the value used throughout this class for an unresolved
        /// classification number.
        /// </summary>
        private void ForceChampsDefaut(ref string No_Interne)
        {
            if (No_Interne == "" || No_Interne == "%nil%")
                No_Interne = "16384";
        }

        /// <summary>
        /// Resets progress and clears the model dictionary before parsing; _DicGrille and the
        /// caches are not cleared here.
        /// </summary>
        protected override void Init(ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des modèles"), LoadPack.Translate("Traitement du fichier"), false));
            Source.Stats.Invalidate();
            IExtracteur.Message(LoadPack.Translate("Traitement des modèles"));
            _DicListeModele.Clear();
        }

        /// <summary>
        /// Sends _Instructions for replication in every case; the message is logged only when the
        /// list is non-empty.
        /// </summary>
        protected override void Fin(ProgressTraitment Source)
        {
            if (_Instructions.Count > 0)
                IExtracteur.Message(LoadPack.Translate("Création des nouveaux mappages"));
            IExtracteur.CreateContexteMetier().SendToReplicateur(20, _Instructions, Constantes.RepPriorities.ModeleAuto, Constantes.JobTypes.FTP);
        }

        /// <summary>
        /// Model identifier used in messages: the uppercased code, a dash, then the four level
        /// labels passed through SansChaineVide.
        /// </summary>
        private string CodageModele(StuctureModele StuctureModele)
        {
            return string.Format("{0}-{1}", StuctureModele.Code_Modele.ToUpper(), FormatString.SansChaineVide(new string[] { StuctureModele.N1, StuctureModele.N2, StuctureModele.N3, StuctureModele.N4 }));
        }

        /// <summary>
        /// Lists the model's size labels in upper case, separated by ", " in insertion order, for
        /// messages: sizes "38" and "40" give "38, 40".
        /// </summary>
        private string CodageGrille(StuctureModele StuctureModele)
        {
            StringBuilder sb = new StringBuilder();
            int cpt = 0;
            foreach (structureTaille st in StuctureModele.Tailles.Values)
            {
                if (cpt > 0)
                    sb.Append(", ");
                sb.Append(st.Taille.ToUpper());
                cpt++;
            }
            return sb.ToString();
        }

        #endregion
    }
}
