/*
 * Moves stock movements and stock levels between this database and an outside source, and gives
 * per-size access to the quantities and prices of a movement line. ImportationMouvements pulls
 * movements one at a time with a tag cursor and imports any unknown barcode's model before saving;
 * SauveReception writes a movement into a MetierEntrer as headers, lines and per-size details
 * inside one transaction. ExportMouvements and ExportStock page outward: the first advances
 * EtatServeur.TagMouvement, the second a (second of t_lastmodif, no_article) cursor held by
 * GetStock. SetStock turns incoming stock figures into a single correction reception, committed
 * only if at least one figure differs. The Detail class reads and writes the detail row and, for
 * prices, the related article row.
 */
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Data;
using System.ComponentModel;
using TemplateObjet;
using ralrifen_Systeme;

using static ralrifen_Systeme.MetaCentral;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Point d'entrée de la calleVan
    /// </summary>
    public partial class MetierEntrer : CMetier, IOptionOArondi
    {
        public partial class Mouvement
        {
            /// <summary>
            /// Kinds of movement header; the Description attributes hold their French labels.
            /// SauveReception switches on it to pick the header flag and to decide whether prices
            /// are copied onto the details. Aucun is the first member, so it is the default value.
            /// </summary>
            public enum TypeConvertion
            {
                Aucun,
                [Description("Commande de saison")]
                CdeSaison,
                [Description("Commande de réassort")]
                CdeReassort,
                [Description("Réception")]
                Reception,
                [Description("Réception sur commande")]
                CdeReception,
                [Description("Retour fournisseur")]
                Retournisseur,
                [Description("Correction de stock sur inventaire")]
                AI,
                [Description("Correction de stock")]
                Ajustement,
                [Description("Changent de prix")]
                ChangePrix,
                [Description("Correction de stock sur transfert")]
                AjustementTransfert,
                [Description("Commande partiel")]
                CdePartiel,

            }
            /// <summary>
            /// One per-size row of an exchanged movement, identified by barcode. Every number is
            /// nullable: in SauveReception a null keeps what AddDetail set instead of overwriting
            /// it.
            /// </summary>
            public class Detail
            {
                [Description("Gencod de l'article")]
                public string Code;
                [Description("Qantité mouvementée")]
                public int? Qte;
                [Description("Prix d'achat catalogue")]
                public Decimal? PCF;
                [Description("Prix d'achat pour ce bon")]
                public Decimal? PA;
                [Description("Prix de vente en boutique")]
                public Decimal? PV;
                [Description("Date de répcetion prévisionnel")]
                public DateTime? Date_Pre;
            }
            /// <summary>
            /// Starts as an empty list, never null on a new instance. ImportationMouvements walks
            /// it to check barcodes, and ExportMouvements uses its count to decide whether a
            /// movement is handed on.
            /// </summary>
            [Description("Liste des détails par taille du mouvement")]
            public List<Detail> Details = new List<Detail>();

            /// <summary>
            /// Writes one movement into metierentrer: sets header values, adds the header for
            /// no_magasin and saves it, then for each critmod key and each date under it adds a
            /// line and its size details, saving after every date group, and commits at the end.
            /// dicCritmod groups the details by critmod id, then by forecast date. When
            /// metierentrer is null nothing is done.
            /// </summary>
            private static void SauveReception(ContexteMetier ContexteMetier, MetierEntrer metierentrer, Dictionary<long?, Dictionary<DateTime?, List<MetierEntrer.Mouvement.Detail>>> dicCritmod, MetierEntrer.Mouvement Mouvement, long? no_fournisseur, long? no_collection, long? no_magasin, bool Meta)
            {
                if (metierentrer != null)
                {

                    // Hooked before any write, so metierentrer.Cloture runs when this transaction
                    // closes, after the whole import.
                    ContexteMetier.Transaction(true).EvCloture += (object sender, ContexteMetier.ContextEventCommitArgs e) =>
                    {
                        metierentrer.Cloture(ContexteMetier, false, false);
                    };

                    try
                    {

                        // DateMouvment.Value throws when the date is null; that exception reaches
                        // the general catch, which rolls back and rethrows.
                        metierentrer.SetAllDateEnt(Mouvement.DateMouvment.Value);
                        metierentrer.SetAllTagMeta(Mouvement.TagMeta);
                        metierentrer.SetAllTag(Mouvement.TagMvt);
                        // Type picks how the header flag is built: 0 maps TypeEntete with
                        // GetTypeCommande, 1 and 2 with GetTypeMouvement, and any other value
                        // leaves the flag as it was.
                        switch (Mouvement.Type)
                        {
                            case 0:
                                metierentrer.SetAllFlagType(MetierEntrer.Mouvement.GetTypeCommande(Mouvement.TypeEntete));
                                break;

                            case 1:

                                // This rewrites TypeEntete on the caller's Mouvement itself, so
                                // the price switch below and the caller both see Reception. Both
                                // kinds share the same price case, so price copying does not
                                // change.
                                if (Mouvement.TypeEntete == MetierEntrer.Mouvement.TypeConvertion.CdeReception)
                                {
                                    Mouvement.TypeEntete = MetierEntrer.Mouvement.TypeConvertion.Reception;
                                }
                                metierentrer.SetAllFlagType(MetierEntrer.Mouvement.GetTypeMouvement(Mouvement.TypeEntete));
                                break;
                            case 2:
                                metierentrer.SetAllFlagType(MetierEntrer.Mouvement.GetTypeMouvement(Mouvement.TypeEntete));
                                break;
                        }
                        metierentrer.SetAllNoFournisseur(no_fournisseur);
                        // no_collection.Value and no_magasin.Value below throw on null, which
                        // leads to a rollback and rethrow.
                        metierentrer.SetAllNoCollection(no_collection.Value);
                        metierentrer.SetAllTagMeta(Mouvement.TagMeta);
                        metierentrer.SetAllLibelle(Mouvement.Libelle);
                        metierentrer.AddEntete(no_magasin.Value, default);
                        ContexteMetier.Logs.Info("Importation du mouvement : {0}", Mouvement.TagMeta);
                        // The header is saved before any line exists; lines are added and saved
                        // afterwards.
                        metierentrer.Sauvegarde(ContexteMetier, false);
                        // AddLigne is called once for each (critmod, date) pair, so a critmod with
                        // two forecast dates gives two AddLigne calls.
                        foreach (var grp in dicCritmod)
                        {
                            foreach (var date in grp.Value)
                            {
                                var lst = metierentrer.AddLigne(ContexteMetier, default, grp.Key, default, true);
                                // Sizes are added only when AddLigne returns exactly one line;
                                // otherwise that date's sizes are skipped, though Sauvegarde still
                                // runs.
                                if (lst.Count == 1)
                                {

                                    // DateTime.MinValue is the key for "no forecast date"; the
                                    // line then keeps the DatePrev it got from AddLigne.
                                    if (date.Key != DateTime.MinValue)
                                    {
                                        lst[0].DatePrev = date.Key;
                                    }
                                    foreach (var taille in date.Value)
                                    {
                                        // The detail is created with quantity 1 and overwritten
                                        // only when Qte is given, so a null Qte leaves 1.
                                        var detail = lst[0].AddDetail(ContexteMetier, taille.Code, default, default, default, 1);
                                        if (taille.Qte != null)
                                        {
                                            detail.Qte = taille.Qte.Value;
                                        }
                                        // Order, reception, price-change and partial kinds copy
                                        // PCF, PA and PV unless Meta is set; Retournisseur, AI and
                                        // AjustementTransfert never copy prices; Aucun and
                                        // Ajustement reach default and always copy them.
                                        switch (Mouvement.TypeEntete)
                                        {

                                            case MetierEntrer.Mouvement.TypeConvertion.CdeSaison:
                                            case MetierEntrer.Mouvement.TypeConvertion.CdeReassort:
                                            case MetierEntrer.Mouvement.TypeConvertion.Reception:
                                            case MetierEntrer.Mouvement.TypeConvertion.CdeReception:
                                            case MetierEntrer.Mouvement.TypeConvertion.ChangePrix:
                                            case MetierEntrer.Mouvement.TypeConvertion.CdePartiel:
                                                if (Meta)
                                                {
                                                    // continue goes on to the next size of the foreach,
                                                    // so with Meta set these kinds keep the prices
                                                    // AddDetail gave them.
                                                    continue;
                                                }
                                                if (taille.PCF != null)
                                                {
                                                    detail.PCF = taille.PCF.Value;
                                                }

                                                if (taille.PA != null)
                                                {
                                                    detail.PA = taille.PA.Value;
                                                }
                                                if (taille.PV != null)
                                                {
                                                    detail.PV = taille.PV.Value;
                                                }
                                                break;
                                            case MetierEntrer.Mouvement.TypeConvertion.Retournisseur:
                                                break;
                                            case MetierEntrer.Mouvement.TypeConvertion.AI:
                                                break;
                                            case MetierEntrer.Mouvement.TypeConvertion.AjustementTransfert:
                                                break;
                                            default:
                                                //Forcer les allfields
                                                if (taille.PCF != null)
                                                {
                                                    detail.PCF = taille.PCF.Value;
                                                }

                                                if (taille.PA != null)
                                                {
                                                    detail.PA = taille.PA.Value;
                                                }
                                                if (taille.PV != null)
                                                {
                                                    detail.PV = taille.PV.Value;
                                                }
                                                break;
                                        }

                                    }

                                }
                                // Saved once per date group, inside the loops, not once at the
                                // end.
                                metierentrer.Sauvegarde(ContexteMetier, true);
                            }


                        }
                        // Commit only after every group. A CancelException rolls back and returns
                        // without rethrowing; any other exception rolls back and propagates.
                        ContexteMetier.Commit();
                    }
                    catch (CancelException ce)
                    {
                        ContexteMetier.RollBack();
                    }
                    catch
                    {
                        ContexteMetier.RollBack();
                        throw;
                    }
                }
                return;
            }

            /// <summary>
            /// Requires at least one configured store. Asks action for the movement following the
            /// current tag, makes sure each barcode is known (importing its models through
            /// GetModele if not), saves it through ImportationMouvement, then advances the tag from
            /// the movement's Keytlr. Stops only when action returns null.
            /// </summary>
            public static void ImportationMouvements(ContexteMetier ContexteMetier, EtatServeur EtatServeur, Func<string, Mouvement> action, Func<string, List<MetierModele.Modele>> GetModele)
            {
                if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                {
                    throw new ArgumentException("Aucun magasin de paramétré");
                }
                ContexteMetier.Logs.Info($"Importation des mouvements");
                // The starting cursor comes from MaxTagMouvement for this licence.
                var tagmouvement = MetaCentral.MaxTagMouvement(ContexteMetier, EtatServeur.ServeurLicenceID);

                var bon = null as Mouvement;

                do
                {

                    bon = action(tagmouvement);
                    if (bon != null)
                    {
                        foreach (var detail in bon.Details)
                        {
                            // The barcode is trimmed, its leading zeros removed and quotes doubled
                            // for the SQL literal; for example "00123 " is looked up as "123". A
                            // null result is taken as an unknown code.
                            var cm = ContexteMetier.SQLReader(string.Format("SELECT no_critmod FROM code LEFT JOIN critcode USING(no_code) WHERE code = '{0}' and type = 1", detail.Code.Trim().TrimStart('0').Replace("'", "''")));
                            if (cm == null)
                            {
                                ContexteMetier.Logs.Warning("Impossible de trouver le code barres : {0}", detail.Code);
                                // When GetModele returns null, nothing is imported and the
                                // movement is still passed to ImportationMouvement.
                                var mdls = GetModele.Invoke(detail.Code);
                                if (mdls != null)
                                {
                                    MetierModele.Modele.Importation(ContexteMetier, mdls, EtatServeur);
                                }
                            }
                        }
                        // Meta is false here, so the price rules of SauveReception apply in full.
                        ImportationMouvement(ContexteMetier, bon, false);
                        // The cursor moves on after every movement; action has to return null at
                        // some point, or the loop never ends.
                        tagmouvement = MetaCentral.GetTagKeyTlr(bon.Keytlr, EtatServeur.ServeurLicenceID);
                    }
                } while (bon != null);
            }

            /// <summary>
            /// Requires at least one configured store. Reads movements after
            /// EtatServeur.TagMouvement through GetMouvement and hands action those that have
            /// details or whose TagAnnulation exists. The cursor advances on every movement read,
            /// skipped ones included, so an empty movement is not read again. The cursor lives on
            /// EtatServeur, so it stays on that object between calls.
            /// </summary>
            public static void ExportMouvements(ContexteMetier ContexteMetier, EtatServeur EtatServeur, Action<Mouvement> action)
            {
                if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                {
                    throw new ArgumentException("Aucun magasin de paramétré");
                }
                ContexteMetier.Logs.Info($"Exportation des mouvements");


                var bon = null as Mouvement;

                do
                {

                    bon = GetMouvement(ContexteMetier, EtatServeur.MetaComportement, EtatServeur.TagMouvement, EtatServeur.ServeurLicenceID);
                    if (bon != null)
                    {
                        // A movement with no details is still exported when it carries an existing
                        // cancellation tag.
                        if (bon.Details.Count > 0 || ralrifen_Systeme.MetaCentral.TagExiste(bon.TagAnnulation))
                        {
                            ContexteMetier.Logs.Info("Exportation du mouvement " + bon.TagMeta);
                            action(bon);
                        }
                        EtatServeur.TagMouvement = MetaCentral.GetTagKeyTlr(bon.Keytlr, MetaCentral.GetLicenceID(ContexteMetier));
                    }
                } while (bon != null);
            }
        }


        #region Stock infini

        /// <summary>
        /// A batch of stock figures per barcode and store code, with the moment the export ran.
        /// GetStock and ExportStock build it, and SetStock applies it.
        /// </summary>
        [Description("Description du stock de stock")]
        public class RefStocks
        {
            [Description("Information sur un stock")]
            public class InfStock
            {
                [Description("Date de modification")]
                public DateTime? DateModif;
                [Description("Code Barre (gencod)")]
                public string Code;
                [Description("Stock")]
                public int Stock;
                [Description("Code du magasin")]
                public int CodeMagasin;
            }
            /// <summary>
            /// SetStock corrects an article only when its last local change, moved two minutes
            /// earlier, is before this moment.
            /// </summary>
            [Description("Date de référence d'exécution")]
            public DateTime RefDateExecute;
            [Description("Informations du stock")]
            public List<InfStock> InfStocks = new List<InfStock>();
            /// <summary>
            /// Pages through changed article stock with GetStock, which moves DateRef and
            /// no_Article forward by ref, and hands each non-empty batch to action until GetStock
            /// returns null. DateRef is a value parameter, so the advanced cursor stays local and
            /// the caller's date is unchanged.
            /// </summary>
            public static void ExportStock(ContexteMetier ContexteMetier, EtatServeur EtatServeur, DateTime DateRef, Action<RefStocks> action)
            {
                if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                {
                    throw new ArgumentException("Aucun magasin de paramétré");
                }
                var no_Article = null as long?;
                // Taken once before the first page, so every batch of one run carries the same
                // RefDateExecute.
                var dt = DateTime.UtcNow;
                ContexteMetier.Logs.Info($"Contrôle du stock");

                var ref_stocks = null as RefStocks;

                do
                {

                    ref_stocks = GetStock(ContexteMetier, EtatServeur.MetaComportement, ref DateRef, ref no_Article);
                    if (ref_stocks != null && ref_stocks.InfStocks.Count > 0)
                    {
                        ref_stocks.RefDateExecute = dt;
                        ContexteMetier.Logs.Info("Exportation de stock :  " + ref_stocks.InfStocks.Count.ToString());
                        action(ref_stocks);
                    }
                } while (ref_stocks != null);
            }
            /// <summary>
            /// Keyset paging: takes rows whose t_lastmodif, cut to the second, equals DateRef with
            /// no_article above the cursor, or falls in a later second, ordered by that second then
            /// no_article, at most 10000 rows. Only barcodes of type 1, configured stores and
            /// brands with a non-empty tagmeta are read. With the cursor (10:00:05, 42), the next
            /// page starts with rows of 10:00:05 whose no_article is above 42, then rows from
            /// 10:00:06. With a null no_Article, every row of the DateRef second is included. An
            /// empty page returns null and leaves both cursors as they were.
            /// </summary>
            public static RefStocks GetStock(ContexteMetier ContexteMetier, MetaComportement metacomportement, ref DateTime DateRef, ref long? no_Article)
            {

                // Ref parameters cannot be captured by the lambda, so the reader works on locals
                // that are copied back after the query.
                var no_article = no_Article;
                var dateRef = DateRef;
                var rs = new RefStocks();


                ContexteMetier.SQLReader($"SELECT code, code_magasin, a.stock, a.t_lastmodif, a.no_article FROM article as a LEFT JOIN magasin USING(no_magasin) LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) LEFT JOIN marque as ma USING(no_marque) LEFT JOIN critcode as cc ON(cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille) LEFT JOIN code as c USING(no_code) WHERE c.type = 1 and code_magasin in({StringSQL.GenerationIN(metacomportement.Magasins)}) and COALESCE(ma.tagmeta, '') != '' and ((date_trunc('seconds', a.t_lastmodif) = '{StringSQL.FormatSQLDateTime(dateRef)}' {(no_article == null ? "" : "and a.no_article > " + no_article?.ToString())}) or date_trunc('seconds', a.t_lastmodif) > '{StringSQL.FormatSQLDateTime(dateRef)}')  ORDER BY date_trunc('seconds', a.t_lastmodif), a.no_article  LIMIT 10000", data =>
                {
                    var si = new InfStock();
                    var ite = 0;
                    // ite follows the SELECT column order; changing one means changing the other.
                    si.Code = data.DataReader.GetString(ite++).Trim();
                    si.CodeMagasin = data.DataReader.GetInt32(ite++);
                    si.Stock = data.DataReader.GetInt32(ite++);
                    si.DateModif = data.DataReader.GetDateTime(ite++);
                    // The cursors advance row by row, so after the batch they point at its last
                    // row, the highest (second of t_lastmodif, no_article) read given the ORDER BY.
                    // The date cursor is cut to the second, as the filter compares seconds.
                    no_article = data.DataReader.GetInt64(ite++);
                    // For example 10:00:05.750 becomes 10:00:05.000, which the next call compares
                    // for equality at the second.
                    dateRef = si.DateModif.Value.AddTicks(-(si.DateModif.Value.Ticks % TimeSpan.TicksPerSecond));
                    rs.InfStocks.Add(si);

                });
                no_Article = no_article;
                DateRef = dateRef;
                if (rs.InfStocks.Count > 0)
                {
                    return rs;
                }
                return null;
            }
            /// <summary>
            /// Applies incoming stock figures. For each barcode and store code it reads the local
            /// stock; when the size exists, the store is found, the local change (moved two minutes
            /// earlier) is before RefDateExecute and the quantities differ, a detail for the
            /// difference is added to one reception built on first need. It commits only if that
            /// reception exists and rolls back otherwise. Any failure rolls back and is rethrown
            /// wrapped in an Exception with message "RollBack".
            /// </summary>
            public static void SetStock(ContexteMetier ContexteMetier, MetaComportement metacomportement, RefStocks RefStocks)
            {
                var me = null as MetierEntrer;
                // Runs when the transaction closes: closes the reception, then logs the code and
                // collection of every header that shares an entmulti with the headers it created.
                ContexteMetier.Transaction(true).EvCloture += (object sender, ContexteMetier.ContextEventCommitArgs e) =>
                {
                    if (me != null)
                    {
                        me.Cloture(ContexteMetier, false, false);
                    }
                    ContexteMetier.SQLReader($"SELECT DISTINCT e.code_ent, co.libelle FROM entmvt AS e LEFT JOIN collection AS co USING(no_collection) WHERE e.entmulti IN(SELECT entmulti FROM entmvt WHERE no_entmvt IN({StringSQL.GenerationIN(me.GetNoEntetes())}))", data =>
                    {
                        ContexteMetier.Logs.Info(LoadPack.StringFormat("Création  du bon de réception N° {0} de la collection {1}", ProcedureFormatage.PCode(ContexteMetier.UserParams, null, data.DataReader.GetInt64(0)), data.DataReader.GetString(1)));
                    });

                };
                try
                {
                    foreach (var cm in RefStocks.InfStocks)
                    {
                        var no_critmod = null as long?;
                        var no_libtaille = null as long?;

                        var stock = 0;
                        var tlastmodif = null as DateTime?;
                        var no_magasin = null as long?;
                        // COALESCE gives stock 0 when the store has no article row for the size.
                        // If several rows match, the callback runs for each and the last one wins;
                        // if none do, no_critmod stays null and the figure is skipped.
                        ContexteMetier.SQLReader($"SELECT COALESCE(a.stock, 0), cc.no_critmod, cc.no_libtaille, a.t_lastmodif, ma.no_magasin FROM code LEFT JOIN critcode as cc USING(no_code) LEFT JOIN magasin as ma On(code_magasin = {cm.CodeMagasin}) LEFT JOIN article as a ON(cc.no_libtaille = a.no_libtaille and cc.no_critmod = a.no_critmod and ma.no_magasin = a.no_magasin)  WHERE type = 1 and code = '{cm.Code.Trim().Replace("'", "''")}'", data =>
                        {
                            var ite = 0;
                            stock = data.DataReader.GetInt32(ite++);
                            // When no_critmod is null, the remaining columns are not read.
                            // Otherwise ite moves 1→2→3, tests t_lastmodif at 3 and the store at
                            // 4.
                            if (!data.DataReader.IsDBNull(ite))
                            {
                                no_critmod = data.DataReader.GetInt64(ite++);
                                no_libtaille = data.DataReader.GetInt64(ite++);
                                if (!data.DataReader.IsDBNull(ite++))
                                {
                                    // ite was already moved past t_lastmodif by the null test, so
                                    // ite - 1 reads that column.
                                    tlastmodif = data.DataReader.GetDateTime(ite - 1).AddMinutes(-2);
                                }
                                if (!data.DataReader.IsDBNull(ite))
                                {
                                    no_magasin = data.DataReader.GetInt64(ite);
                                }
                            }
                        });
                        if (tlastmodif == null)
                        {
                            // With no article row, the date falls back to 1900-01-01, so the date
                            // test passes and a missing article is corrected from zero.
                            tlastmodif = new DateTime(1900, 1, 1);
                        }
                        // Example: incoming 7 against local 4 gives a detail of 3, incoming 2
                        // against 5 gives -3. A local change at 10:00 becomes 09:58, so the figure
                        // is applied only if RefDateExecute is after 09:58.
                        if (no_critmod != null && tlastmodif < RefStocks.RefDateExecute && no_magasin != null && cm.Stock != stock)
                        {
                            // A single MetierEntrer holds every correction of the batch; AddEntete
                            // is called once per applied figure with its store.
                            if (me == null)
                            {
                                me = MetierEntrer.CreateReception(ContexteMetier);
                                me.SetAllLibelle("Correction de stock du méta-central");
                                me.SetAllFlagType(TypeMvt.MvtMetaCentral);
                                me.SetAllCoefPa(Decimal.One);
                                me.SetAllDateEnt(RefStocks.RefDateExecute.Date);
                            }
                            me.AddEntete(no_magasin.Value);
                            me.AddLigne(ContexteMetier, default, no_critmod, default, true);
                            // Fetches the line just added for this critmod and store; if none
                            // comes back, no detail is set but Sauvegarde still runs.
                            var lg = me.GetAddLignes(ContexteMetier, no_critmod, no_magasin.Value, default);
                            if (lg.Count > 0)
                            {
                                // The Qte setter sends the difference to Qt_Cde or Qt_Liv
                                // according to the entry type; negative differences pass through
                                // unchanged.
                                lg[0].AddDetail(ContexteMetier, default, no_libtaille, default, default, default, default).Qte = cm.Stock - stock;
                            }
                            me.Sauvegarde(ContexteMetier, true);
                        }

                    }
                    // Commits only when at least one correction was built; with none, the
                    // transaction is rolled back.
                    if (me != null)
                    {
                        ContexteMetier.Commit();
                    }
                    else
                    {
                        ContexteMetier.RollBack();
                    }
                }
                catch (Exception e)
                {
                    ContexteMetier.RollBack();
                    throw new Exception("RollBack", e);
                }

            }


        }



        #endregion 
        /// <summary>
        /// Plain holder of per-store, supplier, critmod and article values (purchase and sale
        /// prices, sold quantity); it has no behaviour.
        /// </summary>
        private class Ajustement
        {
            public long No_Magasin;
            public long No_Fournisseur;
            public long No_CritMod;
            public long No_Article;
            public Decimal Pamp;
            public Decimal PVA;
            public Int32 Qt_Vte;
            public decimal PCF;
            public decimal PVAHT;
        }

        #region MetierLigneDetail

        /// <summary>
        /// Acces au détail d'une ligne
        /// </summary>
        public partial class Detail : MetierData
        {
            /// <summary>
            /// Row of the detail table; the article row is reached through GetTable("article") and
            /// the header through Parent.Parent, which holds no_magasin.
            /// </summary>
            private TClassTable _Det;
            private MetierEntrer _MetierEntrer;
            private MetierModele.Taille taille;

            /// <summary>
            /// Acces à l'identifiant de la taille
            /// </summary>
            public long No_LibTaille
            {
                // Copies no_libtaille from the article row when the detail has none, and returns 0
                // when both are null.
                get
                {
                    //Met à jour libtaille
                    if (_Det["no_libtaille"] == null)
                    {
                        _Det["no_libtaille"] = _Det.GetTable("article")["no_libtaille"];

                    }
                    if (_Det["no_libtaille"] == null)
                    {
                        return 0;
                    }
                    return (long)_Det["no_libtaille"];
                }
            }

            //Pour l'annulation de tablette
            public void QteAnnule()
            {
                // Goes through the Qte setter, so the quantity field changed depends on the entry
                // type; qt_liv is then marked modified and both qt_lcde and qt_reliquat are set to
                // 0.
                Qte = 0;
                _Det.SetModifDonnee("qt_liv");
                _Det["qt_lcde"] = 0;
                _Det["qt_reliquat"] = 0;
            }


            /// <summary>
            /// Sum of qt_lcde and qt_reliquat, a null counting as 0; for example 3 and null give 3.
            /// </summary>
            public int MoveQte
            {
                get
                {
                    var qt = 0;
                    if (_Det["qt_lcde"] != null)
                    {
                        qt = qt + (int)_Det["qt_lcde"];
                    }
                    if (_Det["qt_reliquat"] != null)
                    {
                        qt = qt + (int)_Det["qt_reliquat"];
                    }
                    return qt;
                }
            }




            /// <summary>
            /// Acces à la quantité
            /// </summary>
            public Int32 Qte
            {
                // Order entries read Qt_Cde, every other type reads Qt_Liv.
                get
                {
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        return Qt_Cde;
                    }
                    return Qt_Liv;
                }
                set
                {
                    //Le max ici est de 6 caractères, la limite de la table qui est certainement une erreur
                    //on fait le alignment sur le controle => critcode
                    if (value > 1000000)
                    {
                        value = 1000000;
                    }
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        Qt_Cde = value;
                    }
                    else
                    {
                        Qt_Liv = value;
                    }
                }
            }

            /// <summary>
            /// s'il s'agit d'un détail de commande, retourne la quantité commandée réellement par commercial.
            /// Bug 11267
            /// </summary>
            public Int32 Qt_CdeReal
            {
                // Unlike Qt_Cde, always the raw qt_cde of an order, never the remaining quantity;
                // 0 for other types.
                get
                {
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        return (Int32)_Det["qt_cde"];
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Accés à la quantité commandée
            /// </summary>
            public Int32 Qt_Cde
            {
                // For an order in YesCreate mode without ModifFull, the result is the remaining
                // quantity max(cde − liv − ann, 0): cde 10, liv 4, ann 1 gives 5. Otherwise the
                // raw qt_cde, and 0 for non-orders.
                get
                {
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        if (MetierEntrer.GetAllFlagMaj() == OpMaj.YesCreate && !_MetierEntrer.ModifFull)
                        {
                            return Math.Max((Int32)_Det["qt_cde"] - (Int32)_Det["qt_liv"] - (Int32)_Det["qt_ann"], 0);
                        }
                        else
                        {
                            return (Int32)_Det["qt_cde"];
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                set
                {
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        // In that mode the value is the new remaining quantity: it is capped at
                        // cde − liv and stored as qt_ann = cde − liv − value, qt_cde being kept.
                        // With cde 10 and liv 4, value 5 gives ann 1 and value 8 is capped to 6,
                        // giving ann 0. When GetAllAnnulation is set, nothing is written.
                        if (MetierEntrer.GetAllFlagMaj() == OpMaj.YesCreate && !_MetierEntrer.ModifFull)
                        {
                            if (!(MetierEntrer.GetAllAnnulation()))
                            {
                                int newvalue = value;
                                if (((Int32)_Det["qt_cde"] - (Int32)_Det["qt_liv"]) < newvalue)
                                {
                                    newvalue = (Int32)_Det["qt_cde"] - (Int32)_Det["qt_liv"];
                                }
                                _Det["qt_ann"] = (Int32)_Det["qt_cde"] - (Int32)_Det["qt_liv"] - (Int32)newvalue;
                            }
                        }
                        else
                        {
                            // In every other order mode, qt_cde takes the value and qt_ann is
                            // reset to 0.
                            if (MetierEntrer.GetAllFlagMaj() == OpMaj.YesCreate && _MetierEntrer.ModifFull)
                            {
                                _Det["qt_cde"] = value;
                                _Det["qt_ann"] = 0;
                            }
                            else
                            {
                                _Det["qt_cde"] = (Int32)value;
                                _Det["qt_ann"] = 0;
                            }
                        }
                    }

                }
            }

            /// <summary>
            /// Accés à la quantité annulée
            /// </summary>
            public Int32 Qt_Ann
            {
                get
                {
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        return (Int32)_Det["qt_ann"];
                    }
                    else
                    {
                        return 0;
                    }
                }
                set
                {
                    // Writes only for order entries; for other types the value is ignored.
                    if (_MetierEntrer._TypeEntrer == TypeEntrer.Cde)
                    {
                        _Det["qt_ann"] = value;
                    }
                }
            }

            /// <summary>
            /// Accés à la quantité restant à livrer
            /// </summary>
            public Int32 Qt_Rest
            {
                // Applies to every entry type and never goes below 0: cde 5, liv 6, ann 0 gives 0.
                get { return Math.Max((Int32)_Det["qt_cde"] - (Int32)_Det["qt_liv"] - (Int32)_Det["qt_ann"], 0); }
            }

            /// <summary>
            /// Accés à la quantité gratuite
            /// </summary>
            public Int32 QteGratuite
            {
                get
                {
                    return (Int32)_Det["qtegratuite"];
                }
                internal set
                {
                    _Det["qtegratuite"] = value;
                }
            }

            /// <summary>
            /// Accés à la quantité livrée
            /// </summary>
            public Int32 Qt_Liv
            {
                get { return (Int32)_Det["qt_liv"]; }
                set
                {
                    // Ignored in YesCreate mode, so in that mode the Qte setter does nothing for
                    // non-order entries.
                    if (MetierEntrer.GetAllFlagMaj() != OpMaj.YesCreate)
                    {
                        _Det["qt_liv"] = (Int32)value;
                    }
                }
            }


            /// <summary>
            /// Copies a price field to the article row only when that row's IsPrimaryKey is false,
            /// the opposite case of the one DerPA reads.
            /// </summary>
            private void SetArticle(string Champ, decimal? value)
            {
                var tb = _Det.GetTable("article");
                if (!tb.IsPrimaryKey)
                {
                    tb[Champ] = value;
                }
            }
            /// <summary>
            /// Accés au prix d'achat HT catalogue
            /// </summary>
            public Decimal PCF
            {
                get { return (Decimal)_Det["pa_hc"]; }
                // Writes pa_hc on the detail and, through SetArticle, on the article.
                set
                {
                    _Det["pa_hc"] = value;
                    SetArticle("pa_hc", value);
                }
                // autorisé
            }


            public Decimal PA
            {
                get { return (Decimal)_Det["pa"]; }
                set { _Det["pa"] = value; SetArticle("pa", value); }
                // autorisé
            }


            public Decimal DerPA
            {
                // Old pa value of the article row when IsPrimaryKey is true, else 0.
                get
                {
                    var tb = _Det.GetTable("article");
                    if (tb.IsPrimaryKey)
                    {
                        return ((Decimal)tb.GetOldValue("pa"));
                    }
                    else
                    {
                        return Decimal.Zero;
                    }
                }
            }



            /// <summary>
            /// Accés au prix de vente TTC
            /// </summary>
            public decimal? PVTTC
            {
                get { return (decimal?)_Det["pv"]; }
                set
                {
                    _Det["pv"] = value;
                    // A null price stays null on the detail but is written as 0 to the article's
                    // pva.
                    SetArticle("pva", value == null ? (decimal)0 : value);
                }
                // autorisé
            }

            /// <summary>
            /// Accés au prix de vente HT
            /// </summary>
            public decimal? PVHT
            {
                get { return (decimal?)_Det["pvht"]; }
                set
                {
                    _Det["pvht"] = value;
                    // Unlike PVTTC, a null is passed on to the article's pvaht as is.
                    SetArticle("pvaht", value);
                }
                // autorisé
            }


            /// <summary>
            /// A store not priced without tax returns the stored PVTTC. Otherwise the taxed price
            /// is computed from PVHT with the model's tax group, the store's country and the header
            /// date, at 2 decimals; with no tax group the result is 0.
            /// </summary>
            public decimal? CalPVTTC(int Round)
            {

                if (!_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht)
                {
                    return PVTTC;
                }
                var no_taxegroupe = _MetierEntrer.MetierModele.GetModeleGroupeTaxe();
                if (no_taxegroupe == null)
                {
                    return 0;
                }
                return _MetierEntrer._DicMetierGroupeTaxe[no_taxegroupe.Value].CalculTTC(_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].no_pays, _MetierEntrer.GetAllDateEnt(), PVHT.Value, 2);

            }
            /// <summary>
            /// Mirror of CalPVTTC: a store priced without tax returns PVHT, otherwise the untaxed
            /// price is computed from PVTTC; 0 when the model has no tax group.
            /// </summary>
            public decimal? CalPVHT(int Round)
            {

                if (_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht)
                {
                    return PVHT;
                }
                var no_taxegroupe = _MetierEntrer.MetierModele.GetModeleGroupeTaxe();
                if (no_taxegroupe == null)
                {
                    return 0;
                }
                return _MetierEntrer._DicMetierGroupeTaxe[no_taxegroupe.Value].CalculHT(_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].no_pays, _MetierEntrer.GetAllDateEnt(), PVTTC.Value, 2);

            }

            /// <summary>
            /// Accés au prix de vente TTC sur le magasin
            /// </summary>
            public Decimal PV
            {
                // Reads PVHT or PVTTC according to the store's enpvht flag; a null price reads as
                // 0.
                get
                {
                    var pv = _MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht ? PVHT : PVTTC;
                    if (pv != null)
                    {
                        return pv.Value;
                    }
                    return Decimal.Zero;
                }
                // Sets only the price matching the store's mode and zeroes the other; in a store
                // with enpvht, PV = 20 gives PVHT 20 and PVTTC 0.
                set
                {
                    if (_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht)
                    {
                        PVHT = value;
                        PVTTC = 0;
                    }
                    else
                    {
                        PVHT = 0;
                        PVTTC = value;
                    }
                }
            }

            /// <summary>
            /// Takes both candidate prices but keeps only the one matching the store's mode,
            /// zeroing the other, as the PV setter does.
            /// </summary>
            public void SetPV(decimal? PVTTC, decimal? PVTHT)
            {
                if (_MetierEntrer._DicMag[(long)_Det.Parent.Parent["no_magasin"]].enpvht)
                {
                    PVHT = PVTHT;
                    this.PVTTC = 0;
                }
                else
                {
                    PVHT = 0;
                    this.PVTTC = PVTTC;
                }
            }


            public Decimal PCF2
            {
                // Unlike PCF, written to the detail only, never copied to the article.
                get { return (Decimal)_Det["pa_hc2"]; }
                set { _Det["pa_hc2"] = value; }
                // autorisé
            }

            /// <summary>
            /// Accés au prix d'achat HT sur le bon
            /// </summary>
            public Decimal PA2
            {
                // Like PCF2, this price stays on the detail and is not passed to the article.
                get { return (Decimal)_Det["pa2"]; }
                set { _Det["pa2"] = value; }
                // autorisé
            }
        }
        #endregion
    }
}
