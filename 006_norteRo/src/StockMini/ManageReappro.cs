/*
 * Works out stock replenishment for articles whose stock is below a minimum, first by moving units
 * between stores and then by ordering from suppliers. ComputeReappro runs the stages in order: it
 * collects depot codes, loads under-target articles into _ArtsNeedingReappro, ranks receiving and
 * sending stores into _ArtRPrioritaires and _ArtEPrioritaires, and deducts quantities already
 * leaving stores. It then passes what is still short to GenerateTransferts and GenerateCommandes.
 * The stages share data only through the instance dictionaries, keyed by critmod and size and then
 * by store number, so each stage relies on the earlier ones having filled them. Every option is
 * read from the ReapproArgs in Arguments, and created transfers and orders are reported through
 * the CreateTransfert and CreateCde events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepGestionSQL;
using System.Data.Common;
using TemplateObjet;
using logger;
using System.Data;
using RepCommon;
using TemplateObjet.ParamsControl;
using RepGestionBase;
using norteRo.Metier.Mouvement;
using static norteRo.Metier.Mouvement.MetierMvt;
using VirtualObjects;
using Filters;

namespace norteRo.StockMini
{
    /// <summary>
    /// One instance holds the state of a replenishment run. The progress context and connection
    /// pool are passed into each run, while the environment given to the constructor supplies user
    /// parameters and the daemon pool used for priority calculations.
    /// </summary>
    public class ManageReappro
    {
        /// <summary>
        /// Payload of CreateCde. GenerateCommandes fills CodeCommande with the entry code of a
        /// committed order and fills Collection with that order's label from GetAllLibelle.
        /// </summary>
        public class CreateCdeEventArgs
        {
            public string CodeCommande = "";
            public string Collection = "";

            public CreateCdeEventArgs(string CodeCommande, string Collection)
            {
                this.CodeCommande = CodeCommande;
                this.Collection = Collection;
            }
        }

        /// <summary>
        /// Payload of CreateTransfert. CodeTransfert is the entry code formatted by
        /// ProcedureFormatage.PCode, and Collection is the libelle read from the collection table
        /// for the movement's collection number.
        /// </summary>
        public class CreateTransfertEventArgs
        {
            public string CodeTransfert = "";
            public string Collection = "";

            public CreateTransfertEventArgs(string CodeTransfert, string Collection)
            {
                this.CodeTransfert = CodeTransfert;
                this.Collection = Collection;
            }
        }

        /// <summary>
        /// Tra limits ComputeReappro to transfers, Cde limits it to supplier orders, and Both runs
        /// transfers first and then orders for whatever receivers still need.
        /// </summary>
        public enum MethReappro : int { Tra = 0, Cde = 1, Both = 2 };

        /// <summary>
        /// Safety-stock mode. Aucun adds nothing to the minimum, Fixe adds StockSecuValue units,
        /// and Pourcentage adds StockSecuValue percent of the minimum, rounded up. For example, a
        /// minimum of 7 at 20% gives a reserve of ceil(1.4) = 2.
        /// </summary>
        public enum StockSecu : int { Aucun = 0, Fixe = 1, Pourcentage = 2 };

        #region Evenements

        /// <summary>
        /// Handlers receive this instance as Source, so they can read Transferts, Commandes or Tag.
        /// </summary>
        public delegate void CreateCdeEventHandler(ManageReappro Source, CreateCdeEventArgs Args);
        public delegate void CreateTransfertEventHandler(ManageReappro Source, CreateTransfertEventArgs Args);
        /// <summary>
        /// Raised once for each order saved by GenerateCommandes, and only after the commit has
        /// succeeded.
        /// </summary>
        public event CreateCdeEventHandler CreateCde;
        /// <summary>
        /// Raised once for each entry code that the transfer import created, and only when at least
        /// one handler is attached.
        /// </summary>
        public event CreateTransfertEventHandler CreateTransfert;

        #endregion

        #region Declaration

        private const int _LignesBlocInstructions = 10;
        private string NomReappro = LoadResources.LoadPack.Translate("Réappro.\nsur stocks d'alerte");
        private RepGestionBase.RepEnvironment _Environment;

        /// <summary>
        /// Read by every query builder and every quantity rule in this class. Set it through
        /// Arguments before calling ComputeReappro.
        /// </summary>
        private ReapproArgs _Args = new ReapproArgs();

        /// <summary>
        /// Articles a réapprovisionner, classés par critmod et taille, et par magasin 
        /// </summary>
        private Dictionary<ArticleKey, Dictionary<string, StockArticle>> _ArtsNeedingReappro = new Dictionary<ArticleKey, Dictionary<string, StockArticle>>();
        /// <summary>
        /// Articles des magasins supplyers classés par critmod et taille, et par magasin
        /// </summary>
        private Dictionary<ArticleKey, Dictionary<string, StockArticle>> _ArtsSupplyingReappro = new Dictionary<ArticleKey, Dictionary<string, StockArticle>>();

        /// <summary>
        /// Articles en tous genres...
        /// </summary>
        private Dictionary<string, StockArticle> _Articles = new Dictionary<string, StockArticle>();

        /// <summary>
        /// Dictionnaire utilisé par le process de réappro
        /// </summary>
        private Dictionary<ArticleKey, Dictionary<string, StockArticle>> _ArtRPrioritaires = new Dictionary<ArticleKey, Dictionary<string, StockArticle>>();

        /// <summary>
        /// Dictionnaire utilisé par le process de réappro
        /// </summary>
        private Dictionary<ArticleKey, Dictionary<string, StockArticle>> _ArtEPrioritaires = new Dictionary<ArticleKey, Dictionary<string, StockArticle>>();

        /// <summary>
        /// Critmods des articles à réapprovisionner
        /// </summary>
        private List<string> _No_Critmods = new List<string>();

        /// <summary>
        /// Dictionary<KeyNoMarque, ListeFournisseurs>
        /// </summary>
        private Dictionary<string, List<string>> _MarqFourns = new Dictionary<string, List<string>>();

        /// <summary>
        /// Articles déjà en commande ou en transfert
        /// Dictionary<NoArticle, QteRestantAReceptionner>
        /// </summary>
        private Dictionary<string, int> _ArtsAlreadySupplying = new Dictionary<string, int>();

        /// <summary>
        /// Holds the values of magasin.code_depot gathered by CheckDepots. In AutoPrio and
        /// SavedPrio modes, PrepareArtToReappro compares store numbers against this list, so depot
        /// stores are not made receivers.
        /// </summary>
        List<string> _MagasinsExcluPrio = new List<string>();

        #endregion

        /// <summary>
        /// Exposes the ReapproArgs object itself. Changes made to it after a run has started are
        /// seen by the later stages of that run.
        /// </summary>
        public ReapproArgs Arguments
        {
            get { return _Args; }
            set { _Args = value; }
        }


        /// <summary>
        /// Détermine si on a trouvé des articles à réapprovisionner
        /// </summary>
        public bool ReapproNeeded
        {
            // True once LoadArticles has kept at least one row. LoadArticles clears the dictionary
            // when it starts reading, so this value reflects the last load.
            get { return _ArtsNeedingReappro.Count > 0; }
        }
        /// <summary>
        /// Rebuilt by each LoadArticles read, with one false entry for every article number kept
        /// for replenishment.
        /// </summary>
        private Dictionary<string, bool> _NoArtsNeedingReappro;
        
        /// <summary>
        /// Set to true by GenerateTransferts only when there is at least one transfer line to
        /// import.
        /// </summary>
        bool _Transferts = false;
        /// <summary>
        /// Set to true by GenerateCommandes once an order has passed the franco check and been
        /// saved.
        /// </summary>
        bool _Commandes = false;

        public bool Transferts
        {
            get { return _Transferts; }
        }

        public bool Commandes
        {
            get { return _Commandes; }
        }

        #region Objet pour lier les évenements entre les 2 threads (sender et listener)
        public object Tag = null;
        #endregion

        /// <summary>
        /// Cache handed to every StockArticle built by LoadArticles and LoadArticlesReappro.
        /// LoadArticles replaces it on each read, so LoadArticlesReappro must run after
        /// LoadArticles on the same instance.
        /// </summary>
        private Dictionary<string, DonneeArt> _DicArticle;

        /// <summary>
        /// Only the environment is stored. The pool and progress objects come in through the
        /// ContexteReplicateur passed to ComputeReappro.
        /// </summary>
        public ManageReappro(RepGestionBase.RepEnvironment Environment)
        {
            _Environment = Environment;
        }

        /// <summary>
        /// SQL expression for sales mode, with {0} replaced by a date. It gives non-negative stock
        /// plus the units sold from that date up to yesterday, and is never below 0. It becomes the
        /// a_mini column, so the target equals what was on hand plus what has since sold. When no
        /// sale matches, SUM is NULL, the addition is NULL, and GREATEST returns 0.
        /// </summary>
        static string rechercheVente="GREATEST(GREATEST(a.stock, 0) + (SELECT SUM(d.qt_vte) FROM detvte AS d WHERE date_vte >= '{0}' AND date_vte < now()::date AND d.no_article = a.no_article), 0)";

        /// <summary>
        /// Builds the shared SELECT and FROM/JOIN text without a WHERE clause. GetQuery and
        /// GetQueryArtReappro append their own conditions, and ComputeReappro passes this text to
        /// the user filter. The readers look columns up by their aliases (a_stock, a_cde, a_mini,
        /// a_asmvt and so on), so renaming an alias here breaks them.
        /// </summary>
        public static string GetBaseQuery(IParamsValues UserParams, ReapproArgs Args)
        {
            StringBuilder sqlSelect = new StringBuilder();
            sqlSelect.Append("SELECT a.no_article AS a_no_article, a.no_libtaille AS a_no_libtaille, a.no_critmod AS a_no_critmod, ");
            // Stock minus qrev, never below 0. For example, stock 5 with qrev 8 reads as 0.
            sqlSelect.Append("a.no_magasin AS a_no_magasin, GREATEST(a.stock - a.qrev, 0) AS a_stock, ");
            // Args may be null. A null Args takes the normal branch both here and in the movement
            // test below.
            if (Args != null && Args.Vente) {
                // si c'est une recherche sur vente, pas de commande
                sqlSelect.Append("0 AS a_cde, ");
                // In sales mode the sales expression becomes a_mini and a_cde is 0, so nothing is
                // deducted as already ordered.
                sqlSelect.AppendFormat(rechercheVente, RepCommon.StringSQL.FormatSQLDate(Args.DateVte));
            } else {
                // Quantity already on the way, cde + qcip + qtrarep. LoadArticles stores it as
                // QteAlreadyOrdered only when it is positive.
                sqlSelect.Append("(a.cde + a.qcip + a.qtrarep) AS a_cde, ");
                sqlSelect.Append("a.qsm");
            }
            // Closes whichever expression the branch above appended, so both branches produce an
            // a_mini column.
            sqlSelect.Append(" AS a_mini");
            sqlSelect.Append(", mod.no_marque AS marq_no_marque, ");
            sqlSelect.Append("a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pva AS p_pv, a.pvaht AS p_pvht,  ");
            sqlSelect.Append("l.libelle AS l_libelle, l.ordre AS l_ordre, l.no_grille_taille AS l_no_grilletaille, ");
            // art_depot is the article with the same critmod and size in the store's depot.
            // LoadArticles treats the article itself, or an empty value, as having no depot.
            sqlSelect.Append("a2.no_article AS art_depot, ");

            // a_asmvt is true when any article of the same critmod in the same store has a
            // non-zero std, qlv, qrc or qvt. With MvtVenteUnique it instead tests whether total
            // qvt reaches NbVente; for example, NbVente 3 and sales of 1 and 2 give true.
            if (Args == null || !Args.MvtVenteUnique) {
                sqlSelect.Append("(SELECT (bool_or(aa.std <> 0) or bool_or(aa.qlv <> 0) or bool_or(aa.qrc <> 0) or bool_or(aa.qvt <> 0)) " +
                                 "FROM article AS aa WHERE aa.no_critmod = a.no_critmod AND aa.no_magasin = a.no_magasin) as a_asmvt ");
            } else {
                sqlSelect.AppendFormat("(SELECT sum(aa.qvt) >= {0} FROM article AS aa WHERE aa.no_critmod = a.no_critmod AND aa.no_magasin = a.no_magasin) as a_asmvt ",
                                        Args.NbVente);
            }

            // Every join is a LEFT join, so an article row is kept even when its critmod, store,
            // model or size row is missing.
            sqlSelect.Append("FROM article AS a LEFT JOIN critmod AS c ON (a.no_critmod = c.no_critmod) ");
            sqlSelect.Append("LEFT JOIN magasin AS mag ON (a.no_magasin = mag.no_magasin) ");
            // a2 is matched where the store's code_depot equals a store number, for the same
            // critmod and size.
            sqlSelect.Append("LEFT JOIN article AS a2 ON (a.no_critmod = a2.no_critmod AND a.no_libtaille = a2.no_libtaille AND a2.no_magasin = mag.code_depot) ");
            sqlSelect.Append("LEFT JOIN modele AS mod ON (mod.no_modele = c.no_modele) ");
            sqlSelect.Append("LEFT JOIN libtaille AS l ON (a.no_libtaille = l.no_libtaille) ");

            // Picks the order-1 and order-10 taxes for the model's tax group and the store's
            // country, each joined to the rate valid on today's date with quarantaine 0.
            // Placeholder {1} is today's date formatted by FormatSQLDate.
            sqlSelect.Append("LEFT JOIN taxe AS tax1 ON (mod.no_groupe_taxe = tax1.no_groupe_taxe AND mag.no_pays = tax1.no_pays AND tax1.ordre = 1) ");
            sqlSelect.Append("LEFT JOIN tauxtaxe AS tt1 ON (tt1.no_taxe = tax1.no_taxe AND ");
            sqlSelect.AppendFormat("tt1.date_debut <= '{1}' AND tt1.date_fin >= '{1}' AND tt1.no_taxe = tax1.no_taxe AND tt1.quarantaine = '{0}') ",
                0, StringSQL.FormatSQLDate(DateTime.Now));
            sqlSelect.Append("LEFT JOIN taxe AS tax2 ON (mod.no_groupe_taxe = tax2.no_groupe_taxe AND mag.no_pays = tax2.no_pays AND tax2.ordre = 10) ");
            sqlSelect.Append("LEFT JOIN tauxtaxe AS tt2 ON (tt2.no_taxe = tax2.no_taxe AND ");
            sqlSelect.AppendFormat("tt2.date_debut <= '{1}' AND tt2.date_fin >= '{1}' AND tt2.no_taxe = tax2.no_taxe AND tt2.quarantaine = '{0}') ",
                0, StringSQL.FormatSQLDate(DateTime.Now));

            return sqlSelect.ToString();
        }

        /// <summary>
        /// Adds the WHERE clause for the under-target scan used by LoadArticles. stockMini is the
        /// SQL text compared with stock: a.qsm by default, the sales expression in sales mode, or a
        /// forced literal number. condition is the user filter's SQL.
        /// </summary>
        public string GetQuery(string condition)
        {
            StringBuilder sqlSelect = new StringBuilder();
            sqlSelect.Append(GetBaseQuery(_Environment.UserParams, _Args));

            string stockMini = "a.qsm";
            if (_Args.Vente) {
                stockMini = string.Format(rechercheVente, RepCommon.StringSQL.FormatSQLDate(_Args.DateVte));
            } else if (!_Args.LissageStockMini && (_Args.ForcedStockMini > 0 ||
                (_Args.ForcedStockMini >= 0 && _Args.ForcedStockMiniRecepteur > 0)) || _Args.LissageStockMini && stockMini == "0") {
                // Reached without smoothing when ForcedStockMini > 0, or when it is at least 0 and
                // ForcedStockMiniRecepteur > 0. A positive receiver value wins: forced values 4
                // and 6 give the literal 6, which the SQL applies to every store. LoadArticles
                // later applies 6 only to active receiving stores.
                if (_Args.ForcedStockMiniRecepteur > 0) {
                    stockMini = _Args.ForcedStockMiniRecepteur.ToString();
                } else
                    stockMini = _Args.ForcedStockMini.ToString();
            }
            // réapprovisionnement normal
            sqlSelect.Append("WHERE ");
            // In smoothing and sales modes every row passes this part of the clause, and only the
            // qsm and user filters below can narrow the result.
            if (_Args.Lissage || _Args.Vente) {
                sqlSelect.AppendFormat("true ");
            } else {
                switch (_Args.StockSecuType) {
                    // Stock must be strictly below the minimum, with negative stock counted as 0.
                    // Stock 3 against a.qsm 5 qualifies; 5 against 5 does not.
                    case StockSecu.Aucun:
                        if (_Args.Lissage || _Args.Vente)
                            sqlSelect.AppendFormat("true ");
                        else
                            sqlSelect.AppendFormat("GREATEST(a.stock, 0) < {0} ", stockMini);

                        break;
                    case StockSecu.Fixe:
                        // Stock must be below the minimum plus StockSecuValue. A minimum of 5 with
                        // a value of 2 selects stock of 6 or less.
                        sqlSelect.AppendFormat("(GREATEST(a.stock, 0) < {0} + {1} )", stockMini, _Args.StockSecuValue);
                        break;
                    case StockSecu.Pourcentage:
                        // Stock must be below the minimum raised by the percentage and rounded up,
                        // which matches the ceil used for QteReserve in LoadArticles. A minimum of
                        // 5 at 30% gives ceil(6.5) = 7, so stock 6 qualifies.
                        sqlSelect.AppendFormat("(GREATEST(a.stock, 0) < ceil({0} + {0} * {1} / 100.0)) ", 
                            stockMini, _Args.StockSecuValue);
                        break;
                }
            }

            // si la recherche est sur les ventes, pas besoin d'exclure les articles null ou 0
            if (!_Args.Vente) {
                // Exclusion des articles qui n'ont pas de stock mini défini
                if (!_Args.ForceStockMiniWhen0) {
                    // Rows with no stock minimum (qsm of 0 or less) are dropped unless
                    // ForceStockMiniWhen0 is set.
                    sqlSelect.Append("AND a.qsm > 0 ");
                } else if (_Args.ForceStockMiniWhen0 && _Args.ForceStockMiniInfA > 0) {
                    // With ForceStockMiniWhen0 and a positive ForceStockMiniInfA, only rows whose
                    // qsm is below that bound are kept. A bound of 3 keeps qsm 0, 1, 2 and
                    // negative values.
                    sqlSelect.AppendFormat("AND a.qsm < {0} ", _Args.ForceStockMiniInfA);
                }
            }

            // An empty condition adds nothing. Any other text is joined with AND and must be a
            // valid SQL predicate on the base query's tables.
            if (condition != "") {
                sqlSelect.Append("AND ");
                sqlSelect.Append(condition);
            }

            return sqlSelect.ToString();
        }

        /// <summary>
        /// Reads the code_depot of every store into _MagasinsExcluPrio. ComputeReappro calls it
        /// before the article loads, and PrepareArtToReappro reads the list when it ranks
        /// receivers.
        /// </summary>
        private void CheckDepots(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool)
        {
            SQLDirectReader readerDepot = new SQLDirectReader(SqlPool, "SELECT code_depot FROM magasin");
            readerDepot.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(
                delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {

                    while (SqlDataResult.DataReader.Read()) {
                        string code = SqlDataResult.DataReader.GetString(0);
                        // Skips null, empty and "0" codes and any code already listed, so each
                        // depot code appears once.
                        if (code != null && code != "0" && code != "" && !_MagasinsExcluPrio.Contains(code))
                            _MagasinsExcluPrio.Add(code);
                    }
                }
            );
            readerDepot.Execute(LoadingTraitment);
        }

        /// <summary>
        /// Chargement des articles à réapprovisionner
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="Condition"></param>
        private void LoadArticles(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string Condition)
        {
            // Turns each row from GetQuery(Condition) into a StockArticle with its target, safety
            // reserve, need and available quantity. Rows with a positive need, or every row in
            // smoothing mode, go into _ArtsNeedingReappro and _Articles.
            SQLDirectReader readerArticle = new SQLDirectReader(SqlPool, GetQuery(Condition));
            readerArticle.QueryTimeOut = 1800000;

            readerArticle.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
                // Cleared and rebuilt inside the handler, so only rows from this read count.
                // _Articles is not reset here and keeps its earlier entries.
                _ArtsNeedingReappro.Clear();
                // dictionnaire pour éviter de revérifier les doublons de transferts
                _NoArtsNeedingReappro = new Dictionary<string, bool>();
                _DicArticle = new Dictionary<string, DonneeArt>();
                while (SqlDataResult.DataReader.Read())
                {
                    // Lets the reader react to a cancellation between rows of what can be a long
                    // scan.
                    Reader.CancelCheck();

                    // The key pairs critmod and size. The same key appears once for each store,
                    // which is why the dictionaries nest the store number under it.
                    ArticleKey matchingKeyArt = new ArticleKey(SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_critmod")),
                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_libtaille")));

                    StockArticle art = new StockArticle(matchingKeyArt, SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_article")),
                        _DicArticle, SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("l_ordre")));

                    art.Stock = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_stock"));
                    art.No_Magasin = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_magasin"));
                    art.StockIdeal = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_mini"));

                    // Without smoothing, a non-negative ForcedStockMini overrides the SQL minimum.
                    // An active store in PrioritesMagasin.NoMagasinsR gets
                    // ForcedStockMiniRecepteur when that value is non-negative, and every other
                    // store gets ForcedStockMini. With forced values 2 and 5, an active receiver
                    // gets 5 and any other store gets 2. Store numbers must convert to Int64 for
                    // this lookup.
                    if (!_Args.LissageStockMini && _Args.ForcedStockMini >= 0) {
                        if (_Args.ForcedStockMiniRecepteur >= 0 && _Args.PrioritesMagasin.NoMagasinsR.ContainsKey(Convert.ToInt64(art.No_Magasin)) && _Args.PrioritesMagasin.NoMagasinsR[Convert.ToInt64(art.No_Magasin)].ActifR)
                            art.StockIdeal = _Args.ForcedStockMiniRecepteur;
                        else
                            art.StockIdeal = _Args.ForcedStockMini;
                    }
                    // Under smoothing, only a zero minimum is replaced by ForcedStockMini;
                    // non-zero minima from the query are kept.
                    if (_Args.LissageStockMini && art.StockIdeal == 0) {
                        art.StockIdeal = _Args.ForcedStockMini;
                    }
                    // StockIdealOrigin keeps the target as it was before CalculLissage or the
                    // special depot rule in PrepareArtToReappro lowers StockIdeal.
                    art.StockIdealOrigin = art.StockIdeal;

                    // Only a positive on-order total is stored, so a zero or negative a_cde is
                    // never subtracted from the need.
                    if (SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_cde")) > 0) {
                        art.QteAlreadyOrdered = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_cde"));
                    }
                    // PAHC is used later as the order amount and as the ordered purchase price; PA
                    // and PV become transfer prices.
                    art.PA = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("a_pa"));
                    art.PAHC = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("a_pa_hc"));
                    art.PV = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("p_pv"));
                    art.PVHT = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("p_pvht"));

                    art.NoMarque = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("marq_no_marque"));
                    art.No_Article_Depot = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("art_depot"));
                    // Holds a_asmvt: true when the critmod has movements, or reaches NbVente
                    // sales, in that store.
                    art.SansMouvement = SqlDataResult.DataReader.GetBoolean(SqlDataResult.DataReader.GetOrdinal("a_asmvt"));


                    // il n'y a pas de depot
                    if (art.No_Article_Depot == art.NoArticle || art.No_Article_Depot == "")
                        art.No_Article_Depot = null;

                    // calcul des qtés requises
                    switch (_Args.StockSecuType) {
                        case StockSecu.Aucun:
                            art.QteReserve = 0;
                            break;
                        case StockSecu.Fixe:
                            art.QteReserve = _Args.StockSecuValue;
                            break;
                        case StockSecu.Pourcentage:
                            // The percentage reserve rounds up. A target of 8 at 25% gives 2, and
                            // a target of 7 gives ceil(1.75) = 2.
                            art.QteReserve = Convert.ToInt32(Math.Ceiling(art.StockIdeal *
                                _Args.StockSecuValue / 100.0));
                            break;
                    }

                    // With the SansMouvement option on, only articles whose a_asmvt is true get a
                    // need; the others get 0. Need is target + reserve - stock - on order. For
                    // example, 6 + 2 - 3 - 1 = 4.
                    if (!_Args.SansMouvement || art.SansMouvement) {
                        art.QteNeeded = art.StockIdeal + art.QteReserve - art.Stock - art.QteAlreadyOrdered;
                    } else {
                        art.QteNeeded = 0;
                    }
                    // QteDispo is what the store could give beyond its target and reserve. It is
                    // negative when the store is short; for example, 3 - (6 + 2) = -5.
                    art.QteDispo = art.Stock - (art.StockIdeal + art.QteReserve);

                    // Article à réapprovisionner -> X besoins
                    if (art.QteNeeded > 0 || _Args.Lissage) {
                        AddNewArticle(art);
                        // _Articles is keyed by article number and keeps the first object stored.
                        // CalculLissage and the DepotSpecial pass look depot articles up here.
                        if (!_Articles.ContainsKey(art.NoArticle))
                            _Articles.Add(art.NoArticle, art);
                        if (!_NoArtsNeedingReappro.ContainsKey(art.NoArticle))
                            _NoArtsNeedingReappro.Add(art.NoArticle, false);
                    }
                }
            });
            readerArticle.Execute(LoadingTraitment);
        }

        /// <summary>
        /// Selects every article row, in every store, for the critmods in _No_Critmods, so
        /// PrepareArtToReappro must fill that list first. When Condition is true it adds an
        /// above-minimum test. LoadArticlesReappro passes false, so all stores of those critmods
        /// are read.
        /// </summary>
        public string GetQueryArtReappro(bool Condition)
        {
            StringBuilder sqlSelect = new StringBuilder();
            sqlSelect.Append(GetBaseQuery(_Environment.UserParams, _Args));
            sqlSelect.AppendFormat("WHERE a.no_critmod IN ({0}) ", StringSQL.GenerationIN(_No_Critmods));
            if (Condition) {
                sqlSelect.Append("AND ");
                switch (_Args.StockSecuType) {
                    case StockSecu.Aucun:
                        sqlSelect.Append("GREATEST(a.stock, 0) > a.qsm ");
                        break;
                    case StockSecu.Fixe:
                        sqlSelect.AppendFormat("(GREATEST(a.stock, 0) > a.qsm + {0}) ", _Args.StockSecuValue);
                        break;
                    case StockSecu.Pourcentage:
                        sqlSelect.AppendFormat("(GREATEST(a.stock, 0) > a.qsm * {0}) ", (_Args.StockSecuValue / 100));
                        break;
                }
            }

            return sqlSelect.ToString();
        }

        private void LoadArticlesReappro(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool)
        {
            // Loads potential senders into _ArtsSupplyingReappro using the same target and reserve
            // rules as LoadArticles. It then reloads the brand-to-supplier map that
            // GenerateCommandes uses. It passes _DicArticle, so LoadArticles must already have
            // run.
            SQLDirectReader readerArticle = new SQLDirectReader(SqlPool, GetQueryArtReappro(false));

            readerArticle.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {

                // Cleared inside the handler. If a later row has the same key and store, it
                // replaces the earlier one.
                _ArtsSupplyingReappro.Clear();

                while (SqlDataResult.DataReader.Read()) {
                    Reader.CancelCheck(); // canceltest

                    ArticleKey matchingKeyArt = new ArticleKey(SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_critmod")),
                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_libtaille")));

                    StockArticle art = new StockArticle(matchingKeyArt, SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_article")),
                       _DicArticle, SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("l_ordre")));

                    art.Stock = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_stock"));

                    // The minimum goes through a local variable here, but the forced-value and
                    // smoothing rules are the same as in LoadArticles, so senders and receivers
                    // share the same targets.
                    int stockMini = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_mini"));
                    art.No_Magasin = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_magasin"));
                    if (!_Args.LissageStockMini && _Args.ForcedStockMini >= 0) {
                        if (_Args.ForcedStockMiniRecepteur >= 0 && _Args.PrioritesMagasin.NoMagasinsR.ContainsKey(Convert.ToInt64(art.No_Magasin)) && _Args.PrioritesMagasin.NoMagasinsR[Convert.ToInt64(art.No_Magasin)].ActifR)
                            stockMini = _Args.ForcedStockMiniRecepteur;
                        else
                            stockMini = _Args.ForcedStockMini;
                    }
                    // With smoothing, a zero minimum falls back to the forced value.
                    if (_Args.LissageStockMini && stockMini == 0) {
                        stockMini = _Args.ForcedStockMini;
                    }
                    art.StockIdeal = stockMini;
                    art.StockIdealOrigin = art.StockIdeal;
                    art.PA = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("a_pa"));
                    art.PAHC = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("a_pa_hc"));
                    art.PV = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("p_pv"));
                    art.PVHT = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("p_pvht"));

                    art.NoMarque = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("marq_no_marque"));
                    art.No_Article_Depot = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("art_depot"));
                    art.SansMouvement = SqlDataResult.DataReader.GetBoolean(SqlDataResult.DataReader.GetOrdinal("a_asmvt"));

                    // calcul des qtés requises
                    switch (_Args.StockSecuType) {
                        case StockSecu.Aucun:
                            art.QteReserve = 0;
                            break;
                        case StockSecu.Fixe:
                            art.QteReserve = _Args.StockSecuValue;
                            break;
                        case StockSecu.Pourcentage:
                            art.QteReserve = Convert.ToInt32(Math.Ceiling(art.StockIdeal *
                                _Args.StockSecuValue / 100.0));
                            break;
                    }

                    // Need and availability use the LoadArticles formulas, but a_cde is not read
                    // into QteAlreadyOrdered here. QteDispo is the amount GenerateTransferts draws
                    // from a sender.
                    if (!_Args.SansMouvement || art.SansMouvement) {
                        art.QteNeeded = art.StockIdeal + art.QteReserve - art.Stock - art.QteAlreadyOrdered;
                    } else {
                        art.QteNeeded = 0;
                    }
                    art.QteDispo = art.Stock - (art.StockIdeal + art.QteReserve);

                    // Unlike LoadArticles, every row is kept whatever its need, because any store
                    // of the critmod may be able to lend stock.
                    if (_ArtsSupplyingReappro.ContainsKey(matchingKeyArt)) {
                        if (_ArtsSupplyingReappro[matchingKeyArt].ContainsKey(art.No_Magasin)) {
                            _ArtsSupplyingReappro[matchingKeyArt][art.No_Magasin] = art;

                        } else {
                            _ArtsSupplyingReappro[matchingKeyArt].Add(art.No_Magasin, art);
                        }
                    } else {
                        Dictionary<string, StockArticle> dic = new Dictionary<string, StockArticle>();
                        dic.Add(art.No_Magasin, art);
                        _ArtsSupplyingReappro.Add(matchingKeyArt, dic);
                    }

                    // Adds an article only when its number is not already present. For a store
                    // that is both short and a sender, _Articles keeps the receiver object, while
                    // _ArtsSupplyingReappro holds a separate object for the same article.
                    if (!_Articles.ContainsKey(art.NoArticle))
                        _Articles.Add(art.NoArticle, art);
                }
            });
            readerArticle.Execute(LoadingTraitment);

            // Reads every brand-to-supplier link. A brand may have several suppliers, and
            // GenerateCommandes uses the first one in the list unless ComputeReappro has narrowed
            // it.
            string sql = @"SELECT DISTINCT lfm.no_marque AS lfm_nomarq, lfm.no_fournisseur AS lfm_nofourn 
                          FROM lienfourmarque AS lfm LEFT JOIN marque AS m ON (m.no_marque = lfm.no_marque)";

            SQLDirectReader readerFournMarq = new SQLDirectReader(SqlPool, sql);
            readerFournMarq.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
                // Rebuilt on each load. DISTINCT keeps a supplier from appearing twice under the
                // same brand.
                _MarqFourns.Clear();
                while (SqlDataResult.DataReader.Read()) {
                    Reader.CancelCheck();

                    string nomarq = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("lfm_nomarq"));
                    string nofourn = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("lfm_nofourn"));

                    if (!_MarqFourns.ContainsKey(nomarq)) {
                        _MarqFourns.Add(nomarq, new List<string>());
                    }
                    _MarqFourns[nomarq].Add(nofourn);
                }
            });
            readerFournMarq.Execute(LoadingTraitment);
        }

        /// <summary>
        /// Files a receiver under its critmod/size key and then its store number, replacing an
        /// earlier entry for the same store. An empty critmod or size throws ArgumentException
        /// before anything is stored.
        /// </summary>
        internal void AddNewArticle(StockArticle Art)
        {
            if (Art.Key.NoCritmod == "") throw new ArgumentException(LoadResources.LoadPack.Translate("Le numéro de Critmod ne peut pas être nul !"), "Art.Key.NoCritmod");
            if (Art.Key.NoLibTaille == "") throw new ArgumentException(LoadResources.LoadPack.Translate("Le numéro de LibTaille ne peut pas être nul !"), "Art.Key.NoLibTaille");
            // rajoute a la list des articles à réapprovisionner
            if (_ArtsNeedingReappro.ContainsKey(Art.Key)) {
                // chaque critmod+libtaille peut être dans plusieurs magasins
                if (_ArtsNeedingReappro[Art.Key].ContainsKey(Art.No_Magasin)) {
                    _ArtsNeedingReappro[Art.Key][Art.No_Magasin] = Art;
                } else {
                    // sinon on rajoute a la liste existante de cet article
                    _ArtsNeedingReappro[Art.Key].Add(Art.No_Magasin, Art);
                }
            } else {
                Dictionary<string, StockArticle> arts = new Dictionary<string, StockArticle>();
                arts.Add(Art.No_Magasin, Art);
                _ArtsNeedingReappro.Add(Art.Key, arts);
            }

        }

        /// <summary>
        /// Runs one full replenishment. Depots are read first for exclusion, then receivers, then
        /// priorities and senders, then deductions for pending exits, and only then transfers and
        /// orders, each stage reading what the previous one filled. Nothing is created when no
        /// article is below target.
        /// </summary>
        public void ComputeReappro(ContexteReplicateur ctx)
        {
            // prépare les stats
            ProgressTraitment LoadingTraitment = ctx.ProgressTraitment;
            ISqlConnectionsPool SqlPool = ctx.Pool;
            ProgressStats Stats = LoadingTraitment.Stats;
            // Five progress steps, one for each stage; the ChangeToStep calls below use indexes 0
            // to 4 in the same order.
            Stats.ClearSteps();
            Stats.AddStep(new ProgressStep("Traitement", "", true));
            Stats.AddStep(new ProgressStep("Traitement", "", true));
            Stats.AddStep(new ProgressStep("Traitement", "", true));
            Stats.AddStep(new ProgressStep("Traitement", "", true));
            Stats.AddStep(new ProgressStep("Traitement", "", true));

            Stats.ChangeToStep(0, 3);
            Stats.CurrentNbMade++;

            // prépare le filtre
            UserFilterComponent filter = new UserFilterComponent(ctx.Daemon.SqlPool, ctx.UserParams, "");
            filter.FilterQuery(GetBaseQuery(ctx.UserParams, _Args));
            filter.XMLFilter = _Args.XMLFilter;

            // Must run before PrepareArtToReappro, which uses _MagasinsExcluPrio to keep depot
            // stores out of the receivers.
            CheckDepots(LoadingTraitment, SqlPool);

            // récupère les articles
            // 3e étape dans le status box
            LoadArticles(LoadingTraitment, SqlPool, filter.SQLFilter);

            // On a rien trouvé ducoup bah..
            if (_ArtsNeedingReappro.Count == 0) {
                // Stops early: no priorities, transfers or orders are produced, and Transferts and
                // Commandes stay false.
                return;
            }

            // pour chaque article, on cherche les critmods       
            Stats.ChangeToStep(1, 3);
            Stats.CurrentNbMade++;

            // Fills _No_Critmods, loads the senders and builds both priority dictionaries that the
            // later stages iterate.
            PrepareArtToReappro(LoadingTraitment, SqlPool);

            // vérifie les entrées et sorties existantes
            Stats.ChangeToStep(2, 3);
            // Lowers the stock and availability of senders that have outgoing movements still
            // open, so that planning starts from what is actually free.
            CheckExistingTransferts(LoadingTraitment, SqlPool);

            // on génère les transferts
            Stats.ChangeToStep(3, 3);
            if (_Args.MethodeReappro != MethReappro.Cde) {
                // Transfers need at least one receiver and at least one sender. The pooled
                // connection is returned in the finally block even if GenerateTransferts throws.
                if (_ArtRPrioritaires.Count > 0 && _ArtEPrioritaires.Count > 0) {
                    DbConnection connection = SqlPool.GetConnection(LoadingTraitment);
                    try {
                        GenerateTransferts(LoadingTraitment, connection, Stats);
                    } finally {
                        SqlPool.Delock(connection);
                    }
                }
            }

            // on génère les cdes des articles prioritaires à réapprovisionner qui n'ont pas pu l'être par le magasin supplyer
            // on n'a pas besoin de regarder si l'article 
            // n'a pas pris en charge par le magasin en question
            Stats.ChangeToStep(4, 3);

            // Looks for any receiver still short after transfers and stops at the first one found.
            // With Cde only, no transfer ran, so any short receiver leads to orders.
            bool allArtsSupplyied = true;
            // optimisation on vérifie si des articles réceptionnaires sont encore à 0
            foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> kd in _ArtRPrioritaires) {
                foreach (KeyValuePair<string, StockArticle> kdMag in kd.Value) {
                    if (kdMag.Value.QteNeeded > 0) {
                        allArtsSupplyied = false;
                        break;
                    }
                }
                if (!allArtsSupplyied)
                    break;
            }

            // Orders are generated only when some receiver is still short and the method is not
            // transfers only.
            if (!allArtsSupplyied && _Args.MethodeReappro != MethReappro.Tra) {
                // récupère les fournisseurs dont le montant de la franco n'est pas atteint
                Dictionary<string, Fournisseur> DicFournisseur = new Dictionary<string, Fournisseur>();

                // Loads every supplier and its priority, which GetHighestPrio and the Fournisseurs
                // list below need.
                _Args.PrioritesFournisseur.LoadAllFourns(LoadingTraitment, _Environment.UserParams, "", SqlPool);

                // Dictionary<NoMarque, Fournisseur>
                foreach (KeyValuePair<string, List<string>> KeyMarqFourns in _MarqFourns) {
                    // Brands with a single supplier are left as they are. For brands with several,
                    // GetHighestPrio picks one and only an active result is kept; otherwise
                    // _MarqFourns keeps the full list and its first entry is used.
                    if (KeyMarqFourns.Value.Count > 1) {
                        Fournisseur f = _Args.PrioritesFournisseur.GetHighestPrio(KeyMarqFourns.Value);
                        if (f.Actif)
                            DicFournisseur.Add(KeyMarqFourns.Key, f);
                    }
                }

                // creation d'un disctionnaire pour accueilir les données fournisseur
                Dictionary<string, Fournisseur> dicfournisseur = new Dictionary<string, Fournisseur>();
                // Maps supplier number to Fournisseur: first from the priority list, then
                // completed from the fournisseur table with each supplier's franco. Later
                // duplicates are skipped, so priority-list entries win. GenerateCommandes receives
                // this map for its franco check.
                foreach (Fournisseur fast in _Args.PrioritesFournisseur.Fournisseurs)
                {
                    if (!dicfournisseur.ContainsKey(fast.No_Fournisseur))
                    {
                        dicfournisseur.Add(fast.No_Fournisseur, fast); 
                    }
                }

                SQLDirectReader readerFourns = new SQLDirectReader(SqlPool, string.Format("SELECT no_fournisseur, franco FROM fournisseur"));
                readerFourns.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(delegate (SQLDirectReader sender, SQLReaderResult data) {
                    while (data.DataReader.Read()) {
                        Fournisseur fast = new Fournisseur(data.DataReader.GetString(0), data.DataReader.GetDecimal(1));
                        if (!dicfournisseur.ContainsKey(fast.No_Fournisseur))
                        {
                            dicfournisseur.Add(fast.No_Fournisseur, fast); 
                        }
                    }

                });

                readerFourns.Execute(LoadingTraitment);

                // on filtre selon la méthode d'approvisionnement
                foreach (KeyValuePair<string, Fournisseur> KeyMarqFourns in DicFournisseur) {
                    List<string> listefourn = new List<string>();
                    listefourn.Add(KeyMarqFourns.Value.No_Fournisseur);
                    _MarqFourns[KeyMarqFourns.Key] = listefourn;
                }

                // Args.Franco decides whether orders below a supplier's franco amount are skipped.
                GenerateCommandes(ctx, Stats, dicfournisseur, _Args.Franco);

            }
        }

        /// <summary>
        /// Turns the under-target articles into ranked receivers in _ArtRPrioritaires, and loads
        /// and ranks senders into _ArtEPrioritaires. With ForcedPrio, the store order in
        /// PrioritesMagasin decides. AutoPrio and SavedPrio instead get, for each critmod, a
        /// dot-separated list of store codes from CalculPrioReapro.
        /// </summary>
        private void PrepareArtToReappro(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool)
        {

            // Maps store code to store number. The priority strings use codes, while the article
            // dictionaries are keyed by number.
            Dictionary<string, string> dicIDMag = new Dictionary<string, string>();
            // dictionnaire de passage n°magasin --> code magasin

            List<Magasin> lMagR = new List<Magasin>(_Args.PrioritesMagasin.MagasinsR.Values);
            // Receivers are sorted with SortByPrioriteR and ordreprio counts them from 1, so under
            // ForcedPrio the first store gets OrdrePrio 1.
            lMagR.Sort(Magasin.SortByPrioriteR);

            List<Magasin> lMagE = new List<Magasin>(_Args.PrioritesMagasin.MagasinsE.Values);

            _No_Critmods.Clear();


            // Détermine l'ordre de prio entre les magasins pour les prio articles
            int ordreprio = 0;


            foreach (Magasin mag in lMagR) {
                ordreprio++;

                // Every receiving store is recorded before the inactive test, so non-forced modes
                // can still translate its code. _No_Critmods is filled only for stores that are
                // not skipped, so it stays empty if every store is skipped.
                if (!dicIDMag.ContainsKey(mag.Code_Magasin))
                    dicIDMag.Add(mag.Code_Magasin, mag.No_Magasin);

                // Under ForcedPrio, inactive receivers are skipped entirely, so their articles
                // never become receivers.
                if (!mag.ActifR && _Args.TypePriorite == (int)TypePrio.ForcedPrio)
                    continue;

                foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> KeyArtMag in _ArtsNeedingReappro) {
                    if (!_No_Critmods.Contains(KeyArtMag.Key.NoCritmod))
                        _No_Critmods.Add(KeyArtMag.Key.NoCritmod);
                    // Only ForcedPrio builds receivers here. The other modes build them after
                    // LoadArticlesReappro, from the priority strings.
                    if (_Args.TypePriorite == (int)TypePrio.ForcedPrio) {
                        foreach (KeyValuePair<string, StockArticle> KeyMagArt in KeyArtMag.Value) {
                            if (KeyMagArt.Value.No_Magasin == mag.No_Magasin) {
                                KeyMagArt.Value.OrdrePrio = ordreprio;
                                if (_ArtRPrioritaires.ContainsKey(KeyMagArt.Value.Key)) {
                                    if (!_ArtRPrioritaires[KeyMagArt.Value.Key].ContainsKey(KeyMagArt.Value.No_Magasin))
                                        _ArtRPrioritaires[KeyMagArt.Value.Key].Add(KeyMagArt.Value.No_Magasin, KeyMagArt.Value);
                                } else {
                                    Dictionary<string, StockArticle> dicds = new Dictionary<string, StockArticle>();
                                    dicds.Add(KeyMagArt.Value.No_Magasin, KeyMagArt.Value);
                                    _ArtRPrioritaires.Add(KeyMagArt.Value.Key, dicds);
                                }
                            }
                        }
                    }
                }
            }
            // Must follow the loop above, because that loop filled _No_Critmods for the query's IN
            // list.
            LoadArticlesReappro(LoadingTraitment, SqlPool);

            // Dictionary<CodeCritmod, NoMagasins>
            Dictionary<string, string> NoCodes = null;

            switch ((TypePrio)_Args.TypePriorite) {
                case TypePrio.AutoPrio:
                    // CalculPrioReapro works out the store order from the sales and movement
                    // reference dates and returns store codes for each critmod.
                    CalculPrioReapro CalculPrio = new CalculPrioReapro();
                    NoCodes = CalculPrio.Calcul(this._Environment.Daemon.SqlPool, LoadingTraitment, _No_Critmods, _Environment.UserParams,
                        _Args.DateRefVte, _Args.DateRefMvt, _Args.SansMouvement);
                    break;
                case TypePrio.ForcedPrio:
                    // force l'ordre de passage selon l'ordre de mise des magasins dans la forme

                    lMagE.Sort(Magasin.SortByPrioriteE);

                    // Senders are taken in SortByPrioriteE order. ordreprio starts at the number
                    // of receivers and goes down, so the first sender gets the highest OrdrePrio.
                    // With 3 receivers, senders get 3, 2, 1, 0, -1 and so on. Inactive senders do
                    // not use up a value.
                    foreach (Magasin mag in lMagE) {
                        if (!mag.ActifE)
                            continue;
                        foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> KeyArtMag in _ArtsSupplyingReappro) {
                            foreach (KeyValuePair<string, StockArticle> KeyMagArt in KeyArtMag.Value) {
                                if (mag.No_Magasin == KeyMagArt.Key) {
                                    KeyMagArt.Value.OrdrePrio = ordreprio;
                                    // With AppAutreMagasin and DepotSpecial, a sender that is not
                                    // an active receiver gives away everything above its reserve.
                                    // Its target becomes 0 and QteDispo is recomputed; for
                                    // example, stock 5 with reserve 1 gives 4.
                                    if (_Args.AppAutreMagasin && _Args.DepotSpecial && !mag.ActifR) {
                                        KeyMagArt.Value.StockIdeal = 0;
                                        KeyMagArt.Value.StockIdealOrigin = 0;
                                        KeyMagArt.Value.QteDispo = KeyMagArt.Value.Stock - (KeyMagArt.Value.StockIdeal + KeyMagArt.Value.QteReserve);
                                    }
                                    // A store appears once under each key; a second entry for the
                                    // same store is ignored.
                                    if (_ArtEPrioritaires.ContainsKey(KeyMagArt.Value.Key)) {
                                        if (!_ArtEPrioritaires[KeyMagArt.Value.Key].ContainsKey(KeyMagArt.Value.No_Magasin))
                                            _ArtEPrioritaires[KeyMagArt.Value.Key].Add(KeyMagArt.Value.No_Magasin, KeyMagArt.Value);
                                    } else {
                                        Dictionary<string, StockArticle> dicds = new Dictionary<string, StockArticle>();
                                        dicds.Add(KeyMagArt.Value.No_Magasin, KeyMagArt.Value);
                                        _ArtEPrioritaires.Add(KeyMagArt.Value.Key, dicds);
                                    }
                                }
                            }
                        }
                        ordreprio--;
                    }
                    break;
                // Reads store codes saved earlier for these critmods instead of recomputing them.
                case TypePrio.SavedPrio:
                    CalculPrioReapro CalculPrio2 = new CalculPrioReapro();
                    NoCodes = CalculPrio2.GetCodesReappro(this._Environment.Daemon.SqlPool, LoadingTraitment, _No_Critmods, _Environment.UserParams);
                    break;
                default:
                    // Any other TypePriorite value stops the run with an exception.
                    throw new NotImplementedException("Type de priorité non définie !");
            }

            // si méthode prio auto ou other, effectue la récup des no code MAG pour chaque critmod:
            if (_Args.TypePriorite != (int)TypePrio.ForcedPrio) {
                foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> KeyArtMag in _ArtsSupplyingReappro) {
                    if (NoCodes.ContainsKey(KeyArtMag.Key.NoCritmod)) {
                        string nocodesMag = NoCodes[KeyArtMag.Key.NoCritmod];
                        // Codes are split on '.', trimmed and stripped of leading zeros before the
                        // dicIDMag lookup, so "007" matches code "7". Codes for stores missing
                        // from PrioritesMagasin.MagasinsR are dropped.
                        if (nocodesMag != null && nocodesMag.Trim() != "") {
                            List<string> lNomag = new List<string>();
                            foreach (string NoMag in nocodesMag.Split('.')) {
                                string code = NoMag.Trim().TrimStart('0');
                                if (dicIDMag.ContainsKey(code))
                                    lNomag.Add(code);
                            }
                            // first, on regarde les articles si il sont > à la qté restant à réapprovisionner
                            int i = 0;
                            // First pass: receivers get ranks 1, 2, 3 and so on in list order. A
                            // store qualifies when it is an active receiver, is not in
                            // _MagasinsExcluPrio, and has this critmod/size in
                            // _ArtsNeedingReappro. i still goes up for stores that fail, so ranks
                            // can skip numbers.
                            foreach (string No in lNomag) {
                                string id = dicIDMag[No];
                                i++;
                                // _MagasinsExcluPrio empêche des transferts/cdes vers des stocks inter
                                if (_Args.PrioritesMagasin.MagasinsR[No].ActifR && !_MagasinsExcluPrio.Contains(id) && _ArtsNeedingReappro.ContainsKey(KeyArtMag.Key) && _ArtsNeedingReappro[KeyArtMag.Key].ContainsKey(id)) {
                                    StockArticle art = _ArtsNeedingReappro[KeyArtMag.Key][id];
                                    art.OrdrePrio = i;
                                    if (_ArtRPrioritaires.ContainsKey(art.Key)) {
                                        if (!_ArtRPrioritaires[art.Key].ContainsKey(art.No_Magasin))
                                            _ArtRPrioritaires[art.Key].Add(art.No_Magasin, art);
                                    } else {
                                        Dictionary<string, StockArticle> dicds = new Dictionary<string, StockArticle>();
                                        dicds.Add(art.No_Magasin, art);
                                        _ArtRPrioritaires.Add(art.Key, dicds);
                                    }
                                }
                            }
                            // ensuite on regarde les articles si il prêtent de l'article
                            lNomag.Reverse();
                            i++;
                            foreach (string No in lNomag) {
                                string id = dicIDMag[No];
                                i--;
                                if (_ArtsSupplyingReappro.ContainsKey(KeyArtMag.Key) && _Args.PrioritesMagasin.MagasinsE[No].ActifE && _ArtsSupplyingReappro[KeyArtMag.Key].ContainsKey(id)) {
                                    StockArticle art = _ArtsSupplyingReappro[KeyArtMag.Key][id];
                                    art.OrdrePrio = i;
                                    // Same DepotSpecial rule as in the forced branch: a sender
                                    // that is not an active receiver keeps nothing back beyond its
                                    // reserve.
                                    if (_Args.AppAutreMagasin && _Args.DepotSpecial && !_Args.PrioritesMagasin.MagasinsR[No].ActifR) {
                                        art.StockIdeal = 0;
                                        art.StockIdealOrigin = 0;
                                        art.QteDispo = art.Stock - (art.StockIdeal + art.QteReserve);
                                    }
                                    if (_ArtEPrioritaires.ContainsKey(art.Key)) {
                                        if (!_ArtEPrioritaires[art.Key].ContainsKey(art.No_Magasin))
                                            _ArtEPrioritaires[art.Key].Add(art.No_Magasin, art);
                                    } else {
                                        Dictionary<string, StockArticle> dicds = new Dictionary<string, StockArticle>();
                                        dicds.Add(art.No_Magasin, art);
                                        _ArtEPrioritaires.Add(art.Key, dicds);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deducts quantities already leaving through open movements from the matching senders'
        /// Stock and QteDispo, so those units are not planned twice. In sales mode the query is
        /// skipped, but the deduction loop still applies whatever _ArtsAlreadySupplying holds.
        /// </summary>
        private void CheckExistingTransferts(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool)
        {
            if (!_Args.Vente) {
                StringBuilder sqlSelect = new StringBuilder();
                // For each open detail of an outgoing movement (typeent Sortie, maj EnCours), sums
                // ordered minus moved minus qt_a. The total is assigned to the article with the
                // same critmod and size in the movement's linked store (no_magasinlien), and only
                // positive remainders are selected.
                sqlSelect.Append("SELECT d.no_article AS d_no_articlec, a.no_article AS d_no_articled, (SUM(d.qt_cde) - SUM(d.qt_mvtcde) - SUM(d.qt_a)) AS qte ");
                sqlSelect.Append("FROM mvtdet AS d LEFT JOIN mvtlig AS l ON (d.no_mvtlig = l.no_mvtlig) ");
                sqlSelect.Append("LEFT JOIN mvtmagasin AS mm ON (mm.no_mvtmagasin = l.no_mvtmagasin) ");
                sqlSelect.Append("LEFT JOIN article AS ad ON (ad.no_article = d.no_article) ");
                sqlSelect.Append("LEFT JOIN article AS a ON (a.no_critmod = l.no_critmod AND a.no_magasin = mm.no_magasinlien AND a.no_libtaille = ad.no_libtaille) ");
                sqlSelect.AppendFormat("WHERE  (d.qt_cde - d.qt_mvtcde - d.qt_a) > 0 AND (mm.typeent = {0} AND mm.maj = {1})", (int)TypeMvt.Sortie, (int)MajMouvement.EnCours);
                sqlSelect.Append("GROUP BY d.no_article, a.no_article");

                SQLDirectReader readerExistingCdes = new SQLDirectReader(SqlPool, sqlSelect.ToString());
                readerExistingCdes.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readerExistingCdes_DatasTraitment);
                readerExistingCdes.Execute(LoadingTraitment);
            }

            // Only senders under keys that also have receivers are adjusted, once per run. The
            // copied dictionaries still hold the same StockArticle objects, so the changes reach
            // _ArtEPrioritaires.
            foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> KeyArtMag in _ArtRPrioritaires) {

                Dictionary<string, StockArticle> dicArtR = new Dictionary<string, StockArticle>(_ArtRPrioritaires[KeyArtMag.Key]);
                Dictionary<string, StockArticle> dicArtE;
                if (_ArtEPrioritaires.ContainsKey(KeyArtMag.Key)) {
                    dicArtE = new Dictionary<string, StockArticle>(_ArtEPrioritaires[KeyArtMag.Key]);
                } else {
                    dicArtE = new Dictionary<string, StockArticle>();
                }

                foreach (KeyValuePair<string, StockArticle> KeyMagArt in dicArtE) {
                    if (_ArtsAlreadySupplying.ContainsKey(KeyMagArt.Value.NoArticle)) {
                        KeyMagArt.Value.QteDispo -= _ArtsAlreadySupplying[KeyMagArt.Value.NoArticle];
                        KeyMagArt.Value.Stock -= _ArtsAlreadySupplying[KeyMagArt.Value.NoArticle];
                    }
                }
            }
        }

        /// <summary>
        /// Adds up the outstanding quantity for each linked-store article number. Rows with a total
        /// of 0 or less, or with no article number, are ignored.
        /// </summary>
        void readerExistingCdes_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            while (SqlDataResult.DataReader.Read()) {
                Reader.CancelCheck();
                string NoArticleLiv = "";
                Int32 qte = 0;

                NoArticleLiv = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("d_no_articled"));
                SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("d_no_articlec"));
                qte = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("qte"));

                if (qte > 0 && NoArticleLiv != null) {
                    if (!_ArtsAlreadySupplying.ContainsKey(NoArticleLiv)) {
                        _ArtsAlreadySupplying.Add(NoArticleLiv, qte);
                    } else {
                        _ArtsAlreadySupplying[NoArticleLiv] += qte;
                    }
                }
            }
        }

        /// <summary>
        /// Smoothing: for each critmod/size that has both receivers and senders, pools the stock of
        /// the stores that count, divides it evenly, and caps each receiver's target at its share.
        /// The remainder is spread one unit at a time in OrdrePrio order. Depot stock is added to
        /// the pool and the depot article's target is set to 0. Dic holds the receivers and
        /// DicAutre the senders.
        /// </summary>
        private void CalculLissage(Dictionary<ArticleKey, Dictionary<string, StockArticle>> Dic, Dictionary<ArticleKey, Dictionary<string, StockArticle>> DicAutre)
        {
            // Calcul du lissage
            foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> kv in Dic)
            {

                // trouver le stock global
                if (_ArtRPrioritaires.ContainsKey(kv.Key) && _ArtEPrioritaires.ContainsKey(kv.Key)) {
                    int stock_global = 0;
                    List<string> articles_depot = new List<string>();
                    //sortie 
                    List<StockArticle> lSrtie = new List<StockArticle>();
                    int magasins_dispo = 0;
                    HashSet<string> mag_referencown = new HashSet<string>();

                    foreach (StockArticle osa in kv.Value.Values) {
                        // A row counts when its OrdrePrio is non-negative. Its depot's stock is
                        // added once per depot. The depot article must be present in _Articles, or
                        // the lookup throws.
                        if (osa.OrdrePrio >= 0 || osa.No_Article_Depot == osa.NoArticle) {
                            if (osa.No_Article_Depot != null && !articles_depot.Contains(osa.No_Article_Depot)) {
                                StockArticle adepot = _Articles[osa.No_Article_Depot];

                                stock_global += adepot.Stock;
                                articles_depot.Add(osa.No_Article_Depot);

                                adepot.StockIdeal = 0;
                                adepot.QteReserve = 0;
                                adepot.QteNeeded = adepot.StockIdeal + adepot.QteReserve - adepot.Stock - adepot.QteAlreadyOrdered;
                                adepot.QteDispo = adepot.Stock - (adepot.StockIdeal + adepot.QteReserve);
                            }
                            // Stores that are not depots add their own stock and count toward the
                            // divisor. mag_referencown records them so the sender pass does not
                            // count the same store twice.
                            if (osa.No_Article_Depot != osa.NoArticle) {
                                stock_global += osa.Stock;
                                magasins_dispo++;
                                mag_referencown.Add(osa.No_Magasin);
                            }
                        }
                        // Every receiver goes into lSrtie, counted or not, and gets a new target
                        // below.
                        lSrtie.Add(osa);

                    }

                    // Sorted by ascending OrdrePrio so the lowest ranks receive the remainder
                    // units first.
                    lSrtie.Sort(delegate (StockArticle x, StockArticle y) {
                        return x.OrdrePrio.CompareTo(y.OrdrePrio);
                    });

                    // si le dictionnaire en retour n'est pas null 
                    // ajout des articles supplyers
                    if (DicAutre.ContainsKey(kv.Key)) {
                        foreach (StockArticle osa in DicAutre[kv.Key].Values) {
                            // A sender adds its stock only if its store has not been counted yet,
                            // its OrdrePrio is at least 0, and its article is not one of the depot
                            // articles already added.
                            if (!mag_referencown.Contains(osa.No_Magasin) && osa.OrdrePrio >= 0 && !articles_depot.Contains(osa.NoArticle)) {
                                stock_global += osa.Stock;
                                mag_referencown.Add(osa.No_Magasin);
                                magasins_dispo++;
                            }
                        }
                    }

                    int moyenne = 0;
                    int reste_de_div = 0;
                    // Calcul de la moyenne
                    if (magasins_dispo != 0) {
                        moyenne = stock_global / magasins_dispo;
                        reste_de_div = stock_global % magasins_dispo;
                    }

                    foreach (StockArticle osa in lSrtie) {
                        if (!_Args.SansMouvement || osa.SansMouvement) {
                            if (osa.OrdrePrio >= 0 && osa.No_Article_Depot != osa.NoArticle) {
                                // Each ranked receiver that is not a depot takes one remainder
                                // unit while any are left, in sort order.
                                int reste = 0;
                                if (reste_de_div > 0) {
                                    reste = 1;
                                    reste_de_div--;
                                }
                                if (osa.StockIdeal > moyenne + reste) // sauf si le stock mini est inférieur a la moyenne
                                    osa.StockIdeal = moyenne + reste;
                                // The safety reserve is dropped under smoothing. Need and
                                // availability are then recomputed from the capped target; for
                                // example, a share of 3 with stock 1 and nothing on order gives a
                                // need of 2.
                                osa.QteReserve = 0;
                                osa.QteNeeded = osa.StockIdeal + osa.QteReserve - osa.Stock - osa.QteAlreadyOrdered;
                                osa.QteDispo = osa.Stock - (osa.StockIdeal + osa.QteReserve);
                            } else {
                                // Rows that are unranked or are depots get target 0, so none of
                                // their stock is kept back.
                                osa.StockIdeal = 0;
                                osa.QteReserve = 0;
                                osa.QteNeeded = osa.StockIdeal + osa.QteReserve - osa.Stock - osa.QteAlreadyOrdered;
                                osa.QteDispo = osa.Stock - (osa.StockIdeal + osa.QteReserve);
                            }
                        } else {
                            // With the SansMouvement option, receivers whose a_asmvt is false also
                            // get target 0, and their need and availability are recomputed from
                            // it.
                            osa.StockIdeal = 0;
                            osa.QteReserve = 0;
                            osa.QteNeeded = osa.StockIdeal + osa.QteReserve - osa.Stock - osa.QteAlreadyOrdered;
                            osa.QteDispo = osa.Stock - (osa.StockIdeal + osa.QteReserve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Méthode qui génère les transferts
        /// </summary>
        private void GenerateTransferts(ProgressTraitment LoadingTraitment, DbConnection SqlConnection, ProgressStats Stats)
        {
            #region Articles Généraux
            // For each critmod/size key, holds the consolidated store-to-store transfers that the
            // later regions turn into movement lines.
            Dictionary<ArticleKey, Dictionary<CoupleMags, Transfert>> ArticlesGeneraux = new Dictionary<ArticleKey, Dictionary<CoupleMags, Transfert>>();

            int count = 0;
            int conterprio = 0;

            // Smoothing changes targets on the shared StockArticle objects before any unit is
            // planned.
            if (_Args.Lissage)
                CalculLissage(_ArtsNeedingReappro, _ArtsSupplyingReappro);

            foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> KeyArtMag in _ArtsNeedingReappro) {
                Dictionary<CoupleMags, Transfert> Mags = new Dictionary<CoupleMags, Transfert>();
                count++;
                // Only keys that have both receivers and senders are planned; any other key gets
                // no entry in ArticlesGeneraux.
                if (_ArtRPrioritaires.ContainsKey(KeyArtMag.Key) && _ArtEPrioritaires.ContainsKey(KeyArtMag.Key)) {
                    conterprio++;
                    bool boucler = true;
                    // With DepotSpecial, short receivers first take units from their own depot
                    // article, one unit per receiver per sweep. Sweeps repeat while any receiver
                    // took a unit, so needs are served round-robin. The depot's Stock is tested
                    // and reduced by one for each unit.
                    if (_Args.DepotSpecial) {
                        while (boucler) {
                            boucler = false;
                            foreach (KeyValuePair<string, StockArticle> KeyMagArt in _ArtRPrioritaires[KeyArtMag.Key]) {
                                if (KeyMagArt.Value.QteNeeded > 0 && KeyMagArt.Value.No_Article_Depot != null) {
                                    if (_Articles.ContainsKey(KeyMagArt.Value.No_Article_Depot)) {
                                        StockArticle ArticleDepot = _Articles[KeyMagArt.Value.No_Article_Depot];
                                        if (ArticleDepot.Stock > 0) {
                                            boucler = true;
                                            Transfert t = new Transfert();
                                            t.Art_Dest = KeyMagArt.Value;
                                            t.Art_Exp = ArticleDepot;
                                            t.Qte = 1;
                                            KeyMagArt.Value.QteNeeded -= t.Qte;
                                            KeyMagArt.Value.QteDispo += t.Qte;
                                            ArticleDepot.QteDispo -= t.Qte;
                                            ArticleDepot.QteNeeded += t.Qte;
                                            ArticleDepot.Stock -= t.Qte;
                                            CoupleMags cm = new CoupleMags(ArticleDepot.No_Magasin, KeyMagArt.Value.No_Magasin);
                                            if (Mags.ContainsKey(cm)) {
                                                Mags[cm].Qte += t.Qte;
                                            } else {
                                                Mags.Add(cm, t);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Main pass: a receiver whose need is larger than its reserve takes one unit
                    // per sender per sweep from senders in other stores that have QteDispo > 0. It
                    // stops when need minus reserve reaches 0 or no sender can give. A need of 5
                    // with a reserve of 2 stops after 3 units.
                    foreach (KeyValuePair<string, StockArticle> KeyMagArt in _ArtRPrioritaires[KeyArtMag.Key]) {
                        if (KeyMagArt.Value.QteNeeded > 0) {
                            if ((KeyMagArt.Value.QteNeeded - KeyMagArt.Value.QteReserve) > 0) {

                                bool alldone = false;
                                do {
                                    boucler = false;
                                    foreach (KeyValuePair<string, StockArticle> KeyMagArtE in _ArtEPrioritaires[KeyArtMag.Key]) {
                                        // si le stock dispo de l'article exped (e) > 0 et que l'art recept (r) n'a pas pu s'approv avec une méthode inter
                                        if (KeyMagArtE.Value.QteDispo > 0 && KeyMagArt.Value.No_Magasin != KeyMagArtE.Value.No_Magasin) {
                                            boucler = true;
                                            CoupleMags cm = new CoupleMags(KeyMagArtE.Value.No_Magasin, KeyMagArt.Value.No_Magasin);
                                            Transfert t = new Transfert();
                                            if (!Mags.ContainsKey(cm)) {
                                                t.Art_Dest = KeyMagArt.Value;
                                                t.Art_Exp = KeyMagArtE.Value;
                                                t.Qte = 1;
                                                Mags.Add(cm, t);
                                            } else {
                                                Mags[cm].Qte++;
                                            }
                                            UpdateStockArticle(KeyMagArtE.Value, KeyMagArt.Value, 1);
                                            if (KeyMagArt.Value.QteNeeded - KeyMagArt.Value.QteReserve <= 0) {
                                                alldone = true;
                                                boucler = false;
                                                break;
                                            }
                                        }
                                    }
                                } while (boucler);

                                // If free stock ran out first, a second set of sweeps lets senders
                                // use their own reserve (QteDispo + QteReserve > 0), still
                                // stopping when need minus reserve reaches 0.
                                if (!alldone) {
                                    do {
                                        boucler = false;
                                        // si il on a pas fini ce travail, on regarde si il a une capacité de transfert de stock de sécu
                                        foreach (KeyValuePair<string, StockArticle> KeyMagArtE in _ArtEPrioritaires[KeyArtMag.Key]) {
                                            // si le stock dispo de l'article exped (e) > 0 et que l'art recept (r) n'a pas pu s'approv avec une méthode inter
                                            if (KeyMagArtE.Value.QteDispo + KeyMagArtE.Value.QteReserve > 0 && KeyMagArt.Value.No_Magasin != KeyMagArtE.Value.No_Magasin) {
                                                boucler = true;
                                                CoupleMags cm = new CoupleMags(KeyMagArtE.Value.No_Magasin, KeyMagArt.Value.No_Magasin);
                                                Transfert t = new Transfert();
                                                if (!Mags.ContainsKey(cm)) {
                                                    t.Art_Dest = KeyMagArt.Value;
                                                    t.Art_Exp = KeyMagArtE.Value;
                                                    t.Qte = 1;
                                                    Mags.Add(cm, t);
                                                } else {
                                                    Mags[cm].Qte++;
                                                }
                                                UpdateStockArticle(KeyMagArtE.Value, KeyMagArt.Value, 1);
                                                if (KeyMagArt.Value.QteNeeded - KeyMagArt.Value.QteReserve <= 0) {
                                                    alldone = true;
                                                    boucler = false;
                                                    break;
                                                }
                                            }
                                        }
                                    } while (boucler);
                                }
                            }
                        }
                    }
                    // reservation de sécurité
                    if (_Args.StockSecuType != StockSecu.Aucun) {
                        foreach (KeyValuePair<string, StockArticle> KeyMagArt in _ArtRPrioritaires[KeyArtMag.Key]) {
                            bool alldone = false;
                            if (KeyMagArt.Value.QteNeeded > 0) {
                                do {
                                    boucler = false;
                                    foreach (KeyValuePair<string, StockArticle> KeyMagArtE in _ArtEPrioritaires[KeyArtMag.Key]) {
                                        // si le stock dispo de l'article exped (e) > 0 et que l'art recept (r) n'a pas pu s'approv avec une méthode inter
                                        if (KeyMagArtE.Value.QteDispo > 0 && KeyMagArt.Value.No_Magasin != KeyMagArtE.Value.No_Magasin) {
                                            boucler = true;
                                            CoupleMags cm = new CoupleMags(KeyMagArtE.Value.No_Magasin, KeyMagArt.Value.No_Magasin);
                                            Transfert t = new Transfert();
                                            if (!Mags.ContainsKey(cm)) {
                                                t.Art_Dest = KeyMagArt.Value;
                                                t.Art_Exp = KeyMagArtE.Value;
                                                t.Qte = 1;
                                                Mags.Add(cm, t);
                                            } else {
                                                Mags[cm].Qte++;
                                            }
                                            UpdateStockArticle(KeyMagArtE.Value, KeyMagArt.Value, 1);
                                            if (KeyMagArt.Value.QteNeeded <= 0) {
                                                alldone = true;
                                                boucler = false;
                                                break;
                                            }
                                        }
                                    }
                                } while (boucler);

                                if (!alldone) {
                                    do {
                                        boucler = false;
                                        // si il on a pas fini ce travail, on regarde si il a une capacité de transfert de stock de sécu
                                        foreach (KeyValuePair<string, StockArticle> KeyMagArtE in _ArtEPrioritaires[KeyArtMag.Key]) {
                                            // The reserve sweep stops scanning senders at the
                                            // first one whose OrdrePrio is not above the
                                            // receiver's, so reserves are taken only from senders
                                            // ahead of it in that order.
                                            if (KeyMagArtE.Value.OrdrePrio <= KeyMagArt.Value.OrdrePrio) {
                                                break;
                                            }
                                            // si le stock dispo de l'article exped (e) > 0 et que l'art recept (r) n'a pas pu s'approv avec une méthode inter
                                            if (KeyMagArtE.Value.QteDispo + KeyMagArtE.Value.QteReserve > 0 && KeyMagArt.Value.No_Magasin != KeyMagArtE.Value.No_Magasin) {
                                                boucler = true;
                                                CoupleMags cm = new CoupleMags(KeyMagArtE.Value.No_Magasin, KeyMagArt.Value.No_Magasin);
                                                Transfert t = new Transfert();
                                                if (!Mags.ContainsKey(cm)) {
                                                    t.Art_Dest = KeyMagArt.Value;
                                                    t.Art_Exp = KeyMagArtE.Value;
                                                    t.Qte = 1;
                                                    Mags.Add(cm, t);
                                                } else {
                                                    Mags[cm].Qte++;
                                                }
                                                UpdateStockArticle(KeyMagArtE.Value, KeyMagArt.Value, 1);
                                                if (KeyMagArt.Value.QteNeeded <= 0) {
                                                    boucler = false;
                                                    break;
                                                }
                                            }
                                        }
                                    } while (boucler);
                                }
                            }
                        }
                    }
                    // Regroups the unit moves into totals per sending store (QteNeededNoMag, keyed
                    // by NoMagE) and per receiving store (QteExpNoMag, keyed by NoMagR). Mags is
                    // then cleared and refilled with consolidated transfers.
                    Dictionary<string, QteMag> QteNeededNoMag = new Dictionary<string, QteMag>();
                    Dictionary<string, QteMag> QteExpNoMag = new Dictionary<string, QteMag>();

                    foreach (KeyValuePair<CoupleMags, Transfert> kt in Mags) {
                        if (QteNeededNoMag.ContainsKey(kt.Key.NoMagE)) {
                            QteNeededNoMag[kt.Key.NoMagE].Qte += kt.Value.Qte;
                        } else {
                            QteNeededNoMag.Add(kt.Key.NoMagE, new QteMag(kt.Key.NoMagE, kt.Value.Qte));
                        }
                        if (QteExpNoMag.ContainsKey(kt.Key.NoMagR)) {
                            QteExpNoMag[kt.Key.NoMagR].Qte += kt.Value.Qte;
                        } else {
                            QteExpNoMag.Add(kt.Key.NoMagR, new QteMag(kt.Key.NoMagR, kt.Value.Qte));
                        }
                    }
                    Mags.Clear();
                    List<QteMag> QtesNeedGlG = new List<QteMag>(QteNeededNoMag.Values);
                    List<QteMag> QtesExpGlG = new List<QteMag>(QteExpNoMag.Values);
                    //trie par QteMagqte
                    QtesNeedGlG.Sort();
                    QtesExpGlG.Sort();

                    // Each receiver's total, largest first, is matched to the first sender in
                    // _ArtEPrioritaires whose remaining total is exactly equal, giving a single
                    // transfer. id records whether any planned sender is in _ArtEPrioritaires.
                    foreach (QteMag expart in QtesExpGlG) {
                        int ExpRestant = expart.Qte;
                        StockArticle sa = _ArtRPrioritaires[KeyArtMag.Key][expart.No_Mag];
                        bool work = false;
                        bool id = false;
                        foreach (KeyValuePair<string, StockArticle> ks in _ArtEPrioritaires[KeyArtMag.Key]) {
                            if (QteNeededNoMag.ContainsKey(ks.Value.No_Magasin)) {
                                id = true;
                                QteMag SupplyMagasin = QteNeededNoMag[ks.Value.No_Magasin];
                                // si les qté conviennent on fait sortir celle ci
                                if (SupplyMagasin.Qte == ExpRestant) {
                                    Transfert td = new Transfert();
                                    td.Qte = ExpRestant;
                                    td.Art_Dest = sa;
                                    td.Art_Exp = _ArtsSupplyingReappro[new ArticleKey(sa.Key.NoCritmod, sa.Key.NoLibTaille)][SupplyMagasin.No_Mag];
                                    SupplyMagasin.Qte -= td.Qte;
                                    // A match in the receiver's own store creates no line but
                                    // still counts as done.
                                    if (SupplyMagasin.No_Mag != sa.No_Magasin)
                                        Mags.Add(new CoupleMags(SupplyMagasin.No_Mag, sa.No_Magasin), td);
                                    work = true;
                                    break;
                                }
                            }
                        }
                        // When no planned sender belongs to _ArtEPrioritaires, an exact match is
                        // looked for among all totals. Failing that, the receiver's total is split
                        // across senders, largest first, each giving at most its remaining total.
                        // A receiver total of 5 with senders at 4 and 3 gives 4, then 1.
                        if (!id && !work) {
                            foreach (QteMag More in QtesNeedGlG) {
                                if (More.Qte == ExpRestant) {
                                    Transfert td = new Transfert();
                                    td.Qte = ExpRestant;
                                    td.Art_Dest = sa;
                                    td.Art_Exp = _ArtsSupplyingReappro[new ArticleKey(sa.Key.NoCritmod, sa.Key.NoLibTaille)][More.No_Mag];
                                    More.Qte -= td.Qte;
                                    if (More.No_Mag != sa.No_Magasin)
                                        Mags.Add(new CoupleMags(More.No_Mag, sa.No_Magasin), td);
                                    work = true;
                                    break;
                                }
                            }
                            // sinon on la défragment dans les magasins, en commençant par celui ou il y a le plus de stock
                            if (!work) {
                                foreach (QteMag More in QtesNeedGlG) {
                                    Transfert td = new Transfert();
                                    td.Art_Dest = sa;
                                    td.Art_Exp = _ArtsSupplyingReappro[new ArticleKey(sa.Key.NoCritmod, sa.Key.NoLibTaille)][More.No_Mag];
                                    if (ExpRestant >= More.Qte) {
                                        td.Qte = More.Qte;
                                    } else {
                                        td.Qte = ExpRestant;
                                    }
                                    if (More.No_Mag != sa.No_Magasin)
                                        Mags.Add(new CoupleMags(More.No_Mag, sa.No_Magasin), td);
                                    More.Qte -= td.Qte;
                                    ExpRestant -= td.Qte;
                                    // ou alors, on a défragmenté l'article, la boucle ne sert plus à rien..
                                    if (ExpRestant == 0) {
                                        work = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Still unmatched: the split is repeated using only senders under this key
                        // in _ArtEPrioritaires, with their objects as the source.
                        if (!work) {
                            foreach (QteMag More in QtesNeedGlG) {
                                if (_ArtEPrioritaires.ContainsKey(KeyArtMag.Key) && _ArtEPrioritaires[KeyArtMag.Key].ContainsKey(More.No_Mag)) {
                                    StockArticle sa2 = _ArtEPrioritaires[KeyArtMag.Key][More.No_Mag];
                                    Transfert td = new Transfert();
                                    td.Art_Dest = sa;
                                    td.Art_Exp = sa2;
                                    if (ExpRestant >= More.Qte) {
                                        td.Qte = More.Qte;
                                    } else {
                                        td.Qte = ExpRestant;
                                    }
                                    More.Qte -= td.Qte;
                                    if (More.No_Mag != sa.No_Magasin)
                                        Mags.Add(new CoupleMags(More.No_Mag, sa.No_Magasin), td);
                                    ExpRestant -= td.Qte;
                                    // ou alors, on a défragmenté l'article, la boucle ne sert plus à rien..
                                    if (ExpRestant <= 0) {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Stores the consolidated transfers for this key. The detail region below
                    // turns them into lines.
                    ArticlesGeneraux.Add(KeyArtMag.Key, Mags);
                }
            }

            #endregion

            #region Detail Des Tailles

            // Dictionnaire qui contiendra toutes les infos de détail pour la génération de l'entête
            _lTransfert Transferts = new _lTransfert();
            // Définition de l'entête et des détails
            foreach (KeyValuePair<ArticleKey, Dictionary<CoupleMags, Transfert>> KeyArtMag in ArticlesGeneraux) {
                // Turns each consolidated transfer into a size detail and groups the details by
                // critmod, sending store and receiving store. CritMagsIndex is a struct, so two
                // indexes with equal strings find the same line. Transfers with a quantity of 0
                // are dropped.
                foreach (KeyValuePair<CoupleMags, Transfert> KeyTransf in KeyArtMag.Value) {
                    _lLigneTransfert ltransf = new _lLigneTransfert();
                    StockArticle expart = KeyTransf.Value.Art_Exp;
                    StockArticle darart = KeyTransf.Value.Art_Dest;
                    if (KeyTransf.Value.Qte > 0) {
                        // The detail is keyed by the sender's size order. Another detail with the
                        // same order on the same line has its quantity added by
                        // _lLigneTransfert.Add.
                        _lDetailTransfert ld = new _lDetailTransfert(expart.OrdreTaille, KeyTransf.Value.Qte);

                        ld.No_Taille = KeyArtMag.Key.NoLibTaille;
                        ld.PAD = expart.PA;
                        // PAD and PVD come from the sending article, PAC and PVC from the
                        // receiving one.
                        ld.PAC = darart.PA;
                        ld.PaModif = ld.PAD; //PA Transfert = PA de la source
                        ld.PVD = expart.PV;
                        ld.PVC = darart.PV;

                        CritMagsIndex index = new CritMagsIndex(KeyArtMag.Key.NoCritmod, KeyTransf.Value.Art_Exp.No_Magasin, KeyTransf.Value.Art_Dest.No_Magasin);

                        if (!Transferts.Lignes.ContainsKey(index)) {
                            ltransf.Add(ld);
                            Transferts.Lignes.Add(index, ltransf);
                        } else {
                            Transferts.Lignes[index].Add(ld);
                        }
                    }


                }
            }
            #endregion

            #region Creation Mouvements

            // Nothing to import: _Transferts stays false and no event is raised.
            if (Transferts.Lignes.Count == 0)
                return;

            _Transferts = true;

            // Progress step 3 is resized to the number of lines to import.
            Stats.ChangeToStep(3, Transferts.Lignes.Count);


            DateTime Now = System.DateTime.Now.Date;


            // Dictionary<string, MetierMvt.LigneTra> pour le passage des lignes à TransfertImportation
            Dictionary<string, LigneTra> LignesTraDic = new Dictionary<string, LigneTra>();

            // Dictionary<string, MetierMvt> TransfertImportation correspondant à un numéro de transfert prédéfini (exemple: "7-1-2")
            Dictionary<string, MetierMvt> MetiersMvtDic = new Dictionary<string, MetierMvt>();

            foreach (KeyValuePair<CritMagsIndex, _lLigneTransfert> KeyIndexTransf in Transferts.Lignes) {
                LigneTra ligneTra = new LigneTra();
                ligneTra.No_Collection = _Environment.UserParams.LocalComportement.NoCollectionDefaut;
                ligneTra.DateTra = Now;
                ligneTra.No_CritMod = Convert.ToInt64(KeyIndexTransf.Key.No_Critmod);
                ligneTra.No_MagasinE = Convert.ToInt64(KeyIndexTransf.Key.No_MagE);
                ligneTra.No_MagasinR = Convert.ToInt64(KeyIndexTransf.Key.No_MagR);

                // The key "critmod-sender-receiver" names each line. Transferts.Lignes has one
                // entry per index, so these keys are unique.
                string Hashcode = string.Format("{0}-{1}-{2}", KeyIndexTransf.Key.No_Critmod, KeyIndexTransf.Key.No_MagE,
                    KeyIndexTransf.Key.No_MagR);

                // One CTailles per size detail, holding the size order, quantity and size number;
                // sizes are keyed by No_Taille.
                foreach (_lDetailTransfert ltt in KeyIndexTransf.Value.Tailles.Values) {

                    LigneTra.CTailles LineTaille = new LigneTra.CTailles(ltt.Ordre);

                    LineTaille.Qte = ltt.Qte_D;
                    LineTaille.No_LibTaille = Convert.ToInt64(ltt.No_Taille);
                    ligneTra.Tailles.Add(ltt.No_Taille, LineTaille);
                }

                // now voila pour l'ordre de stockage des transferts
                LignesTraDic.Add(Hashcode, ligneTra);
            }

            // A new context wraps the caller's connection. The notifications below read the
            // created movements from MetiersMvtDic after ImportationTransfert returns.
            ContexteReplicateur ctx = new ContexteReplicateur(LoadingTraitment, _Environment, SqlConnection);
            MetierMvt.ImportationTransfert(ctx, LignesTraDic, MetiersMvtDic,
                string.Format("Transferts pour réappro. du {0}", DateTime.Now), 1, _Args.TypeUniversalMvt, MetierMvt.PolitiqueDeSaisie.Aucune, null, null, _Args.ClotureAuto, true, null, null);

            #region Notifications
            // Collection labels are queried once per collection number and cached in Col. One
            // CreateTransfert event is raised for each entry code from GetListCodeEnt.
            if (CreateTransfert != null) {
                if (MetiersMvtDic.Count > 0) {
                    Dictionary<long, string> Col = new Dictionary<long, string>();
                    List<long> TransfertsCreated = new List<long>();
                    foreach (MetierMvt met in MetiersMvtDic.Values) {
                        foreach (long Ent in met.GetListCodeEnt()) {
                            if (!Col.ContainsKey(met.GetMvtEntNoCollection())) {
                                Col.Add(met.GetMvtEntNoCollection(), ctx.SQLReader(string.Format("SELECT libelle FROM collection WHERE no_collection = {0}", met.GetMvtEntNoCollection())).ToString());
                            }
                            CreateTransfert(this, new CreateTransfertEventArgs(RepCommon.ProcedureFormatage.PCode(_Environment.UserParams, null, Ent), string.Format("{0}", Col[met.GetMvtEntNoCollection()])));

                        }
                    }
                }
            }
            #endregion

            #endregion

        }
        /// <summary>
        /// Moves qte from sender to receiver in QteDispo and QteNeeded only; Stock is not changed.
        /// For example, a receiver with need 3 and a sender with QteDispo 2 become 2 and 1 after
        /// one unit.
        /// </summary>
        private void UpdateStockArticle(StockArticle ArticleE, StockArticle ArticleR, int qte)
        {
            ArticleR.QteDispo += qte;
            ArticleR.QteNeeded -= qte;
            ArticleE.QteDispo -= qte;
            ArticleE.QteNeeded += qte;
        }

        /// <summary>
        /// Leaves in ContextReturnData the first two string columns of the last row read, or null
        /// when there is no row.
        /// </summary>
        void readInfosEntTrans_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Reader.ContextReturnData = null;
            while (SqlDataResult.DataReader.Read()) {
                Reader.CancelCheck();
                Reader.ContextReturnData = new string[] { SqlDataResult.DataReader.GetString(0), SqlDataResult.DataReader.GetString(1) };
            }
        }

        /// <summary>
        /// Passation des cdes
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="Stats"></param>
        /// <param name="DicFournisseur"></param>
        /// <param name="Franco"></param>
        private void GenerateCommandes(ContexteReplicateur ctx, ProgressStats Stats, Dictionary<string, Fournisseur> DicFournisseur, bool Franco)
        {


            // Groups every receiver still short into one order per store and supplier, with the
            // key "store-supplier" and the first supplier in _MarqFourns for the article's brand.
            // The order amount is the sum of quantity times PAHC. A brand missing from _MarqFourns
            // throws UEG_Exception before anything is saved.
            Dictionary<string, MetierEntrer> dicCommande = new Dictionary<string, MetierEntrer>();
            Dictionary<string, decimal> dicCommandeMontant = new Dictionary<string, decimal>();

            // Dictionary<NoMagFourn, Article>
            Dictionary<string, List<KeyValuePair<string, StockArticle>>> dicCommandeIsEcommerce = new Dictionary<string, List<KeyValuePair<string, StockArticle>>>();
            List<MetierEntrer> commandesCreees = new List<MetierEntrer>();

            foreach (KeyValuePair<ArticleKey, Dictionary<string, StockArticle>> KeyArticleMag in _ArtRPrioritaires) {
                foreach (KeyValuePair<string, StockArticle> KeyMagArt in KeyArticleMag.Value) {
                    if (KeyMagArt.Value.QteNeeded > 0) {
                        // on vérifie tout d'abord si il existe un fournisseur dans _MarqFourns

                        // bien que descendu, si ce marque n'a pas de fournisseur, on jète


                        if (!_MarqFourns.ContainsKey(KeyMagArt.Value.NoMarque)) throw new UEG_Exception(150995054, new object[] { LoadResources.LoadPack.Translate("Une des marques traitées n'a pas de fournisseur") });


                        // critère à remplir pour que les cdes soient supérieure max
                        string key = string.Format("{0}-{1}", KeyMagArt.Value.No_Magasin, _MarqFourns[KeyMagArt.Value.NoMarque][0]);

                        // on vérifie si il Existe dans la transaction
                        if (!dicCommande.ContainsKey(key)) {
                            // A new order entry is created the first time a key is seen, with its
                            // store and supplier set. Later articles with that key only add to its
                            // amount and its article list.
                            MetierEntrer ddc = MetierEntrer.CreateCommand(ctx);
                            ddc.AddEntete(Convert.ToInt64(KeyMagArt.Value.No_Magasin));
                            ddc.SetAllNoFournisseur(Convert.ToInt64(_MarqFourns[KeyMagArt.Value.NoMarque][0]));
                            dicCommande.Add(key, ddc);
                            // For example, 4 units at a PAHC of 12.50 and 2 at 8.00 give an amount
                            // of 66.00.
                            dicCommandeMontant.Add(key, KeyMagArt.Value.QteNeeded * KeyMagArt.Value.PAHC);
                            dicCommandeIsEcommerce.Add(key, new List<KeyValuePair<string, StockArticle>>());
                        } else {
                            dicCommandeMontant[key] += KeyMagArt.Value.QteNeeded * KeyMagArt.Value.PAHC;
                        }
                        dicCommandeIsEcommerce[key].Add(KeyMagArt);
                    }
                }
            }
            Stats.ChangeToStep(4, dicCommande.Count);
            // Registers a handler on the transaction's EvCloture that closes every order in
            // commandesCreees when ClotureAuto is set. The list is captured by reference, so it
            // includes orders added after this line.
            ctx.Transaction(true).EvCloture += delegate (object sender, ContexteMetier.ContextEventCommitArgs e) {
                if (Arguments.ClotureAuto) {
                    // cloture si le paramètre est à true
                    foreach (MetierEntrer EntImport in commandesCreees) {
                        EntImport.Cloture(ctx, false, false);
                    }
                }
            };
            try {
                foreach (MetierEntrer de in dicCommande.Values) {
                    // Rebuilds the "store-supplier" key from the entry. It must format exactly
                    // like key above, or the dictionary lookups throw.
                    string oneCodeFromEnt = string.Format("{0}-{1}", de.GetOneNoMagasin(), de.GetAllNoFournisseur());
                    // chek qu'on peut couper coté montant
                    if (Franco) {
                        if (DicFournisseur.ContainsKey(de.GetAllNoFournisseur().ToString()) && DicFournisseur[de.GetAllNoFournisseur().ToString()].Franco > 0
                            && dicCommandeMontant[oneCodeFromEnt] <  DicFournisseur[de.GetAllNoFournisseur().ToString()].Franco)
                            continue;
                    }
                    // on ajout quelques informations aux entetes de commande sauvegardés depuis le processus de réapprovisionnement
                    de.SetAllLibelle(string.Format("Commandes pour réappro. du {0}", DateTime.Now));
                    de.SetAllFlagType(TypeCde.CdeReappro);
                    de.SetAllDateEnt(System.DateTime.Now);
                    de.SetAllNoCollection(Convert.ToInt64(ctx.UserParams.LocalComportement.CollectionDefaut));
                    Stats.CurrentNbMade++;
                    // pour chaque magasin, fournisseur
                    // tries par critmods
                    List<KeyValuePair<string, StockArticle>> khj = dicCommandeIsEcommerce[oneCodeFromEnt];
                    // Sorting by critmod lets one order line collect all sizes of a critmod. Each
                    // change of critmod saves the current line before the next one starts.
                    khj.Sort(delegate (KeyValuePair<string, StockArticle> x, KeyValuePair<string, StockArticle> y) {
                        return x.Value.Key.NoCritmod.CompareTo(y.Value.Key.NoCritmod);
                    });
                    string TmpCritmod = "";
                    MetierEntrer.Ligne CurrentLigneImport = null;
                    foreach (KeyValuePair<string, StockArticle> KeyMagArt in khj) {
                        if (TmpCritmod != KeyMagArt.Value.Key.NoCritmod) {
                            if (TmpCritmod != "") {
                                de.Sauvegarde(ctx, true);
                            }
                            TmpCritmod = KeyMagArt.Value.Key.NoCritmod;
                            // The first line returned by AddLigne receives the size details and
                            // the expected delivery date from DatePrevLivraison.
                            CurrentLigneImport = de.AddLigne(ctx, null, Convert.ToInt64(KeyMagArt.Value.Key.NoCritmod))[0];
                            CurrentLigneImport.DatePrev = _Args.DatePrevLivraison.Date;
                        }
                        MetierEntrer.Detail Det = CurrentLigneImport.AddDetail(ctx, Convert.ToInt64(KeyMagArt.Value.NoArticle));
                        // The ordered quantity is the need left after transfers; PA and PCF both
                        // take PAHC.
                        Det.Qte = KeyMagArt.Value.QteNeeded;
                        Det.PA = KeyMagArt.Value.PAHC;
                        Det.SetPV(KeyMagArt.Value.PV, KeyMagArt.Value.PVHT);
                        Det.PCF = KeyMagArt.Value.PAHC;
                    }
                    // sauvegarde la dernière ligne de commande
                    if (TmpCritmod != "") {
                        de.Sauvegarde(ctx, true);
                    }

                    _Commandes = true;
                    commandesCreees.Add(de);

                }
                // The commit happens only after every order is saved. CreateCde events follow it,
                // and any exception rolls back all orders and is rethrown wrapped in an exception
                // with the message RollBack.
                ctx.Commit();
                if (CreateCde != null) {
                    foreach (MetierEntrer EntImport in commandesCreees) {
                        CreateCde(this, new CreateCdeEventArgs(EntImport.GetOneCodeEnt().ToString(), EntImport.GetAllLibelle()));
                    }
                }
            } catch (Exception ex) {
                ctx.RollBack();
                throw new Exception("RollBack", ex);
            }
        }

        /// <summary>
        /// Key of a transfer line. The struct's default value equality over its three strings lets
        /// the dictionary merge details that share a critmod and store pair.
        /// </summary>
        struct CritMagsIndex
        {
            public string No_Critmod;
            public string No_MagE;
            public string No_MagR;

            public CritMagsIndex(string crit, string magE, string magR)
            {
                No_Critmod = crit;
                No_MagE = magE;
                No_MagR = magR;
            }
        }

        /// <summary>
        /// Contient le détail d'un transfert avant de le passer aux entêtes
        /// </summary>
        class _lTransfert
        {
            /// <summary>
            /// Lines keyed by critmod and store pair; Add merges a detail into an existing line or
            /// starts a new one.
            /// </summary>
            public Dictionary<CritMagsIndex, _lLigneTransfert> Lignes = new Dictionary<CritMagsIndex, _lLigneTransfert>();

            public void Add(CritMagsIndex Index, _lDetailTransfert Detail)
            {
                if (Lignes.ContainsKey(Index)) {
                    Lignes[Index].Add(Detail);
                } else {
                    _lLigneTransfert ltt = new _lLigneTransfert();
                    ltt.Add(Detail);
                    Lignes.Add(Index, ltt);
                }

            }
        }

        class _lLigneTransfert
        {
            /// <summary>
            /// Size details of one line, keyed by size order. Adding a second detail with the same
            /// order adds its quantity to the first.
            /// </summary>
            public Dictionary<int, _lDetailTransfert> Tailles = new Dictionary<int, _lDetailTransfert>();

            public void Add(_lDetailTransfert DetailToAdd)
            {
                if (Tailles.ContainsKey(DetailToAdd.Ordre)) {
                    Tailles[DetailToAdd.Ordre].Add(DetailToAdd);
                } else {
                    Tailles.Add(DetailToAdd.Ordre, DetailToAdd);
                }
            }
        }

        class _lDetailTransfert
        {
            /// <summary>
            /// One size of a transfer line: quantity Qte_D plus the purchase and sale prices of the
            /// sending (D) and receiving (C) article, with PaModif as the transfer price.
            /// </summary>
            public string No_Taille;
            public readonly int Ordre;
            public int Qte_D;
            public decimal PAD;
            public decimal PAC;
            public decimal PaModif;
            public decimal PVD;
            public decimal PVC;

            public _lDetailTransfert(int Ordre, int Qte_D)
            {
                this.Ordre = Ordre;
                this.Qte_D = Qte_D;
            }

            public void Add(_lDetailTransfert OtherDetail)
            {
                // Merging details with different size orders throws, so each entry in Tailles
                // holds a single size order.
                if (Ordre != OtherDetail.Ordre) throw new ArgumentException("void Add(_lDetailTransfert OtherDetail)"); ;
                Qte_D += OtherDetail.Qte_D;
            }

        }

        class Transfert
        {
            /// <summary>
            /// A planned move of Qte units of one article from Art_Exp (sender) to Art_Dest
            /// (receiver).
            /// </summary>
            public StockArticle Art_Exp;
            public StockArticle Art_Dest;
            public int Qte;
        }

        class CoupleMags
        {
            /// <summary>
            /// Store numbers of the sender (NoMagE) and the receiver (NoMagR) of planned transfers.
            /// </summary>
            public string NoMagE = "";
            public string NoMagR = "";

            public CoupleMags(string NoMagE, string NoMagR) { this.NoMagE = NoMagE; this.NoMagR = NoMagR; }
        }


        class QteMag : IComparable<QteMag>
        {
            public int Qte = 0;
            /// <summary>
            /// Compares the other instance with this one, so List.Sort orders by descending Qte;
            /// for example, 2, 5, 3 sorts to 5, 3, 2.
            /// </summary>
            public int CompareTo(QteMag x)
            {
                return x.Qte.CompareTo(Qte);
            }

            public string No_Mag = "";

            public QteMag(string nomag, int qte) { No_Mag = nomag; Qte = qte; }
        }

    }
}
