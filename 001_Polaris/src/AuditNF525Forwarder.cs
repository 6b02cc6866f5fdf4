/*
 * Sends NF525 audit entries to the server through the parent RepStream's WebAPI and downloads
 * audit extracts the same way. Each entry is signed with a private key that is read once from an
 * embedded resource and shared by all instances. Close detaches the parent, after which both calls
 * throw a "not connected" exception.
 */
using logger;
using logger.Chiffrement;
using RepClient;
using RepGestionBase;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using TemplateObjet;

namespace Polaris
{
    // NF525-5
    public class AuditNF525Forwarder : IGestionnaireAuditNF525
    {
        /// <summary>
        /// Static and loaded by the first constructor that finds it null; later instances reuse it.
        /// </summary>
        private static AsymmetricAlgorithm _PrvKey = null;
        private RepStream _ReplicateurParent = null;

        public AuditNF525Forwarder(RepStream replicateurParent)
        {
            _ReplicateurParent = replicateurParent;

            if (_PrvKey == null)
            {
                try
                {
                    using (System.IO.StreamReader stream = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Polaris.logs.key")))
                    {
                        _PrvKey = PEMUtils.LoadPEMCertificate(stream).PrivateKey;
                    }
                }
                catch
                {
                    // Any loading failure is reported as this one exception with a fixed message.
                    throw new Exception("Impossible de charger la clé de chiffrement de transmission des journaux");
                }
            }
        }

        public void Close()
        {
            // Only clears the reference; nothing is disposed.
            _ReplicateurParent = null;
        }

        public void EnregistrementPiste(OperationAuditNF525 operation, string descriptif, string utilisateur, string terminal, string informations, string notes)
        {
            try
            {
                // The field is read once, so the null check and the later use see the same
                // reference.
                RepStream replicateurParent = _ReplicateurParent;
                if (replicateurParent == null)
                {
                    throw new Exception("vous n'êtes pas connecté");
                }
                System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
                nvc.Add("operation", Convert.ToString((int)operation));
                // Null values become empty strings, so the signed text and the sent values match.
                nvc.Add("descriptif", descriptif == null ? "" : descriptif);
                nvc.Add("informations", informations == null ? "" : informations);
                nvc.Add("notes", notes == null ? "" : notes);

                // Signs the four values joined by ',' in the order operation, descriptif,
                // informations, notes, and encodes the signature as base64url.
                nvc.Add("signature", Base64URLExtension.ToBase64UrlString(_PrvKey.Signer(PEMUtils.CalculChaineASigner(',', nvc["operation"], nvc["descriptif"], nvc["informations"], nvc["notes"]))));

                // NF525 - nécéssaire de passer par un socket web
                replicateurParent.WebAPI.Get(new ProgressTraitment(), "Logs.AuditNF525", WebAPI.ToArgs(nvc)).Dispose();
            }
            catch (Exception e)
            {
                // Wraps any failure, keeping only the original message.
                throw new Exception("impossible de journaliser l'opération NF525 : " + e.Message);
            }
        }

        public void Extraction(AuditNF525ExtractEventHandler onExtract, int NUR = -1, DateTime? date_debut = null, DateTime? date_fin = null)
        {
            RepStream replicateurParent = _ReplicateurParent;
            if (replicateurParent == null)
            {
                throw new Exception("vous n'êtes pas connecté");
            }

            System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
            // The default NUR of -1 is sent as "-1"; each date is sent only when given, in 24-hour
            // format with no time zone.
            nvc.Add("NUR", Convert.ToString(NUR));
            if (date_debut.HasValue)
                nvc.Add("date_debut", date_debut.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            if (date_fin.HasValue)
                nvc.Add("date_fin", date_fin.Value.ToString("yyyy-MM-dd HH:mm:ss"));

            // The response and its stream are disposed as soon as onExtract returns, so the
            // callback must read the stream before returning.
            using (HttpWebResponse response = replicateurParent.WebAPI.Get(new ProgressTraitment(), "Logs.DownloadAuditNF525", WebAPI.ToArgs(nvc)))
            using (Stream stream = response.GetResponseStream())
            {
                onExtract(stream);
            }
        }
    }
}
