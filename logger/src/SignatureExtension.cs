using System;
using System.Security.Cryptography;
using System.Text;

namespace logger.Chiffrement
{
    /// <summary>
    /// Signs a text (UTF-8) with a private key: RSA PKCS#1 v1.5 over SHA-256, or ECDSA SHA-256.
    /// </summary>
    public static partial class SignatureExtension
    {
        public static byte[] Signer(this AsymmetricAlgorithm key, string texte)
        {
            byte[] data = Encoding.UTF8.GetBytes(texte ?? "");
            if (key is RSA)
                return ((RSA)key).SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            if (key is ECDsa)
                return ((ECDsa)key).SignData(data, HashAlgorithmName.SHA256);
            throw new CryptographicException("Clé de signature non prise en charge : " + (key == null ? "aucune" : key.GetType().Name));
        }
    }
}
