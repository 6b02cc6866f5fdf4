using System;
using System.Collections.Generic;
using LienSGBDM;

namespace AvTextBox
{
    public partial class AvRechFile
    {
        /// <summary>
        /// Looks the text up in TableToUse. The cashiers (vendeur, not in quarantine) are found
        /// by their number or their code: the box then shows the name and Choix is the number.
        /// The other tables take the whole number typed as it is.
        /// </summary>
        protected override bool Recherche(string Saisie)
        {
            if (!long.TryParse(Saisie, out long n))
                return false;
            if (TableToUse != table.Caissier)
            {
                FixeValeur(n.ToString(), Text);
                return true;
            }

            List<KeyValuePair<long, string>> trouves = new List<KeyValuePair<long, string>>();
            SGBDM.Action(FindForm(), c =>
            {
                c.SQLReader("SELECT no_vendeur, trim(COALESCE(nom, '') || ' ' || COALESCE(prenom, '')) FROM vendeur WHERE quarantaine = 0 AND (no_vendeur = {0} OR code_vendeur = {0}) ORDER BY no_vendeur <> {0}, no_vendeur LIMIT 1", data =>
                {
                    if (data.DataReader.Read())
                        trouves.Add(new KeyValuePair<long, string>(Convert.ToInt64(data.DataReader.GetValue(0)), data.DataReader.GetString(1)));
                }, n);
            });
            if (trouves.Count == 0)
                return false;
            FixeValeur(trouves[0].Key.ToString(), trouves[0].Value);
            return true;
        }
    }
}
