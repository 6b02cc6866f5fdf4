using System.Collections.Generic;
using DesignProgress;
using Listes;
using piu_Ventes;

namespace Ventes
{
    // The end of the article search and the look of the payment lines.
    public partial class OVentesNF525
    {
        /// <summary>End of the search typed in the search box: the results go to the sale.</summary>
        private TraitmentCompleteEventHandler _FinRecherche => _ApresRechercheCodeBarres;

        /// <summary>
        /// Look of a payment line: a payment that cannot be taken as it is (a deferred date
        /// before the day of the sale, a currency without a rate) shows the error style.
        /// </summary>
        private void ControleLigneParLigneEvent(List<MetierDebit.ModReg> Liste, MetierDebit.ModReg ModReg, BListViewItem Ligne)
        {
            if (ModReg == null) return;
            _bErr.IconPackImg = _bOk.IconPackImg = _ImageList;
            Ligne.Style = ModReg.TextErreurReglement() != "" ? _bErr : _bOk;
        }
    }
}
