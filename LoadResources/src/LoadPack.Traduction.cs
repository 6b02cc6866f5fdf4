namespace LoadResources
{
    public static partial class LoadPack
    {
        /// <summary>Translation of a format filled with its arguments (none: the text).</summary>
        public static string Translate(string Text, params object[] Args)
        {
            return Args == null || Args.Length == 0 ? Translate(Text) : StringFormat(Text, Args);
        }
    }
}
