using logger;
using LoadResources;
using ralrifen_Systeme;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using TemplateObjet;
using WebServiceCore.SQL;
using TemplateObjet.ParamsControl;
using TemplateObjet.API;

namespace norteRo.Metier.BaseSetup
{
	/// <summary>
	/// Gestion des classifications de produits
	/// </summary>
	public class MetierClassification : CMetier
	{
		#region Variable
		//Paramètre de classification pour BU
		PClassifications _ParametreClassification;

		//Classification actuelle
		TClassTable _Classification;

		//Classification parent
		MetierClassification _ClassificationParent;

		OptionsClass _optionClassifications;
		#endregion
		#region Construction/Destruction
		/// <summary>
		/// Constructeur de la classification, nulle
		/// </summary>
		protected MetierClassification()
		{

			TransactionClient = false;
			RepPriorities = Constantes.RepPriorities.Low;


			//Initialisation normal de la théorie
			EvApresLoad += (sender, e) =>
			{

				// Loading the parent recursively loads the whole chain up to the root, which level
				// and reference-code computations rely on.
				if (GetClassificationNoClassificationLien() != null)
					_ClassificationParent = LoadClassification(e.ContexteMetier, (long)GetClassificationNoClassificationLien());
			};

			EvAvantSauvegarde += (sender, e) =>
			{
				// These fields only apply to terminal branches (article producers). They are
				// cleared on non-terminal nodes before saving so that stale values are not stored.
				if (!GetClassificationTerminal())
				{
					SetClassificationNoEtiquette(null);
					SetClassificationNoGrilleTaille(null);
					SetClassificationNoGroupeTaxe(null);
					SetClassificationNoSaison(null);
				}
			};
		}
		#endregion
		#region Methodes de base

		/// <summary>
		/// Méthode pour la définition de nouvelle table classe
		/// </summary>
		/// <param name="Parent"></param>
		/// <param name="ContexteCMetier"></param>
		/// <returns></returns>
		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_Classification = new TClassTable(Parent, new Ref_Classification(), ContexteCMetier);
			return new TClassTable[] { _Classification };
		}

		#endregion
		#region Accès Options
		/// <summary>
		/// SMO - Valeur des options de la classification
		/// </summary>
		public string Options
		{
			get
			{
				return (string)_Classification["options"];
			}

			set
			{

				_Classification["options"] = value;
			}
		}
		
		/// <summary>
		/// SMO - Libellé Court de la classification
		/// </summary>
		public string LibelleCourt
		{
			get
			{
				return (string)_Classification["libellecourt"];
			}

			set
			{
				_Classification["libellecourt"] = value;
			}
		}


		/// <summary>
		/// SMO - Options serialisé avec les paramètres de classification
		/// </summary>
		public OptionsClass OptionsClas {
			get{
				try{
					// The options are parsed lazily once and cached. Any parse failure yields an
					// empty set instead of throwing.
					if(_optionClassifications == null){
						_optionClassifications = new OptionsClass();
						var objStore = OptionsClassification.LoadFromJSON(Options);
						foreach(var keyValue in objStore)
						{
							// Each option's Key is filled from its dictionary key, since the JSON
							// stores the key only as the property name.
							keyValue.Value.Key = keyValue.Key;
							_optionClassifications.Options.Add(keyValue.Value);
						}
					}
				}catch{
					_optionClassifications = new OptionsClass();
				}
				return _optionClassifications;
			}
			set
			{
				var dictData = new Dictionary<string, OptionClassification>();
				foreach(var opt in value.Options)
				{
					// When keys are duplicated, the first occurrence wins. The setter writes to
					// Options but does not reset the cached _optionClassifications.
					if(!dictData.ContainsKey(opt.Key))
					   dictData.Add(opt.Key, opt);
				}
				Options = OptionsClassification.ToJSON(dictData);
			}
		}

		/// <summary>
		/// SM - Utilisé pour savoir si la classification n'est plus utilisée (archivage seulement)
		/// </summary>
		public bool Use
		{
			get
			{
				return ((int)_Classification["use"] == 1);
			}

			set
			{
				if (value)
					_Classification["use"] = 1;
				else
					_Classification["use"] = 0;
			}
		}

		/// <summary>
		/// Action - Récupéré le libellé de la classe parent
		/// </summary>
		/// <returns></returns>
		public string GetClassificationParentLibelle()
		{
			if (_ClassificationParent != null)
				return _ClassificationParent.GetClassificationLibelle();
			else
				return "";
		}

		/// <summary>
		/// Action - Récupéré la libelle de la classe
		/// </summary>
		/// <returns></returns>
		public string GetClassificationLibelle()
		{
			return (string)_Classification["libelle"];
		}

		/// <summary>
		/// Action - Récupéré le code de la classe
		/// </summary>
		/// <returns></returns>
		public string GetClassificationCode()
		{
			return (string)_Classification["code"];
		}

		/// <summary>
		/// Accessoire - Remonté le code HSCode
		/// </summary>
		/// <returns></returns>
		public string GetClassificationHSCode()
		{

			return (string)_Classification["hscode"];
		}

		/// <summary>
		/// Action - Récupéré le numéro de classificationclasse
		/// </summary>
		/// <returns></returns>
		public long? GetClassificationNoClassification()
		{
			return (long?)_Classification["no_classification"];
		}

		/// <summary>
		/// Action - Récupéré si la classification se protége elle même
		/// </summary>
		/// <returns></returns>
		public bool GetClassificationProtected()
		{
			return _Classification["protected"] != null && (bool)_Classification["protected"];
		}

		/// <summary>
		/// Action - Récupéré le numéro de classification parent
		/// </summary>
		/// <returns></returns>
		public long? GetClassificationNoClassificationLien()
		{
			return (long?)_Classification["no_classificationlien"];
		}

		/// <summary>
		/// Récupéré le code de référence du parent
		/// </summary>
		/// <returns></returns>
		public string GetClassificationParantCodeRef()
		{
			if (_ClassificationParent != null)
				return _ClassificationParent.GetClassificationCodeRef();
			return "";
		}

		/// <summary>
		/// Accessoire - Remonté le code de référence de la classification
		/// </summary>
		/// <returns></returns>
		public string GetClassificationCodeRef()
		{
			// The reference code concatenates codes from the root down with no separator. For
			// example, root "a", child "01" and grandchild "x" give "a01x". Uniqueness is checked
			// on this concatenation.
			if (_ClassificationParent != null)
				return _ClassificationParent.GetClassificationCodeRef() + GetClassificationCode();
			else
				return GetClassificationCode();

		}

		/// <summary>
		/// Accesseur - Remonté le niveau de profonneur de la classification
		/// </summary>
		/// <returns></returns>
		public int GetClassificationNiveau()
		{
			// The level is derived from the loaded parent chain. The stored t_niveau is only read
			// for roots, so a node whose parent was not loaded reports the root's stored level.
			if (_ClassificationParent != null)
				return _ClassificationParent.GetClassificationNiveau() + 1;
			else
				//Pas de parents
				return (int)_Classification["t_niveau"];
		}

		/// <summary>
		/// Remonter le niveau de la classification parent
		/// </summary>
		/// <returns></returns>
		public int GetClassificationParentNiveau()
		{
			if (_ClassificationParent != null)
				return _ClassificationParent.GetClassificationNiveau();
			else
				return 0;
		}

		/// <summary>
		/// Accesseur - Remonté si la classification est terminale
		/// </summary>
		/// <returns></returns>
		public bool GetClassificationTerminal()
		{
			return (bool)_Classification["terminal"];
		}

		/// <summary>
		/// Remonté le groupe de taxe
		/// </summary>
		/// <returns></returns>
		public long? GetClassificationNoGroupeTaxe()
		{
			return (long?)_Classification["no_groupe_taxe"];
		}

		/// <summary>
		/// Remonté la saison
		/// </summary>
		/// <returns></returns>
		public long? GetClassificationNoSaison()
		{
			return (long?)_Classification["no_saison"];
		}

		/// <summary>
		/// Remonté le type d'étiquette
		/// </summary>
		/// <returns></returns>
		public long? GetClassificationNoEtiquette()
		{
			return (long?)_Classification["no_etiquette"];
		}

		/// <summary>
		/// Remonté la grille des tailles
		/// </summary>
		/// <returns></returns>
		public long? GetClassificationNoGrilleTaille()
		{
			return (long?)_Classification["no_grille_taille"];
		}

		/// <summary>
		/// Remonté l'ouid de la classification MetaCentral
		/// </summary>
		/// <returns></returns>
		public string GetClassificationTagMeta()
		{
			return (string)_Classification["tagmeta"];
		}

		/// <summary>
		/// Remonté le tag de la classification
		/// </summary>
		/// <returns></returns>
		public string GetClassificationTag()
		{
			return (string)_Classification["tag"];
		}

		/// <summary>
		/// Définir l'étiquette supplémentaire de la classification
		/// </summary>
		/// <param name="tagmeta"></param>
		public void SetClassificationTagMeta(string tagmeta)
		{
			_Classification["tagmeta"] = tagmeta.ToLower().Trim();
		}

		/// <summary>
		/// Définir TAG
		/// </summary>
		/// <param name="tag"></param>
		public void SetClassificationTag(string tag)
		{
			_Classification["tag"] = tag.ToLower().Trim();
		}

		/// <summary>
		/// Définir le libellé de la classe
		/// </summary>
		/// <param name="Libelle"></param>
		public void SetClassificationLibelle(string Libelle)
		{
			_Classification["libelle"] = Libelle.Trim().ToLower();
		}

		/// <summary>
		/// Définir le code de la classe
		/// </summary>
		/// <param name="Code"></param>
		public void SetClassificationCode(string Code)
		{
			_Classification["code"] = Code.Trim().ToLower();
		}

		/// <summary>
		/// Définir le code HSCode de la classe
		/// </summary>
		/// <param name="HScode"></param>
		public void SetClassificationHSCode(string HScode)
		{
			_Classification["hscode"] = HScode.Trim().ToLower();
		}

		/// <summary>
		/// Définir le numéro de classification parent
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="no_classification"></param>
		public void SetClassificationNoClassificationLien(ContexteMetier ContexteMetier,  long? no_classification)
		{
            _Classification["no_classificationlien"] = no_classification;
			if (no_classification == null)
				_ClassificationParent = null;
			else
			{
				_ClassificationParent = LoadClassification(ContexteMetier, (long)no_classification);
				// The parent is given the same parameters as the child because LoadClassification
				// initialises them from the context and they must match the child's.
				_ClassificationParent._ParametreClassification = _ParametreClassification;
				// IsTerminalAssolue depends on _ParametreClassification, so the parameters must be
				// set before a parent is attached. CreateClassification and the import path set
				// them first for that reason.
				if (IsTerminalAssolue())
					SetClassificationTerminal(true);
			}
		}


		/// <summary>
		/// Action - Connaître si la classification est assez profonde pour être une branche terminale (deniere branche)
		/// </summary>
		/// <returns></returns>
		public bool IsTerminalAssolue()
		{
			// This is true only when the level equals the last configured index, for example level
			// 2 with 3 configured levels.
			if(GetClassificationNiveau() == _ParametreClassification.ParametreClassification.Length -1 )
				return true;
			else
				return false;
		}

		/// <summary>
		/// Définir le flag protection
		/// </summary>
		/// <param name="proteger"></param>
		public void SetClassificationProtected(bool proteger)
		{
			_Classification["protected"] = proteger;
		}


		//Définir si classe est une branche terminale (producteur d'article)
		/// <summary>
		/// Definir si branche terminale
		/// </summary>
		/// <param name="terminal"></param>
		public void SetClassificationTerminal(bool terminal)
		{
			// Terminal can only be changed while the row has no primary key, so an existing record
			// keeps its terminal flag.
			if (!_Classification.IsPrimaryKey)
				_Classification["terminal"] = terminal;
		}

		/// <summary>
		/// Definir le groupe de taxe
		/// </summary>
		/// <param name="No_Groupe_Taxe"></param>
		public void SetClassificationNoGroupeTaxe(long? No_Groupe_Taxe)
		{
			_Classification["no_groupe_taxe"] = No_Groupe_Taxe;
			
		}

		/// <summary>
		/// Definir la saison
		/// </summary>
		/// <param name="No_Saison"></param>
		public void SetClassificationNoSaison(long? No_Saison)
		{
			_Classification["no_saison"] = No_Saison;
			
		}

		/// <summary>
		/// Definir le type d'étiquette
		/// </summary>
		/// <param name="No_Etiquette"></param>
		public void SetClassificationNoEtiquette(long? No_Etiquette)
		{
			_Classification["no_etiquette"] = No_Etiquette;
			
		}

		/// <summary>
		/// Definir la grille des tailles
		/// </summary>
		/// <param name="No_Grille_Taille"></param>
		public void SetClassificationNoGrilleTaille(long? No_Grille_Taille)
		{
			_Classification["no_grille_taille"] = No_Grille_Taille;
			
		}
		#endregion
		#region Methodes privées et public
		/// <summary>
		/// Initialisation des paramètres de classification
		/// </summary>
		private void InitParametreClassification(ContexteMetier Contexte)
		{
			_ParametreClassification = PClassifications.GetParametreClassification(Contexte.UserParams);
		}

        /// <summary>
        /// Récupéré le libellé de la classification niveau X
        /// </summary>
        /// <returns></returns>
        public string GetNomClassification()
        {
            int niveau = GetClassificationNiveau();

            // This guards the index below, because the level can exceed the number of configured
            // levels.
            if (!IsParametreClassificationValide())
                return LoadPack.Translate("Inconnue");

            return _ParametreClassification.ParametreClassification[niveau].Nom;
        }

        /// <summary>
        /// Récupéré le libellé de la classification niveau parent
        /// </summary>
        /// <returns></returns>
        public string GetNomClassificationParent()
        {
            if (_ClassificationParent != null)
                return _ClassificationParent.GetNomClassification();
            return "";
        }

        /// <summary>
        /// Définir si c'est une classification valide avec le nombre de classification actuel
        /// </summary>
        /// <returns></returns>
        private bool IsParametreClassificationValide()
		{
			if (GetClassificationNiveau() >= _ParametreClassification.ParametreClassification.Length)
				return false;
			return true;
		}

		/// <summary>
		/// Definir le code est valide
		/// </summary>
		/// <returns></returns>
		private bool IsCodeValide()
		{

			int niveau = GetClassificationNiveau();
			if (!IsParametreClassificationValide())
				return false;


			try
			{
				Regex reg = new Regex(_ParametreClassification.ParametreClassification[niveau].ExpressionReguliere);
				return reg.IsMatch(GetClassificationCode());
			}catch { return false; }
		}

		/// <summary>
		/// Methode statique pour définir que le paramètre de classification est valide ou non
		/// </summary>
		/// <returns></returns>
		public static bool IsValideParametreClassification(ContexteMetier ContexteMetier)
		{
			// An empty parameter string counts as valid. Any non-empty string must deserialise and
			// list at least one level. A bad regex is only logged and does not make the result
			// invalid.
			if (ContexteMetier.UserParams.LocalComportement.ParametreClassification.Trim() == "")
				return true;

			try
			{
				PClassifications parametres = SerializableJSON<PClassifications>.LoadFromJSON(ContexteMetier.UserParams.LocalComportement.ParametreClassification);
				if (parametres.ParametreClassification == null || parametres.ParametreClassification.Length == 0)
				{
					ContexteMetier.Logs.Warning("il y a aucune classification sur les paramètres de classifications");
					return false;
				}

				foreach (PClassification Param in parametres.ParametreClassification)
				{
					try
					{
						new Regex(Param.ExpressionReguliere);
					}
					catch
					{
						ContexteMetier.Logs.Warning("Erreur sur expression régulière [{0}] sur les paramètres de classifications", Param.ExpressionReguliere);
					}
				}
				return true;
			}
			catch
			{
				ContexteMetier.Logs.Warning("Erreur de désérialisation JSON sur les paramètres de classifications");
			}
			return false;
		}

		/// <summary>
		/// Recherche de données pour la suppression
		/// </summary>
		/// <returns></returns>
		public static MetierClassification PourDelete()
		{
			MetierClassification c2 = new MetierClassification();
			return c2;
		}

		/// <summary>
		/// Création d'une classification en fonction de son numéro
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="No_Classification"></param>
		/// <returns></returns>
		public static MetierClassification LoadClassification(ContexteMetier Contexte, long No_Classification)
		{
			MetierClassification c2 = new MetierClassification();
			// The number is a long, so concatenating it directly into the filter only inserts
			// digits.
			c2.Load(Contexte, new ChampWhere("classification", "classification.no_Classification = " + No_Classification.ToString(), "", ""));

			c2.InitParametreClassification(Contexte);
			return c2;
		}

		/// <summary>
		/// Créé ou recherche une classification
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="CodeNiveau"></param>
		/// <param name="no_classificationlien"></param>
		/// <returns></returns>
		public static MetierClassification LoadClassification(ContexteMetier Contexte, string CodeNiveau, long? no_classificationlien)
		{
			MetierClassification c2 = new MetierClassification();
			ChampWhere cw;
			// Codes are kept trimmed and in lower case (SetClassificationCode).
			CodeNiveau = CodeNiveau.Trim().ToLower();
			// A null parent must be matched with "is null", because "= null" never matches in SQL.
			if (no_classificationlien != null)
				cw = new ChampWhere("classification", string.Format("classification.code = '{0}' and classification.no_classificationlien = {1}", StringSQL.AddSlash(CodeNiveau), no_classificationlien), "", "");
			else
				cw = new ChampWhere("classification", string.Format("classification.code = '{0}' and classification.no_classificationlien is null", StringSQL.AddSlash(CodeNiveau)), "", "");

			c2.Load(Contexte, cw);

			// Returns null when no row matches. Load leaves the object in creation state in that
			// case.
			if (c2.IsCreation())
				return null;

			c2.InitParametreClassification(Contexte);
			return c2;
		}
		/// <summary>
		/// Créé ou recherche une classification
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="tagmeta"></param>
		/// <returns></returns>
		public static MetierClassification LoadFromTagMeta(ContexteMetier Contexte, string tagmeta)
		{
			MetierClassification c2 = new MetierClassification();
			ChampWhere cw;
			cw = new ChampWhere("classification", string.Format("classification.tagmeta = '{0}'", StringSQL.AddSlash(tagmeta)), "", "");

			c2.Load(Contexte, cw);

			if (c2.IsCreation())
				return null;

			c2.InitParametreClassification(Contexte);
			return c2;
		}
		/// <summary>
		/// Recherche une classification par son tag
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="Tag"></param>
		/// <returns></returns>
		public static MetierClassification LoadFromTag(ContexteMetier Contexte, String Tag)
		{
			MetierClassification c2 = new MetierClassification();
			ChampWhere cw;
			cw = new ChampWhere("classification", string.Format("classification.tag = '{0}'", StringSQL.AddSlash(Tag)), "", "");

			c2.Load(Contexte, cw);

			if (c2.IsCreation())
				return null;

			c2.InitParametreClassification(Contexte);
			return c2;
		}

		/// <summary>
		/// Création d'une classification
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="No_Classificationlien"></param>
		/// <returns></returns>
		public static MetierClassification CreateClassification(ContexteMetier Contexte, long? No_Classificationlien)
		{
			MetierClassification c2 = new MetierClassification();

			//On charge les paramètres
			c2.InitParametreClassification(Contexte);

			//Une fois l'initialisation fait on peut vérifier si on a encore une classification fille possible
			if (No_Classificationlien != null)
				c2.SetClassificationNoClassificationLien(Contexte,No_Classificationlien);

			//Après
			return c2;
		}

		protected bool _Importation = false;

		public bool Importation
		{
			set
			{
				_Importation = value;
			}
		}

        /// <summary>
        /// Définir si la classification peut se sauvegarder en bdd
        /// </summary>
        /// <returns></returns>
        [ErreurAttribut(@"1 : Le libellé de la classification est vide
                         2 : Code de la classification est mal defini
                         3 : Grille de tailles non défini (désactivé en importation)
                         4 : Type d'étiquette non défini (désactivé en importation)
                         5 : Saison non défini (désactivé en importation)
                         6 : Groupe de TVA non défini (désactivé en importation)
                         7 : Code de la classification n'est pas correcte
                         8 : Erreur de paramètre sur la classification
                         9 : Niveau trop profond (désactivé en importation)
                         10 : La code de référence existe déjà  
                         11 : Le parent est une branche terminale
                         12 : La classification est protégée
                         13 : La classification est liée à elle même   
                         14 : Les options de classification sont mals définies      
                         ")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{

			List<int> Result = new List<int>();

			// A missing label is tolerated during imports, where labels may be assigned later.
			if (GetClassificationLibelle() == "" || GetClassificationLibelle() == null)
				if (!_Importation)
					Result.Add(1);

			if (GetClassificationCode() == "" || GetClassificationCode() == null)
				Result.Add(2);


			if (GetClassificationTerminal() != false && !_Importation)
			{
				if (GetClassificationNoGrilleTaille() == null || GetClassificationNoGrilleTaille() == 0)
					Result.Add(3);

				if (GetClassificationNoEtiquette() == null || GetClassificationNoEtiquette() == 0)
					Result.Add(4);

				if (GetClassificationNoSaison() == null || GetClassificationNoSaison() == 0)
					Result.Add(5);

				if (GetClassificationNoGroupeTaxe() == null || GetClassificationNoGroupeTaxe() == 0)
					Result.Add(6);

			}


			if (!IsCodeValide() && !_Importation)
				Result.Add(7);


			if (!IsValideParametreClassification(ContexteMetier))
				Result.Add(8);


			// When the level is beyond the configured levels during an import, control falls
			// through to the depth check in the else branch, so code 9 can still be raised during
			// imports.
			if (!IsParametreClassificationValide() && !_Importation)
				Result.Add(9);
			else
			{
				if (!IsNiveauMaxPossible(ContexteMetier))
					Result.Add(9);
			}

			if (!IsCreation())
			{
				// A saved record whose parent number equals its own number would form a cycle in
				// the parent chain.
				if (GetClassificationNoClassification() == GetClassificationNoClassificationLien())
					Result.Add(13);
			}
			// The reference code must be unique across all classifications. When editing, the
			// record itself is excluded from the count.
			string requete = string.Format("SELECT count(*) FROM classification WHERE t_coderef = '{0}'", StringSQL.AddSlash(GetClassificationCodeRef()));
			if (GetClassificationNoClassification() != null)
			{
				requete += string.Format(" and no_classification <> {0} ", GetClassificationNoClassification());
			}

			long cntClassification = (long)ContexteMetier.SQLReader(requete);
			if (cntClassification != 0)
				Result.Add(10);

			if (_ClassificationParent != null)
			{
				if (_ClassificationParent.GetClassificationTerminal())
					Result.Add(11);
			}

			if (GetClassificationProtected() && !_Importation)
				Result.Add(12);

			try
			{
				// An empty options value is normalised to "{}" here, so this check also writes the
				// property as a side effect.
				if (this.Options == "" || this.Options == null)
					this.Options = "{}";

				var objStore = OptionsClassification.LoadFromJSON(this.Options);
			}
			catch
			{
				ContexteMetier.Logs.Warning("Erreur sur les options de catégorisation");
				ContexteMetier.Logs.Warning(this.Options);
				Result.Add(14);
			}
			return Result;
		}

		/// <summary>
		/// Remonté si le niveau maximum est atteind ou pas
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <returns></returns>
		public bool IsNiveauMaxPossible(ContexteMetier ContexteMetier)
		{
			// New records (no number yet) and roots skip this depth check entirely and always
			// pass.
			if (GetClassificationNoClassification() != null)
			{
				// Si c'est une nouvelle classification on doit tester le niveau max avec le niveau de la classification de lien
				//De plus on applique le votre sur la branche actuelle et non l'origine
				if (GetClassificationNoClassificationLien() != null)
				{
					List<long> classifications = new List<long>();
					classifications.Add((long)GetClassificationNoClassification());

					// The check fails when the parent level, plus one for a non-terminal node,
					// plus the depth of non-terminal descendants reaches the last configured
					// index. For example, with 4 levels (last index 3), parent level 1, a
					// non-terminal node and 1 descendant level give 1+1+1 = 3, which is rejected.
					if (GetClassificationParentNiveau() + (GetClassificationTerminal() ? 0 : 1) + rechercherNiveauMAX(ContexteMetier, classifications)>= _ParametreClassification.ParametreClassification.Length - 1)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Récursive du niveau max de la classification sur ses branches
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="NoClass"></param>
		/// <returns></returns>
		private int rechercherNiveauMAX(ContexteMetier ContexteMetier, List<long> NoClass)
		{

			// Each call descends one level through non-terminal children only. The recursion ends
			// when a level returns no rows, and the result is the count of such levels below the
			// starting set.
			var objstore =  ContexteMetier.SqlList<long>(string.Format("SELECT no_classification FROM classification WHERE no_classificationlien in({0}) and terminal = false", StringSQL.GenerationIN(NoClass)));


			if (objstore.Count > 0)
				return rechercherNiveauMAX(ContexteMetier, objstore) + 1;
			else return 0;
		}


		/// <summary>
		/// SM - Renvoi les différents site internet associés à la classification et/ou création de site
		/// </summary>
		/// <param name="No_Si_Site">numéro du site dans la base de données</param>
		/// <returns>objet SiClassification</returns>
		public SiClassification AddSiClassification(long? No_Si_Site)
		{
			// Both 0 and null mean "no site" and return null without creating anything.
			if (No_Si_Site == 0 || No_Si_Site == null)
				return null;

			TClassTables objs = _Classification.GetTables("si_classification");
			foreach (TClassTable objClass in objs)
			{
				// This reuses the existing row for the site, so each site is linked at most once
				// per classification.
				if ((long?)objClass["no_si_site"] == No_Si_Site)
					return new SiClassification(objClass);
			}

			//Créé un nouvelle table des sites
			TClassTable newTable = objs.AddNewClassTable();
			newTable["no_si_site"] = No_Si_Site;
			return new SiClassification((TClassTable)newTable);
		}

		/// <summary>
		/// Créé des classifications en fonction d'une chaine de code
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="ChaineCodes">Cahine avec code imbiqué correspond à chaineAnalyse</param>
		/// <param name="ChaineAnalyse">Chaine qui permet d'analyser les codes de classification</param>
		/// <param name="ChaineAnalyseLibelle">Chaine qui analyse les libellés</param>
		/// <param name="LibelleFin">Chaine des libellés</param>
		/// <param name="CreateClassification">Chaine LibelleCourt qui va créé les différents niveau </param>
		/// <returns></returns>
		public static string CreateClassification(ContexteMetier ContexteMetier, string ChaineAnalyse, string ChaineAnalyseLibelle, string ChaineCodes, string LibelleFin, string CreateClassification)
		{

			// ChaineAnalyse and ChaineAnalyseLibelle must define named groups niveau1..niveauN,
			// one for each configured level. Groups left empty are skipped.
			Regex reg = new Regex(ChaineAnalyse);
			if (reg.IsMatch(ChaineCodes))
			{
				PClassifications ParametreClassification = TemplateObjet.ParamsControl.PClassifications.GetParametreClassification(ContexteMetier.UserParams);
				Regex regLib = new Regex(ChaineAnalyseLibelle);
				Dictionary<int, string> Libelle = new Dictionary<int, string>();

				if (regLib.IsMatch(LibelleFin))
				{
					var libmatch = regLib.Matches(LibelleFin);

					foreach (Match m in libmatch)
					{
						GroupCollection groups = m.Groups;

						for (int i = 0; i < ParametreClassification.ParametreClassification.Length; i++)
						{
							string argNiveau = string.Format("niveau{0}", i + 1);
							// Libelle.Add throws if a level's label appears in more than one
							// match.
							if (groups[argNiveau].Value != "")
								Libelle.Add(i, groups[argNiveau].Value);

						}
					}
				}



				string codeRef = "";
				var MatchCode = reg.Matches(ChaineCodes);
				foreach (Match m in MatchCode)
				{
					GroupCollection groups = m.Groups;
					long? oldId = null;

					for (int i = 0; i < ParametreClassification.ParametreClassification.Length; i++)
					{
						string argNiveau = string.Format("niveau{0}", i + 1);

						if (groups[argNiveau].Value != "")
						{
							String code = groups[argNiveau].Value;
							// codeRef accumulates across all matches and levels. It is the lookup
							// key for each level, and it is also the final return value.
							codeRef += code;
							long? id = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_classification FROM classification WHERE t_coderef = '{0}'", StringSQL.AddSlash(codeRef)));
							// Only levels whose reference code does not exist yet are created.
							// Existing ones just provide the parent id for the next level.
							if (id == null)
							{
								String libelle = string.Format("Sans nom <{0}>", code);

								String CreateClassificationNiveau = CreateClassification;

								String codePrecedent = "";
								for (int j = 0; j < ParametreClassification.ParametreClassification.Length; j++)
								{
									// Placeholders for levels deeper than the current one are
									// removed, so a level's label only uses labels from itself and
									// its ancestors.
									if (j > i)
										CreateClassificationNiveau = CreateClassificationNiveau.Replace(string.Format("<niveau{0}>", j + 1), "");
									else
									{
										if (Libelle.ContainsKey(j))
										{
											if (Libelle[j] != "")
											{

												// A label identical to the previous level's label is
												// dropped, so the same word is not repeated in the
												// generated name.
												if (codePrecedent == Libelle[j])
													CreateClassificationNiveau = CreateClassificationNiveau.Replace(string.Format("<niveau{0}>", j + 1), "");
												else
													CreateClassificationNiveau = CreateClassificationNiveau.Replace(string.Format("<niveau{0}>", j + 1), Libelle[j]);

												codePrecedent = Libelle[j];
											}
											else
												CreateClassificationNiveau = CreateClassificationNiveau.Replace(string.Format("<niveau{0}>", j + 1), "");
										}
										else
											CreateClassificationNiveau = CreateClassificationNiveau.Replace(string.Format("<niveau{0}>", j + 1), "");
									}

									// When the template is empty after substitution, the level's
									// own parsed label is used, or the default "Sans nom <code>"
									// if there is none.
									if (CreateClassificationNiveau.Trim() == "")
									{
										if (Libelle.ContainsKey(i) && Libelle[i] != "")
											libelle = Libelle[i];
									}
									else
										libelle = TemplateObjet.API.FormatString.SansChaineVide(CreateClassificationNiveau.Trim().Split(' '));
								}

								MetierClassification c2 = new MetierClassification();
								c2._ParametreClassification = ParametreClassification;
								c2.SetClassificationNoClassificationLien(ContexteMetier, oldId);
								c2.SetClassificationCode(code);

								//si on est sur le dernier niveau
								if (ParametreClassification.ParametreClassification.Length - 1 == i)
								{
									c2.SetClassificationTerminal(true);
									c2.SetClassificationLibelle(libelle);
									c2._Importation = true; //Importation forcé

									//Définir les informations par défauts
									if (ContexteMetier.UserParams.LocalComportement.TaxeDefault != "")
										c2.SetClassificationNoGroupeTaxe(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault));


									if (ContexteMetier.UserParams.LocalComportement.EtiquetteDefault != "")
										c2.SetClassificationNoEtiquette(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.EtiquetteDefault));

									if (ContexteMetier.UserParams.GetString("ParamsSaisonSousFamille") != "")
										c2.SetClassificationNoSaison(Convert.ToInt64(ContexteMetier.UserParams.GetString("ParamsSaisonSousFamille")));
								}
								else
								{
									c2.SetClassificationLibelle(libelle);

								}

								c2.Sauvegarde(ContexteMetier, true);

								// The new number becomes the parent for the next level in the same
								// match.
								oldId = c2.GetClassificationNoClassification();
							}
							else
							{
								oldId = id;
							}
						}
					}

				}

				return codeRef;
			}
			return "";
		}

        #endregion
        #region Données API SmartConnect
        /// <summary> Données à exposer pour la classification au format JSON </summary>
        [Description("Classification de produits")]
		public class ApiRFIDClassification : IAutoSql
		{
			[AutoSqlAttribute("{classification}.t_niveau", "Profondeur", PK = true)]
			public int Niveau;

			[AutoSqlAttribute("{classification}.no_classification", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("{classification}.no_classificationlien", "No de la classification parente, ou null si classification racine (rayon)")]
			public long? NoParent;

			[AutoSqlAttribute("{classification}.t_coderef", "Code de référence (unique)")]
			public string Code;

			[AutoSqlAttribute("COALESCE(NULLIF({classification}.libelle,''), 'Par Défaut')", "Nom")]
			public string Nom;

			[AutoSqlAttribute("{classification}.t_lastmodif", "Date de la dernière modification de cette classification")]
			public DateTime DerniereModification;

			[AutoSqlAttribute("{classification}.quarantaine", "Vrai si la classification ne doit plus être utilisée")]
			public bool Quarantaine;

			/// <summary>
			/// Charger des données tenant compte des options de l'application RFID (Smart Stores puis SmartConnect)
			/// </summary>
			/// <param name="ctx"></param>
			/// <param name="filtreNoClassification"></param>
			/// <param name="noParent"></param>
			/// <param name="niveau"></param>
			/// <param name="depuisDerniereModification"></param>
			/// <param name="pager"></param>
			/// <returns></returns>
			public static System.Threading.Tasks.Task<PagedResult<ApiRFIDClassification>> LoadAsync(ContexteMetier ctx, string filtreNoClassification, long? noParent = null, int? niveau = null,
				DateTime? depuisDerniereModification = null, PagerConfig pager = null)
			{
				var filtres = new List<string>();
				if (noParent != null) filtres.Add($"@@NoParent = {noParent.Value}");
				if (niveau != null) filtres.Add($"@@Niveau = {niveau.Value}");

				return WebConnectItem.LoadAsync<ApiRFIDClassification>(ctx, $"classification c ", filtreNoClassification, depuisDerniereModification, pager, filtres);
			}
		}

		/// <summary> Données à exposer pour la classification au format JSON, info étendues </summary>
		[Description("Classification de produits avec informations étendues")]
		public class ApiRFIDClassificationComplete : ApiRFIDClassification
		{
			[AutoSqlAttribute("(SELECT ARRAY_ACCUM(no_classification) FROM classification WHERE no_classificationlien = {classification}.no_classification)", "Liste des classifications filles (par no)")]
			public long[] NoEnfants;
			/// <summary>
			/// Charger des données tenant compte des options de l'application RFID (Smart Stores puis SmartConnect)
			/// </summary>
			/// <param name="ctx"></param>
			/// <param name="filtreNoClassification"></param>
			/// <param name="noParent"></param>
			/// <param name="niveau"></param>
			/// <param name="depuisDerniereModification"></param>
			/// <param name="pager"></param>
			/// <returns></returns>
			public new static System.Threading.Tasks.Task<PagedResult<ApiRFIDClassificationComplete>> LoadAsync(ContexteMetier ctx, string filtreNoClassification, long? noParent = null, int? niveau = null,
				DateTime? depuisDerniereModification = null, PagerConfig pager = null)
			{
				var filtres = new List<string>();
				if (noParent != null) filtres.Add($"@@NoParent = {noParent.Value}");
				if (niveau != null) filtres.Add($"@@Niveau = {niveau.Value}");

				return WebConnectItem.LoadAsync<ApiRFIDClassificationComplete>(ctx, $"classification c ", filtreNoClassification, depuisDerniereModification, pager, filtres);
			}
		}
        #region Paramètres des propriétés
        /// <summary> Données à exposer pour la classification au format JSON </summary>
        [Description("Options liées à la classification")]
		public class OptionsClassification : SerializableJSON<Dictionary<string, OptionClassification>>
		{
		}

		/// <summary> Données à exposer pour la classification au format JSON </summary>
		[Description("Option liées à la une propriété")]
		public class OptionClassification
		{
			[Description("Key")]
			public string Key { get; set; }

			[Description("Type d'affichage 0 - non visible, 1 - désactivé, 2 - affiché")]
			public int ActifClass { get; set; } = 2;

			[Description("liste de champ combo disponible")]
			public string[] Combo { get; set; } = new string[0];

			[Description("Option de recherche pour les propriétés (le code de la classification, quel que soit son niveau. N’est valable que pour les propriétés pour le moment).")]
			public string CodeRef { get; set; } = "";

			[Description("Libellé de remplacement au nom du champ")]
			public string Libelle { get; set; } = "";

			[Description("Valeur par défaut")]
			public string ValueDefault { get; set; } = "";
		}

		/// <summary> Données à exposer pour la classification au format JSON </summary>
		[Description("Options liées à la une propriété")]
		public class OptionsClass
		{
			public List<OptionClassification> Options { get; set; } = new List<OptionClassification>();
		}
        #endregion
        #endregion
        #region Données pour site internet api SmartConnect
        /// <summary> Données à exposer pour la classification au format JSON </summary>
        [Description("Classification de produits")]
		public class WebConnectClassification : IAutoSql
		{
			[AutoSqlAttribute("{classification}.t_niveau", "Profondeur", PK = true)]
			public int Niveau;

			[AutoSqlAttribute("{classification}.no_classification", "Numéro interne (unique)", PK = true)]
			public long No;

			[AutoSqlAttribute("{classification}.no_classificationlien", "No de la classification parente, ou null si classification racine (rayon)")]
			public long? NoParent;

			[AutoSqlAttribute("{classification}.t_coderef", "Code de référence (unique)")]
			public string Code;

			[AutoSqlAttribute("COALESCE(NULLIF({si_classification}.libelle, ''), {classification}.libelle)", "Nom")]
			public string Nom;

			[AutoSqlAttribute("COALESCE({si_classification}.ordre, 0)", "Ordre d'affichage")]
			public int Ordre;

			[AutoSqlAttribute("GREATEST({classification}.t_lastmodif, {si_classification}.t_lastmodif)", "Date de la dernière modification de cette classification")]
			public DateTime DerniereModification;

			[AutoSqlAttribute("@@photo({si_classification}.no_sequencephoto)", "Identifiant de la photo principale")]
			public long? MainPhoto;

			[AutoSqlAttribute("{classification}.quarantaine", "Vrai si la classification ne doit plus être utilisée")]
			public bool Quarantaine;

			/// <summary>
			/// Charger des données tenant compte des options du site internet
			/// Si on ne paramètre pas de site internet ou que le site internet des options n'est pas
			/// spécifié, les informations d'affichage de la classification seront retirées (nom, ordre d'affichage, description...)
			/// </summary>
			/// <param name="ctx"></param>
			/// <param name="noSite"></param>
			/// <param name="filtreNoClassification"></param>
			/// <param name="noParent"></param>
			/// <param name="niveau"></param>
			/// <param name="depuisDerniereModification"></param>
			/// <param name="pager"></param>
			/// <returns></returns>
			public static System.Threading.Tasks.Task<PagedResult<WebConnectClassification>> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoClassification, long? noParent = null, int? niveau = null,
				DateTime? depuisDerniereModification = null, PagerConfig pager = null)
			{
				var filtres = new List<string>();
				if (noParent != null) filtres.Add($"@@NoParent = {noParent.Value}");
				if (niveau != null) filtres.Add($"@@Niveau = {niveau.Value}");

				// Without a site, the join uses 0, so the site-specific columns come back null and
				// the COALESCE defaults apply.
				return WebConnectItem.LoadAsync<WebConnectClassification>(ctx, $"classification c LEFT JOIN si_classification s ON (s.no_classification = c.no_classification AND s.no_si_site = {(noSite.HasValue ? noSite.Value : 0)})", filtreNoClassification, depuisDerniereModification, pager, filtres);
			}
		}

		/// <summary> Données à exposer pour la classification au format JSON, info étendues </summary>
		[Description("Classification de produits avec informations étendues")]
		public class WebConnectClassificationComplete : WebConnectClassification
		{
			[AutoSqlAttribute("{si_classification}.description", "Description de la catégorie")]
			public string Description;

			[AutoSqlAttribute("@@photos({si_classification}.no_sequencephoto)", "Identifiant des photos associées")]
			public long[] Photos;

			[AutoSqlAttribute("(SELECT ARRAY_ACCUM(no_classification) FROM classification WHERE no_classificationlien = {classification}.no_classification)", "Liste des classifications filles (par no)")]
			public long[] NoEnfants;
			/// <summary>
			/// Charger des données tenant compte des options du site internet
			/// Si on ne paramètre pas de site internet ou que le site internet des options n'est pas
			/// spécifié, les informations d'affichage de la classification seront retirées (nom, ordre d'affichage, description...)
			/// </summary>
			/// <param name="ctx"></param>
			/// <param name="noSite"></param>
			/// <param name="filtreNoClassification"></param>
			/// <param name="noParent"></param>
			/// <param name="niveau"></param>
			/// <param name="depuisDerniereModification"></param>
			/// <param name="pager"></param>
			/// <returns></returns>
			public new static System.Threading.Tasks.Task<PagedResult<WebConnectClassificationComplete>> LoadAsync(ContexteMetier ctx, long? noSite, string filtreNoClassification, long? noParent = null, int? niveau = null,
				DateTime? depuisDerniereModification = null, PagerConfig pager = null)
			{
				var filtres = new List<string>();
				if (noParent != null) filtres.Add($"@@NoParent = {noParent.Value}");
				if (niveau != null) filtres.Add($"@@Niveau = {niveau.Value}");

				return WebConnectItem.LoadAsync<WebConnectClassificationComplete>(ctx, $"classification c LEFT JOIN si_classification s ON (s.no_classification = c.no_classification AND s.no_si_site = {(noSite.HasValue ? noSite.Value : 0)})",
					filtreNoClassification, depuisDerniereModification, pager, filtres);
			}
		}
        #endregion
        #region Données EProvision
        /// <summary> Données à exposer pour la classification au format JSON </summary>
        [Description("Classification de produits")]
		public class Classification
		{
			[Description("Nom de la classification")]
			public string Libelle;

			[Description("Code")]
			public string Code;

			[Description("Code de référence")]
			public string CodeRef;

			[Description("Clé primaire de la classification")]
			public long? NoClassification;

			[Description("Clé primaire du parent")]
			public long? NoClassificationLien;

			[Description("Etat de quarantaine")]
			public bool? Quarantaine;

			[Description("Date en UTC de la dernière modification")]
			public DateTime? LastModif;

			[Description("Din de branche")]
			public bool? Terminal;

			public static List<Classification> Load(ContexteMetier ContexteMetier, DateTime? DateModif = null)
			{
				// With no date, everything modified since 1900-01-01 is returned, which in
				// practice means every row.
				if (!DateModif.HasValue)
					DateModif = new DateTime(1900, 01, 01);

				List<Classification> classifications = new List<Classification>();
				ContexteMetier.SQLReader(string.Format(
					@"SELECT c.libelle, c.code, c.t_coderef, c.no_classification, c.no_classificationlien, c.quarantaine != 0, c.t_lastmodif, terminal
FROM  classification as c
WHERE date_trunc('seconds', c.t_lastmodif) >= '{0}' and no_classification NOT IN(27384,16384,28384)
ORDER BY t_niveau, code",
						StringSQL.FormatSQLDateTime(DateModif.Value)), (data =>
						{
							int i = 0;

							Classification c = new Classification();
							c.Libelle = data.DataReader.GetString(i++);
							c.Code = data.DataReader.GetString(i++);
							c.CodeRef = data.DataReader.GetString(i++);
							c.NoClassification = data.DataReader.GetInt64(i++);
							// The index is incremented inside the test, so the parent is read back
							// at i - 1. This keeps the column order aligned when the parent is
							// null.
							if (!data.DataReader.IsDBNull(i++))
								c.NoClassificationLien = data.DataReader.GetInt64(i - 1);
							c.Quarantaine = data.DataReader.GetBoolean(i++);
							c.LastModif = data.DataReader.GetDateTime(i++);
							c.Terminal = data.DataReader.GetBoolean(i++);

							classifications.Add(c);

						}));
				return classifications;
			}



			/// <summary>
			/// Importation de plusieurs classifications (récursive)
			/// </summary>
			/// <param name="ContexteMetier">Le contexte métier</param>
			/// <param name="classifications">Mes classifications</param>
			/// <returns></returns>
			public static bool Importation(ContexteMetier ContexteMetier, List<Classification> classifications, ralrifen_Systeme.MetaCentral.EtatServeur EtatServeur)
			{
				bool erreur = false;
				ContexteMetier.Logs.Info("Importation des classifications : " + classifications.Count.ToString());

				List<Classification> classificationsErr = new List<Classification>();

				foreach (Classification clef in classifications)
				{
					MetierClassification classification = MetierClassification.LoadFromTagMeta(ContexteMetier, MetaCentral.GetTag(clef.NoClassification, EtatServeur.ServeurLicenceID));

					//Uniquement pour les archives
					long? no_parent = null;
					if (clef.NoClassificationLien != null)
					{
						// The parent is looked up by its central tag, so it resolves only if the
						// parent was imported earlier in this pass or a previous one. If it is
						// missing, no_parent stays null and the row is saved as a root, then
						// retried through the recursion below.
						no_parent = (long?)ContexteMetier.SQLReader(String.Format("SELECT no_classification FROM classification WHERE tagmeta = '{0}'", StringSQL.AddSlash(MetaCentral.GetTag(clef.NoClassificationLien, EtatServeur.ServeurLicenceID))));
						if (no_parent == null)
							ContexteMetier.Logs.Warning("Le tagmeta du parent n'a pas été trouvé : {0}", clef.NoClassificationLien);
					}

					if (classification == null)
					{
						classification = MetierClassification.CreateClassification(ContexteMetier, no_parent);
						classification.SetClassificationTagMeta(MetaCentral.GetTag(clef.NoClassification, EtatServeur.ServeurLicenceID));
					}
					else
					{
						classification.SetClassificationNoClassificationLien(ContexteMetier, no_parent);
					}

					classification.SetClassificationLibelle(clef.Libelle);

					// Only roots receive the central prefix on their code. Children keep their raw
					// code, and their reference codes are prefixed through the root.
					classification.SetClassificationCode(!clef.NoClassificationLien.HasValue ? EtatServeur.MetaComportement.Prefix + clef.Code : clef.Code);

					// Imported rows are protected. Outside import mode, check 12 then blocks
					// saving them.
					classification.SetClassificationProtected(true);
					classification._Importation = true;
					try
					{
						ContexteMetier.Logs.Info("Importation de classification : " + clef.NoClassification);
						classification.Sauvegarde(ContexteMetier, false);
					}
					catch (Exception e)
					{
						classificationsErr.Add(clef);
						ContexteMetier.Logs.Error(e);
						erreur = true;
					}

				}
				// Sur les parents qui n'exitent pas on refait un traitement, si on est pas à 0 ou le nb de classification d'origine
				if(classificationsErr.Count > 0 && classificationsErr.Count < classifications.Count)
					Importation(ContexteMetier, classificationsErr, EtatServeur);

				// The result is true when any item in this pass failed, even if a retry later
				// saved it.
				return erreur;
			}
        }
        #endregion
        #region Site Internet

        /// <summary>
        /// Classe du site pour la classification
        /// </summary>
        private class Ref_Classification : TRefTable
		{
			public Ref_Classification()
				: base("classification")
			{

				EvConstruction += (sender, e) =>
				{
					//Initialisation des sites rattachées
					new TClassTables(e.Parent, new Ref_Si_Classification());

					// Quarantine is forced to read-only on this table.
					e.Parent.Comportement.Force(TypeRW.Lecture, "quarantaine");
					e.Parent.SetLecture("protected", false);
					e.Parent.SetLecture("hscode", null);
					e.Parent.SetLecture("terminal", false);
					e.Parent.SetLecture("t_niveau", 0);
					e.Parent.SetLecture("t_coderef", "");
					e.Parent.SetLecture("code", "");
					e.Parent.SetLecture("use", 1);
					e.Parent.SetLecture("options", "{}");					
				};
			}
		}

		/// <summary>
		/// Classe du site internet pour les attributs de classifications
		/// </summary>
		private class Ref_Si_Classification : TRefTable
		{
			public Ref_Si_Classification()
				: base("si_classification")
			{

				EvConstruction += (sender, e) =>
				{
					e.Parent.SetLecture("smart_url", "");
					e.Parent.SetLecture("libelle", "");
					e.Parent.SetLecture("description", "");
					e.Parent.SetLecture("summary", "");
					e.Parent.SetLecture("ordre", 0);
				};
			}
		}



		/// <summary>
		/// Classe pour les classifications de sites internant
		/// </summary>
		public class SiClassification : MetierData
		{
			/// <summary>
			/// Accesseur du summary
			/// </summary>
			public string Summary
			{
				get { return (string)ParentClassTable["summary"]; }
				set { ParentClassTable["summary"] = value.Trim(); }
			}

			/// <summary>
			/// SMO - Accesseur du libellé de la classification
			/// </summary>
			public string Libelle
			{
				get { return (string)ParentClassTable["libelle"]; }
				set { ParentClassTable["libelle"] = value.Trim(); }
			}

			/// <summary>
			/// SMO - Accesseur de la description
			/// </summary>
			public string Description
			{
				get { return (string)ParentClassTable["description"]; }
				set { ParentClassTable["description"] = value.Trim(); }
			}

			/// <summary>
			/// SMO - Accessoier de l'ordre d'affichage
			/// </summary>
			public int Ordre
			{
				get { return (int)ParentClassTable["ordre"]; }
				set { ParentClassTable["ordre"] = value; }
			}

			/// <summary>
			/// SMO - Accesseur de la référence pour les photos liées à la classification
			/// </summary>
			public long? No_SequencePhoto
			{
				get { return (long?)ParentClassTable["no_sequencephoto"]; }
				// A photo reference of 0 is stored as null.
				set { ParentClassTable["no_sequencephoto"] = (long?)(value == 0 ? null : value); }
			}

			/// <summary>
			/// SMO - Accesseur du tag smarturl
			/// </summary>
			public string SmartURL
			{
				get { return (string)ParentClassTable["smart_url"]; }
			}

			/// <summary>
			/// Accesseur des descriptions internet converti en tableau
			/// </summary>
			public string[] Descriptions
			{
				// CRLF and LF line endings both split into the same lines.
				get { return ((string)ParentClassTable["description"]).Replace("\r", "").Split('\n'); }
			}

			/// <summary>
			/// Construction de la classe
			/// </summary>
			/// <param name="SiClass"></param>
			internal SiClassification(TClassTable SiClass)
				: base(SiClass)
			{ }
		}
		#endregion
	}
}
