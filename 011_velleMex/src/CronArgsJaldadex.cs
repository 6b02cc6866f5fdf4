using System;
using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace velleMex
{
    /// <summary>
    /// Arguments of "Exportation format Jaldadex" (TacheJaldadex), "Jaldadex Comarch" (TacheComarch)
    /// and "Exportation Jaldadex AKOLADE" (TacheJaldadexAKOLADE), edited by Jaldadex.ArgsJaldadex
    /// and Jaldadex.ArgsComarch:
    /// where the sales file goes (URL: a folder, an FTP server or e-mail, as the panel's delivery
    /// control saves it), the stores exported (none: all).
    /// </summary>
    [Serializable]
    public class CronArgsJaldadex : SerializableXml<CronArgsJaldadex>
    {
        public VNWURL URL = new VNWURL();

        public string EmailAddress = "";

        public string EmailSubject = "";

        public bool Compression;

        /// <summary>Numbers of the stores exported (no_magasin); empty: every store.</summary>
        public List<string> ListMagasin = new List<string>();
    }
}
