using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using piu_Ventes;
using RepGestionBase;

namespace Ventes.GestionVente
{
    /// <summary>
    /// The parked debits of the sales day, to take one up again: those parked at this till
    /// (MetierJourneeVente.GetDebitsEnAttente, given back in MetierDebit) and, when
    /// DebitsSauvegardes is on, those saved parked on the day (ligvte.enattente, given back by
    /// their number in No_LigVte, loaded by the caller). SetVendeur keeps the debits of one
    /// cashier. Nothing is given back when the dialog is cancelled.
    /// </summary>
    public class ListeDebitAttenteNF525 : ChoixListeNF525
    {
        private readonly MetierJourneeVente _MetierJourneeVente;
        private readonly bool _DebitsSauvegardes;
        private long? _No_Vendeur;

        /// <summary>The saved parked debit chosen (null: none, or one parked at this till).</summary>
        public long? No_LigVte { get; private set; }

        /// <summary>The debit parked at this till chosen (null: none, or a saved one).</summary>
        public MetierDebit MetierDebit { get; private set; }

        public ListeDebitAttenteNF525(MetierJourneeVente MetierJourneeVente, bool DebitsSauvegardes)
            : base("Débits en attente", false, "Débit", "Heure", "Caissier", "Lignes", "Total", "Libellé")
        {
            _MetierJourneeVente = MetierJourneeVente;
            _DebitsSauvegardes = DebitsSauvegardes;
            Load += delegate { SGBDM.Action(this, c => Remplir(Lire(c))); };
        }

        /// <summary>Only the debits of this cashier (null: every cashier).</summary>
        public void SetVendeur(long? No_Vendeur)
        {
            _No_Vendeur = No_Vendeur;
        }

        /// <summary>The lines of the list: a MetierDebit, or the number (long) of a saved parked debit.</summary>
        internal List<KeyValuePair<object, string[]>> Lire(ContexteMetier Contexte)
        {
            var lignes = new List<KeyValuePair<object, string[]>>();
            var locaux = _MetierJourneeVente.GetDebitsEnAttente()
                .Where(d => _No_Vendeur == null || d.GetCaissier().No_Vendeur == _No_Vendeur.Value).ToList();
            foreach (var d in locaux)
            {
                var caissier = d.GetCaissier();
                lignes.Add(Ligne(d, d.GetLigVteNDebit(), d.GetLigVteHeure().ToShortTimeString(), (caissier.Nom + " " + caissier.Prenom).Trim(),
                    d.GetDetVtes().Count, d.GetTotalDetail().ToString("N2"), d.GetLigVteLibelle()));
            }
            if (_DebitsSauvegardes && Contexte != null)
            {
                var dejaLa = new HashSet<long>(locaux.Select(d => d.GetLigVteNoLigVte() ?? 0));
                Contexte.SQLReader("SELECT l.no_ligvte, l.n_debit, l.heure, TRIM(COALESCE(v.nom, '') || ' ' || COALESCE(v.prenom, '')), "
                    + "(SELECT count(*) FROM detvte AS d WHERE d.no_ligvte = l.no_ligvte), COALESCE(l.pvtttc, 0), COALESCE(l.libelle, '') "
                    + "FROM ligvte AS l LEFT JOIN vendeur AS v ON (v.no_vendeur = l.no_caissier) "
                    + "WHERE l.no_entvte = {0} AND COALESCE(l.enattente, false) AND l.quarantaine = 0 AND ({1}::bigint IS NULL OR l.no_caissier = {1}) "
                    + "ORDER BY l.n_debit", data =>
                    {
                        var r = data.DataReader;
                        while (r.Read())
                        {
                            long no = Convert.ToInt64(r.GetValue(0));
                            if (dejaLa.Contains(no)) continue;
                            lignes.Add(Ligne(no, r.GetValue(1), r.IsDBNull(2) ? "" : Convert.ToDateTime(r.GetValue(2)).ToShortTimeString(), r.GetString(3),
                                r.GetValue(4), Convert.ToDecimal(r.GetValue(5)).ToString("N2"), r.GetString(6)));
                        }
                    }, _MetierJourneeVente.GetEntVteNoEntVte(), _No_Vendeur);
            }
            return lignes;
        }

        protected override bool Choisir(object Tag)
        {
            if (Tag is MetierDebit d)
            {
                MetierDebit = d;
                return true;
            }
            if (Tag is long no)
            {
                No_LigVte = no;
                return true;
            }
            return false;
        }
    }
}
