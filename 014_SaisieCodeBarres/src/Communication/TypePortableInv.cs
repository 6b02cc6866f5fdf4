using System.ComponentModel;

namespace SaisieCodeBarres.Communication
{
    /// <summary>
    /// The barcode terminals the program downloads (SaisieCodeBarres.Communication): serial and
    /// IrDA terminals speaking the block protocol (Opticon OPL/OPH, Denso PHL, Cipherlab CPT) and
    /// the Opticon OPN-2001 read through its library (directly, or into a web-app entry).
    /// </summary>
    public enum TypePortableInv
    {
        [Description("Opticon OPL 97xx")] OPL_97xx = 0,
        [Description("Opticon OPH 10xx")] OPH_10xx = 1,
        [Description("Opticon OPH 1005")] OPH_1005 = 2,
        [Description("Opticon OPN 2001")] OPN_2001 = 3,
        [Description("Opticon OPN 2001 (web)")] OPN_2001_WebApp = 4,
        [Description("Denso PHL 1700")] PHL1700 = 5,
        [Description("Denso PHL 1700 IrDA")] PHL1700IRDA = 6,
        [Description("Denso PHL 2700")] PHL2700 = 7,
        [Description("Cipherlab CPT 711")] CPT711 = 8,
        [Description("Cipherlab CPT 720")] CPT720 = 9,
        [Description("Cipherlab CPT 8000")] CPT8000 = 10,
    }
}
