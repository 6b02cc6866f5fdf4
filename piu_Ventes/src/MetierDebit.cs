using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepCommon;
using RepGestionBase;
using torbeZo;

namespace piu_Ventes
{
    /// <summary>
    /// A debit of the till (ligvte): a sale, its cancellation or till costs, with its lines
    /// (detvte), payments (modreg), VAT table (tvavte), its sales day, cashier and customer card.
    /// This is the sale as the receipt printer reads it once it is saved.
    /// </summary>
    public partial class MetierDebit
    {
        /// <summary>A seller or cashier of the sale.</summary>
        public class Vendeur
        {
            public long No_Vendeur;
            public int Code_Vendeur;
            public string Nom = "";
            public string Prenom = "";
        }

        /// <summary>A line of the sale.</summary>
        public partial class DetVte
        {
            public long No_DetVte;
            /// <summary>Rank of the line in the sale (order it was rung up).</summary>
            public int Ordre;
            public string Code = "";
            public string Libelle = "";
            public string CodeTva = "";
            int _QT_Vte;
            /// <summary>Quantity sold (negative: returned); a line rung up is priced again when it changes.</summary>
            public int QT_Vte
            {
                get => _QT_Vte;
                set { _QT_Vte = value; if (MetierDebit != null && !MetierDebit._Sauvee) Recalcule(); }
            }
            /// <summary>Unit price (incl. VAT).</summary>
            public decimal PV;
            /// <summary>Line total (incl. VAT), after the line's discounts.</summary>
            public decimal PVT;
            public decimal RemiseArtTTC;
            public decimal RemiseTTC;
            public decimal EcoTaxeTTC;
            public string GarantieLegale = "";
            public string GarantieDure = "";
            public StatutVte Statut;
            public bool IsCritMod;
            public bool IsVteRFS;
            public string LibMarque = "";
            public string LibelleRFS = "";
            public SystemeMetrique SystemeMetrique;
            /// <summary>Decimals of the quantity for a metric article.</summary>
            public int TailleEnVente;
            /// <summary>Edit group of the receipt: 0 for articles sold, 1 for articles returned.</summary>
            public byte GroupeEdit;
            internal long _No_Sous_Famille;

            public long GetNoSousFamille() => _No_Sous_Famille;

            /// <summary>Description of the line: code and label.</summary>
            public string FormatDescriptif()
            {
                return (Code.Trim() + " " + TemplateObjet.API.FormatString.Style(Libelle.Trim())).Trim();
            }
        }

        /// <summary>A payment of the sale.</summary>
        public partial class ModReg
        {
            public long No_ModReg;
            public decimal Rg;
            public string LibelleCourtReg = "";
            public ComportementReglement ComportementReglement;
            public DateTime? Date_Dif;
            public long? No_Monnaies;
            /// <summary>Amount in the foreign currency (null or 0 when paid in the store's currency).</summary>
            public decimal? ValeurDevise;
            public decimal? Taux;
            public string LibelleDevise = "";
            public long? No_CP_Carte;
        }

        /// <summary>One VAT rate of the sale.</summary>
        public class TVAVte
        {
            public string CodeTVA = "";
            /// <summary>Rate as a multiplier (1.20 for 20 %).</summary>
            public decimal Taxe;
            public decimal TVA;
            public decimal PvtHT;
            public decimal PvtTTC;
            public decimal RemiseArtHT;
            public decimal RemiseHT;
            public decimal RemiseArtTTC;
            public decimal RemiseTTC;
            public decimal EcotaxeHT;
        }

        /// <summary>Payments whose behaviour marks a discount of the whole sale.</summary>
        public const ComportementReglement ComportementsRemise = ComportementReglement.Remise | ComportementReglement.RemiseAuto | ComportementReglement.RemiseCarte;

        long _No_LigVte;
        long _NDebit;
        long _No_Rev_Entite;
        TypeDebit _TypeDebit;
        bool _Annulation;
        int _Ticket;
        DateTime _Heure;
        bool _Exterieur;
        long? _No_Carte;
        long? _CompteCarte;
        decimal _PVTHT, _PVTTTC;
        int _NLigne;
        string _Message;
        string _Libelle = "";
        bool? _ModeEcole;
        string _Signature = "";
        Vendeur _Caissier = new Vendeur();
        List<DetVte> _DetVtes = new List<DetVte>();
        List<ModReg> _ModRegs = new List<ModReg>();
        List<TVAVte> _TVAVtes = new List<TVAVte>();
        ComportementReglement _RemisesExclues = ComportementReglement.Aucun;

        public MetierJourneeVente MetierJourneeVente { get; private set; }
        public MetierCarteClient MetierCarteClient { get; private set; }

        /// <summary>The ticket this one cancels.</summary>
        public long? NoLigVteAnn { get; private set; }
        /// <summary>The ticket this one modifies.</summary>
        public long? NoLigVteModif { get; private set; }
        /// <summary>The debit cancels a sale.</summary>
        public bool IsAnnulation => _TypeDebit == TypeDebit.Annulation || NoLigVteAnn != null;

        /// <summary>Reads a saved debit with its lines, payments, VAT table, day, cashier and card.</summary>
        public static MetierDebit LoadFromLigVte(ContexteMetier ContexteMetier, long No_LigVte)
        {
            var d = new MetierDebit { _No_LigVte = No_LigVte };
            long? no_entvte = null;
            ContexteMetier.SQLReader("SELECT l.no_entvte, l.n_debit, COALESCE(l.no_rev_entite, 0), COALESCE(l.typedebit, 0), COALESCE(l.annulation, false), COALESCE(l.ticket, 1), l.heure, COALESCE(l.exterieur, false), "
                + "l.no_carte, l.comptecarte, COALESCE(l.pvtht, 0), COALESCE(l.pvtttc, 0), l.message, COALESCE(l.libelle, ''), l.modeecole, COALESCE(l.signature, ''), l.no_ligvteann, l.no_ligvtemodif, "
                + "l.no_caissier, COALESCE(v.code_vendeur, 0), COALESCE(v.nom, ''), COALESCE(v.prenom, '') "
                + "FROM ligvte AS l LEFT JOIN vendeur AS v ON(v.no_vendeur = l.no_caissier) WHERE l.no_ligvte = {0}", data =>
                {
                    var r = data.DataReader;
                    if (!r.Read()) return;
                    no_entvte = r.IsDBNull(0) ? (long?)null : Convert.ToInt64(r.GetValue(0));
                    d._NDebit = r.IsDBNull(1) ? 0 : Convert.ToInt64(r.GetValue(1));
                    d._No_Rev_Entite = Convert.ToInt64(r.GetValue(2));
                    d._TypeDebit = (TypeDebit)r.GetInt32(3);
                    d._Annulation = Convert.ToBoolean(r.GetValue(4));
                    d._Ticket = r.GetInt32(5);
                    d._Heure = r.IsDBNull(6) ? DateTime.MinValue : Convert.ToDateTime(r.GetValue(6));
                    d._Exterieur = Convert.ToBoolean(r.GetValue(7));
                    d._No_Carte = r.IsDBNull(8) ? (long?)null : Convert.ToInt64(r.GetValue(8));
                    d._CompteCarte = r.IsDBNull(9) ? (long?)null : Convert.ToInt64(r.GetValue(9));
                    d._PVTHT = r.GetDecimal(10);
                    d._PVTTTC = r.GetDecimal(11);
                    d._Message = r.IsDBNull(12) ? null : r.GetString(12);
                    d._Libelle = r.GetString(13);
                    d._ModeEcole = r.IsDBNull(14) ? (bool?)false : Convert.ToBoolean(r.GetValue(14));
                    d._Signature = r.GetString(15);
                    d.NoLigVteAnn = r.IsDBNull(16) ? (long?)null : Convert.ToInt64(r.GetValue(16));
                    d.NoLigVteModif = r.IsDBNull(17) ? (long?)null : Convert.ToInt64(r.GetValue(17));
                    d._Caissier.No_Vendeur = r.IsDBNull(18) ? 0 : Convert.ToInt64(r.GetValue(18));
                    d._Caissier.Code_Vendeur = r.GetInt32(19);
                    d._Caissier.Nom = r.GetString(20);
                    d._Caissier.Prenom = r.GetString(21);
                }, No_LigVte);
            if (no_entvte == null)
                throw new logger.UEG_Exception(150994989, LoadResources.LoadPack.Translate("Vente introuvable : ") + No_LigVte);
            d.MetierJourneeVente = MetierJourneeVente.LoadFromEntVte(ContexteMetier, no_entvte.Value);
            if (d._No_Carte != null)
                d.MetierCarteClient = MetierCarteClient.LoadFromCarte(ContexteMetier, d._No_Carte.Value);

            ContexteMetier.SQLReader("SELECT d.no_detvte, COALESCE(d.code, ''), COALESCE(d.qt_vte, 0), COALESCE(d.pv, 0), COALESCE(d.pvt, 0), COALESCE(d.remiseartttc, 0), COALESCE(d.remisettc, 0), "
                + "COALESCE(d.ecotaxettc, 0), COALESCE(d.garantielegale, ''), COALESCE(d.garantiedure, ''), COALESCE(d.statut, 0), COALESCE(d.code_tva, ''), d.no_critmod, COALESCE(d.no_sous_famille, 0), "
                + "TRIM(COALESCE(m.libelle, '') || ' ' || COALESCE(cr.libelle, '')), COALESCE(ma.nom, ma.libelle, ''), COALESCE(cl.libelle, sf.libelle, ''), COALESCE(m.unite, 0), COALESCE(m.tailleenvente, 0), "
                + "COALESCE(NULLIF(TRIM(COALESCE(m.libelle, '') || ' ' || COALESCE(cr.libelle, '')), ''), sf.libelle, '') "
                + "FROM detvte AS d LEFT JOIN critmod AS cr ON(cr.no_critmod = d.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = cr.no_modele) "
                + "LEFT JOIN marque AS ma ON(ma.no_marque = m.no_marque) LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = d.no_sous_famille) "
                + "LEFT JOIN classification AS cl ON(cl.no_classification = COALESCE(m.no_classification, sf.no_classification)) "
                + "WHERE d.no_ligvte = {0} ORDER BY d.no_detvte", data =>
                {
                    var r = data.DataReader;
                    int ordre = 0;
                    while (r.Read())
                    {
                        var l = new DetVte
                        {
                            No_DetVte = Convert.ToInt64(r.GetValue(0)),
                            Ordre = ordre++,
                            Code = r.GetString(1),
                            QT_Vte = r.GetInt32(2),
                            PV = r.GetDecimal(3),
                            PVT = r.GetDecimal(4),
                            RemiseArtTTC = r.GetDecimal(5),
                            RemiseTTC = r.GetDecimal(6),
                            EcoTaxeTTC = r.GetDecimal(7),
                            GarantieLegale = r.GetString(8),
                            GarantieDure = r.GetString(9),
                            Statut = (StatutVte)r.GetInt32(10),
                            CodeTva = r.GetString(11),
                            IsCritMod = !r.IsDBNull(12),
                            _No_Sous_Famille = Convert.ToInt64(r.GetValue(13)),
                            LibMarque = r.GetString(15),
                            LibelleRFS = r.GetString(16),
                            SystemeMetrique = (SystemeMetrique)r.GetInt32(17),
                            TailleEnVente = r.GetInt32(18),
                            Libelle = r.GetString(19),
                        };
                        l.IsVteRFS = !l.IsCritMod;
                        l.GroupeEdit = (byte)(l.QT_Vte < 0 ? 1 : 0);
                        d._DetVtes.Add(l);
                    }
                }, No_LigVte);
            d._NLigne = d._DetVtes.Count;

            ContexteMetier.SQLReader("SELECT mr.no_modreg, COALESCE(mr.rg, 0), COALESCE(NULLIF(r.libellecourt, ''), r.libelle, mr.type_reg, ''), COALESCE(r.flag, 0), mr.date_dif, mr.no_monnaies, mr.valeurdevise, mr.taux, COALESCE(mo.nom, ''), mr.no_cp_carte "
                + "FROM modreg AS mr LEFT JOIN reglement AS r ON(r.no_reglement = mr.no_reglement) LEFT JOIN monnaies AS mo ON(mo.no_monnaies = mr.no_monnaies) "
                + "WHERE mr.no_ligvte = {0} ORDER BY mr.no_modreg", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                    {
                        d._ModRegs.Add(new ModReg
                        {
                            No_ModReg = Convert.ToInt64(r.GetValue(0)),
                            Rg = r.GetDecimal(1),
                            LibelleCourtReg = r.GetString(2),
                            ComportementReglement = (ComportementReglement)r.GetInt32(3),
                            Date_Dif = r.IsDBNull(4) ? (DateTime?)null : Convert.ToDateTime(r.GetValue(4)),
                            No_Monnaies = r.IsDBNull(5) ? (long?)null : Convert.ToInt64(r.GetValue(5)),
                            ValeurDevise = r.IsDBNull(6) ? (decimal?)null : r.GetDecimal(6),
                            Taux = r.IsDBNull(7) ? (decimal?)null : r.GetDecimal(7),
                            LibelleDevise = r.GetString(8),
                            No_CP_Carte = r.IsDBNull(9) ? (long?)null : Convert.ToInt64(r.GetValue(9)),
                        });
                    }
                }, No_LigVte);

            ContexteMetier.SQLReader("SELECT COALESCE(code_tva, ''), COALESCE(taxe1, 0), COALESCE(tva, 0), COALESCE(pvtht, 0), COALESCE(pvtttc, 0), COALESCE(remiseartht, 0), COALESCE(remiseht, 0), "
                + "COALESCE(remiseartttc, 0), COALESCE(remisettc, 0), COALESCE(ecotaxeht, 0) FROM tvavte WHERE no_ligvte = {0} ORDER BY code_tva", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                    {
                        d._TVAVtes.Add(new TVAVte
                        {
                            CodeTVA = r.GetString(0),
                            Taxe = r.GetDecimal(1),
                            TVA = r.GetDecimal(2),
                            PvtHT = r.GetDecimal(3),
                            PvtTTC = r.GetDecimal(4),
                            RemiseArtHT = r.GetDecimal(5),
                            RemiseHT = r.GetDecimal(6),
                            RemiseArtTTC = r.GetDecimal(7),
                            RemiseTTC = r.GetDecimal(8),
                            EcotaxeHT = r.GetDecimal(9),
                        });
                    }
                }, No_LigVte);
            return d;
        }

        public long? GetLigVteNoLigVte() => _No_LigVte;
        public long? GetLigVteNDebit() => _NDebit;
        public long GetLigVteNoRevEntite() => _No_Rev_Entite;
        public TypeDebit GetLigVteTypeDebit() => _TypeDebit;
        public bool GetLigVteAnnulation() => _Annulation;
        /// <summary>Number of times the receipt was printed (above 1: a duplicate).</summary>
        public int GetLigVteTicket() => _Ticket;
        public DateTime GetLigVteHeure() => _Heure;
        public bool GetLigVteExterieur() => _Exterieur;
        public long? GetLigVteCompteCarte() => _CompteCarte;
        public decimal GetLigVtePVTHT() => _PVTHT;
        public decimal? GetLigVtePVTTTC() => _PVTTTC;
        public int GetLigVteNLigne() => _NLigne;
        public string GetLigVteMessage() => _Message;
        public string GetLigVteLibelle() => _Libelle;
        public bool? GetModeEcole() => _ModeEcole;
        public Vendeur GetCaissier() => _Caissier;

        public bool IsCarte() => _No_Carte != null && MetierCarteClient != null;
        public bool IsMembre() => IsCarte() && MetierCarteClient.IsMembre();
        /// <summary>The card is valid on the day of the sale.</summary>
        public bool IsCarteValide() => IsCarte() && MetierCarteClient.IsValide(MetierJourneeVente.GetEntVteDateVte());

        /// <summary>Loyalty text of the receipt: the card's points, visits and total bought, one a line.</summary>
        public string GetTextTicketFidelite(NumberFormatInfo NumberFormatInfo)
        {
            if (!IsCarte()) return "";
            var c = MetierCarteClient;
            string t = string.Format(NumberFormatInfo, "Points fidélité : {0:n0}\nPassages : {1}\nTotal des achats : {2:c}", c.Points, c.Passages, c.TotalVente);
            if (c.MontantCadeaux != 0)
                t += string.Format(NumberFormatInfo, "\nChèques cadeaux acquis : {0:c}", c.MontantCadeaux);
            return t;
        }

        public List<DetVte> GetDetVtes() => new List<DetVte>(_DetVtes);
        public List<ModReg> GetModRegs() => new List<ModReg>(_ModRegs);
        public List<TVAVte> GetTVAVtes() => new List<TVAVte>(_TVAVtes);

        /// <summary>
        /// Sets which payments are discounts of the whole sale: those marked as a discount, except
        /// those that also have one of the given behaviours (a prepaid card bought, money taken
        /// out, a purchase from the customer are not discounts of the sale). Returns the first
        /// payment that has one of the given behaviours (null: none), as the sale screen's card
        /// panel looks for the card's discount.
        /// </summary>
        public ModReg RechercherRemise(ComportementReglement Exclus)
        {
            _RemisesExclues = Exclus;
            return _ModRegs.FirstOrDefault(m => (m.ComportementReglement & Exclus) != 0);
        }

        bool IsRemise(ModReg m) => (m.ComportementReglement & ComportementsRemise) != 0 && (m.ComportementReglement & _RemisesExclues) == 0;

        /// <summary>Discounts of the whole sale (taken off the total).</summary>
        public List<ModReg> GetRemises() => _ModRegs.Where(IsRemise).ToList();
        /// <summary>The real payments.</summary>
        public List<ModReg> GetNotRemises() => _ModRegs.Where(m => !IsRemise(m)).ToList();

        /// <summary>Discounts of the whole sale as a percentage of the lines' total.</summary>
        public decimal PourcentageRemiseTotal()
        {
            decimal lignes = _DetVtes.Sum(l => l.PVT);
            decimal remises = GetRemises().Sum(m => m.Rg);
            if (lignes == 0 || remises == 0) return 0m;
            return Math.Round(remises / lignes * 100m, 2);
        }

        /// <summary>
        /// Short key of the NF525 signature printed on the receipt: characters 3, 7, 13 and 19 of
        /// the signature (third field of the tab-separated signature record of the debit).
        /// </summary>
        public string GetCodeCleDebit()
        {
            string[] champs = (_Signature ?? "").Split('\t');
            return logger.Crypte.CodeCleDebit(champs.Length >= 3 ? champs[2] : "");
        }

        public string GetNomLogiciel() => string.IsNullOrEmpty(_NomLogiciel) ? LoadResources.LoadPack.Nomlogiciel : _NomLogiciel;
        public Version GetVersionProgramme() => LoadResources.LoadPack.GetVersion();
    }
}
