using System;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// A code (debit number, voucher number...) as written in lists and texts: its digits, no
        /// separator.
        /// </summary>
        public static string PCode(IParamsValues UserParams, IDonneeTransform Transform, long Code)
        {
            return Code.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A code read as text: trimmed.</summary>
        public static string PCode(IParamsValues UserParams, IDonneeTransform Transform, string Code)
        {
            return (Code ?? "").Trim();
        }
    }
}
