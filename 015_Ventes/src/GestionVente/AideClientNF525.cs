using System;
using System.Collections.Generic;
using LienSGBDM;
using piu_Ventes;
using RepGestionBase;

namespace Ventes.GestionVente
{
    /// <summary>
    /// F6 help of the till: the customers (membre not in quarantine) whose name, first name,
    /// company, e-mail, phone, town or card code holds the text typed, with their town and card
    /// code; the customer of the debit is listed first when there is one. Ret is the number of
    /// the customer chosen (no_membre); a customer is chosen only while a sale is being entered
    /// (PhaseDeVente.Vente), otherwise the help only shows.
    /// </summary>
    public class AideClientNF525 : ChoixListeNF525
    {
        private readonly MetierDebit _MetierDebit;
        private readonly MetierJourneeVente _MetierJourneeVente;
        private readonly PhaseDeVente _PhaseDeVente;

        /// <summary>Number of the customer chosen ("" when none).</summary>
        public string Ret { get; private set; } = "";

        public AideClientNF525(MetierDebit MetierDebit, MetierJourneeVente MetierJourneeVente, PhaseDeVente PhaseDeVente)
            : base("Aide client", true, "Nom", "Prénom", "Société", "Ville", "Téléphone", "E-mail", "Carte")
        {
            _MetierDebit = MetierDebit;
            _MetierJourneeVente = MetierJourneeVente;
            _PhaseDeVente = PhaseDeVente;
            vOk.Enabled = PhaseDeVente == PhaseDeVente.Vente;
            vInfo.Text = LoadResources.LoadPack.Translate("Tapez une partie du nom, du téléphone ou du code carte puis Entrée");
            Load += delegate
            {
                long? actuel = _MetierDebit != null && _MetierDebit.IsMembre() ? _MetierDebit.MetierCarteClient.GetCarteClientNoMembre() : null;
                if (actuel != null)
                    SGBDM.Action(this, c => Remplir(Lire(c, null, actuel)));
            };
        }

        protected override void Rechercher(string Texte)
        {
            if (Texte.Length == 0)
                return;
            SGBDM.Action(this, c => Remplir(Lire(c, Texte, null)));
        }

        internal List<KeyValuePair<object, string[]>> Lire(ContexteMetier Contexte, string Texte, long? No_Membre)
        {
            var lignes = new List<KeyValuePair<object, string[]>>();
            Contexte.SQLReader("SELECT m.no_membre, COALESCE(m.nom, ''), COALESCE(m.prenom, ''), COALESCE(m.raisonsociale, ''), COALESCE(max(ad.ville), ''), "
                + "COALESCE(m.tel1, ''), COALESCE(m.mail, ''), COALESCE(string_agg(DISTINCT co.code, ', '), '') "
                + "FROM membre AS m LEFT JOIN carte AS c ON (c.no_membre = m.no_membre) LEFT JOIN codecarte AS cc ON (cc.no_carte = c.no_carte) "
                + "LEFT JOIN code AS co ON (co.no_code = cc.no_code) LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) "
                + "LEFT JOIN adresses AS ad ON (ad.no_adresses = fc.no_adresses) "
                + "WHERE m.quarantaine = 0 AND ({1}::bigint IS NULL OR m.no_membre = {1}) AND ({0}::text IS NULL OR m.nom ILIKE {0} || '%' OR m.prenom ILIKE {0} || '%' "
                + "OR m.raisonsociale ILIKE '%' || {0} || '%' OR m.mail ILIKE {0} || '%' OR m.tel1 LIKE '%' || {0} || '%' OR ad.ville ILIKE {0} || '%' OR co.code = {0}) "
                + "GROUP BY m.no_membre ORDER BY m.nom, m.prenom LIMIT 500", data =>
                {
                    var r = data.DataReader;
                    while (r.Read())
                        lignes.Add(Ligne(Convert.ToInt64(r.GetValue(0)), r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5), r.GetString(6), r.GetString(7)));
                }, Texte, No_Membre);
            return lignes;
        }

        protected override bool Choisir(object Tag)
        {
            if (!(Tag is long no) || _PhaseDeVente != PhaseDeVente.Vente)
                return false;
            Ret = no.ToString();
            return true;
        }
    }
}
