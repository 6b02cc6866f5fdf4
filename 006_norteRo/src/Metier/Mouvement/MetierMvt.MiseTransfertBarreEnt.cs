 /*
  * Applies the scanned quantities of an entry bar to stock transfer movements.
  * MiseTransfertBarreEnt maps the bar's type and purchase coefficient to a movement type, then
  * calls CalculInfoTraBarreEnt to read the bar's pending barcode lines, grouped by model
  * criterion, store pair and size order. It folds those lines into transfer lines, splitting a
  * transfer into two chained movements when an intermediate depot is found. For control types it
  * first validates the linked documents with ControlEntBarreEnt, then updates existing transfers
  * or internal commands; for other types it creates new transfers. All barcode quantity updates
  * are queued in one Instructions list, and the stock journal is written by a handler attached to
  * the transaction's EvCloture event.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepGestionBase;
using logger;
using TemplateObjet;
using LoadResources;
using RepGestionSQL;
using RepCommon;
using RepMetier;
using norteRo.Metier.Mouvement.Barre;
using RepGestionBase.Replication;
using norteRo.Metier.BaseSetup;
using IOLicence;
using Newtonsoft.Json;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : RepMetier.CMetier, IOptionOArondi
    {
        #region Méthodes faisant des appels distants
        #region Méthode  distante FrmSetupOperation 

        /// <summary>
        /// Mise à jour des transferts d'une barre entrée (Distant)
        /// </summary>
        /// <param name="ContexteMetier">Connexion au serveur</param>
        /// <param name="MetierBarre">Barre d'entrée</param>
        /// <param name="Reliquat">True si c'est un transfert en reliquat</param>
        /// <param name="ULog">Log dans lequel écrire</param>
        internal static void MiseTransfertBarreEnt(ContexteMetier ContexteMetier, MetierBarre MetierBarre, bool Reliquat, ref ULog ULog, EndCloture endCloture = null)
        {
            // A coefficient of null, 0 or 1 is normalised to 1, so later CoefPa.Value calls cannot
            // fail and the "CoefPa == 1" tests pick the plain variants. For example, a Transfert
            // bar with CoefPa 0 and no links becomes CoefPa 1 and maps to EmissionTra, not
            // EmissionVteTra.
            int CoefPAParDefaut = 1;

            if (MetierBarre.CoefPa == null || MetierBarre.CoefPa == 0 || MetierBarre.CoefPa == CoefPAParDefaut)
                MetierBarre.CoefPa = CoefPAParDefaut;

            // Liste des informations de transfert
            Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra = new Dictionary<string, Dictionary<int, List<InfoTra>>>();
            // Liste des informations en  erreur (pour compatibilité WebStock)
            Dictionary<string, int> DicCodeErreur = new Dictionary<string, int>();

            // Compteur du nombre d'éléments lu
            int Cpt = 0;
            // Compteur du nombre d'élément valide
            int Cpt2 = 0;
            // No Collection par défaut
            long no_collection = MetierCollection.AutoCollection(ContexteMetier);

            #region Gestion du type de control
            // Every case below either assigns a movement type or returns, so the code after the
            // switch never runs with Aucun.
            TypeUniversalMvt typeuniversalmvt = TypeUniversalMvt.Aucun;
            switch (MetierBarre.TypeEnt)
            {
                case MetierBarre.TypeBarres.ControlTrav:
                    typeuniversalmvt = TypeUniversalMvt.ControleTra;
                    break;
                case MetierBarre.TypeBarres.Transfert:
                    // A Transfert bar with linked documents (LienCount > 0) is handled as a
                    // control of those documents, not as a new emission.
                    if (MetierBarre.LienCount > 0)
                        typeuniversalmvt = TypeUniversalMvt.ControleTraCI;
                    else
                        typeuniversalmvt = MetierBarre.CoefPa == 1 ? TypeUniversalMvt.EmissionTra : TypeUniversalMvt.EmissionVteTra;
                    break;
                case MetierBarre.TypeBarres.TransfertRetour:
					// A coefficient of 1 selects the emission variant; any other coefficient
					// selects the reception variant.
					typeuniversalmvt = MetierBarre.CoefPa == 1 ? TypeUniversalMvt.EmissionRet : TypeUniversalMvt.ReceptionRet;
                    break;
                case MetierBarre.TypeBarres.DemandeTransfert:
                    typeuniversalmvt = MetierBarre.CoefPa == 1 ? TypeUniversalMvt.PrepaTra : TypeUniversalMvt.PrepaTraVte;
                    break;
                case MetierBarre.TypeBarres.CommandeInt:
                    typeuniversalmvt = MetierBarre.CoefPa == 1 ? TypeUniversalMvt.CommandInterne : TypeUniversalMvt.CommandInterneVte;
                    break;
                // Adjustments, supplier returns, orders and unknown bar types leave the method
                // here, before any query, log or transaction.
                case MetierBarre.TypeBarres.Ajutement:
                case MetierBarre.TypeBarres.RetourFour:
                case MetierBarre.TypeBarres.Commande:
                default:
                    return;
            }
            #endregion 

            // Filled by CalculInfoTraBarreEnt with barcode rows whose code matches no article,
            // keyed by barcode row number, with the requested quantity as the value.
            Dictionary<long, int> DicAnnulBarreCode = new Dictionary<long, int>();
            //Construction de la liste des transferts d'une barre d'entrée
            CalculInfoTraBarreEnt(ContexteMetier, DicTra, DicCodeErreur, DicAnnulBarreCode, ref Cpt, ref Cpt2, MetierBarre.NoBarreEnt.Value, typeuniversalmvt);

            // Cpt counts every row read, valid or not. A reliquat run with zero rows logs in its
            // own scoped log and returns before any transaction is opened. ULog is still handed
            // back to the caller.
            if (Cpt == 0 && Reliquat)
            {
                using (ContexteMetier.UseLog("Transfert", true, true, false, false))
                {
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("Rien a mettre à jour"));
                }
                return;
            }

            #region Log
            TemplateObjet.ProgressTraitment.LogSwitch logSwitch = null;
            try
            {
                // A log passed in by the caller is reused and left open. Only a log opened here is
                // recorded in logSwitch, so that the finally block closes it with an end message.
                if (ULog == null)
                {
                    logSwitch = ContexteMetier.UseLog("Transfert", true, true, false, false);
                    ULog = ContexteMetier.Logs;
                    ULog.Info(LoadPack.Translate("Mise à jour de transfert"));
                }
                ULog ulog = ULog;
                ulog.Info(LoadPack.StringFormat("Mise à jour de transfert :  {0}", MetierBarre.Libelle));

                // Each unknown code is reported once, with the quantity summed over all its
                // barcode lines.
                foreach (KeyValuePair<string, int> CodeErreur in DicCodeErreur)
                {
                    ulog.Warning(LoadPack.StringFormat("Quantité(s) demandé(s) {0} pour le code barres inconnu {1}", CodeErreur.Value, CodeErreur.Key));
                }

                // A reliquat run whose rows are all unknown codes stops after the warnings. The
                // return still passes through the finally block.
                if (Cpt2 == 0 && Reliquat)
                    return;

                #region Annulation des barres des codes en surplus si besoin 
                // The reader only selects rows where qte <> qtemaj. Setting qtemaj to the
                // requested qte for unknown-code rows therefore keeps them from being read again
                // on the next run.
                Instructions ins = new Instructions();
                foreach (KeyValuePair<long, int> AnnulBarre in DicAnnulBarreCode)
                {
                    ins.Add(new InsUpdateMagic("barrecode", new Field("qtemaj", AnnulBarre.Value), AnnulBarre.Key.ToString()));
                }
                #endregion

                #region SortAndGroupTra pour les groupe d'articles
                // Simple holds direct transfers. VTE and Comp hold the two legs of a transfer
                // routed through an intermediate depot. All three use the same
                // "critmod-issuer-receiver" key.
                Dictionary<string, LigneTra> DicTraSimple = new Dictionary<string, LigneTra>();
                Dictionary<string, LigneTra> DicTraVTE = new Dictionary<string, LigneTra>();
                Dictionary<string, LigneTra> DicTraComp = new Dictionary<string, LigneTra>();
                Dictionary<string, MetierMvt> dicMetierMvt = new Dictionary<string, MetierMvt>();
                // Cache of the intermediate depot per "issuer-receiver" pair. Null means no
                // intermediate depot, so the magasin query runs at most once per pair.
                Dictionary<string, long?> DicSociete = new Dictionary<string, long?>();
                //Construction de la liste des transferts par critères modèles et magasins vers des lignes de transferts
                foreach (KeyValuePair<string, Dictionary<int, List<InfoTra>>> TRa2 in DicTra)
                {

                    foreach (KeyValuePair<int, List<InfoTra>> TRa3 in TRa2.Value)
                    {
                        // Sizes inside a line are keyed by their order number, turned into a
                        // string.
                        string CodeTaille = TRa3.Key.ToString();
                        foreach (InfoTra TRa4 in TRa3.Value)
                        {
                            //Récupération du numéro de société de l'emmetteuse
                            string clemagasin = $"{TRa4.No_MagasinE}-{TRa4.No_MagasinR}";
                            if (!DicSociete.ContainsKey(clemagasin))
                            {
                                if (ContexteMetier.UserParams.LocalComportement.OptionsRRTParDepot)
                                {
                                    // The boolean column is true when the receiver belongs to the
                                    // issuer's company, or is the issuer's depot, and the issuer's
                                    // depot is not the receiver. In that case null is cached;
                                    // otherwise the issuer's code_depot is cached, or null when it
                                    // is NULL. Example: stores 3 and 7 in different companies,
                                    // with store 3 on depot 5, caches 5.
                                    ContexteMetier.SQLReader($"SELECT (no_societe = COALESCE((SELECT no_societe FROM magasin WHERE no_magasin = {TRa4.No_MagasinR} AND code_depot <> {TRa4.No_MagasinE}), no_societe)) and code_depot <> {TRa4.No_MagasinR}, code_depot FROM magasin WHERE no_magasin = {TRa4.No_MagasinE}", data =>
                                    {
                                        DicSociete.Add(clemagasin, (data.DataReader.GetBoolean(0) ? null : (!data.DataReader.IsDBNull(1) ? (long?)data.DataReader.GetInt64(1) : null)));
                                    });
                                }
                                else
                                {
                                    // With the depot option off, every pair gets null, so no
                                    // transfer is ever split.
                                    DicSociete.Add(clemagasin, null);
                                }
                            }

                            // Same key format as the one built in CalculInfoTraBarreEnt, so lines
                            // sharing model and stores merge into one transfer line.
                            string Cle = string.Format("{0}-{1}-{2}", TRa4.No_Critmod, TRa4.No_MagasinE, TRa4.No_MagasinR);

                            bool doubleMvt = false;
                            // Control types never split, so they always land in DicTraSimple.
                            // Other types split when a depot is cached and it is neither the
                            // issuer nor the receiver. Example: E=3, R=7, depot 5 gives a VTE leg
                            // 3→5 and a Comp leg 5→7.
                            if (typeuniversalmvt != TypeUniversalMvt.ControleTraCI && typeuniversalmvt != TypeUniversalMvt.ControleTraRE && typeuniversalmvt != TypeUniversalMvt.ControleTra)
                            {
                                if (DicSociete[clemagasin] != null && (!(TRa4.No_MagasinE == DicSociete[clemagasin] || TRa4.No_MagasinR == DicSociete[clemagasin])))
                                    doubleMvt = true;
                            } 

                            if (!doubleMvt)
                            {
                                // Dictionnaire de recherche nommé SIMPLE  (Mise à jour des quantités)
                                if (!DicTraSimple.ContainsKey(Cle))
                                {
                                    // Member and internet sale status are only set for
                                    // ControleTraCI. TypeVenteInternet is Vendu only when the bar
                                    // has a member; otherwise it stays null.
                                    DicTraSimple.Add(Cle, new LigneTra()
                                    {
                                        No_MagasinE = TRa4.No_MagasinE,
                                        No_MagasinR = TRa4.No_MagasinR,
                                        No_CritMod = TRa4.No_Critmod,
                                        DateTra = MetierBarre.DateModification,
                                        No_Collection = no_collection,
                                        Coef_Pa = TRa4.Coef_Pa,
                                        No_MembreVte = ((typeuniversalmvt == TypeUniversalMvt.ControleTraCI) ? MetierBarre.NoMembre : null),
                                        TypeVenteInternet = ((typeuniversalmvt == TypeUniversalMvt.ControleTraCI) ? MetierBarre.NoMembre == null ? (TypeVenteInternet?)null : TypeVenteInternet.Vendu : (TypeVenteInternet?)null),
                                        TagTra = MetierBarre.Tag
                                    });
                                }

                                if (!DicTraSimple[Cle].Tailles.ContainsKey(CodeTaille))
                                {
                                    // A size entry starts at zero, with its order and size label,
                                    // before quantities are added.
                                    DicTraSimple[Cle].Tailles.Add(CodeTaille, new LigneTra.CTailles(TRa4.Ordre) { Qte = 0, No_LibTaille = TRa4.No_LibTaille });
                                }

                                // Several barcode lines for the same model, stores and size add
                                // into one quantity. The continue skips the split-leg handling
                                // below.
                                DicTraSimple[Cle].Tailles[CodeTaille].Qte += TRa4.Qte(); //Mise à jour de la taille
                                continue;
                            }

                            // Dictionnaire de recherche nommé VTE (Double  mvt pour des magasins non mutualisés ) (Mise à jour de la ligne VTE)
                            if (!DicTraVTE.ContainsKey(Cle))
                            {
                                // The first leg goes from the issuer to the depot with coefficient
                                // 1. It is later imported as an EmissionRet.
                                DicTraVTE.Add(Cle, new LigneTra()
                                {
                                    No_MagasinE = TRa4.No_MagasinE,
                                    No_MagasinR = DicSociete[clemagasin],
                                    No_CritMod = TRa4.No_Critmod,
                                    DateTra = MetierBarre.DateModification,
                                    No_Collection = no_collection,
                                    Coef_Pa = 1,
                                    TagTra = MetierBarre.Tag
                                });
                            }

                            if (!DicTraVTE[Cle].Tailles.ContainsKey(CodeTaille))
                            {
                                DicTraVTE[Cle].Tailles.Add(CodeTaille, new LigneTra.CTailles(TRa4.Ordre) { Qte = 0, No_LibTaille = TRa4.No_LibTaille });
                            }

                            DicTraVTE[Cle].Tailles[CodeTaille].Qte += TRa4.Qte(); //Mise à jour de la quantité de la taille (VTE)

                            // Dictionnaire de recherche nommé COMP (Double  mvt pour des magasins non mutualisés ) (Mise à jour des quantités)
                            if (!DicTraComp.ContainsKey(Cle))
                            {
                                // The second leg goes from the depot to the receiver with the bar
                                // line's own coefficient. It is created under the same key as its
                                // VTE leg, and linked to it once, at creation.
                                DicTraComp.Add(Cle, new LigneTra()
                                {
                                    No_MagasinE = DicSociete[clemagasin],
                                    No_MagasinR = TRa4.No_MagasinR,
                                    No_CritMod = TRa4.No_Critmod,
                                    DateTra = MetierBarre.DateModification,
                                    No_Collection = no_collection,
                                    Coef_Pa = TRa4.Coef_Pa,
                                    TagTra = MetierBarre.Tag
                                });

                                // Ajoute une ligne de transfert COMP pour chaque ligne de transfert VTE
                                DicTraVTE[Cle].LienLigneTra = DicTraComp[Cle];
                            }

                            if (!DicTraComp[Cle].Tailles.ContainsKey(CodeTaille))
                            {
                                DicTraComp[Cle].Tailles.Add(CodeTaille, new LigneTra.CTailles(TRa4.Ordre) { Qte = 0, No_LibTaille = TRa4.No_LibTaille });
                            }

                            DicTraComp[Cle].Tailles[CodeTaille].Qte += TRa4.Qte(); //Mise à jour de la taille (COMP)

                        }
                    }
                }
                #endregion

                #region Update des quantités mises à jour des barrecode (quantité à pointer VS quantité pointée)
                // Second pass over the valid rows: each row whose Qte_d differs from Qte_m gets an
                // update of qtemaj to Qte_d, added to the same Instructions list as the
                // unknown-code updates.
                foreach (KeyValuePair<string, Dictionary<int, List<InfoTra>>> TRa2 in DicTra)
                {
                    foreach (KeyValuePair<int, List<InfoTra>> TRa3 in TRa2.Value)
                    {
                        foreach (InfoTra TRa4 in TRa3.Value)
                        {
                            if (TRa4.Qte_d != TRa4.Qte_m)
                            {
                                ins.Add(new InsUpdateMagic("barrecode", new Field("qtemaj", TRa4.Qte_d), TRa4.No_Tracode.ToString()));
                            }
                        }
                    }
                }
                #endregion

                // These locals are captured by the closing handler. It reads the values Cde and
                // negatif hold when it runs, not their values at this point, so the assignments
                // below decide what it receives.
                Dictionary<string, RefErreur> dicModeleErreur = new Dictionary<string, RefErreur>();
                List<long> mvtmagasins = new List<long>();
                bool Cde = false;
                bool negatif = false;

                // The handler runs on the transaction's EvCloture event. It passes the collected
                // movements to EcritureJournal, then hands LigneTraExport to the optional
                // endCloture callback.
                ContexteMetier.Transaction(true).EvCloture += delegate
                {
                    List<long> LigneTraExport = new List<long>(0);

                    // On appel le traitement de génération du flux contenant les mouvements de stock
                    EcritureJournal(ContexteMetier, dicMetierMvt, ulog, mvtmagasins, negatif, Cde, dicModeleErreur, LigneTraExport);

                    endCloture?.Invoke(LigneTraExport);
                };

                try
                {
                    // Control path: the bar checks documents already linked to it instead of
                    // creating new transfers.
                    if (typeuniversalmvt == TypeUniversalMvt.ControleTraCI || typeuniversalmvt == TypeUniversalMvt.ControleTraRE || typeuniversalmvt == TypeUniversalMvt.ControleTra)
                    {
                        // -2 marks "no linked document read yet", the same sentinel
                        // ControlEntBarreEnt uses.
                        int TypeEnt = -2;
                        int Maj = -2;

                        // A failed check has already logged its reason. The transaction is rolled
                        // back, and the queued instructions are never applied.
                        if (!ControlEntBarreEnt(ContexteMetier, MetierBarre, ulog, mvtmagasins, ref TypeEnt, ref Maj))
                        {
                            ContexteMetier.RollBack();
                            return;
                        }

                        // TypeEnt holds the shared type of the linked documents. Reception
                        // documents update transfers, and internal commands update the command.
                        switch ((TypeRealMvt)TypeEnt)
                        {
                            case TypeRealMvt.ReceptionFournisseur:
                            case TypeRealMvt.ReceptionStock:
                                switch ((OpMaj)Maj)
                                {
                                    // Only documents in the PasEnErreur state are updated. MaJ
                                    // documents are left as they are, but both states still set
                                    // the journal flags below.
                                    case OpMaj.PasEnErreur:
                                        ImportationTransfertAJourTransfert(ContexteMetier, DicTraSimple, dicMetierMvt, MetierBarre.Libelle, mvtmagasins, Reliquat, MetierBarre.DateModification, dicModeleErreur, ins, ulog, MetierBarre.NoBarreEnt);
                                        break;
                                    case OpMaj.MaJ:
                                        break;
                                }
                                Cde = false;
                                negatif = true;
                                break;
                            case TypeRealMvt.CommandeInterne:
                                // CoefPa.Value and PolitiqueDeSaisie.Value assume both are set.
                                // CoefPa was normalised at the top of the method.
                                ImportationTransfertAJourCommande(ContexteMetier, DicTraSimple, dicMetierMvt, MetierBarre.Libelle, MetierBarre.CoefPa.Value, mvtmagasins, Reliquat, false, MetierBarre.DateModification, dicModeleErreur, ins, ulog, MetierBarre.PolitiqueDeSaisie.Value, MetierBarre.NoBarreEnt);
                                Cde = true;
                                negatif = true;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Circulation normale
                        bool serverSide = false;
                        // Only a coefficient of 1 asks for server-side handling. The VTE leg below
                        // always passes false.
                        if (MetierBarre.CoefPa == 1)
                            serverSide = true;

                        if (DicTraSimple.Count > 0)
                        {
                            ImportationTransfert(ContexteMetier, DicTraSimple, dicMetierMvt, MetierBarre.Libelle, MetierBarre.CoefPa.Value, typeuniversalmvt, MetierBarre.PolitiqueDeSaisie.Value, ins, ulog, true, serverSide, null, MetierBarre.NoBarreEnt);
                        }
                        if (DicTraVTE.Count > 0)
                        {
                            Dictionary<string, MetierMvt> tempMvtmag = new Dictionary<string, MetierMvt>();
                            // VTE legs are always imported as EmissionRet with coefficient 1 and a
                            // direct transfer policy. Their movements are kept apart, then merged
                            // with a "-1" suffix so their keys cannot collide with Simple keys.
                            ImportationTransfert(ContexteMetier, DicTraVTE, tempMvtmag, MetierBarre.Libelle, 1, TypeUniversalMvt.EmissionRet, MetierMvt.PolitiqueDeSaisie.TransfertDirect, ins, ulog, true, false, null, MetierBarre.NoBarreEnt);
                            foreach (KeyValuePair<string, MetierMvt> ent in tempMvtmag)
                                dicMetierMvt.Add(ent.Key + "-1", ent.Value);
                        }
                        if (DicTraComp.Count > 0)
                        {
                            Dictionary<string, MetierMvt> tempMvtmag = new Dictionary<string, MetierMvt>();
                            // Comp legs use EmissionVteTra with the bar's coefficient and policy.
                            // Their movements are merged with a "-2" suffix.
                            ImportationTransfert(ContexteMetier, DicTraComp, tempMvtmag, MetierBarre.Libelle, MetierBarre.CoefPa.Value, TypeUniversalMvt.EmissionVteTra, MetierBarre.PolitiqueDeSaisie.Value, ins, ulog, true, serverSide, null, MetierBarre.NoBarreEnt);
                            foreach (KeyValuePair<string, MetierMvt> ent in tempMvtmag)
                                dicMetierMvt.Add(ent.Key + "-2", ent.Value);
                        }
                        // The real movement type is held in the bits above the low 16 of
                        // TypeUniversalMvt. The listed types mark the journal as negatif.
                        switch ((TypeRealMvt)(((int)typeuniversalmvt) >> 16))
                        {
                            case TypeRealMvt.ReceptionFournisseur:
                            case TypeRealMvt.AjustementStock:
                            case TypeRealMvt.EmissionStock:
                            case TypeRealMvt.ReceptionStock:
                            case TypeRealMvt.VenteClient:
                                negatif = true;
                                break;
                        }
                        Cde = true;
                    }
                    // Commit is only reached after all imports succeed. Any exception leads to a
                    // rollback below.
                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    // A cancellation rolls back and ends silently. Any other exception rolls back
                    // and is rethrown to the caller.
                    ContexteMetier.RollBack();
                    return;
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
            finally
            {
                // Only the log scope opened by this method is closed here. A caller-supplied log
                // stays open.
                if (logSwitch != null)
                {
                    ULog.Info(LoadPack.Translate("Traitement terminé"));
                    logSwitch.Dispose();
                }
            }
            #endregion
        }
        #endregion
        #endregion

        #region Méthode  distante FrmSetupOperation 

        /// <summary>
        /// Calcul des informations de transfert d'une barre d'entrée (Distant)
        /// </summary> 
        /// <param name="ContexteMetier">Connexion au serveur</param> 
        /// <param name="DicTra">Dictionnaire d'informations de transfert</param> 
        /// <param name="DicCodeErreur">Dictionnaire des codes barres en erreurs</param> 
        /// <param name="Cpt">Compteur de ligne</param> 
        /// <param name="Cpt2">Compteur du nombre d'élément valide</param> 
        /// <param name="NoBarreEnt">Barre d'entrée</param> 
        private static void CalculInfoTraBarreEnt(ContexteMetier ContexteMetier, Dictionary<string, Dictionary<int, List<InfoTra>>> DicTra, Dictionary<string, int> DicCodeErreur, Dictionary<long, int> DicAnnulBarreCode, ref int Cpt, ref int Cpt2, long NoBarreEnt, TypeUniversalMvt typeuniversalmvt)
        {
            // Lambdas cannot capture ref parameters, so the counters are copied into locals and
            // written back after the reader finishes.
            int cpt = Cpt;
            int cpt2 = Cpt2;

            StringBuilder SbSql = new StringBuilder();
            // Columns: 0 critmod, 1 and 2 the two stores, 3 size order, 4 qte, 5 qtemaj, 6 barcode
            // row, 7 code, 8 size label, 9 coefficient. When the bar has no linked store, both
            // stores come from linked movements of typeent 32 or 128. For typeent 32 the store
            // roles are swapped relative to 128, and min() picks one value when several movements
            // are linked.
            SbSql.Append("SELECT c.no_critmod, COALESCE(e.no_magasinlien, (\r\n" +
                    "                    SELECT min(CASE WHEN typeent = 32 THEN no_magasinlien ELSE mm.no_magasin END) \r\n" +
                    "                    FROM barrelien as bl \r\n" +
                    "                    LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) \r\n" +
                    "                    WHERE bl.no_barreent = e.no_barreent and (typeent = 32 or typeent = 128) )), \r\n" +
                    "                    COALESCE((\r\n" +
                    "                    SELECT min(CASE WHEN typeent = 32 THEN no_magasin  ELSE mm.no_magasinlien END) \r\n" +
                    "                    FROM barrelien as bl \r\n" +
                    "                    LEFT JOIN mvtmagasin as mm USING(no_mvtmagasin) \r\n" +
                    "                    WHERE bl.no_barreent = e.no_barreent and (typeent = 32 or typeent = 128) ), e.no_magasin), " +
                    "lt.ordre, t.qte, t.qtemaj, t.no_barrecode, t.code, lt.no_libtaille, e.coef_pa ");
            SbSql.Append("FROM barreent AS e ");
            SbSql.Append("LEFT JOIN barrecode AS t USING(no_barreent) ");
            // Codes always match exactly. Depending on settings they may also match a type 2 code
            // that equals the barcode without its last character, or the result of calcodage.
            SbSql.AppendFormat("LEFT JOIN code AS co ON((co.code = t.code AND {0}){1}{2}) ", RepCommon.ConditionCode.RetourWhereArticle("co"), ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.Partiel ? " or (co.type = 2 and co.code = substr(t.code ,1 , length(btrim(t.code)) - 1))" : "", ContexteMetier.UserParams.LocalComportement.ParamCodeBarres.PrologBase ? " or (co.type = 2 and co.code = calcodage(t.code))" : "");
            SbSql.Append("LEFT JOIN critcode AS cc ON(co.no_code = cc.no_code) ");
            SbSql.Append("LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) ");
            SbSql.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = cc.no_libtaille) ");
            // Only lines with a positive quantity that is not yet fully applied (qte <> qtemaj)
            // are read.
            SbSql.AppendFormat("WHERE e.no_barreent = {0} AND t.qte > 0 and t.qte <> t.qtemaj ", NoBarreEnt);

            ContexteMetier.SQLReader(SbSql.ToString(),

            delegate (SQLReaderResult SqlDataResult)
            {
                // A null critmod means the left joins found no article for the barcode.
                if (SqlDataResult.DataReader.IsDBNull(0))
                {
                    //Ici, on lit les lignes des barres code qui ont un code non existant dans les articles
                    string CodeBc = SqlDataResult.DataReader.GetString(7).Trim();
                    if (!DicCodeErreur.ContainsKey(CodeBc))
                    {
                        DicCodeErreur.Add(CodeBc, 0);
                    }
                    // Quantities are summed per trimmed code, so one warning can cover several
                    // barcode lines.
                    DicCodeErreur[CodeBc] += SqlDataResult.DataReader.GetInt32(4);

                    //On stock les informations des barres code pour pouvoir les annuler
                    long NoBarCode = SqlDataResult.DataReader.GetInt64(6);
                    if (!DicAnnulBarreCode.ContainsKey(NoBarCode))
                    {
                        // Only the first quantity seen for a barcode row is kept. A duplicate row
                        // number does not overwrite it.
                        DicAnnulBarreCode.Add(NoBarCode, SqlDataResult.DataReader.GetInt32(4));
                    }
                }
                else
                {
                    //Ici, on lit les lignes valides
                    InfoTra Tra = new InfoTra(SqlDataResult.DataReader.GetInt64(0), SqlDataResult.DataReader.GetInt64(2),
                        SqlDataResult.DataReader.GetInt64(1), SqlDataResult.DataReader.GetInt32(3), SqlDataResult.DataReader.GetInt32(4), SqlDataResult.DataReader.GetInt32(5), SqlDataResult.DataReader.GetInt64(6),
                        SqlDataResult.DataReader.GetInt64(8), 0, SqlDataResult.DataReader.GetInt64(1), SqlDataResult.DataReader.GetDecimal(9));

                    // Rows are grouped first by the critmod-issuer-receiver key, then by size
                    // order. MiseTransfertBarreEnt walks this nesting.
                    string Cle = string.Format("{0}-{1}-{2}", Tra.No_Critmod, Tra.No_MagasinE, Tra.No_MagasinR);
                    if (!DicTra.ContainsKey(Cle))
                    {
                        DicTra.Add(Cle, new Dictionary<int, List<InfoTra>>());
                    }
                    if (!DicTra[Cle].ContainsKey(Tra.Ordre))
                    {
                        DicTra[Cle].Add(Tra.Ordre, new List<InfoTra>());
                    }
                    DicTra[Cle][Tra.Ordre].Add(Tra);
                    // cpt2 counts only matched rows, while cpt below counts every row.
                    cpt2++;
                }
                cpt++;
            });
            Cpt = cpt;
            Cpt2 = cpt2;
            return;
        }

        /// <summary>
        /// Fonction qui vérifie que tous les documents sont du même type et de la même série
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="MetierBarre"></param>
        /// <param name="ulog"></param>
        /// <param name="mvtmagasins"></param>
        /// <param name="TypeEnt"></param>
        /// <param name="Maj"></param>
        /// <returns></returns>
        private static bool ControlEntBarreEnt(ContexteMetier ContexteMetier, MetierBarre MetierBarre, ULog ulog, List<long> mvtmagasins, ref int TypeEnt, ref int Maj, List<MetierDiff> list = null)
        {
            // Reads each distinct document linked to the bar, with its type, update state and the
            // bar's label.
            StringBuilder SbSql = new StringBuilder();
            SbSql.Append("SELECT DISTINCT t.no_mvtmagasin, mm.typeent, mm.maj, e.libelle ");
            SbSql.Append("FROM barrelien AS t ");
            SbSql.Append("LEFT JOIN mvtmagasin AS mm USING(no_mvtmagasin) ");
            SbSql.Append("LEFT JOIN barreent AS e USING(no_barreent) ");
            SbSql.AppendFormat("WHERE t.no_barreent = {0}", MetierBarre.NoBarreEnt.Value);

            // -2 means no row has been read yet. These values are also what the caller receives
            // when nothing is linked.
            int typeent = -2;
            int maj = -2;
            bool testerreur = false;
            string libelle = "";

            ContexteMetier.SQLReader(SbSql.ToString(), ReaderBarreId);

            // The first row sets the reference type and state. Each later row must match both. A
            // mismatch logs an error, sets the failure flag and skips that row. A matching row
            // adds its document number to mvtmagasins.
            void ReaderBarreId(SQLReaderResult SqlDataResult)
            {
                libelle = SqlDataResult.DataReader.GetString(3);

                if (typeent != -2 && typeent != SqlDataResult.DataReader.GetInt32(1))
                {
                    MetierDiffErreur(list, ulog, LoadPack.StringFormat("{0} : Tous les bons doivent être du même type", libelle));
                    testerreur = true;
                }
                else if (maj != -2 && maj != SqlDataResult.DataReader.GetInt32(2))
                {
                    MetierDiffErreur(list, ulog, LoadPack.StringFormat("{0} : Tous les bons doivent dans le même état de mise à jour", libelle));
                    testerreur = true;
                }
                else
                {
                    typeent = SqlDataResult.DataReader.GetInt32(1);
                    maj = SqlDataResult.DataReader.GetInt32(2);
                    mvtmagasins.Add(SqlDataResult.DataReader.GetInt64(0));
                }
            }

            // The outputs are written before the checks, so the caller gets the last accepted type
            // and state even when false is returned.
            TypeEnt = typeent;
            Maj = maj;
            if (testerreur) return false;
            // No linked document is a warning, not an error, but it still fails the check.
            if (mvtmagasins.Count == 0)
            {
                MetierDiffWarning(list, ulog, LoadPack.StringFormat("{0} : Aucun bon sélectionne ne peut être contrôlé ou validé", libelle));
                return false;
            }
            // Documents with a state below 1 (drafts or in error, per the message) cannot be
            // controlled or validated.
            if (maj < 1)
            {
                MetierDiffWarning(list, ulog, LoadPack.StringFormat("{0} : Les bons en brouillons ou en erreur ne peuvent être contrôlés ou validés", libelle));
                return false;
            }
            return true;
        }
        #endregion
    }
}
