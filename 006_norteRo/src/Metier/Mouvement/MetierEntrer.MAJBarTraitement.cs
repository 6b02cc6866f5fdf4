/*
 * Applies one scanned batch of codes, found by its number, to stock and documents, for one of four
 * update types: order reception, reception, movement (supplier return or stock correction) and
 * price change. The type chooses the log scope, the prefix of the tables read and the option that
 * closes documents, then one of two paths runs. When a price batch carries a no_soldeentete, the
 * rows are grouped by soldemagasin and each group is sent on its own to the replicator. Otherwise
 * one query reads the batch rows ordered by model. Each row adds quantities, prices and buffered
 * lines to a MetierEntrer header, or order quantities to a MetierRecCde. Both paths queue
 * instructions, mark the batch processed, send them to the replicator and commit, with a rollback
 * when an exception is thrown.
 */
using LoadResources;
using RepCommon;
using RepGestionBase;
using System;
using RepGestionBase.Replication;
using System.Collections.Generic;
using RepGestionSQL;
using System.Data;
using System.Text;
using TemplateObjet.API;
using logger;
using TemplateObjet;
using System.Linq;
using static RepCommon.Constantes;
using RepMetier;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Type is matched without regard to case. An unknown type logs a warning and returns
        /// before any log scope is opened. NoEntBar is written straight into each SQL text.
        /// ForceMaj drops the filter on the lines' maj state, so lines already applied are read
        /// again.
        /// </summary>
        public static ULogInfo MAJBar(string Type, ContexteReplicateur ContexteMetier, long NoEntBar, bool ForceMaj, Dictionary<string, string> ListNo_Fournisseurs)
        {

            #region INITIALISATION

            // Name of the log scope opened below, one per known type.
            string nomRoule = "";
            // All later comparisons and case labels use lowercase, so "Prix" and "prix" both reach
            // the price branch.
            Type = Type.ToLower();

            // Prefix of the tables read, as {fileblock}code and ent{fileblock}bar. It equals Type
            // except for "reccde", which reads the reception tables: "reccde" gives "reccode" and
            // "entrecbar".
            string fileblock = Type;
            // The option that closes the documents made when the update is committed.
            string optionCloture = "";
            // Fixes the scope name, table prefix and closing option before any database work, so
            // the unknown case can leave early.
            switch (Type)
            {
                // Order receptions keep their own Type for logs and header, but read the reception
                // tables.
                case "reccde":
                    nomRoule = "MAJ-RCDE";
                    fileblock = "rec";
                    optionCloture = "CloRCDE";
                    break;
                case "rec":
                    nomRoule = "MAJ-MVT";
                    optionCloture = "CloMVT";
                    break;
                case "mvt":
                    nomRoule = "MAJ-RF";
                    optionCloture = "CloRF";
                    break;
                case "prix":
                    nomRoule = "MAJ-CHCP";
                    optionCloture = "CloCHCP";
                    break;
                default:
                    // The warning is logged on the context log before any scope is opened, and
                    // that log is returned.
                    ContexteMetier.Logs.Warning(LoadPack.Translate("Type de mise à jour inconnu : " + Type));
                    return new ULogInfo(ContexteMetier.Logs);
            }
            // Everything logged until the end of this block goes to server and client, not to the
            // system log.
            using (ContexteMetier.UseLog(nomRoule, serveur: true, client: true, systeme: false))
            {
                // Only the price branch below can set this. A non-null value selects the
                // state-change path, and null selects the main path.
                long? no_soldeentete = null;
                int? ndemarque = null;
                ULog ulog = ContexteMetier.Logs;
                // Stays null unless an order reception has linked orders. Both the main path and
                // the closing handler test it.
                MetierRecCde metierreccde = null;
                #endregion INITIALISATION

                switch (Type)
                {
                    case "reccde":

                        #region Recpetion / commande
                        ulog.Info(LoadPack.Translate("Mise à jour du fichier réception sur commandes"));

                        // Orders linked to this batch through lienrecbar.
                        List<long> lstno_entcde = ContexteMetier.SqlList<long>($@"SELECT no_entcde 
                                                    FROM lienrecbar AS l 
                                                    WHERE no_entrecbar = {NoEntBar}");

                        // With no linked order, metierreccde stays null and an order reception
                        // goes through a MetierEntrer header, as the other types do.
                        if (lstno_entcde.Count() > 0)
                        {
                            metierreccde = new MetierRecCde();
                            metierreccde.AddEntCde(ContexteMetier, lstno_entcde);
                            // Receiving store taken from the batch header.
                            metierreccde.SetMagasinReception((long?)ContexteMetier.SQLReader($"SELECT no_magasin FROM entrecbar WHERE no_entrecbar = {NoEntBar}"));
                            // The batch header is read with an empty store query only to copy its
                            // memo, label, dates, collection and coefficient onto the order
                            // object. GetAllNoCollection must have a value, because .Value on an
                            // empty nullable throws, and this step is outside the try blocks
                            // below, so such an exception leaves MAJBar.
                            var entbar2 = addenteteMAJBar(Type, ContexteMetier, NoEntBar, null, "");
                            metierreccde.SetAllMemo(entbar2.GetAllMemo());
                            metierreccde.SetAllLibelle(entbar2.GetAllLibelle());
                            metierreccde.SetAllDateEnt(entbar2.GetAllDateEnt());
                            metierreccde.SetDefautNoCollection(entbar2.GetAllNoCollection().Value);
                            metierreccde.SetAllCoefPa(entbar2.GetAllCoefPa());
                            // Marks every document of the order object as an order reception.
                            metierreccde.SetAllFlagType(TypeMvt.RecCde);
                        }
                        break;

                    #endregion Reception / commande

                    // Reception and movement only log here. Their header is built in the main
                    // path.
                    case "rec":

                        #region Réception
                        ulog.Info(LoadPack.Translate("Mise à jour du fichier réception"));

                        break;

                    #endregion Réception

                    case "mvt":

                        #region Mouvement
                        ulog.Info(LoadPack.Translate("Début de la mise à jour du fichier retour fournisseur ou correction de stock"));

                        break;

                    #endregion Mouvement

                    case "prix":

                        ulog.Info(LoadPack.Translate("Mise à jour du fichier de changement de prix"));

                        // Reads the first row only. With no row, both values stay null and the
                        // price batch takes the main path.
                        ContexteMetier.SQLReader($"SELECT no_soldeentete AS e_no_soldeentete, ndemarque AS e_ndemarque FROM entprixbar WHERE no_entprixbar = {NoEntBar}",
                                reader =>
                        {
                            if (reader.Read())
                            {
                                no_soldeentete = reader.GetLong("e_no_soldeentete");
                                ndemarque = reader.GetInteger("e_ndemarque");
                            }
                        });


                        break;
                }

                // State-change path, reached only for a price batch whose header names a
                // no_soldeentete.
                if (no_soldeentete != null)
                {

                    #region CHANGEMENT D'ETAT

                    var builder = new StringBuilder();
                    // {0} is the table prefix, so for a price batch the lines come from prixcode.
                    builder.AppendFormat("SELECT DISTINCT t.no_{0}code AS t_no_code, t.code AS t_code, cc.no_critmod as cc_no_critmod, cc.no_libtaille as cc_no_libtaille, ", fileblock);

                    if (Type == "prix")
                    {
                        builder.Append("t.pv AS t_pv, a.pva as t_pva, ");
                    }

                    // c_code is the smallest code matching the scanned one. With Partiel, a type-2
                    // code equal to the scanned code minus its last character also matches:
                    // scanned "12345" matches "1234". With PrologBase, a type-2 code equal to
                    // calcodage of the scanned code matches. Both are ORed with the exact match.
                    builder.AppendFormat("(SELECT min(c.code) FROM code AS c WHERE (c.code = t.code AND {0}) {1} {2})  AS c_code, ",
                        ConditionCode.RetourWhereArticle("c"),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : ""),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "")
                        );

                    builder.Append("a.no_article AS a_no_article, no_soldemagasin as sm_no_soldemagasin, a.no_magasin as a_no_magasin,  mag.code_magasin AS mag_codemag, ");

                    // cpt counts codes with the same value that meet the article condition. It is
                    // written to nb_code below.
                    builder.AppendFormat("c.type, mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4, lt.libelle AS taille, (SELECT COUNT(*) FROM code AS c1 WHERE c1.code = c.code AND ({0})) AS cpt, marq.no_marque as marq_no_marque, mag.nom as magnom, mag.ville, mag.t_nomsociete ", ConditionCode.RetourWhereArticle("c1"));
                    // aa_article lists every article of the same model in the same store. It is
                    // read only for models flagged pm.
                    builder.AppendFormat(", crit.pm as crit_pm, (SELECT array_accum(no_article) FROM article as aa WHERE aa.no_critmod = a.no_critmod and aa.no_magasin = a.no_magasin) as aa_article ");
                    builder.AppendFormat("FROM {0}code AS t ", fileblock);
                    builder.AppendFormat("LEFT JOIN ent{0}bar AS entt USING(no_ent{0}bar)", fileblock);
                    // Joins codes with the same three-way condition used by the c_code subquery,
                    // so both see the same matches.
                    builder.AppendFormat("LEFT JOIN code AS c ON ((c.code = t.code AND {0}) {1} {2}) ",
                        ConditionCode.RetourWhereArticle("c"),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : ""),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : ""));

                    builder.Append("LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) ");
                    // The soldeentete and soldemagasin rows come from the line's own
                    // no_soldeentete. Articles are then looked up per store of each soldemagasin.
                    builder.Append("LEFT JOIN soldeentete AS se USING(no_soldeentete) ");
                    builder.Append("LEFT JOIN soldemagasin AS sm USING(no_soldeentete)  ");
                    builder.Append("LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND a.no_libtaille = cc.no_libtaille AND sm.no_magasin = a.no_magasin) ");
                    builder.Append("LEFT JOIN critmod AS crit ON (cc.no_critmod = crit.no_critmod) ");
                    builder.Append("LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = crit.no_niveau1) ");
                    builder.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = crit.no_niveau2) ");
                    builder.Append("LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = crit.no_niveau3) ");
                    builder.Append("LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = crit.no_niveau4) ");
                    builder.Append("LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) ");
                    builder.Append("LEFT JOIN modele AS mod ON (crit.no_modele = mod.no_modele) ");
                    // mag joins through sm, so a row without a soldemagasin has a null
                    // mag.quarantaine and is dropped by the WHERE clause. Every row read below
                    // therefore has a no_soldemagasin.
                    builder.Append("LEFT JOIN magasin AS mag ON (sm.no_magasin = mag.no_magasin) ");
                    builder.Append("LEFT JOIN marque AS marq ON (marq.no_marque = mod.no_marque) ");
                    // Keeps this batch's lines that are not in quarantine, in stores not in
                    // quarantine, and only for the batch's store unless the batch has no store.
                    builder.AppendFormat("WHERE t.no_ent{0}bar = {1} AND t.quarantaine = {2} AND mag.quarantaine = 0 and (sm.no_magasin = entt.no_magasin or entt.no_magasin is null)",
                        fileblock,
                        NoEntBar,
                        0
                        );
                    if (!ForceMaj)
                    {
                        builder.AppendFormat("AND ( t.maj = '{0}' OR t.maj = '{1}' ) ", 0, 1);
                    }
                    builder.Append(" ORDER BY cc.no_critmod, cc.no_libtaille");

                    // The handler runs calcpasarticle on the transaction's closing event. Each
                    // call of MAJBar adds one more handler to the transaction.
                    ContexteMetier.Transaction().EvCloture += (a, b) =>
                    {
                        ContexteMetier.SQLExecute("SELECT calcpasarticle()");
                    };

                    // Batch-level instructions, sent as one Batch job after the per-store groups.
                    var ins = new Instructions();

                    // One instruction list per soldemagasin, filled row by row and sent with its
                    // key as the replicator target.
                    Dictionary<long, Instructions> insmag = new Dictionary<long, Instructions>();
                    #region Execution resultat sur magasin
                    try
                    {
                        // Rows are read on a separate connection, while every write is queued on
                        // the context's instructions.
                        using (var cnx = ContexteMetier.GetNewConnexion())
                        {
                            cnx.SQLReader(builder.ToString(), reader =>
                            {
                                long? no_code = reader.GetLong("t_no_code");
                                string code = reader.GetString("t_code");

                                long? no_critmod = reader.GetLong("cc_no_critmod");
                                long? no_libtaille = reader.GetLong("cc_no_libtaille");

                                long? no_article = reader.GetLong("a_no_article");
                                long? nom_code = reader.GetLong("c_code");
                                string codemag = reader.GetString("mag_codemag");
                                string codemod = reader.GetString("code_modele");
                                string libniv1 = reader.GetString("niv1");
                                string libniv2 = reader.GetString("niv2");
                                string libniv3 = reader.GetString("niv3");
                                string libniv4 = reader.GetString("niv4");
                                string libtaille = reader.GetString("taille");
                                int? nb_code = reader.GetInteger("cpt");
                                string magnom = reader.GetString("magnom");
                                string magville = reader.GetString("ville");
                                long? no_marque = reader.GetLong("marq_no_marque");
                                long? no_magasin = reader.GetLong("a_no_magasin");
                                long? no_soldemagasin = reader.GetLong("sm_no_soldemagasin");
                                string nomsociete = reader.GetString("t_nomsociete");
                                List<long?> alsarticle = null;

                                // Only a price batch carries a line price. For other types pv_chp
                                // stays null.
                                float? pv_chp = null;
                                switch (Type)
                                {
                                    case "prix":
                                        pv_chp = reader.GetFloat("t_pv");
                                        break;
                                }


                                // crit_pm is null when no model matched the code through the
                                // left joins: such a code is taken as a model without the flag.
                                bool pm = reader.GetBoolean("crit_pm") ?? false;
                                if (pm)
                                {
                                    alsarticle = reader.GetListe<long?>("aa_article");
                                }


                                no_soldeentete = no_soldeentete.GetValueOrDefault(0) == 0 ? (long?)null : no_soldeentete; ;

                                // The first row of each soldemagasin creates its list. Later rows
                                // of the same soldemagasin append to it.
                                var insMAGASIN = insmag.GetValueOrDefault(no_soldemagasin);
                                if (insMAGASIN == null)
                                {
                                    insMAGASIN = new Instructions();
                                    insmag.Add(no_soldemagasin.Value, insMAGASIN);
                                }
                                // Writes the resolved code, model, labels, store and price of the
                                // row to the price batch's table, resets its maj and quarantine
                                // states, and marks the record as modified.
                                insMAGASIN.Add(new InsUpdateMagic($"ent{Type}bar",
                                    new Field("no_code", no_code, true),
                                    new Field("no_critmod", no_critmod, true),
                                    new Field("no_libtaille", no_libtaille, true),
                                    new Field("no_article", no_article, true),
                                    new Field("code", code, true),
                                    new Field("code_magasin", codemag, true),
                                    new Field("code_modele", codemod, true),
                                    new Field("libelle_niveau1", libniv1, true),
                                    new Field("libelle_niveau2", libniv2, true),
                                    new Field("libelle_niveau3", libniv3, true),
                                    new Field("libelle_niveau4", libniv4, true),
                                    new Field("libelle_taille", libtaille, true),
                                    new Field("nb_code", nb_code, true),
                                    new Field("maj", OpMaj.NoChange),
                                    new Field("quarantaine", OpQuarantaine.OK),
                                    new Field("nom_code", nom_code, true),
                                    new Field("pv_chp", pv_chp, true),
                                    new Field("magnom", magnom, true),
                                    new Field("magville", magville, true),
                                    new Field("no_marque", no_marque, true),
                                    new Field("nomsociete", nomsociete, true),
                                    new Field("alsarticle", null),
                                    new Field("sm_valide_fiche", OpValideFiche.Modifiee)
                                ));
                            });
                            // Each store group goes out as its own User job, with the soldemagasin
                            // number as text for the last argument.
                            foreach (var rep in insmag)
                            {
                                ContexteMetier.SendToReplicateur(100, rep.Value, RepPriorities.Normal, JobTypes.User, rep.Key.ToString());
                            }

                            // Marks the whole batch as processed: maj 2 and quarantaine 1.
                            ins.Add(new InsUpdateMagic($"ent{fileblock}bar",
                                new Field[]
                                {
                                    new Field("maj", 2),
                                    new Field("quarantaine", 1)
                                },
                                NoEntBar));

                            // The batch mark is sent after all store groups, then the transaction
                            // is committed.
                            ContexteMetier.SendToReplicateur(100, ins, RepPriorities.Normal, JobTypes.Batch);
                            ContexteMetier.Commit();
                        }
                    }
                    catch (CancelException)
                    {
                        // A cancellation rolls back without logging an error. Execution then goes
                        // on to the final log line.
                        ContexteMetier.RollBack();
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is logged with its full text, the work is rolled
                        // back and the method still returns normally.
                        ulog.Error(LoadPack.Translate("Annulation de la mise à jour"));
                        ulog.Error(ex.ToString());
                        ContexteMetier.RollBack();
                    }

                    #endregion Execution resultat sur magasin
                    #endregion CHANGEMENT D'ETAT
                }
                else
                {
                    #region ENTREE RECEPTION CORRECTION RETOURFOURNISSEUR CHANGEMENT DE PRIX

                    //Création du dictionnaire des fournisseur
                    Dictionary<long, MetierEntrer> dicFournisseur = new Dictionary<long, MetierEntrer>();


                    #region Ajout du fournisseur par defaut dans le CreateLigne
                    // Holds the batch header for non-order batches. It stays null for order
                    // receptions, whose rows go to metierreccde.
                    MetierEntrer metierentrer = null;
                    // True when lines with no resolved supplier must use the batch header through
                    // key 0.
                    bool bEt = false;
                    if (metierreccde == null)
                    {
                        // Lists the distinct stores whose articles match the batch codes, in
                        // stores not in quarantine. For a model not flagged pm, any size of the
                        // model matches, and for a pm model the size must match.
                        var lm = $@"SELECT distinct m.no_magasin
                            FROM {fileblock}code AS t 
                            LEFT JOIN ent{fileblock}bar AS entt USING(no_ent{fileblock}bar)
                            LEFT JOIN code AS c ON ((c.code = t.code AND {ConditionCode.RetourWhereArticle("c")}){(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : "")}{(ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "")}) 
                            LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) 
                            LEFT JOIN critmod as cm USING(no_critmod)
                            LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod and (not cm.pm or a.no_libtaille = cc.no_libtaille))
                            LEFT JOIN magasin as m on(m.no_magasin = a.no_magasin)
                            WHERE no_ent{fileblock}bar = {NoEntBar} and m.quarantaine = 0";

                        // The header is created from the batch and the store list above, and it
                        // holds the movement type tested below.
                        metierentrer = addenteteMAJBar(Type, ContexteMetier, NoEntBar, null, lm);

                        // For these movement types, lines with no resolved supplier use this
                        // header through key 0. For other types dicFournisseur stays empty, and
                        // the entbar2 lookup below falls back to this header.
                        bEt = (metierentrer.GetAllMvtFlagType() == TypeMvt.CorrectionMoins
                            || metierentrer.GetAllMvtFlagType() == TypeMvt.RetourFourOK
                            || metierentrer.GetAllMvtFlagType() == TypeMvt.CorrectionNeutre
                        );
                        if (bEt == true)
                        {
                            dicFournisseur.Add(0, metierentrer);
                        }
                    }
                    #endregion Ajout du fournisseur par defaut dans le CreateLigne

                    // Main query. Every type reads the same aliases t_qte_d, t_qte_m, t_pa, t_pv
                    // and a_pa, so the row reader does not depend on the type.
                    var builder = new StringBuilder();
                    builder.AppendFormat("SELECT DISTINCT t.no_{0}code AS t_no_code, t.code AS t_code, ", fileblock);



                    switch (Type)
                    {
                        case "reccde":
                        case "rec":
                            // Receptions take quantities and prices from the scanned line, and the
                            // cost from the article's pa_hc.
                            builder.Append("t.qte_d AS t_qte_d, t.qte_m AS t_qte_m, t.pa AS t_pa, t.pv AS t_pv, a.pa_hc AS a_pa, ");
                            break;
                        case "mvt":
                            // Movements carry no line prices. The cost column depends on the
                            // header's movement type. metierentrer is set here because only order
                            // receptions build metierreccde.
                            builder.Append("t.qte_d AS t_qte_d, t.qte_m AS t_qte_m, 0 AS t_pa, 0 AS t_pv,  ");
                            switch (metierentrer.GetAllMvtFlagType())
                            {
                                case TypeMvt.RetourFourOK:
                                    builder.Append("a.pamp AS a_pa, ");
                                    break;
                                case TypeMvt.RetourFourErr:
                                    builder.Append("a.pa AS a_pa, ");
                                    break;
                                default:
                                    builder.Append("a.pa_hc AS a_pa, ");
                                    break;
                            }
                            break;
                        case "prix":
                            // A price change uses the article's current stock as its available
                            // quantity, takes its price from the line and moves no quantity.
                            builder.Append("a.stock AS t_qte_d, 0 AS t_qte_m, 0 AS t_pa, t.pv AS t_pv, a.pa_hc AS a_pa,");
                            break;
                    }

                    builder.AppendFormat("(SELECT min(c.code) FROM code AS c WHERE (c.code = t.code AND {0}){1}{2})  AS c_code, ",
                        ConditionCode.RetourWhereArticle("c"),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : ""),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "")
                        );

                    builder.Append("cc.no_critmod AS cc_no_critmod, cc.no_libtaille AS cc_no_libtaille, ");
                    builder.Append("a.no_article AS a_no_article, mag.code_magasin AS mag_codemag, a.stock AS a_stock, mag.no_magasin as mag_no_magasin, ");
                    // pt_pv and pt_pvht are the article's current prices, written to codemag for
                    // price batches.
                    builder.Append("a.pva AS pt_pv, lfm.nofournisseur AS lfm_no_fournisseur, ");

                    builder.AppendFormat("c.type, mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4, lt.libelle AS taille, (SELECT COUNT(*) FROM code AS c1 WHERE c1.code = c.code AND ({0})) AS cpt, marq.no_marque as marq_no_marque, mag.nom as magnom, mag.ville, mag.t_nomsociete, a.pvaht AS pt_pvht ",
                        ConditionCode.RetourWhereArticle("c1"));
                    builder.AppendFormat("FROM {0}code AS t ", fileblock);
                    builder.AppendFormat("LEFT JOIN ent{0}bar AS entt USING(no_ent{0}bar)", fileblock);
                    builder.AppendFormat("LEFT JOIN code AS c ON ((c.code = t.code AND {0}) {1} {2}) ",
                        ConditionCode.RetourWhereArticle("c"),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (c.type = 2 and c.code = substr(t.code, 1, length(btrim(t.code)) - 1))" : ""),
                        (ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (c.type = 2 and c.code = calcodage(t.code))" : "")
                        );
                    builder.Append("LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) ");
                    builder.Append("LEFT JOIN critmod AS crit ON (cc.no_critmod = crit.no_critmod) ");
                    // Articles must match the code's size, except for a neutral correction of a
                    // model not flagged pm, where "not crit.pm" lets every size match. With no
                    // header, as for order receptions, the size always has to match. Articles are
                    // also limited to the batch's store when it has one.
                    builder.AppendFormat("LEFT JOIN article AS a ON (a.no_critmod = cc.no_critmod AND (a.no_libtaille = cc.no_libtaille or {0}) AND (entt.no_magasin = a.no_magasin or entt.no_magasin is null)) ",
                        metierentrer != null ? (metierentrer.GetAllMvtFlagType() == TypeMvt.CorrectionNeutre ? "not crit.pm" : "false") : "false");
                    builder.Append("LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = crit.no_niveau1) ");
                    builder.Append("LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = crit.no_niveau2) ");
                    builder.Append("LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = crit.no_niveau3) ");
                    builder.Append("LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = crit.no_niveau4) ");
                    builder.Append("LEFT JOIN libtaille AS lt ON (lt.no_libtaille = cc.no_libtaille) ");
                    builder.Append("LEFT JOIN modele AS mod ON (crit.no_modele = mod.no_modele) ");
                    // The store comes from the batch header or, when that is null, from the
                    // article.
                    builder.Append("LEFT JOIN magasin AS mag ON (entt.no_magasin = mag.no_magasin or a.no_magasin = mag.no_magasin) ");
                    builder.Append("LEFT JOIN marque AS marq ON (marq.no_marque = mod.no_marque) ");
                    // Resolves one supplier per brand. count(*) counts the left-join rows: links
                    // to suppliers 7 and 9 give 2 rows and the brand's own no_fournisseur, a link
                    // to 7 alone gives 7, and no link gives one null row and so a null supplier.
                    builder.Append("LEFT JOIN (");
                    builder.Append("SELECT DISTINCT ma.no_marque, ");
                    builder.Append("(");
                    builder.Append("CASE WHEN count(*) = 1 THEN MIN(fm.no_fournisseur) ELSE ma.no_fournisseur END");
                    builder.Append(") as nofournisseur ");
                    builder.Append("FROM marque As ma ");
                    builder.Append("LEFT JOIN lienfourmarque fm ON(fm.no_marque = ma.no_marque) ");
                    builder.Append("GROUP BY ma.no_marque, ma.no_fournisseur ");
                    builder.Append(") AS lfm ON(lfm.no_marque = marq.no_marque) ");

                    // Same row filter as the state-change query, without the restriction on the
                    // article's store.
                    builder.AppendFormat("WHERE t.no_ent{0}bar = {1} AND t.quarantaine = {2} and mag.quarantaine = 0",
                        fileblock,
                        NoEntBar,
                        0);
                    if (!ForceMaj)
                    {
                        // A leading space: "= 0AND" is refused by PostgreSQL 15.
                        builder.AppendFormat(" AND ( t.maj = '{0}' OR t.maj = '{1}' ) ", 0, 1);
                    }
                    // Rows of one model must be consecutive for the line buffer below. In
                    // PostgreSQL ascending order, rows with no model come last.
                    builder.Append("ORDER BY cc.no_critmod, cc.no_libtaille");

                    // Model of the lines now buffered, compared with each row to detect a change
                    // of model.
                    long? old_no_critmod = null;
                    List<CreateLigne> lines = null;
                    var ins = new Instructions();



                    // Codes whose codemag prices were already queued, so each code is updated once
                    // per batch.
                    HashSet<long> diccode = new HashSet<long>();
                    ContexteMetier.Transaction().EvCloture += (a, b) =>
                    {
                        // Article costs are recalculated on the closing event before any document
                        // is closed.
                        ContexteMetier.SQLExecute("SELECT calcpasarticle();");
                        // The documents made are closed when the option of the batch type says so.
                        if (ContexteMetier.UserParams.GetBool(optionCloture))
                        {
                            // The header is closed only once it has been saved, that is when it is
                            // no longer in creation.
                            if (metierentrer != null && !metierentrer.IsCreation())
                                metierentrer.Cloture(ContexteMetier, false);
                            if (metierreccde != null)
                                ulog.Info(metierreccde.Cloture(ContexteMetier));
                        }
                    };

                    #region Execution resultat sur magasin
                    try
                    {
                        using (var cnx = ContexteMetier.GetNewConnexion())
                        {
                            HashSet<string> hcode = new HashSet<string>();
                            cnx.SQLReader(builder.ToString(), reader =>
                            {
                                long? no_code = reader.GetLong("t_no_code");
                                string code = reader.GetString("t_code");
                                float? qte_d = reader.GetFloat("t_qte_d");
                                float? qte_m = reader.GetFloat("t_qte_m");
                                float? pa = reader.GetFloat("t_pa");
                                float? pva = reader.GetFloat("pt_pv");
                                float? pvaht = reader.GetFloat("pt_pvht");
                                float? pv = reader.GetFloat("t_pv");
                                float? pa_hc = reader.GetFloat("a_pa");

                                long? no_critmod = reader.GetLong("cc_no_critmod");
                                long? no_libtaille = reader.GetLong("cc_no_libtaille");
                                long? no_article = reader.GetLong("a_no_article");
                                long? nom_code = reader.GetLong("c_code");
                                string codemod = reader.GetString("code_modele");
                                string libniv1 = reader.GetString("niv1");
                                string libniv2 = reader.GetString("niv2");
                                string libniv3 = reader.GetString("niv3");
                                string libniv4 = reader.GetString("niv4");
                                string libtaille = reader.GetString("taille");
                                int? nb_code = reader.GetInteger("cpt");
                                long? no_marque = reader.GetLong("marq_no_marque");
                                string magnom = reader.GetString("magnom");
                                string magville = reader.GetString("ville");
                                long? no_magasin = reader.GetLong("mag_no_magasin");
                                long? no_fournisseur = reader.GetLong("lfm_no_fournisseur");
                                string codemag = reader.GetString("mag_codemag");
                                float? stock = reader.GetFloat("a_stock");
                                string nomsociete = reader.GetString("t_nomsociete");
                                hcode.Add(code);
                                // The line is marked applied, so an update without ForceMaj does
                                // not apply it again.
                                ins.Add(new InsUpdateMagic($"{fileblock}code", new Field("maj", 2), no_code));

                                // An order reception takes the quantities of the codes of a known
                                // model on its own object.
                                if (metierreccde != null)
                                {
                                    // Only codes with a known model count. The quantity is
                                    // available minus moved, cast to int: 5 and 2 give 3, and 2.7
                                    // and 0 give 2 because the cast truncates. no_libtaille comes
                                    // from the same critcode row as no_critmod.
                                    if (no_critmod != null)
                                        metierreccde.Add(no_critmod.Value, no_libtaille.Value, (int)((qte_d ?? 0) - (qte_m ?? 0)));
                                    // Order reception rows add no line, quantity or price to a
                                    // MetierEntrer.
                                    return;
                                }

                                // Header for this row's supplier, falling back to key 0, then to
                                // the batch header.
                                var entbar2 = dicFournisseur.GetValueOrDefault(no_fournisseur ?? 0) ?? metierentrer;
                                // On a change of model the previous model's buffered lines are
                                // created on the header. The lines of the last model are created
                                // after the loop.
                                if (no_critmod != old_no_critmod)
                                {
                                    old_no_critmod = no_critmod;
                                    if (lines != null)
                                    {
                                        foreach (CreateLigne line in lines)
                                        {
                                            // Both branches call CreateLigne the same way. Only
                                            // price lines carry a PvChp. The buffered lines go to
                                            // the header chosen for the current row, the first row
                                            // of the next model.
                                            switch (Type)
                                            {
                                                case "reccde":
                                                case "rec":
                                                case "mvt":
                                                    entbar2.CreateLigne(line.NoCode, line.NoCritmod, line.NoLibTaille, line.NoArticle, line.CodeBarre, line.CodeMagasin, line.CodeModele, line.LibNiv1, line.LibNiv2, line.LibNiv3, line.LibNiv4, line.LibTaille, line.NbCode, OpMaj.ToInsert, false, line.NomCode, line.PvChp, line.NomMag, line.VilleMag, line.No_Marque, line.NomSociete);
                                                    break;
                                                case "prix":
                                                    entbar2.CreateLigne(line.NoCode, line.NoCritmod, line.NoLibTaille, line.NoArticle, line.CodeBarre, line.CodeMagasin, line.CodeModele, line.LibNiv1, line.LibNiv2, line.LibNiv3, line.LibNiv4, line.LibTaille, line.NbCode, OpMaj.ToInsert, false, line.NomCode, line.PvChp, line.NomMag, line.VilleMag, line.No_Marque, line.NomSociete);
                                                    break;
                                            }
                                        }

                                    }
                                    // A new buffer is started for the model just reached.
                                    lines = new List<CreateLigne>();
                                }
                                switch (Type)
                                {
                                    case "reccde":
                                    case "rec":
                                    case "mvt":
                                        lines.Add(new CreateLigne
                                        {
                                            NoCode = no_code,
                                            NoCritmod = no_critmod,
                                            NoLibTaille = no_libtaille,
                                            NoArticle = no_article,
                                            CodeBarre = code,
                                            CodeMagasin = codemag,
                                            CodeModele = codemod,
                                            LibNiv1 = libniv1,
                                            LibNiv2 = libniv2,
                                            LibNiv3 = libniv3,
                                            LibNiv4 = libniv4,
                                            LibTaille = libtaille,
                                            NbCode = nb_code,
                                            No_Marque = no_marque,
                                            NomSociete = nomsociete,
                                            NomMag = magnom,
                                            VilleMag = magville,
                                            NomCode = nom_code,


                                        });
                                        break;
                                    case "prix":
                                        // Same fields as the other types, plus the line price as
                                        // PvChp.
                                        lines.Add(new CreateLigne
                                        {
                                            NoCode = no_code,
                                            NoCritmod = no_critmod,
                                            NoLibTaille = no_libtaille,
                                            NoArticle = no_article,
                                            CodeBarre = code,
                                            CodeMagasin = codemag,
                                            CodeModele = codemod,
                                            LibNiv1 = libniv1,
                                            LibNiv2 = libniv2,
                                            LibNiv3 = libniv3,
                                            LibNiv4 = libniv4,
                                            LibTaille = libtaille,
                                            NbCode = nb_code,
                                            No_Marque = no_marque,
                                            NomSociete = nomsociete,
                                            PvChp = pv,
                                            NomMag = magnom,
                                            VilleMag = magville,
                                            NomCode = nom_code,

                                        });
                                        break;
                                }
                                // A store number of 0 or null is passed to AddQte as null.
                                no_magasin = no_magasin ?? 0;
                                no_magasin = no_magasin == 0 ? null : no_magasin;

                                switch (Type)
                                {
                                    case "prix":
                                        // One codemag update per code, with the header's
                                        // NoPrelevementReception and the article's current prices.
                                        if (!diccode.Contains(no_code.Value))
                                        {
                                            diccode.Add(no_code.Value);
                                            ins.Add(new InsUpdateMagic("codemag",
                                                new Field("no_prelevement", entbar2.NoPrelevementReception),
                                                new Field("pva", pva),
                                                new Field("pvaht", pvaht)
                                                ).AddFilter(no_code, no_article)
                                                );

                                            // Only these two movement types change
                                            // iteration_peremption. The value is an SQL expression
                                            // evaluated by the database, not a literal.
                                            // metierentrer is set here because price batches never
                                            // build metierreccde.
                                            switch (metierentrer.GetAllMvtFlagType())
                                            {
                                                case TypeMvt.ModifPerime:
                                                    ins.Add(new InsUpdateMagic("code",
                                                        new Field("iteration_peremption",
                                                            $@"codetext_get('collectionperimee')::bigint",
                                                            isStringEval: true
                                                            )).
                                                        AddFilter(no_code.Value));
                                                    break;
                                                case TypeMvt.MoinsPerime:
                                                    ins.Add(new InsUpdateMagic("code",
                                                        new Field("iteration_peremption",
                                                        $@"codetext_get('collectiondeperimee')::bigint",
                                                        isStringEval: true
                                                        )).
                                                        AddFilter(no_code.Value));
                                                    break;
                                            }
                                        }
                                        // These article and soldeentete updates are queued for
                                        // every row, not once per code.
                                        ins.Add(new InsUpdate("article",
                                                    new Field("no_prelevement", entbar2.NoPrelevementReception)
                                               ).AddFilter(no_article)
                                               );
                                        ins.Add(new InsUpdateMagic("soldeentete",
                                            new Field("quarantaine", OpQuarantaine.OK)
                                        ).AddFilter(no_article)
                                    );
                                        break;
                                    case "mvt":
                                        // Movement rows add their available and moved quantities
                                        // to the row's header before the soldemagasin update for
                                        // its movement type.
                                        entbar2.AddQte("Dispo", no_article, qte_d, OpFlag.All, no_magasin);
                                        entbar2.AddQte("Mouv", no_article, qte_m, OpFlag.All, no_magasin);

                                        switch (entbar2.GetAllMvtFlagType())
                                        {
                                            case TypeMvt.RetourFourOK:
                                                ins.Add(new InsUpdateMagic("article",
                                                    new Field("no_prelevement", no_fournisseur)
                                                    ).AddFilter(no_article)
                                                );
                                                // A supplier return records the moved quantity as a
                                                // negative acqtet: qte_m 3 gives -3. A null quantity
                                                // counts as 0.
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("acqtet", new DoubleOp(qte_m ?? 0)*(-1))
                                                    ).AddFilter(no_article)
                                                );
                                                break;
                                            // Same as the return above, and also writes pa to the
                                            // article's pamp and to apamp.
                                            case TypeMvt.RetourFourErr:
                                                ins.Add(new InsUpdateMagic("article",
                                                    new Field("no_prelevement", no_fournisseur),
                                                    new Field("pamp", pa)
                                                    ).AddFilter(no_article)
                                                );
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("acqtet", new DoubleOp(qte_m ?? 0) * (-1)),
                                                    new Field("apamp", pa)
                                                    ).AddFilter(no_article)
                                                );

                                                break;
                                            case TypeMvt.CorrectionMoins:
                                                // asquet is available plus moved, with null as 0: 4
                                                // and 1 give 5.
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("dqtet", qte_d),
                                                    new Field("asquet", (qte_d ?? 0) + (qte_m ?? 0))
                                                    ).AddFilter(no_article)
                                                );
                                                break;
                                            case TypeMvt.CorrectionPlus:
                                                // Same as the minus correction, and also writes the
                                                // available quantity to adqet.
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("dqtet", qte_d),
                                                    new Field("adqet", qte_d),
                                                    new Field("asquet", (qte_d ?? 0) + (qte_m ?? 0))
                                                    ).AddFilter(no_article)
                                                );
                                                break;
                                            case TypeMvt.CorrUnitaire:
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("dqtet", qte_d),
                                                    new Field("asquet", (qte_d ?? 0) + (qte_m ?? 0))
                                                    ).AddFilter(no_article)
                                                );
                                                break;
                                            case TypeMvt.CorrJamais:
                                                // Also sets isauto and a description built from the
                                                // key "auto." followed by the movement type name, as
                                                // "auto.CorrJamais".
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("dqtet", qte_d),
                                                    new Field("asquet", (qte_d ?? 0) + (qte_m ?? 0)),
                                                    new Field("description", $@"codetext_get('auto.{entbar2.GetAllMvtFlagType().ToString()}') || description"),
                                                    new Field("isauto", true)
                                                    ).AddFilter(no_article)
                                                );
                                                break;
                                            case TypeMvt.CorrectionNeutre:
                                            case TypeMvt.CorrError:
                                                ins.Add(new InsUpdateMagic("soldemagasin",
                                                    new Field("madate", DateTime.Today),
                                                    new Field("maheure", DateTime.Now.ToString("HH:mm:ss")),
                                                    new Field("dqtet", qte_d),
                                                    new Field("asquet", (qte_d ?? 0) + (qte_m ?? 0))
                                                    ).AddFilter(no_article)
                                                );
                                                break;
                                            default:
                                                // Stops in an attached debugger, then throws. The
                                                // catch below logs the error and rolls the whole
                                                // batch back.
                                                System.Diagnostics.Debugger.Break();
                                                throw new System.Exception($@"MetierEntrer.MAJBar type manquant : {Type}");
                                        }

                                        break;
                                    default:
                                        // Receptions without orders and price batches add their
                                        // quantities through the default branch.
                                        entbar2.AddQte("Dispo", no_article, qte_d, OpFlag.All, no_magasin);
                                        entbar2.AddQte("Mouv", no_article, qte_m, OpFlag.All, no_magasin);
                                        break;
                                }
                                // For every type, the three prices go to the header, each under
                                // its own flag: line purchase price, line sale price and the cost
                                // column chosen above.
                                entbar2.AddQte("Prix", no_article, pa, OpFlag.PAHT, no_magasin);
                                entbar2.AddQte("Prix", no_article, pv, OpFlag.PV, no_magasin);
                                entbar2.AddQte("Prix", no_article, pa_hc, OpFlag.PAHC, no_magasin);

                            });
                        }
                        // Creates the last model's buffered lines on the batch header. lines stays
                        // null when no row reached the buffer, as for order receptions or an empty
                        // result.
                        lines?.ForEach(metierentrer.CreateLigne);

                        // Saved when it has lines or was saved with the lines of a model before
                        // (unknown codes, of no model, come last); a result with no known code
                        // leaves the header unsaved and only marks the batch as processed.
                        if (metierentrer != null && (metierentrer.GetLignes().Count > 0 || !metierentrer.IsCreation()))
                        {
                            // The header's maj flag is set to 0 before it is saved.
                            metierentrer.SetAllFlagMaj(0);
                            metierentrer.Sauvegarde(ContexteMetier, true);
                        }
                        // Order receptions are saved on their own object, which received the
                        // quantities of the codes.
                        if (metierreccde != null)
                        {
                            metierreccde.Sauvegarde(ContexteMetier, null);
                        }

                        // Marks the batch as processed, maj 2 and quarantaine 1, as in the
                        // state-change path.
                        ins.Add(new InsUpdateMagic($"ent{fileblock}bar",
                            new Field[]
                            {
                                new Field("maj", 2),
                                new Field("quarantaine", 1)
                            },
                            NoEntBar)
                        );
                        
                        // All row and batch updates go out as one Batch job, then the transaction
                        // is committed.
                        ContexteMetier.SendToReplicateur(100, ins, RepPriorities.Normal, JobTypes.Batch);
                        ContexteMetier.Commit();
                    }
                    catch (CancelException)
                    {
                        // A cancellation rolls back without an error in the log.
                        ContexteMetier.RollBack();
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is logged with its full text and the work is rolled
                        // back. The method still ends with the final log line.
                        ulog.Error(LoadPack.Translate("Annulation de la mise à jour"));
                        ulog.Error(ex.ToString());
                        ContexteMetier.RollBack();
                    }

                    #endregion Execution resultat sur magasin

                    #endregion ENTREE RECEPTION CORRECTION RETOURFOURNISSEUR CHANGEMENT DE PRIX

                }
                // Logged after success, cancellation and error alike.
                ulog.Info(LoadPack.Translate("Mise à jour terminée"));

                // The result is built from the log of the scope opened above, before that scope is
                // disposed.
                return SUlogInfo.GetUlogInfo(ulog);
            }

        }

    }
}
