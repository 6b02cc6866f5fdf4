/*
 * Copies a stock movement document inside one database transaction held under MutexRead, either as
 * a cancelling counterpart, as a draft, or as a collection copy. SetCloneMvt collects the distinct
 * model numbers of the document's lines and then chooses the steps for the clone kind. CloneAnnule
 * marks the store movements cancelled, collects stock-reversal instructions and selects tables to
 * copy. CloneMvt loads each selected store movement into a second MetierMvt, changes its stores,
 * collection and subtype, copies quantities and prices per model, and commits it in its own
 * sub-transaction. The two helpers share the ListMvtMagasins list: CloneAnnule fills it and
 * CloneMvt reads it. GetAllDetail indexes detail rows by model, size and direction so that
 * original and clone rows can be paired.
 */
using LoadResources;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// Déclaration de la classse métier pour les mouvements
    /// </summary>
    public partial class MetierMvt : CMetier, IOptionOArondi

    {
        #region Clonage de documents
        /// <summary>
        /// Runs the whole clone under MutexRead and within one transaction opened on this object.
        /// CloneType picks the steps. Annule cancels the current document and, for the entity types
        /// GetAnnuleBon accepts, writes a cancelling copy. CollectionMagasin copies every store
        /// movement, as a draft when AutoCloture is false, and then cancels the current document.
        /// Brouillon only copies. Any other CloneType value runs no step but still commits. Store
        /// numbers of zero, TypeUniversalMvt.Aucun and a Coef_Pa of -1 ask for no change to those
        /// values.
        /// </summary>
        public void SetCloneMvt(ContexteMetier ContexteMetier, CloneType CloneType, long No_Collection = 0, long No_Magasin = 0, long No_MagasinLien = 0, TypeUniversalMvt TypeUniversalMvt = TypeUniversalMvt.Aucun, decimal Coef_Pa = -1, bool AutoCloture = true)
        {
            // The lock is taken before the try, so the finally only releases a lock that was
            // acquired.
            System.Threading.Monitor.Enter(MutexRead);
            try
            {
                // The progress display is reset to two steps, pre-calculation and saving, before
                // any query runs.
                ContexteMetier.ProgressTraitment.Stats.ClearSteps();
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de l'annulation du bon"), true));
                ContexteMetier.ProgressTraitment.Stats.AddStep(new TemplateObjet.ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
                // listcritmod keeps the model numbers in first-seen order, because the query sorts
                // by code_ligne, and hashcritmod drops repeats. DISTINCT applies to the pair with
                // code_ligne, so a model used at code_ligne 1 and 3 comes back twice but is kept
                // once.
                List<long> listcritmod = new List<long>();
                HashSet<long> hashcritmod = new HashSet<long>();
                //Récupération du modèle
                // Requete de récupération des modèles/taille
                SQLDirectReader SQLReader = new SQLDirectReader(ContexteMetier.Pool, string.Format("SELECT distinct l.no_critmod, l.code_ligne FROM mvtlig AS l LEFT JOIN mvtmagasin AS m ON(m.no_mvtmagasin = l.no_mvtmagasin) WHERE m.no_mvtent = {0} ORDER BY l.code_ligne", (long)_MvtEnt["no_mvtent"]));
                // Déclenche cette requete à chaque traitement d'un enregistrement

                SQLReader.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    while (SqlDataResult.DataReader.Read())
                    {
                        // Checked for each row, so a cancel request can interrupt the read between
                        // rows.
                        Reader.CancelCheck();
                        long No_critmod = SqlDataResult.DataReader.GetInt64(0);
                        if (!hashcritmod.Contains(No_critmod))
                        {
                            hashcritmod.Add(No_critmod);
                            listcritmod.Add(No_critmod);
                        }
                    }
                };
                // Execute drives the handler above. listcritmod is complete once it returns, and
                // every later clone step shares it.
                SQLReader.Execute(ContexteMetier.ProgressTraitment);

                // Holds the store movements that CloneMvt will copy. CloneAnnule appends to it,
                // and the CollectionMagasin and Brouillon branches fill it directly.
                List<TClassTable> ListMvtMagasins = new List<TClassTable>();
                // Opens the transaction that Commit or RollBack below closes. Each clone opens and
                // closes its own through BeginTransation on the clone object.
                BeginTransation(ContexteMetier, true);
                try
                {
                    switch (CloneType)
                    {
                        // For Annule, CloneAnnule both marks the tables and selects the ones to
                        // copy, so it must run first. CloneMvt then returns at once unless
                        // GetAnnuleBon is true.
                        case CloneType.Annule:
                            CloneAnnule(ContexteMetier, ListMvtMagasins, listcritmod, CloneType);
                            CloneMvt(ContexteMetier, ListMvtMagasins, listcritmod, CloneType);
                            break;
                        case CloneType.CollectionMagasin:
                            // The copy runs first, on the document as it stands, before
                            // CloneAnnule rewrites maj and annulation on these same tables. With
                            // AutoCloture false the copy is made as Brouillon, which clears tags,
                            // leaves prices unfixed and registers no closing handler.
                            ListMvtMagasins.AddRange(_MvtEnt.GetTables("mvtmagasin"));
                            CloneMvt(ContexteMetier, ListMvtMagasins, listcritmod, AutoCloture ? CloneType : CloneType.Brouillon, No_Collection, No_Magasin, No_MagasinLien, TypeUniversalMvt, Coef_Pa);
                            // Cleared so CloneAnnule can refill it with only the tables its rules
                            // select for the cancelling copy.
                            ListMvtMagasins.Clear();
                            CloneAnnule(ContexteMetier, ListMvtMagasins, listcritmod, CloneType.Annule);
                            CloneMvt(ContexteMetier, ListMvtMagasins, listcritmod, CloneType.Annule);
                            break;
                        case CloneType.Brouillon:
                            ListMvtMagasins.AddRange(_MvtEnt.GetTables("mvtmagasin"));
                            CloneMvt(ContexteMetier, ListMvtMagasins, listcritmod, CloneType, No_Collection, No_Magasin, No_MagasinLien, TypeUniversalMvt, Coef_Pa);
                            break;
                    }
                    Commit();
                }
                catch (TemplateObjet.CancelException)
                {
                    // A cancel request undoes every change and returns normally, so the caller
                    // sees no exception. Any other failure is rolled back and rethrown.
                    RollBack();
                }
                catch
                {
                    RollBack();
                    throw;
                }
            }
            finally
            {
                // Runs on every exit path so the lock is released. Any exception thrown by Exit is
                // swallowed.
                try { System.Threading.Monitor.Exit(MutexRead); }
                catch { }
            }
        }

        /// <summary>
        /// Clone un mouvement pour le rembourser/l'annuler
        /// </summary>
        /// <param name="ContexteMetier">Contexte applicatif</param>
        /// <param name="ListMvtMagasins">Liste des mouvements magasins nouvellement créés/modifiés</param>
        /// <param name="ListeCritmod"></param>
        /// <param name="CloneType"></param>
        private void CloneAnnule(ContexteMetier ContexteMetier, List<TClassTable> ListMvtMagasins, List<long> ListeCritmod, CloneType CloneType)
        {
            // Reversal instructions filled by _LectureMvtMagasinAnnulation, one Instructions set
            // per key. When the set is saved, the key's decimal text is its only argument string.
            Dictionary<long, Instructions> dicinstr = new Dictionary<long, Instructions>();

            TClassTables Tables = _MvtEnt.GetTables("mvtmagasin");

            // The revision profile stamped on the tables comes from the current user's profile
            // row. A No_Profil that does not parse as a number falls back to profile 16384.
            long noprofil = Convert.ToInt64(ContexteMetier.SQLReader(string.Format("SELECT no_rev_user FROM profil WHERE no_profil = {0}",
                 long.TryParse(ContexteMetier.UserParams.No_Profil, out long noprofiluser) ? noprofiluser : 16384)));

            foreach (TClassTable Table in Tables)
            {

                ContexteMetier.ProgressTraitment.CancelCheck();

                // The case depends on the table's state before this loop rewrites maj further
                // down. Creation only reads reversal instructions. AttenteValidation reads them
                // and also queues the table for a copy when GetAnnuleBon is true. None does
                // nothing here. Any other state is either queued for a copy, when GetAnnuleBon is
                // true, or reversed, but never both.
                switch ((OpMaj)Table["maj"])
                {
                    case OpMaj.Creation:
                        // recherche des quantité en commande du bon no_mvtmagasin, no_magasin/qt_cde
                        // et on retire ces quantité avec un type de mouvement Commande
                        _LectureMvtMagasinAnnulation(ContexteMetier, (long)Table["no_mvtmagasin"], (long)Table["no_magasin"], Table["no_magasinlien"], dicinstr, OpMaj.Creation);
                        break;

                    case OpMaj.AttenteValidation:
                        _LectureMvtMagasinAnnulation(ContexteMetier, (long)Table["no_mvtmagasin"], (long)Table["no_magasin"], Table["no_magasinlien"], dicinstr, OpMaj.AttenteValidation);
                        if (GetAnnuleBon())
                        {
                            ListMvtMagasins.Add(Table);
                        }
                        break;
                    case OpMaj.None:
                        break;
                    default:
                        if (GetAnnuleBon())
                        {
                            ListMvtMagasins.Add(Table);
                        }
                        else
                        {
                            _LectureMvtMagasinAnnulation(ContexteMetier, (long)Table["no_mvtmagasin"], (long)Table["no_magasin"], Table["no_magasinlien"], dicinstr, (OpMaj)Table["maj"]);
                        }
                        break;
                }

                // Every table, including those with maj None, is marked as a cancellation. Tags
                // and keytlr are cleared, print is set to 0, and the UTC time and profile record
                // the revision. ListMvtMagasins holds these same objects, so CloneMvt sees them
                // already marked.
                Table["annulation"] = true;
                Table["tag"] = "";
                Table["tagmeta"] = "";
                Table["maj"] = OpMaj.Modification;
                Table["keytlr"] = null;
                Table["heureutc"] = DateTime.UtcNow;
                Table["no_rev_profil"] = noprofil;
                Table["print"] = 0;
            }
            // The table changes go to BlockSauvegarde after every table is marked and before the
            // collected reversal instructions are saved.
            BlockSauvegarde();

            foreach (KeyValuePair<long, Instructions> kvpinst in dicinstr)
            {
                ContexteMetier.ProgressTraitment.CancelCheck();
                // Each key's instructions are saved through SauvegardeParBlock with 30. A cancel
                // request can stop the loop between keys.
                SauvegardeParBlock(30, kvpinst.Value, new string[] { kvpinst.Key.ToString() });
            }
        }
        /// <summary>
        /// Returns true only for the seven entity types listed, read from
        /// GetMvtEntTypeEntConfiguration; every other type yields false. A false result makes
        /// CloneAnnule reverse stock for the other states instead of queueing a copy, and makes
        /// CloneMvt skip Annule clones.
        /// </summary>
        private bool GetAnnuleBon()
        {
            bool bannule = false;
            switch (GetMvtEntTypeEntConfiguration())
            {
                case TypeRealMvt.ReceptionFournisseur:
                case TypeRealMvt.AjustementStock:
                case TypeRealMvt.CommandeFournisseur:
                case TypeRealMvt.EmissionStock:
                case TypeRealMvt.ReceptionStock:
                case TypeRealMvt.CommmandeClient:
                case TypeRealMvt.VenteClient:
                    bannule = true;
                    break;
            }
            return bannule;
        }

        /// <summary>
        /// Clone un mouvement pour le rembourser
        /// </summary>
        /// <param name="ContexteMetier">Contexte applicatif</param>
        /// <param name="ListMvtMagasins">Liste des mouvements magasins nouvellement créés/modifiés</param>
        /// <param name="CloneType"></param>
        /// <param name="No_Collection"></param>
        /// <param name="No_Magasin"></param>
        /// <param name="No_MagasinLien"></param>
        /// <param name="TypeUniversalMvt"></param>
        /// <param name="Coef_Pa"></param>
        private void CloneMvt(ContexteMetier ContexteMetier, List<TClassTable> ListMvtMagasins, List<long> ListeCritmod, CloneType CloneType, long No_Collection = 0, long No_Magasin = 0, long No_MagasinLien = 0, TypeUniversalMvt TypeUniversalMvt = TypeUniversalMvt.Aucun, decimal Coef_Pa = -1)
        {
            // An Annule clone is built only for entity types that GetAnnuleBon accepts. Otherwise
            // nothing is cloned and no link instructions are written.
            if (CloneType == CloneType.Annule && !GetAnnuleBon())
            {
                return;
            }
            // Link-row instructions grouped by a key of the form store or store-link. The key is
            // split again on '-' when it is saved at the end.
            Dictionary<string, Instructions> dicinstr = new Dictionary<string, Instructions>();
            // Numbers of the store movements already covered by a loaded clone. Every table of a
            // clone is recorded here, so a later entry of ListMvtMagasins with one of those
            // numbers is skipped.
            HashSet<long> hashmvtclone = new HashSet<long>();
            long No_MagasinParam = No_Magasin;
            long No_MagasinLienParam = No_MagasinLien;
            foreach (TClassTable Table in ListMvtMagasins)
            {
                No_Magasin = No_MagasinParam;
                No_MagasinLien = No_MagasinLienParam;
                // Emitting store movements are not cloned on their own. They come in through the
                // loaded clone of the matching movement, where no_mvtmagasinemetteur picks up
                // their number.
                if ((TypeRealMvt)Table["typeent"] != TypeRealMvt.EmissionStock)
                {
                    // no_mvtmagasin_ori and no_magasin_ori stay fixed for the link rows and the
                    // source transfer. no_magasin and no_magasinlien are later overwritten with
                    // the stores actually given to the clone.
                    long no_mvtmagasin_ori = (long)Table["no_mvtmagasin"];
                    long no_magasin_ori = (long)Table["no_magasin"];
                    long no_magasin = (long)Table["no_magasin"];
                    object no_magasinlien = Table["no_magasinlien"];
                    // si comportement reception stock, on a inversé le sens du mvt, donc on inverse les emetteur et recepteur
                    if ((TypeRealMvt)Table["typeent"] == TypeRealMvt.ReceptionStock)
                    {
                        // For a reception, the target store and target linked store are swapped.
                        // The swap changes the parameters themselves. They are reset to the
                        // caller's values at the start of each table of the loop.
                        long no_temp = No_Magasin;
                        No_Magasin = No_MagasinLien;
                        No_MagasinLien = no_temp;
                    }
                    // verifiaction la nécessité de clone, si pas clonage
                    if (!hashmvtclone.Contains(no_mvtmagasin_ori))
                    {
                        // After the loop below, typemaj holds the maj that the last clone table
                        // had before it was reset to Creation. For Annule it stays Creation and is
                        // not read.
                        OpMaj typemaj = OpMaj.Creation;
                        // chargement du meta clone
                        MetierMvt metiermvtclone = LoadFromMetierMvtMagasinSeulement(ContexteMetier, no_mvtmagasin_ori.ToString());
                        // Number of the emitting store movement in the clone, or 0 when the clone
                        // has none.
                        long no_mvtmagasinemetteur = 0;

                        // ré-inverse le sens de modification du sens des magasins si comportement reception stock
                        foreach (TClassTable Table_mvtmagasin in metiermvtclone._MvtEnt.GetTables("mvtmagasin"))
                        {
                            // The clone tables start with no validation date.
                            Table_mvtmagasin["datevalidation"] = null;
                            if ((TypeRealMvt)Table_mvtmagasin["typeent"] == TypeRealMvt.EmissionStock)
                            {
                                no_mvtmagasinemetteur = (long)Table_mvtmagasin["no_mvtmagasin"];
                            }
                            // modifsens flags a clone whose direction must be recomputed. With
                            // Aucun it is false. For EmissionRet, ReceptionRet and
                            // RetrocessionAvoir it is true unless the table is already
                            // RetrocessionAvoir. For any other requested type it is true only when
                            // the table is RetrocessionAvoir. Example: EmissionRet asked on an
                            // EmissionVteTra table gives true, and on a RetrocessionAvoir table
                            // gives false.
                            bool dtypevente = false;
                            switch (TypeUniversalMvt)
                            {
                                case TypeUniversalMvt.Aucun:
                                    break;
                                case TypeUniversalMvt.EmissionRet:
                                case TypeUniversalMvt.ReceptionRet:
                                case TypeUniversalMvt.RetrocessionAvoir:
                                    if ((TypeUniversalMvt)Table_mvtmagasin["soustype"] == TypeUniversalMvt.RetrocessionAvoir)
                                    {
                                        dtypevente = false;
                                    }
                                    else
                                    {
                                        dtypevente = true;
                                    }
                                    break;
                                default:
                                    if ((TypeUniversalMvt)Table_mvtmagasin["soustype"] == TypeUniversalMvt.RetrocessionAvoir)
                                    {
                                        dtypevente = true;
                                    }
                                    else
                                    {
                                        dtypevente = false;
                                    }
                                    break;
                            }
                            Table_mvtmagasin["modifsens"] = dtypevente;

                            // Annule clones keep their subtype here; the soustypeclone step below
                            // changes it for them.
                            if (TypeUniversalMvt != TypeUniversalMvt.Aucun && CloneType != CloneType.Annule)
                            {
                                metiermvtclone.SetMvtMagasinsSousType(Table_mvtmagasin.MagicNumber, TypeUniversalMvt);
                            }
                        }
                        // A value of -1 keeps the clone's price coefficient. Any other value is
                        // set and automatic coefficient calculation is turned off, except on
                        // Annule clones.
                        if (Coef_Pa != -1 && CloneType != CloneType.Annule)
                        {
                            metiermvtclone.SetMvtEntCoefPa(Coef_Pa);
                            metiermvtclone.SetAutoCoefficient(false);
                        }
                        long noprofil = Convert.ToInt64(ContexteMetier.SQLReader(string.Format("SELECT no_rev_user FROM profil WHERE no_profil = {0}",
                         long.TryParse(ContexteMetier.UserParams.No_Profil, out long noprofiluser) ? noprofiluser : 16384)));
                        // A second pass over the clone tables, after all subtypes are set, because
                        // _RetourSens below reads the new soustype.
                        foreach (TClassTable Table_mvtmagasin in metiermvtclone._MvtEnt.GetTables("mvtmagasin"))
                        {
                            switch (CloneType)
                            {
                                case CloneType.Annule:
                                    // A cancelling clone keeps its stores and becomes a
                                    // Modification, stamped with the current time and profile.
                                    Table_mvtmagasin["maj"] = OpMaj.Modification;
                                    Table_mvtmagasin["tag"] = "";
                                    Table_mvtmagasin["tagmeta"] = "";
                                    Table_mvtmagasin["heureutc"] = DateTime.UtcNow;
                                    Table_mvtmagasin["no_rev_profil"] = noprofil;
                                    break;
                                case CloneType.Brouillon:
                                    Table_mvtmagasin["tag"] = "";
                                    Table_mvtmagasin["tagmeta"] = "";
                                    // Brouillon differs from CollectionMagasin only in clearing
                                    // the tags first.
                                    goto case CloneType.CollectionMagasin;

                                case CloneType.CollectionMagasin:
                                case CloneType.BrouillonClone:
                                    // The previous maj is saved for the closing handler before the
                                    // clone table is marked as a creation.
                                    typemaj = (OpMaj)Table_mvtmagasin["maj"];
                                    Table_mvtmagasin["maj"] = OpMaj.Creation;
                                    if (No_Collection != 0)
                                    {
                                        Table_mvtmagasin["no_collection"] = No_Collection;
                                        metiermvtclone._MvtEnt["no_collection"] = No_Collection;

                                    }
                                    bool modifsens = (bool)Table_mvtmagasin["modifsens"];
                                    int sens = (int)Table_mvtmagasin["sens"];
                                    // si on remplace le magasin/magasin lien on retire l'enregistrement de la mémoire
                                    if (((No_Magasin != 0 || No_MagasinLien != 0)) || modifsens)
                                    {
                                        // A zero parameter is filled from the original values.
                                        // These fills also change the parameters, until the next
                                        // table of the outer loop resets them.
                                        if (No_MagasinLien == 0 && no_magasinlien != null)
                                        {
                                            No_MagasinLien = (long)no_magasinlien;
                                        }
                                        if (No_Magasin == 0)
                                        {
                                            No_Magasin = no_magasin;

                                        }
                                        // The entry under the old key is removed before any field
                                        // changes, because the key is built from the store, the
                                        // direction and the link. The table is registered again
                                        // under its new key at the end.
                                        string cle = _CleMag((long)Table_mvtmagasin["no_magasin"], sens, Table_mvtmagasin["no_magasinlien"]);
                                        if (metiermvtclone._DicMvtMagasin.ContainsKey(cle))
                                        {
                                            metiermvtclone._DicMvtMagasin.Remove(cle);
                                        }
                                        metiermvtclone._RemouveExist(Table_mvtmagasin);
                                        if (TypeUniversalMvt != TypeUniversalMvt.Aucun)
                                        {
                                            // When a type is requested, sens follows the new
                                            // subtype through _RetourSens. The key built just
                                            // after is replaced once the stores are set.
                                            Table_mvtmagasin["sens"] = (int)_RetourSens((TypeUniversalMvt)Table_mvtmagasin["soustype"]);

                                        }
                                        sens = (int)Table_mvtmagasin["sens"];
                                        cle = _CleMag((long)Table_mvtmagasin["no_magasin"], sens, Table_mvtmagasin["no_magasinlien"]);
                                        // On the emitting side the stores are placed crosswise:
                                        // the target store becomes the linked store. Otherwise
                                        // no_magasin and its local copy take the target, so the
                                        // transfer lookup further down uses the new store.
                                        // Example: target store 12 with link 40 gives an emitting
                                        // table with no_magasin 40 and no_magasinlien 12, and a
                                        // receiving table with 12 and 40.
                                        if (No_Magasin != 0)
                                        {
                                            if ((TypeRealMvt)Table_mvtmagasin["typeent"] == TypeRealMvt.EmissionStock)
                                            {
                                                Table_mvtmagasin["no_magasinlien"] = No_Magasin;
                                            }
                                            else if ((TypeRealMvt)Table_mvtmagasin["typeent"] == TypeRealMvt.ReceptionStock)
                                            {
                                                Table_mvtmagasin["no_magasin"] = No_Magasin;
                                                no_magasin = No_Magasin;
                                            }
                                            else
                                            {
                                                Table_mvtmagasin["no_magasin"] = No_Magasin;
                                                no_magasin = No_Magasin;
                                            }
                                        }
                                        // The linked store follows the same rule: it goes
                                        // crosswise on the emitting side and direct otherwise. The
                                        // local no_magasinlien is updated for the link key and the
                                        // transfer lookup.
                                        if (No_MagasinLien != 0)
                                        {
                                            if ((TypeRealMvt)Table_mvtmagasin["typeent"] == TypeRealMvt.EmissionStock)
                                            {
                                                Table_mvtmagasin["no_magasin"] = No_MagasinLien;
                                            }
                                            else if ((TypeRealMvt)Table_mvtmagasin["typeent"] == TypeRealMvt.ReceptionStock)
                                            {
                                                Table_mvtmagasin["no_magasinlien"] = No_MagasinLien;
                                                no_magasinlien = No_MagasinLien;
                                            }
                                            else
                                            {
                                                Table_mvtmagasin["no_magasinlien"] = No_MagasinLien;
                                                no_magasinlien = No_MagasinLien;
                                            }
                                        }
                                        // The key is rebuilt from the final stores and the sens
                                        // fixed above.
                                        cle = _CleMag((long)Table_mvtmagasin["no_magasin"], sens, Table_mvtmagasin["no_magasinlien"]);
                                        metiermvtclone._DicMvtMagasin.Add(cle, Table_mvtmagasin.MagicNumber);
                                        metiermvtclone._AddExist(Table_mvtmagasin);
                                    }
                                    break;
                            }
                            // Every clone table is recorded as done, whatever the CloneType, so
                            // the mirror movement's own turn in the outer loop is skipped.
                            hashmvtclone.Add((long)Table_mvtmagasin["no_mvtmagasin"]);
                            Table_mvtmagasin["annulation"] = false;
                            Table_mvtmagasin["keytlr"] = null;
                        }

                        metiermvtclone.CloneNew();



                        metiermvtclone._ForceSauveEntete = true;

                        // !!!le metier staffe a déjà créé la requete de mise à jour des infos en mvtmagasin sans les valeurs finale du mouvement
                        // !!! il faut donc mettre à jour ces infos pour que la requte de mise à jour des infos referant au mouvement soient éxact, il faut selon les cas ajouter les instructions de creation du mvtmagasin staffe dans le dictionnaire reprenant les instructions de clonage
                        metiermvtclone._DicMagasinExist.Clear();
                        metiermvtclone._DicMvtMagasin.Clear();

                        foreach (TClassTable Table_mvtmagasin in metiermvtclone._MvtEnt.GetTables("mvtmagasin"))
                        {



                            // One link row is written per clone table. The rows are grouped by the
                            // outer table's original store and the link store, which may have been
                            // replaced: store 12 with link 40 gives key 12-40, and a null link
                            // gives 12. The row references the new table by its MagicNumber. It
                            // points to the emitting movement for emission tables and to the outer
                            // movement otherwise.
                            string no = "";
                            if (no_magasinlien != null)
                            {
                                no = string.Format("{0}-{1}", no_magasin_ori, no_magasinlien);
                            }
                            else
                            {
                                no = string.Format("{0}", no_magasin_ori);
                            }
                            if (!dicinstr.ContainsKey(no))
                            {
                                dicinstr.Add(no, new Instructions());
                            }
                            if ((TypeRealMvt)Table_mvtmagasin["typeent"] == TypeRealMvt.EmissionStock && no_mvtmagasinemetteur != 0)
                            {
                                dicinstr[no].Add(new InstInsertLienMagic("mvtmagasinlien", new Field[]{
                                    new MagicField("no_mvtmagasinvers", "", Table_mvtmagasin.MagicNumber), new Field("no_mvtmagasinref", no_mvtmagasinemetteur)
                                }));
                            }
                            else
                            {
                                dicinstr[no].Add(new InstInsertLienMagic("mvtmagasinlien", new Field[]{
                                    new MagicField("no_mvtmagasinvers", "", Table_mvtmagasin.MagicNumber), new Field("no_mvtmagasinref", (long)no_mvtmagasin_ori)
                                }));
                            }
                            //update des infos du mouvement avec les bonnes valeurs au lieu de celles calculées par le programme
                            metiermvtclone.CalculDicMagasinEnt(Table_mvtmagasin);
                        }
                        // The clone saves in its own transaction, opened after all field changes
                        // and committed or rolled back at the end of this block.
                        ContextTransaction subcontexte = metiermvtclone.BeginTransation(ContexteMetier, true);
                        // mis en place de la reception de l'evenement pour la cloture
                        if (CloneType == CloneType.CollectionMagasin)
                        {
                            // For collection copies, the clone is validated when the closing event
                            // fires, unless its prior maj was Creation. Each outer table's handler
                            // captures its own typemaj and metiermvtclone.
                            subcontexte.InterContexteTransaction.EvCloture += (object sender, ContexteMetier.ContextEventCommitArgs e) =>
                            {
                                if (typemaj != OpMaj.Creation)
                                {
                                    metiermvtclone.SetValideMvt(ContexteMetier, null, true);
                                }
                            };
                        }




                        // A cancelling clone keeps its subtype in soustypeclone, gets soustype
                        // ORed with 65535 and is flagged as a cancellation. The draft and
                        // collection branches read soustypeclone in preference to soustype when it
                        // is set.
                        if (CloneType == CloneType.Annule)
                        {
                            foreach (TClassTable tclassmvtmagasin in metiermvtclone._MvtEnt.GetTables("mvtmagasin"))
                            {
                                tclassmvtmagasin["soustypeclone"] = tclassmvtmagasin["soustype"];
                                tclassmvtmagasin["soustype"] = ((int)tclassmvtmagasin["soustype"] | 65535);
                                tclassmvtmagasin["annulation"] = true;
                            }
                        }
                        try
                        {
                            metiermvtclone.BlockSauvegarde();

                            // Models are processed in the order SetCloneMvt collected them. Each
                            // one is loaded on both objects before its transfers and details are
                            // read, and every clone type except drafts gets FixePc and FixePv
                            // prices.
                            foreach (long no_critmod in ListeCritmod)
                            {
                                LoadCritMod(ContexteMetier, no_critmod);
                                metiermvtclone.LoadCritMod(ContexteMetier, no_critmod);
                                if (CloneType != CloneType.Brouillon && CloneType != CloneType.BrouillonClone)
                                {
                                    metiermvtclone._SaisiePrix = SaisiePrix.FixePc | SaisiePrix.FixePv;
                                }
                                MvtTransfert MvtTransfert, MvtTransfertClone;
                                // For a reception, the original transfer is read with the linked
                                // store first, matching the swap of the parameters. The clone uses
                                // the final local stores, with a null link counted as 0.
                                if ((TypeRealMvt)Table["typeent"] == TypeRealMvt.ReceptionStock)
                                {
                                    MvtTransfert = GetTransfert((long)Table["no_magasinlien"], no_magasin_ori, no_critmod, MvtTransfert.TypeLigneAffiche.Demande);
                                    MvtTransfertClone = metiermvtclone.GetTransfert((long)no_magasinlien, no_magasin, no_critmod, MvtTransfert.TypeLigneAffiche.Demande);
                                }
                                else
                                {
                                    MvtTransfert = GetTransfert(no_magasin_ori, (Table["no_magasinlien"] == null ? 0 : (long)Table["no_magasinlien"]), no_critmod, MvtTransfert.TypeLigneAffiche.Demande);
                                    MvtTransfertClone = metiermvtclone.GetTransfert(no_magasin, (no_magasinlien == null ? 0 : (long)no_magasinlien), no_critmod, MvtTransfert.TypeLigneAffiche.Demande);
                                }
                                // Sizes run from 1 to NombreMaxTaille. Only sizes that the
                                // original transfer reports as existing are copied, so a size
                                // missing there is left untouched on the clone.
                                for (int i = 1; i <= _ParamsValues.LocalComportement.NombreMaxTaille; i++)
                                {
                                    bool TailleExists = false;
                                    int QTableMysql = MvtTransfert.GetQuantite(i, MvtTransfert.TypeLigneAffiche.Demande, ref TailleExists);
                                    if (TailleExists)
                                    {
                                        MvtTransfertClone.SetQuantite(ContexteMetier, i, QTableMysql, false);
                                    }
                                }

                                // The original side is limited to this outer table and its mirror,
                                // while the clone is read whole. Rows pair up by their
                                // model-size-direction key, and a row without a partner is
                                // ignored.
                                Dictionary<string, TClassTable> DicTCalendar = GetAllDetail(Table);
                                Dictionary<string, TClassTable> DicTCalendarClone = metiermvtclone.GetAllDetail();
                                foreach (KeyValuePair<string, TClassTable> kvp in DicTCalendar)
                                {
                                    if (DicTCalendarClone.ContainsKey(kvp.Key))
                                    {
                                        // The manuel flags are copied first, and the branches
                                        // below then adjust them.
                                        DicTCalendarClone[kvp.Key]["manuel"] = (int)DicTCalendar[kvp.Key]["manuel"];
                                        switch (CloneType)
                                        {
                                            case CloneType.Annule:
                                                // Every writable field whose name does not contain
                                                // no_ is copied, so the identifiers stay the clone's
                                                // own.
                                                foreach (string nomchamp in kvp.Value.Comportement.GetListChampRW())
                                                {
                                                    if (nomchamp.IndexOf("no_") < 0)
                                                    {
                                                        DicTCalendarClone[kvp.Key][nomchamp] = kvp.Value[nomchamp];
                                                    }
                                                }
                                                // The quantity is negated to cancel the original. A
                                                // clone row whose qt_mvt is 5 after the copy ends
                                                // with qt_mvt, qt_cde and qt_mvtcde of -5, qt_a of 0
                                                // and manuel 3.
                                                int qt_mvt = -(int)DicTCalendarClone[kvp.Key]["qt_mvt"];
                                                DicTCalendarClone[kvp.Key]["manuel"] = 3;
                                                DicTCalendarClone[kvp.Key]["qt_mvtcde"] = qt_mvt;
                                                DicTCalendarClone[kvp.Key]["qt_a"] = 0;
                                                DicTCalendarClone[kvp.Key]["qt_cde"] = qt_mvt;
                                                DicTCalendarClone[kvp.Key]["qt_mvt"] = qt_mvt;
                                                break;
                                            case CloneType.Brouillon:
                                            case CloneType.BrouillonClone:
                                                // When bit 1 of manuel is set, the subtype of the
                                                // owning store movement decides what is kept, with
                                                // soustypeclone used in preference to soustype. The
                                                // purchase receipt types keep paht and the listed
                                                // sales types keep pvht. Any other type clears bit 1
                                                // with XOR on the set bit, so manuel 3 becomes 2.
                                                if (((int)DicTCalendarClone[kvp.Key]["manuel"] & 1) == 1)
                                                {
                                                    TypeUniversalMvt typeUniversalMvt = (TypeUniversalMvt)DicTCalendarClone[kvp.Key].Parent.Parent["soustype"];
                                                    if (DicTCalendarClone[kvp.Key].Parent.Parent["soustypeclone"] != null)
                                                    {
                                                        typeUniversalMvt = (TypeUniversalMvt)DicTCalendarClone[kvp.Key].Parent.Parent["soustypeclone"];
                                                    }
                                                    switch (typeUniversalMvt)
                                                    {
                                                        case TypeUniversalMvt.ReceptionAchTra:
                                                        case TypeUniversalMvt.ReceptionAchCdeTra:
                                                            DicTCalendarClone[kvp.Key]["paht"] = DicTCalendar[kvp.Key]["paht"];
                                                            break;
                                                        case TypeUniversalMvt.PrepaVteCdeTra:
                                                        case TypeUniversalMvt.EmissionVteTra:
                                                        case TypeUniversalMvt.EmissionVteCdeTra:
                                                            DicTCalendarClone[kvp.Key]["pvht"] = DicTCalendar[kvp.Key]["pvht"];
                                                            break;
                                                        default:
                                                            DicTCalendarClone[kvp.Key]["manuel"] = ((int)DicTCalendarClone[kvp.Key]["manuel"] ^ 1);
                                                            break;
                                                    }
                                                }
                                                // With bit 2 set, pvttc is copied from the original
                                                // row.
                                                if (((int)DicTCalendarClone[kvp.Key]["manuel"] & 2) == 2)
                                                {
                                                    DicTCalendarClone[kvp.Key]["pvttc"] = DicTCalendar[kvp.Key]["pvttc"];
                                                }
                                                // Draft copies carry prices but no quantities.
                                                // qt_mvt, qt_a and qt_mvtcde are zeroed, and qt_cde
                                                // is not touched here.
                                                DicTCalendarClone[kvp.Key]["qt_mvt"] = 0;
                                                DicTCalendarClone[kvp.Key]["qt_a"] = 0;
                                                DicTCalendarClone[kvp.Key]["qt_mvtcde"] = 0;
                                                break;
                                            // Collection copies follow exactly the same price and
                                            // quantity rules as drafts.
                                            case CloneType.CollectionMagasin:
                                                if (((int)DicTCalendarClone[kvp.Key]["manuel"] & 1) == 1)
                                                {
                                                    TypeUniversalMvt typeUniversalMvt = (TypeUniversalMvt)DicTCalendarClone[kvp.Key].Parent.Parent["soustype"];
                                                    if (DicTCalendarClone[kvp.Key].Parent.Parent["soustypeclone"] != null)
                                                    {
                                                        typeUniversalMvt = (TypeUniversalMvt)DicTCalendarClone[kvp.Key].Parent.Parent["soustypeclone"];
                                                    }
                                                    switch (typeUniversalMvt)
                                                    {
                                                        case TypeUniversalMvt.ReceptionAchTra:
                                                        case TypeUniversalMvt.ReceptionAchCdeTra:
                                                            DicTCalendarClone[kvp.Key]["paht"] = DicTCalendar[kvp.Key]["paht"];
                                                            break;
                                                        case TypeUniversalMvt.PrepaVteCdeTra:
                                                        case TypeUniversalMvt.EmissionVteTra:
                                                        case TypeUniversalMvt.EmissionVteCdeTra:
                                                            DicTCalendarClone[kvp.Key]["pvht"] = DicTCalendar[kvp.Key]["pvht"];
                                                            break;
                                                        default:
                                                            DicTCalendarClone[kvp.Key]["manuel"] = ((int)DicTCalendarClone[kvp.Key]["manuel"] ^ 1);
                                                            break;
                                                    }
                                                }
                                                if (((int)DicTCalendarClone[kvp.Key]["manuel"] & 2) == 2)
                                                {
                                                    DicTCalendarClone[kvp.Key]["pvttc"] = DicTCalendar[kvp.Key]["pvttc"];
                                                }
                                                DicTCalendarClone[kvp.Key]["qt_mvt"] = 0;
                                                DicTCalendarClone[kvp.Key]["qt_a"] = 0;
                                                DicTCalendarClone[kvp.Key]["qt_mvtcde"] = 0;
                                                break;
                                        }
                                    }
                                }
                                // placement des infos dans les tclasstable de la hierarchie
                                foreach (TClassTable tclassmvtmagasin in metiermvtclone._MvtEnt.GetTables("mvtmagasin"))
                                {
                                    // registre au profil
                                    foreach (TClassTable tclasslig in tclassmvtmagasin.GetTables("mvtlig"))
                                    {
                                        // Every line of every clone store movement, not only the
                                        // current model's lines, is stamped with the current UTC
                                        // time and profile.
                                        tclasslig["heureutc"] = DateTime.UtcNow;
                                        tclasslig["no_rev_profil"] = noprofil;
                                    }
                                }
                                // The clone's changes go to its BlockSauvegarde once per model,
                                // after that model's quantities and details are set.
                                metiermvtclone.BlockSauvegarde();
                                if (CloneType == CloneType.Annule)
                                {
                                    foreach (TClassTable curmod in _ModeleEnCours.GetTables("critmod"))
                                    {
                                    // Uniquement pour le modele selectionné
                                    if (((long)curmod["no_critmod"] == no_critmod))
                                        {

                                        TClassTables Tarticles = curmod.GetTables("article");
                                            break;
                                        }
                                    }
                                    foreach (KeyValuePair<string, TClassTable> kvp in DicTCalendar)
                                    {
                                        if (DicTCalendarClone.ContainsKey(kvp.Key) && (int)DicTCalendarClone[kvp.Key]["qt_mvt"] != 0)
                                        {
                                            switch ((TypeRealMvt)DicTCalendarClone[kvp.Key].Parent.Parent["typeent"])
                                            {
                                                case TypeRealMvt.EmissionStock:
                                                case TypeRealMvt.ReceptionStock:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            metiermvtclone.Commit();
                        }
                        catch (TemplateObjet.CancelException)
                        {
                            // A cancel request rolls back only this clone and is not rethrown, so
                            // the loop goes on. Other errors roll it back and propagate to
                            // SetCloneMvt, which rolls back its own transaction.
                            metiermvtclone.RollBack();
                        }
                        catch
                        {
                            metiermvtclone.RollBack();
                            throw;
                        }
                    }
                }
            }
            // Link rows are written only after every clone has been committed or rolled back. The
            // key's parts, one or two store numbers as text, are passed to SauvegardeParBlock.
            foreach (KeyValuePair<string, Instructions> kvpinst in dicinstr)
            {
                ContexteMetier.ProgressTraitment.CancelCheck();
                SauvegardeParBlock(30, kvpinst.Value, kvpinst.Key.Split('-'));
            }
        }

        /// <summary>
        /// Retourne toutes les lignes de détail du mouvement, indexées par modèle, taille et sens
        /// </summary>
        private Dictionary<string, TClassTable> GetAllDetail(TClassTable MvtMagasin = null)
        {
            // The key is model-size-direction: model 812, size 3 and sens -1 give 812-3--1. Two
            // detail rows with the same key make Add throw. Rows without no_article are left out.
            Dictionary<string, TClassTable> dicdetail = new Dictionary<string, TClassTable>();
            TClassTables critmods = _ModeleEnCours.GetTables("critmod");
            foreach (TClassTable tclassmvtmagasin in _MvtEnt.GetTables("mvtmagasin"))
            {
                // Given a store movement, only it and its mirror (the two stores swapped, the
                // opposite direction) are read, as LoadFromMetierMvtMagasinSeulement loads a clone.
                if (MvtMagasin != null && tclassmvtmagasin != MvtMagasin && !(Equals(tclassmvtmagasin["no_magasin"], MvtMagasin["no_magasinlien"]) && Equals(tclassmvtmagasin["no_magasinlien"], MvtMagasin["no_magasin"]) && (int)tclassmvtmagasin["sens"] == -(int)MvtMagasin["sens"]))
                    continue;
                foreach (TClassTable tclasslig in tclassmvtmagasin.GetTables("mvtlig"))
                {
                    // The model is found in _ModeleEnCours, and the detail's article is looked up
                    // among that model's articles.
                    TClassTable critmod = critmods.GetNo((long)tclasslig["no_critmod"]);
                    TClassTables articles = critmod.GetTables("article");
                    foreach (TClassTable tclassdet in tclasslig.GetTables("mvtdet"))
                    {
                        if (tclassdet["no_article"] != null)
                        {
                            TClassTable article = articles.GetNo((long)tclassdet["no_article"]);
                            dicdetail.Add(string.Format("{0}-{1}-{2}", (long)article["no_critmod"], (long)article["no_libtaille"], tclassmvtmagasin["sens"]), tclassdet);
                        }
                    }
                }
            }
            return dicdetail;
        }
        #endregion
    }
}
