/*
 * Builds and fills model structures for the import. InstTmpModele normalises a StructureModele and
 * turns it into an insert of its JSON and reference numbers into tmpmodele.
 * MettreAJourQuantitesShowroom applies a discount coefficient and merges per-store ordered
 * quantities into the model's sizes. calculFormule expands <Zone:modifier:cases> placeholders from
 * a model's values, and _LoadModele reads one modele row with its joined labels and copies the
 * values into the structure. calculFormule and _LoadModele are static and work only on what they
 * receive, while MettreAJourQuantitesShowroom uses the instance's _InfoImportation settings to
 * decide which fields take part. Every method except calculFormule changes the structure passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using RepGestionSQL;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using mellaNia.Utilitaire;
using mellaNia.Common;
using RepMetier;

using ICSharpCode.SharpZipLib.Core;
using IOLicence;
using System.Data;
using RepClient;
using LoadResources;

namespace mellaNia.Importateur {
    public partial class IModeleNew : Extracteur, IModeleRef {

        /// <summary>
        /// Returns an insert instruction for table tmpmodele and does not run it. The structure is
        /// changed in place: its supplier, its per-size prices and whatever CalculCde computes.
        /// Classification, Collection and Marque must be non-null or reading their No throws, and
        /// groupe must be non-null because of the Substring call.
        /// </summary>
        public static Instruction InstTmpModele(ContexteMetier ctx, StructureModele StructureModele, GroupRef Fournisseur, string groupe) {
            StructureModele.Fournisseur = Fournisseur;
            // The numbers are captured after Fournisseur has been replaced, so FournissNo comes
            // from the Fournisseur argument and not from the supplier the structure held before.
            long? ClassicationNo = StructureModele.Classification.No;
            long? FournissNo = StructureModele.Fournisseur.No;
            long? CollectionNo = StructureModele.Collection.No;
            long? MarqueNo = StructureModele.Marque.No;
            // A per-size price equal to the model-level price is cleared to null, so a size keeps
            // a price only when it differs from the model. For example, model Pv 49.90 with size
            // Pv 49.90 gives size Pv null, while size Pv 54.90 stays. This changes the caller's
            // sizes before the JSON is produced.
            foreach (structureTaille taille in StructureModele.Tailles) {
                if (taille.PA_Reel == StructureModele.PA_Reel) {
                    taille.PA_Reel = null;
                }
                if (taille.PCF == StructureModele.PCF) {
                    taille.PCF = null;
                }
                if (taille.Pv == StructureModele.Pv) {
                    taille.Pv = null;
                }
                if (taille.PvHT == StructureModele.PvHT) {
                    taille.PvHT = null;
                }
            }
            // CalculCde runs after the price clearing and before ToJSON, so the serialised model
            // reflects both.
            StructureModele.CalculCde();
            // A reference number of 0 or null is stored as SQL null in both cases; for example,
            // MarqueNo 0 writes null in no_marque. groupe is cut to its first 100 characters.
            // dateinsert and dateModification come from two separate DateTime.Now calls.
            List<Field> champs = new List<Field>() {
                new Field("modele", StructureModele.ToJSON()),
                new Field("dateinsert", StringSQL.FormatSQLDateTime(DateTime.Now)),
                new Field("dateModification", StringSQL.FormatSQLDateTime(DateTime.Now)),
                new Field("groupinsert", groupe.Substring(0, Math.Min(100, groupe.Length))),
                new Field("no_fournisseur", FournissNo == null || FournissNo == 0 ? null : FournissNo),
                new Field("no_classification", ClassicationNo==null || ClassicationNo == 0 ? null : ClassicationNo),
                new Field("no_collection", CollectionNo==null || CollectionNo == 0 ? null : CollectionNo),
                new Field("no_marque", MarqueNo==null || MarqueNo == 0 ? null : MarqueNo)
            };
            // no_critmod and auto_importation are written only when the structure carries a
            // non-zero criterion number. Otherwise both columns are left out of the insert, as
            // no_modele is below when it is null or 0.
            if (StructureModele.No_CritMod != null && StructureModele.No_CritMod != 0) {
                champs.Add(new Field("no_critmod", StructureModele.No_CritMod));
                champs.Add(new Field("auto_importation", true));
            }
            if (StructureModele.No_Modele != null && StructureModele.No_Modele != 0) {
                champs.Add(new Field("no_modele", StructureModele.No_Modele));
            }
            // The columns follow the order of champs. The Instruction is only built and returned
            // here.
            InsInsertMagic ret = new InsInsertMagic("tmpmodele", champs.ToArray());
            return ret;
        }

        /// <summary>
        /// Applies the import settings to one model. An active discount sets the purchase
        /// coefficient. When the store field and at least one of ordered quantity, split quantity
        /// or order date are active, store orders from the model's sizes are merged by size and
        /// store code.
        /// </summary>
        void MettreAJourQuantitesShowroom(ContexteMetier contextemetier, StructureModele stModele) {
            InfoChamp qteCde = this._InfoImportation[ChampDImportation.qteCdeShowroom];
            InfoChamp qteEcla = this._InfoImportation[ChampDImportation.qteEclatShowroom];
            InfoChamp magasin = this._InfoImportation[ChampDImportation.Magasin];
            InfoChamp gencod = this._InfoImportation[ChampDImportation.Gencod];
            InfoChamp dateCde = this._InfoImportation[ChampDImportation.dateCdeShowroom];
            InfoChamp remise = this._InfoImportation[ChampDImportation.Remise];
            if (remise.Actif) {
                // CoefPa is one minus the percentage: ChampInt 15 gives 1 - 15/100 = 0.85. Casting
                // to decimal before dividing keeps the fraction, where integer division would give
                // 0.
                stModele.CoefPa = decimal.One - ((decimal)remise.ChampInt / 100);
            }
            // si les quantités des commandes concernent les magasins
            if (magasin.Actif) {
                // si les données contiennent une coloration des quantités commandées/expliquées
                if (qteCde.Actif || qteEcla.Actif || dateCde.Actif) {
                    // on cherche la taille en question et le magasin pour alimenter les cdes
                    // pour toutes les tailles du modèle on regarde celles qui correspondent au magasin de destination

                    // une fois la taille trouvée, on cherche le magasin concerné
                    // on modifie la quantité et/ou la quantité d'éclatement
                    StructureModele tmpStModele = stModele;

                    // tmpStModele holds the same instance as stModele, because only the reference
                    // is copied, so updates through it change the caller's model. tailleAjout
                    // collects the source sizes that found no matching size and ends up ahead of
                    // the existing sizes.
                    List<structureTaille> tailleAjout = new List<structureTaille> { };

                    if (dateCde.Actif) {
                        tmpStModele.Dateprecde = stModele.Dateprecde;
                    }


                    // For each source size and each of its store orders, every target size with
                    // the same Taille is visited. A store order with the same CodeMagasin has its
                    // Qte and/or QteEcla overwritten, depending on which settings are active. A
                    // store order with no match is added under its CodeMagasin as a string key.
                    foreach (structureTaille TailleSrc in stModele.Tailles) {
                        // The flag is set only inside the store-order loop, so a source size whose
                        // _CdeMagasins is empty never sets it and is always added to tailleAjout.
                        bool tailleSrcCorrespTrouvee = false;
                        foreach (CdeMagasin cdeMagSrc in TailleSrc._CdeMagasins.Values) {
                            foreach (structureTaille structureTailleTmp in tmpStModele.Tailles) {
                                if (structureTailleTmp.Taille == TailleSrc.Taille) {
                                    tailleSrcCorrespTrouvee = true;
                                    bool MAgSrcTrouve = false;
                                    foreach (CdeMagasin cdeMag in structureTailleTmp._CdeMagasins.Values) {
                                        // on modifie les quantités de la commande
                                        if (cdeMagSrc.CodeMagasin == cdeMag.CodeMagasin) {
                                            MAgSrcTrouve = true;
                                            if (qteCde.Actif) {
                                                cdeMag.Qte = cdeMagSrc.Qte;
                                            }
                                            // ou la quantité d'éclatement
                                            if (qteEcla.Actif) {
                                                cdeMag.QteEcla = cdeMagSrc.QteEcla;
                                            }
                                        }

                                    }
                                    // The key is CodeMagasin.ToString(); Dictionary.Add throws
                                    // ArgumentException if that key is already present.
                                    if (!MAgSrcTrouve) {
                                        structureTailleTmp._CdeMagasins.Add(cdeMagSrc.CodeMagasin.ToString(), cdeMagSrc);
                                    }
                                }
                            }
                        }
                        if (!tailleSrcCorrespTrouvee) {
                            tailleAjout.Add(TailleSrc);
                        }
                    }
                    // The final order is unmatched source sizes first, then the existing sizes;
                    // for example, existing [S, M] with an unmatched source L gives [L, S, M].
                    tailleAjout.AddRange(tmpStModele.Tailles);
                    tmpStModele.Tailles = tailleAjout.ToArray();
                }
            }
        }


        #region Gestion des champs de re-ecriture

        /// <summary>
        /// Expands a rewrite formula only when data is null or empty. Otherwise data is returned
        /// unchanged, and a null or empty formula also returns data. Placeholders take the forms
        /// &lt;Zone&gt;, &lt;Zone:modifier&gt; or &lt;Zone:cases:value§replacement§...&gt;.
        /// </summary>
        public static string calculFormule(string data, string formule, StructureModele stModele) {

            if (formule != "" && formule != null) {
                if (data == "" || data == null) {
                    // Splitting on '<' and keeping the text before the first '>' extracts each
                    // placeholder body. For example, "<Marque:upper>-<Code_Modele>" yields
                    // "Marque:upper" and "Code_Modele", and the "-" stays in retour as it is.
                    string[] tabChamps = formule.Split('<');
                    List<string> traitement = new List<string>();
                    foreach (string champsBrut in tabChamps) {
                        if (champsBrut.IndexOf('>') >= 0) {
                            traitement.Add(champsBrut.Split('>')[0]);
                        }
                    }

                    string retour = formule;

                    foreach (string traité in traitement) {
                        // The split gives at most three parts: zone, modifier and the rest, so a
                        // ':' inside a cases list stays in option[2].
                        string[] option = traité.Split(new char[] { ':' }, 3);
                        string champModif = option.Length > 1 ? option[1] : string.Empty;
                        string zone = option[0];

                        object valeurChamp = null;

                        // Numbered properties are 1-based: ProprieteModele3 reads element 2. An
                        // index of 0 or past the array end leaves valeurChamp null. int.Parse
                        // throws if the suffix is not a number, for example a bare
                        // ProprieteModele.
                        if (zone.StartsWith("ProprieteCritmod")) {
                            int index = int.Parse(zone.Replace("ProprieteCritmod", ""));
                            if (index > 0 && stModele.ProprieteCritmod.Length > index - 1) {
                                valeurChamp = stModele.ProprieteCritmod[index - 1] ?? string.Empty;
                            }
                        } else if (zone.StartsWith("ProprieteModele")) {
                            int index = int.Parse(zone.Replace("ProprieteModele", ""));
                            if (index > 0 && stModele.ProprieteModele.Length > index - 1) {
                                valeurChamp = stModele.ProprieteModele[index - 1] ?? string.Empty;
                            }
                        } else {
                            // A reference zone takes the LibellePolaris of its group, a text zone
                            // takes the field itself, and null becomes empty. A zone name not
                            // listed here leaves valeurChamp null.
                            switch (zone) {
                                case "Classification":
                                    valeurChamp = stModele.Classification.LibellePolaris ?? string.Empty;
                                    break;
                                case "Collection":
                                    valeurChamp = stModele.Collection.LibellePolaris ?? string.Empty;
                                    break;
                                case "Marque":
                                    valeurChamp = stModele.Marque.LibellePolaris ?? string.Empty;
                                    break;
                                case "Fournisseur":
                                    valeurChamp = stModele.Fournisseur.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Categorie1":
                                    valeurChamp = stModele.Categorie1.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Categorie2":
                                    valeurChamp = stModele.Categorie2.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Categorie3":
                                    valeurChamp = stModele.Categorie3.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Categorie4":
                                    valeurChamp = stModele.Categorie4.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Niveau1":
                                    valeurChamp = stModele.Niveau1.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Niveau2":
                                    valeurChamp = stModele.Niveau2.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Niveau3":
                                    valeurChamp = stModele.Niveau3.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Niveau4":
                                    valeurChamp = stModele.Niveau4.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Pays":
                                    valeurChamp = stModele.Pays.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "GrilleTaille":
                                    valeurChamp = stModele.GrilleTaille.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Saison":
                                    valeurChamp = stModele.Saison.LibellePolaris ?? string.Empty; ;
                                    break;
                                case "Code_Modele":
                                    valeurChamp = stModele.Code_Modele ?? string.Empty;
                                    break;
                                case "LibelleModele":
                                    valeurChamp = stModele.LibelleModele ?? string.Empty;
                                    break;
                                case "LibelleCritere":
                                    valeurChamp = stModele.LibelleCritere ?? string.Empty;
                                    break;
                                case "Indices":
                                    valeurChamp = stModele.Indices ?? string.Empty;
                                    break;
                                case "Poids":
                                    valeurChamp = stModele.Poids ?? string.Empty;
                                    break;
                                case "garantielegale":
                                    valeurChamp = stModele.garantielegale ?? string.Empty;
                                    break;
                                case "garantiedure":
                                    valeurChamp = stModele.garantiedure ?? string.Empty;
                                    break;
                                case "Longueurs":
                                    valeurChamp = stModele.Longueurs ?? string.Empty;
                                    break;
                                case "Largeurs":
                                    valeurChamp = stModele.Largeurs ?? string.Empty;
                                    break;
                                case "Hauteurs":
                                    valeurChamp = stModele.Hauteurs ?? string.Empty;
                                    break;
                                case "ZoneModele":
                                    valeurChamp = stModele.ZoneModele ?? string.Empty;
                                    break;
                                case "ZoneCritmod":
                                    valeurChamp = stModele.ZoneCritmod ?? string.Empty;
                                    break;
                                case "TagCritere":
                                    valeurChamp = stModele.TagCritere ?? string.Empty;
                                    break;
                                case "CodeDouane":
                                    valeurChamp = stModele.CodeDouane ?? string.Empty;
                                    break;
                            }
                        }
                        // A null value means the zone was not resolved, so the placeholder stays
                        // in the output word for word. A resolved empty value still replaces it
                        // with nothing.
                        if (valeurChamp != null) {
                            // An empty or unknown modifier keeps the value as it is.
                            switch (champModif.ToLower()) {
                                case "upper":
                                    valeurChamp = valeurChamp.ToString().ToUpper();
                                    break;
                                case "lower":
                                    valeurChamp = valeurChamp.ToString().ToLower();
                                    break;
                                case "capitalize":
                                    // Only the first character is raised and the rest is lowered:
                                    // "bLEU ciel" becomes "Bleu ciel". An empty value is left
                                    // untouched to avoid indexing character 0.
                                    if (valeurChamp.ToString().Length > 0) {
                                        valeurChamp = Char.ToUpper(valeurChamp.ToString()[0]) + valeurChamp.ToString().Substring(1).ToLower();
                                    }
                                    break;
                                case "title":
                                    // Words are split on single spaces, so repeated spaces give
                                    // empty words that stay empty: "bleu CIEL" becomes "Bleu
                                    // Ciel".
                                    valeurChamp = string.Join(" ", valeurChamp.ToString().Split(' ').Select(word => word.Length > 0 ? Char.ToUpper(word[0]) + word.Substring(1).ToLower() : string.Empty));
                                    break;
                                case "cases":
                                    // The list alternates source values and replacements separated
                                    // by '§'. With an odd count an empty replacement is appended,
                                    // so "A§Alpha§B" maps A to Alpha and B to an empty string. The
                                    // first matching source wins, and a value that matches none is
                                    // kept.
                                    if (option.Length > 2 && valeurChamp != null) {
                                        string[] cas = option[2].Split('§');
                                        if (cas.Length % 2 == 1) {
                                            Array.Resize(ref cas, cas.Length + 1);
                                            cas[cas.Length - 1] = string.Empty;
                                        }
                                        for (int i = 0; i < cas.Length; i += 2) {
                                            if (valeurChamp.ToString() == cas[i]) {
                                                valeurChamp = cas[i + 1];
                                                break;
                                            }
                                        }
                                    }
                                    break;
                            }
                            // Replace swaps every occurrence of this exact placeholder, so a
                            // placeholder repeated in the formula is filled at every position.
                            retour = retour.Replace("<" + traité + ">", valeurChamp.ToString());
                        }
                    }

                    return retour;
                }
            }
            return data;
        }
        #endregion


        /// <summary>
        /// Remplis la structure du modèle avec les informations issus de la db a partir du n° de modèle du modèle passé paramètres
        /// </summary>
        public static void _LoadModele(ContexteMetier ctx, long noModele, StructureModele modele, bool force = false) {
            // The query reads one modele row with the labels of its joined references. The
            // supplier is the lowest-numbered non-quarantined supplier linked to the brand, or
            // NULL when there is none. The country label is pays alone, or "pays, province" when a
            // province is set. noModele is a long, and its text is appended to the WHERE clause.
            ctx.SQLReader(@"select m.no_modele, m.code_modele, m.libelle, m.codedouane,m.garantielegale,m.garantiedure, 
                            m.no_classification, classLibelle(cl.t_coderef , array_to_string(getnomclassification(m.no_classification), ', ')) as classification,
                            m.no_marque, ma.nom as marque,
                            (SELECT no_fournisseur FROM fournisseur as f LEFT JOIN lienfourmarque as lfm USING(no_fournisseur) WHERE f.quarantaine = 0 and lfm.no_marque =  ma.no_marque  order by no_fournisseur LIMIT 1), (SELECT nom FROM fournisseur as f LEFT JOIN lienfourmarque as lfm USING(no_fournisseur) WHERE f.quarantaine = 0 and lfm.no_marque =  ma.no_marque  order by no_fournisseur LIMIT 1) as fournisseur,
                            m.no_categorie1, cat1.libelle as categorie1,
                            m.no_categorie2, cat2.libelle as categorie2,
                            m.no_categorie3, cat3.libelle as categorie3,
                            m.no_categorie4, cat4.libelle as categorie4,
                            m.no_pays, CASE WHEN p.province = '' THEN p.pays ELSE p.pays || ', ' || p.province END as pays,
                            m.no_grille_taille, gt.libelle as grilletaille,
                            m.zonage, m.ecotaxeht, m.poids, m.encombrement, m.volume,
                            m.propriete1, m.propriete2, m.propriete3, m.propriete4, m.propriete5, m.propriete6, m.propriete7, m.propriete8, m.propriete9, m.propriete10,
                            m.propriete11, m.propriete12, m.propriete13, m.propriete14, m.propriete15, m.propriete16, m.propriete17, m.propriete18, m.propriete19, m.propriete20,
                            m.propriete21, m.propriete22, m.propriete23, m.propriete24, m.propriete25, m.propriete26, m.propriete27, m.propriete28, m.propriete29, m.propriete30,
                            m.propriete31, m.propriete32, m.propriete33, m.propriete34, m.propriete35, m.propriete36, m.propriete37, m.propriete38, m.propriete39, m.propriete40,
                            m.propriete41, m.propriete42, m.propriete43, m.propriete44, m.propriete45, m.propriete46, m.propriete47, m.propriete48, m.propriete49, m.propriete50,
                            m.propriete51, m.propriete52, m.propriete53, m.propriete54, m.propriete55, m.propriete56, m.propriete57, m.propriete58, m.propriete59, m.propriete60
                           
                FROM modele as m 
				LEFT JOIN pays as p USING(no_pays)
				LEFT JOIN grille_taille as gt USING(no_grille_taille)   
                LEFT JOIN classification as cl USING(no_classification)
                LEFT JOIN marque as ma USING(no_marque)               
                LEFT JOIN categorie1 as cat1 USING(no_categorie1)
                LEFT JOIN categorie2 as cat2 USING(no_categorie2)
                LEFT JOIN categorie3 as cat3 USING(no_categorie3)
                LEFT JOIN categorie4 as cat4 USING(no_categorie4)            
                WHERE m.no_modele = " + noModele.ToString(), delegate(SQLReaderResult data) {

                    // cpt is the column index and must advance once per selected column, in select
                    // order, even when a value is not copied. Adding or removing a column in the
                    // select list shifts every read after it.
                    int cpt = 0;

                    modele.No_Modele = data.DataReader.GetInt64(cpt++);
                    // A text field is taken from the row only when the structure's value is null
                    // or empty, or when force is true, so values already set by the import win
                    // unless forced. GetString is called with no DBNull check, so a NULL in such a
                    // column raises an exception from the reader.
                    if ((modele.Code_Modele == "" || modele.Code_Modele == null) | force) {
                        modele.Code_Modele = data.DataReader.GetString(cpt);
                    }
                    cpt++;

                    if ((modele.LibelleModele == "" || modele.LibelleModele == null) | force) {
                        modele.LibelleModele = data.DataReader.GetString(cpt);
                    }
                    cpt++;

                    if ((modele.CodeDouane == "" || modele.CodeDouane == null) | force) {
                        modele.CodeDouane = data.DataReader.GetString(cpt);
                    }
                    cpt++;
                    if ((modele.garantielegale == "" || modele.garantielegale == null) | force) {
                        modele.garantielegale = data.DataReader.GetString(cpt);
                    }
                    cpt++;
                    if ((modele.garantiedure == "" || modele.garantiedure == null) | force) {
                        modele.garantiedure = data.DataReader.GetString(cpt);
                    }
                    cpt++;

                    // Classification is replaced when it is missing, when its No is null or
                    // 0x4000, or when forced. Each reference takes two columns, number then label,
                    // hence cpt += 2.
                    if (modele.Classification == null || modele.Classification.No == null || modele.Classification.No == 0x4000 | force) {
                        modele.Classification = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    // Marque is always overwritten, whatever force is.
                    modele.Marque = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    cpt += 2;

                    // The supplier pair is the only reference read with DBNull checks, because the
                    // subquery returns NULL when no non-quarantined supplier is linked to the
                    // brand. The number then becomes null and the label empty.
                    if (modele.Fournisseur == null || modele.Fournisseur.No == null || force) {
                        modele.Fournisseur = new GroupRef() { No = data.DataReader.IsDBNull(cpt) ? (long?)null : data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.IsDBNull(cpt + 1) ? "" : data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    // Each category follows the classification rule: it is replaced when missing,
                    // when its No is null or 0x4000, or when forced.
                    if (modele.Categorie1 == null || modele.Categorie1.No == null || modele.Categorie1.No == 0x4000 || force) {
                        modele.Categorie1 = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    if (modele.Categorie2 == null || modele.Categorie2.No == null || modele.Categorie2.No == 0x4000 || force) {
                        modele.Categorie2 = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    if (modele.Categorie3 == null || modele.Categorie3.No == null || modele.Categorie3.No == 0x4000 || force) {
                        modele.Categorie3 = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    if (modele.Categorie4 == null || modele.Categorie4.No == null || modele.Categorie4.No == 0x4000 || force) {
                        modele.Categorie4 = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    // Pays has no 0x4000 case: it is replaced only when missing, when its No is
                    // null, or when forced.
                    if (modele.Pays == null || modele.Pays.No == null || force) {
                        modele.Pays = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    }
                    cpt += 2;

                    // GrilleTaille, like Marque, is always overwritten.
                    modele.GrilleTaille = new GroupRef() { No = data.DataReader.GetInt64(cpt), LibelleFourn = "", LibellePolaris = data.DataReader.GetString(cpt + 1) };
                    cpt += 2;


                    if ((modele.ZoneModele == "" || modele.ZoneModele == null) | force) {
                        modele.ZoneModele = data.DataReader.GetString(cpt);
                    }
                    cpt++;


                    // Ecotaxe counts as unset when it is 0, so a real zero eco-tax is reloaded
                    // from the row on each call.
                    if (modele.Ecotaxe == 0 | force) {
                        modele.Ecotaxe = data.DataReader.GetDecimal(cpt);
                    }
                    cpt++;

                    if ((modele.Poids == "" || modele.Poids == null) | force) {
                        modele.Poids = data.DataReader.GetString(cpt);
                    }
                    cpt++;


                    if ((modele.Indices == "" || modele.Indices == null) | force) {
                        modele.Indices = data.DataReader.GetString(cpt);
                    }
                    cpt++;

                    // A NULL array becomes three zeros, giving "0" for length, width and height. A
                    // non-null value must be an Int32 array of at least three elements, or the
                    // cast or the indexing below throws.
                    int[] encombrement = null;
                    if (!data.DataReader.IsDBNull(cpt)) {
                        encombrement = (Int32[])data.DataReader.GetValue(cpt);
                    } else {
                        encombrement = new int[3];
                    }

                    cpt++;

                    // Positions 0, 1 and 2 of the array fill length, width and height, under the
                    // same empty-or-force rule as the text fields.
                    if ((modele.Longueurs == "" || modele.Longueurs == null) | force) {
                        modele.Longueurs = Convert.ToString(encombrement[0]);
                    }
                    if ((modele.Largeurs == "" || modele.Largeurs == null) | force) {
                        modele.Largeurs = Convert.ToString(encombrement[1]);
                    }
                    if ((modele.Hauteurs == "" || modele.Hauteurs == null) | force) {
                        modele.Hauteurs = Convert.ToString(encombrement[2]);
                    }


                    // The property array is brought to at least 60 slots, and Array.Resize keeps
                    // the existing values. An array already longer than 60 is left as it is, and
                    // only its first 60 slots are considered.
                    if (modele.ProprieteModele == null) {
                        modele.ProprieteModele = new string[60];
                    } else if (modele.ProprieteModele.Length < 60) {
                        Array.Resize(ref modele.ProprieteModele, 60);
                    }
                    // Each of the 60 property columns is read in order, one cpt step per slot,
                    // whether or not the slot is overwritten.
                    for (int i = 0; i <= 59; i++) {
                        if ((modele.ProprieteModele[i] == "" || modele.ProprieteModele[i] == null) | force) {
                            modele.ProprieteModele[i] = data.DataReader.GetString(cpt);
                        }
                        cpt++;
                    }
                });
        }
    }
}
