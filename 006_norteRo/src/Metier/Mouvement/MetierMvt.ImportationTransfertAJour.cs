/*
 * Applies received transfer quantities to the open slips that LectureBonMaj reads. In transfer
 * mode the quantities are booked on the existing slip details. In order mode (Cde) they are
 * gathered into merged lines that CreateTransfert turns into new transfers. Input lines are
 * matched to slip lines on a "critmod-emitter-receiver" key: received sizes that no slip line
 * carries become new sizes or error entries, and lines with no slip at all are reported in
 * DicModeleErreur. Instructions are gathered in per-key dictionaries, saved through the first
 * movement of DicMetierMvt in a fixed order and committed on every movement, while any failure
 * rolls every movement back.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using static RepCommon.Constantes;
using RepMetier;
using logger;
using Newtonsoft.Json;
using RepClient;
using LoadResources;
using torbeZo;
namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Procédure interne de traitement du transfert
        /// </summary>
        private static void ImportationTransfertAJourX(ContexteMetier ContexteMetier,
            Dictionary<string, LigneTra> DicLignes,
            Dictionary<string, MetierMvt> DicMetierMvt,
            string Libelle,
            decimal Coef_Pa,
            List<long> BonCdes,
            bool Reliquat,
            bool Preparation,
            DateTime? DateValidite,
            Instructions ListInsPlus,
            ULog ulog,
            bool Cde,
            Dictionary<string, RefErreur> DicModeleErreur,
            PolitiqueDeSaisie PolitiqueDeSaisie,
            long? NoBarreEnt)
        {
            // Set only in transfer mode, where it becomes the single movement stored under the
            // empty key; in order mode the movements come from the CreateTransfert calls.
            MetierMvt metierMvt = null;
            // Progress is reset to two steps, pre-calculation and saving. Only the first step is
            // entered here, and it is sized by the number of input lines.
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de la validation du bon")));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération")));
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, DicLignes.Count);
            try
            {
                GetNomMagasin(ContexteMetier);
                //              Noref magasin     Couleur/taille
                Dictionary<string, Dictionary<long, LigneTra>> DicMvt = new Dictionary<string, Dictionary<long, LigneTra>>();
                // LectureBonMaj fills DicMvt and DicMvtAMAJ from BonCdes and DateValidite.
                // DicMvtAMAJ maps a long to the slip ids whose state is refreshed at the end, and
                // that long, as a string, is the key the refresh instructions are saved under.
                Dictionary<long, HashSet<long>> DicMvtAMAJ = new Dictionary<long, HashSet<long>>();
                // DicMvt groups slip lines under the same "critmod-emitter-receiver" key that is
                // built from the input lines below, with an inner dictionary keyed by a long.
                LectureBonMaj(ContexteMetier, DicMvt, DicMvtAMAJ, DateValidite, BonCdes);
                // DicInst gathers detail and stock-counter instructions through AddIns.
                // DicInstLiaison and DicInstMaj gather slip state updates under the keys of
                // DicMvtAMAJ.
                Dictionary<string, Instructions> DicInst = new Dictionary<string, Instructions>();
                Dictionary<string, Instructions> DicInstLiaison = new Dictionary<string, Instructions>();
                // DicNoMgtHta lists, per "emitter-receiver" pair, the slips an order consumes,
                // without duplicates; CreateTransfert receives it.
                Dictionary<string, List<long>> DicNoMgtHta = new Dictionary<string, List<long>>();
                // DicLignaFin merges slip lines under CalculCleUniciteCritere. In order mode it is
                // what CreateTransfert turns into transfers, and in transfer mode it holds the
                // sizes handed to AjoutTailleTranfert.
                Dictionary<string, LigneTra> DicLignaFin = new Dictionary<string, LigneTra>();

                #region On supprime en ligne les lignes sur lesquelles on n'a plus de stock.

                // Without reliquat, every slip line and size must be visited even when the input
                // omits it, so the missing ones are added to DicLignes with zero quantity and
                // CalculMiseAJour then receives 0 for them. Example: a slip has sizes 1, 2 and 3
                // and the input has only 1 and 2, so size 3 is added with Qte 0.
                if (!Reliquat)
                {
                    foreach (Dictionary<long, LigneTra> DicMvtHta in DicMvt.Values)
                    {
                        foreach (LigneTra LigTra in DicMvtHta.Values)
                        {
                            string KeyMgHTa = string.Format("{0}-{1}-{2}", LigTra.No_CritMod, LigTra.No_MagasinE, LigTra.No_MagasinR);

                            if (!DicLignes.ContainsKey(KeyMgHTa))
                            {
                                // The clone goes into the caller's own dictionary, so DicLignes
                                // keeps these added lines after the method returns.
                                LigneTra newLig = LigTra.CloneZero();
                                DicLignes.Add(KeyMgHTa, newLig);
                            }
                            else
                            {
                                foreach (LigneTra.CTailles CTaillesHta in LigTra.Tailles.Values)
                                {
                                    // Sizes are keyed by their Ordre as text, the same key the
                                    // main loop uses to look them up.
                                    if (!DicLignes[KeyMgHTa].Tailles.ContainsKey(CTaillesHta.Ordre.ToString()))
                                    {
                                        DicLignes[KeyMgHTa].Tailles.Add(CTaillesHta.Ordre.ToString(), CTaillesHta.CloneZero());
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                // For each input line, keyLienMagDest finds its slip lines in DicMvt. keyLienMag
                // leaves out the critmod, so it groups consumed slips per store pair for
                // CreateTransfert.
                foreach (LigneTra SLigTra in DicLignes.Values)
                {
                    string keyLienMagDest = string.Format("{0}-{1}-{2}", SLigTra.No_CritMod, SLigTra.No_MagasinE, SLigTra.No_MagasinR);
                    string keyLienMag = string.Format("{0}-{1}", SLigTra.No_MagasinE, SLigTra.No_MagasinR);
                    if (DicMvt.ContainsKey(keyLienMagDest))
                    {
                        #region On affecte les lignes du bon.

                        // CleTaille gives a per-size-order counter for this group of slip lines.
                        // Each slip line that carries a size decrements it before CalculMiseAJour,
                        // and a size order absent from it is treated as a size that no slip line
                        // of the group has.
                        Dictionary<int, int> DicNbTaillesHta = CleTaille(DicMvt[keyLienMagDest]);

                        foreach (KeyValuePair<long, LigneTra> KeyLigTraHta in DicMvt[keyLienMagDest])
                        {
                            // The tags and web sale type are taken from the input line, so they
                            // replace what was read from the slip on every slip line of the group.
                            KeyLigTraHta.Value.TagCde = SLigTra.TagCde;
                            KeyLigTraHta.Value.TagTra = SLigTra.TagTra;
                            KeyLigTraHta.Value.TagVteTra = SLigTra.TagVteTra;
                            KeyLigTraHta.Value.TypeVenteInternet = SLigTra.TypeVenteInternet;

                            int pvenocalculmvt = 0;
                            foreach (LigneTra.CTailles STailles in SLigTra.Tailles.Values)
                            {
                                // The key depends only on the slip line, so it is the same for
                                // every size of this input line.
                                string KeyLgOrigin = CalculCleUniciteCritere(KeyLigTraHta.Value);
                                // In order mode, each slip line that reaches this point gets a
                                // merged line. Slip lines with the same uniqueness key share one
                                // merged line, and the sizes it lacks are added empty.
                                if (Cde)
                                {
                                    // With reliquat, a size received with quantity 0 is skipped
                                    // completely in order mode: no merged line is made and the
                                    // slip detail is not updated for it.
                                    if (Reliquat && STailles.Qte == 0) continue;
                                    if (!DicLignaFin.ContainsKey(KeyLgOrigin))
                                    {
                                        DicLignaFin.Add(KeyLgOrigin, KeyLigTraHta.Value.CloneZero());
                                    }
                                    else
                                    {
                                        foreach (KeyValuePair<string, LigneTra.CTailles> CtailleOrigin in KeyLigTraHta.Value.Tailles)
                                        {
                                            if (!DicLignaFin[KeyLgOrigin].Tailles.ContainsKey(CtailleOrigin.Key))
                                            {
                                                // A size the merged line lacks is copied from
                                                // this slip line with its quantity and detail id
                                                // cleared, so the follow-on line starts empty and
                                                // the slip line keeps its own.
                                                DicLignaFin[KeyLgOrigin].Tailles.Add(CtailleOrigin.Key, CtailleOrigin.Value.CloneZero());
                                            }
                                        }

                                        // Slip lines merged under one key must give the same price
                                        // key. If they differ, error 150995046 stops the whole
                                        // import and the catch blocks below roll back every
                                        // movement.
                                        string key1 = CalculClePrix(KeyLigTraHta.Value);
                                        string key2 = CalculClePrix(DicLignaFin[KeyLgOrigin]);
                                        if (key1 != key2)
                                        {
                                            throw new UEG_Exception(150995046);
                                        }
                                    }
                                }
                                // The slip line carries this size, so its counter is decremented
                                // first and the value passed on is what is left for the later slip
                                // lines of the group. If CleTaille gave 2 for a size carried by
                                // two slip lines, the first call gets 1 and the second gets 0.
                                if (KeyLigTraHta.Value.Tailles.ContainsKey(STailles.Ordre.ToString()))
                                {
                                    DicNbTaillesHta[STailles.Ordre]--;
                                    LigneTra.CTailles STaillesHta = KeyLigTraHta.Value.Tailles[STailles.Ordre.ToString()];

                                    int QteSup = 0, QteCde = 0, QteA = 0;
                                    // CalculMiseAJour returns by ref QteSup, QteCde and QteA,
                                    // which are added below to qt_mvt, qt_mvtcde and qt_a of the
                                    // detail. STailles.Qte is also passed by ref, so what one slip
                                    // line takes can change what the next slip line with the same
                                    // size receives.
                                    CalculMiseAJour(Reliquat, KeyLigTraHta.Value.Tailles[STailles.Ordre.ToString()],
                                        DicNbTaillesHta[STailles.Ordre], ref STailles.Qte, ref QteSup, ref QteCde, ref QteA);

                                    // Nothing is written for a size where QteSup and QteA are both
                                    // 0, even when QteCde is not.
                                    if (QteSup != 0 || QteA != 0)
                                    {
                                        #region On créer les instructions concernées
                                        if (Cde)
                                        {
                                            // The merged line's size accumulates QteSup from each
                                            // slip line. The size exists because the merged line
                                            // was cloned from, or completed with, this slip line's
                                            // sizes.
                                            DicLignaFin[KeyLgOrigin].Tailles[STailles.Ordre.ToString()].Qte += QteSup;
                                        }

                                        List<Field> LesChampsUpdate = new List<Field>();
                                        if (QteSup != 0)
                                        {
                                            LesChampsUpdate.Add(new UField("qt_mvt", QteSup, "+"));
                                        }
                                        if (QteCde != 0)
                                        {
                                            LesChampsUpdate.Add(new UField("qt_mvtcde", QteCde, "+"));
                                            // The settled ordered and waiting quantities are taken
                                            // out of a counter in article for this store, size and
                                            // critmod. That counter is qtraem at the emitter in
                                            // transfer mode and qcip at the receiver in order
                                            // mode. Example: QteCde 4 and QteA 1 give -5. The
                                            // instruction is grouped under the store it changes.
                                            if (!Cde)
                                            {
                                                #region Annulation de la valeur inscrite au magasin de création du bon.
                                                InsUpdateConditionMagic InsAnnulStockAge =
                                                    new InsUpdateConditionMagic("article",
                                                    new Field[] { new UField("qtraem", -(QteCde + QteA), "+") }, "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                    new Field[] { new Field("no_magasin", KeyLigTraHta.Value.No_MagasinE), new Field("no_libtaille", STaillesHta.No_LibTaille), new Field("no_critmod", KeyLigTraHta.Value.No_CritMod) });
                                                InsAnnulStockAge.Erreur = false;
                                                InsAnnulStockAge.MAJUpdate = false;
                                                AddIns(DicInst, KeyLigTraHta.Value.No_MagasinE, InsAnnulStockAge);
                                                #endregion
                                            }
                                            else
                                            {
                                                #region Annulation de la valeur inscrite au magasin de destination
                                                InsUpdateConditionMagic InsAnnulStockCommande =
                                                    new InsUpdateConditionMagic("article",
                                                    new Field[] { new UField("qcip", -(QteCde + QteA), "+") }, "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                    new Field[] { new Field("no_magasin", KeyLigTraHta.Value.No_MagasinR), new Field("no_libtaille", STaillesHta.No_LibTaille), new Field("no_critmod", KeyLigTraHta.Value.No_CritMod) });
                                                InsAnnulStockCommande.Erreur = false;
                                                InsAnnulStockCommande.MAJUpdate = false;
                                                AddIns(DicInst, KeyLigTraHta.Value.No_MagasinR, InsAnnulStockCommande);
                                                #endregion
                                            }
                                        }

                                        // With OptionsModificationEmetteur, a transfer that
                                        // receives more than was ordered adds the excess to the
                                        // paired slip. The subquery finds the slip with the same
                                        // no_mvtent, the stores swapped and the opposite sens,
                                        // then its detail with the same critmod and the emitter's
                                        // article for the size. Example: QteCde 3 and QteSup 5 add
                                        // 2 to qt_mvt.
                                        if (!Cde && QteCde < QteSup && ContexteMetier.UserParams.GetBool("OptionsModificationEmetteur"))
                                        {
                                            InsUpdateConditionMagic insLigMvtHtA =
                                                new InsUpdateConditionMagic("mvtdet",
                                                new Field[] { new UField("qt_mvt", QteSup - QteCde, "+") },
                                                    "no_mvtdet IN(SELECT no_mvtdet FROM mvtdet AS d LEFT JOIN mvtlig AS l ON(d.no_mvtlig = l.no_mvtlig) LEFT JOIN article AS a ON(d.no_article  = a.no_article) "
                                                    + "WHERE l.no_mvtmagasin IN(SELECT m2.no_mvtmagasin FROM mvtmagasin AS m LEFT JOIN mvtmagasin As m2 ON(m2.no_mvtent = m.no_mvtent "
                                                + "AND m.no_magasin = m2.no_magasinlien AND m.no_magasinlien = m2.no_magasin AND m2.sens = -m.sens) WHERE m.no_mvtmagasin = {0}) AND l.no_critmod = {1} "
                                                + "AND a.no_magasin = {2} AND a.no_libtaille = {3})", new Field("no_mvtmagasin", KeyLigTraHta.Value.No_MvtMagasin), new Field("no_critmod", KeyLigTraHta.Value.No_CritMod),
                                                new Field("no_magasin", KeyLigTraHta.Value.No_MagasinE), new Field("no_libtaille", STaillesHta.No_LibTaille));
                                            insLigMvtHtA.Erreur = false;
                                            AddIns(DicInst, KeyLigTraHta.Value.No_MagasinE, insLigMvtHtA);
                                        }

                                        if (QteA != 0)
                                        {
                                            //on met à jour les quantités en attente
                                            LesChampsUpdate.Add(new UField("qt_a", QteA, "+"));
                                            // The counter reversal is repeated here only when
                                            // QteCde is 0. When QteCde is not 0, the block above
                                            // has already removed QteCde + QteA, so QteA is taken
                                            // out once either way.
                                            if (QteCde == 0)
                                            {
                                                if (!Cde)
                                                {
                                                    #region Annulation de la valeur inscrite au magasin de création du bon.
                                                    InsUpdateConditionMagic InsAnnulStockAge =
                                                        new InsUpdateConditionMagic("article",
                                                        new Field[] { new UField("qtraem", -(QteCde + QteA), "+") }, "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                        new Field[] { new Field("no_magasin", KeyLigTraHta.Value.No_MagasinE), new Field("no_libtaille", STaillesHta.No_LibTaille), new Field("no_critmod", KeyLigTraHta.Value.No_CritMod) });
                                                    InsAnnulStockAge.Erreur = false;
                                                    InsAnnulStockAge.MAJUpdate = false;
                                                    AddIns(DicInst, KeyLigTraHta.Value.No_MagasinE, InsAnnulStockAge);
                                                    #endregion
                                                }
                                                else
                                                {
                                                    #region Annulation de la valeur inscrite au magasin de destination
                                                    InsUpdateConditionMagic InsAnnulStockCommande =
                                                        new InsUpdateConditionMagic("article",
                                                        new Field[] { new UField("qcip", -(QteCde + QteA), "+") }, "no_magasin = {0} AND no_libtaille = {1} AND no_critmod = {2}",
                                                        new Field[] { new Field("no_magasin", KeyLigTraHta.Value.No_MagasinR), new Field("no_libtaille", STaillesHta.No_LibTaille), new Field("no_critmod", KeyLigTraHta.Value.No_CritMod) });
                                                    InsAnnulStockCommande.Erreur = false;
                                                    InsAnnulStockCommande.MAJUpdate = false;
                                                    AddIns(DicInst, KeyLigTraHta.Value.No_MagasinR, InsAnnulStockCommande);
                                                    #endregion
                                                }
                                            }
                                        }
                                        if (!Cde && !KeyLigTraHta.Value.Pm)
                                        {
                                            decimal pa = STaillesHta.PaE;
                                            decimal pv = STaillesHta.PvE;
                                            pvenocalculmvt += QteSup;
                                            bool manuel = STaillesHta.Manuel != 0;
                                        }

                                        // The detail row is addressed by No_MvtDet, and the update
                                        // is grouped under the receiving store.
                                        if (LesChampsUpdate.Count > 0)
                                        {
                                            AddIns(DicInst, KeyLigTraHta.Value.No_MagasinR, new InsUpdateMagic("mvtdet", LesChampsUpdate.ToArray(), STaillesHta.No_MvtDet.ToString()));

                                            if (Cde)
                                            {
                                                //Permet d'avoir la liste des bons à supprimer.
                                                if (!DicNoMgtHta.ContainsKey(keyLienMag)) DicNoMgtHta.Add(keyLienMag, new List<long>());
                                                if (!DicNoMgtHta[keyLienMag].Contains(KeyLigTraHta.Value.No_MvtMagasin))
                                                    DicNoMgtHta[keyLienMag].Add(KeyLigTraHta.Value.No_MvtMagasin);
                                            }
                                            else if (QteSup != 0)
                                            {
                                                Fields listChamps = new Fields();
                                                listChamps.Add(new Field("no_mvtdet", STaillesHta.No_MvtDet));
                                                listChamps.Add(new Field("qt_mvt", QteSup));
                                                listChamps.Add(new Field("qt_mvtcde", QteCde));
                                                listChamps.Add(new Field("datevaleur", !DateValidite.HasValue ? KeyLigTraHta.Value.DateTra : DateValidite.Value));
                                                AddIns(DicInst, KeyLigTraHta.Value.No_MagasinR, new InsInsertMagic("mvtdetdate", listChamps.ToArray()));
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                else if (!DicNbTaillesHta.ContainsKey(STailles.Ordre))
                                {
                                    //On affecte la ligne comme non traitée.
                                    if (Cde)
                                    {
                                        // This branch handles a received size that no slip line of
                                        // the group carries; if another slip line has it, nothing
                                        // happens here for this slip line. In order mode the size
                                        // is added to the merged line, shaped with Metamorphose on
                                        // the first existing size using this size's order, label
                                        // and quantity, or taken as is for a Pm line. The slip is
                                        // then listed for its store pair.
                                        LigneTra.CTailles NewDetail = null;
                                        if (!KeyLigTraHta.Value.Pm)
                                        {
                                            foreach (LigneTra.CTailles CtailleDest in DicLignaFin[KeyLgOrigin].Tailles.Values)
                                            {
                                                NewDetail = CtailleDest.Metamorphose(STailles.Ordre, STailles.No_LibTaille, STailles.Qte);
                                                break;
                                            }

                                            if (!DicLignaFin[KeyLgOrigin].Tailles.ContainsKey(STailles.Ordre.ToString())) DicLignaFin[KeyLgOrigin].Tailles.Add(STailles.Ordre.ToString(), NewDetail);
                                        }
                                        else
                                        {
                                            if (!DicLignaFin[KeyLgOrigin].Tailles.ContainsKey(STailles.Ordre.ToString())) DicLignaFin[KeyLgOrigin].Tailles.Add(STailles.Ordre.ToString(), STailles);
                                        }
                                        //Permet d'avoir la liste des dossiers à supprimer.
                                        if (!DicNoMgtHta.ContainsKey(keyLienMag)) DicNoMgtHta.Add(keyLienMag, new List<long>());
                                        if (!DicNoMgtHta[keyLienMag].Contains(KeyLigTraHta.Value.No_MvtMagasin))
                                            DicNoMgtHta[keyLienMag].Add(KeyLigTraHta.Value.No_MvtMagasin);
                                    }
                                    else
                                    {
                                        //En segmentation, une taille dont un magasin est hors segmentation est signalée en erreur.
                                        if (!ContexteMetier.IsTLR && ContexteMetier.IsSegmentation
                                            && (!ContexteMetier.MagasinsSegmentation.Contains(KeyLigTraHta.Value.No_MagasinE.Value)
                                            || (KeyLigTraHta.Value.No_MagasinR.HasValue && !ContexteMetier.MagasinsSegmentation.Contains(KeyLigTraHta.Value.No_MagasinR.Value))))
                                        {
                                            // The out-of-segmentation size is recorded with its
                                            // quantity and skipped, so it gets no merged line and
                                            // no AjoutTailleTranfert.
                                            RefErreur.Add(DicModeleErreur, new RefErreur(SLigTra.No_CritMod, STailles.No_LibTaille, SLigTra.No_MagasinR, SLigTra.No_MagasinE, STailles.Qte));
                                            continue;
                                        }

                                        // The same key as KeyLgOrigin. Here the merged line is
                                        // created only when it is needed, with the same price-key
                                        // check as in order mode.
                                        string keyTmp = CalculCleUniciteCritere(KeyLigTraHta.Value);
                                        if (!DicLignaFin.ContainsKey(keyTmp)) DicLignaFin.Add(keyTmp, KeyLigTraHta.Value.CloneZero());
                                        else if (CalculClePrix(KeyLigTraHta.Value) != CalculClePrix(DicLignaFin[keyTmp]))
                                        {
                                            throw new UEG_Exception(150995046);
                                        }

                                        if (!KeyLigTraHta.Value.Pm)
                                        {
                                            // For a non-Pm line the new size is modelled on the
                                            // first merged size that already has a detail id,
                                            // falling back to the first size of any kind. Its
                                            // order, label and quantity come from the input.
                                            LigneTra.CTailles NewDetail = null;

                                            //On récupère les détails (Plus la ligne est récente plus elle est fiable:) )
                                            foreach (LigneTra.CTailles LgTaille in DicLignaFin[keyTmp].Tailles.Values)
                                            {
                                                if (LgTaille.No_MvtDet != 0)
                                                {
                                                    NewDetail = LgTaille.Metamorphose(STailles.Ordre, STailles.No_LibTaille, STailles.Qte);
                                                    break;
                                                }
                                            }
                                            if (NewDetail == null)
                                            {
                                                foreach (LigneTra.CTailles CtailleDest in DicLignaFin[keyTmp].Tailles.Values)
                                                {
                                                    NewDetail = CtailleDest.Metamorphose(STailles.Ordre, STailles.No_LibTaille, STailles.Qte);
                                                    break;
                                                }
                                            }

                                            DicLignaFin[keyTmp].Tailles.Add(STailles.Ordre.ToString(), NewDetail);
                                            // Registering the order with count 1 makes the later
                                            // slip lines of the group skip this branch for this
                                            // size, so the size is added to the merged line only
                                            // once.
                                            DicNbTaillesHta.Add(STailles.Ordre, 1);
                                            decimal pa = NewDetail.PaE;
                                            decimal pv = NewDetail.PvE;
                                            bool manuel = NewDetail.Manuel != 0;
                                            pvenocalculmvt += STailles.Qte;
                                        }
                                        else
                                        {
                                            // A Pm line takes the input size object itself instead
                                            // of a reshaped copy.
                                            DicLignaFin[keyTmp].Tailles.Add(STailles.Ordre.ToString(), STailles);
                                        }

                                        // AjoutTailleTranfert receives the slip id as text, the
                                        // merged line, the size order and quantity, and the option
                                        // flag. It also receives DicInst and DicMetierMvt, so any
                                        // instructions it adds there are saved with the others
                                        // below.
                                        AjoutTailleTranfert(ContexteMetier, KeyLigTraHta.Value.No_MvtMagasin.ToString(), DicLignaFin[keyTmp], DicMetierMvt, STailles.Ordre, STailles.Qte, DicInst, ContexteMetier.UserParams.GetBool("OptionsModificationEmetteur"));
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Si les magasins ont changé entre la création du bon et sa réception, on signale les tailles en erreur
                        //Demande 113274  (Les tailles existantes en PS mais manquantes en TR)
                        foreach (LigneTra.CTailles CtailleDest in SLigTra.Tailles.Values)
                        {
                            // Each size of an input line whose key has no slip lines is reported
                            // with its quantity, and nothing is written for it.
                            RefErreur.Add(DicModeleErreur, new RefErreur(SLigTra.No_CritMod, CtailleDest.No_LibTaille, SLigTra.No_MagasinR, SLigTra.No_MagasinE, CtailleDest.Qte));
                        }
                        #endregion
                    }
                }

                // Filled only in transfer mode, with each slip's final state and value date.
                Dictionary<string, Instructions> DicInstMaj = new Dictionary<string, Instructions>();

                // In order mode the merged lines become new transfers through CreateTransfert, and
                // DicNoMgtHta tells it which slips were consumed per store pair.
                if (Cde)
                {
                    //on utilise la méthode createtransfert a identique de si on fait magasin en plus
                    //création de deux bons liés l'un émetteur l'autrre récepteur en fonction des depot interne voir /"No_Depot / No_DepotEmetteur"/

                    if (!ContexteMetier.UserParams.LocalComportement.OptionsRRTParDepot || Preparation)
                    {
                        // Without per-depot routing, or when preparing, one call handles every
                        // merged line and passes Preparation on. The split calls below pass false.
                        CreateTransfert(ContexteMetier, DicLignaFin, ulog, DicNoMgtHta, Coef_Pa, Libelle, Preparation, DicInst, DicMetierMvt, PolitiqueDeSaisie, NoBarreEnt);
                    }
                    else
                    {
                        // dicSociete caches, per "emitter-receiver" pair, an intermediate store id
                        // or null. Null, or a store equal to either end, means a direct transfer;
                        // any other value splits the line into emitter to intermediate and
                        // intermediate to receiver.
                        Dictionary<string, long?> dicSociete = new Dictionary<string, long?>();
                        Dictionary<string, LigneTra> DicLignaFin1 = new Dictionary<string, LigneTra>();
                        Dictionary<string, LigneTra> DicLignaFin2 = new Dictionary<string, LigneTra>();
                        Dictionary<string, LigneTra> DicLignaFin3 = new Dictionary<string, LigneTra>();
                        foreach (LigneTra newLig in DicLignaFin.Values)
                        {
                            string clemagasin = string.Format("{0}-{1}", newLig.No_MagasinE, newLig.No_MagasinR);
                            if (!dicSociete.ContainsKey(clemagasin))
                            {
                                if (ContexteMetier.UserParams.LocalComportement.OptionsRRTParDepot)
                                {
                                    // Column 0 is true when the emitter's no_societe matches the
                                    // receiver's and the emitter's code_depot is not the receiver.
                                    // The receiver row is ignored when its code_depot is the
                                    // emitter or NULL, and then the emitter's own no_societe is
                                    // used. When column 0 is false, the emitter's code_depot, or
                                    // null if it is NULL, becomes the intermediate store.
                                    ContexteMetier.SQLReader(
                                        string.Format("SELECT (no_societe = COALESCE((SELECT no_societe FROM magasin WHERE no_magasin = {1} AND code_depot <> {0}), no_societe)) and code_depot <> {1}, code_depot FROM magasin WHERE no_magasin = {0}",
                                        newLig.No_MagasinE, newLig.No_MagasinR),
                                            data =>
                                            {

                                                dicSociete.Add(clemagasin, !data.DataReader.GetBoolean(0) ? (data.DataReader.IsDBNull(1) ? null : (long?)data.DataReader.GetInt64(1)) : null);
                                            });
                                }
                                else
                                {
                                    dicSociete.Add(clemagasin, null);
                                }
                            }

                            string keyligtra = string.Format("{0}-{1}-{2}", newLig.No_CritMod, newLig.No_MagasinE, newLig.No_MagasinR);

                            // Example: emitter 12, receiver 40. With the same society, column 0 is
                            // true and the value is null, so the line is direct. With another
                            // society and code_depot 7, the line is split into 12 to 7 and 7 to
                            // 40. If code_depot is 40, the value equals the receiver, so the line
                            // is direct.
                            if (dicSociete[clemagasin] == null || dicSociete[clemagasin] == newLig.No_MagasinE || dicSociete[clemagasin] == newLig.No_MagasinR)
                            {
                                // A key already in DicLignaFin1 is skipped. The direct line copies
                                // the stores, critmod, date, collection, coefficient, type and
                                // tags, and reuses the merged line's size entries.
                                if (DicLignaFin1.ContainsKey(keyligtra)) continue;
                                LigneTra ligcreate1 = new LigneTra();
                                ligcreate1.No_MagasinE = newLig.No_MagasinE;
                                ligcreate1.No_MagasinR = newLig.No_MagasinR;
                                ligcreate1.No_CritMod = newLig.No_CritMod;
                                ligcreate1.DateTra = newLig.DateTra;
                                ligcreate1.No_Collection = newLig.No_Collection;
                                ligcreate1.Coef_Pa = newLig.Coef_Pa;
                                ligcreate1.TypeUniversalMvt = newLig.TypeUniversalMvt;
                                ligcreate1.TagTra = newLig.TagTra;
                                ligcreate1.TagVteTra = newLig.TagVteTra;

                                foreach (KeyValuePair<string, LigneTra.CTailles> STaille in newLig.Tailles)
                                {
                                    ligcreate1.Tailles.Add(STaille.Key, STaille.Value);
                                }
                                DicLignaFin1.Add(keyligtra, ligcreate1);
                            }
                            else
                            {
                                if (!DicLignaFin2.ContainsKey(keyligtra))
                                {
                                    // The first leg, emitter to intermediate, uses coefficient 1
                                    // and type EmissionRet and takes no tags. The second leg keeps
                                    // the line's coefficient and type. Both legs reuse the same
                                    // size entries.
                                    LigneTra ligcreate2 = new LigneTra();
                                    ligcreate2.No_MagasinE = newLig.No_MagasinE;
                                    ligcreate2.No_MagasinR = dicSociete[clemagasin];
                                    ligcreate2.No_CritMod = newLig.No_CritMod;
                                    ligcreate2.DateTra = newLig.DateTra;
                                    ligcreate2.No_Collection = newLig.No_Collection;
                                    ligcreate2.Coef_Pa = 1;
                                    ligcreate2.TypeUniversalMvt = TypeUniversalMvt.EmissionRet;

                                    foreach (KeyValuePair<string, LigneTra.CTailles> STaille in newLig.Tailles)
                                    {
                                        ligcreate2.Tailles.Add(STaille.Key, STaille.Value);
                                    }
                                    DicLignaFin2.Add(keyligtra, ligcreate2);
                                }

                                if (!DicLignaFin3.ContainsKey(keyligtra))
                                {
                                    LigneTra ligcreate3 = new LigneTra();
                                    ligcreate3.No_MagasinE = dicSociete[clemagasin];
                                    ligcreate3.No_MagasinR = newLig.No_MagasinR;
                                    ligcreate3.No_CritMod = newLig.No_CritMod;
                                    ligcreate3.DateTra = newLig.DateTra;
                                    ligcreate3.No_Collection = newLig.No_Collection;
                                    ligcreate3.Coef_Pa = newLig.Coef_Pa;
                                    ligcreate3.TypeUniversalMvt = newLig.TypeUniversalMvt;
                                    foreach (KeyValuePair<string, LigneTra.CTailles> STaille in newLig.Tailles)
                                    {
                                        ligcreate3.Tailles.Add(STaille.Key, STaille.Value);
                                    }
                                    DicLignaFin3.Add(keyligtra, ligcreate3);
                                }

                            }
                        }

                        // Each group gets its own CreateTransfert call, with direct lines first,
                        // and all three share DicInst.
                        if (DicLignaFin1.Count > 0)
                        {
                            CreateTransfert(ContexteMetier, DicLignaFin1, ulog, DicNoMgtHta, Coef_Pa, Libelle, false, DicInst, DicMetierMvt, PolitiqueDeSaisie, NoBarreEnt);
                        }

                        if (DicLignaFin2.Count > 0)
                        {
                            // The consumed-slip lists are rekeyed for the first leg. An "E-R" key
                            // is padded to three parts with a leading "0" so that parts 1 and 2
                            // are the stores, and a pair found in dicSociete becomes
                            // "E-intermediate". Example: "12-40" with intermediate 7 becomes
                            // "12-7". A pair absent from dicSociete is added only to a list that
                            // already exists under its own key.
                            Dictionary<string, List<long>> DicNoMgtHtaTmp1 = new Dictionary<string, List<long>>();
                            foreach (KeyValuePair<string, List<long>> dicmvt in DicNoMgtHta)
                            {
                                string[] splitcle = dicmvt.Key.Split('-');
                                if (splitcle.Length < 3)
                                {
                                    List<string> lst = new List<string>();
                                    lst.AddRange(splitcle);
                                    lst.Insert(0, "0");
                                    splitcle = lst.ToArray();
                                }
                                string keytmpopt = string.Format("{0}-{1}", splitcle[1], splitcle[2]);
                                if (dicSociete.ContainsKey(keytmpopt))
                                {
                                    string keytmpnew = string.Format("{0}-{1}", splitcle[1], dicSociete[keytmpopt]);

                                    if (!DicNoMgtHtaTmp1.ContainsKey(keytmpnew))
                                        DicNoMgtHtaTmp1.Add(keytmpnew, new List<long>());
                                    foreach (long mvt in dicmvt.Value)
                                    {
                                        if (!DicNoMgtHtaTmp1[keytmpnew].Contains(mvt))
                                            DicNoMgtHtaTmp1[keytmpnew].Add(mvt);
                                    }
                                }
                                else
                                {
                                    foreach (long mvt in dicmvt.Value)
                                    {
                                        if (DicNoMgtHtaTmp1.ContainsKey(dicmvt.Key))
                                        {
                                            if (!DicNoMgtHtaTmp1[dicmvt.Key].Contains(mvt))
                                                DicNoMgtHtaTmp1[dicmvt.Key].Add(mvt);
                                        }
                                    }
                                }
                            }

                            // First-leg movements are collected apart and copied into DicMetierMvt
                            // with a "-1" suffix, the second leg with "-2", so they sit beside the
                            // keys from the direct call.
                            Dictionary<string, MetierMvt> DicMetierMvtTmp = new Dictionary<string, MetierMvt>();

                            CreateTransfert(ContexteMetier, DicLignaFin2, ulog, DicNoMgtHtaTmp1, Coef_Pa, Libelle, false, DicInst, DicMetierMvtTmp, PolitiqueDeSaisie, NoBarreEnt);

                            foreach (KeyValuePair<string, MetierMvt> mvt in DicMetierMvtTmp)
                            {
                                DicMetierMvt.Add(mvt.Key + "-1", mvt.Value);
                            }
                        }

                        if (DicLignaFin3.Count > 0)
                        {
                            Dictionary<string, MetierMvt> DicMetierMvtTmp = new Dictionary<string, MetierMvt>();

                            // Same rekeying for the second leg, except that the new key is
                            // "intermediate-R". Example: "12-40" with intermediate 7 becomes
                            // "7-40".
                            Dictionary<string, List<long>> DicNoMgtHtaTmp2 = new Dictionary<string, List<long>>();
                            foreach (KeyValuePair<string, List<long>> dicmvt in DicNoMgtHta)
                            {
                                string[] splitcle = dicmvt.Key.Split('-');
                                if (splitcle.Length < 3)
                                {
                                    List<string> lst = new List<string>();
                                    lst.AddRange(splitcle);
                                    lst.Insert(0, "0");
                                    splitcle = lst.ToArray();
                                }
                                string keytmpopt = string.Format("{0}-{1}", splitcle[1], splitcle[2]);
                                if (dicSociete.ContainsKey(keytmpopt))
                                {
                                    string keytmpnew = string.Format("{0}-{1}", dicSociete[keytmpopt], splitcle[2]);
                                    if (!DicNoMgtHtaTmp2.ContainsKey(keytmpnew))
                                        DicNoMgtHtaTmp2.Add(keytmpnew, new List<long>());
                                    foreach (long mvt in dicmvt.Value)
                                    {
                                        if (!DicNoMgtHtaTmp2[keytmpnew].Contains(mvt))
                                            DicNoMgtHtaTmp2[keytmpnew].Add(mvt);
                                    }
                                }
                                else
                                {
                                    foreach (long mvt in dicmvt.Value)
                                    {
                                        if (DicNoMgtHtaTmp2.ContainsKey(dicmvt.Key))
                                        {
                                            if (!DicNoMgtHtaTmp2[dicmvt.Key].Contains(mvt))
                                                DicNoMgtHtaTmp2[dicmvt.Key].Add(mvt);
                                        }
                                    }
                                }
                            }

                            CreateTransfert(ContexteMetier, DicLignaFin3, ulog, DicNoMgtHtaTmp2, Coef_Pa, Libelle, false, DicInst, DicMetierMvtTmp, PolitiqueDeSaisie, NoBarreEnt);

                            foreach (KeyValuePair<string, MetierMvt> mvt in DicMetierMvtTmp)
                            {
                                DicMetierMvt.Add(mvt.Key + "-2", mvt.Value);
                            }
                        }
                    }

                    // The task row of each order slip in BonCdes is marked as processed with the
                    // current time. These updates are sent to the replicator with Uniq priority
                    // directly, not through SauvegardeParBlock on a movement.
                    Instructions InsLigMvtHtA = new Instructions();
                    //On marque les demandes comme traitées
                    foreach (long nobon in BonCdes)
                    {
                        InsUpdateConditionMagic ins = new InsUpdateConditionMagic("task", new Field[] { new Field("traite", true), new Field("date_modif", DateTime.Now) }, "task.no_mvtmagasin = {0}", new Field[] { new Field("no_mvtmagasin", nobon) });
                        ins.Erreur = false;
                        InsLigMvtHtA.Add(ins);
                    }
                    //Pas d'erreur sinon on ne compte pas le mvt des stats
                    ContexteMetier.SendToReplicateur(InsLigMvtHtA, RepPriorities.Uniq, RepCommon.Constantes.JobTypes.EnvoiEmetteur, null);
                }
                else
                {
                    // Transfer mode creates one movement with no real type under the empty key, so
                    // the save loops below go through it. Its transaction opens here, and
                    // SetValideMvt runs with NoBarreEnt only when that transaction's closing event
                    // fires.
                    metierMvt = CreateMvt(ContexteMetier, TypeRealMvt.Aucune);
                    DicMetierMvt.Add("", metierMvt);
                    metierMvt.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture += delegate
                    {
                        metierMvt.SetValideMvt(ContexteMetier, NoBarreEnt);
                    };
                    //Mets à -1 les bons où il reste du reliquat.
                    foreach (KeyValuePair<long, HashSet<long>> SDicMvtAMAJ in DicMvtAMAJ)
                    {
                        // For each slip to refresh, state updates are built on remaining =
                        // t_qt_cde - t_qt_mvtcde - t_qt_a. DicInstLiaison gets maj -1 while
                        // something remains. DicInstMaj gets maj 1 if something remains, or 2 if
                        // nothing does. Example: ordered 10, moved 6, waiting 1 leaves 3, so maj
                        // 1; with 9 moved it leaves 0, so maj 2. Entries with an empty set are
                        // skipped.
                        if (SDicMvtAMAJ.Value.Count > 0)
                        {
                            string key;
                            key = SDicMvtAMAJ.Key.ToString();
                            if (!DicInstMaj.ContainsKey(key)) DicInstMaj.Add(key, new Instructions());
                            if (!DicInstLiaison.ContainsKey(key)) DicInstLiaison.Add(key, new Instructions());

                            foreach (long nomagasin in SDicMvtAMAJ.Value)
                            {

                                #region Maj des bons qui ont des reliquats
                                //Mise pour traitement des reliquat.
                                InsUpdateConditionMagic insbonmaj =
                                    new InsUpdateConditionMagic("mvtmagasin",
                                    new Field[] {
                                        new Field("maj", -1)
                                    },
                                    "no_mvtmagasin = {0} AND (t_qt_cde - t_qt_mvtcde - t_qt_a) > 0", new Field("no_mvtmagasin", nomagasin));
                                insbonmaj.Erreur = false;
                                DicInstLiaison[key].Add(insbonmaj);
                                insbonmaj =
                                    new InsUpdateConditionMagic("mvtmagasin",
                                    new Field[] {
                                        new Field("maj", 1)
                                    },
                                    "no_mvtmagasin = {0} AND (t_qt_cde - t_qt_mvtcde - t_qt_a) > 0", new Field("no_mvtmagasin", nomagasin));
                                insbonmaj.Erreur = false;
                                DicInstMaj[key].Add(insbonmaj);

                                insbonmaj =
                                new InsUpdateConditionMagic("mvtmagasin",
                                new Field[] {
                                        new Field("maj", 2)
                                },
                                "no_mvtmagasin = {0} AND (t_qt_cde - t_qt_mvtcde - t_qt_a) <= 0", new Field("no_mvtmagasin", nomagasin));
                                insbonmaj.Erreur = false;
                                DicInstMaj[key].Add(insbonmaj);
                                #endregion

                                #region Mise à jour de la date valeur
                                if (!Cde)
                                {
                                    // The value date becomes the later of t_dateoriginale and the
                                    // earliest mvtdetdate date of the slip's details, falling back
                                    // to the slip's current datevaleur when it has none. The field
                                    // carries this SQL expression as its value.
                                    Field fieldDate = new Field("datevaleur", "GREATEST(COALESCE((SELECT min(dd.datevaleur) FROM mvtdetdate AS dd LEFT JOIN mvtdet AS d USING(no_mvtdet) LEFT JOIN mvtlig AS l USING(no_mvtlig) WHERE l.no_mvtmagasin = mvtmagasin.no_mvtmagasin), mvtmagasin.datevaleur), mvtmagasin.t_dateoriginale)");
                                    fieldDate.IsNumeric = true;
                                    insbonmaj =
                                    new InsUpdateConditionMagic("mvtmagasin",
                                    new Field[] {
                                    fieldDate
                                    },
                                    "no_mvtmagasin = {0}", new Field("no_mvtmagasin", nomagasin));
                                    insbonmaj.Erreur = false;
                                    DicInstMaj[key].Add(insbonmaj);

                                }
                                #endregion
                            }
                        }
                    }
                }
                #region On vérifie s'il reste des reliquats sur le bon afin de le supprimer s'il n'y en a plus.

                // Instructions are saved only through the first movement of DicMetierMvt, in this
                // order: DicInstLiaison (maj -1), then ListInsPlus, then DicInst, then DicInstMaj
                // (final maj and date). The final states are therefore written after the detail
                // updates. Each group key is split on '-' and passed along. If DicMetierMvt is
                // empty, nothing is saved.
                try
                {
                    if (DicInstLiaison.Count > 0)
                    {
                        foreach (KeyValuePair<string, MetierMvt> metier in DicMetierMvt)
                        {
                            foreach (KeyValuePair<string, Instructions> Inslig in DicInstLiaison)
                            {
                                if (Inslig.Value.Count > 0)
                                {
                                    metier.Value.SauvegardeParBlock(30, Inslig.Value, Inslig.Key.Split('-'));
                                }
                            }
                            break;
                        }
                    }

                    #endregion

                    #region Instructions
                    //On met à jour les plus Arondi
                    if (ListInsPlus != null && ListInsPlus.Count > 0)
                    {
                        foreach (KeyValuePair<string, MetierMvt> metier in DicMetierMvt)
                        {
                            // JobTypes is restored in finally, so the movement keeps its job type
                            // whatever SauvegardeParBlock leaves in it, even if the call throws.
                            // The break limits the save to the first movement.
                            JobTypes jb = metier.Value.JobTypes;
                            try
                            {
                                metier.Value.SauvegardeParBlock(30, ListInsPlus);
                                break;
                            }
                            finally
                            {
                                metier.Value.JobTypes = jb;
                            }
                        }
                    }

                    if (DicInst.Count > 0)
                    {
                        foreach (KeyValuePair<string, MetierMvt> metier in DicMetierMvt)
                        {
                            foreach (KeyValuePair<string, Instructions> Ins in DicInst)
                            {
                                if (Ins.Value.Count > 0)
                                {
                                    metier.Value.SauvegardeParBlock(30, Ins.Value, Ins.Key.Split('-'));
                                }
                            }
                            break;
                        }

                    }
                    #endregion

                    #region Mise à jour des état de tous les mouvements
                    //Permet une mise à jour de tous les mouvements afin de garder leurs état constants
                    if (DicInstMaj.Count > 0)
                    {
                        foreach (KeyValuePair<string, MetierMvt> metier in DicMetierMvt)
                        {
                            foreach (KeyValuePair<string, Instructions> Ins in DicInstMaj)
                            {
                                if (Ins.Value.Count > 0)
                                {
                                    metier.Value.SauvegardeParBlock(30, Ins.Value, Ins.Key.Split('-'));
                                }
                            }
                            break;
                        }
                    }
                    #endregion
                    // Every movement is committed, including each one that CreateTransfert
                    // produced, even though the saves above went through only the first.
                    foreach (KeyValuePair<string, MetierMvt> metier in DicMetierMvt)
                    {
                        metier.Value.Commit();
                    }
                }
                catch (CancelException)
                {
                    // A CancelException rolls back every movement and ends the method without
                    // rethrowing. Any other exception rolls back every movement and is rethrown.
                    foreach (MetierMvt metiermvt in DicMetierMvt.Values)
                    {
                        metiermvt.RollBack();
                    }
                }
                catch
                {
                    foreach (MetierMvt metiermvt in DicMetierMvt.Values)
                    {
                        metiermvt.RollBack();
                    }
                    throw;
                }

            }
            catch (CancelException)
            {
                // These handlers cover failures before the save phase as well. An error raised
                // during saving is rolled back by the inner handler and, once rethrown, rolled
                // back again here.
                foreach (MetierMvt metiermvt in DicMetierMvt.Values)
                {
                    metiermvt.RollBack();
                }
            }
            catch
            {
                foreach (MetierMvt metiermvt in DicMetierMvt.Values)
                {
                    metiermvt.RollBack();
                }
                throw;
            }
        }
    }
}
