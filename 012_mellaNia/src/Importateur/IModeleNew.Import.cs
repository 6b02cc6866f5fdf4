/*
 * Turns one delimited line of a supplier catalogue file into in-memory import structures, without
 * writing to the database here. Each configured column (an InfoChamp in _InfoImportation, used
 * only when Actif) is read, mapped to reference numbers through _CalculNoNew or _CalculLibelle,
 * and fitted to its target column with ALaBonneTaille. Lines sharing the same key Clef are merged
 * into one StructureModele kept in _DicListeModele, and grids are counted in _DicGrille. Each
 * barcode, or each size label when searching by model, becomes a structureTaille in the model's
 * _Tailles carrying prices, stock, availability and per-store quantities. Fields such as
 * marqueref, collectionref and saisonref hold results across calls.
 */
using LoadResources;
using logger;
using norteRo.Metier.BaseSetup;
using mellaNia.Common;
using mellaNia.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Data;
using System.Linq;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;

namespace mellaNia.Importateur
{
	public partial class IModeleNew : Extracteur, IModeleRef
	{
		/// <summary>
		/// Handles a single file line: Source supplies the business context, Cpt is the caller's
		/// counter that also picks which prices a repeated line updates, and Ligne is the raw text
		/// used for the barcode and model lookups.
		/// </summary>
		protected override void Import(ProgressTraitment Source, int Cpt, string Ligne)
		{
			// Divisor applied to every size price when the TypeDePrix option is true: a value of
			// 1999 read from the file becomes 19.99.
			int qr = 100;
			{
				//---------------------------------------------
				// Importation d'un modéle
				//---------------------------------------------
				ContexteMetier contexte	= _IExtracteur.CreateContexteMetier(Source);
				// Built fresh for each line but only kept if no model with the same Clef exists
				// yet; otherwise it is swapped for the stored one further down.
				StructureModele _modif	= new StructureModele();
				// Accumulates the identity of the model, starting with its code and extended with
				// level labels; it is also passed by ref to _CalculNoNew and _CalculLibelle, which
				// may add to it.
				string Clef				= "";
				// Receives what collection and saison lookups write to their ref argument, keeping
				// that away from Clef; it is not read again in this method.
				string TousLesAttributs	= null;

				// Table metadata is fetched by name so that the column descriptions below can be
				// handed to ALaBonneTaille and to the size lookups.
				InfoTables Tables		= _IExtracteur.InfoTables;
				InfoTable TMagasin		= Tables.ReturnObject("ref_magasin");
				InfoTable TCollection	= Tables.ReturnObject("ref_collection");
				InfoTable TSaison		= Tables.ReturnObject("ref_saison");
				InfoTable TSousFamille	= Tables.ReturnObject("ref_sous_famille");
				InfoTable tMarque		= Tables.ReturnObject("ref_marque");
				InfoTable TCategorie1	= Tables.ReturnObject("ref_categorie1");
				InfoTable TCategorie2	= Tables.ReturnObject("ref_categorie2");
				InfoTable TCategorie3	= Tables.ReturnObject("ref_categorie3");
				InfoTable TCategorie4	= Tables.ReturnObject("ref_categorie4");
				InfoTable TModele		= Tables.ReturnObject("modele");
				InfoTable TCritmod		= Tables.ReturnObject("critmod");
				InfoTable TNiv1			= Tables.ReturnObject("niveau1");
				InfoTable TNiv2			= Tables.ReturnObject("niveau2");
				InfoTable TNiv3			= Tables.ReturnObject("niveau3");
				InfoTable TNiv4			= Tables.ReturnObject("niveau4");
				InfoTable TTaille		= Tables.ReturnObject("libtaille");

				// One DescriptionChamp per target column; each value taken from the file is passed
				// through ALaBonneTaille together with the matching description.
				DescriptionChamp CMagasin		= TMagasin.Champs.ReturnObject("code_magasin");
				DescriptionChamp CCollection	= TCollection.Champs.ReturnObject("code_collection");
				DescriptionChamp CSaison		= TSaison.Champs.ReturnObject("code_saison");
				DescriptionChamp CSousFamille	= TSousFamille.Champs.ReturnObject("code_sous_famille");
				DescriptionChamp CMarque		= tMarque.Champs.ReturnObject("code_marque");
				DescriptionChamp CCategorie1	= TCategorie1.Champs.ReturnObject("code_categorie1");
				DescriptionChamp CCategorie2	= TCategorie2.Champs.ReturnObject("code_categorie2");
				DescriptionChamp CCategorie3	= TCategorie3.Champs.ReturnObject("code_categorie3");
				DescriptionChamp CCategorie4	= TCategorie4.Champs.ReturnObject("code_categorie4");
				DescriptionChamp CCode			= TModele.Champs.ReturnObject("code_modele");
				DescriptionChamp CGarantielegal	= TModele.Champs.ReturnObject("garantielegale");
				DescriptionChamp CGarantiedure	= TModele.Champs.ReturnObject("garantiedure");
				DescriptionChamp CZonage		= TModele.Champs.ReturnObject("zonage");
				DescriptionChamp CLibelle		= TModele.Champs.ReturnObject("libelle");
				DescriptionChamp CCodeDouane	= TModele.Champs.ReturnObject("codedouane");
				DescriptionChamp CLibelleC		= TCritmod.Champs.ReturnObject("libelle");
				DescriptionChamp CTagCritmod	= TCritmod.Champs.ReturnObject("tag");
				DescriptionChamp CZonageC		= TCritmod.Champs.ReturnObject("zonage");
				DescriptionChamp CLibelleN1		= TNiv1.Champs.ReturnObject("libelle");
				DescriptionChamp CLibelleN2		= TNiv2.Champs.ReturnObject("libelle");
				DescriptionChamp CLibelleN3		= TNiv3.Champs.ReturnObject("libelle");
				DescriptionChamp CLibelleN4		= TNiv4.Champs.ReturnObject("libelle");
				DescriptionChamp CLibelleT		= TTaille.Champs.ReturnObject("libelle");


				// Code Article
				string Article = Gencod(Ligne, false);
				string ArticleBis = GencodBis(Ligne);
				// With no primary barcode the secondary one takes its place and is cleared, so the
				// same code is never stored twice: Article "" and ArticleBis "123" give Article
				// "123", ArticleBis "".
				if(Article == "")
				{
					Article = ArticleBis;
					ArticleBis = "";
				}

				// Code Modéle
				InfoChamp infoch = _InfoImportation[ChampDImportation.Code_modele];
				// The model code is mandatory: without an active code column the whole import
				// stops with a UEG_Exception rather than skipping this line.
				if(infoch.Actif)
				{
					_modif.Code_Modele = ALaBonneTaille(infoch.Champ, CCode);
					Clef += _modif.Code_Modele;
				}
				else throw new UEG_Exception(16777319, LoadPack.Translate("Modèles"));

				#region LibelleRFS

				// Joins the up to four RFS label columns with ";" in a fixed order; an inactive
				// first column still leaves the separators, so only the second and third active
				// give ";b;c".
				string LibelleRFS = "";
				InfoChamp infoch2 = _InfoImportation[ChampDImportation.libelleRFS];
				if(infoch2.Actif)
					LibelleRFS = infoch2.Champ;
				InfoChamp infoch3 = _InfoImportation[ChampDImportation.libelleRFS2];
				if(infoch3.Actif)
					LibelleRFS += ";" + infoch3.Champ;
				InfoChamp infoch4 = _InfoImportation[ChampDImportation.libelleRFS3];
				if(infoch4.Actif)
					LibelleRFS += ";" + infoch4.Champ;
				InfoChamp infoch5 = _InfoImportation[ChampDImportation.libelleRFS4];
				if(infoch5.Actif)
					LibelleRFS += ";" + infoch5.Champ;
				_modif.LibelleRFS = LibelleRFS;
				#endregion

				#region Rfs - Sous_Famille

				// Two paths lead to a classification: with RFSPolaris the Groupe3 column is
				// mandatory and may create the classification on the fly, otherwise the RFS code
				// is optional and can be auto-mapped from earlier imports.
				if(_InfoImportation[OptionImportion.RFSPolaris].TBool == TBool.True)
				{
					InfoChamp infoch32 = _InfoImportation[ChampDImportation.Groupe3];
					if(infoch32.Actif)
					{
						//Uniquement le code RFS
						int ValeurNo = 0;
						// The GroupeRFS result is written back into the Groupe3 InfoChamp so that
						// CreateClassification and the lookup below both read it from there.
						string Result = GroupeRFS(ref ValeurNo , CSousFamille.Taille);
						infoch32.Champ = Result;

						//On veut créer le RFS s'il est inconnu dans le catalogue
						if (_InfoImportation[OptionImportion.AutoCreateRFS].TBool == TBool.True)
							infoch32.Champ = norteRo.Metier.BaseSetup.MetierClassification.CreateClassification(contexte, _InfoImportation[OptionImportion.ChaineRFS].String, _InfoImportation[OptionImportion.ChaineLibelleRFS].String, infoch32.Champ, LibelleRFS, _InfoImportation[OptionImportion.ConstructionLibelleRFS].String);
						// This path uses the _RSousFamilleNormalNew table and, unlike the
						// non-RFSPolaris path, passes no instruction dictionary.
						_modif.Classification = _CalculNoNew(contexte, infoch32.Champ, _ErrSous_FamilleRef, _RSousFamilleNormalNew, ref _OpenSous_Famille, "ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref Clef);
						// Trimmed and lowercased so the supplier label compares the same whatever
						// its case or surrounding spaces.
						_modif.Classification.LibelleFourn = infoch32.Champ.Trim().ToLower();
					}
					else throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
				}
				else
				{
					int ValeurNo = 0;
					string Result = GroupeRFS(ref ValeurNo , CSousFamille.Taille);

					// The raw code is kept, trimmed and lowercased, even when it is empty, because
					// it later becomes part of the grid key.
					_modif.RFS_Original = Result.Trim().ToLower();
					// An empty result with ValeurNo still 0 leaves Classification untouched; an
					// empty result with a non-zero ValeurNo stops the import.
					if(Result != "")
					{
						_modif.Classification = _CalculNoNew(contexte, Result, _ErrSous_FamilleRef, _RSousFamilleNew, ref _OpenSous_Famille, "ref_sous_famille", "code_sous_famille", LoadPack.Translate("Le code RFS fournisseur ({0}) n'est pas défini"), ref Clef, _DicInstruction);
						// Auto-mapping only acts when the code has no known number: it asks the
						// database which sub-family earlier articles matching this line already
						// carry.
						if(_InfoImportation[OptionImportion.AutoRFS].TBool == TBool.True)
						{
							if(_modif.Classification.No == null)
							{
								string sql = "";
								// With model search, the WHERE clause comes from _RModele for this
								// line; otherwise the match goes through the article's barcode in
								// the code table.
								if(_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True)
								{
									string ColCond = "";

									sql = string.Format("SELECT distinct m.no_sous_famille FROM article AS a LEFT JOIN critmod AS cm ON(cm.no_critmod = a.no_critmod)" + " LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele)" + " LEFT JOIN libtaille AS lt ON(lt.no_libtaille = a.no_libtaille)" + " LEFT JOIN niveau1 AS n1 ON(cm.no_niveau1 = n1.no_niveau1)" + " LEFT JOIN niveau2 AS n2 ON(cm.no_niveau2 = n2.no_niveau2)" + " LEFT JOIN niveau3 AS n3 ON(cm.no_niveau3 = n3.no_niveau3)" + " LEFT JOIN niveau4 AS n4 ON(cm.no_niveau4 = n4.no_niveau4)" + " WHERE {0}", _RModele.RetourWhere(Source, Cpt, Ligne, ref ColCond, true));
								}
								else
								{
									// Single quotes in the barcode are doubled before it is placed
									// inside the SQL string literal.
									sql = string.Format("SELECT distinct m.no_sous_famille FROM code AS c LEFT JOIN critcode AS cc ON(cc.no_code = c.no_code)" + " LEFT JOIN article AS a ON(a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille )" + " LEFT JOIN critmod AS cm ON(cm.no_critmod = cc.no_critmod)" + " LEFT JOIN modele AS m ON(m.no_modele = cm.no_modele)" + " WHERE c.code = '{0}' AND {1}", Article == null ? null : Article.Replace("'", "''"), ConditionCode.RetourWhereArticle("c"));
								}
								// Only the first value returned by the query is used; a null means
								// no earlier article matched and nothing is mapped.
								long? NewNoRfs = (long?)contexte.SQLReader(sql);
								if(NewNoRfs != null)
								{
									// A number equal to SansClassification is ignored, and so is a
									// code with no entry in _DicInstruction, since there is no
									// instruction to attach it to.
									if(NewNoRfs != (long)TNoColonisation.SansClassification && _DicInstruction.ContainsKey(Result))
									{
										Field sousf = _DicInstruction[Result].Fields.ReturnObject("no_sous_famille");
										if(sousf != null)
										{
											// An instruction that already has a sub-family keeps
											// it; a different value found in the database only
											// raises a warning.
											if(sousf.Value?.ToString() != ((long?)NewNoRfs).ToString())
												_IExtracteur.Warning(string.Format("AutoMappage différent pour Rfs : {0}", Result));
										}
										else
										{
											// Otherwise the found number is attached to the
											// instruction for this code, and every later line with
											// the same RFS code sees it.
											_DicInstruction[Result].Fields.Add(new Field("no_sous_famille", NewNoRfs));
											_IExtracteur.Message(string.Format("AutoMappage Rfs : {0}", Result));
										}
									}
								}
							}
						}

					}
					else if(ValeurNo != 0)
						throw new UEG_Exception(16777319, LoadPack.Translate("Sous-Famille"));
				}
				#endregion

				#region Marque

				infoch = _InfoImportation[ChampDImportation.Marque];
				if(infoch.Actif)
				{
					// An active brand column is mapped per line; what _CalculNoNew does with Clef
					// can separate models of different brands.
					_modif.Marque = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CMarque), _ErrNoMarqueRef, _RMarqueNew, ref _OpenMarque, "ref_marque", "code_marque", LoadPack.Translate("Le code marque ({0}) n'est pas défini"), ref Clef);
				}
				else
				{
					// Without a brand column the fixed brand _No_Marque is used; its name is read
					// from the database once and cached in marqueref for all later lines.
					if(marqueref == null)
					{
						marqueref = new GroupRef();
						marqueref.No = _No_Marque;
						marqueref.LibellePolaris = (string)contexte.SQLReader("SELECT nom FROM marque WHERE no_marque = " + _No_Marque.ToString());
					}
					_modif.Marque = marqueref;
				}
				#endregion

				#region Collection

				infoch = _InfoImportation[ChampDImportation.Collection];
				if(infoch.Actif)
				{
					bool retour = true;
					if(_InfoImportation[OptionImportion.CreationCollection].TBool == TBool.True)
					{
						// When auto-creation returns a number it is set on the existing Collection
						// directly and the reference lookup is skipped; a null falls back to the
						// lookup.
						long? NewNoRfs = MetierCollection.AutoCreateCollection(contexte, _InfoImportation[OptionImportion.ConstructionLibelleCollection].String, infoch.Champ, _InfoImportation[OptionImportion.ConstructionCollectionDateDebut].String, _CacheCollection);
						if(NewNoRfs != null)
						{
							_modif.Collection.No = NewNoRfs.Value;
							retour = false;
						}
					}
					if(retour)
					{
						// Collection goes through TousLesAttributs instead of Clef, so whatever
						// the lookup writes to its ref argument does not reach the model key.
						_modif.Collection = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CCollection), _ErrNoCollectionRef, _RCollectionNew, ref _OpenCollection, "ref_collection", "code_collection", LoadPack.Translate("Le code collection ({0}) n'est pas défini"), ref TousLesAttributs);
					}
				}
				else
				{
					// Same caching as the brand: collectionref is filled from _No_Collection once
					// and shared by every later line.
					if(collectionref == null)
					{
						collectionref = new GroupRef();
						collectionref.No = Convert.ToInt64(_No_Collection);
						collectionref.LibellePolaris = (string)contexte.SQLReader("SELECT libelle FROM collection WHERE no_collection = " + _No_Collection.ToString());
					}
					_modif.Collection = collectionref;
				}
				#endregion

				#region Saison

				infoch = _InfoImportation[ChampDImportation.Saison];
				if(infoch.Actif)
				{
					// Like the collection, the season lookup writes its ref argument to
					// TousLesAttributs and not to Clef.
					_modif.Saison = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CSaison), _ErrNoSaisonRef, _RSaisonNew, ref _OpenSaison, "ref_saison", "code_saison", LoadPack.Translate("Le code saison ({0}) n'est pas défini"), ref TousLesAttributs);
				}
				else
				{
					if(saisonref == null)
					{
						saisonref = new GroupRef();
						saisonref.No = Convert.ToInt64(_No_Saison);
						saisonref.LibellePolaris = (string)contexte.SQLReader("SELECT libelle FROM saison WHERE no_saison = " + _No_Saison.ToString());
					}
					_modif.Saison = saisonref;
				}
				#endregion

				#region Categorie1
				infoch = _InfoImportation[ChampDImportation.Categorie1];
				// An empty value is handled like an inactive column, giving the no-classification
				// placeholder built below.
				if(infoch.Actif && infoch.Champ != "")
				{
					if(_InfoImportation[OptionImportion.CreationCategorie1].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleCategorie1].String, infoch.Champ, _InfoImportation[OptionImportion.Constructioncategorie1DateDebut].String, _CacheCategorie1);
						if(NewNoRfs != null)
						{
							// The created label is written back into the shared InfoChamp, so the
							// lookup below and any later read of this column in the same call see
							// the new value.
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Categorie1 = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CCategorie1), _ErrNoCategorie1Ref, _RCat1New, ref _OpenCategorie1, "ref_categorie1", "code_categorie1", LoadPack.Translate("Le code categorie1 ({0}) n'est pas défini"), ref Clef);
				}
				else
				{
					// Placeholder with SansClassification and empty labels; the empty LibelleFourn
					// matters because it may be appended to the grid key.
					_modif.Categorie1 = new GroupRef()
					{
						No = (long)TNoColonisation.SansClassification,
						LibelleFourn = "",
						LibellePolaris = ""
					};
				}
				#endregion

				#region Categorie2
				infoch = _InfoImportation[ChampDImportation.Categorie2];
				if(infoch.Actif && infoch.Champ != "")
				{
					if(_InfoImportation[OptionImportion.CreationCategorie2].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleCategorie2].String, infoch.Champ, _InfoImportation[OptionImportion.Constructioncategorie2DateDebut].String, _CacheCategorie2);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Categorie2 = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CCategorie2), _ErrNoCategorie2Ref, _RCat2New, ref _OpenCategorie2, "ref_categorie2", "code_categorie2", LoadPack.Translate("Le code categorie2 ({0}) n'est pas défini"), ref Clef);
				}
				else
				{
					_modif.Categorie2 = new GroupRef()
					{
						No =(long)TNoColonisation.SansClassification,
						LibelleFourn = "",
						LibellePolaris = ""
					};
				}
				#endregion

				#region Categorie3
				infoch = _InfoImportation[ChampDImportation.Categorie3];
				if(infoch.Actif && infoch.Champ != "")
				{
					if(_InfoImportation[OptionImportion.CreationCategorie3].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleCategorie3].String, infoch.Champ, _InfoImportation[OptionImportion.Constructioncategorie3DateDebut].String, _CacheCategorie3);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Categorie3 = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CCategorie3), _ErrNoCategorie3Ref, _RCat3New, ref _OpenCategorie3, "ref_categorie3", "code_categorie3", LoadPack.Translate("Le code categorie3 ({0}) n'est pas défini"), ref Clef);
				}
				else
				{
					_modif.Categorie3 = new GroupRef()
					{
						No = (long)TNoColonisation.SansClassification,
						LibelleFourn = "",
						LibellePolaris = ""
					};
				}
				#endregion

				#region Categorie4
				infoch = _InfoImportation[ChampDImportation.Categorie4];
				if(infoch.Actif && infoch.Champ != "")
				{
					if(_InfoImportation[OptionImportion.CreationCategorie4].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleCategorie4].String, infoch.Champ, _InfoImportation[OptionImportion.Constructioncategorie4DateDebut].String, _CacheCategorie4);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Categorie4 = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CCategorie4), _ErrNoCategorie4Ref, _RCat4New, ref _OpenCategorie4, "ref_categorie4", "code_categorie4", LoadPack.Translate("Le code categorie4 ({0}) n'est pas défini"), ref Clef);
				}
				else
				{
					_modif.Categorie4 = new GroupRef()
					{
						No = (long)TNoColonisation.SansClassification,
						LibelleFourn = "",
						LibellePolaris = ""
					};
				}
				#endregion

				#region Libellé&Code
				// Text columns are split on spaces and passed through FormatString.SansChaineVide
				// before ALaBonneTaille fits them to their column.
				infoch = _InfoImportation[ChampDImportation.LibModele];
				if(infoch.Actif)
					_modif.LibelleModele = ALaBonneTaille(FormatString.SansChaineVide(infoch.Champ.Split(' ')), CLibelle);

				infoch = _InfoImportation[ChampDImportation.CodeDouane];
				if(infoch.Actif)
					_modif.CodeDouane = ALaBonneTaille(FormatString.SansChaineVide(infoch.Champ.Split(' ')), CCodeDouane);
				#endregion

				#region Garantie
				infoch = _InfoImportation[ChampDImportation.garantielegale];
				if(infoch.Actif)
					_modif.garantielegale = ALaBonneTaille(FormatString.SansChaineVide(infoch.Champ.Split(' ')), CGarantielegal);

				infoch = _InfoImportation[ChampDImportation.garantiedure];
				if(infoch.Actif)
					_modif.garantiedure = ALaBonneTaille(FormatString.SansChaineVide(infoch.Champ.Split(' ')), CGarantiedure);

				#endregion

				#region Pays

				//Pays d'origine
				infoch = _InfoImportation[ChampDImportation.PaysOrigine];
				// The country is resolved through _Pays from the raw column value, without size
				// fitting.
				if(infoch.Actif)
					_modif.Pays = _Pays(contexte, infoch.Champ);

				#endregion

				//--Libell du Critmod--
				infoch = _InfoImportation[ChampDImportation.LibCrit];
				if(infoch.Actif)
					_modif.LibelleCritere = ALaBonneTaille(FormatString.SansChaineVide(infoch.Champ.Split(' ')), CLibelleC);

				//--Zonage du Modèle--
				infoch = _InfoImportation[ChampDImportation.ZoneModele];
				if(infoch.Actif)
					_modif.ZoneModele = ALaBonneTaille(infoch.Champ, CZonage);

				//--Zonage du Critmod--
				infoch = _InfoImportation[ChampDImportation.ZoneCritmod];
				if(infoch.Actif)
					_modif.ZoneCritmod = ALaBonneTaille(infoch.Champ, CZonageC);

				//--Tag du Critmod--
				infoch = _InfoImportation[ChampDImportation.TagCritMod];
				if(infoch.Actif)
					_modif.TagCritere = ALaBonneTaille(infoch.Champ, CTagCritmod);

				//--niveau1--
				infoch = _InfoImportation[ChampDImportation.Niveau1];
				if(infoch.Actif)
				{
					// The supplier label is taken before any auto-creation, so it keeps the file's
					// own value even if the field is replaced below.
					_modif.Niveau1.LibelleFourn = ALaBonneTaille(infoch.Champ, CLibelleN1);
					if(_InfoImportation[OptionImportion.CreationNiveau1].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleNiveau1].String, infoch.Champ, _InfoImportation[OptionImportion.ConstructionNiveau1DateDebut].String, _CacheNiveau1);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					// This holds the possibly auto-created value as a default; in code mode it is
					// replaced by the label found by _CalculLibelle.
					_modif.Niveau1.LibellePolaris = ALaBonneTaille(infoch.Champ, CLibelleN1);
					// In label mode the supplier label is added to Clef, so two lines with the
					// same model code but different level-1 values become two models: "M1" and
					// "rouge" give "M1-rouge".
					if(_InfoImportation[OptionImportion.CodeNiv1].TBool == TBool.False)
					{
						Clef += "-" + _modif.Niveau1.LibelleFourn;
					}
					else
					{
						// In code mode an empty value skips the lookup and keeps the label set
						// just above.
						if(infoch.Champ != "")
							_modif.Niveau1.LibellePolaris = _CalculLibelle(contexte, ALaBonneTaille(infoch.Champ, CLibelleN1), _ErrNiveau1, _RNiv1, ref _OpenNiveau1, ref _modif.Niveau1.LibellePolaris, "ref_niveau1", "code_niveau1", LoadPack.Translate("Le code niveau1 ({0}) n'est pas défini"), ref Clef);
					}
				}
				//--niveau2--
				infoch = _InfoImportation[ChampDImportation.Niveau2];
				if(infoch.Actif)
				{
					_modif.Niveau2.LibelleFourn = ALaBonneTaille(infoch.Champ, CLibelleN2);
					if(_InfoImportation[OptionImportion.CreationNiveau2].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleNiveau2].String, infoch.Champ, _InfoImportation[OptionImportion.ConstructionNiveau2DateDebut].String, _CacheNiveau2);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Niveau2.LibellePolaris = ALaBonneTaille(infoch.Champ, CLibelleN2);
					if(_InfoImportation[OptionImportion.CodeNiv2].TBool == TBool.False)
					{
						Clef += "-" + _modif.Niveau2.LibelleFourn;
					}
					else
					{
						if(infoch.Champ != "")
							_modif.Niveau2.LibellePolaris = _CalculLibelle(contexte, ALaBonneTaille(infoch.Champ, CLibelleN2), _ErrNiveau2, _RNiv2, ref _OpenNiveau2, ref _modif.Niveau2.LibellePolaris, "ref_niveau2", "code_niveau2", LoadPack.Translate("Le code niveau2 ({0}) n'est pas défini"), ref Clef);
					}
				}
				//--niveau3--
				infoch = _InfoImportation[ChampDImportation.Niveau3];
				if(infoch.Actif)
				{
					_modif.Niveau3.LibelleFourn = ALaBonneTaille(infoch.Champ, CLibelleN3);
					if(_InfoImportation[OptionImportion.CreationNiveau3].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleNiveau3].String, infoch.Champ, _InfoImportation[OptionImportion.ConstructionNiveau3DateDebut].String, _CacheNiveau3);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Niveau3.LibellePolaris = ALaBonneTaille(infoch.Champ, CLibelleN3);
					if(_InfoImportation[OptionImportion.CodeNiv3].TBool == TBool.False)
					{
						Clef += "-" + _modif.Niveau3.LibelleFourn;
					}
					else
					{
						if(infoch.Champ != "")
							_modif.Niveau3.LibellePolaris = _CalculLibelle(contexte, ALaBonneTaille(infoch.Champ, CLibelleN3), _ErrNiveau3, _RNiv3, ref _OpenNiveau3, ref _modif.Niveau3.LibellePolaris, "ref_niveau3", "code_niveau3", LoadPack.Translate("Le code niveau3 ({0}) n'est pas défini"), ref Clef);
					}
				}
				//--niveau4--
				infoch = _InfoImportation[ChampDImportation.Niveau4];
				if(infoch.Actif)
				{
					_modif.Niveau4.LibelleFourn = ALaBonneTaille(infoch.Champ, CLibelleN4);
					if(_InfoImportation[OptionImportion.CreationNiveau4].TBool == TBool.True)
					{
						string NewNoRfs = MetierCategorie.AutoLibelle(contexte, _InfoImportation[OptionImportion.ConstructionLibelleNiveau4].String, infoch.Champ, _InfoImportation[OptionImportion.ConstructionNiveau4DateDebut].String, _CacheNiveau4);
						if(NewNoRfs != null)
						{
							infoch.Champ = NewNoRfs != null ? NewNoRfs.ToString() : null;
						}
					}
					_modif.Niveau4.LibellePolaris = ALaBonneTaille(infoch.Champ, CLibelleN4);
					if(_InfoImportation[OptionImportion.CodeNiv4].TBool == TBool.False)
					{
						Clef += "-" + _modif.Niveau4.LibelleFourn;
					}
					else
					{
						if(infoch.Champ != "")
							_modif.Niveau4.LibellePolaris = _CalculLibelle(contexte, ALaBonneTaille(infoch.Champ, CLibelleN4), _ErrNiveau4, _RNiv4, ref _OpenNiveau4, ref _modif.Niveau4.LibellePolaris, "ref_niveau4", "code_niveau4", LoadPack.Translate("Le code niveau4 ({0}) n'est pas défini"), ref Clef);
					}
				}

				//--Nom Grille 
				infoch = _InfoImportation[ChampDImportation.NomGrille];
				// Grid names are stored as supplier labels only; no lookup happens here.
				if(infoch.Actif)
					_modif.GrilleColis.LibelleFourn = infoch.Champ;

				//--Nom Grille 1
				infoch = _InfoImportation[ChampDImportation.NomGrille1];
				if(infoch.Actif)
					_modif.GrilleColis1.LibelleFourn = infoch.Champ;

				//--Nom Grille 2
				infoch = _InfoImportation[ChampDImportation.NomGrille2];
				if(infoch.Actif)
					_modif.GrilleColis2.LibelleFourn = infoch.Champ;

				//--Nom Grille 3
				infoch = _InfoImportation[ChampDImportation.NomGrille3];
				if(infoch.Actif)
					_modif.GrilleColis3.LibelleFourn = infoch.Champ;

				//--Nom Grille 4
				infoch = _InfoImportation[ChampDImportation.NomGrille4];
				if(infoch.Actif)
					_modif.GrilleColis4.LibelleFourn = infoch.Champ;

				//  Vrac
				infoch = _InfoImportation[ChampDImportation.Vrac];
				if(infoch.Actif)
					_modif.Vrac = infoch.ChampBool;

				//  Indice
				infoch = _InfoImportation[ChampDImportation.Indice];
				if(infoch.Actif)
					_modif.Indices = infoch.Champ;

				//  Poids
				infoch = _InfoImportation[ChampDImportation.Poids];
				if(infoch.Actif)
					_modif.Poids = infoch.Champ;

				//  Largeurs
				infoch = _InfoImportation[ChampDImportation.Largeur];
				if(infoch.Actif)
					_modif.Largeurs = infoch.Champ;

				//  Hauteurs
				infoch = _InfoImportation[ChampDImportation.Hauteur];
				if(infoch.Actif)
					_modif.Hauteurs = infoch.Champ;

				//  Longueurs
				infoch = _InfoImportation[ChampDImportation.Longueur];
				if(infoch.Actif)
					_modif.Longueurs = infoch.Champ;

				// Ecotaxe
				infoch = _InfoImportation[ChampDImportation.ecotaxe];
				// The numeric and integer accessors of InfoChamp are used directly here, without
				// the try/catch that guards the size prices.
				if(infoch.Actif)
					_modif.Ecotaxe = infoch.ChampNumeric;

				// Marchandise code ref
				infoch = _InfoImportation[ChampDImportation.MCodeRef];
				if(infoch.Actif)
					_modif.MCodeReg = infoch.ChampInt;

				// Consommable code ref
				infoch = _InfoImportation[ChampDImportation.CCodeRef];
				if(infoch.Actif)
					_modif.CCodeReg = infoch.ChampInt;

				// Ecotaxe is read from the file and, when TypeDePrix is true, divided by 100, as
				// the size prices are divided by qr.
				if((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
					_modif.Ecotaxe = _modif.Ecotaxe / 100;

				//--Proprietes de Critere--

				int cpt;
				DescriptionChamp ChampPropriete;
				TemplateObjet.ParamsControl.LocalComportement.TypePropriete Type;
				string Substit = "";

				// Slot cpt-1 holds property cpt; slots for inactive columns stay null, while an
				// active numeric column with no usable value is set to "".
				_modif.ProprieteCritmod = new string[40];
				for(cpt = 1; cpt <= 40; cpt++)
				{
					ChampPropriete = TCritmod.Champs.ReturnObject("propriete" + cpt.ToString());
					// The enum member is found by building its name, so ChampDImportation must
					// define CritPropriete1 to CritPropriete40; a missing name makes Enum.Parse
					// throw.
					infoch = _InfoImportation[(ChampDImportation)Enum.Parse(typeof(ChampDImportation), "CritPropriete" + cpt.ToString())];
					if(infoch.Actif)
					{
						bool Modele = false;
						// Modele is fixed to false here, so the keys read are
						// "ParamsCritTypeProprieteN" and "ParamsCritFormuleProprieteN".
						Type = (TemplateObjet.ParamsControl.LocalComportement.TypePropriete)contexte.UserParams.GetInt32("Params" + (Modele ? "Mod" : "Crit") + "TypePropriete" + cpt.ToString());
						Substit = contexte.UserParams.GetString("Params" + (Modele ? "Mod" : "Crit") + "FormulePropriete" + cpt.ToString());

						// Numeric properties use the raw column text; empty or non-numeric text
						// leaves "".
						if(Type == TemplateObjet.ParamsControl.LocalComportement.TypePropriete.NUMERIQUE)
						{
							//Numerique
							Substit = infoch.ChampBrut;
							_modif.ProprieteCritmod[cpt - 1] = "";
							if(Substit != null && Substit != "" && FormatString.IsNumeric(Substit))
							{
								// Currency group separators are removed and "." is turned into the
								// current decimal separator before conversion; under a culture
								// with "," as decimal separator, "1234.5" becomes 1234.5 and is
								// stored invariant as "1,234.50".
								Substit = Substit.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
								Substit = Substit.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
								_modif.ProprieteCritmod[cpt - 1] = (Convert.ToDecimal(Substit)).ToString("n2", System.Globalization.NumberFormatInfo.InvariantInfo);
							}
						}
						else if(Type == TemplateObjet.ParamsControl.LocalComportement.TypePropriete.DATE)
						{
							// Date properties are parsed by DeFormatDate using the TypeDate option
							// and stored as text in yyyy-MM-dd form.
							_modif.ProprieteCritmod[cpt - 1] = DeFormatDate(infoch.ChampBrut, OptionImportion.TypeDate).ToString("yyyy-MM-dd");
						}
						else
						{
							// Any other type is treated as text, fitted to the matching proprieteN
							// column of critmod.
							_modif.ProprieteCritmod[cpt - 1] = ALaBonneTaille(FormatString.SansChaineVide(infoch.ChampBrut.Split(' ')), ChampPropriete);
						}
					}
				}

				//--Proprietes de Modèle--
				_modif.ProprieteModele = new string[60];
				// Same handling as the 40 criterion properties, for 60 model properties read from
				// ModProprieteN columns, with "Mod" user parameter keys and the modele table
				// columns.
				for(cpt = 1; cpt <= 60; cpt++)
				{
					ChampPropriete = TModele.Champs.ReturnObject("propriete" + cpt.ToString());
					infoch = _InfoImportation[(ChampDImportation)Enum.Parse(typeof(ChampDImportation),"ModPropriete" + cpt.ToString())];
					if(infoch.Actif)
					{
						bool Modele = true;
						Type = (TemplateObjet.ParamsControl.LocalComportement.TypePropriete)contexte.UserParams.GetInt32("Params" + (Modele ? "Mod" : "Crit") + "TypePropriete" + cpt.ToString());
						Substit = contexte.UserParams.GetString("Params" + (Modele ? "Mod" : "Crit") + "FormulePropriete" + cpt.ToString());

						if(Type == TemplateObjet.ParamsControl.LocalComportement.TypePropriete.NUMERIQUE)
						{
							//Numerique
							Substit = infoch.ChampBrut;
							_modif.ProprieteModele[cpt - 1] = "";
							if(Substit != null && Substit != "" && FormatString.IsNumeric(Substit))
							{
								Substit = Substit.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator, "").Trim();
								Substit = Substit.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
								_modif.ProprieteModele[cpt - 1] = (Convert.ToDecimal(Substit)).ToString("n2", System.Globalization.NumberFormatInfo.InvariantInfo);
							}
						}
						else if(Type == TemplateObjet.ParamsControl.LocalComportement.TypePropriete.DATE)
						{
							_modif.ProprieteModele[cpt - 1] = DeFormatDate(infoch.ChampBrut, OptionImportion.TypeDate).ToString("yyyy-MM-dd");
						}
						else
						{
							_modif.ProprieteModele[cpt - 1] = ALaBonneTaille(FormatString.SansChaineVide(infoch.ChampBrut.Split(' ')), ChampPropriete);
						}
					}
				}

				//  Photo
				infoch = _InfoImportation[ChampDImportation.Photo];
				if(infoch.Actif)
					_modif.CheminDeLaPhoto = infoch.Champ;

				// The first line with a given Clef keeps its structure; later lines reuse the
				// stored one, so everything computed above for this line is dropped and only
				// stores, sizes and prices below are merged into the existing model.
				if(!_DicListeModele.ContainsKey(Clef))
				{
					_DicListeModele.Add(Clef, _modif);
				}
				else _modif = _DicListeModele[Clef];

				GroupRef magasinRef = null;

				#region Magasin

				// Clef is passed here after the model lookup is done, so anything added to it no
				// longer changes which model this line joins.
				infoch = _InfoImportation[ChampDImportation.Magasin];
				if(infoch.Actif)
				{
					if(_InfoImportation[OptionImportion.MagasinPolaris].TBool == TBool.False)
						magasinRef = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CMagasin), _ErrNoMagasinRef, _RMagasinNew, ref _OpenMagasin, "ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref Clef);
					else
						magasinRef = _CalculNoNew(contexte, ALaBonneTaille(infoch.Champ, CMagasin), _ErrNoMagasinRef, _RMagasinCodeNew, ref _OpenMagasin, "ref_magasin", "code_magasin", LoadPack.Translate("Le code magasin ({0}) n'est pas défini"), ref Clef);
				}

				if(magasinRef != null && magasinRef.No != null)
				{
					// A store is added to a model's list at most once, compared by number.
					if(!_modif.NoMagasins.Any(m => m.No == magasinRef.No)) //On ajoute qu'un seul magasin par l'index Cle
					{
						_modif.NoMagasins.Add(magasinRef);
					}
				}
				else
				{
					// When the line names no store and exactly one store is configured in
					// _ListMagasin, that store is used and its code read from the database serves
					// as both labels; with zero or several configured stores none is added.
					if(_ListMagasin.Count == 1)
					{
						magasinRef = new GroupRef();
						magasinRef.No = Convert.ToInt64(_ListMagasin[0]);
						magasinRef.LibellePolaris = contexte.SQLReader("SELECT code_magasin FROM magasin WHERE no_magasin = " + _ListMagasin[0].ToString()).ToString();
						magasinRef.LibelleFourn = magasinRef.LibellePolaris;
						_modif.NoMagasins.Add(magasinRef);
					}
				}

				#endregion

				//Un petit controle son le code-Modèle ne contient pas la marque, la cat 1, res cat 2 etc... 
				string cleGrille = _modif.Code_Modele.Replace("'", "''");
				// Grid key: the model code with quotes doubled, plus the supplier labels of brand,
				// categories and raw RFS for each control option set to False; "AB1", brand "X"
				// and empty categories give "ab1-x----" when all options are False.
				if(_InfoImportation[OptionImportion.CrontroleMarque].TBool == TBool.False)
				{
					cleGrille += "-" + _modif.Marque.LibelleFourn;
				}
				if(_InfoImportation[OptionImportion.CrontroleCat1].TBool == TBool.False)
				{
					cleGrille += "-" + _modif.Categorie1.LibelleFourn;
				}
				if(_InfoImportation[OptionImportion.CrontroleCat2].TBool == TBool.False)
				{
					cleGrille += "-" + _modif.Categorie2.LibelleFourn;
				}
				if(_InfoImportation[OptionImportion.CrontroleCat3].TBool == TBool.False)
				{
					cleGrille += "-" + _modif.Categorie3.LibelleFourn;
				}
				if(_InfoImportation[OptionImportion.CrontroleCat4].TBool == TBool.False)
				{
					cleGrille += "-" + _modif.Categorie4.LibelleFourn;
				}
				if(_InfoImportation[OptionImportion.CrontroleRFS].TBool == TBool.False)
				{
					cleGrille += "-" + _modif.RFS_Original;
				}
				// The key is lowercased both on the model and locally, so grids differing only by
				// case merge.
				_modif.clegrille = cleGrille = cleGrille.ToLower();

				// The dictionary is keyed, and later looked up (clegrille), with the lowercased key.
				// Count tallies how many lines fell into each grid.
				if(!_DicGrille.ContainsKey(cleGrille))
				{
					// A new grid starts with Count 1 and copies RFS details from the model that
					// created it.
					_DicGrille.Add(cleGrille, new StuctureGrille());
					_DicGrille[cleGrille].clegrille = cleGrille;
					_DicGrille[cleGrille].RFS_Original = _modif.RFS_Original;
					_DicGrille[cleGrille].LibelleRFS = _modif.LibelleRFS;
					_DicGrille[cleGrille].Count = 1;
					// The RFS number is stored only when _AModifier accepts the classification
					// number.
					if(_AModifier(_modif.Classification.No))
						_DicGrille[cleGrille].no_rfs = _modif.Classification.No.Value;
				}
				else _DicGrille[cleGrille].Count++;

				// Sizes are keyed by barcode by default; this may be replaced below by the size
				// key.
				string TylesTaille = Article;
				TemplateObjet.ParamsControl.TypeParametre.Arrondi Arrondi = GetArrondi();
				structureTaille _Taille = new structureTaille();

				#region Controle du champ Taille

				// The size label comes from the Taille column, or is empty when only the supplier
				// size column is present, or falls back to the translated "tu" otherwise.
				infoch = _InfoImportation[ChampDImportation.Taille];
				InfoChamp infochLibelelFour = _InfoImportation[ChampDImportation.Libellefour];
				if(infoch.Actif)
				{
					string LocalValue = "";
					//Sous les cas libelle et code
					if(_InfoImportation[OptionImportion.CodeTaille].TBool == TBool.False) //Libellé 
					{
						_Taille.Taille = ALaBonneTaille(infoch.Champ, CLibelleT);
					}
					else //Le code dans le fichier
					{
						if(infoch.Champ != "")
						{
							string temp = "";
							InfoChamp tempch = _InfoImportation[ChampDImportation.Code_Grille];
							if(tempch.Actif)
							{
								// With a grid code column active the lookup key is "grid-code",
								// such as "G1-38"; otherwise the size code alone.
								temp = tempch.Champ + "-" + infoch.Champ;
							}
							else temp = infoch.Champ;

							// LocalValue receives what _CalculLibelle writes to its ref argument,
							// so size codes never affect Clef.
							_Taille.Taille = _CalculLibelle(contexte, ALaBonneTaille(temp, CLibelleT), _ErrTaille, _RTaille, ref _OpenTaille, ref _Taille.Taille, "ref_taille", "code_taille", LoadPack.Translate("Le code taille ({0}) n'est pas défini"), ref LocalValue);
						}
					}

					// An empty or unresolved label falls back to the translated "tu".
					if(_Taille.Taille == "" || _Taille.Taille == null)
					{
						_Taille.Taille = ALaBonneTaille(LoadPack.Translate("tu"), CLibelleT);
					}
				}
				else if(infochLibelelFour.Actif)
				{
					// With only the supplier size column active, the size label stays empty and
					// TailleFour below carries the size.
					_Taille.Taille = "";
				}
				else _Taille.Taille = ALaBonneTaille(LoadPack.Translate("tu"), CLibelleT);

				// Taille Fournisseur
				if(infochLibelelFour.Actif)
					_Taille.TailleFour = ALaBonneTaille(infochLibelelFour.Champ, CLibelleT);
				#endregion

				//Date précode
				infoch = _InfoImportation[ChampDImportation.dateCdeShowroom];
				// The pre-order date is stored as text in yyyy-MM-dd form, on the model and not on
				// the size.
				if(infoch.Actif)
					_modif.Dateprecde = DeFormatDate(infoch.Champ, OptionImportion.TypeDate).ToString("yyyy-MM-dd");

				// Combines both labels, for example "38-" with no supplier size or "-XL" with only
				// a supplier size.
				string cleTaille = _Taille.Taille + "-" + _Taille.TailleFour;
				// Without a barcode column, model search has no barcode to tell sizes apart, so
				// the combined size labels are used as the key.
				if(!_InfoImportation[ChampDImportation.Gencod].Actif &&
						_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.True)
				{
					//Si la recherhce se fait par modèle, alors pas de gencod donc on utilise 
					TylesTaille = cleTaille;
				}

				// An empty key, such as no barcode outside model search, skips all size, quantity
				// and model price handling for this line.
				if(TylesTaille != "")
				{
					// The first line for a key builds the size in full; a repeated key only
					// updates prices when DoubleLigne is set.
					if(!_modif._Tailles.ContainsKey(TylesTaille))
					{
						_DicGrille[cleGrille].AddTaille(_Taille.Taille);
						_Taille.Gencod = Article;
						_Taille.GencodBis = ArticleBis;

						//--PCF--
						infoch = _InfoImportation[ChampDImportation.PA];
						if(infoch.Actif)
						{
							try
							{
								// Each price read is guarded: a value that cannot be read becomes
								// 0 and an error message naming the model is logged instead of
								// stopping the import.
								_Taille.PCF = infoch.ChampNumeric;
							}
							catch
							{
								_Taille.PCF = 0;
								MessageErr(LoadResources.LoadPack.StringFormat("Pas de prix d'achats catalogue pour le modèle : {0}", _modif.Code_Modele));
							}
						}
						//--PA_Reel--
						infoch = _InfoImportation[ChampDImportation.PA_Reel];
						// Without a real-price column the real purchase price copies the catalogue
						// price already read.
						if(infoch.Actif)
						{
							try
							{
								_Taille.PA_Reel = infoch.ChampNumeric;
							}
							catch
							{
								_Taille.PA_Reel = 0;
								MessageErr(LoadResources.LoadPack.StringFormat("Pas de prix d'achats réel pour le modèle : {0}", _modif.Code_Modele));
							}
						}
						else
						{
							//--PA_Reel--
							_Taille.PA_Reel = _Taille.PCF;
						}
						//--PV--
						infoch = _InfoImportation[ChampDImportation.PV];
						if(infoch.Actif)
						{
							try
							{
								_Taille.Pv = infoch.ChampNumeric;
							}
							catch
							{
								_Taille.Pv = 0;
								MessageErr(LoadResources.LoadPack.StringFormat("Pas de prix de ventes pour le modèle : {0}", _modif.Code_Modele));
							}
						}
						//--PVHT--
						infoch = _InfoImportation[ChampDImportation.PVHT];
						if(infoch.Actif)
						{
							try
							{
								_Taille.PvHT = infoch.ChampNumeric;
							}
							catch
							{
								_Taille.PvHT = 0;
								MessageErr(LoadResources.LoadPack.StringFormat("Pas de prix de ventes HT pour le modèle : {0}", _modif.Code_Modele));
							}
						}

                        // All four prices are divided by qr together, before rounding: 1250
                        // becomes 12.50.
                        if ((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
                        {
                            _Taille.PCF = _Taille.PCF / (decimal)qr;
                            _Taille.PA_Reel = _Taille.PA_Reel / (decimal)qr;
                            _Taille.Pv = _Taille.Pv / (decimal)qr;
                            _Taille.PvHT = _Taille.PvHT / (decimal)qr;
                        }

						// Sale prices are rounded with the configured Arrondi through GetPV before
						// the two are compared.
						_Taille.Pv = GetPV(_Taille.Pv.Value, Arrondi);
						// When exactly one of TTC or HT is non-zero it is copied to the other: Pv
						// 0 and PvHT 12.00 give Pv 12.00.
						_Taille.PvHT = GetPV(_Taille.PvHT.Value, Arrondi);

						//original
						if(_Taille.Pv == 0 && (_Taille.PvHT != 0 && _Taille.PvHT != null))
						{
							_Taille.Pv = _Taille.PvHT;
						}
						else if(_Taille.PvHT == 0 && (_Taille.Pv != 0 && _Taille.Pv != null))
						{
							_Taille.PvHT = _Taille.Pv;
						}

						//--StockAlert--
						infoch = _InfoImportation[ChampDImportation.StockAlert];
						if(infoch.Actif)
						{
							try
							{
								// Stock alert falls back to 0 when unreadable, without a message.
								_Taille.StockA = infoch.ChampInt;
							}
							catch { _Taille.StockA = 0; }
						}

						//--TypeDispo--
						InfoChamp TA_TypeDispo = _InfoImportation[ChampDImportation.TypeDispo];
						InfoChamp TA_StockFourn = _InfoImportation[ChampDImportation.StockFounisseur];
						InfoChamp TA_DateDispo = _InfoImportation[ChampDImportation.DateDispo];

						InfoChamp TA_TypeDispoPack = _InfoImportation[ChampDImportation.TypeDispoPack];
						InfoChamp TA_DateDispoPack = _InfoImportation[ChampDImportation.DateDispoPack];

						InfoChamp TA_DateMEP = _InfoImportation[ChampDImportation.DateMEP];

						infoch = _InfoImportation[ChampDImportation.VracTaille];
						// Bulk defaults to true when no bulk-size column is present.
						if(infoch.Actif)
						{
							_Taille.VracTaille = infoch.ChampBool;
						}
						else
						{
							_Taille.VracTaille = true;
						}

						if(TA_TypeDispo.Actif)
						{
							// The integer column value is cast to the TypeDispo enum; inactive
							// columns default to Indeterminee.
							_Taille.TypeDispo = (norteRo.Metier.Mouvement.MetierDisponibilite.TypeDispo)TA_TypeDispo.ChampInt;
						}
						else
						{
							_Taille.TypeDispo = norteRo.Metier.Mouvement.MetierDisponibilite.TypeDispo.Indeterminee;
						}

						if(TA_TypeDispoPack.Actif)
						{
							_Taille.TypeDispoPack = (norteRo.Metier.Mouvement.MetierDisponibilite.TypeDispo)TA_TypeDispoPack.ChampInt;
						}
						else
						{
							_Taille.TypeDispoPack = norteRo.Metier.Mouvement.MetierDisponibilite.TypeDispo.Indeterminee;
						}

						if(TA_StockFourn.Actif)
						{
							_Taille.StockFourn = TA_StockFourn.ChampInt;
						}

						// Availability and launch dates are set only when their column is active
						// and not empty, otherwise they keep their default.
						if(TA_DateDispo.Actif && TA_DateDispo.Champ != "")
						{
							_Taille.DateDispo = DeFormatDate(TA_DateDispo.Champ, OptionImportion.TypeDate);
						}

						if(TA_DateDispoPack.Actif && TA_DateDispoPack.Champ != "")
						{
							_Taille.DateDispoPack = DeFormatDate(TA_DateDispoPack.Champ, OptionImportion.TypeDate);
						}

						if(TA_DateMEP.Actif && TA_DateMEP.Champ != "")
						{
							_Taille.DateMEP = DeFormatDate(TA_DateMEP.Champ, OptionImportion.TypeDate);
						}

						// The size is registered under its key only after every field is set.
						_modif._Tailles.Add(TylesTaille, _Taille);
					}
					else
					{
						//On cherche à modifier les données des tailles qui ont été doublé
						//Attention le logiciel rent que un mdèle est choisete en fonction du gencod ou de la recherche par modèle
						if((TBool)_InfoImportation[OptionImportion.DoubleLigne].Donnee == TBool.True)
						{
							// The existing size is updated in place; Cpt decides which prices
							// change.
							_Taille = _modif._Tailles[TylesTaille];
							switch(Cpt)
							{
								// Cpt 0 replaces both purchase prices with the PA column and
								// applies the qr division.
								case 0:
									//--PCF--
									infoch = _InfoImportation[ChampDImportation.PA];
									if(infoch.Actif)
									{
										_Taille.PCF = infoch.ChampNumeric;
										_Taille.PA_Reel = infoch.ChampNumeric;
									}

                                    if ((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
                                    {
                                        _Taille.PCF = _Taille.PCF / (decimal)qr;
                                        _Taille.PA_Reel = _Taille.PA_Reel / (decimal)qr;
                                    }
									break;
								// Cpt 1 replaces the sale prices from PV and PVHT, divides by qr
								// when TypeDePrix is true, rounds them and cross-fills a zero from
								// the other; any other Cpt changes nothing.
								case 1:
									//--PVHT--
									infoch = _InfoImportation[ChampDImportation.PV];
									if(infoch.Actif)
									{
										_Taille.Pv = infoch.ChampNumeric;
									}
                                    InfoChamp PVHT = _InfoImportation[ChampDImportation.PVHT];
                                    if (PVHT.Actif)
                                    {
                                        _Taille.PvHT = PVHT.ChampNumeric;
                                    }

                                    if ((TBool)_InfoImportation[OptionImportion.TypeDePrix].Donnee == TBool.True)
                                    {
                                        _Taille.Pv = _Taille.Pv / (decimal)qr;
                                        if (PVHT.Actif)
                                            _Taille.PvHT = _Taille.PvHT / (decimal)qr;
                                    }
									_Taille.Pv = GetPV(_Taille.Pv.Value, Arrondi);
									_Taille.PvHT = GetPV(_Taille.PvHT.Value, Arrondi);

									//original
									if(_Taille.Pv == 0 && (_Taille.PvHT != 0 && _Taille.PvHT != null))
									{
										_Taille.Pv = _Taille.PvHT;
									}
									else if(_Taille.PvHT == 0 && (_Taille.Pv != 0 && _Taille.Pv != null))
									{
										_Taille.PvHT = _Taille.Pv;
									}
	
									break;
								default:
									break;
							}
						}
						else
							MessageDebug(LoadResources.LoadPack.StringFormat("Seconde entrée pour le gencod/taille ({0})", TylesTaille));
					}

					if(magasinRef != null)
					{
						InfoChamp CDE = _InfoImportation[ChampDImportation.qteCdeShowroom];
						InfoChamp ECla = _InfoImportation[ChampDImportation.qteEclatShowroom];
						// Store quantities are recorded only when getmagasin returns a store
						// number for the resolved store.
						long? magasin = getmagasin(contexte, magasinRef.No);
						if(magasin != null)
						{
							if(CDE.Actif || ECla.Actif)
							{
								_Taille = _modif._Tailles[TylesTaille];
								// One order entry per store and size, keyed by the store number as
								// text; it is created on first use and reused after.
								if(!_Taille._CdeMagasins.ContainsKey(magasin.ToString()))
								{
									_Taille._CdeMagasins.Add(magasin.ToString(), new CdeMagasin());
								}
								CdeMagasin m = _Taille._CdeMagasins[magasin.ToString()];
								m.CodeMagasin = (int)magasin.Value;

								// Each line overwrites the quantities rather than adding to them,
								// and the cast to int drops decimals: 2.9 becomes 2.
								if(CDE.Actif)
									m.Qte = (int)CDE.ChampNumeric;
								if(ECla.Actif)
									m.QteEcla = (int)ECla.ChampNumeric;
							}
						}
					}

					// Model-level prices are taken from the current size only while they are still
					// 0, so the first size carrying a non-zero price sets them.
					if(_modif.PCF == 0)
					{
						_modif.PCF = _Taille.PCF;
					}

					if(_modif.PA_Reel == 0)
					{
						_modif.PA_Reel = _Taille.PA_Reel;
					}

					if(_modif.Pv == 0)
					{
						_modif.Pv = _Taille.Pv;
					}

					if(_modif.PvHT == 0)
					{
						_modif.PvHT = _Taille.PvHT;
					}
				}
			}
		}
	}
}
