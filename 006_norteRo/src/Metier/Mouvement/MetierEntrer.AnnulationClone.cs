/*
 * Cancels and clones sets of entry vouchers (orders or receptions) spread over several stores and
 * grouped by entmulti, and builds stock-entry vouchers that bring negative article stock back to
 * zero. The public operations share one pattern: lock MutexRead, reset the progress steps, open a
 * transaction on ContexteMetier, and read line or group numbers from a second context obtained
 * with GetNewConnexion. Each number is then loaded into this instance, changed and saved through
 * ContexteMetier, and the transaction is committed at the end. A CancelException rolls everything
 * back quietly, while other failures roll back and are rethrown, except in SuppressionDesNegatif,
 * which logs them. SetClone loads a copy of the current vouchers, turns it into new records with
 * CloneNew, copies the source lines into it group by group, and finishes the work in a handler
 * attached to the transaction's EvCloture event.
 */
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Class for metier des entrées
    /// </summary>
    public partial class MetierEntrer : CMetier, IOptionOArondi
	{
        /// <summary>
        /// Défini si les commande en parametre doit être annuler en partie
        /// </summary>
        public void SetAnnuleReliquat(ContexteMetier ContexteMetier)
        {
            // The status check, the line loop and the commit all run while MutexRead is held, so
            // other code on this instance that takes the same lock cannot run between these steps.
            lock (MutexRead)
            {
                // Only vouchers whose common status is exactly Commande have their remainder
                // cancelled; any other status returns before progress steps or a transaction are
                // set up.
                if (GetAllFlagMaj() != RepCommon.OpMaj.Commande)
                    return;
                // The progress display is cleared and given two steps, a pre-calculation and a
                // database write, before any data is touched.
                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(
                    LoadResources.LoadPack.Translate("Pré-calcul du bon"),
                    LoadResources.LoadPack.Translate("Préparation de l'annulation du bon"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(
                    LoadResources.LoadPack.Translate("Enregistrement des données dans la base"),
                    LoadResources.LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
                // Every per-line save made through ContexteMetier below runs inside this
                // transaction, so nothing is kept unless Commit is reached.
                ContexteMetier.Transaction(true);
                try
                {
                    // Line numbers are streamed from a separate context, while the loading and
                    // saving of each line goes through ContexteMetier and its open transaction.
                    using (ContexteMetier logcontext = ContexteMetier.GetNewConnexion())
                    {
                        // Selects every line of the headers that belong to this instance's stores
                        // and share its entmulti, ordered by ligmulti so that lines of the same
                        // multi-store group are handled one after another.
                        logcontext.SQLReader($@"SELECT l.no_lig{TypeText} 
                                FROM lig{TypeText} as l
                                LEFT JOIN ent{TypeText} e USING(no_ent{TypeText})
                                WHERE e.no_magasin IN({RepCommon.StringSQL.GenerationIN(Magasins())}) and e.entmulti = {GetAllEntMulti()}
                                ORDER BY l.ligmulti ", (data) =>
                        {
                            // Each line number is handed to AnnuleReliquatLigne, which loads the
                            // line into this instance, sets its cancelled quantities and saves it.
                            AnnuleReliquatLigne(ContexteMetier, data.DataReader.GetInt64(0));
                        });
                    }
                    // Commit is reached only if every line was processed without an exception.
                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    // A CancelException undoes every line already saved in this run and ends the
                    // method without rethrowing; any other exception is also rolled back but then
                    // rethrown.
                    ContexteMetier.RollBack();
                    return;
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Défini la ligne toute comme annulé
        /// </summary>
        /// <param name="no_ligne"></param>
        private void AnnuleReliquatLigne(ContexteMetier ContexteMetier, long no_ligne)
        {
            // LoadNoLigne loads the given line into this instance and returns the loaded lines,
            // which are then changed in memory.
            foreach (Ligne lignes in LoadNoLigne(ContexteMetier, no_ligne))
            {
                foreach (Detail details in lignes.GetDetails())
                {
                    // The cancelled quantity becomes whatever was ordered but not delivered. For
                    // example, with Qt_CdeReal 10 and Qt_Liv 7, Qt_Ann becomes 3; with a full
                    // delivery it becomes 0.
                    details.Qt_Ann = details.Qt_CdeReal - details.Qt_Liv;
                }
            }
            // The save happens once per line, inside whatever transaction the caller has opened;
            // this method opens none itself.
            this.Sauvegarde(ContexteMetier, true);
        }

        /// <summary>
        /// Défini si les bon multimagasins doivent être annuler en borouillions
        /// </summary>
        public void AnnulationBrouillions(ContexteMetier ContexteMetier)
        {
            // Uses the same lock as SetAnnuleReliquat, so the two operations never run at the same
            // time on one instance.
            lock (MutexRead)
            {
                // This is the reverse of the SetAnnuleReliquat check: vouchers that are already
                // Commande are left untouched, and only vouchers in any other status are cancelled
                // here.
                if (GetAllFlagMaj() == RepCommon.OpMaj.Commande)
                    return;
                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(
                    LoadResources.LoadPack.Translate("Pré-calcul du bon"),
                    LoadResources.LoadPack.Translate("Préparation de l'annulation du bon"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(
                    LoadResources.LoadPack.Translate("Enregistrement des données dans la base"),
                    LoadResources.LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
                ContexteMetier.Transaction(true);
                try
                {
                    // The line list comes from the same query as SetAnnuleReliquat, but each line
                    // is passed to AnnuleLigne, which cancels it in full instead of only its
                    // remainder.
                    using (ContexteMetier logcontext = ContexteMetier.GetNewConnexion())
                    {
                        logcontext.SQLReader($@"SELECT l.no_lig{TypeText}
                                FROM lig{TypeText} as l
                                LEFT JOIN ent{TypeText} e USING(no_ent{TypeText})
                                WHERE e.no_magasin IN({RepCommon.StringSQL.GenerationIN(Magasins())}) and e.entmulti = {GetAllEntMulti()}
                                ORDER BY l.ligmulti ", (data) =>
                        {
                            AnnuleLigne(ContexteMetier, data.DataReader.GetInt64(0));
                        });
                    }
                    // Header-level changes are made only after every line has been cancelled and
                    // saved, and they reach the database through the single save just before the
                    // commit.
                    SetAllAnnulation(true, false); // Active les annulations
                    // After this call the vouchers count as Commande, so a later call to
                    // AnnulationBrouillions returns at once, while SetAnnuleReliquat will now
                    // accept them.
                    SetAllFlagMaj(RepCommon.OpMaj.Commande); // Défini le status comme commande
                    SetAllTag(""); // Supprime le tag d'origine
                    SetAllTagMeta(""); // Supprime le tag d'origine
                    _SetNoEntcdeLien(null); // Supprime la référence origine
                    // This save writes the header changes above; if it throws, the rollback also
                    // undoes every line saved in the loop.
                    this.Sauvegarde(ContexteMetier, true);
                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    ContexteMetier.RollBack();
                    return;
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Défini la ligne toute comme annulé
        /// </summary>
        /// <param name="no_ligne"></param>
        private void AnnuleLigne(ContexteMetier ContexteMetier, long no_ligne)
        {
            // Order vouchers (TypeEntrer.Cde) are always treated as EntreeAchat; any other entry
            // type uses the movement type shared by all headers.
            RepCommon.TypeMvt TypeMvt = RepCommon.TypeMvt.EntreeAchat;
            if (_TypeEntrer != TypeEntrer.Cde)
                TypeMvt = GetAllMvtFlagType();

            foreach (Ligne lignes in LoadNoLigne(ContexteMetier, no_ligne))
            {
                // The line is flagged as reliquat before its details are changed and as Annulation
                // after them, and all of it is saved once by the Sauvegarde call at the end of the
                // method.
                lignes.reliquat = true;

                foreach (Detail details in lignes.GetDetails())
                {
                    // QteAnnule is applied to every detail, whatever the movement type.
                    details.QteAnnule();

                    // For EntreeDClient, EntreeSAV and EntreeDivers movements, every purchase,
                    // cost and sale price of the cancelled detail is also set to zero; for
                    // EntreeAchat and the other types, prices are kept.
                    if (TypeMvt == RepCommon.TypeMvt.EntreeDClient ||
                        TypeMvt == RepCommon.TypeMvt.EntreeSAV ||
                        TypeMvt == RepCommon.TypeMvt.EntreeDivers)
                    {
                        details.PA = 0;
                        details.PA2 = 0;
                        details.PCF = 0;
                        details.PCF2 = 0;
                        details.SetPV(0, 0);
                        details.SetPV2(0, 0);
                    }
                }

                lignes.Annulation = true;
            }
            // One save per line number, inside the caller's transaction.
            this.Sauvegarde(ContexteMetier, true);
        }

        /// <summary>
        /// Défini si les bon multimagasins doivent être annuler en borouillions
        /// </summary>
        public void AutoAnnuleLigne(ContexteMetier ContexteMetier, long no_ligne)
        {
            // Applies the cancellation to a single line, without taking MutexRead and without
            // opening a transaction, so the caller must supply both if they are needed. With
            // status Commande, only order vouchers have their remainder cancelled and other entry
            // types are left as they are; with any other status, the line is cancelled in full.
            if (GetAllFlagMaj() == RepCommon.OpMaj.Commande)
            {
                if (_TypeEntrer == TypeEntrer.Cde)
                    AnnuleReliquatLigne(ContexteMetier, no_ligne);
            }
            else
            {
                AnnuleLigne(ContexteMetier, no_ligne);
            }
        }

        /// <summary>
        /// Défini le type de cloture utilisé
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="type">Chaine de caractère à utiliser (cde, mvt)</param>
        /// <param name="CloneType">Type de clonage à réaliser</param>
        /// <param name="AutoCloture">Si la cloture doit être auto-valider au bon la création</param>
        /// <param name="no_collection">Optionel Défini le numéro de collection à utiliser</param>
        /// <param name="no_magasin">Optionel Défini le numéro de magasin à utiliser</param>
        /// <param name="PaCoef">Optionel Défini un coefficient de PA à utiliser</param>
        /// <param name="noEntRetours"></param>
        public void SetClone(ContexteMetier ContexteMetier, string type, CloneType CloneType, bool AutoCloture = true, long? no_collection = null, long? no_magasin = null, decimal? PaCoef = null, string ForceTagMeta = null, List<long> noEntRetours = null)
        {
            // The whole cloning, including the database reads used for the log messages, runs
            // while MutexRead is held.
            lock (MutexRead)
            {
                string entname = "";
                // The type text is lower-cased and trimmed, so "CDE " and "cde" both select
                // orders; any other text returns before anything is logged, loaded or opened.
                switch (type.ToLower().Trim())
                {
                    case "cde":
                        entname = "commande(s)";
                        break;
                    case "mvt":
                        entname = "réception(s)";
                        break;
                    default:
                        return;
                }
                string brouillonname = "";

                // Only the Brouillon clone type adds a suffix to the messages; for every other
                // type the suffix stays empty.
                switch (CloneType)
                {
                    case CloneType.Brouillon:
                        brouillonname = "en brouillon(s)";
                        break;
                }

                // A cancellation clone does not log the source vouchers here; the other clone
                // types log their codes and the collection label first.
                if (CloneType != CloneType.Annule)
                {
                    string codeents = GetNomCodeEnts();
                    // The collection label is read with a scalar query on the collection number
                    // shared by all headers, and is cast to string for the message.
                    string collectionname = (string)ContexteMetier.SQLReader($"SELECT libelle FROM collection WHERE no_collection = {GetAllNoCollection()}");
                    ContexteMetier.Logs.Info($"Clonage du(es) bon(s) de {entname} : {codeents} de la collection {collectionname}");
                }

                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(
                    LoadResources.LoadPack.Translate("Pré-calcul du bon"),
                    LoadResources.LoadPack.Translate("Préparation de l'annulation du bon"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(
                    LoadResources.LoadPack.Translate("Enregistrement des données dans la base"),
                    LoadResources.LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));

                MetierEntrer metierentrerClone = null;
                // The handler is attached to the transaction that is opened here. It reads
                // metierentrerClone when the event fires, not when it is attached, so the clone
                // must have been assigned in the try block below by then.
                ContexteMetier.Transaction(true).EvCloture += (sender, e) =>
                {
                    // The log message uses the clone's own codes and collection, which differ from
                    // the source after CloneNew, renumbering and a possible collection change.
                    string _codeents = metierentrerClone.GetNomCodeEnts();
                    string _collectionname = (string)ContexteMetier.SQLReader($"SELECT libelle FROM collection WHERE no_collection = {metierentrerClone.GetAllNoCollection()}");
                    ContexteMetier.Logs.Info($"Création du(es) bon(s) de {entname} {brouillonname} : {_codeents} de la collection {_collectionname}");

                    // With AutoCloture, the new vouchers are closed as part of the transaction's
                    // closing.
                    if (AutoCloture)
                        metierentrerClone.Cloture(ContexteMetier, false);

                    // The caller's list, when given, receives the header numbers of the new
                    // vouchers and keeps any entries it already had.
                    if (noEntRetours != null)
                        noEntRetours.AddRange(metierentrerClone.GetNoEntetes());
                };

                try
                {
                    switch (type.ToLower().Trim())
                    {
                        case "cde":
                            // The clone starts as a fresh load of the same stores and entmulti as
                            // this instance, as orders or as receptions, and is turned into new
                            // records further down.
                            metierentrerClone = LoadCommand(ContexteMetier, Magasins(), GetAllEntMulti().Value);
                            break;
                        case "mvt":
                            metierentrerClone = LoadReception(ContexteMetier, Magasins(), GetAllEntMulti().Value);
                            break;
                        default:
                            return;
                    }

                    // Vouchers whose status is below Brouillion are not cloned. The transaction is
                    // rolled back before any save.
                    if (metierentrerClone.GetAllFlagMaj() < RepCommon.OpMaj.Brouillion)
                    {
                        // This return happens inside the try, after an explicit rollback; the
                        // handler attached above is therefore not expected to run for this clone.
                        ContexteMetier.RollBack();
                        return;
                    }

                    if (CloneType == CloneType.Annule)
                    {
                        // Défini les annulations
                        metierentrerClone.SetAllAnnulation(true, false);

                        // Defini les numéros 
                        metierentrerClone.SetAllTag(""); // Supprime le tag d'origine
                        metierentrerClone.SetAllTagMeta(""); // Supprime le tag d'origine

                        // This save writes to the source vouchers themselves: they keep the
                        // cancellation flag and lose their tags before the copy is made.
                        metierentrerClone.Sauvegarde(ContexteMetier, false);

                        foreach (TClassTable t in metierentrerClone._Entete)
                        {
                            // The label is set after the save, so it is not written to the source
                            // and is carried only by the copy created by CloneNew. Each label
                            // holds the header's own code as formatted by PCode.
                            t["libelle"] = LoadResources.LoadPack.StringFormat("Annulation du bon : {0}", RepCommon.ProcedureFormatage.PCode(null, null, t["code_ent"]));
                        }

                        // From here on, the loaded vouchers stand for new records; they stay
                        // cancelled, with the second annulation argument now true, and their
                        // header link number is cleared.
                        metierentrerClone.CloneNew();
                        metierentrerClone.SetAllAnnulation(true, true);
                        metierentrerClone.SetAction(false);
                        // Défini le numéro d'entete à null pour création
                        metierentrerClone.SetAllNoEntech(null);
                    }
                    else
                    {
                        // For a CollectionMagasin clone of cancelled vouchers that still have a
                        // header link number, the source is first saved without that number and
                        // without tags. The values are then put back in memory so that the copy
                        // made by CloneNew keeps them.
                        if (CloneType == CloneType.CollectionMagasin && metierentrerClone.GetAllAnnulation() && metierentrerClone.GetAllNoEntech() != null)
                        {
                            // Si annulation page, sauvegarde tag
                            var n_entech = metierentrerClone.GetAllNoEntech();
                            var tag = metierentrerClone.GetAllTag();
                            var tagmeta = metierentrerClone.GetAllTagMeta();
                            // All four values are kept in local variables because the save below
                            // is made with them cleared.
                            var n_entcdelien = metierentrerClone.GetNoEntcdeLien();

                            // Sauvegarde
                            metierentrerClone.SetAllNoEntech(null);
                            metierentrerClone.SetAllTag(""); // Supprime le tag d'origine
                            metierentrerClone.SetAllTagMeta(""); // Supprime le tag d'origine

                            metierentrerClone.Sauvegarde(ContexteMetier, false);

                            // Restaure
                            metierentrerClone.SetAllNoEntech(n_entech);
                            // These values are restored after the save, so the database keeps the
                            // source without them while the copy keeps them.
                            metierentrerClone.SetAllTag(tag);
                            metierentrerClone.SetAllTagMeta(tagmeta);
                            metierentrerClone._SetNoEntcdeLien(n_entcdelien);
                        }

                        // For every clone type other than Annule, the copy is not flagged as
                        // cancelled; it can then be moved to another collection and given a
                        // purchase price coefficient.
                        metierentrerClone.CloneNew();
                        metierentrerClone.SetAllAnnulation(false, false);
                        metierentrerClone.SetAction(false);
                        // Défini la collection
                        if (no_collection != null)
                            metierentrerClone.SetAllNoCollection(no_collection.Value);
                        // Défini le coef si besoin
                        if (PaCoef != null)
                            metierentrerClone.SetAllCoefPa(PaCoef.Value);
                        // A draft copy drops every link to its origin: the header link number,
                        // both tags and the link to the origin order.
                        if (CloneType == CloneType.Brouillon)
                        {
                            // Défini le numéro d'entete à null pour création
                            metierentrerClone.SetAllNoEntech(null);
                            metierentrerClone.SetAllTag(""); // Supprime le tag d'origine
                            metierentrerClone._SetNoEntcdeLien(null); // Supprime la référence origine
                            metierentrerClone.SetAllTagMeta(""); // Supprime le tag d'origine
                        }
                    }

                    // The copy keeps the NonDefini status while its lines are built and saved, and
                    // only receives Aucun once every group has been copied.
                    metierentrerClone.SetAllFlagMaj(RepCommon.OpMaj.NonDefini); // Défini le status comme Inconnu

                    using (ContexteMetier logcontext = ContexteMetier.GetNewConnexion())
                    {
                        string query = "";
                        // Without a target store, or for a cancellation, the clone is built per
                        // ligmulti group across all stores of the multi voucher. Otherwise, with a
                        // target store, it is built line by line from the single header returned
                        // by GetOneNoEntete.
                        if (no_magasin == null || CloneType == CloneType.Annule)
                        {
                            // Load
                            query = $@"SELECT distinct l.ligmulti  
                                FROM lig{TypeText} as l
                                LEFT JOIN ent{TypeText} e USING(no_ent{TypeText})
                                WHERE e.no_magasin IN({RepCommon.StringSQL.GenerationIN(Magasins())}) and e.entmulti = {GetAllEntMulti()}
                                ORDER BY l.ligmulti ";
                        }
                        else
                        {
                            // With a target store, a single header is read (GetOneNoEntete) and
                            // its lines are taken one by one in line-number order.
                            query = $@"SELECT distinct l.no_lig{TypeText} 
                                FROM lig{TypeText} as l
                                LEFT JOIN ent{TypeText} e USING(no_ent{TypeText})
                                WHERE e.no_magasin IN({RepCommon.StringSQL.GenerationIN(Magasins())}) and e.no_ent{TypeText} = {GetOneNoEntete()}
                                ORDER BY l.no_lig{TypeText}";
                        }

                        logcontext.SQLReader(query, (data) =>
                        {
                            // A cancellation clone and a clone without a target store both load a
                            // whole ligmulti group into this instance; with a target store, a
                            // single line is loaded.
                            if (CloneType == CloneType.Annule)
                                LoadLigMulti(ContexteMetier, data.DataReader.GetInt64(0), false);
                            else if (no_magasin == null)
                                LoadLigMulti(ContexteMetier, data.DataReader.GetInt64(0), false);
                            else
                                LoadLigneNoLigne(ContexteMetier, data.DataReader.GetInt64(0));

                            // For each group read, the clone is reset and given the source's model
                            // before the lines now held by this instance are copied into the
                            // clone's headers.
                            metierentrerClone.ResetLigne();
                            metierentrerClone._MetierModele = _MetierModele;

                            // The map is rebuilt for each group, so lines share an AutoMulti only
                            // within one group. For example, if two stores each have a line with
                            // ligmulti 5, the first copied line creates the AutoMulti and the
                            // second reuses it, so both new lines are numbered together.
                            Dictionary<long, RepGestionBase.Replication.AutoMulti> t_autoMatch = new Dictionary<long, RepGestionBase.Replication.AutoMulti>();

                            foreach (TClassTable t_entete in metierentrerClone._Entete)
                            {
                                foreach (TClassTable s_entete in _Entete)
                                {
                                    if (no_magasin != null)
                                    {
                                        // With a target store, any clone header whose store
                                        // differs from the target is moved to that store before
                                        // lines are copied into it.
                                        if ((long)t_entete["no_magasin"] != no_magasin.Value)
                                        {
                                            metierentrerClone.ChangeMagasin((long)t_entete["no_magasin"], no_magasin.Value);
                                        }
                                    }
                                    // Because && binds more tightly than ||, this reads (same
                                    // store and no target store) or (target store given). Without
                                    // a target, lines go only between headers of the same store;
                                    // with a target, every source header's lines go into each
                                    // clone header.
                                    if ((long)t_entete["no_magasin"] == (long)s_entete["no_magasin"] && no_magasin == null ||
                                        no_magasin != null)
                                    {
                                        TClassTables t_lig_tables = t_entete.GetTables("lig" + TypeText);
                                        foreach (TClassTable s_ligne in s_entete.GetTables("lig" + TypeText))
                                        {
                                            // Source lines without a line number are skipped, so
                                            // only lines that already exist in the database are
                                            // copied.
                                            long? noLigLien = (long?)s_ligne["no_lig" + TypeText];
                                            if (noLigLien != null)
                                            {
                                                // The new line is filled from the source line,
                                                // marked write-only and made new with CloneNew
                                                // before its fields are changed.
                                                TClassTable t_ligne = t_lig_tables.AddNewClassTable();
                                                t_ligne.LienTClassTableFull(s_ligne);
                                                t_ligne.TypeRW = RepCommon.TypeRW.OnlyWrite;
                                                t_ligne.CloneNew();
                                                s_ligne["no_lig" + TypeText + "lien"] = noLigLien;

                                                if (t_autoMatch.ContainsKey((long)t_ligne["ligmulti"]))
                                                    t_ligne.AddAutoCalcul(t_autoMatch[(long)t_ligne["ligmulti"]]);
                                                else
                                                {
                                                    RepGestionBase.Replication.AutoMulti auto = new RepGestionBase.Replication.AutoMulti("ligmulti");
                                                    t_ligne.AddAutoCalcul(auto);
                                                    t_autoMatch.Add((long)t_ligne["ligmulti"], auto);
                                                }

                                                // The old group number is cleared so that the shared
                                                // AutoMulti gives the new line its own number.
                                                t_ligne["ligmulti"] = null; // On prend en num
                                                t_ligne["annulation"] = false;

                                                t_ligne["code_ligne"] = s_ligne["code_ligne"];

                                                switch (CloneType)
                                                {
                                                    // A cancellation copy negates every quantity that is
                                                    // not null. For example, qt_cde 10 and qt_liv 4
                                                    // become -10 and -4. The values are cast to int, so
                                                    // they must be stored as int.
                                                    case CloneType.Annule:
                                                        foreach (TClassTable t_detail in t_ligne.GetTables("det" + TypeText))
                                                        {
                                                            if (t_detail["qt_liv"] != null)
                                                                t_detail["qt_liv"] = -(int)t_detail["qt_liv"];
                                                            if (t_detail["qt_cde"] != null)
                                                                t_detail["qt_cde"] = -(int)t_detail["qt_cde"];
                                                            if (t_detail["qt_ann"] != null)
                                                                t_detail["qt_ann"] = -(int)t_detail["qt_ann"];
                                                            if (t_detail["qt_lcde"] != null)
                                                                t_detail["qt_lcde"] = -(int)t_detail["qt_lcde"];
                                                            if (t_detail["qt_reliquat"] != null)
                                                                t_detail["qt_reliquat"] = -(int)t_detail["qt_reliquat"];
                                                        }
                                                        // The continue moves on to the next source line, so
                                                        // a cancellation copy never receives the purchase
                                                        // price coefficient or the store change handled
                                                        // below.
                                                        continue;
                                                    // A draft copy clears the cancelled, ordered-line
                                                    // and remainder quantities. The delivered quantity
                                                    // is cleared only for order vouchers, and null
                                                    // fields are left null.
                                                    case CloneType.Brouillon:
                                                        foreach (TClassTable t_detail in t_ligne.GetTables("det" + TypeText))
                                                        {
                                                            if (t_detail["qt_ann"] != null)
                                                                t_detail["qt_ann"] = 0;
                                                            if (t_detail["qt_lcde"] != null)
                                                                t_detail["qt_lcde"] = 0;
                                                            if (t_detail["qt_reliquat"] != null)
                                                                t_detail["qt_reliquat"] = 0;
                                                            if (t_detail["qt_liv"] != null && _TypeEntrer == TypeEntrer.Cde)
                                                                t_detail["qt_liv"] = 0;
                                                        }
                                                        break;
                                                }

                                                // With a coefficient, each detail's purchase prices
                                                // are worked out again from the base prices: for
                                                // example, a coefficient of 1.5 and a pa_hc of 20
                                                // give a pa of 30.
                                                if (PaCoef != null)
                                                {
                                                    foreach (TClassTable t_detail in t_ligne.GetTables("det" + TypeText))
                                                    {
                                                        t_detail["pa"] = PaCoef * (decimal)t_detail["pa_hc"];
                                                        t_detail["pa2"] = PaCoef * (decimal)t_detail["pa_hc2"];
                                                    }
                                                }

                                                // With a target store, each detail must point to the
                                                // article of the same size and colour-model in that
                                                // store, so the article is looked up again there.
                                                if (no_magasin != null)
                                                {
                                                    foreach (TClassTable t_detail in t_ligne.GetTables("det" + TypeText))
                                                    {
                                                        TClassTable t_detail_article = t_detail.GetTable("article");

                                                        // The size number is copied onto the detail before
                                                        // the article record is reread, because the reread
                                                        // replaces the article's contents.
                                                        long no_libtaille = (long)t_detail_article["no_libtaille"];
                                                        t_detail["no_libtaille"] = no_libtaille;
                                                        t_detail_article.Read(ContexteMetier, new ChampWhere("article",
                                                            $"article.no_libtaille = {no_libtaille} and article.no_critmod = {t_detail_article["no_critmod"]} and article.no_magasin = {no_magasin}"));

                                                        // If no article exists in the target store, one is
                                                        // created there from the line's critmod. The critmod
                                                        // comes from the line if it is already cached, or
                                                        // else from _MetierModele by no_critmod.
                                                        if (!t_detail_article.IsPrimaryKey)
                                                        {
                                                            // Crée un nouvelle article
                                                            MetierModele.CritMod critmod = (MetierModele.CritMod)t_ligne["metiermodele.critmod"];

                                                            if (critmod == null)
                                                            {
                                                                critmod = _MetierModele.GetCritMod((long)t_ligne["no_critmod"]);
                                                                // The critmod found is cached on the detail's parent
                                                                // line, so the next detail of the same line can
                                                                // reuse it.
                                                                t_detail.Parent["metiermodele.critmod"] = critmod;
                                                            }

                                                            t_detail_article = critmod.AddArticle(ContexteMetier, no_magasin.Value, no_libtaille, null, null, null, null);
                                                            t_detail.GetTable("article").LienTClassTable(t_detail_article);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The clone is saved once for each group or line number read, so its
                            // lines are written step by step inside the transaction.
                            metierentrerClone.Sauvegarde(ContexteMetier, true);
                        });

                    }

                    // After every group has been saved, the copy moves from NonDefini to Aucun.
                    metierentrerClone.SetAllFlagMaj(RepCommon.OpMaj.Aucun);

                    // A forced tag meta replaces any tag meta kept or cleared above, for every
                    // clone type.
                    if (ForceTagMeta != null)
                        metierentrerClone.SetAllTagMeta(ForceTagMeta);

                    // The final save writes the status and tag meta; the commit then raises the
                    // closing work attached to the transaction, if any.
                    metierentrerClone.Sauvegarde(ContexteMetier, false);
                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    // A cancellation undoes the source changes as well as the copy, and returns
                    // without rethrowing; other exceptions are rolled back and rethrown.
                    ContexteMetier.RollBack();
                    return;
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }
            }
        }

        /// <summary>
        /// Enleve les négatifs sur le stock
        /// </summary>
        public static ULogInfo SuppressionDesNegatif(ContexteMetier ContexteMetier)
        {
            // Runs under the log scope "SUP-NEG", and the returned log info is built from the
            // messages gathered in that scope.
            using (ContexteMetier.UseLog("SUP-NEG"))
            {
                ContexteMetier.Logs.Info(LoadResources.LoadPack.Translate("Suppression des négatifs"));

                // The new reception starts with the default collection from the user parameters,
                // the current date and time, and the status NonDefini until every line has been
                // added.
                MetierEntrer metierentrer = CreateReception(ContexteMetier);

                metierentrer.SetAllNoCollection(Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.CollectionDefaut));
                metierentrer.SetAllDateEnt(DateTime.Now);
                metierentrer.SetAllFlagType(RepCommon.TypeMvt.EntreeCommercial); // Psuedo Inventaire
                metierentrer.SetAllFlagMaj(RepCommon.OpMaj.NonDefini);
                metierentrer.SetAllLibelle(LoadResources.LoadPack.Translate("Corrections de stock négatifs"));

                // Chargement de la liste de magasin
                ContexteMetier.SQLReader($@"SELECT distinct a.no_magasin
                                        FROM article as a
                                        LEFT JOIN magasin as m USING(no_magasin)
                                        WHERE a.stock < 0 and m.quarantaine = 0 and a.quarantaine = 0
                                        ORDER BY  a.no_magasin", (data1) =>
                {
                    // Défini les magasins concernés
                    metierentrer.AddEntete(data1.DataReader.GetInt64(0));
                });

                // Si aucun magasin chargé sortir
                if (metierentrer.Magasins().Count == 0)
                {
                    // When no store outside quarantine has an article with negative stock, the
                    // method returns before any transaction is opened.
                    ContexteMetier.Logs.Info(LoadResources.LoadPack.Translate("Il y a aucun stock négatif"));
                    return SUlogInfo.GetUlogInfo(ContexteMetier.Logs);
                }

                // The vouchers are closed when the transaction raises EvCloture, with the event
                // arguments passed to Cloture.
                ContexteMetier.Transaction(true).EvCloture += (sender, e) => metierentrer.Cloture(e);

                try
                {
                    // Holds the no_critmod of the previous row; null means that no row has been
                    // read yet, and it stays null when the query returns nothing.
                    long? oldcritmode = null;
                    using (ContexteMetier logcontext = ContexteMetier.GetNewConnexion())
                    {
                        // Only negative stock is read, for articles whose store, article, critmod
                        // and model are all outside quarantine. The rows are ordered by critmod
                        // and then by store, so all stores of one critmod come one after another.
                        logcontext.SQLReader($@"SELECT a.stock, a.no_magasin, a.no_critmod, a.no_article
                                        FROM article as a
                                        LEFT JOIN magasin as m USING(no_magasin)
                                        LEFT JOIN critmod as c USING(no_critmod)
                                        LEFT JOIN modele as mo USING(no_modele)
                                        WHERE a.stock < 0 and m.quarantaine = 0 and a.quarantaine = 0 and c.quarantaine = 0 and mo.quarantaine = 0
                                        ORDER BY a.no_critmod, a.no_magasin", (data) =>
                        {
                            // A new voucher set starts at the first row, when the critmod changes,
                            // or when the movement type is no longer EntreeCommercial.
                            if (oldcritmode == null || //old = null
                                oldcritmode != data.DataReader.GetInt64(2) ||
                                    (RepCommon.TypeMvt)metierentrer.GetOneMvtFlagType() != RepCommon.TypeMvt.EntreeCommercial) //Si ancien critmode != nouveau ou si typemvt incorrect
                            {
                                // CloneNew is skipped for the first row, because the vouchers
                                // created above are still unused at that point.
                                if (oldcritmode != null)
                                    metierentrer.CloneNew();

                                metierentrer.SetAllFlagType(RepCommon.TypeMvt.EntreeCommercial);
                                oldcritmode = data.DataReader.GetInt64(2);
                            }
                            metierentrer.SetAllTagMeta("stock");
                            // AddLigne adds a line for the critmod and returns the lines added,
                            // but only the line in the row's store receives a detail. Its quantity
                            // is the opposite of the stock, so a stock of -3 gives an entry of 3.
                            foreach (Ligne ligne in metierentrer.AddLigne(ContexteMetier, null, data.DataReader.GetInt64(2)))
                                if (ligne.No_Magasin == data.DataReader.GetInt64(1)) ligne.AddDetail(ContexteMetier, No_Article: data.DataReader.GetInt64(3)).Qte = -(int)data.DataReader.GetInt64(0);
                        });
                    }

                    //Finalisation du ajout
                    if (oldcritmode != null)
                    {
                        // Status and save are applied only if at least one row was read; otherwise
                        // the commit writes nothing from this method.
                        metierentrer.SetAllFlagMaj(RepCommon.OpMaj.Aucun);
                        metierentrer.Sauvegarde(ContexteMetier, true);
                    }

                    ContexteMetier.Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    // Both a cancellation and any other failure end with a rollback and are not
                    // rethrown. Other failures are logged as errors, and the method still logs its
                    // end message and returns the log info.
                    ContexteMetier.RollBack();
                }
                catch (Exception e)
                {
                    ContexteMetier.Logs.Error(LoadResources.LoadPack.Translate("Annulation de la mise à jour"));
                    ContexteMetier.Logs.Error(e.ToString());
                    ContexteMetier.RollBack();
                }
                ContexteMetier.Logs.Info(LoadResources.LoadPack.Translate("Correction de stock terminé"));
                return SUlogInfo.GetUlogInfo(ContexteMetier.Logs);
            }
        }

        /// <summary>
        /// Methode virtuel de cloné
        /// </summary>
        public override void CloneNew()
        {
            // SetNoLien runs before the base CloneNew.
            this.SetNoLien();
            base.CloneNew();

            // A single AutoMulti instance is shared by every header, so all the new headers are
            // numbered together as one multi-store set.
            RepGestionBase.Replication.AutoMulti AtuoMulti = new RepGestionBase.Replication.AutoMulti("entmulti");

            foreach (RepMetier.TClassTable t in _Entete)
            {
                // Clearing entmulti and keytlr keeps the new headers from reusing the source's
                // group number and key; the shared AutoMulti supplies the new group number.
                t["entmulti"] = null; // On prend en num
                t.AddAutoCalcul(AtuoMulti);
                t["keytlr"] = null;

                // Print is reset to 0 on every new header.
                t["print"] = 0;
            }
        }
    }
}
