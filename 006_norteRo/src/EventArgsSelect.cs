using System;

namespace norteRo
{
    /// <summary>
    /// Evênement de sélection ou valeur saisie manuellement dans la liste
    /// </summary>
    public class EventArgsSelect : EventArgs
    {
        /// <summary>
        /// Renvoie le retour de la recherche
        /// </summary>
        public QueVeuxTu.RetourRecherche Parametre;
        /// <summary>
        /// Evênement de sélection ou valeur saisie manuellement dans la liste
        /// </summary>
        /// <param name="Parametre">Retour de la recherche</param>
        public EventArgsSelect(QueVeuxTu.RetourRecherche Parametre)
        {
            // Parametre is a public field, so any handler can read or replace the search result
            // after construction.
            this.Parametre = Parametre;
        }
    }
}
