using System;

namespace RepCommon
{
    /// <summary>
    /// Cash families of reglement.flag, in the kind field (bits 19 to 26, see ReglementFlag):
    /// RG_ESPECE | RG_PLUVIEUR | RG_WEB | RG_CHQ covers the whole field, and a mode whose field
    /// equals RG_PLUVIEUR is a cash mode, one whose field equals RG_FRAIS a till-fee mode (the fee
    /// journal reads the same value, 1048576).
    /// </summary>
    [Flags]
    public enum ReglementModif
    {
        RG_PLUVIEUR = 0x80000,
        RG_FRAIS = 0x100000,
        RG_ESPECE = 0x180000,
        RG_WEB = 0x1E00000,
        RG_CHQ = 0x6000000,
    }
}
