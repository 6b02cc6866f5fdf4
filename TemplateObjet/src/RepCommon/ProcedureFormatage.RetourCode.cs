using System;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static partial class ProcedureFormatage
    {
        /// <summary>A code read as an unsigned number: its digits.</summary>
        public static string PCode(IParamsValues UserParams, IDonneeTransform Transform, ulong Code)
        {
            return Code.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A store known by its name only: the name as PMagasin writes it.</summary>
        public static string PMagasin(IParamsValues UserParams, IDonneeTransform Transform, object Nom)
        {
            return FormatString.StylePrenom(Convert.ToString(Nom)?.Trim() ?? "");
        }

        /// <summary>
        /// The reference of a document for the partners: the site part of its key (low 14
        /// bits), its number (key &gt;&gt; 14) on 8 digits, and a check digit (mod 10 of the
        /// digits weighted 3/1 from the right, as EAN). MetierMvt.WebConnectTransfert
        /// .RefTransfertToNoMvtMagasin reads it back.
        /// </summary>
        public static string RetourCode(long No)
        {
            string s = (No & 16383).ToString(System.Globalization.CultureInfo.InvariantCulture) + (No >> 14).ToString("00000000", System.Globalization.CultureInfo.InvariantCulture);
            int somme = 0;
            for (int i = 0; i < s.Length; i++)
                somme += (s[s.Length - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
            return s + ((10 - somme % 10) % 10).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
