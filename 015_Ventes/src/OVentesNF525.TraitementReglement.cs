using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using piu_ClientApi.ExternalApi;
using piu_Ventes;
using Ventes.GestionVente;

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
                if (modreg != null && modreg.TypeReglement == TypeReglement.Detaxe)
                    this.OffreDetaxe(modreg);
            }, null, true);
        }

        /// <summary>
        /// A tax-free payment added: the service is asked which refunds it offers for the sale and
        /// the cashier chooses the customer's condition and mode (ActionDetaxe: the payment's
        /// amount and TagDetaxe, sent again to the service when the sale is saved, FinVenteData).
        /// A sale the service declines, or no choice, takes the payment off.
        /// </summary>
        private void OffreDetaxe(MetierDebit.ModReg modreg)
        {
            SolPayApi.POSSoftBeginRequestDetaxResult offre = null;
            SGBDM.Action(this._FenetreVente.GetForm(), delegate (ContexteFrontEnd c)
            {
                SolPayApi.AddDetaxe(c, this._MetierDebit, out offre);
            }, delegate (Traitment t)
            {
                if (offre == null)
                {
                    MessageBox.Show(this._FenetreVente.GetForm(), LoadPack.Translate("La vente n'est pas éligible à la détaxe"), LoadPack.Translate("Détaxe"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    modreg.Remove();
                    this.AfficheDebit();
                    return;
                }
                var choix = new ChoixDetaxeNF525(offre);
                choix.ApresParentReactive += delegate
                {
                    if (choix.DialogResult == DialogResult.OK)
                        this.ActionDetaxe(modreg, choix.Condition, choix.Mode);
                    else
                        modreg.Remove();
                    this.AfficheDebit();
                    this._ReCalculTotalReg();
                    this._AddAfficheurTotal();
                };
                choix.ShowOwned(this._FenetreVente.GetForm());
            }, null, true);
        }
    }
}
