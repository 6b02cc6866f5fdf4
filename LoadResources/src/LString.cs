namespace LoadResources
{
    /// <summary>
    /// A text to be translated when it is shown: it keeps the source (French) text and gives the
    /// translation of the current language through <see cref="LoadPack.Translate"/>.
    /// </summary>
    public partial class LString
    {
        public readonly string Source;

        protected LString(string source)
        {
            Source = source ?? "";
        }

        public static LString From(string source) => new LString(source);

        /// <summary>The translated text</summary>
        public string Text => LoadPack.Translate(Source);

        public override string ToString() => Text;

        public static implicit operator string(LString s) => s?.Text;
        public static implicit operator LString(string s) => s == null ? null : new LString(s);
    }
}
