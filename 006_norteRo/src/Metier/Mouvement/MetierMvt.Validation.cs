/*
 * Validates a movement voucher held in _MvtEnt and manages the purchase orders linked to it.
 * SetValideMvt first gives optional automatic tags to store-movement rows, then picks a transfer,
 * internal-order or sale routine from the voucher's configured type. Each routine holds MutexRead
 * and runs inside a transaction. It stamps created mvtmagasin rows with the validation date, UTC
 * time and the validating profile's revision user. It builds an Instructions entry per store
 * number, recalculates prices, saves those entries in blocks, and for transfers and internal
 * orders writes MetierTask records before committing. The order methods keep _DicCde in step with
 * the mvtcde rows and set the voucher's supplier only when all linked orders share one.
 */
using RepGestionSQL;
using TemplateObjet;
using System.Collections.Generic;
using LoadResources;
using RepMetier;
using System.Linq;
using TemplateObjet.SystemCaches;
using Newtonsoft.Json.Linq;

namespace norteRo.Metier.Mouvement
{
	using RepGestionBase;
	using RepGestionBase.Replication;
	using RepCommon;
	using static RepCommon.Constantes;
	using System.Data.SqlTypes;
	using System;
	using System.Threading;

	public partial class MetierMvt : RepMetier.CMetier, IOptionOArondi
	{
		/// <summary>
		/// Valide le bon.
		/// </summary>
		/// <param name="NoBarreEnt">entête du code barre</param>
		public string SetValideMvt(ContexteMetier ContexteMetier, long? NoBarreEnt = null, bool conserverprix = false)
		{
			// Autotag
			bool isAutotagEnabled = false;
			{
				var withBlock = ContexteMetier;
				isAutotagEnabled = withBlock.UserParams.GetBool("OptionsTransfertsAutoTagDemandeDeTransfert");
			}
			// Automatic tagging applies only to internal orders, stock receptions and stock
			// emissions; for any other configured type the user option is ignored.
			if (this._TypeRealMvtConfiguration != TypeRealMvt.CommandeInterne && this._TypeRealMvtConfiguration != TypeRealMvt.ReceptionStock && this._TypeRealMvtConfiguration != TypeRealMvt.EmissionStock)
				isAutotagEnabled = false;

			// Autotag - recuperation des tags
			if (isAutotagEnabled) 
			{
				// Locking autoTag serialises both refilling that list and taking entries from its
				// front, so two validations working on the same list object cannot take the same
				// head entry.
				lock (autoTag) 
				{
					// Maps a route key "from-to" to the tag it received, so every row of one route
					// in this voucher gets the same tag. Two rows from store 3 to store 7 share
					// one tag, and a row from 3 to 9 takes the next one.
					Dictionary<string, string> DicAutoTag = new Dictionary<string, string>();
					// Only displayed rows are examined; rows in annulation are skipped by the next
					// test and keep their tag.
					foreach (TClassTable mvtmagasinL in this._MvtEnt.GetTables("mvtmagasin").A_Afficher) 
					{
						// On ne traite que les mouvements sans tag, "supprimés" ou de sous-type 0xFFFF
						if (!(mvtmagasinL["tag"] == null || (string)mvtmagasinL["tag"] == "" || mvtmagasinL.A_Supprimer || ((int)mvtmagasinL["soustype"] & 0xFFFF) == 0xFFFF))
							continue;

						// Si on est en annulation, on ne veut pas de nouveau tag (on reprendre le tag de l'annulation)
						if (!((bool?)mvtmagasinL["annulation"]).GetValueOrDefault())
						{

							// Tag Aléatoire => affectation du tag généré à l'édition
							if (autoTag.Count == 0) {
								// Chargement de la liste des tags
								ContexteMetier.SQLReader("SELECT code FROM _view_code_guid ORDER BY no_code_guid", (data) => 
								{
									// Codes are trimmed of '*' at both ends. The list is reloaded
									// only when empty, in no_code_guid order, and that is the
									// order in which tags are handed out.
									string x = data.DataReader.GetString(0).Trim(new char[] { '*' });
									autoTag.Add(x);
								});
							}

							// Récupération des magasins
							string keyMag = "";
							// Both stores stay null when the row's type matches no case below, and
							// such a row is then never tagged.
							long? magEmetteur = null;
							long? magRecepteur = null; 

							// Receptions build their key with the linked store first. A reception
							// in store 7 linked to 3 gives "3-7", the same key as an emission from
							// 3 linked to 7, so both directions of one transfer share a tag.
							switch (GetMvtMagasinsTypeEnt(mvtmagasinL.MagicNumber)) {
								case TypeRealMvt.CommandeInterne:
								{
									magEmetteur = (long?)mvtmagasinL["no_magasin"];
									magRecepteur = (long?)mvtmagasinL["no_magasinlien"];
									keyMag = string.Format("{0}-{1}", mvtmagasinL["no_magasin"], mvtmagasinL["no_magasinlien"]);
									break;
								}
								case TypeRealMvt.ReceptionStock:
								{
									magEmetteur = (long?)mvtmagasinL["no_magasin"];
									magRecepteur = (long?)mvtmagasinL["no_magasinlien"];
									keyMag = string.Format("{0}-{1}", mvtmagasinL["no_magasinlien"], mvtmagasinL["no_magasin"]);
									break;
								}
								case TypeRealMvt.EmissionStock:
								{
									magEmetteur = (long?)mvtmagasinL["no_magasin"];
									magRecepteur = (long?)mvtmagasinL["no_magasinlien"];
									keyMag = string.Format("{0}-{1}", mvtmagasinL["no_magasin"], mvtmagasinL["no_magasinlien"]);
									break;
								}
							}

							// Verification des magasins 
							if (magEmetteur != null && ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(magEmetteur.Value, true).Code != 0) 
							{
								// A row is tagged only when the emitting store's cache entry has a
								// non-zero Code, and the receiving store is either absent or also
								// has a non-zero Code.
								if (magRecepteur == null || ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(magRecepteur.Value, true).Code != 0) 
								{
									// Utilisation du dictionnaire de suivi parcours->tag
									if (DicAutoTag.ContainsKey(keyMag)) {
										mvtmagasinL["tag"] = DicAutoTag[keyMag];
									} 
									else
									{
										// A new route takes the head of autoTag, records it for
										// later rows with the same key, and removes it so the next
										// new route gets the following code.
										mvtmagasinL["tag"] = autoTag[0];
										DicAutoTag.Add(keyMag, autoTag[0]);
										autoTag.RemoveAt(0);
									}
								}
							}
						}
					}
				}
			}

			// Stays empty unless the order-update branch below runs; this is the only value
			// SetValideMvt returns.
			var NoBonCommande = "";
			// Any configured type not listed here performs no update, and the method returns an
			// empty string.
			switch (this.GetMvtEntTypeEntConfiguration()) {
				case TypeRealMvt.EmissionStock:
				case TypeRealMvt.ReceptionStock:
					// For transfers, linked orders are updated first when that check holds, and
					// the transfer itself is always updated afterwards.
					if (IsRecCdeParTraLaVraix()) {
						NoBonCommande = MiseAJourDesCde(ContexteMetier);
					}
					_MiseAJourTransfert(ContexteMetier, conserverprix, NoBarreEnt: NoBarreEnt);
					break;
				case TypeRealMvt.CommandeInterne:
				case TypeRealMvt.Devis:
				case TypeRealMvt.CommmandeClient:
					this._MiseAJourCommandeInterne(ContexteMetier, conserverprix, NoBarreEnt);
					break;
				case TypeRealMvt.VenteClient:
					this._MiseAJourVente(ContexteMetier, conserverprix);
					break;
			}

			return NoBonCommande;
		}

		/// <summary>
		/// Prépare un réception / émission de stock
		/// </summary>
		private void _MiseAJourTransfert(ContexteMetier ContexteMetier, bool conserverprix, long? NoBarreEnt)
		{
			// MutexRead is held for the whole validation, including the commit done inside
			// __MiseAJourTransfert.
			Monitor.Enter(this.MutexRead);
			try {
				var MvtMagasins = this._MvtEnt.GetTables("mvtmagasin");
				ContexteMetier.ProgressTraitment.Stats.ClearSteps();
				ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de la validation du bon"), true));
				ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
				// Two progress steps are declared, pre-calculation and database save, and the
				// first one is sized by the number of mvtmagasin rows.
				ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, MvtMagasins.Count);
				// The inner method commits on its own; this level only rolls back. A cancellation
				// is rolled back and swallowed, so the caller returns normally, while any other
				// exception is rolled back and rethrown.
				this.BeginTransation(ContexteMetier, true, true);
				try {
					this.__MiseAJourTransfert(ContexteMetier, conserverprix, NoBarreEnt);
				} catch (CancelException) {
					this.RollBack();
				} catch {
					this.RollBack();
					throw;
				}
			} finally {
				// An exception raised while releasing the monitor is discarded, so it never
				// replaces one already leaving the try block.
				try {
					Monitor.Exit(this.MutexRead);
				} catch {}
			}
		}

		/// <summary>
		/// Processes only rows still marked Cree. Every such row is collected for the price
		/// recalculation and gets today's date, including TmpReception rows, which skip the rest of
		/// the loop body.
		/// </summary>
		private void __MiseAJourTransfert(ContexteMetier ContexteMetier, bool conserverprix, long? NoBarreEnt)
		{
			bool IsMvtDirect = default;
			var DicOperation = new Dictionary<long, Instructions>();
			var MvtMagasins = this._MvtEnt.GetTables("mvtmagasin");
			var touslesmvts = new List<TClassTable>();
			// When No_Profil does not parse as a number, profile 16384 is queried instead. The
			// single value returned becomes the revision user stamped on every updated row.
			var sql_profil = $"SELECT no_rev_user FROM profil WHERE no_profil = {( long.TryParse(ContexteMetier.UserParams.No_Profil, out long no_profil) ? no_profil : 16384 )}";
			var res_profil = ContexteMetier.SQLReader(sql_profil);
			long di_sql = Convert.ToInt64(res_profil); // l'utilisateur qui valide
			foreach (TClassTable MvtMagasin in MvtMagasins) {
				ContexteMetier.ProgressTraitment.CancelCheck();
				if ((OpMaj)MvtMagasin["maj"] == OpMaj.Cree) {
					touslesmvts.Add(MvtMagasin);
					MvtMagasin["datevalidation"] = DateTime.Now.Date;
					// The real movement type sits in the bits above the low 16 of the row's
					// sub-type.
					switch ((TypeRealMvt)((int)GetMvtMagasinsSousType(MvtMagasin.MagicNumber) >> 16)) {
						case TypeRealMvt.TmpReception: // receptioncdenonvalide
							{
								continue;
							}
						case TypeRealMvt.EmissionStock:
							{
								// Under either direct policy, an emission row that already has a
								// number is marked Modifiée and stamped, and its detail lines are
								// added to DicOperation. A transfer through a carrier leaves the
								// row untouched here.
								switch (this.GetMvtEntPolitiqueDeSaisie()) {
									case PolitiqueDeSaisie.TransfertDirectEmetteurControleRecepteur:
									case PolitiqueDeSaisie.TransfertDirect: // Création mouvement de Réception en même temps que le mouvement d'Emission
										{
											if (MvtMagasin["no_mvtmagasin"] != null) {
												MvtMagasin["maj"] = (int)OpMaj.Modifiée;
												MvtMagasin["heureutc"] = DateTime.UtcNow;
												MvtMagasin["no_rev_profil"] = di_sql;
												this._LectureMvtMagasinTraDirect(ContexteMetier, (long)MvtMagasin["no_mvtmagasin"], (long)MvtMagasin["no_magasin"], (long)MvtMagasin["no_magasinlien"], (TypeRealMvt)MvtMagasin["typeent"], DicOperation);
												IsMvtDirect = true;
											}

											break;
										}
									case PolitiqueDeSaisie.TransfertViaTransporteur: // Appel wizard pour création Réception --> ultérieurement
										{
											break;
										}
								}
								break;
							}
						case TypeRealMvt.ReceptionStock:
							{
								switch (this.GetMvtEntPolitiqueDeSaisie()) {
									// In this policy the emitting store already updated the
									// movement, so the reception is only marked Validée and
									// stamped, and no detail lines are read.
									case PolitiqueDeSaisie.TransfertDirectEmetteurControleRecepteur:
										{
											// C'est le magasin émetteur qui à mis à jour le mouvement
											MvtMagasin["maj"] = (int)OpMaj.Validée;
											MvtMagasin["heureutc"] = DateTime.UtcNow;
											MvtMagasin["no_rev_profil"] = di_sql;
											break;
										}
									// A direct reception reads its details like an emission but
									// does not set IsMvtDirect.
									case PolitiqueDeSaisie.TransfertDirect:
										{
											if (MvtMagasin["no_mvtmagasin"] != null) {
												MvtMagasin["maj"] = (int)OpMaj.Modifiée;
												MvtMagasin["heureutc"] = DateTime.UtcNow;
												MvtMagasin["no_rev_profil"] = di_sql;
												this._LectureMvtMagasinTraDirect(ContexteMetier, (long)MvtMagasin["no_mvtmagasin"], (long)MvtMagasin["no_magasin"], (long)MvtMagasin["no_magasinlien"], (TypeRealMvt)MvtMagasin["typeent"], DicOperation);
											}

											break;
										}
									case PolitiqueDeSaisie.TransfertViaTransporteur:
										{
											break;
										}
								}

								break;
							}
					}
				}
			}

			// Crée le mouvement s'il n'existe pas...
			this.BlockSauvegarde();
			// BlockSauvegarde is expected to give the voucher a number. If it did not, errors are
			// described and the exception makes the caller roll back and rethrow.
			if (!this.GetMvtEntNoMvtEnt().HasValue) {
				this.DescriptionErrors(ContexteMetier);
				throw new ArgumentException();
			}

			this._ReCalCulDesPrix(ContexteMetier, this.GetMvtEntNoMvtEnt().Value, DicOperation, touslesmvts, IsMvtDirect, conserverprix);
			// Each store's Instructions are saved with that store number as the only key element.
			foreach (var DicOp in DicOperation) {
				ContexteMetier.ProgressTraitment.CancelCheck();
				this.SauvegardeParBlock(30, DicOp.Value, new[] { DicOp.Key.ToString() }, default, default, false);
			}

			// Tasks are written before the commit, so a rollback from a failed commit follows
			// their creation.
			taskConstruction(ContexteMetier, MvtMagasins, NoBarreEnt);
			try {
				this.Commit();
			} catch (CancelException) {
				this.RollBack();
			} catch {
				this.RollBack();
				throw;
			}
		}

		/// <summary>
		/// Builds one MetierTask per numbered row, with its store, the current time and the barcode
		/// header. The type and label come from the row's real type and sub-type; other rows get no
		/// task and are skipped.
		/// </summary>
		private void taskConstruction(ContexteMetier ContexteMetier, TClassTables mvtmagasins, long? NoBarreEnt)
		{
			foreach (TClassTable mvtmagasin in mvtmagasins) {
				if ((mvtmagasin["no_mvtmagasin"]) != null) {
					TypeRealMvt typeTous = ((TypeRealMvt)((int)GetMvtMagasinsSousType(mvtmagasin.MagicNumber) >> 16));
					TypeUniversalMvt type = GetMvtMagasinsSousType(mvtmagasin.MagicNumber);
					var t = new MetierTask();
					t.NoMvtMagasin = (long?)mvtmagasin["no_mvtmagasin"];
					t.NoMagasin = (long)mvtmagasin["no_magasin"];
					t.DateModif = System.DateTime.Now;
					t.NoBarreEnt = NoBarreEnt;
					// The internet sale type is read from the parent voucher, not from the row.
					var typeVente = (TypeVenteInternet?)(int?)mvtmagasin.Parent["typeventeinternet"];
					if (typeTous == TypeRealMvt.CommandeInterne) {
						// These two sub-types are plain internal orders. Other internal-order
						// sub-types become transfer requests, or internet orders when the parent
						// has a selling member.
						if (type == TypeUniversalMvt.CommandInterne || type == TypeUniversalMvt.CommandInterneVte) {
							t.Typeent = MetierTask.TypeTask.commandeint;
							t.Libelle = ((string)mvtmagasin.Parent["libelle"] ?? "") != "" ? (string)mvtmagasin.Parent["libelle"] : "Commande interne";
						} else {
							t.Typeent = MetierTask.TypeTask.demandetrans;
							if (mvtmagasin.Parent["no_membrevte"] != null) {
								if (typeVente == TypeVenteInternet.ClickCollect) {
									t.Typeent = MetierTask.TypeTask.clickcollect;
								} else {
									t.Typeent = MetierTask.TypeTask.cdeinternet;
								}
								// The row's tagvte takes precedence for the label. Otherwise the
								// parent label is appended: with libelle "X" the label is "Vente
								// internet : X", and with an empty libelle it is just "Vente
								// internet".
								if (((string)mvtmagasin["tagvte"] ?? "") != "") {
									t.Libelle = "Vente internet : " + (string)mvtmagasin["tagvte"];
								} else {
									t.Libelle = "Vente internet" + (((string)mvtmagasin.Parent["libelle"] ?? "") != "" ? " : " + (string)mvtmagasin.Parent["libelle"] : "");
								}
							} else {
								t.Libelle = ((string)mvtmagasin.Parent["libelle"] ?? "") != "" ? (string)mvtmagasin.Parent["libelle"] : "Demande de transfert";
							}
						}
					} else if (typeTous == TypeRealMvt.EmissionStock) {
						// Si mvt de vente
						if (mvtmagasin.Parent["no_membrevte"] != null) {
							if (typeVente == TypeVenteInternet.ClickCollect) {
								t.Typeent = MetierTask.TypeTask.clickcollect;
							} else {
								t.Typeent = MetierTask.TypeTask.cdeinternet;
							}

							if (((string)mvtmagasin["tagvte"] ?? "") != "") {
								t.Libelle = "Vente internet : " + (string)mvtmagasin["tagvte"];
							} else {
								t.Libelle = "Vente internet" + (((string)mvtmagasin.Parent["libelle"] ?? "") != "" ? " : " + (string)mvtmagasin.Parent["libelle"] : "");
							}
						} else {
							continue;
						}
					} else {
						continue;
					}

					t.Sauvegarde(ContexteMetier);
				}
			}
		}

		/// <summary>
		/// Reads every detail line of one movement. For each line it adds the ordered quantity,
		/// keyed by the detail number, to the store's Instructions.
		/// </summary>
		private void _LectureMvtMagasinTraDirect(ContexteMetier ContexteMetier, long No_MvtMagasin, long No_Magasin, long No_MagasinLien, TypeRealMvt TypeRealMvt, Dictionary<long, Instructions> DicOperation)
		{
			// The WHERE clause on the line table keeps only details whose line belongs to this
			// movement.
			string sql = "SELECT d.no_mvtdet, d.qt_cde, a.no_libtaille, a.no_critmod " + "FROM mvtdet AS d " + "LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) " + "LEFT JOIN article AS a On(a.no_article = d.no_article) " + $"WHERE l.no_mvtmagasin = {No_MvtMagasin}";
			var RequeteSQL = new SQLDirectReader(ContexteMetier.Pool, sql);
			RequeteSQL.DatasTraitment += (Reader, SqlDataResult) =>
			{
				while (SqlDataResult.DataReader.Read()) {
					Reader.CancelCheck();
					// Called once per detail line; it only creates missing entries, so repeated
					// calls are harmless.
					this.CalculDictionnaire(DicOperation, No_Magasin, 0);
					var qt_cde = SqlDataResult.DataReader.GetInt32(1);
					this.AddOperationMajVente(No_Magasin, qt_cde, (Dictionary<long, Instructions>)DicOperation, SqlDataResult.DataReader.GetString(0));
				}
			};
			RequeteSQL.Execute(ContexteMetier.ProgressTraitment);
		}

		/// <summary>
		/// Ensures an Instructions entry exists for both keys. Callers pass 0 as the linked store,
		/// so store 12 yields entries 12 and 0, and both are saved later.
		/// </summary>
		private void CalculDictionnaire(Dictionary<long, Instructions> DicOperation, long No_Magasin, long No_MagasinLien)
		{
			if (!DicOperation.ContainsKey(No_Magasin))
				DicOperation.Add(No_Magasin, new Instructions());
			if (!DicOperation.ContainsKey(No_MagasinLien))
				DicOperation.Add(No_MagasinLien, new Instructions());
		}

		/// <summary>
		/// Prépare une commande interne, demande de transfert, ....
		/// </summary>
		private void _MiseAJourCommandeInterne(ContexteMetier ContexteMetier, bool conserverprix, long? NoBarreEnt)
		{
			// Unlike the transfer and sale routines, the transaction starts inside the lock and
			// the progress steps are declared after the rows are marked.
			lock (this.MutexRead) {
				this.BeginTransation(ContexteMetier, true, true);
				try {
					// No detail lines are read in this routine; before the save loop, only
					// _ReCalCulDesPrix receives this dictionary.
					var DicOperation = new Dictionary<long, Instructions>();
					// Il faut qu'on fasse des actions sur les mouvements 
					var MvtMagasins = this._MvtEnt.GetTables("mvtmagasin");
					var touslesmvts = new List<TClassTable>();
					var sql_profil = $"SELECT no_rev_user FROM profil WHERE no_profil = {( long.TryParse(ContexteMetier.UserParams.No_Profil, out long no_profil) ? no_profil : 16384 )}";
					var res_profil = ContexteMetier.SQLReader(sql_profil);
					long di_sql = Convert.ToInt64(res_profil); // l'utilisateur qui valide
					// Every created row, whatever its sub-type, is marked Modifiée and stamped
					// with the validation date, UTC time and validating user.
					foreach (TClassTable MvtMagasin in MvtMagasins) {
						if ((OpMaj)MvtMagasin["maj"] == OpMaj.Cree) {
							touslesmvts.Add(MvtMagasin);
							MvtMagasin["maj"] = (int)OpMaj.Modifiée;
							MvtMagasin["datevalidation"] = DateTime.Now.Date;
							MvtMagasin["heureutc"] = DateTime.UtcNow;
							MvtMagasin["no_rev_profil"] = di_sql;
						}
					}

					// Crée le mouvement s'il n'existe pas...
					ContexteMetier.ProgressTraitment.Stats.ClearSteps();
					ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de la validation du bon"), true));
					ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
					ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, MvtMagasins.Count);
					this.BlockSauvegarde();
					if (!this.GetMvtEntNoMvtEnt().HasValue) {
						this.DescriptionErrors(ContexteMetier);
						throw new ArgumentException();
					}

					this._ReCalCulDesPrix(ContexteMetier, this.GetMvtEntNoMvtEnt().Value, DicOperation, touslesmvts, false, conserverprix);
					foreach (var DicOp in DicOperation) {
						ContexteMetier.ProgressTraitment.CancelCheck();
						// The key's text is split on '-', which for a non-negative store number
						// such as 12 gives the single element "12".
						this.SauvegardeParBlock(30, DicOp.Value, DicOp.Key.ToString().Split('-'), default, default, false);
					}

					taskConstruction(ContexteMetier, MvtMagasins, NoBarreEnt);
					try {
						this.Commit();
					} catch (CancelException) {
						this.RollBack();
					} catch {
						this.RollBack();
						throw;
					}
				} catch (CancelException) {
					this.RollBack();
				} catch {
					this.RollBack();
					throw;
				}
			}
		}

		/// <summary>
		/// Same locking, progress and transaction pattern as the transfer routine, applied to
		/// sales.
		/// </summary>
		private void _MiseAJourVente(ContexteMetier ContexteMetier, bool conserverprix)
		{
			Monitor.Enter(this.MutexRead);
			try {
				var MvtMagasins = this._MvtEnt.GetTables("mvtmagasin");
				ContexteMetier.ProgressTraitment.Stats.ClearSteps();
				ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de la validation du bon"), true));
				ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
				ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, MvtMagasins.Count);
				this.BeginTransation(ContexteMetier, true, true);
				try {
					this.__MiseAJourVente(ContexteMetier, conserverprix);
				} catch (CancelException) {
					this.RollBack();
				} catch {
					this.RollBack();
					throw;
				}
			} finally {
				try {
					Monitor.Exit(this.MutexRead);
				} catch {}
			}
		}

		private void __MiseAJourVente(ContexteMetier ContexteMetier, bool conserverprix)
		{
			bool IsMvtDirect = default;
			var DicOperation = new Dictionary<long, Instructions>();
			var MvtMagasins = this._MvtEnt.GetTables("mvtmagasin");
			var touslesmvts = new List<TClassTable>();
			var sql_profil = $"SELECT no_rev_user FROM profil WHERE no_profil = {( long.TryParse(ContexteMetier.UserParams.No_Profil, out long no_profil) ? no_profil : 16384 )}";
			var res_profil = ContexteMetier.SQLReader(sql_profil);
			long di_sql = Convert.ToInt64(res_profil); // l'utilisateur qui valide
			foreach (TClassTable MvtMagasin in MvtMagasins) {
				ContexteMetier.ProgressTraitment.CancelCheck();
				if ((OpMaj)MvtMagasin["maj"] == OpMaj.Cree) {
					touslesmvts.Add(MvtMagasin);
					MvtMagasin["datevalidation"] = DateTime.Now.Date;
					// Only rows whose upper sub-type bits equal 0xc0 are marked Modifiée and have
					// their details read. Other created rows stay Cree and only join the price
					// recalculation.
					if ((((int)GetMvtMagasinsSousType(MvtMagasin.MagicNumber) >> 16)) == 0xc0) {
						MvtMagasin["maj"] = (int)OpMaj.Modifiée;
						MvtMagasin["heureutc"] = DateTime.UtcNow;
						MvtMagasin["no_rev_profil"] = di_sql;
						this._LectureMiseAJourVente(ContexteMetier, (long)MvtMagasin["no_mvtmagasin"], (long)MvtMagasin["no_magasin"], (TypeRealMvt)MvtMagasin["typeent"], DicOperation);
						IsMvtDirect = true;
					}
				}
			}

			// Crée le mouvement s'il n'existe pas...
			this.BlockSauvegarde();
			if (!this.GetMvtEntNoMvtEnt().HasValue) {
				this.DescriptionErrors(ContexteMetier);
				throw new ArgumentException();
			}

			this._ReCalCulDesPrix(ContexteMetier, this.GetMvtEntNoMvtEnt().Value, DicOperation, touslesmvts, IsMvtDirect, conserverprix);
			foreach (var DicOp in DicOperation) {
				ContexteMetier.ProgressTraitment.CancelCheck();
				// Sales are saved with the default options of SauvegardeParBlock, and no tasks are
				// created for them.
				this.SauvegardeParBlock(30, DicOp.Value, new[] { DicOp.Key.ToString() });
			}

			try {
				this.Commit();
			} catch (CancelException) {
				this.RollBack();
			} catch {
				this.RollBack();
				throw;
			}
		}

		/// <summary>
		/// Same detail-line query and accumulation as the direct-transfer reader, used for sale
		/// rows.
		/// </summary>
		private void _LectureMiseAJourVente(ContexteMetier ContexteMetier, long No_MvtMagasin, long No_Magasin, TypeRealMvt TypeRealMvt, Dictionary<long, Instructions> DicOperation)
		{
			string sql = "SELECT d.no_mvtdet, d.qt_cde, a.no_libtaille, a.no_critmod " + "FROM mvtdet AS d " + "LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) " + "LEFT JOIN article AS a On(a.no_article = d.no_article) " + $"WHERE l.no_mvtmagasin = {No_MvtMagasin}";
			var RequeteSQL = new SQLDirectReader(ContexteMetier.Pool, sql);
			RequeteSQL.DatasTraitment += (Reader, SqlDataResult) =>
			{
				while (SqlDataResult.DataReader.Read()) {
					Reader.CancelCheck();
					this.CalculDictionnaire(DicOperation, No_Magasin, 0);
					var qt_cde = SqlDataResult.DataReader.GetInt32(1);
					this.AddOperationMajVente(No_Magasin, qt_cde, DicOperation, SqlDataResult.DataReader.GetString(0));
				}
			};
			RequeteSQL.Execute(ContexteMetier.ProgressTraitment);
		}

		/// <summary>
		/// Every string must parse as a number; otherwise Convert.ToInt64 throws before any order
		/// row changes.
		/// </summary>
		protected void SetBonCde(ContexteMetier ContexteMetier, string[] NoBons)
		{
			var NoBonsList = new List<long>();
			foreach (string nobon in NoBons) {
				NoBonsList.Add(Convert.ToInt64(nobon));
			}

			SetBonCde(ContexteMetier, NoBonsList.ToArray());
		}

		protected void SetBonCde(ContexteMetier ContexteMetier, long[] NoBons)
		{
			var TousLesMvtCde = this._MvtEnt.GetTables("mvtcde");
			// The list is replaced by the numbers that exist in entcde and are not cancelled, so
			// unknown or cancelled orders are dropped silently.
			NoBons = ContexteMetier.SqlList<long>($"select no_entcde FROM entcde WHERE annulation = false and no_entcde in ({StringSQL.GenerationIN(NoBons)}) ").ToArray();
			var AjoutReconfirmation = new HashSet<long>();
			foreach (long NoEntCde in NoBons) {
				// An order not yet tracked gets a new mvtcde row registered in _DicCde, while a
				// tracked one is restored.
				if (!_DicCde.ContainsKey(NoEntCde)) {
					TClassTable MvtMvtCde = TousLesMvtCde.AddNewClassTable();
					MvtMvtCde["no_entcde"] = NoEntCde;
					this._DicCde.Add(NoEntCde, MvtMvtCde);
				} else {
					this._DicCde[NoEntCde].Restore();
				}
				if (!AjoutReconfirmation.Contains(NoEntCde)) {
					AjoutReconfirmation.Add(NoEntCde);
				}
			}

			// Suppression de commande non renseignées
			foreach (long key in this._DicCde.Keys) {
				// Tracked orders missing from the new list are deleted, so SetBonCde replaces the
				// whole set. With tracked {5,8} and input [8,9], 5 is deleted, 8 restored and 9
				// added.
				if (!AjoutReconfirmation.Contains(key)) {
					this._DicCde[key].Delete();
				}
			}

			this.RechecheDUnFournisseur(ContexteMetier);
		}

		public void AddBonCde(ContexteMetier ContexteMetier, string[] NoBons)
		{
			var NoBonsList = new List<long>();
			foreach (string nobon in NoBons) {
				NoBonsList.Add(Convert.ToInt64(nobon));

			}

			this.AddBonCde(ContexteMetier, NoBonsList.ToArray());
		}

		/// <summary>
		/// Adds or restores orders like SetBonCde but deletes none of the orders already tracked.
		/// </summary>
		public void AddBonCde(ContexteMetier ContexteMetier, long[] NoBons)
		{
			var TousLesMvtCde = this._MvtEnt.GetTables("mvtcde");
			HashSet<long> AjoutReconfirmation = new HashSet<long>();
			NoBons = ContexteMetier.SqlList<long>($"select no_entcde FROM entcde WHERE annulation = false and no_entcde in ({StringSQL.GenerationIN(NoBons)}) ").ToArray();
			foreach (long NoEntCde in NoBons) {
				if (!_DicCde.ContainsKey(NoEntCde)) {
					TClassTable MvtMvtCde = TousLesMvtCde.AddNewClassTable();
					MvtMvtCde["no_entcde"] = NoEntCde;
					this._DicCde.Add(NoEntCde, MvtMvtCde);
				} else {
					this._DicCde[NoEntCde].Restore();
				}
				if (!AjoutReconfirmation.Contains(NoEntCde)) {
					AjoutReconfirmation.Add(NoEntCde);
				}
			}

			this.RechecheDUnFournisseur(ContexteMetier);
		}

		/// <summary>
		/// Collects the distinct suppliers of the displayed linked orders. Exactly one sets it on
		/// the voucher, and zero or several clear it. Orders from suppliers 4 and 4 give 4, while 4
		/// and 6 give null.
		/// </summary>
		private void RechecheDUnFournisseur(ContexteMetier ContexteMetier)
		{
			var list_no_fournisseur = new List<long>();
			ContexteMetier.SQLReader($"SELECT distinct no_fournisseur FROM entcde WHERE no_entcde IN({StringSQL.GenerationIN(this.GetNoCdes())})", (data) =>
			{
				list_no_fournisseur.Add(data.DataReader.GetInt64(0));
			});
			if (list_no_fournisseur.Count == 1) {
				this.SetMvtEntNoFournisseur(list_no_fournisseur[0]);
			} else {
				this.SetMvtEntNoFournisseur(null);
			}
		}

		public void RemoveBonCde(ContexteMetier ContexteMetier, string[] NoBons)
		{
			// Récupération de la table des bons de commandes
			this._MvtEnt.GetTables("mvtcde");

			// Numbers not tracked in _DicCde are ignored, and non-numeric strings throw.
			foreach (string element in NoBons) {
				long NoEntCde = Convert.ToInt64(element);

				if (this._DicCde.ContainsKey(NoEntCde)) {
					this._DicCde[NoEntCde].Delete();
				}
			}

			this.RechecheDUnFournisseur(ContexteMetier);
		}

		/// <summary>
		/// Lists the order numbers of displayed mvtcde rows; RechecheDUnFournisseur builds its
		/// supplier query from this list.
		/// </summary>
		public List<long> GetNoCdes()
		{
			var listeEntcde = new List<long>();
			foreach (TClassTable MvtMvtCde in this._MvtEnt.GetTables("mvtcde").A_Afficher) {
				listeEntcde.Add((long)MvtMvtCde["no_entcde"]);
			}

			return listeEntcde;
		}

		public void SetMagasinReception(long no_magasin)
		{
			// A store number of 0 is stored as null, meaning no reception store.
			if (no_magasin == 0L) {
				this._no_magasinreception = null;
			} else {
				this._no_magasinreception = no_magasin;
			}
		}

		public long? GetMagasinReception()
		{
			return _no_magasinreception;
		}


		/// <summary>
		/// The coefficient is stored unchanged, with no range check.
		/// </summary>
		public void SetMvtCdeCoefPa(decimal CoefPa)
		{
			this._no_coefpaception = CoefPa;
		}

		public decimal GetMvtCdeCoefPa()
		{
			return this._no_coefpaception;
		}
	}
}
