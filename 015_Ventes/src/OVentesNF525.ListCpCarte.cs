using System.Collections.Generic;
using piu_Ventes;

namespace Ventes
{
    public partial class OVentesNF525
    {
        /// <summary>
        /// The internal prepaid cards of the current sale (numbers of the cards its lines sell or
        /// reload): their labels are printed on the card printer once the receipt is out.
        /// </summary>
        private List<long> listCpCarte
        {
            get
            {
                var l = new List<long>();
                if (_MetierDebit == null)
                    return l;
                foreach (MetierDebit.DetVte detvte in _MetierDebit.GetDetVtes())
                {
                    if (!detvte.IsDonneeCarteInterne)
                        continue;
                    long? no = detvte.DonneeCartePrePayer.ModReg.MetierCPCarte.GetCPCarteNoCPCarte();
                    if (no.HasValue && !l.Contains(no.Value))
                        l.Add(no.Value);
                }
                return l;
            }
        }
    }
}
