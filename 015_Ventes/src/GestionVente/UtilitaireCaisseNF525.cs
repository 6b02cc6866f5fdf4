/*
 * Shows the debits of the current sales day in a list that cannot pick anything. On Load, Lire
 * runs through SGBDM.Action and its rows go to the base class's Remplir. Lire makes one query over
 * ligvte, with the cashier joined, filtered on the day's EntVte number and on quarantaine = 0.
 * Each row is compared with the debit MetierDebit is working on to find its state.
 */
using System;
using System.Collections.Generic;
using LienSGBDM;
using piu_Ventes;
using RepGestionBase;

namespace Ventes.GestionVente
{
    /// <summary>
    /// F8 utility of the till between two sales: the journal of the debits of the sales day
    /// (number, time, cashier, lines, total, cancelled or parked), the debit in progress marked.
    /// </summary>
    public class UtilitaireCaisseNF525 : ChoixListeNF525
    {
        private readonly MetierJourneeVente _MetierJourneeVente;
        private readonly MetierDebit _MetierDebit;

        public UtilitaireCaisseNF525(MetierJourneeVente MetierJourneeVente, MetierDebit MetierDebit)
            : base("Utilitaires caisse", false, "Débit", "Heure", "Caissier", "Lignes", "Total", "Etat")
        {
            _MetierJourneeVente = MetierJourneeVente;
            _MetierDebit = MetierDebit;
            // The day's title is appended after the base title.
            Text += " - " + MetierJourneeVente.GetTitre();
            // The OK button is hidden because Choisir always refuses, leaving only Fermer.
            vOk.Visible = false;
            vAnnuler.Text = LoadResources.LoadPack.Translate("Fermer");
            Load += delegate { SGBDM.Action(this, c => Remplir(Lire(c))); };
        }

        internal List<KeyValuePair<object, string[]>> Lire(ContexteMetier Contexte)
        {
            var lignes = new List<KeyValuePair<object, string[]>>();
            // Number of the debit in progress, or 0 when there is no MetierDebit, so no row
            // matches.
            long enCours = _MetierDebit?.GetLigVteNoLigVte() ?? 0;
            // The name is TRIMmed so that a missing first or last name leaves no stray space. A
            // debit counts as cancelled when its annulation flag is set or when no_ligvteann is
            // not null. {0} is the EntVte number passed after the callback.
            Contexte.SQLReader("SELECT l.no_ligvte, l.n_debit, l.heure, TRIM(COALESCE(v.nom, '') || ' ' || COALESCE(v.prenom, '')), "
                + "(SELECT count(*) FROM detvte AS d WHERE d.no_ligvte = l.no_ligvte), COALESCE(l.pvtttc, 0), COALESCE(l.annulation, false) OR l.no_ligvteann IS NOT NULL, COALESCE(l.enattente, false) "
                + "FROM ligvte AS l LEFT JOIN vendeur AS v ON (v.no_vendeur = l.no_caissier) WHERE l.no_entvte = {0} AND l.quarantaine = 0 ORDER BY l.n_debit", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                    {
                        long no = Convert.ToInt64(r.GetValue(0));
                        // Precedence is in progress, then cancelled, then parked, then finished. A
                        // parked debit that is also the current one shows "En cours".
                        string etat = no == enCours ? LoadResources.LoadPack.Translate("En cours")
                            : Convert.ToBoolean(r.GetValue(6)) ? LoadResources.LoadPack.Translate("Annulé")
                            : Convert.ToBoolean(r.GetValue(7)) ? LoadResources.LoadPack.Translate("En attente")
                            : LoadResources.LoadPack.Translate("Terminé");
                        // The tag is the ligvte number. A null heure gives an empty time, and the
                        // total is formatted N2.
                        lignes.Add(Ligne(no, r.GetValue(1), r.IsDBNull(2) ? "" : Convert.ToDateTime(r.GetValue(2)).ToShortTimeString(), r.GetString(3),
                            r.GetValue(4), Convert.ToDecimal(r.GetValue(5)).ToString("N2"), etat));
                    }
                }, _MetierJourneeVente.GetEntVteNoEntVte());
            return lignes;
        }

        protected override bool Choisir(object Tag) => false;
    }
}
