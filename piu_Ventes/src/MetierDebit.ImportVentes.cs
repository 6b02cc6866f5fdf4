using System;
using System.Linq;
using LoadResources;
using norteRo;
using RepCommon;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The debit as the sales-history import (012 IVente) fills it, in the shape IVente
    /// calls: the customer by the code of his card, lines by sub-family, payments by their code,
    /// the ticket's tag, label, hour and software, the purchase price and promotional set of a
    /// line, the foreign-currency amount of a payment. Everything goes through the till's debit
    /// (MetierDebit.Caisse): the lines, payments and the save are the till's; what the till does not write
    /// (tag, software, outside sale, purchase price, set, currency amount) is written by
    /// SauvegardeComplement in the same transaction.
    /// </summary>
    public partial class MetierDebit
    {
        public partial class DetVte
        {
            /// <summary>Weighted average purchase price of the line (detvte.pamp).</summary>
            public decimal PAMP;

            /// <summary>The line belongs to a promotional set (detvte.typeensemble: the kind of set).</summary>
            public bool IsPromoEnsemble { get; private set; }
            public string TypeEnsemble { get; private set; } = "";

            /// <summary>Marks the line as part of a promotional set of a kind (or not).</summary>
            public void SetIsPromoEnsemble(bool PromoEnsemble, string Type)
            {
                IsPromoEnsemble = PromoEnsemble;
                TypeEnsemble = PromoEnsemble ? Type ?? "" : "";
            }

            /// <summary>
            /// The line is sold on markdown or promotion: part of a promotional set, or its total
            /// is below its unit price times its quantity.
            /// </summary>
            public bool IsSoldeOrPromo => IsPromoEnsemble || Math.Abs(PVT) < Math.Abs(PV * QT_Vte);
        }

        public partial class ModReg
        {
            /// <summary>
            /// Paid in the payment's currency: the amount in the store's currency is the amount
            /// given times the rate (a rate of 0 or none: the amount as it is).
            /// </summary>
            public void SetDevise(decimal Montant)
            {
                ValeurDevise = Montant;
                SetMontant(Math.Round(Montant * (Taux == null || Taux == 0 ? 1m : Taux.Value), 2));
            }
        }

        string _Tag = "";
        string _NomLogiciel;
        bool _ExterieurSaisi;

        /// <summary>Tag of the ticket (ligvte.tag): the import finds a ticket already imported by it.</summary>
        public string GetLigVteTag() => _Tag;
        public void SetLigVteTag(string Tag) { _Tag = Tag ?? ""; }

        /// <summary>Label of the ticket (ligvte.libelle).</summary>
        public void SetLigVteLibelle(string Libelle) => _Libelle = Libelle ?? "";

        /// <summary>Hour of the ticket (ligvte.heure).</summary>
        public void SetLigVteHeure(DateTime Heure)
        {
            if (Heure != DateTime.MinValue) _Heure = Heure;
        }

        /// <summary>
        /// Name of the software that made the ticket (ligvte.nomlogiciel): an import names itself;
        /// "" or null: this program.
        /// </summary>
        public void SetNomLogiciel(string Nom) => _NomLogiciel = Nom;

        /// <summary>A sale made outside the store (ligvte.exterieur).</summary>
        public void SetExterieur(bool Exterieur)
        {
            _Exterieur = Exterieur;
            _ExterieurSaisi = true;
        }

        /// <summary>
        /// The customer of the debit: the card given by its number, else the newest card of a
        /// member (of the kind given when one is), else the card of a customer found by
        /// QueVeuxTu, else the card whose code is given (the customer code QueVeuxTu reads).
        /// With nothing given, or nothing found, the debit has no customer (IsCarte is false).
        /// </summary>
        public void AddCarte(ContexteMetier ContexteMetier, long? No_Carte, long? No_Membre, long? No_TypeCarte, string Code, QueVeuxTu.RetourClient Client)
        {
            long? carte = No_Carte;
            if (carte == null && No_Membre != null)
                carte = ContexteMetier.SqlList<long>("SELECT no_carte FROM carte WHERE no_membre = {0} AND quarantaine = 0 AND ({1}::bigint IS NULL OR no_typecarte = {1}) ORDER BY no_carte DESC LIMIT 1",
                    No_Membre.Value, No_TypeCarte).Cast<long?>().FirstOrDefault();
            if (carte == null && Client != null && Client.No_Carte != 0)
                carte = Client.No_Carte;
            if (carte == null && !string.IsNullOrWhiteSpace(Code))
            {
                var q = new QueVeuxTu();
                q.Rechercher(ContexteMetier, q.Client.ToString() + q.Separateur + Code.Trim());
                carte = q.Informations.OfType<QueVeuxTu.RetourClient>().Where(c => c.No_Carte != 0).Select(c => (long?)c.No_Carte).FirstOrDefault();
            }
            SetCarte(ContexteMetier, carte);
        }

        /// <summary>
        /// Adds a line of a sub-family (a sale by sub-family, without article), Qte times at the
        /// price Pv (0 when none is given): the till's sale by sub-family (the 7-argument AddDetail).
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, long No_Sous_Famille, int Qte, decimal? Pv)
        {
            return AddDetail(ContexteMetier, (long?)No_Sous_Famille, Qte, Pv, null, null, null);
        }

        /// <summary>
        /// Adds a payment by the code of its kind (reglement.type_reg, case ignored) of the amount
        /// given. An unknown kind is refused.
        /// </summary>
        public ModReg AddModReg(string Type_Reg, decimal Rg)
        {
            var reg = MetierJourneeVente?.GetReglement(Type_Reg)
                ?? throw new InvalidOperationException(LoadPack.Translate("Mode de règlement inconnu : ") + Type_Reg);
            return AddReglement(reg, Rg);
        }

        /// <summary>Recovered data (the day's Recuperation): the debit is saved as recorded.</summary>
        bool IsRecuperation => MetierJourneeVente?.Recuperation ?? false;

        /// <summary>
        /// Writes, in the transaction of Sauvegarde, what the till's save leaves out: the
        /// ticket's tag, software and outside sale, the lines' purchase price and promotional set,
        /// the payments' foreign-currency amount and rate; for a finished ticket of a day filled
        /// by an import, the stock of the store's articles and the customer's card counters.
        /// </summary>
        partial void SauvegardeComplement(ContexteMetier ContexteMetier, bool Fin);

        partial void SauvegardeComplement(ContexteMetier ContexteMetier, bool Fin)
        {
            ContexteMetier.SqlList<long>("UPDATE ligvte SET tag = {1}, nomlogiciel = {2}, exterieur = CASE WHEN {3} THEN {4} ELSE exterieur END WHERE no_ligvte = {0} RETURNING no_ligvte",
                _No_LigVte, _Tag == "" ? null : _Tag, string.IsNullOrEmpty(_NomLogiciel) ? null : _NomLogiciel, _ExterieurSaisi, _Exterieur);
            foreach (var d in _DetVtes.Where(l => l.PAMP != 0 || l.IsPromoEnsemble))
                ContexteMetier.SqlList<long>("UPDATE detvte SET pamp = {1}, typeensemble = {2} WHERE no_detvte = {0} RETURNING no_detvte",
                    d.No_DetVte, d.PAMP, d.IsPromoEnsemble ? d.TypeEnsemble : null);
            foreach (var m in _ModRegs.Where(r => (r.ValeurDevise ?? 0) != 0 || r.Taux != null))
                ContexteMetier.SqlList<long>("UPDATE modreg SET valeurdevise = {1}, taux = {2} WHERE no_modreg = {0} RETURNING no_modreg",
                    m.No_ModReg, m.ValeurDevise, m.Taux);
            var jour = MetierJourneeVente;
            if (jour == null || !jour.Importation || !Fin) return;
            // A ticket of a day filled by an import: the store's stock of its articles (unless the
            // day's sales leave the stock as it is: the base moves it once a line has its article)
            // and its customer's card (unless the day's sales do not update the cards) take the
            // sale, as the till's sale would.
            if (!jour.StockFixe)
            {
                foreach (var d in _DetVtes.Where(l => l.No_CritMod != null && l.No_LibTaille != null))
                {
                    long? article = ContexteMetier.SqlList<long>("SELECT no_article FROM article WHERE no_critmod = {0} AND no_libtaille = {1} AND no_magasin = {2} AND quarantaine = 0 ORDER BY no_article LIMIT 1",
                        d.No_CritMod.Value, d.No_LibTaille.Value, jour.GetEntVteNoMagasin()).Cast<long?>().FirstOrDefault()
                        ?? ContexteMetier.SqlList<long>("INSERT INTO article (no_article, no_critmod, no_libtaille, no_magasin, stock, quarantaine) VALUES (nextval('polaris_no'), {0}, {1}, {2}, 0, 0) RETURNING no_article",
                            d.No_CritMod.Value, d.No_LibTaille.Value, jour.GetEntVteNoMagasin()).Single();
                    ContexteMetier.SqlList<long>("UPDATE article SET premiere_date_vte = LEAST(premiere_date_vte, {1}), derniere_date_vte = GREATEST(derniere_date_vte, {1}), t_lastmodif = now() "
                        + "WHERE no_article = {0} RETURNING no_article", article.Value, jour.GetEntVteDateVte());
                    ContexteMetier.SqlList<long>("UPDATE detvte SET no_article = {1} WHERE no_detvte = {0} RETURNING no_detvte", d.No_DetVte, article.Value);
                }
            }
            if (jour.MajCarte && _No_Carte != null)
            {
                int articles = _DetVtes.Sum(l => l.QT_Vte);
                decimal vente = GetTotalDetail();
                ContexteMetier.SqlList<long>("UPDATE carte SET n_passage = COALESCE(n_passage, 0) + 1, total_passage = COALESCE(total_passage, 0) + 1, n_article = COALESCE(n_article, 0) + {1}, "
                    + "total_article = COALESCE(total_article, 0) + {1}, vente = COALESCE(vente, 0) + {2}, total_vente = COALESCE(total_vente, 0) + {2}, date_passage = GREATEST(date_passage, {3}), t_lastmodif = now() "
                    + "WHERE no_carte = {0} RETURNING no_carte", _No_Carte.Value, articles, vente, jour.GetEntVteDateVte());
            }
        }
    }
}
