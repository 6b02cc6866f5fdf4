namespace TemplateObjet.API
{
    public static partial class FormatString
    {
        /// <summary>
        /// A UID in its plain form: without spaces or the braces around it ("{AB-12}" gives "AB-12").
        /// </summary>
        public static string SimpleUID(string uid) => (uid ?? "").Trim().TrimStart('{').TrimEnd('}').Trim();
    }
}
