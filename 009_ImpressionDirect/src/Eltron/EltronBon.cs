/*
 * Prints article price and RFID labels on a label printer reached through the inherited serial
 * port, using article data from the database. `_Print` (called through `IEditPort.Print`) checks
 * and opens the port. It takes label records either preloaded in `OptionBons` or built by
 * `LoadData`, passes each record to a layout routine chosen by its label-type text, waits a
 * configured delay after each record, and closes the port in a finally block. `LoadData` builds
 * one of two SQL queries, by article numbers in inventory mode or otherwise by order/movement
 * lines or a user filter, and maps every row through `_ReadInfoModele`. The "type" layouts send
 * line-based commands with a copy count, while the "octo+" layouts send one caret-command label
 * per copy, each carrying a fresh RFID code from `CalculRFID`.
 */
using System.IO.Ports;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using logger;
using LoadResources;
using Port;
using System.Windows.Forms;
using Parametre;
using EditionsSpec.Etiquettes;
using norteRo.Metier.Mouvement;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using Filters;
using RepGestionSQL;
using piu_Ventes.Metier.Documents;
using RepGestionBase.Replication;
using LienSGBDM;
using TemplateObjet.API;
using System.Data;

namespace ImpressionDirect.Eltron
{
    /// <summary>
    /// Label printer driver: `CodePos` supplies the port plumbing (`Open`, `Close`, `Write`,
    /// `Port`), and this class supplies the data loading and label layouts.
    /// </summary>
    public class EltronBon : CodePos, IEditPort
    {
        #region attributs
        /// <summary>
        /// Writable copy of the current culture's number format with `CurrencyGroupSeparator`
        /// emptied; `_Print` rebuilds it at the start of each job and `FormatPV` uses it as the
        /// format provider, so `FormatPV` must not run before `_Print` has set it.
        /// </summary>
        protected NumberFormatInfo _NumberFormatInfo;

        /// <summary>
        /// True while the "oRE" command has not yet been sent in the current job; `_Print` sets it
        /// back to true and `_ForceEuro` clears it after the first send.
        /// </summary>
        private bool _FError = true;
        #endregion attributs

        public EltronBon()
        {
            AttentAfficheur = false;
        }

        #region IEditPort Membres

        /// <summary>
        /// `donnees[0]` must be an `OptionBons`; an empty array throws `IndexOutOfRangeException`
        /// and any other type throws `InvalidCastException` before the port is touched.
        /// </summary>
        public void Print(ContexteMetier ContexteMetier, params Object[] donnees)
        {
            _Print(ContexteMetier, (OptionBons)donnees[0]);
        }

        /// <summary>
        /// Runs one print job: validate and open the port, obtain the records, print each one with
        /// its delay, flush, log the label count, and always close the port afterwards.
        /// </summary>
        private void _Print(ContexteMetier ContexteMetier, OptionBons OptionBons)
        {
            int tempsWait = 0;
            // The port is checked before opening so a misconfigured or unavailable port fails with
            // a translated `UEG_Exception` and nothing is sent.
            if (!IsPort())
                throw new UEG_Exception(150994989, LoadPack.Translate(": Erreur de paramétrage sur le port ou le port n'est pas disponible"));
            // `Open` is outside the try, so `Close` in the finally runs only once `Open` has
            // returned, and then for every outcome including cancellation and loading errors.
            Open();
            try
            {

                // Cloning is needed because the culture's current instance can be read-only; the
                // clone is writable so its separator can be changed.
                _NumberFormatInfo = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
                _NumberFormatInfo.CurrencyGroupSeparator = "";
                // Resets the one-time "oRE" send so each new job sends it again before its first
                // line-based label.
                _FError = true;
                List<InfoEtiquetteEltron> arListeInfo = null;

                // Preloaded records take precedence; when none are preloaded and `Ligne` is also
                // null, `arListeInfo` stays null and the job ends with the "no data" exception
                // below. An empty list from `LoadData` is not null, so it prints nothing and logs
                // a count of 0.
                if (OptionBons.EtiquetteDataLoaded == null)
                {
                    if (OptionBons.Ligne != null)
                        arListeInfo = LoadData(ContexteMetier.ProgressTraitment, OptionBons);
                }
                else
                    arListeInfo = OptionBons.EtiquetteDataLoaded;

                if (arListeInfo == null)
                {
                    throw new UEG_Exception(150994989, LoadPack.Translate("Aucune donnée n'est disponible"));
                }
                else
                {
                    // Records print in list order, which is the ORDER BY order of the query that
                    // built them.
                    foreach (InfoEtiquetteEltron InfoModele in arListeInfo)
                    {
                        ContexteMetier.ProgressTraitment.CancelCheck();
                        // Despite its name, `tempsWait` sums copy counts, not time; for example,
                        // records with Qte 3 and 2 give 5, which is the number logged at the end.
                        tempsWait += InfoModele.Qte;
                        // The returned value is the delay configured for the record's layout;
                        // `CancelableSleep` lets the user cancel during that pause.
                        int timer = _PrintInfoModele(ContexteMetier, InfoModele);
                        // A port error stops the loop, skips the remaining records and also skips
                        // the final flush below.
                        if (Port.IsErreur)
                            break;
                        ContexteMetier.ProgressTraitment.CancelableSleep(timer);
                    }

                    // Final flush with true, after all records; the octo+ layouts already flush
                    // after each copy with false.
                    if (!Port.IsErreur)
                        Port.FlushBlock(ContexteMetier.ProgressTraitment, true);

                    ContexteMetier.Logs.Warning("nombre d'étiquettes " + tempsWait.ToString());
                }
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Rewrites table-qualified column names produced by the sort configuration into the
        /// aliases used in `LoadData`'s queries, for example "article.pva" becomes "a.pva". Both
        /// "sous_famille." and "classification." map to rfs. The substitution is plain text
        /// replacement across the whole string.
        /// </summary>
        private static string ReplaceTableByAlias(string query)
        {
            query = query.Replace("modele.", "m.");
            query = query.Replace("sous_famille.", "rfs.");
            query = query.Replace("classification.", "rfs.");
            query = query.Replace("article.", "a.");
            query = query.Replace("magasin.", "mag.");
            query = query.Replace("libtaille.", "lt.");
            query = query.Replace("critmod.", "c.");
            query = query.Replace("niveau1.", "n1.");
            query = query.Replace("niveau2.", "n2.");
            query = query.Replace("niveau3.", "n3.");
            query = query.Replace("niveau4.", "n4.");
            query = query.Replace("categorie1.", "c1.");
            query = query.Replace("categorie2.", "c2.");
            query = query.Replace("categorie3.", "c3.");
            query = query.Replace("categorie4.", "c4.");

            return query;
        }

        /// <summary>
        /// Returns the configured stock-label sort expression rewritten to the query aliases, so it
        /// can follow "ORDER BY" directly.
        /// </summary>
        private static string GetOrderBy(OptionBons OptionsBon)
        {
            return ReplaceTableByAlias(PlancheEtiquettes.FormatSortAttributes(OptionsBon.SortingEtiquettesStock, null));
        }

        /// <summary>
        /// Builds label records from the database. In inventory mode, `OptionsBon.Ligne` holds
        /// article numbers and quantities come from how often each number appears. In the other
        /// modes, `Ligne` holds order or movement line ids, or a user XML filter is used when
        /// `Ligne` is null. Both branches select columns in the same order because
        /// `_ReadInfoModele` reads them by position.
        /// </summary>
        public static List<InfoEtiquetteEltron> LoadData(ProgressTraitment Traitment, OptionBons OptionsBon)
        {
            List<InfoEtiquetteEltron> res = new List<InfoEtiquetteEltron>();
            // Default condition for the preferred barcode; when the `EltronBon` option is active
            // it is replaced by type 1 codes, optionally limited to a configured prefix.
            string whereCodegtin = ConditionCode.RetourWhereArticle("co");
            if (ParamIDirect.OptionIDirect.EltronBonActif)
            {
                // An empty prefix keeps every type 1 code; otherwise only type 1 codes starting
                // with the prefix qualify, with single quotes doubled for the SQL literal.
                if (ParamIDirect.OptionIDirect.EltronBonGencod == "")
                {
					whereCodegtin = "co.type = 1";
                }
                else
                {
                    whereCodegtin = string.Format("co.type = 1 AND co.code like '{0}%'", ParamIDirect.OptionIDirect.EltronBonGencod.Replace("'", "''"));
                }
            }

            if (OptionsBon.Mode == OptionBons.Modes.Inventaire)
            {
                // Counts each article number; for example, `Ligne` ["A","B","A"] gives A:2 and
                // B:1. The keys feed the IN list once each, and the counts later multiply the
                // requested quantity.
                Dictionary<string, int> dicArt = new Dictionary<string, int>();
                foreach (string no_art in OptionsBon.Ligne)
                {
                    if (dicArt.ContainsKey(no_art))
                    {
                        dicArt[no_art]++;
                    }
                    else
                        dicArt.Add(no_art, 1);
                }
                // Column positions are fixed: 0 model code, 1 model label, 2 criterion label, 3
                // and 4 level labels, 5 size, 6 sale price, 7 barcode, 8 t_coderef, 9 brand, 10
                // collection, 11 purchase price, 12 store code, 13 label type, 14 qte, then 15 to
                // 19, and `no_article` read by name.
                StringBuilder queryart = new StringBuilder("SELECT m.code_modele, m.libelle, c.libelle, n2.libelle, n3.libelle, lt.libelle, a.pva, ");
                // The barcode falls back in three steps for the article's critmod and size: the
                // smallest code meeting `whereCodegtin`, else the smallest type 1 code, else the
                // smallest type 0 code.
                queryart.AppendFormat("COALESCE((SELECT MIN(co.code) FROM critcode AS cc LEFT JOIN code AS co ON(cc.no_code = co.no_code AND {0}) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille), ", whereCodegtin);
                queryart.Append("COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) ");
                queryart.Append("WHERE co1.type = 1 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), (SELECT MIN(co2.code) FROM code AS co2 ");
                queryart.Append("LEFT JOIN critcode AS cc2 ON(co2.no_code = cc2.no_code) WHERE co2.type = 0 AND cc2.no_critmod = c.no_critmod AND ");
                queryart.Append("cc2.no_libtaille = a.no_libtaille))), rfs.t_coderef, marque.nom, col.libelle, a.pa, mag.code_magasin, et.libelle,  ");
                // Position 14 here is the intercalaire sort expression aliased "qte"; in this
                // branch the record quantity comes from `dicArt` instead.
                queryart.Append(ReplaceTableByAlias(PlancheEtiquettes.FormatSortAttributes(OptionsBon.IntercalaireEtiquettesStock, null)));
                queryart.Append(" as qte ");
                // Column 18 is the smallest type 14 code, or an empty string when there is none;
                // column 19 is `no_dispotaille`. Both are later used for the RFID.
                queryart.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                // `no_article` must stay in the select list because each row is matched back to
                // its count in `dicArt` by that column name.
                queryart.Append(", lt.ordre, a.no_article ");
                queryart.Append("FROM article AS a LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                queryart.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                queryart.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                queryart.Append("LEFT JOIN categorie1 AS c1 ON(c1.no_categorie1 = m.no_categorie1) ");
                queryart.Append("LEFT JOIN categorie2 AS c2 ON(c2.no_categorie2 = m.no_categorie2) ");
                queryart.Append("LEFT JOIN categorie3 AS c3 ON(c3.no_categorie3 = m.no_categorie3) ");
                queryart.Append("LEFT JOIN categorie4 AS c4 ON(c4.no_categorie4 = m.no_categorie4) ");
                queryart.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
                queryart.Append("LEFT JOIN classification AS rfs ON(rfs.no_classification = m.no_classification) ");
                queryart.Append("LEFT JOIN marque AS marque ON (marque.no_marque = m.no_marque) LEFT JOIN collection AS col ON(col.no_collection = c.no_collection) ");
                // A non-empty `PrintToEtqNo` forces one label template for every row; otherwise
                // each model's own `no_etiquette` decides the label type.
                queryart.AppendFormat("LEFT JOIN magasin AS mag ON(mag.no_magasin = a.no_magasin) LEFT JOIN etiquette AS et ON({0}) ", (OptionsBon.PrintToEtqNo != null && OptionsBon.PrintToEtqNo != "") ? "et.no_etiquette = '" + OptionsBon.PrintToEtqNo.Replace("'", "''") + "'" : "et.no_etiquette = m.no_etiquette");
                // The GROUP BY collapses rows duplicated by the joins, so each article yields one
                // record whatever its count in `Ligne`.
                queryart.AppendFormat("WHERE a.no_article IN({0}) GROUP BY m.code_modele, m.libelle, c.libelle, n2.libelle, n3.libelle, lt.libelle, a.pva, rfs.t_coderef, marque.nom, col.libelle, a.pa, mag.code_magasin, et.libelle, ", StringSQL.GenerationIN(dicArt.Keys));
                queryart.Append("lt.ordre, a.no_article, c.no_critmod, a.no_libtaille, m.coderef, c.coderef, m.no_classification");
                // Intercalaire mode orders by size order; otherwise the configured sort applies.
                if (OptionsBon.Intercalaire)
                {
                    queryart.Append(" ORDER BY lt.ordre");
                }
                else
                {
                    queryart.Append(" ORDER BY ");
                    queryart.Append(GetOrderBy(OptionsBon));
                }
                // The outer reader only supplies a connection; the real query runs inside
                // `RawTraitement` on that same connection, so the Geqo setting changed there
                // applies to it.
                SQLDirectReader Requete = new SQLDirectReader(SGBDM.ListeConnexions);

                Requete.RawTraitement +=
                    delegate (SQLDirectReader Reader)
                    {
                        // Saves the current Geqo value, sets 16 for the article query, and sets
                        // the saved value back once the query has executed.
                        SQLDirectReader.GetGeqo(Reader, Reader.SQLConnection);
                        int old_geqo_threshold = SQLDirectReader.Geqo_threshold;
                        SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, 16);

                        SQLDirectReader ReqArt = new SQLDirectReader(Reader.SQLConnection, queryart.ToString());
                        ReqArt.DatasTraitment +=
                        delegate (SQLDirectReader Reader2, SQLReaderResult SqlDataResult)
                        {
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader2.CancelCheck();
                                InfoEtiquetteEltron InfoModele = _ReadInfoModele(SqlDataResult);
                                string no_art = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("no_article"));
                                // Quantity is the requested quantity times the article's count;
                                // for example, `OptionsBon.Qte` 2 with the article listed 3 times
                                // gives 6. Unlike the movement branch, records are kept even when
                                // this is 0.
                                InfoModele.Qte = OptionsBon.Qte * dicArt[no_art];
                                res.Add(InfoModele);
                            }
                        };
                        ReqArt.Execute(Reader);
                        SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, old_geqo_threshold);
                    };

                Requete.Execute(Traitment);
            }
            else
            {
                // Movement branch: source tables, price columns and quantity depend on
                // `OptionsBon.TypeMvt`.
                StringBuilder query = new StringBuilder();

                query.Append("SELECT m.code_modele, m.libelle, c.libelle, n2.libelle, n3.libelle, lt.libelle, ");
                // Sales-side movement types read `d.pv` as the price; every other type reads
                // `d.pvttc`.
                switch (OptionsBon.TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.Vente:
                    case MetierMvt.TypeRealMvt.Avoir:
                    case MetierMvt.TypeRealMvt.PreparationVente:
                    case MetierMvt.TypeRealMvt.PreVente:
                        query.Append("d.pv, ");
                        break;
                    default:
                        query.Append("d.pvttc, ");
                        break;
                }
                //L'ordre est important à cause de la requête dans les détails
                query.AppendFormat("COALESCE((SELECT MIN(co.code) FROM critcode AS cc LEFT JOIN code AS co ON(cc.no_code = co.no_code AND {0}) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille), ", whereCodegtin);
                query.Append("COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) ");
                query.Append("WHERE co1.type = 1 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), (SELECT MIN(co2.code) FROM code AS co2 ");
                query.Append("LEFT JOIN critcode AS cc2 ON(co2.no_code = cc2.no_code) WHERE co2.type = 0 AND cc2.no_critmod = c.no_critmod AND ");
                query.Append("cc2.no_libtaille = a.no_libtaille))), rfs.t_coderef, marque.nom, col.libelle, ");
                // Same split for the purchase price at position 11: `d.pa` for sales-side types,
                // `d.paht` otherwise.
                switch (OptionsBon.TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.Vente:
                    case MetierMvt.TypeRealMvt.Avoir:
                    case MetierMvt.TypeRealMvt.PreparationVente:
                    case MetierMvt.TypeRealMvt.PreVente:
                        query.Append("d.pa, ");
                        break;
                    default:
                        query.Append("d.paht, ");
                        break;
                }
                query.Append("mag.code_magasin, et.libelle, ");
                // Picks the quantity expression and the detail/line/header tables for supplier
                // orders, sales-side movements, or store movements.
                switch (OptionsBon.TypeMvt)
                {
                    case MetierMvt.TypeRealMvt.CommandeFournisseur:
                        // A positive `OptionsBon.Qte` puts that fixed value in every row instead
                        // of the per-line quantity.
                        if (OptionsBon.Qte > 0)
                        {
                            query.Append("'" + OptionsBon.Qte.ToString() + "'");
                        }
                        else
                        {
                            // Outstanding quantity; for example, 10 ordered, 4 delivered and 1
                            // cancelled gives 5.
                            query.Append("d.qt_cde - d.qt_liv - d.qt_ann as qte ");
                        }
                        query.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                        query.Append("FROM detcde AS d ");
                        query.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
                        query.Append("LEFT JOIN entcde AS e ON(e.no_entcde = l.no_entcde) ");
                        query.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                        break;

                    case MetierMvt.TypeRealMvt.Vente:
                    case MetierMvt.TypeRealMvt.Avoir:
                    case MetierMvt.TypeRealMvt.PreVente:
                    case MetierMvt.TypeRealMvt.PreparationVente:
                        if (OptionsBon.Qte > 0)
                        {
                            query.Append("'" + OptionsBon.Qte.ToString() + "'");
                        }
                        else
                        {
                            // Sales-side movements label the delivered quantity.
                            query.Append("d.qt_liv as qte ");
                        }
                        query.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                        query.Append("FROM detmvt AS d ");
                        query.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
                        query.Append("LEFT JOIN entmvt AS e ON(e.no_entmvt = l.no_entmvt) ");
                        query.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                        break;

                    default:
                        if (OptionsBon.Qte > 0)
                        {
                            query.Append("'" + OptionsBon.Qte.ToString() + "'");
                        }
                        else
                        {
                            // Store movements whose `typeent` is 32 use the ordered quantity; all
                            // others use the moved quantity.
                            query.Append("CASE WHEN mm.typeent = 32 THEN d.qt_cde ELSE d.qt_mvt END as qte ");
                        }
                        query.Append(", n2.libelle, coderef(m.coderef, c.coderef), getsclassificationcourt(m.no_classification), COALESCE((SELECT MIN(co1.code) FROM code AS co1 LEFT JOIN critcode AS cc1 ON(co1.no_code = cc1.no_code) WHERE co1.type = 14 AND cc1.no_critmod = c.no_critmod AND cc1.no_libtaille = a.no_libtaille), ''), a.no_dispotaille ");
                        query.Append("FROM mvtlig AS l ");
                        query.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
                        // For a movement with `sens` >= 0, e is the movement itself; for `sens` <
                        // 0, e is the linked movement of the other store (stores swapped, same
                        // `no_mvtent`). Lines and details are then taken from e for the same
                        // critmod.
                        query.Append("LEFT JOIN mvtmagasin AS e ON((mm.sens >= 0 and e.no_mvtmagasin = l.no_mvtmagasin) OR (mm.sens < 0 AND e.no_magasin = mm.no_magasinlien AND e.no_magasinlien = mm.no_magasin AND mm.no_mvtent = e.no_mvtent)) ");
                        query.Append("LEFT JOIN mvtlig AS ml ON(l.no_critmod = ml.no_critmod AND e.no_mvtmagasin = ml.no_mvtmagasin) ");
                        query.Append("LEFT JOIN mvtdet AS d ON(ml.no_mvtlig = d.no_mvtlig) ");
                        query.Append("LEFT JOIN mvtent AS ee ON(e.no_mvtent = ee.no_mvtent) ");
                        query.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
                        break;
                }
                // Joins shared by all movement types; they rely on the aliases a, c and m that the
                // filter and sort expressions are rewritten to.
                query.Append("LEFT JOIN critmod AS c ON(a.no_critmod = c.no_critmod) ");
                query.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");
                query.Append("LEFT JOIN niveau1 AS n1 ON(c.no_niveau1 = n1.no_niveau1) LEFT JOIN niveau4 AS n4 ON(c.no_niveau4 = n4.no_niveau4) ");
                query.Append("LEFT JOIN niveau2 AS n2 ON(c.no_niveau2 = n2.no_niveau2) ");
                query.Append("LEFT JOIN niveau3 AS n3 ON(c.no_niveau3 = n3.no_niveau3) ");
                query.Append("LEFT JOIN categorie1 AS c1 ON(c1.no_categorie1 = m.no_categorie1) ");
                query.Append("LEFT JOIN categorie2 AS c2 ON(c2.no_categorie2 = m.no_categorie2) ");
                query.Append("LEFT JOIN categorie3 AS c3 ON(c3.no_categorie3 = m.no_categorie3) ");
                query.Append("LEFT JOIN categorie4 AS c4 ON(c4.no_categorie4 = m.no_categorie4) ");
                query.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
                query.Append("LEFT JOIN classification AS rfs ON(rfs.no_classification = m.no_classification) ");
                query.Append("LEFT JOIN marque AS marque ON(marque.no_marque = m.no_marque) ");
                query.Append("LEFT JOIN collection AS col ON(col.no_collection = c.no_collection) ");
                query.Append("LEFT JOIN magasin AS mag ON(mag.no_magasin = a.no_magasin) ");
                query.AppendFormat("LEFT JOIN etiquette AS et ON({0}) ", (OptionsBon.PrintToEtqNo != null && OptionsBon.PrintToEtqNo != "") ? "et.no_etiquette = '" + OptionsBon.PrintToEtqNo.Replace("'", "''") + "'" : "et.no_etiquette = m.no_etiquette");
                // Explicit line ids take priority; without them the selection comes from the user
                // filter.
                if (OptionsBon.Ligne != null)
                {
                    switch (OptionsBon.TypeMvt)
                    {
                        case MetierMvt.TypeRealMvt.CommandeFournisseur:
                            // Each source table filters on its own line id column; a non-empty
                            // `No_Etiquette` also restricts to models using that label.
                            query.AppendFormat("WHERE l.no_ligcde IN({0}){1} ", StringSQL.GenerationIN(OptionsBon.Ligne), OptionsBon.No_Etiquette != "" ? " AND m.no_etiquette = '" + OptionsBon.No_Etiquette.Replace("'", "''") + "'" : "");
                            break;
                        case MetierMvt.TypeRealMvt.Vente:
                        case MetierMvt.TypeRealMvt.Avoir:
                        case MetierMvt.TypeRealMvt.PreVente:
                        case MetierMvt.TypeRealMvt.PreparationVente:
                            query.AppendFormat("WHERE l.no_ligmvt IN({0}){1} ", StringSQL.GenerationIN(OptionsBon.Ligne), OptionsBon.No_Etiquette != "" ? " AND m.no_etiquette = '" + OptionsBon.No_Etiquette.Replace("'", "''") + "'" : "");
                            break;
                        default:
                            query.AppendFormat("WHERE l.no_mvtlig IN({0}){1} ", StringSQL.GenerationIN(OptionsBon.Ligne), OptionsBon.No_Etiquette != "" ? " AND m.no_etiquette = '" + OptionsBon.No_Etiquette.Replace("'", "''") + "'" : "");
                            break;
                    }
                    // The brand filter applies only when line ids are given; the user-filter path
                    // relies on the filter alone.
                    if (OptionsBon.NoFiltreMarque != "")
                    {
                        query.AppendFormat(" AND m.no_marque = '{0}' ", OptionsBon.NoFiltreMarque.Replace("'", "''"));
                    }
                }
                else
                {
                    // Builds the user filter for label sheets of this movement type from
                    // `OptionsBon.XmlFilter`; an empty resulting SQL filter throws, so this path
                    // never runs without a WHERE clause.
                    FilterComponent fc = new UserFilterComponent(SGBDM.ListeConnexions, CurrentUser.Params, "");
                    fc.AddBuiltinCategories();
                    ConfigurationPlanche.AlterFilter(fc, PlancheEtiquettes.TypePlanche.Etiquette, OptionsBon.TypeMvt);
                    fc.FilterQuery(query.ToString());
                    fc.XMLFilter = OptionsBon.XmlFilter;
                    if (fc.SQLFilter != "")
                    {
                        query.AppendFormat("WHERE ");
                        query.AppendFormat(fc.SQLFilter);
                        query.AppendFormat(" ");
                    }
                    else
                    {
                        throw new UEG_Exception(16777369);
                    }
                }
                // Intercalaire mode groups labels by document header code, then line code, then
                // size order.
                if (OptionsBon.Intercalaire)
                {
                    query.Append(" ORDER BY e.code_ent, l.code_ligne, lt.ordre");
                }
                else
                {
                    query.Append(" ORDER BY ");
                    query.Append(GetOrderBy(OptionsBon));
                }
                SQLDirectReader Requete = new SQLDirectReader(SGBDM.ListeConnexions);

                Requete.RawTraitement +=
                    delegate (SQLDirectReader Reader)
                    {
                        SQLDirectReader.GetGeqo(Reader, Reader.SQLConnection);
                        int old_geqo_threshold = SQLDirectReader.Geqo_threshold;
                        // Same Geqo save, set and restore as the inventory branch, with 18 for
                        // this query.
                        SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, 18);

                        SQLDirectReader ReqArt = new SQLDirectReader(Reader.SQLConnection, query.ToString());
                        ReqArt.DatasTraitment +=
                        delegate (SQLDirectReader Reader2, SQLReaderResult SqlDataResult)
                        {
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                InfoEtiquetteEltron InfoModele = _ReadInfoModele(SqlDataResult);
                                // The quantity is read by column name; rows with a quantity of 0
                                // or less, such as a fully delivered order line, produce no
                                // record.
                                InfoModele.Qte = SqlDataResult.DataReader.GetInt32("qte");
                                if (InfoModele.Qte > 0)
                                {
                                    res.Add(InfoModele);
                                }
                            }
                        };
                        ReqArt.Execute(Reader);
                        SQLDirectReader.SetGeqo(Reader, Reader.SQLConnection, old_geqo_threshold);
                    };

                Requete.Execute(Traitment);
            }
            return res;
        }

        /// <summary>
        /// Sends one record with the layout named by its label type, which `_ReadInfoModele` stores
        /// lower-cased and trimmed, and returns the delay to wait afterwards. An unrecognised label
        /// type sends nothing but still returns the default delay.
        /// </summary>
        private int _PrintInfoModele(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            int timer = 0;
            switch (InfoModele.etiquette)
            {
                case "type 6":
                    _Type6(InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelay;
                    break;
                case "type 5":
                    _Type5(InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelay5;
                    break;
                case "type 7":
                    _Type7(InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelay7;
                    break;
                case "type 1":
                    _Type1(InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelay1;
                    break;
                case "octo+ 1":
                    _Typeo1(ctx, InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelayo1;
                    break;
                case "octo+ 2":
                    _Typeo2(ctx, InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelayo2;
                    break;
                case "octo+ 3":
                    _Typeo3(ctx, InfoModele);
                    timer = ParamIDirect.OptionIDirect.EltronDelayo3;
                    break;
            }
            //Par défaut on met un timer au cas ou ??
            if (timer == 0)
            {
                timer = ParamIDirect.OptionIDirect.EltronDelay;
            }

            return timer;
        }

        /// <summary>
        /// Maps one row of either query to a record by column position, so both SELECT lists must
        /// keep the order listed in `LoadData`.
        /// </summary>
        private static InfoEtiquetteEltron _ReadInfoModele(SQLReaderResult SqlDataResult)
        {
            InfoEtiquetteEltron InfoModele = new InfoEtiquetteEltron();

            InfoModele.Code_Modele = SqlDataResult.DataReader.GetString(0).Trim().ToUpper();
            InfoModele.LibelleModele = TemplateObjet.API.FormatString.Style(SqlDataResult.DataReader.GetString(1).Trim());
            InfoModele.LibelleCritere = TemplateObjet.API.FormatString.Style(SqlDataResult.DataReader.GetString(2).Trim());
            InfoModele.Niveau2 = TemplateObjet.API.FormatString.Style(SqlDataResult.DataReader.GetString(3).Trim());
            InfoModele.Niveau3 = TemplateObjet.API.FormatString.Style(SqlDataResult.DataReader.GetString(4).Trim());
            InfoModele.Taille = SqlDataResult.DataReader.GetString(5).Trim().ToUpper();
            InfoModele.Pv = SqlDataResult.DataReader.GetDecimal(6);
            // Barcodes are left-padded to 13 characters with zeros; for example, "12345" becomes
            // "0000000012345", and longer values stay unchanged.
            InfoModele.Code_Barre = SqlDataResult.DataReader.GetString(7).Trim().PadLeft(13, '0');
            string Marque = SqlDataResult.DataReader.GetString(9).Trim();
            string SaisonLib = SqlDataResult.DataReader.GetString(10).Trim();

            InfoModele.Marque = Marque;
            InfoModele.Couleur = SqlDataResult.DataReader.GetString(15).Trim();
            InfoModele.CodeRef = SqlDataResult.DataReader.GetString(16).Trim();
            // Column 17 is an array; with at least 6 elements, values are taken counting from the
            // end, so a 6-element array gives `TypeSaison` from index 4, `Secteur` from index 3
            // and `Classification` from index 1. With fewer elements, these three fields are left
            // unset.
            var DataReader = (object[])SqlDataResult.DataReader.GetValue(17);
            if (DataReader != null && DataReader.Length >= 6)
            {
                var TypeSaison = DataReader[DataReader.Length - 2].ToString().Trim();
                var Secteur = DataReader[DataReader.Length - 3].ToString().Trim();
                var Classif = DataReader[DataReader.Length - 5].ToString().Trim();

                InfoModele.Secteur = Secteur;
                // Combines the season type with the full collection label, as "type/collection";
                // the collection is shortened only afterwards, for `Ligne_Info`.
                InfoModele.TypeSaison = TypeSaison + "/" + SaisonLib;
                InfoModele.Classification = Classif;
            }
            InfoModele.GTIN = SqlDataResult.DataReader.GetString(18).Trim();
            InfoModele.no_dispotaille = SqlDataResult.DataReader.GetInt64(19);
            // Shortens the values for the info line only: brand to 6 characters and collection to
            // 4, so "COLLECTION" becomes "COLL".
            Marque = Marque.Substring(0, Math.Min(6, Marque.Length));
            SaisonLib = SaisonLib.Substring(0, Math.Min(4, SaisonLib.Length));
            // The info line joins t_coderef, the short brand, the short collection, the coded form
            // of the truncated purchase price, and the store code as at least 3 digits; for
            // example, store 7 prints as "007".
            InfoModele.Ligne_Info = string.Format("{0} {1} {2} {3}    {4:000}", SqlDataResult.DataReader.GetString(8).Trim(), Marque, SaisonLib, ProcedureFormatage.PrixAchatCode(CurrentUser.Params, null, Math.Truncate(SqlDataResult.DataReader.GetDecimal(11)).ToString()), SqlDataResult.DataReader.GetInt32(12));
            // Lower-cased and trimmed so it can match the switch cases in `_PrintInfoModele`.
            InfoModele.etiquette = SqlDataResult.DataReader.GetString(13).ToLower().Trim();
            return InfoModele;
        }

        /// <summary>
        /// Sends "oRE" before the first line-based label of a job and never again in that job; the
        /// octo+ layouts do not call it.
        /// </summary>
        private void _ForceEuro()
        {
            if (_FError)
            {
                Write("oRE\n");
                _FError = false;
            }
        }

        /// <summary>
        /// Caps label text at 50 characters; longer text is cut to 49 characters plus "."; for
        /// example, 60 characters become 50.
        /// </summary>
        private string getMax(int Type, string donne)
        {
            if (donne.Length > 50)
                return donne.Substring(0, 49) + ".";
            return donne;
        }

        /// <summary>
        /// Prints `InfoModele.Qte` labels one at a time, each as its own caret-command job with
        /// ^PQ1, because each label needs a different RFID. It waits between copies, flushes after
        /// each one, and stops on a port error.
        /// </summary>
        private void _Typeo1(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            for (int i = 0; i < InfoModele.Qte; i++)
            {
                // A new serial is generated for every copy, so the QR code and the tag write below
                // carry a value unique to that label.
                InfoModele.RFID = CalculRFID(ctx, InfoModele.GTIN, InfoModele.no_dispotaille);

                StringBuilder buf = new StringBuilder();
                // Printer setup sent with each copy, ahead of the label body that starts at the
                // second ^XA.
                buf.AppendLine("CT~~CD,~CC^~CT~");
                buf.AppendLine("^XA~TA000~JSN^MTT^PON^PMN^LH0,0^JMA^PR2,2~SD16^JUS^LRN^CI0^XZ");
                buf.AppendLine("^XA");
                buf.AppendLine("^MMT");
                buf.AppendLine("^PW898");
                buf.AppendLine("^LS0");
                buf.AppendLine("^FT130,275^BQA,2,6");
                buf.AppendLine(string.Format("^FH\\^FDLA,{0}^FS", InfoModele.RFID)); //use for rfid because included in painter ^FDMA
                buf.AppendLine("^FO10,290^GFA,00768,00768,00008,:Z64:eJzl0bEKwjAQBuCrCWQRuzqIeY0OhfZR+gpuFgTzAD5UwcFXcAz4AhkzpMbLXYoVRBDcvOXjyOUnXAD+vYRj9Z2N0SSKUQ90bHlADUCWyu9JHerktonrZH0ozREnKqdM41ErjEb7m8UGYHdxhSW98KxcZuWLjuzPbGVBBZZy6o7dALvCpwSWengqJ9uZi6yYNJw/k+7PVCdWXrNdtv3s+7yIhXspko72HaP92W9+Ww8uPFOc:A443");

                buf.AppendLine("^FT838,58^A0B,92,91^FH\\^FD\\15^FS");
                // The price uses the current culture's n2 format, not `_NumberFormatInfo`, with
                // two decimals.
                buf.AppendLine(string.Format("^FT838,360^A0B,92,91^FB300,1,0,C^FH\\^FD{0}^FS", string.Format("{0:n2}", InfoModele.Pv))); //remove space euro because included in painter ^FDMB
                buf.AppendLine(string.Format("^FT365,220^A0B,87,86^FB211,1,0,R^FH\\^FD{0}^FS", getMax(1, InfoModele.Taille.ToUpper())));
                buf.AppendLine(string.Format("^FT488,180^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.Code_Modele.ToUpper())));
                buf.AppendLine(string.Format("^FT355,370^A@B,45,40,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.CodeRef)));
                buf.AppendLine(string.Format("^FT439,180^A@B,31,25,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.Marque.ToUpper())));
                buf.AppendLine(string.Format("^FT488,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.Secteur.ToUpper())));
                buf.AppendLine(string.Format("^FT439,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.TypeSaison.ToUpper())));
                buf.AppendLine(string.Format("^FT537,180^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.Niveau2.ToUpper())));
                buf.AppendLine(string.Format("^FT537,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(1, InfoModele.Classification.ToUpper())));
                // Barcode of the GTIN (column 18), not of `Code_Barre`.
                buf.AppendLine("^BY3,2,75^FT690,340^BEB,,Y,N");
                buf.AppendLine(string.Format("^FD{0}^FS", InfoModele.GTIN));
                // RFID setup line, followed by the write of the hex string from `CalculRFID`; both
                // precede ^XZ so they belong to the same label.
                buf.AppendLine("^RS8,,200,3,E,,,2^FS");

                buf.AppendLine(string.Format("^RFW,H^FD{0}^FS", InfoModele.RFID)); //use for rfid because included in painter ^FDMA

                buf.AppendLine("^PQ1,0,1,Y^XZ");
                Write(buf.ToString());
                // No pause after the last copy, because `_Print` already waits the same configured
                // delay after the whole record.
                if (i != InfoModele.Qte - 1)
                {
                    ctx.ProgressTraitment.CancelableSleep(ParamIDirect.OptionIDirect.EltronDelayo1);
                }
                // Flushes each copy with false, so a port error is seen before the next serial is
                // generated.
                Port.FlushBlock(ctx.ProgressTraitment, false);

                if (Port.IsErreur)
                    break;
            }
        }

        /// <summary>
        /// Same per-copy RFID flow as `_Typeo1`, with a different setup line, smaller offsets,
        /// centred size and an extra colour field.
        /// </summary>
        private void _Typeo2(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            for (int i = 0; i < InfoModele.Qte; i++)
            {
                InfoModele.RFID = CalculRFID(ctx, InfoModele.GTIN, InfoModele.no_dispotaille);

                StringBuilder buf = new StringBuilder();
                buf.AppendLine("^XA~TA000~JSN^LT0^MNW^MTT^PON^PMN^JMA^PR2,2~SD26^JUS^LRN^CI0^XZ");
                buf.AppendLine("^XA");
                buf.AppendLine("^MMT");
                buf.AppendLine("^LS0");
                buf.AppendLine("^FT20,260^BQA,2,4");
                buf.AppendLine(string.Format("^FH\\^FDLA,{0}^FS", InfoModele.RFID)); //use for rfid because included in painter ^FDMA
                buf.AppendLine("^FO15,290^GFA,00768,00768,00008,:Z64:\r\neJzl0bEKwjAQBuCrCWQRuzqIeY0OhfZR+gpuFgTzAD5UwcFXcAz4AhkzpMbLXYoVRBDcvOXjyOUnXAD+vYRj9Z2N0SSKUQ90bHlADUCWyu9JHerktonrZH0ozREnKqdM41ErjEb7m8UGYHdxhSW98KxcZuWLjuzPbGVBBZZy6o7dALvCpwSWengqJ9uZi6yYNJw/k+7PVCdWXrNdtv3s+7yIhXspko72HaP92W9+Ww8uPFOc:A443");
                buf.AppendLine("^FT598,80^A0B,92,91^FH\\^FD\\15^FS");
                buf.AppendLine(string.Format("^FT598,380^A0B,92,91^FB300,1,0,C^FH\\^FD{0}^FS", string.Format("{0:n2}", InfoModele.Pv))); //remove space euro because included in painter ^FDMB
                buf.AppendLine(string.Format("^FT205,220^A0B,87,86^FB210,1,0,C^FH\\^FD{0}^FS", getMax(2, InfoModele.Taille.ToUpper())));
                buf.AppendLine(string.Format("^FT315,200^A@B,25,21,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Code_Modele.ToUpper())));
                buf.AppendLine(string.Format("^FT360,200^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Couleur.ToUpper())));
                buf.AppendLine(string.Format("^FT200,370^A@B,45,40,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.CodeRef)));
                buf.AppendLine(string.Format("^FT270,200^A@B,31,25,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Marque.ToUpper())));
                buf.AppendLine(string.Format("^FT315,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Secteur.ToUpper())));
                buf.AppendLine(string.Format("^FT270,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.TypeSaison.ToUpper())));
                buf.AppendLine(string.Format("^FT360,370^A@B,23,19,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(2, InfoModele.Classification.ToUpper())));
                buf.AppendLine("^BY3,2,75^FT470,340^BEB,,Y,N");
                buf.AppendLine(string.Format("^FD{0}^FS", InfoModele.GTIN));
                buf.AppendLine("^RS8,,200,3,E,,,2^FS");

                buf.AppendLine(string.Format("^RFW,H^FD{0}^FS", InfoModele.RFID)); //use for rfid because included in painter ^FDMA

                buf.AppendLine("^PQ1,0,1,Y^XZ");
                Write(buf.ToString());
                if (i != InfoModele.Qte - 1)
                {
                    ctx.ProgressTraitment.CancelableSleep(ParamIDirect.OptionIDirect.EltronDelayo2);
                }
                Port.FlushBlock(ctx.ProgressTraitment, false);

                if (Port.IsErreur)
                    break;
            }
        }

        /// <summary>
        /// Same per-copy RFID flow with smaller fonts and barcode, and without the separate setup
        /// line.
        /// </summary>
        private void _Typeo3(ContexteMetier ctx, InfoEtiquetteEltron InfoModele)
        {
            for (int i = 0; i < InfoModele.Qte; i++)
            {
                InfoModele.RFID = CalculRFID(ctx, InfoModele.GTIN, InfoModele.no_dispotaille);

                StringBuilder buf = new StringBuilder();
                buf.AppendLine("^XA");
                buf.AppendLine("^LS0");
                buf.AppendLine("^FT220,185^BQA,2,3");
                buf.AppendLine(string.Format("^FH\\^FDLA,{0}^FS", InfoModele.RFID)); //use for rfid because included in painter ^FDMA
                buf.AppendLine("^FO210,190^GFA,00768,00768,00008,:Z64:eJzl0bEKwjAQBuCrCWQRuzqIeY0OhfZR+gpuFgTzAD5UwcFXcAz4AhkzpMbLXYoVRBDcvOXjyOUnXAD+vYRj9Z2N0SSKUQ90bHlADUCWyu9JHerktonrZH0ozREnKqdM41ErjEb7m8UGYHdxhSW98KxcZuWLjuzPbGVBBZZy6o7dALvCpwSWengqJ9uZi6yYNJw/k+7PVCdWXrNdtv3s+7yIhXspko72HaP92W9+Ww8uPFOc:A443");
                buf.AppendLine("^FT615,64^A0B,62,61^FH\\^FD\\15^FS");
                buf.AppendLine(string.Format("^FT615,300^A0B,62,61^FB300,1,0,C^FH\\^FD{0}^FS", string.Format("{0:n2}", InfoModele.Pv))); //remove space euro because included in painter ^FDMB
                buf.AppendLine(string.Format("^FT355,180^A0B,58,57^FB211,1,0,C^FH\\^FD{0}^FS", getMax(3, InfoModele.Taille.ToUpper())));
                buf.AppendLine(string.Format("^FT430,130^A@B,18,15,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Code_Modele.ToUpper())));
                buf.AppendLine(string.Format("^FT460,130^A@B,15,13,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Couleur.ToUpper())));
                buf.AppendLine(string.Format("^FT350,250^A@B,30,27,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.CodeRef)));
                buf.AppendLine(string.Format("^FT400,130^A@B,21,17,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Marque.ToUpper())));
                buf.AppendLine(string.Format("^FT430,250^A@B,15,13,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Secteur.ToUpper())));
                buf.AppendLine(string.Format("^FT400,250^A@B,15,13,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.TypeSaison.ToUpper())));
                buf.AppendLine(string.Format("^FT460,250^A@B,15,13,TT0003M_^FH\\^CI17^F8^FD{0}^FS^CI0", getMax(3, InfoModele.Classification.ToUpper())));
                buf.AppendLine("^BY2,1,50^FT530,240^BEB,,Y,N");
                buf.AppendLine(string.Format("^FD{0}^FS", InfoModele.GTIN));
                buf.AppendLine("^RS8,,200,3,E,,,2^FS");

                buf.AppendLine(string.Format("^RFW,H^FD{0}^FS", InfoModele.RFID)); //use for rfid because included in painter ^FDMA

                buf.AppendLine("^PQ1,0,1,Y^XZ");
                Write(buf.ToString());
                if (i != InfoModele.Qte - 1)
                {
                    ctx.ProgressTraitment.CancelableSleep(ParamIDirect.OptionIDirect.EltronDelayo3);
                }
                Port.FlushBlock(ctx.ProgressTraitment, false);

                if (Port.IsErreur)
                    break;
            }
        }

        /// <summary>
        /// Registers a new serial row through the replicator for this GTIN, store and size, then
        /// builds the EPC code from it. The returned magic value is shifted right 14 bits and added
        /// to NUR shifted left 24. For example, NUR 3 and value 163840 give 50331648 + 10 =
        /// 50331658, passed as a decimal string to `Ean13.GenerateEPCRFIDCode`.
        /// </summary>
        public string CalculRFID(ContexteMetier ctx, string gtin, long no_dispotaille)
        {
            //this function calculates gs1 rfid from at least a gtin
            MagicField NoReqMagic = new MagicField("serialrfid");
            NoReturns NoSMagic = ctx.SendToReplicateur(new InsInsertMagic("serialrfid", new Field[] { new Field("nur", ctx.NUR), new Field("gtin", gtin), new Field("no_magasin", ctx.RepNoMagasin), new Field("no_dispotaille", no_dispotaille), NoReqMagic }, new AutoCalcul[] { new AutoCode("serialrfid", "gtin", "nur", "") }));
            // A null result or no magic value aborts with an exception that ends the whole job;
            // the finally in `_Print` still closes the port.
            if (NoSMagic == null || NoSMagic.ListMagic.Count == 0)
                throw new Exception("Erreur de génération du code RFID");

            long magicNum = Convert.ToInt64(NoSMagic.ListMagic[0].Valeur) >> 14;
            byte[] numserialbytes = Ean13.GenerateEPCRFIDCode(gtin, ((((long)ctx.NUR) << 24) + magicNum).ToString());
            // `BitConverter` yields "30-14"-style text; removing the dashes gives the continuous
            // upper-case hex "3014" that the label writes.
            string lastrfid = BitConverter.ToString(numserialbytes).Replace("-", "");
            return lastrfid;
        }

        /// <summary>
        /// Per-type offsets X1/Y1 each fall back to the global `EltronX`/`EltronY` when 0; for
        /// example, X1 0 and `EltronX` 10 put the model code at x 390. The whole label ends with a
        /// single P command carrying the copy count.
        /// </summary>
        private void _Type1(InfoEtiquetteEltron InfoModele)
        {
            int ValX = ParamIDirect.OptionIDirect.EltronX1, ValY = ParamIDirect.OptionIDirect.EltronY1;
            if (ParamIDirect.OptionIDirect.EltronX1 == 0)
                ValX = ParamIDirect.OptionIDirect.EltronX;
            if (ParamIDirect.OptionIDirect.EltronY1 == 0)
                ValY = ParamIDirect.OptionIDirect.EltronY;
            Write("N\nD15\n");
            _ForceEuro();
            Write(string.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", ValX + 380, ValY + 32, InfoModele.Code_Modele));
            // This text command is left open; `FormatPV` writes the quoted price and the closing
            // newline, so the two calls must stay together and in this order.
            Write(string.Format("A{0},{1},2,4,1,1,N,", ValX + 100, ValY + 32));
            FormatPV(InfoModele.Pv);
            Write(string.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Same offset fallback with X5/Y5; adds a barcode of `Code_Barre` below the price.
        /// </summary>
        private void _Type5(InfoEtiquetteEltron InfoModele)
        {
            int ValX = ParamIDirect.OptionIDirect.EltronX5, ValY = ParamIDirect.OptionIDirect.EltronY5;
            if (ParamIDirect.OptionIDirect.EltronX5 == 0)
                ValX = ParamIDirect.OptionIDirect.EltronX;
            if (ParamIDirect.OptionIDirect.EltronY5 == 0)
                ValY = ParamIDirect.OptionIDirect.EltronY;
            Write("N\nD15\n");
            _ForceEuro();
            Write(string.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", ValX + 280, ValY + 100, InfoModele.Code_Modele));
            Write(string.Format("A{0},{1},2,1,2,2,N,", ValX + 220, ValY + 080));
            FormatPV(InfoModele.Pv);
            Write(string.Format("B{0},{1},2,E30,2,1,40,B,\"{2}\"\n", ValX + 280, ValY + 55, InfoModele.Code_Barre));
            Write(string.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Uses only the global offsets, with no per-type override; the trailing comments give the
        /// positions at zero offset.
        /// </summary>
        private void _Type6(InfoEtiquetteEltron InfoModele)
        {
            int ValX = ParamIDirect.OptionIDirect.EltronX, ValY = ParamIDirect.OptionIDirect.EltronY;
            Write("N\nD15\n");
            _ForceEuro();
            Write(string.Format("A{0},{1},2,1,1,1,N,\"{2}\"\n", ValX + 340, ValY + 260, InfoModele.Ligne_Info));   //340,260
            Write(string.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", ValX + 340, ValY + 246, InfoModele.Code_Modele));
            Write(string.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", ValX + 340, ValY + 224, InfoModele.LibelleModele));  //340,224
            Write(string.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", ValX + 340, ValY + 206, InfoModele.Niveau2));  //340,206
            Write(string.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", ValX + 190, ValY + 206, InfoModele.Niveau3));   //190,206
            Write(string.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", ValX + 340, ValY + 188, InfoModele.LibelleCritere)); //340,188
            Write(string.Format("A{0},{1},2,3,2,2,N,", ValX + 260, ValY + 170));  //260,170
            FormatPV(InfoModele.Pv);
            Write(string.Format("A{0},{1},2,2,2,2,N,\"{2}\"\n", ValX + 340, ValY + 170, InfoModele.Taille));    //340,170
            Write(string.Format("B{0},{1},2,E30,2,1,80,B,\"{2}\"\n", ValX + 270, ValY + 106, InfoModele.Code_Barre));//270,106
            Write(string.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Same offset fallback with X7/Y7; a shorter layout with info line, levels, size, price
        /// and barcode.
        /// </summary>
        private void _Type7(InfoEtiquetteEltron InfoModele)
        {
            int ValX = ParamIDirect.OptionIDirect.EltronX7, ValY = ParamIDirect.OptionIDirect.EltronY7;
            if (ParamIDirect.OptionIDirect.EltronX7 == 0)
                ValX = ParamIDirect.OptionIDirect.EltronX;
            if (ParamIDirect.OptionIDirect.EltronY7 == 0)
                ValY = ParamIDirect.OptionIDirect.EltronY;
            Write("N\nD15\n");
            _ForceEuro();
            Write(string.Format("A{0},{1},2,1,1,1,N,\"{2}\"\n", ValX + 340, ValY + 170, InfoModele.Ligne_Info));
            Write(string.Format("A{0},{1},2,3,1,1,N,\"{2}\"\n", ValX + 340, ValY + 154, InfoModele.Code_Modele));
            Write(string.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", ValX + 340, ValY + 134, InfoModele.Niveau2));
            Write(string.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", ValX + 190, ValY + 134, InfoModele.Niveau3));
            Write(string.Format("A{0},{1},2,2,1,1,N,\"{2}\"\n", ValX + 340, ValY + 116, InfoModele.LibelleModele));
            Write(string.Format("A{0},{1},2,3,2,2,N,\"{2}\"\n", ValX + 340, ValY + 100, InfoModele.Taille));
            Write(string.Format("A{0},{1},2,3,2,2,N,", ValX + 200, ValY + 100));
            FormatPV(InfoModele.Pv);
            Write(string.Format("B{0},{1},2,E30,2,1,46,B,\"{2}\"\n", ValX + 260, ValY + 61, InfoModele.Code_Barre));
            Write(string.Format("P{0}\n", InfoModele.Qte));
        }

        /// <summary>
        /// Completes an open text command with the quoted price and currency symbol. It formats the
        /// price with `_NumberFormatInfo` ("{0:n}"), then left-pads it to width 8 minus the symbol
        /// length, so "€" gives width 7. It needs `_NumberFormatInfo`, which `_Print` sets.
        /// </summary>
        private void FormatPV(decimal PV)
        {
            string TmpPV, SymEuro;

            SymEuro = _NumberFormatInfo.CurrencySymbol.Trim();
            TmpPV = FormatString.PadLeft(string.Format("{0}", string.Format(_NumberFormatInfo, "{0:n}", PV).Trim(), SymEuro), 8 - SymEuro.Length);
            Write(string.Format("\"{0}", TmpPV));
            // The euro sign goes out as the single byte 0xD5 instead of its text form; any other
            // symbol is written as text.
            if (SymEuro == "€")
                Write((byte)0xd5);  //Code for euro Special GL320
            else
                Write(SymEuro);
            // Closes the quote and the line, which ends the text command the caller opened.
            Write("\"\n");
        }

        #endregion IEditPort Membres
    }
}
