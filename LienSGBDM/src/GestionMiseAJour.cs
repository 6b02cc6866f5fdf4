using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace LienSGBDM
{
    /// <summary>
    /// Update check of the program: asks the update server (address in the settings,
    /// UpdateServerURL) which versions are published above the running one, and reads the update
    /// the administrator planned (ParamMajPolaris).
    /// Server protocol: GET {UpdateServerURL}/versions?from={running version} answers the versions
    /// above it, one per line.
    /// </summary>
    public partial class GestionMiseAJour
    {
        /// <summary>Address of the update server (set by the program's start from its settings).</summary>
        public static string UpdateServerURL { get; set; } = "";

        /// <summary>Time allowed to the update server (ms).</summary>
        public static int TimeOut { get; set; } = 10000;

        public partial class InfoMiseAJour
        {
            /// <summary>A version above the running one is published.</summary>
            public bool IsMajExiste { get; set; }

            /// <summary>The latest version published (null when none is above the running one).</summary>
            public Version NextVersion { get; set; }

            /// <summary>The version the update would install, as written by the server.</summary>
            public string VersionToInstall { get; set; } = "";

            /// <summary>The version the administrator planned (null when none).</summary>
            public Version WantedVer { get; set; }

            /// <summary>Every version published above the running one, lowest first.</summary>
            public Version[] Versions { get; set; } = new Version[0];

            public ParamMajPolaris ParamMajPolaris { get; set; } = new ParamMajPolaris();
        }

        /// <summary>What the update server offers above the running version, and the planned update.</summary>
        public InfoMiseAJour IsMiseAjour(ContexteFrontEnd contexte)
        {
            InfoMiseAJour info = new InfoMiseAJour();
            DbConnection cnx = SGBDM.GetConnexion(contexte.ProgressTraitment);
            try
            {
                info.ParamMajPolaris = ParamMajPolaris.Load(cnx);
            }
            finally
            {
                SGBDM.RendreConnexion(cnx);
            }
            info.WantedVer = ParseVersion(info.ParamMajPolaris.VersionWanted);

            Version courante = LoadResources.LoadPack.ProductVersion;
            List<KeyValuePair<Version, string>> offertes = AskServer(courante)
                .Where(kv => kv.Key > courante).OrderBy(kv => kv.Key).ToList();
            info.Versions = offertes.Select(kv => kv.Key).ToArray();
            info.IsMajExiste = offertes.Count > 0;
            if (info.IsMajExiste)
            {
                info.NextVersion = offertes[offertes.Count - 1].Key;
                info.VersionToInstall = offertes[offertes.Count - 1].Value;
            }
            return info;
        }

        /// <summary>Stores the update planned (version and date; no date: version ignored).</summary>
        public void PlanifierMiseAJour(ContexteFrontEnd contexte, ParamMajPolaris param)
        {
            DbConnection cnx = SGBDM.GetConnexion(contexte.ProgressTraitment);
            try
            {
                param.Save(cnx);
            }
            finally
            {
                SGBDM.RendreConnexion(cnx);
            }
        }

        /// <summary>The versions the server publishes above the one given (text as written, parsed).</summary>
        public static List<KeyValuePair<Version, string>> AskServer(Version from)
        {
            if (string.IsNullOrEmpty(UpdateServerURL))
                throw new InvalidOperationException(LoadResources.LoadPack.Translate("Aucun serveur de mise à jour n'est défini"));
            string url = UpdateServerURL.TrimEnd('/') + "/versions?from=" + Uri.EscapeDataString(from.ToString());
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = TimeOut;
            req.Proxy = null;
            List<KeyValuePair<Version, string>> list = new List<KeyValuePair<Version, string>>();
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    Version v = ParseVersion(line);
                    if (v != null)
                        list.Add(new KeyValuePair<Version, string>(v, line));
                }
            }
            return list;
        }

        /// <summary>"5.02.0.00123" to a Version (null when not a version).</summary>
        public static Version ParseVersion(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;
            string[] parts = s.Trim().Split('.');
            if (parts.Length < 2 || parts.Length > 4)
                return null;
            int[] n = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!int.TryParse(parts[i], out n[i]) || n[i] < 0)
                    return null;
            switch (n.Length)
            {
                case 2: return new Version(n[0], n[1]);
                case 3: return new Version(n[0], n[1], n[2]);
                default: return new Version(n[0], n[1], n[2], n[3]);
            }
        }
    }
}
