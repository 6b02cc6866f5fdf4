using System;
using System.Collections.Generic;
using System.Text;
using logger;
using System.Xml;
using System.ComponentModel;

namespace Filters.Extractor
{
	/// <summary>Cette Structure est utilisée pour transmettre les associations d'objets
	/// entre la requete et le filtrage.
	/// Par defaut une categorie est pris dans toutes les tables */
	/// </summary>
	public class Filters : Dictionary<string, Filter>
	{
		/// <summary>Méthode de gestion des données en quarantaine</summary>
		public QuarantineState QuarantineMethod;

        public enum QuarantineState
        {
            /// <summary>Exclure les données en quarantaine</summary>
            [Description("Exclure les données en quarantaine")]
            No = 0,
            /// <summary>Inclure les données en quarantaine</summary>
            [Description("Inclure les données en quarantaine")]
            Yes = 1,
            /// <summary>Seulement les données en quarantaine</summary>
            [Description("Seulement les données en quarantaine")]
            Only = 2
        }

        /// <summary>Créé une categorie de données qu'on peut filtrer par la suite. Marche
        /// uniquement sous requete généré par requeteur identique</summary>
        public Filter CreateFilter(string CategoryID)
        {
            // Add throws if the category already exists, so callers that may repeat a category use
            // GetOrCreateFilter instead.
            Filter f = Filter.CreateFilter(CategoryID);
            this.Add(CategoryID, f);
            return f;
        }

        /// <summary>
        /// Returns the existing filter for the category, or creates one whose type depends on the
        /// ID prefix: "DateP.", "Date.", "Heure." or "Decimal.", otherwise a plain Filter.
        /// </summary>
        public Filter GetOrCreateFilter(string CategoryID)
        {
            if (ContainsKey(CategoryID)) return this[CategoryID];
            Filter Result = null;
            Result = new Filter();

            if (CategoryID.StartsWith("DateP."))
                Result = new DateFilterPeriode();
            else if (CategoryID.StartsWith("Date."))
                Result = new DateFilter();
            else if (CategoryID.StartsWith("Heure."))
                Result = new TimeFilter();
            else if (CategoryID.StartsWith("Decimal."))
                Result = new DecimalFilter();
            else
                Result = new Filter();

            this.Add(CategoryID, Result);
            return Result;
        }

		/// <summary>Verifie si un code et dans la liste des filtré
		/// false si la catégorie n'existe pas
		/// </summary>
		public bool IsFiltered(string categoryID, string id)
		{
            // An unknown category counts as not filtered, and no filter is created for it.
            if (!this.ContainsKey(categoryID)) return false;
			if (this[categoryID][id] == Filter.FilterMode.Include) return false;
			return true;
        }

		/// <summary>met un champ donné en sans appel quel que soit le mode et étend la liste des
		/// champs si non existant
		/// </summary>
		public void ExcludeAll(string CategoryID)
		{
			// Creates the category on demand, so this call never fails for a missing key.
			if( !this.ContainsKey(CategoryID) ) this.CreateFilter(CategoryID);
			this[CategoryID].ExcludeAll();
        }

        /// <summary>met un champ donné en avec appel quel que soit le mode et étend la liste des
        /// champs si non existant
        /// </summary>
        public void IncludeAll(string CategoryID)
        {
            if (!this.ContainsKey(CategoryID)) this.CreateFilter(CategoryID);
            this[CategoryID].IncludeAll();
        }

		/// <summary>
		/// Writes a single "filters" root holding the quarantine method and one child per category,
		/// using the dictionary key as the child name.
		/// </summary>
		public String ToXML()
		{
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlW = XmlWriter.Create(sb);
            try
            {
                xmlW.WriteStartElement("filters");
                // Convert.ToString writes the enum name, such as "Only", which LoadFromXML reads
                // back with Enum.Parse.
                xmlW.WriteAttributeString("quarantine", Convert.ToString(QuarantineMethod));

                foreach (KeyValuePair<String, Filter> param in this)
                {
                    param.Value.ToXML(param.Key, xmlW);
                }
                xmlW.WriteEndElement();
            }
            finally
            {
                // Closing in finally flushes the writer into sb even when a filter's ToXML throws.
                xmlW.Close();
            }
			return sb.ToString();
		}

		public void LoadFromXML(String XML)
		{
            // The state is reset first, so an empty string yields no filters and QuarantineMethod
            // No.
            this.Clear();
            QuarantineMethod = QuarantineState.No;
            if (XML == "") return;

            XmlDocument xdoc = new XmlDocument();
			xdoc.LoadXml(XML);

			foreach (XmlNode Node in xdoc.ChildNodes)
			{
				if (Node.LocalName == "filters")
				{
                    foreach (XmlAttribute xmlA in Node.Attributes)
                    {
                        if (xmlA.LocalName == "quarantine")
                        {
                            // The values "true" and "false" map to Yes and No; any other value
                            // must be an enum name or number, or Enum.Parse throws.
                            if (xmlA.InnerText.ToLower() == "false")
                                QuarantineMethod = QuarantineState.No;
                            else if (xmlA.InnerText.ToLower() == "true")
                                QuarantineMethod = QuarantineState.Yes;
                            else
                                QuarantineMethod = (QuarantineState)Enum.Parse(typeof(QuarantineState), xmlA.InnerText);
                        }
                    }

                    // Each child element becomes a category named by its local name; a repeated
                    // name makes CreateFilter throw.
                    foreach (XmlNode node in Node)
					{
						CreateFilter(node.LocalName).LoadFromXML(node);
					}
				}
			}
		}
	}
}
