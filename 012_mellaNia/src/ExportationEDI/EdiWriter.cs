using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace mellaNia.ExportationEDI
{
    /// <summary>
    /// The segments of an EDIFACT interchange (syntax UNOC: separators + : ' and release ?).
    /// </summary>
    public class EdiWriter
    {
        readonly List<string> _Segments = new List<string>();

        public int Count => _Segments.Count;

        /// <summary>A value with the separators released by '?'.</summary>
        public static string Echappe(string v)
        {
            var sb = new StringBuilder();
            foreach (char c in v ?? "")
            {
                if (c == '?' || c == '+' || c == ':' || c == '\'') sb.Append('?');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>A segment of one composite element (its component values).</summary>
        public void Segment(string Tag, string[] Composants)
        {
            Segment(Tag, new object[] { Composants });
        }

        /// <summary>A segment: each element is a value or an array of component values.</summary>
        public void Segment(string Tag, params object[] Elements)
        {
            var sb = new StringBuilder(Tag);
            foreach (object e in Elements)
            {
                sb.Append('+');
                if (e is string[] composants) sb.Append(string.Join(":", composants.Select(Echappe)).TrimEnd(':'));
                else sb.Append(Echappe(Convert.ToString(e, CultureInfo.InvariantCulture)));
            }
            _Segments.Add(sb.ToString().TrimEnd('+'));
        }

        public string Texte(bool RetourAlaLigne)
        {
            return "UNA:+.? '" + (RetourAlaLigne ? "\r\n" : "") + string.Join(RetourAlaLigne ? "'\r\n" : "'", _Segments) + "'" + (RetourAlaLigne ? "\r\n" : "");
        }
    }
}
