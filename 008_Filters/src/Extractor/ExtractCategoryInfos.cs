using System;
using TemplateObjet;
using LoadResources;
using logger;
using TemplateObjet.ParamsControl;

using RepGestionSQL;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Filters.Extractor
{
	/// <summary>
	/// Category description read from an embedded XML resource. Fields keep their defaults when
	/// absent from the XML.
	/// </summary>
	[Serializable]
	public class ExtractCategoryInfos : SerializableXml<ExtractCategoryInfos>
	{
		public string Id = "";
		public bool DoNotSort;
		public bool Special;
		public string RetrieveDataSqlQuery = "";
		public string RetrieveFromEnum = "";
		public string ExtractTitle = "";
		public string IconFile = "";
		public string TopLevelTitle = "Tous/Toutes";
		public ExtractFieldInfos[] ConcernedFields;
		public bool Having;
		public ExtractDataRow[] CustomizedDatas;
		/// <summary>
		/// When false, the category is never written to disk and LoadFromCache is skipped.
		/// </summary>
		public bool bNeedCache = true;
		public bool Coalesce;
		public bool AllTable;
		public string MappageTable = "";

        /// <summary>
        /// Retourne le titre localise 'ExtractTitle' et remplace la partie '%%ParamName' par le contenu du parametre 'ParamName'
        /// </summary>
		public string GetLocalizedTitle(IParamsValues UserParams)
		{
			string Titre = ExtractTitle;
			string ValeurParam = "";
			try
			{
				if (Titre.IndexOf("%%") > -1)
				{
					// Only the first %%Name is replaced. A title "Ventes %%Site" with Site = "A"
					// gives "Ventes {0}" formatted with "A".
					Regex RegEx = new Regex(@"\%\%([a-zA-Z0-9]+)");
					string[] ParamTrouves = RegEx.Split(Titre);
					if (ParamTrouves.Length > 1)
					{
						// Peut generer une exception si le parametre n'existe pas
						ValeurParam = UserParams.GetString(ParamTrouves[1]);

						Titre = Titre.Replace("%%" + ParamTrouves[1], "{0}");
					}
				}
			}
			catch
			{
				// Ok pas de remplacement dans ce cas
			}
			return LoadPack.StringFormat(Titre, ValeurParam);
		}

	}
}
