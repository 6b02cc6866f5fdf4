using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LoadResources;
using norteRo;
using norteRo.Metier.Vente;
using RepCommon;
using RepGestionBase;
using torbeZo;

namespace piu_Ventes
{
    /// <summary>
    /// What the sale screen (015 OVentesNF525) asks of the debit besides the engine's
    /// ring-up: line prices and discounts typed on the screen (unit price, total, fixed and
    /// percentage discount, multiplier), prepaid cards sold, service lines, the customer's cards,
    /// the debit taken from another number or copied, the checks before the end of the sale and
    /// the receipt counters.
    /// </summary>
    public partial class MetierDebit
    {
        /// <summary>A prepaid card sold on a line: the card, and its movement (the amount put on it).</summary>
        public class CDonneeCartePrePayer
        {
            public MetierCPCarte MetierCPCarte;
            /// <summary>The card's movement: the amount put on the card when the sale ends.</summary>
            public ModReg ModReg;
            /// <summary>1: the card may be sold in the day's store; 0: it may not.</summary>
            internal int Autorisee;
        }

        public partial class DetVte
        {
            decimal _P100Solde;
            decimal _PVRemise;

            /// <summary>Catalogue price of the article (before a price typed by the cashier); 0 when unknown.</summary>
            public decimal PVCatalogue;
            /// <summary>Automatic discount of the article (a promotion): the line's prices are then locked.</summary>
            public decimal RemiseAutoArticle;
            /// <summary>The return of a partner's sale this line takes back (its price and article are locked).</summary>
            public QueVeuxTu.RetourFreepry RetourFreepry;
            /// <summary>The prepaid card this line sells (null: none).</summary>
            public CDonneeCartePrePayer DonneeCartePrePayer;
            /// <summary>The line sells a prepaid card of the till.</summary>
            public bool IsDonneeCarteInterne => DonneeCartePrePayer != null;
            internal long? _No_SequencePhoto;
            /// <summary>The line was taken out of its debit (a screen still holding it leaves it alone).</summary>
            public bool A_Supprimer { get; internal set; }

            /// <summary>Unit price typed (or the article's): changing it prices the line again.</summary>
            public decimal PVUSaisie
            {
                get => PV;
                set { PV = value; Recalcule(); }
            }

            /// <summary>Fixed discount of the line (an amount off its total).</summary>
            public decimal PVRemise
            {
                get => _PVRemise;
                set { _PVRemise = Math.Abs(value); Recalcule(); }
            }

            /// <summary>Percentage of discount of the sale (solde) given on the line.</summary>
            public decimal P100Solde => _P100Solde;

            /// <summary>Puts a sale discount of P100 percent on the line (0: none).</summary>
            public void SetSolde(decimal P100)
            {
                if (P100 < 0 || P100 > 100)
                    throw new ArgumentOutOfRangeException(nameof(P100), LoadPack.Translate("Le pourcentage de remise doit être compris entre 0 et 100"));
                _P100Solde = P100;
                if (P100 != 0) Statut = StatutVte.Solde;
                else if (Statut == StatutVte.Solde) Statut = StatutVte.Normal;
                Recalcule();
            }

            /// <summary>
            /// A key of discount typed in the search: Facteur euros off the line (action Euro), else
            /// Facteur percent off; the line becomes a return when the action is one.
            /// </summary>
            public void SetSolde(int Facteur, QueVeuxTu.TAction Action)
            {
                if ((Action & QueVeuxTu.TAction.Retour) != 0 && QT_Vte > 0) QT_Vte = -QT_Vte;
                if ((Action & QueVeuxTu.TAction.Euro) != 0)
                    PVRemise = Facteur;
                else
                    SetSolde((decimal)Facteur);
            }

            /// <summary>A touch key of quantity: the line is sold Facteur times (a return stays a return).</summary>
            public void SetFacteur(int Facteur)
            {
                if (Facteur == 0) return;
                QT_Vte = Math.Abs(Facteur) * (QT_Vte < 0 ? -1 : 1);
                Recalcule();
            }

            /// <summary>
            /// Prices the line: unit price times quantity, less the sale percentage, less the
            /// fixed discount (both taken off what is returned too).
            /// </summary>
            public void Recalcule()
            {
                decimal brut = PV * QT_Vte;
                decimal solde = Math.Round(brut * _P100Solde / 100m, 2);
                decimal fixe = Math.Min(_PVRemise, Math.Abs(brut - solde)) * Math.Sign(brut);
                PVT = brut - solde - fixe;
                RemiseArtTTC = brut - PVT;
                GroupeEdit = (byte)(QT_Vte < 0 ? 1 : 0);
            }

            /// <summary>Discount of the line, as a percentage of its price.</summary>
            public decimal PourcentageDeRemiseArticle
            {
                get
                {
                    decimal brut = PV * QT_Vte;
                    return brut == 0 ? 0m : Math.Round((brut - PVT) / brut * 100m, 2);
                }
            }

            /// <summary>Unit price after the line's discounts (what the customer display shows).</summary>
            public decimal PVS => QT_Vte == 0 ? PV : Math.Round(PVT / QT_Vte, 2);
            /// <summary>Total of the line at the catalogue price (before the price typed and the discounts).</summary>
            public decimal PVHS => (PVCatalogue != 0 ? PVCatalogue : PV) * QT_Vte;
            /// <summary>Total of the line after the sale percentage only.</summary>
            public decimal PVSD => PV * QT_Vte - Math.Round(PV * QT_Vte * _P100Solde / 100m, 2);
            /// <summary>What the line really brings in: its total less its share of the debit's discounts.</summary>
            public decimal PVTTTC_Reel
            {
                get
                {
                    if (MetierDebit == null) return PVT;
                    decimal lignes = MetierDebit.GetTotalDetail();
                    decimal remises = MetierDebit.GetRemises().Sum(m => m.Rg);
                    return lignes == 0 ? PVT : PVT - Math.Round(remises * PVT / lignes, 2);
                }
            }

            /// <summary>Label of the line (code, brand and label).</summary>
            public string Designation => (Code.Trim() + " " + (LibMarque.Trim() + " " + Libelle.Trim()).Trim()).Trim();

            /// <summary>The label the customer display shows (20 characters: the display's line).</summary>
            public string FormatDescriptifAfficheur()
            {
                string s = (Libelle ?? "").Trim();
                if (s == "") s = (Code ?? "").Trim();
                return s.Length > 20 ? s.Substring(0, 20) : s;
            }

            /// <summary>The photos of the article's model (null: none).</summary>
            public long? GetNoSequencePhoto() => _No_SequencePhoto;

            /// <summary>The line is a service of the till (ticket service: repair, alteration...).</summary>
            public bool IsService() => GetMetierTicketService() != null;

            /// <summary>The service the line's article stands for (null: not a service).</summary>
            public MetierTicketService GetMetierTicketService()
            {
                if (No_CritMod == null || MetierDebit?.MetierJourneeVente == null) return null;
                return MetierDebit.MetierJourneeVente.GetServices()?.GetMetierTicketService(No_CritMod.Value);
            }

            /// <summary>
            /// Whether the prepaid card of the line may be sold: -1 the line sells no card, 0 the
            /// card may not be sold in the day's store, 1 it may.
            /// </summary>
            public int IsCPCarte() => DonneeCartePrePayer == null ? -1 : DonneeCartePrePayer.Autorisee;

            /// <summary>The prepaid card the line sells (null: none).</summary>
            public MetierCPCarte GetCPCarte() => DonneeCartePrePayer?.MetierCPCarte;

            /// <summary>
            /// Sale by classification (RFS): the line takes the classification given (its label
            /// and its sub-family when the classification has one).
            /// </summary>
            public void SetClassification(ContexteMetier ContexteMetier, long No_Classification)
            {
                bool trouve = false;
                ContexteMetier.SQLReader("SELECT COALESCE(c.libelle, ''), (SELECT sf.no_sous_famille FROM sous_famille AS sf WHERE sf.no_classification = c.no_classification ORDER BY sf.no_sous_famille LIMIT 1) "
                    + "FROM classification AS c WHERE c.no_classification = {0}", data =>
                    {
                        if (!data.DataReader.Read()) return;
                        trouve = true;
                        LibelleRFS = data.DataReader.GetString(0);
                        if (!data.DataReader.IsDBNull(1)) _No_Sous_Famille = Convert.ToInt64(data.DataReader.GetValue(1));
                    }, No_Classification);
                if (!trouve)
                    throw new InvalidOperationException(LoadPack.Translate("Classification inconnue : ") + No_Classification);
                IsVteRFS = true;
            }
        }

        public partial class ModReg
        {
            /// <summary>Rate of a discount payment, in percent (null: an amount).</summary>
            public decimal? P100Remise { get; internal set; }
            /// <summary>Id of the transaction of the voucher taken back (its code).</summary>
            public string TransacId = "";
            /// <summary>The prepaid card of the payment (null: none).</summary>
            public MetierCPCarte MetierCPCarte { get; internal set; }
            /// <summary>The payment puts money on a prepaid card (a card sold or recharged).</summary>
            public bool IsCreationCPCarte { get; internal set; }
            internal MetierBon _MetierRetourBon;

            /// <summary>Kind of the payment as the screen treats it (card terminal, cheque, account...).</summary>
            public TypeReglement TypeReglement => TypeReglementExtensions.De(Type_Reg, ComportementReglement);
            /// <summary>The payment is a discount of the whole sale.</summary>
            public bool IsRemise => (ComportementReglement & ComportementsRemise) != 0;
            /// <summary>The discount was given by the till itself (not typed).</summary>
            public bool IsRemiseAuto => (ComportementReglement & ComportementReglement.RemiseAuto) != 0;
            /// <summary>The payment takes back a voucher.</summary>
            public bool IsBonRetour => No_Bon != null || _MetierRetourBon != null;
            /// <summary>Label of the payment (and of its voucher or card).</summary>
            public string Designation => (LibelleCourtReg + (string.IsNullOrEmpty(TransacId) ? "" : " " + TransacId) + (MetierCPCarte != null ? " " + MetierCPCarte.GetCodeCode() : "")).Trim();

            /// <summary>The voucher the payment takes back (null: none).</summary>
            public MetierBon GetMetierRetourBon() => _MetierRetourBon;

            /// <summary>
            /// What the data cell of the payment holds: its data (deferred date, currency amount,
            /// discount rate, text) and its behaviour.
            /// </summary>
            public object DataReg
            {
                get
                {
                    object donnee = "";
                    if ((ComportementReglement & ComportementReglement.Echeance) != 0) donnee = Date_Dif ?? (object)"";
                    else if ((ComportementReglement & (ComportementReglement.Devise | ComportementReglement.DevisePleinBillet)) != 0) donnee = ValeurDevise ?? 0m;
                    else if (IsRemise && P100Remise != null) donnee = P100Remise.Value;
                    else if (MetierCPCarte != null) donnee = MetierCPCarte.GetCodeCode();
                    else if (!string.IsNullOrEmpty(TransacId)) donnee = TransacId;
                    return new object[] { donnee, ComportementReglement };
                }
            }

            /// <summary>A discount of P100 percent of the lines.</summary>
            public void SetP100Remise(decimal P100)
            {
                if (P100 < 0 || P100 > 100)
                    throw new ArgumentOutOfRangeException(nameof(P100), LoadPack.Translate("Le pourcentage de remise doit être compris entre 0 et 100"));
                P100Remise = P100;
                SetMontant(Math.Round((MetierDebit?.GetTotalDetail() ?? 0m) * P100 / 100m, 2));
            }

            /// <summary>
            /// Pays with the prepaid card of the code typed: what is left to pay, at most the
            /// card's balance (Montant: the amount wanted). An unknown card, one already on the
            /// debit or empty is refused.
            /// </summary>
            public void RechercheCPCarte(ContexteMetier ContexteMetier, string Code, decimal? Montant)
            {
                long? no = ContexteMetier.SqlList<long?>("SELECT cp.no_cp_carte FROM cp_carte AS cp LEFT JOIN code AS co ON(co.no_code = cp.no_code) "
                    + "WHERE cp.quarantaine = 0 AND (cp.code = {0} OR co.code = {0}) ORDER BY cp.no_cp_carte LIMIT 1", Code ?? "").FirstOrDefault();
                if (no == null)
                    throw new InvalidOperationException(LoadPack.Translate("Carte pré-payée inconnue : ") + Code);
                if (MetierDebit != null && MetierDebit._ModRegs.Any(m => m != this && m.No_CP_Carte == no))
                    throw new InvalidOperationException(LoadPack.Translate("La carte pré-payée est déjà utilisée sur ce débit"));
                var carte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, no.Value);
                if (carte.GetCPCarteValeur() <= 0)
                    throw new InvalidOperationException(LoadPack.Translate("Solde de la carte pré-payée insuffisant"));
                MetierCPCarte = carte;
                No_CP_Carte = no;
                decimal reste = Montant ?? (MetierDebit == null ? 0m : MetierDebit.GetTotalDetail() - MetierDebit.GetTotalReg(this));
                SetMontant(Math.Max(0m, Math.Min(reste, carte.GetCPCarteValeur())));
            }
        }

        readonly Dictionary<string, object> _VariablesLocales = new Dictionary<string, object>();

        /// <summary>A value the screen keeps with the debit (e.g. what the customer display shows last).</summary>
        public void SetVariableLocal(string Nom, object Valeur) { lock (_VariablesLocales) _VariablesLocales[Nom] = Valeur; }
        /// <summary>A value kept with the debit (null: none).</summary>
        public object GetVariableLocal(string Nom) { lock (_VariablesLocales) return _VariablesLocales.TryGetValue(Nom, out object v) ? v : null; }

        /// <summary>The debit is a copy of another one (IsClone), the ticket it corrects (NoLigVteAnnulation).</summary>
        public bool IsClone { get; internal set; }
        /// <summary>The ticket this debit replaces (cancelled to be corrected); null: none.</summary>
        public long? NoLigVteAnnulation => NoLigVteAnn;
        /// <summary>The debit corrects (replaces) a ticket.</summary>
        public bool IsCorrection() => NoLigVteAnn != null || NoLigVteModif != null;
        /// <summary>The debit is parked (it was saved waiting).</summary>
        public bool GetLigVteDebitEnAttente() => _EnAttente;

        /// <summary>The cashier of the debit changes (an unknown salesperson is refused).</summary>
        public void SetVendeur(ContexteMetier ContexteMetier, long No_Vendeur)
        {
            _Caissier = LireVendeur(ContexteMetier, No_Vendeur)
                ?? throw new InvalidOperationException(LoadPack.Translate("Vendeur inconnu : ") + No_Vendeur);
        }

        /// <summary>Lines that are returns go in the receipt's second group, the others in the first.</summary>
        public void AddGroupeEdit()
        {
            foreach (var d in _DetVtes) d.GroupeEdit = (byte)(d.QT_Vte < 0 ? 1 : 0);
        }

        /// <summary>The services of the debit (one a service line).</summary>
        public List<MetierTicketService> GetTicketServices() => _DetVtes.Select(d => d.GetMetierTicketService()).Where(s => s != null).ToList();

        /// <summary>Takes every line out of the debit (the debit taken up replaces them).</summary>
        public void RemoveArticleProduit(TemplateObjet.ProgressTraitment Traitment)
        {
            if (_Sauvee) throw new InvalidOperationException(LoadPack.Translate("Le débit est terminé"));
            _DetVtes.Clear();
            Renumerote();
        }

        /// <summary>The debit has no customer any more.</summary>
        public void RemoveClient(TemplateObjet.ProgressTraitment Traitment)
        {
            _No_Carte = null;
            MetierCarteClient = null;
            CadeauChoisi = null;
            _FidDesactivee = false;
        }

        /// <summary>
        /// Takes every payment out of the debit, except those accepted by the card terminal,
        /// which go to the debit taken up instead (Suivant; null: they stay).
        /// </summary>
        public void RemoveReglement(TemplateObjet.ProgressTraitment Traitment, MetierDebit Suivant)
        {
            foreach (var m in _ModRegs.Where(r => r.IsVerrouTPE).ToList())
            {
                if (Suivant == null || Suivant == this) continue;
                _ModRegs.Remove(m);
                m.MetierDebit = Suivant;
                Suivant._ModRegs.Add(m);
            }
            if (Suivant != this) _ModRegs.RemoveAll(m => !m.IsVerrouTPE || Suivant != null);
        }

        /// <summary>
        /// The customer's cards: those of a family of customers, of a member, a card number, a
        /// card code or a kind of card (the conditions given all apply), newest first.
        /// </summary>
        public List<MetierCarteClient> LoadFromCarteClient(ContexteMetier ContexteMetier, long? No_FamilleClient, long? No_Membre, long? No_Carte = null, string Code = null, long? No_TypeCarte = null)
        {
            if (No_FamilleClient == null)
                return MetierCarteClient.LoadFromCarteClient(ContexteMetier, No_Carte?.ToString(CultureInfo.InvariantCulture), No_Membre, Code, No_TypeCarte, null);
            var l = new List<MetierCarteClient>();
            foreach (long membre in ContexteMetier.SqlList<long>("SELECT no_membre FROM membre WHERE no_familleclient = {0} ORDER BY no_membre", No_FamilleClient.Value))
                if (No_Membre == null || No_Membre == membre)
                    l.AddRange(MetierCarteClient.LoadFromCarteClient(ContexteMetier, No_Carte?.ToString(CultureInfo.InvariantCulture), membre, Code, No_TypeCarte, null));
            return l;
        }

        /// <summary>
        /// Sorts the customer's cards for the day's store: open cards (valid on the day) whose kind
        /// is taken in every store (no store given for the kind), open cards whose kind is taken
        /// in this store, and the others (out of date or of other stores).
        /// </summary>
        public void TriDesCarte(ContexteMetier ContexteMetier, List<MetierCarteClient> Cartes, out List<MetierCarteClient> OuvertPortable, out List<MetierCarteClient> OuvertLocales, out List<MetierCarteClient> Fermer)
        {
            OuvertPortable = new List<MetierCarteClient>();
            OuvertLocales = new List<MetierCarteClient>();
            Fermer = new List<MetierCarteClient>();
            DateTime jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            long magasin = MetierJourneeVente?.GetEntVteNoMagasin() ?? 0;
            foreach (var c in Cartes ?? new List<MetierCarteClient>())
            {
                if (!c.IsValide(jour)) { Fermer.Add(c); continue; }
                var magasins = ContexteMetier.SqlList<long>("SELECT cm.no_magasin FROM carte AS ca JOIN cartemagasin AS cm ON(cm.no_typecarte = ca.no_typecarte) "
                    + "WHERE ca.no_carte = {0} AND cm.quarantaine = 0 AND cm.no_magasin IS NOT NULL", c.No_Carte);
                if (magasins.Count == 0) OuvertPortable.Add(c);
                else if (magasins.Contains(magasin)) OuvertLocales.Add(c);
                else Fermer.Add(c);
            }
        }

        /// <summary>
        /// Sells a prepaid card of the till (not sold yet): a line of the article of the card's
        /// kind at the card's value, which goes on the card when the sale ends. Whether the card
        /// may be sold in the day's store is told by the line (IsCPCarte).
        /// </summary>
        public DetVte AddCPCarte(ContexteMetier ContexteMetier, QueVeuxTu.RetourCarteInterne CarteInterne)
        {
            if (CarteInterne?.No_CP_Carte == null) throw new ArgumentNullException(nameof(CarteInterne));
            if (_DetVtes.Any(l => l.DonneeCartePrePayer?.MetierCPCarte.No_CP_Carte == CarteInterne.No_CP_Carte))
                throw new InvalidOperationException(LoadPack.Translate("La carte pré-payée est déjà utilisée sur ce débit"));
            long? critmod = ContexteMetier.SqlList<long?>("SELECT no_critmod FROM cp_param WHERE no_cp_param = {0}", CarteInterne.No_CP_Param).FirstOrDefault();
            if (critmod == null)
                throw new InvalidOperationException(LoadPack.Translate("Aucun article pour ce type de carte pré-payée"));
            var carte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, CarteInterne.No_CP_Carte.Value);
            var d = AddDetail(ContexteMetier, critmod, null, carte.GetCodeCode(), QueVeuxTu.TAction.VENDRE, 1, carte.GetCPCarteValeur());
            SetCarteLigne(ContexteMetier, d, carte, CarteInterne.No_CP_Param);
            return d;
        }

        /// <summary>The line sells the card (of the kind given): its movement, and whether the day's store may sell it.</summary>
        void SetCarteLigne(ContexteMetier ContexteMetier, DetVte d, MetierCPCarte carte, long No_CP_Param)
        {
            long magasin = MetierJourneeVente?.GetEntVteNoMagasin() ?? 0;
            var magasins = ContexteMetier.SqlList<long>("SELECT no_magasin FROM cp_magasin WHERE no_cp_param = {0} AND quarantaine = 0 AND no_magasin IS NOT NULL", No_CP_Param);
            d.DonneeCartePrePayer = new CDonneeCartePrePayer
            {
                MetierCPCarte = carte,
                ModReg = new ModReg { MetierDebit = this, No_CP_Carte = carte.No_CP_Carte, MetierCPCarte = carte, IsCreationCPCarte = true, LibelleCourtReg = d.Libelle },
                Autorisee = magasins.Count == 0 || magasins.Contains(magasin) ? 1 : 0,
            };
        }

        /// <summary>
        /// The prepaid cards sold by the debit are sold: each takes the total of its line (its holder
        /// stays as AddInfoCarteNF525 set it). Done in the save of the finished sale.
        /// </summary>
        internal void VendreCartesPrePayees(ContexteMetier ContexteMetier)
        {
            foreach (var d in _DetVtes.Where(l => l.DonneeCartePrePayer != null))
            {
                if (d.DonneeCartePrePayer.Autorisee != 1)
                    throw new InvalidOperationException(LoadPack.Translate("Cette carte ne peut pas être vendue dans ce magasin!"));
                long no = d.DonneeCartePrePayer.MetierCPCarte.No_CP_Carte;
                if (ContexteMetier.SqlList<long>("UPDATE cp_carte SET vendue = true, valeur = {1}, t_lastmodif = now() WHERE no_cp_carte = {0} AND NOT COALESCE(vendue, false) RETURNING no_cp_carte",
                        no, d.PVT).Count == 0)
                    throw new InvalidOperationException(LoadPack.Translate("La carte pré-payée est déjà vendue"));
                d.DonneeCartePrePayer.ModReg.Rg = d.PVT;
            }
        }

        /// <summary>
        /// Gives the customer a gift of his card: chosen for the sale; a gift that is a discount
        /// (not a voucher) is taken off the sale as a card discount (its amount or percentage).
        /// Returns the line added (null: the gift adds no line).
        /// </summary>
        public DetVte AddCadeaux(ContexteMetier ContexteMetier, MetierCarteClient.InfoCadeaux Cadeau)
        {
            if (!IsCarte())
                throw new InvalidOperationException(LoadPack.Translate("Aucune carte client sur le débit"));
            if (Cadeau != null && Cadeau.Point > GetTotalPoint())
                throw new InvalidOperationException(LoadPack.Translate("Points insuffisants pour ce cadeau"));
            ChoisirCadeau(Cadeau);
            if (CadeauChoisi == null || CadeauChoisi.cheque || (CadeauChoisi.Montant == null && CadeauChoisi.Pourcentage == null)) return null;
            long? no = ContexteMetier.SqlList<long?>("SELECT no_reglement FROM reglement WHERE quarantaine = 0 AND (COALESCE(flag, 0) & {0}) <> 0 ORDER BY no_reglement LIMIT 1",
                (int)ComportementReglement.RemiseCarte).FirstOrDefault();
            var reg = no == null ? null : MetierJourneeVente.GetReglement(no.Value);
            if (reg == null)
                throw new InvalidOperationException(LoadPack.Translate("Aucun mode de règlement de remise carte"));
            if (CadeauChoisi.Pourcentage != null)
                AddReglement(reg, null, CadeauChoisi.Pourcentage).P100Remise = CadeauChoisi.Pourcentage;
            else
                AddReglement(reg, Math.Min(CadeauChoisi.Montant.Value, Math.Max(0, GetRenduMonnaies())));
            return null;
        }

        /// <summary>
        /// Pays with a gift cheque of an outside issuer (code read by QueVeuxTu): its amount, at
        /// most what is left to pay, in the kind of payment of gift cheques; its code is the
        /// payment's transaction id (a cheque already taken back is found by it). Null when no
        /// kind of payment takes gift cheques.
        /// </summary>
        public ModReg AddBonModReg(string Code, DateTime? DateValidite, decimal Montant)
        {
            var jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            if (DateValidite != null && DateValidite.Value.Date < jour.Date) return null;
            var reg = MetierJourneeVente?.GetReglementChequeCadeau();
            if (reg == null) return null;
            if (_ModRegs.Any(m => m.TransacId == Code))
                throw new InvalidOperationException(LoadPack.Translate("Le bon est déjà utilisé sur ce débit"));
            var r = AddReglement(reg, Montant);
            r.TransacId = Code ?? "";
            return r;
        }

        /// <summary>What an error number of the end of the sale means (the engine's checks).</summary>
        public string DescriptionError(int Erreur)
        {
            switch (Erreur)
            {
                case 15: return LoadPack.Translate("Le débit n'est pas soldé");
                case 16: return LoadPack.Translate("Un règlement est en erreur");
                case 17: return LoadPack.Translate("Une ligne n'a pas de prix");
                default: return LoadPack.Translate("Erreur du débit : ") + Erreur.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The checks before the end of the sale; each one failed is handed to Erreur with what
        /// it concerns (the debit's ticket or a line). True when the sale may end.
        /// </summary>
        public bool CheckData(ContexteMetier ContexteMetier, Action<object, RepMetier.CMetier.CheckDataEventArgs> Erreur)
        {
            var erreurs = new List<RepMetier.CMetier.CheckDataEventArgs>();
            if (IsVide())
                erreurs.Add(new RepMetier.CMetier.CheckDataEventArgs(15, DescriptionError(15)) { VueConcernee = new VueTicketDeCaisse() });
            foreach (var m in GetModRegs(true))
            {
                string t = m.TextErreurReglement();
                if (t != "") erreurs.Add(new RepMetier.CMetier.CheckDataEventArgs(16, t) { VueConcernee = new VueTicketDeCaisse() });
            }
            foreach (var d in _DetVtes.Where(l => l.PV == 0 && l.Statut != StatutVte.Offert))
                erreurs.Add(new RepMetier.CMetier.CheckDataEventArgs(17, DescriptionError(17) + " : " + d.Designation)
                {
                    VueConcernee = new VueVente(),
                    Champs = new VueVente.ChampsVueVente { No_Ligvte = NoLigVte, No_DetVte = d.No_DetVte == 0 ? (long?)null : d.No_DetVte },
                });
            foreach (var e in erreurs) Erreur?.Invoke(this, e);
            return erreurs.Count == 0;
        }

        /// <summary>The receipt was printed once more at the customer's request (ligvte.ticket counts the prints).</summary>
        public void ImpressionDemandeClient(ContexteMetier ContexteMetier, bool Demande)
        {
            if (_No_LigVte == 0) throw new InvalidOperationException(LoadPack.Translate("Le débit n'est pas enregistré"));
            _Ticket = ContexteMetier.SqlList<int>("UPDATE ligvte SET ticket = COALESCE(ticket, 0) + 1, t_lastmodif = now() WHERE no_ligvte = {0} RETURNING ticket", _No_LigVte).Single();
        }

        /// <summary>The receipt was sent by e-mail (ligvte.ticketmail counts the sends).</summary>
        public void ImpressionEmail(ContexteMetier ContexteMetier, bool Demande)
        {
            if (_No_LigVte == 0) throw new InvalidOperationException(LoadPack.Translate("Le débit n'est pas enregistré"));
            ContexteMetier.SqlList<long>("UPDATE ligvte SET ticketmail = COALESCE(ticketmail, 0) + 1, t_lastmodif = now() WHERE no_ligvte = {0} RETURNING no_ligvte", _No_LigVte);
        }

        /// <summary>
        /// The parked debit of a day of today (ligvte.enattente, the debits counted in ent_vte) whose
        /// number (n_debit) is given, the latest when several; null when none.
        /// </summary>
        public static MetierDebit LoadMetierDebit(ContexteMetier ContexteMetier, string Numero, bool Annulation, bool Modification)
        {
            if (!long.TryParse((Numero ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) return null;
            long? no = ContexteMetier.SqlList<long?>("SELECT no_ligvte FROM ligvte WHERE n_debit = {0} AND COALESCE(enattente, false) AND quarantaine = 0 AND COALESCE(annulation, false) = {1} "
                + "AND no_entvte IN (SELECT no_entvte FROM entvte WHERE date_vte::date = CURRENT_DATE) ORDER BY no_ligvte DESC LIMIT 1", n, Annulation).FirstOrDefault();
            if (no == null) return null;
            var d = LoadFromLigVte(ContexteMetier, no.Value);
            d.Reprise(d.MetierJourneeVente, ContexteMetier);
            return d;
        }

        /// <summary>
        /// Sale by sub-family (RFS): a line of the sub-family given (not of an article), Qte times,
        /// at the price Pv when given (else the cashier types it), with the VAT in force on the
        /// day of the tax group of the sub-family (else of its classification). Libelle (when
        /// given) replaces the sub-family's label; No_Classification, the classification of the line.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Sous_Famille, int Qte, decimal? Pv, string Libelle, long? No_Classification, string Code)
        {
            if (No_Sous_Famille == null && No_Classification == null)
                throw new InvalidOperationException(LoadPack.Translate("Sous-famille inconnue"));
            if (_Sauvee)
                throw new InvalidOperationException(LoadPack.Translate("Le débit est terminé"));
            if (Qte == 0) Qte = 1;
            DateTime jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            var d = new DetVte { MetierDebit = this, Code = Code ?? "", QT_Vte = Qte, IsCritMod = false, IsVteRFS = true };
            bool trouve = false;
            ContexteMetier.SQLReader("SELECT sf.no_sous_famille, COALESCE(sf.libelle, cl.libelle, ''), COALESCE(cl.libelle, ''), COALESCE(tx.taux, 0), COALESCE(tx.libelle, '') "
                + "FROM (SELECT {0}::bigint AS no_sous_famille, {1}::bigint AS no_classification) AS p "
                + "LEFT JOIN sous_famille AS sf ON (sf.no_sous_famille = p.no_sous_famille) "
                + "LEFT JOIN classification AS cl ON (cl.no_classification = COALESCE(p.no_classification, sf.no_classification)) "
                + "LEFT JOIN LATERAL (SELECT tt.taux, COALESCE(t.libelle, '') AS libelle FROM taxe AS t JOIN tauxtaxe AS tt ON (tt.no_taxe = t.no_taxe AND tt.quarantaine = 0) "
                + "WHERE t.no_groupe_taxe = COALESCE(sf.no_groupe_taxe, cl.no_groupe_taxe) AND t.quarantaine = 0 AND (tt.date_debut IS NULL OR tt.date_debut <= {2}) AND (tt.date_fin IS NULL OR tt.date_fin >= {2}) "
                + "ORDER BY t.ordre, tt.date_debut DESC NULLS LAST LIMIT 1) AS tx ON true "
                + "WHERE sf.no_sous_famille IS NOT NULL OR cl.no_classification IS NOT NULL", data =>
                {
                    var r = data.DataReader;
                    if (!r.Read()) return;
                    trouve = true;
                    d._No_Sous_Famille = r.IsDBNull(0) ? 0 : Convert.ToInt64(r.GetValue(0));
                    d.Libelle = string.IsNullOrEmpty(Libelle) ? r.GetString(1) : Libelle;
                    d.LibelleRFS = r.GetString(2) != "" ? r.GetString(2) : r.GetString(1);
                    d.TauxTva = r.GetDecimal(3);
                    string lib = r.GetString(4);
                    d.CodeTva = lib != "" ? lib : d.TauxTva.ToString("0.##", CultureInfo.InvariantCulture);
                }, No_Sous_Famille, No_Classification, jour);
            if (!trouve)
                throw new InvalidOperationException(LoadPack.Translate("Sous-famille inconnue"));
            d.PV = Pv ?? 0m;
            d.PVCatalogue = d.PV;
            d.Recalcule();
            _DetVtes.Add(d);
            Renumerote();
            return d;
        }

        /// <summary>
        /// Sells an article left on consignment (Freepry): a line of its classification at its
        /// price, once; its price and classification stay as they are.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, QueVeuxTu.RetourFreepry Freepry)
        {
            if (Freepry == null) throw new ArgumentNullException(nameof(Freepry));
            if (_DetVtes.Any(l => l.RetourFreepry != null && l.RetourFreepry.No_Freepry == Freepry.No_Freepry))
                throw new InvalidOperationException(LoadPack.Translate("L'article est déjà sur ce débit"));
            var d = AddDetail(ContexteMetier, null, 1, Freepry.PvTTC, Freepry.Libelle, Freepry.No_Classification, Freepry.Code);
            d.RetourFreepry = Freepry;
            return d;
        }

        /// <summary>The prepaid card of this code already pays (or is recharged) on this debit.</summary>
        public bool IsCPCarteExiste(string Code)
        {
            string c = (Code ?? "").Trim();
            return c != "" && _ModRegs.Any(m => m.No_CP_Carte != null && m.MetierCPCarte != null && m.MetierCPCarte.GetCodeCode().Trim() == c);
        }

        /// <summary>The payments of the sale (with the discounts or not), those the filter keeps (null: all).</summary>
        public List<ModReg> GetModRegs(bool AvecRemises, Func<ModReg, bool> Filtre)
        {
            var l = GetModRegs(AvecRemises);
            return Filtre == null ? l : l.Where(Filtre).ToList();
        }

        /// <summary>The first payment of the kind of this code (type_reg, case ignored); null: none.</summary>
        public ModReg RechercherReg(string Type_Reg)
        {
            return _ModRegs.FirstOrDefault(m => string.Equals((m.Type_Reg ?? "").Trim(), (Type_Reg ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        readonly List<long> _CdeClis = new List<long>();

        /// <summary>A customer order (si_entcdecli) taken into the sale: its articles are rung up by the screen.</summary>
        public void AddCdeClis(long No_Si_EntCdeCli)
        {
            if (!_CdeClis.Contains(No_Si_EntCdeCli)) _CdeClis.Add(No_Si_EntCdeCli);
        }

        /// <summary>The customer orders taken into the sale.</summary>
        public List<long> GetCdeClis() => new List<long>(_CdeClis);

        /// <summary>
        /// The sale belongs to a service managed on an outside site (the screen's outside site
        /// hands it): its service tickets are printed as that site says.
        /// </summary>
        public bool IntegreConnecteAvecAutreDomaine { get; set; }

        /// <summary>The debit modifies a saved ticket (its service is managed again).</summary>
        public bool IsModifGestion() => NoLigVteModif != null;

        /// <summary>The vouchers the sale issued (bon.no_ligvte: credit notes, deposits, gift vouchers).</summary>
        public List<MetierBon> GetBonDebit(ContexteMetier ContexteMetier)
        {
            if (_No_LigVte == 0) return new List<MetierBon>();
            return ContexteMetier.SqlList<long>("SELECT no_bon FROM bon WHERE no_ligvte = {0} AND quarantaine = 0 ORDER BY no_bon", _No_LigVte)
                .Select(no => MetierBon.LoadFromBon(ContexteMetier, no)).ToList();
        }

        /// <summary>The vouchers the sale takes back (its payments by voucher).</summary>
        public List<MetierBon> GetBonRetour() => _ModRegs.Where(m => m._MetierRetourBon != null).Select(m => m._MetierRetourBon).ToList();
    }
}
