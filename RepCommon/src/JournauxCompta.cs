using System.ComponentModel;

namespace RepCommon
{
    /// <summary>
    /// Journals of the accounting export (task "Exportation comptabilité" of valsaNo). The value
    /// is the journal type stored in cpt_journal.type; the settings panel ComptaOptions lists the
    /// members by the string "RepCommon.JournauxCompta, RepCommon" and the task runs the checked
    /// ones in order.
    /// </summary>
    public enum JournauxCompta
    {
        /// <summary>Sales by customer: customer, VAT and product entries (JVenteClient).</summary>
        [Description("Ventes clients")]
        VenteClient = 0,
        /// <summary>Customer payments (JReglementClient).</summary>
        [Description("Règlements clients")]
        ReglementClient = 1,
        /// <summary>Sales with their payments in one entry (JVenteSimple).</summary>
        [Description("Ventes simples")]
        VenteSimple = 2,
        /// <summary>Cash: takings, daily total, till fees, deposits, expenses (JEspece).</summary>
        [Description("Espèces")]
        Espece = 3,
        /// <summary>Till fees (JFrais).</summary>
        [Description("Frais de caisse")]
        Frais = 4,
        /// <summary>Bank deposits (JRemise).</summary>
        [Description("Remises en banque")]
        Remise = 5,
        /// <summary>Till sales with till fees; listed by the settings panel, no journal of the
        /// task exports it (the task skips it).</summary>
        [Description("Ventes caisse et frais de caisse")]
        VenteCaisseFC = 6,
    }
}
