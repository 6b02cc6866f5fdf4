namespace logger
{
    /// <summary>
    /// Short forms of the NF525 signatures printed on the documents.
    /// </summary>
    public static partial class Crypte
    {
        /// <summary>
        /// The control code of a signature printed on a receipt or invoice: its 3rd, 7th, 13th and
        /// 19th characters (the NF525 printing rule); "" for a signature too short or absent.
        /// </summary>
        public static string CodeCleDebit(string Signature)
        {
            if (string.IsNullOrEmpty(Signature) || Signature.Length < 19)
                return "";
            return new string(new[] { Signature[2], Signature[6], Signature[12], Signature[18] });
        }
    }
}
