using System;

namespace TemplateObjet.API
{
    public partial class ULogInfo
    {
        /// <summary>
        /// Link of the log on the server's web API (method Logs.Get, the log's name; Texte: the
        /// log's lines are joined to the link so that the page shows them without asking).
        /// </summary>
        public string GetLienURL(bool Texte)
        {
            string lien = "method=Logs.Get&log=" + Uri.EscapeDataString(Name ?? "");
            if (HasErrors)
                lien += "&erreur=1";
            if (Texte)
                lien += "&texte=" + Uri.EscapeDataString(this.Texte ?? "");
            return lien;
        }
    }
}
