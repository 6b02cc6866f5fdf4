using System;

namespace Ventes.Statistiques
{
    /// <summary>
    /// The sales a BlockDePassage selects: Commande is a query of their numbers (entvte.no_entvte),
    /// written to go inside IN(...).
    /// </summary>
    public class CommandeEventArgs : EventArgs
    {
        public CommandeEventArgs(string Commande)
        {
            this.Commande = Commande;
        }

        public string Commande { get; }
    }
}
