using System.Globalization;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// Ticket number of a sale (its no_ligvte) on twelve digits, as the receipt prints it
        /// (RepGestionBase.Signature.FormatNF525DocumentTicket): the number the logs show for a sale.
        /// </summary>
        public static string PFormatNF525DocumentTicket(IParamsValues UserParams, IDonneeTransform Transform, long No_LigVte)
        {
            return No_LigVte.ToString("000000000000", CultureInfo.InvariantCulture);
        }
    }
}
