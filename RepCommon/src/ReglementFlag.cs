using System;

namespace RepCommon
{
    /// <summary>
    /// Bits of reglement.flag (payment modes) read by the accounting export. Bits 19 to 26 form
    /// the field of the mode's kind (mask 133693440 = 0x7F80000, the value the export's SQL also
    /// writes as a number); a mode with none of them is an ordinary mode (ModeRglvteAutre).
    /// </summary>
    [Flags]
    public enum ReglementFlag
    {
        /// <summary>Ordinary mode: none of the kind bits.</summary>
        ModeRglvteAutre = 0,
        /// <summary>Free-of-charge mode: never gives accounting lines.</summary>
        ModeRglvteGratuit = 0x1000,
        ModeRglvteRemFidelite = 0x80000,
        ModeRglvteTicketRestaurant = 0x100000,
        ModeRglvteChequeVacance = 0x200000,
        ModeRglvteRemVoucher = 0x400000,
        RNRFidelity = 0x800000,
        RNRCesus = 0x1000000,
        RNRElectronicVoucher = 0x2000000,
        RNRConsent = 0x4000000,
    }
}
