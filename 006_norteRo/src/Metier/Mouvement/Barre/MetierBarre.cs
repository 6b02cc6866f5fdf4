/*
 * Turns a barcode-entry header (barreent, with its scanned lines in barrecode and its links in
 * barrelien) into stock documents according to its type. Movements, supplier orders and receptions
 * against orders are built line by line from the scanned codes, inventory quantities are queued as
 * replicator instructions, and transfers are handed to MetierMvt. MajApi is the entry point: it
 * claims a per-entry session key, loads and checks the entry, then Maj takes a per-entry lock from
 * static lists, dispatches on TypeEnt and writes the log URL back to barreent. Saving an entry
 * whose store or inventory changed reverses the old inventory and applies the new one through
 * MajMove.
 */
using logger;
using LoadResources;
using RepCommon;
using RepMetier;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepGestionSQL.AutoSql;
using TemplateObjet.API;
using TemplateObjet.SystemCaches;
using static TemplateObjet.ProgressTraitment;
using Filters;
using norteRo.Metier.BaseSetup;
using TemplateObjet;
using WebServiceCore.SQL;
using norteRo.Utilitaire.Inventaires;
using static norteRo.Metier.Mouvement.MetierMvt;


namespace norteRo.Metier.Mouvement.Barre
{
	using MagicField = RepGestionBase.Replication.MagicField;
	using Field = RepGestionBase.Replication.Field;
	using InstArticleSansPrix = RepGestionBase.Replication.InstArticleSansPrix;
	using InsUpdateMagic = RepGestionBase.Replication.InsUpdateMagic;
	using UField = RepGestionBase.Replication.UField;
	using InstInsertToUpdateMagic = RepGestionBase.Replication.InstInsertToUpdateMagic;

	/// <summary>
	/// Business object over one barreent row, reached through _BarreEnt, with barrelien as its
	/// child table. The nested BarreEnt and BarreCode classes are the API-facing shapes of the same
	/// tables. The static locks, lists and counters are shared by every instance in the process, so
	/// concurrent updates of the same entry number coordinate through them.
	/// </summary>
	public class MetierBarre : CMetier
	{
		/// <summary>
		/// The constructor runs the entry's saves inside a client transaction and hooks two save
		/// events. Those handlers feed the inventory-move logic in Sauvegarde and the task link
		/// below.
		/// </summary>
		public MetierBarre()
		{
			TransactionClient = true;
			RepPriorities = Constantes.RepPriorities.ExportVentePiu;

			// Before each save, date_modif is stamped with UTC now and the pre-edit store and
			// inventory numbers are kept. The flag is raised only when an old value was non-null
			// and the column was modified, so a first assignment on a new entry does not trigger
			// MajMove. Example: no_invent changes from 12 to 15, so noInvent holds 12 and the flag
			// becomes true.
			EvAvantSauvegarde += (object sender, ContexteMetierEventArgs e) =>
			{
                DateModification = DateTime.UtcNow;
                noMagasin = (long?)_BarreEnt.GetOldValue("no_magasin");
                noInvent = (long?)_BarreEnt.GetOldValue("no_invent");
                if ((noInvent != null && _BarreEnt.GetIsModifDonnee("no_invent")) || (noMagasin != null && _BarreEnt.GetIsModifDonnee("no_magasin")))
                {
                    testChangementInventaire = true;
                }
            };

			// Inside the save transaction, before the commit, a task number set on the entry
			// causes the task row with that number to be updated at top priority as an upload job.
			// The no_barreent value is passed as a magic field taken from the entry table rather
			// than as a literal.
			EvApresSauvegardeAvantCommit += (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e) =>
			{
                if (NoTask != null)
                {
                    e.ContexteMetier.SendToReplicateur(new InsUpdateMagic("task", new Field[]{_BarreEnt.GetMagicField("no_barreent")}, NoTask), RepCommon.Constantes.RepPriorities.Priority0, RepCommon.Constantes.JobTypes.Upload);
                }
            };
		}


		/// <summary>
		/// Session store and key are used by Sauvegarde when it calls MajMove. MajApi, Maj, MajMove
		/// and MAJInvBar receive their own copies as parameters.
		/// </summary>
		public IWebServiceSession session;
		public string sessionID;
		/// <summary>
		/// The next three fields are set by the before-save handler and read by Sauvegarde after
		/// base.Sauvegarde has run.
		/// </summary>
		bool testChangementInventaire;
		long? noMagasin;
		long? noInvent;
		/// <summary>
		/// Last timestamp used by instructionsBarre to decide when cptCodeid restarts. The value
		/// comes from ToUnixTimeMilliseconds, so it is in milliseconds.
		/// </summary>
		static long secondsSince1970old;
		#region Outils
		/// <summary>
		/// Runs only for receptions with LienAuto. The query keeps distinct supplier orders that
		/// still have open quantity (qt_cde - qt_liv - qt_ann &gt; 0) for an article matched by one
		/// of this entry's scanned codes in the entry's store. The order must have maj = 2, must
		/// not be cancelled, must have no live maj = 2 order pointing to it through no_entcdelien,
		/// and its collection must start less than 200 days ago. The Partiel and PrologBase user
		/// settings widen the code match with the extra OR clauses.
		/// </summary>
		public void AutoSelectionDesCommandes(ContexteMetier ContexteMetier)
		{
			if (TypeEnt == TypeBarres.Reception && LienAuto == true)
			{
                List<long> nocdes = ContexteMetier.SqlList<long>($"SELECT distinct no_entcde FROM ligcde as l LEFT JOIN entcde as e USING(no_entcde) LEFT JOIN collection as co USING(no_collection) LEFT JOIN detcde as d USING(no_ligcde) LEFT JOIN article as a USING(no_article) LEFT JOIN critcode as cc USING(no_dispotaille) LEFT JOIN code as c USING(no_code) LEFT JOIN barrecode as bc ON((bc.code = c.code and (c.type <= 2 or c.type >= 14){ (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (co.type = 2 and c.code = substr(bc.code, 1, length(btrim(bc.code)) - 1) )" : "") }{ (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(bc.code) )" : "") } ) LEFT JOIN barreent as b USING(no_barreent) WHERE d.qt_cde - d.qt_liv - d.qt_ann > 0 and bc.no_barreent = {NoBarreEnt} and a.no_magasin = b.no_magasin and e.maj = 2 and e.annulation = false and (SELECT count(*) FROM entcde as e1 WHERE e1.no_entcdelien = e.no_entcde and not e1.annulation and e1.maj = 2) = 0 and co.date_debut > '{StringSQL.FormatSQLDate(DateTime.Now.AddDays(-200))}'");
				// The entry is saved with reload only when orders were found, so LienCount seen by
				// MAJBarreMVT afterwards includes the new links.
				if (nocdes.Count != 0)
				{
					AddEntCdes(nocdes.ToArray());
					Sauvegarde(ContexteMetier, true);
				}
			}
		}

		/// <summary>
		/// Handles Reception, Commande, Ajutement and RetourFour. Options come through GetOptions:
		/// clotureauto defaults to "auto" and typenormal defaults to "false". The work runs under
		/// one UseLog scope and one transaction: header builders are prepared, barcode rows are
		/// streamed into detail lines, the barrecode qtemaj updates are queued, and the commit
		/// fires the EvCloture handler that closes or readies the created documents.
		/// </summary>
		public ULogInfo MAJBarreMVT(ContexteReplicateur ContexteMetier, IWebServiceSession session, string sessionID, string options = "")
		{
			Dictionary<string, string> optionsDic = GetOptions(options);
			string ClotureAuto = "auto";
			if (optionsDic.ContainsKey("clotureauto")) { ClotureAuto = optionsDic["clotureauto"].ToLower(); }
			string typenormal = "false";
			if (optionsDic.ContainsKey("typenormal")) { typenormal = optionsDic["typenormal"].ToLower(); }
			string Autofix = "";
			// Picks the log code and, for receptions, first runs the automatic order selection, so
			// the link count decides between MAJ-RCDE and MAJ-MVT. Other types, such as inventory
			// or transfers, log a warning and return before any log scope or transaction is
			// opened.
			switch (TypeEnt)
			{
				case TypeBarres.Commande:
					Autofix = "MAJ-CDE";
					break;
				case TypeBarres.Reception:
					AutoSelectionDesCommandes(ContexteMetier);
					if (LienCount > 0)
					{
						Autofix = "MAJ-RCDE";
					}
					else
					{
						Autofix = "MAJ-MVT";
					}
					break;
				case TypeBarres.Ajutement:
					Autofix = "MAJ-AE";
					break;
				case TypeBarres.RetourFour:
					Autofix = "MAJ-RF";
					break;
				default:
					ContexteMetier.Logs.Warning(LoadPack.Translate("Ne prend pas en charge : " + TypeEnt));
					return new ULogInfo(ContexteMetier.Logs);
			}

			using (ContexteMetier.UseLog(Autofix, true))
			{
				ULog ulog = ContexteMetier.Logs;
				ContexteMetier.Logs.Info(LoadPack.StringFormat("Mise à jour du fichier «{0}»...", Libelle));

				MetierRecCde metierreccde = null;
				// Only a reception with links builds a MetierRecCde. The other types only log a
				// start message here and are handled by the per-supplier MetierEntrer path below.
				switch (TypeEnt)
				{
					case TypeBarres.Reception:
						if (LienCount > 0)
						{
							ulog.Info(LoadPack.Translate("Mise à jour du fichier réception sur commandes"));
							List<long> lultit = new List<long>();
							foreach (BonLien bl in GetBonLiens())
							{
								if (bl.NoEntCde != null)
								{
									lultit.Add((long)bl.NoEntCde);
								}
							}
							// Every link must carry an order number. Example: 3 links of which 2
							// have no_entcde gives 2 != 3, and the update stops with a warning
							// before any data is touched.
							if (lultit.Count != LienCount)
							{
								ContexteMetier.Logs.Warning("Les liens sur les commandes ne sont pas correctes");
								return new ULogInfo(ContexteMetier.Logs);
							}
							else
							{
								if (lultit.Count > 0)
								{
									// The reception-on-orders copies its label, memo, date and
									// collection from a header built by addenteteMAJBar, so both
									// paths produce the same header data. CoefPa falls back to 1
									// when it is null.
									metierreccde = new MetierRecCde();
									metierreccde.AddEntCde(ContexteMetier, lultit);
									metierreccde.SetMagasinReception(NoMagasin);
									MetierEntrer metierentret = addenteteMAJBar(ContexteMetier, null, "", typenormal);
									metierreccde.SetAllMemo(metierentret.GetAllMemo());
									metierreccde.SetAllLibelle(metierentret.GetAllLibelle());
									metierreccde.SetAllDateEnt(metierentret.GetAllDateEnt());
									metierreccde.SetDefautNoCollection((long)metierentret.GetAllNoCollection());
									metierreccde.SetAllCoefPa(CoefPa ?? 1);
									metierreccde.SetAllFlagType(TypeMvt.Reception);
									metierreccde.SetAllTag(Tag);
								}
							}
						}
						else { ulog.Info(LoadPack.Translate("Mise à jour du fichier de réception")); }
						break;
					case TypeBarres.Ajutement:
						ulog.Info(LoadPack.Translate("Mise à jour du fichier de correction de stock"));
						break;
					case TypeBarres.RetourFour:
						ulog.Info(LoadPack.Translate("Début de la mise à jour du fichier retour fournisseur"));
						break;
					case TypeBarres.Commande:
						ulog.Info(LoadPack.Translate("Début de la mise à jour du fichier de commande"));
						break;
				}

				// dicFournisseur maps a supplier number to the builder collecting that supplier's
				// lines. Key 0 holds the single builder used for adjustments. metierentrer is
				// always the builder currently receiving lines, and flagBE marks the adjustment
				// case, where no supplier split happens.
				Dictionary<Int64, MetierEntrer> dicFournisseur = new Dictionary<long, MetierEntrer>();
				MetierEntrer metierentrer = null;
				bool flagBE = false;
				if (metierreccde == null)
				{
					// Lists the distinct non-quarantined stores of articles matched by this
					// entry's codes. The text is passed to addenteteMAJBar as its allMagasin
					// argument.
					string x = $@"SELECT distinct m.no_magasin
                            FROM barrecode AS t 
                            LEFT JOIN barreent AS entt USING(no_barreent)
                            LEFT JOIN code AS c ON ((c.code = t.code AND { RepCommon.ConditionCode.RetourWhereArticle("c")}){(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : "") }{(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "") }) 
                            LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) 
                            LEFT JOIN critmod as cm USING(no_critmod)
                            LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod and (not cm.pm or a.no_libtaille = cc.no_libtaille))
                            LEFT JOIN magasin as m on(m.no_magasin = a.no_magasin)
                            WHERE no_barreent = {NoBarreEnt} and m.quarantaine = 0";
					metierentrer = addenteteMAJBar(ContexteMetier, null, x, typenormal);
					// addenteteMAJBar assigns Ajustement only for TypeBarres.Ajutement, so flagBE
					// is true exactly for that type. Its builder is registered under key 0 so the
					// commit handler closes it. For the other types the initial builder is not
					// stored in dicFournisseur, and the per-supplier builders take over as rows
					// arrive.
					flagBE = metierentrer.GetAllMvtFlagType() == TypeMvt.Ajustement;
					if (flagBE)
					{
						metierentrer.SetAllCoefPa(1);
						dicFournisseur.Add(0, metierentrer);
					}
					metierentrer.SetAllTag(Tag);
				}
				// Price columns depend on the type. Reception and Commande read the scanned pa and
				// pv with the article's pa_hc as purchase fallback. Ajutement and RetourFour force
				// scanned prices to 0 and fall back to a.pamp or a.pa. c_code is the smallest
				// matching catalog code, and cpt counts catalog codes equal to the matched one,
				// which the row loop uses to reject duplicates.
				StringBuilder sql = new StringBuilder();
				sql.Append("SELECT DISTINCT t.no_barrecode AS t_no_code, t.code AS t_code, ");
				switch (TypeEnt)
				{
					case TypeBarres.Reception:
					case TypeBarres.Commande:
						sql.Append("t.qte AS t_qte, t.qtemaj AS t_qtemaj, t.pa AS t_pa, t.pv AS t_pv, a.pa_hc AS a_pa, ");
						break;
					case TypeBarres.Ajutement:
						sql.Append("t.qte AS t_qte, t.qtemaj AS t_qtemaj, 0 AS t_pa, 0 AS t_pv, a.pamp AS a_pa, ");
						break;
					case TypeBarres.RetourFour:
						sql.Append("t.qte AS t_qte, t.qtemaj AS t_qtemaj, 0 AS t_pa, 0 AS t_pv,a.pa AS a_pa,  ");
						break;
				}
				sql.Append($"(SELECT min(c.code) FROM code AS c WHERE (c.code = t.code AND {RepCommon.ConditionCode.RetourWhereArticle("c")}){(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : "") }{(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "") })  AS c_code, ");
				sql.Append("cc.no_critmod AS cc_no_critmod, cc.no_libtaille AS cc_no_libtaille, ");
				sql.Append("a.no_article AS a_no_article, mag.code_magasin AS mag_codemag, a.stock AS a_stock, mag.no_magasin as mag_no_magasin, ");
				sql.Append("a.pva AS pt_pv, lfm.nofournisseur AS lfm_no_fournisseur, ");
				sql.Append($"c.type, mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4, lt.libelle AS taille, (SELECT COUNT(*) FROM code AS c1 WHERE c1.code = c.code AND ({RepCommon.ConditionCode.RetourWhereArticle("c1")})) AS cpt, marq.no_marque as marq_no_marque, mag.nom as magnom, mag.ville, mag.t_nomsociete, a.pvaht AS pt_pvht ");
				sql.Append("FROM barrecode AS t ");
				sql.Append("LEFT JOIN barreent AS entt USING(no_barreent)");
				sql.Append($"LEFT JOIN code AS c ON ((c.code = t.code AND {RepCommon.ConditionCode.RetourWhereArticle("c")}) {(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : "") } {(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "") }) ");
				sql.Append("LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) ");
				sql.Append("LEFT JOIN critmod AS crit ON (cc.no_critmod = crit.no_critmod) ");
				// An article matches on model criterion and size. For a Pertes header, any size
				// also matches when the model's pm is false. The article must be in the entry's
				// store unless the entry has no store.
				sql.Append($"LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND (a.no_libtaille = cc.no_libtaille or {(metierentrer != null && metierentrer.GetAllMvtFlagType() == TypeMvt.Pertes ? "not crit.pm" : "false")}) AND (entt.no_magasin = a.no_magasin or entt.no_magasin is null)) ");
				sql.Append("LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = crit.no_niveau1) ");
				sql.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = crit.no_niveau2) ");
				sql.Append("LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = crit.no_niveau3) ");
				sql.Append("LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = crit.no_niveau4) ");
				sql.Append("LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) ");
				sql.Append("LEFT JOIN modele AS mod ON (crit.no_modele = mod.no_modele) ");
				sql.Append("LEFT JOIN magasin AS mag ON (entt.no_magasin = mag.no_magasin or a.no_magasin = mag.no_magasin) ");
				sql.Append("LEFT JOIN marque AS marq ON (marq.no_marque = mod.no_marque) ");
				// Supplier per brand: the single linked supplier when the brand has exactly one
				// lienfourmarque row, otherwise the brand's own no_fournisseur. Because of the
				// LEFT JOIN, a brand with no link rows also counts 1, and MIN over the missing row
				// yields null. The row loop then reports that no supplier can be determined.
				sql.Append("LEFT JOIN (");
				sql.Append("SELECT DISTINCT ma.no_marque, ");
				sql.Append("(");
				sql.Append("CASE WHEN count(*) = 1 THEN MIN(fm.no_fournisseur) ELSE ma.no_fournisseur END");
				sql.Append(") as nofournisseur ");
				sql.Append("FROM marque As ma ");
				sql.Append("LEFT JOIN lienfourmarque fm ON(fm.no_marque = ma.no_marque) ");
				sql.Append("GROUP BY ma.no_marque, ma.no_fournisseur ");
				sql.Append(") AS lfm ON(lfm.no_marque = marq.no_marque) ");
				// Only rows not yet fully applied (qte <> qtemaj) in non-quarantined stores are
				// read. Ordering by model then size keeps every row of one model together, which
				// the loop relies on to create one line per model.
				sql.Append($"WHERE t.no_barreent = {NoBarreEnt} and mag.quarantaine = 0 and t.qte <> t.qtemaj ");
				sql.Append("ORDER BY cc.no_critmod, cc.no_libtaille");

				// old_no_critmod and lig hold the model being filled and its lines. instit
				// collects the barrecode qtemaj updates, and diccode keeps those updates to one
				// per barrecode row.
				long? old_no_critmod = null;
				List<MetierEntrer.Ligne> lig = null;
				var instit = new Instructions();
                HashSet<long> diccode = new HashSet<long> { };

				// Registered on the transaction's EvCloture event, so it runs when the Commit
				// below is processed rather than now. It decides whether the created documents are
				// closed, then logs each created document and, after a closing run, the articles
				// left with negative stock.
				ContexteMetier.Transaction(true).EvCloture += (object sender, RepGestionBase.ContexteMetier.ContextEventCommitArgs e) =>
				{
					List<long> lultit = new List<long>();

					bool add = false;
					// With "auto", receptions and orders close only when their user parameter is
					// on, and the other types always close. With any other option value, documents
					// close only for exactly "true". Example: clotureauto:false gives add = false.
					if (ClotureAuto == "auto")
					{
						if (ContexteMetier.UserParams.GetBool("paramcloturereceptionauto") && TypeEnt == TypeBarres.Reception)
						{
							add = true;
						}
						if (ContexteMetier.UserParams.GetBool("paramcloturecommandeauto") && TypeEnt == TypeBarres.Commande)
						{
							add = true;
						}
						// && binds tighter than ||, so this reads add || (type is neither
						// Reception nor Commande).
						add = add || TypeEnt != TypeBarres.Reception && TypeEnt != TypeBarres.Commande;
					}
					else
					{
						add = ClotureAuto == "true";
					}
					if (add)
					{
						foreach (MetierEntrer m in dicFournisseur.Values)
						{
							lultit.AddRange(m.GetNoEntetes());
							m.Cloture(ContexteMetier, false);
						}
						if (metierreccde != null)
						{
							lultit.AddRange(metierreccde.GetNoEntetes());
							ulog.Info(metierreccde.Cloture(ContexteMetier));
						}
					}
					else
					{
						ulog.Info("Le programme n'a pas clôturé le(s) mouvement(s) à la demande de l'utilisateur");
						// When not closing, each builder still at A_RELIRE is switched to PRET and
						// saved. The builder saved as PRET after the row loop is not saved again.
						foreach (MetierEntrer m in dicFournisseur.Values)
						{
							lultit.AddRange(m.GetNoEntetes());
							if (m.GetAllFlagMaj() == OpMaj.A_RELIRE)
							{
								m.SetAllFlagMaj(OpMaj.PRET);
								m.Sauvegarde(ContexteMetier, false);
							}
						}
						if (metierreccde != null)
						{
							lultit.AddRange(metierreccde.GetNoEntetes());
						}
					}

					// lultit holds every header number created by this run. One log line is
					// written per header: column 2 is null when the header has no linked order.
					// For orders, flag_type is rendered as TypeCde instead of TypeMvt.
					string sqlTmp = $@"SELECT e.code_ent, ecol.libelle, ec.code_ent, eccol.libelle, e.flag_type 
                                                            FROM entmvt as e
                                                            LEFT JOIN collection as ecol USING(no_collection)
                                                            LEFT JOIN entcde as ec USING(no_entcde)  
                                                            LEFT JOIN collection as eccol on(eccol.no_collection = ec.no_collection)
                                                            WHERE no_entmvt in({StringSQL.GenerationIN(lultit)})";

					ContexteMetier.SQLReader(sqlTmp, (SQLReaderResult data) =>
					{
						if (data.DataReader.IsDBNull(2))
						{
							string type = ((TypeMvt)data.DataReader.GetInt32(4)).ToString();
							if (TypeEnt == TypeBarres.Commande)
							{
								type = ((TypeCde)data.DataReader.GetInt32(4)).ToString();
							}
							ulog.Info(LoadPack.StringFormat("Bon n° {0} [{1}] {2} créé.", ProcedureFormatage.PCode(ContexteMetier.UserParams, null, data.DataReader.GetString(0)), data.DataReader.GetString(1), type));
						}
						else
						{
							ulog.Info(LoadPack.StringFormat("Bon n° {0} [{1}] {4} créé lié au bon de commande {2} [{3}].", ProcedureFormatage.PCode(ContexteMetier.UserParams, null, data.DataReader.GetString(0)), data.DataReader.GetString(1), ProcedureFormatage.PCode(ContexteMetier.UserParams, null, data.DataReader.GetString(2)), data.DataReader.GetString(3), ((TypeMvt)data.DataReader.GetInt32(4)).ToString()));
						}
					});

					// The negative-stock report runs only after documents were actually closed and
					// never for orders. It lists the articles of the created movements whose stock
					// is now below zero.
					if (add && TypeEnt != TypeBarres.Commande)
					{
						System.Text.StringBuilder rapportF = new System.Text.StringBuilder();

						rapportF.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, a.stock, ma.code_magasin, lt.ordre, ma.nom, ma.ville, ma.t_nomsociete, co.libelle ");
						rapportF.Append("FROM detmvt AS d ");
						rapportF.Append("LEFT JOIN ligmvt AS l ON(d.no_ligmvt = l.no_ligmvt) ");
						rapportF.Append("LEFT JOIN entmvt AS mm ON(mm.no_entmvt = l.no_entmvt) ");
						rapportF.Append("LEFT JOIN collection AS co USING(no_collection) ");
						rapportF.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
						rapportF.Append("LEFT JOIN magasin AS ma ON(a.no_magasin = ma.no_magasin) ");
						rapportF.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
						rapportF.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
						rapportF.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
						rapportF.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
						rapportF.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
						rapportF.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
						rapportF.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
						rapportF.Append($"WHERE mm.no_entmvt IN({StringSQL.GenerationIN(lultit)}) AND a.stock < 0");
						rapportF.Append(" ORDER BY  m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre");
						// test makes the report title appear once, before the first warning, and
						// never when no article is negative.
						bool test = false;
						ContexteMetier.SQLReader(rapportF.ToString(), (SQLReaderResult SqlDataResult) =>
						{
							if (!test)
							{
								test = true;
								ulog.Info(LoadPack.StringFormat("Modèles avec un stock négatif après le(s) mouvement(s)"));
							}
							ulog.Warning(LoadPack.StringFormat("{0} ,Magasin {2}, stock : {1}", FormatString.SansChaineVide(SqlDataResult.DataReader.GetString(0).ToUpper(), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)), SqlDataResult.DataReader.GetString(5).ToUpper()), SqlDataResult.DataReader.GetInt32(6), ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, SqlDataResult.DataReader.GetInt32(7), SqlDataResult.DataReader.GetString(9), SqlDataResult.DataReader.GetString(10), SqlDataResult.DataReader.GetString(11))));
						});
					}
				};

				try
				{
					HashSet<string> hcode = new HashSet<string> { };
					// Barcode rows are streamed on a separate connection, while the builders save
					// and queue instructions through ContexteMetier inside its transaction.
					using (var ctxTmp = ContexteMetier.GetNewConnexion())
					{
						ctxTmp.SQLReader(sql.ToString(), (SQLReaderResult data) =>
						{
							// hcode keeps each barrecode row to one pass even when the joins
							// return it several times, for instance when several catalog codes or
							// stores match. The key is the row number followed by a dash.
							long MCode = data.DataReader.GetInt64(0);

							string py = $@"{MCode}-{""}";
							if (hcode.Contains(py))
							{
								return;
							}
							hcode.Add(py);

							string code = data.DataReader.GetString(data.DataReader.GetOrdinal("t_code"));
							if (code == null)
							{
								ulog.Warning(LoadPack.StringFormat("Impossible de définir le code barres"));
								return;
							}

							long? no_critmod = null;
							if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("cc_no_critmod")))
							{
								no_critmod = data.DataReader.GetInt64(data.DataReader.GetOrdinal("cc_no_critmod"));
							}

							bool error = false;

							// Unknown codes and codes shared by several catalog entries are
							// flagged. Flagged rows are still queued for the qtemaj update further
							// down before they are skipped, so they are not read again by the qte
							// <> qtemaj filter.
							if (no_critmod == null)
							{
								ulog.Warning(LoadPack.StringFormat("Le code barre : {0} est inconnu", code.Trim()));
								error = true;
							}
							else
							{
								if (data.DataReader.GetInt32(data.DataReader.GetOrdinal("cpt")) > 1)
								{
									ulog.Warning(LoadPack.StringFormat("Code {0} de type doublon du modèle {1} {2} {3} n'est pas supporté par le programme de mise à jour", data.DataReader.GetString(data.DataReader.GetOrdinal("c_code")).Trim(), data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))), data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
									error = true;
								}
							}

							int debutqt = data.DataReader.GetInt32(data.DataReader.GetOrdinal("t_qte"));
							int endtqt = data.DataReader.GetInt32(data.DataReader.GetOrdinal("t_qtemaj"));
							long no_barrecode = data.DataReader.GetInt64(data.DataReader.GetOrdinal("t_no_code"));

							// qtemaj is set to the full scanned quantity, marking the row as
							// applied. Example: qte 5 and qtemaj 2 give a delta of 3 for the
							// lines, and qtemaj becomes 5.
							if (!diccode.Contains(no_barrecode))
							{
								instit.Add(new InsUpdateMagic("barrecode", new Field[] { new Field("qtemaj", debutqt) }, no_barrecode));
								diccode.Add(no_barrecode);
							}

							if (error)
							{
								return;
							}

							// For a reception on orders, only the size-level delta goes to
							// MetierRecCde, with no price handling. A negative delta is passed
							// through unchanged.
							if (metierreccde != null)
							{
								long libtaille = data.DataReader.GetInt64(data.DataReader.GetOrdinal("cc_no_libtaille"));
								metierreccde.Add(no_critmod.Value, libtaille, debutqt - endtqt, null);
								return;
							}

							// When the model changes, the builder that received the previous model
							// is saved with reload before the supplier builder may be switched
							// below.
							if (old_no_critmod != no_critmod)
							{
								if (old_no_critmod != null)
								{
									metierentrer.Sauvegarde(ContexteMetier, true);
								}
							}

							// Outside adjustments, the supplier builder is chosen from the brand's
							// supplier and created on first use. A row with no brand or no
							// supplier is skipped with a warning. Since the supplier derives from
							// the model's brand, all rows of one model land in the same builder.
							if (!flagBE)
							{
								long LfmLibelle = 0;
								if (data.DataReader.GetString(data.DataReader.GetOrdinal("marq_no_marque")) == null)
								{
									ulog.Warning(LoadPack.StringFormat("Impossible de définir la marque du code {0} du modèle {1} {2} {3}", data.DataReader.GetString(data.DataReader.GetOrdinal("c_code")).Trim(), data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))), data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
									return;
								}
								int ordfou = data.DataReader.GetOrdinal("lfm_no_fournisseur");
								if (data.DataReader.IsDBNull(ordfou))
								{
									ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} impossible de déterminer un fournisseur", data.DataReader.GetString(data.DataReader.GetOrdinal("c_code")).Trim(), data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))), data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
									return;
								}
								LfmLibelle = data.DataReader.GetInt64(ordfou);
								if (!dicFournisseur.ContainsKey(LfmLibelle))
								{
									dicFournisseur.Add(LfmLibelle, addenteteMAJBar(ContexteMetier, LfmLibelle, "", typenormal));
								}
								metierentrer = dicFournisseur[LfmLibelle];
							}

							// A new line is opened only for a new model. Later rows of the same
							// model add details to the lines already returned by AddLigne.
							if (old_no_critmod != no_critmod)
							{
								old_no_critmod = no_critmod;
								lig = metierentrer.AddLigne(ContexteMetier, null, no_critmod);
							}


							foreach (MetierEntrer.Ligne l in lig)
							{
								long? no_article = null;
								if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("a_no_article")))
								{
									no_article = data.DataReader.GetInt64(data.DataReader.GetOrdinal("a_no_article"));
								}
								MetierEntrer.Detail d = null;
								// No article exists for this size in the store: a size-only detail
								// is added and the return ends the whole row callback, not just
								// this iteration, so no price or quantity is set.
								if (no_article == null)
								{
									string strAPArr = ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, data.DataReader.GetInt32(data.DataReader.GetOrdinal("mag_codemag")), data.DataReader.GetString(data.DataReader.GetOrdinal("magnom")), data.DataReader.GetString(data.DataReader.GetOrdinal("ville")), data.DataReader.GetString(data.DataReader.GetOrdinal("t_nomsociete")));

									ulog.Warning(LoadPack.StringFormat("Aucun article existant dans le magasin {0} pour le code barres «{1}»", strAPArr, code));

									long libtaille = data.DataReader.GetInt64(data.DataReader.GetOrdinal("cc_no_libtaille"));
									d = l.AddDetail(ContexteMetier, null, libtaille, null);
									return;
								}

								d = l.AddDetail(ContexteMetier, no_article, null, null);

								// Scanned prices win. A zero purchase price falls back to a_pa,
								// and a zero sale price takes the article's pva and pvaht through
								// SetPV, restoring the detail's previous PV if that gives 0. PA is
								// PCF times the builder coefficient. Example: pcf 10 with
								// coefficient 1.5 gives PA 15. When pcf stays 0, PA and PCF keep
								// the detail's values.
								decimal pcf = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("t_pa"));
								decimal pt_pv = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("t_pv"));

								if (pcf == 0)
								{
									pcf = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("a_pa"));
								}
								if (pt_pv == 0)
								{
									decimal pvPrecedent = d.PV;
									d.SetPV(data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pt_pv")), data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pt_pvht")));
									if (d.PV == 0)
									{
										d.PV = pvPrecedent;
									}
								}
								else
								{
									d.PV = pt_pv;
								}

								if (pcf != 0)
								{
									d.PCF = pcf;
									d.PA = pcf * metierentrer.GetAllCoefPa();
								}

								if (d.PA == 0)
								{
									ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} le prix d'achat catalogue est à zéro", data.DataReader.GetString(data.DataReader.GetOrdinal("c_code")).Trim(), data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))), data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
								}
								if (d.PV == 0)
								{
									ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} le prix de vente est à zéro", data.DataReader.GetString(data.DataReader.GetOrdinal("c_code")).Trim(), data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))), data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
								}

								// Quantities accumulate because several rows can reach the same
								// detail. Example: qte 4 and qtemaj 1 give +3 for Reception and
								// Commande and -3 for RetourFour. qte 1 and qtemaj 4 give 0 for
								// Reception but -3 for Ajutement, which keeps the sign.
								switch (TypeEnt)
								{
									case TypeBarres.Ajutement:
										d.Qte += debutqt - endtqt;
										break;
									case TypeBarres.Reception:
									case TypeBarres.Commande:
										d.Qte += Math.Max(debutqt - endtqt, 0);
										break;
									case TypeBarres.RetourFour:
										d.Qte -= Math.Max(debutqt - endtqt, 0);
										break;
								}

								// The projected stock is the article's current stock plus the
								// detail quantity built so far.
								if (data.DataReader.GetInt32(data.DataReader.GetOrdinal("a_stock")) + d.Qte < 0)
								{
									ulog.Warning(LoadPack.StringFormat("Code {0} du modèle {1} {2} {3} le stock est négatif", data.DataReader.GetString(data.DataReader.GetOrdinal("c_code")).Trim(), data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4"))), data.DataReader.GetString(data.DataReader.GetOrdinal("taille")).ToUpper()));
								}
							}
						});
					}

					// Only the builder that received the last model is set to PRET here. Builders
					// for other suppliers keep the A_RELIRE set by addenteteMAJBar until the
					// commit handler closes them or switches them to PRET.
					if (old_no_critmod != null)
					{
						metierentrer.SetAllFlagMaj(OpMaj.PRET);
						metierentrer.Sauvegarde(ContexteMetier, true);
					}

					if (metierreccde != null)
					{
						metierreccde.Sauvegarde(ContexteMetier);
					}

					// The queued barrecode updates are sent before Commit, which is the step the
					// EvCloture handler above reacts to.
					ContexteMetier.SendToReplicateur(100, instit, Constantes.RepPriorities.Priority0, Constantes.JobTypes.Update);

					ContexteMetier.Commit();
				}
				catch (CancelException)
				{
					// A CancelException rolls back without an error entry. Any other exception is
					// logged in full before rollback. In both cases the run still logs "Mise à
					// jour terminée" and returns the log.
					ContexteMetier.RollBack();
				}
				catch (Exception e)
				{
					ulog.Error(LoadPack.Translate("Annulation de la mise à jour"));
					ulog.Error(e.ToString());
					ContexteMetier.RollBack();
				}

				ulog.Info(LoadPack.Translate("Mise à jour terminée"));
				return SUlogInfo.GetUlogInfo(ulog);
			}


		}

		/// <summary>
		/// Creates one header builder for this entry: an order for Commande and a reception builder
		/// for every other type, with a single header in the entry's store. The (long) cast throws
		/// when NoMagasin is null. Type, coefficient and supplier depend on TypeEnt, and the
		/// builder always ends at A_RELIRE with the entry's tag, date and an automatic collection.
		/// </summary>
		private MetierEntrer addenteteMAJBar(ContexteMetier ContexteMetier, long? No_Fournisseur, string allMagasin = "", string typenormal = "false")
		{
			MetierEntrer metierentrer = null;
			if (TypeEnt == TypeBarres.Commande)
			{
				metierentrer = MetierEntrer.CreateCommand(ContexteMetier);
			}
			else
			{
				metierentrer = MetierEntrer.CreateReception(ContexteMetier);
			}

			metierentrer.SetAllLibelle(Libelle);
			metierentrer.AddEntete((long)NoMagasin, null);
			switch (TypeEnt)
			{
				case TypeBarres.Commande:
					{
						metierentrer.SetAllFlagType(RepCommon.TypeCde.Commande);
						metierentrer.SetAllCoefPa(CoefPa ?? 1);
						metierentrer.SetAllNoFournisseur(No_Fournisseur);
					}
					break;
				// A reception without order links is flagged TypeMvt.Sortie. Only a linked
				// reception gets TypeMvt.Reception.
				case TypeBarres.Reception:
					{
						if (LienCount > 0)
						{
							metierentrer.SetAllFlagType(TypeMvt.Reception);
						}
						else
						{
							metierentrer.SetAllFlagType(TypeMvt.Sortie);
						}
						metierentrer.SetAllCoefPa(CoefPa ?? 1);
						metierentrer.SetAllNoFournisseur(No_Fournisseur);
					}
					break;
				case TypeBarres.Ajutement:
					{
						metierentrer.SetAllFlagType(TypeMvt.Ajustement);
						metierentrer.SetAllCoefPa(1);
						metierentrer.SetAllNoFournisseur(null);
					}
					break;
				// Option returns "" rather than null, so the JSON branch is taken. When parsing
				// yields null or Defectueux is false, the header stays a plain RetourFour.
				case TypeBarres.RetourFour:
					{
						if (Option != null)
						{
							OptionBarreEnt obe = SerializableJSON<OptionBarreEnt>.LoadFromJSON(Option);
							if (obe != null && obe.Defectueux)
							{
								metierentrer.SetAllFlagType(TypeMvt.RetourFourDefecteux);
							}
							else
							{
								metierentrer.SetAllFlagType(TypeMvt.RetourFour);
							}
						}
						else
						{
							metierentrer.SetAllFlagType(TypeMvt.RetourFour);
						}
						metierentrer.SetAllCoefPa(1);
						metierentrer.SetAllNoFournisseur(No_Fournisseur);
					}
					break;
			}

			metierentrer.SetAllTag(Tag);
			metierentrer.SetAllDateEnt(DateModification);
			metierentrer.SetAllNoCollection(MetierCollection.AutoCollection(ContexteMetier));
			metierentrer.SetAllNoDoubleMonnaie(null);
			metierentrer.SetAllFlagMaj(OpMaj.A_RELIRE);
			return metierentrer;
		}
		#endregion

		/// <summary>
		/// base.Sauvegarde runs first; the before-save handler sets testChangementInventaire during
		/// it. When the store or inventory changed, the session key is derived from the entry
		/// number if none was given, and MajMove reverses the old inventory and applies the current
		/// one.
		/// </summary>
		public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
		{
			base.Sauvegarde(ContexteMetier, Reload);
            if (testChangementInventaire)
            {
                if (sessionID == null)
                {
                    if (NoBarreEnt.HasValue)
                    {
                        sessionID = GetSession(NoBarreEnt.Value);
                    }
                }
                MajMove(ContexteMetier, session, noInvent, noMagasin, sessionID);
            }
        }

		#region Declaration
		/// <summary>
		/// olock guards listLock, which holds boxed entry numbers used as per-entry monitors.
		/// listTraitement holds entry numbers currently inside Maj or MajMove. mutex guards the
		/// session check-and-set in MajApi. All four are static and shared process-wide.
		/// </summary>
		static object olock = new object();
		static List<object> listLock = new List<object>();
		static HashSet<long> listTraitement = new HashSet<long>();
		static object mutex = new object();

		/// <summary>
		/// Maps barreent, attaches barrelien as its child table and forces the quarantaine column
		/// to write mode.
		/// </summary>
		class Ref_BarreEnt : TRefTable
		{
			public Ref_BarreEnt() : base("barreent")
			{
				EvConstruction += (object sender, EventArgsConstruction e) =>
				{
					new TClassTables(e.Parent, new Ref_BarreLien());
					e.Parent.Comportement.Force(TypeRW.Write, "quarantaine");
				};
			}
		}

		class Ref_BarreLien : TRefTable
		{
			public Ref_BarreLien() : base("barrelien")
			{
				// Link rows are written with TypeInsWrite.InsertOnlyNew.
				TypeInsWrite = TypeInsWrite.InsertOnlyNew;

				EvConstruction += (object sender, EventArgsConstruction e) =>
				{

				};
			}
		}


		/// <summary>
		/// Fields with AutoSql map to SQL expressions for AutoSqlQuery. Magasin, CodeMagasin,
		/// MagasinLien and CodeMagasinLien are filled afterwards by NameMagasin, Option is filled
		/// by the reader callback in Load, and NoTask is not read from the database here.
		/// </summary>
		[Description("Entête de saisie par codes-barres")]
		public class BarreEnt : IAutoSql
		{
			[Description("Identiffiant")]
			[AutoSql("{barreent}.no_barreent", PK = true)]
			public long? Id;

			[Description("Libellé de la saisie")]
			[AutoSql("{barreent}.libelle")]
			public string Libelle;

			[Description("Date de modification")]
			[AutoSql("{barreent}.date_modif")]
			public DateTime DateModification;

			[Description("Nom du magasin, si disponible (peut être null à la création)")]
			public string Magasin;

			[Description("Numéro du magasin, si disponible\nNuméro de magasin en réception, commande fournisseur, ajustement de stock, retour fournisseur etc..\nNuméro de magasin émmeteur en transfert\nNuméro de magasin récepteur en contrôle de transfert et validation de transfert")]
			[AutoSql("{barreent}.no_magasin")]
			public long? NoMagasin;

			[Description("Code magasin, NoMagasin est prioritaires")]
			public int? CodeMagasin;

			[Description("Nom du magasin, si disponible, (peut être null à la création)")]
			public string MagasinLien;

			[Description("Numéro du magasin lié, si disponible\nNuméro de magasin récepteur en transfert\nNuméro de magasin émmeteur en contrôle de transfert et validation de transfert")]
			[AutoSql("{barreent}.no_magasinlien")]
			public long? NoMagasinLien;

			[Description("Code magasin lié, NoMagasinLien est prioritaires")]
			public int? CodeMagasinLien;

			[Description("Type Ent")]
			[AutoSql("{barreent}.typeent")]
			public TypeBarres TypeEnt;

			[Description("coefficient sur prix d'achat")]
			[AutoSql("{barreent}.coef_pa")]
			public decimal? coefpa;

			[Description("Numéro de tâche, seulement en création")]
			public long? NoTask;

			[Description("Tag d'identification")]
			[AutoSql("{barreent}.tag")]
			public string Tag;

			[Description("Si vous ne connaissez pas là ou les commandes fournisseurs ou demande de transfert, mettre à vrais")]
			[AutoSql("{barreent}.LienAuto")]
			public bool? LienAuto;

			[Description("Numéro du client pour les commandes internes")]
			[AutoSql("{barreent}.no_membre")]
			public long? NoMembre;

			[Description("Nom du transporteur")]
			[AutoSql("{barreent}.transporteur")]
			public string Transporteur;

			/// <summary>
			/// COALESCE maps a missing policy to 0, so the loaded field always has a value.
			/// </summary>
			[Description("Politique de transfert, null pour uttiliser la polatique par défaut de Polaris")]
			[AutoSql("COALESCE({barreent}.politiquedesaisie , 0)")]
			public PolitiqueDeSaisie PolitiqueDeSaisie;

			[Description("Options sur les mouvements")]
			public OptionBarreEnt Option;

			[Description("Nom de l'inventaire, si disponible")]
			[AutoSql("{invent}.libelle")]
			public string Inventaire;

			[Description("Numéro de l'inventaire, si disponible")]
			[AutoSql("{barreent}.no_invent")]
			public long? NoInvenaire;

			/// <summary>
			/// Two-column array of [key, label] pairs. Transfer-type links (typeent 2 or 3,
			/// Transfert and ControlTrav) come from mvtmagasin, and reception links (typeent 1)
			/// come from entcde. array_cat joins the two sets, and each label is formatted from
			/// code_ent, collection and store or supplier.
			/// </summary>
			[JsonIgnore]
			[Description("Lien vers les bons, si disponible")]
			[AutoSql(@"array_cat((SELECT 
	            array_agg(ARRAY[mm.no_mvtmagasin::text, NULLIF(FORMAT('%s-%s %s, %s', mm.code_ent & 16383,  to_char(mm.code_ent >> 14, 'FM000000MI'), UPPER(cmm.libelle), FormatMagasin(m.code_magasin, m.nom, m.ville, m.t_nomsociete)),'- ')])
	            FROM barrelien as bl LEFT JOIN barreent as b USING(no_barreent)
	            LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)
                LEFT JOIN magasin as m ON(m.no_magasin = mm.no_magasinlien)
	            LEFT JOIN collection as cmm ON(cmm.no_collection = mm.no_collection)
	            WHERE bl.no_barreent = {barreent}.no_barreent AND bl.no_mvtmagasin is not null  and (b.typeent = 2 or b.typeent = 3)
	            GROUP BY bl.no_barreent),
	            (SELECT 
	            array_agg(ARRAY[ec.no_entcde::text, NULLIF(FORMAT('%s-%s %s, %s', ec.code_ent & 16383,  to_char(ec.code_ent >> 14, 'FM000000MI'), UPPER(cec.libelle), fo.nom),'- ')])	
	            FROM barrelien as bl LEFT JOIN barreent as b USING(no_barreent)
	            LEFT JOIN entcde as ec USING(no_entcde)
                LEFT JOIN fournisseur as fo USING(no_fournisseur)
	            LEFT JOIN collection as cec ON(cec.no_collection = ec.no_collection)
	            WHERE bl.no_barreent = {barreent}.no_barreent AND  bl.no_entcde is not null and b.typeent = 1
	            GROUP BY bl.no_barreent)
	            )")]
			public string[,] _lienBons;

			/// <summary>
			/// Same pairs as _lienBons, but the key column is keytlr instead of the internal
			/// number.
			/// </summary>
			[JsonIgnore]
			[Description("Lien vers ma clé TLR")]
			[AutoSql(@"array_cat((SELECT 
	            array_agg(ARRAY[mm.keytlr::text, NULLIF(FORMAT('%s-%s %s, %s', mm.code_ent & 16383,  to_char(mm.code_ent >> 14, 'FM000000MI'), UPPER(cmm.libelle), FormatMagasin(m.code_magasin, m.nom, m.ville, m.t_nomsociete)),'- ')])
	            FROM barrelien as bl LEFT JOIN barreent as b USING(no_barreent)
	            LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin)
                LEFT JOIN magasin as m ON(m.no_magasin = mm.no_magasinlien)
	            LEFT JOIN collection as cmm ON(cmm.no_collection = mm.no_collection)
	            WHERE bl.no_barreent = {barreent}.no_barreent AND bl.no_mvtmagasin is not null  and (b.typeent = 2 or b.typeent = 3)
	            GROUP BY bl.no_barreent),
	            (SELECT 
	            array_agg(ARRAY[ec.keytlr::text, NULLIF(FORMAT('%s-%s %s, %s', ec.code_ent & 16383,  to_char(ec.code_ent >> 14, 'FM000000MI'), UPPER(cec.libelle), fo.nom),'- ')])	
	            FROM barrelien as bl LEFT JOIN barreent as b USING(no_barreent)
	            LEFT JOIN entcde as ec USING(no_entcde)
                LEFT JOIN fournisseur as fo USING(no_fournisseur)
	            LEFT JOIN collection as cec ON(cec.no_collection = ec.no_collection)
	            WHERE bl.no_barreent = {barreent}.no_barreent AND  bl.no_entcde is not null and b.typeent = 1
	            GROUP BY bl.no_barreent)
	            )")]
			public string[,] _keyTLRBons;

			private List<BonLien> _LienBons = null;
			private List<BonLien> _KeyTLRBons = null;


			/// <summary>
			/// Built lazily once from _lienBons and then cached. Length / 2 is the row count
			/// because the second dimension is 2: a 3x2 array has Length 6, giving 3 links. The
			/// setter replaces the cached list outright.
			/// </summary>
			[Description("Lien vers les bons avec les clés internes, si disponible")]
			public List<BonLien> LienBons
			{
				get
				{
					if (_LienBons == null)
					{
						if (_lienBons != null)
						{
							_LienBons = new List<BonLien>();
							for (int i = 0; i < _lienBons.Length / 2; i++)
							{
								_LienBons.Add(new BonLien(Convert.ToInt64(_lienBons[i, 0]), _lienBons[i, 1]));
							}
						}
					}
					return _LienBons;
				}
				set
				{
					_LienBons = value;
				}
			}

			/// <summary>
			/// Same conversion as LienBons, over _keyTLRBons. The getter stays null when the query
			/// returned no pairs.
			/// </summary>
			[Description("Lien vers les bons avec le numéro ID de /Stocks/Mouvements (Clé TLR), si disponible")]
			public List<BonLien> LienNoBons
			{
				get
				{
					if (_KeyTLRBons == null && _keyTLRBons != null)
					{
						_KeyTLRBons = new List<BonLien>();
						for (int i = 0; i < _keyTLRBons.Length / 2; i++)
						{
							_KeyTLRBons.Add(new BonLien(Convert.ToInt64(_keyTLRBons[i, 0]), _keyTLRBons[i, 1]));
						}
					}
					return _KeyTLRBons;
				}
				set
				{
					_KeyTLRBons = value;
				}
			}

			/// <summary>
			/// Each non-null filter becomes one condition joined with AND, and the search text is
			/// escaped and matched with ilike on both sides. The option column is parsed from JSON
			/// per row, and store labels are then filled from the system cache for each returned
			/// item.
			/// </summary>
			public static PagedResult<BarreEnt> Load(ContexteMetier ctx, TypeBarres? typeBarres, string Recherche, int? CodeMagasin = null, PagerConfig pager = null)
			{
				var where = new List<string>();
				if (typeBarres != null) { where.Add($"@@TypeEnt = '{(int)typeBarres.Value}'"); }
				if (Recherche != null && Recherche != "") { where.Add($"@@Libelle ilike '%{FormatString.SqlEscape(Recherche)}%'"); }
				if (CodeMagasin != null) { where.Add($"@@CodeMagasin = '{CodeMagasin.Value}'"); }
				AutoSqlQuery<BarreEnt> req = new AutoSqlQuery<BarreEnt>("barreent as f LEFT JOIN magasin as m USING(no_magasin) LEFT JOIN invent as i USING(no_invent)", string.Join(" AND ", where), null, null, "", null, "f.option", (BarreEnt obj, IDataReader reader) =>
				{
					String strtmp = reader.GetString(reader.GetOrdinal("option"));
					if (strtmp != null && strtmp != "")
					{
						obj.Option = SerializableJSON<OptionBarreEnt>.LoadFromJSON(strtmp);
					}
					else
					{
						obj.Option = null;
					}
				});
                PagedResult<BarreEnt> list = PagedQuery<BarreEnt>.Run(ctx, req, pager);
                if (list.Items != null)
                {
                    foreach (BarreEnt be in list.Items)
                    {
	                    NameMagasin(ctx, be);
                    }
                }
                return list;
			}

			/// <summary>
			/// Id wins over Tag. With neither, no condition is added and the first row of the
			/// unfiltered query is returned. Returns null when nothing matches.
			/// </summary>
			public static BarreEnt Load(ContexteMetier ctx, string Id=null, string Tag=null)
			{
				var where = new List<string>();
				if (Id != null) { where.Add($"@@Id = '{FormatString.SqlEscape(Id)}'"); }
				else  if (Tag != null) { where.Add($"@@Tag = '{FormatString.SqlEscape(Tag)}'"); }
				AutoSqlQuery<BarreEnt> req = new AutoSqlQuery<BarreEnt>("barreent as f LEFT JOIN magasin as m USING(no_magasin) LEFT JOIN invent as i USING(no_invent) LEFT JOIN magasin as m1 on(f.no_magasinlien = m1.no_magasin)", string.Join(" AND ", where), null, null, "", null, "f.option", (BarreEnt obj, IDataReader reader) =>
				{
					String strtmp = reader.GetString(reader.GetOrdinal("option"));
					if (strtmp != null && strtmp != "")
					{
						obj.Option = SerializableJSON<OptionBarreEnt>.LoadFromJSON(strtmp);
					}
					else
					{
						obj.Option = null;
					}
				});
				PagedResult<BarreEnt> list = PagedQuery<BarreEnt>.Run(ctx, req);
				if (list.Items != null && list.Items.Count > 0)
				{
					return NameMagasin(ctx, list.Items[0]);
				}
				return null;
			}

			/// <summary>
			/// Store labels come from the system cache. An uncached store gives "Magasin inconnu"
			/// and leaves the code unset. The linked store is resolved only when NoMagasinLien is
			/// set.
			/// </summary>
			static BarreEnt NameMagasin(ContexteMetier ctx, BarreEnt item)
			{
				Magasin mag = ctx.UserParams.SystemCache.Magasins.GetByNo(item.NoMagasin, false);
				if (mag != null)
				{
					item.Magasin = ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.OrdreMagasin, mag.Code, mag.Nom, mag.Ville, mag.NomSociete);
					item.CodeMagasin = mag.Code;
				}
				else
				{
					item.Magasin = "Magasin inconnu";
				}

				if (item.NoMagasinLien != null)
				{
					mag = ctx.UserParams.SystemCache.Magasins.GetByNo(item.NoMagasinLien, false);
					if (mag != null)
					{
						item.MagasinLien = ProcedureFormatage.PMagasin(ctx.UserParams, null, mag.OrdreMagasin, mag.Code, mag.Nom, mag.Ville, mag.NomSociete);
						item.CodeMagasinLien = mag.Code;
					}
					else
					{
						item.MagasinLien = "Magasin inconnu";
					}
				}
				return item;
			}

			public class BonLien
			{
				[Description("Numéro du bon")]
				public long No;
				[Description("Libellé du bon")]
				public string Libelle;
				public BonLien()
				{

				}
				public BonLien(long no, string libelle)
				{
					No = no;
					Libelle = libelle;
				}
			}
		}

		/// <summary>
		/// Batch payload for AddBarres. Every line is attached to IdParent, and nothing is queued
		/// when IdParent is null.
		/// </summary>
		[Description("Object d'inserion de code-barres")]
		public class BarreCodes
		{
			[Description("Identiffiant parent")]
			public long? IdParent;

			[Description("Liste de code-barres")]
			public BarreCode[] Datas;
		}

		[Description("ligne de code-barres")]
		public class BarreCode : IAutoSql
		{
			[Description("Identiffiant")]
			[AutoSql("{barrecode}.no_barrecode")]
			public long? Id;

			[Description("Identiffiant parent")]
			[AutoSql("{barrecode}.no_barreent")]
			public long? IdParent;

			[Description("Code barre")]
			[AutoSql("{barrecode}.code")]
			public string Code;

			[Description("Quantité")]
			[AutoSql("{barrecode}.qte")]
			public int Qte;

			[Description("Date de modification")]
			[AutoSql("{barrecode}.date_modif")]
			public DateTime DateModif;

			[Description("Code d'identification")]
			[AutoSql("{barrecode}.codeid")]
			public string CodeId;

			[Description("Prix d'achat")]
			[AutoSql("{barrecode}.pa")]
			public decimal pa;

			[Description("Prix de vente")]
			[AutoSql("{barrecode}.pv")]
			public decimal pv;

			/// <summary>
			/// Holds the result of a boolean SQL expression in a decimal field.
			/// </summary>
			[Description("Le code-barre est dans la base")]
			[AutoSql("c.no_code is not null")]
			public decimal IsExist;

			[Description("Total Quantité")]
			[AutoSql("{barreent}.t_qte")]
			public int TotalQte;

			/// <summary>
			/// When the pager asks for a single item (Nb == 1), rows with zero quantity are
			/// included; otherwise they are filtered out. Results are always sorted newest CodeId
			/// first, then by Id descending, overriding any sort the caller set.
			/// </summary>
			public static PagedResult<BarreCode> Load(ContexteMetier ctx, long idParent, string Recherche, PagerConfig pager = null)
			{
				var where = new List<string>();
				if (pager != null && pager.Nb == 1)
				{
					where.Add($"@@IdParent = '{idParent}'");
				}
				else
				{
					where.Add($"@@IdParent = '{idParent}' and @@Qte != 0");
				}

				if (Recherche != null && Recherche != "") { where.Add($"@@Code ilike '%{FormatString.SqlEscape(Recherche)}%'"); }
				// A code matches a catalog code of type below 3 or from 14 up, or through
				// calcodage when PrologBase is on. IsExist depends on this join.
				AutoSqlQuery<BarreCode> req = new AutoSqlQuery<BarreCode>($"barrecode as f LEFT JOIN barreent as b USING(no_barreent) LEFT JOIN code as c ON((c.code = f.code and (c.type < 3 or c.type >= 14)) { (ctx.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.code = calcodage(f.code) and c.type =   2)" : "") })", string.Join(" AND ", where));
				if (pager == null) { pager = new PagerConfig(); }
				pager.Sort = "-CodeId,-Id";
				return PagedQuery<BarreCode>.Run(ctx, req, pager);
			}
		}

		public class OptionBarreEnt : SerializableJSON<OptionBarreEnt>
		{
			public bool Defectueux=false;
		}

		/// <summary>
		/// These numeric values are stored in barreent.typeent and appear literally in SQL, for
		/// example typeent 1, 2 and 3 in the link arrays.
		/// </summary>
		public enum TypeBarres : int
		{
			[Description("Inventaire")]
			Inventaire = 0,
			[Description("Réception")]
			Reception = 1,
			[Description("Transfert")]
			Transfert = 2,
			[Description("Validation de Transfert")]
			ControlTrav = 3,
			[Description("Ajustement")]
			Ajutement = 4,
			[Description("Retour fournisseur")]
			RetourFour = 5,
			[Description("Commande")]
			Commande = 6,
			[Description("Commande interne")]
			CommandeInt = 7,
			[Description("Demande de transfert")]
			DemandeTransfert = 8,
			[Description("Retour de transfert")]
			TransfertRetour = 9,
		}


		#endregion


		/// <summary>
		/// Set by NewClass; every property below reads and writes through this table.
		/// </summary>
		TClassTable _BarreEnt;

		protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_BarreEnt = new TClassTable(Parent, new Ref_BarreEnt(), ContexteCMetier);
			return new[] { _BarreEnt };
		}

		#region Propriété

		public long? NoBarreEnt { get { return (long?)_BarreEnt["no_barreent"]; } }
		public long? NoMagasin { get { return (long?)_BarreEnt["no_magasin"]; } set { _BarreEnt["no_magasin"] = value; } }
		public long? NoProfil { get { return (long?)_BarreEnt["no_profil"]; } set { _BarreEnt["no_profil"] = value; } }
		/// <summary>
		/// Setting a linked store to a non-null value deletes every barrelien row, so a transfer
		/// uses either a destination store or links, not both. Setting null leaves links alone.
		/// </summary>
		public long? NoMagasinlien { get { return (long?)_BarreEnt["no_magasinlien"]; } set { _BarreEnt["no_magasinlien"] = value; if (value != null) { _BarreEnt.GetTables("barrelien").RemoveAll(); } } }
		/// <summary>
		/// An inventory entry never counts as closed. Other types are closed once t_n_codes_maj is
		/// non-zero, and a null counts as 0.
		/// </summary>
		public bool isCloture { get { if (TypeEnt == TypeBarres.Inventaire) return false; return ((int?)_BarreEnt["t_n_codes_maj"] ?? 0) != 0; } }
		public long? NoInvent { get { return (long?)_BarreEnt["no_invent"]; } set { _BarreEnt["no_invent"] = value; } }
		public long? NoMembre { get { return (long?)_BarreEnt["no_membre"]; } set { _BarreEnt["no_membre"] = value; } }
		public long? NoSoldeEntete { get { return (long?)_BarreEnt["no_soldeentete"]; } set { _BarreEnt["no_soldeentete"] = value; } }
		public long? NDemarque { get { return (long?)_BarreEnt["ndemarque"]; } set { _BarreEnt["ndemarque"] = value; } }
		public DateTime DateModification
		{
			get { return (DateTime)_BarreEnt["date_modif"]; }
			internal set { _BarreEnt["date_modif"] = value; }
		}

		/// <summary>
		/// Any assignment, including null, clears all barrelien rows.
		/// </summary>
		public TypeUniversalMvt? SousType { get { return (TypeUniversalMvt?)_BarreEnt["soustype"]; } set { _BarreEnt["soustype"] = value != null ? (long?)value : null; _BarreEnt.GetTables("barrelien").RemoveAll(); } }
		public decimal? CoefPa { get { return (decimal?)_BarreEnt["coef_pa"]; } set { _BarreEnt["coef_pa"] = value; } }
		public string Libelle { get { return (string)_BarreEnt["libelle"]; } set { _BarreEnt["libelle"] = value.Trim(); } }
		public string Transporteur { get { return (string)_BarreEnt["transporteur"]; } set { _BarreEnt["transporteur"] = value.Trim(); } }
		public string Tag { get { return (string)_BarreEnt["tag"]; } set { _BarreEnt["tag"] = value?.Trim(); } }
		public TypeBarres? TypeEnt { get { return (TypeBarres?)(int?)_BarreEnt["typeent"]; } set { _BarreEnt["typeent"] = (int?)value; } }
		public long? NoTask
		{
			internal get { return (long?)_BarreEnt["notask"]; }
			set { _BarreEnt["notask"] = value; }
		}
		/// <summary>
		/// A null lienauto reads as false.
		/// </summary>
		public bool LienAuto { get { return (bool?)_BarreEnt["lienauto"] == true; } set { _BarreEnt["lienauto"] = value; } }

		public string Option { get { return (string)_BarreEnt["option"] ?? ""; } set { _BarreEnt["option"] = value; } }
		public string UrlLog { get { return (string)_BarreEnt["urllog"]; } }

		/// <summary>
		/// A null policy reads as PolitiqueDeSaisie.Aucune, so the getter never returns null.
		/// </summary>
		public PolitiqueDeSaisie? PolitiqueDeSaisie
		{
			get
			{
				PolitiqueDeSaisie? p = (PolitiqueDeSaisie?)(int?) _BarreEnt["politiquedesaisie"];
				if (p == null) { return MetierMvt.PolitiqueDeSaisie.Aucune; } return p;
			}
			set { _BarreEnt["politiquedesaisie"] = (int?)value; }
		}

		#endregion

		#region Accesseur

		/// <summary>
		/// Always returns an instance, even when no row matches. MajApi checks IsCreation to detect
		/// that case.
		/// </summary>
		public static MetierBarre LoadFromBarreEnt(ContexteMetier Contexte, long No_BarreEnt)
		{
			MetierBarre met = new MetierBarre();
			met.Load(Contexte, new ChampWhere("barreent", $"barreent.no_barreent = {No_BarreEnt}", "", ""));
			return met;
		}

		public static MetierBarre LoadFromBarreEnt(ContexteMetier Contexte, string Tag)
		{
			MetierBarre met = new MetierBarre();
			met.Load(Contexte, new ChampWhere("barreent", $"barreent.tag = '{FormatString.SqlEscape(Tag)}'", "", ""));
			return met;
		}

		/// <summary>
		/// For Transfert and ControlTrav, the linked store is cleared, duplicate links are deleted,
		/// and numbers not yet linked are appended. Existing links absent from the input are kept.
		/// Example: existing 5, 5, 7 with input 7, 9 gives 5, 7, 9. For any other type every link
		/// is deleted.
		/// </summary>
		public void AddMvtMagasins(long[] NoMvtMagasins)
		{
			if (TypeEnt == TypeBarres.ControlTrav || TypeEnt == TypeBarres.Transfert)
			{
				NoMagasinlien = null;
				TClassTables tables = _BarreEnt.GetTables("barrelien");

				HashSet<long> mem = new HashSet<long>();
				foreach (TClassTable t in tables)
				{
					if (!mem.Contains((long)t["no_mvtmagasin"]))
					{
						mem.Add((long)t["no_mvtmagasin"]);
					}
					else
					{
						t.Delete();
					}
				}

				foreach (long no in NoMvtMagasins)
				{
					if (!mem.Contains(no))
					{
						mem.Add(no);
						TClassTable t = tables.AddNewClassTable();
						t["no_mvtmagasin"] = no;
					}
				}
			}
			else
			{
				foreach (TClassTable deb in _BarreEnt.GetTables("barrelien"))
				{
					deb.Delete();
				}
			}
		}

		/// <summary>
		/// Same merge as AddMvtMagasins, on no_entcde, for receptions only. Other types lose every
		/// link.
		/// </summary>
		public void AddEntCdes(long[] NoEntCdes)
		{
			if (TypeEnt == TypeBarres.Reception)
			{
				TClassTables tables = _BarreEnt.GetTables("barrelien");

				HashSet<long> mem = new HashSet<long>();
				foreach (TClassTable t in tables)
				{
					if (!mem.Contains((long)t["no_entcde"]))
					{
						mem.Add((long)t["no_entcde"]);
					}
					else
					{
						t.Delete();
					}
				}

				foreach (long nomp in NoEntCdes)
				{
					if (!mem.Contains(nomp))
					{
						mem.Add((long)nomp);
						TClassTable t = tables.AddNewClassTable();
						t["no_entcde"] = nomp;
					}
				}
			} else
			{
				foreach (TClassTable deb in _BarreEnt.GetTables("barrelien"))
				{
					deb.Delete();
				}
			}
		}


        /// <summary>
        /// Keys are read from column 0 of each row, and entries that do not convert to a number are
        /// skipped silently. Types other than Reception, Transfert and ControlTrav leave the links
        /// untouched.
        /// </summary>
        public void AddLien(string[,] ListBons)
        {
            if (ListBons == null)
            {
                return;
            }
            List<long> lp = new List<long>();
            for (int i = 0; i < ListBons.GetLength(0); i++)
            {
                try
                {
                    lp.Add(Convert.ToInt64(ListBons[i, 0]));
                }
                catch { }
            }
            switch (TypeEnt)
            {
                case TypeBarres.Reception:
                    {
                        AddEntCdes(lp.ToArray());
                    }
                    break;
                case TypeBarres.Transfert:
                case TypeBarres.ControlTrav:
                    {
                        AddMvtMagasins(lp.ToArray());
                    }
                    break;
            }
        }

        public void AddLien(List<BarreEnt.BonLien> ListBons)
        {
            if (ListBons == null)
            {
                return;
            }
            List<long> lp = new List<long>();
            foreach (BarreEnt.BonLien v in ListBons)
            {
                try
                {
                    lp.Add(Convert.ToInt64(v.No));
                }
                catch { }
            }
            switch (TypeEnt)
            {
                case TypeBarres.Reception:
                    {
                        AddEntCdes(lp.ToArray());
                    }
                    break;
                case TypeBarres.Transfert:
                case TypeBarres.ControlTrav:
                    {
                        AddMvtMagasins(lp.ToArray());
                    }
                    break;
            }
        }

        /// <summary>
        /// The given numbers are keytlr values: they are translated to internal order or movement
        /// numbers by SQL before the merge.
        /// </summary>
        public void AddNoLien(ContexteMetier ctx, List<BarreEnt.BonLien> ListNoBons)
        {
            if (ListNoBons == null)
            {
                return;
            }
            List<long> lp = new List<long>();
            foreach (BarreEnt.BonLien v in ListNoBons)
            {
                try
                {
                    lp.Add(Convert.ToInt64(v.No));
                }
                catch { }
            }
            switch (TypeEnt)
            {
                case TypeBarres.Reception:
                    {
                        lp = ctx.SqlList<long>("SELECT no_entcde FROM entcde WHERE keytlr IN (" + String.Join(",", lp) + ")");
                        AddEntCdes(lp.ToArray());
                    }
                    break;
                case TypeBarres.Transfert:
                case TypeBarres.ControlTrav:
                    {
                        lp = ctx.SqlList<long>("SELECT no_mvtmagasin FROM mvtmagasin WHERE keytlr IN (" + String.Join(",", lp) + ")");
                        AddMvtMagasins(lp.ToArray());
                    }
                    break;
            }
        }

        public List<BonLien> GetBonLiens()
        {
            List<BonLien> bons = new List<BonLien>();
            foreach (TClassTable bl in _BarreEnt.GetTables("barrelien"))
            {
                bons.Add(new BonLien(bl, _BarreEnt));
            }
            return bons;
        }

        /// <summary>
        /// A link yields its order number when set, otherwise its movement number. A link with
        /// neither is left out.
        /// </summary>
        public List<long> GetLienNos()
        {
            List<long> bons = new List<long>();
            foreach (BonLien bl in GetBonLiens())
            {
                if (bl.NoEntCde != null)
                {
                    bons.Add((long)bl.NoEntCde);
                }
                else if (bl.NoMvtMagasin != null)
                {
                    bons.Add((long)bl.NoMvtMagasin);
                }
            }
            return bons;
        }

        public long LienCount
        {
            get
            {
                return _BarreEnt.GetTables("barrelien").Count;
            }
        }

        public class BonLien : MetierData
        {
            TClassTable _BarreLien;
            public long? NoEntCde { get { return (long?)_BarreLien["no_entcde"]; } }
            public long? NoMvtMagasin { get { return (long?)_BarreLien["no_mvtmagasin"]; } }


            public BonLien(TClassTable BarreLien, TClassTable BarreEnt) : base(BarreEnt)
            {
                _BarreLien = BarreLien;
            }
        }


        #endregion

        /// <summary>
        /// Transfer-like types need a source store (2) and either a destination store or at least
        /// one link (3), and the two stores must differ (4). Example: NoMagasin 3 and NoMagasinlien
        /// 3 give [4]. Any other type only needs a store (1).
        /// </summary>
        [ErreurAttribut(@"1 : Le magasin est manquant.
                          2 : Le magasin émetteur est manquant.
                          3 : Le magasin récepteur est manquant.
                          4 : Le magasin émetteur et le magasin récepteur sont identiques.")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			List<int> lret = new List<int>();

			TClassTables tt = _BarreEnt.GetTables("barrelien");
			if (TypeEnt == TypeBarres.Transfert || TypeEnt == TypeBarres.DemandeTransfert || TypeEnt == TypeBarres.CommandeInt || TypeEnt == TypeBarres.TransfertRetour)
			{
				if (NoMagasin == null)
				{
					lret.Add(2);
				}

				if (NoMagasinlien == null && tt.Count == 0)
				{
					lret.Add(3);
				}
				else if (NoMagasin == NoMagasinlien)
				{
					lret.Add(4);
				}
			}
			else if (NoMagasin == null)
			{
				lret.Add(1);
			}
			return lret;
		}

        /// <summary>
        /// Serialises updates of one entry. Under olock, listLock is searched for an object equal
        /// in value to the entry number, and the number is boxed and added when absent. Locking
        /// that shared instance makes two calls for the same entry wait on each other. The entry is
        /// listed in listTraitement while the type-specific update runs.
        /// </summary>
        private Uri Maj(ContexteReplicateur ctx, IWebServiceSession session, string sessionID, string options = "", EndCloture endCloture=null)
        {
            object l=null;
            lock (olock)
            {
                List<object> dellis = new List<object>();
                foreach (object o in listLock)
                {
                    if (Convert.ToInt64(o) == NoBarreEnt)
                    {
                        l = o;
                        break;
                    }
                    if (System.Threading.Monitor.TryEnter(o))
                    {
                        System.Threading.Monitor.Exit(o);
                        dellis.Add(0);                        
                    }
                }
                if (dellis.Count > 0)
                {
                    foreach (object o in dellis)
                    {
                        listLock.Remove(o);
                    }
                }
                if (l == null)
                {
                    l = (long)NoBarreEnt;
                    listLock.Add(l);
                }
            }
            lock (l)
            {
                if (!listTraitement.Contains((long)NoBarreEnt))
                {
                    listTraitement.Add((long)NoBarreEnt);
                }
                try
                {
                    Uri uri = null;
                    String str = null;
                    // Inventory uses the entry's current inventory and store. Transfer-like types
                    // receive endCloture, and types with no case leave str and uri null.
                    switch (TypeEnt)
                    {
                        case TypeBarres.Inventaire:
                            {
                                str = MAJInvBar(ctx, session, NoInvent, NoMagasin, sessionID, options)?.GetLienURL(false);
                                uri = ctx.WebAPI.CreateURI(str);
                            }
                            break;
                        case TypeBarres.Reception:
                        case TypeBarres.Ajutement:
                        case TypeBarres.RetourFour:
                        case TypeBarres.Commande:
                            {
                                str = MAJBarreMVT(ctx, session, sessionID, options)?.GetLienURL(false);
                                uri = ctx.WebAPI.CreateURI(str);
                            }
                            break;
                        case TypeBarres.Transfert:
                        case TypeBarres.ControlTrav:
                        case TypeBarres.CommandeInt:
                        case TypeBarres.DemandeTransfert:
                        case TypeBarres.TransfertRetour:
                            {
                                str = MAJBarreTra(ctx, session, sessionID, options, endCloture)?.GetLienURL(false);
                                uri = ctx.WebAPI.CreateURI(str);
                            }
                            break;
                    }

                    // barreent.urllog is updated only when the update produced a log URL.
                    if (str != null)
                    {
                        ctx.SendToReplicateur(new InsUpdateMagic("barreent", new Field[] { new Field("urllog", str) }, NoBarreEnt), Constantes.RepPriorities.Priority0, Constantes.JobTypes.Upload);
                    }
                    return uri;
                }
                finally
                {
                    // Clearing the session key lets MajApi accept the next request for this entry,
                    // and removing the entry from listTraitement makes GetBarreClotureTermine
                    // return false again.
                    if (session != null)
                    {
                        session.SetData<Object>(sessionID, null);
                    }
	                if (listTraitement.Contains((long)NoBarreEnt))
	                {
		                listTraitement.Remove((long)NoBarreEnt);
	                }
                }
            }
        }
    

        /// <summary>
        /// Sequence appended to the millisecond timestamp in CodeId values. It restarts at 0
        /// whenever the timestamp changes.
        /// </summary>
        static int cptCodeid = 0;
        /// <summary>
        /// Takes the same per-entry lock as Maj. Only inventory entries do anything. Options with
        /// ",annuler" appended are used against the old inventory and store when both are known,
        /// then the current inventory is updated when it and the store are set. Example: options ""
        /// becomes ",annuler", which GetOptions reads as {annuler: ""}.
        /// </summary>
        private Uri MajMove(ContexteMetier ctx, IWebServiceSession session, long? noInventOld, long? noMagasinOld, string sessionID, string options = "")
        {
            object l = null;
            lock (olock)
            {
                List<object> dellis = new List<object>();
                foreach (object o in listLock)
                {
                    if (Convert.ToInt64(o) == NoBarreEnt)
                    {
                        l = o;
                        break;
                    }
                    if (System.Threading.Monitor.TryEnter(o))
                    {
                        System.Threading.Monitor.Exit(o);
                        dellis.Add(0);
                    }
                }
                if (dellis.Count > 0)
                {
                    foreach (object o in dellis)
                    {
                        listLock.Remove(o);
                    }
                }
                if (l == null)
                {
                    l = (long)NoBarreEnt;
                    listLock.Add(l);
                }
            }
            lock (l)
            {
                if (!listTraitement.Contains((long)NoBarreEnt))
                {
                    listTraitement.Add((long)NoBarreEnt);
                }
                try
                {
                    switch (TypeEnt)
                    {
                        case TypeBarres.Inventaire:
                            {
                                if (noInventOld != null && noMagasinOld != null)
                                {
                                    String str = MAJInvBar(ctx, session, noInventOld, noMagasinOld, sessionID, options + ",annuler").GetLienURL(false);
                                }
                                if (NoInvent != null)
                                {
                                    if (NoMagasin != null)
                                    {
                                        String str = MAJInvBar(ctx, session, NoInvent, NoMagasin, sessionID, options).GetLienURL(false);
                                        return ctx.WebAPI.CreateURI(str);
                                    }
                                }
                            }
                            break;
                    }
                   
                    return null;
                }
                finally
                {
                    if (session != null)
                    {
                        session.SetData<Object>(sessionID, null);
                    }
	                if (listTraitement.Contains((long)NoBarreEnt))
	                {
		                listTraitement.Remove((long)NoBarreEnt);
	                }
                }
            }
        }

        /// <summary>
        /// Returns true while a Maj or MajMove call for that entry number is inside its locked
        /// section.
        /// </summary>
        public static bool GetBarreClotureTermine(long noBarreEnt)
        {
            if (listTraitement.Contains((long)noBarreEnt))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses "key:value" pairs separated by commas into lower-cased, trimmed keys and values.
        /// The first occurrence of a key wins, a key without a colon maps to "", and text after a
        /// second colon is dropped. Example: "ClotureAuto:TRUE, reliquat:False,clotureauto:auto"
        /// gives {clotureauto: true, reliquat: false}.
        /// </summary>
        public static Dictionary<string, string> GetOptions(string options)
        {
            Dictionary<string, string> op = new Dictionary<string, string>();
            foreach (string o in options.Split(','))
            {
                if (o.Trim() != "")
                {
                    string[] so = o.Trim().Split(':');
                    so[0] = so[0].Trim().ToLower();
                    if (!op.ContainsKey(so[0]))
                    {
                        if (so.Length > 1)
                        {
                            op.Add(so[0], so[1].Trim().ToLower());
                        }
                        else
                        {
                            op.Add(so[0], "");
                        }
                    }

                }
            }
            return op;
        }

        /// <summary>
        /// Defaults to the entry's store and returns "" when neither is set.
        /// </summary>
        private string GetNomMagasin(ContexteMetier ContexteMetier, long? noMagasin = null)
        {
            if (noMagasin == null)
            {
                noMagasin = NoMagasin;
            }
            if (noMagasin != null)
            {
                var mag = ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(noMagasin, true);
                return ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, mag.Code, mag.Nom, mag.Ville, mag.NomSociete);
            }
            return "";
        }

        private string GetNomMagasinLien(ContexteMetier ContexteMetier)
        {
            if (NoMagasinlien != null)
            {
                var mag = ContexteMetier.UserParams.SystemCache.Magasins.GetByNo(NoMagasinlien, true);
                return ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, mag.Code, mag.Nom, mag.Ville, mag.NomSociete);
            }
            return "";
        }
        /// <summary>
        /// Applies the scanned quantities to one inventory and store, or reverses them when the
        /// annuler option is present. Returns early with a warning when no inventory can be found
        /// or prepared, when the store has no inventory row, when the format is wrong, or when the
        /// inventory is inactive. Quantities are written as replication instructions inside the
        /// business object's own transaction.
        /// </summary>
        private ULogInfo MAJInvBar(ContexteMetier ContexteMetier, IWebServiceSession session, long? noInvent, long? noMagasin, string sessionID, string options = "")
        {
            using (ContexteMetier.UseLog("MAJ-INV", true, true, false))
            {
                if (noMagasin == null)
                {
                    noMagasin = NoMagasin;
                }

                ULog ulog = ContexteMetier.Logs;
                string str;
                str = $"Mise à jour de : «{Libelle}»";
                ulog.Info(str);
                //options
                Dictionary<string, string> opts = GetOptions(options);

                string strmag = GetNomMagasin(ContexteMetier, noMagasin);

                /* Mettre à jour l'invent si celui ci est non spécifié et que l'autoinvent est spécifié*/
                if (opts.ContainsKey("autoinvent") && noInvent == null && opts["autoinvent"] == "true")
                {
                    ulog.Info(LoadPack.StringFormat("La préparation automatique de l'inventaire «{0}» pour le magasin {1}  !", Libelle, strmag));
                    List<long> noCritmodList = new List<long> { };
                    // Collects the distinct model criteria matched by the scanned codes; no
                    // inventory is prepared when none is found.
                    ContexteMetier.SQLReader($"SELECT distinct no_critmod FROM barrecode as b LEFT JOIN code as c ON(c.code = b.code and (c.type <= 2 or c.type > 13)) LEFT JOIN critcode as cc USING(no_code)  WHERE no_barreent = {NoBarreEnt}", (SQLReaderResult data) =>
                    {
                        noCritmodList.Add(data.DataReader.GetInt64(0));
                    });
                    if (noCritmodList.Count == 0)
                    {
                        ulog.Warning(LoadPack.StringFormat("Aucun critère n'a été trouvé pour l'inventaire automatique."));
                        return SUlogInfo.GetUlogInfo(ulog);
                    }
                    try
                    {
                        // The filter keeps only those models and the single target store, and its
                        // XML becomes the new inventory's filter.
                        var uf = ContexteMetier.CreateFilter("");
                        uf.FilterQuery("FROM modele, critmod, magasin");
                        uf.ExcludeAll("Modele");
                        foreach (long l in noCritmodList)
                        {
                            uf.Include("Modele", l.ToString());
                        }
                        uf.ExcludeAll("Magasin");
                        uf.Include("Magasin", noMagasin?.ToString());
                        MetierInventaire ip;
                        // The entry's own inventory number decides between creating a new
                        // inventory and reloading the existing one.
                        if (NoInvent == null)
                        {
                           ip = MetierInventaire.CreateInvent();
                        }
                        else
                        {
                            ip = MetierInventaire.LoadInvent(ContexteMetier, NoInvent.Value.ToString());
                        }

                        {
                            // The inventory is dated the day before the entry's modification date
                            // and set to Creation before preparation. Its number is then written
                            // back to barreent.no_invent.
                            ip.SetInventDate(DateModification.Date.AddDays(-1));
                            ip.SetInventLibelle(Libelle);
                            ip.SetInventFiltreXML(uf.XMLFilter);
                            ip.SetInventState(InventaireStates.Creation);
                            ip.PreparationInventaire(ContexteMetier);
                            noInvent = ip.GetInventNoInvent();
                            ContexteMetier.SendToReplicateur(new InsUpdateMagic("barreent", new Field[] { new Field("no_invent", noInvent) }, NoBarreEnt), Constantes.RepPriorities.Priority0, Constantes.JobTypes.Upload);
                            ulog.Info(LoadPack.StringFormat("La préparation de l'inventaire «{0}» s'est terminée sans erreur !", Libelle));
                        }
                    }
                    catch (Exception tciex)
                    {
                        // A licence violation anywhere in the exception chain becomes a warning
                        // with the error's title, cause and solution, and the update continues.
                        // Any other exception is rethrown.
                        UEG_Exception ueg = UEG_Exception.SearchFirstMatchingException(tciex, UError.UERR_SYS_LICENCE_VIOLATION);

                        if (ueg != null)
                        {
                            ulog.Warning(ueg.UError.Titre + "\n\n" + ueg.UError.Cause + "\n\n" + ueg.UError.Solution);
                        }
                        else
                        {
                            throw;
                        }
                    }

                }

                if (noInvent == null)
                {
                    ulog.Warning(LoadPack.StringFormat("Aucun inventaire n'a été sélectionné."));
                    return SUlogInfo.GetUlogInfo(ulog);
                }

                // The presence of the annuler key enables reversal whatever its value.
                bool annuler = false;
                if (opts.ContainsKey("annuler"))
                {
                    annuler = true;
                    str = $"Mode annulation : «{Libelle}»";
                    ulog.Info(str);
                }
                // The status text is stored under the session key.
                session.SetData<object>(sessionID, str);
                bool Tproblem = false;
                try
                {
                    string noInvMagasin = null;
                    string LibelleInvent = null;
                    bool actif = false;
                    // Reads the inventory label, this store's inventory row, the format column,
                    // and an active flag that is true only when the inventory is not quarantined
                    // and its state is 2, with nulls defaulting to those values. The row is used
                    // only when newformat is not null.
                    ContexteMetier.SQLReader($@"SELECT i.libelle, im.no_invmagasin, i.newformat,  COALESCE(i.quarantaine, 0)  = 0 and COALESCE(i.state, 2) = 2 as invactif
FROM  invent AS i
LEFT JOIN invmagasin AS im ON (im.no_invent = i.no_invent AND im.no_magasin = {noMagasin})
WHERE i.no_invent = {noInvent}",
                    (SQLReaderResult data) =>
                    {
                        if (!data.DataReader.IsDBNull(2))
                        {
                            LibelleInvent = data.DataReader.GetString(0);
                            noInvMagasin = data.DataReader.GetString(1);
                            if (!data.DataReader.GetBoolean(2))
                            {
                                ulog.Warning(LoadPack.StringFormat("L'inventaire n'a pas le bon format"));
                                noInvMagasin = null;
                            }
                            if (noInvMagasin == null)
                            {
                                ulog.Warning(LoadPack.Translate("L'inventaire disponible sur ce poste ou le magasin ne correspond pas!"));
                            }
                            actif = data.DataReader.GetBoolean(3);
                        }
                    });

                    if (noInvMagasin == "" || noInvMagasin == null)
                    {
                        return SUlogInfo.GetUlogInfo(ulog);
                    }
                    if (!actif)
                    {
                        ulog.Info(LoadPack.Translate("L'inventaire est clôturé, en quarantaine ou en cours de création. Il ne peut être mis à jour"));
                        return SUlogInfo.GetUlogInfo(ulog);
                    }
                    ulog.Info(LoadPack.StringFormat("Fichier «{0}», concernant le magasin {1} et l'inventaire «{2}»...", Libelle, strmag, LibelleInvent));

                    HashSet<long> critmods = new HashSet<long> { };
                    List<String> codesi = new List<String> { };
                    // Only rows not yet applied are read, or every row in annuler mode. The C#
                    // bool is interpolated as True or False. Column 8 is null for unknown codes
                    // and column 2 is null for models absent from the inventory.
                    string sql = $@"SELECT ic.no_barrecode, cc.no_critmod, inc.no_critmod, ic.code, a.no_article, cc.no_libtaille, ic.qte, ic.qtemaj, cc.no_critmod 
FROM barrecode AS ic
LEFT JOIN barreent as be USING(no_barreent)
LEFT JOIN code AS co ON((co.type <= 2 or co.type >= 14) AND ic.code = co.code {(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (co.type = 2 and co.code = substr(ic.code, 1, length(btrim(ic.code)) - 1))" : "") } { (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (co.type = 2 and co.code = calcodage(ic.code))" : "") })
LEFT JOIN critcode AS cc USING(no_code)
LEFT JOIN invnewcritmod AS inc ON(inc.no_critmod = cc.no_critmod AND inc.no_invent = {noInvent})
LEFT JOIN article AS a ON(cc.no_critmod = a.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin = {noMagasin})
WHERE be.no_barreent = '{NoBarreEnt}' and (ic.qte <> ic.qtemaj or {annuler})  ";
                    RepGestionBase.Replication.Instructions imaginvent = new RepGestionBase.Replication.Instructions();
                    // The instructions are built and committed inside BeginTransation of this
                    // business object, separate from the caller's commit.
                    BeginTransation(ContexteMetier, true);
                    try
                    {
                        ContexteMetier.SQLReader(sql, (SQLReaderResult data) =>
                        {
                            string codebarre = data.DataReader.GetString(3).Trim();
                            // Unknown codes are counted as processed and listed once each for the
                            // final warning.
                            if (data.DataReader.IsDBNull(8))
                            {
                                ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                                if (!codesi.Contains(codebarre))
                                {
                                    codesi.Add(codebarre);
                                }
                            }
                            else
                            {
                                ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                                long no_critmod = data.DataReader.GetInt64(1);
                                // Models missing from the inventory are only collected for the
                                // report; no instruction is queued for them.
                                if (data.DataReader.IsDBNull(2))
                                {
                                    if (!critmods.Contains(no_critmod))
                                    {
                                        critmods.Add(no_critmod);
                                    }
                                }
                                else
                                {
                                    string arni = data.DataReader.GetString(4);
                                    string ltlibelle = data.DataReader.GetString(5);
                                    string no_BC = data.DataReader.GetString(0);

                                    MagicField updateArticle = new MagicField("no_article", arni == null ? "" : arni);
                                    // When the store has no article for this size,
                                    // InstArticleSansPrix creates one. The magic field no_article
                                    // then carries the created key into the following
                                    // invnewarticle instruction.
                                    if (arni == null)
                                    {
                                        InstArticleSansPrix instArticle = new InstArticleSansPrix(no_critmod.ToString(), noMagasin.Value.ToString(), ltlibelle);
                                        instArticle.Fields.Add(updateArticle);
                                        imaginvent.Add(instArticle);
                                    }

                                    Fields temp = new Fields();
                                    temp.Add(updateArticle);
                                    temp.Add(new Field("no_invmagasin", noInvMagasin));
                                    // The delta is qte - qtemaj, or -qtemaj when reversing.
                                    // Example: qte 6 and qtemaj 2 give 4, and reversing a row with
                                    // qtemaj 6 gives -6. A zero delta queues nothing.
                                    int detq = data.DataReader.GetInt32(6);
                                    int tqte = data.DataReader.GetInt32(7);
                                    if ((annuler ? -tqte : (detq - tqte)) != 0)
                                    {
                                        temp.Add(new UField("qsi", annuler ? -tqte : (detq - tqte)));

                                        // The same delta goes to qsi of the matching invnewarticle
                                        // row and to qtemaj of the barrecode row.
                                        InstInsertToUpdateMagic upin = new InstInsertToUpdateMagic("invnewarticle", temp);
                                        upin.ForceUpdateMaster = false;
                                        imaginvent.Add(upin);
                                        InsUpdateMagic instbar = new InsUpdateMagic("barrecode", new Field[] { new UField("qtemaj", annuler ? -tqte : (detq - tqte)) }, no_BC);
                                        imaginvent.Add(instbar);
                                    }
                                }
                            }
                        });
                        // Instructions are saved through SauvegardeParBlock with block size 1000
                        // and the store number, as an Inventaire job, and then committed.
                        SauvegardeParBlock(1000, imaginvent, new string[] { noMagasin.ToString() }, JobTypes: Constantes.JobTypes.Inventaire);
                        Commit();
                    }
                    catch (CancelException)
                    {
                        // A cancel rolls back but continues to the unknown-code and missing-model
                        // reports. Any other error rolls back and reaches the outer catch.
                        RollBack();
                    }
                    catch
                    {
                        RollBack();
                        throw;
                    }

                    if (codesi.Count > 0)
                    {
                        List<string> codesisort = new List<string> (codesi);
                        codesisort.Sort();
                        ulog.Warning(LoadPack.StringFormat("Liste des codes barres inconnus dans l'inventaire : {0}", StringSQL.GenerationIN(codesisort)));
                    }

                    if (critmods.Count > 0)
                    {
                        ulog.Info(LoadPack.Translate("Les modèles suivants ne font pas partie de l'inventaire : "));
                        ContexteMetier.SQLReader($@"SELECT mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4
                                                FROM critmod AS cm   
                                                LEFT JOIN modele AS mod ON (mod.no_modele = cm.no_modele) 
                                                LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = cm.no_niveau1)
                                                LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = cm.no_niveau2)
                                                LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = cm.no_niveau3)
                                                LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = cm.no_niveau4)
                                                WHERE cm.no_critmod IN({StringSQL.GenerationIN(critmods)}) 
                                                ORDER BY  mod.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle", (SQLReaderResult data) =>
                        {
                            ulog.Warning(LoadPack.StringFormat("{0} {1}", data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(), FormatString.SansChaineVide(data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")), data.DataReader.GetString(data.DataReader.GetOrdinal("niv4")))));
                        });

                    }

                    ulog.Info(LoadPack.Translate("Mise à jour terminée"));
                }
                catch (Exception e)
                {
                    // Each exception in the inner chain is logged as HTML with its source and
                    // stack. When any of them is a CancelException, the finally block throws a new
                    // CancelException instead of returning the log.
                    while (e != null)
                    {
                        ulog.Error(e.Message.Replace("\n", "<br/>") + "<br/><br/><i>" + e.Source.Replace("\n", "<br/>") + e.StackTrace.Replace("\n", "<br/>") + "</i>");
                        if (e is CancelException)
                        {
                            Tproblem = true;
                        }
                        e = e.InnerException;
                    }
                }
                finally
                {
                    if (Tproblem)
                    {
                        throw new CancelException();
                    }
                }
                return SUlogInfo.GetUlogInfo(ulog);
            }
        }

        /// <summary>
        /// Builds one insert or update instruction for a scanned line, choosing by whether Id is
        /// set. Codes are trimmed and stripped of leading zeros, so " 0012345 " is stored as
        /// "12345". A missing CodeId gets "milliseconds-sequence", and two lines in the same
        /// millisecond T get "T-1" and "T-2".
        /// </summary>
        private static RepGestionBase.Replication.Instruction instructionsBarre(long? noBarreEnt, BarreCode bc)
        {
            if (bc.CodeId == null)
            {
                DateTimeOffset dto = DateTimeOffset.UtcNow;
                long secondsSince1970 = dto.ToUnixTimeMilliseconds();
                if (secondsSince1970old != secondsSince1970)
                {
                    secondsSince1970old = secondsSince1970;
                    cptCodeid = 0;
                }
                secondsSince1970old = secondsSince1970;

                bc.CodeId = $@"{secondsSince1970}-{(cptCodeid = cptCodeid + 1)}";
            }

            if (bc.Id == null)
            {
                // New lines write qte through UField, while updates write it through Field.
                return new InsInsertMagic("barrecode", new Field[] {
                        new Field("no_barreent", noBarreEnt.Value),
                        new Field("code", bc.Code.Trim().TrimStart('0')),
                        new UField("qte", bc.Qte),
                        new Field("date_modif", StringSQL.FormatSQLDateTime(bc.DateModif)),
                        new Field("codeid", bc.CodeId),
                        new Field("pa", bc.pa),
                        new Field("pv", bc.pv)
                    });
            }
            else
            {
                return new InsUpdateMagic("barrecode", new Field[] {
                        new Field("no_barreent", noBarreEnt.Value),
                        new Field("code", bc.Code.Trim().TrimStart('0')),
                        new Field("qte", bc.Qte),
                        new Field("date_modif", StringSQL.FormatSQLDateTime(bc.DateModif)),
                        new Field("codeid", bc.CodeId),
                        new Field("pa", bc.pa),
                        new Field("pv", bc.pv)
                    }, bc.Id.Value);
            }
        }

        /// <summary>
        /// Queues one line for this entry at top priority as an upload job.
        /// </summary>
        public void AddBarre(ContexteMetier ContexteMetier, BarreCode bc)
        {
            ContexteMetier.SendToReplicateur(instructionsBarre((long?)NoBarreEnt, bc), Constantes.RepPriorities.Priority0, Constantes.JobTypes.Upload);
        }

        /// <summary>
        /// The code is normalised the same way as in instructionsBarre before its no_dispotaille is
        /// looked up. Nothing happens when the code is not in the catalog.
        /// </summary>
        public static void SetBarreCode(ContexteReplicateur ctx, IWebServiceSession session, string idParent, string code, long qte)
        {
            var so = ctx.SQLReader($@"SELECT no_dispotaille FROM critcode as cc LEFT JOIN code as c USING(no_code) WHERE code = '{FormatString.SqlEscape(code.Trim().TrimStart('0'))}' and (type < 3 or type >= 14)");
            if (so != null)
            {
                SetBarre(ctx, session, idParent, ((long?)so)?.ToString(), qte);
            }
        }


        /// <summary>
        /// Sets an absolute quantity for one size of one entry. Every scanned line whose code maps
        /// to that no_dispotaille is read newest CodeId first. The newest line receives the new
        /// qte, the sum of all their qtemaj values and a fresh CodeId, and the others are zeroed.
        /// Example: lines (3,1) newest and (2,2) give (qte, 3) and (0,0).
        /// </summary>
        public static void SetBarre(ContexteReplicateur ctx, IWebServiceSession session, string idParent, string noDispotaille, long qte)
        {
            if (idParent != null && noDispotaille != null)
            {
                var instructions = new RepGestionBase.Replication.Instructions();

                int i = 0;
                // The one-element array gives the list its anonymous element type, and Clear
                // empties it before use.
                var listeCode = new[] { new { code = "", qte = 0, qtemaj = 0, id = (long?)null } }.ToList();
                listeCode.Clear();

                long totalQteMaj = 0;

                ctx.SQLReader($@"SELECT code, qte, qtemaj, no_barrecode 
                                                FROM barrecode LEFT JOIN code USING(code) LEFT JOIN critcode USING(no_code) WHERE no_barreent = '{FormatString.SqlEscape(idParent)}' and no_dispotaille = '{FormatString.SqlEscape(noDispotaille)}' and (type < 3 or type >= 14) ORDER BY codeid desc", (data) =>
                {

                    int MqteMaj = data.DataReader.GetInt32(2);
                    totalQteMaj += MqteMaj;
                    listeCode.Add(new { code = data.DataReader.GetString(0), qte = data.DataReader.GetInt32(1), qtemaj = MqteMaj, id = (long?)data.DataReader.GetInt64(3) });
                });

                foreach (var mlc in listeCode)
                {
                    if (i == 0)
                    {
                        DateTimeOffset dto = DateTimeOffset.UtcNow;
                        long secondsSince1970 = dto.ToUnixTimeMilliseconds();
                        instructions.Add(new InsUpdateMagic("barrecode", new Field[] { new Field("qte", qte), new Field("qtemaj", totalQteMaj), new Field("date_modif", DateTime.Now), new Field("codeid", $@"{secondsSince1970}-1") }, mlc.id.Value));
                    }
                    else
                    {
                        instructions.Add(new InsUpdateMagic("barrecode", new Field[] { new Field("qte", 0), new Field("qtemaj", 0), new Field("date_modif", DateTime.Now) }, mlc.id.Value));
                    }
                    i++;
                }

                // With no existing line, a new one is inserted using the catalog code read last in
                // type order, so the highest-typed code wins, and qtemaj is 0. Nothing is inserted
                // when the size has no code.
                if (listeCode.Count == 0)
                {
                    string code = "";
                    ctx.SQLReader($"SELECT code  FROM code LEFT JOIN critcode USING(no_code) WHERE no_dispotaille = '{FormatString.SqlEscape(noDispotaille)}' and (type < 3 or type >= 14) ORDER BY type", (data) =>
                    {
                       code = data.DataReader.GetString(0);
                    });
                    if (code != "")
                    {
                        DateTimeOffset dto = DateTimeOffset.UtcNow;
                        long secondsSince1970 = dto.ToUnixTimeMilliseconds();
                        instructions.Add(new InsInsertMagic("barrecode", new Field[] { new Field("code", code), new Field("qte", qte), new Field("qtemaj", totalQteMaj), new Field("date_modif", DateTime.Now), new Field("codeid", $@"{secondsSince1970}-1"), new Field("no_barreent", idParent) }));
                    }
                }
                // Everything is sent as one batch. An empty batch is still passed to
                // SendToReplicateur.
                ctx.SendToReplicateur(instructions, Constantes.RepPriorities.Priority0, Constantes.JobTypes.Upload);
            }
        }

        public static void AddBarre(ContexteReplicateur ctx, IWebServiceSession session, BarreCode bc)
        {
            if (bc.IdParent != null)
                ctx.SendToReplicateur(instructionsBarre(bc.IdParent, bc), Constantes.RepPriorities.Priority0, Constantes.JobTypes.Upload);
        }

        /// <summary>
        /// Lines are queued only when the batch has a parent, so a null IdParent sends an empty
        /// batch.
        /// </summary>
        public static void AddBarres(ContexteReplicateur ctx, IWebServiceSession session, BarreCodes bcs)
        {
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
            foreach (var bc in bcs.Datas)
            {
                if (bcs.IdParent != null)
                    instructions.Add(instructionsBarre(bcs.IdParent, bc));
            }
            ctx.SendToReplicateur(instructions, Constantes.RepPriorities.Priority0, Constantes.JobTypes.Upload);
        }

		#region ApiWeb
		/// <summary>
		/// The session key acts as a per-entry busy marker: under mutex, a call returns null when
		/// the key already holds data, otherwise it stores "" and proceeds. Every failure path here
		/// clears the key before throwing, and Maj clears it in its finally block.
		/// </summary>
		public static Uri MajApi(ContexteReplicateur ctx, IWebServiceSession session, long NoBarreEnt, string options = "", EndCloture endCloture = null)
		{
		    String sessionID = GetSession(NoBarreEnt);
	        lock (mutex)
	        {
		        if (session.GetData<object>(sessionID, null) != null)
		        {
			        return null;
		        }
		        session.SetData<object>(sessionID, "");
	        }

		    // A missing entry still comes back as an instance in creation state, which is rejected
		    // like a closed entry.
		    MetierBarre mb = LoadFromBarreEnt(ctx, NoBarreEnt);
		    if (mb == null || mb.IsCreation())
		    {
			    session.SetData<object>(sessionID, null);
			    throw new Exception($"Impossible de charger la saisie, le numéro {NoBarreEnt} n'existe pas");
		    }
		    if (mb.isCloture)
		    {
			    session.SetData<object>(sessionID, null);
			    throw new Exception($"Impossible de modifier la saisie, la saisie {NoBarreEnt} est cloturée");
		    }
		    return mb.Maj(ctx, session, sessionID, options, endCloture);
		}

        /// <summary>
        /// Key shared by MajApi, Sauvegarde and the update methods for the session data of one
        /// entry.
        /// </summary>
        public static string GetSession(long NoBarreEnt)
        {
		    return $"barreentmaj:{NoBarreEnt}";
		}

		/// <summary>
		/// Transfer-like types are delegated to MetierMvt.MiseTransfertBarreEnt, which fills ulog.
		/// Remainders (reliquat) are on unless the option is exactly "reliquat:false".
		/// </summary>
		private ULogInfo MAJBarreTra(ContexteMetier ctx, IWebServiceSession session, string sessionID, string options, EndCloture endCloture = null)
		{
			bool reliquat = true;
			Dictionary<string, string> optionsDic = GetOptions(options);
			if (optionsDic.ContainsKey("reliquat")) { reliquat = optionsDic["reliquat"] != "false"; }
			ULog ulog = null;
            // With LienAuto on a Transfert, movements are looked up the same way
            // AutoSelectionDesCommandes looks up orders. The query keeps open quantity matched by
            // the scanned codes in the entry's store, maj = 2, not cancelled, the linked store
            // when set, and a collection starting less than 200 days ago. Any results are linked
            // and the entry saved with reload before delegating.
            if (LienAuto)
            {
				if (TypeEnt == TypeBarres.Transfert)
				{
					var tloMouvementMagasin = ctx.SqlList<long>($"SELECT distinct no_mvtmagasin FROM mvtlig as l LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) LEFT JOIN collection as co USING(no_collection) LEFT JOIN mvtdet as d USING(no_mvtlig) LEFT JOIN article as a USING(no_article) LEFT JOIN critcode as cc USING(no_dispotaille) LEFT JOIN code as c USING(no_code) LEFT JOIN barrecode as bc ON((bc.code = c.code and (c.type <= 2 or c.type >= 14){ (ctx.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (co.type = 2 and c.code = substr(bc.code, 1, length(btrim(bc.code)) - 1) )" : "") }{ (ctx.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(bc.code) )" : "") }) LEFT JOIN barreent as b USING(no_barreent) WHERE mm.typeent = 32 and d.qt_cde - d.qt_mvtcde - d.qt_a > 0 and bc.no_barreent = {NoBarreEnt} and a.no_magasin = b.no_magasin and mm.maj = 2 and mm.annulation = false{(NoMagasinlien != null ? (" and mm.no_magasinlien = " + NoMagasinlien) : "")} and co.date_debut > '{StringSQL.FormatSQLDate(DateTime.Now.AddDays(-200))}'");
					if (tloMouvementMagasin.Count != 0)
					{
						AddMvtMagasins(tloMouvementMagasin.ToArray());
						Sauvegarde(ctx, true);
					}
				}
            }
            MetierMvt.MiseTransfertBarreEnt(ctx, this, reliquat, ref ulog, endCloture);
			return new ULogInfo(ulog);
		}

		#endregion
	}
}
