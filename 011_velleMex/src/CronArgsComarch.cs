using System;
using System.Collections.Generic;
using NetworkLayer.Utilitaires;
using TemplateObjet;

namespace velleMex
{
    /// <summary>
    /// Arguments of "Jaldadex Comarch" (TacheComarch) and "Exportation Jaldadex AKOLADE"
    /// (TacheJaldadexAKOLADE), edited by Jaldadex.ArgsComarch: where the file goes (folder, FTP,
    /// e-mail), the stores exported (none: all).
    /// </summary>
    [Serializable]
    public class CronArgsComarch : SerializableXml<CronArgsComarch>
    {
        public VNWURL URL = new VNWURL();

        public string EmailAddress = "";

        public string EmailSubject = "";

        public bool Compression;

        public List<string> ListMagasin = new List<string>();
    }
}
