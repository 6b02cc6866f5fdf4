/*
 * Works out the quantities still outstanding on store transfer and internal order movements and
 * either pushes them through the transfer or order update path or turns them into a return
 * transfer toward the emitting store. CalculReliquats reads the outstanding detail rows and fills
 * a nested dictionary keyed by "model-emitter-receiver", then by size order. MiseTransfert and
 * GenerationAvoir fold that dictionary into one LigneTra per grouping key and check each
 * movement's type and state, logging a warning on a mismatch. They then import inside a
 * transaction, commit or roll back, and write the journal from the transaction's closing event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepGestionBase.Replication;
using LoadResources;
using logger;
using static TemplateObjet.ProgressTraitment;
using Filters;
using TemplateObjet.API;
using System.Xml.Serialization;
using System.Xml.Schema;
using IOLicence;
using Newtonsoft.Json;
using WebServiceCore;
using RepMetier;
using static norteRo.Metier.Mouvement.MetierMvt.LigneTra;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt: CMetier , IOptionOArondi
    {
        /// <summary>
        /// Passes Coef -1 and Reliquat false, so MiseTransfert computes the outstanding rows itself
        /// into the fresh dictionary with quantities left at 0. The Libelle "" is not null, so the
        /// entry label read from the database is never substituted.
        /// </summary>
        public static ULogInfo AnnulationReliquat(ContexteMetier ContexteMetier, List<long> No_MvtMagasins)
        {
            // Named arguments tie each literal to its parameter, so reordering MiseTransfert's
            // parameters does not silently shift these values.
            return MiseTransfert(ContexteMetier, No_MvtMagasins: No_MvtMagasins,
                Date: null,
                No_Collection: 0,
                Libelle: "",
                Coef: -1,
                Reliquat: false,
                Preparation: false,
                DicTra: new Dictionary<string, Dictionary<int, List<InfoTra>>>(),
                NoMvtEnts: new List<long>());
        }

        /// <summary>
        /// Wraps the single movement number in a one-element list for the list overload.
        /// </summary>
        public static void AvoirSurReliquat(ContexteMetier ContexteMetier, long No_MvtMagasins)
        {
            List<long> l = new List<long>();
            l.Add(No_MvtMagasins);
            AvoirSurReliquat(ContexteMetier, l);
        }

        /// <summary>
        /// The ULogInfo returned by GenerationAvoir is dropped, so callers only see what the shared
        /// log records.
        /// </summary>
        public static void AvoirSurReliquat(ContexteMetier ContexteMetier, List<long> No_MvtMagasins)
        {
            new NoReturns();
            // Collection 0 and an empty label go in, but GenerationAvoir regroups by each row's
            // own collection and date rather than by this collection argument.
            GenerationAvoir(ContexteMetier, No_MvtMagasins, 0, "", new Dictionary<string, Dictionary<int, List<InfoTra>>>());
        }

        /// <summary>
        /// Appends into DicTra rather than replacing it, so calling twice on the same dictionary
        /// adds every row twice. With Qte false the outstanding quantity is replaced by 0 in the
        /// InfoTra built for each row, so only the grouping and identifiers are kept.
        /// </summary>
        private static void CalculReliquats(ContexteMetier ContexteMetier, List<long> No_MvtMagasins, Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra, bool Qte = false)
        {
            StringBuilder sb = new StringBuilder();

            // The outstanding quantity is ordered minus moved minus qt_a, floored at 0. The
            // bit-string literal x'80' cast to int is 128, the same type code the later queries
            // accept. For those movements the store and linked store columns are swapped, so
            // column 1 is always the emitter and column 2 the receiver.
            sb.Append("SELECT c.no_critmod, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasinlien ELSE  mm.no_magasin END, CASE WHEN mm.typeent = x'80'::int THEN mm.no_magasin ELSE  mm.no_magasinlien END, lt.ordre, GREATEST(d.qt_cde - d.qt_mvtcde - d.qt_a, 0), lt.no_libtaille, l.no_mvtlig, mm.no_magasin, mm.coef_pa, mm.no_collection, mm.datevaleur, mm.no_mvtmagasin ");
            sb.Append("FROM mvtdet AS d ");
            sb.Append("LEFT JOIN mvtlig AS l ON(l.no_mvtlig = d.no_mvtlig) ");
            sb.Append("LEFT JOIN mvtmagasin AS mm ON(mm.no_mvtmagasin = l.no_mvtmagasin) ");
            sb.Append("LEFT JOIN mvtent AS e ON(mm.no_mvtent = e.no_mvtent) ");
            sb.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
            sb.Append("LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) ");
            sb.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = a.no_libtaille) ");
            // Only rows with a strictly positive remainder come back. For example, ordered 10,
            // moved 7 and qt_a 3 gives 0, so the row is skipped. Ordering by code_ligne keeps each
            // size list in document line order.
            sb.AppendFormat("WHERE mm.no_mvtmagasin IN({0}) AND d.qt_cde - d.qt_mvtcde - d.qt_a > 0 ORDER BY l.code_ligne", StringSQL.GenerationIN(No_MvtMagasins));

            ContexteMetier.SQLReader(sb.ToString(),
                (SqlDataResult) =>
                {
                    // Column positions must match the SELECT list above exactly; adding or moving
                    // a column there shifts every reader index here.
                    InfoTra tra = new InfoTra(
                            SqlDataResult.DataReader.GetInt64(0),
                            SqlDataResult.DataReader.GetInt64(1),
                            SqlDataResult.DataReader.GetInt64(2),
                            SqlDataResult.DataReader.GetInt32(3),
                            Qte ? SqlDataResult.DataReader.GetInt32(4) : 0,
                            0,
                            0,
                            SqlDataResult.DataReader.GetInt64(5),
                            SqlDataResult.DataReader.GetInt64(6),
                            SqlDataResult.DataReader.GetInt64(7),
                            SqlDataResult.DataReader.GetDecimal(8),
                            SqlDataResult.DataReader.GetInt64(9),
                            SqlDataResult.DataReader.GetDateTime(10),
                            SqlDataResult.DataReader.GetInt64(11));
                    // Example: model 12 sent from store 3 to store 7 gives key "12-3-7". All lines
                    // of that model between those two stores share one bucket whatever their
                    // movement number.
                    string Ref = $"{tra.No_Critmod}-{tra.No_MagasinE}-{tra.No_MagasinR}";
                    if (!DicTra.ContainsKey(Ref))
                    {
                        DicTra.Add(Ref, new Dictionary<int, List<InfoTra>>());
                    }
                    if (!DicTra[Ref].ContainsKey(tra.Ordre))
                    {
                        DicTra[Ref].Add(tra.Ordre, new List<InfoTra>());
                    }
                    // Rows with the same key and size order accumulate in one list; nothing is
                    // merged or deduplicated here.
                    DicTra[Ref][tra.Ordre].Add(tra);
                }
                );
            return;
        }

        /// <summary>
        /// When Reliquat is true the caller must already have filled DicTra, since no outstanding
        /// rows are read here. A caller-supplied ULog means this method opens no log switch of its
        /// own and writes no end message.
        /// </summary>
        private static ULogInfo MiseTransfert(ContexteMetier ContexteMetier, List<long> No_MvtMagasins,
            DateTime? Date, long No_Collection, string Libelle, decimal Coef, bool Reliquat, bool Preparation, Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra, List<long> NoMvtEnts, ULog ULog = null)
        {
            StringBuilder sb = null;

            if (!Reliquat)
            {
                CalculReliquats(ContexteMetier, No_MvtMagasins, DicTra);
            }

            sb = new StringBuilder();
            sb.Append("SELECT mm.typeent, mm.datevaleur, mm.maj, e.libelle, mm.no_collection, mm.soustype  ");
            sb.Append("FROM mvtmagasin AS mm ");
            sb.Append("LEFT JOIN mvtent AS e ON(e.no_mvtent = mm.no_mvtent) ");
            // Only type codes 32 and 128 are read, so numbers of any other type are not checked by
            // the callback below.
            sb.AppendFormat("WHERE mm.no_mvtmagasin IN({0}) and (mm.typeent = 32 or mm.typeent = 128)", StringSQL.GenerationIN(No_MvtMagasins));

            bool cde = false;

            LogSwitch logSwitch = null;
            try
            {
                if (ULog == null)
                {
                    // A log switch is opened only when no log was passed in; the finally block
                    // uses logSwitch being non-null to know it must close it.
                    logSwitch = ContexteMetier.UseLog("Transfert", true, true, false, false, null);
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("Mise à jour de transfert"));
                }

                ContexteMetier.SQLReader(sb.ToString(),
                    (SqlDataResult) =>
                    {
                        TypeRealMvt typeMvt = (TypeRealMvt)SqlDataResult.DataReader.GetInt32(0);
                        int soustype = SqlDataResult.DataReader.GetInt32(5);
                        OpMaj maj = (OpMaj)SqlDataResult.DataReader.GetInt32(2);
                        // The lambda assigns the captured parameter, so the first row read
                        // supplies the label and later rows leave it unchanged.
                        if (Libelle == null)
                        {
                            Libelle = SqlDataResult.DataReader.GetString(3);
                        }
                        // cde is set before the state check, so an internal order that is not
                        // validated still sends the whole call down the order update path.
                        if (typeMvt == TypeRealMvt.CommandeInterne)
                        {
                            cde = true;
                            if (maj != OpMaj.Validee)
                            {
                                ULog.Warning(LoadPack.Translate("Les bons de préparations de transferts ou de commandes internes en brouillons ou en erreur ne peuvent être contrôlés ou validés"));
                                // This return only leaves the callback for the current row; the
                                // remaining rows and the import below still run after the warning.
                                return;
                            }
                        }
                        else if ((typeMvt == TypeRealMvt.ReceptionStock) || (typeMvt == TypeRealMvt.EmissionStock))
                        {
                            // Stock reception and emission movements must still be in progress;
                            // validated or draft ones only produce a warning.
                            if (maj != OpMaj.Encours)
                            {
                                ULog.Warning(LoadPack.Translate("Seuls les bons en attente de validation peuvent être contrôlés ou validés"));
                                return;
                            }
                        }
                        else
                        {
                            ULog.Warning(LoadPack.Translate("Les bons doivent être des commandes internes ou des bons de réceptions de transferts en attente de validation"));
                            return;
                        }
                    }
                );
                // DicLig holds one LigneTra per "model-emitter-receiver" key. dicMetierMvt starts
                // empty and is filled by the import, then read by the journal handler.
                Instructions UpdateInstruction = new Instructions();
                Dictionary<string, LigneTra> DicLig = new Dictionary<string, LigneTra>();
                Dictionary <string, MetierMvt> dicMetierMvt = new Dictionary<string, MetierMvt>();
                bool NoConvert = true;

                foreach (KeyValuePair<string, Dictionary<int, List<InfoTra>>> item in DicTra)
                {
                    foreach (KeyValuePair<int, List<InfoTra>> tra in item.Value)
                    {
                        // Sizes are keyed by their order number as text, so size order 2 from
                        // every row of the same key lands in Tailles["2"].
                        string Taille = tra.Key.ToString();
                        foreach (var dd in tra.Value)
                        {
                            string Ref = $"{dd.No_Critmod}-{dd.No_MagasinE}-{dd.No_MagasinR}";
                            if (!DicLig.ContainsKey(Ref))
                            {
                                LigneTra ligtrans = new LigneTra();
                                ligtrans.No_MagasinE = dd.No_MagasinE;
                                ligtrans.No_MagasinR = dd.No_MagasinR;
                                ligtrans.No_CritMod = dd.No_Critmod;
                                // Without an explicit date, the line takes the value date of the
                                // first row that created it; later rows with other dates do not
                                // change it. Coef_Pa is taken from that first row the same way.
                                ligtrans.DateTra = Date == null ? dd.DateValeur.Value : (DateTime)Date;
                                ligtrans.No_Collection = No_Collection;
                                ligtrans.Coef_Pa = dd.Coef_Pa;
                                DicLig.Add(Ref, ligtrans);
                            }
                            if (!DicLig[Ref].Tailles.ContainsKey(Taille))
                            {
                                CTailles CTaille = new CTailles(dd.Ordre);
                                CTaille.Qte = 0;
                                CTaille.No_LibTaille = dd.No_LibTaille;
                                DicLig[Ref].Tailles.Add(Taille, CTaille);
                            }
                            // Quantities add up per size. For example, two rows for key "12-3-7",
                            // size "2", with Qte() of 4 and 1 give Tailles["2"].Qte = 5.
                            DicLig[Ref].Tailles[Taille].Qte = DicLig[Ref].Tailles[Taille].Qte + dd.Qte();
                        }
                    }
                }

                Dictionary<string, RefErreur> dicModeleErreur = new Dictionary<string, RefErreur>();

                // The handler is attached before the import so that, when the transaction closes,
                // it sees the dictionaries the import filled. It captures them by reference, not
                // by value.
                ContexteMetier.Transaction(true).EvCloture += new EventHandler<ContexteMetier.ContextEventCommitArgs>((object sender, ContexteMetier.ContextEventCommitArgs e) =>
                {
                    EcritureJournal(ContexteMetier, dicMetierMvt, ULog, No_MvtMagasins, NoConvert, cde, dicModeleErreur, NoMvtEnts);
                });

                try
                {
                    // One internal order among the movements is enough to route every line through
                    // the order update; otherwise they go through the transfer update.
                    if (cde)
                    {
                        ImportationTransfertAJourCommande(ContexteMetier, DicLig, dicMetierMvt, Libelle, Coef, No_MvtMagasins, Reliquat, Preparation, Date, dicModeleErreur, UpdateInstruction, ULog, PolitiqueDeSaisie.Aucune);
                    }
                    else
                    {
                        ImportationTransfertAJourTransfert(ContexteMetier, DicLig, dicMetierMvt, Libelle, No_MvtMagasins, Reliquat, Date, dicModeleErreur, UpdateInstruction, ULog);
                    }
                    // Commit runs only when the import returned normally; both catch branches undo
                    // the whole transaction.
                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    // A cancellation is absorbed after the rollback, so the caller still gets a
                    // log summary instead of an exception.
                    ContexteMetier.RollBack();
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
            finally
            {
                // Only the call that opened the log closes it, so a nested call sharing a ULog
                // leaves the outer log open.
                if (logSwitch != null)
                {
                    ULog.Info(LoadPack.Translate("Traitement terminé"));
                    logSwitch.Dispose();
                }
            }
            // The summary is built from the log whether the work was committed or rolled back.
            return SUlogInfo.GetUlogInfo(ULog);
        }

        /// <summary>
        /// Unlike MiseTransfert, outstanding rows are read with their real quantities, and only
        /// reception movements of type 128 that are still in progress are accepted. cde is never
        /// set here, so the journal always gets false for it.
        /// </summary>
        private static ULogInfo GenerationAvoir(ContexteMetier ContexteMetier, List<long> No_MvtMagasins,
        long No_Collection, string Libelle, Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra, ULog ULog = null)
        {
            StringBuilder sb = null;
            // Qte true keeps the positive remainders, so the return lines carry the quantities
            // still due.
            CalculReliquats(ContexteMetier, No_MvtMagasins, DicTra, true);
            sb = new StringBuilder();
            sb.Append("SELECT mm.typeent, mm.datevaleur, mm.maj, e.libelle, mm.no_collection  ");
            sb.Append("FROM mvtmagasin AS mm ");
            sb.Append("LEFT JOIN mvtent AS e ON(e.no_mvtent = mm.no_mvtent) ");
            sb.AppendFormat("WHERE mm.no_mvtmagasin IN({0}) and (mm.typeent = 32 or mm.typeent = 128)", StringSQL.GenerationIN(No_MvtMagasins));

            bool cde = false;

            LogSwitch logSwitch = null;
            try
            {
                if (ULog == null)
                {
                    logSwitch = ContexteMetier.UseLog("Transfert", true, true, false, false, null);
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("retour des reliquats de transfert dans le magasin émetteur"));
                }

                ContexteMetier.SQLReader(sb.ToString(),
                    (SqlDataResult) =>
                    {
                        int typeMvt = (int)SqlDataResult.DataReader.GetInt32(0);
                        OpMaj maj = (OpMaj)SqlDataResult.DataReader.GetInt32(2);
                        if (Libelle == null)
                        {
                            Libelle = SqlDataResult.DataReader.GetString(3);
                        }
                        // The raw code 128 is compared here, the same code as the x'80' case in
                        // CalculReliquats, where the emitter and receiver columns are swapped.
                        if (typeMvt == 128)
                        {
                            if (maj != OpMaj.Encours)
                            {
                                ULog.Warning(LoadPack.Translate("Seuls les bons en attente de validation peuvent être contrôlés ou validés"));
                                return;
                            }
                        }
                        else
                        {
                            ULog.Warning(LoadPack.Translate("Les bons doivent être des bons de réceptions de transfert en attente de validation "));
                            return;
                        }
                    }
                );
                Instructions UpdateInstruction = new Instructions();
                Dictionary<string, LigneTra> DicLig = new Dictionary<string, LigneTra>();
                Dictionary<string, MetierMvt> dicMetierMvt = new Dictionary<string, MetierMvt>();
                bool NoConvert = true;

                foreach (KeyValuePair<string, Dictionary<int, List<InfoTra>>> item in DicTra)
                {
                    foreach (KeyValuePair<int, List<InfoTra>> tra in item.Value)
                    {
                        string Taille = tra.Key.ToString();
                        foreach (var dd in tra.Value)
                        {
                            // The key adds collection and value date to the model and store pair.
                            // Lines from different collections or days stay separate, e.g.
                            // "12-7-3-5-" followed by the short date. The "d" format depends on
                            // the current culture.
                            string Ref = $"{dd.No_Critmod}-{dd.No_MagasinR}-{dd.No_MagasinE}-{dd.No_Collection}-{dd.DateValeur:d}";
                            if (!DicLig.ContainsKey(Ref))
                            {
                                LigneTra ligtrans = new LigneTra();
                                // Emitter and receiver are swapped so the new line moves goods
                                // from the original receiver back to the original emitter.
                                ligtrans.No_MagasinE = dd.No_MagasinR;
                                ligtrans.No_MagasinR = dd.No_MagasinE;
                                ligtrans.No_CritMod = dd.No_Critmod;
                                ligtrans.DateTra = dd.DateValeur.Value;
                                ligtrans.No_Collection = dd.No_Collection;
                                ligtrans.Coef_Pa = dd.Coef_Pa;
                                DicLig.Add(Ref, ligtrans);
                            }
                            if (!DicLig[Ref].Tailles.ContainsKey(Taille))
                            {
                                CTailles CTaille = new CTailles(dd.Ordre);
                                CTaille.Qte = 0;
                                CTaille.No_LibTaille = dd.No_LibTaille;
                                DicLig[Ref].Tailles.Add(Taille, CTaille);
                            }
                            DicLig[Ref].Tailles[Taille].Qte = DicLig[Ref].Tailles[Taille].Qte + dd.Qte();
                            // Every source row's linked movement numbers are gathered on the line,
                            // so one line can point back to several original movements.
                            DicLig[Ref].No_MvtMagasinsLien.AddRange(dd.No_MvtMagasinsLien);
                        }
                    }
                }

                Dictionary<string, RefErreur> dicModeleErreur = new Dictionary<string, RefErreur>();

                // The journal handler gets a new empty list where MiseTransfert passes the
                // caller's entry numbers.
                ContexteMetier.Transaction(true).EvCloture += new EventHandler<ContexteMetier.ContextEventCommitArgs>((object sender, ContexteMetier.ContextEventCommitArgs e) =>
                {
                    EcritureJournal(ContexteMetier, dicMetierMvt, ULog, No_MvtMagasins, NoConvert, cde, dicModeleErreur, new List<long>());
                });

                try
                {
                    // The MiseTransfert call gets this method's ULog and a Coef of -1 before the
                    // return transfer is imported.
                    MiseTransfert(ContexteMetier, No_MvtMagasins, null, No_Collection, Libelle, -1, false, new List<long>(), ULog);
                    // Coefficient 1 with the return emission type and direct entry policy.
                    // ClotureAuto true is passed so the generated movement is closed as part of
                    // the import.
                    ImportationTransfert(ContexteMetier, DicLig, dicMetierMvt,
                        Libelle, 1, TypeUniversalMvt.EmissionRet, PolitiqueDeSaisie.TransfertDirect, null, ULog, ClotureAuto: true);
                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    ContexteMetier.RollBack();
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
            finally
            {
                // Closes the log only if this call opened it, mirroring MiseTransfert, so callers
                // that pass their own ULog keep control of it.
                if (logSwitch != null)
                {
                    ULog.Info(LoadPack.Translate("Traitement terminé"));
                    logSwitch.Dispose();
                }
            }
            return SUlogInfo.GetUlogInfo(ULog);
        }
    }
}
