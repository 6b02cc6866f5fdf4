using System;
using System.Linq;
using LoadResources;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The sales day as the sales-history import (012 IVente) writes it: a day created for
    /// a store's till and date (written by Sauvegarde) or read by its number, whether its sales
    /// change the stock (entvte.stockfixe) and update the loyalty cards (entvte.majcarte), and the
    /// debits of a cashier the import fills. The debits are the till's (CreateDebit of MetierJourneeVente.Caisse).
    /// </summary>
    public partial class MetierJourneeVente
    {
        bool _Importation;
        bool _Terminee;
        bool _StockFixe;
        bool _MajCarte = true;

        /// <summary>
        /// Recovery of data (import option "Mode récupération de données"): the debits are taken
        /// as the file records them, a debit whose payments do not cover its lines included.
        /// </summary>
        public bool Recuperation { get; private set; }

        /// <summary>The day was filled by an import (entvte.importation), not rung up on a till.</summary>
        public bool Importation => _Importation;

        /// <summary>The sales of the day do not change the stock (entvte.stockfixe).</summary>
        public bool StockFixe => _StockFixe;

        /// <summary>The sales of the day update the customers' loyalty cards (entvte.majcarte).</summary>
        public bool MajCarte => _MajCarte;

        /// <summary>
        /// A new sales day of a store's till on a date (written by Sauvegarde). Importation: the
        /// day is filled by an import; Terminee: the day is ended (no till takes sales on it any
        /// more); StockFixe: its sales do not change the stock; Recuperation: recovered data (see
        /// Recuperation). Its sales update the loyalty cards until SetMajCarte says otherwise.
        /// </summary>
        public static MetierJourneeVente CreateMetierJourneeVente(ContexteMetier ContexteMetier, DateTime DateVte, long No_Magasin, short Caisse,
            bool Importation, bool Terminee, bool StockFixe, bool Recuperation)
        {
            if (Caisse < 0 || Caisse > 9999)
                throw new logger.UEG_Exception(16777319, LoadPack.StringFormat("Caisse {0} non supporté par le systéme", Caisse));
            return new MetierJourneeVente
            {
                _Contexte = ContexteMetier,
                _No_Magasin = No_Magasin,
                _Caisse = Caisse,
                _DateVte = DateVte.Date,
                _Importation = Importation,
                _Terminee = Terminee,
                _StockFixe = StockFixe,
                Recuperation = Recuperation,
            };
        }

        /// <summary>
        /// A saved sales day read by its number (LoadFromEntVte) with its stock and card settings.
        /// Importation: the day is (now) also filled by an import; Controle: a day deleted
        /// (quarantine) is refused; Recuperation: recovered data (see Recuperation).
        /// </summary>
        public static MetierJourneeVente LoadEntVte(ContexteMetier ContexteMetier, long No_EntVte, bool Importation, bool Controle, bool Recuperation)
        {
            if (Controle && ContexteMetier.SqlList<long>("SELECT no_entvte FROM entvte WHERE no_entvte = {0} AND quarantaine = 0", No_EntVte).Count == 0)
                throw new logger.UEG_Exception(150994989, LoadPack.Translate("Journée de vente introuvable : ") + No_EntVte);
            var j = LoadFromEntVte(ContexteMetier, No_EntVte);
            j.LireOptions(ContexteMetier);
            j.Recuperation = Recuperation;
            if (Importation && !j._Importation)
            {
                j._Importation = true;
                j.Sauvegarde(ContexteMetier, false);
            }
            return j;
        }

        void LireOptions(ContexteMetier ContexteMetier)
        {
            ContexteMetier.SQLReader("SELECT COALESCE(stockfixe, false), COALESCE(majcarte, true), COALESCE(importation, false), COALESCE(terminee, false) FROM entvte WHERE no_entvte = {0}", data =>
            {
                var r = data.DataReader;
                if (!r.Read()) return;
                _StockFixe = Convert.ToBoolean(r.GetValue(0));
                _MajCarte = Convert.ToBoolean(r.GetValue(1));
                _Importation = Convert.ToBoolean(r.GetValue(2));
                _Terminee = Convert.ToBoolean(r.GetValue(3));
            }, _No_EntVte);
        }

        /// <summary>The sales of the day no longer change the stock (or change it again); saved at once.</summary>
        public void SetStockFixe(ContexteMetier ContexteMetier, bool StockFixe)
        {
            _StockFixe = StockFixe;
            if (_No_EntVte != 0) Sauvegarde(ContexteMetier, true);
        }

        /// <summary>The sales of the day update the loyalty cards or not; saved at once.</summary>
        public void SetMajCarte(ContexteMetier ContexteMetier, bool MajCarte)
        {
            _MajCarte = MajCarte;
            if (_No_EntVte != 0) Sauvegarde(ContexteMetier, true);
        }

        /// <summary>
        /// Writes the day: created (a store, till and date take one day not in quarantine: a day
        /// already there is refused) or its settings updated. Then the day is read again (store
        /// code and currencies). Controle: a store that does not exist is refused.
        /// </summary>
        public void Sauvegarde(ContexteMetier ContexteMetier, bool Controle)
        {
            if (_No_EntVte == 0)
            {
                if (Controle && ContexteMetier.SqlList<long>("SELECT no_magasin FROM magasin WHERE no_magasin = {0}", _No_Magasin).Count == 0)
                    throw new InvalidOperationException(LoadPack.Translate("Magasin inconnu : ") + _No_Magasin);
                if (ContexteMetier.SqlList<long>("SELECT no_entvte FROM entvte WHERE no_magasin = {0} AND caisse = {1} AND date_vte::date = {2}::date AND quarantaine = 0",
                        _No_Magasin, _Caisse, _DateVte).Count > 0)
                    throw new InvalidOperationException(LoadPack.StringFormat("La journée de vente du {0:d} de la caisse {1} existe déjà", _DateVte, _Caisse));
                _No_EntVte = ContexteMetier.SqlList<long>("INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte, cloture, terminee, stockfixe, majcarte, importation) "
                    + "VALUES (nextval('polaris_no'), {0}, {1}, {2}, false, {3}, {4}, {5}, {6}) RETURNING no_entvte",
                    _No_Magasin, _Caisse, _DateVte, _Terminee, _StockFixe, _MajCarte, _Importation).Single();
            }
            else
            {
                ContexteMetier.SqlList<long>("UPDATE entvte SET terminee = terminee OR {1}, stockfixe = {2}, majcarte = {3}, importation = {4}, t_lastmodif = now() WHERE no_entvte = {0} RETURNING no_entvte",
                    _No_EntVte, _Terminee, _StockFixe, _MajCarte, _Importation);
            }
            var lu = LoadFromEntVte(ContexteMetier, _No_EntVte);
            _CodeMagasin = lu._CodeMagasin;
            _No_Monnaies = lu._No_Monnaies;
            _Symbole = lu._Symbole;
            _NomMonnaie = lu._NomMonnaie;
            _No_SecondeMonnaie = lu._No_SecondeMonnaie;
            _SecondeSymbole = lu._SecondeSymbole;
            _SecondeNom = lu._SecondeNom;
            _Contexte = ContexteMetier;
        }

        /// <summary>
        /// A new debit of the day for a cashier, numbered after the last one (CreateDebit of the
        /// till); Exterieur: a sale made outside the store (ligvte.exterieur).
        /// </summary>
        public MetierDebit CreateDebit(ContexteMetier ContexteMetier, long No_Caissier, bool Exterieur)
        {
            if (_No_EntVte == 0)
                throw new InvalidOperationException(LoadPack.Translate("Journée de vente absente"));
            var d = CreateDebit(ContexteMetier, No_Caissier);
            d.SetExterieur(Exterieur);
            return d;
        }
    }
}
