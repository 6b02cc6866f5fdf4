/*
 * For one store, till and date, reads on Load the state of the sales day and its debits in two
 * queries. It fills the list with the debits and writes a summary to vInfo. DataContextChange sets
 * the three fields and the title. Reading happens only on Load, so call DataContextChange before
 * the form loads; a later call changes the title but not the rows.
 */
using System;
using System.Collections.Generic;
using LienSGBDM;
using RepGestionBase;

namespace Ventes.GestionVente
{
    /// <summary>
    /// Ctrl+F8 NF525 utility: for a store, a till and a day (DataContextChange), the state of the
    /// sales day (ended, closed) and each debit with its total and whether it carries its
    /// signature, the unsigned ones first, so that a break of the signed trail shows.
    /// </summary>
    public class UtilitairesNF525 : ChoixListeNF525
    {
        /// <summary>
        /// Until DataContextChange runs, the utility reads today for store 0 and till 0.
        /// </summary>
        private DateTime _Date = DateTime.Today;
        private long _No_Magasin;
        private int _Caisse;

        public UtilitairesNF525()
            : base("Utilitaires NF525", false, "Débit", "Heure", "Total", "Signature", "Etat")
        {
            vOk.Visible = false;
            vAnnuler.Text = LoadResources.LoadPack.Translate("Fermer");
            Load += delegate { SGBDM.Action(this, c => Remplir(Lire(c))); };
        }

        /// <summary>The day, store and till the utility works on.</summary>
        public void DataContextChange(DateTime Date, string NoMagasin, int Caisse)
        {
            _Date = Date;
            // An unparsable store number leaves _No_Magasin at 0, since TryParse writes 0 on
            // failure.
            long.TryParse(NoMagasin, out _No_Magasin);
            _Caisse = Caisse;
            Text = LoadResources.LoadPack.Translate("Utilitaires NF525") + " - " + Date.ToShortDateString() + " / " + Caisse;
        }

        internal List<KeyValuePair<object, string[]>> Lire(ContexteMetier Contexte)
        {
            var lignes = new List<KeyValuePair<object, string[]>>();
            int sansSignature = 0;
            string journee = "";
            // Dates are compared as ::date so the time of day is ignored. LIMIT 1 keeps one day if
            // several match. With no row, journee reports that there is no sales day.
            Contexte.SQLReader("SELECT COALESCE(e.terminee, false), COALESCE(e.cloture, false) FROM entvte AS e WHERE e.no_magasin = {0} AND e.caisse = {1} AND e.date_vte::date = {2}::date AND e.quarantaine = 0 LIMIT 1", data =>
            {
                if (!data.DataReader.Read()) { journee = LoadResources.LoadPack.Translate("Aucune journée de vente"); return; }
                // Closed takes precedence over ended, so a day that is both shows "Journée
                // clôturée".
                journee = Convert.ToBoolean(data.DataReader.GetValue(1)) ? LoadResources.LoadPack.Translate("Journée clôturée")
                    : Convert.ToBoolean(data.DataReader.GetValue(0)) ? LoadResources.LoadPack.Translate("Journée terminée")
                    : LoadResources.LoadPack.Translate("Journée ouverte");
            }, _No_Magasin, _Caisse, _Date);
            // A null or empty signature both count as unsigned. Ordering on the boolean puts false
            // first, so unsigned debits lead, each group ordered by n_debit.
            Contexte.SQLReader("SELECT l.no_ligvte, l.n_debit, l.heure, COALESCE(l.pvtttc, 0), COALESCE(l.signature, '') <> '', COALESCE(l.enattente, false) "
                + "FROM ligvte AS l JOIN entvte AS e ON (e.no_entvte = l.no_entvte) "
                + "WHERE e.no_magasin = {0} AND e.caisse = {1} AND e.date_vte::date = {2}::date AND e.quarantaine = 0 AND l.quarantaine = 0 "
                + "ORDER BY COALESCE(l.signature, '') <> '', l.n_debit", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                    {
                        bool signe = Convert.ToBoolean(r.GetValue(4));
                        // Counted for the summary line.
                        if (!signe) sansSignature++;
                        lignes.Add(Ligne(Convert.ToInt64(r.GetValue(0)), r.GetValue(1), r.IsDBNull(2) ? "" : Convert.ToDateTime(r.GetValue(2)).ToShortTimeString(),
                            Convert.ToDecimal(r.GetValue(3)).ToString("N2"),
                            signe ? LoadResources.LoadPack.Translate("Signé") : LoadResources.LoadPack.Translate("Non signé"),
                            Convert.ToBoolean(r.GetValue(5)) ? LoadResources.LoadPack.Translate("En attente") : ""));
                    }
                }, _No_Magasin, _Caisse, _Date);
            // For example, 12 debits with 2 unsigned read "Journée ouverte - 12 débit(s), 2 sans
            // signature".
            string info = journee + " - " + LoadResources.LoadPack.StringFormat("{0} débit(s), {1} sans signature", lignes.Count, sansSignature);
            // Once the handle exists, the label is set through BeginInvoke on the form's thread;
            // before that it is set directly.
            if (IsHandleCreated) BeginInvoke(new Action(() => vInfo.Text = info)); else vInfo.Text = info;
            return lignes;
        }

        /// <summary>
        /// Refusing every choice keeps the list read-only.
        /// </summary>
        protected override bool Choisir(object Tag) => false;
    }
}
