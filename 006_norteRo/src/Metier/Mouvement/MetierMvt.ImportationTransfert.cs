/*
 * Builds price-transfer rows for a movement and turns imported transfer lines into saved
 * movements. GetPrixTras picks a debit/credit direction and an emitting-store price from the
 * movement's configured type. For each store whose key is present in _DicMvtMagasin, it emits one
 * MvtPrixTra per "critmod" model, or one per non-blank size. ImportationTransfert sorts the
 * LigneTra values by criterion key and groups them into MetierMvt instances keyed by
 * CalculCleUniciteImport, accumulating quantities and prices. It then commits every movement in
 * DicMetierMvt, or rolls them all back on cancellation or error. DicMetierMvt serves both as the
 * lookup cache and as the caller's output.
 */
using LoadResources;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TemplateObjet;
using Newtonsoft;
using Newtonsoft.Json;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Returns an empty list when no model is loaded; Critmod, when given, restricts the output
        /// to the model with the same magic number.
        /// </summary>
        private List<MvtPrixTra> GetPrixTras(long NoMagasinEmetteur, HashSet<long> HashMagasin, TClassTable Critmod = null)
        {
            // Boxed as object so it can be cleared to null for movement types that price without
            // an emitting store; the same value feeds both the store key and every MvtPrixTra.
            object MagasinEmetteurPrix = NoMagasinEmetteur;
            List<MvtPrixTra> result = new List<MvtPrixTra>();
            if (_ModeleEnCours == null) return result;
            // Each store that passes the key check below produces rows for every table in this
            // collection, subject to the Critmod filter.
            TClassTables ModeleTables = _ModeleEnCours.GetTables("critmod");
            // Sizes are fetched lazily, at most once per call, and only when some model has "pm"
            // set.
            List<MvtTaille> ModeleTailles = null;
            SensMvt sensMvt = SensMvt.Aucun;
            // Stock emission and reception credit and keep the emitter, while internal orders keep
            // the emitter with no direction. Tariff, label, supplier order, quote and client order
            // types drop the emitter with no direction. Client sales, supplier receptions and
            // adjustments also drop the emitter. Any type not listed keeps Aucun and the emitter.
            switch (GetMvtEntTypeEntConfiguration())
            {
                case TypeRealMvt.EmissionStock:
                case TypeRealMvt.ReceptionStock:
                    sensMvt = SensMvt.Credit;
                    break;
                case TypeRealMvt.CommandeInterne:
                    sensMvt = SensMvt.Aucun;
                    break;
                case TypeRealMvt.Tarification:
                case TypeRealMvt.Etiquette:
                case TypeRealMvt.CommandeFournisseur:
                case TypeRealMvt.Devis:
                case TypeRealMvt.CommmandeClient:
                    sensMvt = SensMvt.Aucun;
                    MagasinEmetteurPrix = null;
                    break;
                case TypeRealMvt.VenteClient:
                    {
                        // Retrocession credit notes credit stock while ordinary sales debit it;
                        // neither uses an emitting-store price.
                        if (GetMvtEntSousTypeConfiguration() == TypeUniversalMvt.RetrocessionAvoir)
                        {
                            sensMvt = SensMvt.Credit;
                            MagasinEmetteurPrix = null;
                        }
                        else
                        {
                            sensMvt = SensMvt.Debit;
                            MagasinEmetteurPrix = null;
                        }
                        break;
                    }
                case TypeRealMvt.ReceptionFournisseur:
                    sensMvt = SensMvt.Credit;
                    MagasinEmetteurPrix = null;
                    break;
                case TypeRealMvt.AjustementStock:
                    sensMvt = SensMvt.Credit;
                    MagasinEmetteurPrix = null;
                    break;
            }

            foreach (long l in HashMagasin)
            {
                string cleMag;
                switch (GetMvtEntTypeEntConfiguration())
                {
                    case TypeRealMvt.CommandeInterne:
                        {
                            // The emitter's own store is skipped unless allMagasinPrix is set. The
                            // key has the emitter first and the current store last, the reverse of
                            // the stock case below.
                            if (MagasinEmetteurPrix != null && NoMagasinEmetteur == l && !allMagasinPrix) continue;
                            cleMag = _CleMag(NoMagasinEmetteur, (int)sensMvt, l);
                            break;
                        }
                    case TypeRealMvt.EmissionStock:
                    case TypeRealMvt.ReceptionStock:
                        {
                            if (MagasinEmetteurPrix != null && NoMagasinEmetteur == l && !allMagasinPrix) continue;
                            // Here the current store leads the key and the emitting-store price,
                            // not the parameter, is its last part.
                            cleMag = _CleMag(l, (int)sensMvt, MagasinEmetteurPrix);
                            break;
                        }
                    default:
                        {
                            // All other types key the store with no emitter part.
                            cleMag = _CleMag(l, (int)sensMvt, null);
                            break;
                        }
                }

                // Only stores already holding a movement under the computed key produce price
                // rows.
                if (_DicMvtMagasin.ContainsKey(cleMag))
                {
                    foreach (TClassTable modele in ModeleTables)
                    {
                        if (Critmod == null || Critmod.MagicNumber.Magic == modele.MagicNumber.Magic)
                        {
                            // The "pm" column is cast straight to bool, so it must be non-null on
                            // every model.
                            if (!(bool)modele["pm"])
                            {
                                // si pas de taille on ajoute une seule ligne
                                MvtPrixTra mvtPrix = new MvtPrixTra(this, l, MagasinEmetteurPrix, (int)sensMvt, modele, null);
                                result.Add(mvtPrix);
                            }
                            else
                            {
                                if (ModeleTailles == null) ModeleTailles = GetTailles();

                                // si on a des tailles alors une par taille
                                foreach (MvtTaille taille in ModeleTailles)
                                {
                                    // Blank size labels are ignored; with sizes "S", "M" and "" a
                                    // model yields two rows per store.
                                    if (taille.libTaille.Trim() != "")
                                    {
                                        MvtPrixTra mvtPrix = new MvtPrixTra(this, l, MagasinEmetteurPrix, (int)sensMvt, modele, taille);
                                        result.Add(mvtPrix);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Crée et sauvegarde les mouvements à partir d'une liste transfert 
        /// </summary>
        /// <param name="ContexteMetier">Contexte métier</param>
        /// <param name="DicLignes">Liste des données transfert</param>
        /// <param name="DicMetierMvt">Liste des mouvements créés</param>
        /// <param name="Coef_Pa">Coef utilisé pour le calcul Pa</param>
        /// <param name="ULog">ULog</param>
        public static void ImportationTransfert(ContexteMetier ContexteMetier, Dictionary<string, LigneTra> DicLignes, Dictionary<string, MetierMvt> DicMetierMvt, string Libelle, decimal Coef_Pa, TypeUniversalMvt TypeUniversalMvt = TypeUniversalMvt.Aucun, PolitiqueDeSaisie PolitiqueDeSaisie = PolitiqueDeSaisie.Aucune, Instructions ListInsPlus = null, ULog ULog = null, bool ClotureAuto = true, bool AutoCoef = false, string Tag = null, long? NoBarreEnt = null)
        {
            // Falls back to the context log when no specific log is supplied.
            ULog ULogP = ULog != null ? ULog : ContexteMetier.Logs;

            // Two progress steps are declared, and step 0 is sized to the number of incoming
            // lines.
            ContexteMetier.ProgressTraitment.Stats.ClearSteps();
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Pré-calcul du bon"), LoadPack.Translate("Préparation de la validation du bon"), true));
            ContexteMetier.ProgressTraitment.Stats.AddStep(new ProgressStep(LoadPack.Translate("Enregistrement des données dans la base"), LoadPack.Translate("Enregistre les données des bons dans la base.\nAucune donnée ne sera réellement enregistrée avant la fin de cette opération"), true));

            ContexteMetier.ProgressTraitment.Stats.ChangeToStep(0, DicLignes.Count);

            // Caches keyed by order tag: hTagCde holds every matching order id, and hTagMAgasin
            // holds the store of the first row read for that tag.
            Dictionary<string, List<long>> hTagCde = new Dictionary<string, List<long>>();
            Dictionary<string, long> hTagMAgasin = new Dictionary<string, long>();

            // The values are copied so the caller's dictionary is left untouched while sorting
            // brings lines with equal criterion keys together.
            List<LigneTra> liste = new List<LigneTra>();
            liste.AddRange(DicLignes.Values);

            // me mets en création ligne par ligne, besoin de trier
            liste.Sort(delegate (LigneTra x, LigneTra y)
            {
                return CalculCleUniciteCritereImport(x).CompareTo(CalculCleUniciteCritereImport(y));
            });

            try
            {
                // first becomes true once a transfer line of the current criterion group has
                // received quantities; it decides when the current movement must be closed.
                string critereEnCours = null;
                MetierMvt mvt = null;
                bool first = false;

                foreach (LigneTra l in liste)
                {
                    // Checked once per line, so a cancellation lands in the CancelException
                    // handlers, which roll back every movement.
                    ContexteMetier.ProgressTraitment.CancelCheck();

                    // Lines with no sizes are skipped entirely and never create a movement.
                    if (l.Tailles.Count != 0)
                    {
                        // On a criterion boundary, the movement filled so far is marked for a
                        // forced header save and its pre-save and block save run before the next
                        // group starts.
                        if (first && critereEnCours != CalculCleUniciteCritereImport(l))
                        {
                            mvt._ForceSauveEntete = true;
                            mvt.OnAvantSauvegarde(ContexteMetier);
                            mvt.BlockSauvegarde();

                            first = false;
                            critereEnCours = CalculCleUniciteCritereImport(l);
                        }
                        critereEnCours = CalculCleUniciteCritereImport(l);

                        // The tag is queried once; an empty result still caches an empty list, but
                        // leaves no store entry, so the plain creation branch is used. Quotes are
                        // doubled before being placed into the SQL text.
                        if (l.TagCde != "" && !hTagCde.ContainsKey(l.TagCde))
                        {
                            hTagCde.Add(l.TagCde, new List<long>());

                            ContexteMetier.SQLReader(string.Format("SELECT no_entcde, no_magasin FROM entcde WHERE tag = '{0}'", l.TagCde.Replace("'", "''")), (SQLReaderResult data) =>
                            {
                                hTagCde[l.TagCde].Add(data.DataReader.GetInt64(0));

                                if (!hTagMAgasin.ContainsKey(l.TagCde))
                                {
                                    hTagMAgasin.Add(l.TagCde, data.DataReader.GetInt64(1));
                                }
                            });
                        }

                        // Lines sharing this key are merged into the same movement.
                        string cle = CalculCleUniciteImport(l);

                        if (!DicMetierMvt.ContainsKey(cle))
                        {
                            // The type passed in overrides the line's own type unless it is Aucun.
                            // Transfer types become an emission linked to the tagged orders, and
                            // internal order or preparation types become a preparation linked to
                            // them; both ship to the store of the first order found.
                            if (l.TagCde != "" && hTagCde.ContainsKey(l.TagCde) && hTagMAgasin.ContainsKey(l.TagCde))
                            {
                                switch (TypeUniversalMvt == TypeUniversalMvt.Aucun ? l.TypeUniversalMvt : TypeUniversalMvt)
                                {
                                    case TypeUniversalMvt.EmissionTra:
                                    case TypeUniversalMvt.EmissionVteTra:
                                    case TypeUniversalMvt.ReceptionTra:
                                    case TypeUniversalMvt.ReceptionAchTra:
                                        mvt = CreateMvt(ContexteMetier, TypeUniversalMvt.EmissionVteCdeTra);
                                        mvt.AddBonCde(ContexteMetier, hTagCde[l.TagCde].ToArray());
                                        mvt.SetMagasinReception(hTagMAgasin[l.TagCde]);
                                        break;
                                    case TypeUniversalMvt.CommandInterne:
                                    case TypeUniversalMvt.PrepaTra:
                                    case TypeUniversalMvt.CommandInterneVte:
                                    case TypeUniversalMvt.PrepaTraVte:
                                        mvt = CreateMvt(ContexteMetier, TypeUniversalMvt.PrepaVteCdeTra);
                                        mvt.AddBonCde(ContexteMetier, hTagCde[l.TagCde].ToArray());
                                        mvt.SetMagasinReception(hTagMAgasin[l.TagCde]);
                                        break;
                                    default:
                                        mvt = CreateMvt(ContexteMetier, TypeUniversalMvt == TypeUniversalMvt.Aucun ? l.TypeUniversalMvt : TypeUniversalMvt);
                                        break;
                                }
                            }
                            else
                            {
                                mvt = CreateMvt(ContexteMetier, TypeUniversalMvt == TypeUniversalMvt.Aucun ? l.TypeUniversalMvt : TypeUniversalMvt);
                            }
                            // The store selection is reset to the emitting store. Stock and
                            // internal types then add the receiving store, and client sales set
                            // the member instead.
                            mvt.SetAllMagasins(false);
                            mvt.SetMagasins((long)l.No_MagasinE, true);
                            switch (mvt.GetMvtEntTypeEntConfiguration())
                            {
                                case TypeRealMvt.VenteClient:
                                    mvt.SetMvtEntNoMembre((long)l.No_Membre);
                                    break;
                                case TypeRealMvt.EmissionStock:
                                case TypeRealMvt.ReceptionStock:
                                case TypeRealMvt.CommandeInterne:
                                    mvt.SetMagasins((long)l.No_MagasinR, true);
                                    mvt.SetMvtEntNoMembreVte(l.No_MembreVte);
                                    mvt.SetMvtMagasinsTypeVenteInternet(l.TypeVenteInternet);
                                    break;
                            }

                            // Header values come from the first line that creates this movement;
                            // later lines with the same key do not change them.
                            mvt.SetMvtEntCoefPa(Coef_Pa);
                            mvt.SetMvtEntDateValeur(l.DateTra);
                            mvt.SetMvtEntNoCollection((long)l.No_Collection);
                            mvt.SetMvtEntLibelle(Libelle);
                            if (Tag != null) mvt.SetMvtAllTag(Tag);
                            if (PolitiqueDeSaisie != MetierMvt.PolitiqueDeSaisie.Aucune)
                                mvt.SetMvtEntPolitiqueDeSaisie(PolitiqueDeSaisie);
                            // A value of -1 leaves the movement's default pricing policy in place.
                            if (l.PolitiquePrixCession != -1)
                                mvt.SetMvtEntPolitiquePrixCession((MetierMvt.PolitiquePrixCession)l.PolitiquePrixCession, ContexteMetier);
                            if (l.PolitiquePrixBoutique != -1)
                                mvt.SetMvtEntPolitiquePrixBoutique((MetierMvt.PolitiquePrixBoutique)l.PolitiquePrixBoutique);

                            MagicNumber mc, mcr;
                            // mc identifies the emitting store record and mcr the receiving one; a
                            // null mcr means only the emitter record gets the tags.
                            mvt.AddEnteteTransfert((long)l.No_MagasinE, l.No_MagasinR, out mc, out mcr);
                            mvt.SetMvtMagasinsTag(mc, l.TagTra);
                            mvt.SetMvtMagasinsTagVte(mc, l.TagVteTra);
                            if (mcr != null)
                            {
                                mvt.SetMvtMagasinsTag(mcr, l.TagTra);
                                mvt.SetMvtMagasinsTagVte(mcr, l.TagVteTra);
                            }

                            // A failed control ends the import at once, before this movement is
                            // added to DicMetierMvt and before the commit stage.
                            if (ControlMetier(mvt, ULogP, DicMetierMvt, ContexteMetier)) return;

                            mvt.SetAutoCoefficient(AutoCoef);

                            DicMetierMvt.Add(cle, mvt);

                            // Each new movement opens its own transaction. When the close event
                            // fires with ClotureAuto, it validates whatever DicMetierMvt holds at
                            // that moment, renumbered 0, 1, 2… for the negative-journal write.
                            mvt.BeginTransation(ContexteMetier, true, true).InterContexteTransaction.EvCloture += (sender, args) =>
                            {
                                if (ClotureAuto)
                                {
                                    int index = 0;
                                    Dictionary<string, MetierMvt> dicValide = new Dictionary<string, MetierMvt>();
                                    foreach (MetierMvt mvtValide in DicMetierMvt.Values)
                                    {
                                        mvtValide.SetValideMvt(ContexteMetier, NoBarreEnt, false);
                                        dicValide.Add(index.ToString(), mvtValide);
                                        index++;
                                    }
                                    EcritureJournalNegatif(ContexteMetier, true, dicValide, ULogP);
                                }
                            };
                        }
                        else
                        {
                            // A further line for an existing movement adds its own store-pair
                            // header and then recomputes the store coefficients.
                            mvt = DicMetierMvt[cle];

                            MagicNumber mc, mcr;
                            mvt.AddEnteteTransfert((long)l.No_MagasinE, l.No_MagasinR, out mc, out mcr);
                            mvt.SetMvtMagasinsTag(mc, l.TagTra);
                            mvt.SetMvtMagasinsTagVte(mc, l.TagVteTra);
                            if (mcr != null)
                            {
                                mvt.SetMvtMagasinsTag(mcr, l.TagTra);
                                mvt.SetMvtMagasinsTagVte(mcr, l.TagVteTra);
                            }

                            mvt.SetCoefMvtMagasin();
                        }

                        // The linked line receives this movement's store identifiers only if it
                        // has none yet, and this line's own links are attached to the movement.
                        if (l.LienLigneTra != null && l.LienLigneTra.No_MvtMagasinsLien.Count == 0)
                        {
                            l.LienLigneTra.No_MvtMagasinsLien.AddRange(mvt.GetMvtMagasinsMagicField());
                        }
                        mvt.AddLien(l.No_MvtMagasinsLien);

                        // The model is loaded only while the current criterion group has written
                        // nothing; later lines of the group reuse it.
                        if (!first)
                            mvt.LoadCritMod(ContexteMetier, (long)l.No_CritMod);

                        // A null transfer means this line's sizes are dropped and first keeps its
                        // previous value.
                        MvtTransfert transfert = mvt.GetTransfert((long)l.No_MagasinE, l.No_MagasinR, (long)l.No_CritMod, MvtTransfert.TypeLigneAffiche.Demande);
                        if (transfert != null)
                        {
                            foreach (LigneTra.CTailles taille in l.Tailles.Values)
                            {
                                // Quantities accumulate per size order: 2 already present plus 3
                                // from this line gives 5. Prices are overwritten, so the last line
                                // for a size wins.
                                transfert.SetQuantite(ContexteMetier, taille.Ordre, transfert.GetQuantite(taille.Ordre) + taille.Qte, false);
                                transfert.SetPV(ContexteMetier, taille.Manuel, taille.Ordre, taille.PvVgTTC, taille.PvVgHT);
                            }
                            first = true;
                        }
                    }
                }
                // Closes the last group, which no boundary in the loop has handled.
                if (first)
                {
                    mvt._ForceSauveEntete = true;
                    mvt.OnAvantSauvegarde(ContexteMetier);
                    mvt.BlockSauvegarde();
                }

                try
                {
                    // The break means only the first movement in the dictionary runs the block
                    // save with the extra instructions; its JobTypes is restored even if the save
                    // throws.
                    if (ListInsPlus != null)
                    {
                        foreach (KeyValuePair<string, MetierMvt> kvp in DicMetierMvt)
                        {
                            Constantes.JobTypes sp = kvp.Value.JobTypes;
                            try
                            {
                                kvp.Value.SauvegardeParBlock(30, ListInsPlus);
                                break;
                            }
                            finally
                            {
                                kvp.Value.JobTypes = sp;
                            }
                        }
                    }

                    // Commit happens only after every line has been processed and every group
                    // closed.
                    foreach (KeyValuePair<string, MetierMvt> kvp in DicMetierMvt)
                    {
                        kvp.Value.Commit();
                    }
                }
                catch (CancelException)
                {
                    foreach (MetierMvt DicMvt in DicMetierMvt.Values)
                    {
                        DicMvt.RollBack();
                    }
                }
                catch (Exception)
                {
                    foreach (MetierMvt DicMvt in DicMetierMvt.Values)
                    {
                        DicMvt.RollBack();
                    }
                    throw;
                }
            }
            catch (CancelException)
            {
                foreach (MetierMvt DicMvt in DicMetierMvt.Values)
                {
                    DicMvt.RollBack();
                }
            }
            catch (Exception)
            {
                foreach (MetierMvt DicMvt in DicMetierMvt.Values)
                {
                    DicMvt.RollBack();
                }
                throw;
            }
        }
    }
}
