/*
 * Handles a model (modele) business object. Scanner commands set zonage on a model, on its
 * criteria or on its size entries. One generated SQL query reads stock-life figures per article
 * and store. Background jobs number reference codes and create GTIN barcodes, then send the
 * changes to the replicator. The static CalculRef* and CalculGTIN methods all run under the same
 * `_lockobjet` lock and queue InsUpdateMagic or crit-code instructions in batches. The instance
 * side keeps two cached size lists: the current grid's list and a candidate grid's list.
 * GetTailles must load the current list before GetTaille and GetTailleOrder can find anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using ralrifen_Systeme.Utilitaire;

namespace norteRo.Metier.Mouvement
{
    #region MetierModele

    public partial class MetierModele : CMetier
    {
        public const int MaxEntrance = 2;
        /// <summary>
        /// Set by AddGencod and read through the MetierGencod property, both under lock(this).
        /// </summary>
        private MetierGencod _MetierGencod = null;
        /// <summary>
        /// Size list of the model's current grid. It stays null until GetTailles loads it, and
        /// after that GetTailles returns it unchanged whatever arguments are passed.
        /// </summary>
        public List<Taille> _EncoursListeTaille = null;
        /// <summary>
        /// Size list of a candidate grid built by GetTailles(ContexteMetier, long). It is valid
        /// only for the grid number held in `_NewNo_Grille_Taille`, and NewClearTailles clears both
        /// together.
        /// </summary>
        private List<Taille> _NewListeTaille = null;
        private Nullable<long> _NewNo_Grille_Taille = null;
        /// <summary>
        /// Row of the modele table; GetTailles reads `no_grille_taille` from it, either as the
        /// current value or as the value before unsaved edits.
        /// </summary>
        private TClassTable _Modele = null;
        private Dictionary<long, long> _DicMonnaieMagasin = null;
        internal Dictionary<uint, Dictionary<long, MagicField>> _DicDispotaille = null;
        protected bool _Importation = false;

        /// <summary>
        /// Expects at least a command name and a barcode; the zone commands also read a zonage
        /// value at index 2, so shorter arrays throw IndexOutOfRangeException. The command is
        /// lowercased and stripped of quotes. The barcode is also lowercased and loses its leading
        /// zeros, so "000123" and "123" load the same model. An unknown command does nothing.
        /// </summary>
        public static void ScanCommandes(ContexteReplicateur ctx, IWebServiceSession session, string[] commandes)
        {
            using (ctx.UseLog("Scan", true))
            {
                string commande = commandes[0].Trim().Trim('\"').Trim().ToLower();
                string codeBarre = commandes[1].Trim().Trim('\"').Trim().ToLower().TrimStart('0');
                switch (commande)
                {
                    case "zonecritmod":
                        // When the loaded model reports IsCreation, each branch returns before
                        // changing or saving anything.
                        MetierModele modele = LoadFromCodeBarre(ctx, codeBarre);
                        if (modele.IsCreation())
                        {
                            return;
                        }
                        CritMod critmod = modele.GetCritMod();
                        // Only the zonage text keeps its case; just quotes and spaces are removed.
                        critmod.SetZonage(commandes[2].Trim().Trim('\"').Trim());
                        modele.Sauvegarde(ctx);
                        return;

                    case "zonemodele":
                        modele = LoadFromCodeBarre(ctx, codeBarre);
                        if (modele.IsCreation())
                        {
                            return;
                        }
                        modele.SetModeleZonage(commandes[2].Trim().Trim('\"').Trim());
                        modele.Sauvegarde(ctx);
                        return;

                    case "zonetaille":
                        modele = LoadFromCodeBarre(ctx, codeBarre);
                        if (modele.IsCreation())
                        {
                            return;
                        }
                        // Arguments from index 3 on are dispotaille numbers; Convert.ToInt64
                        // throws FormatException on a non-numeric one. With none given,
                        // SetZonageTaille finds the entries itself from the barcode.
                        List<long> listcodbarre = new List<long>();
                        for (int i = 3; i < commandes.Length; i++)
                        {
                            listcodbarre.Add(Convert.ToInt64(commandes[i].Trim().Trim('\"').Trim()));
                        }
                        // SetZonageTaille sends its own updates to the replicator, so the
                        // Sauvegarde that follows only saves the model itself.
                        modele.SetZonageTaille(ctx, codeBarre, commandes[2].Trim().Trim('\"').Trim(), listcodbarre);
                        modele.Sauvegarde(ctx);
                        return;
                }
            }
        }

        /// <summary>
        /// A null store becomes an empty store list, which the list overload reads as no store
        /// filter, that is all stores.
        /// </summary>
        public static VieProduit CalCulVieProduit(ContexteMetier ContexteMetier, ModeleSuivi ModeleSuivi, long no_critmod, Nullable<long> no_magasin = null, Nullable<DateTime> DateRef = null)
        {
            List<long> Magasins = new List<long>();
            if (no_magasin != null)
            {
                Magasins.Add(no_magasin.Value);
            }
            List<long> NoCritmods = new List<long>();
            NoCritmods.Add(no_critmod);
            return CalCulVieProduit(ContexteMetier, ModeleSuivi, NoCritmods, Magasins, DateRef);
        }

        public static VieProduit CalCulVieProduit(ContexteMetier ContexteMetier, ModeleSuivi ModeleSuivi, long no_critmod, List<long> no_magasins, Nullable<DateTime> DateRef = null)
        {
            List<long> NoCritmods = new List<long>();
            NoCritmods.Add(no_critmod);
            return CalCulVieProduit(ContexteMetier, ModeleSuivi, NoCritmods, no_magasins, DateRef);
        }

        /// <summary>
        /// Builds one query whose row is one article in one store. The first five columns
        /// (no_article, no_critmod, no_libtaille, no_magasin, size order) feed the InfoVieProduit
        /// constructor, then stock, qrev and qsm follow. The reader below reads columns by
        /// position, so the select order and the reader order must change together.
        /// </summary>
        public static VieProduit CalCulVieProduit(ContexteMetier ContexteMetier, ModeleSuivi ModeleSuivi, List<long> no_critmods, List<long> no_magasins, Nullable<DateTime> DateRef = null)
        {
            StringBuilder SqlCommand = new StringBuilder("SELECT a.no_article, a.no_critmod, a.no_libtaille, a.no_magasin, lt.ordre, a.stock, a.qrev, a.qsm, ");
            // VieTotal reads the counters stored on the article row. Every other mode recomputes
            // them from movements, sales and orders dated on or after a reference date.
            if (ModeleSuivi == ModeleSuivi.VieTotal)
            {
                SqlCommand.Append("a.qlv, a.qvt, a.qvs, a.qrc, a.qrd, a.qtraem, a.qtrarep, a.qcim, a.qcip, a.cde, a.std");
            }
            else
            {
                // Two placeholders are filled. {0} is used in the movement, transfer and order
                // subqueries, and {1} in the two sales subqueries. They differ only in
                // VieCollection.
                string dateRefMvt = "";
                string dateRef = "";
                switch (ModeleSuivi)
                {
                    case ModeleSuivi.VieCollection:
                        // This text lands inside "(e.date_ent >= {0})", giving "(e.date_ent >=
                        // co.date_debut or e.no_collection = co.no_collection)". A movement header
                        // tied to the article's collection is therefore counted whatever its date.
                        // Sales use only the collection start date.
                        dateRefMvt = "co.date_debut or e.no_collection = co.no_collection";
                        dateRef = "co.date_debut";
                        break;

                    case ModeleSuivi.VieDateLivraison:
                        // The reference date becomes the earliest header date of any movement line
                        // with t_flag_type at most 63 for the same criterion and collection. It is
                        // evaluated per row as a correlated subquery.
                        dateRefMvt = "(SELECT min(ed.date_ent) FROM detmvt AS dd " +
                                       " LEFT JOIN ligmvt AS ld USING(no_ligmvt) " +
                                       " LEFT JOIN entmvt AS ed USING(no_entmvt) " +
                                       " LEFT JOIN article AS aa USING(no_article) " +
                                       " WHERE aa.no_critmod = a.no_critmod AND dd.t_flag_type <= 63 and ed.no_collection = co.no_collection)";
                        dateRef = dateRefMvt;
                        break;

                    case ModeleSuivi.VieDateRef:
                        if (DateRef == null)
                        {
                            // Without an explicit date, the exercise date from the parameters is
                            // used.
                            DateRef = ralrifen_Systeme.Parametre.MetierParametre.DateExercice(ContexteMetier);
                        }
                        dateRefMvt = string.Format("'{0}'", StringSQL.FormatSQLDate((DateTime)DateRef));
                        dateRef = dateRefMvt;
                        break;
                }
                // Each counter is wrapped in COALESCE(..., 0) so that an article with no matching
                // rows reads 0 rather than NULL, which GetInt32 could not read. qtraem and qcip
                // match by criterion and size against the linked store (no_magasinlien). qtrarep
                // and qcim match by article against the article's own store. These four sum only
                // positive remaining quantities (ordered minus qt_a minus qt_mvtcde); transfers
                // use maj = 1, the others maj = 2.
                SqlCommand.AppendFormat("COALESCE((SELECT SUM(d.qt_liv) " +
                                        "FROM detmvt AS d " +
                                        "LEFT JOIN ligmvt AS l USING(no_ligmvt) " +
                                        "LEFT JOIN entmvt AS e USING(no_entmvt) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "a.no_magasin = e.no_magasin AND " +
                                        "e.flag_type <= 255 and e.maj = 2 AND " +
                                        "(e.date_ent >= {0})), 0) as qlv, " +
                                      "COALESCE((SELECT SUM(qt_vte) " +
                                        "FROM detvte AS d " +
                                        "LEFT JOIN ligvte AS l USING(no_ligvte) " +
                                        "LEFT JOIN entvte AS e USING(no_entvte)  " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "a.no_magasin = e.no_magasin AND " +
                                        "d.maj = 2 AND " +
                                        "e.date_vte >= {1}), 0) " +
                                      "+ COALESCE((SELECT SUM(qt_mvt) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin)  " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "e.typeent = 192 and a.no_magasin = e.no_magasin AND " +
                                        "e.maj = 2 AND " +
                                        "(e.datevaleur >= {0})), 0) as qvt, " +
                                      "COALESCE((SELECT SUM(qt_vte) " +
                                        "FROM detvte AS d " +
                                        "LEFT JOIN ligvte AS l USING(no_ligvte) " +
                                        "LEFT JOIN entvte AS e USING(no_entvte) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "a.no_magasin = e.no_magasin AND d.maj = 2 AND " +
                                        "e.date_vte >= {1} AND d.statutvte <> 0), 0) as qvs," +
                                       "COALESCE((SELECT SUM(qt_mvt) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "e.typeent = 128 and a.no_magasin = e.no_magasin AND " +
                                        "e.maj = 2 AND " +
                                        "(e.datevaleur >= {0})), 0) as qrc, " +
                                      "COALESCE((SELECT SUM(qt_mvt) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "e.typeent = 64 and a.no_magasin = e.no_magasin AND " +
                                        "e.maj = 2 AND " +
                                        "(e.datevaleur >= {0})), 0) as qrd, " +
                                      "COALESCE((SELECT SUM(d.qt_cde - d.qt_a - d.qt_mvtcde) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin) " +
                                        "LEFT JOIN article as aa USING(no_article) " +
                                        "WHERE aa.no_critmod = a.no_critmod and aa.no_libtaille = a.no_libtaille AND " +
                                        "e.typeent = 128 and a.no_magasin = e.no_magasinlien AND " +
                                        "e.maj = 1 AND " +
                                        "d.qt_cde - d.qt_a - d.qt_mvtcde > 0 AND" +
                                        "(e.datevaleur >= {0})), 0) as qtraem, " +
                                      "COALESCE((SELECT SUM(d.qt_cde - d.qt_a - d.qt_mvtcde) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "e.typeent = 128 and a.no_magasin = e.no_magasin AND " +
                                        "e.maj = 1 AND " +
                                        "d.qt_cde - d.qt_a - d.qt_mvtcde > 0 AND" +
                                        "(e.datevaleur >= {0})), 0) as qtrarep, " +
                                      "COALESCE((SELECT SUM(d.qt_cde - d.qt_a - d.qt_mvtcde) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "e.typeent = 32 and a.no_magasin = e.no_magasin AND " +
                                        "e.maj = 2 AND " +
                                        "d.qt_cde - d.qt_a - d.qt_mvtcde > 0 AND" +
                                        "(e.datevaleur >= {0})), 0) as qcim, " +
                                      "COALESCE((SELECT SUM(d.qt_cde - d.qt_a - d.qt_mvtcde) " +
                                        "FROM mvtdet AS d " +
                                        "LEFT JOIN mvtlig AS l USING(no_mvtlig) " +
                                        "LEFT JOIN mvtmagasin AS e USING(no_mvtmagasin) " +
                                        "LEFT JOIN article as aa USING(no_article) " +
                                        "WHERE aa.no_critmod = a.no_critmod and aa.no_libtaille = a.no_libtaille AND " +
                                        "e.typeent = 32 and a.no_magasin = e.no_magasinlien AND " +
                                        "e.maj = 2 AND " +
                                        "d.qt_cde - d.qt_a - d.qt_mvtcde > 0 AND" +
                                        "(e.datevaleur >= {0})), 0) as qcip, " +
                                      "COALESCE((SELECT SUM(d.qt_cde - d.qt_liv - d.qt_ann) " +
                                        "FROM detcde AS d " +
                                        "LEFT JOIN ligcde AS l USING(no_ligcde) " +
                                        "LEFT JOIN entcde AS e USING(no_entcde) " +
                                        "WHERE d.no_article = a.no_article AND " +
                                        "a.no_magasin = e.no_magasin and e.maj = 2 AND (e.date_ent >= {0})), 0) as cde, 0 as std", dateRefMvt, dateRef);
            }
            // The criterion filter is always applied. The store filter below is added only when
            // the store list is non-empty.
            SqlCommand.AppendFormat(" FROM article as a LEFT JOIN libtaille AS lt USING(no_libtaille) LEFT JOIN critmod as c USING(no_critmod) LEFT JOIN collection AS co USING(no_collection) WHERE a.no_critmod in({0})", StringSQL.GenerationIN(no_critmods));
            if (no_magasins.Count > 0)
            {
                SqlCommand.AppendFormat(" AND a.no_magasin IN({0})", StringSQL.GenerationIN(no_magasins));
            }
            List<InfoVieProduit> InfoVieProduits = new List<InfoVieProduit>();
            ContexteMetier.SQLReader(SqlCommand.ToString(), delegate (SQLReaderResult data)
            {
                int ind = 0;
                InfoVieProduit InfoVieProduit = new InfoVieProduit(data.DataReader.GetInt64(ind++), data.DataReader.GetInt64(ind++), data.DataReader.GetInt64(ind++), data.DataReader.GetInt64(ind++), data.DataReader.GetInt32(ind++));
                InfoVieProduit.Stock = data.DataReader.GetInt32(ind++);
                InfoVieProduit.QRev = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qsm = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qlv = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qvt = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qvs = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qrc = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qrd = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qtraem = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qtrarep = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qcim = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Qcip = data.DataReader.GetInt32(ind++);
                InfoVieProduit.Cde = data.DataReader.GetInt32(ind++);
                // In the recomputed modes the query returns 0 for std, and that column is left
                // unread. Std is derived here instead: stock + qvt + qrd - qrc - qlv. For example,
                // stock 10, qvt 4, qrd 1, qrc 2 and qlv 12 give 10 + 4 + 1 - 2 - 12 = 1.
                if (ModeleSuivi == ModeleSuivi.VieTotal)
                {
                    InfoVieProduit.Std = data.DataReader.GetInt32(ind++);
                }
                else
                {
                    InfoVieProduit.Std = InfoVieProduit.Stock + InfoVieProduit.Qvt + InfoVieProduit.Qrd - InfoVieProduit.Qrc - InfoVieProduit.Qlv;
                }
                InfoVieProduits.Add(InfoVieProduit);
            }
           );
            return new VieProduit(ModeleSuivi, InfoVieProduits);
        }

        /// <summary>
        /// Numbers every model that has no coderef. The counter starts from the larger of the
        /// highest existing model coderef and the value stored in maxtable under 'coderef'. For
        /// example, a highest coderef of 40, a stored 42 and three unnumbered models give them 43,
        /// 44 and 45, and 45 is stored back.
        /// </summary>
        public static void CalculRefModele(ContexteMetier ContexteMetier)
        {
            lock (_lockobjet)
            {
                int newref = Convert.ToInt32(ContexteMetier.SQLReader("SELECT max(coderef) FROM " +
                                                                          "(SELECT max(COALESCE(coderef, 0)) as coderef FROM modele " +
                                                                          "UNION SELECT max_no_interne::integer as coderef FROM maxtable WHERE nomtable = 'coderef') as r"));

                // Ordered by no_modele so that older models receive lower reference numbers.
                var list = ContexteMetier.SqlList<Int64>("SELECT no_modele FROM modele WHERE coderef is null ORDER BY no_modele");
                if (list.Count > 0)
                {
                    Instructions ins = new Instructions();
                    foreach (var item in list)
                    {
                        ++newref;
                        InsUpdateMagic insub = new InsUpdateMagic("modele", new Field[] { new Field("coderef", newref) }, item);
                        ins.Add(insub);
                    }
                    // Written in the same instruction batch as the updates, so the stored counter
                    // moves together with the numbers handed out. The upsert covers both the first
                    // run and later ones.
                    ins.Add(new InstSQL(string.Format("INSERT INTO maxtable (max_no_interne, nomtable) VALUES ({0}, 'coderef') ON CONFLICT (nomtable) " +
                                                      "DO  UPDATE SET max_no_interne = {0}", newref)));
                    ContexteMetier.SendToReplicateur(100, ins, Constantes.RepPriorities.systemLow, Constantes.JobTypes.jobTraitement);
                }
            }
        }

        /// <summary>
        /// Numbers criteria without a coderef, separately within each model, continuing from that
        /// model's highest coderef (COALESCE(..., 0), so the first is 1). For example, a model
        /// whose criteria already hold 1 and 2, plus two unnumbered criteria, gives them 3 and 4.
        /// </summary>
        public static void CalculRefCritMod(ContexteMetier ContexteMetier)
        {
            lock (_lockobjet)
            {
                long oldmodele = 0;
                int rm = 0;
                Instructions ins = new Instructions();
                ContexteMetier.SQLReader("SELECT c.no_critmod, no_modele, (SELECT max(COALESCE(c2.coderef, 0)) FROM critmod as c2 WHERE c2.no_modele = c.no_modele GROUP BY c2.no_modele) FROM critmod as c WHERE c.coderef is null ORDER BY no_modele, no_critmod", delegate (SQLReaderResult data)
                {
                    // Rows arrive sorted by model. The starting value is reloaded only when the
                    // model number changes, so criteria of one model count up from a single
                    // starting point.
                    if (oldmodele != data.DataReader.GetInt64(1))
                    {
                        oldmodele = data.DataReader.GetInt64(1);
                        rm = data.DataReader.GetInt32(2);
                    }
                    ins.Add(new InsUpdateMagic("critmod", new Field[] { new Field("coderef", ++rm) }, data.DataReader.GetInt64(0)));
                }
                );
                // The batch is sent even when no row matched.
                ContexteMetier.SendToReplicateur(100, ins, Constantes.RepPriorities.systemLow, Constantes.JobTypes.jobTraitement);
            }
        }

        /// <summary>
        /// Creates a barcode for each size entry (dispotaille) that has no code of type
        /// CodeDispoTaille. It runs only when ParamGenerationGTINcode is exactly six characters;
        /// that prefix and a fixed pattern form the mask given to AutoCodeBarres.
        /// </summary>
        public static void CalculGTIN(ContexteMetier ContexteMetier)
        {
            lock (_lockobjet)
            {
                if (ContexteMetier.UserParams.GetString("ParamGenerationGTINcode").Length == 6)
                {
                    string MaskGencod = ContexteMetier.UserParams.GetString("ParamGenerationGTINcode") + "_______<key>";
                    if (MaskGencod == "")
                    {
                        return;
                    }

                    // Taken before the loop and stored in `datemodif` only after all batches are
                    // sent. The next run then rescans from one minute before this run started, so
                    // entries changed while it ran are not skipped.
                    DateTime newdatemodif = DateTime.UtcNow.AddMinutes(-1);
                    Instructions ins = null;
                    // Batches of at most 10000 rows, sorted by criterion and size order. The loop
                    // stops only when a query returns no rows, that is once the sent codes make
                    // every remaining entry stop matching.
                    do
                    {
                        ins = new Instructions();
                        ContexteMetier.SQLReader(string.Format("SELECT d.no_critmod, d.no_libtaille, d.no_dispotaille FROM dispotaille as d LEFT JOIN libtaille as lt USING(no_libtaille) WHERE d.t_lastmodif >= '{1}' and (SELECT count(*) FROM code as c LEFT JOIN critcode as cc USING(no_code)  WHERE cc.no_dispotaille = d.no_dispotaille and c.type = {0}) = 0  ORDER BY d.no_critmod, lt.ordre, d.no_dispotaille LIMIT 10000", (int)TTypeDeCode.CodeDispoTaille, StringSQL.FormatSQLDateTime(datemodif)), delegate (SQLReaderResult data)
                        {
                            ins.Add(InstArticle.CreateCritCode(data.DataReader.GetString(0), data.DataReader.GetString(1), TTypeDeCode.CodeDispoTaille, new Field("no_dispotaille", data.DataReader.GetString(2)), new AutoCodeBarres(MaskGencod, TTypeDeCode.CodeDispoTaille)));
                        });
                        ContexteMetier.SendToReplicateur(100, ins, Constantes.RepPriorities.systemLow, Constantes.JobTypes.jobTraitement);
                    } while (ins.Count > 0);
                    datemodif = newdatemodif;
                }
            }
        }

        /// <summary>
        /// Numbers size entries without a coderef, separately within each criterion, continuing
        /// from that criterion's highest coderef. It works in batches of 10000 until a query
        /// returns nothing.
        /// </summary>
        public static void CalculRefDispotaille(ContexteMetier ContexteMetier)
        {
            lock (_lockobjet)
            {
                // Declared outside the batch loop. When one criterion's entries are split across
                // two batches, the second batch keeps counting from where the first stopped
                // instead of reloading the maximum.
                long oldcritmod = 0;
                int dm = 0;
                Instructions ins = null;
                do
                {
                    ins = new Instructions();
                    ContexteMetier.SQLReader("SELECT d.no_dispotaille, no_critmod, (SELECT max(COALESCE(d2.coderef, 0)) FROM dispotaille as d2 WHERE d2.no_critmod = d.no_critmod GROUP BY d2.no_critmod) FROM dispotaille as d WHERE d.coderef is null ORDER BY no_critmod, no_dispotaille LIMIT 10000", delegate (SQLReaderResult data)
                    {
                        if (oldcritmod != data.DataReader.GetInt64(1))
                        {
                            oldcritmod = data.DataReader.GetInt64(1);
                            dm = data.DataReader.GetInt32(2);
                        }
                        ins.Add(new InsUpdateMagic("dispotaille", new Field[] { new Field("coderef", ++dm) }, data.DataReader.GetInt64(0)));
                    }
                    );
                    ContexteMetier.SendToReplicateur(100, ins, Constantes.RepPriorities.systemLow, Constantes.JobTypes.jobTraitement);
                } while (ins.Count > 0);
            }
        }

        /// <summary>
        /// Creates the barcode object through MetierGencod.AddGencod and calls GetGencod before
        /// publishing it. A reader of the MetierGencod property therefore sees either the previous
        /// object or one already loaded.
        /// </summary>
        public MetierGencod AddGencod(ContexteMetier ContexteMetier, bool limitSaisie, bool MoveCode = false, TTypeDeCode TypeDeCode = TTypeDeCode.CodeArticle)
        {
            MetierGencod metiergencod = MetierGencod.AddGencod(ContexteMetier, this, MoveCode, TypeDeCode);
            metiergencod.GetGencod(limitSaisie);
            lock (this)
            {
                _MetierGencod = metiergencod;
            }
            return metiergencod;
        }

        public MetierGencod MetierGencod
        {
            get
            {
                lock (this)
                {
                    return _MetierGencod;
                }
            }
        }

        /// <summary>
        /// A null sequence number does nothing. The criterion named by MagicNumberCritMod gets the
        /// given photo sequence itself. Every other criterion gets its own copy: cloned, made new,
        /// saved, and its new number recorded in `_SavedPhotos` under the criterion's magic number.
        /// </summary>
        public void AffecteUnePhotoATousLesCriteres(ContexteMetier ContexteMetier, Nullable<long> No_SequencePhoto, MagicNumber MagicNumberCritMod = null)
        {
            if (No_SequencePhoto == null)
            {
                return;
            }

            MetierSequencePhoto newInfoPhoto = new MetierSequencePhoto(ContexteMetier.UserParams);
            newInfoPhoto.Load(ContexteMetier, No_SequencePhoto.ToString());
            if (MagicNumberCritMod != null)
            {
                this.SetCritModNoSequencePhoto(MagicNumberCritMod, No_SequencePhoto);
            }
            foreach (CritMod crit in GetCritMods())
            {
                // Skipped here because it was already linked to the original sequence just above.
                if (MagicNumberCritMod != null && crit.MagicCritMod.Magic == MagicNumberCritMod.Magic)
                {
                    continue;
                }
                MetierSequencePhoto infoPhoto = (MetierSequencePhoto)newInfoPhoto.Clone();
                infoPhoto.CloneNew();
                infoPhoto.Sauvegarde(ContexteMetier, true);
                // Overwrites an earlier entry for the same criterion, so repeated calls keep only
                // the latest copy's number.
                if (_SavedPhotos.ContainsKey(crit.MagicCritMod.Magic))
                {
                    _SavedPhotos[crit.MagicCritMod.Magic] = infoPhoto.GetSequencePhotoNoSequencePhoto();
                }
                else
                {
                    _SavedPhotos.Add(crit.MagicCritMod.Magic, infoPhoto.GetSequencePhotoNoSequencePhoto());
                }
                this.SetCritModNoSequencePhoto(crit.MagicCritMod, infoPhoto.GetSequencePhotoNoSequencePhoto());
            }
        }

        /// <summary>
        /// Searches only the cached current list and never queries the database. It returns null
        /// when the size is absent or GetTailles has not been called yet.
        /// </summary>
        public Taille GetTaille(long no_libtaille)
        {
            foreach (Taille Taille in GetTaillesEncours())
            {
                if (Taille.No_LibTaille == no_libtaille)
                {
                    return Taille;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetTaille but by size order; the first match wins.
        /// </summary>
        public Taille GetTailleOrder(int order)
        {
            foreach (Taille Taille in GetTaillesEncours())
            {
                if (Taille.OrdreTaille == order)
                {
                    return Taille;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a fresh empty list when nothing is loaded, so callers can iterate without a null
        /// check; adding to that list changes nothing.
        /// </summary>
        public List<Taille> GetTaillesEncours()
        {
            if (_EncoursListeTaille != null)
            {
                return _EncoursListeTaille;
            }
            return new List<Taille>();
        }

        /// <summary>
        /// With AutoComplite, the grid number is read from the value before unsaved edits, so the
        /// list reflects the stored grid. A model without a grid gets an empty list and nothing is
        /// cached.
        /// </summary>
        public List<Taille> GetTailles(ContexteMetier ContexteMetier, bool ForceALLExiste = false, bool AutoComplite = false, bool GencodGrille = false, List<long> ListCritMod = null)
        {
            if (_EncoursListeTaille != null)
            {
                return _EncoursListeTaille;
            }
            Nullable<long> No_Grille_Taille = null;
            if (AutoComplite == true)
            {
                No_Grille_Taille = (Nullable<long>)_Modele.GetOldValue("no_grille_taille");
            }
            else
            {
                No_Grille_Taille = (Nullable<long>)_Modele["no_grille_taille"];
            }
            if (No_Grille_Taille == null)
            {
                return new List<Taille>();
            }

            string queryTaille = "SELECT no_libtaille, ordre, libelle, {1} FROM libtaille WHERE no_grille_taille = {0} and quarantaine = 0  ORDER BY ordre";
            // The fourth column says whether any article of this model uses the size, or is forced
            // to true with ForceALLExiste. A model with no number yet uses 0 in the query.
            string param = ForceALLExiste ? "true" : string.Format("(SELECT count(*) FROM article LEFT JOIN critmod USING(no_critmod) WHERE no_modele = {0} and article.no_libtaille = libtaille.no_libtaille) > 0", GetModeleNoModele() ?? 0);
            var queryComplete = string.Format(queryTaille, No_Grille_Taille, param);
            // With a criterion list, existence is checked against articles of every model that
            // owns one of those criteria rather than this model alone.
            if (ListCritMod != null)
            {
                ForceALLExiste = false;
                queryComplete = string.Format("SELECT no_libtaille, ordre, libelle, {1} FROM libtaille WHERE no_grille_taille = {0} and quarantaine = 0  ORDER BY ordre", No_Grille_Taille, ForceALLExiste ? "true" : string.Format("(SELECT count(*) FROM article LEFT JOIN critmod USING(no_critmod) WHERE no_modele IN(SELECT distinct no_modele FROM modele LEFT JOIN critmod as c1 USING(no_modele) WHERE c1.no_critmod IN({0})) and article.no_libtaille = libtaille.no_libtaille) > 0", StringSQL.GenerationIN(ListCritMod)));
            }
            List<Taille> ListeTaille = new List<Taille>();
            ContexteMetier.SQLReader(queryComplete, delegate (SQLReaderResult data)
            {
                // Sizes labelled "." or "?" are left out of the list.
                if (data.DataReader.GetString(2).Trim() != "." && data.DataReader.GetString(2).Trim() != "?")
                {
                    ListeTaille.Add(new Taille(data.DataReader.GetInt64(0), data.DataReader.GetInt32(1), data.DataReader.GetString(2), data.DataReader.GetBoolean(3)));
                }
            });
            // Pads the list up to NombreMaxTaille with placeholder sizes that have no libtaille
            // number. For example, a maximum of 10 and 7 real sizes add "P#0", "P#1" and "P#2"
            // with orders 11, 12 and 13.
            if (AutoComplite == true && ListeTaille.Count < ContexteMetier.UserParams.LocalComportement.NombreMaxTaille)
            {
                int restant = ContexteMetier.UserParams.LocalComportement.NombreMaxTaille - ListeTaille.Count;
                for (int unbcl = 0; unbcl < restant; unbcl++)
                {
                    ListeTaille.Add(new Taille(null, ContexteMetier.UserParams.LocalComportement.NombreMaxTaille + unbcl + 1, "P#" + unbcl.ToString(), false));
                }
            }
            ListeTaille.Sort(delegate (Taille x, Taille y)
            {
                return x.OrdreTaille.CompareTo(y.OrdreTaille);
            });
            // Cached here, so the arguments of later calls are ignored until the cache is
            // replaced.
            _EncoursListeTaille = ListeTaille;

            if (GencodGrille == true)
            {
                AddGencod(ContexteMetier, false);
            }
            return ListeTaille;
        }

        /// <summary>
        /// Builds the size list of another grid, for example one the model is switching to. It
        /// first makes sure the current list is loaded, with AutoComplite, from the stored grid.
        /// </summary>
        public List<Taille> GetTailles(ContexteMetier ContexteMetier, long No_Grille_Taille)
        {
            if (_EncoursListeTaille == null)
            {
                GetTailles(ContexteMetier, false, true);
            }

            // A list already built for the same grid is returned without a query.
            // `_NewNo_Grille_Taille` is always set alongside `_NewListeTaille`, so .Value has a
            // value here.
            if (_NewListeTaille != null)
            {
                if (No_Grille_Taille == _NewNo_Grille_Taille.Value)
                {
                    return _NewListeTaille;
                }
            }
            string query = "SELECT no_libtaille, ordre, libelle FROM libtaille WHERE no_grille_taille = {0} and quarantaine = 0 ORDER BY ordre";

            List<Taille> ListeTaille = new List<Taille>();
            ContexteMetier.SQLReader(string.Format(query, No_Grille_Taille), delegate (SQLReaderResult data)
            {
                if (data.DataReader.GetString(2).Trim() != "." && data.DataReader.GetString(2).Trim() != "?")
                {
                    ListeTaille.Add(new Taille(data.DataReader.GetInt64(0), data.DataReader.GetInt32(1), data.DataReader.GetString(2), false));
                }
            });
            _NewNo_Grille_Taille = No_Grille_Taille;
            // Pads the candidate list with placeholders to the length of the current list, so both
            // lists can be matched position by position. For example, 8 current sizes and a 5-size
            // grid add 3 placeholders.
            if (ListeTaille.Count < GetTaillesEncours().Count)
            {
                int restant = _EncoursListeTaille.Count - ListeTaille.Count;
                for (int unbcl = 0; unbcl < restant; unbcl++)
                {
                    ListeTaille.Add(new Taille(null, ContexteMetier.UserParams.LocalComportement.NombreMaxTaille + unbcl + 1, "P#" + unbcl.ToString(), false));
                }
            }

            _NewListeTaille = ListeTaille;
            return ListeTaille;
        }

        public Nullable<long> GetModeleleNewNo_Grille_Taille()
        {
            return _NewNo_Grille_Taille;
        }

        /// <summary>
        /// Reorders the candidate list with the TrieTailles comparer built from Order. It does
        /// nothing when no candidate list has been built.
        /// </summary>
        public void SetOrderNewTailles(List<int> Order)
        {
            if (_NewListeTaille != null)
            {
                _NewListeTaille.Sort(new TrieTailles(Order));
            }
        }

        /// <summary>
        /// Drops the candidate list and its grid number together, so the next
        /// GetTailles(ContexteMetier, long) call queries again.
        /// </summary>
        public void NewClearTailles()
        {
            _NewListeTaille = null;
            _NewNo_Grille_Taille = null;
        }

        /// <summary>
        /// The barcode is trimmed and loses its leading zeros before lookup. With an empty list, it
        /// targets every size entry of the same criterion whose zonage equals that of the entry
        /// coded by this barcode (codes of type up to 2 or from 14). A missing zonage counts as an
        /// empty string on both sides. Single quotes in the barcode are doubled for the SQL text.
        /// </summary>
        public void SetZonageTaille(ContexteMetier ContexteMetier, string codeBarre, string zonage, List<long> dispotaille)
        {
            codeBarre = codeBarre.Trim().TrimStart('0');
            Instructions ins = new Instructions();
            if (dispotaille.Count == 0)
            {
                dispotaille = ContexteMetier.SqlList<long>(string.Format("SELECT no_dispotaille FROM dispotaille as d WHERE COALESCE(zonage, '') = (SELECT COALESCE(zonage, '') FROM dispotaille as d1 " +
                                                             "LEFT JOIN critcode as cc USING(no_dispotaille) LEFT JOIN code as co USING(no_code)  " +
                                                             "WHERE code = '{0}' and (type <= 2 or type >= 14)) and no_critmod = (SELECT no_critmod FROM critcode as cc " +
                                                             "LEFT JOIN code as co USING(no_code) WHERE code = '{0}' and (type <= 2 or type >= 14))", codeBarre.Replace("'", "''")));
            }
            // One update per entry, all sent in one batch; an empty list sends an empty batch.
            foreach (long nodispo in dispotaille)
            {
                ins.Add(new InsUpdateMagic("dispotaille", new Field[] { new Field("zonage", zonage) }, nodispo));
            }
            ContexteMetier.SendToReplicateur(ins, Constantes.RepPriorities.systemLow, Constantes.JobTypes.jobTraitement);
        }

        /// <summary>
        /// Returns the non-quarantined themes shown on the model. A link whose theme is quarantined
        /// is deleted from the model instead of returned, so calling this changes the model.
        /// </summary>
        public List<Theme> GetThemes()
        {
            List<Theme> themes = new List<Theme>();
            foreach (TClassTable theme in ((TClassTable)_Modele.GetTables("thememodele")).A_Afficher)
            {
                if ((TypeQuarantaine)theme.GetTable("theme")["quarantaine"] == TypeQuarantaine.Non_Quarantaine)
                {
                    themes.Add(new Theme(theme));
                }
                else
                {
                    theme.Delete();
                }
            }
            return themes;
        }
    }
    #endregion
}
