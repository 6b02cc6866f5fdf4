using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ImpressionDirect
{
    public partial class CodePos
    {
        private readonly StringBuilder _Texte = new StringBuilder();

        /// <summary>The text written since Open, without the printer's commands (a line per WriteLn).</summary>
        public string Texte => _Texte.ToString();

        static Dictionary<char, char> _PC858Inverse;

        /// <summary>
        /// The text of bytes ready for the printer (lines of a header buffer): the ESC/POS
        /// commands the drivers send are skipped, the code page's characters read back.
        /// </summary>
        public static string TexteDe(IList<byte> Octets)
        {
            if (_PC858Inverse == null)
                _PC858Inverse = _PC858.GroupBy(kv => kv.Value).ToDictionary(g => g.Key, g => g.First().Key);
            var sb = new StringBuilder();
            int i = 0;
            while (i < Octets.Count)
            {
                byte b = Octets[i];
                if (b == 0x1B && i + 1 < Octets.Count)
                {
                    char c = (char)Octets[i + 1];
                    if (c == '@' || c == '2') i += 2;
                    else if (c == 'c' || c == 'V') i += 4;
                    else if (c == 'p') i += 5;
                    else if (c == '*' && i + 4 < Octets.Count)
                        i += 5 + (Octets[i + 3] + 256 * Octets[i + 4]) * (Octets[i + 2] >= 32 ? 3 : 1);
                    else i += 3;
                    continue;
                }
                if (b == 0x1D && i + 1 < Octets.Count)
                {
                    char c = (char)Octets[i + 1];
                    if (c == 'V') i += 4;
                    else if (c == 'k' && i + 3 < Octets.Count) i += 4 + Octets[i + 3];
                    else if (c == '(' && i + 4 < Octets.Count) i += 5 + Octets[i + 3] + 256 * Octets[i + 4];
                    else i += 3;
                    continue;
                }
                if (b == 0x0A) sb.AppendLine();
                else if (b >= 0x20 && b < 0x80) sb.Append((char)b);
                else if (b >= 0x80) sb.Append(_PC858Inverse.TryGetValue((char)b, out char r) ? r : '?');
                i++;
            }
            return sb.ToString();
        }
    }
}
