/*
 * Rebuilds, per article, the running average unit cost from its dated stock lines, then writes
 * back every line price and article average that has changed. Calcul runs passes of ReCalCul,
 * which picks articles by modification date or takes a given list, and hands them to _ReCalCul.
 * _ReCalCul streams one union query sorted by article and date and replays each line in order,
 * keeping a running quantity and value. _DefMiseJour prices lines at the running average; outflows
 * that exceed the stock on hand wait in a deferred list that _TraiementDetEnplus retries after
 * later inflows. At each change of article, SendModification queues replicator updates, logs them,
 * stores the new average and resets the shared totals and lists passed by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.SystemCaches;
using static RepCommon.Constantes;
using RepGestionSQL;
using static norteRo.Metier.Mouvement.MetierMvt;
using RepCommon;
using logger;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using LoadResources;

namespace norteRo.Utilitaire
{
    /// <summary>
    /// Has no fields of its own: all state for a pass lives in locals of _ReCalCul and is passed by
    /// ref to the helpers, so Calcul can reuse one instance for every loop.
    /// </summary>
    public class MetierPATemporel
    {
        /// <summary>
        /// Date-driven entry point. It selects articles that have movement, store-movement or sale
        /// lines modified on or after dateRef, with a value date on or after the exercise date, and
        /// recalculates them. It returns the count from _ReCalCul, or 0 when the context is not
        /// TLR.
        /// </summary>
        public int ReCalCul(ContexteMetier ContexteMetier, ParametrePATemporel ParametrePATemporel, DateTime? dateRef = null, int boucle = 1)
        {
            int returne = 0;

            // Nothing runs outside TLR mode; Calcul then gets 0 and ends its loop.
            if (!ContexteMetier.IsTLR)
                return returne;

            // Groups the output under the PA-Temp log scope and a step tagged with the loop
            // number, so the passes of one Calcul run can be told apart.
            using (ContexteMetier.UseLog("PA-Temp"))
            {
                using (ContexteMetier.Doing("Boucle : {0} ", boucle))
                {
                    // The exercise date is both the lower bound on value dates in the selection
                    // and the cutoff that SendModification tests against modifFinExercice.
                    DateTime dateexercice = ralrifen_Systeme.Parametre.MetierParametre.DateExercice(ContexteMetier);
                    List<long> noaticles = new List<long>();
                    // A missing dateRef, or one before 1980-01-01, falls back to the exercise
                    // date, so only lines modified since that date are selected.
                    if (!dateRef.HasValue || dateRef.Value < new DateTime(1980, 1, 1))
                        dateRef = dateexercice;

                    // The logs record the dates and the three switches that decide which lines may
                    // be rewritten, so each pass's output can be read on its own.
                    ContexteMetier.Logs.Info("Date de référence {0:d}", dateRef);

                    ContexteMetier.Logs.Info("Date de fin d'exercice de reférence {0:d}", dateexercice);
                    ContexteMetier.Logs.Info("Modifier les données antérieures à la date de fin d'exercice : {0}", ParametrePATemporel.modifFinExercice ? "oui" : "non");
                    ContexteMetier.Logs.Info("Modifier les bons de transfert récepteur si c'est possible : {0}", ParametrePATemporel.reclaculTransfertFull ? "oui" : "non");
                    ContexteMetier.Logs.Info("Recalculer les bons dans une autre monnaie : {0}", ParametrePATemporel.calDoublemonnaies ? "oui" : "non");
                    // UNION removes duplicates, so an article touched in several tables is
                    // recalculated once. Both dates go through FormatSQLDate before being put into
                    // the text. Only detmvt lines with t_flag_type up to 127 are considered here.
                    noaticles = ContexteMetier.SqlList<long>(string.Format(
                        // PA à changer en mouvement
                        "SELECT no_article FROM detmvt WHERE t_lastmodif >= '{0}' and t_datevaleur is not null and t_datevaleur >= '{1}' and t_flag_type <= 127 UNION " +
                        // Mouvements en magasin
                        "SELECT no_article FROM mvtdet WHERE t_lastmodif >= '{0}' and t_datevaleur is not null and t_datevaleur >= '{1}' UNION " +
                        // Vente 
                        "SELECT no_article FROM detvte WHERE t_lastmodif >= '{0}' and date_vte is not null and date_vte >= '{1}'",
                        RepCommon.StringSQL.FormatSQLDate(dateRef.Value),
                        RepCommon.StringSQL.FormatSQLDate(dateexercice)
                    ));
                    // The exercise date passes down unchanged so that every article in the pass is
                    // compared against the same cutoff.
                    returne = _ReCalCul(ContexteMetier, ParametrePATemporel, noaticles, dateexercice, boucle);
                }
            }

            return returne;
        }

        /// <summary>
        /// List-driven entry point: same TLR check, log scopes and logging as the date variant, but
        /// there is no selection query. The caller's article numbers go to _ReCalCul as given.
        /// </summary>
        public int ReCalCul(ContexteMetier ContexteMetier, ParametrePATemporel ParametrePATemporel, List<long> noaticles, int boucle = 1)
        {
            int returne = 0;

            if (!ContexteMetier.IsTLR)
                return returne;

            using (ContexteMetier.UseLog("PA-Temp"))
            {
                using (ContexteMetier.Doing("Boucle : {0} ", boucle))
                {
                    // Still needed without a reference date, because SendModification uses it to
                    // decide which older lines may change.
                    DateTime dateexercice = ralrifen_Systeme.Parametre.MetierParametre.DateExercice(ContexteMetier);

                    ContexteMetier.Logs.Info("Liste d'articles");
                    ContexteMetier.Logs.Info("Date de fin d'exercice de reférence {0:d}", dateexercice);
                    ContexteMetier.Logs.Info("Modifier les données antérieures à la date de fin d'exercice : {0}", ParametrePATemporel.modifFinExercice ? "oui" : "non");
                    ContexteMetier.Logs.Info("Modifier les bons de transfert récepteur si c'est possible : {0}", ParametrePATemporel.reclaculTransfertFull ? "oui" : "non");
                    ContexteMetier.Logs.Info("Recalculer les bons dans une autre monnaie : {0}", ParametrePATemporel.calDoublemonnaies ? "oui" : "non");
                    returne = _ReCalCul(ContexteMetier, ParametrePATemporel, noaticles, dateexercice, boucle);
                }
            }

            return returne;
        }

        /// <summary>
        /// Core pass. It streams every relevant line of the given articles in date order and
        /// replays them per article to rebuild quantity and value. At each article change it calls
        /// SendModification to write the differences. It also collects double-currency price fixes
        /// and ends with logs of invoiced or flagged documents. Returns the number of lines counted
        /// as modified across all articles.
        /// </summary>
        public int _ReCalCul(ContexteMetier ContexteMetier, ParametrePATemporel ParametrePATemporel, List<long> noaticles, DateTime dateexercice, int boucle = 1)
        {

            // The step handle is kept so that the reader callback can report progress on it.
            using (var step = ContexteMetier.Doing("Recalcul boucle : {0} ", boucle))
            {
                // Parity cache keyed by currency number and short value date. It is filled lazily
                // while reading type 0 rows and reused by every article of this pass.
                Dictionary<string, MetierMonnaiesParites> dicparite = new Dictionary<string, MetierMonnaiesParites>();


                // Article and store of the group being replayed. Both are null before the first
                // row, so the first SendModification call returns at once.
                long? no_article = null;
                long? no_magasin = null;
                // Running stock quantity and stock value of the current article. They are passed
                // by ref to the helpers and reset by SendModification.
                int qtetotal = 0;
                decimal valeurtotal = 0;
                // Last non-zero unit price seen. It is seeded from the article row's pa and used
                // when stock is empty or when a deferred line never got a price.
                decimal dernierpa = 0;
                // Stored average from the article row. SendModification reads it again from the
                // database before comparing.
                decimal pampold = 0;
                // Lines of the current article that already carry a computed price, waiting for
                // SendModification.
                List<Infos> detmodif = new List<Infos>();
                // Outflows that were larger than the stock on hand when read, kept in arrival
                // order and retried after each later inflow.
                List<Infos> detenplus = new List<Infos>();
                // Cession price carried forward: set by the article row and by type 0 rows, then
                // copied into each Infos built afterwards.
                decimal pcf = 0;
                // Article stock as read from its row. It is handed to SendModification, while the
                // running quantity is rebuilt from movements alone.
                int stock = 0;
                // Sum of SendModification results over all articles of the pass; this is the value
                // returned.
                int cptmodif = 0;
                // Line numbers collected across all articles for the closing log messages:
                // invoiced transfer lines left untouched, and transfer and reception lines whose
                // iscloture flag was set.
                List<long> fac = new List<long>();
                List<long> nonClotureTra = new List<long>();
                List<long> nonClotureRecep = new List<long>();
                // Progress state: count of articles started, and the last per-mille value shown.
                long cpt1 = 0;
                decimal p100 = 0;
                // detmvt price fixes from the second-currency recalculation, sent as one batch
                // after the read.
                Instructions inspamonnaie = new Instructions();
                StringBuilder sql = new StringBuilder();

                // The outer select fixes one column order for every branch, so the UNION ALL lines
                // up. Each branch fills the columns it does not use with 0 or false.
                sql.Append("SELECT type, no, paht, qte, datevaleur, keytlr, no_magasin, no_article, pamp, isfacture, iscloture, no_mvtdetc, coef_pa, manuel, " +
                    " politiqueprixcession, pcf, soustype, paliv, coef_pa_taxe, pcf2, pa2, no_double_monnaie, multi, parite " +
                    " FROM (");

                // Type -1: one row per article carrying its current stock, pa, pamp and pa_hc. The
                // fixed 1900-01-01 date sorts it ahead of every movement of the same article.
                sql.AppendFormat("SELECT -1 as type, 0 as no, d.pa as paht, d.stock as qte, '1900-01-01'::date as datevaleur, 0 as keytlr, d.no_magasin, d.no_article, d.pamp as pamp, false as isfacture, false as iscloture, 0 as no_mvtdetc , 0 as coef_pa, 0 as manuel, 0 as politiqueprixcession, pa_hc as pcf, 0 as soustype, 0 as paliv, 0 as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite\r\nFROM article as d \r\nWHERE d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles));
                // UNION ALL keeps every line, even identical ones, because each one moves stock.
                sql.Append(" UNION ALL ");
                // Type 0: validated, non-cancelled detmvt lines with flag up to 127. This is the
                // only branch that carries the second-currency columns pcf2, pa2,
                // no_double_monnaie, multi and parite.
                sql.AppendFormat("SELECT 0 as type, no_detmvt as no, d.pa as paht, d.qt_liv as qte, e.date_ent as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, false as isfacture, e.maj = 2 as iscloture, 0 as no_mvtdetc , 0 as coef_pa, 0 as manuel, 0 as politiqueprixcession, pa_hc as pcf, 0 as soustype, 0 as paliv, 0 as coef_pa_taxe, d.pa_hc2 as pcf2, d.pa2, no_double_monnaie, multi, parite\r\nFROM detmvt as d \r\nLEFT JOIN ligmvt AS l USING(no_ligmvt)\r\nLEFT JOIN entmvt As e USING(no_entmvt)\r\nWHERE d.t_flag_type <= 127 and d.t_maj = 2 and e.annulation = false and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles));

                sql.Append(" UNION ALL ");
                // Type 1: validated detmvt lines with flag from 128 to 255, except 133 and 134.
                sql.AppendFormat("SELECT 1 as type, no_detmvt as no, d.pa as paht, d.qt_liv as qte, e.date_ent as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, false as isfacture, e.maj = 2 as iscloture, 0 as no_mvtdetc , 0 as coef_pa, 0 as manuel, 0 as politiqueprixcession, 0 as pcf, 0 as soustype, 0 as paliv, 0 as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite  \r\nFROM detmvt as d \r\nLEFT JOIN ligmvt AS l USING(no_ligmvt)\r\nLEFT JOIN entmvt As e USING(no_entmvt)\r\nWHERE d.t_flag_type > 127 and d.t_flag_type < 256 and d.t_maj = 2 and e.annulation = false and NOT(t_flag_type >= 133 and t_flag_type <= 134) and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles));

                sql.Append(" UNION ALL ");
                // Type 2: detmvt lines with flag 133 or 134. Whether they behave like type 0 or
                // type 1 depends on recalculRF.
                sql.AppendFormat("SELECT 2 as type, no_detmvt as no, d.pa as paht, d.qt_liv as qte, e.date_ent as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, false as isfacture, e.maj = 2 as iscloture, 0 as no_mvtdetc , 0 as coef_pa, 0 as manuel, 0 as politiqueprixcession, 0 as pcf, 0 as soustype, 0 as paliv, 0 as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite\r\nFROM detmvt as d \r\nLEFT JOIN ligmvt AS l USING(no_ligmvt)\r\nLEFT JOIN entmvt As e USING(no_entmvt)\r\nWHERE d.t_flag_type >= 133 and d.t_flag_type <= 134 and d.t_maj = 2 and e.annulation = false and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles));

                sql.Append(" UNION ALL ");
                // Type 5: validated sale lines. Their stored pamp is read as paht, so a changed
                // average shows up as NewPA differing from OldPA.
                sql.AppendFormat("SELECT 5 as type, no_detvte as no, pamp as paht, d.qt_vte as qte, e.date_vte as datevaleur, l.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, false as isfacture, false as iscloture, 0 as no_mvtdetc , 0 as coef_pa, 0 as manuel, 0 as politiqueprixcession, 0 as pcf, 0 as soustype, 0 as paliv, 0 as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite\r\nFROM detvte as d \r\nLEFT JOIN ligvte AS l USING(no_ligvte)\r\nLEFT JOIN entvte As e USING(no_entvte) \r\nWHERE d.maj = 2 and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles));

                sql.Append(" UNION ALL ");
                // Type 4: store movements of type Emission or subtype ReceptionRet, with quantity
                // signed by t_sens. The mm2, l2, a2 and d2 joins find the matching line in the
                // linked store's Reception or EmissionRet movement, for the same model variant and
                // size, and return it as no_mvtdetc. paliv is the quantity-weighted pa of the
                // linked order's delivered detmvt lines for this store, or 0. isfacture is true
                // when a non-cancelled invoice is attached.
                sql.AppendFormat("SELECT 4 as type, d.no_mvtdet as no, d.paht as paht, d.qt_mvt * d.t_sens as qte, e.datevaleur as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, (SELECT count(*) FROM mvtmagasinfacture as mf LEFT JOIN facture as f USING(no_facture) WHERE mf.no_mvtmagasin = e.no_mvtmagasin and t_annulation = false) != 0 as isfacture, e.maj = 2 as iscloture, d2.no_mvtdet as no_mvtdetc, e.coef_pa as coef_pa, d.manuel, me.politiqueprixcession, 0 as pcf,  d.t_soustype as soustype, COALESCE((select SDIV(SUM(dl.qt_liv * dl.pa), SUM(dl.qt_liv)) from mvtcde as er LEFT JOIN entmvt as el on((el.no_entmvt = getentmvtclone(er.no_entmvt)) and el.annulation = false) LEFT JOIN ligmvt ON(ligmvt.no_entmvt = el.no_entmvt) LEFT JOIN detmvt as dl USING(no_ligmvt) WHERE dl.no_article = a.no_article and er.no_magasinrec = e.no_magasin and me.no_mvtent = er.no_mvtent), 0) as paliv, COALESCE(e.coef_pa_taxe, 1) as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite\r\nFROM mvtdet as d \r\nLEFT JOIN article as a USING(no_article)\r\nLEFT JOIN mvtlig AS l USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin As e USING(no_mvtmagasin) \r\nLEFT JOIN mvtent as me USING(no_mvtent)\r\nLEFT JOIN mvtmagasin as mm2 ON(mm2.no_mvtent = e.no_mvtent and mm2.no_magasin = e.no_magasinlien and mm2.no_magasinlien = e.no_magasin and (mm2.typeent = {2} or mm2.soustype = {4}))\r\nLEFT JOIN mvtlig as l2 ON(l2.no_mvtmagasin = mm2.no_mvtmagasin and l2.no_critmod = l.no_critmod)\r\nLEFT JOIN article as a2 ON(a2.no_libtaille = a.no_libtaille and a2.no_magasin = mm2.no_magasin and a2.no_critmod = l2.no_critmod)\r\nLEFT JOIN mvtdet as d2 ON(d2.no_mvtlig = l2.no_mvtlig and d2.no_article = a2.no_article)\r\nWHERE d.t_maj = 2 and e.annulation = false and (e.soustype & 65535) != 65535 and (d.t_typeent = {1} or d.t_soustype = {3}) and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles), (int)TypeEnt.Emission, (int)TypeEnt.Reception, (int)TypeUniversalMvt.ReceptionRet, (int)TypeUniversalMvt.EmissionRet);

                sql.Append(" UNION ALL ");
                // Type 3: store receptions. They are used as priced inflows, like type 0.
                sql.AppendFormat("SELECT 3 as type, no_mvtdet as no, d.paht as paht, d.qt_mvt * d.t_sens as qte, e.datevaleur as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, false as isfacture, e.maj = 2 as iscloture, 0 as no_mvtdetc , 0 as coef_pa, 0 as manuel , 0 as politiqueprixcession, 0 as pcf, 0 as soustype, 0 as paliv, 0 as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite\r\nFROM mvtdet as d \r\nLEFT JOIN mvtlig AS l USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin As e USING(no_mvtmagasin) \r\nWHERE d.t_maj = 2 and d.t_typeent = {1} and e.annulation = false and (e.soustype & 65535) != 65535 and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles), (int)TypeEnt.Reception);

                sql.Append(" UNION ALL ");
                // Type 6: ReceptionCloneDirecte lines. They are invoiced and coefficient-aware
                // like type 4, but have no linked line (no_mvtdetc is 0) and no paliv.
                sql.AppendFormat("SELECT 6 as type, no_mvtdet as no, d.paht as paht, d.qt_mvt * d.t_sens as qte, e.datevaleur as datevaleur, e.keytlr as keytlr, e.no_magasin, d.no_article, 0 as pamp, (SELECT count(*) FROM mvtmagasinfacture as mf LEFT JOIN facture as f USING(no_facture) WHERE mf.no_mvtmagasin = e.no_mvtmagasin and t_annulation = false) != 0 as isfacture, e.maj = 2 as iscloture, 0 as no_mvtdetc, e.coef_pa as coef_pa, d.manuel, me.politiqueprixcession, 0 as pcf, 0 as soustype, 0 as paliv, COALESCE(e.coef_pa_taxe, 1) as coef_pa_taxe, 0 as pcf2, 0 as pa2, 0 as no_double_monnaie, false as multi, 0 as parite  \r\nFROM mvtdet as d \r\nLEFT JOIN mvtlig AS l USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin As e USING(no_mvtmagasin) \r\nLEFT JOIN mvtent as me USING(no_mvtent)\r\nWHERE d.t_maj = 2 and e.annulation = false and (e.soustype & 65535) != 65535 and d.t_typeent = {1} and d.no_article IN({0})", RepCommon.StringSQL.GenerationIN(noaticles), (int)TypeEnt.ReceptionCloneDirecte);

                // This sort drives the whole replay: rows are grouped per article, then ordered by
                // value date. On the same date the type number decides, so the article row and
                // type 0 inflows come before types 1 to 6; keytlr and line number break any
                // remaining ties.
                sql.Append(") as liste ORDER BY no_article, datevaleur, type, keytlr, no");

                // The streaming read uses a new connection, while the original context is still
                // used inside the callback to load parities and read article data.
                using (ContexteMetier ctxnw = ContexteMetier.GetNewConnexion())
                {
                    ctxnw.SQLReader(sql.ToString(), data =>
                    {

                        int qte = data.DataReader.GetInt32(data.DataReader.GetOrdinal("qte"));
                        int type = data.DataReader.GetInt32(data.DataReader.GetOrdinal("type"));
                        // Zero-quantity lines change neither stock nor value, so they are skipped.
                        // The article row is kept even at zero stock, because it seeds the group.
                        if (qte == 0 && type != -1)
                            return;

                        long noarticle = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_article"));
                        // First row of a new article: flush the previous one. Comparing against a
                        // null no_article is true, so the very first row also enters here.
                        if (noarticle != no_article)
                        {
                            cpt1++;
                            // Per-mille progress. For example, the 3rd of 8 articles gives 375,
                            // shown as the percentage of 0.375. The step is refreshed only when
                            // that value changes.
                            decimal pourmille = Math.Truncate((decimal)cpt1 / (decimal)noaticles.Count * 1000);
                            if (p100 != pourmille)
                            {
                                p100 = pourmille;
                                step.SetProgress("{0:p}", p100 / 1000);
                            }

                            // Must run before no_article and no_magasin are replaced, because it
                            // writes the finished group and resets the running totals.
                            cptmodif += SendModification(ContexteMetier, no_article, no_magasin, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa, pampold, ParametrePATemporel, dateexercice, stock, fac, nonClotureTra, nonClotureRecep);
                            no_article = noarticle;
                            // The store is taken from the group's first row, normally the article
                            // row, and is used for currency lookups and for tagging updates.
                            no_magasin = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_magasin"));
                        }

                        // paht is a local copy, so the conversion below can change it without
                        // touching the reader.
                        decimal paht = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("paht"));
                        long no = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no"));
                        switch (type)
                        {
                            // Seeds the group with last price, stored average, pcf and stock.
                            // qtetotal stays 0, so the running stock comes only from movements.
                            case -1:
                                dernierpa = paht;
                                pampold = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pamp"));
                                pcf = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pcf"));
                                stock = qte;
                                break;
                            case 0:
                            case 3:
                                // Priced inflows (types 0 and 3, and type 2 when routed here) add
                                // their own quantity times paht. For example, 10 at 12 then 5 at
                                // 15 gives 15 units worth 195.
                                qtetotal += qte;
                                valeurtotal += qte * paht;
                                // Type 2 only arrives here through goto case 0. It stops after
                                // adding to the totals, with no price updates and no retries.
                                if (type == 2)
                                    break;

                                bool iscloture = data.DataReader.GetBoolean(data.DataReader.GetOrdinal("iscloture"));
                                DateTime datevaleur = data.DataReader.GetDateTime(data.DataReader.GetOrdinal("datevaleur"));
                                // Only type 0 refreshes pcf from its row and can be recalculated
                                // in a second currency.
                                if (type == 0)
                                {
                                    pcf = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pcf"));

                                    // The second-currency recalculation runs only when it is
                                    // enabled and the line names a non-null, non-zero currency.
                                    if (ParametrePATemporel.calDoublemonnaies && !data.DataReader.IsDBNull(data.DataReader.GetOrdinal("no_double_monnaie")))
                                    {
                                        long idMonnaie = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_double_monnaie"));

                                        if (idMonnaie != 0)
                                        {
                                            // pa2 holds the pcf2 column, and pa holds the pa2
                                            // column.
                                            decimal pa2 = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pcf2"));
                                            decimal pa = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("pa2"));
                                            decimal coef_pa = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("coef_pa"));

                                            // The cache key combines the store's currency number,
                                            // taken from the store cache, with the value date in
                                            // short format.
                                            string clef = string.Format("{0}-{1:d}",
                                                ((CacheItemList<Magasin>)ContexteMetier.UserParams.SystemCache.Magasins).GetByNo(no_magasin, true).NoMonnaie, datevaleur
                                            );

                                            // Parities are loaded once per key for the whole pass,
                                            // whatever the article.
                                            if (!dicparite.ContainsKey(clef))
                                                dicparite.Add(
                                                    clef, MetierMonnaiesParites.LoadFromParite(ContexteMetier,
                                                        ((CacheItemList<Magasin>)ContexteMetier.UserParams.SystemCache.Magasins).GetByNo(no_magasin, true).NoMonnaie,
                                                        datevaleur)
                                                );

                                            string clef2 = string.Format("{0}-{1:d}",
                                                idMonnaie, datevaleur
                                            );

                                            // The line's own currency is cached under the same key
                                            // pattern, so a currency shared with a store reuses
                                            // the same entry.
                                            if (!dicparite.ContainsKey(clef2))
                                                dicparite.Add(
                                                    clef2, MetierMonnaiesParites.LoadFromParite(ContexteMetier, idMonnaie, datevaleur)
                                                );

                                            // Parity between the store currency (first) and the
                                            // line's currency (second), using the configured
                                            // decimal count.
                                            MetierMonnaiesParites.Parite parte = new MetierMonnaiesParites.Parite(dicparite[clef], dicparite[clef2], ContexteMetier.UserParams.LocalComportement.TailleDecimal);

                                            // The new pcf is pcf2 converted into the store
                                            // currency.
                                            decimal nvpcf = parte.Monnaie2ToMonnaie1(pa2, ContexteMetier.UserParams.LocalComportement.TailleDecimal);

                                            decimal newpa;
                                            newpa = 0;

                                            // A coefficient other than 1 and above 0 converts pcf2
                                            // times that coefficient; otherwise pa2 is converted
                                            // as it is.
                                            if (coef_pa != 1 && coef_pa > 0)
                                            {
                                               newpa = parte.Monnaie2ToMonnaie1(pa2 * coef_pa, ContexteMetier.UserParams.LocalComportement.TailleDecimal);
                                            }
                                            else
                                            {
                                                newpa = parte.Monnaie2ToMonnaie1(pa, ContexteMetier.UserParams.LocalComportement.TailleDecimal);
                                            }

                                            // Only differing lines are queued. The local paht and
                                            // pcf take the converted values, so the steps below
                                            // use them.
                                            if (paht != newpa || pcf != nvpcf)
                                            {
                                                paht = newpa;
                                                pcf = nvpcf;

                                                // The detmvt line, identified by its number, gets
                                                // both pa and pa_hc.
                                                inspamonnaie.Add(new InsUpdateMagic(
                                                    "detmvt", 
                                                    new Field("pa", paht),
                                                    new Field("pa_hc", pcf)
                                                    ) { Where = no });
                                            }
                                        }
                                    }
                                }

                                // A zero price does not overwrite the last known price.
                                if (paht != 0)
                                    dernierpa = paht;

                                // An inflow may free enough stock for deferred outflows, so they
                                // are retried here with neutral settings: coefficient 1, Auto
                                // entry, no cession policy, no paliv, tax coefficient 0.
                                _TraiementDetEnplus(ContexteMetier, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa, 0, false, iscloture, 1, SaisiePrix.Auto, PolitiquePrixCession.Aucune, pcf, datevaleur, TypeUniversalMvt.Aucun, 0, 0);
                                break;
                            // Lines priced from the running average rather than read: _DefMiseJour
                            // gives them the current average and adds them to detmodif, or returns
                            // null when an outflow exceeds stock.
                            case 1:
                            case 4:
                            case 6:
                                decimal newpas = 0;
                                DateTime datevaleur1 = data.DataReader.GetDateTime(data.DataReader.GetOrdinal("datevaleur"));
                                long no_mvtdetc = data.DataReader.GetInt64(data.DataReader.GetOrdinal("no_mvtdetc"));
                                bool isfacturation = data.DataReader.GetBoolean(data.DataReader.GetOrdinal("isfacture"));
                                bool iscloture1 = data.DataReader.GetBoolean(data.DataReader.GetOrdinal("iscloture"));
                                // soustype is only filled by the type 4 branch; for types 1 and 6
                                // it is 0.
                                TypeUniversalMvt sousType = (TypeUniversalMvt)data.DataReader.GetInt32(data.DataReader.GetOrdinal("soustype"));

                                decimal coef_pa1 = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("coef_pa"));
                                decimal coef_pa_taxe = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("coef_pa_taxe"));

                                // SaisiePrix is tested later as bit flags for FixePc.
                                SaisiePrix manuel = (SaisiePrix)(data.DataReader.GetInt32(data.DataReader.GetOrdinal("manuel")));
                                PolitiquePrixCession pcestype = (PolitiquePrixCession)(data.DataReader.GetInt32(data.DataReader.GetOrdinal("politiqueprixcession")));
                                // A non-zero paliv replaces the running average as the line price
                                // in _DefMiseJour.
                                decimal paliv = data.DataReader.GetDecimal(data.DataReader.GetOrdinal("paliv"));

                                // Null means the outflow does not fit. It waits in detenplus with
                                // newpas still 0, and SendModification gives it dernierpa unless a
                                // retry prices it first. An accepted inflow may in turn free stock
                                // for the deferred lines.
                                if (_DefMiseJour(ContexteMetier, detmodif, qte, paht, no, type, ref qtetotal, ref valeurtotal, ref dernierpa, ref newpas, no_mvtdetc, isfacturation, iscloture1, coef_pa1, manuel, pcestype, pcf, datevaleur1, datevaleur1, sousType, paliv, coef_pa_taxe) == null)
                                    detenplus.Add(new Infos(newpas, paht, no, type, qte, no_mvtdetc, isfacturation, iscloture1, coef_pa1, manuel, pcestype, pcf, datevaleur1, datevaleur1, sousType, coef_pa_taxe));
                                else if (qte > 0)
                                    _TraiementDetEnplus(ContexteMetier, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa, no_mvtdetc, isfacturation, iscloture1, coef_pa1, manuel, pcestype, pcf, datevaleur1, sousType, paliv, coef_pa_taxe);
                                break;

                            case 2:
                                // recalculRF decides whether flag 133–134 lines are repriced from
                                // the average (the type 1 path) or used as priced inflows (the
                                // type 0 path).
                                if (ParametrePATemporel.recalculRF)
                                    goto case 1;
                                else
                                    goto case 0;
                            case 5:
                                // The sale quantity is flipped so a sale counts as an outflow,
                                // then handled like type 1. The zero-quantity check above ran on
                                // the unflipped value.
                                qte = -qte;
                                goto case 1;

                            default:
                                break;
                        }
                    });
                }

                // Double-currency fixes go out as one normal-priority batch, separate from the
                // high-priority updates sent per article.
                if(inspamonnaie.Count > 0)
                {
                    ContexteMetier.Logs.Info("Recalcule fait sur la double monnaie sur " + inspamonnaie.Count + " enregistements");
                    ContexteMetier.SendToReplicateur(100, inspamonnaie, RepPriorities.Normal, JobTypes.OneShot);
                }

                // Flushes the last article, since no change of article follows it.
                cptmodif += SendModification(ContexteMetier, no_article, no_magasin, detenplus, detmodif, ref qtetotal, ref valeurtotal, ref dernierpa, pampold, ParametrePATemporel, dateexercice, stock, fac, nonClotureTra, nonClotureRecep);

                // Invoiced transfer lines are only reported, listed by document code, collection
                // label and subtype. Cutting the last two characters removes the trailing
                // separator.
                if (fac.Count > 0)
                {
                    string chaine = "Il n'est pas possible de changer les bons déjà facturés : ";
                    ContexteMetier.SQLReader(string.Format("SELECT distinct e.code_ent, col.libelle, e.soustype, e.datevaleur\r\nFROM mvtdet as d\r\nLEFT JOIN mvtlig as l USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin as e USING(no_mvtmagasin)\r\nLEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\nWHERE d.no_mvtdet IN({0})\r\nORDER BY e.datevaleur, e.code_ent\r\n", RepCommon.StringSQL.GenerationIN(fac)),
                     data => chaine += string.Format("{0} {1} [{2}], ", RepCommon.ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(0)), data.DataReader.GetString(1).ToUpper(), ((TypeUniversalMvt)data.DataReader.GetInt32(2)).ToString())
                    );
                    ContexteMetier.Logs.Info(chaine.Substring(0, chaine.Length - 2));
                }

                // Transfer lines whose iscloture flag was set, collected by SendModification for
                // types 4 and 6.
                if (nonClotureTra.Count > 0)
                {
                    string chaine = "Modification sur des transferts non clôturé : ";
                    ContexteMetier.SQLReader(string.Format("SELECT distinct e.code_ent, col.libelle, e.soustype, e.datevaleur\r\nFROM mvtdet as d\r\nLEFT JOIN mvtlig as l USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin as e USING(no_mvtmagasin)\r\nLEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\nWHERE d.no_mvtdet IN({0})\r\nORDER BY e.datevaleur, e.code_ent\r\n", RepCommon.StringSQL.GenerationIN(nonClotureTra)),
                     data => chaine += string.Format("{0} {1} [{2}], ", RepCommon.ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(0)), data.DataReader.GetString(1).ToUpper(), ((TypeUniversalMvt)data.DataReader.GetInt32(2)).ToString())
                    );
                    ContexteMetier.Logs.Info(chaine.Substring(0, chaine.Length - 2));
                }

                // Type 1 and 2 lines whose iscloture flag was set, read from detmvt with the
                // header's flag type and date.
                if (nonClotureRecep.Count > 0)
                {
                    string chaine = "Modification sur des bons de réception non clôturé : ";
                    ContexteMetier.SQLReader(string.Format("SELECT distinct e.code_ent, col.libelle, e.flag_type, e.date_ent\r\nFROM detmvt as d\r\nLEFT JOIN ligmvt as l USING(no_ligmvt)\r\nLEFT JOIN entmvt as e USING(no_entmvt)\r\nLEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\nWHERE d.no_detmvt IN({0})\r\nORDER BY e.date_ent, e.code_ent\r\n", RepCommon.StringSQL.GenerationIN(nonClotureRecep)),
                     data => chaine += string.Format("{0} {1} [{2}], ", RepCommon.ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(0)), data.DataReader.GetString(1).ToUpper(), ((TypeMvt)data.DataReader.GetInt32(2)).ToString())
                    );
                    ContexteMetier.Logs.Info(chaine.Substring(0, chaine.Length - 2));
                }

                // Calcul compares this count from pass to pass to decide whether to loop again.
                return cptmodif;
            }
        }

        /// <summary>
        /// Writes out one finished article. It prices the deferred lines, queues one update per
        /// changed line according to its type and the parameters, and logs the changes. It then
        /// stores a new article average if it moved and resets the shared totals and lists. The
        /// returned count tells Calcul whether another pass is needed.
        /// </summary>
        int SendModification(ContexteMetier ContexteMetier, long? no_article, long? no_magasin, List<Infos> detenplus, List<Infos> detmodif, ref int qtetotal, ref decimal valeurtotal, ref decimal dernierpa, decimal pampold, ParametrePATemporel ParametrePATemporel, DateTime dateexercice, int stock, List<long> fac, List<long> nonClotureTra, List<long> nonClotureRecep)
        {
            decimal pamp = 0;
            // Before the first article there is nothing to write, and the totals are left as they
            // are.
            if (!no_article.HasValue)
                return 0;

            int returne = 0;

            foreach (var det in detenplus)
            {
                // Outflows never absorbed by stock take the last known price.
                if (det.NewPA <= 0) det.NewPA = dernierpa;
            }

            // From here on, deferred lines are treated like priced ones.
            detmodif.AddRange(detenplus);

            // These lists collect written line numbers only for the log queries below.
            List<long> noupd_detmvt = new List<long>();
            List<long> noupd_mvtdet = new List<long>();
            List<long> noupd_detvte = new List<long>();

            if (no_article.HasValue && detmodif.Count > 0)
            {
                Instructions _ins = new Instructions();
                foreach (var det in detmodif)
                {
                    // Lines dated on or before the exercise date change only when modifFinExercice
                    // is set. Absorbed deferred lines keep their own value date in
                    // DateValeurOrigine for this test.
                    if (ParametrePATemporel.modifFinExercice || (det.DateValeurOrigine.Date > dateexercice.Date))
                    {
                        // A line counts when its price changed, or when its tax coefficient is
                        // neither 1 nor 0.
                        if (det.NewPA != det.OldPA || (det.coef_pa_taxe != 1 && det.coef_pa_taxe != 0)) 
                        {
                            returne++;

                            switch (det.Type)
                            {
                                // Vente
                                case 5:
                                    // Sale lines get the new average as pamp.
                                    _ins.Add(new InsUpdateMagic("detvte", new Field("pamp", det.NewPA)) { Where = det.No });
                                    noupd_detvte.Add(det.No);
                                    break;
                                // Création et réceptions
                                case 1:
                                // Types 1 and 2 update pa on the detmvt line; lines with iscloture
                                // set are also listed for the closing log.
                                case 2:
                                    _ins.Add(new InsUpdateMagic("detmvt", new Field("pa", det.NewPA)) { Where = det.No });
                                    noupd_detmvt.Add(det.No);
                                    if (det.IsCloture)
                                        nonClotureRecep.Add(det.No);
                                    break;
                                // Mouvement Sortie/Retour Sortie
                                case 4:
                                // Transfert récepteurs
                                case 6:
                                    // Full transfer recalculation: invoiced movements are left
                                    // alone; otherwise the price can also be written to the linked
                                    // line in the other store.
                                    if (ParametrePATemporel.reclaculTransfertFull)
                                    {
                                        if (det.IsFacturation == false)
                                        {
                                            if (det.IsCloture)
                                            {
                                                nonClotureTra.Add(det.No);
                                            }

                                            // Unless FixePc is set in the SaisiePrix bits, the
                                            // cession price and the linked line are rewritten as
                                            // well.
                                            if ((det.Ps & SaisiePrix.FixePc) != SaisiePrix.FixePc)
                                            {
                                                // A zero cession price takes the last known price.
                                                if (det.Pcf == 0)
                                                    det.Pcf = dernierpa;

                                                // The cession path adds one more to the count.
                                                returne++;

                                                // EmissionRet: only this line gets pcf and paht.
                                                if (det.SousType == TypeUniversalMvt.EmissionRet)
                                                {
                                                    _ins.Add(new InsUpdateMagic("mvtdet", new Field("pcf", det.Pcf), new Field("paht", det.NewPA)) { Where = det.No });
                                                }
                                                else if (det.SousType == TypeUniversalMvt.ReceptionRet)
                                                {
                                                    // ReceptionRet: this line gets pcf and paht, and the
                                                    // linked line no_mvtdetc gets pvht equal to NewPA.
                                                    _ins.Add(new InsUpdateMagic("mvtdet",
                                                        new Field("pcf", det.Pcf),
                                                        new Field("paht", det.NewPA))
                                                        {
                                                            Where = det.No
                                                        });

                                                    _ins.Add(new InsUpdateMagic("mvtdet", new Field("pvht", det.NewPA)) { Where = det.No_MvtDetC });

                                                }
                                                else
                                                {
                                                    // Other subtypes set pvht to NewPA times the
                                                    // movement coefficient. For example, NewPA 10 with
                                                    // CoefPa 1.2 gives 12, rounded to TailleDecimal.
                                                    _ins.Add(new InsUpdateMagic("mvtdet",
                                                                new Field("pcf", det.Pcf),
                                                                new Field("paht", det.NewPA),
                                                                new Field("pvht", Math.Round(det.NewPA * det.CoefPa, ContexteMetier.UserParams.LocalComportement.TailleDecimal)))
                                                    { Where = det.No });

                                                    // The linked line's paht also applies the tax
                                                    // coefficient: 10 × 1.2 × 1.1 gives 13.2.
                                                    _ins.Add(new InsUpdateMagic("mvtdet",
                                                        new Field("pcf", det.Pcf),
                                                        new Field("paht", Math.Round(det.NewPA * det.CoefPa * det.coef_pa_taxe, ContexteMetier.UserParams.LocalComportement.TailleDecimal)))
                                                    { Where = det.No_MvtDetC });
                                                }

                                                // The linked line goes into the log list too.
                                                noupd_mvtdet.Add(det.No_MvtDetC);
                                            }
                                            else
                                            {
                                                // With a fixed price, only paht is written.
                                                _ins.Add(new InsUpdateMagic("mvtdet", new Field("paht", det.NewPA)) { Where = det.No });
                                            }

                                            noupd_mvtdet.Add(det.No);
                                        }
                                        else
                                        {
                                            // Invoiced lines cancel the count taken above and are
                                            // reported instead of written.
                                            returne--;
                                            fac.Add(det.No);
                                        }
                                    }
                                    else
                                    {
                                        // Without full transfer recalculation only paht is
                                        // written, whatever the invoice or price flags.
                                        _ins.Add(new InsUpdateMagic("mvtdet", new Field("paht", det.NewPA)) { Where = det.No });
                                        noupd_mvtdet.Add(det.No);
                                    }


                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                if (_ins.Count > 0)
                {
                    // All updates for this article go out as one high-priority batch, tagged with
                    // the store number as a string.
                    ContexteMetier.SendToReplicateur(100, _ins, RepPriorities.High, JobTypes.OneShot, no_magasin.ToString());

                    // Log !
                    if (noupd_detmvt.Count > 0)
                    {
                        // The first row supplies a header: the model code and level labels joined
                        // by SansChaineVide, plus the size label. Each row then adds one document
                        // entry ending in ", ", which is cut off before logging.
                        string chaine = "";

                        ContexteMetier.SQLReader(string.Format("SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, e.code_ent, col.libelle, ma.code_magasin, e.flag_type, e.date_ent\r\nFROM modele as m \r\nLEFT JOIN critmod as c USING(no_modele)\r\nLEFT JOIN niveau1 as n1 USING(no_niveau1)\r\nLEFT JOIN niveau2 as n2 USING(no_niveau2)\r\nLEFT JOIN niveau3 as n3 USING(no_niveau3)\r\nLEFT JOIN niveau4 as n4 USING(no_niveau4)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN magasin as ma USING(no_magasin)\r\nLEFT JOIN libtaille as lt USING(no_libtaille)\r\nLEFT JOIN detmvt as d USING(no_article)\r\nLEFT JOIN ligmvt as l USING(no_ligmvt)\r\nLEFT JOIN entmvt as e USING(no_entmvt)\r\nLEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\nWHERE d.no_detmvt IN({0})\r\nORDER BY e.date_ent, e.code_ent\r\n", RepCommon.StringSQL.GenerationIN(noupd_detmvt)),
                                data =>
                                {
                                    int f = 0;
                                    if (chaine == "")
                                        chaine = string.Format("{0}-{1} : ", TemplateObjet.API.FormatString.SansChaineVide(data.DataReader.GetString(f++).ToUpper(), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++)), data.DataReader.GetString(f++).ToUpper());

                                    // Columns 6 to 10 are document code, collection label, store
                                    // code read as an integer, flag type and date.
                                    f = 6; chaine += String.Format("[{3}] {0} {1} {4:d} (mag : {2}), ", RepCommon.ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(f++)), data.DataReader.GetString(f++).ToUpper(), data.DataReader.GetInt32(f++), ((TypeMvt)data.DataReader.GetInt32(f++)).ToString(), data.DataReader.GetDateTime(f++));

                                }
                            );

                        ContexteMetier.Logs.Info(chaine.Substring(0, chaine.Length - 2));
                    }

                    if (noupd_mvtdet.Count > 0)
                    {
                        string chaine = "";

                        // Same header and entry layout as above, with the store-movement subtype
                        // and the linked store added.
                        ContexteMetier.SQLReader(string.Format("SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, e.code_ent, col.libelle, ma.code_magasin, e.soustype, e.datevaleur, ml.code_magasin as maglien, e.typeent\r\nFROM modele as m \r\nLEFT JOIN critmod as c USING(no_modele)\r\nLEFT JOIN niveau1 as n1 USING(no_niveau1)\r\nLEFT JOIN niveau2 as n2 USING(no_niveau2)\r\nLEFT JOIN niveau3 as n3 USING(no_niveau3)\r\nLEFT JOIN niveau4 as n4 USING(no_niveau4)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN magasin as ma USING(no_magasin)\r\nLEFT JOIN libtaille as lt USING(no_libtaille)\r\nLEFT JOIN mvtdet as d USING(no_article)\r\nLEFT JOIN mvtlig as l USING(no_mvtlig)\r\nLEFT JOIN mvtmagasin as e USING(no_mvtmagasin)\r\nLEFT JOIN magasin as ml ON(ml.no_magasin = e.no_magasinlien)\r\nLEFT JOIN collection as col on(col.no_collection = e.no_collection)\r\nWHERE d.no_mvtdet IN({0})\r\nORDER BY e.datevaleur, e.code_ent\r\n", RepCommon.StringSQL.GenerationIN(noupd_mvtdet)),
                                data =>
                                {
                                    int f = 0;

                                    if (chaine == "")
                                        chaine = string.Format("{0}-{1} : ", TemplateObjet.API.FormatString.SansChaineVide(data.DataReader.GetString(f++).ToUpper(), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++)), data.DataReader.GetString(f++).ToUpper());

                                    f = 6;

                                    string endliengo = "";

                                    // When the movement has a linked store, an arrow shows the
                                    // direction: <- for receptions, -> otherwise.
                                    if (!data.DataReader.IsDBNull(data.DataReader.GetOrdinal("maglien")))
                                    {
                                        if (data.DataReader.GetInt32(data.DataReader.GetOrdinal("typeent")) == (int)TypeEnt.Reception)
                                            endliengo = " <- " + data.DataReader.GetString(data.DataReader.GetOrdinal("maglien"));
                                        else
                                            endliengo = " -> " + data.DataReader.GetString(data.DataReader.GetOrdinal("maglien"));
                                    }

                                    chaine += String.Format("{3} {0} {1} {4:d} (mag : {2}{5}), ", RepCommon.ProcedureFormatage.PCode(null, null, data.DataReader.GetInt64(f++)), data.DataReader.GetString(f++).ToUpper(), data.DataReader.GetInt32(f++), ((TypeUniversalMvt)data.DataReader.GetInt32(f++)).ToString(), data.DataReader.GetDateTime(f++), endliengo);

                                }
                            );

                        ContexteMetier.Logs.Info(chaine.Substring(0, chaine.Length - 2));
                    }

                    if (noupd_detvte.Count > 0)
                    {
                        string chaine = "";

                        // Sale lines are grouped by date and register.
                        ContexteMetier.SQLReader(string.Format("SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, l.no_ligvte, e.date_vte, ma.code_magasin, e.caisse\r\nFROM modele as m \r\nLEFT JOIN critmod as c USING(no_modele)\r\nLEFT JOIN niveau1 as n1 USING(no_niveau1)\r\nLEFT JOIN niveau2 as n2 USING(no_niveau2)\r\nLEFT JOIN niveau3 as n3 USING(no_niveau3)\r\nLEFT JOIN niveau4 as n4 USING(no_niveau4)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN magasin as ma USING(no_magasin)\r\nLEFT JOIN libtaille as lt USING(no_libtaille)\r\nLEFT JOIN detvte as d USING(no_article)\r\nLEFT JOIN ligvte as l USING(no_ligvte)\r\nLEFT JOIN entvte as e USING(no_entvte)\r\nWHERE d.no_detvte IN({0})\r\nORDER BY e.date_vte, e.caisse\r\n", RepCommon.StringSQL.GenerationIN(noupd_detvte)),

                                data =>
                                {
                                    int f = 0;

                                    if (chaine == "")
                                        chaine = string.Format("{0}-{1} : ", TemplateObjet.API.FormatString.SansChaineVide(data.DataReader.GetString(f++).ToUpper(), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++)), data.DataReader.GetString(f++).ToUpper());

                                    f = 6;

                                    // The sale line number is formatted as a ticket reference,
                                    // followed by date, store and register.
                                    chaine += String.Format("[Vente] {0} {1:d} (mag : {2} caisse {3}), ", RepCommon.ProcedureFormatage.PFormatNF525DocumentTicket(null, null, data.DataReader.GetInt64(f++)), data.DataReader.GetDateTime(f++), data.DataReader.GetInt32(f++), data.DataReader.GetInt32(f++));
                                }
                            );

                        ContexteMetier.Logs.Info(chaine.Substring(0, chaine.Length - 2));

                    }
                }
            }

            // New average is value over quantity, taken as absolute and rounded to 4 places: 15
            // units worth 195 give 13.0000. With no positive stock or no positive value it falls
            // back to dernierpa.
            pamp = Math.Round(qtetotal > 0 && valeurtotal > 0 ? Math.Abs(valeurtotal / (decimal)qtetotal) : dernierpa, 4);

            // The stored average is read again from the database here, replacing the value passed
            // in.
            if (no_article.HasValue)
                pampold = (decimal)ContexteMetier.SQLReader(string.Format("SELECT pamp FROM article WHERE no_article = {0}", no_article));

            if (no_article.HasValue && pampold != pamp)
            {
                Fields _Fields = new Fields();

                if (pampold != pamp)
                {
                    _Fields.Add(new RepGestionBase.Replication.Field("pamp", pamp));
                    // The article's pamp is sent on its own at high priority, with no store tag.
                    ContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic("article", _Fields.ToArray()) { Where = (long)no_article }, RepPriorities.High, JobTypes.OneShot);

                    string chaine = "";

                    ContexteMetier.SQLReader(string.Format("SELECT distinct code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle, lt.libelle, code_magasin\r\nFROM modele as m \r\nLEFT JOIN critmod as c USING(no_modele)\r\nLEFT JOIN niveau1 as n1 USING(no_niveau1)\r\nLEFT JOIN niveau2 as n2 USING(no_niveau2)\r\nLEFT JOIN niveau3 as n3 USING(no_niveau3)\r\nLEFT JOIN niveau4 as n4 USING(no_niveau4)\r\nLEFT JOIN article as a USING(no_critmod)\r\nLEFT JOIN magasin as ma USING(no_magasin)\r\nLEFT JOIN libtaille as lt USING(no_libtaille)\r\nWHERE a.no_article IN({0})\r\n", no_article),
                        data =>
                        {
                            int f = 0;

                            if (chaine == "")
                                chaine = string.Format("{0}-{1} : ", TemplateObjet.API.FormatString.SansChaineVide(data.DataReader.GetString(f++).ToUpper(), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++), data.DataReader.GetString(f++)), data.DataReader.GetString(f++).ToUpper());

                            f = 6;

                            // Column 6 is the store code. The message shows the new and the
                            // previous average to 4 places.
                            chaine += String.Format("PAMP Fixé à {0:0.0000} (mag : {1}) à la place de {2:0.0000}", pamp, data.DataReader.GetInt32(f++), pampold);
                        }
                    );

                    ContexteMetier.Logs.Info(chaine);
                }
            }

            // RAZ
            qtetotal = 0;
            // Resets the by-ref totals so the next article starts from zero. pcf and stock are not
            // reset here; the next article row sets them.
            valeurtotal = 0;
            dernierpa = 0;

            // Both lists are emptied in place, because the caller keeps using the same instances.
            detmodif.Clear();
            detenplus.Clear();

            // The count covers only lines that passed the exercise-date and change tests,
            // including the corrections made on the transfer path.
            return returne;
        }

        /// <summary>Translate un mouvement relatif en un mouvement absolue (modifie les quantité en stock et défini le PA)</summary>
        /// <param name="detmodif">Liste de modification</param>
        /// <param name="type">Type de la ligne (-1 pour les articles)</param>
        /// <returns>Renvoi null s'il n'y a pas de stock disponible dans cette quantité (et qu'il faut la repousser après la boucle) ou une information de modification</returns>
        private Infos _DefMiseJour(ContexteMetier ContexteMetier, List<Infos> detmodif, int qte, decimal paht, long no, int type, ref int qtetotal, ref decimal valeurtotal, ref decimal dernierpa, ref decimal newpas, long no_mvtdetc, bool isfacturation, bool isCloture, decimal coef_pa, SaisiePrix ps, PolitiquePrixCession politiqueprixcession, decimal pcf, DateTime datevaleur, DateTime dateValeurOrigin, TypeUniversalMvt sousType, decimal paliv, decimal coef_pa_taxe)
        {
            // Any inflow is accepted, and so is an outflow no larger than the stock on hand. With
            // 6 in stock, -4 passes and -7 returns null. At zero or negative stock every outflow
            // returns null.
            if ((qte < 0 && Math.Abs(qte) <= qtetotal) || qte > 0)
            {
                // Empty stock: the line takes the last known price and the previous value is
                // dropped.
                if (qtetotal <= 0)
                {
                    newpas = dernierpa;
                    valeurtotal = 0;
                }
                else if (paliv != 0)
                {
                    // A delivered price from the linked order takes precedence over the running
                    // average.
                    newpas = paliv;
                }
                else
                {
                    // Otherwise the running average is used: value 120 over 10 units gives 12.
                    newpas = Math.Abs(Math.Round(valeurtotal / (decimal)qtetotal, ContexteMetier.UserParams.LocalComportement.TailleDecimal));
                }

                // Totals move by the line's quantity at that price. An outflow of -4 at 12 leaves
                // 6 units worth 72; an inflow of +5 at 12 gives 15 worth 180, so a line priced at
                // the average leaves the average unchanged.
                qtetotal += qte;
                valeurtotal += newpas * qte;

                // Stock falling to 0 or below clears the value, so it does not carry into later
                // averages.
                if (qtetotal <= 0)
                {
                    valeurtotal = 0;
                }

                // NewPA is the computed price and OldPA the price read from the line;
                // SendModification compares the two.
                Infos returne = new Infos(newpas, paht, no, type, qte, no_mvtdetc, isfacturation, isCloture, coef_pa, ps, politiqueprixcession, pcf, datevaleur, dateValeurOrigin, sousType, coef_pa_taxe);
                detmodif.Add(returne);
                return returne;
            }

            return null;
        }

        /// <summary>
        /// Retries deferred outflows in their original order after stock has grown. It stops at the
        /// first one that still does not fit, so a later, smaller outflow cannot jump ahead.
        /// Absorbed lines leave detenplus and reach detmodif through _DefMiseJour. The paliv comes
        /// from the triggering row, the date from dateValeur, and each line keeps its own value
        /// date as origin.
        /// </summary>
        void _TraiementDetEnplus(ContexteMetier ContexteMetier, List<Infos> detenplus, List<Infos> detmodif, ref int qtetotal, ref decimal valeurtotal, ref decimal dernierpa, long no_mvtdetc, bool isfacturation, bool IsCloture, decimal coef_pa, SaisiePrix ps, PolitiquePrixCession politiqueprixcession, decimal pcf, DateTime dateValeur, TypeUniversalMvt sousType, decimal paliv, decimal coef_pa_taxe)
        {
            if (detenplus.Count == 0)
                return;

            // Lines are removed after the loop, because changing a List during foreach throws.
            List<Infos> ToDel = new List<Infos>();

            foreach (Infos det in detenplus)
            {
                decimal newpas = 0;

                // newpas is reset for each line, so a line that does not fit leaves no price
                // behind.
                if (_DefMiseJour(ContexteMetier, detmodif, det.Qte, det.OldPA, det.No, det.Type, ref qtetotal, ref valeurtotal, ref dernierpa, ref newpas, det.No_MvtDetC, det.IsFacturation, det.IsCloture, det.CoefPa, det.Ps, det.PolitiquePrixCession, det.Pcf, dateValeur, det.DateValeur, det.SousType, paliv, det.coef_pa_taxe) == null)
                    break;


                ToDel.Add(det);
            }

            foreach (Infos det in ToDel)
            {
                detenplus.Remove(det);
            }
        }

        /// <summary>
        /// Record of one repriced line: new and old price, source type, signed quantity, linked
        /// line, and the flags SendModification uses to choose the update.
        /// </summary>
        internal class Infos
        {
            public decimal NewPA;
            public decimal OldPA;
            public long No;
            public int Type;
            public int Qte;
            public long No_MvtDetC;
            public bool IsFacturation;
            /// <summary>
            /// The constructor overwrites these defaults of 1.
            /// </summary>
            public decimal CoefPa = 1;
            public decimal coef_pa_taxe = 1;
            public SaisiePrix Ps;
            public PolitiquePrixCession PolitiquePrixCession;
            public bool IsCloture;
            public TypeUniversalMvt SousType;
            public decimal Pcf;

            /// <summary>
            /// DateValeur is the date the line was priced at; DateValeurOrigine is its own value
            /// date, used for the exercise-date test.
            /// </summary>
            public DateTime DateValeur = DateTime.MinValue;
            public DateTime DateValeurOrigine = DateTime.MinValue;

            public Infos(decimal NewPA, decimal OldPA, long No, int Type, int Qte, long no_mvtdetc, bool isfacturation, bool isCloture, decimal coef_pa, SaisiePrix ps, PolitiquePrixCession politiqueprixcession, decimal pcf, DateTime dateValeur, DateTime dateValeurOrigine, TypeUniversalMvt sousType, decimal coef_pa_taxe)
            {
                this.NewPA = NewPA;
                this.OldPA = OldPA;
                this.No = No;
                this.Type = Type;
                this.Qte = Qte;
                No_MvtDetC = no_mvtdetc;
                IsFacturation = isfacturation;
                IsCloture = isCloture;
                CoefPa = coef_pa;
                // A zero tax coefficient becomes 1, so a missing value multiplies prices by
                // nothing.
                this.coef_pa_taxe = coef_pa_taxe == 0 ? 1 : coef_pa_taxe;
                this.Ps = ps;
                PolitiquePrixCession = politiqueprixcession;
                this.Pcf = pcf;
                DateValeur = dateValeur;
                DateValeurOrigine = dateValeurOrigine;
                this.SousType = sousType;
            }
        }

        /// <summary>
        /// Runs passes until nothing changes. It uses dateref when given, else the article list;
        /// with neither, the first pass does nothing and the loop ends. Later passes happen only
        /// when reclaculTransfertFull is set.
        /// </summary>
        public static void Calcul(ContexteMetier ctx, ParametrePATemporel ParametrePATemporel, DateTime? dateref = null, List<long> noArticles = null)
        {
            // The same instance serves every pass, since it keeps no state between calls.
            MetierPATemporel _MetierPATemporel = new MetierPATemporel();

            // Count from the previous pass; starts at 0.
            int oldVal = 0;

            int cptmodif = 0;
            // Exit penalty that grows while the change count does not fall.
            int cptpenalite = 0;
            int i = 0;

            do
            {
                ctx.Logs.Info(LoadPack.StringFormat("Boucle {0}", ++i));

                if (dateref.HasValue)
                    cptmodif = _MetierPATemporel.ReCalCul(ctx, ParametrePATemporel, dateref, i);
                else if (noArticles != null)
                    cptmodif = _MetierPATemporel.ReCalCul(ctx, ParametrePATemporel, noArticles, i);

                // A pass with no changes means the prices are stable.
                if (cptmodif == 0)
                    break;

                // The penalty rises by 3 whenever the count did not fall and drops by 1 when it
                // fell. The first pass always adds 3 because oldVal starts at 0. Counts
                // 10,10,10,10,10 give 3,6,9,12,15 and stop after the fifth pass; counts 10,8,6
                // give 3,2,1.
                if (oldVal <= cptmodif)
                    cptpenalite += 3;

                else if (cptpenalite > 0)
                    cptpenalite--;

                ctx.Logs.Info(LoadPack.StringFormat("{0} modification(s) effectuée(s) (Pénalité de sortie {1})", cptmodif, cptpenalite));

                oldVal = cptmodif;

                // A threshold of 15 ends a run that keeps producing as many changes or more.
                if (cptpenalite >= 15)
                {
                    ctx.Logs.Warning(LoadPack.StringFormat("Bouclage infini détecté"));

                    break;
                }

            } while (ParametrePATemporel.reclaculTransfertFull);

            // Logged whether the loop ended by stability, by penalty, or after one pass.
            ctx.Logs.Info(LoadPack.StringFormat("Traitement des calculs du PA terminé"));
        }
    }
}
