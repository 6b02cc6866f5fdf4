using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using RepCommon;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The sales day as the till works on it: opening the day of a store's till, whether
    /// sales may be entered on it, the kinds of payment it takes, new debits numbered after the
    /// last one of the day, parked debits (kept with the day, one list per cashier) and debits
    /// taken up again.
    /// </summary>
    public partial class MetierJourneeVente
    {
        /// <summary>What the day allows (IsAutoriseSaisie).</summary>
        public enum EtatVente
        {
            /// <summary>The day of this till, today: sales are entered without question.</summary>
            NonDemarre,
            /// <summary>A day still open but not today's: entered only after confirmation and rights.</summary>
            EnCours,
            /// <summary>The day was ended (end of day done) but not closed.</summary>
            TermineeNonCloturee,
            /// <summary>The day is closed: nothing changes any more.</summary>
            Cloture,
            /// <summary>Only the station that created the day may change it.</summary>
            LieePostCreation,
            /// <summary>The day holds sales of the other mode (school mode / real mode).</summary>
            ModeVenteReelle_Et_ModeEcoleMixte,
        }

        /// <summary>A kind of payment (reglement) the till takes.</summary>
        public class Reglement
        {
            public long No_Reglement;
            public string Type_Reg = "";
            public string Libelle = "";
            public ComportementReglement ComportementReglement;
            public long? No_Monnaies;
        }

        readonly List<MetierDebit> _EnAttente = new List<MetierDebit>();

        /// <summary>
        /// The sales day of a store's till on a date: the one not in quarantine, created when
        /// there is none yet, with the debits saved parked on it as its parked debits.
        /// </summary>
        public static MetierJourneeVente Ouverture(ContexteMetier ContexteMetier, long No_Magasin, int Caisse, DateTime Jour)
        {
            var nos = ContexteMetier.SqlList<long>("SELECT no_entvte FROM entvte WHERE no_magasin = {0} AND caisse = {1} AND date_vte::date = {2}::date AND quarantaine = 0 ORDER BY no_entvte LIMIT 1",
                No_Magasin, Caisse, Jour.Date);
            long no = nos.Count > 0 ? nos[0]
                : ContexteMetier.SqlList<long>("INSERT INTO entvte (no_entvte, no_magasin, caisse, date_vte, cloture, terminee) VALUES (nextval('polaris_no'), {0}, {1}, {2}, false, false) RETURNING no_entvte",
                    No_Magasin, Caisse, Jour.Date).Single();
            var j = LoadFromEntVte(ContexteMetier, no);
            // The debits saved parked on the day (a program restarted) are parked again, to be taken up and finished.
            foreach (long l in ContexteMetier.SqlList<long>("SELECT no_ligvte FROM ligvte WHERE no_entvte = {0} AND COALESCE(enattente, false) AND quarantaine = 0 ORDER BY n_debit", no))
                j.MetAttente(j.LoadDebit(ContexteMetier, l));
            return j;
        }

        /// <summary>
        /// Whether sales may be entered on the day: closed, ended, mixing the school and the real
        /// mode of the till (ContexteMetier.ModeEcoleCaisse), a day of another date, or today's.
        /// </summary>
        public EtatVente IsAutoriseSaisie(ContexteMetier ContexteMetier)
        {
            bool cloture = false, terminee = false;
            ContexteMetier.SQLReader("SELECT COALESCE(cloture, false), COALESCE(terminee, false) FROM entvte WHERE no_entvte = {0}", data =>
            {
                if (!data.DataReader.Read()) return;
                cloture = Convert.ToBoolean(data.DataReader.GetValue(0));
                terminee = Convert.ToBoolean(data.DataReader.GetValue(1));
            }, _No_EntVte);
            if (cloture) return EtatVente.Cloture;
            if (terminee) return EtatVente.TermineeNonCloturee;
            var modes = ContexteMetier.SqlList<bool>("SELECT DISTINCT COALESCE(modeecole, false) FROM ligvte WHERE no_entvte = {0} AND quarantaine = 0", _No_EntVte);
            if (modes.Any(m => m != ContexteMetier.ModeEcoleCaisse)) return EtatVente.ModeVenteReelle_Et_ModeEcoleMixte;
            return _DateVte.Date == DateTime.Today ? EtatVente.NonDemarre : EtatVente.EnCours;
        }

        /// <summary>Title of the sale window: store code, till and date of the day.</summary>
        public string GetTitre() => LoadPack.Translate("Ventes") + " - " + _CodeMagasin + " / " + _Caisse + " - " + _DateVte.ToShortDateString();

        /// <summary>The kind of payment of a code (type_reg, case ignored); null when unknown.</summary>
        public Reglement GetReglement(string Type_Reg) => LireReglements("lower(type_reg) = lower({0})", Type_Reg ?? "");

        /// <summary>The kind of payment of a number; null when unknown.</summary>
        public Reglement GetReglement(long No_Reglement) => LireReglements("no_reglement = {0}", No_Reglement);

        Reglement LireReglements(string Condition, object Valeur)
        {
            Reglement r = null;
            _Contexte.SQLReader("SELECT no_reglement, COALESCE(type_reg, ''), COALESCE(NULLIF(libellecourt, ''), libelle, ''), COALESCE(flag, 0), no_monnaies FROM reglement WHERE quarantaine = 0 AND "
                + Condition + " ORDER BY no_reglement LIMIT 1", data =>
                {
                    var d = data.DataReader;
                    if (!d.Read()) return;
                    r = new Reglement
                    {
                        No_Reglement = Convert.ToInt64(d.GetValue(0)),
                        Type_Reg = d.GetString(1),
                        Libelle = d.GetString(2),
                        ComportementReglement = (ComportementReglement)d.GetInt32(3),
                        No_Monnaies = d.IsDBNull(4) ? (long?)null : Convert.ToInt64(d.GetValue(4)),
                    };
                }, Valeur);
            return r;
        }

        /// <summary>The next debit number of the day: after the highest saved or parked here, 1 when none.</summary>
        public long CalculMaxDebit(ContexteMetier ContexteMetier)
        {
            long max = ContexteMetier.SqlList<long?>("SELECT max(n_debit) FROM ligvte WHERE no_entvte = {0}", _No_EntVte).FirstOrDefault() ?? 0;
            lock (_EnAttente)
                foreach (var d in _EnAttente)
                    max = Math.Max(max, d.GetLigVteNDebit() ?? 0);
            return max + 1;
        }

        /// <summary>A new debit of the day for a cashier (vendeur), numbered after the last one.</summary>
        public MetierDebit CreateDebit(ContexteMetier ContexteMetier, long No_Caissier)
        {
            var v = MetierDebit.LireVendeur(ContexteMetier, No_Caissier)
                ?? throw new InvalidOperationException(LoadPack.Translate("Caissier inconnu : ") + No_Caissier);
            return MetierDebit.Nouveau(this, CalculMaxDebit(ContexteMetier), v);
        }

        /// <summary>A saved debit of the day (finished or parked), taken up again.</summary>
        public MetierDebit LoadDebit(ContexteMetier ContexteMetier, long No_LigVte)
        {
            var d = MetierDebit.LoadFromLigVte(ContexteMetier, No_LigVte);
            d.Reprise(this, ContexteMetier);
            return d;
        }

        /// <summary>
        /// Takes a debit up again: it leaves the parked debits, its saved row too (in quarantine
        /// until it is saved again), so a debit cancelled is not parked again at the next opening.
        /// </summary>
        public void RepriseDebit(ContexteMetier ContexteMetier, MetierDebit MetierDebit)
        {
            RetireAttente(MetierDebit);
            ContexteMetier.SqlList<long>("UPDATE ligvte SET quarantaine = 1, t_lastmodif = now() WHERE no_ligvte = {0} AND enattente RETURNING no_ligvte", MetierDebit.GetLigVteNoLigVte() ?? 0);
        }

        /// <summary>
        /// The oldest debit parked by a cashier, taken out of the parked debits; cpt: how many
        /// the cashier had parked. Null when none.
        /// </summary>
        public MetierDebit GetMetierDebit(long? No_Vendeur, out int cpt)
        {
            lock (_EnAttente)
            {
                if (No_Vendeur == null) { cpt = 0; return null; }
                var l = _EnAttente.Where(d => d.GetCaissier().No_Vendeur == No_Vendeur).ToList();
                cpt = l.Count;
                if (l.Count == 0) return null;
                _EnAttente.Remove(l[0]);
                return l[0];
            }
        }

        /// <summary>The debits parked on the day, oldest first.</summary>
        public List<MetierDebit> GetDebitsEnAttente()
        {
            lock (_EnAttente) return new List<MetierDebit>(_EnAttente);
        }

        internal void MetAttente(MetierDebit d)
        {
            lock (_EnAttente)
                if (!_EnAttente.Contains(d)) _EnAttente.Add(d);
        }

        internal void RetireAttente(MetierDebit d)
        {
            lock (_EnAttente) _EnAttente.Remove(d);
        }

        /// <summary>Closes the day (end of day done, entvte.cloture, what the accounting export reads): no sale may be entered any more.</summary>
        public void Terminer(ContexteMetier ContexteMetier)
        {
            ContexteMetier.SqlList<long>("UPDATE entvte SET cloture = true, t_lastmodif = now() WHERE no_entvte = {0} RETURNING no_entvte", _No_EntVte);
        }
    }
}
