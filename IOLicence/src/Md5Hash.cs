/*
 * Hexadecimal MD5 digest of a byte array.
 */
using System.Security.Cryptography;
using System.Text;

namespace IOLicence
{
    /// <summary>MD5 digests.</summary>
    public static partial class Md5Hash
    {
        /// <summary>MD5 of the bytes in lower-case hexadecimal (32 characters).</summary>
        public static string HexaHash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                // A null array hashes as zero bytes instead of throwing.
                byte[] h = md5.ComputeHash(data ?? new byte[0]);
                // MD5 gives 16 bytes, each written as two hex digits: 32 characters.
                var sb = new StringBuilder(32);
                foreach (byte b in h)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
