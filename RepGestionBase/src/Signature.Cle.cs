using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace RepGestionBase
{
    /// <summary>
    /// NF525 signature of the sale documents (invoices, duplicates): the values written in
    /// the signed text, and the signing key.
    ///
    /// The key is the program's hidden key resource <c>Polaris.logs.key</c> (a PEM certificate with
    /// its private key, embedded in Polaris.exe by the maker). It is NOT in this repository and
    /// none is made: Cle is then null and every signature asked (InsSignerVente) is refused, so
    /// no invoice or duplicate is written unsigned.
    /// </summary>
    public static partial class Signature
    {
        /// <summary>Name of the hidden key resource.</summary>
        public const string NomRessourceCle = "Polaris.logs.key";

        static AsymmetricAlgorithm _Cle;
        static bool _CleCherchee;
        static readonly object _Verrou = new object();

        /// <summary>
        /// The signing key read from the resource of the program (null when the resource is
        /// absent, as in this repository).
        /// </summary>
        public static AsymmetricAlgorithm Cle
        {
            get
            {
                lock (_Verrou)
                {
                    if (!_CleCherchee)
                    {
                        _CleCherchee = true;
                        _Cle = LireCle(Assembly.GetEntryAssembly()) ?? LireCle(Assembly.GetExecutingAssembly());
                    }
                    return _Cle;
                }
            }
        }

        static AsymmetricAlgorithm LireCle(Assembly a)
        {
            if (a == null) return null;
            using (Stream s = a.GetManifestResourceStream(NomRessourceCle))
            {
                if (s == null) return null;
                using (var r = new StreamReader(s))
                    return logger.Chiffrement.PEMUtils.LoadPEMCertificate(r).PrivateKey;
            }
        }

        /// <summary>A tax rate as signed: hundredths, no separator (20 % gives "2000").</summary>
        public static string FormatNF525DocumentTaxe(decimal Taux)
        {
            return decimal.Round(Taux * 100m, 0, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture);
        }

        /// <summary>An amount as signed: cents, sign kept, no separator (-12.30 gives "-1230").</summary>
        public static string FormatNF525DocumentDecimal(decimal Montant)
        {
            return decimal.Round(Montant * 100m, 0, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture);
        }
    }
}
