using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LoadResources;
using norteRo;
using norteRo.Metier.Vente;
using RepCommon;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The debit while the till rings it up: articles found through QueVeuxTu and priced
    /// from their valuation (valorisation) and the VAT of their model's tax group, payments,
    /// totals and change due, parking (Pause) and the save of the debit with its lines, payments
    /// and VAT table (ligvte, detvte, modreg, tvavte). The sale screen of 015 calls these members.
    /// </summary>
    public partial class MetierDebit
    {
        public partial class DetVte
        {
            /// <summary>The debit the line belongs to.</summary>
            public MetierDebit MetierDebit { get; internal set; }
            public long? No_CritMod;
            public long? No_LibTaille;
            /// <summary>VAT rate of the line, in percent.</summary>
            public decimal TauxTva;
            /// <summary>
            /// Total price of the line after its discounts (PVT). Typing a lower total (after the
            /// sale percentage) gives the difference as the line's fixed discount.
            /// </summary>
            public decimal PVTSaisie
            {
                get => PVT;
                set { PVRemise = Math.Max(0m, Math.Abs(PVSD) - Math.Abs(value)); }
            }
            public bool Defectueux;

            public object GetNoCritMod() => No_CritMod;
            public long GetNoDetVte() => No_DetVte;

            /// <summary>The salesperson of the line (null: the debit's cashier).</summary>
            public Vendeur Vendeur;

            /// <summary>Gives the line to a salesperson (an unknown salesperson is refused).</summary>
            public void SetVendeur(ContexteMetier ContexteMetier, long No_Vendeur)
            {
                Vendeur = LireVendeur(ContexteMetier, No_Vendeur)
                    ?? throw new InvalidOperationException(LoadPack.Translate("Vendeur inconnu : ") + No_Vendeur);
            }

            /// <summary>Takes the line out of its debit.</summary>
            public void Remove()
            {
                A_Supprimer = true;
                MetierDebit?._DetVtes.Remove(this);
                MetierDebit?.Renumerote();
            }

            /// <summary>Total price without VAT of the line.</summary>
            public decimal PVTHT => TauxTva == 0 ? PVT : Math.Round(PVT / (1 + TauxTva / 100m), 2);
            /// <summary>Discount of the line without VAT.</summary>
            public decimal RemiseArtHT => Math.Round(RemiseArtTTC / (1 + TauxTva / 100m), 2);
        }

        public partial class ModReg
        {
            public MetierDebit MetierDebit { get; internal set; }
            public long No_Reglement;
            public string Type_Reg = "";
            /// <summary>The payment was accepted by the card terminal (it must be cancelled on it).</summary>
            public bool IsVerrouTPE { get; private set; }

            /// <summary>The card terminal accepted the payment: its amount is locked.</summary>
            public void ActiveVerrouTPE() { IsVerrouTPE = true; }

            /// <summary>The voucher (bon) this payment takes back.</summary>
            public long? No_Bon;

            /// <summary>The tax-free condition and mode chosen for a tax-free payment (set by the sale screen).</summary>
            public object TagDetaxe;
            /// <summary>Amount as typed (in the payment's currency).</summary>
            public decimal RgSaisie => ValeurDevise ?? Rg;

            /// <summary>Changes the amount; refused once the card terminal accepted the payment.</summary>
            public void SetMontant(decimal Montant)
            {
                if (IsVerrouTPE)
                    throw new InvalidOperationException(LoadPack.Translate("Ce mode de règlement a été validé par le TPE"));
                Rg = Montant;
            }

            /// <summary>Takes the payment out of its debit.</summary>
            public void Remove() { MetierDebit?._ModRegs.Remove(this); }
        }

        bool _EnAttente;
        bool _Sauvee;

        /// <summary>A new debit of a sales day, for a cashier, numbered NDebit (not saved yet).</summary>
        internal static MetierDebit Nouveau(MetierJourneeVente Journee, long NDebit, Vendeur Caissier)
        {
            return new MetierDebit
            {
                MetierJourneeVente = Journee,
                _NDebit = NDebit,
                _Caissier = Caissier ?? new Vendeur(),
                _Heure = DateTime.Now,
                _TypeDebit = TypeDebit.Vente,
            };
        }

        /// <summary>
        /// Takes a saved debit up on the day given: its lines and payments know their debit, their
        /// article, VAT rate and kind of payment again. A parked debit can be changed (its prepaid
        /// card lines sell their card again); a finished one cannot.
        /// </summary>
        internal void Reprise(MetierJourneeVente Journee, ContexteMetier ContexteMetier)
        {
            MetierJourneeVente = Journee;
            var lignes = _DetVtes.ToDictionary(d => d.No_DetVte);
            var vendeurs = new Dictionary<DetVte, long>();
            var p100s = new Dictionary<DetVte, decimal>();
            ContexteMetier.SQLReader("SELECT no_detvte, no_critmod, COALESCE(taxe1, 0), COALESCE(defectueux, false), COALESCE(no_vendeur, 0), COALESCE(p100solde, 0) FROM detvte WHERE no_ligvte = {0}", data =>
            {
                var r = data.DataReader;
                while (r.Read())
                {
                    if (!lignes.TryGetValue(Convert.ToInt64(r.GetValue(0)), out DetVte d)) continue;
                    d.No_CritMod = r.IsDBNull(1) ? (long?)null : Convert.ToInt64(r.GetValue(1));
                    d.TauxTva = r.GetDecimal(2);
                    d.Defectueux = Convert.ToBoolean(r.GetValue(3));
                    vendeurs[d] = Convert.ToInt64(r.GetValue(4));
                    p100s[d] = Convert.ToDecimal(r.GetValue(5));
                }
            }, _No_LigVte);
            var regs = _ModRegs.ToDictionary(m => m.No_ModReg);
            ContexteMetier.SQLReader("SELECT no_modreg, no_reglement, COALESCE(type_reg, '') FROM modreg WHERE no_ligvte = {0}", data =>
            {
                var r = data.DataReader;
                while (r.Read())
                {
                    if (!regs.TryGetValue(Convert.ToInt64(r.GetValue(0)), out ModReg m)) continue;
                    m.No_Reglement = r.IsDBNull(1) ? 0 : Convert.ToInt64(r.GetValue(1));
                    m.Type_Reg = r.GetString(2);
                }
            }, _No_LigVte);
            foreach (var d in _DetVtes) d.MetierDebit = this;
            foreach (var m in _ModRegs) m.MetierDebit = this;
            _EnAttente = ContexteMetier.SqlList<bool>("SELECT COALESCE(enattente, false) FROM ligvte WHERE no_ligvte = {0}", _No_LigVte).FirstOrDefault();
            _Sauvee = !_EnAttente;
            if (!_EnAttente) return;
            // A parked line gets back the seller of its row and its discount: the sale percentage
            // it was parked with, and the rest of the amount off as its fixed discount.
            foreach (var v in vendeurs.Where(v => v.Value != 0)) v.Key.Vendeur = LireVendeur(ContexteMetier, v.Value);
            foreach (var d in _DetVtes.Where(l => l.RemiseArtTTC != 0))
            {
                decimal remise = d.RemiseArtTTC;
                if (p100s.TryGetValue(d, out decimal p100) && p100 != 0) d.SetSolde(p100);
                d.PVRemise = remise - (d.PV * d.QT_Vte - d.PVSD);
            }
            foreach (var c in ContexteMetier.SqlMap<long, long>("SELECT d.no_detvte, MIN(cp.no_cp_carte) FROM detvte AS d JOIN cp_param AS p ON(p.no_critmod = d.no_critmod) "
                + "JOIN cp_carte AS cp ON(cp.no_cp_param = p.no_cp_param AND cp.quarantaine = 0) LEFT JOIN code AS co ON(co.no_code = cp.no_code) "
                + "WHERE d.no_ligvte = {0} AND COALESCE(NULLIF(cp.code, ''), co.code, '') = d.code GROUP BY d.no_detvte", _No_LigVte))
            {
                if (!lignes.TryGetValue(c.Key, out DetVte d)) continue;
                var carte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, c.Value);
                SetCarteLigne(ContexteMetier, d, carte, carte.MetierCPParam.No_CP_Param);
            }
        }

        /// <summary>
        /// What the NF525 trail records of the debit (cancelled or abandoned): store, till, day,
        /// debit number, cashier, lines, total and payments.
        /// </summary>
        public string InfoVente()
        {
            var j = MetierJourneeVente;
            return string.Format(CultureInfo.InvariantCulture, "Magasin {0} Caisse {1} Journée {2:yyyyMMdd} Débit {3} Caissier {4} Lignes {5} Total {6:0.00} Règlements {7:0.00}",
                j?.GetCodeMagasin(), j?.GetEntVteCaisse(), j?.GetEntVteDateVte(), _NDebit, _Caissier.Code_Vendeur, _DetVtes.Count, GetTotalDetail(), GetTotalReg());
        }

        /// <summary>Nothing was rung up nor paid.</summary>
        public bool IsVide() => _DetVtes.Count == 0 && _ModRegs.Count == 0;
        /// <summary>Something was rung up or paid and the debit is not finished.</summary>
        public bool IsSaisie() => !IsVide() && !_Sauvee;
        /// <summary>The debit is parked.</summary>
        public bool IsEnAttente() => _EnAttente;
        /// <summary>A payment was accepted by the card terminal.</summary>
        public bool IsVerrouTPE() => _ModRegs.Any(m => m.IsVerrouTPE);

        void Renumerote()
        {
            for (int i = 0; i < _DetVtes.Count; i++) _DetVtes[i].Ordre = i;
            _NLigne = _DetVtes.Count;
        }

        /// <summary>
        /// Rings up what a code stands for (barcode, model code... as QueVeuxTu reads it): the
        /// first article found, Qte times (a return makes the quantity negative), at the price Pv
        /// when given. An unknown code is refused.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, string Code, QueVeuxTu.TAction TAction, int Qte, decimal? Pv)
        {
            var q = new QueVeuxTu();
            q.Rechercher(ContexteMetier, Code ?? "");
            var art = q.Informations.OfType<QueVeuxTu.RetourArticle>().FirstOrDefault();
            if (art == null)
                throw new InvalidOperationException(LoadPack.Translate("Code inconnu : ") + Code);
            return AddDetail(ContexteMetier, art.No_CritMod, art.No_LibTaille, art.Code, TAction | q.Action, Qte, Pv);
        }

        /// <summary>
        /// Adds a line of an article (colour line No_Critmod, size No_LibTaille): its price is the
        /// valuation of the article (that of the user's profile first) unless Pv is given, its VAT
        /// the rate in force on the sales day of its model's tax group. A return (TAction.Retour)
        /// sells a negative quantity.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Critmod, long? No_LibTaille, string Code, QueVeuxTu.TAction Action, int Qte, decimal? Pv)
        {
            if (No_Critmod == null)
                throw new InvalidOperationException(LoadPack.Translate("Article inconnu"));
            if (_Sauvee)
                throw new InvalidOperationException(LoadPack.Translate("Le débit est terminé"));
            if (Qte == 0) Qte = 1;
            if ((Action & QueVeuxTu.TAction.Retour) != 0 && Qte > 0) Qte = -Qte;

            long? profil = long.TryParse(ContexteMetier.UserParams?.No_Profil, out long p) ? p : (long?)null;
            DateTime jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            var d = new DetVte { MetierDebit = this, No_CritMod = No_Critmod, No_LibTaille = No_LibTaille, Code = Code ?? "", QT_Vte = Qte, IsCritMod = true };
            bool trouve = false;
            ContexteMetier.SQLReader("SELECT COALESCE(v.pvttc, 0), COALESCE(tx.taux, 0), COALESCE(tx.libelle, ''), "
                + "TRIM(COALESCE(m.libelle, '') || ' ' || COALESCE(cr.libelle, '')), COALESCE(m.no_sous_famille, 0), COALESCE(ma.nom, ''), "
                + "COALESCE(m.garantielegale, ''), COALESCE(m.garantiedure, ''), COALESCE(m.unite, 0), COALESCE(m.tailleenvente, 0), m.no_sequencephoto "
                + "FROM critmod AS cr JOIN modele AS m ON (m.no_modele = cr.no_modele) LEFT JOIN marque AS ma ON (ma.no_marque = m.no_marque) "
                + "LEFT JOIN LATERAL (SELECT va.pvttc FROM valorisation AS va WHERE va.no_critmod = cr.no_critmod AND va.quarantaine = 0 "
                + "ORDER BY (va.no_profil = {1}) DESC NULLS LAST, va.no_valorisation LIMIT 1) AS v ON true "
                + "LEFT JOIN LATERAL (SELECT tt.taux, COALESCE(t.libelle, '') AS libelle FROM taxe AS t JOIN tauxtaxe AS tt ON (tt.no_taxe = t.no_taxe AND tt.quarantaine = 0) "
                + "WHERE t.no_groupe_taxe = m.no_groupe_taxe AND t.quarantaine = 0 AND (tt.date_debut IS NULL OR tt.date_debut <= {2}) AND (tt.date_fin IS NULL OR tt.date_fin >= {2}) "
                + "ORDER BY t.ordre, tt.date_debut DESC NULLS LAST LIMIT 1) AS tx ON true "
                + "WHERE cr.no_critmod = {0}", data =>
                {
                    var r = data.DataReader;
                    if (!r.Read()) return;
                    trouve = true;
                    d.PV = r.GetDecimal(0);
                    d.TauxTva = r.GetDecimal(1);
                    string lib = r.GetString(2);
                    d.CodeTva = lib != "" ? lib : d.TauxTva.ToString("0.##", CultureInfo.InvariantCulture);
                    d.Libelle = r.GetString(3);
                    d._No_Sous_Famille = Convert.ToInt64(r.GetValue(4));
                    d.LibMarque = r.GetString(5);
                    d.GarantieLegale = r.GetString(6);
                    d.GarantieDure = r.GetString(7);
                    d.SystemeMetrique = (SystemeMetrique)r.GetInt32(8);
                    d.TailleEnVente = r.GetInt32(9);
                    d._No_SequencePhoto = r.IsDBNull(10) ? (long?)null : Convert.ToInt64(r.GetValue(10));
                }, No_Critmod.Value, profil, jour);
            if (!trouve)
                throw new InvalidOperationException(LoadPack.Translate("Article inconnu"));
            d.PVCatalogue = d.PV;
            if (Pv.HasValue) d.PV = Pv.Value;
            d.PVT = d.PV * d.QT_Vte;
            d.GroupeEdit = (byte)(d.QT_Vte < 0 ? 1 : 0);
            _DetVtes.Add(d);
            Renumerote();
            return d;
        }

        /// <summary>
        /// Adds a payment of a kind of payment of the day. Without an amount, the payment takes
        /// what is left to pay; with a percentage (a discount), that share of the lines' total.
        /// </summary>
        public ModReg AddReglement(MetierJourneeVente.Reglement Reglement, decimal? Montant = null, decimal? Pourcentage = null)
        {
            if (Reglement == null) throw new ArgumentNullException(nameof(Reglement));
            if (_Sauvee)
                throw new InvalidOperationException(LoadPack.Translate("Le débit est terminé"));
            decimal rg;
            if (Pourcentage.HasValue)
                rg = Math.Round(GetTotalDetail() * Pourcentage.Value / 100m, 2);
            else
                rg = Montant ?? GetTotalDetail() - GetTotalReg();
            var m = new ModReg
            {
                MetierDebit = this,
                No_Reglement = Reglement.No_Reglement,
                Type_Reg = Reglement.Type_Reg,
                LibelleCourtReg = Reglement.Libelle,
                ComportementReglement = Reglement.ComportementReglement,
                No_Monnaies = Reglement.No_Monnaies,
                Rg = rg,
            };
            _ModRegs.Add(m);
            return m;
        }

        /// <summary>
        /// The drawer opens at the end of the sale when money goes in or out of it: a payment
        /// that is neither by card nor a discount, or change given back.
        /// </summary>
        public bool IsOpenTiroir()
        {
            return GetRenduMonnaies() < 0
                || _ModRegs.Any(m => (m.ComportementReglement & (ComportementReglement.Carte | ComportementsRemise)) == 0);
        }

        /// <summary>Kind of payment of the prepaid cards of the till (type_reg "cp").</summary>
        public const string TypeRegCPCarte = "cp";

        /// <summary>The prepaid card already pays (or is recharged) on this debit.</summary>
        public bool IsCPCarteExiste(long No_CP_Carte) => _ModRegs.Any(m => m.No_CP_Carte == No_CP_Carte);

        /// <summary>
        /// Pays with a prepaid card (found by QueVeuxTu, its checks of store, dates, lock and
        /// password done by the screen): what is left to pay, at most the card's balance. The
        /// card is debited when the sale is saved finished. A card already on the debit, or
        /// empty, is refused.
        /// </summary>
        public ModReg AddRegCPCarte(ContexteMetier ContexteMetier, QueVeuxTu.RetourCarteInterne CarteInterne)
        {
            if (CarteInterne?.No_CP_Carte == null) throw new ArgumentNullException(nameof(CarteInterne));
            if (IsCPCarteExiste(CarteInterne.No_CP_Carte.Value))
                throw new InvalidOperationException(LoadPack.Translate("La carte pré-payée est déjà utilisée sur ce débit"));
            decimal solde = ContexteMetier.SqlList<decimal>("SELECT COALESCE(valeur, 0) FROM cp_carte WHERE no_cp_carte = {0}", CarteInterne.No_CP_Carte.Value).FirstOrDefault();
            decimal reste = GetTotalDetail() - GetTotalReg();
            if (solde <= 0 || reste <= 0)
                throw new InvalidOperationException(LoadPack.Translate("La carte pré-payée est vide"));
            var reg = MetierJourneeVente.GetReglement(TypeRegCPCarte)
                ?? throw new InvalidOperationException(LoadPack.Translate("Aucun mode de règlement carte pré-payée (cp)"));
            var m = AddReglement(reg, Math.Min(solde, reste));
            m.No_CP_Carte = CarteInterne.No_CP_Carte;
            m.MetierCPCarte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, CarteInterne.No_CP_Carte.Value);
            return m;
        }

        /// <summary>
        /// Recharges a prepaid card by its code: a payment of the kind that buys prepaid cards
        /// (AchatPCarte), of the amount given (null: what the customer has paid beyond the
        /// lines), negative as the money goes onto the card; the card is credited when the sale
        /// is saved finished.
        /// </summary>
        public ModReg AddRechargeCPCarte(ContexteMetier ContexteMetier, string Code, decimal? Montant)
        {
            var q = new QueVeuxTu();
            q.Rechercher(ContexteMetier, Code ?? "");
            var carte = q.Informations.OfType<QueVeuxTu.RetourCarteInterne>().FirstOrDefault(ci => ci.No_CP_Carte != null)
                ?? throw new InvalidOperationException(LoadPack.Translate("Carte pré-payée inconnue : ") + Code);
            if (IsCPCarteExiste(carte.No_CP_Carte.Value))
                throw new InvalidOperationException(LoadPack.Translate("La carte pré-payée est déjà utilisée sur ce débit"));
            decimal montant = Montant ?? -GetRenduMonnaies();
            if (montant <= 0)
                throw new InvalidOperationException(LoadPack.Translate("Montant de recharge absent"));
            long? no = ContexteMetier.SqlList<long?>("SELECT no_reglement FROM reglement WHERE quarantaine = 0 AND (COALESCE(flag, 0) & {0}) <> 0 ORDER BY no_reglement LIMIT 1",
                (int)ComportementReglement.AchatPCarte).FirstOrDefault();
            var reg = no == null ? null : MetierJourneeVente.GetReglement(no.Value);
            if (reg == null)
                throw new InvalidOperationException(LoadPack.Translate("Aucun mode de règlement d'achat de carte pré-payée"));
            var m = AddReglement(reg, -montant);
            m.No_CP_Carte = carte.No_CP_Carte;
            m.MetierCPCarte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, carte.No_CP_Carte.Value);
            m.IsCreationCPCarte = true;
            return m;
        }

        /// <summary>A salesperson not in quarantine; null when unknown.</summary>
        internal static Vendeur LireVendeur(ContexteMetier ContexteMetier, long No_Vendeur)
        {
            Vendeur v = null;
            ContexteMetier.SQLReader("SELECT COALESCE(code_vendeur, 0), COALESCE(nom, ''), COALESCE(prenom, '') FROM vendeur WHERE no_vendeur = {0} AND quarantaine = 0", data =>
            {
                if (!data.DataReader.Read()) return;
                v = new Vendeur { No_Vendeur = No_Vendeur, Code_Vendeur = data.DataReader.GetInt32(0), Nom = data.DataReader.GetString(1), Prenom = data.DataReader.GetString(2) };
            }, No_Vendeur);
            return v;
        }

        /// <summary>The salesperson of the debit: that of its last line, else its cashier.</summary>
        public Vendeur GetVendeur() => _DetVtes.LastOrDefault(d => d.Vendeur != null)?.Vendeur ?? _Caissier;

        /// <summary>The customer's card becomes the debit's (the customer changes).</summary>
        public void AddCarte(ContexteMetier ContexteMetier, torbeZo.MetierCarteClient Carte)
        {
            SetCarte(ContexteMetier, Carte?.No_Carte);
        }

        /// <summary>The debit has no customer any more.</summary>
        public void RemoveClient(ContexteMetier ContexteMetier)
        {
            SetCarte(ContexteMetier, null);
        }

        /// <summary>
        /// Pays with a customer voucher (bon): its amount, or its percentage of the lines, at
        /// most what is left to pay, in the kind of payment that takes back vouchers of its type
        /// (MetierBon.GetTypeBonRetour). A voucher unknown, already taken back, out of date,
        /// already on the debit or whose threshold the lines do not reach is refused. The voucher
        /// is marked taken back when the sale is saved finished.
        /// </summary>
        public ModReg AddBonModReg(ContexteMetier ContexteMetier, long No_Bon)
        {
            if (_ModRegs.Any(m => m.No_Bon == No_Bon))
                throw new InvalidOperationException(LoadPack.Translate("Le bon est déjà utilisé sur ce débit"));
            bool trouve = false, rendu = false;
            TemplateObjet.ParamsControl.TypeParametre.TType_Bon type = 0;
            decimal montant = 0, pourcentage = 0, seuil = 0;
            DateTime? validite = null;
            ContexteMetier.SQLReader("SELECT COALESCE(type_bon, 0), COALESCE(montant, 0), COALESCE(pourcentage, 0), COALESCE(seuil, 0), date_validite, date_retour IS NOT NULL "
                + "FROM bon WHERE no_bon = {0} AND quarantaine = 0", data =>
                {
                    var r = data.DataReader;
                    if (!r.Read()) return;
                    trouve = true;
                    type = (TemplateObjet.ParamsControl.TypeParametre.TType_Bon)Convert.ToInt32(r.GetValue(0));
                    montant = r.GetDecimal(1);
                    pourcentage = r.GetDecimal(2);
                    seuil = r.GetDecimal(3);
                    validite = r.IsDBNull(4) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(4));
                    rendu = Convert.ToBoolean(r.GetValue(5));
                }, No_Bon);
            DateTime jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            if (!trouve) throw new InvalidOperationException(LoadPack.Translate("Bon inconnu : ") + No_Bon);
            if (rendu) throw new InvalidOperationException(LoadPack.Translate("Le bon a déjà été utilisé"));
            if (validite != null && validite.Value.Date < jour.Date) throw new InvalidOperationException(LoadPack.Translate("Le bon n'est plus valable"));
            decimal total = GetTotalDetail();
            if (total < seuil) throw new InvalidOperationException(LoadPack.Translate("Le montant des achats n'atteint pas le seuil du bon"));

            MetierJourneeVente.Reglement reg = null;
            ContexteMetier.SQLReader("SELECT no_reglement, COALESCE(flag, 0) FROM reglement WHERE quarantaine = 0 ORDER BY no_reglement", data =>
            {
                var r = data.DataReader;
                while (reg == null && r.Read())
                    if (norteRo.Metier.Vente.MetierBon.GetTypeBonRetour((ComportementReglement)r.GetInt32(1)) == type)
                        reg = new MetierJourneeVente.Reglement { No_Reglement = Convert.ToInt64(r.GetValue(0)) };
            });
            reg = reg == null ? null : MetierJourneeVente.GetReglement(reg.No_Reglement);
            if (reg == null) throw new InvalidOperationException(LoadPack.Translate("Aucun mode de règlement ne reprend ce type de bon"));
            decimal valeur = pourcentage > 0 ? Math.Round(total * pourcentage / 100m, 2) : montant;
            var m = AddReglement(reg, Math.Min(valeur, Math.Max(0, total - GetTotalReg())));
            m.No_Bon = No_Bon;
            m._MetierRetourBon = MetierBon.LoadFromBon(ContexteMetier, No_Bon);
            return m;
        }

        /// <summary>Total of the lines.</summary>
        public decimal GetTotalDetail() => _DetVtes.Sum(d => d.PVT);

        /// <summary>Total of the payments, the one given left out.</summary>
        public decimal GetTotalReg(ModReg Sauf = null) => _ModRegs.Where(m => m != Sauf).Sum(m => m.Rg);

        /// <summary>What is left to pay: negative when the customer gave more (change due).</summary>
        public decimal GetRenduMonnaies() => GetTotalDetail() - GetTotalReg();

        /// <summary>The payments cover the lines exactly or with change due, and there is something.</summary>
        public bool IsEquilibrer() => !IsVide() && GetRenduMonnaies() <= 0;

        /// <summary>The first payment with the behaviour given (and of the kind given, when one is).</summary>
        public ModReg RechercherReg(ComportementReglement Comportement, string Type_Reg)
        {
            return _ModRegs.FirstOrDefault(m => (m.ComportementReglement & Comportement) != 0 && (Type_Reg == null || m.Type_Reg == Type_Reg));
        }

        /// <summary>
        /// Parks the debit: it is saved parked (ligvte.enattente, through the context of its
        /// day) and stays with its sales day, found again by its cashier
        /// (MetierJourneeVente.GetMetierDebit) until it is taken up again.
        /// </summary>
        public void Pause()
        {
            if (IsVide()) return;
            if (MetierJourneeVente?._Contexte != null) Sauvegarde(MetierJourneeVente._Contexte, false);
            _EnAttente = true;
            MetierJourneeVente?.MetAttente(this);
        }

        /// <summary>
        /// Saves the debit in one transaction: the debit (ligvte), its lines, payments and VAT
        /// table. Fin: the sale is finished (it must be balanced; the change due becomes a cash
        /// out payment of the change); otherwise the debit is saved parked. A debit saved again
        /// replaces its lines and payments.
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, bool Fin)
        {
            if (_Sauvee)
                throw new InvalidOperationException(LoadPack.Translate("Le débit est terminé"));
            if (Fin && !IsEquilibrer() && !(IsRecuperation && !IsVide()))
                throw new InvalidOperationException(LoadPack.Translate("Le débit n'est pas soldé"));
            if (MetierJourneeVente == null)
                throw new InvalidOperationException(LoadPack.Translate("Journée de vente absente"));

            var tva = _DetVtes.GroupBy(d => new { d.CodeTva, d.TauxTva }).Select(g => new TVAVte
            {
                CodeTVA = g.Key.CodeTva,
                Taxe = 1 + g.Key.TauxTva / 100m,
                PvtTTC = g.Sum(d => d.PVT),
                PvtHT = g.Sum(d => d.PVTHT),
                RemiseArtTTC = g.Sum(d => d.RemiseArtTTC),
                RemiseArtHT = g.Sum(d => d.RemiseArtHT),
            }).ToList();
            foreach (var t in tva) t.TVA = t.PvtTTC - t.PvtHT;

            bool creation = _No_LigVte == 0;
            ContexteMetier.Transaction();
            try
            {
                if (creation)
                {
                    // The legal entity of the receipt's header is the store's latest one.
                    _No_LigVte = ContexteMetier.SqlList<long>("INSERT INTO ligvte (no_ligvte, no_entvte, n_debit, no_caissier, heure, typedebit, annulation, ticket, libelle, modeecole, no_carte, no_rev_entite) "
                        + "VALUES (nextval('polaris_no'), {0}, {1}, {2}, {3}, {4}, false, 0, {5}, {6}, {7}, (SELECT max(no_rev_entite) FROM rev_entite WHERE no_magasin = {8})) RETURNING no_ligvte",
                        MetierJourneeVente.GetEntVteNoEntVte(), _NDebit, _Caissier.No_Vendeur == 0 ? (object)null : _Caissier.No_Vendeur, _Heure, (int)_TypeDebit,
                        _Libelle ?? "", ContexteMetier.ModeEcoleCaisse, _No_Carte, MetierJourneeVente.GetEntVteNoMagasin()).Single();
                    _No_Rev_Entite = ContexteMetier.SqlList<long?>("SELECT no_rev_entite FROM ligvte WHERE no_ligvte = {0}", _No_LigVte).FirstOrDefault() ?? 0;
                }
                else
                {
                    ContexteMetier.SqlList<long>("DELETE FROM detvte WHERE no_ligvte = {0} RETURNING no_detvte", _No_LigVte);
                    ContexteMetier.SqlList<long>("DELETE FROM modreg WHERE no_ligvte = {0} RETURNING no_modreg", _No_LigVte);
                    ContexteMetier.SqlList<long>("DELETE FROM tvavte WHERE no_ligvte = {0} RETURNING no_tvavte", _No_LigVte);
                }
                _PVTTTC = GetTotalDetail();
                _PVTHT = _DetVtes.Sum(d => d.PVTHT);
                ContexteMetier.SqlList<long>("UPDATE ligvte SET pvtttc = {1}, pvtht = {2}, enattente = {3}, no_carte = {4}, libelle = {5}, quarantaine = 0, t_lastmodif = now() WHERE no_ligvte = {0} RETURNING no_ligvte",
                    _No_LigVte, _PVTTTC, _PVTHT, !Fin, _No_Carte, _Libelle ?? "");
                DateTime jour = MetierJourneeVente.GetEntVteDateVte();
                foreach (var d in _DetVtes)
                {
                    d.No_DetVte = ContexteMetier.SqlList<long>("INSERT INTO detvte (no_detvte, no_ligvte, no_critmod, code, qt_vte, pv, pvt, pvtttc, pvtht, pvuttc, taxe1, tva, code_tva, "
                        + "no_sous_famille, statut, defectueux, garantielegale, garantiedure, date_vte, no_vendeur, remiseartttc, remiseartht, p100solde) "
                        + "VALUES (nextval('polaris_no'), {0}, {1}, {2}, {3}, {4}, {5}, {5}, {6}, {4}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}) RETURNING no_detvte",
                        _No_LigVte, d.No_CritMod, d.Code, d.QT_Vte, d.PV, d.PVT, d.PVTHT, d.TauxTva, d.PVT - d.PVTHT, d.CodeTva,
                        d._No_Sous_Famille == 0 ? (object)null : d._No_Sous_Famille, (int)d.Statut, d.Defectueux, d.GarantieLegale, d.GarantieDure, jour, (d.Vendeur ?? _Caissier).No_Vendeur == 0 ? (object)null : (d.Vendeur ?? _Caissier).No_Vendeur, d.RemiseArtTTC, d.RemiseArtHT, d.P100Solde).Single();
                }
                var montants = _ModRegs.ToDictionary(m => m, m => m.Rg);
                decimal rendu = GetRenduMonnaies();
                if (Fin && rendu < 0 && _ModRegs.Count > 0 && !IsRecuperation)
                {
                    // The change given back leaves the drawer: it lowers the cash payment (the
                    // last payment of the default kind, else the last payment).
                    var especes = _ModRegs.LastOrDefault(m => (m.ComportementReglement & ComportementReglement.Defaut) != 0) ?? _ModRegs.Last();
                    montants[especes] += rendu;
                }
                foreach (var m in _ModRegs)
                {
                    m.No_ModReg = ContexteMetier.SqlList<long>("INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, type_reg, rg, no_monnaies, date_dif, no_cp_carte, no_bon, transacid, valeurdevise, taux) "
                        + "VALUES (nextval('polaris_no'), {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}) RETURNING no_modreg",
                        _No_LigVte, m.No_Reglement == 0 ? (object)null : m.No_Reglement, m.Type_Reg, montants[m], m.No_Monnaies, m.Date_Dif, m.No_CP_Carte, m.No_Bon,
                        string.IsNullOrEmpty(m.TransacId) ? null : m.TransacId, m.ValeurDevise, m.Taux).Single();
                    // A voucher is taken back once: the first finished sale that saves it wins.
                    if (Fin && m.No_Bon != null
                        && ContexteMetier.SqlList<long>("UPDATE bon SET date_retour = {1}, n_retour = COALESCE(n_retour, 0) + 1, t_lastmodif = now() WHERE no_bon = {0} AND date_retour IS NULL RETURNING no_bon",
                            m.No_Bon.Value, jour).Count == 0)
                        throw new InvalidOperationException(LoadPack.Translate("Le bon a déjà été utilisé"));
                }
                if (Fin)
                    VendreCartesPrePayees(ContexteMetier);
                if (Fin)
                {
                    // Prepaid cards: a payment with the card takes its amount off the balance; a
                    // recharge (negative payment) puts it on the card, which is then sold.
                    foreach (var m in _ModRegs.Where(r => r.No_CP_Carte != null))
                    {
                        var soldes = ContexteMetier.SqlList<decimal>("UPDATE cp_carte SET valeur = COALESCE(valeur, 0) - {1}, vendue = vendue OR {1} < 0, t_lastmodif = now() "
                            + "WHERE no_cp_carte = {0} RETURNING valeur", m.No_CP_Carte.Value, montants[m]);
                        if (soldes.Count == 0 || soldes[0] < 0)
                            throw new InvalidOperationException(LoadPack.Translate("Solde de la carte pré-payée insuffisant"));
                    }
                }
                foreach (var t in tva)
                {
                    ContexteMetier.SqlList<long>("INSERT INTO tvavte (no_tvavte, no_ligvte, code_tva, taxe1, tva, pvtht, pvtttc, remiseartht, remiseartttc) VALUES (nextval('polaris_no'), {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}) RETURNING no_tvavte",
                        _No_LigVte, t.CodeTVA, t.Taxe, t.TVA, t.PvtHT, t.PvtTTC, t.RemiseArtHT, t.RemiseArtTTC);
                }
                SauvegardeComplement(ContexteMetier, Fin);
                ContexteMetier.Commit();
            }
            catch
            {
                ContexteMetier.RollBack();
                // The row inserted by this attempt is rolled back: a retry saves the debit anew.
                if (creation) _No_LigVte = 0;
                throw;
            }
            _TVAVtes = tva;
            _EnAttente = !Fin;
            _Sauvee = Fin;
            MetierJourneeVente.RetireAttente(this);
        }
    }
}
