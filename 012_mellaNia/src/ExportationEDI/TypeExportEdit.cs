using System.ComponentModel;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// The EDI exports of the task "Exportation EDI": EDIFACT stock reports (INVRPT), sales reports
    /// (SLSRPT) and receiving advices (RECADV), in the variants each supplier asks for.
    /// </summary>
    public enum TypeExportEdit
    {
        [Description("INVRPT (stock)")] Invrpt_35 = 0,
        [Description("INVRPT (articles en stock)")] Invrpt_35_Stock = 1,
        [Description("INVRPT VF Europe")] Invrpt_35VFEurope = 2,
        [Description("INVRPT Bestseller")] Invrpt_35Bestseller = 3,
        [Description("INVRPT Bestseller 2010")] Invrpt_35Bestseller2010 = 4,
        [Description("SLSRPT (ventes)")] Slsrpt = 5,
        [Description("SLSRPT Bestseller 2010")] Slsrpt_35Bestseller2010 = 6,
        [Description("SLSRPT Steetone")] Slsrpt_35Steetone = 7,
        [Description("SLSRPT VF Europe")] SlsrptVFEurope = 8,
        [Description("SLSRPT ETAM")] SlsrptETAM = 9,
        [Description("RECADV ETAM")] RecadvETAM = 10,
        [Description("SLSRPT Esprit")] SlsrptEsprit = 11,
        [Description("INVRPT Esprit")] Invrpt_35Esprit = 12,
    }
}
