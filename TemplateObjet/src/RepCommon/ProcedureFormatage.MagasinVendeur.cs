using System;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    // Declared in the TemplateObjet assembly (namespace RepCommon): the formatting procedures read
    // the user's parameters (TemplateObjet.ParamsControl), above the RepCommon assembly.
    /// <summary>
    /// How the program writes a store, a seller... in lists and texts.
    /// </summary>
    public static partial class ProcedureFormatage
    {
        /// <summary>
        /// A store: "007 - Paris Rivoli (Paris)" (code on three digits, name, town when known).
        /// </summary>
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform Transform, int Code, object Nom, object Ville, object Societe)
        {
            string Texte = Code.ToString("000") + " - " + FormatString.StylePrenom(Convert.ToString(Nom)?.Trim());
            string V = Convert.ToString(Ville)?.Trim() ?? "";
            if (V != "")
                Texte += " (" + FormatString.StylePrenom(V) + ")";
            return Texte;
        }

        /// <summary>
        /// A seller: "12 - Jean Dupont" (code, first name, name).
        /// </summary>
        public static string PVendeur(IParamsValues UserParams, IDonneeTransform Transform, int Code, object Nom, object Prenom)
        {
            string P = FormatString.StylePrenom(Convert.ToString(Prenom)?.Trim() ?? "");
            string N = FormatString.StylePrenom(Convert.ToString(Nom)?.Trim() ?? "");
            return (Code.ToString() + " - " + (P + " " + N).Trim()).Trim();
        }
    }
}
