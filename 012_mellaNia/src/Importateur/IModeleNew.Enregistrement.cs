/*
 * Writes the imported models to the database. It first reads the supplier of the referencer
 * parameter, then gives each size grid a classification number from its supplier label, falling
 * back to 16384 when none is found. When a size-group or country-group option is set, each grid is
 * also tagged with a size group taken from its classification code. Next, each model's
 * classification, stores, collection, season, brand and four categories are looked up; models
 * flagged during a lookup are dropped, and the rest go through RechercheExistant, largest size
 * list first. The dicRFS cache is filled in the grid pass and reused in the model pass, so a label
 * found once is not queried again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RepGestionBase;
using System.Data.Common;
using TemplateObjet;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepCommon;
using mellaNia.Utilitaire;
using System.Security.Policy;
using System.Xml.Linq;
using mellaNia.Common;
using IOLicence;
using LoadResources;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Extracteur, IModeleRef
    {
        public override void Enregistrement(ProgressTraitment Source)
        {
            ContexteMetier ContexteMetier;

            // The business context is created once and used for every SQL query below.
            ContexteMetier = IExtracteur.CreateContexteMetier(Source);
            Source.Stats.ClearSteps();
            Source.Stats.AddStep(new ProgressStep(LoadPack.Translate("Importation des modèles"), LoadPack.Translate("Ecriture dans la base"), true));
            // The step total is the full model count, but CurrentNbMade only advances for models
            // kept after the lookups, so the bar can stop short of the total.
            Source.Stats.ChangeToStep(0, _DicListeModele.Values.Count);
            Source.Stats.Invalidate();
            IExtracteur.Message(LoadPack.Translate("Vérification et importation des modèles"));

            // Reads the supplier number and name of the current referencer parameter into
            // Fournisseur, using the name for both labels.
            ContexteMetier.SQLReader(string.Format("SELECT no_fournisseur, fournisseur.nom FROM param_referencier LEFT JOIN fournisseur USING(no_fournisseur) where no_param_referencier = {0}", No_Param_Referencier), (data) =>
            {
                Fournisseur.No = data.DataReader.GetInt64(0);
                Fournisseur.LibelleFourn = data.DataReader.GetString(1);
                Fournisseur.LibellePolaris = data.DataReader.GetString(1);
            });

            InfoChamp Magasin = _InfoImportation[ChampDImportation.Magasin];
            InfoChamp Collection = _InfoImportation[ChampDImportation.Collection];
            InfoChamp Saison = _InfoImportation[ChampDImportation.Saison];
            InfoChamp Marque = _InfoImportation[ChampDImportation.Marque];
            InfoChamp Cat1 = _InfoImportation[ChampDImportation.Categorie1];
            InfoChamp Cat2 = _InfoImportation[ChampDImportation.Categorie2];
            InfoChamp Cat3 = _InfoImportation[ChampDImportation.Categorie3];
            InfoChamp Cat4 = _InfoImportation[ChampDImportation.Categorie4];
            // dicRFS maps a trimmed supplier classification label to its resolved GroupRef and is
            // shared by the grid loop and the model loop.
            Dictionary<string, GroupRef> dicRFS = new Dictionary<string, GroupRef>();
            Dictionary<string, long> DicNo_Ref_SousFamille = new Dictionary<string, long>();
            List<StructureModele> _ListeModeleAjout;

            // First pass: give every grid without a classification number one, reusing dicRFS
            // before querying.
            foreach (StuctureGrille grilles in _DicGrille.Values)
            {
                if (!grilles.no_rfs.HasValue)
                {
                    if (dicRFS.ContainsKey(grilles.RFS_Original))
                    {
                        grilles.no_rfs = dicRFS[grilles.RFS_Original].No;
                    }
                    else
                    {
                        long? no_rfs = null;
                        // The database is only searched when the RFSPolaris option is off and the
                        // label is not empty. Only hits are cached, so a label that is not found
                        // is queried again for the next grid that carries it.
                        if (_InfoImportation[OptionImportion.RFSPolaris].TBool == TBool.False && grilles.RFS_Original != "")
                        {
                            GroupRef rfs = null;
                            ContexteMetier.SQLReader(string.Format(_RSousFamilleNew, RepCommon.StringSQL.AddSlash(grilles.RFS_Original), _No_Param_Referencier), (data) =>
                            {
                                rfs = new GroupRef();
                                rfs.No = data.DataReader.GetInt64(0);
                                rfs.LibellePolaris = data.DataReader.GetString(1);
                                rfs.LibelleFourn = grilles.RFS_Original;
                            });
                            if (rfs != null)
                            {
                                dicRFS.Add(grilles.RFS_Original, rfs);
                                no_rfs = rfs.No;
                            }
                            
                        }
                        // When _AModifier rejects the number found (including null when no row
                        // came back), the grid falls back to 16384.
                        if (!_AModifier(no_rfs))
                        {
                            grilles.no_rfs = 16384; //Val en dur si pas dans la table RFS
                        }
                        else
                        {
                            grilles.no_rfs = no_rfs;
                        }


                    }

                }
                
            }

            if (_InfoImportation[OptionImportion.GroupeTaille].String != "" || _InfoImportation[OptionImportion.GroupPays].String != "")
            {
                List<StuctureGrille> listGrille = new List<StuctureGrille>();
                listGrille.AddRange(_DicGrille.Values);
                listGrille.Sort((x,y) => -x.Tailles.Count.CompareTo(y.Tailles.Count));
                Dictionary<long, string> dic_GrilleRFS = new Dictionary<long, string>();
                foreach (var grille in listGrille)
                {
                    // Any grid still without a number gets the same 16384 fallback, so the .Value
                    // calls below cannot throw.
                    if (!grille.no_rfs.HasValue) grille.no_rfs = 16384;
                    // dic_GrilleRFS caches t_coderef per classification number, so each number is
                    // read from the classification table only once.
                    if (!dic_GrilleRFS.ContainsKey(grille.no_rfs.Value))
                    {
                        string t_coderef = (string)ContexteMetier.SQLReader(string.Format("SELECT t_coderef FROM classification where no_classification = {0}", grille.no_rfs));
                        dic_GrilleRFS.Add(grille.no_rfs.Value, t_coderef);
                    }

                    string t_codeRef = dic_GrilleRFS[grille.no_rfs.Value];
                    
                    
                    string groupeTaille = getGroupeTaille(t_codeRef);
                    grille.groupeclassification = groupeTaille;
                    // Only the first grid seen for a non-empty group adds a label; later grids of
                    // the same group are ignored.
                    if (groupeTaille != "" && !_DiclibelleGrille.ContainsKey(groupeTaille))
                    {
                        _DiclibelleGrille.Add(groupeTaille, getLibelleGrilleRFS(grille.LibelleRFS));
                    }
                }
            }

            _ListeModeleAjout = new List<StructureModele>();
            foreach (StructureModele stModele in _DicListeModele.Values)
            {
                // Checked once per model so a cancel request stops the loop between models.
                Source.CancelCheck();
                // supprimer is passed by ref to every lookup below; the model is kept only if it
                // is still false after all of them.
                bool supprimer = false;
                if (!_AModifier(stModele.Classification?.No))
                {
                    // Trimmed so the label matches the keys stored in dicRFS.
                    stModele.Classification.LibelleFourn = (stModele.Classification.LibelleFourn ?? "").Trim();
                    if (dicRFS.ContainsKey(stModele.Classification.LibelleFourn))
                    {
                        // The cached GroupRef instance replaces the model's own, so models with
                        // the same label share one object.
                        stModele.Classification = dicRFS[stModele.Classification.LibelleFourn];
                        if (stModele.Classification.No == 16384)
                        {
                            //16384 libellé Fourn va chercher sous famille code4
                            ReadNo_Ref_Sous_Famille(ContexteMetier, DicNo_Ref_SousFamille, stModele);
                        }
                    }
                    else
                    {
                        if (_InfoImportation[OptionImportion.RFSPolaris].TBool == TBool.False && !string.IsNullOrEmpty(stModele.Classification.LibelleFourn))
                        {
                            ContexteMetier.SQLReader(string.Format(_RSousFamilleNew, RepCommon.StringSQL.AddSlash(stModele.Classification.LibelleFourn), _No_Param_Referencier), (data) =>
                             {
                                 {
                                     if (!data.DataReader.IsDBNull(0))
                                     {
                                         stModele.Classification.No = data.DataReader.GetInt64(0);
                                         stModele.Classification.LibellePolaris = data.DataReader.GetString(1);
                                     }
                                 }
                             });
                        }
                        // Runs whether or not a query was made; an unresolved number becomes 16384
                        // with an empty Polaris label, and the sub-family is then read.
                        if (!_AModifier(stModele.Classification.No))
                        {
                            stModele.Classification.No = 16384; //Valeur en dur si pas dans la table
                            stModele.Classification.LibellePolaris = "";
                            ReadNo_Ref_Sous_Famille(ContexteMetier, DicNo_Ref_SousFamille, stModele);
                        }
                        dicRFS.Add(stModele.Classification.LibelleFourn, stModele.Classification); //Ajout dans le dictionaire pour ne pas refaire de requéte
                    }
                }
                // Each store of the model is trimmed and looked up separately; any of them can set
                // supprimer.
                foreach (GroupRef rayon in stModele.NoMagasins)
                {
                    if (!_AModifier(rayon.No))
                    {
                        rayon.LibelleFourn = (rayon.LibelleFourn ?? "").Trim();
                        RechercheApresMappage(ContexteMetier, _RMagasinNew, rayon, stModele, ref supprimer, "code magasin");
                    }
                }
                // Each optional field is only looked up when its import field is active and
                // _AModifier rejects its current number.
                if (!_AModifier(stModele.Collection.No) && Collection.Actif)
                    RechercheApresMappage(ContexteMetier, _RCollectionNew, stModele.Collection, stModele, ref supprimer, "code collection");

                if (!_AModifier(stModele.Saison.No) && Saison.Actif)
                    RechercheApresMappage(ContexteMetier, _RSaisonNew, stModele.Saison, stModele, ref supprimer, "code saison");

                if (!_AModifier(stModele.Marque.No) && Marque.Actif)
                    RechercheApresMappage(ContexteMetier, _RMarqueNew, stModele.Marque, stModele, ref supprimer, "code marque");

                if (!_AModifier(stModele.Categorie1.No) && Cat1.Actif)
                    RechercheApresMappage(ContexteMetier, _RCat1New, stModele.Categorie1, stModele, ref supprimer, "code categorie 1");

                if (!_AModifier(stModele.Categorie2.No) && Cat2.Actif)
                    RechercheApresMappage(ContexteMetier, _RCat2New, stModele.Categorie2, stModele, ref supprimer, "code categorie 2");

                if (!_AModifier(stModele.Categorie3.No) && Cat3.Actif)
                    RechercheApresMappage(ContexteMetier, _RCat3New, stModele.Categorie3, stModele, ref supprimer, "code categorie 3");

                if (!_AModifier(stModele.Categorie4.No) && Cat4.Actif)
                    RechercheApresMappage(ContexteMetier, _RCat4New, stModele.Categorie4, stModele, ref supprimer, "code categorie 4");

                if (!supprimer)
                    _ListeModeleAjout.Add(stModele);
            }
            // Same descending order as the grids: models with more sizes are handled first by
            // RechercheExistant.
            _ListeModeleAjout.Sort((x, y) => -x._Tailles.Count.CompareTo(y._Tailles.Count));
            foreach (StructureModele stModele in _ListeModeleAjout)
            {
                Source.Stats.CurrentNbMade++;
                RechercheExistant(ContexteMetier, stModele, false);
            }


            // besoin de retirer les articles importer si on est en graphique
            if (IExtracteur.Graphique)
            {
                // Keys are collected first because removing entries from _DicListeModele while
                // enumerating it would throw InvalidOperationException.
                List<string> ListeToRemove = new List<string>();
                foreach (var modele in _DicListeModele)
                {
                    if (modele.Value.DejaImporter)
                        ListeToRemove.Add(modele.Key);
                }
                foreach (var remove in ListeToRemove)
                {
                    _DicListeModele.Remove(remove);
                }
            }
            // Sent only after every model has been processed, together with the result of
            // AddControlFile.
            _IExtracteur.SendToReplicateur(Source, AddControlFile());
            IExtracteur.Message(LoadPack.Translate("Traitement des modèles en automatique terminé"));

        }
    }
}
