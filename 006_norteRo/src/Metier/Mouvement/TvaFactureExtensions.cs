using RepMetier;

namespace norteRo.Metier.Mouvement
{
    /// <summary>Reading of a VAT row of an invoice (table tvafacture).</summary>
    internal static class TvaFactureExtensions
    {
        /// <summary>
        /// The tax number of the VAT row: its VAT code (code_tva) when that code is a number, null
        /// otherwise (rows without a tax).
        /// </summary>
        public static long? GetTvaNoTaxeande(this TClassTable TvaFacture)
        {
            return long.TryParse(System.Convert.ToString(TvaFacture["code_tva"])?.Trim(), out long no) ? no : (long?)null;
        }
    }
}
