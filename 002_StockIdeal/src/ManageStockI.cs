/*
 * Holds the stock-ideal grid of one model. It loads the model's stores and per-size article rows
 * from the database, keeps them in memory, lets callers change ideal quantities and copy them
 * between cells, then turns the changes into save instructions. LoadFromCritMod must run first: it
 * clears all state, loads the model and its sizes, and fills three indexes (by critmod, by store,
 * and by critmod/store/size key) that share the same StockArticle objects. An edit made through
 * one index is therefore seen through the others. Most public members take _Mutex, which is
 * reentrant, while AddNewArticle and GetLibTaille do not lock themselves.
 */
using System;
using System.Text;
using System.Collections.Generic;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;
using InfosReaders;
using logger;
using RepGestionSQL;
using LienSGBDM;
using LoadResources;

using MModele = norteRo.Metier.Mouvement.MetierModele;
using norteRo.StockMini;
using norteRo.Metier.Mouvement;

namespace StockIdeal
{
    /// <summary>
    /// Classe qui va gérer la liste des articles et leur stock idéal de tous les magasins, pour un modèle donné.
    /// </summary>
    public class ManageStockI : IEnumerable<KeyValuePair<string, List<StockArticle>>>
    {
        /// <summary>
        /// The model loaded by LoadFromCritMod; it is null until then, so GrilleTaille,
        /// GetLibTaille, the MakeSame methods that list critmods and Sauvegarder all need a prior
        /// load.
        /// </summary>
        private MModele _Modele;

        /// <summary>
        /// The lock only covers reading the reference; the returned model object is shared with
        /// this instance.
        /// </summary>
        public MetierModele Modele { get { lock(_Mutex)return _Modele; } }
        /// <summary>
        /// Reads _Modele without taking the lock and returns whatever GetTaillesEncours gives for
        /// the loaded model.
        /// </summary>
        public List<MModele.Taille> GrilleTaille { get { return _Modele.GetTaillesEncours(); } }
        /// <summary>
        /// Hands out what AutoObject.StaticClone returns for _Magasins, cast back to the dictionary
        /// type, rather than the field itself.
        /// </summary>
        public Dictionary<string, Magasin> MagasinsList { get { lock (_Mutex) return (Dictionary<string, Magasin>)AutoObject.StaticClone(_Magasins); } }

        /// <summary>
        /// Default currency, read once at construction and passed to the price lookup when
        /// Sauvegarder builds inserts for new rows.
        /// </summary>
        private string _MonnaieDefaut = "";

        /// <summary>
        /// Gestion de l'aspect thread de la classe 
        /// </summary>
        private readonly object _Mutex = new object();

        /// <summary>
        /// Store number to store details, filled from the store query; a store appears here even
        /// with no article row, which is why IsMagasinActif looks at _ArtsByMag instead.
        /// </summary>
        private Dictionary<string, Magasin> _Magasins = new Dictionary<string, Magasin>();


        /// <summary>
        /// Rows grouped by critmod number, in the order they were added; CopyLine and the
        /// critmod-based lookups read it.
        /// </summary>
        private Dictionary<string, List<StockArticle>> _ArtsByCrit = new Dictionary<string, List<StockArticle>>();
        /// <summary>
        /// Rows grouped by store number; its keys are exactly the stores with at least one row, and
        /// it backs the enumerator.
        /// </summary>
        private Dictionary<string, List<StockArticle>> _ArtsByMag = new Dictionary<string, List<StockArticle>>();
        /// <summary>
        /// Each row under its critmod/store/size key; Sauvegarder walks this map, and a repeated
        /// key makes Dictionary.Add in AddNewArticle throw.
        /// </summary>
        private Dictionary<CleArticle, StockArticle> _ArtsByKey = new Dictionary<CleArticle, StockArticle>();

        public ManageStockI()
        {
            // Read here rather than at each save, so a later change to the user's setting is not
            // seen by this instance.
            _MonnaieDefaut = Parametre.CurrentUser.Params.LocalComportement.MonnaieDefaut;
        }

        public void LoadFromCritMod(ContexteMetier ContexteMetier, string No_CritMod)
        {
            // The whole reload runs under the lock so a reader never sees a half-cleared or
            // half-filled set of indexes.
            lock(_Mutex)
            {
                // All four collections are emptied together so the indexes never mix rows from two
                // loads.
                _ArtsByCrit.Clear();
                _ArtsByKey.Clear();
                _ArtsByMag.Clear();
                _Magasins.Clear();

                #region SQL Magasins
                StringBuilder SQLMags = new StringBuilder();
                SQLMags.Append("SELECT m.no_magasin AS m_no_mag, m.nom AS m_nom,  m.ordermagasin AS m_ordermagasin, m.code_magasin AS m_code_mag, m.ville AS m_ville, m.t_nomsociete AS s_nom ");
                SQLMags.Append("FROM magasin AS m ");

                //filtrage en FO
                ExtractionWindow.FrontEndFilterComponent Fil = new ExtractionWindow.FrontEndFilterComponent();
                Fil.FilterQuery(SQLMags.ToString());

                // An empty SQLFilter means no WHERE clause is added and every store row is read.
                if (Fil.SQLFilter != "")
                {
                    SQLMags.Append(" WHERE ");
                    SQLMags.Append(Fil.SQLFilter);
                }
                #endregion

                // The model and its sizes are loaded before the article query and stay in _Modele
                // for GrilleTaille, the MakeSame methods and Sauvegarder.
                _Modele = MModele.LoadFromCritMod(ContexteMetier, No_CritMod);
                _Modele.GetTailles(ContexteMetier);

                #region SQL Articles
                StringBuilder SQLArts = new StringBuilder();
                SQLArts.Append("SELECT a.no_article AS a_no_article, a.no_libtaille AS a_no_libtaille, a.no_critmod AS a_no_critmod, ");
                SQLArts.Append("a.no_magasin AS a_no_magasin, a.stock AS a_stock, a.qsm AS a_mini, ");
                SQLArts.Append("a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.qvt AS a_qvt, a.pva AS p_pv, ");
                SQLArts.Append("l.libelle AS l_libelle, l.ordre AS l_ordre, l.no_grille_taille AS l_no_grilletaille ");
                SQLArts.Append("FROM article AS a ");
                SQLArts.Append("LEFT JOIN libtaille AS l ON (a.no_libtaille = l.no_libtaille) ");

                // Single quotes are doubled so the critmod number stays inside the string literal;
                // a null number becomes an empty string, so only rows with an empty critmod match.
                SQLArts.AppendFormat("WHERE a.no_critmod = '{0}' ", (No_CritMod ?? "").Replace("'", "''"));
                #endregion

                // Each query carries an EnumQuery id so the shared handler below can tell which
                // result set it is reading.
                SQLQuery[] Requetes = new SQLQuery[]{
					new SQLQuery((int)EnumQuery.r_Magasin, SQLMags.ToString()),
					new SQLQuery((int)EnumQuery.r_Articles, SQLArts.ToString())
				};

                SQLDirectReader SDR = new SQLDirectReader(ContexteMetier.Pool, Requetes);
                // The handler is called per result set and fills the indexes directly, so it has
                // to be attached before Execute.
                SDR.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler((Reader, SqlDataResult) =>
                {
                    switch (SqlDataResult.Query.UID)
                    {
                        case (int)EnumQuery.r_Magasin:
                            while (SqlDataResult.DataReader.Read())
                            {
                                // Checked on each row so a cancel request is noticed during long
                                // reads.
                                Reader.CancelCheck();

                                string NoMag = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("m_no_mag"));

                                // A store number seen twice keeps its first row; later duplicates
                                // are ignored.
                                if (!_Magasins.ContainsKey(NoMag))
                                {
                                    _Magasins.Add(NoMag, new Magasin(
                                        NoMag,
                                        SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("m_ordermagasin")),
                                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("m_code_mag")),
                                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("m_nom")),
                                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("s_nom")),
                                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("m_ville"))
                                    ));
                                }
                            }
                            break;

                        case (int)EnumQuery.r_Articles:
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();

                                // Each database row becomes one StockArticle keyed by critmod and
                                // size; its store is set separately below.
                                StockArticle Art = new StockArticle(
                                    new ArticleKey(
                                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_critmod")),
                                        SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_libtaille"))
                                    ),
                                    SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_article"))
                                );

                                Art.Stock = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_stock"));
                                Art.StockIdeal = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_mini"));
                                // The loaded ideal is remembered so Sauvegarder sends only changed
                                // rows: loaded 4 and edited to 6 is sent, while loaded 4, edited
                                // to 6 and back to 4 is not.
                                Art.StockIdealOrigin = Art.StockIdeal;
                                Art.QteVendue = SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("a_qvt"));
                                Art.PA = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("a_pa"));
                                Art.PAHC = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("a_pa_hc"));
                                Art.PV = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("p_pv"));
                                Art.No_Magasin = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("a_no_magasin"));

                                // AddNewArticle throws on an empty critmod, size or store number
                                // and on a repeated critmod/store/size key, which ends the load
                                // part-way.
                                AddNewArticle(Art);
                            }
                            break;
                    }
                });

                // Runs both queries and feeds their results to the handler above.
                SDR.Execute(ContexteMetier.ProgressTraitment);
            }
        }

        /// <summary>
        /// Retourne TRUE si le NoMagasin est actif sur le modèle. FALSE sinon.
        /// </summary>
        public bool IsMagasinActif(string NoMagasin)
        {
            lock (_Mutex)
            {
                // A store counts as active only once it has at least one row, loaded or created by
                // an edit; a store known only from the store query returns false.
                return _ArtsByMag.ContainsKey(NoMagasin);
            }
        }

        /// <summary>
        /// Permet d'accéder aux informations du magasin via une recherche par numéro
        /// </summary>
        /// <param name="no_mag">Le numéro du magasin</param>
        /// <returns>Un 'Magasin'</returns>
        /// <exception cref="Exception">Si le no_magasin est inconnu</exception>
        public Magasin GetMagasinFromNo(string no_mag)
        {
            lock (_Mutex)
            {
                // An unknown number throws rather than returning null, so callers that are unsure
                // can check MagasinsList first.
                if (_Magasins.ContainsKey(no_mag))
                {
                    return _Magasins[no_mag];
                }
                throw new Exception(LoadPack.Translate("Le numéro de magasin n'existe pas."));
            }
        }

        private MModele.Taille GetLibTaille(string No_LibTaille)
        {
            // Rows keep the size number as a string but the model looks sizes up by long, so a
            // non-numeric string makes Convert.ToInt64 throw FormatException; Sauvegarder treats a
            // null result as a size the model does not know.
            return _Modele.GetTaille(Convert.ToInt64(No_LibTaille));
        }

        private void AddNewArticle(StockArticle Art)
        {
            // Only empty strings are rejected; the checks run before any index changes, so a
            // rejected row leaves all three indexes untouched.
            if (Art.Key.NoCritmod == "")
                throw new ArgumentException(LoadPack.Translate("Le numéro de Critmod ne peut pas être nul !"), "Art.Key.NoCritmod");
            if (Art.Key.NoLibTaille == "")
                throw new ArgumentException(LoadPack.Translate("Le numéro de LibTaille ne peut pas être nul !"), "Art.Key.NoLibTaille");
            if (Art.No_Magasin == "")
                throw new ArgumentException(LoadPack.Translate("Le numéro de Magasin ne peut pas être nul !"), "Art.Key.NoMagasin");

            if (!_ArtsByCrit.ContainsKey(Art.Key.NoCritmod))
                _ArtsByCrit.Add(Art.Key.NoCritmod, new List<StockArticle>());

            if (!_ArtsByMag.ContainsKey(Art.No_Magasin))
                _ArtsByMag.Add(Art.No_Magasin, new List<StockArticle>());

            // If the key already exists, Add throws before the row is put into the two lists, and
            // those lists already held that critmod and store, so the indexes stay consistent.
            _ArtsByKey.Add(new CleArticle(Art.Key.NoCritmod, Art.No_Magasin, Art.Key.NoLibTaille), Art);
            _ArtsByCrit[Art.Key.NoCritmod].Add(Art);
            _ArtsByMag[Art.No_Magasin].Add(Art);
        }

        /// <summary>
        /// Récupère la liste des articles pour un CritMod / Magasin donné. 
        /// Si on donne uniquement le critmod, les articles sont triés par magasin. 
        /// Si on donne uniquement le magasin, les articles sont triés par critmod.
        /// Si on donne les deux, les articles sont triés par LibTaille (TaillePTF)
        /// Si on ne donne rien, retournes la totalité des articles triées par magasin.
        /// </summary>
        /// <param name="No_Critmod"></param>
        /// <param name="No_Magasin"></param>
        /// <returns></returns>
        public List<StockArticle> GetArticlesFromCritMag(string No_Critmod, string No_Magasin)
        {
            lock(_Mutex)
            {
                List<StockArticle> Articles = new List<StockArticle>();

                // A null argument counts as given, since only the empty string selects the other
                // branches.
                if (No_Critmod != "" && No_Magasin != "")
                {
                    // Both given: the critmod's rows are filtered by store, and an unknown critmod
                    // gives an empty list.
                    if (_ArtsByCrit.ContainsKey(No_Critmod))
                    {
                        foreach (StockArticle Art in _ArtsByCrit[No_Critmod])
                        {
                            if (Art.No_Magasin == No_Magasin)
                            {
                                Articles.Add(Art);
                            }
                        }
                    }
                }
                else if (No_Critmod == "" && No_Magasin == "")
                {
                    // Neither given: every row, in the key dictionary's enumeration order.
                    foreach (KeyValuePair<CleArticle, StockArticle> kvp in _ArtsByKey)
                    {
                        Articles.Add(kvp.Value);
                    }
                }
                else if (No_Critmod != "" && No_Magasin == "")
                {
                    // Only the critmod given: unlike the two-value case, the indexer throws
                    // KeyNotFoundException for a critmod with no rows.
                    foreach (StockArticle Art in _ArtsByCrit[No_Critmod])
                    {
                        Articles.Add(Art);
                    }
                }
                else if (No_Critmod == "" && No_Magasin != "")
                {
                    // Only the store given: the indexer throws KeyNotFoundException for a store
                    // with no rows.
                    foreach (StockArticle Art in _ArtsByMag[No_Magasin])
                    {
                        Articles.Add(Art);
                    }
                }

                // The list is new, but its items are the stored objects, so changing their
                // StockIdeal changes this instance's data.
                return Articles;
            }
        }

        /// <summary>
        /// Récupère la liste des articles pour un CritMod / Magasins donnés. 
        /// Si on donne uniquement le critmod, on prend en compte tous les magasins désignés
        /// Si on ne donne rien, retournes la totalité des articles des magasins triées par magasin.
        /// </summary>
        /// <param name="No_Critmod"></param>
        /// <param name="No_Magasins"></param>
        /// <returns></returns>
        public List<StockArticle> GetArticlesFromCritMag(string No_Critmod, List<long> No_Magasins)
        {
            lock(_Mutex)
            {
                List<StockArticle> Articles = new List<StockArticle>();

                // Stores are compared as numbers: each row's store string goes through
                // Convert.ToInt64, so a row with store "12" matches 12 in the list.
                if (No_Critmod != "")
                {
                    if (_ArtsByCrit.ContainsKey(No_Critmod))
                    {
                        foreach (StockArticle Art in _ArtsByCrit[No_Critmod])
                        {
                            if (No_Magasins.Contains(Convert.ToInt64(Art.No_Magasin)))
                            {
                                Articles.Add(Art);
                            }
                        }
                    }
                }
                else if (No_Critmod == "")
                {
                    // Empty critmod: rows are gathered per requested store in list order, looked
                    // up by each number's decimal string; stores with no row are skipped, and a
                    // store listed twice contributes its rows twice.
                    foreach (long NoMag in No_Magasins)
                    {
                        if (_ArtsByMag.ContainsKey(NoMag.ToString()))
                        {
                            foreach (StockArticle Art in _ArtsByMag[NoMag.ToString()])
                            {
                                Articles.Add(Art);
                            }
                        }
                    }
                }

                return Articles;
            }
        }

        /// <summary>
        /// Récupère un article via sa clé. La clé est composée du numéro critmod, du numéro de magasin et du numéro de taille.
        /// Retourne null si aucun article n'existe avec la clef.
        /// </summary>
        private StockArticle GetArticle(CleArticle ArtKey)
        {
            // Returns the stored object itself, so the caller can change its fields in place.
            lock (_Mutex)
            {
                if (_ArtsByKey.ContainsKey(ArtKey))
                    return _ArtsByKey[ArtKey];
                return null;
            }

        }

        /// <summary>
        /// Crée ou update la qté idéale sur un article
        /// </summary>
        public void CreateOrUpdateQteIdeale(CleArticle ArtKey, int Qte)
        {
            lock(_Mutex)
            {
                StockArticle Art = GetArticle(ArtKey);
                // No row yet for that critmod, store and size: one is created with the given ideal
                // and indexed, so it appears in _ArtsByKey and is seen by Sauvegarder.
                if (Art == null)
                {
                    Art = new StockArticle(
                        new ArticleKey(
                            ArtKey.NoCritmod, 
                            ArtKey.NoLibTaille
                    ), 0);

                    Art.No_Magasin = ArtKey.NoMagasin;


                    Art.StockIdeal = Qte;
                    AddNewArticle(Art);
                }

                // Applied to existing and new rows alike, so the store number and ideal always end
                // up matching the key and Qte.
                Art.No_Magasin = ArtKey.NoMagasin;
                Art.StockIdeal = Qte;
            }
        }
        
        /// <summary>
        /// Copie les informations de src_NoCritmod/src_NoMag dans dst_NoCritmod/dst_NoMag. 
        /// Si sur dst_NoCritmod/dst_NoMag un article existe deja, on conserve son QteIdeale sauf si le booleen est à TRUE.
        /// </summary>
        private void CopyLine(string src_NoCritmod, string src_NoMag, string dst_NoCritmod, string dst_NoMag, bool bOverwrite)
        {
            lock(_Mutex)
            {
                // Overwrite mode zeroes every destination row of that critmod and store, then
                // writes each source size over it; source S=2, M=3 and destination S=5, L=4 give
                // S=2, M=3 (created) and L=0.
                if (bOverwrite)
                {
                    // The indexer throws KeyNotFoundException when the destination critmod has no
                    // row at all.
                    foreach(StockArticle dst_Art in _ArtsByCrit[dst_NoCritmod])
                    {
                        if (dst_Art.No_Magasin == dst_NoMag)
                            dst_Art.StockIdeal = 0;
                    }

                    // Zeroing happens before the source is read, which is why callers never pass
                    // the same critmod and store as both source and destination: the source rows
                    // would already be 0.
                    foreach (StockArticle src_Art in GetArticlesFromCritMag(src_NoCritmod, src_NoMag))
                    {
                        CreateOrUpdateQteIdeale(new CleArticle(dst_NoCritmod, dst_NoMag, src_Art.Key.NoLibTaille), src_Art.StockIdeal);
                    }
                }
                else
                {
                    // Fill mode: only destination sizes whose ideal is 0 take the source value,
                    // and missing sizes are created; source S=2, M=3 and destination S=5, M=0 give
                    // S=5, M=3.
                    foreach (StockArticle src_Art in GetArticlesFromCritMag(src_NoCritmod, src_NoMag))
                    {
                        CleArticle dst_Art = new CleArticle(dst_NoCritmod, dst_NoMag, src_Art.Key.NoLibTaille);
                        StockArticle Art = GetArticle(dst_Art);
                        if (Art == null)
                        {
                            Art = new StockArticle(new ArticleKey(dst_Art.NoCritmod, dst_Art.NoLibTaille), 0);
                            Art.No_Magasin = dst_Art.NoMagasin;
                            AddNewArticle(Art);
                        }

                        Art.No_Magasin = dst_Art.NoMagasin;
                        // A deliberate 0 on the destination cannot be told from an empty cell, so
                        // it is filled too.
                        if (Art.StockIdeal == 0)
                            Art.StockIdeal = src_Art.StockIdeal;
                    }
                }
            }
        }

        public void MakeSameOneCritInEachMag(ProgressTraitment MakeSameTraitment, string no_crit, string no_mag)
        {
            lock(_Mutex)
            {
                // Copies the chosen critmod's row from no_mag into every other store in _Magasins
                // in overwrite mode, including stores that had no row yet.
                foreach (string key in _Magasins.Keys)
                {
                    if (key != no_mag)
                    {
                        CopyLine(no_crit, no_mag, no_crit, key, true);
                        MakeSameTraitment.CancelCheck();
                    }
                }
            }
        }

        public void MakeSameAllCritInOneMag(ProgressTraitment MakeSameTraitment, string no_crit, string no_mag)
        {
            lock (_Mutex)
            {
                // Copies no_crit's row in this store to every other critmod of the model in the
                // same store, overwriting; critmods are compared by their ToString text.
                foreach (MModele.CritMod item in _Modele.GetCritMods())
                {
                    if (item.No_CritMod?.ToString() != no_crit)
                    {
                        CopyLine(no_crit, no_mag, item.No_CritMod?.ToString(), no_mag, true);
                        MakeSameTraitment.CancelCheck();
                    }
                }
            }
        }

        public void MakeSameAllCritInEachMag(ProgressTraitment MakeSameTraitment, string no_crit, string no_mag)
        {
            lock (_Mutex)
            {
                foreach (MModele.CritMod item in _Modele.GetCritMods())
                {
                    foreach (string key in _Magasins.Keys)
                    {
                        // The || skips only the source cell itself, so with 3 critmods and 4
                        // stores, 11 cells are overwritten.
                        if (item.No_CritMod?.ToString() != no_crit || key != no_mag)
                        {
                            CopyLine(no_crit, no_mag, item.No_CritMod?.ToString(), key, true);
                            MakeSameTraitment.CancelCheck();
                        }
                    }
                }
            }
        }

        public void MakeSameAllEmptyFields(ProgressTraitment MakeSameTraitment, string no_crit, string no_mag)
        {
            lock (_Mutex)
            {
                foreach (MModele.CritMod item in _Modele.GetCritMods())
                {
                    foreach (string key in _Magasins.Keys)
                    {
                        // Covers the same cells as MakeSameAllCritInEachMag, but in fill mode, so
                        // only cells whose ideal is 0 change.
                        if (item.No_CritMod?.ToString() != no_crit || key != no_mag)
                        {
                            CopyLine(no_crit, no_mag, item.No_CritMod?.ToString(), key, false);
                            MakeSameTraitment.CancelCheck();
                        }
                    }
                }
            }
        }

        public void MakeSameAllTailles(ProgressTraitment MakeSameTraitment, string no_crit, string no_mag, int valeur)
        {
            lock(_Mutex)
            {
                // Sets every size that already has a row for this critmod and store to valeur;
                // sizes without a row are not created, since the loop walks existing rows.
                foreach (var item in GetArticlesFromCritMag(no_crit, no_mag))
                {
                    CleArticle dst_Art = new CleArticle(no_crit, no_mag, item.Key.NoLibTaille);
                    StockArticle Art = GetArticle(dst_Art);
                    if(Art == null)
                    {
                        Art = new StockArticle(new ArticleKey(dst_Art.NoCritmod, dst_Art.NoLibTaille), 0);
                        AddNewArticle(Art);
                    } 

                    Art.StockIdeal = valeur;
                }
                // Cancellation is checked once, after all sizes are set.
                MakeSameTraitment.CancelCheck();
            }
        }

        /// <summary>
        /// Sauvegarde toutes les modifications de stockideal. Doit être appellé après avoir fini de remplir la classe.
        /// </summary>
        public Instructions Sauvegarder(ContexteMetier ContexteMetier)
        {
            lock (_Mutex)
            {
                Instructions SauvInst = new Instructions();

                // Rows whose ideal equals the loaded value are skipped, so an unchanged grid
                // yields an empty Instructions.
                foreach (StockArticle Art in _ArtsByKey.Values)
                {
                    // StockIdealOrigin is not reset here, so calling Sauvegarder again without
                    // reloading builds the same instructions again.
                    if (Art.StockIdeal != Art.StockIdealOrigin)
                    {
                        // A non-empty NoArticle marks a row already in the article table, and only
                        // its qsm column is updated.
                        if (Art.NoArticle != "")
                        {
                            //Simple modification du stock Idéal
                            SauvInst.Add(new InsUpdateMagic("article",
                                 new Field[] { new Field("qsm", Art.StockIdeal) },
                                 Art.NoArticle));
                        }
                        else
                        {
                            InstArticle ArticleIns;
                            //Si on doit créer une nouvelle ligne, il va nous falloir les prix.
                            lock (_Mutex)
                            {
                                // A new row needs prices; if the model does not know its size, the
                                // row is skipped and nothing is saved for it.
                                if (GetLibTaille(Art.Key.NoLibTaille) != null)
                                {
                                    MModele.CritMod CritMod = null;
                                    // Finds the model critmod whose number text equals the row's
                                    // critmod; its Pm feeds the price lookup.
                                    foreach (MModele.CritMod item in _Modele.GetCritMods())
                                    {
                                        if (Art.Key.NoCritmod == item.No_CritMod?.ToString())
                                        {
                                            CritMod = item;
                                            break;
                                        }
                                    }

                                    // The store's currency comes from the SGBDM store list, not
                                    // from _Magasins.
                                    InfosMagasin Magasin = SGBDM.Magasins.GetByNo(Art.No_Magasin);

                                    InstArticle.GuessPrice PrixCalcules = new InstArticle.GuessPrice();

                                    // FindPrice gets the store's currency, the default currency
                                    // and the user's decimal setting; a false result throws
                                    // UEG_Exception, ending the save with no instructions
                                    // returned.
                                    if (!PrixCalcules.FindPrice(ContexteMetier,
                                        CritMod.Pm,
                                        Art.Key.NoCritmod,
                                        Art.No_Magasin,
                                        Art.Key.NoLibTaille,
                                        Magasin.Monnaie.NoMonnaie,
                                        _MonnaieDefaut,
                                        Parametre.CurrentUser.Params.LocalComportement.TailleDecimal))
                                        throw new UEG_Exception(150994958);

                                    // The found prices are written back onto the row before the
                                    // insert is built, so the in-memory row carries them too.
                                    Art.PA = PrixCalcules.PA;
                                    Art.PAHC = PrixCalcules.PCF;
                                    Art.PV = PrixCalcules.PVA;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // The insert carries every column a new article row needs: the keys,
                            // the ideal quantity and the three prices.
                            ArticleIns = new InstArticle(new Field[]{ 
                                    new Field("no_article", Art.NoArticle),
                                    new Field("no_critmod", Art.Key.NoCritmod), 
                                    new Field("no_magasin", Art.No_Magasin),
                                    new Field("no_libtaille", Art.Key.NoLibTaille),
                                    new Field("qsm", Art.StockIdeal),
                                    new Field("pa", Art.PA),
                                    new Field("pa_hc", Art.PAHC),
                                    new Field("pva", Art.PV)
                        });
                            SauvInst.Add(ArticleIns);
                        }
                    }
                }

                // Only instructions are built; nothing is written to the database here.
                return SauvInst;
            }
        }


        #region Overrides d'IEnumerable
        /// <summary>
        /// Retourne l'énumerateur de la classe.
        /// Ce dernier retourne un couple [NoMagasin, Liste d'articles]. 
        /// MAIS les fields de cet object sont en LECTURE SEULE.
        /// </summary>
        public IEnumerator<KeyValuePair<string, List<StockArticle>>> GetEnumerator()
        {
            // The lock only covers creating the enumerator; iteration runs outside it over the
            // live _ArtsByMag, so adding a row for a new store during a caller's enumeration makes
            // the enumerator throw InvalidOperationException.
            lock (_Mutex)
            {
                return _ArtsByMag.GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_Mutex)
            {
                // The non-generic enumerator delegates to the generic one.
                return ((IEnumerable<KeyValuePair<string, List<StockArticle>>>)this).GetEnumerator();
            }
        }
        #endregion
    }

    /// <summary>
    /// Représente une clé qui référence UNIQUEMENT un article. 
    /// Cette clé est utilisée dans le dictionnaire numéro 2.
    /// </summary>
    public struct CleArticle
    {
        /// <summary>
        /// Together the three fields identify one row; as a struct key, equality compares all three
        /// strings, so two keys built from the same numbers find the same row.
        /// </summary>
        public string NoCritmod;
        public string NoMagasin;
        public string NoLibTaille;

        public CleArticle(string NoCrit, string NoMag, string NoTaille)
        {
            this.NoCritmod = NoCrit;
            this.NoMagasin = NoMag;
            this.NoLibTaille = NoTaille;
        }

        public override string ToString()
        {
            // The store number is left out, so keys for different stores print the same text.
            return string.Format("Crit {0} | Taille {1}", NoCritmod, NoLibTaille);
        }
    }
}
