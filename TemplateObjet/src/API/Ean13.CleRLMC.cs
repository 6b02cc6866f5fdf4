using System;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace TemplateObjet.API
{
    public static partial class Ean13
    {
        /// <summary>
        /// RLMC key of a numeric code (as on French cheque lines): 97 minus the code modulo 97
        /// (two digits, 1 to 97). The non-digit characters are ignored.
        /// </summary>
        public static int CleRLMC(string code)
        {
            string digits = new string((code ?? "").Where(c => c >= '0' && c <= '9').ToArray());
            if (digits == "") throw new FormatException("Code non numérique : " + code);
            BigInteger n = BigInteger.Parse(digits, CultureInfo.InvariantCulture);
            return 97 - (int)(n % 97);
        }
    }
}
