using System.Globalization;

namespace RepGestionBase
{
    /// <summary>NF525 numbering of the documents as they are printed.</summary>
    public static partial class Signature
    {
        /// <summary>Internal number of a document (a key or a counter) on ten digits.</summary>
        public static string FormatNF525DocumentNoInterne(long No)
        {
            return No.ToString("0000000000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ticket number of a sale (its no_ligvte) on twelve digits: the number printed under
        /// "Code de retour" and in the receipt's barcode, read back when the ticket is scanned.
        /// </summary>
        public static string FormatNF525DocumentTicket(long No_LigVte)
        {
            return No_LigVte.ToString("000000000000", CultureInfo.InvariantCulture);
        }
    }
}
