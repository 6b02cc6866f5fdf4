using System;
using System.Globalization;
using TemplateObjet.API;

namespace RepGestionBase
{
    public static partial class Signature
    {
        /// <summary>
        /// The sale line number of a ticket code as scanned: the 12-digit ticket number
        /// (FormatNF525DocumentTicket) printed as an EAN-13 barcode, read back with its check key
        /// (13 digits). Null when the code is not 13 digits or its key is wrong.
        /// </summary>
        public static long? FormatTicketNF525Document(string Code)
        {
            string c = (Code ?? "").Trim();
            if (c.Length != 13 || !Ean13.VerificationKey(c)) return null;
            return long.Parse(c.Substring(0, 12), CultureInfo.InvariantCulture);
        }
    }
}
