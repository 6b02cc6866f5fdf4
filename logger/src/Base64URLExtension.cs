/*
 * Converts bytes to and from URL-safe base64; decoding puts back the two swapped characters and
 * the '=' padding that encoding dropped.
 */
using System;

namespace logger.Chiffrement
{
    /// <summary>
    /// Base64 for URLs (RFC 4648 §5): '+' and '/' become '-' and '_', no '=' padding.
    /// </summary>
    public static partial class Base64URLExtension
    {
        public static string ToBase64UrlString(this byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] FromBase64UrlString(this string text)
        {
            string s = text.Replace('-', '+').Replace('_', '/');
            // A length of 2 or 3 modulo 4 is missing two or one '=' characters, so 6 characters
            // get "==" and become 8.
            switch (s.Length % 4) { case 2: s += "=="; break; case 3: s += "="; break; }
            return Convert.FromBase64String(s);
        }
    }
}
