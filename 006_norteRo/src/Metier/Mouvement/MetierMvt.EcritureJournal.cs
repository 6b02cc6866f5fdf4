/*
 * Writes the user-facing run journal for stock movements and collects the affected no_mvtmagasin
 * numbers into NoMvtMagasins. When No_MvtMagasins is not empty, each matching header is announced
 * and then three per-header queries report cancelled quantities, outstanding order quantities and
 * surplus received lines, followed by the quantities in DicModeleErreur. EcritureJournalNegatif
 * then reports negative stock after the movements, the Cde branch announces newly created
 * documents and adds their header numbers, and NoMvtMagasins is finally deduplicated. A shared
 * boolean flag, reset before each query or group, makes each section heading appear at most once,
 * before that section's first warning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using LoadResources;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;


namespace norteRo.Metier.Mouvement
{
	/// <summary>
	/// Classe de mouvement avec déroulement des méthodes métier.
	/// </summary>
	public partial class MetierMvt : CMetier, IOptionOArondi
	{
		#region EcritureJournal
		/// <summary>
		/// Ecriture du journal pour chaque modèle et message d'erreur métier.
		/// </summary>
		/// <param name="ContexteMetier">Contexte pour la lecture SQL.</param>
		/// <param name="DicMetierMvt">Dictionnaire des entêtes.</param>
		/// <param name="ulog">Permet d'ajouter un message d'infomartion à l'utilisateur.</param>
		/// <param name="No_MvtMagasins">Liste des no_mvtmagasin lu dans la base.</param>
		/// <param name="Negatif">Définis s'il faut contrôler la valeur d'un stock, si il faut la mettre à 0 ou si il ne faut pas en tenir compte.</param>
		public static void EcritureJournal(ContexteMetier ContexteMetier, Dictionary<string, MetierMvt> DicMetierMvt, ULog ulog, List<long> No_MvtMagasins, Boolean Negatif, Boolean Cde, Dictionary<string, RefErreur> DicModeleErreur, List<long> NoMvtMagasins)
		{
			// All header-based reporting, including the DicModeleErreur section, is skipped when
			// no header numbers are given; the negative-stock and creation steps below still run.
			if (No_MvtMagasins.Count > 0)
			{
				// Shared by every reader callback below: false means the current section's heading
				// has not been written yet; it is reset before each section.
				Boolean test = false;
				// Filled completely by the first query before any per-header query runs.
				List<EnteteInfo> listinfo = new List<EnteteInfo>();
				StringBuilder sb = new StringBuilder();
				sb.Append("SELECT distinct co.libelle, mm.code_ent, mm.no_mvtmagasin  ");
				sb.Append("FROM mvtmagasin AS mm ");
				sb.Append("LEFT JOIN collection AS co USING(no_collection) ");
				// Only headers with typeent 32 or 128 are kept; every later per-header query
				// repeats the same filter.
				sb.AppendFormat("WHERE mm.no_mvtmagasin IN({0}) and (mm.typeent = 32 or mm.typeent = 128)", StringSQL.GenerationIN(No_MvtMagasins));

				ContexteMetier.SQLReader(sb.ToString(), delegate (SQLReaderResult SqlDataResult)
				{
					// Column order must match the EnteteInfo constructor: collection label,
					// code_ent, then no_mvtmagasin.
					listinfo.Add(new EnteteInfo(SqlDataResult.DataReader.GetString(0), SqlDataResult.DataReader.GetInt64(1), SqlDataResult.DataReader.GetInt64(2)));
				});

				foreach (EnteteInfo info in listinfo)
				{
					// Both branches log the header with its formatted code_ent and add its number
					// to NoMvtMagasins; only the message wording depends on Cde.
					if (Cde)
					{
						ulog.Info("Mise à jour de la commande interne {0} dans la collection {1}".StringFormat(ProcedureFormatage.PCode(ContexteMetier.UserParams, null, info.Code_Ent), info.LibelleCollection));
						NoMvtMagasins.Add(info.No_MvtMagasin);
					}
					else
					{
						ulog.Info("Mise à jour du transfert {0} dans la collection {1}".StringFormat(ProcedureFormatage.PCode(ContexteMetier.UserParams, null, info.Code_Ent), info.LibelleCollection));
						NoMvtMagasins.Add(info.No_MvtMagasin);
					}

					StringBuilder sb1 = new StringBuilder();
					// Lists the detail lines of this header that have a cancelled quantity (qt_a >
					// 0), sorted by model, the four levels and the size order.
					sb1.Append("SELECT m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, d.qt_a  ");
					sb1.Append("FROM mvtdet AS d ");
					sb1.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
					sb1.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
					sb1.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
					sb1.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
					sb1.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					sb1.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
					sb1.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
					sb1.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
					sb1.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
					sb1.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
					sb1.AppendFormat("WHERE mm.no_mvtmagasin = {0} AND d.qt_a > 0  and (mm.typeent = 32 or mm.typeent = 128)", info.No_MvtMagasin);
					sb1.Append("ORDER BY m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre");
					// Reset so the cancelled-models heading is written once for this header,
					// before its first row.
					test = false;

					ContexteMetier.SQLReader(sb1.ToString(), delegate (SQLReaderResult SqlDataResult)
					{
						if (!test)
						{
							test = true;
							ulog.Info("Modèle(s) annulé(s) dans le bon : ".Translate());
						}
						// The model code and size are upper-cased and the four level labels go
						// through StylePrenom; the array passed through SansChaineVide fills {0}
						// and column 6, the cancelled quantity, fills {1}.
						ulog.Warning("{0} quantité annulée : {1}".StringFormat(
							new string[]
							{
							SqlDataResult.DataReader.GetString(0).ToUpper(), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)),
							FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)),
							FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)), SqlDataResult.DataReader.GetString(5).ToUpper()
							}
							.SansChaineVide(), SqlDataResult.DataReader.GetInt32(6)));
					});

					sb1 = new StringBuilder();
					// Outstanding quantity is qt_cde - qt_mvtcde - qt_a, for example 10 ordered, 6
					// already moved and 1 cancelled gives 3; only lines where it is positive are
					// returned.
					sb1.Append("SELECT m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, d.qt_cde - d.qt_mvtcde - qt_a ");
					sb1.Append("FROM mvtdet AS d ");
					sb1.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
					sb1.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
					sb1.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
					sb1.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
					sb1.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					sb1.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
					sb1.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
					sb1.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
					sb1.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
					sb1.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
					sb1.AppendFormat("WHERE mm.no_mvtmagasin = {0} AND d.qt_cde - d.qt_mvtcde - qt_a > 0  and (mm.typeent = 32 or mm.typeent = 128)", info.No_MvtMagasin);
					sb1.Append("ORDER BY m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre");
					test = false;

					// Same heading-once pattern as the cancelled section, with the outstanding
					// quantity in column 6.
					ContexteMetier.SQLReader(sb1.ToString(), delegate (SQLReaderResult SqlDataResult)
					{
						if (!test)
						{
							test = true;
							ulog.Info("Modèle(s) en reliquat de commande : ".Translate());
						}
						ulog.Warning("{0} quantité en commande : {1}".StringFormat(
							new string[]
							{
							SqlDataResult.DataReader.GetString(0).ToUpper(), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)),
							FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)),
							FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)), SqlDataResult.DataReader.GetString(5).ToUpper()
							}.SansChaineVide(), SqlDataResult.DataReader.GetInt32(6)));
					});

					sb1 = new StringBuilder();
					sb1.Append("(");
					// First half of the UNION: lines of this header where qt_mvt exceeds
					// qt_mvtcde, reporting the difference, for example 12 moved against 10 ordered
					// gives 2; lt.ordre is selected so the outer ORDER BY can sort by size order.
					sb1.Append("SELECT distinct m.code_modele, n1.libelle as niv1, n2.libelle as niv2, n3.libelle as niv3, n4.libelle as niv4, lt.libelle as taille, d.qt_mvt - d.qt_mvtcde, lt.ordre  ");
					sb1.Append("FROM mvtdet AS d ");
					sb1.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
					sb1.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
					sb1.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
					sb1.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
					sb1.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					sb1.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
					sb1.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
					sb1.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
					sb1.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
					sb1.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
					sb1.AppendFormat("WHERE mm.no_mvtmagasin = {0} AND d.qt_mvt - d.qt_mvtcde > 0  and (mm.typeent = 32 or mm.typeent = 128)", info.No_MvtMagasin);

					// UNION also drops rows that are identical in both halves, so one line appears
					// once even if both halves return it.
					sb1.Append(" UNION ");

					// Second half: lines of movements linked to this header through mvtmagasinlien
					// (no_mvtmagasinref = this header) whose size is absent from this header's own
					// details, reported with their full qt_mvt.
					sb1.Append("SELECT m.code_modele, n1.libelle as niv1, n2.libelle as niv2, n3.libelle as niv3, n4.libelle as niv4, lt.libelle as taille, d.qt_mvt, lt.ordre ");
					sb1.Append("FROM mvtdet AS d ");
					sb1.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
					sb1.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
					sb1.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
					sb1.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
					sb1.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
					sb1.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
					sb1.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
					sb1.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
					sb1.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
					sb1.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
					sb1.Append("LEFT JOIN mvtmagasinlien AS mml ON(mml.no_mvtmagasinvers = mm.no_mvtmagasin) ");
					// The single argument fills both {0} placeholders, the outer reference and the
					// sub-select's header number.
					sb1.AppendFormat("WHERE mml.no_mvtmagasinref = {0} AND d.qt_mvt > 0  and (mm.typeent = 32 or mm.typeent = 128) AND a.no_libtaille NOT IN" +
						"( SELECT distinct a1.no_libtaille FROM mvtdet AS d1 LEFT JOIN mvtlig AS l1 ON (d1.no_mvtlig = l1.no_mvtlig) LEFT JOIN mvtmagasin AS mm1 ON(l1.no_mvtmagasin = mm1.no_mvtmagasin) LEFT JOIN article AS a1 ON(a1.no_article = d1.no_article) WHERE mm1.no_mvtmagasin = {0})", 
						info.No_MvtMagasin);
					sb1.Append(") ");

					// The outer ORDER BY uses the column aliases because it applies to the
					// combined UNION result.
					sb1.Append("ORDER BY code_modele, niv1, niv2, niv3, niv4, ordre");
					test = false;

					// Column 7 (ordre) is only used for sorting and is not read here.
					ContexteMetier.SQLReader(sb1.ToString(), delegate (SQLReaderResult SqlDataResult)
					{
						if (!test)
						{
							test = true;
							ulog.Info("Modèle(s) en surplus de réception dans le bon : ".Translate());
						}
						ulog.Warning("{0} quantité en plus : {1}".StringFormat(
							new string[]
							{
							SqlDataResult.DataReader.GetString(0).ToUpper(), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)),
							FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)),
							FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)), SqlDataResult.DataReader.GetString(5).ToUpper()
							}.SansChaineVide(), SqlDataResult.DataReader.GetInt32(6)));
					});
				}

				// Reports requested quantities held in DicModeleErreur; test is reset once, so the
				// heading appears once for all entries together, not once per entry.
				if (DicModeleErreur.Count > 0)
				{
					test = false;

					foreach (RefErreur re in DicModeleErreur.Values)
					{
						// Entries with a zero quantity are skipped and produce no query.
						if (re.Qte != 0)
						{
							StringBuilder sb2 = new StringBuilder();
							sb2.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, me.code_magasin, mr.code_magasin, lt.ordre ");
							sb2.Append("FROM critcode AS cc ");
							sb2.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
							sb2.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
							sb2.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
							sb2.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
							sb2.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
							sb2.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
							sb2.Append("LEFT JOIN libtaille AS lt ON(cc.no_libtaille = lt.no_libtaille) ");
							// The shop tables are joined on constant numbers taken from the entry,
							// so every row carries the emitting and receiving shop codes, read as
							// columns 6 and 7.
							sb2.AppendFormat("LEFT JOIN magasin AS me ON(me.no_magasin = {0}) ", re.No_MagasinE);
							sb2.AppendFormat("LEFT JOIN magasin AS mr ON(mr.no_magasin = {0}) ", re.No_MagasinR);
							// Targets one model/criteria and size pair through critcode; re.Qte,
							// not a database column, supplies the reported quantity.
							sb2.AppendFormat("WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} ", re.No_Critmod, re.No_LibTaille);
							sb2.Append("ORDER BY  m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre");

							ContexteMetier.SQLReader(sb2.ToString(), delegate (SQLReaderResult SqlDataResult)
							{
								if (!test)
								{
									test = true;
									ulog.Info("Modèle(s) existant dans aucun bon  : ".Translate());
								}
								ulog.Warning("{0} quantité demandé : {1}, Mag {2} -> Mag {3}".StringFormat(
									new string[]
									{
									SqlDataResult.DataReader.GetString(0).ToUpper(), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)),
									FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)), FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)),
									FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)), SqlDataResult.DataReader.GetString(5).ToUpper()
									}.SansChaineVide(), re.Qte, SqlDataResult.DataReader.GetInt32(6), SqlDataResult.DataReader.GetInt32(7)));
							});
						}
					}
				}
			}

			// Always called, even when No_MvtMagasins is empty; it does nothing unless Negatif is
			// true.
			EcritureJournalNegatif(ContexteMetier, Negatif, DicMetierMvt, ulog);

			// Caches collection labels by number so each collection is queried at most once across
			// all movements.
			Dictionary<Int64, String> _Colls = new Dictionary<long, string>();
			foreach (MetierMvt Mvt in DicMetierMvt.Values)
			{
				// Outside the Cde case this loop does nothing, so creation messages and header
				// numbers come only from order processing.
				if (Cde)
				{
					if (!_Colls.ContainsKey(Mvt.GetMvtEntNoCollection()))
					{
						_Colls.Add(Mvt.GetMvtEntNoCollection(), ContexteMetier.SQLReader($"SELECT libelle FROM collection WHERE no_collection = {Mvt.GetMvtEntNoCollection()}").ToString());
					}
					// Internal orders and stock transfers (emission or reception) each get their
					// own message per code_ent; other types log nothing but still contribute
					// header numbers below.
					switch (Mvt.GetMvtEntTypeEntConfiguration())
					{
						case TypeRealMvt.CommandeInterne:
							foreach (Int64 CodeEnt in Mvt.GetListCodeEnt())
							{
								ulog.Info("Création de la commande interne {0} dans la collection {1}".StringFormat(ProcedureFormatage.PCode(ContexteMetier.UserParams, null, CodeEnt), _Colls[Mvt.GetMvtEntNoCollection()]));
							}
							break;
						case TypeRealMvt.EmissionStock:
						case TypeRealMvt.ReceptionStock:
							foreach (Int64 CodeEnt in Mvt.GetListCodeEnt())
							{
								ulog.Info("Création du transfert {0} dans la collection {1}".StringFormat(ProcedureFormatage.PCode(ContexteMetier.UserParams, null, CodeEnt), _Colls[Mvt.GetMvtEntNoCollection()]));
							}
							break;

					}
					// Header numbers of the created movements are appended after the existing
					// ones, which may introduce duplicates removed next.
					NoMvtMagasins.AddRange(Mvt.GetMvtMagasinsNoMvtMagasins(TypeRealMvt.Aucune));
				}
			}
			// Deduplicates while keeping first-occurrence order, for example [5, 3, 5, 7, 3]
			// becomes [5, 3, 7]; the caller's list is cleared and refilled in place.
			List<Int64> temp = new List<long>();
			foreach (Int64 mvt in NoMvtMagasins)
			{
				if (!temp.Contains(mvt))
				{
					temp.Add(mvt);
				}
			}
			NoMvtMagasins.Clear();
			NoMvtMagasins.AddRange(temp);
		}

		/// <summary>
		/// Ecriture de l'erreur si le stock est négatif.
		/// </summary>
		/// <param name="ContexteMetier">Contexte pour SQLReader.</param>
		/// <param name="Negatif">Comportement des stocks négatifs.</param>
		/// <param name="DicMetierMvt">Liste des entêtes.</param>
		/// <param name="ulog">Permet d'ajouter une ligne au journal d'exécution.</param>
		private static void EcritureJournalNegatif(ContexteMetier ContexteMetier, Boolean Negatif, Dictionary<string, MetierMvt> DicMetierMvt, ULog ulog)
		{
			// With Negatif false nothing is reported.
			if (Negatif)
			{
				foreach (MetierMvt Mvt in DicMetierMvt.Values)
				{
					switch (Mvt.GetMvtEntTypeEntConfiguration())
					{
						// Only these five movement types are checked; any other type is skipped by
						// the switch.
						case TypeRealMvt.ReceptionFournisseur:
						case TypeRealMvt.AjustementStock:
						case TypeRealMvt.EmissionStock:
						case TypeRealMvt.VenteClient:
						case TypeRealMvt.ReceptionStock:
							TypeRealMvt TypeModifStock = Mvt.GetMvtEntTypeEntConfiguration();
							// For a stock reception, the query filters on the emission type
							// instead, so it looks up the headers of type EmissionStock for the
							// same code_ent values.
							if (TypeModifStock == TypeRealMvt.ReceptionStock)
							{
								TypeModifStock = TypeRealMvt.EmissionStock;
							}
							StringBuilder sb = new StringBuilder();
							sb.Append("SELECT distinct m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, a.stock, ma.code_magasin, lt.ordre, ma.nom, ma.ville, ma.t_nomsociete, co.libelle ");
							sb.Append("FROM mvtdet AS d ");
							sb.Append("LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) ");
							sb.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
							sb.Append("LEFT JOIN collection AS co USING(no_collection) ");
							sb.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
							sb.Append("LEFT JOIN magasin AS ma ON(a.no_magasin = ma.no_magasin) ");
							sb.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
							sb.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
							sb.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) ");
							sb.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
							sb.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
							sb.Append("LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
							sb.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
							// Keeps articles with negative stock on headers whose code_ent is in
							// this movement's list, with the chosen type, maj = 2 and the
							// movement's collection.
							sb.AppendFormat("WHERE mm.code_ent IN({0}) AND mm.typeent = {1} AND mm.maj = {2} AND a.stock < 0 AND mm.no_collection = {3} ", StringSQL.GenerationIN(Mvt.GetListCodeEnt()), (int)TypeModifStock, 2, Mvt.GetMvtEntNoCollection());
							sb.Append("ORDER BY  m.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.ordre");
							// Declared per movement, so the negative-stock heading is written once
							// per movement that has at least one such article.
							Boolean test = false;

							ContexteMetier.SQLReader(sb.ToString(), delegate (SQLReaderResult SqlDataResult)
							{
								// Builds the distinct formatted codes of this movement, used only
								// in the heading; two codes that format identically count once.
								List<String> ListCodeEnt = new List<String>();
								foreach (Int64 MvtEnt in Mvt.GetListCodeEnt())
								{
									String CodeEnt = ProcedureFormatage.PCode(null, null, MvtEnt);
									if (!ListCodeEnt.Contains(CodeEnt))
									{
										ListCodeEnt.Add(CodeEnt);
									}
								}
								if (!test)
								{
									test = true;
									// The collection label in the heading comes from column 12 of
									// the first returned row.
									ulog.Info("Modèles avec un stock négatif après le(s) mouvement(s) : {0} de la collection {1}".StringFormat(StringSQL.GenerationIN(ListCodeEnt), SqlDataResult.DataReader.GetString(12)));
								}
								// The argument order differs from the placeholder order: {1}
								// receives the stock from column 6 and {2} the formatted shop
								// built from columns 7, 9, 10 and 11.
								ulog.Warning("{0} ,Magasin {2}, stock : {1}".StringFormat(
									new string[]
									{
										SqlDataResult.DataReader.GetString(0).ToUpper(),
										FormatString.StylePrenom(SqlDataResult.DataReader.GetString(1)),
										FormatString.StylePrenom(SqlDataResult.DataReader.GetString(2)),
										FormatString.StylePrenom(SqlDataResult.DataReader.GetString(3)),
										FormatString.StylePrenom(SqlDataResult.DataReader.GetString(4)),
										SqlDataResult.DataReader.GetString(5).ToUpper()
									}.SansChaineVide(),
									 SqlDataResult.DataReader.GetInt32(6),  ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, SqlDataResult.DataReader.GetInt32(7), SqlDataResult.DataReader.GetString(9), SqlDataResult.DataReader.GetString(10), SqlDataResult.DataReader.GetString(11))));
									
							});
							break;
					}
				}
			}
		}
		#endregion
		#region Event
		/// <summary>
		/// Déclencheur d'événement Modèle changé
		/// </summary>
		public event EventHandler EvChangedModele;
		/// <summary>
		/// Déclencheur d'événement recharge la métier
		/// </summary>
		public event EventHandler EvReLoad;

		/// <summary>
		/// Déclencheur d'événement paramètre changé
		/// </summary>
		public event EventHandler<EventArgData> EvChangedParametre;
		#endregion
	}
}
