using System;
using System.ComponentModel;

namespace RepCommon
{
    /// <summary>
    /// What the sale screen shows and prints on a line (parameter ParamsTypeAffichageVte): the
    /// article's label and the columns to show, combined with |.
    /// </summary>
    [Flags]
    public enum TypeAffichageVte
    {
        [Description("Libellé")]
        AffLibelle = 1,
        [Description("Quantité en caisse")]
        QteCaisse = 2,
        [Description("Prix unitaire HT")]
        PUHT = 4,
        [Description("Remise TTC")]
        RemTTC = 8,
    }
}
