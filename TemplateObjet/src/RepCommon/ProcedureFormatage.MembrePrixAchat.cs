using System;
using System.Text;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>A member: "Dupont Jean" (name, first name).</summary>
        public static string PMembre(IParamsValues UserParams, IDonneeTransform Transform, object Nom, object Prenom)
        {
            string N = FormatString.StylePrenom(Convert.ToString(Nom)?.Trim() ?? "");
            string P = FormatString.StylePrenom(Convert.ToString(Prenom)?.Trim() ?? "");
            return (N + " " + P).Trim();
        }

        /// <summary>
        /// A purchase price written in the store's code, for labels that customers read: each
        /// digit d becomes the letter of rank d of the code word of the user parameter
        /// "ParamsCodePrixAchat" (ten letters, for 0 to 9). Without a code word of ten letters the
        /// price is written as it is.
        /// </summary>
        public static string PrixAchatCode(IParamsValues UserParams, IDonneeTransform Transform, string PrixAchat)
        {
            string mot = (UserParams?.GetString("ParamsCodePrixAchat") ?? "").Trim();
            if (mot.Length != 10) return PrixAchat ?? "";
            var sb = new StringBuilder();
            foreach (char c in PrixAchat ?? "")
                sb.Append(c >= '0' && c <= '9' ? mot[c - '0'] : c);
            return sb.ToString();
        }
    }
}
