/*
 * Builds the display rows of a stock movement's transfer grid for one emitting store, with one
 * block of rows for the emitter and one block per destination store, and also answers questions
 * about sizes, order quantities and product life. GetTransferts first makes sure a movement header
 * exists for each store pair through AddEnteteTransfert. It then appends MvtTransfert rows whose
 * layout and sign depend on the configured movement type and on whether requests are driven by
 * orders. GetTransferts stores the emitter block's row count in _NLigne, which GetNbParMagasin
 * returns afterwards. Size data is cached in _Listaille under MutexRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepMetier;
using TemplateObjet;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        #region Membres
        // Fields declared in MetierMvt.cs and MetierMvt.Constructeur.cs (initialised there).
        
        #endregion
        #region Property

        // allMagasinPrix: MetierMvt.DetailsEtPrix.cs (by the movement's sub-type).
        #endregion
        public MvtTransfert.TypeLigneAffiche AutoTypeLigneAffiche(MvtTransfert.TypeLigneAffiche TypeLigne)
        {
            // Only when requests are driven by transfer orders are the order-quantity flags tied
            // to the stock flags; otherwise the caller's flags are returned unchanged.
            if (IsRecCdeParTra(null))
            {
                // The order columns follow the Stock column: asking for Stock adds both order
                // totals, and leaving Stock out removes them even if the caller set them.
                if ((TypeLigne & MvtTransfert.TypeLigneAffiche.Stock) == MvtTransfert.TypeLigneAffiche.Stock)
                {
                    TypeLigne |= MvtTransfert.TypeLigneAffiche.QtTotalCdeTra;
                    TypeLigne |= MvtTransfert.TypeLigneAffiche.QtCdeTra;
                }
                else
                {
                    TypeLigne &= ~MvtTransfert.TypeLigneAffiche.QtTotalCdeTra;
                    TypeLigne &= ~MvtTransfert.TypeLigneAffiche.QtCdeTra;
                }
                // The same rule holds for the remaining-order flags and StockFin. For example,
                // Stock without StockFin gives Stock plus QtTotalCdeTra and QtCdeTra, with both
                // Res flags cleared.
                if ((TypeLigne & MvtTransfert.TypeLigneAffiche.StockFin) == MvtTransfert.TypeLigneAffiche.StockFin)
                {
                    TypeLigne |= MvtTransfert.TypeLigneAffiche.QtTotalCdeTraRes;
                    TypeLigne |= MvtTransfert.TypeLigneAffiche.QtCdeTraRes;
                }
                else
                {
                    TypeLigne &= ~MvtTransfert.TypeLigneAffiche.QtTotalCdeTraRes;
                    TypeLigne &= ~MvtTransfert.TypeLigneAffiche.QtCdeTraRes;
                }
                
            }
            
            return TypeLigne;
        }



        /// <summary>
        /// Number of rows per store. Once GetTransferts has built a stock or internal-order grid,
        /// this is the emitter block size it saved in _NLigne.
        /// </summary>
        public int GetNbParMagasin(MvtTransfert.TypeLigneAffiche TypeLigne)
        {
            // _NLigne stays 0 before any GetTransferts call and after one for quotes, client
            // orders or sales. In those cases the count comes from the display flags instead.
            if (_NLigne==0)
            {
                TypeLigne = this.AutoTypeLigneAffiche(TypeLigne);
                int Result = 0;
                // Counts every enum value whose bits are all present in the adjusted flags, so a
                // defined value that combines several flags is counted too when all of them are
                // set.
                foreach (MvtTransfert.TypeLigneAffiche item in Enum.GetValues(typeof(MvtTransfert.TypeLigneAffiche)))
                {
                    if ((TypeLigne & item) == item) Result++;

                }
                // The post-increment does not change the returned value, so the plain count is
                // returned.
                return Result++;
            } else
                return _NLigne;
        }


        /// <summary>
        /// Convert.ToInt64 throws on text that is not a number, and a null string converts to 0. A
        /// store number missing from _HashMagasin then yields an empty list.
        /// </summary>
        public List<MvtTransfert> GetTransferts(string NoMagasinEmetteur, MvtTransfert.TypeLigneAffiche TypeLigne, bool Retrie=false)
        {
           return GetTransferts(Convert.ToInt64(NoMagasinEmetteur), TypeLigne, Retrie);
        }



        /// <summary>
        /// True when _DicCritModMagPosTailleQteCde holds order quantities for this critmod in the
        /// given store. A null no_critmod or a missing key at either level gives false.
        /// </summary>
        private bool IsCdeDansMagasin(TClassTable Critmod, long No_Magasin)
        {
            if (Critmod["no_critmod"] != null)
            {
                // The unboxing cast needs the stored value to be a long.
                long No_CritMod = (long)Critmod["no_critmod"];
                if (_DicCritModMagPosTailleQteCde.ContainsKey(No_CritMod))
                {
                    if (_DicCritModMagPosTailleQteCde[No_CritMod].ContainsKey(No_Magasin))
                    {

                        return true;
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// True when the critmod's order quantities are recorded for exactly one store. False when
        /// it has no entry or more than one store.
        /// </summary>
        public bool IsCdeDansMagasinUnique(TClassTable Critmod)
        {
            if (Critmod["no_critmod"] != null)
            {
                long No_CritMod = (long)Critmod["no_critmod"];
                if (_DicCritModMagPosTailleQteCde.ContainsKey(No_CritMod))
                {
                    if (_DicCritModMagPosTailleQteCde[No_CritMod].Count==1)
                    {

                        return true;
                    }
                }
            }
            return false;

        }



        


        /// <summary>
        /// Product life data for the current model, filled by ReLoadVieProduit.
        /// </summary>
        public MetierModele.VieProduit VieProduit { get; internal set; }

        /// <summary>
        /// Recomputes VieProduit over every critmod of the loaded model and the stores in
        /// _Magasins, with DateRef passed through as given.
        /// </summary>
        public void ReLoadVieProduit(ContexteMetier ContexteMetier, MetierModele.ModeleSuivi ModeleSuivi,DateTime? DateRef=null)
        {
            if (_ModeleEnCours!=null)
            {
                List<long> ListeCritMod = new List<long>();
                foreach (TClassTable itemCritMod in _ModeleEnCours.GetTables("critmod"))
                {
                    // Every critmod row is expected to carry a long no_critmod. A null value would
                    // fail the unboxing cast here.
                    ListeCritMod.Add((long)itemCritMod["no_critmod"]);
                }
                VieProduit = MetierModele.CalCulVieProduit(ContexteMetier, ModeleSuivi, ListeCritMod, _Magasins, DateRef);
            } else
            {
                // Without a loaded model the property still gets an object: an empty list in
                // VieCollection mode, whatever ModeleSuivi was passed.
                VieProduit = new MetierModele.VieProduit(MetierModele.ModeleSuivi.VieCollection, new List<MetierModele.InfoVieProduit>());
            }
        }

        public List<MvtTransfert> GetTransferts(long NoMagasinEmetteur, MvtTransfert.TypeLigneAffiche TypeLigne, bool Retrie=false)
        {
            // The list is created with the adjusted flags, so the early returns below still hand
            // back a correctly configured empty list.
            var Result = new ListMvtTransfert(AutoTypeLigneAffiche(TypeLigne));
            if (_ModeleEnCours == null)
                return Result;
            if (!_HashMagasin.Contains(NoMagasinEmetteur))
                return Result;
            TClassTable CritmodMin=null;
            // Only the model's first critmod is used for every row. It stays null when the model
            // has no critmod.
            foreach (TClassTable Critmod in _ModeleEnCours.GetTables("critmod"))
            {
                CritmodMin = Critmod;
                break;

            }
            _MvtEnt.GetTables("mvtmagasin");
            List<long> Destinataire = new List<long>();

            // First pass: creates the movement headers. For stock and internal movements, each
            // header links the emitter to one other store, and the emitter itself is included only
            // when allMagasinPrix is set. For quotes, client orders and sales, each store gets its
            // own header with no receiver.
            switch (GetMvtEntTypeEntConfiguration())
            {
                case TypeRealMvt.CommandeInterne :
                case TypeRealMvt.ReceptionStock:
                case TypeRealMvt.EmissionStock:
                    foreach (long Magasin in _HashMagasin)
                    {
                        if ((NoMagasinEmetteur != Magasin) || (allMagasinPrix))
                        {
                            MagicNumber Destination;
                            MagicNumber MagEntDest;
                            AddEnteteTransfert(NoMagasinEmetteur, Magasin, out Destination, out MagEntDest);

                            // The emitter is never added as a destination, even when it received
                            // its own header through allMagasinPrix.
                            if (NoMagasinEmetteur != Magasin)
                                Destinataire.Add(Magasin);
                        }
                    }
                    break;
                case TypeRealMvt.Devis:
                case TypeRealMvt.CommmandeClient:
                case TypeRealMvt.VenteClient:
                    foreach (long Magasin in _HashMagasin)
                    {
                        MagicNumber Destination;
                        MagicNumber MagEntDest;
                        AddEnteteTransfert(Magasin, null, out Destination, out MagEntDest);
                        Destinataire.Add(Magasin);
                    }
                    break;
              
            }
           
            //On tri les mags par nom alphabétique
            Destinataire.Sort(new _SortSaisie(this));
            // Decides whether the grid shows the order-driven rows (order totals and their
            // remainders) between Stock and StockFin.
            bool DemandeParCde = this.IsRecCdeParTra();
            // Reset so that a movement type that builds no emitter block leaves _NLigne at 0 for
            // GetNbParMagasin.
            _NLigne = 0;
            switch (GetMvtEntTypeEntConfiguration())
            {
                case TypeRealMvt.EmissionStock:
                case TypeRealMvt.ReceptionStock:
                    // Emitter rows carry a debit sense, or no sense at all when requests come from
                    // orders.
                    SensMvt SensEntree = SensMvt.Debit;
                    if (DemandeParCde)
                        SensEntree = SensMvt.Aucun;
                    
                    Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Cde, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                    Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QciM, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                    Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Liv, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                    Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.PerfVte, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                    Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Vte, NoMagasinEmetteur, CritmodMin, (int)SensEntree));

                    MvtTransfert StockIn = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Stock, NoMagasinEmetteur, CritmodMin, (int)SensEntree);
                    Result.Add(StockIn);

                    // StockOut is created here but added after the request rows, so that the
                    // Demande rows can already reference it.
                    MvtTransfert StockOut = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.StockFin, NoMagasinEmetteur, CritmodMin, (int)SensEntree);

                    if (DemandeParCde)
                    {
                        // When requests are order-driven, destination Demande rows link to the
                        // order total instead of the emitter's Stock row.
                        MvtTransfert TotalCde = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtTotalCdeTra, NoMagasinEmetteur, CritmodMin, (int)SensEntree);
                        Result.Add(TotalCde);
                        StockIn = TotalCde;

                        // The emitter shows its own order rows only when it has orders for this
                        // critmod and the orders are not held by a single store.
                        bool CdeDansMag = (IsCdeDansMagasin(CritmodMin, NoMagasinEmetteur) && !IsCdeDansMagasinUnique(CritmodMin));


                        if (CdeDansMag)
                        {
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtCdeTra, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                        }

                        // The emitter's Demande row is linked to the order total and to the final
                        // stock row.
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, NoMagasinEmetteur, CritmodMin, (int)SensEntree, NoMagasinEmetteur, true, TotalCde, StockOut));
                        
                        if (CdeDansMag)
                        { 
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtCdeTraRes, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                        }
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtTotalCdeTraRes, NoMagasinEmetteur, CritmodMin, (int)SensEntree));

                    }
                    else
                    {
                       
                       Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                    }
                    Result.Add(StockOut);
                 
                    Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QteStockFinAttente, NoMagasinEmetteur, CritmodMin, (int)SensEntree));
                    // Emitter block size. Without order-driven requests it is 9 rows: five history
                    // rows, Stock, Demande, StockFin and QteStockFinAttente. With order-driven
                    // requests it is 11 rows, or 13 when the emitter's own order rows are shown.
                    _NLigne = Result.Count;
                    
                    // Each destination follows in the sorted order, with sense 1 and a reference
                    // to the emitter. A block has 9 rows, plus QtCdeTra and QtCdeTraRes when that
                    // store has orders for the critmod.
                    foreach (long Magasin in Destinataire)
                    {
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Cde, Magasin, CritmodMin, 1));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QciM, Magasin, CritmodMin, 1));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Liv, Magasin, CritmodMin, 1));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.PerfVte, Magasin, CritmodMin, 1));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Vte, Magasin, CritmodMin, 1));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Stock, Magasin, CritmodMin, 1, NoMagasinEmetteur));
                        bool CdeDansMag = IsCdeDansMagasin(CritmodMin, Magasin);
                        if (CdeDansMag)
                        {
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtCdeTra, Magasin, CritmodMin, 1, NoMagasinEmetteur));
                        }
                        // Every destination Demande row shares the same emitter rows, StockIn and
                        // StockOut, as its links.
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, Magasin, CritmodMin, 1, NoMagasinEmetteur, true, StockIn, StockOut));
                        if (CdeDansMag)
                        {
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtCdeTraRes, Magasin, CritmodMin, 1, NoMagasinEmetteur));
                        }
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.StockFin, Magasin, CritmodMin, 1, NoMagasinEmetteur));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QteStockFinAttente, Magasin, CritmodMin, 1, NoMagasinEmetteur));
                    }

                    break;

                // Internal orders use sense 0 throughout. StockIn and StockOut reuse the variables
                // declared in the section above, so both must be assigned again here.
                case TypeRealMvt.CommandeInterne:
                    {
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Cde, NoMagasinEmetteur, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QciM, NoMagasinEmetteur, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Liv, NoMagasinEmetteur, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.PerfVte, NoMagasinEmetteur, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Vte, NoMagasinEmetteur, CritmodMin, 0));
                        StockIn = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Stock, NoMagasinEmetteur, CritmodMin, 0);
                        Result.Add(StockIn);

                        StockOut = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.StockFin, NoMagasinEmetteur, CritmodMin, 0);
                        MvtTransfert TotalCde = null;
                        MvtTransfert TotalCdeRes = null;

                        if (DemandeParCde)
                        {
                            TotalCde = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtTotalCdeTra, NoMagasinEmetteur, CritmodMin, 0);
                            StockIn = TotalCde;
                            Result.Add(TotalCde);
                            bool CdeDansMag = (IsCdeDansMagasin(CritmodMin, NoMagasinEmetteur) && !IsCdeDansMagasinUnique(CritmodMin));
                            if (CdeDansMag)
                            {
                                Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtCdeTra, NoMagasinEmetteur, CritmodMin, 0));
                            }

                            // In this case the emitter's Demande row has no linked rows.
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, NoMagasinEmetteur, CritmodMin, 0));
                            if (CdeDansMag)
                            {
                                Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtCdeTraRes, NoMagasinEmetteur, CritmodMin, 0));
                            }
                            TotalCdeRes = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QtTotalCdeTraRes, NoMagasinEmetteur, CritmodMin, 0);
                            Result.Add(TotalCdeRes);

                        }
                        else
                        {
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, NoMagasinEmetteur, CritmodMin, 0));
                        }
                        Result.Add(StockOut);
                        // From here on, destination Demande rows link to the order total and to
                        // the remaining-order total instead of Stock and StockFin. StockOut is
                        // swapped only after the real StockFin row has been added.
                        if (DemandeParCde)
                            StockOut = TotalCdeRes;
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QteStockFinAttente, NoMagasinEmetteur, CritmodMin, 0));
                      
                        _NLigne = Result.Count;
                        
                        // Destination blocks here are always 9 rows. No per-store order rows are
                        // added.
                        foreach (long Magasin in Destinataire)
                        {
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Cde, Magasin, CritmodMin, 0));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QciM, Magasin, CritmodMin, 0));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Liv, Magasin, CritmodMin, 0));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.PerfVte, Magasin, CritmodMin, 0));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Vte, Magasin, CritmodMin, 0));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Stock, Magasin, CritmodMin, 0, NoMagasinEmetteur));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, Magasin, CritmodMin, 0, NoMagasinEmetteur, true, StockIn, StockOut));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.StockFin, Magasin, CritmodMin, 0, NoMagasinEmetteur));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QteStockFinAttente, Magasin, CritmodMin, 0, NoMagasinEmetteur));
                        }
                        break;
                    }
                    
                // Quotes and client orders have no emitter block, and every store, including the
                // one passed in, gets its own block. Each Demande row is linked to that store's
                // own Stock and StockFin rows.
                case TypeRealMvt.Devis:
                case TypeRealMvt.CommmandeClient:
                    foreach (long Magasin in Destinataire)
                    {
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Cde, Magasin, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QciM, Magasin, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Liv, Magasin, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.PerfVte, Magasin, CritmodMin, 0));
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Vte, Magasin, CritmodMin, 0));
                        MvtTransfert StockIncommande = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Stock, Magasin, CritmodMin, 0);
                        Result.Add(StockIncommande);
                        MvtTransfert StockFincommande = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.StockFin, Magasin, CritmodMin, 0);
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, Magasin, CritmodMin, 0, null, true, StockIncommande, StockFincommande));

                        
                        // StockFin is added after Demande, following the same order as the other
                        // cases.
                        Result.Add(StockFincommande);
                        Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QteStockFinAttente, Magasin, CritmodMin, 0));


                    }
                    break;
                case TypeRealMvt.VenteClient:
                    {
                        // Sales use sense -1, except for the RetrocessionAvoir sub-type, which
                        // uses +1. The local integer shadows the SensMvt type name.
                        int SensMvt = -1;
                        if (GetMvtEntSousTypeConfiguration() == TypeUniversalMvt.RetrocessionAvoir)
                            SensMvt = 1;
                        foreach (long Magasin in Destinataire)
                        {
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Cde, Magasin, CritmodMin, (int)SensMvt));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QciM, Magasin, CritmodMin, (int)SensMvt));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Liv, Magasin, CritmodMin, (int)SensMvt));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.PerfVte, Magasin, CritmodMin, (int)SensMvt));
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Vte, Magasin, CritmodMin, (int)SensMvt));
                            MvtTransfert StockIncommande = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Stock, Magasin, CritmodMin, (int)SensMvt);
                            Result.Add(StockIncommande);
                            MvtTransfert StockFincommande = new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.StockFin, Magasin, CritmodMin, (int)SensMvt);
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.Demande, Magasin, CritmodMin, (int)SensMvt, null, true, StockIncommande, StockFincommande));

                            Result.Add(StockFincommande);
                            Result.Add(new MvtTransfert(this, MvtTransfert.TypeLigneAffiche.QteStockFinAttente, Magasin, CritmodMin, (int)SensMvt));
                        }

                        break;
                    }
            }
            // Without Retrie the list stays in build order: emitter block first, then the
            // destinations in the order set by _SortSaisie.
            if (Retrie)
                Result.Sort(new _SortSaisieGeneral(this));

            return Result;
        }


        /// <summary>
        /// Sets the ordered quantity qt_cde to 0 on every detail of every line of every store in
        /// the current movement. The rows themselves are kept.
        /// </summary>
        public void SupresssionAll()
        {
            foreach (TClassTable MvtMagasin in _MvtEnt.GetTables("mvtmagasin"))
            {
                foreach (TClassTable MvtLig in MvtMagasin.GetTables("mvtlig"))
                {
                    foreach (TClassTable MvtDet in MvtLig.GetTables("mvtdet"))
                    {
                        MvtDet["qt_cde"] = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Builds a single row of the given type for one store pair and critmod. A null receiver
        /// asks for the emitter's own row.
        /// </summary>
        public MvtTransfert GetTransfert(long NoMagasinEmetteur, long? NoMagasinRecepteur, long No_CritMod, MvtTransfert.TypeLigneAffiche Type= MvtTransfert.TypeLigneAffiche.Demande)
        {
            if (_ModeleEnCours == null)
                return null;
            // A receiver equal to the emitter returns null. A null receiver never compares equal
            // here.
            if (NoMagasinEmetteur == NoMagasinRecepteur)
                return null;
            TClassTable CritmodMin = null;
            // Only the first critmod is checked. If its number differs from No_CritMod, CritmodMin
            // stays null and the row is built without a critmod.
            foreach (TClassTable Critmod in _ModeleEnCours.GetTables("critmod"))
            {
                if ((long)Critmod["no_critmod"] != No_CritMod)
                    break;
                CritmodMin = Critmod;
                break;

            }
            _MvtEnt.GetTables("mvtmagasin");
            MagicNumber Destination;
            MagicNumber MagEntDest;
            // Makes sure the header exists for this pair. MagEntDest is returned when there is a
            // receiver-side header, and Destination is the emitter-side header.
            AddEnteteTransfert(NoMagasinEmetteur, NoMagasinRecepteur, out Destination, out MagEntDest);

            // With a receiver-side header, the returned row belongs to the receiver, and its sense
            // comes from that header's sub-type.
            if (MagEntDest!=null)
            {
                new MvtTransfert(this, Type, NoMagasinEmetteur, CritmodMin, (int)_RetourSens(GetMvtMagasinsSousType(Destination)));
                return new MvtTransfert(this, Type, NoMagasinRecepteur.Value, CritmodMin, (int)_RetourSens(GetMvtMagasinsSousType(MagEntDest)), NoMagasinEmetteur, true);
            }
            else
            {
                // Without a receiver-side header, the sense always comes from the emitter-side
                // header. The row belongs to the emitter when no receiver was given, and to the
                // receiver otherwise.
                if (NoMagasinRecepteur == null)
                {
                    return new MvtTransfert(this, Type, NoMagasinEmetteur, CritmodMin, (int)_RetourSens(GetMvtMagasinsSousType(Destination)), null, true);
                }
                else
                    return new MvtTransfert(this, Type, NoMagasinRecepteur.Value, CritmodMin, (int)_RetourSens(GetMvtMagasinsSousType(Destination)), NoMagasinEmetteur, true);
            }
        }
        /// <summary>
        /// Returns exactly NombreMaxTaille size slots with orders 1 to N. The slots stay empty when
        /// no model is loaded.
        /// </summary>
        public List<MvtTaille> GetTailles()
        {
            List<MvtTaille> Result = new List<MvtTaille>();
            for (int i = 0; i < _ParamsValues.LocalComportement.NombreMaxTaille; i++)
            {
                Result.Add(new MvtTaille(this, i + 1, false));
            }
            lock (MutexRead)
            {
                if (_ModeleEnCours != null)
                {
                    // Size data is read from the model's first critmod only.
                    TClassTable Critmod = _ModeleEnCours.GetTables("critmod")[0];
                    bool ADispo = false;
                    // The availability flag is copied to every slot only when the ADispo behaviour
                    // is on. Otherwise every slot keeps false.
                    if (_ParamsValues.LocalComportement.ADispo)
                        ADispo = (bool)Critmod["t_dispo"];
                    long No_CritMod = (long)Critmod["no_critmod"];
                    for (int i = 0; i < _ParamsValues.LocalComportement.NombreMaxTaille; i++)
                    {
                        Result[i]._ADispo = ADispo;
                    }
                    foreach (TClassTable libTaille in _ModeleEnCours.GetTable("grille_taille").GetTables("taille"))
                    {
                        // Sizes are placed by their 1-based "ordre", so ordre 3 fills slot index
                        // 2. Sizes whose ordre is past the maximum are dropped.
                        int Index = (int)libTaille["ordre"] - 1;
                        if (Index < _ParamsValues.LocalComportement.NombreMaxTaille)
                        {
                            Result[Index]._libtaille = libTaille;
                            // The availability key joins the critmod and size numbers, so critmod
                            // 12 with size 3 looks up "12-3".
                            string Cle = string.Format("{0}-{1}", No_CritMod, (long)libTaille["no_libtaille"]);
                            if (_DicDispo.ContainsKey(Cle))
                            {
                                Result[Index]._DispoTaille = _DicDispo[Cle];
                            }
                        }

                    }
                }
            }
            return Result;
        }


        /// <summary>
        /// Returns the cached slot for a 1-based size order, or null outside 1 to NombreMaxTaille.
        /// </summary>
        private MvtTaille GetMvtTaille(int Ordre)
        {
            if (Ordre <= 0 || Ordre > _ParamsValues.LocalComportement.NombreMaxTaille)
                return null;
            lock (MutexRead)
            {
                // The list is built once and reused on later calls. The nested lock taken by
                // GetTailles on the same thread does not block, because C# locks are re-entrant.
                if (_Listaille == null)
                {
                    _Listaille = GetTailles();
                }
                return _Listaille[Ordre - 1];
            }
        }




        /// <summary>
        /// Récupère le type d'origine de provenance d'un devis d'un plugin MetierMvt.
        /// </summary>
        /// <param name="UserParams">Utilisateur en cours</param>
        /// <param name="IDonneeTransform">Non utilisé</param>
        /// <param name="Reader">Doit contenir le type du devis</param>
        /// <returns>Renvoi le libellé du type universel pour un devis importé depuis un api</returns>
        public static string PSousType(TemplateObjet.ParamsControl.IParamsValues UserParams, RepCommon.IDonneeTransform IDonneeTransform, object[] Reader)
        {
            // Any failure, such as a missing or non-numeric first column, gives an empty string
            // instead of an exception.
            try
            {
                // Keeps only the text before the first '=' of the enum description and trims it,
                // so a description "A = B" yields "A".
                return EnumDescription.ReturnDescription((TypeUniversalMvt)Convert.ToInt32(Reader[0])).Split('=')[0].Trim();
            }
            catch
            {
                return "";
            }
        }

       

      

       

       


    }
}
