using System;
using System.Globalization;
using TemplateObjet.API;

namespace RepGestionBase
{
    /// <summary>
    /// Numbers printed on the NF525 documents (tickets, follow-up slips): the ticket number is the
    /// sale line number on 12 digits followed by its EAN-13 key, so that the barcode printed on
    /// the ticket gives the sale back; internal numbers are shown on 10 digits.
    /// </summary>
    public static partial class Signature
    {
        /// <summary>The 13-digit ticket code of a sale line number.</summary>
        public static string FormatNF525DocumentTicket(long NoLigVte)
        {
            return Ean13.CalculEan(NoLigVte.ToString(CultureInfo.InvariantCulture).PadLeft(12, '0'));
        }

        /// <summary>
        /// The sale line number of a 13-digit ticket code; null when the code is not 13 digits or
        /// its key is wrong.
        /// </summary>
        public static long? FormatTicketNF525Document(string Code)
        {
            string c = (Code ?? "").Trim();
            if (c.Length != 13 || !Ean13.VerificationKey(c)) return null;
            return long.Parse(c.Substring(0, 12), CultureInfo.InvariantCulture);
        }

        /// <summary>An internal document number as printed (10 digits).</summary>
        public static string FormatNF525DocumentNoInterne(long No)
        {
            return No.ToString(CultureInfo.InvariantCulture).PadLeft(10, '0');
        }
    }
}
