namespace LoadResources
{
    /// <summary>A text translated, then formatted with its arguments ("... {0} ...".Translate(args)).</summary>
    public static class ExtTranslate
    {
        public static string Translate(this string format, params object[] args) => LoadPack.StringFormat(LoadPack.Translate(format), args);
    }
}
