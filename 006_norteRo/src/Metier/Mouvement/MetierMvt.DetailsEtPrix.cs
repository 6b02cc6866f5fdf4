/*
 * Builds and prices the detail rows (mvtdet) of a stock movement, along with store selection, bulk
 * deletion and transfer price lookups. For a store block, a critmod and a size position, AddDetail
 * goes through AddDetailClassTable, which finds the row through _CleDetail or creates it under its
 * line. Before a new row is made, price records for the article must exist in the store and in any
 * linked store: they are read from the cache _DicMagasinPosTailleArticle by GetArticle, or built
 * by CreateArticle. SetPrix then fills prices by movement subtype through GetPAHT, GetPCHT and
 * SetPvModificationDepot. Computed prices pass through CalculPvE and CalculPrixCoef, which apply
 * the store coefficient, currency conversion and rounding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using RepMetier;
using RepGestionBase;
using RepCommon;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;
using norteRo.Metier.BaseSetup;
using logger;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {        
        #region Méthodes privées
                
        /// <summary>
        /// Returns the detail row for this store block, critmod and size position. An existing row
        /// gets a new tarification, recomputed prices and a new quantity. Otherwise a row is
        /// created, priced and registered. It returns null when there is no existing row and the
        /// quantity is 0, or when an article record cannot be created for the store or its linked
        /// store.
        /// </summary>
        private TClassTable AddDetailClassTable(ContexteMetier ContexteMetier, MagicNumber MagicMagasin, MagicNumber MagicCritmod, int Ordre, int Qte, Tarification Tarification, SaisiePrix SaisiePrix)
        {
            // The store block gives the direction (sens) and the store numbers that make up the
            // detail key.
            TClassTable Magasin = _MvtEnt.GetTables("mvtmagasin")[MagicMagasin];
            int Sens = (int)Magasin["sens"];
            // The detail is attached under the line that AddLigne returns for this store block and
            // critmod.
            MagicNumber MagicLigne = AddLigne(MagicMagasin, MagicCritmod);
            TClassTable Lig = Magasin.GetTables("mvtlig")[MagicLigne];
            long NoMagasin = (long)Magasin["no_magasin"];
            TClassTable MvtDet;
            long CleMagasinLien;

            // The dictionary returned here is indexed by the key written to CleMagasinLien. The
            // new row is added to it at the end, so a later call with the same arguments updates
            // that row instead of adding a second one.
            var CleDetail = _CleDetail(NoMagasin, (long?)Magasin["no_magasinlien"], MagicCritmod, Ordre, Sens, out CleMagasinLien);

            if (CleDetail.ContainsKey(CleMagasinLien))
            {
                // On met à jour les tarifications

                MvtDet = CleDetail[CleMagasinLien];
                // The existing row is restored first, and only then are its tarification, prices
                // and quantity written again.
                MvtDet.Restore();
                MvtDet["tarification"] = (int)Tarification;
                SetPrix(MvtDet, MagicCritmod);
                // The quantity is overwritten even when Qte is 0, so a zero quantity on an
                // existing row updates it rather than removing it.
                MvtDet["qt_cde"] = Qte;
            }
            else
            {
                // No existing row and nothing to order: no row is created, and AddDetail turns
                // this null into a null MagicNumber.
                if (Qte == 0)
                    return null;

                // Un prix doit exister sur l'article
                if (GetArticle(NoMagasin, MagicCritmod, Ordre) == null)
                {
                    // CreateArticle returns null when the size position has no libtaille, and the
                    // detail is then abandoned.
                    if (CreateArticle(ContexteMetier, MagicCritmod, NoMagasin, Ordre) == null)
                        return null;
                }

                // Si le mouvement est en dépot, on s'assure que le magasin lien existe
                if ((object)Magasin["no_magasinlien"] != null)
                {
                    // A linked store needs its own article record, because SetPrix reads the
                    // linked store's article for several subtypes (retrocession, transfer
                    // reception, purchase reception).
                    long NoMagasinLien = (long)Magasin["no_magasinlien"];

                    if (GetArticle(NoMagasinLien, MagicCritmod, Ordre) == null)
                    {
                        if (CreateArticle(ContexteMetier, MagicCritmod, NoMagasinLien, Ordre) == null)
                            return null;
                    }
                }

                // ordre and manuel are set before SetPrix because SetPrix reads both from the row
                // and reads the store numbers through the row's parents.
                MvtDet = Lig.GetTables("mvtdet").AddNewClassTable();
                MvtDet["tarification"] = (int)Tarification;
                MvtDet["ordre"] = Ordre;
                MvtDet["no_libtaille"] = GetMvtTaille(Ordre).NolibTaille;
                MvtDet["manuel"] = (int)SaisiePrix;
                SetPrix(MvtDet, MagicCritmod);

                // Si les pv sont fixes sur l'article, on appelle le clone
                if (!(bool)((TClassTable)_ModeleEnCours.GetTables("critmod"))[MagicCritmod]["pm"])
                {
                    // The check is for more than 1 because the new row already counts in the
                    // collection. With a single row there is nothing to copy from.
                    if (((TClassTable)Lig.GetTables("mvtdet")).Count > 1)
                    {
                        TClassTable MvtDetail = ((TClassTable)Lig.GetTables("mvtdet"))[0];
                        MvtDet["paht"] = MvtDetail["paht"];
                        MvtDet["pvttc"] = MvtDetail["pvttc"];
                        MvtDet["pvht"] = MvtDetail["pvht"];
                        MvtDet["paht2"] = MvtDetail["paht2"];
                        MvtDet["pvttc2"] = MvtDetail["pvttc2"];
                        MvtDet["pvht2"] = MvtDetail["pvht2"];
                    }
                }

                // The metric factors are stored next to the quantity so the row keeps the quantity
                // and price scaling of the current model.
                MvtDet["qt_cde"] = Qte;
                MvtDet["metriqueqte"] = FacteurQte();
                MvtDet["metriquepv"] = FacteurPv();
                CleDetail.Add(CleMagasinLien, MvtDet);
            }

            return MvtDet;
        }

        /// <summary>
        /// Returns 1 when no model is loaded. Otherwise the quantity factor comes from the model's
        /// unit and its purchase and sale sizes.
        /// </summary>
        private int FacteurQte()
        {
            if (_ModeleEnCours == null)
                return 1;

            GetMvtEntTypeEntConfiguration();
            return ConvertionMetrique.FacteurQte((SystemeMetrique)_ModeleEnCours["unite"], (int)_ModeleEnCours["tailleenachat"], (int)_ModeleEnCours["tailleenvente"]);
        }

        /// <summary>
        /// Same inputs as FacteurQte, but the factor comes from ConvertionMetrique.FacteurPv for
        /// sale prices. It returns 1 when no model is loaded.
        /// </summary>
        private int FacteurPv()
        {
            if (_ModeleEnCours == null)
                return 1;

            GetMvtEntTypeEntConfiguration();
            return ConvertionMetrique.FacteurPv((SystemeMetrique)_ModeleEnCours["unite"], (int)_ModeleEnCours["tailleenachat"], (int)_ModeleEnCours["tailleenvente"]);
        }

        /// <summary>
        /// Adds a new article record to _Articles for the given store, critmod and size, and
        /// registers it in the cache. In single-price mode it copies prices from a sibling size;
        /// otherwise it asks GuessPrice. It returns null when the size position cannot be resolved.
        /// </summary>
        private TClassTable CreateArticle(ContexteMetier ContexteMetier, MagicNumber MagicCritmod, long No_Magasin, int Ordre)
        {
            MvtTaille mvtTaille = GetMvtTaille(Ordre);

            // Without a size label there is no no_libtaille to store, so no article is created and
            // the caller drops the detail.
            if (mvtTaille == null || mvtTaille._libtaille == null)
                return null;

            TClassTable CritMod = ((TClassTable)_ModeleEnCours.GetTables("critmod"))[MagicCritmod];
            TClassTable Article = _Articles.AddNewClassTable();
            long NoCritmod = (long)CritMod["no_critmod"];

            Article["no_critmod"] = NoCritmod;
            Article["no_magasin"] = No_Magasin;
            Article["no_libtaille"] = mvtTaille.NolibTaille;

            bool AvecPm = (bool)CritMod["pm"];
            bool IsAffecte = false;

            // Si on est en mode quantité unique on essaye de retrouver un PU qui correspond a un autre critmod
            if (!AvecPm)
            {
                // Only when pm is false: the first article enumerated for the same store and
                // critmod, whatever its size, gives its prices. The loop breaks after one copy.
                if (_DicMagasinPosTailleArticle.ContainsKey(No_Magasin) && _DicMagasinPosTailleArticle[No_Magasin].ContainsKey(MagicCritmod.Magic))
                {
                    foreach (TClassTable ArticleAutre in _DicMagasinPosTailleArticle[No_Magasin][MagicCritmod.Magic].Values)
                    {
                        AffectePrixArticle(Article, ArticleAutre);
                        IsAffecte = true;
                        break;
                    }
                }
            }

            // The article is put in the cache before pricing, so GetArticle finds it from now on
            // whichever way its prices are filled.
            AddDicArticle(_DicMagasinPosTailleArticle, No_Magasin, MagicCritmod, Ordre, Article);

            if (!IsAffecte)
            {
                // Decimal places come from the local setting, or are 4 when the model has a metric
                // unit. For example, a TailleDecimal of 2 with a unit other than Aucun gives 4.
                int Taille = _ParamsValues.LocalComportement.TailleDecimal;

                if (GetModeleUnite() != SystemeMetrique.Aucun)
                    Taille = 4;

                InstArticle.GuessPrice gp = new InstArticle.GuessPrice();
                // Identifiers are passed as strings. The store's currency comes from
                // _DicNomMagasins, so the store must already be in that dictionary.
                gp.FindPrice(ContexteMetier, AvecPm, NoCritmod.ToString(), No_Magasin.ToString(), mvtTaille.NolibTaille.ToString(), _DicNomMagasins[No_Magasin].No_Monnaies.ToString(), ContexteMetier.UserParams.LocalComportement.MonnaieDefaut, Taille);
                                
                Article["pa_hc"] = gp.PCF;
                Article["pa"] = gp.PA;
                Article["pva"] = gp.PVA;
                Article["pvb"] = gp.PVB;
                Article["pvc"] = gp.PVC;
                Article["pvd"] = gp.PVD;
                Article["pve"] = gp.PVE;
                Article["pvf"] = gp.PVF;
                Article["pamp"] = gp.Pamp;
            }

            return Article;
        }

        /// <summary>
        /// Copies the purchase cost, purchase, six sale and average cost fields, so sizes in
        /// single-price mode stay aligned.
        /// </summary>
        private void AffectePrixArticle(TClassTable Article, TClassTable ArticleAutre)
        {
            Article["pa_hc"] = ArticleAutre["pa_hc"];
            Article["pa"] = ArticleAutre["pa"];
            Article["pva"] = ArticleAutre["pva"];
            Article["pvb"] = ArticleAutre["pvb"];
            Article["pvc"] = ArticleAutre["pvc"];
            Article["pvd"] = ArticleAutre["pvd"];
            Article["pve"] = ArticleAutre["pve"];
            Article["pvf"] = ArticleAutre["pvf"];
            Article["pamp"] = ArticleAutre["pamp"];
        }

        /// <summary>
        /// Three-level lookup by store number, critmod magic and size position. It returns null as
        /// soon as any level is missing and never creates an entry.
        /// </summary>
        private TClassTable GetArticle(long No_Magasin, MagicNumber MagicCritmod, int Ordre)
        {
            if (_DicMagasinPosTailleArticle.ContainsKey(No_Magasin) && _DicMagasinPosTailleArticle[No_Magasin].ContainsKey(MagicCritmod.Magic) && _DicMagasinPosTailleArticle[No_Magasin][MagicCritmod.Magic].ContainsKey(Ordre))
                return _DicMagasinPosTailleArticle[No_Magasin][MagicCritmod.Magic][Ordre];

            return null;
        }

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// A appeler juste  après la création
        /// </summary>
        public MagicNumber AddDetail(ContexteMetier ContexteMetier, MagicNumber MagicMagasin, MagicNumber MagicCritmod, int Ordre, int Qte, Tarification Tarification = Tarification.Aucune, SaisiePrix SaisiePrix = SaisiePrix.Auto)
        {
            // Thin public wrapper that exposes only the row's magic number. Null means no detail
            // was created.
            TClassTable MvtDetail = AddDetailClassTable(ContexteMetier, MagicMagasin, MagicCritmod, Ordre, Qte, Tarification, SaisiePrix);

            if (MvtDetail != null) return MvtDetail.MagicNumber;
            else return null;
        }

        /// <summary>
        /// Checks or unchecks a store in _HashMagasin and returns the resulting state. When a store
        /// with existing movement blocks is unchecked, the flag is set as soon as one block is not
        /// in creation. The store then stays checked and true is returned. If no block sets the
        /// flag, all blocks are deleted with their lines and false is returned.
        /// </summary>
        private bool SetMagasinCheck(InfoMagasin infoMagasin, bool value)
        {
            if (_HashMagasin.Contains(infoMagasin.No_Magasin))
            {
                if (!value)
                {
                    if (_DicMagasinExist.ContainsKey(infoMagasin.No_Magasin))
                    {
                        bool IsCreation = false;

                        foreach (TClassTable MvtMagasin in _DicMagasinExist[infoMagasin.No_Magasin])
                        {
                            if (!MvtMagasin.IsCreation)
                            {
                                IsCreation = true;
                                break;
                            }
                        }

                        if (!IsCreation)
                        {
                            foreach (TClassTable TClass in _DicMagasinExist[infoMagasin.No_Magasin])
                            {
                                // Lines are cleared before their store block is deleted.
                                TClass.GetTables("mvtlig").RemoveAll();
                                TClass.Delete();
                            }

                            _HashMagasin.Remove(infoMagasin.No_Magasin);
                            infoMagasin.ActifPlan = false;
                            return false;
                        }

                        infoMagasin.ActifPlan = true;
                        return true;
                    }

                    // A checked store with no existing blocks is simply removed, then falls
                    // through to the common update with value false.
                    _HashMagasin.Remove(infoMagasin.No_Magasin);
                }
            }
            else
            {
                if (value)
                {
                    // A store not yet in the set is added only when it is being checked;
                    // unchecking an absent store changes nothing in the set.
                    _HashMagasin.Add(infoMagasin.No_Magasin);
                }
            }

            // On met a jour les prix
            infoMagasin.ActifPlan = value;

            if (value)
            {
                // Checking a store reloads the currencies so its prices can be converted;
                // unchecking does not.
                ReloadMonnaies();
            }

            return value;
        }

        public Arrondi GetArrondi()
        {
            return _Arrondi;
        }

        /// <summary>
        /// Returns the number of the first store block whose type matches the header's configured
        /// type. It returns an empty string when there is no header, no match, or the number is
        /// still null.
        /// </summary>
        public override string RetourRef()
        {
            if (_MvtEnt != null)
            {
                foreach (TClassTable TClass in _MvtEnt.GetTables("mvtmagasin"))
                {

                    if (GetMvtMagasinsTypeEnt(TClass.MagicNumber) == GetMvtEntTypeEntConfiguration())
                    {
                        object o = TClass["no_mvtmagasin"];

                        if (o == null)
                            return "";

                        return o.ToString();
                    }

                }
            }
            return "";
        }

        #region Propriete

        public bool IsSaisie
        {
            get { return _IsSaisie; }
        }

        #endregion

        #region Event

        /// <summary>
        /// Méthode utilisée
        /// </summary>
        public void OnEvReLoad()
        {
            // The event is raised only when there are subscribers, with empty arguments.
            if (EvReLoad != null)
                EvReLoad(this, EventArgs.Empty);
        }
        #endregion                

        /// <summary>
        /// Supprime le mouvement
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="no"></param>
        public static void MasseDelete(ContexteMetier ContexteMetier, long no)
        {
            // When IsDeleteMasseSQL returns false, nothing is deleted and no transaction is
            // opened.
            if (!IsDeleteMasseSQL(ContexteMetier, "mvtent", no))
                return;

            // Children are deleted before parents (lines, then store blocks, then the header)
            // inside one transaction. Any failure rolls it back and rethrows.
            ContexteMetier.Transaction(true);

            try
            {
                DeleteMasseSQL(ContexteMetier, string.Format("SELECT no_mvtlig FROM mvtlig  LEFT JOIN mvtmagasin USING(no_mvtmagasin) WHERE no_mvtent = {0}", no), "mvtlig", 10);
                DeleteMasseSQL(ContexteMetier, string.Format("SELECT no_mvtmagasin FROM mvtmagasin WHERE no_mvtent = {0}", no), "mvtmagasin", 100);
                DeleteMasseSQL(ContexteMetier, "mvtent", no);

                ContexteMetier.Commit();
            }
            catch (Exception e)
            {
                ContexteMetier.RollBack();
                throw e;
            }
        }


        public void SetArrondi(Arrondi Arrondi)
        {
        }

        /// <summary>
        /// A coefficient of 0 is treated as 1. Only store blocks that are not cancelled and whose
        /// type is stock emission or stock reception receive it, and the whole movement is then
        /// saved.
        /// </summary>
        public void SetCoefPaTaxe(ContexteMetier ContexteMetier, decimal CoefPaTaxe)
        {
            if (CoefPaTaxe == 0)
                CoefPaTaxe = 1;

            // On parcours tout les magasins, on ne met à jour que les mouvements de Emission/Reception de stock pour la version Québec
            foreach (TClassTable TClass in _MvtEnt.GetTables("mvtmagasin"))
            {
                if ((bool)TClass["annulation"])
                    continue;

                TypeRealMvt TypeRealMvt = (TypeRealMvt)TClass["typeent"];

                if (TypeRealMvt == TypeRealMvt.EmissionStock || TypeRealMvt == TypeRealMvt.ReceptionStock)
                {
                    TClass["coef_pa_taxe"] = CoefPaTaxe;
                }
            }

            Sauvegarde(ContexteMetier, false);
        }

        /// <summary>
        /// Retoune les types d'un mouvements
        /// </summary>
        /// <param name="TypeRealMvt"></param>
        /// <returns></returns>
        public static string GetDescriptions(TypeRealMvt TypeRealMvt)
        {
            // The upper 16 bits of each TypeUniversalMvt value hold a TypeRealMvt. Each value
            // whose upper part matches the requested type adds its description and a newline. For
            // EmissionStock, values whose upper part is 0xF1 are added too. Aucune yields an empty
            // string.
            StringBuilder erreur = new StringBuilder();

            foreach (TypeUniversalMvt PartialType in Enum.GetValues(typeof(TypeUniversalMvt)))
            {
                if (TypeRealMvt != TypeRealMvt.Aucune)
                {
                    // Il y a un bug dans la requete, il manque les retours de stock (à cause de la modification des types transfert)
                    if (((int)PartialType >> 16) == (int)TypeRealMvt || (((int)PartialType >> 16) == 0xF1 && TypeRealMvt == TypeRealMvt.EmissionStock))
                        erreur.Append(EnumDescription.ReturnDescription(PartialType) + "\n");
               }
            }

            return erreur.ToString();
        }

        #endregion

        #region Prix



        #region Dictionnaires interface Magasin

        /// <summary>
        /// Fills the article reference, pcf and prices of a detail row from the cached article
        /// records. The branch is chosen by the subtype of the row's store block, which is its
        /// grandparent. If the store's own article is missing, nothing is set.
        /// </summary>
        private void SetPrix(TClassTable mvtdet, MagicNumber MagicCritmod)
        {
            int Ordre = (int)mvtdet["ordre"];
            long NoMagasin = (long)mvtdet.Parent.Parent["no_magasin"];
            object NoMagasinLien = (object)mvtdet.Parent.Parent["no_magasinlien"];
            SaisiePrix Manuel = (SaisiePrix)mvtdet["manuel"];

            bool CalculPc = true;

            // A FixePc or FixePv flag only stops recalculation on rows already saved; a row in
            // creation is always priced. For example, a saved row with manuel containing FixePv
            // keeps its sale price.
            if ((Manuel & SaisiePrix.FixePc) == SaisiePrix.FixePc && !mvtdet.IsCreation)
                CalculPc = false;

            bool CalculPv = true;

            if ((Manuel & SaisiePrix.FixePv) == SaisiePrix.FixePv && !mvtdet.IsCreation)
                CalculPv = false;

            TClassTable ArticleLienCessionFixe = null;

            TypeUniversalMvt SousType = (TypeUniversalMvt)mvtdet.Parent.Parent["soustype"];

            switch (SousType)
            {
                //------------------------------------------ Transfert ------------------------------------------
                case TypeUniversalMvt.CommandInterne:
                case TypeUniversalMvt.PrepaTra:
                case TypeUniversalMvt.EmissionTra:
                case TypeUniversalMvt.EmissionCorrectionAutoTra:
                    //
                    // Émission prépa transfert
                    //
                    // On aimerait : que le total des mouvements de Emr et Erc pour un même article soit égal à 0 et que le total des mouvements de Erc et Ert pour un même article soit égal à 0
                    // Il existe cependant des cas où ces sommes pourraient sont négatives ex: si l'article est inférieur à son pcf et qu'on n'est pas d'accord sur le prix de rétrocession.
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");
                        GetPCHT(ArticleLienCessionFixe, mvtdet, "pvht");
                    }

                    break;

                // Purchase side from the own article. The pvht comes from the linked store's
                // article with the Pamp policy forced, and the two store numbers choose the
                // currencies used. These branches need no_magasinlien to be set.
                case TypeUniversalMvt.EmissionRet:
                    //
                    // Émission de retrocession
                    //
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");

                        // Il s'effectue à son prix de revient, si l'article n'a pas été correctement initialisé (à 0 par exemple), on essaye de retrouver ces données sur 
                        // la fiche d'arrivée
                        TClassTable ArticleLien = GetArticle((long)NoMagasinLien, MagicCritmod, Ordre);
                        GetPCHT(ArticleLien, mvtdet, "pvht", NoMagasin, (long)NoMagasinLien, PolitiquePrixCession.Pamp);
                    }

                    break;

                // Same as the retrocession emission, but the pvht is forced to the linked
                // article's purchase price (Pa).
                case TypeUniversalMvt.ReceptionRet:
                    //
                    // Reception de retrocession
                    //
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");

                        // Il s'effectue à son prix d'achat
                        TClassTable ArticleLien = GetArticle((long)NoMagasinLien, MagicCritmod, Ordre);
                        GetPCHT(ArticleLien, mvtdet, "pvht", NoMagasin, (long)NoMagasinLien, PolitiquePrixCession.Pa);
                    }
                    break;

                // The sale price comes straight from the own article's pva. The cost (paht) comes
                // from the sending store's article through GetPCHT, after SetPvModificationDepot
                // has possibly replaced pcf and pvttc for a depot.
                case TypeUniversalMvt.ReceptionTra:
                case TypeUniversalMvt.ReceptionCorrectionAutoTra:
                    //
                    // Réception transfert
                    //
                    // Le prix de cession est modifiable, il est donc impossible d'obtenir des soldes égaux à 0

                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        if (CalculPv)
                            mvtdet["pvttc"] = ArticleLienCessionFixe["pva"];
                    }

                    // Pour la TPS et la TVQ au quebéc
                    TClassTable ArticleLienTra = GetArticle((long)NoMagasinLien, MagicCritmod, Ordre);

                    if (ArticleLienTra != null)
                    {
                        SetPvModificationDepot(mvtdet, ArticleLienTra, CalculPv, NoMagasin, (long)NoMagasinLien);
                        GetPCHT(ArticleLienTra, mvtdet, "paht", NoMagasin, (long)NoMagasinLien);
                    }

                    break;

                //------------------------------------------ Commandé transfert ------------------------------------------
                case TypeUniversalMvt.CommandInterneVte:
                // Requesting-store side of an internal order: the pvht is computed only when the
                // sale price is not fixed.
                case TypeUniversalMvt.PrepaTraVte:
                    //
                    // les mouvements commandé interne correspondent au magasin demandeur
                    //
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");

                        if (CalculPv)
                            GetPCHT(ArticleLienCessionFixe, mvtdet, "pvht");
                    }

                    break;

                case TypeUniversalMvt.PrepaVteCdeTra:
                case TypeUniversalMvt.EmissionVteTra:
                // Sending-store side: the pvht is computed through GetPCHT when CalculPc is true,
                // so FixePc protects it.
                case TypeUniversalMvt.EmissionVteCdeTra:
                    // Les mouvements préparation transfert correspondent au magasin émetteur
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");

                        if (CalculPc)
                            GetPCHT(ArticleLienCessionFixe, mvtdet, "pvht");
                    }

                    break;

                case TypeUniversalMvt.ReceptionAchTra:
                // Like the transfer reception, but paht from the sending store's article is
                // protected by CalculPc.
                case TypeUniversalMvt.ReceptionAchCdeTra:
                    // Le prix de cession est modifiable, il est donc impossible d'obtenir des soldes égaux à 0

                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        if (CalculPv)
                            mvtdet["pvttc"] = ArticleLienCessionFixe["pva"];
                    }

                    // Pour la TPS et la TVQ au quebéc
                    TClassTable ArticleLienAch = GetArticle((long)NoMagasinLien, MagicCritmod, Ordre);

                    if (ArticleLienAch != null)
                    {
                        SetPvModificationDepot(mvtdet, ArticleLienAch, CalculPv, NoMagasin, (long)NoMagasinLien);

                        if (CalculPc)
                            GetPCHT(ArticleLienAch, mvtdet, "paht", NoMagasin, (long)NoMagasinLien);
                    }

                    break;

                //------------------------------------------ Commandé vente ------------------------------------------

                case TypeUniversalMvt.Devis:
                case TypeUniversalMvt.CdeClient:
                // Sale documents write the computed sale price into pvttc, not pvht, and only when
                // it is not fixed.
                case TypeUniversalMvt.VteEnGros:
                    //
                    // Devis, commandé client, vente en gros
                    //
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        // Au niveau Pa, on ne peut pas changer.
                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");

                        // au niveau Pv, c'est optionnel
                        if (CalculPv)
                            GetPCHT(ArticleLienCessionFixe, mvtdet, "pvttc");
                    }
                    break;

                case TypeUniversalMvt.Retrocession:
                // Same pricing as the internal order branch, kept as its own case.
                case TypeUniversalMvt.RetrocessionAvoir:

                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];

                        GetPAHT(ArticleLienCessionFixe, mvtdet, "paht");

                        if (CalculPv)
                            GetPCHT(ArticleLienCessionFixe, mvtdet, "pvht");
                    }
                    break;

                default:
                    // Any other subtype: cost through GetPCHT into paht, and the sale price copied
                    // from pva when not fixed.
                    ArticleLienCessionFixe = GetArticle(NoMagasin, MagicCritmod, Ordre);

                    if (ArticleLienCessionFixe != null)
                    {
                        mvtdet["no_article"] = ArticleLienCessionFixe["no_article"];
                        mvtdet["pcf"] = ArticleLienCessionFixe["pa_hc"];
                        GetPCHT(ArticleLienCessionFixe, mvtdet, "paht");

                        if (CalculPv)
                            mvtdet["pvttc"] = ArticleLienCessionFixe["pva"];
                    }
                    break;
            }

            // Applies only when the article is itself still unsaved. Its no_article data value is
            // also written with SetChampDonnee, in addition to the indexer assignment made in the
            // branch.
            if (ArticleLienCessionFixe != null && ArticleLienCessionFixe.IsCreation)
            {
                // On complete la clef de search pour les mouvements d'origine et lien pour évité les problèmes d'insertion
                mvtdet.SetChampDonnee("no_article", ArticleLienCessionFixe.GetChampDonnee("no_article"));
            }
        }

        /// <summary>
        /// Lien opérationnel pour le pv en faisant attention ou on est
        /// </summary>
        /// <param name="MvtDet"></param>
        /// <param name="ArticleLien"></param>
        private void SetPvModificationDepot(TClassTable MvtDet, TClassTable ArticleLien, bool PvManuel, long No_Magasin, long No_MagasinLien)
        {
            // Pour déterminer si on est en dépot, on ne peut pas utiliser le pc de la classe table magasin, car il est fixé par sa monnaie, 
            // on ne peut pas utiliser le pc du magasin lien, car il peut ne pas exister

            if (_DicNomMagasins[No_Magasin].IsDepot(No_MagasinLien, _DicNomMagasins[No_MagasinLien].No_Monnaies))
            {
                // When IsDepot reports a depot relation, pcf is replaced by the linked store's
                // article pa_hc. This overrides the value SetPrix wrote from the own article.
                MvtDet["pcf"] = ArticleLien["pa_hc"];
            }

            // A cause de l'indirection sur les dépots (ce n'est pas le pv du magasin lien que l'on doit utiliser)
            // on utilise le state Manuel = true fixé juste au dessus
            if (PvManuel && GetMvtEntPolitiquePrixBoutique() == PolitiquePrixBoutique.PvDepot && _DicNomMagasins[No_Magasin].IsDepot(No_MagasinLien, _DicNomMagasins[No_MagasinLien].No_Monnaies))
            {
                // PvManuel receives SetPrix's CalculPv. In depot mode with the PvDepot policy,
                // FixePv is cleared and Pv is added, and pvttc is taken from the linked article's
                // pva.
                MvtDet["manuel"] = ((int)MvtDet["manuel"] & ~(int)SaisiePrix.FixePv) + (int)SaisiePrix.Pv;
                MvtDet["pvttc"] = ArticleLien["pva"];
            }
            else
            {
                // In all other cases only FixePv is cleared, so the next SetPrix on this row
                // recalculates its sale price.
                MvtDet["manuel"] = ((int)MvtDet["manuel"] & ~(int)SaisiePrix.FixePv);
            }
        }

        /// <summary>
        /// Inspirer de SetPrixHT dans Mouvement_Mod.cs e1
        /// </summary>
        /// <param name="Article"></param>
        /// <param name="MvtDet"></param>
        /// <param name="Champ"></param>
        private void GetPCHT(TClassTable Article, TClassTable MvtDet, string Champ, long No_MagasinLien = 0, long No_Magasin = 0, PolitiquePrixCession ForcePolitiquePrixCession = PolitiquePrixCession.Aucune)
        {
            // A currency is looked up only for a non-zero store number. A zero leaves the currency
            // at 0, and CalculPrixCoef then only rounds. Fixed policies always overwrite Champ;
            // the Manuel variants and the default fill it only when it is null.
            long No_Monnaies = 0;
            long No_Monnaies_Mouvement_Lien = 0;

            if (No_MagasinLien != 0)
                No_Monnaies_Mouvement_Lien = _DicNomMagasins[No_MagasinLien].No_Monnaies;

            if (No_Magasin != 0)
                No_Monnaies = _DicNomMagasins[No_Magasin].No_Monnaies;

            // Permet de forcer la politique de prix (par exemple interface mouvement fournisseur sur magasins dépôts)
            if (ForcePolitiquePrixCession == PolitiquePrixCession.Aucune)
                ForcePolitiquePrixCession = GetMvtMvtMagasinPolitiquePrixCession(MvtDet.Parent.Parent);

            switch (ForcePolitiquePrixCession)
            {
                case PolitiquePrixCession.Pamp:
                    // The average cost is rounded to the local decimals before the coefficient and
                    // conversion, then rounded again in CalculPrixCoef.
                    MvtDet[Champ] = CalculPvE(Math.Round((decimal)Article["pamp"], _ParamsValues.LocalComportement.TailleDecimal), No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    break;

                case PolitiquePrixCession.Pcf:
                    MvtDet[Champ] = CalculPvE((decimal)Article["pa_hc"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    break;

                case PolitiquePrixCession.Pa:
                    // On fixe le prix HT sur l'entité HT
                    MvtDet[Champ] = CalculPvE((decimal)Article["pa"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    break;

                case PolitiquePrixCession.Tarification:
                    // The tarification policy reads the named sale price column directly, with no
                    // coefficient, conversion or rounding.
                    Tarification Tarification = (Tarification)MvtDet["tarification"];

                    // A row whose tarification is Aucune cannot be priced under this policy and
                    // raises a business exception.
                    if (Tarification == Tarification.Aucune)
                        throw new UEG_Exception(16777378, LoadResources.LoadPack.Translate("La tarification ne peut être de type aucune"));

                    MvtDet[Champ] = ((decimal)Article[GetNomTarification(Tarification)]);
                    break;

                case PolitiquePrixCession.ManuelPamp:
                    if (MvtDet[Champ] == null)
                        MvtDet[Champ] = CalculPvE(Math.Round((decimal)Article["pamp"], _ParamsValues.LocalComportement.TailleDecimal), No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    break;

                case PolitiquePrixCession.ManuelPa:
                    if (MvtDet[Champ] == null)
                        MvtDet[Champ] = CalculPvE((decimal)Article["pa"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    break;

                case PolitiquePrixCession.ManuelPcf:
                    if (MvtDet[Champ] == null)
                        MvtDet[Champ] = CalculPvE((decimal)Article["pa_hc"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    break;

                case PolitiquePrixCession.Pva:
                    long No_MagasinPvCession = (long)MvtDet.Parent.Parent["no_magasin"];

                    // Stores priced excluding tax use pvaht. A null pvaht is first written to the
                    // article as 0, so the article record itself changes.
                    if (_DicNomMagasins[No_MagasinPvCession].EnHT)
                    {
                        if (Article["pvaht"] == null)
                            Article["pvaht"] = 0;

                        MvtDet[Champ] = CalculPvE((decimal)Article["pvaht"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    }
                    else
                    {
                        MvtDet[Champ] = CalculPvE((decimal)Article["pva"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    }
                    break;

                case PolitiquePrixCession.ManuelPva:
                    if (MvtDet[Champ] == null)
                    {
                        // Same store test as Pva, but only used when the field is still empty.
                        long No_MagasinManuelPvCession = (long)MvtDet.Parent.Parent["no_magasin"];

                        if (_DicNomMagasins[No_MagasinManuelPvCession].EnHT)
                        {
                            if (Article["pvaht"] == null)
                                Article["pvaht"] = 0;

                            MvtDet[Champ] = CalculPvE((decimal)Article["pvaht"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                        }
                        else
                        {
                            MvtDet[Champ] = CalculPvE((decimal)Article["pva"], No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                        }
                    }
                    break;

                default:
                    if (MvtDet[Champ] == null)
                    {
                        // Unknown policies fall back to the rounded average cost, and only when no
                        // value is present yet.
                        MvtDet[Champ] = CalculPvE(Math.Round((decimal)Article["pamp"], _ParamsValues.LocalComportement.TailleDecimal), No_Monnaies_Mouvement_Lien, No_Monnaies, MvtDet.Parent.Parent);
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies the store block's purchase coefficient before conversion. For example, 10 with a
        /// coefficient of 1.2 gives 12, which is then rounded to the decimal count, 12.00 with 2
        /// decimals.
        /// </summary>
        private decimal CalculPvE(decimal Valeur, long No_MonnaiesLien, long No_Monnaies, TClassTable MvtMagasin)
        {
            return CalculPrixCoef(Valeur * GetMvtMagasinCoefPa(MvtMagasin), No_MonnaiesLien, No_Monnaies);
        }

        private decimal CalculPrixCoef(decimal Valeur, long No_MonnaiesLien, long No_Monnaies)
        {
            // Same decimal rule as CreateArticle: local decimals, or 4 when the model has a metric
            // unit.
            int DecPrixPv = _ParamsValues.LocalComportement.TailleDecimal;

            if (GetModeleUnite() != SystemeMetrique.Aucun)
                DecPrixPv = 4;

            // No conversion when either currency is unknown (0) or both are the same; the value is
            // only rounded.
            if (No_Monnaies == 0 || No_MonnaiesLien == 0 || No_MonnaiesLien == No_Monnaies)
            {
                return Math.Round(Valeur, DecPrixPv);
            }
            else
            {
                // Otherwise ToConvert of the first currency is called with the second currency and
                // the decimal count; both must be in _DicMonnaies.
                return (_DicMonnaies[No_MonnaiesLien].ToConvert(Valeur, _DicMonnaies[No_Monnaies], DecPrixPv));
            }
        }

        private string GetNomTarification(Tarification Tarification)
        {
            // The column name is "pv" followed by the letter at the enum's integer offset from
            // 'a'. For example, a value of 0 gives "pva" and 2 gives "pvc".
            return "pv" + (char)((int)'a' + (int)Tarification);
        }

        /// <summary>
        /// Copies a raw cost from the article with no coefficient, conversion or rounding. The
        /// three fixed policies overwrite the field; any other fills it with pamp only when it is
        /// null.
        /// </summary>
        private void GetPAHT(TClassTable Article, TClassTable MvtDet, string Champ)
        {
            switch (GetMvtMvtMagasinPolitiquePrixCession(MvtDet.Parent.Parent))
            {
                case PolitiquePrixCession.Pamp:
                    MvtDet[Champ] = (decimal)Article["pamp"];
                    break;

                case PolitiquePrixCession.Pcf:
                    MvtDet[Champ] = (decimal)Article["pa_hc"];
                    break;

                case PolitiquePrixCession.Pa:
                    MvtDet[Champ] = (decimal)Article["pa"];
                    break;

                // Le PA n'est pas stocké sur l'article, on prend le PAMP lors des mouvements automatique
                default:
                    if (MvtDet[Champ] == null)
                        MvtDet[Champ] = (decimal)Article["pamp"];
                    break;
            }
        }

        /// <summary>
        /// Recupère les informations du model pour un prélevement TRA
        /// </summary>
        /// <param name="NoMagasinEmetteur"></param>
        /// <param name="NoMagasinRecepteur"></param>
        /// <param name="No_Critmod"></param>
        /// <returns></returns>
        public MvtPrixTra GetPrixTra(long NoMagasinEmetteur, long NoMagasinRecepteur, long No_Critmod)
        {
            // Returns null when no model is loaded. Otherwise the first saved critmod (not in
            // creation) whose number matches is used, and null is returned when none matches.
            if (_ModeleEnCours == null)
                return null;

            TClassTables CritMods = _ModeleEnCours.GetTables("critmod");
            TClassTable Critmod = null;

            foreach (TClassTable TClassTable in CritMods)
            {
                if (!TClassTable.IsCreation && (long)TClassTable["no_critmod"] == No_Critmod)
                {
                    Critmod = TClassTable;
                    break;
                }
            }

            if (Critmod != null)
            {
                return GetPrixTra(NoMagasinEmetteur, NoMagasinRecepteur, Critmod);
            }

            return null;
        }

        public MvtPrixTra GetPrixTra(long NoMagasinEmetteur, long NoMagasinRecepteur, TClassTable Critmod)
        {
            // Single-receiver form of GetPrixTras: it returns the first result, or null when the
            // list is empty.
            HashSet<long> HashMagasin = new HashSet<long>();
            HashMagasin.Add(NoMagasinRecepteur);

            List<MvtPrixTra> MvtPrixTras = GetPrixTras(NoMagasinEmetteur, HashMagasin, Critmod);

            if (MvtPrixTras.Count > 0)
            {
                return MvtPrixTras[0];
            }

            return null;
        }

        /// <summary>
        /// Retourne les informations de cession
        /// </summary>
        /// <param name="NoMagasinEmetteur"></param>
        public List<MvtPrixTra> GetPrixTras(long NoMagasinEmetteur)
        {
            // Covers every store currently checked in _HashMagasin and passes null as the critmod.
            return GetPrixTras(NoMagasinEmetteur, _HashMagasin, null);
        }


        #endregion

        /// <summary>
        /// True only for the configured subtypes EmissionVteCdeTra, ReceptionAchCdeTra and
        /// TmpReception; false for any other.
        /// </summary>
        public bool allMagasinPrix
        {
            get { 
                switch(GetMvtEntSousTypeConfiguration()) {
                    case TypeUniversalMvt.EmissionVteCdeTra:
                    case TypeUniversalMvt.ReceptionAchCdeTra:
                    case TypeUniversalMvt.TmpReception:
                    return true; 
                }
                return false;

            }
        }
        #endregion
    }
}
