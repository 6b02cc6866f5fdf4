/*
 * Imports transfer lines into stock movements. Lines are sorted and grouped by an import key, and
 * each group is fed into one movement. That movement is either reopened by its transfer tag or
 * created, and creation can be tied to orders found in entcde by an order tag. Each movement opens
 * a transaction when it is registered in the caller's dictionary, receives quantities and prices
 * per size, and is prepared for saving when its group ends. After all lines, every movement in the
 * dictionary is committed, or all are rolled back on cancellation or error. Two further entry
 * points forward to ImportationTransfertAJourX with fixed flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using norteRo.Metier.Mouvement;

using logger;

using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using RepClient;


using TemplateObjet;

using Replication = RepGestionBase.Replication;

using LoadResources;

using static norteRo.Metier.Mouvement.MetierMvt;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        #region Transfert

        #region Importation à partir d'un document

        /// <summary>
        /// Lines sharing a CalculCleUniciteCritereImport key are fed, in sorted order, into one
        /// open movement, while CalculCleUniciteImport picks which entry of DicMetierMvt receives a
        /// line. DicMetierMvt is filled in place, so the caller sees every movement created or
        /// reopened. With ClotureAuto, closing a transaction validates all movements present at
        /// that time and passes them to EcritureJournalNegatif.
        /// </summary>
        public static void ImportationTransfertModif(ContexteMetier ContexteMetier, Dictionary<string, LigneTra> DicLignes, Dictionary<string, MetierMvt> DicMetierMvt, string Libelle, decimal Coef_Pa, TypeUniversalMvt TypeUniversalMvt = TypeUniversalMvt.Aucun, PolitiqueDeSaisie PolitiqueDeSaisie = PolitiqueDeSaisie.Aucune, Replication.Instructions ListInsPlus = null, ULog ULog = null, bool ClotureAuto = true, bool AutoCoef = false, string Tag = default)
        {
            // An explicit log wins; otherwise the context's own log receives the error check and
            // journal output.
            ULog ulog = ULog ?? ContexteMetier.Logs;

            // The progress display is rebuilt with two steps, pre-calculation then database
            // saving, and then switches to step 0 with the input line count, which includes lines
            // later skipped for having no sizes.
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(
                    LoadPack.Translate("Pré-calcul du bon"),
                    LoadPack.Translate("Préparation de la validation du bon"),
                    true
                )
            );
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));
            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, DicLignes.Count);

            // Maps each order tag to the order numbers read for it; it is filled once per distinct
            // tag, so repeated tags cost no extra query.
            Dictionary<string, List<long>> hTagCde = new Dictionary<string, List<long>>();
            // Maps each order tag to the store number of the first row returned; a tag with no
            // matching order has an empty list above and no entry here.
            Dictionary<string, long> hTagMAgasin = new Dictionary<string, long>();
            List<MetierMvt.LigneTra> Lignes = new List<MetierMvt.LigneTra>();
            Lignes.AddRange(DicLignes.Values);
            // Sorting makes lines of the same key adjacent, which the grouping below relies on.
            // For example, keys B, A, B become A, B, B, so the A movement is finalized once, when
            // the first B line arrives, and both B lines go to one movement.
            Lignes.Sort(new Comparison<MetierMvt.LigneTra>(delegate (MetierMvt.LigneTra x, MetierMvt.LigneTra y) { return CalculCleUniciteCritereImport(x).CompareTo(CalculCleUniciteCritereImport(y)); }));
            try
            {
                // idem holds the key of the group being filled, metierMvt holds its movement, and
                // aavance records whether that movement has received quantities and still needs
                // finalizing.
                string idem = null;
                MetierMvt metierMvt = null;
                bool aavance = false;

                foreach (MetierMvt.LigneTra Ligne in Lignes)
                {
                    // Lets a user cancellation surface as CancelException, which the outer catch
                    // handles by rolling everything back.
                    ContexteMetier.ProgressTraitment.CancelCheck();

                    // A line with no sizes carries no quantity, so it is skipped before it can
                    // open a group or create a movement.
                    if (Ligne.Tailles.Count == 0)
                        continue;

                    // un nouveau mouvement est à démarrer, on sauvegarde l'ancien si il y a modif
                    if (aavance && idem != CalculCleUniciteCritereImport(Ligne))
                    {
                        // Closes the previous group: the header save is forced, the pre-save hook
                        // runs and the movement is blocked. aavance is reset so that the next
                        // group loads its criterion again.
                        metierMvt._ForceSauveEntete = true;
                        metierMvt.OnAvantSauvegarde(ContexteMetier);
                        metierMvt.BlockSauvegarde();

                        aavance = false;
                        idem = CalculCleUniciteCritereImport(Ligne);
                    }
                    // Set on every line, so the first line of the run, and lines after a group
                    // that got no quantities, also record their key.
                    idem = CalculCleUniciteCritereImport(Ligne);

                    // on récupère les bons de commande saisis
                    if (Ligne.TagCde != "")
                    {
                        if (!hTagCde.ContainsKey(Ligne.TagCde))
                        {
                            hTagCde.Add(Ligne.TagCde, new List<long>());

                            // Single quotes in the tag are doubled so the value stays inside the
                            // SQL string literal. Each returned row adds its order number, and
                            // only the first row's store is kept.
                            ContexteMetier.SQLReader(string.Format("SELECT no_entcde, no_magasin FROM entcde WHERE tag = '{0}'", Ligne.TagCde.Replace("'", "''")),
                                delegate (SQLReaderResult data)
                                {
                                    hTagCde[Ligne.TagCde].Add(data.DataReader.GetInt64(0));
                                    if (!hTagMAgasin.ContainsKey(Ligne.TagCde))
                                    {
                                        hTagMAgasin.Add(Ligne.TagCde, data.DataReader.GetInt64(1));
                                    }
                                });
                        }
                    }

                    // On charge le mouvement en modif, si elle existe. sinon, on cré un nouveau mouvement
                    string Cle = CalculCleUniciteImport(Ligne);

                    // A line with a transfer tag whose key is not yet in the dictionary first
                    // tries to reopen the existing movement carrying that tag.
                    if (Ligne.TagTra != "" && !DicMetierMvt.ContainsKey(Cle))
                    {
                        metierMvt = LoadFromMetierMvtTagFull(ContexteMetier, Ligne.TagTra);

                        // Only an already stored movement is reused; a null result, or one still
                        // in creation, falls through to the creation branch below, which builds a
                        // fresh movement.
                        if (metierMvt != null && !metierMvt.IsCreation())
                        {
                            DicMetierMvt.Add(Cle, metierMvt);
                            // The handler reads DicMetierMvt when the closure event fires, not
                            // when it is registered, so it validates every movement present at
                            // that moment, including ones added after this line.
                            metierMvt.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture += (sender, e) =>
                            {
                                // On valide directement la facture
                                if (ClotureAuto)
                                {
                                    // The movements are copied into a new dictionary keyed by
                                    // position ("0", "1", "2" and so on), and that copy is what
                                    // EcritureJournalNegatif receives.
                                    int i = 0;
                                    Dictionary<string, MetierMvt> a = new Dictionary<string, MetierMvt>();
                                    foreach (MetierMvt metierMvt2 in DicMetierMvt.Values)
                                    {
                                        metierMvt2.SetValideMvt(ContexteMetier);
                                        a.Add(i.ToString(), metierMvt2);
                                        i++;
                                    }
                                    EcritureJournalNegatif(ContexteMetier, true, a, ulog);
                                }
                            };
                        }
                    }

                    if (!DicMetierMvt.ContainsKey(Cle))
                    {
                        // Order-linked creation needs at least one order found for the tag. An
                        // empty or unmatched tag falls back to a plain movement of the requested type.
                        if (Ligne.TagCde != "" && hTagMAgasin.ContainsKey(Ligne.TagCde))
                        {
                            // Creation du mouvement Universel
                            switch (TypeUniversalMvt == 0 ? Ligne.TypeUniversalMvt : TypeUniversalMvt)
                            {
                                case TypeUniversalMvt.EmissionTra:
                                case TypeUniversalMvt.EmissionVteTra:
                                case TypeUniversalMvt.ReceptionTra:
                                case TypeUniversalMvt.ReceptionAchTra:
                                    // Transfer emission and reception types become an order-linked
                                    // emission movement. The orders found for the tag are
                                    // attached, and the store from the first returned row becomes
                                    // the receiving store.
                                    metierMvt = CreateMvt(ContexteMetier, TypeUniversalMvt.EmissionVteCdeTra);
                                    metierMvt.AddBonCde(ContexteMetier, hTagCde[Ligne.TagCde].ToArray());
                                    // The store dictionary has an entry here, because the tag
                                    // query returned at least one row.
                                    metierMvt.SetMagasinReception(hTagMAgasin[Ligne.TagCde]);
                                    break;
                                // Internal order and preparation types become an order-linked
                                // preparation movement, with the same orders and receiving store.
                                case TypeUniversalMvt.CommandInterne:
                                case TypeUniversalMvt.PrepaTra:
                                case TypeUniversalMvt.CommandInterneVte:
                                case TypeUniversalMvt.PrepaTraVte:
                                    metierMvt = CreateMvt(ContexteMetier, TypeUniversalMvt.PrepaVteCdeTra);
                                    metierMvt.AddBonCde(ContexteMetier, hTagCde[Ligne.TagCde].ToArray());
                                    metierMvt.SetMagasinReception(hTagMAgasin[Ligne.TagCde]);
                                    break;
                                // Any other type ignores the found orders and creates a movement
                                // of the requested type: the argument when it is non-zero, else
                                // the line's own type, as in the plain branch below.
                                default:
                                    metierMvt = CreateMvt(ContexteMetier, TypeUniversalMvt == 0 ? Ligne.TypeUniversalMvt : TypeUniversalMvt);
                                    break;
                            }
                        }
                        else
                            metierMvt = CreateMvt(ContexteMetier, TypeUniversalMvt == 0 ? Ligne.TypeUniversalMvt : TypeUniversalMvt);

                        // All stores are cleared, then only the line's emitting store is selected,
                        // so the line must carry an emitting store.
                        metierMvt.SetAllMagasins(false);
                        metierMvt.SetMagasins(Ligne.No_MagasinE.Value, true);

                        // On rajoute les magasins de réception
                        switch (metierMvt.GetMvtEntTypeEntConfiguration())
                        {
                            // Internal order and stock emission or reception configurations also
                            // select the receiving store and take the line's sales member and
                            // internet sale type. A client sale takes the line's member instead,
                            // and other configurations add nothing.
                            case TypeRealMvt.CommandeInterne:
                            case TypeRealMvt.EmissionStock:
                            case TypeRealMvt.ReceptionStock:
                                metierMvt.SetMagasins(Ligne.No_MagasinR.Value, true);
                                metierMvt.SetMvtEntNoMembreVte(Ligne.No_MembreVte);
                                metierMvt.SetMvtMagasinsTypeVenteInternet(Ligne.TypeVenteInternet);
                                break;
                            case TypeRealMvt.VenteClient:
                                metierMvt.SetMvtEntNoMembre(Ligne.No_Membre.Value);
                                break;
                        }

                        // Header values come from the arguments or from the group's first line
                        // only, since later lines with the same key reuse the movement without
                        // setting them again.
                        metierMvt.SetMvtEntCoefPa(Coef_Pa);

                        metierMvt.SetMvtEntDateValeur(Ligne.DateTra);
                        metierMvt.SetMvtEntNoCollection(Ligne.No_Collection.Value);
                        metierMvt.SetMvtEntLibelle(Libelle);
                        // Tag is compared with null, the default of a string, so an empty string
                        // is still applied.
                        if (Tag != default)
                        {
                            metierMvt.SetMvtAllTag(Tag);
                        }
                        if (PolitiqueDeSaisie != PolitiqueDeSaisie.Aucune)
                        {
                            metierMvt.SetMvtEntPolitiqueDeSaisie(PolitiqueDeSaisie);
                        }
                        // A value of -1 on the line means no cession price policy was given, and
                        // the movement's setting is left as it is; the same holds for the shop
                        // price policy below.
                        if (Ligne.PolitiquePrixCession != -1)
                        {
                            metierMvt.SetMvtEntPolitiquePrixCession((PolitiquePrixCession)Ligne.PolitiquePrixCession, ContexteMetier);
                        }
                        if (Ligne.PolitiquePrixBoutique != -1)
                        {
                            metierMvt.SetMvtEntPolitiquePrixBoutique((PolitiquePrixBoutique)Ligne.PolitiquePrixBoutique);
                        }
                        // Construction recto
                        metierMvt.AddEnteteTransfert(Ligne.No_MagasinE.Value, Ligne.No_MagasinR, out Replication.MagicNumber rectoE, out Replication.MagicNumber rectoR);
                        // AddEnteteTransfert returns the emitting header and, when one is built,
                        // the receiving header. Both get the line's transfer and sale tags, and a
                        // null receiving header is skipped.
                        metierMvt.SetMvtMagasinsTag(rectoE, Ligne.TagTra);
                        metierMvt.SetMvtMagasinsTagVte(rectoE, Ligne.TagVteTra);
                        if (rectoR != null)
                        {
                            metierMvt.SetMvtMagasinsTag(rectoR, Ligne.TagTra);
                            metierMvt.SetMvtMagasinsTagVte(rectoR, Ligne.TagVteTra);
                        }

                        // Controle des erreurs du mouvement
                        if (ControlMetier(metierMvt, ulog, DicMetierMvt, ContexteMetier)) return;
                        // Reached only when ControlMetier reports no blocking error; on an error
                        // the method returns at once, before this movement is registered or
                        // committed.
                        metierMvt.SetAutoCoefficient(AutoCoef);
                        // Registering the movement under its key routes every later line with the
                        // same key to the update branch.
                        DicMetierMvt.Add(Cle, metierMvt);
                        // This is the same closure handler as for a reopened movement, attached
                        // here once the new movement has passed the error check.
                        metierMvt.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture += (sender, e) =>
                        {
                            // On valide directement la facture
                            if (ClotureAuto)
                            {
                                int i = 0;
                                Dictionary<string, MetierMvt> a = new Dictionary<string, MetierMvt>();
                                foreach (MetierMvt metierMvt2 in DicMetierMvt.Values)
                                {
                                    metierMvt2.SetValideMvt(ContexteMetier);
                                    a.Add(i.ToString(), metierMvt2);
                                    i++;
                                }
                                EcritureJournalNegatif(ContexteMetier, true, a, ulog);
                            }
                        };
                    }
                    else
                    {
                        // An existing movement gains another transfer header for this line's store
                        // pair, tagged the same way, and then SetCoefMvtMagasin runs on it.
                        metierMvt = DicMetierMvt[Cle];
                        metierMvt.AddEnteteTransfert(Ligne.No_MagasinE.Value, Ligne.No_MagasinR, out Replication.MagicNumber rectoE, out Replication.MagicNumber rectoR);
                        metierMvt.SetMvtMagasinsTag(rectoE, Ligne.TagTra);
                        metierMvt.SetMvtMagasinsTagVte(rectoE, Ligne.TagVteTra);
                        if (rectoR != null)
                        {
                            metierMvt.SetMvtMagasinsTag(rectoR, Ligne.TagTra);
                            metierMvt.SetMvtMagasinsTagVte(rectoR, Ligne.TagVteTra);
                        }
                        metierMvt.SetCoefMvtMagasin();
                    }

                    // Ajout des tags du lien inter
                    if (Ligne.LienLigneTra != null && Ligne.LienLigneTra.No_MvtMagasinsLien.Count == 0)
                        Ligne.LienLigneTra.No_MvtMagasinsLien.AddRange(metierMvt.GetMvtMagasinsMagicField());

                    // The block above fills a linked line's list with this movement's identifiers
                    // only while that list is empty, so it is filled once; here the current line's
                    // own links are attached.
                    metierMvt.AddLien(Ligne.No_MvtMagasinsLien);

                    // Si c'est une premiere ouverture, on charge le critere mod
                    if (!aavance)
                        metierMvt.LoadCritMod(ContexteMetier, Ligne.No_CritMod.Value);

                    // The criterion is loaded only on the first line of a group. Then the transfer
                    // line for this store pair and criterion is fetched in its requested display.
                    MetierMvt.MvtTransfert mvtTRA = metierMvt.GetTransfert(Ligne.No_MagasinE.Value, Ligne.No_MagasinR, Ligne.No_CritMod.Value, MetierMvt.MvtTransfert.TypeLigneAffiche.Demande);

                    // A null transfer line leaves the sizes unset and aavance unchanged, so a
                    // group whose lines all miss is never finalized.
                    if (mvtTRA != null)
                    {
                        foreach (MetierMvt.LigneTra.CTailles Taille in Ligne.Tailles.Values)
                        {
                            // Each size sets its quantity, then its TTC and HT sale prices with
                            // the manual flag, addressed by the size order.
                            mvtTRA.SetQuantite(ContexteMetier, Taille.Ordre, Taille.Qte);
                            mvtTRA.SetPV(ContexteMetier, Taille.Manuel, Taille.Ordre, Taille.PvVgTTC, Taille.PvVgHT);
                        }
                        // Marks the group as holding data, so it is finalized at the next key
                        // change or after the loop.
                        aavance = true;
                    }
                }

                // Finalizes the last group, which no key change inside the loop could close.
                if (aavance)
                {
                    metierMvt._ForceSauveEntete = true;
                    metierMvt.OnAvantSauvegarde(ContexteMetier);
                    metierMvt.BlockSauvegarde();
                }

                try
                {
                    // Extra replication instructions are saved through block saving of the first
                    // movement only, since the loop breaks after one entry. That movement's
                    // JobTypes is restored afterwards, whether the save succeeds or throws.
                    if (ListInsPlus != null)
                    {
                        foreach (KeyValuePair<string, MetierMvt> entry in DicMetierMvt)
                        {
                            var JobTypes = entry.Value.JobTypes;
                            try
                            {
                                entry.Value.SauvegardeParBlock(30, ListInsPlus, new string[0]);
                                break;
                            }
                            finally
                            {
                                entry.Value.JobTypes = JobTypes;
                            }
                        }
                    }
                    // Commits happen only after every line is processed, so a failure in any
                    // earlier step leaves all movements uncommitted.
                    foreach (KeyValuePair<string, MetierMvt> entry in DicMetierMvt)
                    {
                        entry.Value.Commit();
                    }
                }
                catch (CancelException)
                {
                    // A cancellation during saving or commit rolls back every movement and is not
                    // rethrown, so the caller returns normally.
                    foreach (MetierMvt metierMvt4 in DicMetierMvt.Values)
                    {
                        metierMvt4.RollBack();
                    }
                }
                catch
                {
                    // Any other failure rolls back every movement, then rethrows the original
                    // exception.
                    foreach (MetierMvt metierMvt5 in DicMetierMvt.Values)
                    {
                        metierMvt5.RollBack();
                    }
                    throw;
                }
            }
            catch (CancelException)
            {
                // Fonction annulée par l'utilisateur
                foreach (MetierMvt metierMvt2 in DicMetierMvt.Values)
                {
                    // Cancellation during line processing ends the same way: every movement in the
                    // dictionary, including entries the caller put there beforehand, is rolled
                    // back, and the method returns normally.
                    metierMvt2.RollBack();
                }
            }
            catch
            {
                // On cancel les pas commiter en cours pour éviter que le contextemetier ne plante
                foreach (MetierMvt metierMvt3 in DicMetierMvt.Values)
                {
                    metierMvt3.RollBack();
                }
                // The bare throw keeps the original exception and its stack trace after all
                // rollbacks are done.
                throw;
            }
        }

        /// <summary>
        /// Forwards to ImportationTransfertAJourX with true as the flag after the log, passing the
        /// order numbers, preparation flag, cost coefficient and entry policy unchanged.
        /// </summary>
        public static void ImportationTransfertAJourCommande(ContexteMetier ContexteMetier, Dictionary<string, LigneTra> DicLignes, Dictionary<string, MetierMvt> DicMetierMvt, string Libelle, decimal Coef_Pa, List<long> BonCdes, bool Reliquat, bool Preparation, DateTime? DateValidite, Dictionary<string, RefErreur> DicModeleErreur, Replication.Instructions ListInsPlus = null, ULog ulog = null, PolitiqueDeSaisie PolitiqueDeSaisie = PolitiqueDeSaisie.Aucune,
             long? NoBarreEnt = default)
        {
            ImportationTransfertAJourX(ContexteMetier, DicLignes, DicMetierMvt, Libelle, Coef_Pa, BonCdes, Reliquat, Preparation, DateValidite, ListInsPlus, ulog, true, DicModeleErreur, PolitiqueDeSaisie, NoBarreEnt);
        }

        /// <summary>
        /// Forwards to the same routine with a cost coefficient of -1, preparation off, false as
        /// the flag after the log and no entry policy, passing the transfer numbers where the order
        /// variant passes order numbers.
        /// </summary>
        public static void ImportationTransfertAJourTransfert(ContexteMetier ContexteMetier, Dictionary<string, LigneTra> DicLignes, Dictionary<string, MetierMvt> DicMetierMvt, string Libelle, List<long> BonTra, bool Reliquat, DateTime? DateValidite, Dictionary<string, RefErreur> DicModeleErreur, Replication.Instructions ListInsPlus = null, ULog ulog = null, long? NoBarreEnt = default)
        {
            ImportationTransfertAJourX(ContexteMetier, DicLignes, DicMetierMvt, Libelle, -1, BonTra, Reliquat, false, DateValidite, ListInsPlus, ulog, false, DicModeleErreur, PolitiqueDeSaisie.Aucune, NoBarreEnt);
        }
        #endregion

        #endregion
    }
}
