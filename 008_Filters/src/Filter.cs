/*
 * Holds the user's choice for one category as a map from item key to Include or Exclude, plus
 * SaveMode, the mode under which keys are listed; a key missing from the map reads as the opposite
 * of SaveMode. CreateFilter chooses a subclass from the category id prefix. ToXML and LoadFromXML
 * store only the keys whose mode equals SaveMode, along with the dynamic saves. GenerateSQL can
 * first rewrite the map and SaveMode so that the shorter list is emitted, then builds an IN or NOT
 * IN clause from the keys that match SaveMode.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Filters.Extractor;
using LoadResources;
using RepCommon;
using TemplateObjet;
using System.ComponentModel;
using System.Globalization;
using TemplateObjet.ParamsControl;

namespace Filters.Extractor
{
	public class Filter
	{
		public enum FilterMode : int
		{
			[Description("Inclure")]
			Include = 0,
			[Description("Exclure")]
			Exclude = 1
		}

		public FilterMode SaveMode = FilterMode.Exclude;

		// Concurrent access 'Datas', we use ConcurrentDictionary
		public readonly ConcurrentDictionary<string, FilterMode> Datas = new ConcurrentDictionary<string, FilterMode>();

		public readonly DictionaryBis<int, Dynamique.DynamiqueSaves> DataDynamique = new DictionaryBis<int, Dynamique.DynamiqueSaves>();

		public bool ModeDynamique;
		public bool CalculDynamique;

		public const string TypeDate = "Date.";
		public const string TypeDatePeriode = "DateP.";
		public const string TypeDecimal = "Decimal.";
		public const string TypeHeure = "Heure.";

		public virtual FilterMode this[string NoItem]
		{
			get
			{
				if (Datas.ContainsKey(NoItem))
					return Datas[NoItem];
				// With the default SaveMode of Exclude, unlisted keys read as Include, so a new
				// filter lets everything through.
				return SaveMode == FilterMode.Include ? FilterMode.Exclude : FilterMode.Include;
			}
			set
			{
				// AddOrUpdate overwrites any value already present for the key.
				Datas.AddOrUpdate(NoItem, value, (k, o) => value);
			}
		}

		public static Filter CreateFilter(string categoryID)
		{
			Filter f = null;

			// l'ordre est capital
			if (categoryID.StartsWith(TypeDatePeriode))
				f = new DateFilterPeriode();
			else if (categoryID.StartsWith(TypeDate))
				f = new DateFilter();
			else if (categoryID.StartsWith(TypeHeure))
				f = new TimeFilter();
			else if (categoryID.StartsWith(TypeDecimal))
				f = new DecimalFilter();
			else
				f = new Filter();
			return f;
		}

		public virtual void ExcludeAll()
		{
			// Switching SaveMode to Include makes unlisted keys read as Exclude, and every listed
			// key is then forced to Exclude.
			SaveMode = FilterMode.Include;

			// The keys are copied first so that the loop writes to the dictionary without
			// enumerating its live key view.
			string[] Keys = new string[Datas.Keys.Count];
			Datas.Keys.CopyTo(Keys, 0);
			foreach (var k in Keys)
				Datas[k] = FilterMode.Exclude;
		}

		public virtual void IncludeAll()
		{
			SaveMode = FilterMode.Exclude;

			string[] Keys = new string[Datas.Keys.Count];
			Datas.Keys.CopyTo(Keys, 0);
			foreach (var k in Keys)
				Datas[k] = FilterMode.Include;
		}
		#region Filtre: Méthodes abstraites


		/// <summary>
		/// Sauvegarder les filtres.
		/// </summary>
		public virtual void ToXML(string CategoryID, XmlWriter Writer)
		{
			Writer.WriteStartElement(CategoryID);

			// The mode is written as the enum name, which LoadFromXML parses back with Enum.Parse.
			Writer.WriteAttributeString("mode", Convert.ToString(SaveMode));
			Writer.WriteAttributeString("MD", Convert.ToString(ModeDynamique));
			Writer.WriteAttributeString("CD", Convert.ToString(CalculDynamique));

			// Keys in the other mode are not written; on load they return through the missing-key
			// rule.
			foreach (var Item in Datas)
				if (Item.Value == SaveMode)
					Writer.WriteElementString("i", Item.Key);

			Writer.WriteStartElement("DataDynamique");

			foreach (var val in DataDynamique.Values)
			{
				Writer.WriteStartElement("DynamiqueSaves");

				Writer.WriteAttributeString("mode", Convert.ToString(val.FilterMode));
				Writer.WriteAttributeString("Name", Convert.ToString(val.Name));
				Writer.WriteAttributeString("Id", Convert.ToString(val.Id));

				foreach (var dataSaves in val.Values)
				{
					Writer.WriteStartElement("DynamiqueSave");

					Writer.WriteElementString("Id", dataSaves.Id);
					Writer.WriteElementString("XMLFilter", dataSaves.XMLFilter);

					Writer.WriteEndElement();
				}

				Writer.WriteEndElement();
			}

			Writer.WriteEndElement();
			Writer.WriteEndElement();

		}

		/// <summary>
		/// Charger les filtres depuis le fichier de sauvegarde
		/// </summary>
		public virtual void LoadFromXML(XmlNode FilterNode)
		{
			foreach (XmlAttribute Attribute in FilterNode.Attributes)
			{
				switch (Attribute.LocalName)
				{
					case "mode":
						SaveMode = (FilterMode)Enum.Parse(typeof(FilterMode), Attribute.InnerText);
						break;
					case "MD":
						ModeDynamique = Convert.ToBoolean(Attribute.InnerText);
						break;
					case "CD":
						CalculDynamique = Convert.ToBoolean(Attribute.InnerText);
						break;
				}
			}
			foreach (XmlNode Node in FilterNode)
			{
				switch (Node.LocalName)
				{
					case "i":
						// Attributes are read before child nodes, so each key gets the SaveMode
						// just loaded; TryAdd keeps any value already present.
						Datas.TryAdd(Node.InnerText, SaveMode);
						break;

					case "DataDynamique":
						foreach (XmlNode DynamiqueSavesNode in Node)
						{
							//saves
							var dynamiqueSaves = new Dynamique.DynamiqueSaves();

							if (DynamiqueSavesNode.LocalName == "DynamiqueSaves")
							{
								foreach (XmlAttribute Attribute in DynamiqueSavesNode.Attributes)
								{
									switch (Attribute.LocalName)
									{
										case "mode":
											dynamiqueSaves.FilterMode = (FilterMode)Enum.Parse(typeof(FilterMode), Attribute.InnerText);
											break;
										case "Name":
											dynamiqueSaves.Name = Attribute.InnerText;
											break;
										case "Id":
											dynamiqueSaves.Id = Convert.ToInt32(Attribute.InnerText);
											break;
									}
								}
								foreach (XmlNode dynamiqueSaveNode in DynamiqueSavesNode)
								{
									string Id = "";
									string XMLFilter = "";
									foreach (XmlNode Xml in dynamiqueSaveNode)
									{
										switch (Xml.LocalName)
										{
											case "Id":
												Id = Xml.InnerText;
												break;

											case "XMLFilter":
												XMLFilter = Xml.InnerText;
												break;
										}
									}
									//save	
									dynamiqueSaves.Add(Id, new Dynamique.DynamiqueSave(Id, XMLFilter));
								}
								//saves
							}
							DataDynamique.Add(dynamiqueSaves.Id, dynamiqueSaves);

						}

						break;
				}
			}
		}

		/// <summary>
		/// Définir s'il est plus opportun de charger depuis la base les éléments inclus ou exclus
		/// </summary>
		protected virtual FilterMode GetBestQueryMethod(SQLExtractedCategory Category)
		{
			// Example: with 10 items and 3 excluded, 3 <= 5 gives Exclude and a NOT IN of 3 keys.
			// With 7 excluded, 7 > 5 gives Include and an IN of the 3 kept keys.
			FilterMode Result = FilterMode.Include;
			int Count = Category.Category.Count;
			int CountExcludes = 0;
			foreach (ExtractItem Item in Category.Category)
			{
				if (this[Item.Identifier] == FilterMode.Exclude)
				{
					CountExcludes++;
					// Every category item is written back explicitly, so the map then covers the
					// whole category.
					this[Item.Identifier] = FilterMode.Exclude;
				}
				else
					this[Item.Identifier] = FilterMode.Include;
			}
			if (CountExcludes <= Count / 2)
				Result = FilterMode.Exclude;

			return Result;
		}

		/// <summary>
		/// Renvoi true s'il y a une contrainte appliquée au filtre
		/// </summary>
		public virtual bool HaveActiveFilter()
		{
			// In static mode the filter is active when some key matches SaveMode; in dynamic mode
			// it is active when any dynamic save exists.
			if (!ModeDynamique)
			{
				if (Datas.Count == 0)
					return false;

				FilterMode SearchMode = SaveMode;
				foreach (FilterMode Mode in Datas.Values)
				{
					if (Mode == SearchMode)
						return true;
				}
			}
			else
			{
				if (DataDynamique.Count != 0)
					return true;
			}
			return false;
		}

		public virtual bool GenerateSQL(StringBuilder SQLBuilder, SQLExtractedCategory SQLCategory, bool ForceSauvegarde)
		{
			// ForceSauvegarde leaves SaveMode and the map as they are instead of choosing the
			// shorter list.
			if (SQLCategory.Category.Count > 0 && !ForceSauvegarde)
				SaveMode = GetBestQueryMethod(SQLCategory);

			StringBuilder BilletSQLIN = new StringBuilder();

			// Pour des corrections speciales à apporter si le filtre est le 'Rayon' ou la 'Famille'
			if (SQLCategory.Category.ExtractInfos.Id == "Rayon")
			{
				foreach (KeyValuePair<string, FilterMode> Couple in Datas)
				{
					if (Couple.Value == SaveMode)
					{
						BilletSQLIN.Append(",");
						// Clef Rayon
						BilletSQLIN.Append("'");
						BilletSQLIN.Append(StringSQL.AddSlash(Couple.Key));
						BilletSQLIN.Append("'");
						BilletSQLIN.Append(",");

						// Clef decomposée en deux clef 'Rayon' et 'Famille'
						BilletSQLIN.Append("'");
						// Each selected key is emitted twice, as itself and as its Int64 value
						// ORed with a fixed constant, so the key must parse as a number.
						BilletSQLIN.Append((Convert.ToInt64(Couple.Key) | 0x0000044c).ToString());
						BilletSQLIN.Append("'");
					}
				}
			}
			else if (SQLCategory.Category.ExtractInfos.Id == "Famille")
			{
				foreach (KeyValuePair<string, FilterMode> Couple in Datas)
				{
					if (Couple.Value == SaveMode)
					{
						BilletSQLIN.Append(",");
						// Clef Famille
						BilletSQLIN.Append("'");
						BilletSQLIN.Append(StringSQL.AddSlash(Couple.Key));
						BilletSQLIN.Append("'");
						BilletSQLIN.Append(",");

						// Clef decomposée en deux clef 'Rayon' et 'Famille'
						BilletSQLIN.Append("'");
						BilletSQLIN.Append((Convert.ToInt64(Couple.Key) | 0x000004b0).ToString());
						BilletSQLIN.Append("'");
					}
				}
			}
			else
			{
				foreach (KeyValuePair<string, FilterMode> Couple in Datas)
				{
					if (Couple.Value == SaveMode)
					{
						BilletSQLIN.Append(",");
						BilletSQLIN.Append("'");
						BilletSQLIN.Append(StringSQL.AddSlash(Couple.Key));
						BilletSQLIN.Append("'");
					}
				}
			}

			if (BilletSQLIN.Length > 0)
			{
				// For example, ",'a','b'" becomes "'a','b'".
				BilletSQLIN.Remove(0, 1);	// Suppr première virgule

				// F.ID_RAYON
				if (SQLCategory.Category.ExtractInfos.Coalesce)
				{
					// NULL column values are compared as 0.
					SQLBuilder.Append("COALESCE(");
					SQLBuilder.Append(SQLCategory.SQLQualifiedName);
					SQLBuilder.Append(", 0");
					SQLBuilder.Append(")");
				}
				else
					SQLBuilder.Append(SQLCategory.SQLQualifiedName);

				if (SQLCategory.MappedBySubQuery != null && SQLCategory.MappedBySubQuery != "")
				{
					string RequetteFormatee = SQLCategory.MappedBySubQuery;

					// With an unnest subquery the negation goes on the outer operator. Otherwise
					// the outer operator is always IN and the negation is written into the
					// lowercased subquery; "unnest" at position 0 is not matched.
					if (SQLCategory.MappedBySubQuery.ToLower().IndexOf("unnest") > 0)
					{
						if (SaveMode == FilterMode.Exclude)
							SQLBuilder.Append(" NOT IN (");
						else
							SQLBuilder.Append(" IN (");
					}
					else
					{
						SQLBuilder.Append(" IN (");
						if (SaveMode == FilterMode.Exclude)
						{
							RequetteFormatee = SQLCategory.MappedBySubQuery.ToLower().Replace("in ({0})", "not in ({0})").Replace("in({0})", "not in ({0})");
						}
					}

					// The key list is placed at {0}, so any other braces in the subquery would be
					// read as format items.
					SQLBuilder.AppendFormat(RequetteFormatee, BilletSQLIN.ToString());
				}
				else
				{
					if (SaveMode == FilterMode.Include)
						SQLBuilder.Append(" IN (");
					else
						SQLBuilder.Append(" NOT IN (");
					SQLBuilder.Append(BilletSQLIN);
				}
				// This closes the parenthesis opened after IN or NOT IN.
				SQLBuilder.Append(")");

				return true;
			}

			return false;
		}

		/// <summary>
		///Donne la liste des éléments sélectionnés ou non sous forme de chaîne de caractère
		/// </summary>
		public virtual string GetTextualRepresentation(CultureInfo Culture, ExtractCategory Category, IParamsValues UserParams)
		{
			// At most 40 titles are listed, and the rest are only counted.
			int MaxOut = 40;
			string Description = "";

			if (ModeDynamique && CalculDynamique)
			{
				Description = LoadPack.StringLangFormat(Culture, "Filtre dynamique");
			}
			else if (Datas.Count > 0)
			{
				StringBuilder Builder = new StringBuilder();

				int Count = 0;
				foreach (KeyValuePair<string, FilterMode> Couple in Datas)
				{
					if (Couple.Value == SaveMode)
					{
						try
						{
							// Unknown keys return null and are neither listed nor counted; an
							// exception counts as one entry shown as "?".
							ExtractItem Item = Category[Couple.Key];
							if (Item != null)
							{
								Count++;
								if (Count <= MaxOut)
								{
									Builder.Append(", ");
									Builder.Append(Item.GetTitre(UserParams));
								}
							}
						}
						catch
						{
							Count++;
							if (Count <= MaxOut)
								Builder.Append(", ?");
						}
					}
				}

				string Sep = "";
				if (Builder.Length > 0)
				{
					// The leading ", " is dropped.
					Sep = Builder.ToString(2, Builder.Length - 2);
					// For example, 45 matching keys give 40 titles followed by ", et 5 autres".
					if (Count > MaxOut)
						Sep += LoadPack.StringFormat(", et {0} autres", Count - MaxOut);
					if (SaveMode == FilterMode.Include)
						Description = LoadPack.StringLangFormat(Culture, "que les éléments suivants : {0}", Sep);
					else
						Description = LoadPack.StringLangFormat(Culture, "tous les éléments sauf {0}", Sep);
				}
			}

			return Description;
		}

		#endregion
	}
}
