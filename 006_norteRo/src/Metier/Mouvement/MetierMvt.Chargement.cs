/*
 * Loads the shops available to a movement, decides which ones are active on the plan, and loads a
 * model into in-memory tables and lookup dictionaries so it can be shown and entered shop by shop.
 * LoadMagasins fills _DicNomMagasins and the emitting and receiving shop sets, and _InitMagasin
 * merges those sets into _Magasins. _LoadPartiel clears the buffer, reads the model, its critmods
 * and articles, any quantities still on order, and the existing movement lines, which it merges by
 * position, and then raises EvChangedModele. Most of this shared state is rebuilt under MutexRead.
 * The static methods build update and insert instructions for enttrabar and tracode.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using Filters;
using norteRo.Metier.BaseSetup;
using RepGestionBase.Replication;
using System.Data.SqlClient;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Ensemble des informations nécessaires pour la construction d’un devis, bon de liv, vente au comptant,facture,
    /// pharmaffect,tissue adresse,cde fourni,cde client, cde fab,sortie,entrée,réservation.
    /// </summary>
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        #region Méthodes techniques

        /// <summary>
        /// Active le plan des magasins
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="Creation"></param>
        /// <param name="Load"></param>
        protected void LoadMagasins(ContexteMetier Contexte, bool Creation, bool Load = true)
        {
            // MutexRead keeps the shop dictionary and shop sets from being seen half rebuilt by
            // the other methods that take the same lock.
            lock (MutexRead)
            {
                // Inclue juste le premier éléments, (on récupère juste la monnaie de base)
                if (Load)
                    _DicNomMagasins = GetNomMagasin(Contexte);

                // Quotes, customer orders and sales read every shop that is not in quarantine, and
                // use that same set for both sides. Internal orders, stock issues and stock
                // receipts read separate "d" and "c" views, and pass Creation, so matched shops
                // are only activated when a movement is being created. With Load false,
                // _DicNomMagasins is not reloaded, so it must already hold every shop these
                // queries return.
                switch (GetMvtEntTypeEntConfiguration())
                {
                    case TypeRealMvt.Devis:
                    case TypeRealMvt.CommmandeClient:
                    case TypeRealMvt.VenteClient:
                        // The same HashSet instance serves as both the emitting and the receiving
                        // set, so the union in _InitMagasin only gets one set of keys.
                        _HashMagEmis = GetMagasinFiltre(Contexte, "", false);
                        _HashMagRecept = _HashMagEmis;
                        break;
                    case TypeRealMvt.CommandeInterne:
                    case TypeRealMvt.EmissionStock:
                    case TypeRealMvt.ReceptionStock:
                        // Each call sets ActifPlan to Creation for every shop it returns, so the
                        // receiving call can overwrite the flag of a shop that the emitting call
                        // already returned.
                        _HashMagEmis = GetMagasinFiltre(Contexte, "d", Creation);
                        _HashMagRecept = GetMagasinFiltre(Contexte, "c", Creation);
                        break;
                    default:
                        _HashMagEmis = GetMagasinFiltre(Contexte, "", false);
                        _HashMagRecept = _HashMagEmis;
                        break;
                }

                // Initialisation du _Magasins
                _InitMagasin(Load);
            }
        }

        // Initialisation du _magasins
        private void _InitMagasin(bool Load = true)
        {
            // Builds the union of the emitting and receiving shop numbers without duplicates. For
            // example, emitting {1, 2} and receiving {2, 3} give three shops: 1, 2 and 3.
            HashSet<long> MagAdd = new HashSet<long>();
            foreach (long key in _HashMagEmis)
                MagAdd.Add(key);
            foreach (long key in _HashMagRecept)
            {
                if (!MagAdd.Contains(key))
                    MagAdd.Add(key);
            }
            // _Magasins is emptied and refilled in place rather than replaced, so code already
            // holding the list sees the new content.
            _Magasins.Clear();
            _Magasins.AddRange(MagAdd);

            // Active le plan des magasins
            if (!Load)
                foreach (long no_magasin in _HashMagasin)
                    _DicNomMagasins[no_magasin].ActifPlan = true;
        }

        /// <summary>
        /// Récupère l'ensemble des éléments de type magasin filtré suivant l'émission ou la réception
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="Sens"></param>
        /// <param name="Creation"></param>
        /// <returns></returns>
        private HashSet<long> GetMagasinFiltre(ContexteMetier Contexte, string Sens, bool Creation)
        {
            // Builds the query from Sens. With "" it reads no_magasin from the magasin table. With
            // "c" it becomes "SELECT m.no_magasinc FROM _view_magasinc AS m WHERE m.quarantaine =
            // 0". Shops in quarantine are excluded in every case.
            UserFilterComponent FilterMagasin = Contexte.CreateFilter();
            StringBuilder Sql = new StringBuilder();
            Sql.AppendFormat("SELECT m.no_magasin{0} ", Sens);
            if (Sens == "")
                Sql.Append("FROM magasin AS m ");
            else
                Sql.AppendFormat("FROM _view_magasin{0} AS m ", Sens);
            Sql.Append("WHERE m.quarantaine = 0");

            // Recherche l'ensemble des magasins filtrés
            FilterMagasin.FilterQuery(Sql.ToString());
            // The filter component receives the base query first, and its SQL condition is then
            // appended with AND. An empty filter leaves the base query unchanged.
            String FilterString = FilterMagasin.SQLFilter;
            if (FilterString != "")
            {
                Sql.Append(" AND ");
                Sql.Append(FilterString);
            }

            // Holds the shop numbers this call returns, which is separate from _HashMagasin, the
            // set of shops to activate.
            HashSet<long> hastmagasin = new HashSet<long>();
            // Filtre la grille des magasins avec les bonnes valeurs
            Contexte.SQLReader(Sql.ToString(), SqlDataResult =>
            {
                // Each returned shop must already be a key of _DicNomMagasins, or the indexer
                // below throws KeyNotFoundException.
                long no_mag = SqlDataResult.DataReader.GetInt64(0);
                if (!hastmagasin.Contains(no_mag))
                    hastmagasin.Add(no_mag);

                // Active la ligne dans la grille
                InfoMagasin ItemLigne = this._DicNomMagasins[no_mag];
                // A shop is added to _HashMagasin only when Creation is true; nothing is removed
                // from _HashMagasin here.
                ItemLigne.ActifPlan = Creation;
                if (ItemLigne.ActifPlan)
                    _HashMagasin.Add(ItemLigne.No_Magasin);


            });
            return hastmagasin;
        }

        // NomMagasin
        private static Dictionary<long, InfoMagasin> GetNomMagasin(ContexteMetier Contexte)
        {
            // Returns one InfoMagasin per shop not in quarantine, keyed by no_magasin. Column
            // positions matter: 0 to 8 come from magasin, 9 to 13 come from params_magasin, and 14
            // is enpvht.
            Dictionary<long, InfoMagasin> DicNomMagasin = new Dictionary<long, InfoMagasin>();
            StringBuilder Sql = new StringBuilder();
            Sql.Append("SELECT m.ordermagasin, m.code_magasin, m.nom, m.ville, m.t_nomsociete, m.no_magasin, m.no_monnaies, m.t_symbole, m.code_depot ");
            // Each subselect returns that shop's params_value for one key, or NULL when the shop
            // has no such parameter. A NULL leaves the InfoMagasin default in place.
            Sql.Append(", (select params_value FROM params_magasin WHERE params_key = 'optionscoeflocal' AND params_magasin.no_magasin = m.no_magasin) ");
            Sql.Append(", (select params_value FROM params_magasin WHERE params_key = 'optionscoefdepot' AND params_magasin.no_magasin = m.no_magasin) ");
            Sql.Append(", (select params_value FROM params_magasin WHERE params_key = 'optionscoefmagasin' AND params_magasin.no_magasin = m.no_magasin) ");
            Sql.Append(", (select params_value FROM params_magasin WHERE params_key = 'optionspolitiqueprixcessionvtelocal' AND params_magasin.no_magasin = m.no_magasin) ");
            Sql.Append(", (select params_value FROM params_magasin WHERE params_key = 'optionspolitiqueprixcessionvtemagasin' AND params_magasin.no_magasin = m.no_magasin), m.enpvht ");
            Sql.Append("FROM magasin AS m ");
            Sql.Append("WHERE m.quarantaine = 0");

            // Requête sur les magasins et leur monnaie
            Contexte.SQLReader(Sql.ToString(), SqlDataResult =>
            {
                // Nom keeps the first five columns as raw values in an object array: order, code,
                // name, city and company name.
                object[] obj = new object[5];
                for (int i = 0; i < 5; i++)
                    obj[i] = SqlDataResult.DataReader.GetValue(i);

                InfoMagasin infomagasin = new InfoMagasin
                {
                    // Nom du magasin
                    Nom = obj,

                    // Ordre d'affichage des magasins
                    OrderMagasin = SqlDataResult.DataReader.GetInt32(0),

                    // Identifiant du magasin
                    No_Magasin = SqlDataResult.DataReader.GetInt64(5),

                    // Code du magasin
                    Code_Magasin = SqlDataResult.DataReader.GetInt32(1),

                    // Identifiant des monnaies associé au magasin
                    No_Monnaies = SqlDataResult.DataReader.GetInt64(6),

                    // Symbole de la monnaie (Utile pour afficher les prix)
                    Symbole = SqlDataResult.DataReader.GetString(7),

                };

                // No_Magasin du depot associé au magasin
                if (!SqlDataResult.DataReader.IsDBNull(8))
                    infomagasin.No_MagasinDepot = SqlDataResult.DataReader.GetInt64(8);

                // Column 9 holds the optionscoeflocal parameter and is read as a boolean only when
                // it is present.
                if (!SqlDataResult.DataReader.IsDBNull(9))
                    infomagasin.OptionsCoefLocal = SqlDataResult.DataReader.GetBoolean(9);

                // Valeur du coefficient de la colonne depot
                if (!SqlDataResult.DataReader.IsDBNull(10))
                    infomagasin.OptionsCoefDepot = StringSQL.SQLToDecimal(SqlDataResult.DataReader.GetString(10));

                // Valeur du coefficient de la colonne magasin
                if (!SqlDataResult.DataReader.IsDBNull(11))
                    infomagasin.OptionsCoefMagasin = StringSQL.SQLToDecimal(SqlDataResult.DataReader.GetString(11));

                // Défini si le prix de cession (Dépot) doit être calculé à partir de la vente local
                if (!SqlDataResult.DataReader.IsDBNull(12))
                    infomagasin.OptionsPolitiquePrixCessionVteLocal = SqlDataResult.DataReader.GetBoolean(12);

                // Défini si le prix à calculer est le prix de vente magasin
                if (!SqlDataResult.DataReader.IsDBNull(13))
                    infomagasin.OptionsPolitiquePrixCessionVteMagasin = (PolitiquePrixCession)Enum.Parse(typeof(PolitiquePrixCession), SqlDataResult.DataReader.GetString(13), true);

                //Défini sil le magasin est en HT ou TTC
                infomagasin.EnHT = SqlDataResult.DataReader.GetBoolean(14);

                // Every shop starts inactive. GetMagasinFiltre and _InitMagasin set ActifPlan
                // later, depending on the movement type and on Creation.
                infomagasin.ActifPlan = false;

                // Dictionary.Add throws if the query returns the same no_magasin twice.
                DicNomMagasin.Add(SqlDataResult.DataReader.GetInt64(5), infomagasin);
            });
            return DicNomMagasin;
        }

        /// <summary>
        /// Chargement du modèle
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_CritMod"></param>
        /// <param name="ModeleSuivi"></param>
        /// <param name="DateRef"></param>
        public void LoadCritMod(ContexteMetier Contexte, string No_CritMod, MetierModele.ModeleSuivi? ModeleSuivi = null, DateTime? DateRef = null)
        {
            // Convert.ToInt64 throws on a non-numeric string, whereas LoadMvtLig falls back to 0.
            LoadCritMod(Contexte, Convert.ToInt64(No_CritMod), ModeleSuivi, DateRef);
        }

        /// <summary>
        /// Chargement du modèle
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_CritMod"></param>
        /// <param name="ModeleSuivi"></param>
        /// <param name="DateRef"></param>
        public void LoadCritMod(ContexteMetier Contexte, long No_CritMod, MetierModele.ModeleSuivi? ModeleSuivi = null, DateTime? DateRef = null)
        {
            // The Data array must keep this order (type, number, follow-up mode, reference date)
            // because _LoadPartiel unpacks it by index. The modele filter selects the model owning
            // the critmod, and the critmod filter selects that critmod alone.
            LoadPartiel(Contexte, new object[] { TypeMvt.CritMod, No_CritMod, ModeleSuivi, DateRef }
                        , new ChampWhere("modele", String.Format("modele.no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {0})", No_CritMod))
                        , new ChampWhere("critmod", String.Format("critmod.no_critmod = {0}", No_CritMod)));
        }

        /// <summary>
        /// Chargement du modèle
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="No_MvtLig"></param>
        /// <param name="ModeleSuivi"></param>
        /// <param name="DateRef"></param>
        public void LoadMvtLig(ContexteMetier Contexte, string No_MvtLig, MetierModele.ModeleSuivi? ModeleSuivi = null, DateTime? DateRef = null)
        {
            // If the string does not parse, TryParse leaves NoMvtLig at 0, and both filters then
            // search for no_mvtlig = 0.
            long NoMvtLig;
            long.TryParse(No_MvtLig, out NoMvtLig);
            // Both filters go through the mvtlig row to reach its critmod, and then the critmod's
            // model, so a movement line loads the whole model it belongs to.
            LoadPartiel(Contexte, new object[] { TypeMvt.MvtLig, NoMvtLig, ModeleSuivi, DateRef }
                        , new ChampWhere("modele", String.Format("modele.no_modele = (SELECT no_modele FROM critmod WHERE no_critmod IN(SELECT DISTINCT no_critmod FROM mvtlig WHERE no_mvtlig = {0}))", NoMvtLig))
                        , new ChampWhere("critmod", String.Format("critmod.no_critmod IN(SELECT DISTINCT no_critmod FROM mvtlig WHERE no_mvtlig = {0})", NoMvtLig)));
        }

        /// <summary>
        /// Construit la clé d'un magasin.
        /// </summary>
        /// <param name="No_Magasin"></param>
        /// <param name="Sens"></param>
        /// <param name="No_MagasinLien"></param>
        /// <returns></returns>
        private string _CleMag(long No_Magasin, int Sens = 0, object No_MagasinLien = null)
        {
            // Builds the key "shop-sens-linked shop". Sens becomes 0 when the linked shop equals
            // the shop, and a null link becomes 0. For example, (5, 1, 7L) gives "5-1-7", (5, 1,
            // 5L) gives "5-0-5", and (5, 1, null) gives "5-1-0". A non-null link must be a boxed
            // long for the cast to succeed.
            return string.Format("{0}-{1}-{2}", No_Magasin, No_MagasinLien != null && No_Magasin == (long)No_MagasinLien ? 0 : Sens, (No_MagasinLien == null ? 0 : (long)No_MagasinLien));
        }


        /// <summary>
        /// Récupère les mvtmagasin de l'entête du mouvement
        /// </summary>
        /// <param name="DicMvtMagasin"></param>
        /// <param name="MvtMagasins"></param>
        private void _GetFiltreMagasin(Dictionary<long, TClassTable> DicMvtMagasin, List<long> MvtMagasins)
        {
            // Collects the entry's mvtmagasin rows that already have a number, both as a list for
            // SQL IN clauses and as a lookup by number. Rows whose number is null are skipped, and
            // a repeated number makes Dictionary.Add throw.
            foreach (TClassTable MvtMagasin in (TClassTables)_MvtEnt.GetTables("mvtmagasin"))
            {
                object NoMvtMagasin = MvtMagasin["no_mvtmagasin"];

                if (NoMvtMagasin != null)
                {
                    MvtMagasins.Add((long)NoMvtMagasin);
                    DicMvtMagasin.Add((long)NoMvtMagasin, MvtMagasin);
                }
            }
        }

        // Effectue un clear du buffer
        private void _ClearBuffer()
        {
            // Resets all model-dependent state: the mvtlig rows under each mvtmagasin, the model,
            // the articles and every lookup dictionary. After this, only _MvtEnt remains in
            // ClassTables.
            _IsSaisie = false;

            // Only the child mvtlig collections are emptied; the mvtmagasin rows themselves stay
            // on the entry.
            foreach (TClassTable MvtMagasin in (TClassTables)_MvtEnt.GetTables("mvtmagasin"))
                MvtMagasin.GetTables("mvtlig").RemoveAll();

            // Clear l'objet ModeleEnCours
            if (_ModeleEnCours != null)
                Clear(_ModeleEnCours);
            _ModeleEnCours = null;

            // Clear l'objet Article
            if (_Articles != null)
                Clear(_Articles);
            _Articles = null;

            _DicMvtLig.Clear();
            _DicMvtDet.Clear();
            _DicMagasinPosTailleArticle.Clear();
            // _Listaille is emptied for anyone still holding it, and the field is then dropped.
            _Listaille?.Clear();

            _DicDispo.Clear();
            _Listaille = null;

            // Déclare le tablejoin
            ClassTables = new TClassTable[] { _MvtEnt };
        }

        // Clear modele
        public void ClearModele()
        {
            // The clear and the notification both run under MutexRead, so EvChangedModele handlers
            // execute while the lock is held.
            lock (MutexRead)
            {
                _ClearBuffer();
                EvChangedModele?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sur le magasin, article.,piece n'existe pas!
        /// </summary>
        /// <param name="Contexte"></param>
        /// <param name="Data"></param>
        /// <param name="ChampWheres"></param>
        protected override void _LoadPartiel(ContexteMetier Contexte, object Data, params ChampWhere[] ChampWheres)
        {
            lock (MutexRead)
            {
                // Data is the array built by LoadCritMod or LoadMvtLig. The casts assume index 0
                // is a TypeMvt, index 2 is a nullable ModeleSuivi and index 3 is a nullable
                // DateTime.
                TypeMvt TypeMvt = (TypeMvt)(((object[])Data)[0]);
                object NoElement = ((object[])Data)[1];
                MetierModele.ModeleSuivi? ModeleSuivi = (MetierModele.ModeleSuivi?)(((object[])Data)[2]);
                DateTime? DateRef = (DateTime?)(((object[])Data)[3]);
                Dictionary<long, TClassTable> DicMvtMagasin = new Dictionary<long, TClassTable>();
                List<long> MvtMagasins = new List<long>();

                // Reset le buffer
                _ClearBuffer();

                // The where clauses are copied into a list because the article and mvtlig filters
                // are appended later, while the model filters stay in place for every read.
                List<ChampWhere> ListChampWhere = new List<ChampWhere>();
                ListChampWhere.AddRange(ChampWheres);

                // Recherche les informations sur les monnaies
                LoadMonnaies(Contexte);

                // Lecture des modeles (dans un contexte de lecture)
                ContexteDeLecture Ctx = ContexteDeLecture.ReBuildContexteDeLecture(_MvtEnt);
                // Reads the model with the modele and critmod filters, using a reading context
                // rebuilt from _MvtEnt. Its critmods and their articles come from this same read.
                TClassTable ModeleEnCours = new TClassTable((TClassTable)null, new Ref_Modele(), _ContexteCMetier);
                ModeleEnCours.Read(Contexte, Ctx, ListChampWhere);


                // Parcours chaque critmod pour organisé les articles
                Dictionary<long, Dictionary<long, Dictionary<int, TClassTable>>> DicMagasinPosTailleArticle = new Dictionary<long, Dictionary<long, Dictionary<int, TClassTable>>>();
                // Collects the critmod numbers for the product-life calculation and for the
                // ordered-quantity query below.
                List<long> NoCriteresMod = new List<long>();
                TClassTables CritMods = ModeleEnCours.GetTables("critmod");
                // Indexes every article by shop, critmod magic number and size order. When several
                // articles share a key, the first one read is kept.
                foreach (TClassTable CritMod in CritMods)
                {
                    foreach (TClassTable Article in (TClassTables)CritMod.GetTables("article"))
                    {
                        long NoMagasin = (long)Article["no_magasin"];

                        // The size order (ordre of libtaille) is the position used as a key
                        // throughout the loading of details.
                        int Ordre = (int)Article.GetTable("libtaille")["ordre"];
                        AddDicArticle(DicMagasinPosTailleArticle, NoMagasin, CritMod.MagicNumber, Ordre, Article);
                    }

                    NoCriteresMod.Add((long)CritMod["no_critmod"]);
                }

                // Calcul la vie du produit par rapport au critere magasin (Attention, dépend des éléments charger au dessus)
                if (ModeleSuivi != null)
                    VieProduit = MetierModele.CalCulVieProduit(Contexte, ModeleSuivi.Value, NoCriteresMod, _Magasins, DateRef);


                //Charge les quantités commandées
                if (IsRecCdeParTra(null))
                {
                    // Both ordered-quantity dictionaries are emptied before refilling, so totals
                    // from a previously loaded model are not added to the new ones.
                    _DicCritModPosTailleQteCde.Clear();
                    _DicCritModMagPosTailleQteCde.Clear();


                    //l'idée ici est de récupérer les tailles correspondant au mod critmod saisie, et l'utilisateur 
                    //se chargera de faire le travail de rempir cases par cases si besoin. 
                    //Il récupère les infos nécessaires sur les détails de commandes existantes pour le modèle/critmod demandés
                    string Sql = string.Format(@"SELECT sum(d.qt_cde - d.qt_ann - d.qt_liv), l.no_critmod, lt.ordre, e.no_magasin
                                                FROM detcde AS d
                                                LEFT JOIN article AS a USING(no_article)
                                                LEFT JOIN libtaille AS lt USING(no_libtaille)
                                                LEFT JOIN ligcde AS l USING(no_ligcde)
                                                LEFT JOIN entcde AS e USING(no_entcde)
                                                WHERE l.no_critmod IN({0}) AND l.no_entcde IN({1})
                                                GROUP BY l.no_critmod, lt.ordre, e.no_magasin", StringSQL.GenerationIN(NoCriteresMod), StringSQL.GenerationIN(GetNoCdes()));

                    // Each row gives the quantity still outstanding, qt_cde - qt_ann - qt_liv,
                    // summed per critmod, size order and shop, for the orders returned by
                    // GetNoCdes.
                    Contexte.SQLReader(Sql, data =>
                    {
                        // Column 1 is the critmod number from ligcde, used as the outer key of
                        // both dictionaries.
                        long MagicCritMod = data.DataReader.GetInt64(1);

                        //dictionnaire critmod-> dictionnaire (taille count)
                        int Ordre = data.DataReader.GetInt32(2);
                        int QteCommandée = data.DataReader.GetInt32(0);
                        long no_magEnc = data.DataReader.GetInt64(3);
                        // Both inner dictionaries are created together when a critmod first
                        // appears, so the per-shop dictionary always exists when the overall one
                        // does.
                        if (!_DicCritModPosTailleQteCde.ContainsKey(MagicCritMod))
                        {
                            _DicCritModPosTailleQteCde.Add(MagicCritMod, new Dictionary<int, int>());
                            _DicCritModMagPosTailleQteCde.Add(MagicCritMod, new Dictionary<long, Dictionary<int, int>>());
                        }

                        if (!_DicCritModMagPosTailleQteCde[MagicCritMod].ContainsKey(no_magEnc))
                            _DicCritModMagPosTailleQteCde[MagicCritMod].Add(no_magEnc, new Dictionary<int, int>());

                        // The overall dictionary adds up every shop. For example, rows (critmod
                        // 10, order 2, shop 1, 3) and (10, 2, shop 4, 5) give an overall total of
                        // 8 for order 2, and 3 and 5 per shop.
                        if (!_DicCritModPosTailleQteCde[MagicCritMod].ContainsKey(Ordre))
                            _DicCritModPosTailleQteCde[MagicCritMod].Add(Ordre, QteCommandée);
                        else
                            _DicCritModPosTailleQteCde[MagicCritMod][Ordre] += QteCommandée;

                        if (!_DicCritModMagPosTailleQteCde[MagicCritMod][no_magEnc].ContainsKey(Ordre))
                            _DicCritModMagPosTailleQteCde[MagicCritMod][no_magEnc].Add(Ordre, QteCommandée);
                        else
                            _DicCritModMagPosTailleQteCde[MagicCritMod][no_magEnc][Ordre] += QteCommandée;
                    });
                }

                // On récupère tous les mvtmagasin + mvtlig
                _GetFiltreMagasin(DicMvtMagasin, MvtMagasins);

                // Charge les articles à partir du modele
                ListChampWhere.Add(new ChampWhere("article", String.Format("article.no_magasin IN({0})", StringSQL.GenerationIN(_HashMagasin))));

                // Recherche tous les checkbox qui correspondent au modele
                if (!IsCreation())
                {
                    // Existing lines are only read outside creation. A critmod load takes that
                    // critmod's lines, and a line load takes every line of the same critmod; both
                    // are limited to the entry's mvtmagasin numbers. Any other TypeMvt adds no
                    // mvtlig filter.
                    switch (TypeMvt)
                    {
                        case TypeMvt.CritMod:
                            ListChampWhere.Add(new ChampWhere("mvtlig", String.Format("mvtlig.no_critmod = {0} AND mvtlig.no_mvtmagasin IN({1})", NoElement, StringSQL.GenerationIN(MvtMagasins))));
                            break;

                        case TypeMvt.MvtLig:
                            ListChampWhere.Add(new ChampWhere("mvtlig", String.Format("mvtlig.no_critmod IN (SELECT DISTINCT no_critmod FROM mvtlig WHERE no_mvtlig = {0}) AND mvtlig.no_mvtmagasin IN({1})", NoElement, StringSQL.GenerationIN(MvtMagasins))));
                            break;
                    }

                    // The read uses the article filter added above as well, together with the
                    // model filters.
                    TClassTable MvtLig = new TClassTables((TClassTable)null, new Ref_MvtLig(TypeRW.Read), _ContexteCMetier);
                    MvtLig.Read(Contexte, Ctx, ListChampWhere);

                    // _SaisiePrix is reset before the loop; afterwards it holds the manuel value
                    // of the last detail created in it, or null if none was created.
                    _SaisiePrix = null;
                    foreach (TClassTable LigWrite in MvtLig)
                    {
                        // The critmod of each read line is looked up in the loaded model by its
                        // number, so that its articles can resolve no_article.
                        TClassTable ArticleCritmod = CritMods.GetNo((long)LigWrite["no_critmod"]);
                        long NoMagasinWrite = (long)LigWrite["no_mvtmagasin"];
                        TClassTables Articles = ArticleCritmod.GetTables("article");

                        // Si le mvtmagasin est pas dans la liste des mouvements en cours (Si le filtre est correcte)
                        if (DicMvtMagasin.ContainsKey(NoMagasinWrite))
                        {

                            // Construction d'un des MvtLine
                            string CleLigne = _CleLigne(DicMvtMagasin[NoMagasinWrite], ArticleCritmod.MagicNumber);
                            // There is one mvtlig per key from _CleLigne (mvtmagasin and critmod).
                            // A second read line with the same key reuses the first one, so its
                            // details merge under it.
                            TClassTable MvtLigCreate = null;
                            if (!_DicMvtLig.ContainsKey(CleLigne))
                            {

                                MvtLigCreate = DicMvtMagasin[NoMagasinWrite].GetTables("mvtlig").AddNewClassTable();
                                MvtLigCreate.LienTClassTable(LigWrite);
                                _DicMvtLig.Add(CleLigne, MvtLigCreate);
                            }
                            else
                                MvtLigCreate = _DicMvtLig[CleLigne];
                            TClassTables MvtLigs = MvtLigCreate.GetTables("mvtdet");
                            // The shop, linked shop and sens of the owning mvtmagasin feed
                            // _CleDetail, which returns the dictionary of positions and the
                            // position of this detail.
                            long NoMag = (long)DicMvtMagasin[NoMagasinWrite]["no_magasin"];
                            long? NoMagLien = (long?)DicMvtMagasin[NoMagasinWrite]["no_magasinlien"];
                            int Sens = (int)DicMvtMagasin[NoMagasinWrite]["sens"];

                            // Lecture des lignes
                            foreach (TClassTable MvtDetWrite in (TClassTables)LigWrite.GetTables("mvtdet"))
                            {

                                // Récupère l'article
                                TClassTable LibtailleWrite = Articles.GetNo((long)MvtDetWrite["no_article"]).GetTable("libtaille");
                                // The detail's article is found among the critmod's articles, and
                                // its size gives the order and libtaille number copied onto the
                                // new detail.
                                int OrdreTaille = (int)LibtailleWrite["ordre"];
                                long NoLibTaille = (long)LibtailleWrite["no_libtaille"];
                                long Pos;
                                Dictionary<long, TClassTable> DicPos = _CleDetail(NoMag, NoMagLien, ArticleCritmod.MagicNumber, OrdreTaille, Sens, out Pos);

                                // The first detail at a position becomes a new mvtdet linked to
                                // the read one. Later details at the same position are added into
                                // it.
                                if (!DicPos.ContainsKey(Pos))
                                {
                                    TClassTable MvtDetCreate = MvtLigs.AddNewClassTable();
                                    MvtDetCreate.LienTClassTable(MvtDetWrite);

                                    // Rafectation des tailles
                                    MvtDetCreate["ordre"] = OrdreTaille;
                                    MvtDetCreate["no_libtaille"] = NoLibTaille;
                                    // _SaisiePrix and _TarifcationEncours take the manuel and
                                    // tarification values of each newly created detail, so the
                                    // last one wins.
                                    _SaisiePrix = MvtDetCreate["manuel"];
                                    _TarifcationEncours = MvtDetCreate["tarification"];

                                    DicPos.Add(Pos, MvtDetCreate);
                                }
                                else
                                {
                                    // A temporary insert-typed table is linked to the read detail
                                    // only to read its quantities, which are added into the
                                    // existing detail. For example, qt_mvt 2 plus a read qt_mvt of
                                    // 3 gives 5; qt_cde, qt_mvtcde and qt_a are summed the same
                                    // way.
                                    TClassTable MvtDetInsert = new TClassTables((TClassTable)null, new Ref_MvtDet(TypeRW.Insert), _ContexteCMetier);
                                    MvtDetInsert.LienTClassTable(MvtDetWrite);
                                    TClassTable MvtDet = DicPos[Pos];
                                    MvtDet["qt_cde"] = (int)MvtDet["qt_cde"] + (int)MvtDetInsert["qt_cde"];
                                    MvtDet["qt_mvt"] = (int)MvtDet["qt_mvt"] + (int)MvtDetInsert["qt_mvt"];
                                    MvtDet["qt_mvtcde"] = (int)MvtDet["qt_mvtcde"] + (int)MvtDetInsert["qt_mvtcde"];
                                    MvtDet["qt_a"] = (int)MvtDet["qt_a"] + (int)MvtDetInsert["qt_a"];


                                }
                            }
                        }
                    }
                }

                // Affecte le CritMod
                _DicMagasinPosTailleArticle = DicMagasinPosTailleArticle;
                // The model and article index are published only after every read has finished, so
                // the fields never point at a partly loaded model.
                _ModeleEnCours = ModeleEnCours;
                // A new, empty TArticles replaces the instance dropped by _ClearBuffer.
                _Articles = new TArticles(_ContexteCMetier);

                // Lecture des disponibilités taille par critmod
                foreach (TClassTable critmod in (TClassTables)_ModeleEnCours.GetTables("critmod"))
                {
                    // Keys are "critmod-libtaille": critmod 12 and size 7 give "12-7". _DicDispo
                    // was emptied by _ClearBuffer, so Add only throws if the model itself repeats
                    // a critmod and size pair.
                    long noi_critmod = (long)critmod["no_critmod"];
                    foreach (TClassTable dispoTaille in (TClassTables)critmod.GetTables("dispotaille"))
                    {
                        long no_libtaille = (long)dispoTaille["no_libtaille"];
                        string CleDispo = string.Format("{0}-{1}", noi_critmod, no_libtaille);
                        this._DicDispo.Add(CleDispo, dispoTaille);
                    }
                }

                // Mis a jour du plan
                EvChangedModele?.Invoke(this, EventArgs.Empty);

                // Liste les classTable à recharger
                ClassTables = new TClassTable[] { _Articles, _MvtEnt, _ModeleEnCours };
            }
        }

        /// <summary>
        /// Fills the three-level index shop → critmod magic → size order, creating missing levels
        /// as needed. An existing entry is never replaced, so for two articles with the same shop,
        /// critmod and order, the first one added is kept.
        /// </summary>
        private void AddDicArticle(Dictionary<long, Dictionary<long, Dictionary<int, TClassTable>>> DicMagasinPosTailleArticle, long No_Magasin, MagicNumber MagicCritmod, int Ordre, TClassTable Article)
        {
            if (!DicMagasinPosTailleArticle.ContainsKey(No_Magasin))
                DicMagasinPosTailleArticle.Add(No_Magasin, new Dictionary<long, Dictionary<int, TClassTable>>());

            if (!DicMagasinPosTailleArticle[No_Magasin].ContainsKey(MagicCritmod.Magic))
                DicMagasinPosTailleArticle[No_Magasin].Add(MagicCritmod.Magic, new Dictionary<int, TClassTable>());

            if (!DicMagasinPosTailleArticle[No_Magasin][MagicCritmod.Magic].ContainsKey(Ordre))
                DicMagasinPosTailleArticle[No_Magasin][MagicCritmod.Magic].Add(Ordre, Article);
        }

        /// <summary>
        /// récupère les infos magasins en avec stockage séparé par magasins (et surtout: coefs appliqués aux prix)
        /// </summary>
        /// <returns></returns>
        public List<MvtMagasin> GetMagasins()
        {
            // Wraps each shop of _Magasins in a new MvtMagasin, in list order, so each call
            // returns new wrapper objects.
            List<MvtMagasin> mags = new List<MvtMagasin>();
            foreach (long Mag in _Magasins)
                mags.Add(new MvtMagasin(this._DicNomMagasins[Mag], this));
            return mags;
        }

        public Dictionary<long, MvtMagasin> GetDicMagasins()
        {
            // Same as GetMagasins but keyed by shop number. _InitMagasin fills _Magasins from a
            // HashSet, so the keys are distinct.
            Dictionary<long, MvtMagasin> mags = new Dictionary<long, MvtMagasin>();
            foreach (long Mag in _Magasins)
                mags.Add(Mag, new MvtMagasin(this._DicNomMagasins[Mag], this));
            return mags;
        }

        public List<long> GetMagasinsActif()
        {
            // Scans every known shop, not only _Magasins, and keeps those whose ActifPlan flag is
            // set.
            List<long> mags = new List<long>();
            foreach (KeyValuePair<long, InfoMagasin> keyMag in _DicNomMagasins)
            {
                if (keyMag.Value.ActifPlan)
                    mags.Add(keyMag.Value.No_Magasin);
            }
            return mags;
        }
        public List<string> GetMagasinsActifString()
        {
            // Same selection as GetMagasinsActif, with the numbers turned into strings.
            List<string> mags = new List<string>();
            foreach (KeyValuePair<long, InfoMagasin> keyMag in _DicNomMagasins)
            {
                if (keyMag.Value.ActifPlan)
                    mags.Add(keyMag.Value.No_Magasin.ToString());
            }
            return mags;
        }
        /// <summary>
        /// Sélectionne / déselectionne tous les magasins
        /// </summary>
        public void SetAllMagasins(bool Actif)
        {
            // Applies SetMagasinCheck to every known shop, whatever its current state.
            foreach (var mag in _DicNomMagasins)
            {
                SetMagasinCheck(mag.Value, Actif);
            }
        }

        public void SetMagasins(long No_Magasin, bool Actif)
        {
            // Shop numbers that are not in _DicNomMagasins are ignored.
            if (_DicNomMagasins.ContainsKey(No_Magasin))
                SetMagasinCheck(_DicNomMagasins[No_Magasin], Actif);
        }

        /// <summary>
        /// Récupère la liste des codes ent de la piece
        /// </summary>
        /// <returns>Retourne la liste des doisifs</returns>
        public List<long> GetListCodeEnt()
        {
            // Returns each distinct code_ent of the entry's mvtmagasin rows. The cast requires
            // every row to have a non-null code_ent.
            HashSet<long> ListCodeEnt = new HashSet<long>();
            foreach (TClassTable MvtMagasin in (TClassTables)_MvtEnt.GetTables("mvtmagasin"))
            {
                long CodeEnt = (long)MvtMagasin["code_ent"];
                if (!ListCodeEnt.Contains(CodeEnt))
                    ListCodeEnt.Add(CodeEnt);
            }

            return ListCodeEnt.ToList();
        }


        /// <summary>
        /// Fonction appelé lorsqu'on a besoin de recharger les monnaies (monnaies changées sur d'autres magasins...)
        /// </summary>
        public void ReloadMonnaies()
        {
            lock (MutexRead)
            {
                // Only raises the flag; the currencies are actually reloaded on the next
                // LoadMonnaies, that is, on the next model load.
                _ReloadMonnaies = true;
            }
        }


        // Update les dics de monnaies
        private void LoadMonnaies(ContexteMetier Contexte)
        {
            lock (MutexRead)
            {
                // Est-ce que les autres monnaies à changer ?
                if (_ReloadMonnaies == false && _DicMonnaies != null)
                    return;

                // Liste toutes les monnaies (magasins)
                HashSet<long> HashMonnaie = new HashSet<long>();
                // Reads the distinct currency numbers and skips the rest of the work when
                // currencies are already loaded and no reload was requested.
                Contexte.SQLReader("select no_monnaies FROM monnaies", data =>
                {
                    long NoMonnaies = data.DataReader.GetInt64(0);
                    if (!HashMonnaie.Contains(NoMonnaies))
                        HashMonnaie.Add(NoMonnaies);
                });

                // Parities are loaded at _DateValeur only when more than one currency exists. With
                // zero or one currency, _DicMonnaies is set to an empty dictionary.
                if (HashMonnaie.Count > 1)
                {

                    Dictionary<long, MetierMonnaiesParites> dico = new Dictionary<long, MetierMonnaiesParites>();
                    // Récupère tous les paramètres pour les monnaies via la date de valeur
                    foreach (long NoMonnaies in HashMonnaie)
                    {
                        MetierMonnaiesParites Parite = MetierMonnaiesParites.LoadFromParite(Contexte, NoMonnaies, _DateValeur);
                        dico.Add(NoMonnaies, Parite);
                    }

                    // The new dictionary replaces the old one only after it is fully built.
                    _DicMonnaies = dico;
                }
                else
                {
                    // Nouvelle instance de la classe pour ne pas modifier la liste de l'enfant
                    _DicMonnaies = new Dictionary<long, MetierMonnaiesParites>();
                }

                // Désactive le reload des monnaies
                _ReloadMonnaies = false;
            }
        }

        #endregion

        #region Méthodes publiques
        /// <summary>
        /// Indique si les magasins actifs du plan utilisent une seule monnaie
        /// </summary>
        public bool IsMonnaieUnique()
        {
            // Counts the distinct currencies of the active shops. For example, active shops with
            // currencies 1 and 1 give true, 1 and 2 give false, and no active shop gives a count
            // of 0, which returns true.
            HashSet<long> ListMonnaie = new HashSet<long>();
            foreach (KeyValuePair<long, InfoMagasin> kMagasin in _DicNomMagasins)
            {
                if (kMagasin.Value.ActifPlan && !ListMonnaie.Contains(kMagasin.Value.No_Monnaies))
                {
                    ListMonnaie.Add(kMagasin.Value.No_Monnaies);
                }
            }

            return ListMonnaie.Count <= 1;
        }
        #endregion

        #region Méthodes Access
        /// <summary>
        /// Creation de update EntTraBar
        /// </summary>
        /// <param name="Libelle"></param>
        /// <param name="No_Collection"></param>
        /// <param name="TypeUniversalMvt"></param>
        /// <param name="Date"></param>
        /// <param name="Coef_PA"></param>
        /// <param name="no_EntTraBar"></param>
        /// <returns></returns>
        public static InstructionUpdate EntTraBar(string Libelle, string No_Collection, TypeUniversalMvt TypeUniversalMvt, DateTime Date, decimal Coef_PA, string no_EntTraBar)
        {
            // Builds an update of the enttrabar row no_EntTraBar. The label is lowercased, the
            // date and coefficient are formatted by StringSQL, and the movement subtype is stored
            // as its integer value.
            InstructionUpdate EntTra = new InstructionUpdate("enttrabar", new Field[] { new Field("libelle", Libelle.ToLower()),
                                                             new Field("no_collection", No_Collection),
                                                             new Field("soustype", (int)TypeUniversalMvt),
                                                             new Field("date", StringSQL.FormatSQLDate(Date)),
                                                             new Field("coef_pa", StringSQL.FormatSQLDecimal(Coef_PA)) },
                                                             no_EntTraBar);

            return EntTra;
        }

        /// <summary>
        /// Creation de update TraCode
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Qte"></param>
        /// <param name="No_MagasinEme"></param>
        /// <param name="No_MagasinRec"></param>
        /// <param name="No_EntTraBar"></param>
        /// <param name="No_TraCode"></param>
        /// <returns></returns>
        public static InstructionUpdate TraCode(string Code, int Qte, string No_MagasinEme, string No_MagasinRec, string No_EntTraBar, string No_TraCode)
        {
            // The emitting shop is written to no_magasinlien and the receiving shop to no_magasin,
            // and the quantity goes into qte_d as text.
            InstructionUpdate TraCode = new InstructionUpdate("tracode", new Field[] { new Field("code", Code.ToLower()), new Field("qte_d", Qte.ToString()),
                                                              new Field("no_magasinlien", No_MagasinEme),
                                                              new Field("no_magasin", No_MagasinRec),
                                                              new Field("no_enttrabar", No_EntTraBar) },
                                                              No_TraCode);

            return TraCode;
        }

        // This can ONLY be used in cases wher Code is not NULL
        public static InstructionInsert EntTraBar(string Libelle, string No_Collection, DateTime Date, decimal Coef_PA, MetierMvt.TypeUniversalMvt TypeUniversalMvt, string Code, int Qte, string No_MagasinD, string No_MagasinC)
        {
            // Inserts the header with maj set to -1. A tracode line is nested as a child
            // instruction only when Code is not empty, so an empty code inserts the header alone.
            InstructionInsert EntTra = new InstructionInsert("enttrabar", new Field("libelle", Libelle.ToLower()), new Field("no_collection", No_Collection), new Field("date", StringSQL.FormatSQLDate(Date)), new Field("coef_pa", StringSQL.FormatSQLDecimal(Coef_PA)), new Field("maj", -1), new Field("soustype", (int)TypeUniversalMvt));
            if (Code != "")
                EntTra.Instructions.Add(new InstructionInsert("tracode", new Field("code", Code.ToLower()), new Field("qte_d", Qte.ToString()), new Field("no_magasinlien", No_MagasinD), new Field("no_magasin", No_MagasinC)));

            return EntTra;
        }

        /// <summary>
        /// This can ONLY be used in cases wher Code is not NULL
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Qte"></param>
        /// <param name="No_MagasinEme"></param>
        /// <param name="No_MagasinRec"></param>
        /// <param name="No_EntTraBar"></param>
        /// <returns></returns>
        public static InstructionInsert TraCode(string Code, int Qte, string No_MagasinEme, string No_MagasinRec, string No_EntTraBar)
        {
            // Inserts a tracode line on its own, tied to an existing header through an explicit
            // enttrabar number, with the same emitting and receiving mapping as the update.
            return new InstructionInsert("tracode", new Field("code", Code.ToLower()), new Field("qte_d", Qte.ToString()), new Field("no_magasinlien", No_MagasinEme), new Field("no_magasin", No_MagasinRec), new Field("No_enttrabar", No_EntTraBar));
        }
        #endregion
    }
}
