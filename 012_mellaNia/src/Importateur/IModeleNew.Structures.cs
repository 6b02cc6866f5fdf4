/*
 * Provides the data shapes and helper routines behind the model import in this partial class.
 * During a run, Init resets the progress display and clears the per-run model dictionary, and Fin
 * sends the replication instructions collected in _Instructions. Between these calls, a
 * StructureModele holds one model with its sizes, keyed by barcode, and each size holds its
 * per-store orders. CalculCde folds those orders into per-store totals, and DispoModele writes
 * size availability for a model using a size grid lookup. _Pays resolves country names against the
 * database and caches them in _DicPays, and the DataContract classes describe a JSON photo-search
 * response.
 */
using ICSharpCode.SharpZipLib.Zip;
using LoadResources;
using norteRo.Metier.Mouvement;
using RepClient;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using TemplateObjet.API;
using TemplateObjet;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : mellaNia.Utilitaire.Extracteur, IModeleRef
    {
        /// <summary>
        /// Flattens an exception chain into text lines, starting with the outermost exception and
        /// following InnerException. For each exception it appends a "Message : ", "Source : " and
        /// "StackTrace : " header, each followed by that text split on '\n'. The lines are appended
        /// to the caller's list, which is never cleared.
        /// </summary>
        static void WriteException(Exception e, List<string> erreurs)
        {
            for (; e != null; e = e.InnerException)
            {
                erreurs.Add("Message : ");
                erreurs.AddRange(e.Message.Split('\n'));
                erreurs.Add("Source : ");
                erreurs.AddRange(e.Source.Split('\n'));
                erreurs.Add("StackTrace : ");
                erreurs.AddRange(e.StackTrace.Split('\n'));
            }
        }

        /// <summary>
        /// Writes availability for every size of the model whose label appears in the model's size
        /// grid. Nothing happens when ListGrille is null or has no entry for the grid number. Sizes
        /// with an empty label, or with a label missing from the grid's map, are skipped without
        /// notice. The availability object is saved once, after all sizes have been added.
        /// </summary>
        static void DispoModele(RepGestionBase.ContexteMetier contextemetier, StructureModele stModele, Dictionary<long?, Dictionary<string, _ITaille>> ListGrille)
        {
            if (ListGrille != null && ListGrille.ContainsKey(stModele.GrilleTaille.No.Value))
            {
                Dictionary<string, _ITaille> listTaille = ListGrille[stModele.GrilleTaille.No.Value];

                MetierDisponibilite dispoModele = MetierDisponibilite.LoadFromCritmod(contextemetier, stModele.No_CritMod.Value, true);
                foreach (var item in stModele._Tailles.Values)
                {
                    if (item.Taille != null && item.Taille != "")
                    {
                        if (listTaille.ContainsKey(item.Taille))
                        {
                            // The grid's size label number is stored as a string and converted to
                            // a long here.
                            dispoModele.AddDispo(Convert.ToInt64(listTaille[item.Taille].No_LibTaille), item.TypeDispo, item.DateDispo, item.StockFourn.Value, item.TypeDispoPack, item.DateDispoPack, item.DateMEP, item.VracTaille, item.TailleFour);
                        }
                    }
                }
                dispoModele.Sauvegarde(contextemetier, true);
            }
        }
        /// <summary>
        /// Takes the reference by ref so that a null argument can be replaced with a new instance.
        /// A missing number falls back to a fixed default, and null labels become empty strings.
        /// Because the No setter stores 0 as null, a group numbered 0 also receives the default.
        /// </summary>
        static void ForceChampsDefaut(ref GroupRef GroupRef)
        {
            if (GroupRef == null)
                GroupRef = new GroupRef();
            if (!GroupRef.No.HasValue)
                GroupRef.No = 16384;
            if (GroupRef.LibelleFourn == null)
                GroupRef.LibelleFourn = "";
            if (GroupRef.LibellePolaris == null)
                GroupRef.LibellePolaris = "";
        }

        /// <summary>
        /// Replaces all progress steps with a single file-processing step and redraws the display.
        /// It also empties _DicListeModele so that models from an earlier run do not carry over.
        /// </summary>
        protected override void Init(ProgressTraitment Source)
        {
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des modèles"), LoadPack.Translate("Traitement du fichier"), false));
            Source.Stats.Invalidate();

            _IExtracteur.Message(LoadPack.Translate("Traitement des modèles"));
            _DicListeModele.Clear();
        }

        protected override void Fin(ProgressTraitment Source)
        {
            // The message appears only when instructions are pending, but the send below runs in
            // every case.
            if (_Instructions.Count > 0)
                _IExtracteur.Message(LoadPack.Translate("Création des nouveaux mappages"));

            Instructions IntructionsFromReplication = new Instructions();
            var contextemetier = _IExtracteur.CreateContexteMetier();
            contextemetier.SendToReplicateur(100, _Instructions, RepCommon.Constantes.RepPriorities.MEDIUM, RepCommon.Constantes.JobTypes.NORMAL);
        }

        /// <summary>
        /// Resolves a supplier's country name to a database country, memoised in _DicPays. The name
        /// is escaped with AddSlash and lower-cased before use, so the cache key and LibelleFourn
        /// hold that escaped form. The SQL compares unaccented forms, so "Équateur" and "equateur"
        /// resolve to the same row.
        /// </summary>
        GroupRef _Pays(RepGestionBase.ContexteMetier ContexteMetier, string pays)
        {
            pays = StringSQL.AddSlash(pays).ToLower();
            if (_DicPays.ContainsKey(pays))
                return _DicPays[pays];

            ContexteMetier.SQLReader(string.Format("SELECT DISTINCT polaris_unaccent(pays), no_pays FROM pays WHERE polaris_unaccent(pays) = polaris_unaccent('{0}') ", pays), (SQLReaderResult data) =>
            {
                // The row callback adds one cache entry per returned row, under the normalised
                // name.
                _DicPays.Add(pays, new GroupRef { LibelleFourn = pays, No = data.DataReader.GetInt64(1), LibellePolaris = data.DataReader.GetString(0) });
            });

            if (_DicPays.ContainsKey(pays))
                return _DicPays[pays];
            // A name that is not found gets a group with no number and is not cached, so the query
            // runs again on the next lookup.
            return new GroupRef { LibelleFourn = pays };
        }

        /// <summary>
        /// One entry of a size grid, looked up by size label in DispoModele, where No_LibTaille
        /// supplies the size number.
        /// </summary>
        class _ITaille
        {
            public int Ordre;
            public string No_LibTaille = "", Libelle = "", LibelleGrille = "";
        }
        public class StuctureGrille
        {
            public long? no_rfs;
            public string clegrille = "";
            public string RFS_Original = "";
            public int Count;
            public string groupeclassification = "";
            public string LibelleRFS = "";
            public List<string> Tailles = new List<string>();

            /// <summary>
            /// Labels are lower-cased and trimmed before storage. Empty labels and repeats are
            /// ignored, and first-insertion order is kept.
            /// </summary>
            public void AddTaille(string libtaille)
            {
                libtaille = libtaille.ToLower().Trim();
                if (libtaille != "" && !Tailles.Contains(libtaille))
                    Tailles.Add(libtaille);
            }
        }

        /// <summary>
        /// Groups size labels under a grid number and scores how well another list of sizes fits
        /// the group.
        /// </summary>
        public class groupegrilles
        {
            public string No_Grille_Taille = "";
            public List<string> Tailles = new List<string>();

            /// <summary>
            /// Returns the fraction of the given sizes that this group contains, or 0 when the two
            /// lists fall on different sides of the IsPaire test. For example, with group
            /// {36,38,40} and input {38,40,42,44}, both lists pass IsPaire and two of four match,
            /// giving 0.5. An empty input list passes IsPaire, so it reaches 0/0, which as a float
            /// is NaN.
            /// </summary>
            public float Compare(List<string> tailles)
            {
                int somme = 0;
                bool testpaire = IsPaire(tailles);
                bool testpaireorigi = IsPaire(Tailles);
                if (testpaire != testpaireorigi)
                    return 0;
                foreach (var item in tailles)
                {
                    if (Tailles.Contains(item))
                        somme++;
                }
                return ((float)somme) / tailles.Count;
            }

            /// <summary>
            /// Returns true for a list that has more than one entry, where every integer entry is
            /// even and at most one entry is not an integer. For example, {"36","38","TU"} gives
            /// true, {"36","37"} gives false, {"XS","S"} gives false, and any one-entry list gives
            /// false. An empty list gives true.
            /// </summary>
            bool IsPaire(List<string> tailles)
            {
                int nan = 0;
                if (tailles.Count == 1) { return false; }
                foreach (string t in tailles)
                    if (FormatString.IsEntier(t))
                    {
                        int a = Convert.ToInt32(t);
                        if ((a & 1) != 1)
                        {
                            continue;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        nan++;
                        if (nan > 1)
                            return false;
                    }
                return true;
            }
            /// <summary>
            /// Merges sizes into the group without duplicates, keeping the existing order and
            /// appending new labels at the end.
            /// </summary>
            public void Add(List<string> tailles)
            {
                foreach (var item in tailles)
                {
                    if (!Tailles.Contains(item))
                        Tailles.Add(item);
                }
            }
        }

        /// <summary>
        /// A mapping between a supplier label and a database label and number.
        /// </summary>
        public class GroupRef
        {
            private long? _No;
            public string LibelleFourn;
            public string LibellePolaris;

            public long? No
            {
                get
                {
                    return _No;
                }
                // Zero is stored as null, so HasValue tells whether a real number was assigned.
                set
                {
                    _No = value;
                    if (_No.HasValue)
                        _No = _No.Value == 0 ? null : _No;
                }
            }
        }

        public class StructStock
        {
            public int stock;
            public long? no_article;
            public long? no_critmod;
            public string libelle = "";
        }

        /// <summary>
        /// One imported model with its classification groups, prices, sizes, photos and order
        /// totals. The constructor sets every GroupRef and string field, so callers can dereference
        /// them without null checks.
        /// </summary>
        public class StructureModele : SerializableJSON<StructureModele>
        {
            public string Code_Modele;
            public string LibelleModele;
            public long? No_Ref_Sous_Famille;
            public string CodeDouane;
            public string garantielegale;
            public string garantiedure;
            public GroupRef Fournisseur;
            public GroupRef Classification;
            public GroupRef Marque;
            public GroupRef Pays;

            public GroupRef Saison;
            public GroupRef Collection;
            public GroupRef Niveau1;
            public GroupRef Niveau2;
            public GroupRef Niveau3;
            public GroupRef Niveau4;
            public GroupRef Categorie1;
            public GroupRef Categorie2;
            public GroupRef Categorie3;
            public GroupRef Categorie4;
            public GroupRef GrilleColis;
            public GroupRef GrilleColis1;
            public GroupRef GrilleColis2;
            public GroupRef GrilleColis3;
            public GroupRef GrilleColis4;
            public GroupRef GrilleTaille;
            public List<GroupRef> NoMagasins;
            public string LibelleCritere;
            public string TagCritere;
            public string ZoneModele;
            public string ZoneCritmod;
            public decimal Ecotaxe;

            public bool ModifModele;
            public bool ModifCritmod;
            public bool Pm;

            internal Dictionary<string, structureTaille> _Tailles;
            /// <summary>
            /// The getter returns a new array on each call, but the size objects inside it are
            /// shared. The setter rebuilds the map keyed by barcode, and sizes without a barcode
            /// get keys "_auto_0", "_auto_1" and so on. When a barcode repeats, the first size is
            /// kept. For example, [A(g1), B(""), C(g1), D(null)] gives g1→A, _auto_0→B and
            /// _auto_1→D, and C is dropped.
            /// </summary>
            public structureTaille[] Tailles
            { get { return _Tailles.Values.ToArray(); }
                set
                {
                    _Tailles.Clear();
                    int cpt = 0;
                    foreach (var item in value)
                    {
                        if (item.Gencod == "" || item.Gencod == null)
                            _Tailles.Add("_auto_" + cpt++, item);
                        else if (!_Tailles.ContainsKey(item.Gencod))
                            _Tailles.Add(item.Gencod, item);
                    }
                }
            }

            public long? No_Modele, No_CritMod;
            public bool DejaImporter;
            public long? No_SequencePhoto;
            public string CheminDeLaPhoto;
            public bool ModifPhoto;
            internal List<_Photo> Photos;

            public bool? Vrac;
            public string Indices;
            public string Poids;
            public string Longueurs;
            public string Largeurs;
            public string Hauteurs;

            public int? MCodeReg;
            public int? CCodeReg;

            public string RFS_Original;
            public string LibelleRFS;
            public string clegrille;
            public string[] ProprieteCritmod;
            public string[] ProprieteModele;
            public decimal? PCF, PA_Reel, Pv;
            public decimal? PvHT;
            public decimal? CoefPa;
            public string Dateprecde;
            public int StockA;
            public string Typeqte;

            /// <summary>
            /// Working map from store code to totals, rebuilt by CalculCde; the list below is the
            /// form that is exposed.
            /// </summary>
            internal Dictionary<int, CdeTotal> _CdeTotals;
            List<CdeTotal> _CdeTotalsList;
            public List<CdeTotal> CdeTotals
            {
                get { return _CdeTotalsList; }
                set { _CdeTotalsList = value; }
            }

            /// <summary>
            /// Rebuilds per-store totals from every size's store orders; call it after the sizes
            /// and their orders are set. A null quantity counts as 0. Stores whose summed quantity
            /// is 0 are left out of CdeTotals.
            /// </summary>
            public void CalculCde()
            {
                _CdeTotals.Clear();
                foreach (var item in Tailles)
                {
                    if (item.CdeMagasins == null || item.CdeMagasins.Length == 0)
                        continue;
                    foreach (var mag in item.CdeMagasins)
                    {
                        if (!_CdeTotals.ContainsKey(mag.CodeMagasin))
                            _CdeTotals.Add(mag.CodeMagasin, new CdeTotal { CodeMagasin = mag.CodeMagasin });
                        _CdeTotals[mag.CodeMagasin].Qte += mag.Qte.GetValueOrDefault();
                        // The store's PCF is used unless it is null or 0. Otherwise the model PCF
                        // is used, and failing that, 0.
                        var pcf = (mag.PCF == 0 ? null : mag.PCF) ?? PCF ?? 0;
                        // A null CoefPa counts as 1, so Pa equals PaTheo in that case. For
                        // example, with model PCF 10, CoefPa 1.2, one order of 2 without a PCF and
                        // one of 3 at PCF 8, the results are Qte 5, PaTheo 44 and Pa 52.8.
                        var coef = CoefPa.GetValueOrDefault(1);
                        _CdeTotals[mag.CodeMagasin].PaTheo += pcf * mag.Qte.GetValueOrDefault();
                        _CdeTotals[mag.CodeMagasin].Pa += pcf * coef * mag.Qte.GetValueOrDefault();
                    }
                }
                var tmp = new List<CdeTotal>();
                foreach (var item in _CdeTotals.Values)
                    if (item.Qte != 0)
                        tmp.Add(item);
                _CdeTotalsList = tmp;
            }

            public StructureModele()
            {
                Code_Modele = LibelleModele = CodeDouane = garantielegale = garantiedure = "";
                Fournisseur = new GroupRef();
                Classification = new GroupRef();
                Marque = new GroupRef();
                Pays = new GroupRef();
                Saison = new GroupRef();
                Collection = new GroupRef();
                Niveau1 = new GroupRef();
                Niveau2 = new GroupRef();
                Niveau3 = new GroupRef();
                Niveau4 = new GroupRef();
                Categorie1 = new GroupRef();
                Categorie2 = new GroupRef();
                Categorie3 = new GroupRef();
                Categorie4 = new GroupRef();
                GrilleColis = new GroupRef();
                GrilleColis1 = new GroupRef();
                GrilleColis2 = new GroupRef();
                GrilleColis3 = new GroupRef();
                GrilleColis4 = new GroupRef();
                GrilleTaille = new GroupRef();
                NoMagasins = new List<GroupRef>();
                LibelleCritere = TagCritere = "";
                ZoneModele = ZoneCritmod = "";
                _Tailles = new Dictionary<string, structureTaille>();
                CheminDeLaPhoto = "";
                Photos = new List<_Photo>();
                Indices = Poids = Longueurs = Largeurs = Hauteurs = "";
                RFS_Original = LibelleRFS = clegrille = "";
                // CoefPa is left null here, and CalculCde then reads it as 1.
                PCF = PA_Reel = Pv = PvHT = 0;
                Dateprecde = "";
                _CdeTotals = new Dictionary<int, CdeTotal>();
            }
        }

        /// <summary>
        /// One size of a model, with prices, availability and the orders placed per store.
        /// </summary>
        public class structureTaille
        {
            public string idTaille;
            public string Taille;
            public string TailleFour;
            public string Gencod, GencodBis;
            public decimal? PCF, PA_Reel, Pv;
            public decimal? PvHT;
            public decimal? FTaille;
            public decimal? QteRef;
            public int? StockA = 0;
            /// <summary>
            /// Both availability types start at -1 cast to the enum, not at the enum's zero value.
            /// </summary>
            public MetierDisponibilite.TypeDispo TypeDispo = (MetierDisponibilite.TypeDispo)(-1);
            public MetierDisponibilite.TypeDispo TypeDispoPack = (MetierDisponibilite.TypeDispo)(-1);
            /// <summary>
            /// Defaults to 0, and DispoModele reads it through .Value.
            /// </summary>
            public int? StockFourn = 0;
            public DateTime? DateDispo, DateDispoPack, DateMEP;
            public bool VracTaille = true;
            internal Dictionary<string, CdeMagasin> _CdeMagasins;
            /// <summary>
            /// The getter returns a new array of the stored orders. The setter rebuilds the map
            /// keyed by the store code as text, and the first order is kept when a store code
            /// repeats.
            /// </summary>
            public CdeMagasin[] CdeMagasins
            {
                get { return _CdeMagasins.Values.ToArray(); }
                set
                {
                    _CdeMagasins.Clear();
                    foreach (var item in value)
                        if (!_CdeMagasins.ContainsKey(item.CodeMagasin.ToString()))
                            _CdeMagasins.Add(item.CodeMagasin.ToString(), item);
                }
            }

            public structureTaille()
            {
                idTaille = Taille = TailleFour = Gencod = GencodBis = "";
                // All size prices, the size factor and the reference quantity start at 0, not
                // null.
                PCF = PA_Reel = Pv = PvHT = FTaille = QteRef = 0;
                _CdeMagasins = new Dictionary<string, CdeMagasin>();
            }
        }

        /// <summary>
        /// Per-store sums produced by CalculCde: quantity, price at PCF, and price after CoefPa.
        /// </summary>
        public class CdeTotal
        {
            public int CodeMagasin, Qte;
            public decimal PaTheo, Pa;
        }
        /// <summary>
        /// An order line for one store on one size; CalculCde reads its store code, quantity and
        /// PCF.
        /// </summary>
        public class CdeMagasin
        {
            public int CodeMagasin;
            public int? Qte, QteEcla;
            public int QtePreEcla, QtePreDejaEcla;
            public bool Existe;
            public decimal? PCF;
            public decimal? PA_Reel;
            public decimal? Pv;
            public decimal? PvHT;
            public int NbColis, NbColis1, NbColis2, NbColis3, NbColis4;
            public int OrderEclatement = -1;
        }

        /// <summary>
        /// Photo content held in memory with its name and an Md5 string, both empty by default.
        /// </summary>
        internal class _Photo
        {
            public byte[] PhotoBytes;
            public string NamePhoto = "";
            public string Md5 = "";
        }

        /// <summary>
        /// JSON contract for a photo-search response, used with the
        /// System.Runtime.Serialization.Json serializer. EmitDefaultValue=false omits null members
        /// on output, and IsRequired=false lets any member be absent on input.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class RecherPhotoWeb
        {
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string cTime;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string ErrMsg;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string error;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string numResults;
            /// <summary>
            /// This initializer runs only for instances built with new. Data-contract
            /// deserialization does not run constructors, so result stays null when the JSON has no
            /// result member.
            /// </summary>
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public Result result = new Result();
        }

        [System.Runtime.Serialization.DataContract]
        public class Result
        {
            /// <summary>
            /// The JSON object's keys "1" to "9" cannot be C# identifiers, so Name maps each key to
            /// P1 to P9. At most nine results are read into this object.
            /// </summary>
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "1")]
            public PhotoWeb P1;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "2")]
            public PhotoWeb P2;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "3")]
            public PhotoWeb P3;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "4")]
            public PhotoWeb P4;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "5")]
            public PhotoWeb P5;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "6")]
            public PhotoWeb P6;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "7")]
            public PhotoWeb P7;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "8")]
            public PhotoWeb P8;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false, Name = "9")]
            public PhotoWeb P9;
        }

        /// <summary>
        /// Describes one photo hit: its identifier, creation date, GTIN fields and image cache and
        /// preview strings, all kept as text.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class PhotoWeb
        {
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string ID;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string dateCreated;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string str_mandant;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string gtin;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string cc_gtin;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache_detail;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache_list;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_cache_info;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_preview;
            [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string img_preview_zoom;
        }
    }
}
