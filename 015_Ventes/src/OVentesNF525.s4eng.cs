using DesignProgress;
using LienSGBDM;
using piu_Ventes;

namespace Ventes
{
    public partial class OVentesNF525
    {
        /// <summary>
        /// Adds a payment of the kind given to the debit (the amount given, or its percentage of
        /// the lines for a discount, else what is left to pay), then shows the debit with the
        /// payment selected and its amount cell open, and the totals on the customer display.
        /// </summary>
        private void _TraitementReglement(MetierJourneeVente.Reglement Reglement, decimal? Montant, decimal? Pourcentage)
        {
            MetierDebit.ModReg modreg = null;
            SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c)
            {
                lock (this)
                {
                    modreg = this._MetierDebit.AddReglement(Reglement, Montant, Pourcentage);
                    if (Pourcentage != null) modreg.SetP100Remise(Pourcentage.Value);
                }
            }, delegate (Traitment t)
            {
                this.AfficheDebit();
                this._FenetreVente.ListReglement.Focus();
                this._FenetreVente.ListReglement.SelectReference = modreg;
                this._FenetreVente.ListReglement.EditCase(this._FenetreVente.ListReglement.Items.Count - 1, this._FenetreVente.ListReglement.Montant.PosIndex);
                this._AddAfficheurTotal();
            }, null, true);
        }
    }
}
