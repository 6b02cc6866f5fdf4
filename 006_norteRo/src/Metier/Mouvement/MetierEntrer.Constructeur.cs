/*
 * Manages an entry document, either a purchase order or a stock movement, held as one header row
 * per store in _Entete. _TypeEntrer decides which set of tables (order or movement) every query
 * and column lookup uses. The constructor caches stores and tax groups, then hooks three handlers.
 * After a load, header values are copied into fields and headers are indexed by store; before a
 * save, headers are sorted, defaults are filled and empty detail and line rows are pruned; inside
 * the save transaction, the model is saved. Static helpers build a reception from a bar header and
 * decide which flag types may be cloned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using norteRo.Metier.BaseSetup;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using LoadResources;
using TemplateObjet.ParamsControl;
using TypeParametre = TemplateObjet.ParamsControl.TypeParametre;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
	public partial class MetierEntrer: CMetier, IOptionOArondi
	{
		#region Variables globales

		bool _majpv = true;

		/// <summary>
		/// Permet de modifier tous les champs d'un produit.
		/// </summary>
		public bool ModifFull { get; set; }

        public bool BonEnPABrut { get; set; }

		/// <summary>
		/// Set by the after-load handler from the header it settles on, together with _TagMeta and
		/// _Tag.
		/// </summary>
		string _Libelle = "";
		string _TagMeta = "";
		string _Tag = "";

		/// <summary>
		/// Permet de changer la date de l'entête.
		/// </summary>
        public DateTime _DateEnt = DateTime.Now;

		/// <summary>
		/// Starts at one and is replaced by the header's parite column after a load.
		/// </summary>
		Decimal _Parite = Decimal.One;

		/// <summary>
		/// Permet de mettre à jour le Coef_Pa.
		/// </summary>
        Decimal _Coef_Pa = Decimal.One;

		/// <summary>
		/// Starts at 1 and is replaced after a load by the header's flag_type, converted with
		/// Convert.ToInt32 whatever numeric type the column holds.
		/// </summary>
		int _Flag_Type = 1;

		string _Memo = "";

		Dictionary<long, MetierMonnaiesParites> _MagMonnaies = new Dictionary<long, MetierMonnaiesParites>();
		Dictionary<long, MetierDisponibilite> _DicMetierDisponibilite = new Dictionary<long, MetierDisponibilite>();

		/// <summary>
		/// Cache pour _Entete. La clef est le numéro de magasin.
		/// </summary>
		Dictionary<long, RepMetier.TClassTable> _DicEntMagasin = new Dictionary<long, RepMetier.TClassTable>();
		/// <summary>
		/// Cache pour _Entete. La clef est le numéro de magasin + Magic2.
		/// </summary>
		Dictionary<long, Dictionary<MagicNumber, RepMetier.TClassTable>> _DicLigneMagCrit = new Dictionary<long, Dictionary<MagicNumber, RepMetier.TClassTable>>();
		/// <summary>
		/// Filled once in the constructor with every row of the magasin table. Add throws on a
		/// repeated no_magasin, so store numbers must be unique there.
		/// </summary>
		Dictionary<long, CMagasin> _DicMag = new Dictionary<long, CMagasin>();
		/// <summary>
		/// Les taxes de tous les groupes de taxes, pour charger rapidement la fiche Mouvement.
		/// </summary> 
		Dictionary<long, MetierGroupeTaxe> _DicMetierGroupeTaxe = new Dictionary<long, MetierGroupeTaxe>();
		
		#endregion

		/// <summary>
		/// Only TypeEntrer.Cde selects the order tables (entcde, ligcde, detcde). Every other type,
		/// reception included, selects the movement tables.
		/// </summary>
		private string EntTable { get { return _TypeEntrer == TypeEntrer.Cde ? "entcde" : "entmvt"; } }
		private string LigTable { get { return _TypeEntrer == TypeEntrer.Cde ? "ligcde" : "ligmvt"; } }
		private string DetTable { get { return _TypeEntrer == TypeEntrer.Cde ? "detcde" : "detmvt"; } }
		/// <summary>
		/// This is a column name in the detail rows, not a table, and it is used as the key in
		/// det[QteTable]: qt_cde for orders, qt_liv for movements.
		/// </summary>
		private string QteTable { get { return _TypeEntrer == TypeEntrer.Cde ? "qt_cde" : "qt_liv"; } }
		private string TypeText { get { return _TypeEntrer == TypeEntrer.Cde ? "cde" : "mvt"; } }
		/// <summary>
		/// Copies each header's own key into its clone column. Only Cde and Reception are handled;
		/// any other type returns without touching the headers.
		/// </summary>
		private void SetNoLien()
		{
			switch (_TypeEntrer)
			{
				case TypeEntrer.Cde:
					foreach(RepMetier.TClassTable item in _Entete)
						item["no_entcdeclone"] = item["no_entcde"];
					break;
				case TypeEntrer.Reception:
					foreach(RepMetier.TClassTable item in _Entete)
						item["no_entmvtclone"] = item["no_entmvt"];
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Permet de récupérer le type de l'entrer.
		/// </summary>
		private TypeEntrer TEntrer { get { return _TypeEntrer; } }

        #region Gestion Autocloud

        /// <summary>
        /// Static, so its two slots are shared by every instance in the process.
        /// </summary>
        private static System.Threading.SemaphoreSlim Semaphore = new System.Threading.SemaphoreSlim(2);
        private static object _lockobjet = new object();
        private static long? _keytlr = null;
        private static object o = new object();

        #endregion Gestion Autocloud

        #region Constructeurs
        /// <summary>
        /// _TypeEntrer must be assigned before anything builds _Entete, because NewClass chooses
        /// the header template from it, and the table-name properties read it too.
        /// </summary>
        private MetierEntrer(ContexteMetier ContexteMetier, TypeEntrer TypeEntrer, IParamsValues UserParams) : base(false)
		{
			_TypeEntrer = TypeEntrer;
			_UserParams = UserParams;
			_ContexteMetier = ContexteMetier;
            NewMetier();
			TransactionClient = true;
            RepPriorities = RepCommon.Constantes.RepPriorities.UTLR;
            VieProduit = new MetierModele.VieProduit(MetierModele.ModeleSuivi.VieTotal, new List<MetierModele.InfoVieProduit>());
			
			#region Cache
			// Caches each store's enpvht flag and country. GetBoolean and GetInt64 throw on
			// DBNull, so these columns must be non-null in every row.
			ContexteMetier.SQLReader("SELECT no_magasin, enpvht,no_pays  FROM magasin", delegate(SQLReaderResult data)
			{
				CMagasin itemm = new CMagasin();
				itemm.no_magasin = data.DataReader.GetInt64(0);
				itemm.enpvht = data.DataReader.GetBoolean(1);
                itemm.no_pays = data.DataReader.GetInt64(2);
				_DicMag.Add(itemm.no_magasin, itemm);
			});
			// Every tax group is loaded up front, keyed by its number, and the key is passed to
			// LoadFromGroupeTaxe as a string.
			foreach (long key in ContexteMetier.SqlList<long>("SELECT no_groupe_taxe FROM groupe_taxe"))
			{
				_DicMetierGroupeTaxe.Add(key, MetierGroupeTaxe.LoadFromGroupeTaxe(ContexteMetier, key.ToString()));
			}
			#endregion

			// Runs after each load and turns header values into fields. The order of the steps
			// below decides which header those values come from.
			EvApresLoad += delegate(Object sender, ContexteMetierForLoadEventArgs e)
			{
				// Add throws if two headers share a store. NewClass clears this dictionary, so a
				// reload starts from an empty index.
				foreach (RepMetier.TClassTable tc in _Entete)
				{
					_DicEntMagasin.Add((long)tc["no_magasin"], tc);
				}

				// Headers are read in order, and each one overwrites all the fields. The loop
				// stops at the first header whose annulation is null or false. For example, with A
				// cancelled and B active, A's values are written and then replaced by B's. If
				// every header is cancelled, the fields keep the last header's values.
				bool DateEnt = false;
				foreach (RepMetier.TClassTable item in _Entete)
				{
					_No_Entech = (long?)item["no_entch"];
					_No_Collection = ((long)item["no_collection"]);
					_Libelle = (string)item["libelle"];
					_Memo = (item["memo"] != null) ? (string)item["memo"] : "";
					_Tag = (string)item["tag"];
					_No_Lien = (long?)item["no_entcdelien"];
					_TagMeta = (string)item["tagmeta"];
                    if (item["annulation"] == null || !(bool)item["annulation"])
                    {
                        DateEnt = true;
                        _DateEnt = (DateTime)item["date_ent"];
                    }
					
					_No_Collection = ((long)item["no_collection"]);
					_No_Double_Monnaie = (long?)item["no_double_monnaie"];
					_No_Fournisseur = (long?)item["no_fournisseur"];
					_Multi = (bool)item["multi"];
					_Parite = (decimal)item["parite"];
					_Frais = (decimal)item["frais"];
					_Coef_Pa = (decimal)item["coef_pa"];
					_Flag_Type = Convert.ToInt32(item["flag_type"]);
					_flag = Convert.ToInt32(item["flag"]);

					if (DateEnt)
						break;
				}
				// When every header is cancelled, the date alone falls back to the first header's
				// date_ent.
				if (!DateEnt)
				{
					foreach (RepMetier.TClassTable item in _Entete)
					{
						_DateEnt = (DateTime)item["date_ent"];
						break;
					}
				}
			};
			// Runs before saving. It orders the headers, fills defaults, stamps the lines, and
			// removes detail and line rows that carry nothing to save.
			EvAvantSauvegarde += delegate(Object sender, ContexteMetierEventArgs e)
			{
				// Remettre l'ordre de toutes les montées de magasins.
				Dictionary<long, int> dicmag = e.ContexteMetier.SqlMap<long, int>(
					string.Format("SELECT no_magasin, code_magasin FROM magasin WHERE no_magasin IN({0})", RepCommon.StringSQL.GenerationIN(Magasins())));

				// Headers are ordered by code_magasin. For example, stores with codes 3 and 1 put
				// the code-1 header first. A header whose store was not returned by the query
				// makes the lookup throw.
				_Entete.Sort(delegate(RepMetier.TClassTable x, RepMetier.TClassTable y)
				{
					return dicmag[(long)x["no_magasin"]].CompareTo(dicmag[(long)y["no_magasin"]]);
				});


				// When no collection is set, one is taken from MetierCollection.AutoCollection.
				if (GetAllNoCollection() == null)
				{
					SetAllNoCollection(norteRo.Metier.BaseSetup.MetierCollection.AutoCollection(e.ContexteMetier));
				}

				// When the supplier is affiliated, all four purchase price columns of every detail
				// are set to zero further down.
				bool affiliation = false;
				if (GetAllNoFournisseur() != null)
				{
					affiliation = (bool)e.ContexteMetier.SQLReader(string.Format("SELECT affiliation FROM fournisseur WHERE no_fournisseur = {0}", GetAllNoFournisseur()));
				}

				bool SurcouchageStock = false;
				bool Sortie = false;
				bool Entree = false;
				bool Transfert = false;
				// Stock overlay applies only to receptions whose flag type sorts at or above
				// StockEntre. StockTransfert sets both Entree and Transfert. Any other type in
				// that range sets SurcouchageStock while leaving all three flags false.
				if (_TypeEntrer == TypeEntrer.Reception && GetAllMvtFlagType() >= TypeMvt.StockEntre)
				{
					SurcouchageStock = true;
					Sortie = GetAllMvtFlagType() == TypeMvt.StockSortie;
					Entree = GetAllMvtFlagType() == TypeMvt.StockEntre || GetAllMvtFlagType() == TypeMvt.StockTransfert;
					Transfert = GetAllMvtFlagType() == TypeMvt.StockTransfert;
				}

                // A profile number that does not parse falls back to 16384. Its no_rev_user is
                // then stamped on every line.
                long NoProfil;
                if (!long.TryParse(e.ContexteMetier.UserParams.No_Profil, out NoProfil))
                    NoProfil = 16384;
                Int64 NoUserRev = Convert.ToInt64(e.ContexteMetier.SQLReader($"SELECT no_rev_user FROM profil WHERE no_profil = {NoProfil}"));

                // Nettoyage des Null et mettre la date de mouvement dans la ligne si elle est nulle.
                List<RepMetier.TClassTable> TListClass2Clean = new List<RepMetier.TClassTable>();
				foreach (RepMetier.TClassTable ent in _Entete)
				{
					foreach (RepMetier.TClassTable lig in ent.GetTables(LigTable))
					{
						if (lig["date_liv"] == null)
							lig["date_liv"] = ent["date_ent"];

                        lig["heureutc"] = DateTime.UtcNow;
                        lig["no_rev_profil"] = NoUserRev;

                        // Lines without a critmod object are stamped but never pruned.
                        MetierModele.CritMod critmod = ((MetierModele.CritMod)lig["metiermodele.critmod"]);
						if (critmod != null)
						{
							bool found = false;
							int compencritpasbase = 0;
							int nbcouleur = 0;
							int nbgencod = 0;
							// For an exit, nbgencod counts the model's barcodes. When there are
							// none, it becomes 1 as soon as any detail has a non-zero quantity, so
							// it acts as a flag rather than a true count.
							if (Sortie)
							{
								if (this.MetierModele.MetierGencod != null)
								{
									nbgencod += this.MetierModele.MetierGencod.NbGencod(critmod);
								}

								if (nbgencod == 0)
								{
									foreach (RepMetier.TClassTable detmvt in lig.GetTables(DetTable))
									{
										if (detmvt[QteTable] != null && Convert.ToInt32(detmvt[QteTable]) != 0)
										{
											nbgencod++;
											break;
										}
									}
								}
							}

							foreach (RepMetier.TClassTable det in lig.GetTables(DetTable))
							{
								// Despite its name, qtepositif tests price: it is true when pv or
								// pvht is above zero. On an exit, a detail without a positive
								// price has its quantity cleared, so it enters the empty-quantity
								// branch below.
								bool qtepositif = (det["pv"] != null && (decimal)det["pv"] > 0) || (det["pvht"] != null && (decimal)det["pvht"] > 0);
								if (!qtepositif && Sortie)
								{
									det[QteTable] = null;
								}
								// Only details with a null or zero quantity whose IsPrimaryKey is
								// false reach the pruning branches. The else branch keeps the
								// detail and counts it.
								if ((det[QteTable] == null || Convert.ToInt32(det[QteTable]) == 0) && !det.IsPrimaryKey)
								{
									if (SurcouchageStock)
									{
										RepMetier.TClassTable detart = det.GetTable("article");
										// On an exit, the detail alone is dropped, and the article
										// is kept, when the article row has IsPrimaryKey set. For
										// a non-pm model, critmod must have it set as well.
										if (Sortie && ((!critmod.Pm && critmod.IsPrimaryKey && detart.IsPrimaryKey) || (critmod.Pm && detart.IsPrimaryKey)))
										{
											TListClass2Clean.Add(det);
										}
										else if (!detart.IsPrimaryKey && ((!((Sortie || Entree) && nbcouleur == 0 && qtepositif) && nbgencod == 0) ||
											(Sortie && !qtepositif) || (Sortie && nbgencod != 0 && this.MetierModele.MetierGencod.isGencod(critmod, (long?)detart["no_libtaille"]) == null)))
										{
											critmod.DeleteArticle(detart);
											TListClass2Clean.Add(det);
										}
										else if (Entree)
										{
											// On an entry, the detail is kept only if its size
											// exists among critmod's articles and a price differs,
											// or if ForceCreatePrix is set. Otherwise it is
											// dropped, along with its article when that article
											// lacks IsPrimaryKey.
											long notaille = (long)detart["no_libtaille"];
											bool foundart = false;
											foreach (RepMetier.TClassTable article in critmod._CritMod.GetTables("article"))
											{
												if ((long)article["no_libtaille"] == notaille)
												{
													foundart = true;
													break;
												}
											}
											// && binds before ||, so diff is true in three cases:
											// pv differs from pva while pvht is 0; pvht differs
											// from pvaht while pv is 0; or pa_hc differs. For
											// example, pv 10 against pva 12 with pvht 0 gives
											// true. Convert.ToDecimal turns a null price into 0.
											bool diff = det["pv"] != null && !(det["pv"]).Equals(detart["pva"]) && Convert.ToDecimal(det["pvht"]) == 0 || det["pvht"] != null && !(det["pvht"]).Equals(detart["pvaht"]) && Convert.ToDecimal(det["pv"]) == 0 || det["pa_hc"] != null && !(det["pa_hc"]).Equals(detart["pa_hc"]);
											if (Transfert)
											{
												diff |= det["pa"] != null && !(det["pa"]).Equals(detart["pa"]);
											}

											if (!ForceCreatePrix && (!foundart || !diff))
											{
												TListClass2Clean.Add(det);
												if (!detart.IsPrimaryKey)
													critmod.DeleteArticle(detart);
											}
											else
											{
												compencritpasbase++;
												found = true;
											}
										}
										else
										{
											// The detail is kept with its quantity forced to 0.
											// The non-short-circuit | evaluates both operands, and
											// both are plain reads.
											if (!critmod.Pm)
												nbcouleur++;
											if (det[QteTable] == null | Sortie)
												det[QteTable] = 0;
											found = true;
											if (qtepositif)
												compencritpasbase++;
										}
									}
									else
									{
										TListClass2Clean.Add(det);
										RepMetier.TClassTable detart = det.GetTable("article");
										if (!detart.IsPrimaryKey)
											critmod.DeleteArticle(detart);
									}
								}
								else
								{
									// On an exit, the quantity is zeroed before it is added, so
									// only a positive price can raise the counter. Otherwise
									// absolute quantities add up: -3 and 2 give 5.
									if (!critmod.Pm)
										nbcouleur++;
									if (Sortie)
										det[QteTable] = 0;
									compencritpasbase = compencritpasbase + Math.Abs(Convert.ToInt32(det[QteTable]));
									if (((Sortie || Entree) && qtepositif))
									{
										compencritpasbase++;
									}
									found = true;
								}
								if (affiliation)
								{
									det["pa_hc"] = 0M;
									det["pa"] = 0M;
									det["pa_hc2"] = 0M;
									det["pa2"] = 0M;
								}
							}
							// A line left with no kept detail is dropped unless it has
							// IsPrimaryKey set.
							if (!found && !lig.IsPrimaryKey)
							{
								TListClass2Clean.Add(lig);
							}
							// Any counted quantity or priced detail un-cancels the line.
							if (compencritpasbase > 0)
							{
								lig["annulation"] = false;
							}
						}
					}
				}
				// Supprimer ensuite de la liste.
				foreach (RepMetier.TClassTable item in TListClass2Clean)
				{
					item.Delete();
				}
			};

			// Runs inside the save transaction. A modified model is saved in full. Otherwise only
			// its barcodes are saved, and only when their checks return no error codes.
			EvAvantSauvegardeBlock += delegate(Object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
			{
				if (this.MetierModele != null)
				{
					if (this.MetierModele.IsModification())
					{
						this.MetierModele.Sauvegarde(e.ContexteMetier, true);

					}
					else
					{
						if (this.MetierModele.MetierGencod != null && this.MetierModele.MetierGencod.ListCheckData(e.ContexteMetier).Count == 0)
						{
							this.MetierModele.MetierGencod.Sauvegarde(e.ContexteMetier, true);
						}
					}
				}
			};
		}

        #endregion Constructeurs

		/// <summary>
		/// Builds a reception from the ent{type}bar row numbered NoEntBar. The type reccde reads
		/// entrecbar. The four handled types are reccde, rec, mvt and prix; mvt and prix select a
		/// constant coefficient of 1.
		/// </summary>
		private static MetierEntrer addenteteMAJBar(string Type, ContexteMetier ContexteMetier, long NoEntBar, long? No_Fournisseur, string allMagasin)
		{
			string TypeBar = Type;
			List<long> allmag = null;
			StringBuilder sql = new StringBuilder();
			sql.Append("SELECT e.date AS e_date, e.no_magasin AS e_no_magasin, e.no_collection AS e_no_collection, ");
			sql.Append("e.libelle AS e_libelle, e.flag AS e_flag, ");
			switch (Type)
			{
				case "reccde":
					sql.Append("e.coef_pa AS e_coef_pa  ");
					TypeBar = "rec";
					break;
				case "rec":
					sql.Append("e.coef_pa AS e_coef_pa  ");
					break;
				case "mvt":
					sql.Append("1 AS e_coef_pa  ");
					break;
				case "prix":
					// For prix, allMagasin is a query whose long results are the stores to use
					// when the bar header has no store.
					allmag = ContexteMetier.SqlList<long>(allMagasin);
					sql.Append("1 AS e_coef_pa ");
					break;
			}
			sql.AppendFormat("FROM ent{0}bar AS e LEFT JOIN magasin AS m ON (e.no_magasin = m.no_magasin) ", TypeBar);
			sql.AppendFormat("WHERE e.no_ent{0}bar = {1}", TypeBar, NoEntBar);

			MetierEntrer metierentrer = CreateReception(ContexteMetier);
			// Runs once per returned row. Each row adds its headers and then resets the values
			// shared by all headers, so the last row's label and date win.
			ContexteMetier.SQLReader(sql.ToString(), delegate(SQLReaderResult data)
			{
				string libelle = data.DataReader.GetString(data.DataReader.GetOrdinal("e_libelle"));
				metierentrer.SetAllLibelle(libelle);
				int flag = data.DataReader.GetInt32(data.DataReader.GetOrdinal("e_flag"));
				switch (Type)
				{
					case "reccde":
						metierentrer.AddEntete(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin")), null);
						metierentrer.SetAllFlagType(TypeMvt.Reception);
						metierentrer.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
						if (No_Fournisseur.HasValue)
							ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
						break;
					case "rec":
						metierentrer.AddEntete(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin")), null);
						// Flag 259 makes a stock return with coefficient 1 and no supplier, and it
						// is always logged. Any other flag makes a supplier reception, logged only
						// when a supplier is given.
						if (flag == 259)
						{
							metierentrer.SetAllFlagType(TypeMvt.StockRetour);
							metierentrer.SetAllCoefPa(Decimal.One);
							metierentrer.SetAllNoFournisseur(null);
							ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
						}
						else
						{
							metierentrer.SetAllFlagType(TypeMvt.Reception);
							metierentrer.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
							metierentrer.SetAllNoFournisseur(No_Fournisseur);
							if (No_Fournisseur.HasValue)
								ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
						}
						break;
					case "mvt":
						metierentrer.AddEntete(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin")), null);
						// Flag 0 is an entry and flag 2 is an exit; any other value is treated as
						// a transfer without supplier.
						switch (flag)
						{
							case 0:
								metierentrer.SetAllFlagType(TypeMvt.MvtEntree);
								metierentrer.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
								metierentrer.SetAllNoFournisseur(No_Fournisseur);
								if (No_Fournisseur.HasValue)
									ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
								break;
							case 2:
								metierentrer.SetAllFlagType(TypeMvt.MvtSortie);
								metierentrer.SetAllCoefPa(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("e_coef_pa")));
								metierentrer.SetAllNoFournisseur(No_Fournisseur);
								if (No_Fournisseur.HasValue)
									ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
								break;
							default:
								metierentrer.SetAllFlagType(TypeMvt.Transfert);
								metierentrer.SetAllCoefPa(Decimal.One);
								metierentrer.SetAllNoFournisseur(null);
								ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
								break;
						}
						break;
					case "prix":
						long? nomagasin = null;
						if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("e_no_magasin")))
							nomagasin = data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_magasin"));
						if (nomagasin.HasValue)
						{
							metierentrer.AddEntete(nomagasin.Value, null);
						}
						else
						{
							// A prix header with no store adds one header per store from
							// allMagasin.
							foreach (long mag in allmag)
								metierentrer.AddEntete(mag, null);
						}
						metierentrer.SetAllFlagType(TypeMvt.StockEntre);
						metierentrer.SetAllCoefPa(Decimal.One);
						metierentrer.SetAllNoFournisseur(null);
						ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", libelle));
						break;
				}
				metierentrer.SetAllDateEnt(data.DataReader.GetDateTime(data.DataReader.GetOrdinal("e_date")));
				// A missing collection falls back to the user's CollectionDefaut setting. When
				// that setting is empty, 16384 is used instead.
				if (data.DataReader.IsDBNull(data.DataReader.GetOrdinal("e_no_collection")))
				{
					if (ContexteMetier.UserParams.LocalComportement.CollectionDefaut == "")
						metierentrer.SetAllNoCollection(16384L);
					else
						metierentrer.SetAllNoCollection(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.CollectionDefaut));
				}
				else
				{
					metierentrer.SetAllNoCollection(data.DataReader.GetInt64(data.DataReader.GetOrdinal("e_no_collection")));
				}
				metierentrer.SetAllNoDoubleMonnaie(null);
				metierentrer.SetAllFlagMaj(OpMaj.Tout);
			});
			return metierentrer;
		}

        #region Fonctions superieurs
		/// <summary>
		/// Clears the store index so the after-load handler can refill it. Unlike the table-name
		/// properties, this tests the Cde bit with a mask instead of equality.
		/// </summary>
		protected override RepMetier.TClassTable[] NewClass(RepMetier.TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_DicEntMagasin.Clear();
			if ((_TypeEntrer & TypeEntrer.Cde) == TypeEntrer.Cde)
			{
				_Entete = new RepMetier.TClassTables(Parent, new Ref_EntCde(), ContexteCMetier);
			}
			else
			{
				_Entete = new RepMetier.TClassTables(Parent, new Ref_EntMvt(), ContexteCMetier);
			}
			return new TClassTable[] { _Entete };

		}
		#endregion

		#region Fonctions Update/Insert

		/// <summary>
		/// Returns an empty list, so this class adds no validation codes of its own.
		/// </summary>
		[ErreurAttribut("1 : ")]
		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> errs = new List<int>();
			return errs;
		}
		#endregion

		#region IOptionOArondi Members

		/// <summary>
		/// Permet de récupérer les paramètres d'arrondi en offline.
		/// </summary>
		public TypeParametre.Arrondi GetArrondi()
		{
			return _UserParams.LocalComportement.Arrondi;
		}

		/// <summary>
		/// Permet de récupérer les paramètres d'arrondi en offline.
		/// </summary>
		public TypeParametre.Arrondi GetArrondiSolde()
		{
			// The solde rounding is read from ParamsArrondi once and then served from _Arrondi.
			// GetArrondi, by contrast, reads LocalComportement on every call.
			if (_Arrondi == null)
			{
                _Arrondi = (TypeParametre.Arrondi)_UserParams.GetValue("ParamsArrondi");
			}
			return _Arrondi;
		}

		/// <summary>
		/// Permet de mettre à jour les paramètres d'arrondi.
		/// </summary>
		/// <param name="Arrondi"></param>
		public void SetArrondi(TypeParametre.Arrondi Arrondi)
		{
		}

		#endregion

		#region Contexte

		/// <summary>
		/// Permet d'avoir le MagicField de lien entre VentesEnteteXX.No_EntXX = NoEntXXLigne pour les lignes de XX
		/// </summary>
		/// <returns></returns>
		internal MagicField RetourneLienEnter()
		{
			// Returns the key field of the first header only, or null when there is no header.
			// GetEnteteMagic works the same way.
			foreach (RepMetier.TClassTable item in _Entete)
			{
				return item.GetMagicField("no_ent" + TypeText);
			}
			return null;
		}
		private static List<TypeMvt> GetClonableBouillonsMvt()
		{
			return new List<TypeMvt>() { TypeMvt.MvtTellierTransfertOF, TypeMvt.MvtFabricationOF, TypeMvt.StockInventaireBouillon, TypeMvt.StockBouillon, TypeMvt.StockEnCoursTransfoOF, TypeMvt.StockEnCoursTransfoOFInventaire, TypeMvt.MvtTellierStockOFPrevisionnel, TypeMvt.OFCreationOuModif, TypeMvt.TransfertStockOFTransfo };
		}

		private static List<TypeCde> GetClonableBouillonsCde()
		{
			return new List<TypeCde> { TypeCde.CdeOFPhasePurification, TypeCde.CdeOFPhaseContenance, TypeCde.CdeOFCreationOuModif };
		}

		/// <summary>
		/// Collects the names of both bouillon lists, movements first, and passes them to
		/// StringSQL.GenerationINCote.
		/// </summary>
		public static String ClonableBouillonsListe()
		{
			List<String> RetourListe = new List<string>();
			foreach (var item in _ListeCLoneBouillonMvt)
			{
				RetourListe.Add(item.ToString());
			}
			foreach (var item in _ListeCLoneBouillonCde)
			{
				RetourListe.Add(item.ToString());
			}
			return StringSQL.GenerationINCote(RetourListe);
		}

		static private List<TypeCde> GetClonableCde()
		{
			return new List<TypeCde>() { TypeCde.CdeOFCreationOuModif, TypeCde.CdeOFPhaseContenance, TypeCde.CdeOFPhasePurification };
		}

		// Les fiches Bouillons ne sont pas Clonables dans la fiche Standard
		static private List<TypeMvt> GetClonableMvt()
		{
			return new List<TypeMvt>() { TypeMvt.MvtFabricationOF, TypeMvt.StockInventaireBouillon, TypeMvt.StockBouillon, TypeMvt.OFCreationOuModif, TypeMvt.TransfertStockOFTransfo };
		}

		private static List<TypeCde> _ListeCLoneBouillonCde = GetClonableBouillonsCde();
		private static List<TypeMvt> _ListeCLoneBouillonMvt = GetClonableBouillonsMvt();

		/// <summary>
		/// Orders are judged by their order flag type and every other type by its movement flag
		/// type. A listed type returns false.
		/// </summary>
		public bool IsClonableBouillons()
		{
			if (_TypeEntrer == TypeEntrer.Cde)
			{
				TypeCde TC = this.GetAllCdeFlagType();
				if (_ListeCLoneBouillonCde.Contains(TC))
					return false;
				return true;
			}
			else
			{
				TypeMvt TM = this.GetAllMvtFlagType();
				if (_ListeCLoneBouillonMvt.Contains(TM))
					return false;
				return true;
			}
		}

		static private List<TypeCde> _ListeCloneCde = GetClonableCde();
		static private List<TypeMvt> _ListeCloneMvt = GetClonableMvt();

		/// <summary>
		/// Same as ClonableBouillonsListe, using the smaller clone lists.
		/// </summary>
		public static String ClonableListe()
		{
			List<String> RetourListe = new List<string>();
			foreach (var item in _ListeCloneMvt)
			{
				RetourListe.Add(item.ToString());
			}
			foreach (var item in _ListeCloneCde)
			{
				RetourListe.Add(item.ToString());
			}
			return StringSQL.GenerationINCote(RetourListe);
		}

		/// <summary>
		/// Same test as IsClonableBouillons against _ListeCloneCde and _ListeCloneMvt. A listed
		/// type returns false.
		/// </summary>
		public bool IsClonable()
		{
			if (_TypeEntrer == TypeEntrer.Cde)
			{
				TypeCde TC = this.GetAllCdeFlagType();
				if (_ListeCloneCde.Contains(TC))
					return false;
				return true;
			}
			else
			{
				TypeMvt TM = this.GetAllMvtFlagType();
				if (_ListeCloneMvt.Contains(TM))
					return false;
				return true;
			}
		}

		/// <summary>
		/// Le magicfield de la table entXX.
		/// </summary>
		/// <returns></returns>
		public MagicField GetEnteteMagic()
		{
			foreach (RepMetier.TClassTable item in _Entete)
			{
				return item.GetMagicField("no_ent" + TypeText);
			}
			return null;
		}

		#endregion

		#region VieProduit
		public MetierModele.VieProduit VieProduit { get; internal set; }

		/// <summary>
		/// Permet de recharger les infos de Vie produit selon la date et magasins passés en paramètres.
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="ModeleSuivi"></param>
		/// <param name="DateRef"></param>
		public void ReLoadVieProduit(ContexteMetier ContexteMetier, MetierModele.ModeleSuivi ModeleSuivi, DateTime? DateRef = null)
		{
			// Without a model, the result is reset to an empty VieCollection list. The
			// constructor, by contrast, starts with an empty VieTotal list.
			if (_MetierModele != null)
				VieProduit = MetierModele.CalCulVieProduit(ContexteMetier, ModeleSuivi, _MetierModele.GetNoCritMods(), Magasins(), DateRef);
			else
				VieProduit = new MetierModele.VieProduit(MetierModele.ModeleSuivi.VieCollection, new List<MetierModele.InfoVieProduit>());
		}
		#endregion

		/// <summary>
		/// Permet de supprimer une fiche sans faire d'enrengistrement dans sys_delete.
		/// </summary>
		public static void MasseDelete(ContexteMetier ContexteMetier, string type, long no)
		{
			// Nothing is deleted when IsDeleteMasseSQL refuses. Otherwise lines are removed before
			// their header, in one transaction. For example, type mvt and number 42 delete the
			// ligmvt rows with no_entmvt = 42 and then entmvt 42. Any failure rolls back and
			// rethrows.
			string ent = "ent" + type;
			if (!IsDeleteMasseSQL(ContexteMetier, ent, no))
			{
				return;
			}
			ContexteMetier.Transaction(true);
			try
			{
				DeleteMasseSQL(ContexteMetier, string.Format("SELECT no_lig{0} FROM lig{0} WHERE no_ent{0} = {1}", type, no), "lig" + type, 10);
				DeleteMasseSQL(ContexteMetier, ent, no);
				ContexteMetier.Commit();
			}
			catch (Exception ex)
			{
				ContexteMetier.RollBack();
				throw (ex);
			}
		}
	}
}
