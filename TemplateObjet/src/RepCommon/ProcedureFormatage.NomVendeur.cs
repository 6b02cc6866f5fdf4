using System;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// The name of a seller read as (code, name, first name), as the till shows its
        /// cashier: "Jean Dupont"; the code when the seller has no name.
        /// </summary>
        public static string NomVendeur(IParamsValues UserParams, IDonneeTransform IDonneeTransform, object[] Reader)
        {
            string code = Reader != null && Reader.Length > 0 ? Convert.ToString(Reader[0])?.Trim() ?? "" : "";
            string nom = Reader != null && Reader.Length > 1 ? Convert.ToString(Reader[1])?.Trim() ?? "" : "";
            string prenom = Reader != null && Reader.Length > 2 ? Convert.ToString(Reader[2])?.Trim() ?? "" : "";
            string s = (prenom + " " + nom).Trim();
            return s == "" ? code : s;
        }
    }
}
