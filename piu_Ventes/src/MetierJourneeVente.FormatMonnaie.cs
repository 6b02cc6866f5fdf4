using System.Globalization;

namespace piu_Ventes
{
    public partial class MetierJourneeVente
    {
        /// <summary>The day is rung up in school mode (the till's mode of the context it was read in).</summary>
        public bool? ModeEcole => _Contexte?.ModeEcoleCaisse ?? false;

        /// <summary>Format of the amounts in a currency (the store's when none is given).</summary>
        public NumberFormatInfo GetNumberFormatInfo(long? No_Monnaies)
        {
            var n = GetNumberFormatInfo();
            if (No_Monnaies != null) n.CurrencySymbol = GetSymboleMonnaire(No_Monnaies).Trim();
            return n;
        }
    }
}
