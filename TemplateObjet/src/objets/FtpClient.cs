using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using FluentFTP;
using NetworkLayer.Utilitaires;

namespace TemplateObjet.objets
{
    /// <summary>
    /// FTP client of the tasks (served package FluentFTP): connects to the server of URL (host,
    /// port, user, password; Path is the remote folder), lists, downloads and deletes its files.
    /// The proxy of the daemon's settings is not used by FTP (kept for the callers).
    /// </summary>
    public partial class FtpClient
    {
        /// <summary>A file of the remote folder: its name, date and size.</summary>
        public partial class InfoFileFTP
        {
            public string Name;
            public DateTime Date;
            public long Size;
        }

        readonly IWebProxy _Proxy;
        FluentFTP.FtpClient _Client;

        public FtpClient(IWebProxy Proxy)
        {
            _Proxy = Proxy;
        }

        public VNWURL URL { get; set; } = new VNWURL();

        string Dossier => "/" + (URL.Path ?? "").Trim('/');

        string Distant(string Nom) => Dossier.TrimEnd('/') + "/" + Nom;

        /// <summary>Connects and logs in (anonymous when URL has no user).</summary>
        public void Login(ProgressTraitment Progress)
        {
            _Client = new FluentFTP.FtpClient(URL.Host,
                string.IsNullOrEmpty(URL.User) ? "anonymous" : URL.User,
                URL.Password ?? "",
                URL.Port > 0 ? URL.Port : 21);
            _Client.Config.DataConnectionType = FtpDataConnectionType.AutoPassive;
            _Client.Connect();
        }

        /// <summary>The files of the remote folder.</summary>
        public InfoFileFTP[] GetFileListAll(ProgressTraitment Progress)
        {
            var l = new List<InfoFileFTP>();
            foreach (FtpListItem i in _Client.GetListing(Dossier))
            {
                if (i.Type != FtpObjectType.File) continue;
                l.Add(new InfoFileFTP { Name = i.Name, Date = i.Modified, Size = i.Size });
            }
            return l.ToArray();
        }

        /// <summary>Downloads the remote file of the folder to the local path.</summary>
        public void Download(ProgressTraitment Progress, string Nom, string Local)
        {
            if (_Client.DownloadFile(Local, Distant(Nom), FtpLocalExists.Overwrite) == FtpStatus.Failed)
                throw new IOException("Téléchargement impossible : " + Nom);
        }

        public void DeleteRemoteFile(ProgressTraitment Progress, string Nom)
        {
            _Client.DeleteFile(Distant(Nom));
        }

        public void Close()
        {
            if (_Client == null) return;
            try { _Client.Disconnect(); } catch (Exception) { }
            _Client.Dispose();
            _Client = null;
        }
    }
}
