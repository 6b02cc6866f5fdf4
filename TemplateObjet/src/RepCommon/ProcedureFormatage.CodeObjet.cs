using System;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>A code held in a column (number or text; "" when null).</summary>
        public static string PCode(IParamsValues UserParams, IDonneeTransform Transform, object Code)
        {
            if (Code == null || Code is DBNull)
                return "";
            if (Code is string s)
                return PCode(UserParams, Transform, s);
            return PCode(UserParams, Transform, Convert.ToInt64(Code, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>A document code (code_ent) with the user's formatting.</summary>
        public static string PCode(IParamsValues UserParams, long code_ent)
        {
            return PCode(UserParams, null, code_ent);
        }

        /// <summary>A document code without user settings.</summary>
        public static string PCode(long Code)
        {
            return PCode(null, null, Code);
        }
    }
}
