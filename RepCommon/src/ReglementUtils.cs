using System;

namespace RepCommon
{
    /// <summary>
    /// Payment modes banked by a deposit (JRemise): the kind field of reglement.flag (Tout, bits
    /// 19 to 26) equal to Tiers (cheques and cards, paid to a third party), or the Acompte bit.
    /// </summary>
    [Flags]
    public enum ReglementUtils
    {
        Acompte = 0x2000,
        Tiers = 0x200000,
        Tout = 0x7F80000,
    }
}
