using System;
using System.IO;
using ralrifen_Systeme.IMail;
using TemplateObjet.ParamsControl;

namespace Mailer
{
    /// <summary>
    /// An e-mail with one file joined, sent through the program's mail server (UMessage).
    /// RedirectionMail, when active, sends every message to its address instead of the
    /// recipient (a test setting of the user: ParamsRedirectionMail).
    /// </summary>
    public partial class Mail
    {
        /// <summary>Every message goes to Adresse while Activation is on.</summary>
        public class Redirection
        {
            public bool Activation;
            public string Adresse = "";
        }

        public readonly Redirection RedirectionMail = new Redirection();

        public Mail(IParamsValues Params)
        {
            RedirectionMail.Adresse = (Params?.GetString("ParamsRedirectionMail") ?? "").Trim();
            RedirectionMail.Activation = RedirectionMail.Adresse != "";
        }

        /// <summary>
        /// Sends the HTML message with the content of the stream joined (named after what it
        /// holds: a PDF, a PNG or JPEG image, else a text). The stream is read from its start.
        /// </summary>
        public void SendAttach(string Destinataire, string Sujet, string CorpsHtml, Stream Fichier)
        {
            var message = new UMessage { Subject = Sujet ?? "", BigBody = CorpsHtml ?? "", BigBodyIsHTML = true };
            message.AddRecipient(RedirectionMail.Activation && RedirectionMail.Adresse != "" ? RedirectionMail.Adresse : Destinataire);
            if (Fichier != null)
            {
                byte[] donnees;
                if (Fichier.CanSeek) Fichier.Position = 0;
                using (var ms = new MemoryStream())
                {
                    Fichier.CopyTo(ms);
                    donnees = ms.ToArray();
                }
                string extension = Extension(donnees);
                message.AddAttachment(new UMessageAttachment { Nom = "ticket" + extension, Donnees = donnees, MimeType = TypeMime(extension) });
            }
            message.Send(null);
        }

        static string Extension(byte[] d)
        {
            if (d.Length >= 4 && d[0] == '%' && d[1] == 'P' && d[2] == 'D' && d[3] == 'F') return ".pdf";
            if (d.Length >= 4 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') return ".png";
            if (d.Length >= 2 && d[0] == 0xFF && d[1] == 0xD8) return ".jpg";
            return ".txt";
        }

        static string TypeMime(string Extension)
        {
            switch (Extension)
            {
                case ".pdf": return "application/pdf";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                default: return "text/plain";
            }
        }
    }
}
