/*
 * Looks up whether an imported model already exists, first in the live catalogue and then in the
 * staging table tmpmodele, and then either merges it into the staging record it finds or stages it
 * as new. RechercheExistant first tries the sizes' barcodes against code/critcode to find a
 * critmod. Failing that, it matches the model code plus optional brand, category and
 * classification filters, then narrows to a critmod using level labels. It then searches staging
 * three ways in turn: by critmod and collection, by barcode inside the stored JSON, and by code
 * and filters on the JSON. Each optional filter is switched on only when its _InfoImportation
 * option equals TypeForcer.Non.
 */
using logger;
using LoadResources;
using mellaNia.Common;
using mellaNia.Utilitaire;
using RepCommon;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Extracteur, IModeleRef
    {
        public void RechercheExistant(ContexteMetier contextemetier, StructureModele stModele, bool Force = false)
        {            
            // Barcodes come from every size's Gencod and from each non-empty GencodBis; this list
            // drives the code lookup below and the later _ControlGencod check.
            var codeBarres = new List<string>();
            foreach (structureTaille Taille in stModele._Tailles.Values)
            {
                if (codeBarres.IndexOf(Taille.Gencod) < 1)
                    codeBarres.Add(Taille.Gencod);
                if (Taille.GencodBis != "" && codeBarres.IndexOf(Taille.GencodBis) < 1)
                    codeBarres.Add(Taille.GencodBis);
            }
            long? noTmpModele = null;
            List<long> lstNoModele = null;
            // The barcode lookup runs only when the RechercheModele option equals TypeForcer.Non;
            // otherwise the list stays empty, and control falls to the search by model code.
            if ((int)_InfoImportation[OptionImportion.RechercheModele].TBool == (int)TypeForcer.Non)
            {                
                // The code type defaults to the client reference; when both options are true,
                // CodePolaris wins over CodeBizarre because it is tested first.
                TTypeDeCode typeCode = TTypeDeCode.ReferenceClient;
                if (_InfoImportation[OptionImportion.CodePolaris].TBool == TBool.True)
                    typeCode = TTypeDeCode.ReferencePolaris;
                else if (_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True)
                    typeCode = TTypeDeCode.Autre;

                // Collects the distinct critmod numbers linked to any of the barcodes stored with
                // the chosen code type.
                lstNoModele = contextemetier.SqlList<long>(
                    "SELECT DISTINCT cc.no_critmod" +
                    " FROM code AS co" +
                    " LEFT JOIN critcode AS cc ON(cc.no_code = co.no_code)" +
                    " LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod)" +
                    " LEFT JOIN modele AS m ON(m.no_modele = c.no_modele)" +
                    $" WHERE co.code IN({StringSQL.GenerationINCote(codeBarres)}) AND co.type = '{(int)typeCode}'");
            }
            else
                lstNoModele = new List<long>();

            var controlMod = false;
            var stockAlert = _InfoImportation[ChampDImportation.StockAlert];
            // With exactly one critmod hit, only controlMod is set from it; No_CritMod and
            // No_Modele keep whatever values stModele already carried.
            if (lstNoModele.Count == 1)
            {
                controlMod = _ControleModification(contextemetier, lstNoModele[0], stModele);
            }
            else if (lstNoModele.Count > 1)
            {
                // When several critmods share the barcodes, the error is reported and the model is
                // skipped before any staging row is read or written.
                MessageErr(LoadPack.StringFormat("Critère en double sur la lecture par gencod : ({0}) ", CodageModele(stModele)));
                return;
            }
            else
            {
                // With no barcode match, the WHERE clause starts from the lowercased model code
                // with quotes doubled, so a code L'Ete becomes m.code_modele = 'l''ete'. Each
                // later filter is added only when _AModifier accepts that number and the matching
                // control option equals TypeForcer.Non.
                var gr = $"m.code_modele = '{stModele.Code_Modele.Replace("'", "''").ToLower()}'";
                // ajout du critère de la marque pour ne pas écraser les liens de marque
                if(_AModifier(stModele.Marque.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleMarque].TBool == (int)TypeForcer.Non)
                        gr += $" AND m.No_Marque = '{stModele.Marque.No}'";
                if (_AModifier(stModele.Categorie1.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat1].TBool == (int)TypeForcer.Non)
                        gr += $" AND m.no_categorie1 = '{stModele.Categorie1.No}'";
                if (_AModifier(stModele.Categorie2.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat2].TBool == (int)TypeForcer.Non)
                        gr += $" AND m.no_categorie2 = '{stModele.Categorie2.No}'";
                if (_AModifier(stModele.Categorie3.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat3].TBool == (int)TypeForcer.Non)
                        gr += $" AND m.no_categorie3 = '{stModele.Categorie3.No}'";
                if (_AModifier(stModele.Categorie4.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat4].TBool == (int)TypeForcer.Non)
                        gr += $" AND m.no_categorie4 = '{stModele.Categorie4.No}'";
                if (_AModifier(stModele.Classification.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleRFS].TBool == (int)TypeForcer.Non)
                        gr += $" AND m.no_sous_famille = '{stModele.Classification.No}'";
                
                // numberModele counts the matching rows, but only the first row's values are kept.
                var numberModele = 0;
                var sProp = new System.Text.StringBuilder();
                // Appends ", propriete1" through ", propriete60", so the reader's columns 9 to 68
                // carry the model properties.
                for (var i = 1; i <= 60; i++)
                    sProp.Append(", propriete" + i.ToString());

                long? no_Categorie1 = null;
                long? no_Categorie2 = null;
                long? no_Categorie3 = null;
                long? no_Categorie4 = null;
                long? no_Sous_Famille = null;
                long? no_Modele = null;
                string[] ProprieteModele = new string[60];
                var libelle = "";
                var grilleTaille = new GroupRef();

                // Columns 0 to 8 are fixed: categories 1 to 4, sub-family, model number, label,
                // size grid number and grid label; the 60 properties follow them.
                contextemetier.SQLReader($"SELECT m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_modele, m.libelle, m.no_grille_taille, g.libelle{sProp} FROM modele AS m" +
                    $" LEFT JOIN grille_taille as g USING(no_grille_taille) WHERE {gr}", (data) =>
                {
                    numberModele += 1;
                    if (numberModele == 1)
                    {
                        no_Categorie1 = data.DataReader.GetInt64(0);
                        no_Categorie2 = data.DataReader.GetInt64(1);
                        no_Categorie3 = data.DataReader.GetInt64(2);
                        no_Categorie4 = data.DataReader.GetInt64(3);
                        no_Sous_Famille = data.DataReader.GetInt64(4);
                        no_Modele = data.DataReader.GetInt64(5);
                        libelle = data.DataReader.GetString(6);
                        grilleTaille.No = data.DataReader.GetInt64(7);
                        grilleTaille.LibellePolaris = data.DataReader.GetString(8);

                        // Property i is read from column 8 + i, so propriete1 is column 9 and
                        // propriete60 is column 68.
                        for (var i = 1; i <= 60; i++)
                            ProprieteModele[i - 1] = data.DataReader.GetString(8 + i);
                    }
                });
                
                // A single model match fixes No_Modele and the size grid on stModele; the code
                // then looks for that model's critmod.
                if (numberModele == 1)
                {
                    stModele.No_Modele = no_Modele;
                    stModele.GrilleTaille = grilleTaille;

                    var strsql = new System.Text.StringBuilder();
                    var sPropCritere = new System.Text.StringBuilder();
                    // Placeholder {1} receives c.propriete1 to c.propriete40, and {0} receives the
                    // model number.
                    for (var i = 1; i <= 40; i++)
                        sPropCritere.Append(", c.propriete" + i.ToString());
                    strsql.AppendFormat("SELECT c.no_critmod, c.no_saison, c.no_collection, c.libelle, c.tag, c.zonage{1} FROM critmod AS c" +
                        " LEFT JOIN niveau1 AS n1 USING(no_niveau1)" +
                        " LEFT JOIN niveau2 AS n2 USING(no_niveau2)" +
                        " LEFT JOIN niveau3 AS n3 USING(no_niveau3)" +
                        " LEFT JOIN niveau4 AS n4 USING(no_niveau4)" +
                        " WHERE c.no_modele = '{0}'",
                        stModele.No_Modele, sPropCritere);

                    // Each level filter compares the joined level label with the incoming supplier
                    // label, escaped and lowercased; a null level is compared as an empty string.
                    if ((int)_InfoImportation[OptionImportion.CrontroleNiv1].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat(" AND n1.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau1?.LibelleFourn ?? "").ToLower());
                    if ((int)_InfoImportation[OptionImportion.CrontroleNiv2].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat(" AND n2.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau2?.LibelleFourn ?? "").ToLower());
                    if ((int)_InfoImportation[OptionImportion.CrontroleNiv3].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat(" AND n3.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau3?.LibelleFourn ?? "").ToLower());
                    if ((int)_InfoImportation[OptionImportion.CrontroleNiv4].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat(" AND n4.libelle = '{0}' ", StringSQL.AddSlash(stModele.Niveau4?.LibelleFourn ?? "").ToLower());
                    
                    long numberCritere = 0;
                    // Each row overwrites No_CritMod, so after the loop it holds the last row
                    // read, and numberCritere holds how many rows there were.
                    contextemetier.SQLReader(strsql.ToString(), (data) =>
                    {
                        numberCritere += 1;
                        stModele.No_CritMod = data.DataReader.GetInt64(0);
                    });
                    // More than one critmod throws UEG_Exception with code 16777325, which leaves
                    // the method without reporting through MessageErr.
                    if (numberCritere > 1)
                    {
                        throw new UEG_Exception(16777325);
                    }
                    else if (numberCritere == 1)
                    {
                        // With one critmod, the modification check runs. The method then stops
                        // early only when _ControlGencod returns true, nothing needs modifying and
                        // the stock alert is inactive.
                        controlMod = _ControleModification(contextemetier, stModele.No_CritMod.Value, stModele);
                        if (_ControlGencod(contextemetier, codeBarres, stModele) && !controlMod && !stockAlert.Actif)
                            return;
                    }
                    else if (numberCritere > 1)
                    {
                        MessageErr(LoadPack.StringFormat("Des modèles de type : ({0}) existent déjà mais il est impossible de déterminer le bon", CodageModele(stModele)));
                        return;
                    }
                }
                else if (numberModele > 1)
                {
                    // When several catalogue models share the code and filters, the error is
                    // reported and the model is skipped.
                    MessageErr(LoadPack.StringFormat("Des modèles de type : ({0}) existent déjà mais il est impossible de déterminer le bon", CodageModele(stModele)));
                    return;
                }
            }

            // First staging lookup: the newest non-quarantined tmpmodele row for this critmod in
            // the model's collection.
            if (stModele.No_CritMod != null)
            {
                contextemetier.SQLReader($"SELECT no_tmpmodele, datemodification FROM tmpmodele WHERE quarantaine = 0 and no_critmod = {stModele.No_CritMod} and no_collection = {stModele.Collection.No}  order by datemodification desc limit 1", (data) =>
                {
                    // LIMIT 1 caps the result at one row; when no row matches, the callback never
                    // runs and noTmpModele stays null.
                    if (data.DataReader.IsDBNull(0))
                        noTmpModele = null;
                    else
                        noTmpModele = data.DataReader.GetInt64(0);
                });
            }
            if (noTmpModele == null)
            {
                // This list keeps only non-empty barcodes and targets staging rows that have no
                // critmod yet.
                var lstBarre = new List<String>();
                foreach (structureTaille Taille in stModele._Tailles.Values)
                {
                    if (Taille.Gencod != "")
                       lstBarre.Add(Taille.Gencod);
                    if (Taille.GencodBis != "")
                        lstBarre.Add(Taille.GencodBis);
                }            
                // jsonb_array_elements turns each entry of the stored Tailles array into its own
                // row carrying its Gencod. A staged model with three sizes therefore yields three
                // candidate rows under the same number, and the newest match wins.
                contextemetier.SQLReader($"select distinct no_tmpmodele, datemodification FROM (SELECT no_tmpmodele, datemodification, jsonb_array_elements(t.modele->'Tailles')->>'Gencod' as gencod FROM tmpmodele as t where t.no_critmod is null and t.quarantaine = 0  and no_collection = {stModele.Collection.No} ) as d WHERE d.gencod in({StringSQL.GenerationINCote(lstBarre)})   order by datemodification desc limit 1", (data) =>
               {
                   if (data.DataReader.IsDBNull(0))
                       noTmpModele = null;
                   else
                       noTmpModele = data.DataReader.GetInt64(0);
               });
            }
            
            // Third lookup, on the JSON itself: the lowercased stored code must equal the incoming
            // code, together with the same brand, category, classification and level filters as
            // the catalogue search.
            if (noTmpModele == null)
            {
                var strsql = new System.Text.StringBuilder();
                strsql.AppendFormat($"lower(t.modele->>'Code_Modele') = '{StringSQL.AddSlash(stModele.Code_Modele ?? "").ToLower()}' and t.quarantaine = 0");
                if (_AModifier(stModele.Marque.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleMarque].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat($" AND (t.modele->'Marque'->>'No') = '{stModele.Marque.No ?? 0}'");
                if (_AModifier(stModele.Categorie1.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat1].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat($" AND (t.modele->'Categorie1'->>'No') = '{stModele.Categorie1.No ?? 16384}'");
                if (_AModifier(stModele.Categorie2.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat2].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat($" AND (t.modele->'Categorie2'->>'No') = '{stModele.Categorie2.No ?? 16384}'");
                if (_AModifier(stModele.Categorie3.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat3].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat($" AND (t.modele->'Categorie3'->>'No') = '{stModele.Categorie3.No ?? 16384}'");
                if (_AModifier(stModele.Categorie4.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleCat4].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat($" AND (t.modele->'Categorie4'->>'No') = '{stModele.Categorie4.No ?? 16384}'");
                if (_AModifier(stModele.Classification.No))
                    if ((int)_InfoImportation[OptionImportion.CrontroleRFS].TBool == (int)TypeForcer.Non)
                        strsql.AppendFormat($" AND (t.modele->'Classification'->>'No') = '{stModele.Classification.No ?? 16384}'");

                // The level filters lowercase the stored supplier label too, so the comparison
                // ignores case on both sides.
                if ((int)_InfoImportation[OptionImportion.CrontroleNiv1].TBool == (int)TypeForcer.Non)
                    strsql.AppendFormat(" AND lower(t.modele->'Niveau1'->>'LibelleFourn') = '{0}' ", StringSQL.AddSlash(stModele.Niveau1?.LibelleFourn ?? "").ToLower());
                if ((int)_InfoImportation[OptionImportion.CrontroleNiv2].TBool == (int)TypeForcer.Non) 
                    strsql.AppendFormat(" AND lower(t.modele->'Niveau2'->>'LibelleFourn') = '{0}' ", StringSQL.AddSlash(stModele.Niveau2?.LibelleFourn ?? "").ToLower());
                if ((int)_InfoImportation[OptionImportion.CrontroleNiv3].TBool == (int)TypeForcer.Non)
                    strsql.AppendFormat(" AND lower(t.modele->'Niveau3'->>'LibelleFourn') = '{0}' ", StringSQL.AddSlash(stModele.Niveau3?.LibelleFourn ?? "").ToLower());
                if ((int)_InfoImportation[OptionImportion.CrontroleNiv4].TBool == (int)TypeForcer.Non)
                    strsql.AppendFormat(" AND lower(t.modele->'Niveau4'->>'LibelleFourn') = '{0}' ", StringSQL.AddSlash(stModele.Niveau4?.LibelleFourn ?? "").ToLower());
                            
                // The JSON conditions are combined with the collection and quarantine filters, and
                // only the most recently modified row is taken.
                contextemetier.SQLReader($"select distinct no_tmpmodele, datemodification FROM tmpmodele as t WHERE t.quarantaine = 0 and t.no_collection = {stModele.Collection.No} and {strsql.ToString()} order by datemodification desc LIMIT 1 ", (data) =>
                {
                    if (data.DataReader.IsDBNull(0))
                        noTmpModele = null;
                    else
                        noTmpModele = data.DataReader.GetInt64(0);
                });
            }
            
            // When a staging row was found, fusionFiche returns the merged model, which replaces
            // the local reference used from here on; showroom quantities are then refreshed from
            // it.
            if (noTmpModele != null)
            {
                _IExtracteur.Message(LoadPack.StringFormat("{1} : {0}", CodageModele(stModele), "Modification du groupe"));
                stModele = fusionFiche(contextemetier, stModele, noTmpModele.Value);
                MettreAJourQuantitesShowroom(contextemetier, stModele);
            }               
            // With a critmod known, critmod data is loaded for the model's first shop, or for the
            // context's shop when the model lists none. The season is passed only when _No_Saison
            // is nonzero; otherwise only the model record is loaded.
            if (stModele.No_CritMod != null)
                LoadCritmod(contextemetier, stModele.No_CritMod.Value, stModele.NoMagasins.Count > 0 ? stModele.NoMagasins[0].No.Value : Convert.ToInt64(contextemetier.RepNoMagasin), stModele, _No_Saison == 0 ? null : (long?)_No_Saison);
            else if (stModele.No_Modele != null)                
                _LoadModele(contextemetier, stModele.No_Modele.Value, stModele, false);

            // Photos are computed after the load, so they see the data just merged or loaded.
            _CalculPhoto(contextemetier, stModele);

            // When the classification number is 16384 and a model is known, the sub-family code
            // linked to the model must equal the supplier label. If several links exist, the last
            // one read is the one compared.
            if(stModele.Classification.No == 16384 && stModele.No_Modele != null)
            {
                string code_rfs = "";
                contextemetier.SQLReader($@"SELECT code_sous_famille
FROM  ref_rfs_modele 
LEFT JOIN ref_sous_famille USING(no_ref_sous_famille)
WHERE no_modele = '{stModele.No_Modele}' and code_sous_famille is not null", (data) =>
                {
                    code_rfs = data.DataReader.GetString(0).Trim();
                });
                if (code_rfs != "" && code_rfs != stModele.Classification.LibelleFourn)
                {
                    // On a mismatch, the method returns before DejaImporter is set, so nothing is
                    // written to staging.
                    MessageErr(LoadPack.StringFormat("Le modèle {0} n'est pas dans la même sous-famille. Il ne peut être recréé",CodageModele(stModele)));
                    return;
                }
            }
            // From here on, the model is flagged as imported and will be staged.
            stModele.DejaImporter = true;
            // With no staging match, a new row is built; otherwise the found row is updated
            // through UpdateTmpModele with the same label format.
            if (noTmpModele == null)
            {
                // Groupe de taille/ tailles
                stModele.GrilleTaille = GestionTaille(contextemetier, stModele.GrilleTaille, getListeTaille(stModele), CodageModele(stModele), CodageGrille(stModele),
                                                        _DicGrille[stModele.clegrille].groupeclassification, _DicGrille[stModele.clegrille].no_rfs, Convert.ToInt64(stModele.Marque.No));

                // Insertion du modèle                        
                _IExtracteur.Message(LoadPack.StringFormat("{1} : {0}", CodageModele(stModele), "Ajout à la liste"));
                // The size grid is resolved first, via the _DicGrille entry keyed by clegrille.
                // InstTmpModele's result is then sent to the replicator, labelled with the file
                // name without extension and today's date; stock.csv gives "stock : " followed by
                // the yyyy-MM-dd date.
                contextemetier.SendToReplicateur(InstTmpModele(contextemetier, stModele,
                    GetFournVsMarque(contextemetier, stModele.Marque, Fournisseur, dicMarque),
                    Path.GetFileNameWithoutExtension(_FileName) + $" : {DateTime.Now.ToString("yyyy-MM-dd")}"));
            }
            else
                UpdateTmpModele(contextemetier, noTmpModele.Value, stModele, Fournisseur, Path.GetFileNameWithoutExtension(_FileName) + $" : {DateTime.Now.ToString("yyyy-MM-dd")}");
        }
    }
}
