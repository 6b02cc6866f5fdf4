using System.Collections.Generic;
using DesignProgress;
using piu_Ventes.CdeClient;

namespace Ventes
{
    public partial class OVentesNF525
    {
        /// <summary>
        /// What the load of the customer orders taken into the sale shares between its background
        /// part (ChargeCommandesClients) and the window part (ApresChargeCommandesClients).
        /// </summary>
        private sealed partial class bp
        {
            /// <summary>The sale screen the orders go to.</summary>
            public OVentesNF525 qo;
            /// <summary>The selection of the orders list (the keys of the orders chosen).</summary>
            public Listes.BrowseEventDataArgs e;
            /// <summary>The treatment the codes of the articles are read in.</summary>
            public Traitment source;
            /// <summary>The quotes and orders read (null: nothing to take).</summary>
            public List<MetierCdeClient> ccs;
            /// <summary>Code of each article of the orders, by "colour line-size".</summary>
            public Dictionary<string, string> dic = new Dictionary<string, string>();
        }

        /// <summary>What the print of the prepaid cards' receipts shares with the jobs printing them.</summary>
        private sealed class cu
        {
            /// <summary>The cards to print, their edition lock and the receipt they go with.</summary>
            public EditionCartesData ue;
        }
    }
}
