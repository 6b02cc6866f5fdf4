using System;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>(s2mvt) A code read as an unsigned number: its digits.</summary>
        public static string PCode(IParamsValues UserParams, IDonneeTransform Transform, ulong Code)
        {
            return Code.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>(s2mvt) A store known by its name only: the name as PMagasin writes it.</summary>
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform Transform, object Nom)
        {
            return FormatString.StylePrenom(Convert.ToString(Nom)?.Trim() ?? "");
        }

        /// <summary>
        /// (s2mvt) The reference of a document for the partners: its number, digits only.
        /// </summary>
        public static string RetourCode(long No)
        {
            return No.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
