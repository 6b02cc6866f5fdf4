using System.Globalization;

namespace LoadResources
{
    public static partial class LoadPack
    {
        /// <summary>
        /// Text in the given culture. The texts are written in French in the code and no other
        /// language pack is shipped, so the text is the translation for every culture.
        /// </summary>
        public static string Translate(CultureInfo Culture, string Text)
        {
            return Translate(Text);
        }
    }
}
