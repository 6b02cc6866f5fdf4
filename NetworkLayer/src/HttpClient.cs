using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace NetworkLayer.Utilitaires
{
    /// <summary>
    /// The plain HTTP client of the program: GET a URL, answer as text (UTF-8). A host the code
    /// names can be sent elsewhere by the settings (Redirections, host -> base URL); the maker's
    /// licence host (licences.example) follows the setting LicenceServerURL / POLARIS_LICENCE_URL,
    /// so that no run reaches the address written in the code (the stand-in stubs/licence_server.py).
    /// </summary>
    public partial class HttpClient
    {
        public const string HoteLicences = "licences.example";

        /// <summary>Host named by the code -> base URL used in its place.</summary>
        public static readonly Dictionary<string, string> Redirections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static HttpClient()
        {
            string licence = Environment.GetEnvironmentVariable("POLARIS_LICENCE_URL");
            if (!string.IsNullOrEmpty(licence)) Redirections[HoteLicences] = licence;
        }

        /// <summary>The URL actually asked: the redirected base followed by the path and query.</summary>
        public static string Adresse(string url)
        {
            Uri u = new Uri(url);
            string baseUrl;
            if (Redirections.TryGetValue(u.Host, out baseUrl))
                return baseUrl.TrimEnd('/') + u.PathAndQuery;
            return url;
        }

        public string DownloadString(string url)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                return wc.DownloadString(Adresse(url));
            }
        }
    }
}
