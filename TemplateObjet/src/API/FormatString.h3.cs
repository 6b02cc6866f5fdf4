using System.Globalization;
using System.Text;

namespace TemplateObjet.API
{
    public static partial class FormatString
    {
        /// <summary>
        /// Writes a name as first names are written: the first letter of each word upper case,
        /// the others lower case ("jean-PIERRE dupont" gives "Jean-Pierre Dupont"). Words are
        /// separated by spaces, hyphens, apostrophes and brackets.
        /// </summary>
        public static string StylePrenom(string Texte)
        {
            if (string.IsNullOrEmpty(Texte))
                return Texte ?? "";
            StringBuilder Sb = new StringBuilder(Texte.Length);
            bool Debut = true;
            foreach (char c in Texte)
            {
                if (char.IsLetterOrDigit(c))
                {
                    Sb.Append(Debut ? char.ToUpper(c, CultureInfo.CurrentCulture) : char.ToLower(c, CultureInfo.CurrentCulture));
                    Debut = false;
                }
                else
                {
                    Sb.Append(c);
                    Debut = c == ' ' || c == '-' || c == '\'' || c == '(' || c == ')' || c == '[' || c == ']' || c == '.' || c == '/';
                }
            }
            return Sb.ToString();
        }
    }
}
