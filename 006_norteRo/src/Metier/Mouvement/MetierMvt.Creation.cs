/*
 * Turns existing order movements into transfer movements and provides the factories that load or
 * create movement objects. LectureBonMaj reads the order rows of a list of movements in one query.
 * It fills a per-store index and a nested dictionary (pair key, then movement id, then per-size
 * quantities and prices). CreateTransfert and AjoutTailleTranfert walk those lines and get or
 * build one MetierMvt per key from CalculCleUnicite, held in the caller's DicMetierMvt. They set
 * quantities and prices, then run the pre-save hook and BlockSauvegarde on each. Database writes
 * for each store, and movement links, are queued in the caller's instruction dictionary rather
 * than run at once. Every Load/Create factory builds the object with TypeRealMvt.Aucune and calls
 * LoadMagasins.
 */
using RepGestionBase;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier , IOptionOArondi
    {
        /// <summary>
        /// Splits the available quantity qtetotal against one ordered size (taillecde.Qte). It
        /// returns mvt (quantity moved), mvtcde (quantity counted against the order) and a
        /// (quantity the size gives up). Comparisons use absolute values, so negative quantities
        /// are compared by magnitude. The caller's running total and the size's ordered quantity
        /// are both changed through the ref parameters and the CTailles instance.
        /// </summary>
        private static void CalculMiseAJour(bool Reliquat, MetierMvt.LigneTra.CTailles taillecde, int fin, ref int qtetotal,ref int mvt, ref int mvtcde, ref int a)
        {
            // When fin is zero or less and the total covers the size, the whole remaining total
            // goes into mvt while mvtcde keeps only the ordered quantity. Example: qtetotal 5, Qte
            // 3, fin 0 gives mvt 5, mvtcde 3, qtetotal 0, Qte 0.
            if (fin <= 0 && Math.Abs(qtetotal) >= Math.Abs(taillecde.Qte))
            {
                mvt = qtetotal;
                mvtcde = taillecde.Qte;

                a = 0;
                qtetotal = 0;
                taillecde.Qte = 0;
            }
            else
            {
                // The total covers the size but fin is positive, so only the ordered quantity is
                // taken and the surplus stays for later sizes. Example: qtetotal 5, Qte 3, fin 1
                // gives mvt 3, mvtcde 3, qtetotal 2, Qte 0.
                if (Math.Abs(qtetotal) >= Math.Abs(taillecde.Qte))
                {

                    qtetotal -= taillecde.Qte;
                    mvt = taillecde.Qte;
                    mvtcde = taillecde.Qte;
                    a = 0;
                    taillecde.Qte = 0;
                }
                else
                {
                    // Partial cover: the whole total is moved and the size keeps the rest as its
                    // new Qte; qtetotal itself is left unchanged here. Example: qtetotal 2, Qte 3
                    // gives mvt 2, Qte 1, and a 1 without Reliquat or 0 with it.
                    if (Math.Abs(qtetotal) > 0)
                    {
                        mvt = qtetotal;
                        mvtcde = qtetotal;
                        taillecde.Qte -= qtetotal;
                        if (Reliquat == false)
                        {
                            a = taillecde.Qte;
                        }
                        else
                        {
                            a = 0;
                        }
                    }
                    else
                    {
                        // Nothing left to move. Without Reliquat the whole ordered quantity goes
                        // into a and Qte drops to 0; with Reliquat Qte is kept untouched as an
                        // open balance.
                        if (Reliquat == false)
                        {
                            mvt = 0;
                            mvtcde = 0;
                            a = taillecde.Qte;
                            taillecde.Qte = 0;
                        }
                        else
                        {
                            mvt = 0;
                            mvtcde = 0;
                            a = 0;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Counts how often each size order number (Ordre) appears across all lines of the
        /// dictionary. Example: two lines that both hold size 3 and one that holds size 4 give {3:
        /// 2, 4: 1}.
        /// </summary>
        private static Dictionary<int, int> CleTaille(Dictionary<long, MetierMvt.LigneTra> DicCde)
        {
            Dictionary<int, int> DicCle = new Dictionary<int, int>();
            foreach (KeyValuePair<long, MetierMvt.LigneTra> kp in DicCde)
            {
                foreach (MetierMvt.LigneTra.CTailles tailledem in kp.Value.Tailles.Values)
                {
                    if (DicCle.ContainsKey(tailledem.Ordre) == false)
                    {
                        DicCle.Add(tailledem.Ordre, 1);
                    }
                    else
                    {
                        DicCle[tailledem.Ordre] += 1;
                    }
                }
            }
            return DicCle;
        }
        /// <summary>
        /// Reads every row of the order movements listed in BonCdes in a single query and adds to
        /// the caller's dictionaries. Nothing is cleared first, so repeated calls accumulate.
        /// dicEnteteParMag maps a store id to the set of movement ids it owns. dicCde maps a
        /// "critmod-store-linked store" key to movement id to a LigneTra holding one CTailles per
        /// size row.
        /// </summary>
        private static void LectureBonMaj(ContexteMetier ContexteMetier, Dictionary<string, Dictionary<long, MetierMvt.LigneTra>> dicCde, Dictionary<long, HashSet<long>> dicEnteteParMag
            , DateTime? DateValidite, List<long> BonCdes)
        {
            StringBuilder sql = new StringBuilder();
            // For typeent 128 the store and linked store columns are swapped, so columns 2 and 3
            // are always read in the same roles as No_MagasinE and No_MagasinR, whatever side the
            // row belongs to.
            sql.Append("SELECT l.no_critmod, mm.no_mvtmagasin, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasinlien ELSE " +
                " mm.no_magasin END, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE " +
                " mm.no_magasinlien END, ");
            // Column 5 is the quantity still open on the detail row: ordered minus already moved
            // minus qt_a. For example 10 - 4 - 1 gives 5.
            sql.Append("lt.ordre, d.qt_cde - d.qt_mvtcde - d.qt_a, d.pcf, d.paht, d.pvttc, d.manuel, d.tarification, d.no_mvtdet, mm.no_collection, mm.soustype, d.pvht, e.politiqueprixcession, e.politiqueprixboutique, a.no_libtaille, c.pm, mm.no_magasin, mm.coef_pa, mm.datevaleur ");
            sql.Append("FROM mvtmagasin AS mm ");
            sql.Append("LEFT JOIN mvtent AS e ON(mm.no_mvtent = e.no_mvtent) ");
            sql.Append("LEFT JOIN mvtlig AS l ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
            sql.Append("LEFT JOIN mvtdet AS d ON(d.no_mvtlig = l.no_mvtlig) ");
            sql.Append("LEFT JOIN article AS a ON(d.no_article = a.no_article) ");
            sql.Append("LEFT JOIN libtaille AS lt ON(a.no_libtaille = lt.no_libtaille) ");
            sql.Append("LEFT JOIN critmod AS c ON(l.no_critmod = c.no_critmod) ");
            // Only typeent 32 and 128 rows are kept, and ORDER BY code_ligne makes rows arrive in
            // line order, which is the order lines and sizes are added below.
            sql.AppendFormat("WHERE mm.no_mvtmagasin IN({0}) and (typeent = 32 or typeent = 128) ORDER BY l.code_ligne", StringSQL.GenerationIN(BonCdes));
            ContexteMetier.SQLReader(sql.ToString(), (data) =>
            {
                long NoCritMod = data.DataReader.GetInt64(0);
                long No_MvtMagasin = data.DataReader.GetInt64(1);
                long No_MagasinE = data.DataReader.GetInt64(2);
                long No_MagasinR = data.DataReader.GetInt64(3);
                int Ordre = data.DataReader.GetInt32(4);
                // Column 19 is the raw mvtmagasin store, not the swapped one, so the per-store
                // index groups movements by the store that owns the row.
                long NoMagasin = data.DataReader.GetInt64(19);
                decimal Coef_Pa = data.DataReader.GetDecimal(20);
                if (dicEnteteParMag.ContainsKey(NoMagasin) == false)
                {
                    dicEnteteParMag.Add(NoMagasin, new HashSet<long>());
                }
                if (dicEnteteParMag[NoMagasin].Contains(No_MvtMagasin) == false)
                {
                    dicEnteteParMag[NoMagasin].Add(No_MvtMagasin);
                }
                MetierMvt.TypeUniversalMvt TypeUniversalMvt = (MetierMvt.TypeUniversalMvt)data.DataReader.GetInt32(13);
                // Rows sharing the same critmod and the same sender/receiver pair fall under one
                // key, even when they come from different order movements; the inner dictionary
                // then separates them by movement id.
                string CleUnicite = string.Format("{0}-{1}-{2}", NoCritMod, No_MagasinE, No_MagasinR);

                if (dicCde.ContainsKey(CleUnicite) == false)
                {
                    dicCde.Add(CleUnicite, new Dictionary<long, MetierMvt.LigneTra>());
                }
                MetierMvt.LigneTra LigneTra = null;
                // Header-level values (stores, coefficient, collection, price policies, date) are
                // taken from the first row seen for a movement; later rows of that movement only
                // add sizes.
                if (dicCde[CleUnicite].ContainsKey(No_MvtMagasin) == false)
                {
                    LigneTra = new MetierMvt.LigneTra();
                    LigneTra.No_CritMod = NoCritMod;
                    LigneTra.TypeUniversalMvt = TypeUniversalMvt;
                    LigneTra.No_MagasinE = No_MagasinE;
                    LigneTra.No_MagasinR = No_MagasinR;
                    LigneTra.Coef_Pa = Coef_Pa;
                    LigneTra.No_Collection = data.DataReader.GetInt64(12);
                    LigneTra.No_MvtMagasin = No_MvtMagasin;
                    LigneTra.PolitiquePrixBoutique = data.DataReader.GetInt32(16);
                    LigneTra.PolitiquePrixCession = data.DataReader.GetInt32(15);
                    LigneTra.Pm = data.DataReader.GetBoolean(18);
                    // A given DateValidite overrides every movement's own datevaleur, so all lines
                    // then share one date and, through CalculCleUnicite, can group into the same
                    // movement.
                    LigneTra.DateTra = DateValidite ?? data.DataReader.GetDateTime(21);

                    dicCde[CleUnicite].Add(No_MvtMagasin, LigneTra);
                }
                else
                {
                    LigneTra = dicCde[CleUnicite][No_MvtMagasin];
                }
                MetierMvt.LigneTra.CTailles tailles = new MetierMvt.LigneTra.CTailles(Ordre);

                tailles.Qte = data.DataReader.GetInt32(5);
                tailles.Pa_hcE = data.DataReader.GetDecimal(6);
                tailles.PaE = data.DataReader.GetDecimal(7);
                tailles.PvE = data.DataReader.GetDecimal(8);
                tailles.PvHt = data.DataReader.GetDecimal(14);
                tailles.Manuel = data.DataReader.GetInt32(9);
                tailles.Tarification = data.DataReader.GetInt32(10);
                tailles.No_LibTaille = data.DataReader.GetInt64(17);
                tailles.No_MvtDet = data.DataReader.GetInt64(11);
                // Sizes are keyed by the string form of Ordre, the same key AjoutTailleTranfert
                // uses to look a size up again.
                LigneTra.Tailles.Add(Ordre.ToString(), tailles);
            });
        }

        /// <summary>
        /// Applies one size quantity of an order line to the movement that already holds it. It
        /// does nothing when qte is 0. The movement is loaded from the database and its transaction
        /// started only the first time its key is met; later calls with the same key reuse the
        /// cached object. Database updates are queued per store in dicInsParmagasin instead of
        /// being written here.
        /// </summary>
        private static void AjoutTailleTranfert(ContexteMetier ContexteMetier, string No_MvtMagasin, MetierMvt.LigneTra LigneTra, Dictionary<string, MetierMvt> DicMetierMvt
            , int ordre, int qte, Dictionary<string, Instructions> dicInsParmagasin, bool OptionsModificationEmetteur)
        {
            if (qte == 0)
            {
                return;
            }
            Nullable<long> No_MagasinE = null;
            Nullable<long> No_MagasinR = null;
            No_MagasinE = LigneTra.No_MagasinE;
            No_MagasinR = LigneTra.No_MagasinR;
            // The cache key covers stores, collection, date and tag but not critmod, so every
            // article line sharing those values is handled by one movement object.
            string CleUnicite = CalculCleUnicite(LigneTra);
            MetierMvt Metier = null;
            if (DicMetierMvt.ContainsKey(CleUnicite) == false)
            {

                // Only the given mvtmagasin row and its mirrored counterpart are loaded, not the
                // whole header.
                Metier = LoadFromMetierMvtMagasinSeulement(ContexteMetier, No_MvtMagasin);

                DicMetierMvt.Add(CleUnicite, Metier);

                Metier.BeginTransation(ContexteMetier, true, true);
            }
            else
            {
                Metier = DicMetierMvt[CleUnicite];
            }
            Metier.LoadCritMod(ContexteMetier, LigneTra.No_CritMod.Value);
            // When the movement has no transfer line for this store pair and critmod, nothing is
            // changed and no instruction is queued.
            MetierMvt.MvtTransfert MvtTransfert = Metier.GetTransfert(No_MagasinE.Value, No_MagasinR.Value, LigneTra.No_CritMod.Value, MetierMvt.MvtTransfert.TypeLigneAffiche.Demande);

            if (MvtTransfert != null)
            {
                MetierMvt.MvtPrixTra Prixtra_e = Metier.GetPrixTra(No_MagasinE.Value, No_MagasinR.Value, LigneTra.No_CritMod.Value);
                MetierMvt.LigneTra.CTailles tailles = LigneTra.Tailles[ordre.ToString()];

                MagicNumber MagicTra_M, MagicTra_E;
                // The size is set to 1 here. The returned magic numbers identify the receiver's
                // and sender's rows that the queued mvtdet updates below target.
                MvtTransfert.SetQuantite(ContexteMetier, ordre, 1, true, out MagicTra_E, out MagicTra_M);

                // For the listed sale-type configurations, a size whose Manuel flags contain
                // FixePv keeps its own net sale price as the store price instead of the computed
                // one.
                switch (Metier.GetMvtEntSousTypeConfiguration())
                {
                    case MetierMvt.TypeUniversalMvt.CommandInterneVte:
                    case MetierMvt.TypeUniversalMvt.PrepaTraVte:
                    case MetierMvt.TypeUniversalMvt.PrepaVteCdeTra:
                    case MetierMvt.TypeUniversalMvt.EmissionVteTra:
                    case MetierMvt.TypeUniversalMvt.EmissionVteCdeTra:
                    case MetierMvt.TypeUniversalMvt.ReceptionAchTra:
                    case MetierMvt.TypeUniversalMvt.ReceptionAchCdeTra:
                    case MetierMvt.TypeUniversalMvt.Retrocession:
                    case MetierMvt.TypeUniversalMvt.RetrocessionAvoir:
                        if ((tailles.Manuel & (int)MetierMvt.SaisiePrix.FixePv) == (int)MetierMvt.SaisiePrix.FixePv)
                        {
                            Prixtra_e.PvBoutiqueHT = tailles.PvHt;
                        }
                        break;
                    default:
                        break;
                }


                // The forced header save is set before OnAvantSauvegarde so the hook sees it, and
                // BlockSauvegarde is called only after the hook has run.
                Metier._ForceSauveEntete = true;
                Metier.OnAvantSauvegarde(ContexteMetier);


                Metier.BlockSauvegarde();

                // The receiver's detail row gets its ordered quantity reset to 0 and qte added to
                // qt_mvt.
                AddIns(dicInsParmagasin, No_MagasinR, new InsUpdateMagic("mvtdet",
        new Field[] { new Field("qt_cde", 0),
        new UField("qt_mvt", qte, "+", "") },
        MagicTra_M));

                // The sender's row always has qt_cde reset, but it gets qte added to qt_mvt only
                // when OptionsModificationEmetteur is set; otherwise 0 is added.
                if (OptionsModificationEmetteur)
                {
                    AddIns(dicInsParmagasin, No_MagasinE, new InsUpdateMagic("mvtdet",
        new Field[] { new Field("qt_cde", 0),
        new UField("qt_mvt", qte, "+", "") },
        MagicTra_E));
                }
                else
                {
                    AddIns(dicInsParmagasin, No_MagasinE, new InsUpdateMagic("mvtdet",
        new Field[] { new Field("qt_cde", 0),
        new UField("qt_mvt", 0, "+", "") },
        MagicTra_E));
                }
            }
        }

        /// <summary>
        /// Appends an instruction to the list kept for one store, creating the list the first time
        /// that store id (as a string) is seen. A null No_Magasin makes .Value throw
        /// InvalidOperationException.
        /// </summary>
        private static void AddIns(Dictionary<string, Instructions> dicInsParmagasin, long? No_Magasin, Instruction Instruction)
        {
            if (dicInsParmagasin.ContainsKey(No_Magasin.Value.ToString()) == false)
            {
                dicInsParmagasin.Add(No_Magasin.Value.ToString(), new Instructions());
            }
            dicInsParmagasin[No_Magasin.Value.ToString()].Add(Instruction);
        }

        /// <summary>
        /// Builds new transfer movements from order lines, one MetierMvt per CalculCleUnicite key,
        /// reusing entries already in DicMetierMvt. A new movement gets its sub-type, stores,
        /// header fields, transfer header, tags and links to its source movements. It then goes
        /// through ControlMetier, is cached and its transaction is started. Then the line's sizes
        /// and prices are written.
        /// </summary>
        private static void CreateTransfert(ContexteMetier ContexteMetier, Dictionary<string, MetierMvt.LigneTra> DicLignes, logger.ULog ulog
            , Dictionary<string, List<long>> diclienlienLocal, decimal Coef_Pa, string Libelle, bool Preparation, Dictionary<string, Instructions> DicInsParmagasin,
            Dictionary<string, MetierMvt> DicMetierMvt, MetierMvt.PolitiqueDeSaisie PolitiqueDeSaisie, Nullable<long> NoBarreEnt)
        {
            foreach (var ligneTra in DicLignes.Values)
            {
                // The cancel check runs once per line, so a long run can be stopped between lines.
                ContexteMetier.ProgressTraitment.CancelCheck();
                if (ligneTra.Tailles.Count == 0)
                {
                    continue;
                }
                Nullable<long> No_MagasinE = null;
                Nullable<long> No_MagasinR = null;
                No_MagasinE = ligneTra.No_MagasinE;
                No_MagasinR = ligneTra.No_MagasinR;
                string CleUnicite = CalculCleUnicite(ligneTra);
                MetierMvt Metier = null;
                if (DicMetierMvt.ContainsKey(CleUnicite) == false)
                {
                    // The sub-type depends on the source type, Preparation and Coef_Pa. Example:
                    // CommandInterne with Coef_Pa 1 and Preparation false gives EmissionTra, while
                    // Coef_Pa 0.8 gives EmissionVteTra. Unlisted types give EmissionTra only for
                    // Coef_Pa exactly 1; -1 is accepted as plain transfer only in the
                    // CommandInterne/PrepaTra branch.
                    switch (ligneTra.TypeUniversalMvt)
                    {
                        case MetierMvt.TypeUniversalMvt.CommandInterneVte:
                        case MetierMvt.TypeUniversalMvt.PrepaTraVte:
                        case MetierMvt.TypeUniversalMvt.PrepaVteCdeTra:
                            if (Preparation == true)
                            {
                                Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.PrepaTraVte);
                            }
                            else
                            {
                                Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.EmissionVteTra);
                            }
                            break;
                        case MetierMvt.TypeUniversalMvt.CommandInterne:
                        case MetierMvt.TypeUniversalMvt.PrepaTra:
                            if (Coef_Pa == 1 || Coef_Pa == -1)
                            {
                                if (Preparation == true)
                                {
                                    Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.PrepaTra);
                                }
                                else
                                {
                                    Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.EmissionTra);
                                }
                            }
                            else
                            {
                                if (Preparation == true)
                                {
                                    Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.PrepaTraVte);
                                }
                                else
                                {
                                    Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.EmissionVteTra);
                                }
                            }
                            break;
                        case MetierMvt.TypeUniversalMvt.EmissionRet:
                        case MetierMvt.TypeUniversalMvt.ReceptionRet:
                            Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.EmissionRet);
                            break;
                        default:
                            if (Coef_Pa == 1)
                            {
                                Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.EmissionTra);
                            }
                            else
                            {
                                Metier = CreateMvt(ContexteMetier, MetierMvt.TypeUniversalMvt.EmissionVteTra);
                            }
                            break;
                    }
                    // All stores are cleared first so only the sender and receiver of this line
                    // are selected on the new movement.
                    Metier.SetAllMagasins(false);
                    Metier.SetMagasins(No_MagasinE.Value, true);
                    Metier.SetMagasins(No_MagasinR.Value, true);
                    // A positive Coef_Pa from the caller wins. Zero or a negative value, including
                    // -1, falls back to the coefficient read from the source mvtmagasin row.
                    if (Coef_Pa > 0)
                    {
                        Metier.SetMvtEntCoefPa(Coef_Pa);
                    }
                    else
                    {
                        Metier.SetMvtEntCoefPa(ligneTra.Coef_Pa);
                    }
                    Metier.SetMvtEntDateValeur(ligneTra.DateTra);
                    Metier.SetMvtEntNoCollection(ligneTra.No_Collection.Value);
                    Metier.SetMvtEntLibelle(Libelle);
                    // A stored policy of -1 means no policy was given, so the new movement keeps
                    // its default.
                    if (ligneTra.PolitiquePrixCession != -1)
                    {
                        Metier.SetMvtEntPolitiquePrixCession((MetierMvt.PolitiquePrixCession)ligneTra.PolitiquePrixCession, ContexteMetier);
                    }
                    if (ligneTra.PolitiquePrixBoutique != -1)
                    {
                        Metier.SetMvtEntPolitiquePrixBoutique((MetierMvt.PolitiquePrixBoutique)ligneTra.PolitiquePrixBoutique);
                    }

                    MagicNumber MagicTra_M, MagicTra_E;
                    // MagicTra_M can come back null, so tags and links for it are added only when
                    // it exists.
                    Metier.AddEnteteTransfert(No_MagasinE.Value, No_MagasinR.Value, out MagicTra_E, out MagicTra_M);

                    Metier.SetMvtMagasinsTag(MagicTra_E, ligneTra.TagTra);
                    Metier.SetMvtMagasinsTagVte(MagicTra_E, ligneTra.TagVteTra);
                    Metier.SetMvtEntPolitiqueDeSaisie(PolitiqueDeSaisie);

                    if (MagicTra_M != null)
                    {
                        Metier.SetMvtMagasinsTag(MagicTra_M, ligneTra.TagTra);
                        Metier.SetMvtMagasinsTagVte(MagicTra_M, ligneTra.TagVteTra);
                    }

                    // Links to the source movements are queued under an "E-R" key, only the first
                    // time that pair key is seen in DicInsParmagasin. Each source movement id in
                    // diclienlienLocal for the pair gets one link row per created mvtmagasin.
                    string ClekeyLien = string.Format("{0}-{1}", No_MagasinE, No_MagasinR);
                    if (diclienlienLocal.ContainsKey(ClekeyLien))
                    {
                        string key = string.Format("{0}-{1}", No_MagasinE, No_MagasinR);
                        if (DicInsParmagasin.ContainsKey(key) == false)
                        {
                            DicInsParmagasin.Add(key, new Instructions());
                            foreach (var No_MvtMagasinSource in diclienlienLocal[ClekeyLien])
                            {

                                DicInsParmagasin[key].Add(new InstInsertLienMagic("mvtmagasinlien", new Field[] { new MagicField("no_mvtmagasinvers", "", MagicTra_E.Magic),
                                        new Field("no_mvtmagasinref", No_MvtMagasinSource) }, false));

                                if (MagicTra_M != null)
                                {
                                    DicInsParmagasin[key].Add(new InstInsertLienMagic("mvtmagasinlien", new Field[] { new MagicField("no_mvtmagasinvers", "", MagicTra_M.Magic),
                                        new Field("no_mvtmagasinref", No_MvtMagasinSource) }, false));
                                }
                            }
                        }
                    }
                    // ControlMetier runs before the new movement is cached. On a reported error
                    // every movement cached so far is rolled back, the cache is emptied and the
                    // whole method returns, leaving the remaining lines unprocessed.
                    if (ControlMetier(Metier, ulog, DicMetierMvt, ContexteMetier))
                    {
                        return;
                    }
                    DicMetierMvt.Add(CleUnicite, Metier);
                    Metier._ForceSauveEntete = true;
                    // The movement is validated only when its transaction's close event fires; the
                    // handler keeps Metier and NoBarreEnt for that moment.
                    Metier.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture += (sender, e) =>
                    {
                        Metier.SetValideMvt(ContexteMetier, NoBarreEnt, false);
                    };


                }
                else
                {
                    Metier = DicMetierMvt[CleUnicite];
                }
                Metier.LoadCritMod(ContexteMetier, ligneTra.No_CritMod.Value);

                MetierMvt.MvtTransfert MvtTransfert = Metier.GetTransfert(No_MagasinE.Value, No_MagasinR.Value, ligneTra.No_CritMod.Value, MetierMvt.MvtTransfert.TypeLigneAffiche.Demande);

                if (MvtTransfert != null)
                {
                    MetierMvt.MvtPrixTra Prixtra_e = Metier.GetPrixTra(No_MagasinE.Value, No_MagasinR.Value, ligneTra.No_CritMod.Value);

                    // Only the first size is inspected, since both branches break. If it carries
                    // FixePv, the price is marked manual: the cost-price flag without Preparation,
                    // the sale-price flag with it.
                    foreach (MetierMvt.LigneTra.CTailles tailles in ligneTra.Tailles.Values)
                    {
                        if ((tailles.Manuel & (int)SaisiePrix.FixePv) != (int)SaisiePrix.FixePv)
                        {
                            break;
                        }
                        else
                        {
                            if (Preparation == false)
                            {
                                Metier.SetPcManuel(true);
                                break;
                            }
                            else
                            {
                                Metier.SetPvManuel(true);
                                break;
                            }
                        }
                    }
                    // Each non-zero size is set with its own quantity. The net price is written to
                    // the shared price object each time, so the last non-zero size's PvHt is the
                    // one kept.
                    foreach (MetierMvt.LigneTra.CTailles tailles in ligneTra.Tailles.Values)
                    {
                        if (tailles.Qte != 0)
                        {
                            MvtTransfert.SetQuantite(ContexteMetier, tailles.Ordre, tailles.Qte, false);
                            if (Preparation == false)
                            {
                                Prixtra_e.PVMagE = tailles.PvHt;
                            }
                            else
                            {
                                Prixtra_e.PvBoutiqueHT = tailles.PvHt;
                            }
                        }
                    }
                    Metier._ForceSauveEntete = true;
                    Metier.OnAvantSauvegarde(ContexteMetier);

                    Metier.BlockSauvegarde();
                }
            }
        }

        /// <summary>
        /// Returns true when the movement reports a data error. It logs only the first error as a
        /// warning, rolls back every movement in DicMetierMvt and empties it. With a null ulog no
        /// check is made at all and false is returned.
        /// </summary>
        private static bool ControlMetier(MetierMvt MetierMvt, logger.ULog ulog, Dictionary<string, MetierMvt> DicMetierMvt, ContexteMetier ContexteMetier)
        {
            if (ulog != null)
            {
                foreach (int error in MetierMvt.ListCheckData(ContexteMetier))
                {
                    ulog.Warning(MetierMvt.DescriptionError(error));

                    foreach (var item in DicMetierMvt.Values)
                    {
                        item.RollBack();
                    }
                    DicMetierMvt.Clear();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The format uses only arguments 2 to 4, so both stores are left out: collection, short
        /// date and tag, e.g. "12-&lt;date&gt;-T". Date format "d" follows the current culture's
        /// short date, so time of day never splits keys.
        /// </summary>
        private static string CalculCleUniciteImport(MetierMvt.LigneTra ligneTra)
        {
            return string.Format("{2}-{3:d}-{4}", ligneTra.No_MagasinE, ligneTra.No_MagasinR, ligneTra.No_Collection, ligneTra.DateTra, ligneTra.TagTra);
        }

        /// <summary>
        /// Full grouping key: sender, receiver, collection, short date, tag, e.g.
        /// "10-20-12-&lt;date&gt;-T". Lines that differ only in critmod share one movement.
        /// </summary>
        private static string CalculCleUnicite(MetierMvt.LigneTra ligneTra)
        {
            return string.Format("{0}-{1}-{2}-{3:d}-{4}", ligneTra.No_MagasinE, ligneTra.No_MagasinR, ligneTra.No_Collection, ligneTra.DateTra, ligneTra.TagTra);
        }

        /// <summary>
        /// Same as CalculCleUniciteImport with the critmod appended, giving one key per article
        /// line without the stores.
        /// </summary>
        private static string CalculCleUniciteCritereImport(MetierMvt.LigneTra ligneTra)
        {
            return string.Format("{2}-{3:d}-{4}-{5}", ligneTra.No_MagasinE, ligneTra.No_MagasinR, ligneTra.No_Collection, ligneTra.DateTra, ligneTra.TagTra, ligneTra.No_CritMod);
        }

        /// <summary>
        /// Same as CalculCleUnicite with the critmod appended, so each article line gets its own
        /// key.
        /// </summary>
        private static string CalculCleUniciteCritere(MetierMvt.LigneTra ligneTra)
        {
            return string.Format("{0}-{1}-{2}-{3:d}-{4}-{5}", ligneTra.No_MagasinE, ligneTra.No_MagasinR, ligneTra.No_Collection, ligneTra.DateTra, ligneTra.TagTra, ligneTra.No_CritMod);
        }
        /// <summary>
        /// Builds a text key describing how a line is priced, from its first size only, since the
        /// loop always breaks after one pass. An empty Tailles, or a Manuel value not listed, gives
        /// "". Example: Manuel FixePv with cession policy 2 gives "FixePv2-" followed by that
        /// size's PvR.
        /// </summary>
        private static string CalculClePrix(MetierMvt.LigneTra LigneTra)
        {
            string ClePrix = "";
            foreach (MetierMvt.LigneTra.CTailles tailles in LigneTra.Tailles.Values)
            {
                switch ((MetierMvt.SaisiePrix)tailles.Manuel)
                {
                    case MetierMvt.SaisiePrix.Auto:
                        ClePrix = string.Format("Auto{0}-{1}-{2}", LigneTra.PolitiquePrixBoutique, LigneTra.PolitiquePrixCession, tailles.Tarification);
                        break;
                    case MetierMvt.SaisiePrix.FixePc:
                        ClePrix = string.Format("FixePc{0}-{1}", LigneTra.PolitiquePrixBoutique, tailles.PaR);
                        break;
                    case MetierMvt.SaisiePrix.FixePv:
                        ClePrix = string.Format("FixePv{0}-{1}", LigneTra.PolitiquePrixCession, tailles.PvR);
                        break;
                    case MetierMvt.SaisiePrix.FixePvDepot:
                        ClePrix = string.Format("FixePvDepot{0}-{1}", LigneTra.PolitiquePrixCession, tailles.PvR);
                        break;
                    case MetierMvt.SaisiePrix.FixePc | MetierMvt.SaisiePrix.FixePv:
                        ClePrix = string.Format("FixePcFixePv{0}-{1}", tailles.PaR, tailles.PvR);
                        break;
                        case MetierMvt.SaisiePrix.FixePc | MetierMvt.SaisiePrix.FixePvDepot:
                        ClePrix = string.Format("FixePcFixePvDepot{0}-{1}", tailles.PaR, tailles.PvR);
                        break;
                    default:
                        break;
                }
                break;
            }
            return ClePrix;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. "a'b"
        /// becomes "a''b". Null is returned as null, which string.Format then renders as an empty
        /// literal.
        /// </summary>
        private static string EchappeValeurSQL(string valeur)
        {
            return valeur == null ? null : valeur.Replace("'", "''");
        }

        /// <summary>
        /// Loads the whole movement header with the given no_mvtent. LoadMagasins is called with
        /// true before Load and with false after it, the same sequence every loader here follows.
        /// </summary>
        public static MetierMvt LoadFromMetierMvtEnt(ContexteMetier Contexte, string No_MvtEnt)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);

            MetierMvt.LoadMagasins(Contexte, false, true);

            MetierMvt.Load(Contexte, new ChampWhere("mvtent", string.Format("mvtent.no_mvtent = '{0}'", EchappeValeurSQL(No_MvtEnt))));
            MetierMvt.LoadMagasins(Contexte, false, false);
            return MetierMvt;
        }

        /// <summary>
        /// The header is found through the mvtmagasin row given; all of that header's store rows
        /// are loaded.
        /// </summary>
        public static MetierMvt LoadFromMetierMvtMagasin(ContexteMetier Contexte, string No_MvtMagasin)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);

            MetierMvt.LoadMagasins(Contexte, false, true);

            MetierMvt.Load(Contexte, new ChampWhere("mvtent", string.Format("mvtent.no_mvtent = (SELECT no_mvtent FROM mvtmagasin WHERE no_mvtmagasin = '{0}')",
                  EchappeValeurSQL(No_MvtMagasin))));
            MetierMvt.LoadMagasins(Contexte, false, false);
            return MetierMvt;
        }
        /// <summary>
        /// Loads only the given mvtmagasin row and its mirror: same header, store and linked store
        /// swapped, opposite sens. The mirror is included only when the given row's typeent is not
        /// 32.
        /// </summary>
        public static MetierMvt LoadFromMetierMvtMagasinSeulement(ContexteMetier Contexte, string No_MvtMagasin)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);

            MetierMvt.LoadMagasins(Contexte, false, true);

            MetierMvt.Load(Contexte,
                new ChampWhere("mvtent", string.Format("mvtent.no_mvtent = (SELECT no_mvtent FROM mvtmagasin WHERE no_mvtmagasin = '{0}')",
                  EchappeValeurSQL(No_MvtMagasin))),
                new ChampWhere("mvtmagasin", string.Format("mvtmagasin.no_mvtmagasin = '{0}' OR mvtmagasin.no_mvtmagasin IN(SELECT m2.no_mvtmagasin FROM mvtmagasin AS m LEFT JOIN mvtmagasin " +
                "As m2 ON(m2.no_mvtent = m.no_mvtent AND m.no_magasin = m2.no_magasinlien AND m.no_magasinlien = m2.no_magasin AND (m2.sens = -m.sens and m.typeent != 32)) " +
                "WHERE m.no_mvtmagasin = '{0}')", EchappeValeurSQL(No_MvtMagasin)))

            );
            MetierMvt.LoadMagasins(Contexte, false, false);
            return MetierMvt;
        }
        /// <summary>
        /// Returns null unless exactly one mvtmagasin row carries the tag, so both a missing and a
        /// duplicated tag give null. Otherwise it loads that row's header with the row and its
        /// mirror, with no typeent restriction.
        /// </summary>
        public static MetierMvt LoadFromMetierMvtTag(ContexteMetier Contexte, string Tag)
        {
            MetierMvt Metier = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);

            Metier.LoadMagasins(Contexte, false, true);
            long cpt = 0;
            Contexte.SQLReader(string.Format("SELECT count(*) FROM mvtmagasin WHERE tag = '{0}'", EchappeValeurSQL(Tag)), (data) =>
            {
                cpt = data.DataReader.GetInt64(0);
            });
            if (cpt != 1)
            {
                return null;
            }
            Metier.Load(Contexte, new ChampWhere("mvtent", string.Format("mvtent.no_mvtent = (SELECT no_mvtent FROM mvtmagasin WHERE tag = '{0}')", EchappeValeurSQL(Tag))),
                new ChampWhere("mvtmagasin", string.Format("mvtmagasin.tag = '{0}' OR mvtmagasin.no_mvtmagasin IN(SELECT m2.no_mvtmagasin FROM mvtmagasin AS m LEFT JOIN mvtmagasin " +
                "As m2 ON(m2.no_mvtent = m.no_mvtent AND m.no_magasin = m2.no_magasinlien AND m.no_magasinlien = m2.no_magasin AND m2.sens = -m.sens) " +
                "WHERE m.tag = '{0}')", EchappeValeurSQL(Tag))));
            Metier.LoadMagasins(Contexte, false, false);
            return Metier;
        }

        /// <summary>
        /// Loads every header that has at least one row with the tag, with all their store rows;
        /// unlike LoadFromMetierMvtTag, duplicates are not rejected.
        /// </summary>
        public static MetierMvt LoadFromMetierMvtTagFull(ContexteMetier Contexte, string Tag)
        {
            MetierMvt Metier = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);

            Metier.LoadMagasins(Contexte, false, true);

            Metier.Load(Contexte, new ChampWhere("mvtent", string.Format("mvtent.no_mvtent IN(SELECT distinct no_mvtent FROM mvtmagasin WHERE tag = '{0}')",
                      EchappeValeurSQL(Tag))));

            Metier.LoadMagasins(Contexte, false, false);
            return Metier;
        }

        /// <summary>
        /// Creation overloads make an empty movement, set its type or sub-type, then call
        /// LoadMagasins(true, true) once; no database row is read.
        /// </summary>
        public static MetierMvt CreateMvt(ContexteMetier Contexte, MetierMvt.TypeRealMvt TypeRealMvt)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);
            MetierMvt.SetMvtEntTypeEntConfiguration(TypeRealMvt);
            MetierMvt.LoadMagasins(Contexte, true, true);
            return MetierMvt;
        }

        public static MetierMvt CreateMvt(ContexteMetier Contexte, MetierMvt.TypeUniversalMvt TypeUniversalMvt)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);
            MetierMvt.SetMvtEntSousType(TypeUniversalMvt, Contexte);
            MetierMvt.LoadMagasins(Contexte, true, true);
            return MetierMvt;
        }
        /// <summary>
        /// Same as the sub-type overload, then attaches the given order numbers through SetBonCde
        /// after the stores are loaded.
        /// </summary>
        public static MetierMvt CreateMvt(ContexteMetier Contexte, MetierMvt.TypeUniversalMvt TypeUniversalMvt, string[] NoBonsCde)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);
            MetierMvt.SetMvtEntSousType(TypeUniversalMvt, Contexte);
            MetierMvt.LoadMagasins(Contexte, true, true);
            MetierMvt.SetBonCde(Contexte, NoBonsCde);
            return MetierMvt;
        }

        public static MetierMvt CreateMvt(ContexteMetier Contexte, MetierMvt.TypeUniversalMvt TypeUniversalMvt, long[] NoBonsCde)
        {
            MetierMvt MetierMvt = new MetierMvt(Contexte.UserParams, MetierMvt.TypeRealMvt.Aucune);
            MetierMvt.SetMvtEntSousType(TypeUniversalMvt, Contexte);
            MetierMvt.LoadMagasins(Contexte, true, true);
            MetierMvt.SetBonCde(Contexte, NoBonsCde);
            return MetierMvt;
        }

        /// <summary>
        /// Bare object with null user parameters and no stores loaded.
        /// </summary>
        public static MetierMvt CreateMvt()
        {
            return new MetierMvt(null, MetierMvt.TypeRealMvt.Aucune);
        }
    }
}
