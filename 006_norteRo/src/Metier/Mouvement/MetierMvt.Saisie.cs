using LienSGBDM;
using LoadResources;
using logger;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TemplateObjet.ParamsControl;
namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt : CMetier, IOptionOArondi
    {
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="PolitiquePrixCession"></param>
        /// <param name="ContexteMetier"></param>
        public void SetMvtEntPolitiquePrixCession(PolitiquePrixCession PolitiquePrixCession, ContexteMetier ContexteMetier)
        {
            // Aucune is never kept as a request; it is replaced by Pamp first. Aucune can still be
            // stored below when the requested policy is not allowed in this context.
            if (PolitiquePrixCession == MetierMvt.PolitiquePrixCession.Aucune)
                PolitiquePrixCession = MetierMvt.PolitiquePrixCession.Pamp;
            // Transfer-type sub-types are checked before the real type, so they never reach the
            // SetMvtEntCoefPa(1) reset done for internal orders and stock movements.
            switch (GetMvtEntSousTypeConfiguration())
            {
                case TypeUniversalMvt.CommandInterneVte:
                case TypeUniversalMvt.PrepaTraVte:
                case TypeUniversalMvt.PrepaVteCdeTra:
                case TypeUniversalMvt.EmissionVteTra:
                case TypeUniversalMvt.EmissionVteCdeTra:
                case TypeUniversalMvt.ReceptionAchTra:
                case TypeUniversalMvt.ReceptionAchCdeTra:
                    if (GetPolitiquePrixCession(ContexteMetier).Contains(PolitiquePrixCession))
                        _MvtEnt["politiqueprixcession"] = (int)PolitiquePrixCession;
                    else
                        _MvtEnt["politiqueprixcession"] = (int)MetierMvt.PolitiquePrixCession.Aucune;
                    break;
                // Returns always use Pamp, whatever the caller asked for.
                case TypeUniversalMvt.EmissionRet:
                case TypeUniversalMvt.ReceptionRet:
                    _MvtEnt["politiqueprixcession"] = (int)MetierMvt.PolitiquePrixCession.Pamp;
                    break;
                default:
                    switch (this.GetMvtEntTypeEntConfiguration())
                    {
                        case TypeRealMvt.CommandeInterne:
                        case TypeRealMvt.EmissionStock:
                        case TypeRealMvt.ReceptionStock:
                            if (GetPolitiquePrixCession(ContexteMetier).Contains(PolitiquePrixCession))
                                _MvtEnt["politiqueprixcession"] = (int)PolitiquePrixCession;
                            else
                                _MvtEnt["politiqueprixcession"] = (int)MetierMvt.PolitiquePrixCession.Aucune;
                            // Resetting coef_pa to 1 also recomputes every store row through
                            // SetCoefMvtMagasin.
                            SetMvtEntCoefPa(1);
                            break;
                        case TypeRealMvt.Devis:
                        case TypeRealMvt.CommmandeClient:
                        case TypeRealMvt.VenteClient:
                            if (GetPolitiquePrixCession(ContexteMetier).Contains(PolitiquePrixCession))
                                _MvtEnt["politiqueprixcession"] = (int)PolitiquePrixCession;
                            else
                                _MvtEnt["politiqueprixcession"] = (int)MetierMvt.PolitiquePrixCession.Aucune;
                            break;
                        case TypeRealMvt.AjustementStock:
                            _MvtEnt["politiqueprixcession"] = (int)MetierMvt.PolitiquePrixCession.Pamp;
                            break;
                        // Any other real type stores Indefini, not Aucune.
                        default:
                            _MvtEnt["politiqueprixcession"] = (int)MetierMvt.PolitiquePrixCession.Indefini;
                            break;
                    }
                    break;
            }

        }
        /// <summary>
        /// Méthode qui modifie les informations de prix Boutique dans l'entête mouvement
        /// </summary>
        /// <param name="PolitiquePrixBoutique"></param>
        public void SetMvtEntPolitiquePrixBoutique(PolitiquePrixBoutique PolitiquePrixBoutique)
        {
            _MvtEnt["politiqueprixboutique"] = (int)PolitiquePrixBoutique;
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="Libelle"></param>
        public void SetMvtEntLibelle(string Libelle)
        {
            _MvtEnt["libelle"] = Libelle;
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="No_Collection"></param>
        public void SetMvtEntNoCollection(long No_Collection)
        {
            // The collection, supplier and member numbers can only change while the header is
            // being created. Later calls are ignored, except for the member number, which is
            // handled below.
            if (this.IsCreationMvtEnt())
            {
                // A collection number of 0 means "none" and is stored as null on the header and on
                // every child row, so the header and its rows stay in step.
                if (No_Collection == 0)
                {
                    _MvtEnt["no_collection"] = null;
                    foreach (TClassTable mvtmagasin in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
                    {
                        mvtmagasin["no_collection"] = null;
                    }
                }
                else
                {
                    _MvtEnt["no_collection"] = No_Collection;
                    foreach (TClassTable mvtmagasin in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
                    {
                        mvtmagasin["no_collection"] = No_Collection;
                    }
                }
            }
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="No_Fournisseur"></param>
        public void SetMvtEntNoFournisseur(long? No_Fournisseur)
        {
            if (this.IsCreationMvtEnt())
            {
                _MvtEnt["no_fournisseur"] = No_Fournisseur;
                // A supplier and a member exclude each other. Setting one clears the other and
                // also clears the linked store on every store row.
                if (No_Fournisseur != null)
                {
                    _MvtEnt["no_membre"] = null;
                    foreach (TClassTable mvtmagasin in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
                    {
                        mvtmagasin["no_magasinlien"] = null;
                    }
                }
            }
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="No_Membre"></param>
        public void SetMvtEntNoMembre(long? No_Membre)
        {
            if (this.IsCreationMvtEnt())
            {
                // A member number of 0 is treated as no member.
                if (No_Membre != null && No_Membre == 0)
                {
                    No_Membre = null;
                }
                _MvtEnt["no_membre"] = No_Membre;
                if (No_Membre != null)
                {
                    _MvtEnt["no_fournisseur"] = null;
                    foreach (TClassTable mvtmagasin in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
                    {
                        mvtmagasin["no_magasinlien"] = null;
                    }
                }
            }
            else if (No_Membre != null)
            {
                // After creation, the member number can only be replaced when one is already set
                // and the movement is not an update. A null value is ignored.
                if (_MvtEnt["no_membre"] != null && !this.IsMaj())
                    _MvtEnt["no_membre"] = No_Membre;
            }
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="No_MembreVte"></param>
        public void SetMvtEntNoMembreVte(long? No_MembreVte)
        {
            if (this.IsCreationMvtEnt())
            {
                if (No_MembreVte != null && No_MembreVte == 0)
                {
                    No_MembreVte = null;
                }
                _MvtEnt["no_membrevte"] = No_MembreVte;
            }
            else if (No_MembreVte != null)
            {
                // Same rule as no_membre: after creation, the value is replaced only when one
                // exists and IsMaj() is false.
                if (_MvtEnt["no_membrevte"] != null && !this.IsMaj())
                    _MvtEnt["no_membrevte"] = No_MembreVte;
            }
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="No_Magasin"></param>
        public void SetMvtEntNoMagasin(long? No_Magasin)
        {
            if (this.IsCreationMvtEnt())
            {
                // A store number of 0 means no store. All stores are unchecked first, so at most
                // the given store stays checked, and only if it is known in _DicNomMagasins.
                if (No_Magasin == 0)
                {
                    No_Magasin = null;
                }
                SetAllMagasins(false);
                if (No_Magasin != null && _DicNomMagasins.ContainsKey((long)No_Magasin))
                {
                    SetMagasinCheck(_DicNomMagasins[(long)No_Magasin], true);
                }
            }
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="DateValeur"></param>
        public void SetMvtEntDateValeur(DateTime DateValeur)
        {
            // Only the date part is kept. Every store row gets the new value date, and currencies
            // are reloaded because they depend on that date.
            _DateValeur = DateValeur.Date;
            foreach (TClassTable mvtmagasin in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
            {
                mvtmagasin["datevaleur"] = _DateValeur;
            }
            ReloadMonnaies();
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="CoefPa"></param>
        public void SetMvtEntCoefPa(decimal CoefPa)
        {
            _MvtEnt["coef_pa"] = CoefPa;
            SetCoefMvtMagasin();//On attribut les nouvelles valeures automatiques
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="Frais"></param>
        public void SetMvtEntFrais(decimal Frais)
        {
            _MvtEnt["frais"] = Frais;
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="TextInfo"></param>
        public void SetMvtEntTextInfo(string TextInfo)
        {
            // "§" is stored as a newline. A null text becomes an empty string, never null.
            if (TextInfo != null)
                _MvtEnt["textinfo"] = TextInfo.Replace("§", "\n");
            else
                _MvtEnt["textinfo"] = "";
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="Tarification"></param>
        public void SetMvtEntTarification(Tarification Tarification)
        {
            _MvtEnt["tarification"] = (int)Tarification;
        }
        /// <summary>
        /// Despite its name, this overload sets typeent on a single store row, not the header's
        /// tarification.
        /// </summary>
        public void SetMvtEntTarification(MagicNumber MagicMagasin, TypeRealMvt TypeRealMvt)
        {
            RepMetier.TClassTable mvtMag = ((TClassTable)_MvtEnt.GetTables("mvtmagasin"))[MagicMagasin];
            mvtMag["typeent"] = (int)TypeRealMvt;
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="AutoCoefficient"></param>
        public void SetAutoCoefficient(bool AutoCoefficient)
        {
            _MvtEnt["autocoef"] = AutoCoefficient;
            SetCoefMvtMagasin();//On attribut les nouvelles valeures automatiques
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="MagicMagasin"></param>
        /// <param name="TypeUniversalMvt"></param>
        public void SetMvtMagasinsSousType(MagicNumber MagicMagasin, TypeUniversalMvt TypeUniversalMvt)
        {
            TClassTables mvtmags = _MvtEnt.GetTables("mvtmagasin");
            TClassTable mvtmag = ((TClassTable)mvtmags)[MagicMagasin];
            // The high 16 bits of the sub-type always carry this store row's typeent and the low
            // 16 bits keep the caller's code; e.g. typeent 3 with code 0x1005 gives 0x31005. The
            // coefficient test below then reads bits 8 to 15 of the low half.
            TypeUniversalMvt = (TypeUniversalMvt & (TypeUniversalMvt)0xFFFF) + ((int)(int)mvtmag["typeent"] << 16);
            mvtmag["soustype"] = (int)TypeUniversalMvt;
            //Certains doivent avoir un coef automatique
            if ((TypeUniversalMvt & (TypeUniversalMvt)0xFF00) != (TypeUniversalMvt)0x1000 &&
                (TypeUniversalMvt & (TypeUniversalMvt)0xFF00) != (TypeUniversalMvt)0x2000 &&
                (TypeUniversalMvt & (TypeUniversalMvt)0xFF00) != (TypeUniversalMvt)0xFF00)
            {
                SetMvtEntCoefPa(1);
            }
            _SousType = TypeUniversalMvt;
        }

        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="MagicMagasin"></param>
        /// <param name="Tag"></param>
        public void SetMvtMagasinsTag(MagicNumber MagicMagasin, string Tag)
        {
            TClassTables mvtmags = _MvtEnt.GetTables("mvtmagasin");
            TClassTable mvtmag = ((TClassTable)mvtmags)[MagicMagasin];
            mvtmag["tag"] = Tag;
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="MagicMagasin"></param>
        /// <param name="TagVte"></param>
        public void SetMvtMagasinsTagVte(MagicNumber MagicMagasin, string TagVte)
        {
            TClassTables mvtmags = _MvtEnt.GetTables("mvtmagasin");
            TClassTable mvtmag = ((TClassTable)mvtmags)[MagicMagasin];
            mvtmag["tagvte"] = TagVte;
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="TypeVenteInternet"></param>
        public void SetMvtMagasinsTypeVenteInternet(TypeVenteInternet? TypeVenteInternet)
        {
            if (this.IsCreationMvtEnt())
            {
                // During creation the value is written as given, including null. After creation it
                // follows the same replace-only-if-present rule as no_membre.
                _MvtEnt["typeventeinternet"] = (int?)TypeVenteInternet;
            }
            else
            {
                if (TypeVenteInternet != null)
                {
                    if (_MvtEnt["typeventeinternet"] != null && !this.IsMaj())
                        _MvtEnt["typeventeinternet"] = TypeVenteInternet;
                }
            }
        }
        public void SetMvtAllTag(string Tag)
        {
            foreach (TClassTable TClassTable in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
            {
                TClassTable["tag"] = Tag;
            }
        }
        /// <summary>
        /// Returns the tag of the first store row only, assuming all rows share one tag as
        /// SetMvtAllTag sets them. It returns "" when there are no rows.
        /// </summary>
        public string GetMvtAllTag()
        {
            foreach (TClassTable TClassTable in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
            {
                return (string)TClassTable["tag"];
            }
            return "";
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="TagVte"></param>
        public void SetMvtAllTagVte(string TagVte)
        {
            foreach (TClassTable TClassTable in (TClassTable)_MvtEnt.GetTables("mvtmagasin"))
            {
                TClassTable["tagvte"] = TagVte;
            }
        }
        /// <summary>
        /// Méthode qui modifie les informations d'un truc dans l'entête mouvement
        /// </summary>
        /// <param name="TagMeta"></param>
        /// <param name="MagicMagasin"></param>
        public void SetMvtMagasinsTagMeta(MagicNumber MagicMagasin, string TagMeta)
        {
            TClassTables mvtmags = _MvtEnt.GetTables("mvtmagasin");
            TClassTable mvtmag = ((TClassTable)mvtmags)[MagicMagasin];
            mvtmag["tagmeta"] = TagMeta;
        }
        /// <summary>
        /// Méthode qui modifie les informations du type d'une saisies en sous type
        /// </summary>
        /// <param name="TypeUniversalMvt"></param>
        /// <param name="ContexteMetier"></param>
        public void SetMvtEntSousType(TypeUniversalMvt TypeUniversalMvt, ContexteMetier ContexteMetier)
        {
            // Order matters: _TypeRealMvtConfiguration must be set before the defaults are read,
            // because they depend on it. The cession policy also reads the sub-type set here.
            _SousType = TypeUniversalMvt;
            _TypeRealMvtConfiguration = _RetourTypeEnt(TypeUniversalMvt);
            SetMvtEntPolitiqueDeSaisie(GetPolitiqueDeSaisieDefaut());
            SetMvtEntPolitiquePrixCession(GetPolitiquePrixCessionDefaut(), ContexteMetier);
            SetMvtEntPolitiquePrixBoutique(GetPolitiquePrixBoutiqueDefaut());
        }
        /// <summary>
        /// Méthode qui modifie les informations impactable par le changement de type de l'entête de saisie
        /// </summary>
        /// <param name="TypeRealMvt"></param>
        public void SetMvtEntTypeEntConfiguration(TypeRealMvt TypeRealMvt)
        {
            // Unlike SetMvtEntSousType, this does not reset the cession price policy.
            _TypeRealMvtConfiguration = TypeRealMvt;
            SetMvtEntPolitiqueDeSaisie(GetPolitiqueDeSaisieDefaut());
            SetMvtEntPolitiquePrixBoutique(GetPolitiquePrixBoutiqueDefaut());
        }
        /// <summary>
        /// Méthode qui sette les coef
        /// </summary>
        private void SetCoefMvtMagasin()
        {
            foreach (TClassTable mvtmagasin in ((TClassTable)_MvtEnt.GetTables("mvtmagasin")))
            {
                GetCoefPAAuto(mvtmagasin);
            }
        }
        /// <summary>
        /// Méthode qui retourne le coef Automatique suivant le type des magasin émission/réception de chaque mouvement
        /// </summary>
        /// <param name="mvtmagasin"></param>
        /// <returns></returns>
        private decimal GetCoefPAAuto(TClassTable mvtmagasin)
        {
            TypeUniversalMvt sstyp = (TypeUniversalMvt)mvtmagasin["soustype"];
            TypeRealMvt typeent = GetMvtMagasinsTypeEnt(mvtmagasin.MagicNumber);
            switch (typeent)
            {
                case TypeRealMvt.CommandeInterne:
                case TypeRealMvt.EmissionStock:
                    // Families 0x10, 0x11 and 0xFF take the automatic store-to-store coefficient.
                    // Here the row's own store is the issuer and the linked store is the receiver.
                    // A row without a linked store (cleared by a supplier or a member) takes the
                    // header's coefficient.
                    if (mvtmagasin["no_magasinlien"] != null && ((sstyp & (TypeUniversalMvt)0xFF00) == (TypeUniversalMvt)0x1000 ||
                        (sstyp & (TypeUniversalMvt)0xFF00) == (TypeUniversalMvt)0x1100 ||
                        (sstyp & (TypeUniversalMvt)0xFF00) == (TypeUniversalMvt)0xFF00))
                    {
                        long NoMagE = (long)mvtmagasin["no_magasin"];
                        long NoMagR = (long)mvtmagasin["no_magasinlien"];
                        mvtmagasin["coef_pa"] = GetCoefPAAuto(NoMagE, NoMagR);
                    }
                    else
                        mvtmagasin["coef_pa"] = GetMvtEntCoefPa();
                    break;
                case TypeRealMvt.ReceptionStock:
                    if (mvtmagasin["no_magasinlien"] != null && ((sstyp & (TypeUniversalMvt)0xFF00) == (TypeUniversalMvt)0x1000 ||
                        (sstyp & (TypeUniversalMvt)0xFF00) == (TypeUniversalMvt)0x1100 ||
                        (sstyp & (TypeUniversalMvt)0xFF00) == (TypeUniversalMvt)0xFF00))
                    {
                        // On a receipt the roles are swapped: the row's store is the receiver and
                        // the linked store is the issuer, so the coefficient is always looked up
                        // from the receiver's side.
                        long NoMagR = (long)mvtmagasin["no_magasin"];
                        long NoMagE = (long)mvtmagasin["no_magasinlien"];
                        mvtmagasin["coef_pa"] = GetCoefPAAuto(NoMagE, NoMagR);
                    }
                    else
                        mvtmagasin["coef_pa"] = GetMvtEntCoefPa();
                    break;
                default:
                    mvtmagasin["coef_pa"] = GetMvtEntCoefPa();
                    break;
            }
            // The value is written into the row as well as returned, which is why callers such as
            // SetCoefMvtMagasin ignore the result.
            return (decimal)mvtmagasin["coef_pa"];
        }
        /// <summary>
        /// Méthode qui retourne le coef suivant l'origine et la destination
        /// </summary>
        /// <param name="NoMagE"></param>
        /// <param name="NoMagR"></param>
        /// <returns></returns>
        private decimal GetCoefPAAuto(long NoMagE, long NoMagR)
        {
            // With automatic coefficients on, the receiving store's local options take priority
            // over the general options. A link to the receiver's own depot uses the depot
            // coefficient, and every other link uses the store coefficient. The receiver must be
            // in _DicNomMagasins, or the lookup throws.
            if (GetAutoCoefficient())
            {
                //Regarde dans les options de commandes devis si premiere valeure = magasin et 2nd valeure = stock
                if (_DicNomMagasins[NoMagR].OptionsCoefLocal == true)//Si les options locales pour les coef sont activés
                {
                    if (_DicNomMagasins[NoMagR].No_MagasinDepot == NoMagE)//Si c'est entre le magasin et le depôt
                        return _DicNomMagasins[NoMagR].OptionsCoefDepot;
                    else//Toutes les autres liaisons sont magasin
                        return _DicNomMagasins[NoMagR].OptionsCoefMagasin;
                }
                else//Sinon si les options générals sont activées
                {
                    if (_ParamsValues.LocalComportement.OptionsCoefAll)
                    {
                        if (_DicNomMagasins[NoMagR].No_MagasinDepot == NoMagE)//Si c'est entre le magasin et le depôt
                            return _ParamsValues.LocalComportement.OptionsCoefDepotGeneral;
                        else//Toutes les autres liaisons sont magasin
                            return _ParamsValues.LocalComportement.OptionsCoefMagasinGeneral;
                    }
                    else
                    {
                        // Automatic mode with neither local nor general options falls back to a
                        // neutral coefficient of 1, not to the header value.
                        return 1;
                    }
                }
            }
            else//Sinon on met le coef PA courant affiché en coef PA de la saisie
            {
                // Outside automatic mode every row copies the header's coef_pa.
                return GetMvtEntCoefPa();
            }
        }
        /// <summary>
        /// Retourne le sens en fonction du type passé en paramètre
        /// </summary>
        /// <param name="TypeUniversalMvt"></param>
        /// <returns></returns>
        private SensMvt _RetourSens(TypeUniversalMvt TypeUniversalMvt)
        {
            switch (_RetourTypeEnt(TypeUniversalMvt))
            {
                case TypeRealMvt.VenteClient:
                    // Among client sales, only RetrocessionAvoir counts as a credit. Quotes,
                    // orders and internal orders have no direction.
                    if (TypeUniversalMvt == TypeUniversalMvt.RetrocessionAvoir)
                        return SensMvt.Credit;
                    else
                        return SensMvt.Debit;
                case TypeRealMvt.EmissionStock:
                    return SensMvt.Debit;
                case TypeRealMvt.ReceptionStock:
                    return SensMvt.Credit;
                case TypeRealMvt.Devis:
                case TypeRealMvt.CommandeInterne:
                case TypeRealMvt.CommmandeClient:
                default:
                    return SensMvt.Aucun;
            }
        }
        /// <summary>
        /// Retourne le type de la methode en fonction du Sous type.
        /// </summary>
        /// <param name="TypeUniversalMvt"></param>
        /// <returns></returns>
        private TypeRealMvt _RetourTypeEnt(TypeUniversalMvt TypeUniversalMvt)
        {
            // Only the high 16 bits of the sub-type are read; any value that matches none of the
            // listed real types maps to Aucune.
            switch ((TypeRealMvt)((int)TypeUniversalMvt >> 16))
            {
                case TypeRealMvt.EmissionStock:
                    return TypeRealMvt.EmissionStock;
                case TypeRealMvt.ReceptionStock:
                    return TypeRealMvt.ReceptionStock;
                case TypeRealMvt.CommandeInterne:
                    return TypeRealMvt.CommandeInterne;
                case TypeRealMvt.Devis:
                    return TypeRealMvt.Devis;
                case TypeRealMvt.CommmandeClient:
                    return TypeRealMvt.CommmandeClient;
                case TypeRealMvt.VenteClient:
                    return TypeRealMvt.VenteClient;
                case TypeRealMvt.TmpReception:
                    return TypeRealMvt.TmpReception;
                case TypeRealMvt.Virtuel:
                    return TypeRealMvt.Virtuel;
                default:
                    return TypeRealMvt.Aucune;
            }
        }
        /// <summary>
        /// Permet de mettre a jour le dictionnaire des mvtmagasins existant dans la saisie
        /// </summary>
        /// <param name="MvtMagasin"></param>
        private void _AddExist(TClassTable MvtMagasin)
        {
            // A row is indexed under both its own store and its linked store, so a store can be
            // found from either side of a transfer. A row is never listed twice under the same
            // store.
            long NoMag = (long)MvtMagasin["no_magasin"];
            if (_DicMagasinExist.ContainsKey(NoMag) == false)
            {
                _DicMagasinExist.Add(NoMag, new List<TClassTable>());
                _DicMagasinExist[NoMag].Add(MvtMagasin);
            }
            else
            {
                if (_DicMagasinExist[NoMag].Contains(MvtMagasin) == false)
                    _DicMagasinExist[NoMag].Add(MvtMagasin);
            }
            //Gestion du magasin lié
            if (MvtMagasin["no_magasinlien"] != null)
            {
                NoMag = (long)MvtMagasin["no_magasinlien"];
                if (_DicMagasinExist.ContainsKey(NoMag) == false)
                {
                    _DicMagasinExist.Add((long)MvtMagasin["no_magasinlien"], new List<TClassTable>());
                    _DicMagasinExist[NoMag].Add(MvtMagasin);
                }
                else
                {
                    if (_DicMagasinExist[NoMag].Contains(MvtMagasin) == false)
                        _DicMagasinExist[NoMag].Add(MvtMagasin);
                }
            }
        }
        /// <summary>
        /// Permet de mettre a jour le dictionnaire des mvtmagasins existant dans la saisie
        /// </summary>
        /// <param name="MvtMagasin"></param>
        private void _RemouveExist(TClassTable MvtMagasin)
        {
            // This mirrors _AddExist. Empty lists are kept in the dictionary, so ContainsKey alone
            // does not show that a store is in use.
            long NoMag = (long)MvtMagasin["no_magasin"];
            if (_DicMagasinExist.ContainsKey(NoMag) == true)
            {
                if (_DicMagasinExist[NoMag].Contains(MvtMagasin) == true)
                    _DicMagasinExist[NoMag].Remove(MvtMagasin);
            }
            //Gestion du magasin lié
            if (MvtMagasin["no_magasinlien"] != null)
            {
                NoMag = (long)MvtMagasin["no_magasinlien"];
                if (_DicMagasinExist.ContainsKey(NoMag) == true)
                {
                    if (_DicMagasinExist[NoMag].Contains(MvtMagasin) == true)
                        _DicMagasinExist[NoMag].Remove(MvtMagasin);
                }
            }
        }
        /// <summary>
        /// Permet de retourné la clé mvtmagasin dans le dictionnaire de saisie
        /// </summary>
        /// <param name="No_Magasin"></param>
        /// <param name="TypeUniversalMvt"></param>
        /// <param name="No_MagasinLien"></param>
        /// <returns></returns>
        public MagicNumber AddMagasin(long No_Magasin, TypeUniversalMvt TypeUniversalMvt, long? No_MagasinLien = null)
        {
            if (No_MagasinLien != null && No_MagasinLien != null && (No_MagasinLien is long) == false)
                throw new logger.UEG_Exception(16777378, LoadResources.LoadPack.Translate("Le MagasinLien doit être un long ou null"));
            TClassTables mvtmags = _MvtEnt.GetTables("mvtmagasin");
            TypeRealMvt TypeRealMvt = _RetourTypeEnt(TypeUniversalMvt);
            int sens = (int)_RetourSens(TypeUniversalMvt);
            // The key is the store, the direction and the linked store. Adding the same
            // combination again restores the existing row and recomputes its coefficient instead
            // of creating a duplicate.
            string cle = _CleMag(No_Magasin, sens, No_MagasinLien);
            if (_DicMvtMagasin.ContainsKey(cle))
            {
                ((TClassTable)mvtmags)[_DicMvtMagasin[cle]].Restore();
                GetCoefPAAuto(((TClassTable)mvtmags)[_DicMvtMagasin[cle]]);//sette le coef PA dans la ligne
                return _DicMvtMagasin[cle];
            }
            TClassTable mvtmag = mvtmags.AddNewClassTable();
            mvtmag["no_collection"] = _MvtEnt["no_collection"];
            mvtmag["no_magasin"] = No_Magasin;
            mvtmag["no_magasinlien"] = No_MagasinLien;
            mvtmag["sens"] = sens;
            // Same layout as in SetMvtMagasinsSousType: the real type sits in the high 16 bits and
            // the caller's low 16 bits are kept, so _RetourTypeEnt can recover the type by
            // shifting right by 16.
            int soustype = ((int)TypeRealMvt << 16) + ((int)TypeUniversalMvt & 0xFFFF);
            mvtmag["soustype"] = soustype;
            mvtmag["typeent"] = (int)TypeRealMvt;
            // New rows take the header's current collection and value date. Any later change is
            // pushed down by the matching header setter.
            mvtmag["datevaleur"] = _DateValeur;
            //Gestion du dictionnaire des magasins saisies indexé par leurs numéros de magasin
            _DicMvtMagasin.Add(cle, mvtmag.MagicNumber);
            _AddExist(mvtmag);
            // The coefficient is computed last, because it reads soustype, typeent and
            // no_magasinlien, which are set above.
            GetCoefPAAuto(mvtmag);//sette le coef PA dans la ligne
            return mvtmag.MagicNumber;
        }
        /// <summary>
        /// Permet de faire les operations automatiques de transfert dans l'entête du mouvement de saisie
        /// (No_MagasinRecep et par peur d'une modification, vu que l'on maitrise l'intérieur de l'entête)
        /// </summary>
        /// <param name="No_MagasinEmis"></param>
        /// <param name="No_MagasinRecep"></param>
        /// <param name="MagicMagasinEmis"></param>
        /// <param name="MagicMagasinRecep"></param>
        public void AddEnteteTransfert(long No_MagasinEmis, long? No_MagasinRecep, out MagicNumber MagicMagasinEmis, out MagicNumber MagicMagasinRecep)
        {
            // Both directions of a pair go to the same branch. The issuing row is always added
            // with the issue sub-type and the receiving row with the receipt sub-type, each linked
            // to the other store. These branches cast No_MagasinRecep, so it must not be null
            // here.
            TypeUniversalMvt TypeUniversalMvt = this._SousType;

            switch (TypeUniversalMvt)
            {
                case TypeUniversalMvt.EmissionRet:
                case TypeUniversalMvt.ReceptionRet:
                    MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.EmissionRet, No_MagasinRecep);
                    MagicMagasinRecep = this.AddMagasin((long)No_MagasinRecep, TypeUniversalMvt.ReceptionRet, No_MagasinEmis);
                    break;
                case TypeUniversalMvt.EmissionTra:
                case TypeUniversalMvt.ReceptionTra:
                    MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.EmissionTra, No_MagasinRecep);
                    MagicMagasinRecep = this.AddMagasin((long)No_MagasinRecep, TypeUniversalMvt.ReceptionTra, No_MagasinEmis);
                    break;
                case TypeUniversalMvt.AnnulationETra:
                case TypeUniversalMvt.AnnulationRTra:
                    MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.AnnulationETra, No_MagasinRecep);
                    MagicMagasinRecep = this.AddMagasin((long)No_MagasinRecep, TypeUniversalMvt.AnnulationRTra, No_MagasinEmis);
                    break;
                case TypeUniversalMvt.EmissionVteTra:
                case TypeUniversalMvt.ReceptionAchTra:
                    MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.EmissionVteTra, No_MagasinRecep);
                    MagicMagasinRecep = this.AddMagasin((long)No_MagasinRecep, TypeUniversalMvt.ReceptionAchTra, No_MagasinEmis);
                    break;
                case TypeUniversalMvt.EmissionVteCdeTra:
                case TypeUniversalMvt.ReceptionAchCdeTra:
                    // When the issuer and the receiver are the same store, only a single
                    // TmpReception row is created and MagicMagasinRecep is null.
                    if (No_MagasinEmis == (long)No_MagasinRecep)
                    {
                        //Transfert dans le ME du réceptionné dans le magasin => sous-type temporaire
                        MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.TmpReception, No_MagasinRecep);
                        MagicMagasinRecep = null;
                    }
                    else
                    {
                        //Transfert dans le magasin demandé des produits réservé pour le transfert dans le ME
                        MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.EmissionVteCdeTra, No_MagasinRecep);
                        MagicMagasinRecep = this.AddMagasin((long)No_MagasinRecep, TypeUniversalMvt.ReceptionAchCdeTra, No_MagasinEmis);
                    }
                    break;
                case TypeUniversalMvt.EmissionCorrectionAutoTra:
                case TypeUniversalMvt.ReceptionCorrectionAutoTra:
                    MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, TypeUniversalMvt.EmissionCorrectionAutoTra, No_MagasinRecep);
                    MagicMagasinRecep = this.AddMagasin((long)No_MagasinRecep, TypeUniversalMvt.ReceptionCorrectionAutoTra, No_MagasinEmis);
                    break;
                // Real stock issues and receipts must use one of the transfer sub-types above, or
                // an exception is thrown. Only internal orders keep a linked store. Every other
                // type is added without a link.
                default://On remet l'entête normal à la limite si ce n'est pas un mouvement de transfert avec ligne à transferer
                    TypeRealMvt typemvt = (TypeRealMvt)((int)this._SousType >> 16);
                    switch (typemvt)
                    {
                        case TypeRealMvt.ReceptionStock:
                        case TypeRealMvt.EmissionStock:
                            throw new System.Exception("Erreur dev sous-type non supporté");
                        case TypeRealMvt.CommandeInterne:
                            break;
                        default:
                            No_MagasinRecep = null;
                            break;
                    }
                    MagicMagasinEmis = this.AddMagasin(No_MagasinEmis, this._SousType, No_MagasinRecep);
                    MagicMagasinRecep = null;
                    break;
            }
        }
        /// <summary>
        /// Permet de retourné la clé de la ligne dans le dictionnaire de saisie
        /// </summary>
        /// <param name="MvtMagasin"></param>
        /// <param name="MagicCritMod"></param>
        /// <returns></returns>
        private string _CleLigne(TClassTable MvtMagasin, MagicNumber MagicCritMod)
        {
            //Lignes uniquement marquées au code CritMod (on prend pas en compte la ref, la ref ne change pas le prix de toute manière)
            return string.Format("{0}-{1}-{2}-{3}", (long)MvtMagasin["no_magasin"], (MvtMagasin["no_magasinlien"] == null) ? 0 : (long)MvtMagasin["no_magasinlien"], MagicCritMod.Magic, (int)MvtMagasin["sens"]);
        }
        /// <summary>
        /// Ajoute une ligne dans le mouvement de saisie
        /// </summary>
        /// <param name="MagicMagasin"></param>
        /// <param name="MagicCritMod"></param>
        /// <returns></returns>
        public MagicNumber AddLigne(MagicNumber MagicMagasin, MagicNumber MagicCritMod)
        {
            TClassTable mvtmag = ((TClassTable)_MvtEnt.GetTables("mvtmagasin"))[MagicMagasin];
            string cle = _CleLigne(mvtmag, MagicCritMod);
            // A line that already exists is restored and reused rather than duplicated.
            if (_DicMvtLig.ContainsKey(cle))
            {
                _DicMvtLig[cle].Restore();
                return _DicMvtLig[cle].MagicNumber;
            }
            TClassTable mvtlig = mvtmag.GetTables("mvtlig").AddNewClassTable();
            mvtlig["no_critmod"] = ((TClassTable)_ModeleEnCours.GetTables("critmod"))[MagicCritMod]["no_critmod"];
            _DicMvtLig.Add(cle, mvtlig);
            return mvtlig.MagicNumber;
        }
        /// <summary>
        /// Remplit la structure nécessaire pour un transfert dans les lignes (selon le sous-type)
        /// </summary>
        /// <param name="No_MagasinEmis"></param>
        /// <param name="No_MagasinRecep"></param>
        /// <param name="MagicCritMod"></param>
        /// <param name="MagicLigEmis"></param>
        /// <param name="MagicLigRecep"></param>
        public void AddLigneTransFert(long No_MagasinEmis, long No_MagasinRecep, MagicNumber MagicCritMod, out MagicNumber MagicLigEmis, out MagicNumber MagicLigRecep)
        {
            MagicNumber MagicMagasinEmis;
            MagicNumber MagicMagasinRecep;
            AddEnteteTransfert(No_MagasinEmis, No_MagasinRecep, out MagicMagasinEmis, out MagicMagasinRecep);
            AddLigneTransFert(MagicMagasinEmis, MagicMagasinRecep, MagicCritMod, out MagicLigEmis, out MagicLigRecep);
        }
        public void AddLigneTransFert(MagicNumber MagicMagasinEmis, MagicNumber MagicMagasinRecep, MagicNumber MagicCritMod, out MagicNumber MagicLigEmis, out MagicNumber MagicLigRecep)
        {
            MagicLigEmis = this.AddLigne(MagicMagasinEmis, MagicCritMod);
            TypeRealMvt tbase = this.GetMvtEntTypeEntConfiguration();
            // A receiving line is added only for stock issues and receipts that have a receiving
            // row. Otherwise MagicLigRecep is null.
            if (tbase == TypeRealMvt.EmissionStock || tbase == TypeRealMvt.ReceptionStock)
            {
                if (MagicMagasinRecep != null)
                {
                    MagicLigRecep = this.AddLigne(MagicMagasinRecep, MagicCritMod);
                }
                else
                {
                    MagicLigRecep = null;
                }
            }
            else
            {
                MagicLigRecep = null;
            }
        }
        /// <summary>
        /// Retourne la clé du dictionnaire des détais hors référence (critmod, mag, magasin lié, sens, ordre)
        /// </summary>
        /// <param name="No_Magasin"></param>
        /// <param name="No_MagasinLien"></param>
        /// <param name="MagicCritmod"></param>
        /// <param name="Ordre"></param>
        /// <param name="Sens"></param>
        /// <returns></returns>
        private Dictionary<long, TClassTable> _CleDetail(long No_Magasin, long? No_MagasinLien, MagicNumber MagicCritmod, int Ordre, int Sens, out long MagasinLien)
        {
            // The nested levels are variant, store, direction and order, created on demand. The
            // returned innermost dictionary is meant to be filled by the caller. The linked store
            // is only returned through MagasinLien (0 when null) and is not part of the key.
            if (!_DicMvtDet.ContainsKey(MagicCritmod.Magic))
            {
                _DicMvtDet.Add(MagicCritmod.Magic, new Dictionary<long, Dictionary<int, Dictionary<int, Dictionary<long, TClassTable>>>>());
            }
            if (!_DicMvtDet[MagicCritmod.Magic].ContainsKey(No_Magasin))
            {
                _DicMvtDet[MagicCritmod.Magic].Add(No_Magasin, new Dictionary<int, Dictionary<int, Dictionary<long, TClassTable>>>());
            }
            if (!_DicMvtDet[MagicCritmod.Magic][No_Magasin].ContainsKey(Sens))
            {
                _DicMvtDet[MagicCritmod.Magic][No_Magasin].Add(Sens, new Dictionary<int, Dictionary<long, TClassTable>>());
            }
            if (!_DicMvtDet[MagicCritmod.Magic][No_Magasin][Sens].ContainsKey(Ordre))
            {
                _DicMvtDet[MagicCritmod.Magic][No_Magasin][Sens].Add(Ordre, new Dictionary<long, TClassTable>());
            }
            MagasinLien = ((No_MagasinLien == null) ? 0l : (long)No_MagasinLien);
            return _DicMvtDet[MagicCritmod.Magic][No_Magasin][Sens][Ordre];
        }
    }
}
