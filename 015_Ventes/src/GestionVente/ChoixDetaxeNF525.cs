using System.Linq;
using piu_ClientApi.ExternalApi;
using Offre = piu_ClientApi.ExternalApi.SolPayApi.POSSoftBeginRequestDetaxResult;

namespace Ventes.GestionVente
{
    /// <summary>
    /// The refunds the tax-free service offers for the sale, each condition with its modes and
    /// the amount refunded: the cashier chooses the customer's (Condition, Mode).
    /// </summary>
    public class ChoixDetaxeNF525 : ChoixListeNF525
    {
        public Offre.Condition Condition { get; private set; }
        public Offre.Mode Mode { get; private set; }

        public ChoixDetaxeNF525(Offre Offre)
            : base("Détaxe", false, "Condition", "Mode de remboursement", "Montant remboursé")
        {
            Remplir(Offre.Conditions.SelectMany(c => c.Modes.Select(m => Ligne(new object[] { c, m }, c.Libelle, m.Libelle, m.RefundAmount))));
        }

        protected override bool Choisir(object Tag)
        {
            if (!(Tag is object[] cm)) return false;
            Condition = (Offre.Condition)cm[0];
            Mode = (Offre.Mode)cm[1];
            return true;
        }
    }
}
