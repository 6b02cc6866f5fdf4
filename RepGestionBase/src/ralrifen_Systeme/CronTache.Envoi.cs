using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Xml.Linq;
using NetworkLayer.Utilitaires;
using RepGestionBase;

namespace ralrifen_Systeme.Utilitaire
{
    public abstract partial class CronTache
    {
        /// <summary>
        /// Sends the files a task produced where its settings say (URL chosen in SendWorkControl):
        /// - "file": copied into the folder URL.Path under the names given;
        /// - "http"/"https": each file sent by PUT to URL/name;
        /// - "ftp": each file stored in URL.Path on the FTP server;
        /// - "mailto"/"smtp" (or no URL with an address): one e-mail to EmailAddress (and the
        ///   addresses of Destinataires, separated by ';' or ','), the HTML message as body and the
        ///   files attached, through the SMTP server of the URL (host, port, user) or else of the
        ///   settings smtp.host / smtp.port / smtp.from (POLARIS_SMTP_HOST / _PORT / _FROM).
        /// Compression: the files go as one zip archive. SaveFile: a copy also stays in the
        /// folder URL.Path when mailing. Throws when the sending fails.
        /// </summary>
        public void SendFiles(ContexteReplicateur ctx, VNWURL URL, string EmailAddress, long NoProfil, string Destinataires,
                              string Subject, string Message, string[] Files, string[] FileNames, bool Compression, bool SaveFile)
        {
            if (Files == null || Files.Length == 0) return;
            if (FileNames == null || FileNames.Length != Files.Length)
            {
                FileNames = new string[Files.Length];
                for (int i = 0; i < Files.Length; i++) FileNames[i] = Path.GetFileName(Files[i]);
            }
            string zip = null;
            try
            {
                if (Compression)
                {
                    zip = Path.GetTempFileName();
                    File.Delete(zip);
                    using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
                        for (int i = 0; i < Files.Length; i++)
                            System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, Files[i], FileNames[i]);
                    string name = Path.GetFileNameWithoutExtension(FileNames[0]) + ".zip";
                    Files = new[] { zip };
                    FileNames = new[] { name };
                }

                string protocol = (URL?.Protocol ?? "").Trim().ToLowerInvariant();
                switch (protocol)
                {
                    case "file":
                        CopyToFolder(URL.Path, Files, FileNames);
                        ctx?.Logs.Info("Fichiers déposés dans {0}", URL.Path);
                        break;
                    case "http":
                    case "https":
                        for (int i = 0; i < Files.Length; i++)
                            using (var client = new WebClient())
                            {
                                if (!string.IsNullOrEmpty(URL.User)) client.Credentials = new NetworkCredential(URL.User, URL.Password);
                                client.UploadFile(Combine(URL, FileNames[i]), "PUT", Files[i]);
                            }
                        ctx?.Logs.Info("Fichiers envoyés à {0}", URL.ToSecureString());
                        break;
                    case "ftp":
                        for (int i = 0; i < Files.Length; i++)
                        {
                            var req = (FtpWebRequest)WebRequest.Create(Combine(URL, FileNames[i]));
                            req.Method = WebRequestMethods.Ftp.UploadFile;
                            req.Credentials = new NetworkCredential(string.IsNullOrEmpty(URL.User) ? "anonymous" : URL.User, URL.Password ?? "");
                            using (Stream s = req.GetRequestStream())
                            using (Stream f = File.OpenRead(Files[i]))
                                f.CopyTo(s);
                            using (req.GetResponse()) { }
                        }
                        ctx?.Logs.Info("Fichiers envoyés à {0}", URL.ToSecureString());
                        break;
                    default:
                        SendMail(URL, EmailAddress, Destinataires, Subject, Message, Files, FileNames);
                        if (SaveFile && !string.IsNullOrEmpty(URL?.Path)) CopyToFolder(URL.Path, Files, FileNames);
                        ctx?.Logs.Info("Fichiers envoyés par e-mail à {0}", EmailAddress);
                        break;
                }
            }
            finally
            {
                if (zip != null && File.Exists(zip)) File.Delete(zip);
            }
        }

        static void CopyToFolder(string Folder, string[] Files, string[] FileNames)
        {
            if (string.IsNullOrEmpty(Folder)) throw new InvalidOperationException("Dossier de destination non renseigné");
            Directory.CreateDirectory(Folder);
            for (int i = 0; i < Files.Length; i++)
                File.Copy(Files[i], Path.Combine(Folder, FileNames[i]), true);
        }

        static string Combine(VNWURL URL, string FileName)
        {
            var b = new UriBuilder(URL.Protocol, URL.Host);
            if (URL.Port > 0) b.Port = URL.Port;
            string path = (URL.Path ?? "").Trim('/');
            b.Path = path == "" ? FileName : path + "/" + FileName;
            return b.Uri.AbsoluteUri;
        }

        static void SendMail(VNWURL URL, string EmailAddress, string Destinataires, string Subject, string Message, string[] Files, string[] FileNames)
        {
            var to = new List<string>();
            foreach (string a in ((EmailAddress ?? "") + ";" + (Destinataires ?? "")).Split(';', ','))
                if (a.Trim() != "") to.Add(a.Trim());
            if (to.Count == 0) throw new InvalidOperationException("Aucun destinataire pour l'envoi des fichiers");

            var settings = MailSettings.Load();
            string host = settings.Host;
            int port = settings.Port;
            string user = null, password = null;
            string protocol = (URL?.Protocol ?? "").ToLowerInvariant();
            if ((protocol == "smtp" || protocol == "mailto") && !string.IsNullOrEmpty(URL.Host))
            {
                host = URL.Host;
                if (URL.Port > 0) port = URL.Port;
                user = URL.User;
                password = URL.Password;
            }

            using (var mail = new MailMessage())
            {
                mail.From = new MailAddress(settings.From);
                foreach (string a in to) mail.To.Add(a);
                mail.Subject = Subject ?? "";
                mail.SubjectEncoding = Encoding.UTF8;
                mail.Body = "<html><body>" + (Message ?? "") + "</body></html>";
                mail.BodyEncoding = Encoding.UTF8;
                mail.IsBodyHtml = true;
                for (int i = 0; i < Files.Length; i++)
                {
                    var att = new Attachment(Files[i]);
                    att.Name = FileNames[i];
                    mail.Attachments.Add(att);
                }
                using (var smtp = new SmtpClient(host, port))
                {
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    if (!string.IsNullOrEmpty(user)) smtp.Credentials = new NetworkCredential(user, password);
                    smtp.Send(mail);
                }
            }
        }

        /// <summary>
        /// The mail server of the program: appSettings smtp.host, smtp.port, smtp.from of
        /// Polaris.exe.config, overridden by POLARIS_SMTP_HOST, _PORT, _FROM.
        /// </summary>
        class MailSettings
        {
            public string Host = "127.0.0.1";
            public int Port = 25;
            public string From = "polaris@localhost";

            public static MailSettings Load()
            {
                var s = new MailSettings();
                foreach (string d in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(typeof(CronTache).Assembly.Location) })
                {
                    if (string.IsNullOrEmpty(d)) continue;
                    string f = Path.Combine(d, "Polaris.exe.config");
                    if (!File.Exists(f)) continue;
                    var app = XDocument.Load(f).Root?.Element("appSettings");
                    if (app != null)
                        foreach (var add in app.Elements("add"))
                            s.Set((string)add.Attribute("key"), (string)add.Attribute("value"));
                    break;
                }
                s.Set("smtp.host", Environment.GetEnvironmentVariable("POLARIS_SMTP_HOST"));
                s.Set("smtp.port", Environment.GetEnvironmentVariable("POLARIS_SMTP_PORT"));
                s.Set("smtp.from", Environment.GetEnvironmentVariable("POLARIS_SMTP_FROM"));
                return s;
            }

            void Set(string key, string value)
            {
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) return;
                switch (key.Trim().ToLowerInvariant())
                {
                    case "smtp.host": Host = value.Trim(); break;
                    case "smtp.port": Port = int.Parse(value.Trim()); break;
                    case "smtp.from": From = value.Trim(); break;
                }
            }
        }
    }
}
