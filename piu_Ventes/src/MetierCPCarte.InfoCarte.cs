using System;
using RepGestionBase;

namespace piu_Ventes
{
    public partial class MetierCPCarte
    {
        long? _No_Membre;

        /// <summary>The customer the card is given to (null: nobody).</summary>
        public long? GetCPCarteNoMembre() => _No_Membre;

        /// <summary>
        /// What the cashier tells of a card sold (AddInfoCarteNF525): its first day, its last day
        /// (null: no end) and the customer it is given to.
        /// </summary>
        public void SetInfoCarte(DateTime DateDepart, DateTime? DateValidite, long? No_Membre)
        {
            if (DateValidite.HasValue && DateValidite.Value.Date < DateDepart.Date)
                throw new ArgumentException(LoadResources.LoadPack.Translate("La fin de validité précède le premier jour de la carte"));
            _DateDepart = DateDepart.Date;
            _DateValidite = DateValidite?.Date;
            _No_Membre = No_Membre;
        }

        /// <summary>Writes the card's first day, last day and customer (SetInfoCarte) on it.</summary>
        public void SauvegardeInfoCarte(ContexteMetier ContexteMetier)
        {
            ContexteMetier.SqlList<long>("UPDATE cp_carte SET date_depart = {1}, date_validite = {2}, no_membre = {3}, t_lastmodif = now() WHERE no_cp_carte = {0} RETURNING no_cp_carte",
                No_CP_Carte, _DateDepart, _DateValidite, _No_Membre);
        }
    }
}
