using System;
using System.Collections.Generic;
using System.Linq;
using piu_Ventes;
using torbeZo;

namespace Ventes.GestionVente
{
    /// <summary>
    /// Several customer cards answer the code typed at the till: the cashier picks one. Each line
    /// shows the card's codes, its holder, its validity on the sales day and its last visit;
    /// EventSelect gives the card chosen (nothing when the dialog is cancelled).
    /// </summary>
    public class AmbiguiteCarteNF525 : ChoixListeNF525
    {
        /// <summary>The card chosen.</summary>
        public class EventArgsCarte : EventArgs
        {
            public MetierCarteClient Parametre;

            public EventArgsCarte(MetierCarteClient Parametre)
            {
                this.Parametre = Parametre;
            }
        }

        public event EventHandler<EventArgsCarte> EventSelect;

        public AmbiguiteCarteNF525(List<MetierCarteClient> Cartes, MetierJourneeVente MetierJourneeVente)
            : base("Choix de la carte client", false, "Carte", "Client", "Validité", "Dernier passage", "Total des ventes")
        {
            DateTime jour = MetierJourneeVente?.GetEntVteDateVte() ?? DateTime.Today;
            Remplir((Cartes ?? new List<MetierCarteClient>()).Select(c => Ligne(c,
                string.Join(", ", c.GetCodes().Select(k => k.Code)),
                (c.GetMembreNom() + " " + c.GetMembrePrenom()).Trim(),
                c.IsValide(jour) ? (c.DateValidite?.ToShortDateString() ?? LoadResources.LoadPack.Translate("Illimitée")) : LoadResources.LoadPack.Translate("Expirée"),
                c.GetCarteClientDatePassage()?.ToShortDateString() ?? "",
                c.GetCarteClientTotalVente().ToString("N2"))));
        }

        protected override bool Choisir(object Tag)
        {
            if (!(Tag is MetierCarteClient carte))
                return false;
            EventSelect?.Invoke(this, new EventArgsCarte(carte));
            return true;
        }
    }
}
