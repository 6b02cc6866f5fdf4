using System;

namespace RepCommon
{
    /// <summary>
    /// Discount payments of reglement.flag that stay exported after the exchange went live
    /// (LocalComportement.RbRemise / DateDActivation): the kind field (bits 19 to 26) equal to the
    /// electronic voucher with consent.
    /// </summary>
    [Flags]
    public enum RG_Flag
    {
        RemiseLocal = ReglementFlag.RNRElectronicVoucher | ReglementFlag.RNRConsent,
    }
}
