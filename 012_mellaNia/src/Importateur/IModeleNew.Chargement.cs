/*
 * Loads product models from the database into StructureModele objects and merges imported data
 * into them. LoadCritmod fills a model in a fixed order: _LoadCrimod, then _LoadModele, then
 * _LoadTaille. _LoadCrimod and _LoadTaille mostly fill only fields that are still empty, so values
 * already on the model win over stored ones. fusionFiche reads a JSON model from tmpmodele and
 * overlays onto it the fields of the current model that are flagged active in _InfoImportation,
 * plus size, price and store-order data. Lookup helpers resolve suppliers by brand, numbers from
 * mapped labels and sub-families, caching results in dictionaries the caller passes in.
 */
using norteRo.Metier.BaseSetup;
using RepClient;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using LoadResources;
namespace mellaNia.Importateur
{
    public partial class IModeleNew : mellaNia.Utilitaire.Extracteur , IModeleRef
    {
        #region LoadStructure
        /// <summary>
        /// Fills modele from the critmod row numbered noCritmod, along with the labels of its
        /// season, collection, four levels and five parcel grids. Values already on modele are
        /// kept, so this can complete a partly imported model. The exceptions are No_Modele and
        /// No_CritMod, which are overwritten whenever the row is found, and NoMagasins and Pm,
        /// which are reset. If no row matches, the callback never runs and modele is left
        /// untouched; LoadCritmod detects this through No_CritMod.
        /// </summary>
        public static void _LoadCrimod(ContexteMetier ctx, Int64 noCritmod, StructureModele modele, Int64? NoSaison = null)
        {
            // noCritmod is formatted straight into the SQL text. LEFT JOINs keep the critmod row
            // even when a referenced season, collection, level or grid is missing. colisgrille is
            // joined five times under different aliases because each of the five grid columns
            // points to its own row.
            ctx.SQLReader(String.Format(
            @"SELECT c.no_modele, 
                            c.no_critmod,
                            c.no_saison, s.libelle as saison,
                            c.no_collection, co.libelle as collection,
                            c.no_niveau1, n1.libelle as niveau1,
                            c.no_niveau2, n2.libelle as niveau2,
                            c.no_niveau3, n3.libelle as niveau3,
                            c.no_niveau4, n4.libelle as niveau4,
                            c.no_colisgrille, cg.libelle as colisgrille,
                            c.no_colisgrille1, cg1.libelle as colisgrille1,
                            c.no_colisgrille2, cg2.libelle as colisgrille2,
                            c.no_colisgrille3, cg3.libelle as colisgrille3,
                            c.no_colisgrille4, cg4.libelle as colisgrille4,
                            c.vrac, c.libelle, c.zonage, c.tag,
                            c.propriete1, c.propriete2, c.propriete3, c.propriete4, c.propriete5, c.propriete6, c.propriete7, c.propriete8, c.propriete9, c.propriete10,
                            c.propriete11, c.propriete12, c.propriete13, c.propriete14, c.propriete15, c.propriete16, c.propriete17, c.propriete18, c.propriete19, c.propriete20,
                            c.propriete21, c.propriete22, c.propriete23, c.propriete24, c.propriete25, c.propriete26, c.propriete27, c.propriete28, c.propriete29, c.propriete30,
                            c.propriete31, c.propriete32, c.propriete33, c.propriete34, c.propriete35, c.propriete36, c.propriete37, c.propriete38, c.propriete39, c.propriete40,
                            c.no_sequencephoto
                FROM critmod as c 
                LEFT JOIN saison as s USING(no_saison)
                LEFT JOIN collection as co USING(no_collection)
                LEFT JOIN niveau1 as n1 USING(no_niveau1)
                LEFT JOIN niveau2 as n2 USING(no_niveau2)
                LEFT JOIN niveau3 as n3 USING(no_niveau3)
                LEFT JOIN niveau4 as n4 USING(no_niveau4)
                LEFT JOIN colisgrille as cg USING(no_colisgrille)
                LEFT JOIN colisgrille as cg1 on(cg1.no_colisgrille = c.no_colisgrille1)
                LEFT JOIN colisgrille as cg2 on(cg2.no_colisgrille = c.no_colisgrille2)
                LEFT JOIN colisgrille as cg3 on(cg3.no_colisgrille = c.no_colisgrille3)
                LEFT JOIN colisgrille as cg4 on(cg4.no_colisgrille = c.no_colisgrille4)
                WHERE no_critmod = {0}", noCritmod), (data) =>
            {
                // i is a column cursor that walks the SELECT list. Every read and every increment
                // must follow the column order of the query, including for fields that are
                // skipped, or all later fields shift.
                var i = 0;
                modele.No_Modele = data.DataReader.GetInt64(i++);
                modele.No_CritMod = data.DataReader.GetInt64(i++);
                // Unlike the other groups, the season is also replaced when its current number
                // equals NoSaison, so passing the season already on the model makes the stored
                // season replace it. When NoSaison is null the lifted comparison is false, and
                // only a missing season or one without a number is replaced.
                if (modele.Saison == null || !modele.Saison.No.HasValue || modele.Saison.No.Value == NoSaison)
                    modele.Saison = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                // Skips the number and label pair whether or not it was read, keeping the cursor
                // aligned.
                i += 2;
                // The remaining groups are replaced only when missing or lacking a number; a
                // filled group keeps both its number and its label.
                if (modele.Collection == null || !modele.Collection.No.HasValue)
                    modele.Collection = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.Niveau1 == null || !modele.Niveau1.No.HasValue)
                    modele.Niveau1 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.Niveau2 == null || !modele.Niveau2.No.HasValue)
                    modele.Niveau2 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.Niveau3 == null || !modele.Niveau3.No.HasValue)
                    modele.Niveau3 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.Niveau4 == null || !modele.Niveau4.No.HasValue)
                    modele.Niveau4 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.GrilleColis == null || !modele.GrilleColis.No.HasValue)
                    modele.GrilleColis = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.GrilleColis1 == null || !modele.GrilleColis1.No.HasValue)
                    modele.GrilleColis1 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.GrilleColis2 == null || !modele.GrilleColis2.No.HasValue)
                    modele.GrilleColis2 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.GrilleColis3 == null || !modele.GrilleColis3.No.HasValue)
                    modele.GrilleColis3 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                if (modele.GrilleColis4 == null || !modele.GrilleColis4.No.HasValue)
                    modele.GrilleColis4 = new GroupRef()
                    {
                        No = data.DataReader.GetInt64(i),
                        LibelleFourn = "",
                        LibellePolaris = data.DataReader.GetString(i + 1)
                    };
                i += 2;
                // Vrac is nullable, so only an unset value takes the stored flag; a false already
                // on the model is kept.
                if (!modele.Vrac.HasValue)
                    modele.Vrac = data.DataReader.GetBoolean(i);
                i++;
                // For the text fields, null and empty strings both count as unset.
                if (modele.LibelleCritere == "" || modele.LibelleCritere == null)
                    modele.LibelleCritere = data.DataReader.GetString(i);
                i++;
                if (modele.ZoneCritmod == "" || modele.ZoneCritmod == null)
                    modele.ZoneCritmod = data.DataReader.GetString(i);
                i++;
                if (modele.TagCritere == "" || modele.TagCritere == null)
                    modele.TagCritere = data.DataReader.GetString(i);
                i++;
                // The property array is made at least 40 long so the loop below can index slots 0
                // to 39. A longer array keeps its extra slots, and Array.Resize keeps the existing
                // values.
                if (modele.ProprieteCritmod == null)
                    modele.ProprieteCritmod = new string[40];
                else if (modele.ProprieteCritmod.Length < 40) System.Array.Resize<string>(ref modele.ProprieteCritmod, 40);
                // Columns propriete1 to propriete40 map to slots 0 to 39. Each blank slot takes
                // the stored value; filled slots stay as they are.
                for (int x = 0; x < 40; x++)
                {
                    if (modele.ProprieteCritmod[x] == "" || modele.ProprieteCritmod[x] == null)
                        modele.ProprieteCritmod[x] = data.DataReader.GetString(i);
                    i++;
                }
                // no_sequencephoto is the only column this callback checks for a database null,
                // and a photo sequence that is already set is kept.
                if (!data.DataReader.IsDBNull(i) && !modele.No_SequencePhoto.HasValue)
                    modele.No_SequencePhoto = data.DataReader.GetInt64(i);
                i++;
                // The store list is replaced by an empty one and Pm is cleared; _LoadTaille may
                // set Pm again afterwards.
                modele.NoMagasins = new List<GroupRef>();
                modele.Pm = false;
            });
        }

        /// <summary>
        /// Merges the sizes already on modele with the sizes stored for the critmod, and works out
        /// the model-level PCF and Pv. A size whose price equals the model's is stored with a null
        /// price, and Pm is set when sizes disagree on price. The result replaces modele.Tailles,
        /// sorted with MetierGrilleTaille.OrdreNaturel on the size label; modele.Tailles must not
        /// be null on entry.
        /// </summary>
        public static void _LoadTaille(ContexteMetier ctx, Int64 noCritmod, Int64 noMagasin, StructureModele modele)
        {
            // Sizes are keyed by lowercased, trimmed label. When two existing sizes share a key,
            // the first is kept and the rest are dropped: "M " and "m" collapse to the single key
            // "m", which holds the first object.
            var dicTaille = new Dictionary<string, structureTaille>();
            foreach (var item in modele.Tailles)
            {
                var _key = item.Taille.ToLower().Trim();
                if (!dicTaille.ContainsKey(_key))
                {
                    dicTaille.Add(_key, item);
                }
            }
            // listtaille starts with the deduplicated existing sizes; sizes found only in the
            // database are appended to it later.
            var listtaille = new List<structureTaille>();
            listtaille.AddRange(dicTaille.Values);
            // tag records that the first size carrying a price has already copied that price to
            // the model.
            Boolean tag = false;
            // Detects mixed prices. The first priced size sets modele.PCF and Pv, and any later
            // priced size whose pair differs sets Pm and stops the loop. With PCF values 10, 10,
            // 12 and no model price, the first sets the model to 10, the second matches, and the
            // third sets Pm. A model price present before the loop is compared against the first
            // priced size as well.
            foreach (var item in listtaille)
            {
                if (item.PCF != null || item.Pv != null)
                {
                    if (modele.PCF != null || modele.Pv != null)
                    {
                        if (item.PCF != modele.PCF || item.Pv != modele.Pv)
                        {
                            modele.Pm = true; break;
                        }
                    }
                    if (tag == false)
                    {
                        tag = true;
                        modele.PCF = item.PCF;
                        modele.Pv = item.Pv;
                    }
                }
            }
            tag = false;
            // Returns one row per size available for the critmod: the label, the supplier size
            // label, the highest type-1 code linked to that availability, and the article prices
            // for noMagasin. The article join is LEFT, so sizes with no article in that store
            // still come back, with null prices.
            ctx.SQLReader(String.Format(@"SELECT distinct lt.libelle, d.libellefour, (SELECT max(code) FROM code as c LEFT JOIN critcode as cc USING(no_code) WHERE cc.no_dispotaille = d.no_dispotaille and c.type = 1), a.pa_hc as pcf, a.pva, lt.ordre
                FROM dispotaille as d
                LEFT JOIN libtaille as lt USING(no_libtaille)             
                LEFT JOIN article as a ON(a.no_libtaille = d.no_libtaille and a.no_critmod = d.no_critmod and a.no_magasin = {0})
                WHERE d.no_critmod = {1} ORDER BY lt.ordre", noMagasin, noCritmod), (data) =>
            {
                var i = 0;
                structureTaille st = null;
                // The label is normalized the same way as the dictionary keys, so stored sizes
                // match the existing ones.
                var libelle = data.DataReader.GetString(i++).ToLower().Trim();
                // A known size only has its blank TailleFour and Gencod filled. Its own prices are
                // not changed, but the row's prices fill the model price when that is still null
                // or zero.
                if (dicTaille.ContainsKey(libelle))
                {
                    st = dicTaille[libelle];
                    if (st.TailleFour == "" || st.TailleFour == null)
                        st.TailleFour = (data.DataReader.GetString(i) ?? "");
                    i++;
                    if (st.Gencod == "" || st.Gencod == null)
                        st.Gencod = (data.DataReader.GetString(2) ?? "");
                    i++;
                    if (modele.PCF == null || modele.PCF == 0)
                    {
                        // Database nulls are skipped, so a missing article price leaves the model
                        // price as it was.
                        if (!data.DataReader.IsDBNull(i))
                        {
                            modele.PCF = data.DataReader.GetDecimal(i);
                            // A stored zero is turned back into null, so zero never remains as a
                            // model price.
                            if (modele.PCF == 0) modele.PCF = null;
                        }
                    }
                    i++;
                    if (modele.Pv == null || modele.Pv == 0)
                    {
                        if (!data.DataReader.IsDBNull(i))
                        {
                            modele.Pv = data.DataReader.GetDecimal(i);
                            if (modele.Pv == 0) modele.Pv = null;
                        }
                    }
                }
                else
                {
                    // A size not yet on the model is built from the row and appended to
                    // listtaille. Its TailleFour is lowercased and trimmed, while its Gencod is
                    // only trimmed.
                    st = new structureTaille();
                    st.Taille = libelle;
                    if (st.TailleFour == "" || st.TailleFour == null)
                        st.TailleFour = (data.DataReader.GetString(i++) ?? "" ).ToLower().Trim();                    
                    st.Gencod = (data.DataReader.GetString(i++) ?? "" ).Trim();

                    // A size price that equals the model's, or is zero, is stored as null, meaning
                    // the size follows the model price; if the model still has no price, it takes
                    // this one. With no model PCF and a row PCF of 15, the size keeps 15 and the
                    // model becomes 15; a later row at 15 then stores null.
                    if (!data.DataReader.IsDBNull(i))
                    {
                        st.PCF = data.DataReader.GetDecimal(i);
                        if (st.PCF == 0 || st.PCF == modele.PCF) st.PCF = null;
                        if (modele.PCF == null || modele.PCF == 0) modele.PCF = st.PCF;
                    }
                    else st.PCF = null;
                    i++;
                    if (!data.DataReader.IsDBNull(i))
                    {
                        st.Pv = data.DataReader.GetDecimal(i);
                        if (st.Pv == 0 || st.Pv == modele.Pv) st.Pv = null;
                        if (modele.Pv == null || modele.Pv == 0) modele.Pv = st.Pv;
                    }
                    else st.Pv = null;
                    i++;                   
                    listtaille.Add(st);
                }
            });
            // The final order comes from this sort on the size label, not from the ORDER BY
            // lt.ordre of the query.
            listtaille.Sort((libellex, libelley) => { return MetierGrilleTaille.OrdreNaturel(libellex.Taille, libelley.Taille); });
            modele.Tailles = listtaille.ToArray();
        }

        /// <summary>
        /// Builds or completes a model for one critmod and store. Critmod fields come first, then
        /// the parent model through _LoadModele using the number _LoadCrimod read, then the sizes,
        /// which are compared against whatever prices the earlier steps left on the model. Returns
        /// null when No_CritMod is still unset after _LoadCrimod, and in that case the model and
        /// size steps are skipped.
        /// </summary>
        public static StructureModele LoadCritmod(ContexteMetier ctx, long noCritmod, long noMagasin, StructureModele modele = null, Int64? NoSaison = null)
        {
            if (modele == null)
                modele = new StructureModele();
            _LoadCrimod(ctx, noCritmod, modele, NoSaison);
            if (modele.No_CritMod.HasValue)
            {
                _LoadModele(ctx, modele.No_Modele.Value, modele, false);
                _LoadTaille(ctx, noCritmod,noMagasin, modele);
            }
            return modele.No_CritMod.HasValue ? modele : null;
        }
        /// <summary>
        /// Loads a fresh model by number, returning null when _LoadModele leaves No_Modele unset.
        /// </summary>
        public static StructureModele LoadModele(ContexteMetier ctx, Int64 noModele)
        {
            var modele = new StructureModele();
            _LoadModele(ctx, noModele, modele, false);
            return modele.No_Modele.HasValue ? modele : null;
        }
        /// <summary>
        /// Works like the overload above, but fills the caller's model and passes true instead of
        /// false to _LoadModele. Returns null when No_Modele stays unset, although the caller still
        /// holds the partly filled object.
        /// </summary>
        public static StructureModele LoadModele(ContexteMetier ctx, Int64 noModele, StructureModele modele)
        {
            _LoadModele(ctx, noModele, modele, true);
            return modele.No_Modele.HasValue ? modele : null;
        }
        #endregion LoadStructure

        #region R3Modele
        /// <summary>
        /// Reads the tmpmodele entry numbered value whose quarantaine is 0, and deserializes its
        /// JSON into a new model. It then copies the active fields of stModele onto that model and
        /// gives it the numbers of stModele. With no matching row, the empty StructureModele
        /// created first is merged and returned; if several rows match, the last one read wins.
        /// </summary>
        private StructureModele fusionFiche(ContexteMetier contextemetier, StructureModele stModele, long value)
        {
            var sgFusion = new StructureModele();
            contextemetier.SQLReader(String.Format(@"SELECT modele FROM tmpmodele WHERE quarantaine = 0 and no_tmpmodele = {0}", value), (data) =>
            {
                sgFusion = SerializableJSON<StructureModele>.LoadFromJSON(data.DataReader.GetString(0));
            });
            // If LoadFromJSON yields null, null is returned without merging.
            if (sgFusion != null)
            {
                FusionnerChampsActifs(sgFusion, stModele);
                // The numbers always come from stModele whether or not their fields are active, so
                // the merged result points at the existing model and critmod.
                sgFusion.No_Modele = stModele.No_Modele;
                sgFusion.No_CritMod = stModele.No_CritMod;
            }
            return sgFusion;
        }


        /// <summary>
        /// Méthode pour fusionner uniquement les champs marqués actif dans l'objet source vers l'objet cible
        /// </summary>
        /// <param name="cible">L'objet dont les champs seront modifiés</param>
        /// <param name="source">L'objet contenant les valeurs à reporter</param>
        private void FusionnerChampsActifs(StructureModele cible, StructureModele source)
        {
            // For each enum value whose _InfoImportation entry exists and is Actif, one property
            // is copied from source to cible by assignment. Values that are absent from the
            // dictionary, inactive, or have no case here are left alone.
            foreach (mellaNia.Common.ChampDImportation champ in Enum.GetValues(typeof(mellaNia.Common.ChampDImportation)))
            {
                // On vérifie si le champ est actif
                if (_InfoImportation.ContainsKey(champ) && _InfoImportation[champ].Actif)
                {
                    // Mapping des champs vers les propriétés correspondantes
                    switch (champ)
                    {
                        // Classifications
                        case mellaNia.Common.ChampDImportation.Niveau1:
                            cible.Niveau1 = source.Niveau1;
                            break;
                        case mellaNia.Common.ChampDImportation.Niveau2:
                            cible.Niveau2 = source.Niveau2;
                            break;
                        case mellaNia.Common.ChampDImportation.Niveau3:
                            cible.Niveau3 = source.Niveau3;
                            break;
                        case mellaNia.Common.ChampDImportation.Niveau4:
                            cible.Niveau4 = source.Niveau4;
                            break;

                        case mellaNia.Common.ChampDImportation.Categorie1:
                            cible.Categorie1 = source.Categorie1;
                            break;
                        case mellaNia.Common.ChampDImportation.Categorie2:
                            cible.Categorie2 = source.Categorie2;
                            break;
                        case mellaNia.Common.ChampDImportation.Categorie3:
                            cible.Categorie3 = source.Categorie3;
                            break;
                        case mellaNia.Common.ChampDImportation.Categorie4:
                            cible.Categorie4 = source.Categorie4;
                            break;
                        // Infos générales modèle
                        case mellaNia.Common.ChampDImportation.Code_modele:
                            cible.Code_Modele = source.Code_Modele;
                            break;
                        case mellaNia.Common.ChampDImportation.Saison:
                            cible.Saison = source.Saison;
                            break;
                        case mellaNia.Common.ChampDImportation.Collection:
                            cible.Collection = source.Collection;
                            break;
                        case mellaNia.Common.ChampDImportation.LibModele:
                            cible.LibelleModele = source.LibelleModele;
                            break;
                        // Infos critmod
                        case mellaNia.Common.ChampDImportation.LibCrit:
                            cible.LibelleCritere = source.LibelleCritere;
                            break;
                        case mellaNia.Common.ChampDImportation.ZoneCritmod:
                            cible.ZoneCritmod = source.ZoneCritmod;
                            break;
                        case mellaNia.Common.ChampDImportation.CodeDouane:
                            cible.CodeDouane = source.CodeDouane;
                            break;
                        case mellaNia.Common.ChampDImportation.garantielegale:
                            cible.garantielegale = source.garantielegale;
                            break;
                        case mellaNia.Common.ChampDImportation.garantiedure:
                            cible.garantiedure = source.garantiedure;
                            break;
                        case mellaNia.Common.ChampDImportation.PaysOrigine:
                            cible.Pays = source.Pays;
                            break;
                        case mellaNia.Common.ChampDImportation.ZoneModele:
                            cible.ZoneModele = source.ZoneModele;
                            break;
                        case mellaNia.Common.ChampDImportation.ecotaxe:
                            cible.Ecotaxe = source.Ecotaxe;
                            break;
                        // Taille
                        case mellaNia.Common.ChampDImportation.Indice:
                            cible.Indices = source.Indices;
                            break;
                        case mellaNia.Common.ChampDImportation.Hauteur:
                            cible.Hauteurs = source.Hauteurs;
                            break;
                        case mellaNia.Common.ChampDImportation.Largeur:
                            cible.Largeurs = source.Largeurs;
                            break;
                        case mellaNia.Common.ChampDImportation.Longueur:
                            cible.Longueurs = source.Longueurs;
                            break;
                        case mellaNia.Common.ChampDImportation.Poids:
                            cible.Poids = source.Poids;
                            break;
                        // Colis
                        case mellaNia.Common.ChampDImportation.NomGrille:
                            cible.GrilleColis = source.GrilleColis;
                            break;
                        case mellaNia.Common.ChampDImportation.NomGrille1:
                            cible.GrilleColis1 = source.GrilleColis1;
                            break;
                        case mellaNia.Common.ChampDImportation.NomGrille2:
                            cible.GrilleColis2 = source.GrilleColis2;
                            break;
                        case mellaNia.Common.ChampDImportation.NomGrille3:
                            cible.GrilleColis3 = source.GrilleColis3;
                            break;
                        case mellaNia.Common.ChampDImportation.NomGrille4:
                            cible.GrilleColis4 = source.GrilleColis4;
                            break;
                        case mellaNia.Common.ChampDImportation.Vrac:
                            cible.Vrac = source.Vrac;
                            break;
                        // Tags et Propriétés
                        case mellaNia.Common.ChampDImportation.TagCritMod:
                            cible.TagCritere = source.TagCritere;
                            break;
                    }
                }
            }
            // Both sides are padded to 40 critmod properties and 60 model properties so the index
            // loops below cannot run past an array end; completeTable needs a non-null array.
            source.ProprieteCritmod = completeTable(source.ProprieteCritmod, 40);
            source.ProprieteModele = completeTable(source.ProprieteModele, 60);
            cible.ProprieteCritmod = completeTable(cible.ProprieteCritmod, 40);
            cible.ProprieteModele = completeTable(cible.ProprieteModele, 60);
            for (int i = 1; i <= 40; i++)
            {
                // Slot i-1 is governed by the enum value named CritPropriete followed by i.
                // Enum.Parse needs all 40 names to exist, and _InfoImportation is indexed here
                // without the ContainsKey check used above, so it needs an entry for each.
                if (_InfoImportation[(mellaNia.Common.ChampDImportation)Enum.Parse(typeof(mellaNia.Common.ChampDImportation), "CritPropriete" + i)].Actif)
                    cible.ProprieteCritmod[i - 1] = source.ProprieteCritmod[i - 1];
            }

            for (int i = 1; i <= 60; i++)
            {
                // The same rule applies to the 60 model properties, named ModPropriete1 to
                // ModPropriete60.
                if (_InfoImportation[(mellaNia.Common.ChampDImportation)Enum.Parse(typeof(mellaNia.Common.ChampDImportation), "ModPropriete" + i)].Actif)
                    cible.ProprieteModele[i - 1] = source.ProprieteModele[i - 1];
            }
            // Size data are merged regardless of the active flags. A source size matches a target
            // size by Taille when it has one, and otherwise by a non-empty TailleFour. Each
            // matching target size receives the source's non-empty Gencod and TailleFour and its
            // non-zero prices, so blank or zero source values never erase target values.
            foreach (var st in source.Tailles)
            {
                foreach (var st1 in cible.Tailles)
                {
                    if (st.Taille != "")
                    {
                        if (st1.Taille != st.Taille)
                            continue;
                    }
                    else if (st.TailleFour == "" || st1.TailleFour != st.TailleFour) continue;
                    if (st.Gencod != null && st.Gencod != "")
                        st1.Gencod = st.Gencod;
                    if (st.TailleFour != null && st.TailleFour != "")
                        st1.TailleFour = st.TailleFour;
                    if (st.PCF != null && st.PCF != 0)
                    {
                        st1.PCF = st.PCF;

                    }
                    if (st.Pv != null && st.Pv != 0)
                    {
                        st1.Pv = st.Pv;
                    }
                    // Store orders are matched by CodeMagasin. A match gets the source's non-zero
                    // prices and non-null quantities, while unmatched source orders are placed
                    // before the target's own orders in the rebuilt array. With source orders for
                    // stores A and B and target orders for B and C, the result is A, B, C, with B
                    // updated in place.
                    var listcde = new List<CdeMagasin>();
                    foreach (var cdI in st.CdeMagasins)
                    {
                        var tag = false;
                        foreach (var cdI1 in st1.CdeMagasins)
                        {
                            if (cdI.CodeMagasin == cdI1.CodeMagasin)
                            {
                                tag = true;
                                if (cdI.PCF != null && cdI.PCF != 0)
                                    cdI1.PCF = cdI.PCF;
                                if (cdI.Pv != null && cdI.Pv != 0)
                                    cdI1.Pv = cdI.Pv;
                                if (cdI.Qte != null)
                                    cdI1.Qte = cdI.Qte;
                                // A null QteEcla leaves the target's value; both paths leave the
                                // inner loop at the first store match.
                                if (cdI.QteEcla == null)
                                    break;
                                cdI1.QteEcla = cdI.QteEcla;
                                break;
                            }
                        }
                        if (!tag)
                            listcde.Add(cdI);
                    }
                    listcde.AddRange(st1.CdeMagasins);
                    st1.CdeMagasins = listcde.ToArray();
                }
               
            }
        }

        /// <summary>
        /// Returns the same array when it already holds max slots or more; otherwise returns a
        /// resized copy padded with null.
        /// </summary>
        private string[] completeTable(string[] tableau, int max)
        {
            if (tableau.Length < max)
            {
                System.Array.Resize<string>(ref tableau, max);
            }
            return tableau;
        }

        #endregion R3Modele

        #region GestionRecherche
        /// <summary>
        /// Finds the supplier of a brand, caching one GroupRef per brand number in dicMarque. An
        /// empty GroupRef is cached too when no supplier is linked, so each brand is queried at
        /// most once per dictionary. marque.No must have a value.
        /// </summary>
        public static GroupRef GetFournVsMarque(ContexteMetier contextemetier, GroupRef marque, GroupRef FournisseurDafaut,Dictionary<Int64, GroupRef> dicMarque)
        {
            if (dicMarque.ContainsKey(marque.No.Value))
                return dicMarque[marque.No.Value];
            var gr = new GroupRef();
            contextemetier.SQLReader(String.Format(@"SELECT f.no_fournisseur, f.nom FROM fournisseur as f  LEFT JOIN lienfourmarque as lf ON(lf.no_fournisseur = f.no_fournisseur) WHERE lf.no_marque = {0}", marque.No), (data) =>
            {
                // The first row wins unless a later row is the default supplier, which then
                // replaces it: for rows 7, 3 and 9, a default of 9 gives 9 and a default of 5
                // gives 7. FournisseurDafaut.No is only read from the second row on, and both
                // labels receive the supplier name.
                if (!gr.No.HasValue || data.DataReader.GetInt64(0) == FournisseurDafaut.No.Value)
                {
                    gr.No = data.DataReader.GetInt64(0);
                    gr.LibelleFourn = data.DataReader.GetString(1);
                    gr.LibellePolaris = data.DataReader.GetString(1);
                }
            });
            dicMarque.Add(marque.No.Value, gr);
            return gr;
        }

        /// <summary>
        /// Resolves gr.No from the mapped label gr.LibelleFourn. Sql must take the escaped label as
        /// {0} and _No_Param_Referencier as {1}, and must return the number first. With more than
        /// two columns, the display label is built by ProcedureFormatage.PMagasin from column 1
        /// (passed twice) and columns 2 and 3; otherwise column 1 is the label. If several rows
        /// come back, the last one with a non-null number wins.
        /// </summary>
        private void RechercheApresMappage(ContexteMetier ctx, string Sql, GroupRef gr, StructureModele stModele, ref bool tagErreur, string referreur)
        {
            ctx.SQLReader(String.Format(Sql, StringSQL.AddSlash(gr.LibelleFourn), _No_Param_Referencier), (data) =>
            {
                if (!data.DataReader.IsDBNull(0))
                {
                    gr.No = data.DataReader.GetInt64(0);
                    if (data.DataReader.FieldCount > 2)
                        gr.LibellePolaris = ProcedureFormatage.PMagasin(ctx.UserParams, null, 
                             data.DataReader.GetInt32(1),
                            data.DataReader.GetInt32(1),
                            data.DataReader.GetString(2),
                            data.DataReader.GetString(3));
                    else
                        gr.LibellePolaris = data.DataReader.GetString(1);
                }
            });
            // When _AModifier returns false for gr.No, an error naming referreur, the label and
            // the model code is logged and tagErreur is set. tagErreur is only ever set here,
            // never cleared, so it can collect errors across several lookups.
            if (!_AModifier(gr.No))
            {
                MessageErr(LoadPack.StringFormat("Le {0} ({1}) n'est pas défini pour le modèle {2}", referreur, gr.LibelleFourn, CodageModele(stModele)));
                tagErreur = true;
            }
        }

        /// <summary>
        /// Always logs the warning that the model goes to the default sub-family first. It then
        /// looks up the number through _RefSousFamille using the escaped classification label, and
        /// caches it in cacherefrfs under that label.
        /// </summary>
        private void ReadNo_Ref_Sous_Famille(ContexteMetier contextemetier, Dictionary<string, Int64> cacherefrfs, StructureModele stModele)
        {

            MessageErr(LoadPack.StringFormat("Le code sous-famille ({0}) n'est pas défini pour le modèle {1}, il sera donc importé dans la sous-famille par défaut"
                , stModele.Classification.LibelleFourn, CodageModele(stModele)));
            if (cacherefrfs.ContainsKey(stModele.Classification.LibelleFourn))
            {
                stModele.No_Ref_Sous_Famille = cacherefrfs[stModele.Classification.LibelleFourn];
               
            }
            else {
                stModele.No_Ref_Sous_Famille = (Int64?)contextemetier.SQLReader(String.Format(_RefSousFamille,
                    StringSQL.AddSlash(stModele.Classification.LibelleFourn), _No_Param_Referencier));
                // Only found numbers are cached, so a label with no result is queried again on
                // each call.
                if (stModele.No_Ref_Sous_Famille.HasValue)
                    cacherefrfs.Add(stModele.Classification.LibelleFourn
                   , stModele.No_Ref_Sous_Famille.Value);
            }
           
        }
        #endregion GestionRecherche

        #region fonction VIDE
        /// <summary>
        /// Null and 0 are both treated as empty.
        /// </summary>
        public static bool IsNullOrZero(Int64? value)
        {
            if (value.HasValue)
                return value.Value == 0;
            return true;
        }

        /// <summary>
        /// Null and "" are both empty; a string of spaces is not.
        /// </summary>
        public static bool IsNullOrZero(String value)
        {
            return value == null || value == "";
        }

        /// <summary>
        /// Maps 0 to null and passes null and any other value through unchanged.
        /// </summary>
        public static decimal? ZeroToNull(decimal? value)
        {
            if (value == 0)
                return null;
            return value;
        }


        #endregion fonction VIDE
    }
}
