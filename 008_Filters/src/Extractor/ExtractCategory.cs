/*
 * Builds the list of selectable items for one filter category and keeps it loaded. Items come from
 * the first source that yields any: an overridable hook, the values of a named enum, or an SQL
 * query whose rows are fed back through a reader callback. Configured customized rows are then
 * appended to them. The items are held twice, once keyed by identifier for lookup and once in load
 * order for enumeration, and the two collections must stay in step. Load reuses the current
 * contents while a server-side change date for the involved tables is not newer than the memory
 * timestamp. Otherwise it can read a disk cache made of a date line followed by XML. Failing both,
 * it reloads from the base and rewrites that cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Threading;

using logger;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using RepCommon;
using RepGestionSQL;
using LoadResources;
using RepClient;
using System.ComponentModel;
using System.Collections;
using NetworkLayer.Comm;

namespace Filters.Extractor
{
	/// <summary>
	/// Initialize must have run before Load, because it fills the involved tables and the cache
	/// path; both constructors call it.
	/// </summary>
	public class ExtractCategory : IEnumerable
	{
		// Concurrent access 'LOADING' in multiple threads -> LOCK (this) !
		//  Comme on ne sait pas en quoi ce verrou concerne 'this', on ne peut pas le faire -> LOCK (_lecture static) !
		private static readonly object _Lecture = new object();

		// Chemin du cache du filtre pour la base de données en cours...
		public static string BaseCachePath = "./Cache/filtercache-{0}.xml";
		// Concurrent access '_CachePath' in multiple threads -> LOCK (_CachePath) !
		private string _CachePath = "";

		/// <summary>
		/// These static switches apply to every category: the memory cache is on by default and the
		/// disk cache is off.
		/// </summary>
		public static bool GeneralUseDiskCache = false;
		public static bool GeneralUseMemoryCache = true;
		/// <summary>
		/// This starts at DateTime.MinValue, so on the first Load every freshness comparison fails
		/// and the data is read.
		/// </summary>
		private DateTime _MemoryCacheTimeStamp = new DateTime();

		/// <summary>
		/// Each item's Branches array holds indices into this array of branch labels, and GetBranch
		/// reads it by those indices.
		/// </summary>
		private string[] Branches = new string[]{};

		// Concurrent access '_LevelsDepth' in multiple threads -> LOCK (this) !
		private int _LevelsDepth;

		/// <summary>
		/// This keeps load order for enumeration, while Elements gives lookup by Identifier; each
		/// loader clears and refills both together.
		/// </summary>
		protected List<ExtractItem> SortedElements = new List<ExtractItem>();
		// Concurrent access 'Elements' in multiple threads -> LOCK (this) !
		protected Dictionary<string, ExtractItem> Elements = new Dictionary<string, ExtractItem>();

		public ExtractCategoryInfos ExtractInfos;

		public ExtractCategory(ExtractCategoryInfos ExtractInfos)
		{
			this.ExtractInfos = ExtractInfos;
			Initialize();
		}

		/// <summary>
		/// An empty schema name yields default infos; any other name is read as an embedded
		/// resource of the given assembly.
		/// </summary>
		public ExtractCategory(Assembly Assembly, string XMLSchemaName)
		{
			if(XMLSchemaName != "")
				ExtractInfos = GetSchemaInfos(Assembly, XMLSchemaName);
			else
				ExtractInfos = new ExtractCategoryInfos();
			Initialize();
		}

		public virtual int Count
		{
			get
			{
				return Elements.Count;
			}
		}

		public int LevelsDepth
		{
			get
			{
				return _LevelsDepth;
			}
		}

		public DateTime DataValidityDate
		{
			get
			{
				return _MemoryCacheTimeStamp;
			}
		}

		public void Initialize()
		{
			// Line breaks become spaces so that the table extraction sees the query as one line;
			// RetrieveDataSqlQuery must not be null.
			_InvolvedTables = FilterComponent.ExtractTablesFromQuery(ExtractInfos.RetrieveDataSqlQuery.Replace("\n", " ").Replace("\r", " ").Trim());

			lock(_CachePath)
			{
				// For example, Id "Rayon" gives "./Cache/filtercache-Rayon.xml".
				_CachePath = String.Format(BaseCachePath, ExtractInfos.Id);
			}
		}

		public override string ToString()
		{
			if (ExtractInfos != null)
				return ExtractInfos.Id;
			return "ExtractCategory";
		}

		protected ExtractCategoryInfos GetSchemaInfos(Assembly Assembly, string XMLSchemaName)
		{
			ExtractCategoryInfos Schema = null;
			Stream Reader = null;
			try
			{
				// The stream is closed in the finally block even when parsing throws.
				Reader = Assembly.GetManifestResourceStream(XMLSchemaName);
				Schema = ExtractCategoryInfos.LoadFromXML(Reader);
			}
			finally
			{
				if (Reader != null)
					Reader.Close();
			}
			return Schema;
		}


		#region Catégorie: Accès aux données

		// Virtual because of customized
		public virtual ExtractItem this[string key]
		{
			get
			{
				lock (this)
				{
					// A missing key gives null rather than an exception, and
					// GetTextualRepresentation relies on this.
					if (Elements.ContainsKey(key))
						return Elements[key];
				}
				return null;
			}
		}

		#pragma warning disable 168		//	168	The variable 'ego' is declared but never used
		#pragma warning disable 219		//  219 The variable 'ego' is assigned but its value is never used
		/// <summary>
		/// Returning null makes LoadFromBase fall back to the enum or the SQL query; an override
		/// that returns an array replaces both of those sources.
		/// </summary>
		protected virtual ExtractItem[] CustomizedRetrieveData(ProgressTraitment TraitmentReader)
		{
			return null;
		}
		#pragma warning restore 219
		#pragma warning restore 168

		/// <summary>
		/// This walks SortedElements without taking the lock that LoadFromBase holds while it
		/// refills the list.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return SortedElements.GetEnumerator();
		}

		public string GetBranch(int NoBranch)
		{
			// NoBranch is an index taken from an item's Branches; an index outside the label array
			// throws.
			return Branches[NoBranch];
		}

		#endregion

		#region Catégorie: Chargement
		TableFromQuery[] _InvolvedTables;

		public virtual void Load(ProgressTraitment TraitmentReader, FilterComponent ParentComponent)
		{
			// With no query, no enum and no customized rows there is nothing to load, and the
			// current contents are kept.
			if ((ExtractInfos.RetrieveDataSqlQuery.Length == 0) && (ExtractInfos.RetrieveFromEnum == "") && ((ExtractInfos.CustomizedDatas == null) || (ExtractInfos.CustomizedDatas.Length == 0)))
				return;

			if (ParentComponent == null)
				return;

			// The static lock is taken before the instance lock here; LoadFromBase takes
			// lock(this) again, which is allowed because Monitor locks can be re-entered.
			lock (_Lecture)
			{
				lock (this)
				{
					// Cache checks happen only for categories that need a cache and have a query;
					// everything else reloads on every call.
					if (ExtractInfos.bNeedCache && (ExtractInfos.RetrieveDataSqlQuery.Length > 0))
					{
						RepStream LocalConnection = ParentComponent.GetRepLink();
						if (GeneralUseMemoryCache || GeneralUseDiskCache)
						{
							// Si le filtre est chargé, on va contrôler que les contrôles SQL soient encore valides
							if (LocalConnection != null)
							{
								// CacheDate defaults to now, so when the reply has no dates, a
								// memory timestamp set earlier than now counts as stale.
								DateTime CacheDate = DateTime.Now.ToUniversalTime();
								//	Requête stockée pour rapatrier les table_definition imbriqué de dépendance.
								if (_InvolvedTables != null)
								{
									// The table names are joined with a trailing comma, for
									// example "a,b,".
									string TableParameter = "";
									foreach (TableFromQuery InvolvedTable in _InvolvedTables)
										TableParameter += InvolvedTable.Table + ",";

									RepMessage Timer = LocalConnection.Send(TraitmentReader, VNWPacket.BuildQuery("querycache", TableParameter));

									// Cells 1 and 2 of the reply are both read as dates, and the
									// later of the two becomes the reference date.
									if (Timer.StringDatas.Length > 2)
									{
										CacheDate = StringSQL.FromSQLDateTime(Timer.StringDatas[1]);
										DateTime LocalCacheDate = StringSQL.FromSQLDateTime(Timer.StringDatas[2]);
										if (LocalCacheDate > CacheDate)
											CacheDate = LocalCacheDate;
									}

									if (GeneralUseMemoryCache)
									{
										// The memory copy is reused only when the reference date,
										// the connection date and the user parameters' validity
										// date are all no later than the timestamp; a single newer
										// date forces a reload.
										if (CacheDate <= _MemoryCacheTimeStamp)
										{
											if (LocalConnection.ConnectionDate.ToUniversalTime() <= _MemoryCacheTimeStamp)
											{
												if (ParentComponent.UserParams.ValidityDate.ToUniversalTime() <= _MemoryCacheTimeStamp)
													return;
											}
										}
									}

									if (GeneralUseDiskCache)
									{
										bool CacheLoaded = false;
										lock (_CachePath)
										{
											// A failed disk read is logged as a warning, and
											// control falls through to the database load.
											if (File.Exists(_CachePath))
											{
												try
												{
													CacheLoaded = LoadFromCache(CacheDate);
												}
												catch (Exception Ex)
												{
													TraitmentReader.Logs.Warning(new UEG_Exception(Ex, ErrorCode.ExtractCat_CacheLoadingError, _CachePath));
													TraitmentReader.Logs.Warning("Chargement depuis la base...");
												}
											}
										}
										if (CacheLoaded)
											return;
									}
								}
							}
						}
					}

					// This is reached when no cache applied or when every cache was stale.
					LoadFromBase(TraitmentReader, ParentComponent.GetLieur(), ParentComponent.UserParams);

					_MemoryCacheTimeStamp = DateTime.Now.ToUniversalTime();
				}
			}
		}

		private bool LoadFromCache(DateTime RepDate)
		{
			try
			{
				using (var TextStream = new StreamReader(_CachePath, Encoding.UTF8))
				{
					// The first line holds the date the file was written; a file older than the
					// reference date is refused, so the caller reloads.
					DateTime CacheDate = StringSQL.FromSQLDateTime(TextStream.ReadLine());
					if (CacheDate < RepDate)
						return false;

					ULog.AppLog.Debug("Chargement données filtre '{0}' depuis le cache disque...", ExtractInfos.ExtractTitle);

					var CacheCategory = ExtractCategoryXMLCache.LoadFromXML(TextStream);
					Branches = CacheCategory.Branches;
					SortedElements.Clear();
					Elements.Clear();
					// A duplicate Identifier in the file throws here; the general catch logs it
					// and returns false, and LoadFromBase then clears the half-filled collections.
					SortedElements.AddRange(CacheCategory.ExtractItems);
					foreach (ExtractItem Item in SortedElements)
						Elements.Add(Item.Identifier, Item);
					// The depth is the branch count of the first item only.
					_LevelsDepth = 0;
					if (SortedElements.Count > 0)
					{
						if (SortedElements[0].Branches != null)
							_LevelsDepth = SortedElements[0].Branches.Length;
					}

					// The timestamp becomes the file date rather than now, so a later change on
					// the server is still detected.
					_MemoryCacheTimeStamp = CacheDate;
				}
				return true;
			}
			catch (System.IO.IOException)
			{
				// I/O errors such as a locked file return false without logging.
				return false;
			}
			catch (Exception Ex)
			{
				ULog.AppLog.Warning(Ex, "Erreur au chargement du filtre depuis le disque");
			}
			return false;
		}

		private void SaveToCache()
		{
			// Calling this has no effect while the disk cache is off.
			if (!GeneralUseDiskCache)
				return;

			try
			{
				lock (this)			// Attention ici car aussi le Add sur le filtre pour les erreurs...
				{
					if (ExtractInfos.bNeedCache)
					{
						lock (_CachePath)
						{
							using (var TextStream = new StreamWriter(_CachePath, false, Encoding.UTF8))
							{
								var SaveCache = new ExtractCategoryXMLCache(Branches, SortedElements.ToArray());
								// The date line goes first, which is the order LoadFromCache reads
								// it in.
								TextStream.WriteLine(StringSQL.FormatSQLDateTime(DateTime.Now.ToUniversalTime()));
								SaveCache.SaveAsXML(TextStream);
							}
						}
					}
				}
			}
			catch (Exception Ex)
			{
				ULog.AppLog.Warning(new UEG_Exception(Ex, ErrorCode.ExtractCat_CacheSaveError, _CachePath));
			}
		}

		/// <summary>
		/// Steps: clear both collections, try the hook, then the enum, and otherwise run the SQL
		/// query. Then append customized rows, build the branch labels, set the depth and
		/// timestamp, and save the cache.
		/// </summary>
		public void LoadFromBase(ProgressTraitment ReaderTraitment, ISqlConnectionsPool Lieur, IParamsValues UserParams)
		{
			ReaderTraitment.Logs.Debug("Chargement données filtre '{0}' depuis la base...", ExtractInfos.ExtractTitle);

			// Lock. Lecture/écriture sur les champs 'Elements', 'SortedElements', '_LevelsDepth', '_MemoryCacheTimeStamp', '.ExtractInfos'
			SQLReadParams ReadParams = new SQLReadParams();

			lock (this)
			{
				ExtractItem[] ArrayItem = null;
				Elements.Clear();
				SortedElements.Clear();

				ArrayItem = CustomizedRetrieveData(ReaderTraitment);

				if ((ArrayItem == null) && (ExtractInfos.RetrieveFromEnum != ""))
				{
					Array EnumVals = Enum.GetValues(Type.GetType(ExtractInfos.RetrieveFromEnum));
					var MapValuesEnums = new List<ExtractItem>(EnumVals.Length);

					foreach (object EnumValue in EnumVals)
					{
						// En entier
						string VeryShortKey = Convert.ToString(Convert.ToInt32(EnumValue));

						string Description = EnumDescription.ReturnDescriptionIfExists(LoadPack.CurrentCulture, EnumValue);
						// Enum values without a description are left out.
						if (Description != "")
							MapValuesEnums.Add(new ExtractItem(VeryShortKey, Description, new int[0], 0));
					}
					ArrayItem = MapValuesEnums.ToArray();
				}

				// Items from the hook or the enum are added as they are, with no quarantine check.
				if (ArrayItem != null)
				{
					foreach (ExtractItem Item in ArrayItem)
					{
						Elements.Add(Item.Identifier, Item);
						SortedElements.Add(Item);
					}
				}
				else
				{
					// Each result set is handled by sqlDataReader_DatasTraitment, which fills
					// Elements and SortedElements directly.
					if (ExtractInfos.RetrieveDataSqlQuery != "")
					{
						var sqlDataReader = new SQLDirectReader(Lieur, ExtractInfos.RetrieveDataSqlQuery);
						sqlDataReader.DatasTraitment += sqlDataReader_DatasTraitment;
						sqlDataReader.ContextData = ReadParams;
						sqlDataReader.Execute(ReaderTraitment);
					}
				}

				// Customized lines (complement)

				if (ExtractInfos.CustomizedDatas != null)
				{
					foreach (ExtractDataRow DataRow in ExtractInfos.CustomizedDatas)
					{
						// A row needs at least an identifier and a title.
						if (DataRow.DataRow.Length < 2)
							throw new ArgumentException();

						ReaderTraitment.CancelCheck();

						int[] billet = null;
						ExtractItem Item;

						if (DataRow.DataRow.Length > 2)
						{
							// With 5 cells, billet has 2 slots. With 3 cells it is empty, the
							// title is cell 1 and the quarantine byte is cell 2. With 2 cells
							// billet stays null and the quarantine is 0.
							billet = new int[DataRow.DataRow.Length - 3];
							// Cells 1 to Length-3 are the branch keys. With 5 cells, 1 and 2 are
							// keys, 3 is the title and 4 is the quarantine byte.
							for (int i = 1; i < DataRow.DataRow.Length - 2; i++)
							{
								string clef = DataRow.DataRow[i];
								// A key seen before reuses its index; a new key takes the next
								// free index, and the raw string is stored as its label source.
								if (ReadParams.branches.ContainsKey(clef))
								{
									var Branch = ReadParams.branches[clef];
									billet[i - 1] = Branch.Index;
								}
								else
								{
									billet[i - 1] = ReadParams.nb_branches;
									var Branche = new _KeyDonne(ReadParams.nb_branches, clef);
									ReadParams.branches.Add(clef, Branche);
									ReadParams.nb_branches++;
								}
							}
						}

						// The last cell must parse as a byte, otherwise Convert.ToByte throws.
						if (DataRow.DataRow.Length > 2)
							Item = new ExtractItem(DataRow.DataRow[0].Trim(), DataRow.DataRow[DataRow.DataRow.Length - 2], billet, Convert.ToByte(DataRow.DataRow[DataRow.DataRow.Length - 1]));
						else
							Item = new ExtractItem(DataRow.DataRow[0].Trim(), DataRow.DataRow[DataRow.DataRow.Length - 1], billet, 0);

						// Items with a nonzero quarantine are dropped, and a duplicate Identifier
						// throws in Dictionary.Add.
						if (Item.Quarantaine == 0)
						{
							Elements.Add(Item.Identifier, Item);
							SortedElements.Add(Item);
						}
					}
				}

				// Each label is formatted from the raw key value stored at its index, so
				// array-valued SQL keys go through ExtractItem.Format.
				Branches = new string[ReadParams.branches.Count];
				foreach (var PourCle in ReadParams.branches)
				{
					Branches[PourCle.Value.Index] = ExtractItem.Format(UserParams, PourCle.Value.Champs);
				}

				// As in LoadFromCache, only the first item sets the depth; items are not checked
				// for equal branch counts.
				_LevelsDepth = 0;
				if (SortedElements.Count > 0)
				{
					if (SortedElements[0].Branches != null)
						_LevelsDepth = SortedElements[0].Branches.Length;
				}

				_MemoryCacheTimeStamp = DateTime.Now.ToUniversalTime();
				if (ExtractInfos.bNeedCache)
					SaveToCache();
			}
		}

		/// <summary>
		/// A new instance is made for each LoadFromBase call, so branch indices restart at 0 on
		/// every load.
		/// </summary>
		private class SQLReadParams
		{
			public int nb_branches = 0;
			public Dictionary<string, _KeyDonne> branches = new Dictionary<string, _KeyDonne>();
		}
		private class _KeyDonne
		{
			public int Index;
			public object Champs;

			public _KeyDonne(int Index, object Champs)
			{
				this.Index = Index;
				this.Champs = Champs;
			}
		}

		/// <summary>
		/// Column layout: 0 is the identifier, 1 to Width-3 are branch keys, Width-2 is the title
		/// and Width-1 is the quarantine byte.
		/// </summary>
		void sqlDataReader_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
		{
			var ReadParams = (SQLReadParams)Reader.ContextData;

			while (SqlDataResult.DataReader.Read())
			{
				Reader.CancelCheck();

				int Width = SqlDataResult.DataReader.FieldCount;
				if (Width < 3)
					throw new ArgumentException();

				int[] billet = null;
				if (Width > 3)
				{
					var t = new List<int>();
					int j = 0;
					for (int i = 1; i < Width - 2; i++)
					{
						// Null key cells are skipped, so billet can be shorter than Width-3 and
						// positions can shift between rows.
						if (!SqlDataResult.DataReader.IsDBNull(i))
						{
							object clef = SqlDataResult.DataReader.GetValue(i);

							string key = "";
							// Array values are concatenated into the dictionary key, for example
							// {1, "A"} gives "1A", while the array itself is kept as the label
							// source for Format.
							if (clef is object[])
							{
								foreach (var elt in clef as object[])
									key += Convert.ToString(elt);
							}
							else
								key = Convert.ToString(clef);

							if (ReadParams.branches.ContainsKey(key))
							{
								var Branch = ReadParams.branches[key];
								t.Add(Branch.Index);
							}
							else
							{
								t.Add(ReadParams.nb_branches);
								var Branche = new _KeyDonne(ReadParams.nb_branches, clef);
								ReadParams.branches.Add(key, Branche);
								ReadParams.nb_branches++;
							}
							j++;
						}
					}
					billet = t.ToArray();
				}
				// The title is kept as a raw object, and GetTitre formats it later.
				ExtractItem Item = new ExtractItem(SqlDataResult.DataReader.GetString(0).Trim(), SqlDataResult.DataReader.GetValue(Width - 2), billet, SqlDataResult.DataReader.GetByte(Width - 1));
				if (Item.Quarantaine == 0)
				{
					try
					{
						// A duplicate identifier is rethrown wrapped with its own error code.
						Elements.Add(Item.Identifier, Item);
					}
					catch (Exception Ex)
					{
						throw new UEG_Exception(Ex, ErrorCode.ExtractCat_LineKeyAdd);
					}
					SortedElements.Add(Item);
				}
			}
		}

		#endregion
	}
}
