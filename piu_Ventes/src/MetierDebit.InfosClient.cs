using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using TemplateObjet.ParamsControl.TypeParametre;
using torbeZo;

namespace piu_Ventes
{
    /// <summary>
    /// What the sale screen's customer panel (015 HtmlFormat) reads of the debit being rung
    /// up: its customer card and the customer's vouchers (bon), prepaid cards (cp_carte), recent
    /// receipts and accounts, the loyalty state (gift amount on or off, gift chosen, points) and the
    /// payments in error.
    /// </summary>
    public partial class MetierDebit
    {
        /// <summary>A voucher of the customer that the sale can use (table bon, not used yet).</summary>
        public class OBon
        {
            public long No_Bon;
            public TType_Bon TypeBon;
            public string Code = "";
            public string Libelle = "";
            /// <summary>Amount of a fixed voucher.</summary>
            public decimal Montant;
            /// <summary>Rate of a percentage voucher (0.10 for 10 %); null for a fixed voucher.</summary>
            public decimal? P100;
            /// <summary>Least sale the voucher needs (0: none).</summary>
            public decimal Seuil;
            /// <summary>The percentage applies to the dearest article only.</summary>
            public bool PlusCher;
            /// <summary>Last day of validity (DateTime.MaxValue: no end).</summary>
            public DateTime Date_Validite = DateTime.MaxValue;
        }

        /// <summary>A recent receipt of the customer (for a return).</summary>
        public class Recent
        {
            public long no_ligvte;
            public DateTime DateVte;
            /// <summary>Code of the store of the receipt.</summary>
            public int Magasin;
        }

        /// <summary>
        /// The customer's accounts: what he owes (his starting balance plus the sales left to pay
        /// on account) and his deferred cheques not cashed yet.
        /// </summary>
        public class CComptes
        {
            public decimal TotalCredit;
            public decimal TotalCheDifRestant;
            public int NBChequeDif;
            /// <summary>Number of open items (credit, deferred cheques).</summary>
            public int Count => (TotalCredit != 0 ? 1 : 0) + NBChequeDif;
        }

        public partial class ModReg
        {
            /// <summary>The payment applies (a card discount of a card not valid on the day does not).</summary>
            public bool TagValide = true;
            internal DateTime? _JourVente;

            /// <summary>
            /// Why the payment cannot be taken ("" when it can): a deferred payment dated before
            /// the day of the sale, a foreign currency without a rate.
            /// </summary>
            public string TextErreurReglement()
            {
                if (Date_Dif != null && _JourVente != null && Date_Dif.Value.Date < _JourVente.Value.Date)
                    return LoadResources.LoadPack.StringFormat("{0} : la date d'encaissement différé ({1:d}) est antérieure à la date de vente", LibelleCourtReg, Date_Dif.Value);
                if (ValeurDevise != null && ValeurDevise != 0 && (Taux == null || Taux == 0))
                    return LoadResources.LoadPack.StringFormat("{0} : le taux de change de la devise est absent", LibelleCourtReg);
                return "";
            }
        }

        List<OBon> _LBons;
        List<MetierCPCarte> _LCPCarte;
        List<Recent> _ListTicketRecent;
        bool _FidDesactivee;

        /// <summary>The customer's vouchers not used yet (null: no customer read).</summary>
        public List<OBon> LBons => _LBons;
        /// <summary>The customer's prepaid cards (null: no customer read).</summary>
        public List<MetierCPCarte> LCPCarte => _LCPCarte;
        /// <summary>The customer's recent receipts, newest first (null: no customer read).</summary>
        public List<Recent> ListTicketRecent => _ListTicketRecent;
        /// <summary>The customer's accounts (null: no customer read).</summary>
        public CComptes Comptes { get; private set; }
        /// <summary>The gift of the card chosen for this sale (null: none).</summary>
        public MetierCarteClient.InfoCadeaux CadeauChoisi { get; private set; }

        /// <summary>The ticket number once saved (null while the debit is rung up).</summary>
        public long? NoLigVte => _No_LigVte == 0 ? (long?)null : _No_LigVte;
        /// <summary>The debit has never been saved (no ligvte yet).</summary>
        public bool IsCreation() => _No_LigVte == 0;
        /// <summary>Total of the lines of the sale.</summary>
        public decimal Vente => _DetVtes.Sum(d => d.PVT);

        /// <summary>A new debit rung up on the day (not saved), without customer.</summary>
        public static MetierDebit NouveauDebit(MetierJourneeVente Journee)
        {
            return Nouveau(Journee, 0, null);
        }

        /// <summary>
        /// Gives the debit the customer card (null: none) and reads what the panel shows about the
        /// customer: vouchers, prepaid cards, recent receipts and accounts. The loyalty choices of
        /// the previous customer are dropped.
        /// </summary>
        public void SetCarte(ContexteMetier ContexteMetier, long? No_Carte)
        {
            _No_Carte = No_Carte;
            MetierCarteClient = No_Carte == null ? null : MetierCarteClient.LoadFromCarte(ContexteMetier, No_Carte.Value);
            if (MetierCarteClient == null) _No_Carte = null;
            CadeauChoisi = null;
            _FidDesactivee = false;
            ChargerInfosClient(ContexteMetier);
        }

        /// <summary>Reads again the customer's vouchers, prepaid cards, recent receipts and accounts.</summary>
        public void ChargerInfosClient(ContexteMetier ContexteMetier)
        {
            _LBons = new List<OBon>();
            _LCPCarte = new List<MetierCPCarte>();
            _ListTicketRecent = new List<Recent>();
            Comptes = new CComptes();
            ChargerCadeaux(ContexteMetier);
            long? membre = MetierCarteClient?.No_Membre;
            if (membre == null) return;
            ContexteMetier.SQLReader("SELECT b.no_bon, COALESCE(b.type_bon, 0), COALESCE(c.code, ''), COALESCE(b.libelle, ''), COALESCE(b.montant, 0), b.pourcentage, COALESCE(b.seuil, 0), COALESCE(b.pluscher, false), b.date_validite "
                + "FROM bon AS b LEFT JOIN code AS c ON(c.no_code = b.no_code) WHERE b.no_membre = {0} AND b.quarantaine = 0 AND b.date_retour IS NULL ORDER BY b.date_validite NULLS LAST, b.no_bon", d =>
                {
                    var r = d.DataReader;
                    while (r.Read())
                        _LBons.Add(new OBon
                        {
                            No_Bon = r.GetInt64(0),
                            TypeBon = (TType_Bon)Convert.ToInt32(r.GetValue(1)),
                            Code = r.GetString(2),
                            Libelle = r.GetString(3),
                            Montant = r.GetDecimal(4),
                            P100 = r.IsDBNull(5) || r.GetDecimal(5) == 0 ? (decimal?)null : r.GetDecimal(5),
                            Seuil = r.GetDecimal(6),
                            PlusCher = r.GetBoolean(7),
                            Date_Validite = r.IsDBNull(8) ? DateTime.MaxValue : Convert.ToDateTime(r.GetValue(8)),
                        });
                }, membre.Value);
            _LCPCarte = MetierCPCarte.LoadFromMembre(ContexteMetier, membre.Value);
            int jours = Parametre.CurrentUser.Params?.GetInt32("ParamsJoursTicketsRecents") ?? 0;
            if (jours <= 0) jours = 30;
            DateTime jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            ContexteMetier.SQLReader("SELECT l.no_ligvte, e.date_vte, COALESCE(m.code_magasin, 0) FROM ligvte AS l JOIN entvte AS e ON(e.no_entvte = l.no_entvte) "
                + "JOIN carte AS c ON(c.no_carte = l.no_carte) LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) "
                + "WHERE c.no_membre = {0} AND COALESCE(l.annulation, false) = false AND l.no_ligvteann IS NULL AND e.date_vte >= {1} AND e.date_vte < {2} "
                + "ORDER BY e.date_vte DESC, l.no_ligvte DESC LIMIT 10", d =>
                {
                    var r = d.DataReader;
                    while (r.Read())
                        _ListTicketRecent.Add(new Recent { no_ligvte = r.GetInt64(0), DateVte = Convert.ToDateTime(r.GetValue(1)), Magasin = Convert.ToInt32(r.GetValue(2)) });
                }, membre.Value, jour.Date.AddDays(-jours), jour.Date.AddDays(1));
            ContexteMetier.SQLReader("SELECT COALESCE((SELECT comptedepart FROM membre WHERE no_membre = {0}), 0) "
                + "+ COALESCE((SELECT SUM(mr.rg) FROM modreg AS mr JOIN reglement AS rg ON(rg.no_reglement = mr.no_reglement) JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) JOIN carte AS c ON(c.no_carte = l.no_carte) "
                + "  WHERE c.no_membre = {0} AND (rg.flag & {1}) <> 0 AND COALESCE(l.annulation, false) = false), 0), "
                + "COALESCE(SUM(mr.rg), 0), COUNT(mr.no_modreg) FROM modreg AS mr JOIN ligvte AS l ON(l.no_ligvte = mr.no_ligvte) JOIN carte AS c ON(c.no_carte = l.no_carte) "
                + "WHERE c.no_membre = {0} AND mr.date_dif > {2} AND COALESCE(l.annulation, false) = false", d =>
                {
                    var r = d.DataReader;
                    if (!r.Read()) return;
                    Comptes.TotalCredit = r.GetDecimal(0);
                    Comptes.TotalCheDifRestant = r.GetDecimal(1);
                    Comptes.NBChequeDif = Convert.ToInt32(r.GetValue(2));
                }, membre.Value, (int)ComportementReglement.Echeance, jour.Date);
        }

        /// <summary>The payments of the sale: the real ones only, or with the discounts (AvecRemises).</summary>
        public List<ModReg> GetModRegs(bool AvecRemises)
        {
            var l = AvecRemises ? GetModRegs() : GetNotRemises();
            foreach (var m in l) m._JourVente = MetierJourneeVente?.GetEntVteDateVte();
            return l;
        }

        /// <summary>
        /// Discount given back on the articles returned in this sale (their line discounts), which
        /// the till can grant again on the new articles.
        /// </summary>
        public decimal remiseRetour() => _DetVtes.Where(d => d.QT_Vte < 0).Sum(d => d.RemiseArtTTC + d.RemiseTTC);

        /// <summary>The card's loyalty cannot be reckoned: its kind is unknown or its points are negative.</summary>
        public bool IsErreurFid() => IsCarte() && (MetierCarteClient.MetierTypeCarteClient == null || MetierCarteClient.Points < 0);

        /// <summary>Points of the card (whole points).</summary>
        public int GetTotalPoint() => IsCarte() ? (int)Math.Floor(MetierCarteClient.Points) : 0;

        /// <summary>Points the gift chosen uses.</summary>
        public int GetTotalPointUse() => CadeauChoisi != null && CadeauChoisi.Point > 0 ? CadeauChoisi.Point : 0;

        /// <summary>Points the card needs before its advantages are offered.</summary>
        public int MinPoint => MetierCarteClient?.MetierTypeCarteClient?.GetOptionPoint()?.MinPoint ?? 0;

        /// <summary>
        /// Gift amount the loyalty card gives this sale: for a gift card with gifts on, the amount
        /// of the card, or the percentage of its sales (and of this sale) its options give.
        /// </summary>
        public decimal MontantFidelite()
        {
            if (!IsCarteValide()) return 0m;
            var t = MetierCarteClient.MetierTypeCarteClient;
            if (t == null || t.GetOptionCarte().ActionCarte != TypeCarte.CarteFideliteCadeaux) return 0m;
            var f = t.GetOptionFidelite();
            if (f == null || !f.Cadeau) return 0m;
            decimal cdx = MetierCarteClient.GetCarteMetaCarteMontantCadeaux();
            if (f.Avantage == Avantage.APoucentage && f.ListPourcentage.Count == 1)
                cdx = (MetierCarteClient.GetMetaCarteVente() + (NoLigVte == null ? Vente : 0)) * f.ListPourcentage[0] / 100;
            else if (f.Avantage == Avantage.APoucentageFrequence && f.ListPourcentage.Count == 1)
                cdx = (NoLigVte == null ? Vente : 0) * f.ListPourcentage[0] / 100;
            return Math.Round(cdx, 2);
        }

        /// <summary>The loyalty gift applies to this sale (Montant: its amount).</summary>
        public bool IsFidActive(out decimal Montant)
        {
            Montant = MontantFidelite();
            return Montant > 0 && !_FidDesactivee;
        }

        /// <summary>The loyalty gift was turned off for this sale (Montant: what it would give).</summary>
        public bool IsFidDesActive(out decimal Montant)
        {
            Montant = MontantFidelite();
            return Montant > 0 && _FidDesactivee;
        }

        /// <summary>Turns the loyalty gift off for this sale (kept for a later sale).</summary>
        public void RFDesactive() => _FidDesactivee = true;

        /// <summary>Turns the loyalty gift on again.</summary>
        public void RFActive() => _FidDesactivee = false;

        /// <summary>The gifts the card's kind offers (typecartecadeau), cheapest first.</summary>
        public List<MetierCarteClient.InfoCadeaux> GetCadeaux()
        {
            return new List<MetierCarteClient.InfoCadeaux>(_Cadeaux ?? new List<MetierCarteClient.InfoCadeaux>());
        }

        List<MetierCarteClient.InfoCadeaux> _Cadeaux;

        /// <summary>Reads the gifts the card's kind offers.</summary>
        public void ChargerCadeaux(ContexteMetier ContexteMetier)
        {
            _Cadeaux = new List<MetierCarteClient.InfoCadeaux>();
            long? typ = MetierCarteClient?.MetierTypeCarteClient?.GetTypeCarteNoTypeCarte();
            if (typ == null) return;
            ContexteMetier.SQLReader("SELECT COALESCE(point, 0), montant, pourcentage, COALESCE(cheque, false), COALESCE(libelle, '') FROM typecartecadeau WHERE no_typecarte = {0} AND quarantaine = 0 ORDER BY point, no_typecartecadeau", d =>
            {
                var r = d.DataReader;
                while (r.Read())
                    _Cadeaux.Add(new MetierCarteClient.InfoCadeaux
                    {
                        Point = Convert.ToInt32(r.GetValue(0)),
                        Montant = r.IsDBNull(1) ? (decimal?)null : r.GetDecimal(1),
                        Pourcentage = r.IsDBNull(2) ? (decimal?)null : r.GetDecimal(2),
                        cheque = r.GetBoolean(3),
                        Libelle = r.GetString(4),
                    });
            }, typ.Value);
        }

        /// <summary>Chooses a gift of the card for this sale; an empty gift (no amount, rate nor label) cancels it.</summary>
        public void ChoisirCadeau(MetierCarteClient.InfoCadeaux Cadeau)
        {
            bool vide = Cadeau == null || (Cadeau.Montant == null && Cadeau.Pourcentage == null && string.IsNullOrEmpty(Cadeau.Libelle));
            CadeauChoisi = vide ? null : Cadeau;
        }

        /// <summary>A gift voucher of the card is applied to the sale.</summary>
        public bool IsBonCadeaux() => CadeauChoisi != null;

        /// <summary>Amount of the gift voucher chosen (0: none or a percentage).</summary>
        public decimal GetTotalMontanBonCadeaux() => CadeauChoisi != null && CadeauChoisi.cheque ? CadeauChoisi.Montant ?? 0m : 0m;

        /// <summary>Rate of the percentage gift voucher chosen (0: none or an amount).</summary>
        public decimal GetTotalP100BonCadeaux() => CadeauChoisi != null && CadeauChoisi.cheque ? CadeauChoisi.Pourcentage ?? 0m : 0m;

        /// <summary>Lines given as gifts.</summary>
        public int GetTotalArticleCadeaux() => _DetVtes.Count(d => d.Statut == StatutVte.Offert);
    }
}
