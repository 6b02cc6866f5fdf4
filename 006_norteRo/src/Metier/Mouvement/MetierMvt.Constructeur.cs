/*
 * Holds the state of a stock-movement business object and wires its load and save life cycle.
 * After load, the handlers index orders and store movements, and mark which known stores are
 * active. Before save, they drop newly created empty lines and store movements, pair emitting and
 * receiving sides by store, sort the movements and refresh order fields from the database. After
 * save but before commit, they write link rows for those pairs and for pending links, and queue
 * replication instructions; after save, the pending links are cleared. ListCheckData turns the
 * loaded state into numeric error codes, and the getters resolve entête values with fallbacks.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepMetier;
using TemplateObjet;
using RepGestionSQL;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Store information keyed by store number. Entries are read with the indexer (after load
        /// and in the price-policy lookup), so every store used there must already be present or a
        /// KeyNotFoundException is thrown.
        /// </summary>
        private Dictionary<long, InfoMagasin> _DicNomMagasins = new Dictionary<long, InfoMagasin>();
        /// <summary>
        /// Every store number seen on a mvtmagasin row, both its own store and its linked store. It
        /// is filled by CalculDicMagasinEnt, and when empty ListCheckData reports error 3.
        /// </summary>
        private HashSet<long> _HashMagasin = new HashSet<long>();
        /// <summary>
        /// Orders keyed by no_entcde; on a duplicate number the first row read is kept. Before
        /// save, each entry's store, reception store and coefficient are rewritten from the entcde
        /// query.
        /// </summary>
        private Dictionary<long, TClassTable> _DicCde = new Dictionary<long, TClassTable>();
        private Dictionary<long, TClassTable> _DicCdeParMagasin = new Dictionary<long, TClassTable>();
        private List<long> _Magasins = new List<long>();
        /// <summary>
        /// Stores allowed to receive. ListCheckData checks new reception movements with a nonzero
        /// quantity against this set.
        /// </summary>
        private HashSet<long> _HashMagRecept = new HashSet<long>();
        /// <summary>
        /// Stores allowed to emit. ListCheckData uses it for emission, internal order, quote,
        /// client order and sale movements.
        /// </summary>
        private HashSet<long> _HashMagEmis = new HashSet<long>();
        /// <summary>
        /// Emission/reception pairs keyed "emitter-receiver". The set is rebuilt from scratch on
        /// every save, and all access to it is locked on the dictionary itself.
        /// </summary>
        private Dictionary<string, InfomagasinLien> _DicMagasinLien = new Dictionary<string, InfomagasinLien>();
        private Dictionary<long, List<TClassTable>> _DicMagasinExist = new Dictionary<long, List<TClassTable>>();
        private Dictionary<string, TClassTable> _DicDispo = new Dictionary<string, TClassTable>();
        /// <summary>
        /// Pending links to other store movements, keyed "no-{value}" or "ma-{MagicID}" by AddLien.
        /// They are written before commit and cleared after save.
        /// </summary>
        private Dictionary<string, MagicField> _LienMvt = new Dictionary<string, MagicField>();
        private TemplateObjet.ParamsControl.TypeParametre.Arrondi _Arrondi = TemplateObjet.ParamsControl.TypeParametre.Arrondi.Empty();
        /// <summary>
        /// Rank of each display line type, from 0 for Cde to 13 for QteStockFinAttente, in the
        /// order OrdreDeTypeDeTrie adds them.
        /// </summary>
        internal Dictionary<MvtTransfert.TypeLigneAffiche, int> _OrdreDeTypeDeTrie = new Dictionary<MvtTransfert.TypeLigneAffiche, int>();
        /// <summary>
        /// Starts as today's date. On load it is replaced by the datevaleur of the first mvtmagasin
        /// whose type is neither TmpReception nor Aucune.
        /// </summary>
        private DateTime _DateValeur = DateTime.Now.Date;
        private bool _Negatif = true;
        /// <summary>
        /// Magic number of the first store movement registered for each key built by _CleMag from
        /// store, direction and linked store.
        /// </summary>
        private Dictionary<string, MagicNumber> _DicMvtMagasin = new Dictionary<string, MagicNumber>();
        private Dictionary<string, TClassTable> _DicMvtLig = new Dictionary<string, TClassTable>();
        private Dictionary<uint, Dictionary<long, Dictionary<int, Dictionary<int, Dictionary<long, TClassTable>>>>> _DicMvtDet = new Dictionary<uint, Dictionary<long, Dictionary<int, Dictionary<int, Dictionary<long, TClassTable>>>>>();
        private Dictionary<long, Dictionary<long, Dictionary<int, TClassTable>>> _DicMagasinPosTailleArticle = new Dictionary<long, Dictionary<long, Dictionary<int, TClassTable>>>();
        private Dictionary<long, Dictionary<int, int>> _DicCritModPosTailleQteCde = new Dictionary<long, Dictionary<int, int>>();
        private Dictionary<long, Dictionary<long, Dictionary<int, int>>> _DicCritModMagPosTailleQteCde = new Dictionary<long, Dictionary<long, Dictionary<int, int>>>();
        private bool _ReloadMonnaies = true;

        /// <summary>
        /// Sets transaction and replication settings, fills the sort ranks once, then registers the
        /// four event handlers. A second call to OrdreDeTypeDeTrie on the same instance would
        /// throw, because Dictionary.Add rejects keys that are already present.
        /// </summary>
        protected internal MetierMvt(TemplateObjet.ParamsControl.IParamsValues ParamsValues, TypeRealMvt TypeRealMvt = TypeRealMvt.Aucune) : base(false)
        {
            _ParamsValues = ParamsValues;
            NewMetier();
            TransactionClient = true;
            ErreurStop = true;
            RepPriorities = RepCommon.Constantes.RepPriorities.Moyenne;
            OrdreDeTypeDeTrie();

            EvApresLoad += delegate (object sender, ContexteMetierForLoadEventArgs e)
            {
                // SetMagasinReception and SetMvtCdeCoefPa run for every order row in table order,
                // including rows whose number is already in _DicCde.
                foreach (TClassTable cde in _MvtEnt.GetTables("mvtcde"))
                {
                    if (!_DicCde.ContainsKey((long)cde["no_entcde"]))
                    {
                        _DicCde.Add((long)cde["no_entcde"], cde);
                    }
                    SetMagasinReception((long)cde["no_magasinrec"]);
                    SetMvtCdeCoefPa((decimal)cde["coefpa"]);

                }
                // Only the first qualifying row sets the date, configuration type and sub-type,
                // because of the break. If no row qualifies, the earlier values remain.
                foreach (TClassTable mvtmagasins in _MvtEnt.GetTables("mvtmagasin"))
                {
                    if ((TypeRealMvt)mvtmagasins["typeent"] != TypeRealMvt.TmpReception && (TypeRealMvt)mvtmagasins["typeent"] != TypeRealMvt.Aucune)
                    {
                        _DateValeur =(DateTime) mvtmagasins["datevaleur"];
                        _TypeRealMvtConfiguration = (TypeRealMvt)mvtmagasins["typeent"];
                        _SousType = (TypeUniversalMvt)mvtmagasins["soustype"];
                        break;
                    }
                }

                foreach (TClassTable mvtmagasins in _MvtEnt.GetTables("mvtmagasin"))
                {
                    CalculDicMagasinEnt(mvtmagasins);
                }

                // All flags are reset first, so a store left from an earlier load is inactive
                // unless it appears in _HashMagasin again.
                foreach (KeyValuePair<long, InfoMagasin> pair in _DicNomMagasins)
                {
                    pair.Value.ActifPlan = false;
                }
                foreach (long no_magasin in _HashMagasin)
                {
                    // Throws if a store number in _HashMagasin has no entry in _DicNomMagasins.
                    _DicNomMagasins[no_magasin].ActifPlan = true;
                }
            };
            EvAvantSauvegarde += delegate (object sender, ContexteMetierEventArgs e)
            {
                _MvtEnt["optionent"] = (int)_TypeRealMvtConfiguration;
                List<TClassTable> deleteLignes = new List<TClassTable>();
                List<TClassTable> deleteETQ = new List<TClassTable>();
                long noProfil;
                // Falls back to profile 16384 when the user's profile number is not a valid long.
                if (!long.TryParse(e.ContexteMetier.UserParams.No_Profil, out noProfil))
                {
                    noProfil = 16384;
                }
                // The revision number read here is stamped on every line below, together with the
                // current UTC time.
                long rev_no_user = System.Convert.ToInt64(e.ContexteMetier.SQLReader($"SELECT no_rev_user FROM profil WHERE no_profil = {noProfil}"));
                foreach (TClassTable tb in _DicMvtLig.Values)
                {
                    tb["heureutc"] = DateTime.UtcNow;
                    tb["no_rev_profil"] = rev_no_user;
                    bool aTraiter = false;
                    List<TClassTable> listTClassTable = new List<TClassTable>();
                    TClassTables mvtet = tb.GetTables("mvtdet");
                    if (mvtet != null)
                    {
                        // A detail is marked for removal only when it is new and has a zero
                        // quantity. Any other detail, including an existing one at zero, keeps its
                        // line.
                        foreach (TClassTable mvtdet in mvtet)
                        {
                            if ((int)mvtdet["qt_cde"] == 0 && mvtdet.IsCreation)
                            //Si la qt_cde = 0 et qu'il s'agit d'une création on le supprime pour ne pas se trainer des lignes 100% vides
                            {
                                listTClassTable.Add(mvtdet);
                            }
                            else//si la qt_cde est différente de 0 alors on souhaite garder la mvtlig
                            {
                                aTraiter = true;
                            }
                        }
                    }
                    // Removal happens after the scan, so the mvtdet collection is not changed
                    // while it is being enumerated.
                    foreach (TClassTable mvtdet in listTClassTable)
                    {
                        mvtdet.Delete();
                    }
                    // Example: a new line whose two details both have qt_cde 0 loses both details
                    // and is itself deleted. An existing line is never deleted here, even if it
                    // has no details left.
                    if (!aTraiter && tb.IsCreation)
                    //Si aucun mvtdet n'a de qt_cde différente de 0 et que mvtlig est une création on le supprime pour ne pas se trainer des mvtlig sans mvtdet
                    {
                        deleteLignes.Add(tb);
                    }
                }

                foreach (TClassTable tb in deleteLignes)
                {
                    tb.Delete();
                }

                lock (_DicMagasinLien)
                {
                    List<TClassTable> dmresultDelete = new List<TClassTable>();
                    _DicMagasinLien.Clear();
                    // Only store movements with no no_mvtmagasin yet take part in pruning and
                    // pairing; already numbered rows are left as they are.
                    foreach (TClassTable mvtmagasins in _MvtEnt.GetTables("mvtmagasin"))
                    {
                        if (mvtmagasins["no_mvtmagasin"] == null)
                        {
                            int count = 0;

                            // The break stops at the first line not flagged for deletion, so count
                            // ends as either 0 or 1.
                            foreach (TClassTable mvtlig in mvtmagasins.GetTables("mvtlig"))
                            {
                                if (!mvtlig.A_Supprimer)
                                {
                                    count++;
                                    break;
                                }
                            }

                            // A new store movement with no remaining line is removed unless
                            // _ForceSauveEntete is set. That flag is reset below after every pass,
                            // so it applies to one save only.
                            if (count == 0 && !_ForceSauveEntete)
                            {
                                dmresultDelete.Add(mvtmagasins);
                            }
                            else
                            {
                                mvtmagasins.Restore();
                                TypeRealMvt rmResult = GetMvtMagasinsTypeEnt(mvtmagasins.MagicNumber);
                                if (rmResult == TypeRealMvt.EmissionStock)
                                {
                                    // The emission side keys on its own store first. The reception
                                    // side reverses the order, so both sides of one transfer share
                                    // a key. Example: store 5 emitting to 8 gives "5-8", and store
                                    // 8 receiving from 5 also gives "5-8".
                                    string key = $"{mvtmagasins["no_magasin"]}-{ mvtmagasins["no_magasinlien"]}";

                                    if (!_DicMagasinLien.ContainsKey(key))
                                    {
                                        _DicMagasinLien.Add(key, new InfomagasinLien());
                                    }
                                    _DicMagasinLien[key].MvtMagasinE = mvtmagasins;
                                }
                                else if (rmResult == TypeRealMvt.ReceptionStock)
                                {
                                    string key = $"{mvtmagasins["no_magasinlien"]}-{mvtmagasins["no_magasin"]}";
                                    if (!_DicMagasinLien.ContainsKey(key))
                                    {
                                        _DicMagasinLien.Add(key, new InfomagasinLien());
                                    }
                                    _DicMagasinLien[key].MvtMagasinR = mvtmagasins;
                                }
                            }
                        }
                    }


                    _ForceSauveEntete = false;


                    foreach (InfomagasinLien ig in _DicMagasinLien.Values)
                    {
                        // The receiving side is pointed at its emitting side. Pairs without a
                        // receiving side are skipped by the null-conditional call.
                        ig.MvtMagasinR?.SetPointeurMemoireAutoCalcul(ig.MvtMagasinE, 0, 0x40.ToString());
                    }

                    // Deletion waits until pairing is done, and the remaining movements are then
                    // sorted by SortCreateMvtMagasin.
                    foreach (TClassTable tb in dmresultDelete)
                    {
                        tb.Delete();
                    }

                    TClassTables dbmagasin = _MvtEnt.GetTables("mvtmagasin");
                    SortCreateMvtMagasin rsc = new SortCreateMvtMagasin(this);
                    dbmagasin.Sort(rsc);

                    // Each order number found in entcde gets its store from the database and the
                    // current reception store and coefficient. Numbers not returned by the query
                    // keep their values.
                    e.ContexteMetier.SQLReader($"SELECT no_magasin, no_entcde FROM entcde WHERE no_entcde IN({RepCommon.StringSQL.GenerationIN(_DicCde.Keys)})", delegate (SQLReaderResult data)
                    {
                        long no_mag = data.DataReader.GetInt64(0);
                        long no_entcde = data.DataReader.GetInt64(1);
                        if (_DicCde.ContainsKey(no_entcde))
                        {
                            _DicCde[no_entcde]["no_magasin"] = no_mag;
                            _DicCde[no_entcde]["no_magasinrec"] = _no_magasinreception;
                            _DicCde[no_entcde]["coefpa"] = _no_coefpaception;
                        }
                    });
                }
            };

            EvApresSauvegardeAvantCommit += delegate (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                lock (_DicMagasinLien)
                {
                    foreach (InfomagasinLien ig in _DicMagasinLien.Values)
                    {
                        // A pair with only one side present has no link to write.
                        if (ig.MvtMagasinE == null || ig.MvtMagasinR == null)
                            continue;
                        // One link row per complete pair, referencing the emitting movement. The
                        // target movement is set only when the entête's configuration type is
                        // emission or reception.
                        TClassTable MvtMagasinLien = new TClassTable(new Ref_MvtMagasinLien(), _ContexteCMetier);
                        MvtMagasinLien.SetPointeurMemoire(ig.MvtMagasinE, "no_mvtmagasinref", "no_mvtmagasin");
                        var typeMagasin = GetMvtEntTypeEntConfiguration();
                        if (typeMagasin == TypeRealMvt.EmissionStock || typeMagasin == TypeRealMvt.ReceptionStock)
                        {
                            MvtMagasinLien.SetPointeurMemoire(ig.MvtMagasinR, "no_mvtmagasinvers", "no_mvtmagasin");
                        }
                        RepMetier.BlockInstructions Block = MvtMagasinLien.Write(e.ContexteDeSauvegarde);
                        // The replication parameters are the emitting and receiving store numbers.
                        // One replication request is queued per instruction block that Write
                        // returns.
                        string[] paramLien = new string[]{ig.MvtMagasinE["no_magasin"].ToString(),
                        ig.MvtMagasinR["no_magasin"].ToString()
                        };
                        foreach (RepMetier.BlockInstructions.InformationBlock lInformationBlock in Block)
                        {
                            e.NoReturns.Add(e.ContexteMetier.SendToReplicateur(lInformationBlock.GetInstuctions(), RepPriorities, JobTypes, paramLien, false));
                        }
                    }
                }

                lock (_LienMvt)
                {
                    foreach (MagicField lien in _LienMvt.Values)
                    {
                        TypeRealMvt tholdInf = TypeRealMvt.Aucune;
                        long no_MagSource = 0;
                        // The tag, when present, is an object array holding the source store and
                        // the movement type. Otherwise both are read from mvtmagasin when the
                        // value parses as a long. If neither applies, the type stays Aucune.
                        if (lien.Tag!=null)
                        {
                            no_MagSource = Convert.ToInt64(((object[])lien.Tag)[0]);
                            tholdInf = (TypeRealMvt)((object[])lien.Tag)[1];
                        }
                        else
                        {
                            long no_mvtmagasin;
                            if (long.TryParse(lien.Value, out no_mvtmagasin))
                            {
                                e.ContexteMetier.SQLReader($"SELECT no_magasin, typeent FROM mvtmagasin WHERE no_mvtmagasin = {no_mvtmagasin}", delegate (SQLReaderResult data)
                                {
                                    no_MagSource = data.DataReader.GetInt64(0);
                                    tholdInf = (TypeRealMvt)data.DataReader.GetInt32(1);
                                });
                            }
                        }

                        // Each store movement of this entête whose typeent equals the linked
                        // movement's type gets its own link insert, replicated with that
                        // movement's store as the only parameter.
                        foreach (TClassTable mvtMagasin in _MvtEnt.GetTables("mvtmagasin"))
                        {
                            if ((TypeRealMvt)mvtMagasin["typeent"] == tholdInf)
                            {
                                Instructions Inst = new Instructions();
                                var MFlien = mvtMagasin.GetMagicField("no_mvtmagasin");
                                Inst.Add(new InstInsertLienMagic("mvtmagasinlien", new Field[] { new MagicField("no_mvtmagasinref", lien.Value, lien.GetMagicNumber())
                                    ,new MagicField("no_mvtmagasinvers", MFlien.Value, MFlien.GetMagicNumber())}, false));

                                string[] param = new string[] { mvtMagasin["no_magasin"].ToString() };
                                e.NoReturns.Add(e.ContexteMetier.SendToReplicateur(Inst, RepPriorities, JobTypes, param, false));

                            }
                        }
                    }
                }
            };

            EvApresSauvegarde += delegate (object sender, ContexteMetierNoReturnsEventArgs e)
            {
                // Runs after the save completes, so the next save starts with no pending links.
                lock (_LienMvt)
                {
                    _LienMvt.Clear();
                }
            };
        }

        private void OrdreDeTypeDeTrie()
        {
            int i = 0;
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.Cde, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.QciM, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.Liv, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.PerfVte, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.Vte, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.Stock, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.QtTotalCdeTra, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.QtCdeTra, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.Demande, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.DemandeMagUnique, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.QtCdeTraRes, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.QtTotalCdeTraRes, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.StockFin, i++);
            _OrdreDeTypeDeTrie.Add(MvtTransfert.TypeLigneAffiche.QteStockFinAttente, i++);
        }

        /// <summary>
        /// Registers the row's store and, when set, its linked store in _HashMagasin, passes the
        /// row to _AddExist, and records the row's magic number only when its _CleMag key is new.
        /// </summary>
        private void CalculDicMagasinEnt(TClassTable mvtmagasin)
        {
            long no_mag = (long)mvtmagasin["no_magasin"];
            if (!_HashMagasin.Contains(no_mag))
            {
                _HashMagasin.Add(no_mag);
            }
            object o = mvtmagasin["no_magasinlien"];
            if (o != null)
            {
                long no_mag_lien = (long)o;
                if (!_HashMagasin.Contains(no_mag_lien))
                {
                    _HashMagasin.Add(no_mag_lien);
                }
            }
            _AddExist(mvtmagasin);

            string key = _CleMag(no_mag, (int)mvtmagasin["sens"], mvtmagasin["no_magasinlien"]);

            if (!_DicMvtMagasin.ContainsKey(key))
            {
                _DicMvtMagasin.Add(key, mvtmagasin.MagicNumber);
            }
        }

        /// <summary>
        /// Clears the link, pair, store-movement and existence caches, resets sub-type and
        /// rounding, then builds a fresh entête on the default collection of the local settings.
        /// The returned array holds that single entête.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _InitMagasin(true);
            _LienMvt.Clear();
            _DicMagasinLien.Clear();
            _DicMvtMagasin.Clear();
            _DicMagasinExist.Clear();
            _SousType = TypeUniversalMvt.Aucun;
            _Arrondi = TemplateObjet.ParamsControl.TypeParametre.Arrondi.Empty();
            _MvtEnt = new TClassTable(Parent, new Ref_MvtEnt(_ParamsValues.LocalComportement.NoCollectionDefaut), ContexteCMetier);
            return new TClassTable[] { _MvtEnt };
        }

        [ErreurAttribut(@"1 : Un des magasins n'est pas autorisé au niveau des émissions
                          2 : Un des magasins n'est pas autorisé au niveau des réceptions
                         3 : Un des magasins n'est pas autorisé au niveau des réceptions
                         4 : un client doit être défini pour ce type de bon
                         5 : La collection n'est pas definie
                         6 : les dates ne sont pas correctes 
                         7 : Aucune commande de sélection pour une réception de commande fournisseur par éclatement de transfert
                         8 : Le magasin de réception n'est pas défini pour une réception de commande fournisseur par éclatement de transfert
                         9 : La réception sur commande par transfert a plus d'un fournisseur
                         10 : Vous n'avez pas le droit d'utiliser les tarifications
                         11 : Les magasins sont itdentiques")]
        public override List<int> ListCheckData(RepGestionBase.ContexteMetier ContexteMetier)
        {
            // With no configuration type, no check runs and the list is empty.
            if (GetMvtEntTypeEntConfiguration() == TypeRealMvt.Aucune)
            {
                return new List<int>();
            }

            List<int> err = new List<int>();
            bool brisemag = false;
            bool brisemag2 = false;

            // Codes 1 and 2 are gathered through flags, so each appears at most once. Code 11 is
            // added once for every row whose store equals its linked store.
            foreach (TClassTable mvtmagasin in _MvtEnt.GetTables("mvtmagasin"))
            {
                TypeRealMvt VarOptionM = GetMvtMagasinsTypeEnt(mvtmagasin.MagicNumber);
                switch (VarOptionM)
                {
                    case TypeRealMvt.CommandeInterne:
                    case TypeRealMvt.Devis:
                    case TypeRealMvt.CommmandeClient:
                    case TypeRealMvt.VenteClient:
                        // The check applies only to new rows of stores outside the emit set while
                        // ControlMagasin is on. Because of the int? cast, a null qt_cde also
                        // counts as nonzero.
                        if (!_HashMagEmis.Contains((long)mvtmagasin["no_magasin"]) && mvtmagasin.IsCreation && ControlMagasin)
                        {
                            foreach (TClassTable mvtlig in mvtmagasin.GetTables("mvtlig"))
                            {
                                foreach (TClassTable mvtdet in mvtlig.GetTables("mvtdet"))
                                {
                                    if ((int?)mvtdet["qt_cde"] != 0)
                                    {
                                        brisemag = true;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case TypeRealMvt.ReceptionStock:
                        if (!_HashMagRecept.Contains((long)mvtmagasin["no_magasin"]) && mvtmagasin.IsCreation && ControlMagasin)
                        {
                            foreach (TClassTable mvtlig in mvtmagasin.GetTables("mvtlig"))
                            {
                                foreach (TClassTable mvtdet in mvtlig.GetTables("mvtdet"))
                                {
                                    if ((int?)mvtdet["qt_cde"] != 0)
                                    {
                                        brisemag2 = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if ((long)mvtmagasin["no_magasin"] == (long)mvtmagasin["no_magasinlien"])
                        {
                            err.Add(11);
                        }
                        break;
                    case TypeRealMvt.EmissionStock:
                        if (!_HashMagEmis.Contains((long)mvtmagasin["no_magasin"]) && mvtmagasin.IsCreation && ControlMagasin)
                        {
                            if (!_HashMagEmis.Contains((long)mvtmagasin["no_magasin"]) && mvtmagasin.IsCreation && ControlMagasin)
                            {
                                foreach (TClassTable mvtlig in mvtmagasin.GetTables("mvtlig"))
                                {
                                    foreach (TClassTable mvtdet in mvtlig.GetTables("mvtdet"))
                                    {
                                        if ((int?)mvtdet["qt_cde"] != 0)
                                        {
                                            brisemag = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if ((long)mvtmagasin["no_magasin"] == (long)mvtmagasin["no_magasinlien"])
                        {
                            err.Add(11);
                        }
                        break;
                }

                // Codes 7 and 8 are guarded by IndexOf, so they are added at most once across the
                // per-row and entête-level checks.
                if (IsRecCdeParTra(mvtmagasin.MagicNumber))
                {
                    if (GetNoCdes().Count == 0 && err.IndexOf(7) < 0)
                    {
                        err.Add(7);
                    }
                    if (!GetMagasinReception().HasValue && err.IndexOf(8) < 0)
                    {
                        err.Add(8);
                    }
                }
            }

            // The entête-level check passes null. Code 9 is reached only when a reception store is
            // defined but no supplier is set.
            if (IsRecCdeParTra(null))
            {
                if (GetNoCdes().Count == 0 && err.IndexOf(7) < 0)
                {
                    err.Add(7);
                }
                if (!GetMagasinReception().HasValue && err.IndexOf(8) < 0)
                {
                    err.Add(8);
                }
                else if (!GetMvtEntNoFournisseur().HasValue)
                {
                    err.Add(9);
                }
            }

            if (_HashMagasin.Count == 0)
            {
                err.Add(3);
            }


            if (brisemag)
            {
                err.Add(1);
            }
            if (brisemag2)
            {
                err.Add(2);
            }

            // Only quote, client order and client sale configurations need a member (no_membre).
            switch (GetMvtEntTypeEntConfiguration())
            {
                case TypeRealMvt.Devis:
                case TypeRealMvt.CommmandeClient:
                case TypeRealMvt.VenteClient:
                    if (_MvtEnt["no_membre"] == null)
                    {
                        err.Add(4);
                    }
                    break;
                case TypeRealMvt.CommandeInterne:
                    break;
                case TypeRealMvt.EmissionStock:
                    break;
                case TypeRealMvt.ReceptionStock:
                    break;
            }
            // Equals(0L) matches only a boxed long zero; a zero of another numeric type does not
            // trigger code 5.
            if (_MvtEnt["no_collection"] == null || _MvtEnt["no_collection"].Equals(0L))
            {
                err.Add(5);
            }
            //on couvre large
            if (GetMvtEntDateValeur() < new DateTime(1900, 1, 1))
            {
                err.Add(6);
            }

            // Contrôle du droit d'utiliser les tarifications
            if (GetMvtEntPolitiquePrixCession() == PolitiquePrixCession.Aucune)
            {
                // Aucune is also what GetMvtEntPolitiquePrixCession returns when
                // politiqueprixcession is null, so a missing value reports code 10.
                err.Add(10);
            }
            return err;
        }

        /// <summary>
        /// True while the entête has no number, that is, before its first save.
        /// </summary>
        public bool IsCreationMvtEnt()
        {
            return _MvtEnt["no_mvtent"] == null;
        }

        /// <summary>
        /// Ajout d'un lien
        /// </summary>
        /// <param name="No_MvtMagasins">Pour l'instant un seul mvt magasin supporté </param>
        public void AddLien(List<long> No_MvtMagasins)
        {
            if (No_MvtMagasins != null)
            {
                List<MagicField> MagicFields = new List<MagicField>();
                foreach (long mvdmagasin in No_MvtMagasins)
                {
                    MagicFields.Add(new MagicField("no_mvtmagasin", mvdmagasin));
                }
                AddLien(MagicFields);
            }
        }

        /// <param name="No_MvtMagasins">Pour l'instant un seul mvt magasin supporté </param>
        public void AddLien(List<MagicField> No_MvtMagasins)
        {
            if (No_MvtMagasins != null)
            {
                foreach (MagicField lmemvtmgasin in No_MvtMagasins)
                {
                    string key = "";
                    if (lmemvtmgasin.Value != "")
                    {
                        key = string.Format("no-{0}", lmemvtmgasin.Value);
                    }
                    else
                    {
                        key = string.Format("ma-{0}", lmemvtmgasin.MagicID);
                    }
                    if (!_LienMvt.ContainsKey(key))
                    {
                        _LienMvt.Add(key, lmemvtmgasin);
                    }
                }
            }
        }


        /// <summary>
        /// A stored value of 0 falls back to the local settings' policy.
        /// </summary>
        public PolitiqueDeSaisie GetMvtEntPolitiqueDeSaisie()
        {
            if (((PolitiqueDeSaisie)_MvtEnt["politiquedesaisie"]) == 0)
            {
                return (PolitiqueDeSaisie)_ParamsValues.LocalComportement.PolitiqueDeSaisie;
            }
            return (PolitiqueDeSaisie)_MvtEnt["politiquedesaisie"];
        }

        /// <summary>
        /// Null gives Aucune. Internal order, emission, reception, quote, client order and sale
        /// return the stored value. AjustementStock gives Pamp, and every other type gives Pcf.
        /// </summary>
        public PolitiquePrixCession GetMvtEntPolitiquePrixCession()
        {
            if (_MvtEnt["politiqueprixcession"] == null)
            {
                return PolitiquePrixCession.Aucune;
            }
            switch (GetMvtEntTypeEntConfiguration())
            {
                case TypeRealMvt.CommandeInterne:
                    PolitiquePrixCession PolitiquePrixCessionrHaorEnCasCo = (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                    return (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                case TypeRealMvt.EmissionStock:
                    PolitiquePrixCession PolitiquePrixCessionrHaorEnCass = (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                    return (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                case TypeRealMvt.ReceptionStock:
                    PolitiquePrixCession PolitiquePrixCessionrHaorEnCa = (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                    return (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];

                case TypeRealMvt.Devis:
                    PolitiquePrixCession PolitiquePrixCessionrHaorEn = (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                    return (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                case TypeRealMvt.CommmandeClient:
                    PolitiquePrixCession PolitiquePrixCessionrHaor = (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                    return (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];

                case TypeRealMvt.VenteClient:
                    PolitiquePrixCession PolitiquePrixCessionrHao = (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                    return (PolitiquePrixCession)_MvtEnt["politiqueprixcession"];
                case TypeRealMvt.AjustementStock:
                    return PolitiquePrixCession.Pamp;
                default:
                    return PolitiquePrixCession.Pcf;
            }
        }

        /// <summary>
        /// Finds the store movement by magic number in the entête's mvtmagasin table and resolves
        /// its price policy.
        /// </summary>
        public PolitiquePrixCession GetMvtMvtMagasinPolitiquePrixCession(MagicNumber MagicMagasin)
        {
            return GetMvtMvtMagasinPolitiquePrixCession((_MvtEnt.GetTables("mvtmagasin"))[MagicMagasin]);
        }

        /// <summary>
        /// Passes the receiving store second. For internal orders and emissions that is the linked
        /// store; for receptions the two stores are swapped, so the row's own store is passed as
        /// the receiver. Other types use the entête policy.
        /// </summary>
        private PolitiquePrixCession GetMvtMvtMagasinPolitiquePrixCession(TClassTable mvtmagasin)
        {
            var pcession = GetMvtEntPolitiquePrixCession();
            switch (GetMvtMagasinsTypeEnt(mvtmagasin.MagicNumber))
            {
                case TypeRealMvt.CommandeInterne:
                case TypeRealMvt.EmissionStock:
                    long NoMagE = (long)mvtmagasin["no_magasin"];
                    long NoMagR = (long)mvtmagasin["no_magasinlien"];
                    return GetMvtMvtMagasinPolitiquePrixCession(NoMagE, NoMagR);
                case TypeRealMvt.ReceptionStock:
                    long NoMagER = (long)mvtmagasin["no_magasin"];
                    long NoMagRR = (long)mvtmagasin["no_magasinlien"];
                    return GetMvtMvtMagasinPolitiquePrixCession(NoMagRR, NoMagER);
                default:
                    return GetMvtEntPolitiquePrixCession();
            }
        }

        /// <summary>
        /// When the receiving store allows a local sale policy, that policy's low byte is combined
        /// with bits 8 to 15 of the entête policy. Example: a store value of 0x03 and an entête
        /// value of 0x0201 give 0x0203. Tarification on the store is returned unchanged; otherwise
        /// the entête policy is used.
        /// </summary>
        private PolitiquePrixCession GetMvtMvtMagasinPolitiquePrixCession(long NoMagE, long NoMagR)
        {
            if (_DicNomMagasins[NoMagR].OptionsPolitiquePrixCessionVteLocal)
            {
                PolitiquePrixCession PolitiquePrixCession = GetMvtEntPolitiquePrixCession();

                if (_DicNomMagasins[NoMagR].OptionsPolitiquePrixCessionVteMagasin != PolitiquePrixCession.Tarification)
                {
                    return (PolitiquePrixCession)((int)(_DicNomMagasins[NoMagR].OptionsPolitiquePrixCessionVteMagasin & (PolitiquePrixCession)255) + (int)(PolitiquePrixCession & (PolitiquePrixCession)65280));
                }
                else
                {
                    return PolitiquePrixCession.Tarification;
                }
            }

            return GetMvtEntPolitiquePrixCession();
        }

        /// <summary>
        /// Casts the stored value directly, with no fallback.
        /// </summary>
        public PolitiquePrixBoutique GetMvtEntPolitiquePrixBoutique()
        {
            return (PolitiquePrixBoutique)_MvtEnt["politiqueprixboutique"];
        }

        /// <summary>
        /// Null until the entête has been saved and given a number.
        /// </summary>
        public long? GetMvtEntNoMvtEnt()
        {
            return (long?)_MvtEnt["no_mvtent"];
        }

    }
}
