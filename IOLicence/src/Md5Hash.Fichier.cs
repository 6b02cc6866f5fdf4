using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IOLicence
{
    public static partial class Md5Hash
    {
        /// <summary>MD5 of the content of a file.</summary>
        public static byte[] Hash(string FileName)
        {
            using (var md5 = MD5.Create())
            using (var f = File.OpenRead(FileName))
                return md5.ComputeHash(f);
        }

        /// <summary>A digest in hexadecimal, upper-case when Majuscules, else lower-case.</summary>
        public static string FormatHash(byte[] Hash, bool Majuscules)
        {
            var sb = new StringBuilder(Hash.Length * 2);
            foreach (byte b in Hash)
                sb.Append(b.ToString(Majuscules ? "X2" : "x2"));
            return sb.ToString();
        }
    }
}
