/*
 * Holds the constructor and lookup caches of the model importer. The constructor parses the season
 * and brand identifiers, treating null or empty as 0, converts the shop list to numbers, builds
 * the RModele helper and makes sure a photo working folder exists. getmagasin turns a shop number
 * into its shop code through one SQL query per new number and keeps the result in magasins.
 * CodageModele builds a model key from the upper-cased model code and the four level labels. The
 * dictionaries are per-instance caches that start empty for each importer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TemplateObjet.API;
using RepGestionBase;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using mellaNia.Utilitaire;
using mellaNia.Common;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Extracteur, IModeleRef
    {

        /// <summary>
        /// Only 0 becomes null; null stays null and any other value passes through unchanged, so 0
        /// gives null and 5 gives 5.
        /// </summary>
        public static long? ZeroToNull(long? value)
        {
            if (value == 0) return null;
            return value;
        }

        /// <summary>
        /// Lists of MetierGrilleTaille grouped under a string key, one list per key.
        /// </summary>
        Dictionary<string, List<MetierGrilleTaille>> DicGroupMetierGT = new Dictionary<string, List<MetierGrilleTaille>>();
        private long? getmagasin(ContexteMetier contextemetier, long? no)
        {
            // A missing shop number returns null without touching the database.
            if (!no.HasValue) return null;
            if (magasins.ContainsKey(no.Value) == true)
                return magasins[no.Value];
            // Run only on a cache miss, with the number formatted straight into the SQL text.
            object ocode = contextemetier.SQLReader(String.Format("SELECT code_magasin FROM magasin where no_magasin = {0}", no.Value));
            // A null result is not cached, so an unknown shop number is queried again on every
            // call.
            if (ocode != null)
            {
                long code = Convert.ToInt32(ocode);
                magasins.Add(no.Value, code);
                return code;
            }
            return null;
        }

        Dictionary<long, GroupRef> dicMarque = new Dictionary<long, GroupRef>();
        /// <summary>
        /// Shop number to shop code, filled only by getmagasin.
        /// </summary>
        Dictionary<long, long> magasins = new Dictionary<long, long>();

        private GroupRef Fournisseur = new GroupRef();

        Dictionary<string, GroupRef> _DicPays = new Dictionary<string, GroupRef>();
        Dictionary<string, Nullable<long>> _CacheCollection = new Dictionary<string, long?>();
        Dictionary<string, string> _CacheCategorie1 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheCategorie2 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheCategorie3 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheCategorie4 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheNiveau1 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheNiveau2 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheNiveau3 = new Dictionary<string, string>();
        Dictionary<string, string> _CacheNiveau4 = new Dictionary<string, string>();
        Dictionary<string, StructureModele> _DicListeModele = new Dictionary<string, StructureModele>();
        Dictionary<string, StuctureGrille> _DicGrille = new Dictionary<string, StuctureGrille>();
        Dictionary<string, string> _DiclibelleGrille = new Dictionary<string, string>();
        /// <summary>
        /// Returns the same dictionary instance, so callers see and can change the importer's own
        /// model list.
        /// </summary>
        public Dictionary<string, StructureModele> DicListeModele
        {
            get { return _DicListeModele; }
        }


        /// <summary>
        /// Each Open flag reads and writes its backing field with no other logic.
        /// </summary>
        public bool OpenSous_Famille
        {
            get { return _OpenSous_Famille; }
            set { _OpenSous_Famille = value; }
        }

        public bool OpenCollection
        {
            get { return _OpenCollection; }
            set { _OpenCollection = value; }
        }
        public bool OpenMagasin
        {
            get { return _OpenMagasin; }
            set { _OpenMagasin = value; }
        }
        public bool OpenSaison
        {
            get { return _OpenSaison; }
            set { _OpenSaison = value; }
        }
        public bool OpenMarque
        {
            get { return _OpenMarque; }
            set { _OpenMarque = value; }
        }
        public bool OpenCategorie1
        {
            get { return _OpenCategorie1; }
            set { _OpenCategorie1 = value; }
        }
        public bool OpenCategorie2
        {
            get { return _OpenCategorie2; }
            set { _OpenCategorie2 = value; }
        }
        public bool OpenCategorie3
        {
            get { return _OpenCategorie3; }
            set { _OpenCategorie3 = value; }
        }
        public bool OpenCategorie4
        {
            get { return _OpenCategorie4; }
            set { _OpenCategorie4 = value; }
        }
        public bool OpenNiveau1
        {
            get { return _OpenNiveau1; }
            set { _OpenNiveau1 = value; }
        }
        public bool OpenNiveau2
        {
            get { return _OpenNiveau2; }
            set { _OpenNiveau2 = value; }
        }
        public bool OpenNiveau3
        {
            get { return _OpenNiveau3; }
            set { _OpenNiveau3 = value; }
        }
        public bool OpenNiveau4
        {
            get { return _OpenNiveau4; }
            set { _OpenNiveau4 = value; }
        }
        string _Chemindetravail = "";
        public string No_Param_Referencier
        {
            get { return _No_Param_Referencier; }
        }
        public IModeleNew(IExtracteur IExtracteur
            , TemplateObjet.ParamsControl.IParamsValues UserParams
            , OptionImp OptionImp
            , string No_Param_Referencier
            , string No_Collection
            , string No_Marque
            , string No_Saison
            , List<string> ListMagasin
            , bool ForcerMonnaies
            , string No_Monnaies)
            : base(IExtracteur, UserParams, OptionImp, No_Param_Referencier, No_Collection, ForcerMonnaies, No_Monnaies)
        {

            // A null or empty season means 0. Any other text must be numeric, or Convert.ToInt64
            // throws FormatException.
            if (No_Saison != null && No_Saison != "")
            {
                _No_Saison = Convert.ToInt64(No_Saison);
            }
            else
            {
                _No_Saison = 0;
            }

            // ListMagasin must not be null, and every entry must parse as a long. ToList builds a
            // new list, so later edits to the caller's list are not seen here.
            _ListMagasin = ListMagasin.Select(x => Convert.ToInt64(x)).ToList();
            if (No_Marque != null && No_Marque != "")
            {
                _No_Marque = Convert.ToInt64(No_Marque);
            }
            else
            {
                _No_Marque = 0;
            }
            // RModele receives the raw brand string, not the parsed _No_Marque.
            _RModele = new RModele(this, No_Marque);
            // The folder name is appended straight to TmpPath, so it lands inside that folder only
            // if TmpPath ends with a path separator.
            _Chemindetravail = this.IExtracteur.TmpPath + "import-photo";
            if (!System.IO.Directory.Exists(_Chemindetravail))
            {
                System.IO.Directory.CreateDirectory(_Chemindetravail);
            }
        }

        /// <summary>
        /// Replication instructions kept by string key for this importer instance.
        /// </summary>
        Dictionary<string, RepGestionBase.Replication.InstInsertToUpdateMagic> _DicInstruction = new Dictionary<string, RepGestionBase.Replication.InstInsertToUpdateMagic>();
        public override TImp TypeImport { get { return TImp.Modele; } }

        /// <summary>
        /// Key is the upper-cased model code, a dash, then what FormatString.SansChaineVide returns
        /// for the four LibellePolaris values. For example, code "ab12" starts the key with
        /// "AB12-". Niveau1 to Niveau4 must all be non-null, or building the array throws
        /// NullReferenceException.
        /// </summary>
        private static string CodageModele(StructureModele StructureModele)
        {
            return string.Format("{0}-{1}", StructureModele.Code_Modele.ToUpper(), FormatString.SansChaineVide(new string[]{
                            StructureModele.Niveau1.LibellePolaris,
                            StructureModele.Niveau2.LibellePolaris,
                            StructureModele.Niveau3.LibellePolaris,
                            StructureModele.Niveau4.LibellePolaris,
                        }));
        }



    }
}
