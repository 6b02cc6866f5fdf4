using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TemplateObjet.API
{
    /// <summary>Text helpers: case of names, padding of ticket lines, checks of numbers and mails.</summary>
    public static partial class FormatString
    {
        /// <summary>
        /// A label in its display case: first letter upper case, the rest lower case
        /// ("DUPONT et fils" gives "Dupont et fils"); trimmed.
        /// </summary>
        public static string Style(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            string t = text.Trim();
            if (t.Length == 0) return "";
            return char.ToUpper(t[0], CultureInfo.CurrentCulture) + t.Substring(1).ToLower(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A first name in its display case: each word (after a space, hyphen, apostrophe,
        /// bracket, dot or slash) starts upper case, the rest lower case ("jean-PIERRE" gives
        /// "Jean-Pierre").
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

        /// <summary>The non-empty texts, trimmed and joined by a space ("A", "", "B" gives "A B").</summary>
        public static string SansChaineVide(params string[] texts)
        {
            if (texts == null) return "";
            return string.Join(" ", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));
        }

        /// <summary>The text centred on a line of the width (cut when longer).</summary>
        public static string Centre(string text, int width)
        {
            text = text ?? "";
            if (width <= 0) return "";
            if (text.Length >= width) return text.Substring(0, width);
            int left = (width - text.Length) / 2;
            return new string(' ', left) + text + new string(' ', width - text.Length - left);
        }

        /// <summary>The text right-aligned on the width (cut on the left when longer).</summary>
        public static string PadLeft(string text, int width)
        {
            text = text ?? "";
            if (width <= 0) return "";
            return text.Length > width ? text.Substring(text.Length - width) : text.PadLeft(width);
        }

        /// <summary>The text left-aligned on the width (cut when longer).</summary>
        public static string PadRight(string text, int width)
        {
            text = text ?? "";
            if (width <= 0) return "";
            return text.Length > width ? text.Substring(0, width) : text.PadRight(width);
        }

        /// <summary>Text made safe inside a SQL literal '...': quotes doubled (null gives "").</summary>
        public static string SqlEscape(string text) => (text ?? "").Replace("'", "''");

        /// <summary>The text without accents ("Été" gives "Ete").</summary>
        public static string RemoveDiacritics(string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? "";
            string d = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(d.Length);
            foreach (char c in d)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>True when the text is made of digits only (and is not empty).</summary>
        public static bool IsNumeric(string text) => !string.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');

        /// <summary>True when the text is a whole number (optional sign, digits).</summary>
        public static bool IsEntier(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            string t = (text[0] == '-' || text[0] == '+') ? text.Substring(1) : text;
            return IsNumeric(t);
        }

        /// <summary>True when the text is a whole number that fits in an int.</summary>
        public static bool IsInt(string text) => int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _);

        /// <summary>True when the text is a whole number that fits in a long.</summary>
        public static bool IsInt64(string text) => long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _);

        static readonly Regex _Mail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>True when the text has the form of a mail address (name@domain.tld).</summary>
        public static bool IsMail(this string text) => !string.IsNullOrWhiteSpace(text) && _Mail.IsMatch(text.Trim());
    }
}
