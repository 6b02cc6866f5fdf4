namespace logger
{
    public static partial class Crypte
    {
        /// <summary>
        /// Short key of an NF525 signature, printed on receipts and invoices: its characters
        /// 3, 7, 13 and 19 (those missing from a short signature are left out).
        /// </summary>
        public static string CodeCleDebit(string Signature)
        {
            if (string.IsNullOrEmpty(Signature)) return "";
            var sb = new System.Text.StringBuilder();
            foreach (int rang in new[] { 3, 7, 13, 19 })
                if (Signature.Length >= rang)
                    sb.Append(Signature[rang - 1]);
            return sb.ToString();
        }
    }
}
