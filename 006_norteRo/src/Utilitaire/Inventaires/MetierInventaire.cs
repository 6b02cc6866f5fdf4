/*
 * Manages stock inventories: an invent row with one invmagasin child per store, per-article counts
 * in invnewarticle, and the models covered in invnewcritmod. LoadInvent or CreateInvent builds the
 * _Inventaires table set. After a load, the EvApresLoad handler fills _DicMagasin by store number
 * and attaches a MetierEntrer reception, either loaded through no_entmvt or newly created, with
 * one header per store. PreparationInventaire writes the computed stock (qsr, qsb, pamp, qtransit)
 * per article and store. _MAJInvBar adds scanned barcode counts from invcode into qsi, and
 * AjustementAutomatique posts qsi-qsr differences as reception details and adds them back into
 * qsr. Writes are collected as Instructions and sent through SauvegardeParBlock or
 * SendToReplicateur inside transactions, which are rolled back on CancelException and rolled back
 * and rethrown on any other exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using logger;
using Filters;
using TemplateObjet;
using RepCommon;
using static RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using LoadResources;
using TemplateObjet.API;

namespace norteRo.Utilitaire.Inventaires
{
    /// <summary>
    /// The Get/Set accessors below all read or write row 0 of _Inventaires. They only work once
    /// NewClass has built the table set and a row exists, either from Load or from the
    /// AddNewClassTable call in CreateInvent.
    /// </summary>
    public class MetierInventaire : CMetier
    {
        /// <summary>
        /// AjustementAutomatique reads the columns by position: 0 no_critmod, 1 no_invmagasin, 2
        /// no_article, 3 no_libtaille, 4 no_magasin, 5 size order, 6 qsi - qsr, 7 no_monnaies.
        /// There is no WHERE clause, so the caller appends one. The aliases im, a, c, m and mag are
        /// what that WHERE and the appended filter SQL refer to.
        /// </summary>
        public const string QueryAjustement = @"SELECT a.no_critmod, ia.no_invmagasin, a.no_article, a.no_libtaille, a.no_magasin, l.ordre, ia.qsi - ia.qsr, mag.no_monnaies
                    FROM invnewarticle AS ia 
                    LEFT JOIN invmagasin AS im USING(no_invmagasin)  
                    LEFT JOIN article AS a ON (ia.no_article = a.no_article) 
                    LEFT JOIN libtaille AS l ON (l.no_libtaille = a.no_libtaille) 
                    LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) 
                    LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) 
                    LEFT JOIN magasin AS mag ON (mag.no_magasin = a.no_magasin) 
                    ";

        public const string GetFilterQuery = @"FROM article, critmod, modele";
        /// <summary>
        /// Class contenant le premier inventaire de la liste si il y en a plusieurs
        /// </summary>
        TClassTables _Inventaires;

        /// <summary>
        /// Working data for SaisieDecode. The articles it selects are grouped by store and then by
        /// invmagasin row, and NbTotal counts them so it can be the total of the second progress
        /// step.
        /// </summary>
        private class DecoteInfos
        {
            public int NbTotal = 0;
            /// <summary>
            /// The outer key is no_magasin and the inner key is no_invmagasin; the values are
            /// no_article. All three are read as strings straight from the reader and go unchanged
            /// into the decote update instructions.
            /// </summary>
            public Dictionary<string, Dictionary<string, List<string>>> NoInvArticleByMags = new Dictionary<string, Dictionary<string, List<string>>>();

        }


        /// <summary>
        /// One cell of the direct-entry grid: a single size of one model in one store. LoadCritmod
        /// fills the cells and _AjustementAutomatique consumes them. QSI, QSR and QSB are sums over
        /// invnewarticle and QSA is a sum of received quantities. QSOI and QSOA hold the values as
        /// they were at load time, and the amount posted is the gap between QSA and QSOA.
        /// </summary>
        public class SaisieDirecteInfos
        {
            public string Code_barres = "";

            /// <summary>
            /// Set from the size order (libtaille.ordre). It is the key of the cell in Entete.Datas
            /// and in the grid-wide LibTailles and CodesBarres dictionaries.
            /// </summary>
            public int PositionGrilleTaille;

            /// <summary>
            /// Null when the store has no article for this size yet. _AjustementAutomatique then
            /// adds the detail by No_LibTaille instead.
            /// </summary>
            public long? No_Article;
            /// <summary>
            /// Only set when an invnewarticle row exists for the cell. If it stays null,
            /// _AjustementAutomatique posts the reception detail but queues no qsr update.
            /// </summary>
            public long? No_InvMagasin;
            public long? No_LibTaille;
            public long? No_Magasin;
            public int QSB;
            public int QSR;

            public int QSI;
            /// <summary>
            /// LoadCritmod sets this to QSI once the invnewarticle quantities have been summed, so
            /// a caller can compare the edited QSI against the loaded one.
            /// </summary>
            public int QSOI = 0;
            public int QSA;
            /// <summary>
            /// _AjustementAutomatique posts QSA - QSOA and then raises QSOA by the same amount.
            /// With QSA 5 and QSOA 2, the detail quantity gains 3 and QSOA becomes 5, so a second
            /// pass over the same object posts nothing.
            /// </summary>
            public int QSOA = 0;
            /// <summary>
            /// Current article stock, read as COALESCE(a.stock, 0), so a size with no article shows
            /// 0.
            /// </summary>
            public int CurrentStock;
            /// <summary>
            /// Header of the store this cell belongs to. It is fixed at construction, and
            /// AjustementAutomatique reads the store currency from it.
            /// </summary>
            public readonly SaisieDirecteEnteteInfos Entete;

            public SaisieDirecteInfos( SaisieDirecteEnteteInfos entete )
            {
                Entete = entete;
            }
        }

        /// <summary>
        /// Per-store part of the grid. Datas holds the cells keyed by size position.
        /// NoArticle_PositionGr maps an article number to that position, so rows keyed by article
        /// (invnewarticle, detmvt) can find their cell.
        /// </summary>
        public class SaisieDirecteEnteteInfos
        {
            public string Nom_Magasin = "";
            public long? No_Magasin;
            /// <summary>
            /// Only AjustementAutomatique fills this, from magasin.no_monnaies; LoadCritmod leaves
            /// it null.
            /// </summary>
            public long? No_Monnaies = null;
            public Dictionary<int, SaisieDirecteInfos> Datas = new Dictionary<int, SaisieDirecteInfos>();
            /// <summary>
            /// When several cells of one store share an article, only the first position seen is
            /// kept, and later rows for that article update that cell only.
            /// </summary>
            public Dictionary<long, int> NoArticle_PositionGr = new Dictionary<long, int>();
        }

        /// <summary>
        /// Result of LoadCritmod for one model. LibTailles and CodesBarres are keyed by size
        /// position and keep the first label and the first barcode seen. NoMagasins keeps the
        /// stores in the order they were first read, alongside the Entetes lookup.
        /// </summary>
        public class SaisiesDirectes
        {
            public Dictionary<int, string> LibTailles = new Dictionary<int, string>();
            public List<long> NoMagasins = new List<long>();
            public Dictionary<long, SaisieDirecteEnteteInfos> Entetes = new Dictionary<long, SaisieDirecteEnteteInfos>();
            public Dictionary<int, string> CodesBarres = new Dictionary<int, string>();
        }

        /// <summary>
        /// Table description of invent. Each construction adds a child invmagasin collection
        /// through Ref_InvMagasin and calls SetLecture on the parent with "stat" and 0.
        /// </summary>
        private class Ref_Invent : TRefTable
        {
            public Ref_Invent()
                : base("invent")
            {
                EvConstruction += (object sender, TRefTable.EventArgsConstruction e) =>
                {
                    new TClassTables(e.Parent, new Ref_InvMagasin());
                    e.Parent.SetLecture("stat", 0);
                };
            }
        }

        /// <summary>
        /// Table description of invmagasin, the per-store child of invent. Its construction handler
        /// adds nothing.
        /// </summary>
        private class Ref_InvMagasin : TRefTable
        {
            public Ref_InvMagasin()
                : base("invmagasin")
            {
                EvConstruction += (object sender, TRefTable.EventArgsConstruction e) =>
                {
                };
            }
        }

        /// <summary>
        /// Filled only by LoadCompatibleInventaire; until then it holds a default Inventaire.
        /// </summary>
        public Inventaire CompatibleInventaire = new Inventaire();
        /// <summary>
        /// Tables invmagasin de l'inventaire, par numéro de magasin
        /// </summary>
        Dictionary<long, TClassTable> _DicMagasin = new Dictionary<long, TClassTable>();

        /// <summary>
        /// Reception that takes the stock adjustments. It is null until the EvApresLoad handler
        /// runs, which is why ListCheckData, AjustementAutomatique and _AjustementAutomatique test
        /// it first.
        /// </summary>
        internal norteRo.Metier.Mouvement.MetierEntrer _MetierEntrer;
        /// <summary>
        /// Constructeur privé
        /// </summary>
        private MetierInventaire()
            : base()
        {
            // Tags this object's saves as inventory jobs; _MAJInvBar and ConversionInventaire also
            // pass this job type explicitly.
            JobTypes = JobTypes.Inventaire;
            // Runs after each Load. It rebuilds the store map and attaches the reception that
            // adjustments are posted to.
            EvApresLoad += (object sender, ContexteMetierForLoadEventArgs e) =>
            {
                // The handler can run again on a reload. Without this Clear, _DicMagasin.Add would
                // throw for stores already in the map.
                _DicMagasin.Clear();
                // An inventory that already has a reception reloads it, with all headers sharing
                // its multi-entry. Otherwise a new reception is set up as an inventory-opening
                // movement with multi mode on and no supplier.
                if (_Inventaires[0]["no_entmvt"] != null)
                    _MetierEntrer = norteRo.Metier.Mouvement.MetierEntrer.LoadReceptionMultiEnt( e.ContexteMetier , (long)_Inventaires[0]["no_entmvt"]);
                else
                {

                    _MetierEntrer  = norteRo.Metier.Mouvement.MetierEntrer.CreateReception(e.ContexteMetier);
                    _MetierEntrer.SetAllFlagType(TypeMvt.InventaireOuverture);
                    _MetierEntrer.SetAllMulti(true);
                    // An empty CollectionDefaut leaves the collection unset. Any other value must
                    // parse as a long, or Convert.ToInt64 throws and the load fails.
                    if (e.ContexteMetier.UserParams.LocalComportement.CollectionDefaut != "")
                        _MetierEntrer.SetAllNoCollection(Convert.ToInt64(e.ContexteMetier.UserParams.LocalComportement.CollectionDefaut));
                    _MetierEntrer.SetAllNoFournisseur(null);
                }
                // The reception always takes the inventory date, even when it was loaded from an
                // existing no_entmvt.
                _MetierEntrer.SetAllDateEnt(GetInventDate());
                string lib = GetInventLibelle();
                // The reception label is cut to at most 50 characters: a 72-character inventory
                // label keeps its first 50, and a 20-character label is kept whole.
                _MetierEntrer.SetAllLibelle(lib.Substring(0, Math.Min(lib.Length, 50)));
                // Every invent row and each of its invmagasin children is registered. A store
                // number that appears twice across rows makes Dictionary.Add throw. Each store
                // also gets a reception header, so ListCheckData can later compare the two sets.
                foreach (TClassTable tab in _Inventaires)
                {
                    foreach (TClassTable magasin in tab.GetTables("invmagasin"))
                    {
                        _DicMagasin.Add((long)magasin["no_magasin"], magasin);
                        _MetierEntrer.AddEntete((long)magasin["no_magasin"], null);
                    }
                }
            };
            // The reception is closed inside the inventory's own save transaction, before commit,
            // and only when the inventory has reached Valide. A failure there stops the commit of
            // the inventory as well.
            EvApresSauvegardeAvantCommit += ( sender ,  e) =>
                {
                    if (GetInventState() == InventaireStates.Valide && _MetierEntrer != null)
                    {
                        _MetierEntrer.Cloture(e.ContexteMetier);
                    }
                };
        }
        /// <summary>
        /// Returns code 10 once for each store that still has a reception header but no longer has
        /// an invmagasin row. For example, headers for stores 3 and 7 with only store 3 in
        /// _DicMagasin give [10]. The list is empty when no reception is attached.
        /// </summary>
        [ErreurAttribut("10 : La suppression d'un magasin de l'inventaire n'est pas possible après la réalisation d'une corrections de stock")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> Liste = new List<int>();
            if (_MetierEntrer != null)
            {
                foreach (long noMagasin in _MetierEntrer.Magasins())
                {
                    if (_DicMagasin.ContainsKey(noMagasin) == false)
                    {
                        Liste.Add(10);
                    }
                }
            }
            return Liste;
        }
        /// <summary>
        /// Builds the invent table set with Ref_Invent and keeps it in _Inventaires. Every accessor
        /// and processing method in this class reads that field.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Inventaires = new TClassTables(Parent, new Ref_Invent(), ContexteCMetier);
            return new TClassTable[] { _Inventaires };
        }

        public string GetInventLibelle()
        {
            return (string)_Inventaires[0]["libelle"];
        }

        public DateTime GetInventDate()
        {
            // An unboxing cast: it throws if the date column is null.
            return (DateTime)_Inventaires[0]["date"];
        }

        public InventaireStates GetInventState()
        {
            // The state is stored as an int and unboxed as int before the cast to the enum, so a
            // null column throws here.
            return (InventaireStates)(int)_Inventaires[0]["state"];
        }

        public string GetInventFiltreXML()
        {
            return (string)_Inventaires[0]["filtre"];
        }

        public long GetInventNoMonnaies()
        {
            // Throws when no_monnaies is null. PreparationInventaire and ConversionInventaire fill
            // it through AddInvent.
            return (long)_Inventaires[0]["no_monnaies"];
        }

        /// <summary>
        /// Null for a row that has not been saved yet. Several queries concatenate this value
        /// straight into their SQL text.
        /// </summary>
        public long? GetInventNoInvent()
        {
            return (long?)_Inventaires[0]["no_invent"];
        }

        public long? GetInventNoEntMvt()
        {
            return (long?)_Inventaires[0]["no_entmvt"];
        }


        /// <summary>
        /// Old-format inventories keep this flag false. ConversionInventaire only proceeds while it
        /// is false and sets it to true in its last update.
        /// </summary>
        private bool GetInventNewFormat()
        {
            return (bool)_Inventaires[0]["newformat"];
        }
        public void SetInventLibelle(string Libelle)
        {
            // The label is stored trimmed and lowercased: "  Rayon A " becomes "rayon a".
            // PreparationInventaire lowercases the per-store labels it builds in the same way.
            _Inventaires[0]["libelle"] = Libelle.Trim().ToLower();
        }
        public void SetInventDate(DateTime Date)
        {
            // Only the date part is kept, so any time of day passed in is dropped.
            _Inventaires[0]["date"] = Date.Date;
        }
        public void SetInventState(InventaireStates InventaireStates)
        {
            _Inventaires[0]["state"] = (int)InventaireStates;
        }
        public void SetInventFiltreXML(string FiltreXML)
        {
            _Inventaires[0]["filtre"] = FiltreXML;
        }
        public void SetInventNoMonnaies(long No_Monnaies)
        {
            _Inventaires[0]["no_monnaies"] = No_Monnaies;
        }
        public void SetInventNoEntMVt(long? No_EntMvt)
        {
            _Inventaires[0]["no_entmvt"] = No_EntMvt;
        }
        private void SetInventNewFormat()
        {
            // CreateInvent sets this so new inventories use the invnewarticle/invnewcritmod layout
            // from the start.
            _Inventaires[0]["newformat"] = true;
        }
        /// <summary>
        /// Permet de charger un inventaire
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="No_Invent">Code à charger, dans le cas ou cette chaine est vide il s'agit d'une création</param>
        public static MetierInventaire LoadInvent(ContexteMetier ContexteMetier, string No_Invent)
        {
            // Single quotes are doubled so the value stays one SQL literal, and null is treated as
            // an empty string. The EvApresLoad handler registered in the constructor then fills
            // _DicMagasin and _MetierEntrer.
            MetierInventaire metierInvent = new MetierInventaire();
            string noInventSql = (No_Invent ?? "").Replace("'", "''");
            metierInvent.Load(ContexteMetier, new ChampWhere("invent", "invent.no_invent = '" + noInventSql + "'"));
            return metierInvent;
        }
        /// <summary>
        /// Permet de créer un nouveau inventaire
        /// </summary>
        public static MetierInventaire CreateInvent()
        {
            MetierInventaire metierInvent = new MetierInventaire();
            // Adds the row 0 that every accessor expects, since this path runs no Load.
            metierInvent._Inventaires.AddNewClassTable();
            metierInvent.SetInventNewFormat();
            return metierInvent;
        }

        public static ULogInfo MAJInvBar( ContexteMetier ContexteMetier, string No_EntInvbar ,  bool ForceMaj ,bool Nur = false )
        {
            // Quotes are doubled and null becomes empty, as in LoadInvent. If the barcode entry
            // has no row or no linked inventory, no_invent is null and only a warning is logged.
            string noEntInvbarSql = (No_EntInvbar ?? "").Replace("'", "''");
            long? no_invent = (long?)ContexteMetier.SQLReader("SELECT no_invent FROM entinvbar WHERE no_entinvbar = '" + noEntInvbarSql + "'");
            if (no_invent != null)
            {
                MetierInventaire metierInvent = new MetierInventaire();
                // The load is restricted to the invmagasin row of the entry's own store.
                // IsControleWhere is turned off before calling Load with these conditions.
                metierInvent.IsControleWhere = false;
                metierInvent.Load(ContexteMetier, new ChampWhere("invent", "invent.no_invent = " + no_invent),
                                                  new ChampWhere("invmagasin", "invmagasin.no_magasin IN(SELECT no_magasin FROM entinvbar WHERE no_entinvbar = '" + noEntInvbarSql  + "')"));
                
                // Runs the update as a normal update (annuler false). Nur restricts it to codes
                // whose low bits match ContexteMetier.NUR.
                return metierInvent._MAJInvBar(ContexteMetier, No_EntInvbar, ForceMaj ,Nur , false );
            }
            else
            {
                ContexteMetier.Logs.Warning("la saisie " + No_EntInvbar + " n'a pas d'inventaire de liée");
                return ContexteMetier.Logs.GetUlogInfo();
            }
            
        }

        /// <summary>
        /// Adds the scanned counts of one barcode entry into invnewarticle.qsi for its store, using
        /// the qte_d and qte_m columns of invcode. The entry's header row is read first, then every
        /// code is classified. Unknown, duplicate and out-of-inventory codes are only reported; the
        /// rest become qsi and qte_m updates saved in a single transaction. With annuler set, the
        /// same amounts are subtracted instead of added.
        /// </summary>
        ULogInfo _MAJInvBar(ContexteMetier ContexteMetier, string NoEntInvBar, bool ForceMaj, bool Nur = false  , bool annuler = false  )
        {
            // The log scope stays open for the whole method, so every early return and the final
            // one return the log collected here through log1.
            using (var log = ContexteMetier.UseLog("MAJ-INV", true, true))
            {

                logger.ULog log1 = ContexteMetier.Logs;
                // Returns before any progress setup or transaction when no entry is given.
                if (NoEntInvBar == "" || NoEntInvBar == null)
                {
                    log1.Info("Aucun fichier à mettre à jour");
                    return log1.GetUlogInfo();
                }
                string noEntInvBarSql = NoEntInvBar.Replace("'", "''");
                // Cancel mode forces ForceMaj. Each code then uses its full qte_d and ignores the
                // maj condition, so the whole entry is taken back out of qsi.
                if( annuler )
                {
                    log1.Info("Mode annulation");
                    ForceMaj = true;
                }

                // Two progress steps are declared, and step 0 is resized later to the number of
                // codes to process.
                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Inventaire"), LoadPack.Translate("Calcule des inventaires"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des inventaires dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);

                log1.Info(LoadPack.Translate("Mise à jour du fichier inventaire"));
                // Defaults to the replication store number. The header query below replaces it
                // with the entry's store, and that value goes into the article join and into
                // SauvegardeParBlock.
                string no_magasin = ContexteMetier.RepNoMagasin;
                bool cancelException = false;
                try
                {
                    string LibelleFichier = "";
                    string noInvMagasin = "";
                    string magasin = "";
                    string LibelleInvent = "";
                    // Reader columns: 0 entry label, 1 store number, 2 store code, 3 inventory
                    // label, 4 no_invmagasin, 5 newformat, 6 to 8 store name, town and company,
                    // which PMagasin formats into magasin.
                    ContexteMetier.SQLReader("SELECT e.libelle, m.no_magasin, m.code_magasin, i.libelle, im.no_invmagasin, i.newformat, m.nom, m.ville, m.t_nomsociete "
                                             + "FROM entinvbar AS e "
                                             + "LEFT JOIN magasin AS m ON (m.no_magasin = e.no_magasin) "
                                             + "LEFT JOIN invent AS i ON (i.no_invent = e.no_invent) "
                                             + "LEFT JOIN invmagasin AS im ON (im.no_invent = e.no_invent AND im.no_magasin = m.no_magasin) "
                                             + "WHERE e.no_entinvbar = '" + noEntInvBarSql + "'",
                                                (SQLReaderResult data) =>
                                                {
                                                    LibelleFichier = data.DataReader.GetString(0);
                                                    no_magasin = data.DataReader.GetString(1);
                                                    magasin = ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, data.DataReader.GetInt32(2), data.DataReader.GetString(6), data.DataReader.GetString(7), data.DataReader.GetString(8));
                                                    LibelleInvent = data.DataReader.IsDBNull(3) ? null : data.DataReader.GetString(3);
                                                    noInvMagasin = data.DataReader.IsDBNull(4) ? null : data.DataReader.GetString(4);
                                                    // The warnings only apply when the entry is linked
                                                    // to an inventory (newformat not null): either the
                                                    // inventory is in the old format, or it has no
                                                    // invmagasin row for this store.
                                                    if (data.DataReader.IsDBNull(5) == false)
                                                    {
                                                        if (data.DataReader.GetBoolean(5) == false)
                                                        {
                                                            log1.Warning(LoadPack.StringFormat("L'inventaire n'a pas le bon format"));
                                                        }
                                                        if (noInvMagasin == null)
                                                        {
                                                            log1.Warning(LoadPack.Translate("L'inventaire disponible sur ce poste ou le magasin ne correspond pas!"));
                                                        }
                                                    }
                                                });

                    // magasin stays empty when no entry row was found, because the callback never
                    // ran.
                    if (magasin == "")
                    {
                        log1.Warning(LoadPack.Translate("Le fichier d'inventaire spécifié est introuvable !"));
                    }
                    // An inventory label, an invmagasin row and a known store are all needed. If
                    // any one is missing, only warnings are logged and nothing is written.
                    if (LibelleInvent == null)
                    {
                        log1.Warning(LoadPack.StringFormat("Aucun inventaire n'a été sélectionné. La mise à jour du fichier «{0}» pour le magasin {1} n'est donc pas possible !", LibelleFichier, magasin));
                    }
                    else if (noInvMagasin != null && magasin != "")
                    {
                        log1.Info(LoadPack.StringFormat("Fichier «{0}», concernant le magasin {1} et l'inventaire «{2}»...", LibelleFichier, magasin, LibelleInvent));

                        // Sets the progress total. When Nur is false the text becomes "True or
                        // ...", so every non-quarantined code is counted. When Nur is true, only
                        // codes whose no_invcode masked with 16383 (the low 14 bits) equals NUR
                        // are counted.
                        ContexteMetier.SQLReader("SELECT count(*) FROM invcode AS ic WHERE no_entinvbar = '" + noEntInvBarSql + "' and ic.quarantaine = 0 and (" + (!Nur).ToString() + " or (ic.no_invcode & 16383) = " + ContexteMetier.NUR + ")",
                                                 (SQLReaderResult data) =>
                                                 {
                                                     ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, data.DataReader.GetInt64(0));
                                                 });

                        // critmods collects models that were scanned but are not part of the
                        // inventory, codesd collects barcodes that match several codes, and codesi
                        // collects barcodes that match none. All three are reported after the
                        // transaction.
                        HashSet<long> critmods = new HashSet<long>();
                        List<string> codesd = new List<string>();
                        List<string> codesi = new List<string>();

                        // One row per invcode line. The count of matching codes (types up to 2,
                        // 10, or 14 and above) detects ambiguity. inc.no_critmod is non-null only
                        // when the model belongs to this inventory, and a.no_article is non-null
                        // only when the article already exists in the entry's store.
                        string query = "SELECT no_invcode, count(no_code) , cc.no_critmod, inc.no_critmod, ic.code, a.no_article, cc.no_libtaille, ic.qte_d, ic.qte_m"
                                        + "\nFROM invcode AS ic"
                                        + "\nLEFT JOIN code AS co ON((co.type <= 2 or co.type = 10 or co.type >= 14) AND ic.code = co.code)"
                                        + "\nLEFT JOIN critcode AS cc USING(no_code)"
                                        + "\nLEFT JOIN invnewcritmod AS inc ON(inc.no_critmod = cc.no_critmod AND inc.no_invent = " + GetInventNoInvent() + ")"
                                        + "\nLEFT JOIN article AS a ON(cc.no_critmod = a.no_critmod AND a.no_libtaille = cc.no_libtaille AND a.no_magasin = " + no_magasin 
                                        + ")\n"
                                        + "\nWHERE no_entinvbar = '" + noEntInvBarSql + "' and ic.quarantaine = 0 and (" + (!Nur).ToString() + " or (ic.no_invcode & 16383) = " + ContexteMetier.NUR + ")";

                        // Without ForceMaj, lines whose maj marks them as OpMaj.Conservation are
                        // left out.
                        if (ForceMaj == false)
                        {
                            query += " AND maj <> '" + Convert.ToInt32(OpMaj.Conservation) + "'";
                        }
                        query += " GROUP BY no_invcode, cc.no_critmod, inc.no_critmod, ic.code, a.no_article, cc.no_libtaille";

                        // All writes for the entry collect in imaginvent and are sent in one
                        // SauvegardeParBlock call, so nothing reaches the database until commit.
                        Instructions imaginvent = new Instructions();
                        base.BeginTransation(ContexteMetier, true, true);
                        try
                        {
                            ContexteMetier.SQLReader(query,
                                                     (SQLReaderResult data) =>
                                                     {
                                                         string code = data.DataReader.GetString(4).Trim();
                                                         // No critcode row matched: the barcode is unknown.
                                                         // It counts as processed and is listed once in the
                                                         // warnings.
                                                         if (data.DataReader.IsDBNull(2))
                                                         {
                                                             ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;

                                                             if (codesi.Contains(code) == false)
                                                             {
                                                                 codesi.Add(code);
                                                             }

                                                         }
                                                         else if (data.DataReader.GetInt64(1) > 1)
                                                         {
                                                             if (codesd.Contains(code) == false)
                                                             {
                                                                 codesd.Add(code);
                                                             }

                                                         }
                                                         else
                                                         {
                                                             ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                                                             long no_critmod = data.DataReader.GetInt64(2);
                                                             // The model exists but has no invnewcritmod row for
                                                             // this inventory, so its quantity is skipped and the
                                                             // model is reported.
                                                             if (data.DataReader.IsDBNull(3))
                                                             {
                                                                 if (critmods.Contains(no_critmod) == false)
                                                                 {
                                                                     critmods.Add(no_critmod);
                                                                 }

                                                             }
                                                             else
                                                             {


                                                                 // When the store has no article for this size yet,
                                                                 // an InstArticleSansPrix insert for the model, store
                                                                 // and size is queued first. The same MagicField
                                                                 // object tete goes both into that insert and into
                                                                 // the invnewarticle fields.
                                                                 string no_article = data.DataReader.IsDBNull(5) ? null : data.DataReader.GetString(5);
                                                                 InsUpdateMagic mAGICInsert = new InstArticleSansPrix(no_critmod.ToString(), no_magasin, data.DataReader.GetString(6));

                                                                 var tete = new MagicField("no_article", (no_article == null ? "" : no_article));

                                                                 mAGICInsert.Fields.Add(tete);

                                                                 if (no_article == null)
                                                                 {
                                                                     imaginvent.Add(mAGICInsert);
                                                                 }
                                                                 var field = new Fields();

                                                                 field.Add(tete);
                                                                 field.Add(new Field("no_invmagasin", noInvMagasin));

                                                                 // With ForceMaj the full scanned quantity is used,
                                                                 // otherwise only the part not yet posted. For qte_d
                                                                 // 8 and qte_m 5, a normal run adds 3 and ForceMaj
                                                                 // adds 8.
                                                                 int qte_r = 0;

                                                                 int qte_d = data.DataReader.GetInt32(7);

                                                                 int qte_m = data.DataReader.GetInt32(8);

                                                                 if (ForceMaj)
                                                                 {
                                                                     qte_r = qte_d;
                                                                 }
                                                                 else
                                                                 {

                                                                     qte_r = qte_d - qte_m;
                                                                 }
                                                                 // A line whose remaining quantity is zero queues no
                                                                 // write at all.
                                                                 if (qte_r != 0)
                                                                 {
                                                                     // Added to qsi with the "+" operator, negated in
                                                                     // cancel mode: qte_r 8 gives qsi += -8.
                                                                     field.Add(new UField("qsi", annuler ? -qte_r : qte_r , "+"));
                                                                     InstInsertToUpdateMagic instInsUpNI = new InstInsertToUpdateMagic("invnewarticle", field);
                                                                     instInsUpNI.ForceUpdateMaster = false;

                                                                     imaginvent.Add(instInsUpNI);
                                                                     // qte_m records what has been posted. ForceMaj sets
                                                                     // it to qte_r, and a normal run increments it, so
                                                                     // for qte_d 8 and qte_m 5 it ends at 8 either way.
                                                                     InsUpdateMagic instInsUpD = new InsUpdateMagic("invcode",
                                                                                                                    new Field[] { ForceMaj ? new Field("qte_m", qte_r) : new UField("qte_m", qte_r, "+") },
                                                                                                                    data.DataReader.GetString(0));
                                                                     imaginvent.Add(instInsUpD);

                                                                 }

                                                             }
                                                         }
                                                     });

                            // The entry is flagged with maj 2 and quarantaine 1 even if no line
                            // produced a quantity.
                            imaginvent.Add(new InsUpdateMagic("entinvbar", new Field[] { new Field("maj", 2), new Field("quarantaine", 1) }
                                                        , NoEntInvBar));


                            // Instructions are flushed in blocks of 1000 against the entry's
                            // store.
                            base.SauvegardeParBlock(1000, imaginvent, new string[] { no_magasin }, JobTypes: JobTypes.Inventaire);
                            try
                            {

                                // A cancel at commit rolls back and leaves the warnings below
                                // still logged. Any other error rolls back and goes up to the
                                // outer catch, which logs it.
                                base.Commit();
                            }
                            catch (CancelException)
                            {
                                base.RollBack();
                            }
                            catch
                            {
                                base.RollBack();
                                throw;
                            }
                        }
                        catch (CancelException)
                        {
                            base.RollBack();
                        }
                        catch
                        {
                            base.RollBack();
                            throw;
                        }
                        // The code lists are sorted so the warning text has a stable order.
                        if (codesi.Count > 0)
                        {
                            var ls = new List<string>(codesi);
                            ls.Sort();
                            log1.Warning(LoadPack.StringFormat("Liste des codes barres inconnus dans l'inventaire : {0}", StringSQL.GenerationIN(ls)));
                        }

                        if (codesd.Count > 0)
                        {
                            var ls = new List<string>(codesd);
                            ls.Sort();
                            log1.Warning(LoadPack.StringFormat("Liste des codes barres en doublons ou de type \"double\" : {0}", StringSQL.GenerationIN(ls)));
                        }
                        if (critmods.Count > 0)
                        {

                            // The out-of-inventory models are logged one per line as the
                            // uppercased model code followed by its level labels, sorted by code
                            // and labels.
                            log1.Info(LoadPack.Translate("Les modèles suivants ne font pas partie de l'inventaire : "));
                            ContexteMetier.SQLReader("SELECT mod.code_modele, n1.libelle AS niv1, n2.libelle AS niv2, n3.libelle AS niv3, n4.libelle AS niv4 "
                                + "FROM critmod AS cm   "
                                + "LEFT JOIN modele AS mod ON (mod.no_modele = cm.no_modele) "
                                + "LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = cm.no_niveau1) "
                                + "LEFT JOIN niveau2 AS n2 ON (n2.no_niveau2 = cm.no_niveau2) "
                                + "LEFT JOIN niveau3 AS n3 ON (n3.no_niveau3 = cm.no_niveau3) "
                                + "LEFT JOIN niveau4 AS n4 ON (n4.no_niveau4 = cm.no_niveau4) "
                                + "WHERE cm.no_critmod IN(" + StringSQL.GenerationIN(critmods) + ") " + "ORDER BY  mod.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle",
                                          (SQLReaderResult data) =>
                                          {
                                              log1.Warning(LoadPack.StringFormat("{0} {1}",
                                                        data.DataReader.GetString(data.DataReader.GetOrdinal("code_modele")).ToUpper(),
                                                        FormatString.SansChaineVide(
                                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv1")),
                                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv2")),
                                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv3")),
                                                            data.DataReader.GetString(data.DataReader.GetOrdinal("niv4")))));
                                          });
                        }

                        log1.Info(LoadPack.Translate("Mise à jour terminée"));
                    }
                }
                catch (Exception e)
                {
                    // Each exception in the InnerException chain is logged with newlines turned
                    // into <br/>. Outside cancel mode, non-cancel errors are swallowed and the
                    // method still returns the log.
                    if( e is CancelException)
                        cancelException = true;
                    while( e != null )
                    {

                        log1.Error( e.Message.Replace("\n" , "<br/>") + "<br/><br/><i>" + e.Source.Replace("\n", "<br/>") + e.StackTrace.Replace("\n", "<br/>") +"</i>");
                        e = e.InnerException;
                    }
                    // In cancel mode a real error is rethrown so AnnuleEntEntBar rolls back that
                    // entry's transaction.
                    if (annuler && !cancelException)
                        throw;
                }
                finally
                {
                    // A cancel is always turned into a new CancelException thrown from finally,
                    // after logging. This skips the return, so callers always see the
                    // cancellation.
                    if (cancelException)
                    {
                        throw new CancelException(false);
                    }
                }
                return log1.GetUlogInfo();
            }
        }
        /// <summary>
        /// Retourne une instruction ajoutant une quantité au stock ordinateur d'un article de l'inventaire
        /// </summary>
        /// <param name="QteOrdi"></param>
        /// <param name="No_InvMagasin"></param>
        /// <param name="No_Article"></param>
        /// <returns></returns>
        private static InstInsertToUpdateMagic InvArticleAddQSRQty(int QteOrdi, long? No_InvMagasin, long? No_Article)
        {
            // Builds an insert-or-update on invnewarticle keyed by no_invmagasin and no_article
            // that adds QteOrdi to qsr. With ForceUpdateMaster off, as in _MAJInvBar. Used by
            // _AjustementAutomatique to add posted adjustments to qsr.
            Fields fields = new Fields();
            fields.Add(new UField("qsr", QteOrdi, "+"));
            fields.Add(new Field("no_invmagasin", No_InvMagasin));
            fields.Add(new Field("no_article", No_Article));
            InstInsertToUpdateMagic iiu = new InstInsertToUpdateMagic("invnewarticle", fields);
            iiu.ForceUpdateMaster = false;
            return iiu;
        }

        /// <summary>
        /// Takes barcode entries back out of an inventory. The entries are handled newest first by
        /// t_lastmodif, each in its own transaction. _MAJInvBar runs in cancel mode to subtract
        /// their counts, then the entry is reset (maj, n_codes_maj and quarantaine 0) and unlinked
        /// by setting no_invent to "%nil%".
        /// </summary>
        public static void AnnuleEntEntBar(ContexteMetier ctx, long no_invent , List<long> no_entinvbars)
        {
            var inv = LoadInvent(ctx, no_invent.ToString());
            // Only the ids that exist in entinvbar are processed, since the list comes from the IN
            // query rather than from the argument.
            foreach (var no_entinvbar in ctx.SqlList<string>($"SELECT no_entinvbar FROM entinvbar WHERE no_entinvbar IN({StringSQL.GenerationIN(no_entinvbars)}) order by t_lastmodif desc"))
            {
                ctx.Transaction(true);
                try
                {
           
                    inv._MAJInvBar(ctx, no_entinvbar.ToString(), true, false , true);
                    ctx.SendToReplicateur(new InsUpdateMagic( "entinvbar" , 
                                                              new Field[] { new Field( "maj" , 0), new Field( "n_codes_maj" , 0 ) , new Field( "quarantaine" , 0) ,  
                                                              new Field( "no_invent" , "%nil%") },
                                                              no_entinvbar)
                                          , RepPriorities.Normal , JobTypes.TransfertInventaire);
                    ctx.Commit();
                }
                catch (CancelException)
                {
                    ctx.RollBack();
                }
                catch
                {
                    ctx.RollBack();
                    throw;
                }
            }
        }
        /// <summary>
        /// Attaches barcode entries to inventory no_invent. One mass update sent to the replicator
        /// links them and resets maj, n_codes_maj and quarantaine to 0. Each entry is then
        /// processed with ForceMaj, so its full qte_d is added to this inventory's qsi.
        /// </summary>
        public static void MoveEntEntBar(ContexteMetier ctx , long no_invent , List<long> no_entinvbars)
        {
            var inv = LoadInvent(ctx, no_invent.ToString());
            var no_entinvbar1 = ctx.SqlList<string>($"SELECT no_entinvbar FROM entinvbar WHERE no_entinvbar IN({StringSQL.GenerationIN(no_entinvbars)}) order by t_lastmodif");
                   
            ctx.SendToReplicateur(new InstructionUpdateMasse("entinvbar",
                                                                      new Field[] { new Field("maj" , 0), new Field("n_codes_maj" , 0) , new Field("quarantaine" , 0) ,  
                                                                      new Field("no_invent" , no_invent) }, no_entinvbar1)
                                  , RepPriorities.Normal , JobTypes.TransfertInventaire);

            // The loop goes over the ids as passed in, and each _MAJInvBar call opens and commits
            // its own transaction. The inventory join in those calls uses the no_invent of inv.
            foreach (var noEntinvbar in no_entinvbars)
            {
                inv._MAJInvBar(ctx, noEntinvbar.ToString(), true);
            }
        }

        /// <summary>
        /// Copies one invent row into CompatibleInventaire. The date comes back as a string and is
        /// parsed with FromSQLDateTime, and the state int is cast to InventaireStates.
        /// </summary>
        public void LoadCompatibleInventaire(ContexteMetier ContexteMetier)
        {
            ContexteMetier.SQLReader("SELECT i.no_invent, i.libelle, i.date, i.filtre, i.state, i.no_monnaies , e.entmulti, i.priv"
                                     + " FROM invent AS i LEFT JOIN entmvt AS e ON (e.no_entmvt = i.no_entmvt) WHERE i.no_invent = '" + GetInventNoInvent() + "'",
                                (SQLReaderResult SqlDataResult) =>
                                {
                                    CompatibleInventaire.NoInvent = SqlDataResult.DataReader.GetString(0);
                                    CompatibleInventaire.Name = SqlDataResult.DataReader.GetString(1);
                                    CompatibleInventaire.Date = RepCommon.StringSQL.FromSQLDateTime(SqlDataResult.DataReader.GetString(2));
                                    CompatibleInventaire.XMLFilter = SqlDataResult.DataReader.GetString(3);
                                    CompatibleInventaire.State = (InventaireStates)SqlDataResult.DataReader.GetInt32(4);

                                });
        }

        /// <summary>
        /// Builds the direct-entry grid of one model across the stores selected by the inventory
        /// filter. It runs up to four queries through one SQLDirectReader, dispatched by UID. With
        /// LoadAjust set and a reception linked, it also loads the quantities already received so
        /// they can be adjusted.
        /// </summary>
        public SaisiesDirectes LoadCritmod(ContexteMetier ContexteMetier, string NoCritmod, bool LoadAjust)
        {
            SaisiesDirectes saisies = new SaisiesDirectes();
            StringBuilder queryAffiche = new StringBuilder();
            StringBuilder queryMagasin = new StringBuilder();
            string noCritmodSql = (NoCritmod ?? "").Replace("'", "''");

            // Store-formatting columns with alias mag. They are appended to both the store and
            // grid queries, and ExtractObjects reads NbSqlField_Magasin of them starting at offset
            // 1 or offset 7.
            string fields = ProcedureFormatage.ChampSqlMagasin("mag");

            queryMagasin.AppendLine("SELECT mag.no_magasin, ");
            queryMagasin.AppendLine(fields);
            queryMagasin.AppendLine("FROM magasin AS mag ");

            // The inventory's XML filter restricts the store list; a WHERE is only added when the
            // filter produces SQL.
            var filterMags = ContexteMetier.CreateFilter("");
            filterMags.FilterQuery(queryMagasin.ToString());
            filterMags.XMLFilter = GetInventFiltreXML();

            if (filterMags.SQLFilter != "")
            {
                queryMagasin.AppendLine("WHERE ");
                queryMagasin.AppendLine(filterMags.SQLFilter);
            }

            // Every size of the model is crossed with every store (ON true), then matched to the
            // store's article. A size with no article still yields a row with a null no_article.
            // Sizes with an empty label and sizes with no barcode (HAVING MIN(c.code) IS NOT NULL)
            // are dropped.
            queryAffiche.AppendLine("SELECT a.no_article, mag.no_magasin, lt.ordre, lt.libelle, MIN(c.code) AS code, ");
            queryAffiche.AppendLine("lt.no_libtaille, COALESCE(a.stock, 0), ");
            queryAffiche.AppendLine(fields);
            queryAffiche.AppendLine("FROM critcode AS cc ");
            queryAffiche.AppendLine("LEFT JOIN code AS c USING(no_code) ");
            queryAffiche.AppendLine("LEFT JOIN libtaille AS lt USING (no_libtaille) ");
            queryAffiche.AppendLine("LEFT JOIN magasin AS mag ON (true) ");
            queryAffiche.AppendLine(
                "FULL JOIN article AS a ON (cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille and a.no_magasin = mag.no_magasin) ");
            queryAffiche.AppendLine("WHERE cc.no_critmod = '" + noCritmodSql + "' AND lt.libelle <> ''");


            var filter = ContexteMetier.CreateFilter("");
            filter.FilterQuery(queryAffiche.ToString());
            filter.XMLFilter = GetInventFiltreXML();
            if (filter.SQLFilter != "")
            {
                queryAffiche.AppendLine(" AND ");
                queryAffiche.AppendLine(filter.SQLFilter);
            }

            queryAffiche.AppendLine("GROUP BY a.no_article, mag.no_magasin, lt.ordre, lt.libelle, lt.no_libtaille, COALESCE(a.stock, 0), ");
            queryAffiche.AppendLine(fields);
            queryAffiche.AppendLine("HAVING MIN(c.code) IS NOT NULL");
            queryAffiche.AppendLine("ORDER BY mag.code_magasin,  lt.ordre");

            // UIDs: 0 is the grid, 99 the store list, 1 the invnewarticle quantities of this
            // inventory, and 2 the received quantities. Cases 1 and 2 only update cells already
            // present in NoArticle_PositionGr and ignore any other row.
            List<SQLQuery> queries = new List<SQLQuery>();
            queries.Add(new SQLQuery(0, queryAffiche.ToString()));
            queries.Add(new SQLQuery(99, queryMagasin.ToString()));
            queries.Add(new SQLQuery(1, "SELECT a.no_magasin, ia.no_article, ia.qsi, ia.qsr, ia.qsb, ia.no_invmagasin"
                                                        + " FROM invnewarticle AS ia"
                                                        + " LEFT JOIN invmagasin AS im USING(no_invmagasin)"
                                                        + " LEFT JOIN article AS a ON (a.no_article = ia.no_article)"
                                                        + " WHERE im.no_invent = '" + GetInventNoInvent() + "' AND a.no_critmod = '" + noCritmodSql + "'"));
            if (LoadAjust)
            {
                if (GetInventNoEntMvt() != null)
                {
                    // Received quantities are read from every movement that shares the multi-entry
                    // of the inventory's reception, limited to lines of this model.
                    queries.Add(new SQLQuery(2, "SELECT e.no_magasin, d.no_article, d.qt_liv FROM detmvt AS d"
                                                                   + " LEFT JOIN ligmvt AS l ON (l.no_ligmvt = d.no_ligmvt)"
                                                                   + " LEFT JOIN entmvt AS e ON (e.no_entmvt = l.no_entmvt) WHERE l.no_critmod = '" + noCritmodSql + "' "
                                                                + "AND e.entmulti in(SELECT entmulti from entmvt WHERE no_entmvt ='" + GetInventNoEntMvt() + "')"));
                }
            }
            SQLDirectReader reader = new SQLDirectReader(ContexteMetier.Pool, queries.ToArray());
            reader.DatasTraitment += (  Reader,  SqlDataResult) =>
                {
                    switch (SqlDataResult.Query.UID)
                    {
                        // Adds a header for each filtered store not yet known, so stores with no
                        // grid rows still appear in the result.
                        case 99:
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();

                                long noMagasin = SqlDataResult.DataReader.GetInt64(0);

                                if (saisies.Entetes.ContainsKey(noMagasin) == false)
                                {
                                    SaisieDirecteEnteteInfos entete = new SaisieDirecteEnteteInfos();

                                    entete.No_Magasin = noMagasin;
                                    entete.Nom_Magasin =
                                        ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null,
                                                                    ProcedureFormatage.ExtractObjects(SqlDataResult.DataReader, 1, ProcedureFormatage.NbSqlField_Magasin));

                                    saisies.NoMagasins.Add(noMagasin);

                                    saisies.Entetes.Add(noMagasin, entete);
                                }
                            }
                            break;
                        // Creates one cell per store and size. Datas.Add throws if a store returns
                        // two rows for the same size position. LibTailles and CodesBarres keep the
                        // first label and barcode met for each position.
                        case 0:
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();

                                SaisieDirecteEnteteInfos entete = null;
                                long noMagasin = SqlDataResult.DataReader.GetInt64(1);

                                if (saisies.LibTailles.ContainsKey(SqlDataResult.DataReader.GetInt32(2)) == false)
                                {
                                    saisies.LibTailles.Add(SqlDataResult.DataReader.GetInt32(2), SqlDataResult.DataReader.GetString(3));
                                }

                                if (saisies.Entetes.ContainsKey(noMagasin) == false)
                                {
                                    entete = new SaisieDirecteEnteteInfos();

                                    entete.No_Magasin = noMagasin;
                                    entete.Nom_Magasin =
                                        ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null,
                                                               ProcedureFormatage.ExtractObjects(SqlDataResult.DataReader, 7, ProcedureFormatage.NbSqlField_Magasin));

                                    saisies.NoMagasins.Add(noMagasin);
                                    saisies.Entetes.Add(noMagasin, entete);
                                }
                                else
                                    entete = saisies.Entetes[noMagasin];

                                SaisieDirecteInfos saisie = new SaisieDirecteInfos(entete);
                                saisie.PositionGrilleTaille = SqlDataResult.DataReader.GetInt32(2);
                                saisie.No_Article = SqlDataResult.DataReader.IsDBNull(0) ? (long?)null : SqlDataResult.DataReader.GetInt64(0);
                                saisie.No_Magasin = noMagasin;
                                saisie.Code_barres = SqlDataResult.DataReader.GetString(4).Trim();
                                saisie.CurrentStock = SqlDataResult.DataReader.GetInt32(6);
                                saisie.No_LibTaille = SqlDataResult.DataReader.GetInt64(5);

                                if (saisie.No_Article != null)
                                {
                                    if (entete.NoArticle_PositionGr.ContainsKey((long)saisie.No_Article) == false)
                                    {
                                        entete.NoArticle_PositionGr.Add((long)saisie.No_Article, saisie.PositionGrilleTaille);
                                    }
                                }
                                entete.Datas.Add(saisie.PositionGrilleTaille, saisie);

                                if (saisies.CodesBarres.ContainsKey(saisie.PositionGrilleTaille) == false)
                                {
                                    saisies.CodesBarres.Add(saisie.PositionGrilleTaille, saisie.Code_barres);
                                }
                            }
                            break;
                        // Sums qsi, qsr and qsb into the cell of the article and copies the sum
                        // into QSOI, so for one inventory row qsi 4 gives QSI 4 and QSOI 4.
                        case 1:
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();

                                long noMagasin = SqlDataResult.DataReader.GetInt64(0);
                                long noArticle = SqlDataResult.DataReader.GetInt64(1);
                                if (saisies.Entetes.ContainsKey(noMagasin) == true)
                                {
                                    if (saisies.Entetes[noMagasin].NoArticle_PositionGr.ContainsKey(noArticle))
                                    {
                                        SaisieDirecteInfos saisieNewInv = saisies.Entetes[noMagasin].Datas[saisies.Entetes[noMagasin].NoArticle_PositionGr[noArticle]];
                                        saisieNewInv.No_InvMagasin = SqlDataResult.DataReader.GetInt64(5);
                                        saisieNewInv.QSI += SqlDataResult.DataReader.GetInt32(2);
                                        saisieNewInv.QSOI = saisieNewInv.QSI;
                                        saisieNewInv.QSR += SqlDataResult.DataReader.GetInt32(3);
                                        saisieNewInv.QSB += SqlDataResult.DataReader.GetInt32(4);
                                    }
                                }

                            }
                            break;
                        // QSOA is set equal to QSA, so the loaded receipts count as already
                        // posted. Only later changes to QSA create an amount for
                        // _AjustementAutomatique to post.
                        case 2:
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();

                                long noMagasin = SqlDataResult.DataReader.GetInt64(0);
                                long noArticle = SqlDataResult.DataReader.GetInt64(1);
                                if (saisies.Entetes.ContainsKey(noMagasin) == true)
                                {
                                    if (saisies.Entetes[noMagasin].NoArticle_PositionGr.ContainsKey(noArticle))
                                    {
                                        SaisieDirecteInfos saisieNewInv = saisies.Entetes[noMagasin].Datas[saisies.Entetes[noMagasin].NoArticle_PositionGr[noArticle]];
                                        saisieNewInv.QSA += SqlDataResult.DataReader.GetInt32(2);
                                        saisieNewInv.QSOA = saisieNewInv.QSA;
                                    }
                                }

                            }
                            break;
                    }
                };
            reader.Execute(ContexteMetier.ProgressTraitment);
            return saisies;
        }
        #region Ajustement

        /// <summary>
        /// Posts, for every article of the inventory matching the filter, the gap between counted
        /// (qsi) and computed (qsr) stock to the reception, grouped by model. Nothing happens when
        /// no reception is attached. All models are processed in one transaction, and a cancel
        /// rolls all of them back.
        /// </summary>
        public void AjustementAutomatique(ContexteMetier ContexteMetier, FilterComponent FilterComponent)
        {
            if (_MetierEntrer == null)
                return;
            // Only rows with a nonzero gap are read. For qsi 12 and qsr 9 the row becomes a cell
            // with QSA 3 and QSOA 0, so 3 is posted.
            string query = QueryAjustement + $" WHERE im.no_invent = '{GetInventNoInvent()}' AND (ia.qsi - ia.qsr) <> 0";

            if( FilterComponent.SQLFilter != "")
            {
                query += " AND (" + FilterComponent.SQLFilter  + ")";
            }

            // Cells are grouped by model. Each cell gets its own header carrying only the store
            // and its currency.
            Dictionary<long, List<SaisieDirecteInfos>> infos = new Dictionary<long, List<SaisieDirecteInfos>>();

            ContexteMetier.SQLReader(query, data =>
                {
                    var no_critmod = data.DataReader.GetInt64(0);
                    if (!infos.ContainsKey(no_critmod))
                    {
                        infos.Add(no_critmod, new List<SaisieDirecteInfos>());
                    }

                    var liste = infos[no_critmod];
                    var no_magasin = data.DataReader.GetInt64(4);
                    var info = new SaisieDirecteInfos(new SaisieDirecteEnteteInfos
                                                          {
                                                              No_Magasin = no_magasin,
                                                              No_Monnaies = data.DataReader.GetInt64(7)
                                                          })
                                   {
                                       No_InvMagasin = data.DataReader.GetInt64(1),
                                       No_Article = data.DataReader.GetInt64(2),
                                       No_LibTaille = data.DataReader.GetInt64(3),
                                       No_Magasin = no_magasin,
                                       PositionGrilleTaille = data.DataReader.GetInt32(5),
                                       QSA = data.DataReader.GetInt32(6),
                                       QSOA = 0
                                   };
                    liste.Add(info);
                    
                });

            // The progress total is the number of models, advanced once per model after its
            // adjustment.
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, infos.Count);
            // When the transaction closes, the EvCloture handler lists the reception documents
            // through _Message.
            ContexteMetier.Transaction(true).EvCloture += (sender, e) => { _Message(ContexteMetier); };
            try
            {
                foreach (var infoLine in infos)
                {
                    ContexteMetier.ProgressTraitment.CancelCheck();
                    _AjustementAutomatique(ContexteMetier, infoLine.Key, infoLine.Value);
                    ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                }
                ContexteMetier.Commit();
            }
            catch (CancelException)
            {
                ContexteMetier.RollBack();
            }
            catch
            {
                ContexteMetier.RollBack();
                throw;
            }
        }

        /// <summary>
        /// Logs, for every entcde row sharing a multi-entry with the reception's header numbers,
        /// its formatted code and collection label.
        /// </summary>
        void _Message(ContexteMetier ctx)
        {
            ctx.SQLReader($@"SELECT DISTINCT e.code_ent, co.libelle FROM entcde AS e 
                             LEFT JOIN collection AS co USING(no_collection)
                             WHERE e.entmulti IN(SELECT entmulti FROM entcde WHERE no_entcde IN({StringSQL.GenerationIN(_MetierEntrer.GetNoEntetes())}))", data =>
                         {
                             ctx.Logs.Info( LoadPack.StringFormat("Stock corrigé par l'inventaire Bon {0} de la collection {1}", 
                                                                             ProcedureFormatage.PCode( ctx.UserParams ,null ,data.DataReader.GetInt64(0)), data.DataReader.GetString(1)));
                         }
                         );


        }
        /// <summary>
        /// Posts the pending quantity of each cell of one model to the reception and queues the
        /// matching qsr increase. It saves the reception first, then sends the qsr updates per
        /// store, and finally links a newly created reception to the inventory.
        /// </summary>
        public void _AjustementAutomatique(ContexteMetier ContexteMetier, long No_CritMod, List<SaisieDirecteInfos> Infos)
        {
            if (_MetierEntrer == null)
                return;
            // Sorting by store lets consecutive cells of one store reuse the same reception line.
            // No_Magasin.Value throws if a cell has no store.
            Infos.Sort((x, y) => x.No_Magasin.Value.CompareTo(y.No_Magasin.Value));

            // Loads the reception's existing lines for this model so GetLignes can find them
            // rather than adding duplicates.
            _MetierEntrer.LoadLigneCritmod(ContexteMetier, No_CritMod, null, false);

            long? noMagasin = null;
            norteRo.Metier.Mouvement.MetierEntrer.Ligne ligne = null;

            Dictionary<long? , Instructions> instructions = new Dictionary<long?, Instructions>();
            norteRo.Metier.Mouvement.MetierEntrer.Detail detail;
            foreach (var info in Infos)
            {

                // A cell with nothing new to post is skipped whole, with no detail and no qsr
                // update.
                if (info.QSA == info.QSOA)
                {
                    continue;
                }
                // qsr gains the posted quantity: qsi 12, qsr 9 and QSA 3 make qsr 12. The gap then
                // becomes 0, and the next automatic run no longer selects the row.
                if (info.No_InvMagasin != null)
                {
                    if (!instructions.ContainsKey(info.No_Magasin))
                    {
                        instructions.Add(info.No_Magasin, new Instructions());
                    }
                    instructions[info.No_Magasin].Add(InvArticleAddQSRQty(info.QSA - info.QSOA, info.No_InvMagasin, info.No_Article));

                }

                // The line is looked up again only when the store changes. If the reception has
                // none for this model, AddLigne creates one and the first line found is used.
                if (noMagasin != info.No_Magasin || ligne == null)
                {
                    noMagasin = info.No_Magasin;
                    var lignes = _MetierEntrer.GetLignes(noMagasin, No_CritMod, null);
                    if (lignes.Count == 0)
                    {
                        _MetierEntrer.AddLigne(ContexteMetier, null, No_CritMod, null, true);
                        lignes = _MetierEntrer.GetLignes(noMagasin, No_CritMod, null);
                    }
                    ligne = lignes[0];
                }

                // The detail is added by article when one exists, otherwise by size for an article
                // not created yet.
                detail = null;
                if (info.No_Article != null)
                    detail = ligne.AddDetail(ContexteMetier, info.No_Article, null, null, null, null, null);
                else
                    detail = ligne.AddDetail(ContexteMetier, null, info.No_LibTaille, null, null, null, null);
                detail.Qte += (info.QSA - info.QSOA);
                // QSOA catches up with QSA, so the same objects passed again post nothing.
                info.QSOA += (info.QSA - info.QSOA);
            }
            // The reception is saved before the qsr instructions are sent, and the instructions go
            // to the replicator in groups of 100 per store.
            _MetierEntrer.Sauvegarde(ContexteMetier, true);
            foreach (var kv in instructions)
            {
                if (kv.Value.Count > 0)
                    ContexteMetier.SendToReplicateur(100, kv.Value, RepPriorities.Sauvegarde, JobTypes.Inventaire, new string[] { kv.Key?.ToString() });
            }
            // When the inventory had no reception yet, the link field returned by
            // RetourneLienEnter is written into invent. A later load then reloads this reception
            // instead of creating a new one.
            if (((TClassTable)_Inventaires)[0]["no_entmvt"] == null)
            {
                MagicField mf = _MetierEntrer.RetourneLienEnter();
                if (mf != null)
                    ContexteMetier.SendToReplicateur(new InsUpdateMagic("invent", new Field[] { mf }, GetInventNoInvent()), RepPriorities.Sauvegarde, JobTypes.Inventaire);
            }
        }
        /// <summary>
        /// Permet de faire un ajustement vers une liaison entrée sortie 
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="No_CritMod"></param>
        /// <param name="Infos"></param>
        public void AjustementAutomatique(ContexteMetier ContexteMetier , long No_CritMod, List<SaisieDirecteInfos> Infos)
        {
            // Same transaction handling as the filter-based overload, for the cells of a single
            // model. The caller's cells are updated in place, so their QSOA reflects what was
            // posted.
            ContexteMetier.Transaction(true).EvCloture += (sender , e)  => {
                _Message(ContexteMetier); };

            try
            {
                _AjustementAutomatique(ContexteMetier, No_CritMod, Infos);
                ContexteMetier.Commit();
            }
            catch (CancelException)
            {
                ContexteMetier.RollBack();
            }
            catch
            {
                ContexteMetier.RollBack();
                throw;
            }

        }

        #endregion
        /// <summary>
        /// Supprime un inventaire et toutes ses données liées
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="no"></param>
        /// <remarks>Permet d'éviter une régression de l'ordre des id lors de opti replic</remarks>
        public static void MasseDelete(ContexteMetier ContexteMetier, long no)
        {

            // Stops without doing anything when IsDeleteMasseSQL returns false for this inventory.
            if (IsDeleteMasseSQL(ContexteMetier, "invent", no) == false)
                return;

            ContexteMetier.Transaction(true);
            try
            {
                // The old-format tables are deleted first. Errors there are swallowed, so an
                // inventory without such rows still gets deleted.
                try
                {
                    DeleteMasseSQL(ContexteMetier, "SELECT no_invarticle FROM invarticle  WHERE no_invent = " + no, "invarticle", 100);
                }catch{}
                try
                {
                    DeleteMasseSQL(ContexteMetier, "SELECT no_invcritmod FROM invcritmod  WHERE no_invent = " + no, "invcritmod", 100);
                }
                catch { }
                // The composite-key tables are deleted through a condition template whose
                // placeholders take the two selected columns, in batches of 100. Children go
                // before invmagasin and invent.
                DeleteMasseSQL(ContexteMetier, "SELECT no_critmod, no_invent FROM invnewcritmod  WHERE no_invent = " + no, "invnewcritmod", "no_critmod = {0} and no_invent = {1}", "no_critmod", "no_invent", 100);
                DeleteMasseSQL(ContexteMetier, "SELECT no_article, no_invmagasin FROM invnewarticle LEFT JOIN invmagasin using(no_invmagasin) WHERE no_invent = " + no, "invnewarticle", "no_article = {0} and no_invmagasin = {1}", "no_article", "no_invmagasin", 100);
                DeleteMasseSQL(ContexteMetier, "SELECT no_invmagasin  FROM invmagasin  WHERE no_invent = " + no, "invmagasin", 100);

                DeleteMasseSQL(ContexteMetier, "invent", no);

                ContexteMetier.Commit();
            }
            catch (Exception e)
            {
                ContexteMetier.RollBack();
                throw e;
            }

        }
        /// <summary>
        /// Prépare l'inventaire
        /// </summary>
        /// <param name="ContexteMetier"></param>
        public void PreparationInventaire(ContexteMetier ContexteMetier, bool UninvParMagasin = false,bool ForceSaisieZero = false )
        {
            // Recomputes the stock each article had on the inventory date and writes it as qsr and
            // qsb, with pamp and qtransit, into invnewarticle for every store matching the
            // inventory filter. It also rebuilds the model list in invnewcritmod and drops data
            // that no longer matches. With UninvParMagasin, each store gets its own invent row. It
            // can only run on the TLR.
            if (ContexteMetier.IsTLR == false)
            {
                throw new UEG_Exception(0x010000A2, LoadPack.Translate("La préparation de l'inventaire ne peut se faire que sur le TLR"));
            }

            Dictionary<long, long> monnaiesmagasin = new Dictionary<long, long>();
            Dictionary<long, string> magnom = new Dictionary<long, string>();
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(
                                                               LoadPack.Translate("Inventaire"),
                                                               LoadPack.Translate("Calcule des inventaires"), true));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(
                                                               LoadPack.Translate("Enregistrement des données dans la base"),
                                                               LoadPack.
                                                                   Translate(
                                                                       "Enregistre les données des inventaires dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);

            // Set to true, so negative computed stock is kept as it is.
            bool paramsmajnegatif = true;
            Filters.UserFilterComponent filter = ContexteMetier.CreateFilter("");
            filter.XMLFilter = GetInventFiltreXML();
            filter.FilterQuery("FROM magasin");
            string query = @"SELECT no_magasin, no_monnaies, code_magasin, nom, ville, t_nomsociete FROM magasin
                            WHERE quarantaine = 0";
            string buildsqlfilter = filter.SQLFilter;
            if (buildsqlfilter != "")
            {
                query += " AND " + buildsqlfilter;
            }
            List<long> magasins = new List<long>();
            // Store number, currency and formatted name of each non-quarantined store matching the
            // filter. The currency is later passed to AddInvent.
            ContexteMetier.SQLReader(query,
                                     (SQLReaderResult data) =>
                                     {
                                         magasins.Add(data.DataReader.GetInt64(0));
                                         monnaiesmagasin.Add(data.DataReader.GetInt64(0), data.DataReader.GetInt64(1));
                                         magnom.Add(data.DataReader.GetInt64(0), ProcedureFormatage.PMagasin(ContexteMetier.UserParams , null, data.DataReader.GetInt32(2), data.DataReader.GetString(3), data.DataReader.GetString(4), data.DataReader.GetString(5)));
                                     });
            // With no store selected, the method returns before any transaction is opened.
            if (magasins.Count == 0)
            {
                return;
            }
            // The progress total is the number of non-quarantined articles matching the filter
            // across all selected stores.
            query =
               @"SELECT count(*) FROM article LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) WHERE modele.quarantaine = 0 and critmod.quarantaine = 0";

            filter.FilterQuery(@"FROM article LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) ");
            buildsqlfilter = filter.SQLFilter;
            if (buildsqlfilter != "")
            {
                query += " AND " + buildsqlfilter;
            }

            ContexteMetier.SQLReader(query,
                                     (SQLReaderResult data) =>
                                     {
                                         ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, data.DataReader.GetInt64(0));
                                     });

            // cptentete is the invent row the current store belongs to. It stays 0 unless
            // UninvParMagasin is set. ctn counts save blocks and becomes the total of the second
            // progress step.
            int cptentete = 0;
            int ctn = 0;
            string label = GetInventLibelle();
            base.BeginTransation(ContexteMetier, true, true);
            // Zeroes qsr, qsb and qtransit, plus qsi when ForceSaisieZero is set, on every
            // existing article row of a store. Articles whose stock is now zero are not rewritten
            // below, so without this they would keep the old values.
            Fields fieldssolde = new Fields();

            fieldssolde.Add(new Field("qsr", 0));
            fieldssolde.Add(new Field("qsb", 0));
            fieldssolde.Add(new Field("qtransit", 0));
            if (ForceSaisieZero )
            {
                fieldssolde.Add(new Field("qsi", 0));
            }

            try
            {

                HashSet<string> critmods = new HashSet<string>();
                Instructions listeIArticle = new Instructions();

                foreach (long no_magasin in magasins)
                {
                    // Rebuilds the temporary history tables that the stock query reads.
                    _ViewMagasin( ContexteMetier , no_magasin);

                    // Reuses row cptentete if it exists, otherwise adds a copy of row 0's date,
                    // label and filter, and stamps the currency and the preparation time.
                    AddInvent(cptentete, monnaiesmagasin[no_magasin]);
                    // With several stores and UninvParMagasin, the row's label gets the store name
                    // appended and its filter is narrowed to that store alone. Label "rayon a" for
                    // store "Nord" becomes "rayon a (nord)".
                    if (UninvParMagasin && magasins.Count > 1)
                    {
                        _Inventaires[cptentete]["libelle"] = (label + " (" + magnom[no_magasin] + ")").ToLower();
                        var Filter = ContexteMetier.CreateFilter("");
                        Filter.XMLFilter = GetInventFiltreXML();
                        Filter.FilterQuery(" FROM article LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) ");
                        Filter.ExcludeAll("Magasin");
                        Filter.Include("Magasin", no_magasin.ToString());
                        _Inventaires[cptentete]["filtre"] = Filter.XMLFilter;
                    }
                    // Reuses this store's invmagasin row or adds one under the current invent row.
                    AddInvMagasin(no_magasin, cptentete);
                    base.BlockSauvegarde();
                    long total_article = 0;

                    // Counts the store's own articles for the per-store percentage. A count of 0
                    // is raised to 1 so the division below cannot be by zero.
                    if (UninvParMagasin)
                    {

                        query =
                 string.Format(@"SELECT count(*) FROM article LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) WHERE modele.quarantaine = 0 and critmod.quarantaine = 0 AND article.no_magasin = {0}", no_magasin);

                        filter.FilterQuery(@"FROM article LEFT JOIN critmod USING(no_critmod) LEFT JOIN modele USING(no_modele) ");
                        buildsqlfilter = filter.SQLFilter;
                        if (buildsqlfilter != "")
                        {
                            query += " AND " + buildsqlfilter;
                        }
                        ContexteMetier.SQLReader(query, data => total_article = data.DataReader.GetInt64(0));
                        if (total_article == 0)
                        {
                            total_article++;
                        }
                    }

                    
                    // Rolls the current stock back to the inventory date. Quantities dated after
                    // it are added back for sales, emission and wholesale, and subtracted for
                    // transfer receptions and movements. With stock 10, a later sale row of 3 and
                    // a later movement row of 4, the result is 10 + 3 - 4 = 9.
                    StringBuilder queryStock = new StringBuilder();

                    string qteStock = "a.stock + SUM(COALESCE(h.qte, 0))";


                    queryStock.Append("SELECT ");
                    queryStock.Append("a.no_article, ");
                    queryStock.Append(qteStock);
                    queryStock.Append(" AS stock, ");

                    // pamp is rebuilt as (stock × pamp + sum of paqte) divided by the rolled-back
                    // stock through SDIV.
                    queryStock.Append("SDIV(a.stock * a.pamp + SUM(COALESCE(h.paqte, 0)), ");
                    queryStock.Append(qteStock);
                    queryStock.Append(") ");
                    queryStock.Append("AS pamp, ");

                    // Transit starts from qtraem, adds later reception transit and subtracts later
                    // theoretical emission.
                    queryStock.Append("a.qtraem + SUM(COALESCE(h.transit, 0)) ");
                    queryStock.Append("FROM article AS a ");
                    queryStock.Append("LEFT JOIN (");
                    queryStock.Append("SELECT v.no_article, sum(v.qte) as qte, sum(v.paqte) as paqte, 0 as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_vte AS v LEFT JOIN article AS a1 USING(no_article) WHERE v.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY v.no_article ");
                    queryStock.Append(" UNION ALL ");
                    queryStock.Append("SELECT e.no_article, sum(e.qte) as qte, sum(e.paqte) as paqte, 0 as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_traemission AS e LEFT JOIN article AS a1 USING(no_article) WHERE e.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY e.no_article ");
                    queryStock.Append(" UNION ALL ");
                    queryStock.Append("SELECT t.no_article, 0 as qte, 0 as paqte, sum(t.qte) as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_receptransit AS t LEFT JOIN article AS a1 USING(no_article) WHERE t.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY t.no_article ");
                    queryStock.Append(" UNION ALL ");
                    queryStock.Append("SELECT t.no_article, 0 as qte, 0 as paqte, -sum(t.qte) as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_traemissiontheorique AS t LEFT JOIN article AS a1 USING(no_article) WHERE t.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY t.no_article ");
                    queryStock.Append(" UNION ALL ");
                    queryStock.Append("SELECT g.no_article, sum(g.qte) as qte, sum(g.paqte) as paqte, 0 as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_vtegros AS g LEFT JOIN article AS a1 USING(no_article) WHERE g.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY g.no_article ");
                    queryStock.Append(" UNION ALL ");
                    queryStock.Append("SELECT r.no_article, -sum(r.qte) as qte, -sum(r.paqte) as paqte, 0 as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_trareception AS r LEFT JOIN article AS a1 USING(no_article) WHERE r.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY r.no_article ");
                    queryStock.Append(" UNION ALL ");
                    queryStock.Append("SELECT m.no_article, -sum(m.qte) as qte, -sum(m.paqte) as paqte, 0 as transit ");
                    queryStock.AppendFormat(
                        "FROM _view_histo_mvt AS m LEFT JOIN article AS a1 USING(no_article) WHERE m.datevaleur > '{0}' AND a1.no_magasin = {1} ",
                        StringSQL.FormatSQLDate(GetInventDate()), no_magasin);
                    queryStock.Append("GROUP BY m.no_article ");
                    queryStock.Append(") AS h USING(no_article) ");
                    queryStock.Append("LEFT JOIN critmod USING(no_critmod) ");
                    queryStock.Append("LEFT JOIN modele USING(no_modele) ");

                    // The filter is given the FROM part before the WHERE is appended, so its SQL
                    // refers to the aliases and joins it contains.
                    filter.FilterQuery(queryStock.ToString());

                    queryStock.Append("WHERE modele.quarantaine = 0 AND critmod.quarantaine = 0");
                    if (filter.SQLFilter != "")
                    {
                        queryStock.Append(" AND ");
                        queryStock.Append(filter.SQLFilter);
                    }
                    queryStock.AppendFormat(" AND a.no_magasin = {0} ", no_magasin);
                    queryStock.Append("GROUP BY a.no_article, a.stock, a.pamp, a.qtraem ");


                    // Every non-quarantined model matching the filter gets an invnewcritmod row,
                    // whether or not any of its articles has stock.
                    StringBuilder queryStockCritmod = new StringBuilder();
                    queryStockCritmod.Append("SELECT c.no_critmod FROM critmod as c ");
                    queryStockCritmod.Append("LEFT JOIN modele as m USING(no_modele) WHERE m.quarantaine = 0 AND c.quarantaine = 0");
                    filter.FilterQuery(queryStockCritmod.ToString());
                    if (filter.SQLFilter != "")
                    {
                        queryStockCritmod.Append(" AND ");
                        queryStockCritmod.Append(filter.SQLFilter);
                    }

                    List<string> articles = new List<string>();
                    // Only an invmagasin row that is already saved gets this: its percentage is
                    // reset to 0 and its article rows are zeroed, saved right away in blocks of
                    // 100 before the new values.
                    if (_DicMagasin[no_magasin]["no_invmagasin"] != null)
                    {

                        InsUpdateMagic insup = new InsUpdateMagic("invent",
                                        new Field[] { new Field("percentprepa", 0) },
                                        _Inventaires[cptentete].GetMagicField("no_invent"));

                        listeIArticle.Add(insup);


                        
                        InstructionUpdateWithCondition mAGICupdSolde = new InstructionUpdateWithCondition("invnewarticle",
                                                                                                          fieldssolde.ToArray(),
                                                                                                          "no_invmagasin = {0}",
                                                                                                          new Field("no_invmagasin",
                                                                                                                    (long)_DicMagasin[no_magasin]["no_invmagasin"]));
                        articles = new List<string>();

                        listeIArticle.Add(mAGICupdSolde);

                        base.SauvegardeParBlock(100, listeIArticle, new string[] { no_magasin.ToString() });
                        listeIArticle.Clear();
                    }

                    long oldp100 = 0;
                    long cpt_mag = 0;

                    // Replacing "_view_" with "_solid_view_" makes the query read the temporary
                    // tables built by _ViewMagasin instead of the views.
                    ContexteMetier.SQLReader(queryStock.ToString().Replace("_view_","_solid_view_"),
                                             (SQLReaderResult Data) =>
                                             {
                                                 ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
                                                 cpt_mag++;
                                                 long p100 = 0;
                                                 if (UninvParMagasin)
                                                 {
                                                     // The +10 moves the percentage ahead. With 200
                                                     // articles and the 30th row, p100 is (30 + 10) × 100
                                                     // / 200 = 20. A progress update is queued only when
                                                     // the integer value changes.
                                                     p100 = (cpt_mag + 10) * 100 / total_article;
                                                 }
                                                 else
                                                 {
                                                     p100 = (long)((ContexteMetier.ProgressTraitment.Stats.CurrentNbMade + 10) * 100 / ContexteMetier.ProgressTraitment.Stats.CurrentNbToDo);
                                                 }
                                                 if (p100 != oldp100)
                                                 {
                                                     oldp100 = p100;

                                                     InsUpdateMagic mAGICupd = new InsUpdateMagic("invent",
                                                                                                            new Field[] { new Field("percentprepa", p100) },
                                                                                                            _Inventaires[cptentete].GetMagicField("no_invent"));

                                                     listeIArticle.Add(mAGICupd);
                                                 }

                                                 long no_article = Data.DataReader.GetInt64(0);
                                                 int qsr = Data.DataReader.GetInt32(1);
                                                 int qtransit = Data.DataReader.GetInt32(3);

                                                 // Only used when negative stock is not allowed,
                                                 // which sets it to 0.
                                                 if (qsr < 0 && paramsmajnegatif == false)
                                                     qsr = 0;

                                                 decimal pamp = Data.DataReader.GetDecimal(2);

                                                 // Rows with zero stock and zero transit are not
                                                 // written; their article rows keep the values set to
                                                 // zero above.
                                                 if (qsr != 0 || qtransit != 0)
                                                 {

                                                     // A stock beyond ±10,000,000 is stored as 0.
                                                     if (qsr > 10000000 || qsr < -10000000)
                                                         qsr = 0;

                                                     Fields field = new Fields();
                                                     field.Add(new Field("no_article", no_article));
                                                     field.Add(new Field("qsr", qsr));
                                                     field.Add(_DicMagasin[no_magasin].GetMagicField("no_invmagasin"));
                                                     field.Add(new Field("qsb", qsr));

                                                     field.Add(new Field("pamp", pamp));
                                                     field.Add(new Field("qtransit", qtransit));
                                                     if (ForceSaisieZero)
                                                     {
                                                         field.Add(new Field("qsi", 0));
                                                     }

                                                     // The list of written articles is filled here and
                                                     // not read later.
                                                     articles.Add(no_article.ToString());

                                                     InstInsertToUpdateMagic mAGICInsert = new InstInsertToUpdateMagic("invnewarticle", field);
                                                     listeIArticle.Add(mAGICInsert);
                                                 }
                                             });
					ContexteMetier.SQLReader(queryStockCritmod.ToString(),
                                             (SQLReaderResult Data) =>
                                             {
                                                 string no_critmod = Data.DataReader.GetInt64(0).ToString();
                                                 InstInsertToUpdateMagic mAGICInsert = new InstInsertToUpdateMagic("invnewcritmod ",
                                                                                                            new Field("no_critmod", no_critmod),
                                                                                                            _Inventaires[cptentete].GetMagicField("no_invent"));

                                                 listeIArticle.Add(mAGICInsert);

                                                 // critmods collects the models of every store. The
                                                 // deletions after the loop keep only these.
                                                 if (critmods.Contains(no_critmod) == false)
                                                 {
                                                     critmods.Add(no_critmod);
                                                 }


                                             });
                    // Per-store rows are marked 100 % at the end of their own store. In the shared
                    // mode the rows above give the percentage.
                    if( UninvParMagasin )
                        listeIArticle.Add(new InsUpdateMagic("invent", new Field[] { new Field("percentprepa", 100) }, _Inventaires[cptentete].GetMagicField("no_invent")));

                    // Adds the number of 100-instruction blocks, rounded up: 250 instructions
                    // count as 3.
                    ctn += (listeIArticle.Count / 100 + (listeIArticle.Count % 100 != 0 ? 1 : 0));
                    base.SauvegardeParBlock(100, listeIArticle, new string[] { no_magasin.ToString() });
                    listeIArticle.Clear();
                    if (UninvParMagasin)
                    {
                        cptentete++;
                    }
                }

                // Deletes the invmagasin rows of stores that are no longer selected by the filter.
                foreach (TClassTable magasintable in _DicMagasin.Values)
                {
					if (magasintable["no_invmagasin"] != null && !magasins.Contains((long)(magasintable["no_magasin"])))
					{
						listeIArticle.Add(new InstructionDelete("invmagasin", ((long)magasintable["no_invmagasin"]).ToString()));

					}
				}

                // For every saved invent row, invnewcritmod rows and invnewarticle rows of models
                // outside critmods are removed. Every row, saved or not, is marked Prepare with
                // the current UTC time.
                foreach (TClassTable table in _Inventaires)
                {
                    if (table["no_invent"] != null)
                    {
                        List<string> ls = new List<string>();
                        ls.AddRange(critmods);
                        InstructionDeleteMasse mAGICDelCritMod = new InstructionDeleteMasse("invnewcritmod",
                                                                                            ls,
                                                                                       "no_invent = {1} AND no_critmod NOT IN({0})",
                                                                                       new Field("no_invent", (long)table["no_invent"]));

                        listeIArticle.Add(mAGICDelCritMod);

                        mAGICDelCritMod = new InstructionDeleteMasse("invnewarticle",
                                                                                      ls,
                                                                                     "no_article IN(SELECT no_article FROM article WHERE no_critmod NOT IN({0})) AND no_invmagasin IN(SELECT no_invmagasin FROM invmagasin WHERE no_invent = {1})",
                                                                                     new Field("no_invent", (long)table["no_invent"]));

                        listeIArticle.Add(mAGICDelCritMod);
                    }
                    table["state"] = (int)InventaireStates.Prepare;
                    table["date_derniere_prepa"] = DateTime.Now.ToUniversalTime();

                }
                // These instructions are saved one per block, so each counts as one progress unit.
                ctn += listeIArticle.Count;

                base.SauvegardeParBlock(1, listeIArticle, new string[] { });

                // BlockSauvegarde runs before the commit, and progress moves to the save step
                // sized by ctn.
                BlockSauvegarde();
                ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, ctn);
                try
                {
                    base.Commit();
                }
                catch (CancelException)
                {
                    base.RollBack();
                }
                catch (Exception e)
                {
                    ContexteMetier.Logs.Error(e);
                    base.RollBack();
                    throw;
                }
            }
            catch (CancelException)
            {
                base.RollBack();
            }
            catch
            {
                base.RollBack();
                throw;
            }
        }
		public bool ConversionInventaire(ContexteMetier ContexteMetier)
		{
			// Converts an old-format inventory (invarticle, invcritmod) to the new tables. It only
			// runs for a saved inventory not yet converted, on the TLR and for an admin. Otherwise
			// it returns false at once.
			if (GetInventNewFormat() || _Inventaires[0]["no_invent"] == null || ContexteMetier.IsTLR == false || ContexteMetier.IsAdmin == false)
			{
				return false;
			}
			ContexteMetier.ProgressTraitment.Stats.ClearSteps();
			ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
			ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Inventaire"),
															   LoadPack.Translate("Conversion de inventaire"), true));
			ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(
															   LoadPack.Translate("Enregistrement des données dans la base"),
															   LoadPack.
																   Translate(
																	   "Enregistre les données de l'inventaire dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
			ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);

			// The currency of every store, used when a store is first met during conversion.
			Dictionary<long, long> monnaiesmagasin = new Dictionary<long, long>();
			string query = "SELECT no_magasin, no_monnaies FROM magasin";
			ContexteMetier.SQLReader(query,
									 (SQLReaderResult data) =>
									 {
										 monnaiesmagasin.Add(data.DataReader.GetInt64(0), data.DataReader.GetInt64(1));
									 });

			query = string.Format(@"SELECT count(*) FROM invarticle where no_invent = {0}", GetInventNoInvent());

			ContexteMetier.SQLReader(query,
									 (SQLReaderResult data) =>
									 {
										 ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, data.DataReader.GetInt64(0));
									 });

			Instructions listeIArticle = new Instructions();

			HashSet<long> magasins1 = new HashSet<long>();
			HashSet<long> critmods = new HashSet<long>();
			HashSet<long> invarticles = new HashSet<long>();
			long oldp100 = 0;
			query = string.Format(@"SELECT no_invarticle, qsr, qsb, qsi, invarticle.pamp, decote, no_magasin, no_critmod, no_article FROM invarticle LEFT JOIN article USING (no_article) where no_invent =  {0}", GetInventNoInvent());
			// The inventory is first set to state 1 with 0 %, and state 2, 100 % and newformat
			// follow in the final update.
			InsUpdateMagic mAGICupd = new InsUpdateMagic("invent",
															new Field[] { new Field("percentprepa", 0),
															new Field("state", 1) },
															_Inventaires[0].GetMagicField("no_invent"));

			listeIArticle.Add(mAGICupd);
			base.BeginTransation(ContexteMetier, true, true);
			try
			{

				ContexteMetier.SQLReader(query,
										 (SQLReaderResult data) =>
										 {
											 ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;
											 long p100 = (long)((ContexteMetier.ProgressTraitment.Stats.CurrentNbMade + 10) * 100 / ContexteMetier.ProgressTraitment.Stats.CurrentNbToDo);
											 if (p100 != oldp100)
											 {

												 oldp100 = p100;

												 mAGICupd = new InsUpdateMagic("invent",
																						new Field[] { new Field("percentprepa", p100) },
																						_Inventaires[0].GetMagicField("no_invent"));

												 listeIArticle.Add(mAGICupd);
											 }

											 long no = data.DataReader.GetInt64(0);
											 int qsr = data.DataReader.GetInt32(1);
											 int qsb = data.DataReader.GetInt32(2);
											 int qsi = data.DataReader.GetInt32(3);
											 decimal pamp = data.DataReader.GetDecimal(4);
											 decimal decote = data.DataReader.GetDecimal(5);
											 long no_magasin = data.DataReader.GetInt64(6);
											 long no_critmod = data.DataReader.GetInt64(7);
											 long no_article = data.DataReader.GetInt64(8);
											 // The first row of each store adds its invmagasin
											 // row. Since Cpt is 0, all stores of the conversion
											 // hang off invent row 0.
											 if (!magasins1.Contains(no_magasin))
											 {
												 AddInvent(0, monnaiesmagasin[no_magasin]);
												 AddInvMagasin(no_magasin);
												 magasins1.Add(no_magasin);
												 base.BlockSauvegarde();
											 }
											 // A row with all three quantities zero creates no
											 // invnewarticle row. Each quantity beyond ±10,000,000
											 // is stored as 0.
											 if (qsr != 0 || qsb != 0 || qsi != 0)
											 {
												 if (qsr > 10000000 || qsr < -10000000)
													 qsr = 0;
												 if (qsb > 10000000 || qsb < -10000000)
													 qsb = 0;
												 if (qsi > 10000000 || qsi < -10000000)
													 qsi = 0;

												 Fields field = new Fields();
												 field.Add(new Field("no_article", no_article));
												 field.Add(new Field("qsr", qsr));
												 field.Add(_DicMagasin[no_magasin].GetMagicField("no_invmagasin"));
												 field.Add(new Field("qsb", qsb));
												 field.Add(new Field("pamp", pamp));
												 field.Add(new Field("qtransit", 0));
												 field.Add(new Field("qsi", qsi));
												 field.Add(new Field("decote", decote));

												 InstInsertToUpdateMagic mAGICInsert = new InstInsertToUpdateMagic("invnewarticle", field);
												 listeIArticle.Add(mAGICInsert);
											 }
											 // Every old row id is kept for deletion, including
											 // the ones with zero quantities.
											 if (invarticles.Contains(no) == false)
											 {
												 invarticles.Add(no);
											 }
											 // One invnewcritmod row per model, added the first
											 // time the model appears.
											 if (critmods.Contains(no_critmod) == false)
											 {
												 critmods.Add(no_critmod);
												 InstInsertToUpdateMagic mAGICInsert = new InstInsertToUpdateMagic("invnewcritmod ",
																											new Field("no_critmod", no_critmod),
																											_Inventaires[0].GetMagicField("no_invent"));

												 listeIArticle.Add(mAGICInsert);

											 }
											 // Flushed every time 100 instructions have collected,
											 // tagged with the store of the current row.
											 if (listeIArticle.Count >= 100)
											 {
												 SauvegardeParBlock(1000, listeIArticle, new string[] { no_magasin.ToString() });
												 listeIArticle.Clear();
											 }
										 });

				mAGICupd = new InsUpdateMagic("invent"
												, new Field[] { new Field("percentprepa", 100)
												, new Field("state", 2)
												, new Field("newformat", true) }
												, _Inventaires[0].GetMagicField("no_invent"));
				listeIArticle.Add(mAGICupd);
				base.SauvegardeParBlock(1000, listeIArticle, new string[] { });
				listeIArticle.Clear();
				List<string> ls = new List<string>();
				// Old rows are deleted in chunks of 2000 ids: 4500 ids give chunks of 2000, 2000
				// and 500.
				foreach (long noinvarticle in invarticles)
				{
					ls.Add(noinvarticle.ToString());
					if (ls.Count >= 2000)
					{
						listeIArticle.Add(new InstructionDeleteMasse("invarticle", ls));
						ls = new List<string>();
					}
				}
				if (ls.Count > 0)
					listeIArticle.Add(new InstructionDeleteMasse("invarticle", ls));
				ls = new List<string>();

				base.SauvegardeParBlock(1, listeIArticle, null, RepPriorities.Sauvegarde, JobTypes: JobTypes.Inventaire, SendToTLR: true);
				listeIArticle.Clear();

				foreach (long critmod in critmods)
				{
					ls.Add(critmod.ToString());
					if (ls.Count >= 2000)
					{
						listeIArticle.Add(new InstructionDeleteMasse	(	"invcritmod"
																		,	ls
																		,	"no_critmod IN({0}) and no_invent = {1}"
																		,	(_Inventaires[0]).GetMagicField("no_invent")));
						ls = new List<string>();
					}
				}
				if (ls.Count > 0)
				{
					listeIArticle.Add(new InstructionDeleteMasse	(	"invcritmod"
																	,	ls
																	,	"no_critmod IN({0}) and no_invent = {1}"
																	,	(_Inventaires[0]).GetMagicField("no_invent")));
				}
				ls = new List<string>();


                ls.Add(GetInventNoInvent().ToString());
                // These condition-based deletes then remove whatever invcritmod and invarticle
                // rows of this inventory the chunks did not cover.
                listeIArticle.Add(new InstructionDeleteWithCondition("invcritmod", " no_invent = {0} ", ((_Inventaires[0]).GetMagicField("no_invent"))));
                listeIArticle.Add(new InstructionDeleteWithCondition("invarticle", " no_invent = {0} ", ((_Inventaires[0]).GetMagicField("no_invent"))));

                base.SauvegardeParBlock(1, listeIArticle, null, RepPriorities.Sauvegarde, JobTypes: JobTypes.Inventaire, SendToTLR: true);
				listeIArticle.Clear();
				try
				{
					// true is returned only when the commit succeeds; a cancel anywhere ends at
					// the final false.
					base.Commit();
					return true;
				}
				catch (CancelException)
				{
					base.RollBack();
				}
				catch
				{
					base.RollBack();
					throw;
				}
			}
			catch (CancelException)
			{
				base.RollBack();
			}
			catch
			{
				base.RollBack();
				throw;
			}
			return false;
        }

        /// <summary>
        /// Sets the decote of the inventory's articles matching xmlfilter to one rate. The selected
        /// articles are grouped by store, and each store's updates are saved in blocks of 1000 in
        /// one transaction.
        /// </summary>
        public void SaisieDecode(ContexteMetier ContexteMetier, string xmlfilter, decimal decote)
        {

            string sql = string.Format(@"SELECT ia.no_article,  ia.no_invmagasin, im.no_magasin
                                                     FROM invnewarticle AS ia 
                                                     LEFT JOIN invmagasin AS im USING(no_invmagasin)
                                                     LEFT JOIN article AS art ON (art.no_article = ia.no_article) 
                                                     LEFT JOIN critmod AS c ON (c.no_critmod = art.no_critmod) 
                                                     LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) 
                                                     WHERE im.no_invent = '{0}'", GetInventNoInvent());
            var filter = ContexteMetier.CreateFilter("");
            filter.XMLFilter = xmlfilter;
            filter.FilterQuery(sql);

            if (filter.SQLFilter != "")
            {
                sql = sql + " AND " + filter.SQLFilter;
            }

            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(
                                                               LoadPack.Translate("Identification des articles concernés"),
                                                               LoadPack.
                                                                   Translate(
                                                                       "Le programme passe en revue les articles pouvant convenir à vos critères de recherche"),
                                                               false));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Mise à jour des décôtes"),
                                                               LoadPack.
                                                                   Translate(
                                                                       "Les décôtes de tous les articles trouvés sont mises à jour"),
                                                               true));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(
                                                               LoadPack.Translate("Enregistrement des données dans la base"),
                                                               LoadPack.
                                                                   Translate(
                                                                       "Enregistre les données de décote dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));

            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 0);

            // The rate comes in as a percentage, is converted to a fraction and clamped to 0..1:
            // 25 gives 0.25, 150 gives 1 and -5 gives 0.
            decote = decote / 100M;
            if (decote < 0)
                decote = 0;
            if (decote > 1)
                decote = 1;

            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, 3);

            DecoteInfos invarticle = new DecoteInfos();
            ContexteMetier.SQLReader(sql,
                                              delegate(SQLReaderResult SqlDataResult)
                                              {
                                                  string noInvMag = SqlDataResult.DataReader.GetString(1);
                                                  string noMag = SqlDataResult.DataReader.GetString(2);
                                                  if (!invarticle.NoInvArticleByMags.ContainsKey(noMag))
                                                  {
                                                      invarticle.NoInvArticleByMags.Add(noMag, new Dictionary<string, List<string>>());
                                                  }
                                                  if (!invarticle.NoInvArticleByMags[noMag].ContainsKey(noInvMag))
                                                  {
                                                      invarticle.NoInvArticleByMags[noMag].Add(noInvMag, new List<string>());
                                                  }
                                                  invarticle.NoInvArticleByMags[noMag][noInvMag].Add(SqlDataResult.DataReader.GetString(0));
                                                  invarticle.NbTotal++;
                                              });
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(1, invarticle.NbTotal);
            Dictionary<string, Instructions> instructions = new Dictionary<string, Instructions>();
            base.BeginTransation(ContexteMetier, true, true);
            try
            {

                // One conditional update per article and invmagasin row, collected per store so
                // each store's block carries its own store number.
                foreach (KeyValuePair<string, Dictionary<string, List<string>>> kvp in invarticle.NoInvArticleByMags)
                {
                    if (!instructions.ContainsKey(kvp.Key))
                    {
                        instructions.Add(kvp.Key, new Instructions());

                    }
                    foreach (KeyValuePair<string, List<string>> kvp2 in kvp.Value)
                    {
                        foreach (string noarticle in kvp2.Value)
                        {
                            instructions[kvp.Key].Add(new InsUpdateConditionMagic("invnewarticle", new Field[] { new Field("decote", decote) }, "no_article = {0} and no_invmagasin = {1}",
                                new Field("no_article", noarticle), new Field("no_invmagasin", kvp2.Key)));
                            ContexteMetier.ProgressTraitment.Stats.CurrentNbMade++;

                        }
                    }
                }
                foreach (KeyValuePair<string, Instructions> kvp in instructions)
                {
                    base.SauvegardeParBlock(1000, kvp.Value, new string[] { kvp.Key });
                }
                try
                {

                    base.Commit();
                }
                catch (CancelException)
                {
                    base.RollBack();
                }
                catch
                {
                    base.RollBack();
                    throw;
                }
            }
            catch( CancelException)
            {
                base.RollBack();
            }
            catch
            {
                base.RollBack();
                throw;
            }
        }
        /// <summary>
        /// Ajoute une liason inventaire magasin
        /// </summary>
        /// <param name="No_Magasin"></param>
        /// <param name="Cpt"></param>
        /// <returns></returns>
        public MagicNumber AddInvMagasin(long No_Magasin, int Cpt = 0)
        {
            // A store already in _DicMagasin is restored and reused, and Cpt is then ignored, so a
            // store is never added twice under different invent rows.
            if (_DicMagasin.ContainsKey(No_Magasin))
            {
                _DicMagasin[No_Magasin].Restore();
                return _DicMagasin[No_Magasin].MagicNumber;
            }
            TClassTable tablemagasin = _Inventaires[Cpt].GetTables("invmagasin").AddNewClassTable();

            tablemagasin["no_magasin"] = No_Magasin;
            _DicMagasin.Add(No_Magasin, tablemagasin);
            return tablemagasin.MagicNumber;
        }

        public MagicNumber AddInvent(int Cpt, long No_Monnaies)
        {
            // An existing row Cpt is restored and restamped. Otherwise a new row is appended at
            // the end, whatever Cpt is, with date, label and filter copied from row 0.
            if (_Inventaires.Count > Cpt)
            {
                _Inventaires[Cpt].Restore();
                _Inventaires[Cpt]["stat"] = 1;
                _Inventaires[Cpt]["no_monnaies"] = No_Monnaies;
                _Inventaires[Cpt]["date_derniere_prepa"] = DateTime.Now.ToUniversalTime();
                return _Inventaires[Cpt].MagicNumber;
            }
            TClassTable tableinvent = _Inventaires.AddNewClassTable();
            tableinvent["date"] = _Inventaires[0]["date"];

            tableinvent["libelle"] = _Inventaires[0]["libelle"];
            tableinvent["filtre"] = _Inventaires[0]["filtre"];
            tableinvent["stat"] = 1;
            tableinvent["no_monnaies"] = No_Monnaies;
            tableinvent["date_derniere_prepa"] = DateTime.Now.ToUniversalTime();

            return tableinvent.MagicNumber;
        }

        void _ViewMagasin(ContexteMetier ContexteMetier, long? No_Magasin)
        {
            // For each of seven history views, the temporary copy is dropped, recreated from the
            // rows with nonzero qte, and indexed on no_article. LOCAL TEMPORARY tables belong to
            // the database session, so the stock query has to run on the same connection to see
            // them.
            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_vte",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_vte AS SELECT * FROM _view_histo_vte WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_vteno_article ON _solid_view_histo_vte USING btree(no_article)",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_traemission",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_traemission AS SELECT * FROM _view_histo_traemission WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_traemissionno_article ON _solid_view_histo_traemission USING btree(no_article)",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_receptransit",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_receptransit AS SELECT * FROM _view_histo_receptransit WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_receptransitno_article ON _solid_view_histo_receptransit USING btree(no_article)",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_vtegros",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_vtegros AS SELECT * FROM _view_histo_vtegros WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_vtegrosno_article ON _solid_view_histo_vtegros USING btree(no_article)",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_trareception",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_trareception AS SELECT * FROM _view_histo_trareception WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_trareceptionno_article ON _solid_view_histo_trareception USING btree(no_article)",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_mvt",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_mvt AS SELECT * FROM _view_histo_mvt WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_mvtno_article ON _solid_view_histo_mvt USING btree(no_article)",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("DROP TABLE IF EXISTS _solid_view_histo_traemissiontheorique",
                                           data =>
                                           {

                                           });

            ContexteMetier.SQLReader("CREATE LOCAL TEMPORARY TABLE _solid_view_histo_traemissiontheorique AS SELECT * FROM _view_histo_traemissiontheorique WHERE qte <> 0",
                                           data =>
                                           {

                                           });
            ContexteMetier.SQLReader($"CREATE INDEX ix__solid_view_histo_traemissiontheoriqueno_article ON _solid_view_histo_traemissiontheorique USING btree(no_article)",
                                           data =>
                                           {

                                           });

        }
    }
}
