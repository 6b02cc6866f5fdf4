namespace LoadResources
{
    /// <summary>LoadPack.StringFormat called on the format itself ("{0} ...".StringFormat(args)).</summary>
    public static class ExtLoadPack
    {
        public static string StringFormat(this string format, params object[] args) => LoadPack.StringFormat(format, args);
    }
}
