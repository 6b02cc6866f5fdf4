using System.Globalization;
using System.Xml.Serialization;

namespace VReport
{
    /// <summary>
    /// Text of a report description (title, path) kept in its source language and translated when
    /// shown.
    /// </summary>
    public class LangString
    {
        [XmlText]
        public string Source = "";

        public LangString() { }
        public LangString(string Source) { this.Source = Source ?? ""; }

        /// <summary>The text in the language of the culture (the current one when null).</summary>
        public string Translate(CultureInfo Culture)
        {
            return Culture == null ? LoadResources.LoadPack.Translate(Source) : LoadResources.LoadPack.Translate(Culture, Source);
        }

        public override string ToString() => Translate(null);

        public static implicit operator LangString(string s) => s == null ? null : new LangString(s);
    }
}
