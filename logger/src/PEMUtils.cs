/*
 * Turns a PEM text into an X509Certificate2 that carries an RSA private key, and joins values into
 * the exact text to sign. LoadPEMCertificate finds the certificate block with ReadBlock, then
 * looks for a PKCS#1 key. If there is none, it unwraps a PKCS#8 key through Pkcs8ToPkcs1.
 * ReadRsaPrivateKey walks the PKCS#1 DER with ReadTlv, and Unsigned and Pad give each integer the
 * length RSAParameters expects. The helpers share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace logger.Chiffrement
{
    /// <summary>
    /// PEM helpers of the log-signing code (NF525): reads a PEM text holding a certificate and its
    /// RSA private key, and builds the string that is signed.
    /// </summary>
    public static partial class PEMUtils
    {
        /// <summary>
        /// Reads every PEM block of the text. The CERTIFICATE block gives the certificate; an
        /// "RSA PRIVATE KEY" (PKCS#1) or "PRIVATE KEY" (PKCS#8) block is attached as its private key.
        /// </summary>
        public static X509Certificate2 LoadPEMCertificate(TextReader reader)
        {
            string text = reader.ReadToEnd();
            byte[] cert = ReadBlock(text, "CERTIFICATE");
            if (cert == null)
                throw new CryptographicException("PEM : aucun certificat");
            X509Certificate2 result = new X509Certificate2(cert);
            // The PKCS#1 label is tried first, and a PKCS#8 block is unwrapped only when it is
            // absent; with neither, the certificate is returned without a private key.
            byte[] pkcs1 = ReadBlock(text, "RSA PRIVATE KEY");
            if (pkcs1 == null)
            {
                byte[] pkcs8 = ReadBlock(text, "PRIVATE KEY");
                if (pkcs8 != null)
                    pkcs1 = Pkcs8ToPkcs1(pkcs8);
            }
            if (pkcs1 != null)
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(ReadRsaPrivateKey(pkcs1));
                result.PrivateKey = rsa;
            }
            return result;
        }

        /// <summary>
        /// The values joined by the separator, in the given order: the exact text that is signed.
        /// </summary>
        public static string CalculChaineASigner(char separateur, params string[] valeurs)
        {
            // A null array gives ""; ';' with "a", "b", "c" gives "a;b;c".
            return string.Join(separateur.ToString(), valeurs ?? new string[0]);
        }

        private static byte[] ReadBlock(string text, string label)
        {
            string begin = "-----BEGIN " + label + "-----", end = "-----END " + label + "-----";
            // The search is ordinal, and the end marker is looked for only after the begin marker;
            // a missing marker of either kind gives null, not an exception.
            int b = text.IndexOf(begin, StringComparison.Ordinal);
            if (b < 0) return null;
            b += begin.Length;
            int e = text.IndexOf(end, b, StringComparison.Ordinal);
            if (e < 0) return null;
            // Line breaks inside the block are removed before the base64 body is decoded.
            return Convert.FromBase64String(text.Substring(b, e - b).Replace("\r", "").Replace("\n", "").Trim());
        }

        // DER reading: tag, length, then the content.
        private static byte[] ReadTlv(byte[] der, ref int pos, byte expectedTag)
        {
            // The tag must match exactly, so the caller has to read the fields in the fixed order
            // of the structure.
            if (der[pos] != expectedTag)
                throw new CryptographicException("PEM : structure DER inattendue");
            pos++;
            int len = der[pos++];
            // A long-form length such as 0x82 0x01 0x0A gives n = 2 and len = 0x010A = 266; a
            // short-form byte such as 0x40 is itself the length, 64.
            if ((len & 0x80) != 0)
            {
                int n = len & 0x7F;
                len = 0;
                for (int i = 0; i < n; i++) len = (len << 8) | der[pos++];
            }
            byte[] value = new byte[len];
            Array.Copy(der, pos, value, 0, len);
            pos += len;
            return value;
        }

        private static byte[] Unsigned(byte[] v)
        {
            // A DER integer starts with 0x00 when its top bit is set; those zeros are stripped,
            // but one byte is always kept, so a zero value stays one byte long.
            int i = 0;
            while (i < v.Length - 1 && v[i] == 0) i++;
            byte[] r = new byte[v.Length - i];
            Array.Copy(v, i, r, 0, r.Length);
            return r;
        }

        private static byte[] Pad(byte[] v, int size)
        {
            v = Unsigned(v);
            // The value is left-padded with zeros to the fixed length RSAParameters needs; a value
            // already that long or longer is returned as it is.
            if (v.Length >= size) return v;
            byte[] r = new byte[size];
            Array.Copy(v, 0, r, size - v.Length, v.Length);
            return r;
        }

        private static RSAParameters ReadRsaPrivateKey(byte[] pkcs1)
        {
            int pos = 0;
            // The content of the outer SEQUENCE is a new array, so pos restarts at 0 to read its
            // fields.
            byte[] seq = ReadTlv(pkcs1, ref pos, 0x30);
            pos = 0;
            ReadTlv(seq, ref pos, 0x02); // version
            byte[] n = Unsigned(ReadTlv(seq, ref pos, 0x02));
            byte[] e = Unsigned(ReadTlv(seq, ref pos, 0x02));
            byte[] d = ReadTlv(seq, ref pos, 0x02);
            byte[] p = ReadTlv(seq, ref pos, 0x02);
            byte[] q = ReadTlv(seq, ref pos, 0x02);
            byte[] dp = ReadTlv(seq, ref pos, 0x02);
            byte[] dq = ReadTlv(seq, ref pos, 0x02);
            byte[] iq = ReadTlv(seq, ref pos, 0x02);
            // For a 2048-bit key the modulus is 257 DER bytes, or 256 after Unsigned, so half =
            // 128: D is padded to 256 bytes and the five CRT values to 128.
            int half = (n.Length + 1) / 2;
            return new RSAParameters
            {
                Modulus = n, Exponent = e, D = Pad(d, n.Length),
                P = Pad(p, half), Q = Pad(q, half), DP = Pad(dp, half), DQ = Pad(dq, half), InverseQ = Pad(iq, half)
            };
        }

        private static byte[] Pkcs8ToPkcs1(byte[] pkcs8)
        {
            int pos = 0;
            // PrivateKeyInfo holds a version, an algorithm identifier, then an OCTET STRING; the
            // content of that string is the PKCS#1 RSAPrivateKey returned here.
            byte[] seq = ReadTlv(pkcs8, ref pos, 0x30);
            pos = 0;
            ReadTlv(seq, ref pos, 0x02); // version
            ReadTlv(seq, ref pos, 0x30); // algorithm
            return ReadTlv(seq, ref pos, 0x04);
        }
    }
}
