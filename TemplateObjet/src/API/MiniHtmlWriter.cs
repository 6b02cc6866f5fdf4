using System.Collections.Generic;
using System.Net;
using System.Text;

namespace TemplateObjet.API
{
    /// <summary>
    /// A small HTML page written piece by piece: Body holds the pieces (one entry per tag or
    /// text added, so a caller can rewrite a tag it added), CSS the style rules, Titre the title.
    /// Ids and classes are written in lower case (the style rules name them so).
    /// </summary>
    public partial class MiniHtmlWriter
    {
        public List<string> Body { get; } = new List<string>();
        public List<string> CSS { get; } = new List<string>();
        public string Titre { get; set; } = "";

        static string Attr(string Nom, string Valeur) => string.IsNullOrEmpty(Valeur) ? "" : " " + Nom + "=\"" + WebUtility.HtmlEncode(Valeur.ToLowerInvariant()) + "\"";
        static string Span(int ColSpan) => ColSpan > 1 ? " colspan=\"" + ColSpan + "\"" : "";

        public void Table() => Body.Add("<table>");
        public void TableFin() => Body.Add("</table>");
        public void Tr() => Body.Add("<tr>");
        public void TrFin() => Body.Add("</tr>");

        /// <summary>A header cell with an id.</summary>
        public void Th(string Id = null, int ColSpan = 1) => Body.Add("<th" + Attr("id", Id) + Span(ColSpan) + ">");
        /// <summary>A header cell with a class.</summary>
        public void ThClass(string Classe, int ColSpan = 1) => Body.Add("<th" + Attr("class", Classe) + Span(ColSpan) + ">");
        public void ThFin() => Body.Add("</th>");

        /// <summary>A cell with an id.</summary>
        public void Td(string Id = null, int ColSpan = 1) => Body.Add("<td" + Attr("id", Id) + Span(ColSpan) + ">");
        /// <summary>A cell with a class.</summary>
        public void TdClass(string Classe, int ColSpan = 1) => Body.Add("<td" + Attr("class", Classe) + Span(ColSpan) + ">");
        public void TdFin() => Body.Add("</td>");

        /// <summary>Adds HTML as it is (the caller encodes text).</summary>
        public void AddBody(string Html) => Body.Add(Html ?? "");
        /// <summary>Adds HTML followed by a line break.</summary>
        public void AddBodyLn(string Html) => Body.Add((Html ?? "") + "<br>");

        /// <summary>The pieces of the body written so far (a copy).</summary>
        public List<string> GenerationBody() => new List<string>(Body);

        /// <summary>The whole page: title, style rules, body.</summary>
        public string GenerationHtml()
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\">");
            if (!string.IsNullOrEmpty(Titre)) sb.Append("<title>").Append(WebUtility.HtmlEncode(Titre)).Append("</title>");
            if (CSS.Count > 0) sb.Append("<style>").Append(string.Join("\n", CSS)).Append("</style>");
            sb.Append("</head><body>");
            foreach (string b in Body) sb.Append(b);
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
