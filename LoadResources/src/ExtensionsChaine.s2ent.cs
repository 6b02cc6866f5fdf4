namespace LoadResources
{
    /// <summary>
    /// Text formatting written on the format string itself ("... {0}".StringFormat(a)), as
    /// LoadPack.StringFormat.
    /// </summary>
    public static class ExtensionsChaine
    {
        public static string StringFormat(this string format, params object[] args) => LoadPack.StringFormat(format, args);
    }
}
