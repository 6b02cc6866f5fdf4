using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using NetworkLayer.Utilitaires;
using RepGestionBase;
using ralrifen_Systeme.Utilitaire;

namespace ralrifen_Systeme.IMail
{
    /// <summary>
    /// An e-mail of the program: recipients (addresses, or names of profiles reached at their
    /// address profil.mail), subject, body (BigBody, HTML unless BigBodyIsHTML is off; SmallBody
    /// the short text used when there is no body), attachments. Sent through the mail server of
    /// FTP_URL when it names one (smtp://user:password@host:port), else the program's
    /// (smtp.host / smtp.port / smtp.from).
    /// </summary>
    public partial class UMessage
    {
        public Encoding Encoding = Encoding.UTF8;

        public bool BigBodyIsHTML = true;

        public VNWURL FTP_URL;

        public string Subject = "";

        public string BigBody = "";

        public string SmallBody = "";

        readonly List<string> _Recipients = new List<string>();

        readonly List<UMessageAttachment> _Attachments = new List<UMessageAttachment>();

        public IList<string> Recipients => _Recipients.AsReadOnly();

        public IList<UMessageAttachment> Attachments => _Attachments.AsReadOnly();

        public void AddRecipient(string Recipient)
        {
            if (!string.IsNullOrWhiteSpace(Recipient) && !_Recipients.Contains(Recipient.Trim()))
                _Recipients.Add(Recipient.Trim());
        }

        public void AddRecipients(string[] Recipients)
        {
            foreach (string r in Recipients ?? new string[0]) AddRecipient(r);
        }

        public void AddAttachment(UMessageAttachment Attachment)
        {
            if (Attachment != null) _Attachments.Add(Attachment);
        }

        /// <summary>Joins the attachment, its name given this extension when it has none.</summary>
        public void AddAttachment(UMessageAttachment Attachment, string Extension)
        {
            if (Attachment == null) return;
            if (!string.IsNullOrEmpty(Extension) && Path.GetExtension(Attachment.Nom) == "")
                Attachment.Nom += Extension.StartsWith(".") ? Extension : "." + Extension;
            _Attachments.Add(Attachment);
        }

        /// <summary>The recipients' addresses: an address as given, a profile name by its profil.mail.</summary>
        public List<string> Adresses(ContexteMetier ctx)
        {
            var res = new List<string>();
            foreach (string r in _Recipients)
            {
                if (r.Contains("@")) res.Add(r);
                else
                    res.AddRange(ctx.SqlList<string>("SELECT mail FROM profil WHERE lower(nom) = lower({0}) AND COALESCE(mail, '') <> ''", r));
            }
            return res.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Sends the message (Expediteur: the sender's name shown, the program's address).</summary>
        public void Send(ContexteMetier ctx, string Expediteur = null)
        {
            SendNow(ctx, Expediteur);
        }

        /// <summary>Sends the message at once; throws when it has no recipient with an address or when the server refuses it.</summary>
        public void SendNow(ContexteMetier ctx, string Expediteur)
        {
            List<string> to = Adresses(ctx);
            if (to.Count == 0) throw new InvalidOperationException(LoadResources.LoadPack.Translate("Aucun destinataire pour le message"));
            CronTache.ServeurMail(out string host, out int port, out string from);
            string user = null, password = null;
            string protocol = (FTP_URL?.Protocol ?? "").ToLowerInvariant();
            if ((protocol == "smtp" || protocol == "mailto" || protocol.StartsWith("email")) && !string.IsNullOrEmpty(FTP_URL.Host))
            {
                host = FTP_URL.Host;
                if (FTP_URL.Port > 0) port = FTP_URL.Port;
                user = FTP_URL.User;
                password = FTP_URL.Password;
            }
            using (var mail = new MailMessage())
            {
                mail.From = string.IsNullOrEmpty(Expediteur) ? new MailAddress(from) : new MailAddress(from, Expediteur);
                foreach (string a in to) mail.To.Add(a);
                mail.Subject = Subject ?? "";
                mail.SubjectEncoding = Encoding;
                string corps = string.IsNullOrEmpty(BigBody) ? SmallBody ?? "" : BigBody;
                mail.IsBodyHtml = BigBodyIsHTML && !string.IsNullOrEmpty(BigBody);
                mail.Body = mail.IsBodyHtml ? "<html><body>" + corps + "</body></html>" : corps;
                mail.BodyEncoding = Encoding;
                foreach (UMessageAttachment a in _Attachments)
                    mail.Attachments.Add(new Attachment(new MemoryStream(a.Donnees), a.Nom, a.MimeType ?? "application/octet-stream"));
                using (var smtp = new SmtpClient(host, port))
                {
                    if (!string.IsNullOrEmpty(user)) smtp.Credentials = new NetworkCredential(user, password ?? "");
                    smtp.Send(mail);
                }
            }
            ctx?.Logs.Info("Message « {0} » envoyé à {1}", Subject, string.Join(", ", to));
        }
    }
}
