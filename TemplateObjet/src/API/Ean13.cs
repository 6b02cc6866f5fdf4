using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace TemplateObjet.API
{
    /// <summary>
    /// EAN/GTIN barcodes: check digit (modulo 10, weights 3 and 1 from the right), and the
    /// SGTIN-96 EPC of RFID tags (GS1 EPC Tag Data Standard).
    /// </summary>
    public static partial class Ean13
    {
        /// <summary>True when the code is made of digits only (and is not empty).</summary>
        public static bool Numeric(string code) => !string.IsNullOrEmpty(code) && code.All(c => c >= '0' && c <= '9');

        /// <summary>
        /// Check digit of the digits given (without their key): "400638133393" gives 1.
        /// </summary>
        public static int CalCulKey(string code)
        {
            if (!Numeric(code)) throw new FormatException("Code non numérique : " + code);
            int sum = 0;
            bool three = true;
            for (int i = code.Length - 1; i >= 0; i--)
            {
                int d = code[i] - '0';
                sum += three ? d * 3 : d;
                three = !three;
            }
            return (10 - sum % 10) % 10;
        }

        /// <summary>True when the last digit of the code is the key of the others.</summary>
        public static bool VerificationKey(string code)
        {
            if (!Numeric(code) || code.Length < 2) return false;
            return CalCulKey(code.Substring(0, code.Length - 1)) == code[code.Length - 1] - '0';
        }

        /// <summary>The code followed by its key ("400638133393" gives "4006381333931").</summary>
        public static string CalculEan(string code) => code + CalCulKey(code).ToString(CultureInfo.InvariantCulture);

        // SGTIN-96 partitions: company prefix bits/digits, item reference bits/digits.
        static readonly int[,] _Partitions = { { 40, 12, 4, 1 }, { 37, 11, 7, 2 }, { 34, 10, 10, 3 }, { 30, 9, 14, 4 }, { 27, 8, 17, 5 }, { 24, 7, 20, 6 }, { 20, 6, 24, 7 } };

        /// <summary>
        /// The GTIN-14 of an SGTIN-96 EPC written in hexadecimal (24 digits, header 0x30); null
        /// when the EPC is not an SGTIN-96.
        /// </summary>
        public static string GetEPCtoGTIN(string epcHex)
        {
            if (epcHex == null) return null;
            string h = epcHex.Trim();
            if (h.Length != 24 || !h.All(Uri.IsHexDigit)) return null;
            BigInteger v = BigInteger.Parse("0" + h, NumberStyles.HexNumber);
            int header = (int)(v >> 88);
            if (header != 0x30) return null;
            int partition = (int)((v >> 82) & 7);
            if (partition > 6) return null;
            int cpBits = _Partitions[partition, 0], cpDigits = _Partitions[partition, 1];
            int irBits = _Partitions[partition, 2], irDigits = _Partitions[partition, 3];
            BigInteger company = (v >> (38 + irBits)) & ((BigInteger.One << cpBits) - 1);
            BigInteger item = (v >> 38) & ((BigInteger.One << irBits) - 1);
            string cp = company.ToString(CultureInfo.InvariantCulture).PadLeft(cpDigits, '0');
            string ir = item.ToString(CultureInfo.InvariantCulture).PadLeft(irDigits, '0');
            // The indicator digit leads the item reference; the GTIN is indicator + prefix + rest.
            string body = ir.Substring(0, 1) + cp + ir.Substring(1);
            return CalculEan(body);
        }

        /// <summary>
        /// The SGTIN-96 EPC (12 bytes) of a GTIN (8 to 14 digits, with its key) and a serial
        /// number, with filter 1 (point of sale item) and a 7-digit company prefix.
        /// </summary>
        public static byte[] GenerateEPCRFIDCode(string gtin, string serial)
        {
            if (!Numeric(gtin) || gtin.Length > 14) throw new FormatException("GTIN invalide : " + gtin);
            string g = gtin.PadLeft(14, '0');
            const int partition = 5;
            int cpDigits = _Partitions[partition, 1], irBits = _Partitions[partition, 2], cpBits = _Partitions[partition, 0];
            string cp = g.Substring(1, cpDigits);
            string ir = g.Substring(0, 1) + g.Substring(1 + cpDigits, 12 - cpDigits);
            BigInteger s = BigInteger.Parse(serial, CultureInfo.InvariantCulture);
            if (s < 0 || s >= (BigInteger.One << 38)) throw new ArgumentOutOfRangeException(nameof(serial));
            BigInteger v = new BigInteger(0x30);
            v = (v << 3) | 1;
            v = (v << 3) | partition;
            v = (v << cpBits) | BigInteger.Parse(cp, CultureInfo.InvariantCulture);
            v = (v << irBits) | BigInteger.Parse(ir, CultureInfo.InvariantCulture);
            v = (v << 38) | s;
            // The 96 bits as 12 bytes, most significant first (the order the tag is written in).
            byte[] le = v.ToByteArray();
            byte[] res = new byte[12];
            for (int i = 0; i < 12 && i < le.Length; i++)
                res[11 - i] = le[i];
            return res;
        }
    }
}
