using System.Text;

namespace TemplateObjet.API
{
    public static partial class FormatString
    {
        /// <summary>
        /// A barcode's digits as people read them: groups of four separated by a space
        /// ("000000016384" gives "0000 0001 6384").
        /// </summary>
        public static string FormatageCodeBarre(string Code)
        {
            Code = (Code ?? "").Trim();
            var sb = new StringBuilder();
            for (int i = 0; i < Code.Length; i++)
            {
                if (i > 0 && i % 4 == 0) sb.Append(' ');
                sb.Append(Code[i]);
            }
            return sb.ToString();
        }
    }
}
