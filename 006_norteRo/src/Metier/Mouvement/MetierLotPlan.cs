using System;
using System.Collections.Generic;
using System.Linq;
using RepMetier;
using RepCommon;
using RepGestionBase;
using static norteRo.Metier.BaseSetup.MetierMagasin;
using RepGestionBase.Replication;
using LoadResources;

namespace norteRo.Metier.Mouvement
{
    public class MetierLotPlan:CMetier
    {
        private TClassTable _LotPlan;
        private Magasins _Magasins;

        // L'entrée de la réception. Toujours initialisée. IsCreation() = false si LotPlanNoEntMvt !=null
        public MetierEntrer MetierEntrer { get; internal set; }
        /// <summary>
        /// Indique si des lots existent. 
        /// </summary>
        // Pas d'utilité de tester le peuplement à la place : la fonction peut être utilisé avant la sauvegarde qui crée des données
        // par ailleurs, l'instauration d'un peuplement ajoute une contrainte pour de futur nouvelle utilisation de la classe
        // De plus il est déjà utilisé ainsi dans l'ihm
        public bool IsLotExist { get { return _LotPlan.GetTables("lot").Count > 0; } }

        /// <summary>
        /// Retourne les lots.
        /// </summary>
        /// <returns>Retourne les lots.</returns>
        public List<Lot> GetLots()
        {
            List<Lot> Lots = new List<Lot>();
            foreach (TClassTable lot in _LotPlan.GetTables("lot"))
                Lots.Add(new Lot(lot, this));
            return Lots;
        }


        /// <summary>
        /// Si le lot n'existe pas crée un lot avec le critère modèle indiqué, le nombre de quantité de lot
        /// En retour on vous renvoie le lot existant ou crée
        /// </summary>
        /// <param name="ContexteMetier">Le contexte metier</param>
        /// <param name="No_CritMod">Le critère modèle contenu dans le lot</param>
        /// <param name="Qte">Le nombre de modèle contenu dans le lot (si 1 on renvoie null)</param>
        /// <returns>Retourne le Lot</returns>
        public Lot LoadOrCreatCritmodToLotQte(ContexteMetier ContexteMetier, long No_CritMod, int Qte)
        {
            // A quantity of 0 or 1 does not make a bundle, so the method returns null and not a
            // lot.
            if (Qte <= 1)
                return null;

            Lot Lot = null;
            // This looks for an existing bundle in this plan with the same quantity and component.
            // Plan 0 is used when the plan has no number, so a plan that is not saved finds
            // nothing.
            long? No_Lot = (long?)ContexteMetier.SQLReader(String.Format("SELECT lot.no_critmod FROM lot LEFT JOIN lotcomposant USING(no_lot) WHERE lot.no_lotplan = {0} and lot.qte = {1} and  lotcomposant.no_critmod = {2}",
                                                                  GetLotPlanNoLotPlan() ?? 0, Qte, No_CritMod));
            if (No_Lot != null)
                return LoadLot(ContexteMetier, String.Format("lot.no_critmod = {0} and lot.no_lotplan = {1}", No_Lot, GetLotPlanNoLotPlan() ?? 0));

            MetierModele MetierModeleOrigine = MetierModele.LoadFromCritMod(ContexteMetier, No_CritMod);
            // The bundle model code is the component code followed by "x" and the quantity, for
            // example "ABC" with 6 gives "ABCx6". An existing model with that code is reused
            // instead of a duplicate being created.
            string Modele = MetierModeleOrigine.GetModeleCode_Modele() + "x" + Qte.ToString();
            // Single quotes are doubled so the code can sit inside the SQL literal.
            long? No_Modele = (long?)ContexteMetier.SQLReader(String.Format("SELECT no_modele FROM modele WHERE code_modele = '{0}'", Modele.Replace("'", "''")));
            MetierModele MetierModeleLot = null;
            if (No_Modele != null)
                MetierModeleLot = MetierModele.LoadFromModeleOnly(ContexteMetier, Modele, false);
            else
            {
                MetierModeleLot = new MetierModele();
                MetierModeleLot.SetModeleCode_Modele(Modele);
                MetierModeleLot.SetModeleCategorie(1, MetierModeleOrigine.GetModeleNoCategorie(1), "");
                MetierModeleLot.SetModeleCategorie(2, MetierModeleOrigine.GetModeleNoCategorie(2), "");
                MetierModeleLot.SetModeleCategorie(3, MetierModeleOrigine.GetModeleNoCategorie(3), "");
                MetierModeleLot.SetModeleCategorie(4, MetierModeleOrigine.GetModeleNoCategorie(4), "");
                MetierModeleLot.SetModeleSous_Famille(MetierModeleOrigine.GetModeleSous_Famille());
                MetierModeleLot.SetModeleMarque(MetierModeleOrigine.GetModeleMarque());
                MetierModeleLot.SetModeleEtiquette(MetierModeleOrigine.GetModeleEtiquette());
                MetierModeleLot.SetModeleLibelle(MetierModeleOrigine.GetModeleLibelle());
                MetierModeleLot.SetModeleGroupeTaxe(MetierModeleOrigine.GetModeleGroupeTaxe());
                MetierModeleLot.SetModeleGrilleTaille(MetierModeleOrigine.GetModeleGrilleTaille());
                // The eco tax scales with the quantity, for example 0.10 × 6 = 0.60.
                MetierModeleLot.SetModeleEcoTaxe(MetierModeleOrigine.GetModeleEcoTaxe() * Qte);
                MetierModeleLot.SetModeleLibelle(MetierModeleOrigine.GetModeleLibelle());
                MetierModeleLot.SetModelePays(MetierModeleOrigine.GetModelePays());
                MetierModeleLot.SetModeleCodeDouane(MetierModeleOrigine.GetModeleCodeDouane());
                MetierModeleLot.SetModeleUnite(MetierModeleOrigine.GetModeleUnite());
                MetierModeleLot.SetModeleTailleEnAchat(MetierModeleOrigine.GetModeleTailleEnAchat(MetierModeleOrigine.GetModeleUnite(),null), MetierModeleOrigine.GetModeleUnite());
                MetierModeleLot.SetModeleTailleEnVente(MetierModeleOrigine.GetModeleTailleEnVente(MetierModeleOrigine.GetModeleUnite(), null), MetierModeleOrigine.GetModeleUnite());
            }


            MetierModeleLot.AddCritMod();
            MetierModele.CritMod CritMod = MetierModeleOrigine.GetCritMod();
            MetierModele.CritMod CritModLot = MetierModeleLot.GetCritMod();
            CritModLot.SetNiveau(1, CritMod.No_Niveau1);
            CritModLot.SetNiveau(2, CritMod.No_Niveau2);
            CritModLot.SetNiveau(3, CritMod.No_Niveau3);
            CritModLot.SetNiveau(4, CritMod.No_Niveau4);
            CritModLot.SetSaison(CritMod.No_Saison, "");
            CritModLot.SetCollection(CritMod.No_Collection, "");
            CritModLot.SetLibelle(CritMod.Libelle);
            // The bundle criterion always allows a different price per size.
            CritModLot.SetPrixDif(true);

            // AddOneLot clears the loaded lots and promotion groups first, so the plan holds only
            // this bundle afterwards.
            Lot = AddOneLot(MetierModeleLot);
            Lot.AddLotComposant(ContexteMetier, No_CritMod,null);
            Lot.Qte = Qte;
            Lot.SetGrilleTaille(ContexteMetier, MetierModeleOrigine.GetModeleGrilleTaille());
            return Lot;
        }

        /// <summary>
        /// Retourne le lot en fonction du critère modèle
        /// </summary>
        /// <param name="ContexteMetier">Le contexte metier</param>
        /// <param name="No_CritMod">Le critère mod</param>
        /// <returns>null si le modèle n'appartient pas au lot, sinon Lot</returns>
        public Lot LoadLotCritmod(ContexteMetier ContexteMetier, long No_CritMod)
        {
            return LoadLot(ContexteMetier, String.Format("lot.no_critmod = {0} and lot.no_lotplan = {1}", No_CritMod, GetLotPlanNoLotPlan() ?? 0));
        }

        /// <summary>
        /// Retourne le lot en fonction du numéro de lot
        /// </summary>
        /// <param name="ContexteMetier">Le contexte metier</param>
        /// <param name="No_Lot">Le numéro de lot</param>
        /// <returns>null si no_lot n'existe pas, sinon Lot</returns>
        public Lot LoadLot(ContexteMetier ContexteMetier, long No_Lot)
        {
            return LoadLot(ContexteMetier, String.Format("lot.no_lot = {0} and lot.no_lotplan = {1}", No_Lot, GetLotPlanNoLotPlan() ?? 0));
        }

        private Lot LoadLot(ContexteMetier ContexteMetier, string chaine)
        {
            // Only one lot or one promotion group is kept in memory at a time. Loading a lot drops
            // the promotion groups and any lot loaded before.
            _LotPlan.GetTables("promogroup").RemoveAll();

            TClassTables LotPlanTables = _LotPlan.GetTables("lot");
            // The table is switched to read-only while reading and back to read-write afterwards,
            // so the freshly read rows can be edited.
            LotPlanTables.TypeRW = TypeRW.TableLectureSeule;
            LotPlanTables.RemoveAll();
            LotPlanTables.Read(ContexteMetier, new ChampWhere("lot", chaine));
            LotPlanTables.TypeRW = TypeRW.TableReadWrite;

            // Only the first matching row is turned into a lot and returned. When nothing matches,
            // the method returns null.
            foreach (TClassTable tc in LotPlanTables)
            {
                Lot Lot = new Lot(tc, this);
                Lot.ModeleLot = MetierModele.LoadFromCritMod(ContexteMetier, (long)Lot.No_CritMod);
                Lot.ModeleLot.GetTailles(ContexteMetier);
                // Components that share a criterion number reuse one loaded model, so a model is
                // not loaded twice.
                Dictionary<long, MetierModele> DicMetierModele = new Dictionary<long, MetierModele>();
                foreach (MetierLotPlan.LotComposant lotComposant in Lot.GetLotComposants())
                {
                    if (!DicMetierModele.ContainsKey(lotComposant.No_CritMod))
                        DicMetierModele.Add(lotComposant.No_CritMod, lotComposant._LoadModele(ContexteMetier));
                    lotComposant.ModeleComposant = DicMetierModele[lotComposant.No_CritMod];
                }
                Lot._CalCulDicLotTaille();
                Lot._IntLotPrix(ContexteMetier);
                if (!MetierEntrer.IsCreation())
                {
                    MetierEntrer.LoadLigneCritmod(ContexteMetier, (long)Lot.No_CritMod);
                    foreach (MetierLotPlan.LotPrix lotPrix in Lot.GetLotPrix(ContexteMetier))
                    {
                        List<MetierEntrer.Ligne> lignes = MetierEntrer.GetLignes((long)lotPrix.Magasin.No_Magasin, (long)Lot.No_CritMod);
                        // The current receipt quantity is used only when exactly one line exists
                        // for the shop and bundle. The target then becomes the receipt quantity
                        // plus the current stock.
                        if (lignes.Count == 1)
                        {
                            MetierEntrer.Ligne ligne = lignes[0];
                            MetierEntrer.Detail NewDetail = ligne.AddDetail(ContexteMetier, null, lotPrix.Taille.No_LibTaille, null, null, null, null);
                            lotPrix.NewQte = NewDetail.Qte + lotPrix.Stock;
                        }
                    }
                }
                return Lot;
            }
            return null;
        }

        /// <summary>
        /// Supprimez tous les lots connues des tableaux de classes
        /// </summary>
        public void RemoveAll()
        {
            _LotPlan.GetTables("lot").RemoveAll();
            _LotPlan.GetTables("promogroup").RemoveAll();
        }


        private Lot AddOneLot(MetierModele MetierModele)
        {
            TClassTables LotTable = _LotPlan.GetTables("lot");
            LotTable.RemoveAll();
            _LotPlan.GetTables("promogroup").RemoveAll();
            TClassTable Lot = LotTable.AddNewClassTable();
            Lot AddLot = new Lot(Lot, this);
            if (MetierModele == null)
            {
                AddLot.ModeleLot = new MetierModele();
                AddLot.ModeleLot.AddCritMod();
            }
            else
                AddLot.ModeleLot = MetierModele;
            Lot.SetPointeurMemoire(AddLot.ModeleLot.GetCritMod()._CritMod, "no_critmod");
            AddLot.ModeleLot.GetCritMod().SetPrixDif(true);
            return AddLot;
        }
        /// <summary>
        /// Ajouter un nouveau lot
        /// </summary>
        /// <returns>Le Lot</returns>
        public Lot AddOneLot()
        {
            return AddOneLot(null);
        }

        /// <summary>
        /// Charge un lotplan
        /// </summary>
        /// <param name="ContexteMetier">Le contexte Metier</param>
        /// <param name="No_LotPlan">Le lotplan à charger</param>
        /// <returns>Le métier lotplan</returns>
        public static MetierLotPlan LoadLotPlan(ContexteMetier ContexteMetier,long No_LotPlan)
        {
            MetierLotPlan MetierLotPlan = new MetierLotPlan(ContexteMetier);
            MetierLotPlan.Load(ContexteMetier, new ChampWhere("lotplan", String.Format("lotplan.no_lotplan = {0}" ,No_LotPlan)));
            return MetierLotPlan;
        }
        /// <summary>
        /// Charge un métier lotplan qui n'est pas sauvegarder. 
        /// Il faut le sauvegarder seul pour avoir un lotplan effectif pour les tiers.
        /// </summary>
        /// <param name="ContexteMetier">Le contexte metier</param>
        /// <returns>Le métier</returns>
        public static MetierLotPlan CreateLotPlan(ContexteMetier ContexteMetier)
        {
            MetierLotPlan MetierLotPlan = new MetierLotPlan(ContexteMetier);
            MetierLotPlan.Init(ContexteMetier);
            return MetierLotPlan;
        }



        /// <summary>
        /// Le numéro de lotplan
        /// </summary>
        /// <returns></returns>
        public long? GetLotPlanNoLotPlan() { return (long?)_LotPlan["no_lotplan"]; }

        /// <summary>
        /// Le libelle de lotplan
        /// </summary>
        /// <returns></returns>
        public string GetLotPlanLibelle() { return (string)_LotPlan["libelle"]; }
        public void SetLotPlanLibelle(string Libelle)
        {
            _LotPlan["libelle"] = Libelle.ToLower();
        }


        /// <summary>
        /// La date de début de période du lot
        /// </summary>
        /// <returns></returns>
        public DateTime? GetLotPlanDateDebut() { return (DateTime?)_LotPlan["datedebut"]; }
        public void SetLotPlanDateDebut(DateTime? DateDebut)
        {
            _LotPlan["datedebut"] = DateDebut;
        }

        /// <summary>
        /// La date de fin de période du lot.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetLotPlanDateFin() { return (DateTime?)_LotPlan["datefin"]; }
        public void SetLotPlanDateFin(DateTime? DateFint)
        {
            _LotPlan["datefin"] = DateFint;
        }


        /// <summary>
        /// Retourne les magasins actifs liés au LotPlan
        /// </summary>
        /// <returns>Retourne les no_magasins actifs</returns>
        public List<long> GetMagasins()
        {
            List<long> ListMagasins = new List<long>();
            // Rows whose shop or link is not active are deleted from the in-memory list while it
            // is being read. The list returned holds only active shop numbers.
            foreach (TClassTable tClassTable in _LotPlan.GetTables("lotplanmagasin").A_Afficher)
                if ((TypeQuarantaine)tClassTable.GetTable("magasin")["quarantaine"] == TypeQuarantaine.IsVivant && (TypeQuarantaine)tClassTable["quarantaine"] == TypeQuarantaine.IsVivant)
                    ListMagasins.Add((long)tClassTable["no_magasin"]);
                else
                    tClassTable.Delete();
            return ListMagasins;
        }

        /// <summary>
        /// Ajoutez un magasin ciblé par les remises
        /// </summary>
        /// <param name="No_Magasin">No_Magasin connu</param>
        public void AddMagasin(long No_Magasin)
        {
            bool Add = false;
            foreach (TClassTable tClassTable in _LotPlan.GetTables("lotplanmagasin"))
            {
                if ((long)tClassTable["no_magasin"] == No_Magasin)
                {
                    // A shop that was removed earlier is restored instead of being added again, so
                    // no duplicate row is created.
                    tClassTable.Restore(tClassTable.MagicNumber);
                    Add = true;
                    break;
                }
            }
            if (!Add)
            {
                TClassTable LotPlanMagasin = _LotPlan.GetTables("lotplanmagasin").AddNewClassTable();
                LotPlanMagasin["no_magasin"] = No_Magasin;
            }
        }

        /// <summary>
        /// Retirez un magasin ciblé par les remises
        /// </summary>
        /// <param name="No_Magasin">No_Magasin connu</param>
        public void RemoveMagasin(long No_Magasin)
        {
            foreach (TClassTable tClassTable in _LotPlan.GetTables("lotplanmagasin"))
            {
                if ((long)tClassTable["no_magasin"] == No_Magasin)
                {
                    tClassTable.Delete();
                    break;
                }
            }
        }

        /// <summary>
        /// Indiquer les magasins à défalquer.
        /// Ajout les magasins non existant
        /// Supprime les magasins non indiqués
        /// </summary>
        /// <param name="no_magasins">liste des magasins ciblés par les remises</param>
        public void SetAllMagasin(List<long> no_magasins)
        {
            // The current list is read first. Adding and removing then work against that snapshot,
            // not against the list as it changes.
            List<long> magasins = GetMagasins();
            foreach (long no_magasin in no_magasins)
                if (!magasins.Contains(no_magasin))
                    AddMagasin(no_magasin);
            foreach (long no_magasin in magasins)
                if (!no_magasins.Contains(no_magasin))
                    RemoveMagasin(no_magasin);
        }
        /// <summary>
        /// Création de la classe
        /// </summary>
        private MetierLotPlan()
        {
            EvApresLoad += delegate(object sender, ContexteMetierForLoadEventArgs e)
            {
                Init(e.ContexteMetier);
            };
            bool PartieDeuxEnTransaction = false;

            EvAvantSauvegardeBlock += delegate(object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                if (IsLotExist)
                {
                    foreach (long no_magasin in GetMagasins())
                    {
                        MetierEntrer.AddEntete(no_magasin);
                    }
                    foreach (Lot Lot in GetLots())
                    {
                        // toujours fait une sauvegarde qui ne passera pas, pour permettre de la cloner s'il faut
                        Lot.ModeleLot.SetModeleTypeModeles(TypeModeles.IsModelVivant);
                        Lot.ModeleLot.Sauvegarde(e.ContexteMetier);

                        // Regarde l'ensemble des lotsprix
                        List<LotPrix> LotsPrix = Lot.GetLotPrix(e.ContexteMetier);

                        MetierModele.CritMod NewCritMod;
                        // A bundle whose model is not stored yet has no criterion number, so its
                        // criterion is found through the magic number of the in-memory link.
                        if (!Lot.No_CritMod.HasValue)
                            NewCritMod = Lot.ModeleLot.GetCritMod(Lot.NoCritModMagicNumber);
                        else
                            NewCritMod = Lot.ModeleLot.GetCritMod((long)Lot.No_CritMod);

                        // Mis à jours des magics
                        foreach (KeyValuePair<int, TClassTable> kvp in Lot._DicLotTaille)
                            if (Lot.ModeleLot._DicDispotaille[NewCritMod.MagicCritMod.Magic].ContainsKey((long)kvp.Value["no_libtaille"]))
                                kvp.Value.SetMagicField("no_dispotaille", Lot.ModeleLot._DicDispotaille[NewCritMod.MagicCritMod.Magic][(long)kvp.Value["no_libtaille"]]);

                        // This counts the reasons to post stock: shop and size pairs with a
                        // non-zero quantity to receive, plus one if any receipt line for the
                        // bundle model is already stored. When the count is zero, nothing is
                        // written for this bundle.
                        int qte = 0;
                        foreach (MetierLotPlan.LotPrix lotPrix in LotsPrix)
                            if (lotPrix.QteReception != 0)
                                qte++;
                        IEnumerable<MetierEntrer.Ligne> LigneLot = MetierEntrer.AddLigne(e.ContexteMetier, Lot.ModeleLot);
                        foreach (MetierEntrer.Ligne ligne in LigneLot)
                            if (ligne.IsPrimaryKey)
                            {
                                qte++;
                                break;
                            }
                        // Des ligne dont les détails possèdent des qtés sont enregistrés ?
                        if (qte > 0)
                        {
                            bool SaveThis = false;
                            foreach (MetierLotPlan.LotPrix lotPrix in LotsPrix)
                            {
                                // This takes the first line for the shop. The lines added just
                                // above are expected to make sure each shop from GetMagasins has
                                // one.
                                MetierEntrer.Ligne Ligne = MetierEntrer.GetLignes((long)lotPrix.Magasin.No_Magasin, null)[0];
                                MetierEntrer.Detail NewDetail = Ligne.AddDetail(e.ContexteMetier, null, lotPrix.Taille.No_LibTaille, null, null, null, null);
                                NewDetail.Qte = lotPrix.QteReception;
                                NewDetail.PV = lotPrix.NewPv;
                                NewDetail.PA = lotPrix.CalculQtePamp();
                                // A detail with a zero quantity is still saved when it is already
                                // stored, so an earlier quantity can be overwritten with zero.
                                if (NewDetail.Qte != 0 || NewDetail.IsPrimaryKey)
                                    SaveThis = true;
                            }
                            // S'il y a des ligne à update
                            if (SaveThis)
                            {
                                // This marks that the receipt was saved inside the transaction, so
                                // the after-save handler links its header to the plan before
                                // commit.
                                PartieDeuxEnTransaction = true;
                                // The bundle receipt is saved before the component lines, so that
                                // the bundle's size rows already point to the stored size
                                // availability.
                                MetierEntrer.Sauvegarde(e.ContexteMetier, true);//Met à jour les prix, si l'entrée qui contient le lot n'à pas d'état assez évolué
                                // Les Lotcomposants soustraits à la sauvegarde sont Sauvegardé
                                foreach (MetierLotPlan.LotComposant lotComposant in Lot.GetLotComposants())
                                {
                                    MetierModele.CritMod NewCritModLotComposant;
                                    if (!Lot.No_CritMod.HasValue)
                                        NewCritModLotComposant = Lot.ModeleLot.GetCritMod(Lot.NoCritModMagicNumber);
                                    else
                                        NewCritModLotComposant = Lot.ModeleLot.GetCritMod((long)Lot.No_CritMod);
                                    foreach (KeyValuePair<int, TClassTable> tClassTable in lotComposant._DicLotComposantTaille)
                                    {
                                        long No_LibTaille = (long)tClassTable.Value["no_libtaille"];
                                        if (Lot.ModeleLot._DicDispotaille[NewCritModLotComposant.MagicCritMod.Magic].ContainsKey(No_LibTaille))
                                            tClassTable.Value.SetMagicField("no_dispotaille", Lot.ModeleLot._DicDispotaille[NewCritModLotComposant.MagicCritMod.Magic][No_LibTaille]);
                                    }
                                    // This loads the component's lines into the same receipt, so
                                    // its outgoing quantities are posted on the same document as
                                    // the bundle's incoming ones.
                                    MetierEntrer.LoadLigneCritmod(e.ContexteMetier, (long)lotComposant.No_CritMod, null, true);
                                    foreach (MetierLotPlan.LotPrix lotPrix in LotsPrix)
                                        if (lotPrix.QteReception != 0)
                                        {
                                            MetierEntrer.Ligne Ligne = MetierEntrer.GetLignes((long)lotPrix.Magasin.No_Magasin, null)[0];
                                            // The components leave stock in proportion to what the
                                            // bundle receives. For example, receiving 2 bundles of
                                            // quantity 3 with a component quantity of 1 posts -2 ×
                                            // 1 × 3 = -6 for that component size.
                                            Ligne.AddDetail(e.ContexteMetier, null, (long)lotComposant._DicLotComposantTaille[lotPrix.Taille.OrdreTaille]["no_libtaille"], null, null, null, null).Qte = (-lotPrix.QteReception * lotComposant.Qte*Lot.Qte);
                                        }
                                    // The receipt is saved once per component after its details
                                    // are set.
                                    MetierEntrer.Sauvegarde(e.ContexteMetier, true);                                  
                                }
                            }
                        }

                    }
                }

            };
            EvApresSauvegardeAvantCommit += delegate(object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
            {
                // Met à jour la partie 
                if (PartieDeuxEnTransaction)
                {
                    MagicField MagicField = MetierEntrer.GetEnteteMagic();
                    // This writes the receipt header reference into the plan row through
                    // replication, but only when the receipt header has a magic field.
                    if (MagicField != null)
                        e.ContexteMetier.SendToReplicateur(new InsUpdateMagic("lotplan", new Field[] { MagicField }, _LotPlan.GetMagicField("no_lotplan")));
                }
                // This is reset after every save, so a later save does not reuse the state of this
                // one.
                PartieDeuxEnTransaction = false;
            };
        }

        /// <summary>
        ///  Création à partir d'un ContexteMetier
        /// </summary>
        /// <param name="ContexteMetier">Le contexte metier de l'intégrateur</param>
        internal MetierLotPlan(ContexteMetier ContexteMetier):this()
        {}

        internal void Init(ContexteMetier ContexteMetier)
        {
            // A stored receipt is reused only while its update flag is below 1. Otherwise a new
            // receipt is created, so stock never goes into a receipt that is already further
            // along.
            if (_LotPlan["no_entmvt"] != null)
            {
                MetierEntrer MetierEntrerTmp = MetierEntrer.LoadReceptionMultiEnt(ContexteMetier, (long)_LotPlan["no_entmvt"]);
                if ((int)MetierEntrerTmp.GetAllFlagMaj() < 1)
                    MetierEntrer = MetierEntrerTmp;
            }
            if (MetierEntrer == null)
            {
                MetierEntrer = MetierEntrer.CreateReception(ContexteMetier);
                // A new receipt is typed as a bundle stock move and has no update operation until
                // it is saved.
                MetierEntrer.SetAllFlagType(TypeMvt.StockLot);
                MetierEntrer.SetAllLibelle(LoadPack.Translate("Transfert du stock des modèles dans les lots"));
                MetierEntrer.SetAllDateEnt(System.DateTime.Now.Date);
                MetierEntrer.SetAllFlagMaj(OpMaj.OpAucun);
            }
            _Magasins = Magasins.LoadMagasins(ContexteMetier);
        }


        /// <summary>
        /// Création de la classe, utilisé par IMetier. ne pas utiliser
        /// </summary>
        /// <param name="Parent"></param>
        /// <param name="ContexteCMetier"></param>
        /// <returns></returns>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _LotPlan = new TClassTable(Parent, new Ref_LotPlan(), ContexteCMetier);

            return new TClassTable[] { _LotPlan };
        }

        /// <summary>
        /// The codes listed are the error numbers that the bundle model checks can report.
        /// </summary>
        [ErreurAttribut(@"10 : " + @"Modification de grille de taille impossible
                         11 : " + @"Erreur sur le paramétrages de modification de grille de taille
                         12 : " + @"Des codes sont des doublons
                         13 : " + @"Les codes sont déjà utilisé, seulement si MoveCode = false")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> ListError = new List<int>();
            foreach (Lot lot in GetLots())
            {
                List<int> list = null;
                lot.ModeleLot.CheckData(ContexteMetier, ref list);
                // The errors from every bundle model are gathered into one list. An empty list
                // means no error.
                ListError.AddRange(list);
            }
            return ListError;
        }

        public void Cloture(ContexteMetier ContexteMetier)
        {
            // Closing marks the plan as modified through replication. The receipt is closed only
            // when it has already been saved.
            ContexteMetier.SendToReplicateur(new InsUpdateMagic("lotplan", new Field[] { new Field("maj", (int)OpMaj.OpModif) },_LotPlan.GetMagicField("no_lotplan")));
            if (!MetierEntrer.IsCreation())
                MetierEntrer.Cloture(ContexteMetier, false, false);
        }
        /// <summary>
        /// Crée un PromoGroup
        /// </summary>
        /// <returns>Le PromoGroup crée</returns>
        public PromoGroup AddPromoGroup()
        {
            // Adding a promotion group drops any loaded lot, for the same reason as in LoadLot. A
            // new group always starts with one unit.
            _LotPlan.GetTables("lot").RemoveAll();
            _LotPlan.GetTables("promogroup").RemoveAll();
            PromoGroup PromoGroup = new PromoGroup(_LotPlan.GetTables("promogroup").AddNewClassTable());
            PromoGroup.AddPromoUnite();
            return PromoGroup;
        }
        public PromoGroup LoadPromoGroup(ContexteMetier ContexteMetier, long No_PromoGroup)
        {
            _LotPlan.GetTables("lot").RemoveAll();

            TClassTables PromoGroupTables = _LotPlan.GetTables("promogroup");
            PromoGroupTables.TypeRW = TypeRW.TableLectureSeule;
            PromoGroupTables.RemoveAll();
            // Plan 0 is used when the plan has no number, so for a plan that is not saved the
            // filter cannot match any row and the method returns null.
            PromoGroupTables.Read(ContexteMetier, new ChampWhere("promogroup", String.Format("promogroup.no_promogroup = {0} and promogroup.no_lotplan = {1}", No_PromoGroup,GetLotPlanNoLotPlan() ?? 0)));
            PromoGroupTables.TypeRW = TypeRW.TableReadWrite;

            foreach (TClassTable tc in PromoGroupTables)
                return new PromoGroup(tc);
            return null;
        }
        /// <summary>
        /// PromoUnite
        /// </summary>
        public class PromoUnite : MetierData
        {
            internal TClassTable _PromoUnite;
            /// <summary>
            /// La quantité d'article contenu dans le groupe
            /// </summary>
            public int Qte { get { return (int)_PromoUnite["qte"]; } set { _PromoUnite["qte"] = value; } }
            /// <summary>
            /// Quarantaine du PromoUnite
            /// </summary>
            public TypeQuarantaine Quarantaine { get { return (TypeQuarantaine)_PromoUnite["quarantaine"]; } set { _PromoUnite["quarantaine"] = (int)value; } }
            /// <summary>
            /// Le XML du filtre
            /// </summary>
            public string FiltreXML { get { return (string)_PromoUnite["filtrexml"]; } set { _PromoUnite["filtrexml"] = value; } }
            internal PromoUnite(TClassTable PromoUnite)
                : base(PromoUnite)
            {
                _PromoUnite = PromoUnite;
            }
            /// <summary>
            /// Supprime le groupe d'unité
            /// </summary>
            public void Delete()
            {
                _PromoUnite.Delete();
            }
        }
        /// <summary>
        /// Lot contenant les articles dont les prix sont défalqués en sélection par magasin
        /// </summary>
        public class Lot : MetierData
        {
            internal TClassTable _Lot;
            internal MetierLotPlan _MetierLotPlan;
            /// <summary>
            /// Le métier modele d'un lot
            /// </summary>
            public MetierModele ModeleLot { get { return (MetierModele)_Lot["metiermodele"]; } internal set { _Lot["metiermodele"] = value; } }
            /// <summary>
            /// La quantité de modèles contenue dans le lot
            /// </summary>
            public int Qte { get { return (int)_Lot["qte"]; } set { _Lot["qte"] = value; } }

            internal MagicNumber NoCritModMagicNumber { get { return _Lot.GetMagicField("no_critmod").GetMagicNumber(); } }
            /// <summary>
            /// Le numéro de modèle pour faire des calcul, les édites ou les détails crées à la sauvegarde
            /// </summary>
            public long? No_CritMod { get { return (long?)_Lot["no_critmod"]; } set { _Lot["no_critmod"] = value; } }
            public Lot(TClassTable lot, MetierLotPlan MetierLotPlan)
                : base(lot)
            {
                _Lot = lot;
                _MetierLotPlan = MetierLotPlan;

            }
            /// <summary>
            /// Retourne l'enssemble des LotComposants
            /// </summary>
            /// <returns></returns>
            public List<LotComposant> GetLotComposants()
            {
                List<LotComposant> LotComposants = new List<LotComposant>();
                foreach (TClassTable tClassTable in _Lot.GetTables("lotcomposant").A_Afficher)
                    LotComposants.Add(new LotComposant(tClassTable, this));
                return LotComposants;
            }
            internal void _IntLotPrix(ContexteMetier ContexteMetier)
            {
                foreach (TClassTable tClassTable1 in _Lot.GetTables("lottaille").A_Afficher)
                    foreach (TClassTable tClassTable2 in tClassTable1.GetTables("lotprix").A_Afficher)
                        _SetLotPrix(ContexteMetier, tClassTable2, tClassTable1);
            }
            /// <summary>
            /// Les tab'ArticleLot
            /// </summary>
            private void _SetLotPrix(ContexteMetier ContexteMetier, TClassTable LotPrix, TClassTable LotTaille)
            {
                // This ties each price row to its shop and size, then finds the matching article
                // of each component for that shop and size.
                LotPrix["magasin"] = _MetierLotPlan._Magasins.GetMagasin((long)LotPrix["no_magasin"]);
                MetierModele.Taille Taille = ModeleLot.GetTaille((long)LotTaille["no_libtaille"]);
                LotPrix["taille"] = Taille;

                List<KeyValuePair<LotComposant, TClassTable>> LotArticles = new List<KeyValuePair<LotComposant, TClassTable>>();
                foreach (MetierLotPlan.LotComposant lotComposant in GetLotComposants())
                {
                    if (lotComposant._DicLotComposantTaille.ContainsKey(Taille.OrdreTaille))
                    {
                        TClassTable LotComposantTaille = lotComposant._DicLotComposantTaille[Taille.OrdreTaille];
                        TClassTable LotArticle = lotComposant.ModeleComposant.GetCritMod().AddArticle(ContexteMetier, (long)LotPrix["no_magasin"], (long)LotComposantTaille["no_libtaille"]);
                        LotArticles.Add(new KeyValuePair<LotComposant, TClassTable>(lotComposant, LotArticle));
                    }
                    else
                    {
                        // If any component lacks this size, the component list is emptied. Stock
                        // and price are then computed as 0 for this size.
                        LotArticles.Clear();
                        break;
                    }
                }
                LotPrix["lotarticle"] = LotArticles;
            }
            /// <summary>
            /// Retourne l'enssemble des prix
            /// </summary>
            /// <returns></returns>
            public List<MetierLotPlan.LotPrix> GetLotPrix(ContexteMetier ContexteMetier)
            {
                // Price rows are keyed by size and shop, such as "12-3". Each existing row is
                // marked for deletion unless an active shop still matches it.
                Dictionary<string, TClassTable> DicLotPrix = new Dictionary<string, TClassTable>();
                List<LotPrix> ListLotPrix = new List<LotPrix>();
                List<TClassTable> LotPrixASuppr = new List<TClassTable>();
                TClassTables LotTaille = _Lot.GetTables("lottaille");

                foreach (TClassTable _LotTaille in LotTaille.A_Afficher)
                    foreach (TClassTable _LotPrix in _LotTaille.GetTables("lotprix").A_Afficher)
                    {
                        string key = String.Format("{0}-{1}", _LotTaille["no_libtaille"], _LotPrix["no_magasin"]);
                        DicLotPrix.Add(key, _LotPrix);
                        LotPrixASuppr.Add(_LotPrix);
                    }
                foreach (TClassTable _LotTaille in LotTaille.A_Afficher)
                    foreach (TClassTable _LotMagasin in _MetierLotPlan._LotPlan.GetTables("lotplanmagasin").A_Afficher)
                    {
                        string key = String.Format("{0}-{1}", _LotTaille["no_libtaille"], _LotMagasin["no_magasin"]);
                        if (!DicLotPrix.ContainsKey(key))
                        {
                            // A missing size and shop pair gets a new price row, linked to the
                            // plan shop and to the bundle article for that shop and size.
                            TClassTable TableLotPrix = _LotTaille.GetTables("lotprix").AddNewClassTable();
                            TableLotPrix["no_magasin"] = _LotMagasin["no_magasin"];
                            _SetLotPrix(ContexteMetier, TableLotPrix,_LotTaille);
                            TableLotPrix.SetPointeurMemoire(_LotMagasin, "no_lotplanmagasin");
                            TClassTable LoArticle = ModeleLot.GetCritMod().AddArticle(ContexteMetier, (long)_LotMagasin["no_magasin"], (long)_LotTaille["no_libtaille"]);
                            TableLotPrix.GetTable("article").LienTClassTable(LoArticle);
                            DicLotPrix.Add(key, TableLotPrix);
                        }
                        else
                        {
                            LotPrixASuppr.Remove(DicLotPrix[key]);
                            TClassTable LotPrix = DicLotPrix[key];
                            _SetLotPrix(ContexteMetier, LotPrix,_LotTaille);
                        }
                        ListLotPrix.Add(new LotPrix(DicLotPrix[key], this));
                    }
                // Price rows whose shop is no longer active in the plan are deleted.
                foreach (TClassTable _LotPrix in LotPrixASuppr)
                    _LotPrix.Delete();
                return ListLotPrix;
            }
            public bool IsLotComposantExist(long No_CritMod)
            {
                foreach (TClassTable tClassTable in _Lot.GetTables("lotcomposant"))
                    if ((long)tClassTable["no_critmod"] == No_CritMod)
                        return true;
                return false;
            }
            /// <summary>
            /// Crée un nouvelle lotcomposant à partir d'un modèle.
            /// Crée un nouveau modèle à partir du critmodele si il n'en appartient pas a un lotcomposant actuellement
            /// </summary>
            /// <param name="ContexteMetier">Le contexte metier</param>
            /// <param name="No_CritMod">Le critère modèle du composant</param>
            /// <returns>Le lotcomposant crée</returns>
            public MetierLotPlan.LotComposant AddLotComposant(ContexteMetier ContexteMetier, long No_CritMod, long? No_Grille_Taille)
            {
                // Components can no longer be changed once the bundle is saved. For a known
                // component, the existing one is returned instead of a second being added.
                if (_Lot.IsPrimaryKey)
                    return null;
                foreach (TClassTable tClassTable in _Lot.GetTables("lotcomposant"))
                    if ((long)tClassTable["no_critmod"] == No_CritMod)
                        return new LotComposant(tClassTable, this);

                if (_Lot.IsPrimaryKey)
                    return null;
                MetierModele MetierModeleComposant = MetierModele.LoadFromCritMod(ContexteMetier, No_CritMod);
                MetierModeleComposant.GetTailles(ContexteMetier);
                LotComposant _LotComposant = _AddLotComposant(No_CritMod, MetierModeleComposant);
                _LotComposant._SetGrilleUse();
                return _LotComposant;
            }
            private MetierLotPlan.LotComposant _AddLotComposant(long no_critmod, MetierModele MetierModele)
            {
                TClassTable LotComposant = _Lot.GetTables("lotcomposant").AddNewClassTable();
                LotComposant["no_critmod"] = no_critmod;
                // A new component counts once in the bundle by default.
                LotComposant["qte"] = 1;
                return new LotComposant(LotComposant, this) { ModeleComposant = MetierModele };
            }

            internal Dictionary<int, TClassTable> _DicLotTaille
            {
                get
                {
                    if (_Lot["diclottaille"] == null)
                        _Lot["diclottaille"] = new Dictionary<int, TClassTable>();
                    return (Dictionary<int, TClassTable>)_Lot["diclottaille"];
                }
            }

            /// <summary>
            /// Changer la grille de taille utilisée. GetModeleGrilleTaille() IsPrimaryKey doit être porté à false.
            /// </summary>
            /// <param name="No_GrilleTaille">Le numéro de la grille de taille ou null. Seulement si elle peut être modifié sans qu'il y ait d'erreur</param>
            public void SetGrilleTaille(ContexteMetier ContexteMetier, long? No_GrilleTaille)
            {
                // The size grid of a saved bundle is never changed. Changing the grid clears the
                // size rows, and they are then rebuilt from the new grid.
                if (_Lot.IsPrimaryKey)
                    return;
                TClassTables LotTaille = _Lot.GetTables("lottaille");
                if (No_GrilleTaille != ModeleLot.GetModeleGrilleTaille())
                {
                    LotTaille.RemoveAll();
                    _DicLotTaille.Clear();
                }
                ModeleLot.SetModeleGrilleTaille(No_GrilleTaille);
                ModeleLot.GetTailles(ContexteMetier);
                _CalCulDicLotTaille();
                foreach (LotComposant _LotComposant in GetLotComposants())
                {
                    _LotComposant._SetGrilleUse();
                }
            }
            internal void _CalCulDicLotTaille()
            {
                _DicLotTaille.Clear();
                TClassTables LotTaille = _Lot.GetTables("lottaille");
                foreach (TClassTable _LotTaille in LotTaille)
                {
                    int OrdreTaille = ModeleLot.GetTaille((long)_LotTaille["no_libtaille"]).OrdreTaille;
                    _DicLotTaille.Add(OrdreTaille, _LotTaille);
                }

                // Every current size of the bundle model gets a size row, keyed by size order. The
                // components match on this same order.
                foreach (MetierModele.Taille Taille in ModeleLot.GetTaillesEncours())
                    if (!_DicLotTaille.ContainsKey(Taille.OrdreTaille))
                    {
                        TClassTable LotTailleTable = LotTaille.AddNewClassTable();
                        LotTailleTable["no_libtaille"] = Taille.No_LibTaille;
                        _DicLotTaille.Add(Taille.OrdreTaille, LotTailleTable);
                    }
            }


        }
        /// <summary>
        /// Les métiers lots des articles à regrouper avant de les commander
        /// </summary>
        public class LotComposant : MetierData
        {
            internal TClassTable _LotComposant;
            internal Lot _Lot;
            /// <summary>
            /// Le métier modele d'un lotcomposant pour faire des calcul ou les édites 
            /// </summary>
            public MetierModele ModeleComposant { get { return (MetierModele)_LotComposant["metiermodele"]; } internal set { _LotComposant["metiermodele"] = value; } }
            public int Qte { get { return (int)_LotComposant["qte"]; } set { _LotComposant["qte"] = value; } }
            public long No_Libtaille { get { return (long)_LotComposant["no_libtaille"]; } set { _LotComposant["no_libtaille"] = value; } }
            public long No_CritMod { get { return (long)_LotComposant["no_critmod"]; } set { _LotComposant["no_critmod"] = value; } }
            internal MagicNumber NoCritModMagicNumber { get { return _LotComposant.GetMagicField("no_critmod").GetMagicNumber(); } }
            public LotComposant(TClassTable lotcomposant, Lot Lot)
                : base(lotcomposant)
            {
                _LotComposant = lotcomposant;
                _Lot = Lot;
            }
            /// <summary>
            /// Retourne l'enssemble des LotComposantTaille;
            /// </summary>
            /// <returns></returns>
            public List<LotComposantTaille> GetLotComposantsTailles()
            {
                List<LotComposantTaille> LotComposantsTailles = new List<LotComposantTaille>();
                foreach (TClassTable tClassTable in _LotComposant.GetTables("lotcomposanttaille"))
                    LotComposantsTailles.Add(new LotComposantTaille(tClassTable, this));
                return LotComposantsTailles;
            }
            /// <summary>
            /// Retourne une taille Tableau avec label et no_lib grâce à un ordre de taille
            /// </summary>
            /// <param name="order">L'odre trié de la taille</param>
            /// <returns>Une tableau vide si Order non éligible, sinon un tableau avec deux valeurs : le label de la taille, et le no_libtaille de celle-ci</returns>
            public object[] GetTaille(int order)
            {
                MetierModele.Taille Taille = ModeleComposant.GetTailleOrder(order);
                if (Taille == null)
                    return new object[] { "", null };
                else
                    return new object[] { Taille.LibTaille, Taille.No_LibTaille };
            }
            internal Dictionary<int, TClassTable> _DicLotComposantTaille
            {
                get
                {
                    if (_LotComposant["diclottaille"] == null)
                        _LotComposant["diclottaille"] = new Dictionary<int, TClassTable>();
                    return (Dictionary<int, TClassTable>)_LotComposant["diclottaille"];
                }
            }
            internal void _SetGrilleUse()
            {
                // When the bundle has no size grid, the component sizes are left as they are.
                if (_Lot.ModeleLot.GetModeleGrilleTaille() == null)
                    return;
                TClassTables LotComposantTaille = _LotComposant.GetTables("lotcomposanttaille");
                LotComposantTaille.RemoveAll();
                _DicLotComposantTaille.Clear();
                // A component size is kept only if the bundle has a size at the same order. A
                // component size without a match is dropped.
                foreach (MetierModele.Taille Taille in ModeleComposant.GetTaillesEncours())
                    if (_Lot._DicLotTaille.ContainsKey(Taille.OrdreTaille))
                    {
                        TClassTable LotComposantNoTaille = LotComposantTaille.AddNewClassTable();
                        LotComposantNoTaille["no_libtaille"] = Taille.No_LibTaille;
                        LotComposantNoTaille.SetPointeurMemoire(_Lot._DicLotTaille[Taille.OrdreTaille], "no_lottaille");
                        _DicLotComposantTaille.Add(Taille.OrdreTaille, LotComposantNoTaille);
                    }
            }

            /// <summary>
            /// Défini la taille; si No_LibTaille != null
            /// </summary>
            /// <param name="Order">L'ordre de la taille</param>
            /// <param name="No_LibTaille">null pour supprimé la taille; la taille sinon</param>
            public void SetTaille(int Order, long? No_LibTaille)
            {
                // Passing null removes the size at this order. A new size is added only where the
                // bundle has that order.
                if (_DicLotComposantTaille.ContainsKey(Order))
                {
                    if (No_LibTaille == null)
                    {
                        _DicLotComposantTaille[Order].Delete();
                        _DicLotComposantTaille.Remove(Order);
                    }
                    else
                        _DicLotComposantTaille[Order]["no_libtaille"] = No_LibTaille;
                }
                else if (_Lot._DicLotTaille.ContainsKey(Order) && No_LibTaille != null)
                {
                    TClassTable LotComposantNoTaille = _LotComposant.GetTables("lotcomposanttaille").AddNewClassTable();
                    LotComposantNoTaille["no_libtaille"] = No_LibTaille;
                    LotComposantNoTaille.SetPointeurMemoire(_Lot._DicLotTaille[Order], "no_lottaille");
                    _DicLotComposantTaille.Add(Order, LotComposantNoTaille);
                }
            }
            internal MetierModele _LoadModele(ContexteMetier ContexteMetier)
            {
                ModeleComposant = MetierModele.LoadFromCritMod(ContexteMetier, No_CritMod);
                ModeleComposant.GetTailles(ContexteMetier);
                _DicLotComposantTaille.Clear();
                TClassTables LotComposantTaille = _LotComposant.GetTables("lotcomposanttaille");
                TClassTables LotTaille = _Lot._Lot.GetTables("lottaille");
                foreach (TClassTable _LotComposantTaille in LotComposantTaille)
                {
                    ModeleComposant.GetTaille((long)_LotComposantTaille["no_libtaille"]);
                    long no_lottaille = (long)_LotComposantTaille["no_lottaille"];
                    TClassTable _LotTaille = LotTaille.GetNo(no_lottaille);
                    // Component sizes whose bundle size row is missing are left out of the lookup.
                    if (_LotTaille != null)
                    {
                        MetierModele.Taille Taille = _Lot.ModeleLot.GetTaille((long)_LotTaille["no_libtaille"]);
                        _DicLotComposantTaille.Add(Taille.OrdreTaille, _LotComposantTaille);
                    }
                }

                return ModeleComposant;
            }
        }
        public class LotComposantTaille : MetierData
        {
            internal TClassTable _LotComposantTaille;
            internal LotComposant _LotComposant;
            public LotComposantTaille(TClassTable LotComposantTaille, LotComposant LotComposant)
                : base(LotComposantTaille)
            {
                _LotComposantTaille = LotComposantTaille;
                _LotComposant = LotComposant;
            }
        }
        /// <summary>
        /// Lot Prix dont ses prix sont défaqués pour un magasin
        /// </summary>
        public class LotPrix : MetierData
        {
            internal TClassTable _LotPrix;
            private Lot _Lot;
            /// <summary>
            /// Autoriser pour un magasin de défalquer les prix
            /// </summary>
            public Boolean Autoriser { get { return (bool)_LotPrix["autoriser"]; } set { _LotPrix["autoriser"] = value; } }
            /// <summary>
            /// Le prix pour le modèle indiqué
            /// </summary>
            public decimal PV { get { return (decimal)_LotPrix["pv"]; } set { _LotPrix["pv"] = value; } }
            /// <summary>
            /// Le numéro d'article dans le stock du modèle correspondant au lot et au magasin indiqué
            /// </summary>
            public long No_Article { get { return (long)_LotPrix["no_article"]; } set { _LotPrix["no_article"] = value; } }
            /// <summary>
            /// Le stock actuel de l'article
            /// </summary>
            public int Stock { get { TClassTable tClassTable = _LotPrix.GetTable("article"); if (tClassTable != null && tClassTable["stock"] != null) return (int)_LotPrix.GetTable("article")["stock"]; return 0; } }

            internal LotPrix(TClassTable lotprix, Lot Lot)
                : base(lotprix)
            {
                _LotPrix = lotprix;
                _Lot = Lot;
            }
            /// <summary>
            /// Le lot
            /// </summary>
            public Lot Lot { get { return _Lot; } }
            /// <summary>
            /// Le métier magasin
            /// </summary>
            public Magasins.Magasin Magasin { get { return (Magasins.Magasin)_LotPrix["magasin"]; } }
            /// <summary>
            /// Le métier Taille
            /// </summary>
            public MetierModele.Taille Taille { get { return (MetierModele.Taille)_LotPrix["taille"]; } }
            /// <summary>
            /// Défini  la prochaine quantité à ajouter au stock 
            /// Si elle est supérieur à la stock maximum de tous les composants qté tri
            /// si la qté lotplan est à 1 on prend le compst avec le stock le plus haut
            /// sinon on prend le stock le plus bas
            /// </summary>
            public int NewQte
            {
                get
                {
                    if (_LotPrix["newqte"] == null)
                        return Stock;
                    return (int)_LotPrix["newqte"];
                }
                set
                {
                    // The value is clamped after it is stored. It is capped at the stock the
                    // components allow, and a negative value is raised to 0, so no more than the
                    // current bundle stock is removed. For example, with a stock of 4, setting -10 gives 0.
                    _LotPrix["newqte"] = value;
                    int QteMax = CalculQteStock();
                    if (NewQte > QteMax)
                        _LotPrix["newqte"] = QteMax;
                    else if (NewQte < 0)
                        _LotPrix["newqte"] = 0;
                }
            }

            /// <summary>
            /// La qté à ajouter au stock.
            /// </summary>
            internal int QteReception { get { return NewQte - Stock; } }

            /// <summary>
            /// Défini la prochain Prix; rafrachi ou prend la valeur PV du modele si evol < 100
            /// </summary>
            public decimal NewPv
            {
                get
                {
                    if (_LotPrix["newpv"] == null)
                    {
                        TClassTable tClassTable = _LotPrix.GetTable("article");
                        if (tClassTable != null && tClassTable["stock"] != null)
                        {
                            string PvxX = "pva";
                            // Shops marked enpvht use the price before tax, so the bundle price
                            // and the component total are compared on the same basis.
                            if (_Lot._MetierLotPlan._Magasins.GetMagasin((long)_LotPrix["no_magasin"]).enpvht)
                                PvxX = "pvaht";
                            _LotPrix["newpv"] = tClassTable[PvxX];
                            // The percentage is the discount against the summed component prices.
                            // For example, a bundle price of 18 against a component total of 20
                            // gives 1 - 18/20 = 0.10. When the total is zero, the division is
                            // skipped and the percentage stays at 0.
                            decimal PvTotal = CalculQtePV();
                            if (PvTotal != 0 && _LotPrix["newpv"] != null)
                                _LotPrix["p100"] = 1 - ((decimal)_LotPrix["newpv"] / PvTotal);
                            else
                                _LotPrix["p100"] = 0m;
                        }
                        else
                        {
                            _LotPrix["newpv"] = 0m;
                            _LotPrix["p100"] = 0m;
                        }
                    }
                    return (decimal)_LotPrix["newpv"];

                }
                set { _LotPrix["newpv"] = value; }
            }

            /// <summary>
            /// Défini le pourcentage d'evolution par défaut 0
            /// </summary>
            public decimal P100
            {
                get
                {
                    if (_LotPrix["p100"] == null)
                        return 0m;
                    return (decimal)_LotPrix["p100"];
                }
                set { _LotPrix["p100"] = value; }
            }
            /// <summary>
            /// Retourne le stock calculée grâce à la qté de chaque composant
            /// </summary>
            /// <returns>Le stock calculée grâce à la qté de chaque composant</returns>
            public int CalculQteStock()
            {
                List<KeyValuePair<LotComposant, TClassTable>> LotArticles = (List<KeyValuePair<LotComposant, TClassTable>>)_LotPrix["lotarticle"];
                if (_Lot.Qte > 1)
                {
                    foreach (KeyValuePair<LotComposant, TClassTable> LotArticle in LotArticles)
                    {
                        // With a bundle quantity above one, only the first component found in
                        // stock counts, and its stock is divided by the bundle quantity with
                        // integer division. For example, a stock of 7 with a quantity of 3 gives 2
                        // bundles, and a stock of 2 with a quantity of 3 gives 0.
                        if (LotArticle.Value.IsPrimaryKey && (int)LotArticle.Value["stock"] > 0)
                            return ((int)LotArticle.Value["stock"]) / _Lot.Qte;
                    }
                    return 0;
                }
                else
                {
                    // For a multi-component bundle, the result is the smallest value of component
                    // stock divided by component quantity. For example, stocks of 10 and 9 with
                    // quantities of 2 and 3 give min(5, 3) = 3. Components with a quantity of zero
                    // are skipped, which also avoids a division by zero.
                    int StockMax = int.MaxValue;
                    foreach (KeyValuePair<LotComposant, TClassTable> LotArticle in LotArticles)
                    {
                        if (LotArticle.Key.Qte != 0)
                        {
                            if (LotArticle.Value.IsPrimaryKey)
                            {
                                int NewStockMax = (int)LotArticle.Value["stock"] / LotArticle.Key.Qte;
                                if (StockMax > NewStockMax)
                                    StockMax = NewStockMax;
                            }
                            else
                            {
                                // A component article that is not stored yet has no stock, so no
                                // bundle can be built and the result falls to zero.
                                StockMax = 0;
                                break;
                            }
                        }

                    }
                    // If every component has a quantity of zero, the maximum stays at int.MaxValue
                    // and the method returns 0, not an unbounded stock.
                    if (StockMax != int.MaxValue && StockMax > 0)
                        return StockMax;
                }
                return 0;
            }
            /// <summary>
            /// Retourne le prixt de vente calculée grâce à la qte et au prix de chaque composant
            /// </summary>
            /// <returns>le prixt de vente calculée grâce à la qte et au prix de chaque composant </returns>
            public decimal CalculQtePV()
            {
                List<KeyValuePair<LotComposant, TClassTable>> LotArticles = (List<KeyValuePair<LotComposant, TClassTable>>)_LotPrix["lotarticle"];
                string PvxX = "pva";
                if (_Lot._MetierLotPlan._Magasins.GetMagasin((long)_LotPrix["no_magasin"]).enpvht)
                    PvxX = "pvaht";

                if (_Lot.Qte > 1)
                {
                    foreach (KeyValuePair<LotComposant, TClassTable> LotArticle in LotArticles)
                    {
                        if (LotArticle.Value.IsPrimaryKey)
                            return (decimal)LotArticle.Value[PvxX] * _Lot.Qte;
                    }
                    return 0;
                }
                else
                {
                    decimal PvTotal = 0;
                    foreach (KeyValuePair<LotComposant, TClassTable> LotArticle in LotArticles)
                    {
                        if (LotArticle.Value.IsPrimaryKey)
                            PvTotal += (decimal)LotArticle.Value[PvxX] * LotArticle.Key.Qte;
                        else
                        {
                            PvTotal = 0;
                            break;
                        }
                    }

                    return PvTotal;
                }
            }
            /// <summary>
            /// Retourne le pamp calculée grâce à la qte et au prix de chaque composant
            /// </summary>
            /// <returns>le pamp calculée grâce à la qte et au prix de chaque composant </returns>
            public decimal CalculQtePamp()
            {
                // This follows the same rules as CalculQtePV, but uses the pamp field. Price type
                // does not matter here.
                List<KeyValuePair<LotComposant, TClassTable>> LotArticles = (List<KeyValuePair<LotComposant, TClassTable>>)_LotPrix["lotarticle"];
                string PampxX = "pamp";
                
                if (_Lot.Qte > 1)
                {
                    foreach (KeyValuePair<LotComposant, TClassTable> LotArticle in LotArticles)
                    {
                        if (LotArticle.Value.IsPrimaryKey)
                            return (decimal)LotArticle.Value[PampxX] * _Lot.Qte;
                    }
                    return 0;
                }
                else
                {
                    decimal PampTotal = 0;
                    foreach (KeyValuePair<LotComposant, TClassTable> LotArticle in LotArticles)
                    {
                        if (LotArticle.Value.IsPrimaryKey)
                            PampTotal += (decimal)LotArticle.Value[PampxX] * LotArticle.Key.Qte;
                        else
                        {
                            PampTotal = 0;
                            break;
                        }
                    }

                    return PampTotal;
                }
            }
        }
        private class Ref_LotPlan : TRefTable
        {
            public Ref_LotPlan()
                : base("lotplan")
            {
                EvConstruction += delegate(object sender, EventArgsConstruction e)
                {
                    new TClassTables(e.Parent, new Ref_LotPlanMagasin());
                    new TClassTables(e.Parent, new Ref_Lot());
                    new TClassTables(e.Parent, new Ref_PromoGroup());
                };
            }
            private class Ref_LotPlanMagasin : TRefTable
            {
                public Ref_LotPlanMagasin()
                    :base("lotplanmagasin")
                {
                    TypeInsWrite = TypeInsWrite.LectureMagic;
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        new TClassTable(e.Parent, new Ref_Magasin());
                        e.Parent.SetLecture("quarantaine", (int)(TypeQuarantaine.IsVivant));
                    };
                }
            }
            private class Ref_Lot : TRefTable
            {
                public Ref_Lot()
                    : base("lot", TypeRW.TableReadWrite)
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        new TClassTables(e.Parent, new Ref_LotTaille());
                        new TClassTables(e.Parent, new Ref_LotComposant());
                        // A new lot starts with a bundle quantity of 1.
                        e.Parent["qte"] = 1;
                    };
                }
            }
            private class Ref_LotPrix : TRefTable
            {
                public Ref_LotPrix()
                    : base("lotprix")
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        new TClassTable(e.Parent, new MetierModele.Ref_Article());
                    };
                }

            }
            private class Ref_LotTaille : TRefTable
            {
                public Ref_LotTaille()
                    : base("lottaille")
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        new TClassTables(e.Parent, new Ref_LotPrix());
                    };
                }
            }
            private class Ref_LotComposant : TRefTable
            {
                public Ref_LotComposant()
                    : base("lotcomposant")
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        new TClassTables(e.Parent, new Ref_LotComposantTaille());
                    };
                }
            }
            private class Ref_LotComposantTaille : TRefTable
            {
                public Ref_LotComposantTaille()
                    : base("lotcomposanttaille")
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                    };
                }

            }
            private class Ref_Magasin : TRefTable
            {
                public Ref_Magasin()
                    : base("magasin")
                {
                    TypeRW = TypeRW.TableLecture;
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        e.Parent.Comportement.ForceAll(TypeRW.Ignore);
                        e.Parent.Comportement.Force(TypeRW.TableLecture, "no_magasin", "quarantaine");
                        e.Parent.SetLecture("quarantaine", (int)(TypeQuarantaine.IsVivant));
                    };
                }
            }
            private class Ref_PromoGroup : TRefTable
            {
                public Ref_PromoGroup()
                    : base("promogroup", TypeRW.TableReadWrite)
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        new TClassTables(e.Parent, new Ref_PromoUnite());
                        e.Parent["vterfs"] = true;
                        e.Parent["solde"] = false;
                        e.Parent["isnonlimite"] = false;
                        e.Parent["libelle"] = "";
                        e.Parent["pourcentage"] = 0m;
                        e.Parent["isfixe"] = false;
                        e.Parent["pvfixe"] = 0m;
                        e.Parent["isdernier"] = false;
                        e.Parent["isroundeuro"] = false;
                    };
                }
            }
            private class Ref_PromoUnite : TRefTable
            {
                public Ref_PromoUnite()
                    : base("promounite")
                {
                    EvConstruction += delegate(object sender, EventArgsConstruction e)
                    {
                        e.Parent["qte"] = 0;
                        e.Parent.SetLecture("quarantaine", (int)(TypeQuarantaine.IsVivant));
                    };
                }
            }

        }
        /// <summary>
        /// Sélection d'un ou plusieurs promogroup; le group est sur et vente RFS, non solde, non dernier prix. Plus sont pourcentage évolue, moins il est prioritaire.
        /// Il y au moins un promounit qui est utilisé par ce groupe. Le groupe designe quels articles sont inlus dans la remise par son flux xml.
        /// En cas de conflit de pourcentage, le pv le plus fort est réenregistré.
        /// </summary>
        public class PromoGroup : MetierData
        {
            internal TClassTable _PromoGroup;

            /// <summary>
            /// Le pourcentage d'évolution du PV du modèle
            /// </summary>
            public decimal Pourcentage { get { return  (decimal)_PromoGroup["pourcentage"] * 100; } set { _PromoGroup["pourcentage"] = value / 100; } }
            /// <summary>
            /// Le label facultatif à afficher aux clients
            /// </summary>
            public string Libelle { get { return (string)_PromoGroup["libelle"]; } set { _PromoGroup["libelle"] =  value; } }
            /// <summary>
            /// Autorisé à la vente RFS
            /// </summary>
            public bool VteRFS { get { return (bool)_PromoGroup["vterfs"]; } set { _PromoGroup["vterfs"] = value; } }
            /// <summary>
            /// Article soldé ou non soldé
            /// </summary>
            public bool Solde { get { return (bool)_PromoGroup["solde"]; } set { _PromoGroup["solde"] = value; } }
            /// <summary>
            /// La remise est en non limité en qté (si false nécéssite qté vendu + 2 pour que le prix appliqué soit normal)
            /// </summary>
            public bool IsNonLimite { get { return (bool)_PromoGroup["isnonlimite"]; } set { _PromoGroup["isnonlimite"] = value; } }
            /// <summary>
            /// La promo est en prix fixe ou évolution relatif
            /// </summary>
            public bool IsFixe { get { return (bool)_PromoGroup["isfixe"]; } set { _PromoGroup["isfixe"] = value; } }
            /// <summary>
            /// Le prix fixe s'il est relatif au pv
            /// </summary>
            public decimal PvFixe { get { return (decimal)_PromoGroup["pvfixe"]; } set { _PromoGroup["pvfixe"] = value; } }
            /// <summary>
            /// Promo sur le dernier PV enregistré
            /// </summary>
            public bool IsDernier { get { return (bool)_PromoGroup["isdernier"]; } set { _PromoGroup["isdernier"] = value; } }
            /// <summary>
            /// Si le PV est positionné à la demi euro près
            /// </summary>
            public bool IsRoundEuro { get { return (bool)_PromoGroup["isroundeuro"]; } set { _PromoGroup["isroundeuro"] = value; } }
            /// <summary>
            /// Si la remise est traduite en montant
            /// </summary>
            public bool RemiseMontant { get { return (bool?)_PromoGroup["remisemontant"] ?? false; } set { _PromoGroup["remisemontant"] = value; } }
            /// <summary>
            /// Montant de base pour les remises en montant
            /// </summary>
            public decimal MontantBase { get { return (decimal?)_PromoGroup["montantbase"] ?? 0; } set { _PromoGroup["montantbase"] = value; } }
            /// <summary>
            /// Montant de la remise pour les remises en montant
            /// </summary>
            public decimal MontantRemise { get { return (decimal?)_PromoGroup["montantremise"] ?? 0; } set { _PromoGroup["montantremise"] = value; } }
            /// <summary>
            /// Si toute les quantités doivent s'activer sur la base, la remise ou des ristournes
            /// </summary>
            public bool Tousles { get { return (bool?)_PromoGroup["tousles"] ?? false; } set { _PromoGroup["tousles"] = value; } }
            /// <summary>
            /// Si l'objet a été modifié
            /// </summary>
            public bool IsModif { get { return _PromoGroup.IsModification; } }

            internal PromoGroup(TClassTable PromoGroup)
                : base(PromoGroup)
            {
                _PromoGroup = PromoGroup;
            }
            /// <summary>
            /// Retourne l'enssemble des unités de promo
            /// </summary>
            /// <returns>Retourne l'enssemble des unités de promo</returns>
            public List<PromoUnite> GetPromoUnites()
            {
                List<PromoUnite> PromoUnites = new List<PromoUnite>();
                foreach (TClassTable tClassTable in _PromoGroup.GetTables("promounite").A_Afficher)
                    PromoUnites.Add(new PromoUnite(tClassTable));
                return PromoUnites;
            }
            /// <summary>
            /// Ajouter un promo unite
            /// </summary>
            /// <returns></returns>
            public PromoUnite AddPromoUnite()
            {
                return new PromoUnite(_PromoGroup.GetTables("promounite").AddNewClassTable());
            }

            public static Instruction Delete(string No_PromoUnite, string Quarantaine)
            {
                TypeQuarantaine TypeQuarantaine = TypeQuarantaine.IsQuarantaine;
                // Any value other than "0" sets the row as active, and "0" puts it in quarantine.
                if (Quarantaine != "0")
                    TypeQuarantaine = TypeQuarantaine.IsVivant;

                return new InstructionQuarantaine("promogroup", No_PromoUnite, TypeQuarantaine);
            }
        }
    }
}
