using System.Globalization;

namespace TemplateObjet.API
{
    /// <summary>Checks on a text typed in a cell (extension calls).</summary>
    public static class StringNumberExtensions
    {
        /// <summary>
        /// True when the text is a number (sign, digits, decimals) in the program's culture or the
        /// invariant one: what a price or quantity cell accepts. (FormatString.IsNumeric: digits only.)
        /// </summary>
        public static bool IsNumeric(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            return decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out _)
                || decimal.TryParse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out _);
        }
    }
}
