using System.Text;

namespace TemplateObjet.API
{
    /// <summary>
    /// Codes closed by a check character computed with CRC-64 (ECMA-182 polynomial) over the
    /// code's ASCII bytes: the key is the CRC modulo 36 written as 0-9 or A-Z.
    /// </summary>
    public static partial class Crc64
    {
        const ulong Poly = 0x42F0E1EBA9EA3693UL;
        static readonly ulong[] _Table = BuildTable();

        static ulong[] BuildTable()
        {
            var t = new ulong[256];
            for (int i = 0; i < 256; i++)
            {
                ulong crc = (ulong)i << 56;
                for (int b = 0; b < 8; b++)
                    crc = (crc & 0x8000000000000000UL) != 0 ? (crc << 1) ^ Poly : crc << 1;
                t[i] = crc;
            }
            return t;
        }

        /// <summary>CRC-64/ECMA-182 of the bytes (initial value 0, no reflection).</summary>
        public static ulong Compute(byte[] data)
        {
            ulong crc = 0;
            foreach (byte b in data)
                crc = _Table[((crc >> 56) ^ b) & 0xFF] ^ (crc << 8);
            return crc;
        }

        /// <summary>The check character of the code (upper-cased before computing).</summary>
        public static string GetKey(string code)
        {
            ulong crc = Compute(Encoding.ASCII.GetBytes((code ?? "").ToUpperInvariant()));
            int k = (int)(crc % 36UL);
            return ((char)(k < 10 ? '0' + k : 'A' + k - 10)).ToString();
        }

        /// <summary>True when the last character of the code is the key of the others.</summary>
        public static bool CheckCode(string code)
        {
            if (string.IsNullOrEmpty(code) || code.Length < 2) return false;
            return string.Equals(GetKey(code.Substring(0, code.Length - 1)), code.Substring(code.Length - 1), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
